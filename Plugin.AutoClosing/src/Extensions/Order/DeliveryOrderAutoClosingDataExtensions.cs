using Plugin.AutoClosing.App.Models;
using Plugin.AutoClosing.App.Storage;
using Resto.Front.Api.Data.Orders;

namespace Plugin.AutoClosing.App.Extensions.Order
{
    public static class DeliveryOrderAutoClosingDataExtensions
    {
        /// <summary>
        /// Creates the storage entry on first use and saves the whole storage on every call.
        /// Marking twice leaves one entry with the flag set. The same order is returned for
        /// chaining.
        /// </summary>
        public static IOrder MarkAsAutoClosing(this IDeliveryOrder order)
        {
            var data = Storage.Storage.GetData(order.Id);
            if (data == null)
            {
                data = new AutoClosingData
                {
                    OrderId = order.Id,
                };
                Storage.Storage.AddData(data);
            }
            data.AutoClosing = true;
            Storage.Storage.Save();
            return order;
        }
        /// <summary>
        /// Sets Closed on the order's entry, so the next session closing drops it, and saves the
        /// whole storage. An order with no entry is left as it is.
        /// </summary>
        public static IOrder MarkAsClosed(this IDeliveryOrder order)
        {
            var data = Storage.Storage.GetData(order.Id);
            if (data != null)
            {
                data.Closed = true;
                Storage.Storage.Save();
            }
            return order;
        }
        public static bool CheckAutoClosing(this IDeliveryOrder order)
        {
            // An order with no stored entry counts as not marked.
            var data = Storage.Storage.GetData(order.Id);
            return data != null && data.AutoClosing;
        }
    }
}
