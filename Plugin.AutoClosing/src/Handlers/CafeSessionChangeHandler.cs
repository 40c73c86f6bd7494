/*
 * Marks delivery orders for auto-closing when a cafe session opens, and prunes and saves the
 * stored order records when it closes. The constructor subscribes to the session opening and
 * closing notifications, and both subscriptions live in one disposable that Dispose releases. On
 * opening, it picks orders that are not CLOSED, are paid, and fail CheckAutoClosing. It sends each
 * one by service type to a courier or self-delivery routine, which checks the matching session
 * rule in the plugin config before calling MarkAsAutoClosing.
 */
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Extensions.Order;
using Plugin.AutoClosing.App.Helpers.Config;
using Plugin.AutoClosing.App.Models.Config;
using Plugin.AutoClosing.App.Storage;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Disposables;

namespace Plugin.AutoClosing.App.Handlers
{
    public class CafeSessionChangeHandler : IDisposable
    {
        /// <summary>
        /// Holds both notification subscriptions together, so a single Dispose call ends both.
        /// </summary>
        private readonly IDisposable subscriptions;

        public CafeSessionChangeHandler()
        {
            // The handler starts reacting as soon as it is constructed; the notification payloads
            // are ignored.
            subscriptions = new CompositeDisposable
                {
                 PluginContext.Notifications.CafeSessionOpening
                .Subscribe(item =>
                {
                    CafeSessionOpeningHandle();
                }),

                PluginContext.Notifications.CafeSessionClosing
                .Subscribe(item =>
                {
                    CafeSessionClosingHandle();
                })
            };
        }

        private void CafeSessionOpeningHandle()
        {
            try
            {
                // The config is read once per pass and passed down, so every order in this pass is
                // judged against the same object.
                var pluginConfig = PluginContext.PluginConfig;
                // ToList runs the whole query before any order is marked, so the marking does not
                // change the sequence being enumerated.
                PluginContext.Operations
                    .GetDeliveryOrders(onlyNotPrinted: false)
                    .Where(item => item.Status != OrderStatus.CLOSED)
                    .Where(item => item.IsPaid())
                    .Where(item => !item.CheckAutoClosing())
                    .ToList()
                    .ForEach(item => DeliveryOrderHandle(pluginConfig, item));
            }
            catch (Exception ex)
            {
                // The try wraps the whole ForEach, so an exception on one order ends the pass for
                // the orders after it; it is only logged.
                Log.Error(ex, ex.Message);
            }
        }

        private void CafeSessionClosingHandle()
        {
            // Entries with Closed set to true are dropped before Save, so they are not written to
            // data.json.
            Storage.Storage.RemoveOutdatedData();
            Storage.Storage.Save();
        }

        private void DeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
        {
            _ = deliveryOrder ?? throw new ArgumentNullException(nameof(deliveryOrder));

            Log.Information("A suitable order {Number} was found when opening a shift.", deliveryOrder.Number);

            // Orders of any other service type are left unmarked.
            if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.SELF_DELIVERY)
            {
                SelfDeliveryOrderHandle(pluginConfig, deliveryOrder);
            }
            else if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.COURIER_DELIVERY)
            {
                CourierDeliveryOrderHandle(pluginConfig, deliveryOrder);
            }
        }

        private void CourierDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
        {
            _ = deliveryOrder ?? throw new ArgumentNullException(nameof(deliveryOrder));

            // When the rule is inactive, neither status flag is consulted.
            if (!pluginConfig.DeliverySessionCloseRule.IsActive)
            {
                return;
            }

            // DeliveryStatus holds a single value, so at most one of the two status blocks can
            // fire. Example: DELIVERED with IsClosingDeliveredStatus true gets marked, while
            // ON_THE_WAY with IsClosingOnWayStatus false returns unmarked.
            if (deliveryOrder.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.ON_THE_WAY)
            {
                if (!pluginConfig.DeliverySessionCloseRule.IsClosingOnWayStatus)
                {
                    return;
                }

                Log.Information("Order {Number} is marked for auto-close because the order is on the way.", deliveryOrder.Number);

                deliveryOrder.MarkAsAutoClosing();
            }
            
            if (deliveryOrder.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.DELIVERED)
            {
                if (!pluginConfig.DeliverySessionCloseRule.IsClosingDeliveredStatus)
                {
                    return;
                }

                Log.Information("Order {Number} is marked for auto-close because the order has been delivered.", deliveryOrder.Number);

                deliveryOrder.MarkAsAutoClosing();
            }
        }

        private void SelfDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
        {
            _ = deliveryOrder ?? throw new ArgumentNullException(nameof(deliveryOrder));

            // When the rule is inactive, the item statuses are not examined at all.
            if (!pluginConfig.SelfDeliverySessionCloseRule.IsActive)
            {
                return;
            }

            // Items.Any on an empty list is false, so an order with no items counts as both all
            // STARTED and all COOKED, and takes the first branch.
            bool isFullCookingStarted = !deliveryOrder.Items.Any(productitem => productitem.Status != OrderItemStatus.STARTED);
            bool isFullCookingCompleted = !deliveryOrder.Items.Any(productitem => productitem.Status != OrderItemStatus.COOKED);

            // When every item is STARTED, the decision rests on IsClosingCookingStatus alone and
            // the COOKED branch is not tried.
            if (isFullCookingStarted)
            {
                if (!pluginConfig.SelfDeliverySessionCloseRule.IsClosingCookingStatus)
                {
                    return;
                }

                Log.Information("Order {Number} is marked for auto-close as the order is being prepared.", deliveryOrder.Number);

                deliveryOrder.MarkAsAutoClosing();
            }
            else if (isFullCookingCompleted)
            {
                if (!pluginConfig.SelfDeliverySessionCloseRule.IsClosingCookedStatus)
                {
                    return;
                }

                Log.Information("Order {Number} is marked for auto-close because the order is ready.", deliveryOrder.Number);

                deliveryOrder.MarkAsAutoClosing();
            }
        }

        /// <summary>
        /// Disposes the subscriptions and suppresses the finalizer, since nothing remains for it to
        /// do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // On the finalizer path, disposing is false, so the managed subscriptions are not
            // touched.
            if (disposing)
            {
                subscriptions?.Dispose();
            }
        }

        ~CafeSessionChangeHandler()
        {
            Dispose(false);
        }
    }
}
