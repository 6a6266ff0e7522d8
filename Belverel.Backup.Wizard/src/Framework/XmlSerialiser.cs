using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Belverel.Framework.Xml
{
    /// <summary>
    /// Writes an object to an XML file and reads it back with XmlSerializer.
    /// </summary>
    public static class XmlSerialiser
    {
        public static void Serialise(object value, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            using (StreamWriter writer = File.CreateText(fileName))
            {
                serializer.Serialize(writer, value);
            }
        }

        public static T Deserialise<T>(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
