/*
 * Gives BaseConfigLoader the file names config.xml in the configs directory and default_config.xml
 * beside the assembly, plus a default PluginConfig. In the default, every rule and every status
 * flag is off, and both time rules use 24 hours. A fresh install therefore marks and closes
 * nothing until a config file turns a rule on.
 */
using Plugin.AutoClosing.App.Models.Config;
using System;

namespace Plugin.AutoClosing.App.Helpers.Config
{
    sealed class PluginConfigLoader : BaseConfigLoader<PluginConfig>
    {
        protected override string BaseConfigFileName => "default_config.xml";
        protected override string ConfigFileName => "config.xml";

        /// <summary>
        /// Every rule object is created here, so code reading, for example,
        /// DeliverySessionCloseRule.IsActive under the default config does not meet a null rule.
        /// </summary>
        protected override PluginConfig GetDefaultConfig() => new()
        {
            DeliverySessionCloseRule = new DeliverySessionCloseRuleConfig()
            {
                IsActive = false,
                IsClosingOnWayStatus = false,
                IsClosingDeliveredStatus = false
            },

            DeliveryTimeCloseRule = new DeliveryTimeCloseRuleConfig()
            {
                IsActive = false,
                IsClosingOnWayStatus = false,
                IsClosingDeliveredStatus = false,
                Time = TimeSpan.FromHours(24)
            },

            DeliveryStatusCloseRule = new DeliveryStatusCloseRuleConfig()
            {
                IsActive = false,
                IsClosingOnWayStatus = false,
                IsClosingDeliveredStatus = false
            },

            SelfDeliverySessionCloseRule = new SelfDeliverySessionCloseRuleConfig()
            {
                IsActive = false,
                IsClosingCookingStatus = false,
                IsClosingCookedStatus = false,
            },

            SelfDeliveryTimeCloseRule = new SelfDeliveryTimeCloseRuleConfig()
            {
                IsActive = false,
                IsClosingCookingStatus = false,
                IsClosingCookedStatus = false,
                Time = TimeSpan.FromHours(24),
            },

            SelfDeliveryStatusCloseRule = new SelfDeliveryStatusCloseRuleConfig()
            {
                IsActive = false,
                IsClosingCookingStatus = false,
                IsClosingCookedStatus = false,
            }
        };
    }
}
