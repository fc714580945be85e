/*
 * Entry points for outside links that open the search page aimed at a given document or with a
 * search already filled in. Each action checks its inputs with IsSqlSafe and calls
 * ExternalURLCallSetup. It then either renders Index with ViewBag values that name the document,
 * or stores search terms in Session and redirects to the search index. The book/page lookups share
 * a static lock, because the Georgia-tables switch is a static on SearchFilter that is set just
 * before each search runs.
 */
using ExpressMath;
using Landmark.Domain.MainModule.Entities;
using Microsoft.Reporting.WebForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.UI;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        /// <summary>
        /// Holds the assignment of the static SearchFilter.SearchGeorgiaTables together with the
        /// search that reads it, so a Georgia request and a non-Georgia request running at the same
        /// time cannot swap each other's flag between those two steps.
        /// </summary>
        private static readonly object GeorgiaTablesLock = new object();


        /// <summary>
        /// Turns the parcel id into a document id through the search service and renders the search
        /// index with that id in ViewBag.ParcelDocumentId.
        /// </summary>
        public ActionResult DocumentByParcelId(string parcelId)
        {
            ViewBag.ParcelDocumentId = Main.Instance().SearchService.GetDocumentIdFromParcelId(parcelId);
            ExternalURLCallSetup();
            return Index("searchCriteriaName", "", ".blue");
        }

        /// <summary>
        /// Same lookup as DocumentAndInfoByBookPage, but with the Georgia-tables flag set to true.
        /// </summary>
        public ActionResult GeorgiaDocumentAndInfoByBookPage(string key, string booktype, string booknumber, string pagenumber)
        {
            return DocumentAndInfoByBookPage(key, booktype, booknumber, pagenumber, true);
        }

        public ActionResult DocumentAndInfoByBookPage(string key, string booktype, string booknumber, string pagenumber)
        {
            return DocumentAndInfoByBookPage(key, booktype, booknumber, pagenumber, false);
        }


        /// <summary>
        /// Returns an error text, with every input HTML-encoded, when any book field fails
        /// IsSqlSafe, when the key setting is blank, or when the key does not match that setting.
        /// </summary>
        private ActionResult DocumentAndInfoByBookPage(string key, string booktype, string booknumber, string pagenumber, bool UseGeorgiaTables = false)
        {
            if (!booktype.IsSqlSafe() || !booknumber.IsSqlSafe() || !pagenumber.IsSqlSafe())
            {
                return Content($"Error: Invalid Request {HttpUtility.HtmlEncode(key)} {HttpUtility.HtmlEncode(booktype)} {HttpUtility.HtmlEncode(booknumber)} {HttpUtility.HtmlEncode(pagenumber)} ");
            }
            var settingValue = Main.Instance().GetSettingValue.WebAssessorKeyForDocumentAndInfoByBookPage().NullSafeTrim();
            // A blank setting, after trimming, turns this endpoint off entirely.
            if (settingValue == String.Empty)
            {
                return Content("Error: Landmark Setting WebAssessorKeyForDocumentAndInfoByBookPage feature is turned off!");
            }
            // The key is compared ignoring case, using the current culture.
            if (!String.Equals(key, Main.Instance().GetSettingValue.WebAssessorKeyForDocumentAndInfoByBookPage(), StringComparison.CurrentCultureIgnoreCase))
            {
                return Content("Error: Landmark Setting Key does not match setting WebAssessorKeyForDocumentAndInfoByBookPage!");
            }
            ExternalURLCallSetup();
            // Without Georgia tables the search always runs. With them, booktype, booknumber and
            // pagenumber must all be non-blank, or control falls through to the error at the end.
            if (!UseGeorgiaTables || (!string.IsNullOrWhiteSpace(booktype) && !string.IsNullOrWhiteSpace(pagenumber) && !string.IsNullOrWhiteSpace(booknumber)))
            {
                long bookTypeId = 0;
                // Book codes are matched trimmed and lowercased. If nothing matches, or the match
                // has an Id of zero or less, the default book type code from settings is tried
                // instead.
                Book bookTypeObj = MvcApplication.Books.FirstOrDefault(t => t.Code.NullSafeTrim().ToLower() == booktype.NullSafeTrim().ToLower());
                if (bookTypeObj == null || bookTypeObj.Id <= 0) bookTypeObj = MvcApplication.Books.FirstOrDefault(t => t.Code.NullSafeTrim().ToLower() == Main.Instance().GetSettingValue.GetDefaultBookTypeCode());
                if (bookTypeObj == null)
                {
                    return Content("Error: Landmark reports " + HttpUtility.HtmlEncode(booktype) + " is an invalid Book Type ");
                }
                if (bookTypeObj != null) bookTypeId = bookTypeObj.Id;

                SearchFilter sf = new SearchFilter();
                sf.SearchType = SearchTypeEnum.BookAndPage;
                sf.BookType = bookTypeId;
                sf.BookTypeDesc = MvcApplication.BookTypes.FirstOrDefault(x => x.Id == sf.BookType)?.Code;
                sf.Book = booknumber;
                sf.Page = pagenumber;
                // Only the first match is used, so one result is enough.
                sf.MaxResults = 1;
                System.Collections.Generic.List<SearchResult> docs;
                lock (GeorgiaTablesLock)
                {
                    SearchFilter.SearchGeorgiaTables = UseGeorgiaTables;
                    docs = Main.Instance().SearchService.GetSearchResults(sf);
                }
                if (docs != null && docs.Count > 0)
                {
                    // Stores the expiry time of a five-minute special-access window for this
                    // session.
                    Session["DocumentAndInfoByBookPageAssessorSpecialAccess"] = DateTime.Now.AddMinutes(5);
                    ViewBag.ParcelDocumentId = docs[0].DocumentId;


                    ViewBag.DetailsBookPage = true;
                    ViewBag.DetailsBookPageType = bookTypeId;
                    ViewBag.DetailsBookPageBook = booknumber;
                    ViewBag.DetailsBookPagePage = pagenumber;
                    return Index("searchCriteriaName", "", ".blue");
                }
            }
            // Reached when Georgia mode gets a blank field or when the search returns no
            // documents.
            return Content($"Error: Invalid Request {HttpUtility.HtmlEncode(key)} {HttpUtility.HtmlEncode(booktype)} {HttpUtility.HtmlEncode(booknumber)} {HttpUtility.HtmlEncode(pagenumber)} ");
        }

        public ActionResult DocumentByDocumentId(string documentId)
        {
            // An id that fails the check is simply not passed on; the search page still renders
            // without a target document.
            if (documentId.IsSqlSafe())
            {
                ViewBag.ParcelDocumentId = documentId;
            }
            ExternalURLCallSetup();
            return Index("searchCriteriaName", "", ".blue");
        }


        public ActionResult DocumentBy(string ClerkFileNumber, string Instrument, string Consideration)
        {
            // The first non-blank of ClerkFileNumber, Instrument and Consideration is chosen. If
            // that one fails IsSqlSafe, the input stays "0" and the remaining fields are not
            // tried.
            var exInput = "0";
            if (!string.IsNullOrWhiteSpace(ClerkFileNumber))
            {
                if (ClerkFileNumber.IsSqlSafe())
                {
                    exInput = ClerkFileNumber;
                }
            }
            else if (!string.IsNullOrWhiteSpace(Instrument))
            {
                if (Instrument.IsSqlSafe())
                {
                    exInput = Instrument;
                }
            }
            else if (!string.IsNullOrWhiteSpace(Consideration))
            {
                if (Consideration.IsSqlSafe())
                {
                    exInput = Consideration;
                }
            }
            long documentId = Main.Instance().SearchService.GetDocumentIdFromClerkFileNumber(exInput);
            ViewBag.ParcelDocumentId = documentId;
            ExternalURLCallSetup();
            var URL = System.Web.HttpContext.Current.Request.Url.ToString();
            // Length - (Length - index) equals the index, so this keeps everything before
            // "/search/". For example, ".../app/search/DocumentBy?Instrument=5" becomes ".../app".
            URL = URL.Substring(0, URL.Length - (URL.Length - URL.IndexOf("/search/", StringComparison.OrdinalIgnoreCase)));
            var input2 = $"{ URL }/search/DocumentByDocumentId?documentId={documentId}";
            // Set only when a document was found; otherwise it is cleared to null, so an earlier
            // value is not followed.
            Session["AutoNavigateToDocumentDetailUrl"] = documentId > 0 ? input2 : null;
            return Index("searchCriteriaName", "", ".blue");
        }

        public ActionResult DocumentAndInfoBySectionTownRange(string key, string Section, string Township, string Range)
        {
            // A plain ordinal comparison here, unlike the case-insensitive key check used for
            // book/page.
            if (key != Main.Instance().GetSettingValue.WebDocumentAndInfoBySectionTownRangeKey())
            {
                return Content("Error: Failed robot check.");
            }
            else
            {
                ExternalURLCallSetup();
                // The search index reads these Session values after the redirect. Values that fail
                // IsSqlSafe are stored as empty strings, and the subdivision is cleared so an
                // earlier subdivision search does not carry over.
                Session["AutoSectionTownRangeSearch"] = true;
                Session["AutoSectionTownRangeSearchSection"] = (Section.IsSqlSafe() ? Section : "");
                Session["AutoSectionTownRangeSearchTownship"] = (Township.IsSqlSafe() ? Township : "");
                Session["AutoSectionTownRangeSearchRange"] = (Range.IsSqlSafe() ? Range : "");
                Session["AutoSectionTownRangeSearchSubDivision"] = null;
                var redirectToUrl = HttpContext.Request.ApplicationPath + "/search/index?theme=.blue&section=searchCriteriaConsideration&quickSearchSelection=";
                return Redirect(redirectToUrl);
            }
        }
        public ActionResult DocumentAndInfoBySubDivision(string key, string SubDivision)
        {
            if (key != Main.Instance().GetSettingValue.WebDocumentAndInfoBySectionTownRangeKey())
            {
                return Content("Error: Failed robot check.");
            }
            else
            {
                ExternalURLCallSetup();
                Session["AutoSectionTownRangeSearch"] = true;
                // Clears section, township and range so that only the subdivision, trimmed and
                // uppercased, drives the automatic search.
                Session["AutoSectionTownRangeSearchSection"] = null;
                Session["AutoSectionTownRangeSearchTownship"] = null;
                Session["AutoSectionTownRangeSearchRange"] = null;
                Session["AutoSectionTownRangeSearchSubDivision"] = (SubDivision.IsSqlSafe() ? SubDivision.NullSafeTrimToUpper() : "");
                var redirectToUrl = HttpContext.Request.ApplicationPath + "/search/index?theme=.blue&section=searchCriteriaConsideration&quickSearchSelection=";
                return Redirect(redirectToUrl);
            }
        }

    }
}
