/*
 * Per-order record held by Storage and serialized to data.json, looked up by OrderId.
 */
using System;

namespace Plugin.AutoClosing.App.Models
{
    public class AutoClosingData
    {
        public Guid OrderId { get; set; }
        public bool AutoClosing { get; set; }
        public bool Closed { get; set; }
    }
}
