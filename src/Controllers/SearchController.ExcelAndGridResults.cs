/*
 * Serves session-cached search results in two forms: an Excel download built with EPPlus from
 * chosen columns, and JSON pages for a DataTables-style grid that posts start, length, order and
 * per-column search fields. Each grid endpoint reads its result list from session. It maps that
 * list to WebSearchResults rows and passes them to GetJsonResultForSearch, which filters, sorts,
 * pages and stores the filtered list back in session. For ordinary searches,
 * GetNormalSearchResults calls ConductSearch for another batch when the requested position passes
 * the last one fetched, and appends that batch to the cached list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using LandmarkWeb.Models.Search;
using OfficeOpenXml;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        #region ExportResults
        /// <summary>
        /// Each row becomes the values of the keys in col, in col's order, and headers is placed
        /// above them, so headers and col must match position by position; a key missing from a row
        /// gives a null cell.
        /// </summary>
        public ActionResult ExportToExcel(List<WebSearchResults> res, string[] col, string[] headers)
        {
            using (ExcelPackage pck = new ExcelPackage())
            {
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add("Sheet1");
                List<string[]> lst = res.Select(r =>
                 {
                     List<string> vals = new List<string>();
                     foreach (string c in col)
                     {
                         // Marker tokens are stripped, and the name separator div becomes a line
                         // break, so several names stack inside one wrapped cell.
                         string val = r.FirstOrDefault(x => x.Key == c)?.Value?.Replace("unclickable_", "").Replace("hidden_", "").Replace("nobreak_", "").Replace("_PLUS_", "")
                             .Replace("<div class='nameSeperator'></div>", Environment.NewLine);
                         if (val?.Contains("<a") == true)
                         {
                             // Only the link text is kept; the greedy pattern spans from the first
                             // "<a" to the last "</a>", and every whitespace character is then
                             // removed, so "<a href='x'>12 34</a>" becomes "1234".
                             var hype = Regex.Match(val, @"<a.+>([\s\S]*)<\/a>");
                             if (hype.Success) val = Regex.Replace(hype.Groups[1].Value, @"\s", "");
                         }
                         vals.Add(val);
                     }
                     return vals.ToArray();
                 }).ToList();
                //insert columns headers
                lst.Insert(0, headers);
                // Row zero, the headers, lands in row 1 of the sheet, and each result row goes
                // below it.
                ws.Cells["A1"].LoadFromArrays(lst);
                ws.Cells.AutoFitColumns();
                ws.Cells.Style.WrapText = true;
                using (MemoryStream stream = new MemoryStream())
                {
                    Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // The file name carries the current local time in the given format.
                    Response.AddHeader("content-disposition", "attachment; filename=*ExportResults_" + $"{DateTime.Now:yyyy/MM/dd HH:mm:ss}" + ".xlsx");

                    // The package is saved to memory and then copied to the response; Response.End
                    // stops the request after the flush.
                    pck.SaveAs(stream);
                    stream.WriteTo(Response.OutputStream);
                    Response.Flush();
                    Response.End();
                }
                return new EmptyResult();
            }
        }
        #endregion
        #region For Trie raW

        /// <summary>
        /// An absent order column gives index -1, which means no sorting; the count passed on is
        /// the size of the whole cached list.
        /// </summary>
        public JsonResult GetTorrenSearchResults()
        {
            NameValueCollection p = Request.Form;
            int start = Convert.ToInt32(p["start"]);
            int length = Convert.ToInt32(p["length"]);
            string orderCol = p["order[0][column]"];
            int orderColIndex = string.IsNullOrWhiteSpace(orderCol) ? -1 : Convert.ToInt32(orderCol);
            string orderDir = p["order[0][dir]"];
            List<TorrenSearchResult> ress = Session["TorrenSearchResults"] as List<TorrenSearchResult>;
            List<WebSearchResults> wess = GetTorrenJsonResults(ress);
            return GetJsonResultForSearch(p, start, length, orderColIndex, orderDir, ress.Count, wess, true);
        }

        public JsonResult GetSearchResults()
        {
            // The type of the stored filter picks the path; anything that is not a
            // MiscSearchFilter, including null, takes the normal path.
            if (Session["SearchFilter"] is MiscSearchFilter) return GetMiscSearchResults();
            else return GetNormalSearchResults();
        }
        private JsonResult GetMiscSearchResults()
        {
            NameValueCollection p = Request.Form;
            int start = Convert.ToInt32(p["start"]);
            int length = Convert.ToInt32(p["length"]);
            string orderCol = p["order[0][column]"];
            int orderColIndex = string.IsNullOrWhiteSpace(orderCol) ? -1 : Convert.ToInt32(orderCol);
            string orderDir = p["order[0][dir]"];
            List<MiscSearchResult> ress = Session["SearchResults"] as List<MiscSearchResult>;
            List<WebSearchResults> wess = GetSearchJsonResult(ress, default(SearchTypeEnum), 0);
            return GetJsonResultForSearch(p, start, length, orderColIndex, orderDir, ress.Count, wess, true);
        }

        private JsonResult GetNormalSearchResults()
        {
            SearchFilter filter = (SearchFilter)Session["SearchFilter"];
            if (filter == null) return new JsonResult();
            NameValueCollection p = Request.Form;
            int start = Convert.ToInt32(p["start"]);
            int length = Convert.ToInt32(p["length"]);
            string orderCol = p["order[0][column]"];
            int orderColIndex = string.IsNullOrWhiteSpace(orderCol) ? -1 : Convert.ToInt32(orderCol);
            string orderDir = p["order[0][dir]"];
            List<SearchResult> ress = Session["SearchResults"] as List<SearchResult>;
            // Search_LastPageVisited holds start*length from the last fetch, or -1 if none. For
            // start 0, length 25: -1 < 0, so it fetches and stores 0; a repeat start 0 skips
            // fetching; start 25 gives 0 < 625, so it fetches and stores 625.
            int count = Session["Search_LastPageVisited"] == null ? -1 : Convert.ToInt32(Session["Search_LastPageVisited"]);
            if (count < start * length)
            {
                List<SearchResult> res = new List<SearchResult>();
                filter.MaxResults = length;
                // LastId holds the next service page to request, starting at 1.
                filter.FetchPage = Session["LastId"] == null ? 1 : Convert.ToInt32(Session["LastId"]);
                res = ConductSearch(1, 1, 1, res);
                // The page counter advances after every fetch, so each service page is requested
                // only once.
                filter.FetchPage++;
                Session["LastId"] = filter.FetchPage;
                SearchTypeEnum searchType = filter.SearchType;
                // Only this new batch is sorted by ConsiderationWithValue; earlier batches in the
                // cache keep their order.
                if (searchType == SearchTypeEnum.CurrentValue)
                    res = res.OrderBy(x => x.ConsiderationWithValue).ToList();
                if (ress == null)
                    ress = new List<SearchResult>();
                // The cached list grows with every fetch, and the whole accumulated list is served
                // below.
                ress.AddRange(res);
                Session["SearchResults"] = ress;
                Session["Search_LastPageVisited"] = start * length;
            }
            List<WebSearchResults> webReses = GetSearchJsonResult(ress, filter.SearchType, 0);
            return GetJsonResultForSearch(p, start, length, orderColIndex, orderDir, ress.Count, webReses);
        }

        private JsonResult GetJsonResultForSearch(NameValueCollection p, int start, int length, int orderColIndex, string orderDir, int count,
    List<WebSearchResults> ress, bool torren = false)
        {
            int iTotalRecords = ress.Count;
            // Keys such as columns[3][search][value] with non-blank text keep only rows whose
            // column "3" value contains that text, ignoring case under the current culture. Rows
            // with a null value are dropped, and filters on several columns combine as AND.
            Regex isFiltered = new Regex(@"columns\[([0-9]+)\]\[search\]\[value\]");
            foreach (string item in p.Keys)
            {
                Match trm = isFiltered.Match(item);
                if (trm.Success && !string.IsNullOrWhiteSpace(p[item]))
                    ress = ress.Where(x =>
                    {
                        string value = x.GetValue(trm.Groups[1].Value);
                        if (value != null)
                            return CultureInfo.CurrentCulture.CompareInfo.IndexOf(value, p[item], CompareOptions.IgnoreCase) >= 0;
                        return false;
                    }).ToList();
            }
            // recordsTotal reports the count argument, not the row count computed above.
            iTotalRecords = count;
            if (orderColIndex > -1)
            {
                if (orderDir == "desc") ress = ress.OrderByDescending(x => x.GetActualValue(orderColIndex.ToString())).ToList();
                else ress = ress.OrderBy(x => x.GetActualValue(orderColIndex.ToString())).ToList();
            }
            // The full filtered and sorted list is stored, not just the page returned.
            Session["SearchResults_Filtered"] = ress;
            // A length of -1 (show all) becomes int.MaxValue, so Take returns every remaining row.
            length = length < 0 ? int.MaxValue : length;
            List<Dictionary<string, string>> resultsToReturn = ress.Skip(start).Take(length).Select(x => x.ToDictionary(y => y.Key, y => y.Value)).ToList();
            string draw = p["draw"];
            var searchResultsFetchCount = Main.Instance().GetSettingValue.SearchResultsFetchCount;
            JsonResult jsonResult = Json(new
            {
                draw,
                recordsTotal = iTotalRecords,
                recordsFiltered = (torren ? ress.Count : searchResultsFetchCount > 0 ? ress.Count + 1 : ress.Count),
                aaData = resultsToReturn
            });
            // Lifts the serializer's default size limit so that large pages can be returned.
            jsonResult.MaxJsonLength = Int32.MaxValue;
            return jsonResult;
        }
        #endregion
        /// <summary>
        /// The page size is fixed at 25, so page 3 gives index 50; ViewBag is reset to no-results
        /// defaults after the timeout and disclaimer checks run.
        /// </summary>
        private void SetResults(int pageNumber, out int pageCount, out int index)
        {
            new CommonSearch().TimedOutTest();
            new CommonSearch().RedirectIfNotDisclaimerAccepted();
            pageCount = 25;
            index = (pageNumber - 1) * pageCount;
            //result
            ViewBag.PageCount = 0;
            ViewBag.ShowingResults = "No results were returned for your search.";
            ViewBag.ResultCount = 0;
            ViewBag.PageNumber = pageNumber;
            ViewBag.SearchDescriptionForUser = "";
        }

        private List<SearchResult> ConductSearch(int pageNumber, int pageCount, int index, List<SearchResult> results)
        {
            SearchFilter filter = (SearchFilter)Session["SearchFilter"];
            filter.WebPerformingSearch = true;
            // A positive web user id is used in preference to the base user id.
            filter.UserIdRunningSearch = GetWebUserId > 0 ? GetWebUserId : base.GetUserId;
            ViewBag.SearchType = filter.SearchType;
            //if not full search
            results = new CommonSearch().GetSearchResults(filter, pageNumber, false, 2000);
            long totalCount = filter.TotalRecordsReturnedForPaging;
            // The upper bound is capped at the total. With index 50, pageCount 25 and a total of
            // 60, the text reads "Showing results 51 to 60 of 60."
            long stopIndex = (index + pageCount >= totalCount) ? totalCount : (index + pageCount);
            // The filter as used is saved under PreviousFilter, alongside the paging and count
            // values placed in ViewBag.
            this.Session["PreviousFilter"] = filter;
            //result
            ViewBag.ShowingResults = "Showing results " + (index + 1).ToString() + " to " + stopIndex.ToString() + " of " + totalCount.ToString() + ".";
            ViewBag.PageCount = GetPaginationLength(totalCount);
            ViewBag.ExtraResults = filter.ExistsMoreResults;
            ViewBag.TotalResultCount = filter.TotalCount;
            ViewBag.ResultCount = totalCount;
            ViewBag.ShowCartPngForTrieDataShoppingCart = Main.Instance().ShowTrieDataShoppingCart;
            return results;
        }

    }
}
