/*
 * Decides from an order's payments and item cooking statuses whether it qualifies for
 * auto-closing, and closes a delivery through the front API. Courier closing pays the order,
 * reloads it, optionally marks it delivered, then sets the close time. Each of those delivery
 * changes is submitted in its own edit session.
 */
using Plugin.AutoClosing.App.Extensions;
using System;
using System.Linq;
using Plugin.AutoClosing.App.Extensions.Order;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.AutoClosing.App.Extensions
{
    public static class DeliveryOrderExtensions
    {
        public static bool IsPaid(this IDeliveryOrder deliveryOrder)
        {
            // Paid means processed payments cover the result sum: 500 paid against a 500 total is
            // true, and overpayment also counts.
            return deliveryOrder.ProcessedPaymentsSum >= deliveryOrder.ResultSum;
        }
        public static bool IsFullCookingStarted(this IDeliveryOrder deliveryOrder)
        {
            // An order with no items counts as fully started, and also as fully cooked, since Any
            // finds nothing.
            return !deliveryOrder.Items.Any(productitem => productitem.Status != OrderItemStatus.STARTED);
        }
        public static bool IsFullCookingCompleted(this IDeliveryOrder deliveryOrder)
        {
            return !deliveryOrder.Items.Any(productitem => productitem.Status != OrderItemStatus.COOKED);
        }
        public static void CloseAsCourierDelivery(this IDeliveryOrder deliveryOrder)
        {
            try
            {
                //  Оплачиваем заказ
                PluginContext.Operations.PayOrder(PluginContext.Operations.GetOrderById(deliveryOrder.Id), true,
                    PluginContext.Credentials);
                Log.Information("Order {0} paid successfully", deliveryOrder.Id);
            }
            catch (PaymentActionFailedException e)
            {
                // A failed payment action is only logged and closing goes on, because the order
                // may already be paid.
                Log.Warning("Order {0} may have been paid : {1}", deliveryOrder.Id, e.Message);
            }

            // Обновляем ссылку на заказ, т.к. иначе будет исключение при попытке обновить информацию о доставке
            // (изменился order.DataVersion в момент оплаты)
            deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
            var editSession = PluginContext.Operations.CreateEditSession();
            // Only an order still on the way is first marked delivered; any other status goes
            // straight to setting the close time.
            if (deliveryOrder.DeliveryStatus == DeliveryStatus.ON_THE_WAY)
            {
                //  Отмечаем что заказ доставлен
                editSession.SetDeliveryDelivered(deliveryOrder);
                editSession.ChangeDeliveryActualDeliverTime(DateTime.Now, deliveryOrder);
                // Сохраняем изменения
                PluginContext.Operations.SubmitChanges(editSession, PluginContext.Credentials);
                // Обновляем ссылки
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                // The submit changes the order's version again, so a fresh order and a new session
                // are needed before the close time can be set.
                editSession = PluginContext.Operations.CreateEditSession();
            }
            //  Закрываем доставку
            editSession.SetDeliveryCloseTime(DateTime.Now, deliveryOrder);
            // Сохраняем изменения
            PluginContext.Operations.SubmitChanges(editSession, PluginContext.Credentials);
            Log.Information("Order {0} delivery closed successfully", deliveryOrder.Id);
        }
        public static void CloseAsSelfDelivery(this IDeliveryOrder deliveryOrder)
        {
            // Unlike the courier path, this pays the passed order instance directly, with no
            // reload and no exception handling.
            PluginContext.Operations.PayOrder(deliveryOrder, true, PluginContext.Credentials);
        }
    }
}
