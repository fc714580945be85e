// Stand-in for Microsoft.Reporting.WebForms.ReportViewer (the SSRS ReportViewer control, which
// cannot be had): only the LocalReport it carries is used.
namespace Microsoft.Reporting.WebForms
{
    public class ReportViewer
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
        }

        public LocalReport LocalReport { get; set; }
    }
}
