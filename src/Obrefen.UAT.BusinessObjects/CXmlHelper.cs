using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// Reads and writes the business objects as XML, to a string or to a file.
    /// </summary>
    internal static class CXmlHelper
    {
        /// <summary>
        /// Serializes the object; to the file when a file name is given, and returns the XML.
        /// </summary>
        public static string Serialize(object value, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, value);
            string xml = writer.ToString();
            if (fileName != null && fileName != "")
            {
                File.WriteAllText(fileName, xml);
            }
            return xml;
        }

        /// <summary>
        /// Deserializes an object from the XML, or from the file it names when isFile is set.
        /// </summary>
        public static object DeSerialize(Type type, string xmlOrFile, bool isFile)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (TextReader reader = isFile ? (TextReader)new StreamReader(xmlOrFile) : new StringReader(xmlOrFile))
            {
                return new XmlSerializer(type).Deserialize(XmlReader.Create(reader, settings));
            }
        }
    }
}
