using System.Xml.Serialization;

namespace Plugin.AutoClosing.App.Models.Config
{
    /// <summary>
    /// IsActive gates the whole rule. Status flags are ignored while it is false.
    /// </summary>
    public class BaseRuleConfig
    {
        /// <summary>
        /// Данное поле отвечает за то, включено ли правило
        /// </summary>
        public bool IsActive { get; set; }
    }
}
