/*
 * Serves paged search results and builds print and export output from results held in session.
 * GetResultsForPage either sets up paged display when a fetch count is configured, or runs the
 * whole search and stores the list in session. GetSearchResultsExport turns the filtered session
 * rows into HTML table rows and saves the chosen columns and headers, which PrintResults reads
 * back when format is "export" to build the spreadsheet. PrintMyList and ExportMyList do the same
 * from the document list in session, taking columns and headers from its first entry for every
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Ganss.XSS;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using LandmarkWeb.Models.Search;
using Newtonsoft.Json;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        /// <summary>
        /// Fills ViewBag and session display settings, then returns the ResultsPaged partial view
        /// in both branches.
        /// </summary>
        public PartialViewResult GetResultsForPage(int pageNumber)
        {
            Session["SplitView"] = false;

            // A failed captcha returns before any results or display settings are touched; only
            // SplitView has been reset.
            if (!CheckCaptcha(false))
                return PartialView("InvalidCaptcha");

            int resultsCount;
            int pagesLeftToDisplayCount;

            // The counts come back through out parameters and are only used by ConductSearch in
            // the non-paged branch below.
            SetResults(pageNumber, out resultsCount, out pagesLeftToDisplayCount);
            SetupPrintReports();

            // A positive fetch count means no results are loaded here: the search list is cleared
            // and LastId is reset to "1".
            if (Main.Instance().GetSettingValue.SearchResultsFetchCount > 0)
            {
                ViewBag.SearchDescriptionForUser = (string)Session["SearchDescriptionForUser"];
                ViewBag.SearchType = ((SearchFilter)Session["SearchFilter"])?.SearchType;
                ViewBag.ECommerce = SetECommerce();

                ViewBag.TorrenSearch = false;
                ViewBag.ShowAddToCartButtons = ShowAddToCartButtons();
                ViewBag.HiddenColumns = Main.Instance().GetSettingValue.WebHiddenSearchResultColumns();

                Session["ShowTownInSearch"] = Main.Instance().GetSettingValue.GetShowTownInSearch();
                Session["ShowLocationInSearch"] = Main.Instance().GetSettingValue.GetShowLocationInSearch();
                Session["ShowImageCountInSearch"] = Main.Instance().GetSettingValue.GetShowImageCountInSearch();

                ViewBag.ShowParcelSearchSection = Main.Instance().GetSettingValue.ShowParcelSearchSection();

                // Clearing these keeps a previous search's list and page from staying in session.
                Session["SearchResults"] = null;
                Session["Search_LastPageVisited"] = null;

                Session["LastId"] = "1";

                return PartialView("ResultsPaged", "");
            }

            var results = new List<SearchResult>();

            if (Session["SearchFilter"] != null)
            {
                ViewBag.SearchDescriptionForUser = (string)Session["SearchDescriptionForUser"];

                // ConductSearch gets the empty list and its return value replaces it; with no
                // filter in session, results stay empty.
                results = ConductSearch(pageNumber, resultsCount, pagesLeftToDisplayCount, results);
            }

            // Only multiple searches are sorted, ascending by ConsiderationWithValue; a missing
            // filter gives a null SearchType, so nothing is sorted.
            if (((SearchFilter)Session["SearchFilter"])?.SearchType == SearchTypeEnum.MultipleSearch)
                results = results.OrderBy(x => x.ConsiderationWithValue).ToList();

            Session["SearchResults"] = results;
            Session["Search_LastPageVisited"] = int.MaxValue;

            ViewBag.ECommerce = SetECommerce();
            ViewBag.ShowAddToCartButtons = ShowAddToCartButtons();

            ViewBag.TorrenSearch = false;
            ViewBag.HiddenColumns = Main.Instance().GetSettingValue.WebHiddenSearchResultColumns();

            Session["ShowTownInSearch"] = Main.Instance().GetSettingValue.GetShowTownInSearch();
            Session["ShowLocationInSearch"] = Main.Instance().GetSettingValue.GetShowLocationInSearch();
            Session["ShowImageCountInSearch"] = Main.Instance().GetSettingValue.GetShowImageCountInSearch();

            ViewBag.ShowParcelSearchSection = Main.Instance().GetSettingValue.ShowParcelSearchSection();

            return PartialView("ResultsPaged", "");
        }

        [HttpPost]
        public JsonResult GetSearchResultsExport(string cols, string headers)
        {
            // With no filtered list in session, the response has cnt 0 and empty data.
            var values = Session["SearchResults_Filtered"] as List<WebSearchResults>;

            var resultsData = new StringBuilder();

            var zebra = false;

            var counter = 1;

            // Only the brackets are removed and the text is split on commas with no trimming, so
            // each entry must equal a result key exactly.
            var export_cols = cols.Replace("[", "").Replace("]", "").Split(',');

            Session["SearchResutls_Filtered_Columns"] = cols.Replace("[", "").Replace("]", "").Split(',');
            // These saved columns and headers are what PrintResults reads for its export branch.
            Session["SearchResutls_Filtered_Headers"] = JsonConvert.DeserializeObject<string[]>(headers);

            if (values != null)
            {
                foreach (var searchResults in values)
                {
                    // Rows alternate: the first row is plain, the second is gray, and so on.
                    resultsData.Append(zebra ? "<tr style='background-color: gainsboro;'>" : "<tr>");
                    zebra = !zebra;

                    // The first cell is a running row number starting at 1.
                    resultsData.Append(string.Format("<td>{0}</td>", counter++));

                    foreach (var cs in export_cols)
                    {
                        // A column with no matching key gives a null value and so an empty cell.
                        var val = (searchResults.FirstOrDefault(x => x.Key == cs))?.Value;

                        val = val?.Replace("unclickable_", "").Replace("hidden_", "").Replace("nobreak_","");
                        if (val?.Contains("_PLUS_") ?? false)
                        {
                            // Cuts at two characters before the marker, e.g. "ab12_PLUS_c" has the
                            // marker at index 4, so it keeps Substring(0, 2) = "ab".
                            val = val.Substring(0, val.IndexOf("_PLUS_") - 2);
                        }

                        resultsData.Append("<td>" + val + "</td>");
                    }

                    resultsData.Append("</tr>");
                }
            }

            var jsonResult = Json(new { cnt = values?.Count ?? 0, data = resultsData.ToString() });
            // Raised to the largest value so big result tables are not refused by the serializer's
            // length limit.
            jsonResult.MaxJsonLength = int.MaxValue;

            return jsonResult;
        }

        /// <summary>
        /// Request validation is off so the posted HTML fragment reaches the action; the sanitizer
        /// below filters it instead.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult PrintResults(string resultsToPrint, string format, string filter)
        {
            // Uses the rows, columns and headers left in session by GetSearchResultsExport; if
            // that has not run, the missing values reach ExportToExcel as null.
            if (format == "export")
            {
                var results = Session["SearchResults_Filtered"] as List<WebSearchResults>;
                var cols = Session["SearchResutls_Filtered_Columns"] as string[];
                var headers = Session["SearchResutls_Filtered_Headers"] as string[];

                return ExportToExcel(results, cols, headers);
            }

            // The posted rows are wrapped in a table before sanitizing, so the fragment is parsed
            // in table context.
            resultsToPrint = "<table id=\"idprintResultsTable\" class=\"table table-striped\" style=\"border-collapse:collapse; border: 1px solid black; margin-top: 25px\">" + resultsToPrint;
            resultsToPrint += "</table>";


            // Beyond the sanitizer's defaults, class and id attributes are kept and form and input
            // tags are dropped.
            var sanitizer = new HtmlSanitizer();

            sanitizer.AllowedAttributes.Add("class");
            sanitizer.AllowedAttributes.Add("id");

            sanitizer.AllowedTags.Remove("form");
            sanitizer.AllowedTags.Remove("input");

            resultsToPrint = sanitizer.Sanitize(resultsToPrint);

            ViewBag.Format = format;
            ViewBag.ResultsToPrint = resultsToPrint;
            ViewBag.Filter = filter;

            return View();
        }

        public ActionResult ExportMyList()
        {
            var list = DocumentController.GetDocumentListFromSession(Session);

            // An empty list gives an empty response; otherwise the first entry's columns and
            // headers apply to every row.
            if (list.Count == 0)
                return new EmptyResult();
            else
                return ExportToExcel(list.Select(x => x.Search).ToList(), list[0].Columns, list[0].Header);
        }

        public ActionResult PrintMyList()
        {
            var list = DocumentController.GetDocumentListFromSession(Session);

            if (list.Count == 0)
                return new EmptyResult();
            else
            {
                var searchResults = list.Select(x => x.Search).ToList();

                var bodyScripts = new StringBuilder();

                var zebra = false;

                var counter = 1;

                // The leading "#" header matches the row number cell added to each row.
                bodyScripts.Append("<thead><th>#</th>");
                foreach (var header in list[0].Header)
                    bodyScripts.Append("<th>").Append(header).Append("</th>");
                bodyScripts.Append("</thead></tr><tbody>");

                foreach (var searchResult in searchResults)
                {
                    bodyScripts.Append(zebra ? "<tr style='background-color: gainsboro;'>" : "<tr>");
                    zebra = !zebra;

                    bodyScripts.Append(string.Format("<td>{0}</td>", counter++));

                    foreach (var column in list[0].Columns)
                    {
                        var val = (searchResult.FirstOrDefault(x => x.Key == column))?.Value;

                        val = val?.Replace("unclickable_", "").Replace("hidden_", "").Replace("nobreak_", "");
                        // Same value cleanup as in GetSearchResultsExport, including the cut two
                        // characters before "_PLUS_".
                        if (val?.Contains("_PLUS_") ?? false)
                        {
                            val = val.Substring(0, val.IndexOf("_PLUS_") - 2);
                        }

                        bodyScripts.Append("<td>").Append(val).Append("</td>");
                    }

                    bodyScripts.Append("</tr>");
                }

                // The table opening tag is put in front only after the header and body are built.
                bodyScripts = new StringBuilder("<table id=\"idprintResultsTable\" class=\"table table-striped\" style=\"border-collapse:collapse; border: 1px solid black; margin-top: 25px\">" + bodyScripts);

                bodyScripts.Append("</tbody></table>");


                var sanitizer = new HtmlSanitizer();

                sanitizer.AllowedAttributes.Add("class");
                sanitizer.AllowedAttributes.Add("id");

                sanitizer.AllowedTags.Remove("form");
                sanitizer.AllowedTags.Remove("input");

                // The built table is sanitized with the same settings as PrintResults and shown
                // through that action's view.
                ViewBag.ResultsToPrint = sanitizer.Sanitize(bodyScripts.ToString());

                return View("PrintResults");
            }
        }
    }
}
