// Stand-in for Microsoft.Reporting.WebForms.ReportParameterInfo (SSRS ReportViewer, which cannot
// be had): a parameter the report definition declares, with its current values.
using System.Collections.Generic;

namespace Microsoft.Reporting.WebForms
{
    public class ReportParameterInfo
    {
        public string Name { get; set; }

        public List<string> Values { get; set; }
    }
}
