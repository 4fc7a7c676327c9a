/*
 * Static helpers that turn an object of type T into XML, written to a file or returned as a
 * string, and read T back from a file or a string with XmlSerializer. A new XmlSerializer is built
 * for typeof(T) on each call. Game.GetGame uses DeserializeToObject to load levels.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Assets.Scripts
{
    class XmlSerializerWrapper
    {
        public static void SerializeToXml<T>(T objectToSerialize, string filePath)
        {
            using(var fs = new FileStream(filePath, FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(fs, objectToSerialize);
                fs.Position = 0;
            }
        }

        public static string SerializeToXml<T>(T objectToSerialize)
        {
            using(var writer = new StringWriter())
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, objectToSerialize);
                // StringWriter uses UTF-16, so the returned XML declares that encoding.
                return writer.ToString();
            }
        }

        public static T DeserializeToObjectFromFile<T>(string filePath)
        {
            using(StreamReader sr = new StreamReader(filePath))
            {
                try
                {
                    if(!filePath.Length.Equals(0))
                    {
                        var xmlReader = new System.Xml.XmlTextReader(sr);
                        // With no XmlResolver, the reader resolves no external entities or DTDs.
                        xmlReader.XmlResolver = null;
                        var serializer = new XmlSerializer(typeof(T));
                        return (T)serializer.Deserialize(xmlReader);
                    }
                    return default(T);
                }
                catch(InvalidOperationException ex)
                {
                    throw ex;
                }
            }
        }

        public static T DeserializeToObject<T>(string xml)
        {
            using(var xmlReader = new System.Xml.XmlTextReader(new StringReader(xml)))
            {
                try
                {
                    xmlReader.XmlResolver = null;
                    var serializer = new XmlSerializer(typeof(T));
                    // Malformed XML or a type mismatch raises InvalidOperationException, which is
                    // passed on to the caller.
                    return (T)serializer.Deserialize(xmlReader);
                }
                catch(InvalidOperationException ex)
                {
                    throw ex;
                }
            }
        }
    }
}
