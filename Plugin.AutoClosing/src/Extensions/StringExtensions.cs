/*
 * Turns JSON or XML text back into objects of a given type.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Plugin.AutoClosing.App.Extensions
{
    public static class StringExtensions
    {        
        /// <summary>
        /// Uses default Json.NET settings; the JSON text "null" yields null.
        /// </summary>
        public static T FromJson<T>(this string source) 
            where T : class => JsonConvert.DeserializeObject<T>(source);
        public static T FromXml<T>(this string value)
        {
            using (var stringReader = new StringReader(value))
            {
                var serializer = new XmlSerializer(typeof(T));
                // A null resolver keeps the reader from loading external entities or DTDs
                // referenced by the XML.
                var settings = new XmlReaderSettings { XmlResolver = null };
                using (var reader = XmlReader.Create(stringReader, settings))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
        }
    }
}
