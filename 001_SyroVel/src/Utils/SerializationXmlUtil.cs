/*
 * Converts objects to and from XML text with XmlSerializer and to and from protobuf byte arrays
 * with protobuf-net. The XML pair works on strings, and SerializeXML writes into an in-memory
 * stream and decodes it as UTF-8. On the binary side, Serialize returns the stream's bytes, and
 * the public Deserialize passes the decoded object to a callback through the private overload,
 * which rejects null input.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ProtoBuf;

namespace SyroVel.Utils
{
    public class SerializationXmlUtil
    {
        /// <summary>
        /// Runs once before the class is first used, so every protobuf call below goes through the
        /// default runtime model with this option set.
        /// </summary>
        static SerializationXmlUtil()
        {
            ProtoBuf.Meta.RuntimeTypeModel.Default.AllowParseableTypes = true;
        }

        public static T DeserializeXML<T>(string objAsXml) where T : class
        {
            T oResultObj = null;
            try
            {
                using (StringReader reader = new StringReader(objAsXml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    byte[] byteArray = new byte[Encoding.UTF8.GetBytes(objAsXml).Length];
                    Encoding.UTF8.GetBytes(objAsXml, 0, objAsXml.Length, byteArray, 0);
                    new MemoryStream(byteArray);
                    oResultObj = (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return oResultObj;
        }

        public static string SerializeXML<T>(T obj)
        {
            string midResult = string.Empty;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps the serializer from
                    // adding its default xsi and xsd declarations to the root element.
                    ns.Add("", "");
                    
                    serializer.Serialize(writer, obj, ns);
                    
                    // GetBuffer can be longer than the written data, so only the first
                    // stream.Length bytes are decoded.
                    midResult = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return midResult;
        }

        public static byte[] Serialize<T>(T item)
        {
            MemoryStream memoryStream = new MemoryStream();
            Serializer.Serialize(memoryStream, item);
            return memoryStream.ToArray();
        }

        public static void Deserialize<T>(byte[] data, Action<T> onDeserialize, string entityName) where T : class
        {
            T oResultObj = null;
            try
            {
                // If decoding throws, the callback is never invoked.
                oResultObj = Deserialize<T>(data);
                onDeserialize.Invoke(oResultObj);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static T Deserialize<T>(byte[] data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The new stream starts at position 0, so decoding reads the whole array.
            return Serializer.Deserialize<T>(new MemoryStream(data));
        }
    }
}
