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
        /// Deserializes an object from the XML, or from the file it names when isFile is set;
        /// null when the XML is not well formed or not of the type.
        /// </summary>
        public static object DeSerialize(Type type, string xmlOrFile, bool isFile)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (TextReader reader = isFile ? (TextReader)new StreamReader(xmlOrFile) : new StringReader(xmlOrFile))
            {
                try
                {
                    return new XmlSerializer(type).Deserialize(XmlReader.Create(reader, settings));
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Deserializes an object from the XML; raises a UATException with the error code when the XML is invalid.
        /// </summary>
        public static object DeSerialize(Type type, string xml, enErrorCodes invalidXmlError)
        {
            object value = DeSerialize(type, xml, false);
            if (value == null)
            {
                throw new UATException(invalidXmlError);
            }
            return value;
        }
    }
}
