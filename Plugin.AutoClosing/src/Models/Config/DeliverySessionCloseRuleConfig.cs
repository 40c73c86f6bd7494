using System.Xml.Serialization;

namespace Plugin.AutoClosing.App.Models.Config
{
    /// <summary>
    /// Courier orders. The two status flags are independent, and each matters only when IsActive is
    /// true.
    /// </summary>
    public class DeliverySessionCloseRuleConfig : BaseRuleConfig
    {
        /// <summary>
        /// Данное поле отвечает за задействование правила автоматического закрытия заказа при открытии смены для заказов со статусом В пути.
        /// </summary>
        public bool IsClosingOnWayStatus { get; set; }   

        /// <summary>
        /// Данное поле отвечает за задействование правила автоматического закрытия заказа при открытии смены для заказов со статусом Доставлен.
        /// </summary>
        public bool IsClosingDeliveredStatus { get; set; }
    }
}
