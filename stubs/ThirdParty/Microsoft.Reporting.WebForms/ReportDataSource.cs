// Stand-in for Microsoft.Reporting.WebForms.ReportDataSource (SSRS ReportViewer, which cannot be
// had): a data table bound to a data set name of the report.
using System.Data;

namespace Microsoft.Reporting.WebForms
{
    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        public DataTable Value { get; set; }
    }
}
