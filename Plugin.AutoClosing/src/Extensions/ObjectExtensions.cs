/*
 * Serializes objects to JSON text, in the form stored as order external data, or to XML text.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Plugin.AutoClosing.App.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object source, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented)
        {
            // Null values are written, reference cycles are skipped rather than throwing, and no
            // $id or $ref markers are added.
            var settings = new JsonSerializerSettings
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            
            // A null source gives an empty string rather than the JSON text "null".
            return source == null ? string.Empty : JsonConvert.SerializeObject(source, settings);
        }
        public static string ToXml<T>(this T source)
            where T : class
        {
            // The serializer is built for the static type T, not the runtime type of source.
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, source);
                return stringWriter.ToString();
            }
        }
    }
}
