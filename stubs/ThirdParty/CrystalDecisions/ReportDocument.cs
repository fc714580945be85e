// Stand-in for CrystalDecisions.CrystalReports.Engine.ReportDocument (SAP Crystal Reports
// runtime, which cannot be had). It does not lay out the .rpt design: it renders a plain PDF
// titled with the text of the report file (the application server's stand-in stores the query's
// description there) that lists every row of the data source it was given.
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
        private string _title;
        private DataTable _data;

        /// <summary>
        /// Loads the report design from a file, which must exist; its text is the report's title.
        /// </summary>
        public void Load(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("Report file not found.", filename);
            }
            _title = File.ReadAllText(filename).Trim();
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
            if (_title == null)
            {
                throw new InvalidOperationException("Load the report before exporting it.");
            }
            if (formatType != ExportFormatType.PortableDocFormat)
            {
                throw new NotSupportedException("Only PDF export is available.");
            }
            byte[] pdf = ReportPdf.Render(_title,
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
