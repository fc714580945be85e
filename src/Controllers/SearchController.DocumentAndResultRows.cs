/*
 * Serves one recorded document as a PDF by instrument number, adds documents to the document list
 * held in Session, and turns search results into WebSearchResults rows. Result conversion picks a
 * path by runtime type: misc results go to the MiscSearch helpers, and document results go to
 * GetNormalJsonResultItem with display flags read from Session, application state and settings.
 * AddDocumentToList expects the "SearchFilter" and "SearchResults" entries to be in Session
 * already from an earlier search. Several methods also set ViewBag.ShowAddToCartButtons, so views
 * rendered later in the same request see the cart flag.
 */
#region Usings

using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Helpers;
using LandmarkWeb.Models;
using LandmarkWeb.Models.MyList;
using LandmarkWeb.Models.Search;
using Newtonsoft.Json;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Collections;
using PasswordSharp;

#endregion Usings
namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        /// <summary>
        /// Appends to the caller's string through ref, so nothing is returned; for example "Deed"
        /// with town "Avon" becomes "Deed Town of Avon,". A null, empty or whitespace town leaves
        /// the description unchanged.
        /// </summary>
        private void TownDescriptionSummary(ref string description, string townName)
        {
            if (!string.IsNullOrWhiteSpace(townName))
            {
                description = description + string.Format(" Town of {0},", townName);
            }
        }

        /// <summary>
        /// Mutates the filter in place: a missing begin date falls back to
        /// Misc.GetDefaultBeginDate, and a missing end date falls back to the current local time.
        /// </summary>
        private static void SetFilterDates(DateTime? beginDate, DateTime? endDate, SearchFilter filter)
        {
            filter.StartDate = beginDate ?? Misc.GetDefaultBeginDate();
            filter.EndDate = endDate ?? DateTime.Now;
        }

        private string StopXSiteScripting(string src)
        {
            if (!string.IsNullOrEmpty(src))
            {
                // [\d\D] matches any character, including newlines, so script blocks that span
                // several lines are still removed. The lazy quantifiers make each
                // <script>...</script> pair match on its own, so text between two blocks is kept.
                // Null or empty input is returned as is.
                string pattern = @"<script[\d\D]*?>[\d\D]*?</script>";
                Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
                return regex.Replace(src, "");
            }
            return src;
        }

        /// <summary>
        /// The response is cached for 300 seconds per id. The lookup requests at most one result,
        /// and only when exactly one match comes back is a PDF fetched; in every other case the
        /// placeholder PNG is returned.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 300, VaryByParam = "id")]
        public FileContentResult Document(string id)
        {
            SearchFilter searchFilter = new SearchFilter
            {
                SearchType = SearchTypeEnum.Instrument,
                InstrumentNumber = id.Trim(),
                MaxResults = 1
            };

            List<SearchResult> searchResults = Main.Instance().SearchService.GetSearchResults(searchFilter);
            byte[] res = null; string type = string.Empty;
            if (searchResults != null && searchResults.Count == 1)
            {
                Document document = Main.Instance().OrderService.GetDocumentById(searchResults.ElementAt(0).DocumentId);
                // The configured default location string must be the name of an
                // ImageRequestLocation member, otherwise Enum.Parse throws.
                ImageRequestLocation location = (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation);
                res = Main.Instance().OrderService.GetDocumentAsPDF(document, 0, location, GetUserId, Main.Instance().ActiveWebUserId, "");
                // An empty PDF is treated the same as a missing one, so the caller still receives
                // an image.
                if (res == null || res.Length == 0)
                {
                    res = new WebClient().DownloadData(Server.MapPath(@"~/images/samples/noImage.png"));
                    type = "image/png";
                }
                else
                    type = "application/pdf";
            }
            else
            {
                res = new WebClient().DownloadData(Server.MapPath(@"~/images/samples/noImage.png"));
                type = "image/png";
            }

            return new FileContentResult(res, type);
        }

        /// <summary>
        /// The user id is read from the Session "userId" entry. If the entry is missing, cannot be
        /// parsed or parses to 0, the default login user of the active connection is used instead;
        /// for example, "abc" fails TryParse, leaves res at 0 and so falls back to that default.
        /// </summary>
        private long GetUserId
        {
            get
            {
                string userId = "";
                if (Session["userId"] != null)
                    userId = Session["userId"].ToString();

                long res;
                Int64.TryParse(userId, out res);

                if (res == 0)
                    res = GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;

                return res;
            }
        }

        /// <summary>
        /// A document that is already in the list is not added again, but the list partial is still
        /// returned. A documentId that is not numeric makes Int64.Parse throw.
        /// </summary>
        public PartialViewResult AddDocumentToList(string documentId, string cols, string headers)
        {
            List<MyListItem> model = DocumentController.GetDocumentListFromSession(Session);
            if (model.FindAll(x => x.DocumentId == Int64.Parse(documentId)).ToList().Count == 0)
            {
                SearchFilter filter = (SearchFilter)Session["SearchFilter"];
                List<SearchResult> results = Session["SearchResults"] as List<SearchResult>;
                // If the document was not in the last search results, result is null, and
                // GetSearchJsonResultItem then returns null for Search.
                SearchResult result = results.Find(x => x.DocumentId == Int64.Parse(documentId));

                DocumentModel dModel = new DocumentModel();
                Document doc = dModel.GetFullDocument(Int64.Parse(documentId));

                // The connector is an empty string when the RemoveCommaFromNamesOnWeb preference
                // is true, and a comma otherwise.
                string attachedParcelNumbersConnector = Main.Instance().GetSettingValue.GetPreference<bool>("RemoveCommaFromNamesOnWeb") ? "" : ",";
                // The third argument is true only when NamesToShowOnWeb is 0. The negated
                // permission check passes true when the user lacks the ViewDocValidStamp right.
                Dictionary<string, List<string>> docData = doc.GetData(true, MvcApplication.AppraiserLink, Main.Instance().GetSettingValue.GetPreference<int>("NamesToShowOnWeb") == 0, attachedParcelNumbersConnector, DocumentController.GetDynamicDocLinks(doc, this.GetWebUserId, base.GetUserId), Main.Instance().GetSettingValue.GetPreference<int>("WebDocumentLegalSummaryShowOnBottom"), Main.Instance().GetSettingValue.GetPreference<bool>("WebPostfixDocumentTypeToDoclinks"), MvcApplication.HideClerkFileNumber, Main.Instance().GetSettingValue.GetPreference<bool>("WebEnforceBookTypeMatchForDocLinks"), !Main.Instance().RightService.DoesHavePermission(RightConstants.ViewDocValidStamp.ToString(), GetUserId), null, Main.Instance().GetSettingValue.ParcelPropertyAppraiserUrl, Main.Instance().GetSettingValue.ParcelTaxCollectorUrl);
                // Columns strips the square brackets and splits on commas, so "[a,b]" becomes
                // {"a","b"}. Headers must be a JSON string array.
                var item = new MyListItem()
                {
                    DocumentId = Int64.Parse(documentId)
                    ,
                    Data = docData
                    ,
                    Document = doc
                    ,
                    DocumentBookPage = doc.BookPage
                    ,
                    Columns = cols == null ? null : cols.Replace("[", "").Replace("]", "").Split(',')
                    ,
                    Header = headers == null ? null : JsonConvert.DeserializeObject<string[]>(headers)
                    ,
                    Search = GetSearchJsonResultItem(result, filter.SearchType)
                };
                // The title script runs against the full item while Document is still set, and
                // .Result blocks until it finishes.
                item.Title = DocumentController.DocumentListTitleScript.RunAsync(item).Result.ReturnValue;
                // Document is cleared after the title is built, so the item stored in Session
                // keeps only the data, title and book-page values copied from it.
                item.Document = null;
                model.Add(item);
                Session["UserDocumentList"] = model;
            }
            return PartialView("~/Views/Document/DocumentListSection.cshtml", model);
        }

        /// <summary>
        /// The cart flag is true when ShowAddToCartButtons allows it or when the application value
        /// "AllowAnonymousShoppingCart" converts to true; a null value converts to false. c is the
        /// starting row counter passed to MiscSearch.
        /// </summary>
        private List<WebSearchResults> GetMiscSearchJsonResult(IEnumerable<MiscSearchResult> res, int c = 0)
        {
            bool showAddToCart = ShowAddToCartButtons();
            if (!showAddToCart)
                showAddToCart = Convert.ToBoolean(HttpContext.Application["AllowAnonymousShoppingCart"]);
            ViewBag.ShowAddToCartButtons = showAddToCart;

            return MiscSearch.GetMiscWebSearchResult(res, c, showAddToCart);
        }

        /// <summary>
        /// Misc results are checked first; an item of any other type, or null, yields null.
        /// </summary>
        private WebSearchResults GetSearchJsonResultItem(ISearchResult item, SearchTypeEnum searchType = SearchTypeEnum.Book)
        {
            MiscSearchResult miscItem = item as MiscSearchResult;
            if (miscItem != null)
                return GetMiscSearchJsonResultItem(miscItem);

            SearchResult normalResult = item as SearchResult;
            if (normalResult != null)
                return GetNormalSearchResultItem(normalResult, searchType);

            return null;
        }

        /// <summary>
        /// Builds a single row the same way as GetNormalJsonResult, but with the counter starting
        /// at 0 and a total count of 1.
        /// </summary>
        private WebSearchResults GetNormalSearchResultItem(SearchResult item, SearchTypeEnum searchType = SearchTypeEnum.Book)
        {
            bool showAddToCart = ShowAddToCartButtons();
            bool showTown = Convert.ToBoolean(Session["ShowTownInSearch"]);
            bool showLocation = Convert.ToBoolean(Session["ShowLocationInSearch"]);
            bool showImageCount = Convert.ToBoolean(Session["ShowImageCountInSearch"]);
            string attachedParcelNumbersConnector = Main.Instance().GetSettingValue.GetPreference<bool>("RemoveCommaFromNamesOnWeb") ? "" : ",";


            bool alwaysShowConsideration = Main.Instance().GetSettingValue.AlwaysShowConsiderationOnSearchResult();
            string webLegalSearchFields = Main.Instance().GetSettingValue.GetPreference<string>("WebLegalSearchFields");
            // Field names are lowercased and empty entries are dropped, but they are not trimmed:
            // "Lot,,Block" gives {"lot","block"}, while "Lot, Block" gives {"lot"," block"}.
            HashSet<string> legalFieldsToShow = !string.IsNullOrWhiteSpace(webLegalSearchFields) ? new HashSet<string>(webLegalSearchFields.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToLower())) : new HashSet<string>();

            object o = Session["ShowAllLegalFields"];
            bool showAllLegalFields = Convert.ToBoolean(o);

            if (!showAddToCart)
                showAddToCart = Convert.ToBoolean(HttpContext.Application["AllowAnonymousShoppingCart"]);
            ViewBag.ShowAddToCartButtons = showAddToCart;

            int counter = 0; int totalCount = 1;

            int maximum = Main.Instance().GetSettingValue.WebMaximumSearchResultDocLinksLegals();
            string confidentialMessage = GetDocumentFieldConfidentialText();
            bool showConfidentialMessage = !string.IsNullOrWhiteSpace(confidentialMessage);



            #region convert to JSON
            WebSearchResults res = GetNormalJsonResultItem(searchType, showAddToCart, showTown, showLocation, showImageCount, attachedParcelNumbersConnector, alwaysShowConsideration, legalFieldsToShow, showAllLegalFields, ref counter, totalCount, maximum, confidentialMessage, showConfidentialMessage, item);
            return res;
            #endregion
        }

        /// <summary>
        /// Unlike the list version, this path does not set ViewBag.ShowAddToCartButtons. The
        /// counter starts at 0 with a total of 1.
        /// </summary>
        private WebSearchResults GetMiscSearchJsonResultItem(MiscSearchResult res)
        {
            bool showAddToCart = ShowAddToCartButtons();
            if (!showAddToCart)
                showAddToCart = Convert.ToBoolean(HttpContext.Application["AllowAnonymousShoppingCart"]);

            int counter = 0;
            return MiscSearch.GetWebResult(showAddToCart, ref counter, 1, res);
        }

        /// <summary>
        /// The match depends on the sequence's own type, not on its elements. A
        /// List&lt;ISearchResult&gt; holding either kind matches neither cast and returns an empty
        /// list.
        /// </summary>
        private List<WebSearchResults> GetSearchJsonResult(IEnumerable<ISearchResult> res, SearchTypeEnum searchType = SearchTypeEnum.Book, int c = 0)
        {
            IEnumerable<MiscSearchResult> miscResults = res as IEnumerable<MiscSearchResult>;
            if (miscResults != null)
                return GetMiscSearchJsonResult(miscResults, c);

            IEnumerable<SearchResult> documentResults = res as IEnumerable<SearchResult>;
            if (documentResults != null)
                return GetNormalJsonResult(documentResults, searchType, c);

            return new List<WebSearchResults>();
        }

        private List<WebSearchResults> GetNormalJsonResult(IEnumerable<SearchResult> res, SearchTypeEnum searchType, int c)
        {

            bool showAddToCart = ShowAddToCartButtons();
            bool showTown = Convert.ToBoolean(Session["ShowTownInSearch"]);
            bool showLocation = Convert.ToBoolean(Session["ShowLocationInSearch"]);
            bool showImageCount = Convert.ToBoolean(Session["ShowImageCountInSearch"]);
            string attachedParcelNumbersConnector = Main.Instance().GetSettingValue.GetPreference<bool>("RemoveCommaFromNamesOnWeb") ? "" : ",";


            bool alwaysShowConsideration = Main.Instance().GetSettingValue.AlwaysShowConsiderationOnSearchResult();
            string webLegalSearchFields = Main.Instance().GetSettingValue.GetPreference<string>("WebLegalSearchFields");
            HashSet<string> legalFieldsToShow = !string.IsNullOrWhiteSpace(webLegalSearchFields) ? new HashSet<string>(webLegalSearchFields.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToLower())) : new HashSet<string>();

            object o = Session["ShowAllLegalFields"];
            bool showAllLegalFields = Convert.ToBoolean(o);

            if (!showAddToCart)
                showAddToCart = Convert.ToBoolean(HttpContext.Application["AllowAnonymousShoppingCart"]);
            ViewBag.ShowAddToCartButtons = showAddToCart;

            // counter starts at c, for example 20 for rows that follow an earlier 20, and is
            // passed by ref, so any change made for one item carries into the next. Count()
            // enumerates res once before the loop enumerates it again.
            int counter = c; int totalCount = res.Count();

            List<WebSearchResults> result = new List<WebSearchResults>();

            // The maximum and the confidential text are read once for the whole list, not once per
            // item.
            int maximum = Main.Instance().GetSettingValue.WebMaximumSearchResultDocLinksLegals();
            string confidentialMessage = GetDocumentFieldConfidentialText();
            bool showConfidentialMessage = !string.IsNullOrWhiteSpace(confidentialMessage);
            foreach (var item in res)
            {
                result.Add(GetNormalJsonResultItem(searchType, showAddToCart, showTown, showLocation, showImageCount, attachedParcelNumbersConnector, alwaysShowConsideration, legalFieldsToShow, showAllLegalFields, ref counter, totalCount, maximum, confidentialMessage, showConfidentialMessage, item));
            }
            return result;
        }
    }
}
