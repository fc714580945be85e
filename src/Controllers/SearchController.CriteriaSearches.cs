/*
 * Handles the POST actions for criteria searches and returns partial views of results.
 * AdditionalSearch checks the query id and, when enabled, a reCAPTCHA throttled by a per-session
 * counter. It then stores the filter, runs the search for page 1 and leaves results and display
 * flags in Session and ViewBag for the "ResultsPaged" view. Each quick search tags its filter with
 * a search type and hands it to the shared initial-request and page-1 helpers.
 */
using Landmark.ServiceAgents;
using Landmark.Domain.MainModule.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LandmarkWeb.Models;
using Newtonsoft.Json;
using LandmarkWeb.Models.Search;
using LandmarkWeb.Helpers;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        #region Additional

        [HttpPost]
        public PartialViewResult AdditionalSearch(MiscSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            // An unknown query id returns "Invalid" before anything is written to Session, so the
            // previously stored filter and results stay as they were.
            if (!MvcApplication.AdditionalSearches.Any(x => x.Id == filter.QueryId))
                return PartialView("Invalid");

            Session["SearchFilter"] = filter;

            int pageSize;
            int start;

            if (MvcApplication.SearchReCaptcha)
            {
                // A missing counter counts as 0, so a session's first search always goes through
                // the captcha.
                int count = 0;
                if (Session["ReCaptcha_Count"] != null) count = (int)Session["ReCaptcha_Count"];

                bool captchaRun = true;
                // With ReCaptchaNumberOfSearches = 3: count 0 checks and stores 1, count 1 skips
                // and stores 2, count 2 skips and stores 3. Count 3 fails this test, stores 1 and
                // checks again, so the captcha appears once every three searches.
                if (MvcApplication.ReCaptchaNumberOfSearches > count)
                {
                    Session["ReCaptcha_Count"] = count + 1;
                    if (count > 0)
                        captchaRun = false;
                }
                else
                    Session["ReCaptcha_Count"] = 1;

                if (captchaRun && !ReCaptcha.Validate(Request.Params["g-recaptcha-response"], Request.UserHostAddress))
                {
                    // Resetting to 0 means the next request is treated as a first search and must
                    // pass the captcha again.
                    Session["ReCaptcha_Count"] = 0;
                    return PartialView("InvalidCaptcha");
                }
            }

            // Page 1 yields the page size and start offset that are passed to ConductMiscSearch
            // below.
            SetResults(1, out pageSize, out start);
            SetupPrintReports();

            // The same list is handed to ConductMiscSearch and then placed on the view model as
            // its Columns.
            var resultColumns = new List<MiscSearchColumn>();
            var results = new List<MiscSearchResult>();
            if (Session["SearchFilter"] != null)
            {
                // This reads the description saved by the previous search before it is replaced
                // with this filter's description below.
                ViewBag.SearchDescriptionForUser = Session["SearchDescriptionForUser"];
                results = ConductMiscSearch(pageSize, start, resultColumns);
            }

            Session["SearchDescriptionForUser"] = filter.Description;

            // Later page requests read the results kept here in Session.
            Session["SearchResults"] = results;
            Session["Search_LastPageVisited"] = int.MaxValue;

            ViewBag.ECommerce = SetECommerce();
            // The total is the count of the list that was returned, so it is 0 when the search
            // step is skipped.
            ViewBag.TotalResultCount = results.Count;
            ViewBag.ShowAddToCartButtons = ShowAddToCartButtons();

            ViewBag.MiscSearch = true;
            ViewBag.MiscSearchModel = new MiscSearch()
            {
                ECommerce = ViewBag.ECommerce,
                ShowAddToCartButtons = ViewBag.ShowAddToCartButtons,
                Columns = resultColumns
            };
            // string.Empty is passed as the model, so the view gets its data from ViewBag and
            // Session rather than from a model.
            return PartialView("ResultsPaged", string.Empty);
        }

        #endregion

        #region Quick Search

        /// <summary>
        /// Each quick search sets searchType before SetSearchFilterForInitialSearchRequest so the
        /// stored filter carries the type. It then always renders page 1 through GetResultsForPage.
        /// </summary>
        [HttpPost]
        public PartialViewResult CaseNumberSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            filter.searchType = SearchTypeEnum.CaseNumberSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult LegalSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            filter.searchType = SearchTypeEnum.LegalSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult LegalDocSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            // This one search type covers both the legal-document search and the image search.
            filter.searchType = SearchTypeEnum.LegalDocSearchAndImageSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult ParcelIdSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            // The parcel id action maps to the PropertyIDSearch type.
            filter.searchType = SearchTypeEnum.PropertyIDSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult DocumentTypeSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            // The document type action maps to the TypeSearch type.
            filter.searchType = SearchTypeEnum.TypeSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult InstrumentNumberSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            filter.searchType = SearchTypeEnum.InstrumentSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult BookPageSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            filter.searchType = SearchTypeEnum.BookPageSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult ConsiderationSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            filter.searchType = SearchTypeEnum.ConsiderationSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult RecordDateSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            // The record date action maps to the DateOfRecordSearch type.
            filter.searchType = SearchTypeEnum.DateOfRecordSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult AbstractSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();
            filter.searchType = SearchTypeEnum.AbstractSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        #endregion
    }
}
