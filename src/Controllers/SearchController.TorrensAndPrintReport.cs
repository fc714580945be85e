/*
 * Runs the Torrens title search and the print-report actions of the search controller.
 * TorrenSearch sends the posted fields to the search service and turns the non-empty criteria into
 * a readable description. It stores the results and that description in session and sets ViewBag
 * values for the ResultsPaged partial. SetPrintReportIds saves the selected ids in session.
 * PrintReport later keeps only the ids found in the session's "SearchResults" and runs the summary
 * or detailed query as a PDF. Other helpers build data-table rows, record a page length, count
 * pages and toggle a split-view flag.
 */
namespace LandmarkWeb.Controllers
{
    using Landmark.Domain.MainModule.Entities;
    using Landmark.ServiceAgents;
    using LandmarkWeb.Models;
    using LandmarkWeb.Models.Search;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Web.Mvc;
    using System.Web.UI;

    public partial class SearchController : _FenrizaBaseController
    {
        [HttpPost]
        public PartialViewResult TorrenSearch(string ownername, DateTime? datefiledfrom, DateTime? datefiledTo, long? certnumberfrom, long? certnumberto, long? volume, long? page, string afn,
            string legal, string additions, string block, string lots, string section, string township, string range)
        {
            new CommonSearch().TimedOutTest();
            var results = Main.Instance().SearchService.GetTorrenResults(new TorrenSearchFilter
            {
                Additions = additions,
                AFN = afn,
                Block = block,
                CertNumFrom = certnumberfrom,
                CertNumTo = certnumberto,
                DateFrom = datefiledfrom,
                DateTo = datefiledTo,
                Legal = legal,
                Lots = lots,
                OwnerName = ownername,
                Page = page,
                Range = range,
                Section = section,
                Township = township,
                Volume = volume,
            });
            // Only criteria with a non-blank value appear, in the fixed order of the array below.
            // For example, owner "Smith" and volume 12 give: Your Torren Search for Owner "Smith"
            // Volume "12"  returned the following results: (two spaces, since each part ends in a
            // space).
            string searchDescription = "Your Torren Search for ";

            var searchOptoins = new[]
            {
                new Tuple<string, string>("Owner", ownername),
                new Tuple<string, string>("Date Filed From", datefiledfrom != null ? datefiledfrom.Value.ToShortDateString() : null),
                new Tuple<string, string>("Date Filed To", datefiledTo != null ? datefiledTo.Value.ToShortDateString() : null),
                new Tuple<string, string>("Cert # From", certnumberfrom != null ? certnumberfrom.Value.ToString() : null),
                new Tuple<string, string>("Cert # To", certnumberto != null ? certnumberto.Value.ToString() : null),
                new Tuple<string, string>("Volume", volume != null ? volume.Value.ToString() : null),
                new Tuple<string, string>("Page", page != null ? page.Value.ToString() : null),
                new Tuple<string, string>("AFN", afn),
                new Tuple<string, string>("Legal", legal),
                new Tuple<string, string>("Additions", additions),
                new Tuple<string, string>("Block", block),
                new Tuple<string, string>("Lots", lots),
                new Tuple<string, string>("Section", section),
                new Tuple<string, string>("Township", township),
                new Tuple<string, string>("Range", range),
            };

            //search options to description
            searchDescription = searchDescription +
                                string.Join("",
                                    searchOptoins.Where(x => !string.IsNullOrWhiteSpace(x.Item2))
                                                 .Select(x => x.Item1 + " \"" + x.Item2 + "\" "));
            
            searchDescription += " returned the following results:";
            
            // The same description is kept in session and in ViewBag.SearchDescriptionForUser
            // below.
            Session["SearchDescriptionForUser"] = searchDescription;
            
            new CommonSearch().RedirectIfNotDisclaimerAccepted();

            ViewBag.TorrenSearch = true;
            ViewBag.HiddenColumns = Main.Instance().GetSettingValue.WebHiddenSearchResultColumns();
            // All results come back as one set, so no page count or extra-results flag is set, and
            // the total and shown counts are equal.
            ViewBag.PageCount = 0;
            ViewBag.ExtraResults = false;
            ViewBag.TotalResultCount = results.Count;
            ViewBag.ResultCount = results.Count;
            ViewBag.ShowCount = true;
            ViewBag.SearchDescriptionForUser = searchDescription;
            ViewBag.ShowParcelSearchSection = Main.Instance().GetSettingValue.ShowParcelSearchSection();

            // The raw results are kept under their own session key. PrintReport reads
            // "SearchResults" instead.
            Session["TorrenSearchResults"] = results;
            SetupPrintReports();

            return PartialView("ResultsPaged", "");
        }

        /// <summary>
        /// ViewBag.PrintReports is set only when at least one report query exists. Index 0 tells
        /// whether the summary query exists and index 1 the detailed one. With neither,
        /// ViewBag.PrintReports is left unset.
        /// </summary>
        private void SetupPrintReports()
        {
            var sumQuery = MvcApplication.Queries.FirstOrDefault(x => "webresultsummary".Equals(x.ProgramControl, StringComparison.CurrentCultureIgnoreCase));
            var detailQuery = MvcApplication.Queries.FirstOrDefault(x => "webresultdetailed".Equals(x.ProgramControl, StringComparison.CurrentCultureIgnoreCase));

            if (sumQuery != null || detailQuery != null)
            {
                ViewBag.PrintReports = new List<bool>(2);
                ViewBag.PrintReports.Add(sumQuery != null);
                ViewBag.PrintReports.Add(detailQuery != null);
            }
        }

        /// <summary>
        /// Each result becomes a row whose keys are column indexes "0" to "12", plus DT_RowId and
        /// DT_RowClass. Each Add passes the display text and the raw value. Adding or removing a
        /// column shifts the index key of every later column.
        /// </summary>
        private List<Models.Search.WebSearchResults> GetTorrenJsonResults(List<TorrenSearchResult> results)
        {
            int rowcounter = 0;
            var jsonResults = new List<Models.Search.WebSearchResults>();
            foreach (var tresult in results)
            {
                int columncounter = 0;
                string rowclass = "";
                
                // The counter starts at 1, so the 2nd, 4th and later even rows get the "even"
                // class.
                rowcounter++;
                //apply class
                if (rowcounter % 2 == 0)
                    rowclass = "even result torrenresult";
                else
                    rowclass = "result torrenresult";

                var webResult = new WebSearchResults(null, null, false);

                // Column 0 holds a row-number marker, for example "nobreak_3" for the third row.
                webResult.Add((columncounter++).ToString(), "nobreak_" + rowcounter.ToString(), rowcounter);

                // The icon id carries the TorrenId, so a view can mark that row as viewed.
                webResult.Add((columncounter++).ToString(), string.Format("<i id='eye_{0}' class='' aria-hidden='true' title='Viewed'></i>", tresult.TorrenId), tresult.TorrenId);

                webResult.Add((columncounter++).ToString(), (tresult.CertificateNumber != null ? tresult.CertificateNumber.Value.ToString() : ""), tresult.CertificateNumber);

                webResult.Add((columncounter++).ToString(), (tresult.CertificateDate != null ? tresult.CertificateDate.Value.ToShortDateString() : ""), tresult.CertificateDate);
                webResult.Add((columncounter++).ToString(), (tresult.VolumeNumber != null ? tresult.VolumeNumber.Value.ToString() : ""), tresult.VolumeNumber);
                webResult.Add((columncounter++).ToString(), (tresult.PageNumber != null ? tresult.PageNumber.ToString() : ""), tresult.PageNumber);

                webResult.Add((columncounter++).ToString(), tresult.OwnerName, tresult.OwnerName);
                webResult.Add((columncounter++).ToString(), tresult.Status, tresult.Status);

                webResult.Add((columncounter++).ToString(), tresult.Section, tresult.Section);
                webResult.Add((columncounter++).ToString(), tresult.Township, tresult.Township);
                webResult.Add((columncounter++).ToString(), tresult.Range, tresult.Range);
                webResult.Add((columncounter++).ToString(), tresult.Additions, tresult.Additions);

                // The last column and DT_RowId both carry the TorrenId, as "hidden_{id}" and
                // "doc_{id}".
                webResult.Add((columncounter++).ToString(), "hidden_" + tresult.TorrenId.ToString(), tresult.TorrenId);

                webResult.Add("DT_RowId", "doc_" + tresult.TorrenId.ToString(), tresult.TorrenId);
                webResult.Add("DT_RowClass", rowclass, tresult.TorrenId);

                jsonResults.Add(webResult);
            }

            return jsonResults;
        }
        
        /// <summary>
        /// A null value is treated as "0". A non-numeric value, zero or a negative value fails the
        /// check below, so the earlier session value stays. A positive value is stored as the
        /// original string, for example "50".
        /// </summary>
        public EmptyResult UpdateSessionDisplayLength(string displayLength)
        {
            int parsedLength = 0;
            if (displayLength == null)
            {
                displayLength = "0";
            }

            int.TryParse(displayLength, out parsedLength);

            if (parsedLength > 0)
            {
                Session["displayLengthThisSession"] = displayLength;
            }

            return new EmptyResult();
        }
        
        /// <summary>
        /// Ceiling division into pages of 25: 0 gives 0, 25 gives 1, 26 gives 2.
        /// </summary>
        private long GetPaginationLength(long resultCount)
        {
            long pageCount = 0;
            if (resultCount % 25 == 0)
            {
                pageCount = resultCount / 25;
            }
            else
            {
                pageCount = resultCount / 25 + 1;
            }

            return pageCount;
        }

        [HttpPost]
        public void SetPrintReportIds(string ids)
        {
            // Empty entries are dropped, so "3,,7" gives [3, 7]. A null input stores an empty
            // list. A non-numeric entry makes Convert.ToInt64 throw.
            string[] delim = ids?.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            Session["PrintReportIds"] = delim == null ? new List<long>() : delim.Select(x => Convert.ToInt64(x)).ToList();
        }

        /// <summary>
        /// Needs SetPrintReportIds to have run earlier in the session, since the stored id list is
        /// cast and read without a null check.
        /// </summary>
        public ActionResult PrintReport(string type)
        {
            var results = Session["SearchResults"] as IEnumerable<ISearchResult>;

            if (results == null)
                return Content("No Search Results");

            // Only selected ids that match a DocumentId in the session results are kept. They are
            // joined as "3,7" for the query parameter.
            var reportIds = string.Join(",", ((List<long>)Session["PrintReportIds"]).Where(x => results.Any(y => y.DocumentId == x)));

            Query query = null;
            // The type match is case-sensitive. Any value other than "summary" or "detailed"
            // leaves the query null and returns "Invalid Query".
            if (type == "summary")
                query = MvcApplication.Queries.FirstOrDefault(x => "webresultsummary".Equals(x.ProgramControl, StringComparison.CurrentCultureIgnoreCase));
            if (type == "detailed")
                query = MvcApplication.Queries.FirstOrDefault(x => "webresultdetailed".Equals(x.ProgramControl, StringComparison.CurrentCultureIgnoreCase));

            if (query == null)
                return Content("Invalid Query");

            // The parameter name is matched case-sensitively. If a query has no "documentid"
            // parameter, it runs without the id filter.
            var documentQueryParam = query.QueryParameters.FirstOrDefault(x => "documentid".Equals(x.Parameter));
            if (documentQueryParam != null)
                documentQueryParam.ParamValue = reportIds;

            // The report model is chosen by the lower-cased QueryType. This lookup happens outside
            // the try block below.
            var report = Main.ReportModels[query.QueryType.ToLower()];

            try
            {
                // The PDF is named after the query's Description.
                return File(report.GetReportStream(query), "application/pdf", query.Description + ".pdf");
            }
            catch (Exception ex)
            {
                // Errors while building the report stream are logged, and the user is sent to
                // Home/Error.
                MvcApplication.LogError(ex);
                return RedirectToAction("Error", "Home");
            }
        }

        /// <summary>
        /// When alreadySplit is false, the flag is always set to true. When it is true, the stored
        /// flag is flipped. A missing session value converts to false, so the first flip gives
        /// true. The method returns the new state.
        /// </summary>
        public bool SplitView(bool alreadySplit)
        {
            Session["SplitView"] = alreadySplit ? !Convert.ToBoolean(Session["SplitView"]) : true;

            return Convert.ToBoolean(Session["SplitView"]);
        }
    }

}
