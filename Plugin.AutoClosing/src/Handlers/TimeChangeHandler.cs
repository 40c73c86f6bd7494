/*
 * Applies the time-based close rules. At the configured hour and minute, each paid, non-deleted
 * delivery order of the matching service type that is not yet marked is checked against the rule's
 * status flags and, when allowed, marked for auto-closing. Courier and self-delivery rules are
 * independent and can both fire in the same call. The per-order checks mirror the change handler
 * but read the time rules' flags.
 */
using System;
using System.Linq;
using Awesome.Worker.Base;
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Extensions.Order;
using Plugin.AutoClosing.App.Models;
using Plugin.AutoClosing.App.Models.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Editors;
using Serilog;
namespace Plugin.AutoClosing.App.Handlers
{
    public class TimeChangeHandler : BaseWorker, IDisposable
    {
        public TimeChangeHandler() : base("TimeChangeHandler", TimeSpan.FromSeconds(10), true)
        {
        }
        /// <summary>
        /// Uses the local clock and the configuration as fetched at this moment.
        /// </summary>
        public override void Elapsed()
        {
            var pluginConfig = PluginContext.PluginConfig;
            TimeChange(pluginConfig, DateTime.Now);
        }
        /// <summary>
        /// Takes the time as a parameter rather than reading the clock itself.
        /// </summary>
        public void TimeChange(IPluginConfig pluginConfig, DateTime dateTime)
        {
            if (pluginConfig.DeliveryTimeCloseRule.IsActive)
            {
                var h = pluginConfig.DeliveryTimeCloseRule.Time.Hours;
                var m = pluginConfig.DeliveryTimeCloseRule.Time.Minutes;

                // Only hour and minute are compared, so with Time 18:30 any call from 18:30:00 to
                // 18:30:59 matches. Repeated calls in that minute skip orders already marked
                // because of the CheckAutoClosing filter.
                if (dateTime.Hour == h && dateTime.Minute == m)
                {
                    // ToList takes the matching orders as a list before any of them is marked in
                    // storage.
                    PluginContext.Operations.GetDeliveryOrders(false)
                        .Where(item => item.OrderType.OrderServiceType == OrderServiceTypes.COURIER_DELIVERY)
                        .Where(item => item.Status != Resto.Front.Api.Data.Orders.OrderStatus.DELETED)
                        .Where(item => item.IsPaid())
                        .Where(item => !item.CheckAutoClosing())
                        .ToList()
                        .ForEach(item =>
                        {
                            Log.Information("Found a suitable order {Number} for closing by time {Time}.",
                                item.Number,
                                pluginConfig.DeliveryTimeCloseRule.Time);
                            // An order whose status matches no enabled flag stays unmarked and is
                            // checked again on each matching call.
                            CourierDeliveryOrderHandle(pluginConfig, item);
                        });
                }
            }
            if (pluginConfig.SelfDeliveryTimeCloseRule.IsActive)
            {
                var h = pluginConfig.SelfDeliveryTimeCloseRule.Time.Hours;
                var m = pluginConfig.SelfDeliveryTimeCloseRule.Time.Minutes;

                if (dateTime.Hour == h && dateTime.Minute == m)
                {
                    PluginContext.Operations.GetDeliveryOrders(false)
                        .Where(item => item.OrderType.OrderServiceType == OrderServiceTypes.SELF_DELIVERY)
                        .Where(item => item.Status != Resto.Front.Api.Data.Orders.OrderStatus.DELETED)
                        .Where(item => item.IsPaid())
                        .Where(item => !item.CheckAutoClosing())
                        .ToList()
                        .ForEach(item =>
                        {
                            Log.Information("Found a suitable order {Number} for closing by time {Time}.",
                                item.Number,
                                pluginConfig.SelfDeliveryTimeCloseRule.Time);
                            SelfDeliveryOrderHandle(pluginConfig, item);
                        });
                }
            }
        }
        /// <summary>
        /// Unlike the change handler, there is no IsActive check here; TimeChange checks the rule
        /// before calling.
        /// </summary>
        private void CourierDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
        {
            if (deliveryOrder == null)
                throw new ArgumentNullException(nameof(deliveryOrder));

            // Any other delivery status leaves the order unmarked.
            if (deliveryOrder.DeliveryStatus == DeliveryStatus.ON_THE_WAY)
            {
                if (!pluginConfig.DeliveryTimeCloseRule.IsClosingOnWayStatus)
                    return;
                Log.Information("Order {Number} is marked for auto-close because the order is on the way.", deliveryOrder.Number);
                deliveryOrder.MarkAsAutoClosing();
            }
            else if (deliveryOrder.DeliveryStatus == DeliveryStatus.DELIVERED)
            {
                if (!pluginConfig.DeliveryTimeCloseRule.IsClosingDeliveredStatus)
                    return;
                Log.Information("Order {Number} is marked for auto-close because the order has been delivered.", deliveryOrder.Number);
                deliveryOrder.MarkAsAutoClosing();
            }
        }
        private void SelfDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
        {
            if (deliveryOrder == null)
                throw new ArgumentNullException(nameof(deliveryOrder));
            // An order with no items counts as fully started, so only the cooking flag applies to
            // it; mixed item statuses match neither branch.
            if (deliveryOrder.IsFullCookingStarted())
            {
                if (!pluginConfig.SelfDeliveryTimeCloseRule.IsClosingCookingStatus)
                    return;
                Log.Information("Order {Number} is marked for auto-close as the order is being prepared.", deliveryOrder.Number);
                deliveryOrder.MarkAsAutoClosing();
            }
            else if (deliveryOrder.IsFullCookingCompleted())
            {
                if (!pluginConfig.SelfDeliveryTimeCloseRule.IsClosingCookedStatus)
                    return;
                Log.Information("Order {Number} is marked for auto-close because the order is ready.", deliveryOrder.Number);
                deliveryOrder.MarkAsAutoClosing();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposal is forwarded to the base worker with the same flag, so the finalizer path also
        /// reaches it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        ~TimeChangeHandler()
        {
            Dispose(false);
        }
    }
}
