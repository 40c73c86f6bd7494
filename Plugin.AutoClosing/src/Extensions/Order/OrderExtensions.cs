using System;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace Plugin.AutoClosing.App.Extensions.Order
{
    static public class OrderExtensions
    {

        /// <summary>
        ///     Получить текущую версию заказа (актуальную на данный момент)
        ///     Используется в случаях, когда необходимо сохранить изменения заказа,
        ///     в случае изменения заказа <code>(order.Is Dirty == true)</code>
        /// </summary>
        public static IOrder GetCurrentVersion(this IOrder order)
        {
            // A null order is not rejected here. It becomes a lookup by Guid.Empty.
            return PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);
        }
    }
}
