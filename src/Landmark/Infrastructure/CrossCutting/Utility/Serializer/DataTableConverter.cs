using System.Data;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Landmark.Infrastructure.CrossCutting.Utility.Serializer
{
    /// <summary>
    /// Reads the report data table that the application server sends as bytes
    /// (QueryService.GetReportDataTable). Two forms are read: the XML that
    /// DataTable.WriteXml(stream, XmlWriteMode.WriteSchema) writes, and a UTF-8 JSON array of row
    /// objects (as Newtonsoft.Json writes a DataTable).
    /// </summary>
    public static class DataTableConverter
    {
        /// <summary>
        /// Null or empty bytes give an empty table.
        /// </summary>
        public static DataTable ConvertByteArrayToDataTable(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return new DataTable();
            }

            string text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            if (text.StartsWith("<"))
            {
                var table = new DataTable();
                using (var reader = new StringReader(text))
                {
                    table.ReadXml(reader);
                }
                return table;
            }

            return JsonConvert.DeserializeObject<DataTable>(text) ?? new DataTable();
        }
    }
}
