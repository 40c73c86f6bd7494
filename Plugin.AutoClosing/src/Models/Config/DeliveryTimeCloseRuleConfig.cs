using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Plugin.AutoClosing.App.Models.Config
{
    /// <summary>
    /// Adds an age threshold to the courier status flags. The default is 24 hours.
    /// </summary>
    public class DeliveryTimeCloseRuleConfig : DeliverySessionCloseRuleConfig
    {
        /// <summary>
        /// Данное поле отвечает за задействование правила автоматического закрытия заказа при открытии смены для заказов исходя из их созадния.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Time { get; set; }

        /// <summary>
        /// XML-facing form of Time. 24 hours is written as "1.00:00:00". An empty or missing value
        /// reads as TimeSpan.Zero, and an unparsable one throws.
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
