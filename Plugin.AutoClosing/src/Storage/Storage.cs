/*
 * Keeps the per-order AutoClosingData list in memory. The static constructor loads it from
 * data.json in the data storage directory on first use, and Save writes the whole list back. A
 * missing file or JSON that deserializes to null gives an empty list. RemoveOutdatedData keeps
 * only entries whose Closed is false.
 */
using Newtonsoft.Json;
using Plugin.AutoClosing.App.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Plugin.AutoClosing.App.Storage
{
    public static class Storage
    {
        /// <summary>
        /// Serializes concurrent Save calls so they do not write data.json at the same time.
        /// </summary>
        private static readonly object lock_obj = new object();

        private static List<AutoClosingData> Data { get; set; }

        static Storage()
        {
            var path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "data.json");
            if (!File.Exists(path))
            {
                Data = new List<AutoClosingData>();
                return;
            }

            Data = JsonConvert.DeserializeObject<List<AutoClosingData>>(File.ReadAllText(path));
            if (Data is null)
            {
                Data = new List<AutoClosingData>();
            }
        }

        public static void AddData(AutoClosingData item)
        {
            Data.Add(item);
        }

        public static void Save()
        {
            lock (lock_obj)
            {
                File.WriteAllText(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "data.json"), JsonConvert.SerializeObject(Data));
            }
        }

        internal static AutoClosingData GetData(Guid OrderId)
        {
            // The last match wins. Example: two entries for the same OrderId, the first with
            // Closed false and the later one with Closed true, return the later one. An unknown id
            // returns null.
            return Data.LastOrDefault(a => a.OrderId == OrderId);
        }

        internal static void RemoveOutdatedData()
        {
            // Builds a new list instead of removing in place, so the reference to the old list is
            // replaced.
            Data = Data.Where(x => !x.Closed).ToList();
        }
    }
}
