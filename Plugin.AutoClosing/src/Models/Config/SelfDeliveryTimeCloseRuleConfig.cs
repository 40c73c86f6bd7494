using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Plugin.AutoClosing.App.Models.Config
{
    /// <summary>
    /// Adds an age threshold to the self-service status flags. The default is 24 hours.
    /// </summary>
    public class SelfDeliveryTimeCloseRuleConfig : SelfDeliverySessionCloseRuleConfig
    {
        /// <summary>
        /// Данное поле отвечает за задействование правила автоматического закрытия заказа при открытии смены для заказов исходя из их созадния.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Time { get; set; }

        /// <summary>
        /// Same mapping as the courier rule: 24 hours ↔ "1.00:00:00", and empty ↔ TimeSpan.Zero.
        /// </summary>
        [Browsable(false)]
        [XmlElement(DataType = "duration", ElementName = "Time")]
        public string TimeString
        {
            get { return Time.ToString(); }
            set { Time = string.IsNullOrEmpty(value) ? TimeSpan.Zero : TimeSpan.Parse(value); }
        }
    }
}
