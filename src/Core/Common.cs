using System.IO;
using System.Xml.Serialization;

namespace Core
{
    public static class Common
    {
        /// <summary>
        /// Returns the XML text of the object, as XmlSerializer writes it.
        /// </summary>
        public static string Serialize<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
