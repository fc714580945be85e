/*
 * Base model for reports filtered by a date range. It defaults to the last 90 days, reports an
 * error when the range is reversed, finds the stored query whose code equals the report name, and
 * writes the dates into that query's parameters. Init must run before use, because it creates the
 * message collections. Each written parameter value is also recorded in one static list shared by
 * every instance, and each Init clears that list.
 */
namespace LandmarkWeb.Models
{
    using System.Collections.Specialized;
    using global::Landmark.Domain.MainModule.Entities;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System;
    using global::Landmark.Application.MainModule;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using LandmarkWeb.Common;


    public class FromToReportModel : IFromToReportModel
    {
        /// <summary>
        /// Static, so one list serves every report model in the process, and Init on any instance
        /// empties it.
        /// </summary>
        public static StringCollection parmValuesForDebugOnly = new StringCollection();

        public NameValueCollection nvRangeErrors { get; set; }
        public StringCollection InformationMessages { get; set; }
        public string crytalFileName { get; set; }
        public string htmlViewTitle { get; set; }

        [DisplayName("From")]
        [DataType(DataType.Date)]
        [DateAttributeNotFutureDate]
        public DateTime dateFrom { get; set; }

        [DisplayName("To")]
        [DataType(DataType.Date)]
        [DateAttributeNotFutureDate]
        public DateTime dateTo { get; set; }

        protected virtual void Init()
        {
            crytalFileName      = "FromToReportModel";
            htmlViewTitle       = "FromToReportModel Title";
            // Both ends keep the current time of day. Called at noon, dateFrom is noon 90 days
            // earlier and dateTo is now.
            dateFrom            = DateTime.Now.AddDays(-90);
            dateTo              =DateTime.Now;
            nvRangeErrors       = new NameValueCollection();
            InformationMessages = new StringCollection();
            parmValuesForDebugOnly.Clear();
        }

        public virtual void CallFromAllPublicMethods()
        {
            // Clears only the range errors; information messages stay.
            nvRangeErrors.Clear();
        }
        public virtual void InformationMessagesAsHtmlDiv(string msg)
        {
            InformationMessages.Add(msg);
        }
        public virtual StringCollection DomainErrors()
        {
            StringCollection sc = new StringCollection();

            // Equal dates pass; only a From date later than the To date adds the single message.
            if (dateFrom > dateTo)
            {
                sc.Add(string.Format("From date {0} cannot be greater than To date {1}.",
                dateFrom.ToShortDateString(),
                dateTo.ToShortDateString()));
            }
            return sc;
        }

        /// <summary>
        /// Builds "&lt;user&gt;_&lt;report&gt;_&lt;from&gt; to &lt;to&gt;.pdf". A null user becomes
        /// "Anonymous", ".com" and ".COM" are removed while other casings stay, and '@' becomes
        /// '_'. The report name loses its extension, so "report.rpt" gives "report". The dates use
        /// the current culture's short format.
        /// </summary>
        public string DownloadFileName(object objUserName)
        {
            if (objUserName == null) objUserName = "Anonymous";

            string cleanedupUserName =
                objUserName.ToString().Replace(".com", string.Empty).Replace(".COM", string.Empty).Replace(@"@", "_");

            return string.Format(@"{0}_{1}_{2} to {3}.pdf",
             cleanedupUserName, Path.GetFileNameWithoutExtension(crytalFileName), dateFrom.ToShortDateString(), dateTo.ToShortDateString());
        }

        public virtual Query GetReportQuery()
        {
            Query q = null;
            try
            {
                // Query codes are trimmed and lowercased, but the report name is only lowercased,
                // so a name with surrounding spaces matches nothing.
                q = Main.Instance().QueryService.GetAllQueries().FirstOrDefault(t => t.Code.Trim().ToLower() ==
                                                                                    crytalFileName.ToLower());
            }
            catch (Exception ex)
            {
                // The full exception goes to the log; the rethrown one carries only the message.
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                throw new Exception(ex.Message);
            }
            // A missing query also throws, so this method returns a query or throws.
            if (q == null)
            {
                throw new Exception("Query for report " + crytalFileName + " not found");
            }
            return q;
        }

        public virtual void UpdateReportParameters(Query query)
       {
            foreach (QueryParameter qp in query.QueryParameters)
            {
                // Names are matched after trimming and lowercasing, so " BeginDate " and
                // "datefrom" both take dateFrom. Parameters with other names keep their values and
                // are not recorded.
                string parm = qp.Parameter.NullSafeTrim().ToLower();
                string actualValue = string.Empty;
                switch (parm)
                {
                    case "begindate":
                    case "datefrom":
                        qp.ParamValue = dateFrom.ToShortDateString();
                        actualValue = qp.ParamValue;
                        break;
                    case "enddate":
                    case "dateto":
                        qp.ParamValue = dateTo.ToShortDateString();
                        actualValue = qp.ParamValue;
                        break;
                }//SWITCH
                if (!string.IsNullOrWhiteSpace(actualValue))
                {
                    parmValuesForDebugOnly.Add(string.Format(@"Parm Name [{0}={1}]", parm, actualValue));
                }
            } //foreach
       }//UpdateReportParameters
    }
}
