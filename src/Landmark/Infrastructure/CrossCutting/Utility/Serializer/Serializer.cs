using System;
using System.Data;
using Newtonsoft.Json;

namespace Landmark.Infrastructure.CrossCutting.Utility.Serializer
{
    /// <summary>
    /// Turns objects into text for storage (for example a user preference) and back. The text
    /// is JSON.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Writes value as its declared type.
        /// </summary>
        public static string SerializeResponse(object value, Type type)
        {
            return JsonConvert.SerializeObject(value, type, new JsonSerializerSettings());
        }

        /// <summary>
        /// Reads text written by SerializeResponse; null or blank text gives default(T).
        /// </summary>
        public static T DeserializeResponse<T>(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// Reached as Serializer.DataTableConverter by callers that see the class Serializer
        /// rather than the namespace; it forwards to the namespace's DataTableConverter.
        /// </summary>
        public static class DataTableConverter
        {
            public static DataTable ConvertByteArrayToDataTable(byte[] data)
            {
                return global::Landmark.Infrastructure.CrossCutting.Utility.Serializer.DataTableConverter.ConvertByteArrayToDataTable(data);
            }
        }
    }
}
