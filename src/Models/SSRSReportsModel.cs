/*
 * Renders a stored report definition to PDF bytes for a Query using the local Report Viewer
 * engine. GetReportDocument writes the report file fetched through QueryService to a randomly
 * named temp path and binds the query's data table to the report's data source. It then has
 * LoadParameters fill parameters and renders. LoadParameters sets only parameters the report
 * declares, taking values from the logged-in user, the county logo setting and the query's own
 * parameters, each shaped by GetReportParameter. GetReportStream and GetReportBytes return the
 * same rendered output as a stream or as bytes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.Serializer;
using Microsoft.Reporting.WebForms;

namespace LandmarkWeb.Models
{
    public class SSRSReportsModel : IReportModel
    {
        private byte[] GetReportDocument(Query query)
        {
            var reportFile = Main.Instance().QueryService.GetReportFile(query);
            if (reportFile == null || reportFile.Length == 0)
            {
                // A missing or empty report file is only noted in the shared debug list here; the
                // method carries on.
                FromToReportModel.parmValuesForDebugOnly.Add("Error: Main.Instance().QueryService.GetReportFile(query)");
            }

            // The extension comes from the query, so the viewer reads the file as the right report
            // format.
            var pathToCustomizeReport = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "." + query.GetReportExtension();
            //write the file to a temp directory under a random name so it cannot be referenced by name
            if (File.Exists(pathToCustomizeReport))
            {
                try
                {
                    File.Delete(pathToCustomizeReport);
                }
                catch
                {
                    FromToReportModel.parmValuesForDebugOnly.Add("Error: Failed to delete " + pathToCustomizeReport);
                }
            }
            File.WriteAllBytes(pathToCustomizeReport, reportFile);

            var dataTableByteAray = Main.Instance().QueryService.GetReportDataTable(query, null);
            if (dataTableByteAray == null || dataTableByteAray.Length == 0)
            {
                // The query id goes into the message so a failed report can be traced.
                throw new Exception(@"Data Table empty for report - " + query.Id.ToString());
            }
            var dataTable = DataTableConverter.ConvertByteArrayToDataTable(dataTableByteAray);

            ReportViewer doc = null;
            doc = new ReportViewer {LocalReport = {ReportPath = pathToCustomizeReport, EnableExternalImages = true}};

            var dataSourceNames = doc.LocalReport.GetDataSourceNames();
            var dataSourceName = query.Code;
            // The table is bound under the first data source name in the report definition;
            // query.Code is used only when the report declares none.
            if (dataSourceNames.Count > 0) dataSourceName = dataSourceNames[0];

            doc.LocalReport.DataSources.Add(new ReportDataSource(dataSourceName, dataTable));


            LoadParameters(query, doc);
            return doc.LocalReport.Render("PDF");
        }

        private void LoadParameters(Query query, ReportViewer doc)
        {
            // Names are matched against the literal parameter names below with ordinal,
            // case-sensitive Contains.
            var parameters = doc.LocalReport.GetParameters().Select(x => x.Name);

            if (parameters.Contains("systemloggedinuserid"))
            {
                doc.LocalReport.SetParameters(new ReportParameter("systemloggedinuserid", Main.Instance().ServiceAgentActiveConnection.UserID.ToString()));
            }

            if (parameters.Contains("countylogo"))
            {
                doc.LocalReport.SetParameters(new ReportParameter("countylogo", Main.Instance().GetSettingValue.GetCountyLogo()));
            }
            // The user lookup feeds only the two user-name parameters; if it returns null, both
            // are left unset.
            var user = Main<User>.GetById(Main.Instance().ServiceAgentActiveConnection.UserID);
            if (user != null)
            {
                if (parameters.Contains("systemloggedinusername"))
                {
                    doc.LocalReport.SetParameters(new ReportParameter("systemloggedinusername", user.UserName));
                }
                if (parameters.Contains("systemloggedinuserfullname"))
                {
                    doc.LocalReport.SetParameters(new ReportParameter("systemloggedinuserfullname", user.FirstName.NullSafeTrim() + " " + user.LastName.NullSafeTrim()));
                }
            }

            // Query parameters the report does not declare are skipped.
            foreach (var qp in query.QueryParameters.Where(x => parameters.Contains(x.Parameter)))
            {
                doc.LocalReport.SetParameters(GetReportParameter(qp));
            }
        }

        private ReportParameter GetReportParameter(QueryParameter qp)
        {
            string paramName = qp.Parameter;
            string[] paramValue = new string[] { qp.ParamValue };
            if (qp.IsImage) //is to bring back as an image
            {
                // Image parameters send the base64 text in place of ParamValue.
                paramValue[0] = qp.ImageBase64;
            }
            else if (qp.AllSelect != null && (CultureInfo.CurrentCulture.CompareInfo.IndexOf(qp.ParamValue, ".id", CompareOptions.IgnoreCase) > 0 || qp.ParamValue == "ALL")) // .id means multiple selection
            {
                // Multi-select applies when the value is "ALL" or contains ".id" after its first
                // character. The parameter then gets every AllSelect entry except the current
                // value and blanks: ParamValue "ALL" with AllSelect {"ALL","A","B",""} becomes
                // {"A","B"}.
                paramValue = qp.AllSelect.Where(x => x != paramValue[0] && !string.IsNullOrWhiteSpace(x)).ToArray();
            }
            return new ReportParameter(qp.Parameter, paramValue);
        }

        public Stream GetReportStream(Query query)
        {
            return new MemoryStream(GetReportDocument(query));
        }

        public byte[] GetReportBytes(Query query)
        {
            return GetReportDocument(query);
        }
    }
}
