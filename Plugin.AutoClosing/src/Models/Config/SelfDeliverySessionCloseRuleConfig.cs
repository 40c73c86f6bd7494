using System.Xml.Serialization;

namespace Plugin.AutoClosing.App.Models.Config
{
    /// <summary>
    /// Self-service orders. Flags are keyed to item cooking states and matter only when IsActive is
    /// true.
    /// </summary>
    public class SelfDeliverySessionCloseRuleConfig : BaseRuleConfig
    {
        /// <summary>
        /// Данное поле отвечает за задействование правила автоматического закрытия заказа при открытии смены для заказов со статусом Готовится.
        /// </summary>
        public bool IsClosingCookingStatus { get; set; }

        /// <summary>
        /// Данное поле отвечает за задействование правила автоматического закрытия заказа при открытии смены для заказов со статусом Приготовлен.
        /// </summary>
        public bool IsClosingCookedStatus { get; set; }
    }
}
