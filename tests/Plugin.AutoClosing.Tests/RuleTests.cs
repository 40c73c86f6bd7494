/*
 * Tests the order extension rules: when an order counts as paid, how auto-closing treats a pickup
 * order whose items are in different states, and whether an external-data write survives front
 * failures. Each case that needs the plugin creates its own PluginRun and disposes it at the end.
 */
using FrontHost;
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Extensions.Order;
using Xunit;
using static Plugin.AutoClosing.Tests.PluginRun;
using static Resto.Front.Api.Data.Brd.DeliveryStatus;
using static Resto.Front.Api.Data.Orders.OrderItemStatus;
using static Resto.Front.Api.Data.Organization.OrderServiceTypes;

namespace Plugin.AutoClosing.Tests
{
    public class RuleTests
    {
        [Fact]
        public void IsPaidCountsOverpaidAndZeroSumOrdersAsPaid()
        {
            Assert.True(new DeliveryOrder { ResultSum = 100, ProcessedPaymentsSum = 150 }.IsPaid());
            // An order with no sums set must also count as paid.
            Assert.True(new DeliveryOrder().IsPaid());
            Assert.False(new DeliveryOrder { ResultSum = 100, ProcessedPaymentsSum = 60 }.IsPaid());
        }

        [Fact]
        public void PickupOrderWithItemsInMixedStatesMatchesNeitherBranch()
        {
            using (var run = new PluginRun())
            {
                // Turn on the rule and both closing options, so only the mixed item states can
                // keep the order from closing.
                run.EditConfig(config => config.SelfDeliveryStatusCloseRule.IsActive =
                    config.SelfDeliveryStatusCloseRule.IsClosingCookingStatus = config.SelfDeliveryStatusCloseRule.IsClosingCookedStatus = true);
                Assert.False(run.Change(Order(SELF_DELIVERY, WAITING, STARTED, COOKED)).CheckAutoClosing());
            }
        }

        [Fact]
        public void TrySetExternalDataRetriesAfterAModifiedOrder()
        {
            using (var run = new PluginRun())
            {
                var order = run.Change(Order(COURIER_DELIVERY, WAITING));
                // Set two failures on the front; the value must still be stored, so
                // TrySetExternalData has to retry past them.
                run.Front.Failures = 2;
                order.TrySetExternalData("closing", "yes");
                Assert.Equal("yes", order.GetExternalData<string>("closing"));
            }
        }
    }
}
