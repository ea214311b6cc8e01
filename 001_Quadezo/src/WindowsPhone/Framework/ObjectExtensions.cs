/*
 * Converts objects to and from DataContractSerializer XML, as bytes or as UTF-8 strings.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace Quadezo.WindowsPhone.Framework
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts an object to bytes
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] ToBytes(this object obj)
        {
            // The serializer is built for the object's runtime type, so a null object throws
            // NullReferenceException from GetType.
            MemoryStream memStream = new MemoryStream();
            DataContractSerializer serializer = new
             DataContractSerializer(obj.GetType());
            serializer.WriteObject(memStream, obj);
            return memStream.ToArray();
        }

        /// <summary>
        /// Serializes object to a string
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string SerializeToString(this object obj)
        {
            MemoryStream mem_stream = new MemoryStream();
            DataContractSerializer serializer = new
             DataContractSerializer(obj.GetType());
            serializer.WriteObject(mem_stream, obj);
            mem_stream.Flush();

            // GetBuffer returns the stream's whole internal buffer, which can run past the written
            // data. Those unused zero bytes decode to '\0' characters, which the Trim below
            // strips.
            var bytes = mem_stream.GetBuffer();
            mem_stream.Close();

            var stringData = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            var str = stringData.Trim('\0');
            return str.Trim();
        }

        /// <summary>
        /// Deserialize a string to an object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns></returns>
        public static T Deserialize<T>(this string str)
        {
            MemoryStream mem_stream = new MemoryStream(Encoding.UTF8.GetBytes(str));
            // The string must hold XML written for T's data contract; it is read back as UTF-8.
            DataContractSerializer ser = new DataContractSerializer(typeof(T));
            return (T)ser.ReadObject(mem_stream);
        }
    }
}
