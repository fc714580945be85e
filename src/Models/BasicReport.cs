/*
 * Holds the range errors, information messages, report file name and view title shared by report
 * models. The constructor creates all four empty, so callers can add to them at once.
 * DownloadFileName returns an empty string unless a subclass overrides it.
 */
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;

namespace LandmarkWeb.Models
{
    public class BasicReport : IBasicReportProperties, IBasicReportMethods
    {
        public BasicReport()
        {
            nvRangeErrors = new NameValueCollection();
            InformationMessages = new StringCollection();
            crytalFileName = htmlViewTitle = string.Empty;
        }

        public NameValueCollection nvRangeErrors { get; set; }
        public StringCollection InformationMessages { get; set; }
        public string crytalFileName { get; set; }
        public string htmlViewTitle { get; set; }

        public virtual string DownloadFileName(object userName)
        {
            return string.Empty;
        }

        public virtual void CallFromAllPublicMethods()
        {
            // Clears both collections, so messages from an earlier call do not carry over.
            nvRangeErrors.Clear();
            InformationMessages.Clear();
        }

        public virtual void InformationMessagesAsHtmlDiv(string msg)
        {
            InformationMessages.Add(msg);
        }
    }
}
