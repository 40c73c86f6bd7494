/*
 * Drives the plug-in end to end through PluginRun. Each test loads it into a TroubledFront over a
 * fresh folder and turns rules on by editing config.xml. It then raises order changes or cafe
 * session events, or calls a handler or DeliveryCloseWorker directly. Results are checked through
 * CheckAutoClosing, data.json, the log file or the orders' state. Tests run one at a time because
 * the plug-in's context is static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrontHost;
using Newtonsoft.Json;
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Extensions.Order;
using Plugin.AutoClosing.App.Handlers;
using Plugin.AutoClosing.App.Models;
using Plugin.AutoClosing.App.Models.Config;
using Plugin.AutoClosing.App.Workers;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Xunit;
using static Plugin.AutoClosing.Tests.PluginRun;
using static Resto.Front.Api.Data.Brd.DeliveryStatus;
using static Resto.Front.Api.Data.Orders.OrderItemStatus;
using static Resto.Front.Api.Data.Organization.OrderServiceTypes;

namespace Plugin.AutoClosing.Tests
{
    public class PluginTests
    {
        [Fact]
        public void StartWritesDefaultConfigAndLogsDirectoriesAndDisposeUnsubscribes()
        {
            // There is no using block here, because the test disposes the run itself and then
            // checks behaviour after disposal.
            var run = new PluginRun();
            var config = File.ReadAllText(run.ConfigPath).FromXml<PluginConfig>();
            // A first start with no config writes one where all six rules are off and both time
            // rules are set to 24 hours.
            Assert.All(new BaseRuleConfig[] { config.DeliverySessionCloseRule, config.DeliveryTimeCloseRule, config.DeliveryStatusCloseRule,
                config.SelfDeliverySessionCloseRule, config.SelfDeliveryTimeCloseRule, config.SelfDeliveryStatusCloseRule }, rule => Assert.False(rule.IsActive));
            Assert.Equal(TimeSpan.FromHours(24), config.DeliveryTimeCloseRule.Time);
            Assert.Equal(TimeSpan.FromHours(24), config.SelfDeliveryTimeCloseRule.Time);

            // The rules are turned on before Dispose, so the unmarked order at the end can only be
            // due to the released subscriptions.
            run.EditConfig(StatusRules);
            run.Dispose();
            // Closes Serilog's static logger so the whole log file can be read.
            Log.CloseAndFlush();
            var log = File.ReadAllText(Path.Combine(run.DataPath, "plugin.log"));
            Assert.Contains($"Storage directory: {run.DataPath}", log);
            Assert.Contains($"Configs directory: {run.ConfigsPath}", log);
            Assert.False(run.Change(Order(COURIER_DELIVERY, ON_THE_WAY)).CheckAutoClosing());
        }

        [Fact]
        public void ConfigIsReadAsIsElseSeededFromDefaultFileAndAnEditShowsAtTheNextRead()
        {
            string userConfig;
            using (var run = new PluginRun())
            {
                run.EditConfig(config => config.DeliveryTimeCloseRule.Time = new TimeSpan(18, 30, 0));
                // The XML comment acts as a marker, so the later exact-text check shows the given
                // file was kept as written.
                userConfig = File.ReadAllText(run.ConfigPath).Replace("<PluginConfig", "<!-- the user's own --><PluginConfig");
            }

            // A default_config.xml beside the plug-in's assembly seeds a missing config. Changing
            // 18:30 to 07:15 tells the seeded copy apart from the user's file.
            var seed = Path.Combine(Path.GetDirectoryName(typeof(PluginConfig).Assembly.Location), "default_config.xml");
            File.WriteAllText(seed, userConfig.Replace("18:30", "07:15"));
            try
            {
                using (var run = new PluginRun())
                {
                    Assert.Equal(new TimeSpan(7, 15, 0), File.ReadAllText(run.ConfigPath).FromXml<PluginConfig>().DeliveryTimeCloseRule.Time);
                }
            }
            finally
            {
                // The seed is deleted in finally so later tests get the built-in defaults again.
                File.Delete(seed);
            }

            using (var run = new PluginRun(configXml: userConfig))
            {
                Assert.Equal(userConfig, File.ReadAllText(run.ConfigPath));
                Assert.Equal(new TimeSpan(18, 30, 0), PluginContext.PluginConfig.DeliveryTimeCloseRule.Time);
                run.EditConfig(StatusRules);
                // The plug-in is not restarted, so this shows the edit took effect at the next
                // read.
                Assert.True(PluginContext.PluginConfig.DeliveryStatusCloseRule.IsActive);
            }
        }

        [Fact]
        public void OrderChangeMarksByTheStatusRules()
        {
            using (var run = new PluginRun())
            {
                run.EditConfig(StatusRules);
                Assert.True(run.Change(Order(COURIER_DELIVERY, ON_THE_WAY)).CheckAutoClosing());
                Assert.True(run.Change(Order(SELF_DELIVERY, WAITING, COOKED, COOKED)).CheckAutoClosing());

                // Both orders would match the status rule, but an order paid 10 of 100 and a
                // deleted order are left unmarked.
                var unpaid = Order(COURIER_DELIVERY, ON_THE_WAY);
                unpaid.ProcessedPaymentsSum = 10;
                var deleted = Order(COURIER_DELIVERY, ON_THE_WAY);
                deleted.Status = OrderStatus.DELETED;
                Assert.False(run.Change(unpaid).CheckAutoClosing());
                Assert.False(run.Change(deleted).CheckAutoClosing());
            }
        }

        [Fact]
        public void SessionOpeningMarksByTheSessionRules()
        {
            using (var run = new PluginRun())
            {
                run.EditConfig(config =>
                {
                    config.DeliverySessionCloseRule.IsActive = config.DeliverySessionCloseRule.IsClosingDeliveredStatus = true;
                    config.SelfDeliverySessionCloseRule.IsActive = config.SelfDeliverySessionCloseRule.IsClosingCookingStatus = true;
                });
                var delivered = run.Change(Order(COURIER_DELIVERY, DELIVERED));
                var cooking = run.Change(Order(SELF_DELIVERY, WAITING, STARTED, STARTED));
                var onTheWay = run.Change(Order(COURIER_DELIVERY, ON_THE_WAY));
                // Session rules mark only when a cafe session opens, so nothing is marked yet.
                Assert.False(delivered.CheckAutoClosing());

                run.Front.OpenCafeSession();
                Assert.True(delivered.CheckAutoClosing());
                Assert.True(cooking.CheckAutoClosing());
                // An on-the-way order falls only under the status rules, which are off here.
                Assert.False(onTheWay.CheckAutoClosing());
            }
        }

        [Fact]
        public void SessionClosingDropsTheRecordsOfClosedOrdersFromDataJson()
        {
            using (var run = new PluginRun())
            {
                run.EditConfig(StatusRules);
                var closed = run.Change(Order(COURIER_DELIVERY, ON_THE_WAY));
                // Marked, but not paid, so the worker leaves it open.
                var kept = Order(COURIER_DELIVERY, ON_THE_WAY);
                kept.ProcessedPaymentsSum = 0;
                run.Change(kept).MarkAsAutoClosing();
                // Calling Elapsed directly runs one pass on the test thread. The paid order is
                // closed, and the unpaid one stays open.
                new DeliveryCloseWorker(false).Elapsed();

                // On closing, data.json keeps only the records of orders still open.
                run.Front.CloseCafeSession();
                var ids = JsonConvert.DeserializeObject<List<AutoClosingData>>(File.ReadAllText(Path.Combine(run.DataPath, "data.json")))
                    .Select(data => data.OrderId);
                Assert.DoesNotContain(closed.Id, ids);
                Assert.Contains(kept.Id, ids);
            }
        }

        [Fact]
        public void TimeChangeMarksAtTheRulesHourAndMinuteOnly()
        {
            // Twelve hours from now, so the handlers' own runs never match.
            var ruleTime = new TimeSpan((DateTime.Now.Hour + 12) % 24, 30, 0);
            using (var run = new PluginRun())
            using (var handler = new TimeChangeHandler())
            {
                run.EditConfig(config =>
                {
                    config.DeliveryTimeCloseRule.IsActive = config.DeliveryTimeCloseRule.IsClosingOnWayStatus = true;
                    config.DeliveryTimeCloseRule.Time = ruleTime;
                });
                var order = run.Change(Order(COURIER_DELIVERY, ON_THE_WAY));

                // For example, a rule time of 21:30 gives 21:31:00, a minute past, which marks
                // nothing. It then gives 21:30:59, with the same hour and minute, which marks the
                // order. Seconds are ignored.
                handler.TimeChange(PluginContext.PluginConfig, DateTime.Today + ruleTime + TimeSpan.FromMinutes(1));
                Assert.False(order.CheckAutoClosing());
                handler.TimeChange(PluginContext.PluginConfig, DateTime.Today + ruleTime + TimeSpan.FromSeconds(59));
                Assert.True(order.CheckAutoClosing());
            }
        }

        [Fact]
        public void WorkerClosesMarkedPaidOrdersPastAnOrderThatIsGone()
        {
            using (var run = new PluginRun())
            {
                run.EditConfig(StatusRules);
                var courier = run.Change(Order(COURIER_DELIVERY, ON_THE_WAY));
                var pickup = run.Change(Order(SELF_DELIVERY, WAITING, COOKED));
                var unmarked = run.Change(Order(COURIER_DELIVERY, WAITING));
                // This order is marked but never passed to ChangeOrder, so the front lists it yet
                // cannot find it. The worker has to go on past it.
                var ghost = Order(COURIER_DELIVERY, ON_THE_WAY);
                ghost.MarkAsAutoClosing();
                run.Front.Ghost = ghost;

                new DeliveryCloseWorker(false).Elapsed();
                Assert.Equal(OrderStatus.CLOSED, courier.Status);
                // Closing a courier order also sets it delivered and gives it a close time.
                Assert.Equal(DELIVERED, courier.DeliveryStatus);
                Assert.NotNull(courier.CloseTime);
                Assert.Equal(OrderStatus.CLOSED, pickup.Status);
                // A waiting courier order matches no rule that is on, so it is never marked and
                // stays NEW.
                Assert.Equal(OrderStatus.NEW, unmarked.Status);
            }
        }

        [Fact]
        public void AMarkIsSavedInDataJsonAndReadBackAtTheNextStart()
        {
            DeliveryOrder order;
            string folder;
            using (var run = new PluginRun())
            {
                run.EditConfig(StatusRules);
                order = run.Change(Order(COURIER_DELIVERY, ON_THE_WAY));
                folder = run.Folder;
            }
            // Closes the logger and its file before the next start opens a log in the same folder.
            Log.CloseAndFlush();

            // The next start, in a domain of its own, as the front's next process would be.
            var domain = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
            // Values cross into the other domain through SetData and GetData.
            domain.SetData("folder", folder);
            domain.SetData("id", order.Id);
            // The new domain's static plug-in state starts empty, and its front holds no orders,
            // so a mark can only come from data.json in the reused folder.
            domain.DoCallBack(ReadBackMark);
            Assert.True((bool)domain.GetData("marked"));
            AppDomain.Unload(domain);
        }

        private static void ReadBackMark()
        {
            var domain = AppDomain.CurrentDomain;
            using (new PluginRun((string)domain.GetData("folder")))
            {
                // The order here carries only its Id.
                domain.SetData("marked", new DeliveryOrder { Id = (Guid)domain.GetData("id") }.CheckAutoClosing());
            }
        }

        [Fact]
        public void ExternalDataIsSetAndReadBack()
        {
            using (var run = new PluginRun())
            {
                var order = run.Change(Order(COURIER_DELIVERY, WAITING));
                // The value is stored wrapped as JSON under a data key, and GetExternalData
                // unwraps it. A missing key gives null.
                order.TrySetExternalData("closing", 5);
                Assert.Equal("{\"data\":5}", run.Front.TryGetOrderExternalDataByKey(order, "closing"));
                Assert.Equal(5, order.GetExternalData<int>("closing"));
                Assert.Null(order.GetExternalData<string>("missing"));
            }
        }
    }
}
