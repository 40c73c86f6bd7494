/*
 * Exposes the six rule sections as read-only properties. PluginContextModule binds this interface
 * to a fresh PluginConfigLoader().Load() on every resolve, so each read reflects config.xml as it
 * stands at that moment.
 */
namespace Plugin.AutoClosing.App.Models.Config
{
    /// <summary>
    /// The six rule sections the handlers read.
    /// </summary>
    public interface IPluginConfig
    {
        DeliverySessionCloseRuleConfig DeliverySessionCloseRule { get; }

        DeliveryTimeCloseRuleConfig DeliveryTimeCloseRule { get; }

        DeliveryStatusCloseRuleConfig DeliveryStatusCloseRule { get; }

        SelfDeliverySessionCloseRuleConfig SelfDeliverySessionCloseRule { get; }

        SelfDeliveryTimeCloseRuleConfig SelfDeliveryTimeCloseRule { get; }

        SelfDeliveryStatusCloseRuleConfig SelfDeliveryStatusCloseRule { get; }
    }
}
