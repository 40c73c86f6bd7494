/*
 * Adds nothing to DeliverySessionCloseRuleConfig and carries the same flags.
 */
namespace Plugin.AutoClosing.App.Models.Config
{
    public class DeliveryStatusCloseRuleConfig : DeliverySessionCloseRuleConfig
    {
    }
}
