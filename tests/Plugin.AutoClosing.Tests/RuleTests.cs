using FrontHost;
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Extensions.Order;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Xunit;
using static Plugin.AutoClosing.Tests.PluginRun;
using static Resto.Front.Api.Data.Brd.DeliveryStatus;
using static Resto.Front.Api.Data.Orders.OrderItemStatus;
using static Resto.Front.Api.Data.Organization.OrderServiceTypes;

namespace Plugin.AutoClosing.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// A front that refuses the first submits as made against a modified order.
        /// </summary>
        private class FlakyFront : InMemoryFront, IOperationService
        {
            public FlakyFront(string data, string configs) : base(data, configs)
            {
            }

            public int Failures { get; set; }

            ISubmittedEntities IOperationService.SubmitChanges(IEditSession editSession, ICredentials credentials) =>
                Failures-- > 0 ? throw new EntityModifiedException("The order has been modified.") : SubmitChanges(editSession, credentials);
        }

        [Fact]
        public void IsPaidCountsOverpaidAndZeroSumOrdersAsPaid()
        {
            Assert.True(new DeliveryOrder { ResultSum = 100, ProcessedPaymentsSum = 150 }.IsPaid());
            Assert.True(new DeliveryOrder().IsPaid());
            Assert.False(new DeliveryOrder { ResultSum = 100, ProcessedPaymentsSum = 60 }.IsPaid());
        }

        [Fact]
        public void PickupOrderWithItemsInMixedStatesMatchesNeitherBranch()
        {
            using (var run = new PluginRun())
            {
                run.EditConfig(config => config.SelfDeliveryStatusCloseRule.IsActive =
                    config.SelfDeliveryStatusCloseRule.IsClosingCookingStatus = config.SelfDeliveryStatusCloseRule.IsClosingCookedStatus = true);
                Assert.False(run.Change(Order(SELF_DELIVERY, WAITING, STARTED, COOKED)).CheckAutoClosing());
            }
        }

        [Fact]
        public void TrySetExternalDataRetriesAfterAModifiedOrder()
        {
            using (var run = new PluginRun(createFront: (data, configs) => new FlakyFront(data, configs) { Failures = 2 }))
            {
                var order = run.Change(Order(COURIER_DELIVERY, WAITING));
                order.TrySetExternalData("closing", "yes");
                Assert.Equal("yes", order.GetExternalData<string>("closing"));
            }
        }
    }
}
