// Stand-in for Microsoft.Reporting.WebForms.ReportParameter (SSRS ReportViewer, which cannot be
// had): a named report parameter with one or more values.
using System.Collections.Generic;

namespace Microsoft.Reporting.WebForms
{
    public class ReportParameter
    {
        public ReportParameter(string name, string value)
            : this(name, new[] { value })
        {
        }

        public ReportParameter(string name, string[] values)
        {
            Name = name;
            Values = new List<string>(values ?? new string[0]);
        }

        public string Name { get; set; }

        public List<string> Values { get; private set; }
    }
}
