/*
 * Builds a PDF from a Crystal Reports definition for a query. GetReportDocument fetches the report
 * definition bytes and a serialized data table from the query service. It writes the definition to
 * a temp file, because ReportDocument.Load takes a path, then binds the table. It returns the
 * document together with that file's path. GetReportStream exports the document to PDF and then
 * deletes the file, and GetReportBytes copies the exported stream into an array with ReadFully.
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.Serializer;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System;
using System.Data;
using System.IO;

namespace LandmarkWeb.Models
{
    public class CrystalReportsRun : IReportModel
    {
        private Tuple<ReportDocument, string> GetReportDocument(Query query)
        {
            byte[] reportBodyBytes = Main.Instance().QueryService.GetReportFile(query);

            // A missing definition is only recorded in the debug list; execution carries on to the
            // file write below.
            if (reportBodyBytes == null || reportBodyBytes.Length == 0) FromToReportModel.parmValuesForDebugOnly.Add("Error: Main.Instance().QueryService.GetReportFile(query)");

            var tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

            try
            {
                //ReportDocument.Load requires a file name so write the report body into a temp file

                string rptFile = tempPath + "." + query.GetReportExtension();

                // A leftover file with the same name is removed first; if deletion fails, the
                // failure is logged and WriteAllBytes still overwrites the file.
                if (File.Exists(rptFile))
                {
                    try
                    {
                        File.Delete(rptFile);
                    }
                    catch
                    {
                        FromToReportModel.parmValuesForDebugOnly.Add("Error: Failed to delete " + rptFile);
                    }
                }
                System.IO.File.WriteAllBytes(rptFile, reportBodyBytes);

                byte[] dataTableBytes = Main.Instance().QueryService.GetReportDataTable(query, null);

                // An empty data table aborts the report with an exception that names the query Id,
                // before any ReportDocument is created.
                if (dataTableBytes == null || dataTableBytes.Length == 0)
                    throw new Exception("Data Table empty for report - " + query.Id);

                DataTable dataTable = DataTableConverter.ConvertByteArrayToDataTable(dataTableBytes);

                ReportDocument reportDocument = new ReportDocument();
                reportDocument.Load(rptFile);
                reportDocument.SetDataSource(dataTable);

                // The caller owns both items: it must dispose the document and delete the report
                // file, which carries the extension and so is not the path removed in the finally
                // block.
                return new Tuple<ReportDocument, string>(reportDocument, rptFile);
            }
            finally
            {
                try { File.Delete(tempPath); } catch { }
            }
        }

        public Stream GetReportStream(Query query)
        {
            var t = GetReportDocument(query);
            try
            {
                // The document is disposed once the export returns; the exported stream stays
                // usable and belongs to the caller.
                using (ReportDocument reportDocument = t.Item1)
                {
                    var memoryStream = reportDocument.ExportToStream(ExportFormatType.PortableDocFormat);
                    return memoryStream;
                }
            }
            finally
            {
                // This runs after the document is disposed, so Crystal no longer holds the file;
                // delete errors are ignored.
                try { File.Delete(t.Item2); } catch { }
            }
        }

        public byte[] GetReportBytes(Query query)
        {
            using (Stream memoryStream = GetReportStream(query))
            {
                return ReadFully(memoryStream);
            }
        }

        /// <summary>
        /// Copies from the stream's current position to its end in 16 KB chunks; for example, a 40
        /// KB stream is read as 16, 16 and 8 KB, and the fourth Read returns 0.
        /// </summary>
        public byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                byte[] buffer = new byte[16 * 1024];
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    ms.Write(buffer, 0, read);
                return ms.ToArray();
            }
        }
    }
}
