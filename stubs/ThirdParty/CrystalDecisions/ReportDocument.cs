// Stand-in for CrystalDecisions.CrystalReports.Engine.ReportDocument (SAP Crystal Reports
// runtime, which cannot be had). It does not lay out the .rpt design: it renders a plain PDF
// titled with the report's file name that lists every row of the data source it was given.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CrystalDecisions.Shared;
using LandmarkWeb.Stubs.ReportRendering;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string _fileName;
        private DataTable _data;

        /// <summary>
        /// Loads the report design from a file; the file must exist.
        /// </summary>
        public void Load(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("Report file not found.", filename);
            }
            _fileName = filename;
        }

        public void SetDataSource(DataTable dataTable)
        {
            _data = dataTable;
        }

        /// <summary>
        /// The report as a stream positioned at its start.
        /// </summary>
        public Stream ExportToStream(ExportFormatType formatType)
        {
            if (_fileName == null)
            {
                throw new InvalidOperationException("Load the report before exporting it.");
            }
            if (formatType != ExportFormatType.PortableDocFormat)
            {
                throw new NotSupportedException("Only PDF export is available.");
            }
            byte[] pdf = ReportPdf.Render(Path.GetFileNameWithoutExtension(_fileName),
                new List<KeyValuePair<string, string>>(),
                new[] { _data });
            return new MemoryStream(pdf);
        }

        public void Dispose()
        {
            _data = null;
        }
    }
}
