using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;

namespace CoreClassLibrary
{
    /// <summary>
    /// JSON存取-主從式
    /// </summary>
    public static class JSONConvert
    {
        /// <summary>
        /// JSON format to object
        /// </summary>
        /// <typeparam name="T">object type</typeparam>
        /// <param name="jsonString">JSON format data</param>
        /// <returns></returns>
        public static T JSONToObj<T>(string jsonString)
        {
            DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream JsonMs = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            T obj = (T)dataContractJsonSerializer.ReadObject(JsonMs);
            JsonMs.Close();

            return obj;
        }

        /// <summary>
        /// object to JSON format 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string ToJSONStr(object item)
        {
            DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(item.GetType());
            using (var stream = new MemoryStream())
            {
                dataContractJsonSerializer.WriteObject(stream, item);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
