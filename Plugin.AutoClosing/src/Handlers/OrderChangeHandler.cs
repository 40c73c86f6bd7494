/*
 * Reacts to delivery order change notifications. Every change is logged. Paid, non-deleted orders
 * not yet marked are checked against the status-based close rules and, when a rule allows, marked
 * for auto-closing in storage. The handler only marks orders and does not pay or close them. Both
 * subscriptions are made in the constructor and last until Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Extensions.Order;
using Plugin.AutoClosing.App.Models.Config;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Editors;
using Serilog;
namespace Plugin.AutoClosing.App.Handlers
{
    public class OrderChangeHandler : IDisposable
    {
        /// <summary>
        /// Holds both subscriptions as one composite, so a single Dispose ends them together.
        /// </summary>
        private readonly IDisposable subscriptions;
        public OrderChangeHandler()
        {
            var compositeDisposables = new CompositeDisposable();
            // The filters run in order on each notification; CheckAutoClosing reads storage, so an
            // order already marked is skipped before any handler work.
            compositeDisposables.Add(PluginContext.Notifications.DeliveryOrderChanged
                .Where(item => item.Entity.Status != Resto.Front.Api.Data.Orders.OrderStatus.DELETED)
                .Where(item => item.Entity.IsPaid())
                .Where(item => !item.Entity.CheckAutoClosing())
                .Select(item => item.Entity)
                .Subscribe(DeliveryOrderHandle));
            // This second subscription logs every change, deleted and unpaid orders included,
            // independently of the filtering above.
            compositeDisposables.Add(PluginContext.Notifications.DeliveryOrderChanged.Select(item => item.Entity)
                .Subscribe(deliveryOrder =>
                {
                    Log.Information("Delivery order {OrderNumber}:{OrderId} has been changed.\n  Order sum {ResultSum}. Amount covered by completed payments {PaymentsSum}\n  Order status: {Status}\n  Delivery status: {DeliveryStatus}\n  Order Type: {OrderServiceType}",
                        deliveryOrder.Number,
                        deliveryOrder.Id,
                        deliveryOrder.ResultSum,
                        deliveryOrder.ProcessedPaymentsSum,
                        deliveryOrder.Status.ToString(),
                        deliveryOrder.DeliveryStatus.ToString(),
                        deliveryOrder.OrderType.OrderServiceType.ToString());
                }));
            subscriptions = compositeDisposables;
        }
        private void DeliveryOrderHandle(IDeliveryOrder deliveryOrder)
        {
            // Any exception is caught and logged here rather than being thrown back into the
            // notification stream.
            try
            {
                if (deliveryOrder == null)
                    throw new ArgumentNullException(nameof(deliveryOrder));
                Log.Information("Found matching order {Number} when changing.", deliveryOrder.Number);
                var pluginConfig = PluginContext.PluginConfig;
                // Orders of any other service type match neither branch and are left alone.
                if (deliveryOrder.OrderType.OrderServiceType == OrderServiceTypes.SELF_DELIVERY)
                {
                    SelfDeliveryOrderHandle(pluginConfig, deliveryOrder);
                }
                else if (deliveryOrder.OrderType.OrderServiceType == OrderServiceTypes.COURIER_DELIVERY)
                {
                    CourierDeliveryOrderHandle(pluginConfig, deliveryOrder);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
        private void CourierDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
        {
            if (deliveryOrder == null)
                throw new ArgumentNullException(nameof(deliveryOrder));
            // A disabled status rule stops here, whatever its per-status flags say.
            if (!pluginConfig.DeliveryStatusCloseRule.IsActive)
            {
                return;
            }
            // Only on-the-way and delivered statuses are considered; an order with any other
            // delivery status stays unmarked until a later change notification checks it again.
            if (deliveryOrder.DeliveryStatus == DeliveryStatus.ON_THE_WAY)
            {
                if (!pluginConfig.DeliveryStatusCloseRule.IsClosingOnWayStatus)
                    return;
                Log.Information("Order {Number} is marked for auto-close because the order is on the way.",deliveryOrder.Number);
                deliveryOrder.MarkAsAutoClosing();
            }
            else if (deliveryOrder.DeliveryStatus == DeliveryStatus.DELIVERED)
            {
                if (!pluginConfig.DeliveryStatusCloseRule.IsClosingDeliveredStatus)
                    return;
                Log.Information("Order {Number} is marked for auto-close because the order has been delivered.", deliveryOrder.Number);
                deliveryOrder.MarkAsAutoClosing();
            }
        }
        private void SelfDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
        {
            if (deliveryOrder == null)
                throw new ArgumentNullException(nameof(deliveryOrder));
            if (!pluginConfig.SelfDeliveryStatusCloseRule.IsActive)
            {
                return;
            }
            // All items STARTED selects the cooking flag and all items COOKED selects the cooked
            // flag. An order with mixed item statuses matches neither, and an order with no items
            // takes the first branch.
            if (deliveryOrder.IsFullCookingStarted())
            {
                if (!pluginConfig.SelfDeliveryStatusCloseRule.IsClosingCookingStatus)
                    return;
                Log.Information("Order {Number} is marked for auto-close as the order is being prepared.", deliveryOrder.Number);
                deliveryOrder.MarkAsAutoClosing();
            }
            else if (deliveryOrder.IsFullCookingCompleted())
            {
                if (!pluginConfig.SelfDeliveryStatusCloseRule.IsClosingCookedStatus)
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
        /// Only an explicit Dispose releases the subscriptions; the finalizer passes false and does
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (subscriptions != null)
                {
                    subscriptions.Dispose();
                }
            }
        }
        ~OrderChangeHandler()
        {
            Dispose(false);
        }
    }
}
