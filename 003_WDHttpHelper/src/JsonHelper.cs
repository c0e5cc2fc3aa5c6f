/*
 * Converts between JSON text and objects with DataContractJsonSerializer, using UTF-8 in both
 * directions.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace WDHttpHelper
{
    public static class JsonHelper
    {
        /// <summary>
        /// For a type that is not enumerable, surrounding brackets are stripped, so a one-element
        /// array such as [{"a":1}] is read as the single object {"a":1}; Trim removes every leading
        /// and trailing bracket.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            if (!typeof(System.Collections.IEnumerable).IsAssignableFrom(typeof(T)))
                json = json.Trim('[', ']');
            var jsonMS = new MemoryStream(Encoding.UTF8.GetBytes(json));
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                var ret = (T)serializer.ReadObject(jsonMS);
                return ret;
            }
            finally
            {
                if (jsonMS != null)
                    jsonMS.Dispose();
            }
        }

        /// <summary>
        /// A null object throws at GetType.
        /// </summary>
        public static string Serialize(object objectToSerialize)
        {
            using (var memoryStream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(objectToSerialize.GetType());
                serializer.WriteObject(memoryStream, objectToSerialize);
                // Rewinds after writing so the reader returns the whole UTF-8 output.
                memoryStream.Position = 0;

                using (var reader = new StreamReader(memoryStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
