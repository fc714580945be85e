/*
 * Properties shared by report models: view title, report file name, per-user download file name,
 * named range errors and information messages.
 */
namespace LandmarkWeb.Models
{
    using System.Collections.Specialized;

    public interface IBasicReportProperties
    {
        string htmlViewTitle { get; set; }
        string crytalFileName { get; set; }
        string DownloadFileName(object userName);

        NameValueCollection nvRangeErrors { get; set; }

        StringCollection InformationMessages { get; set; }
        
    }
}
