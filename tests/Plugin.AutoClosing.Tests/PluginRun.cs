/*
 * Builds a throwaway plug-in setup for the tests. It makes a folder with data and configs
 * subfolders, optionally writes config.xml, then loads the plug-in into a TroubledFront as the
 * front would. Helpers edit the config on disk, build fully paid orders and raise order changes.
 * TroubledFront lists an order it cannot find and can fail submits, so tests can reach those
 * paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrontHost;
using Plugin.AutoClosing.App.Extensions;
using Plugin.AutoClosing.App.Models.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Xunit;

// The plug-in's context and storage are static, as one plug-in runs in the front's process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.AutoClosing.Tests
{
    /// <summary>
    /// Loads the plug-in into an in-memory front over a folder, as the front does.
    /// </summary>
    public sealed class PluginRun : IDisposable
    {
        public PluginRun(string folder = null, string configXml = null)
        {
            // Each run gets a new folder named by a fresh Guid, so runs share no data or config.
            // Passing a folder instead reuses an earlier run's files.
            Folder = folder ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Directory.CreateDirectory(ConfigsPath);
            // The config is written before LoadPlugin so the plug-in starts with it. When it is
            // null, the plug-in is left to write its own.
            if (configXml != null)
                File.WriteAllText(ConfigPath, configXml);
            Front = new TroubledFront(DataPath, ConfigsPath);
            Plugin = Front.LoadPlugin<AutoClosingPlugin>();
        }

        public string Folder { get; }
        public string DataPath => Path.Combine(Folder, "data");
        public string ConfigsPath => Path.Combine(Folder, "configs");
        public string ConfigPath => Path.Combine(ConfigsPath, "config.xml");
        public TroubledFront Front { get; }
        public AutoClosingPlugin Plugin { get; }

        /// <summary>
        /// Reads, changes and rewrites config.xml, so the file must already exist. Because the
        /// config is reloaded on every resolve, the edit takes effect at the plug-in's next read
        /// with no restart.
        /// </summary>
        public void EditConfig(Action<PluginConfig> edit)
        {
            var config = File.ReadAllText(ConfigPath).FromXml<PluginConfig>();
            edit(config);
            File.WriteAllText(ConfigPath, config.ToXml());
        }

        /// <summary>
        /// Turns on both status rules: the courier rule with its on-the-way flag and the pickup
        /// rule with its cooked flag.
        /// </summary>
        public static void StatusRules(PluginConfig config)
        {
            config.DeliveryStatusCloseRule.IsActive = config.DeliveryStatusCloseRule.IsClosingOnWayStatus = true;
            config.SelfDeliveryStatusCloseRule.IsActive = config.SelfDeliveryStatusCloseRule.IsClosingCookedStatus = true;
        }

        /// <summary>
        /// A fully paid order of 100.
        /// </summary>
        public static DeliveryOrder Order(OrderServiceTypes type, DeliveryStatus deliveryStatus, params OrderItemStatus[] items) =>
            new DeliveryOrder
            {
                OrderServiceType = type,
                DeliveryStatus = deliveryStatus,
                ResultSum = 100,
                ProcessedPaymentsSum = 100,
                Items = items.Select(status => new OrderItem { Status = status }).ToArray()
            };

        /// <summary>
        /// Returns the same order so a test can check it in one expression. The plug-in's
        /// subscribers have run by the time this returns.
        /// </summary>
        public DeliveryOrder Change(DeliveryOrder order)
        {
            Front.ChangeOrder(order);
            return order;
        }

        /// <summary>
        /// Only the plug-in is disposed. The folder stays on disk, and the read-back test relies on
        /// that to start again over it.
        /// </summary>
        public void Dispose() => Plugin.Dispose();
    }

    /// <summary>
    /// The in-memory front, whose order list can start with an order it no longer holds, and which
    /// can refuse the first submits as made against a modified order.
    /// </summary>
    public class TroubledFront : InMemoryFront, IOperationService
    {
        public TroubledFront(string data, string configs) : base(data, configs)
        {
        }

        /// <summary>
        /// Listed through the interface but unknown to Find, so GetOrderById, PayOrder and
        /// SubmitChanges throw EntityNotFoundException for it.
        /// </summary>
        public DeliveryOrder Ghost { get; set; }

        /// <summary>
        /// Each submit through the interface decrements this value. For example, 2 makes the first
        /// two submits fail, and every later one goes through.
        /// </summary>
        public int Failures { get; set; }

        /// <summary>
        /// Because IOperationService is listed again, calls made through the interface, as the
        /// plug-in's are, reach these two methods. Calls on the class reach the base ones, as
        /// GetDeliveryOrders does here.
        /// </summary>
        IReadOnlyList<IDeliveryOrder> IOperationService.GetDeliveryOrders(bool onlyNotPrinted) =>
            new[] { Ghost }.Where(order => order != null).Concat(GetDeliveryOrders(onlyNotPrinted)).ToList();

        ISubmittedEntities IOperationService.SubmitChanges(IEditSession editSession, ICredentials credentials) =>
            Failures-- > 0 ? throw new EntityModifiedException("The order has been modified.") : SubmitChanges(editSession, credentials);
    }
}
