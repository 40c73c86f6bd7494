/*
 * Periodically closes delivery orders that have been marked for auto-closing. Each one-minute tick
 * fetches delivery orders and keeps those that are not CLOSED, are paid and pass CheckAutoClosing.
 * It then closes each one by service type and calls MarkAsClosed. Errors are caught per order, so
 * one failure does not stop the rest. For an order whose close throws, MarkAsClosed is not
 * reached.
 */
using Awesome.Worker.Base;
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Extensions.Order;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using System;
using System.Linq;

namespace Plugin.AutoClosing.App.Workers
{
    public class DeliveryCloseWorker : BaseWorker
    {
        /// <summary>
        /// Passes the worker name, a one-minute interval and isRun through to BaseWorker.
        /// </summary>
        public DeliveryCloseWorker(bool isRun = true) : base("DeliveryCloseWorker", TimeSpan.FromMinutes(1), isRun)
        {
        }

        public override void Elapsed()
        {
            // ToList takes a snapshot before any order is closed, so closing does not alter the
            // sequence being enumerated.
            PluginContext.Operations
                .GetDeliveryOrders(onlyNotPrinted: false)
                .Where(item => item.Status != OrderStatus.CLOSED)
                .Where(item => item.IsPaid())
                .Where(item => item.CheckAutoClosing())
                .ToList()
                .ForEach(deliveryOrder =>
                {
                    try
                    {
                        Log.Information("Order {OrderNumber}:{OrderId} try to close. Status: {Status}", deliveryOrder.Number, deliveryOrder.Id, deliveryOrder.Status);

                        CloseOrder(deliveryOrder);
                        // Reached only when CloseOrder returns without throwing.
                        deliveryOrder.MarkAsClosed();

                        Log.Information("Order {OrderNumber}:{OrderId} closed successfully.", deliveryOrder.Number, deliveryOrder.Id);
                    }
                    catch (EntityNotFoundException ex)
                    {
                        Log.Error(ex, ex.Message);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        // An order that is open for editing is logged at information level and is
                        // not marked closed.
                        Log.Information("Failed to close order {OrderNumber}:{OrderId} because it was being edited at the time of closing.", deliveryOrder.Number, deliveryOrder.Id);
                    }
                    catch (PaymentActionFailedException ex)
                    {
                        // The message is lowercased, then checked for the Russian or English word
                        // for already. A match is logged as a warning instead of an error, and
                        // MarkAsClosed is still skipped.
                        if (ex.Message.ToLower().Contains("уже") || ex.Message.ToLower().Contains("already"))
                        {
                            Log.Warning("Order {OrderNumber}:{OrderId} already closed.", deliveryOrder.Number, deliveryOrder.Id);
                        }
                        else
                        {
                            Log.Error(ex, "Failed to close order {OrderNumber}:{OrderId}. Error: {ErrorMessage}.", deliveryOrder.Number, deliveryOrder.Id, ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged with its message, and the loop moves on to
                        // the next order.
                        Log.Error(ex, "Failed to close order {OrderNumber}:{OrderId}. Error: {ErrorMessage}.", deliveryOrder.Number, deliveryOrder.Id, ex.Message);
                    }
                });
        }

        /// <summary>
        /// Orders with a service type other than SELF_DELIVERY or COURIER_DELIVERY are silently
        /// skipped and match again on every tick.
        /// </summary>
        private void CloseOrder(IDeliveryOrder deliveryOrder)
        {
            if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.SELF_DELIVERY)
            {
                CloseSelfDeliveryOrder(deliveryOrder);
            }
            else if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.COURIER_DELIVERY)
            {
                CloseCourierDeliveryOrder(deliveryOrder);
            }
        }

        private void CloseCourierDeliveryOrder(IDeliveryOrder deliveryOrder)
        {
            // Closing is delegated to the courier-delivery extension method.
            deliveryOrder.CloseAsCourierDelivery();
        }

        private void CloseSelfDeliveryOrder(IDeliveryOrder deliveryOrder)
        {
            // Closing is delegated to the self-delivery extension method.
            deliveryOrder.CloseAsSelfDelivery();
        }
    }
}
