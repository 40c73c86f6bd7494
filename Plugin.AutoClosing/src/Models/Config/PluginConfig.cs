/*
 * Groups six rule configs, three for courier delivery and three for self-delivery, as session,
 * time and status variants. The config loader reads and writes this object as XML.
 */
namespace Plugin.AutoClosing.App.Models.Config
{
    public class PluginConfig : IPluginConfig
    {
        public DeliverySessionCloseRuleConfig DeliverySessionCloseRule { get; set; }

        public DeliveryTimeCloseRuleConfig DeliveryTimeCloseRule { get; set; }

        public DeliveryStatusCloseRuleConfig DeliveryStatusCloseRule { get; set; }

        public SelfDeliverySessionCloseRuleConfig SelfDeliverySessionCloseRule { get; set; }

        public SelfDeliveryTimeCloseRuleConfig SelfDeliveryTimeCloseRule { get; set; }

        public SelfDeliveryStatusCloseRuleConfig SelfDeliveryStatusCloseRule { get; set; }
    }
}
