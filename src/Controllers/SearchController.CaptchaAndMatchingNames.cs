using ExpressMath;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Helpers;
using LandmarkWeb.Models;
using LandmarkWeb.Models.Search;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
		/// <summary>
		/// Runs the miscellaneous search and sets the result counts for the view.
		/// </summary>
		private List<MiscSearchResult> ConductMiscSearch(int pageCount, int index, List<MiscSearchColumn> columns)
		{
			MiscSearchFilter filter = (MiscSearchFilter)Session["SearchFilter"];

			// Runs before filter.Total is read; the counts below depend on the filter the search
			// just used.
			var result = new CommonSearch().GetMiscSearchResults(filter, columns);

			long total = filter.Total;
			// Clamps the upper bound of the "showing" text to the total. Example: index 40,
			// pageCount 20, total 50 gives 50, not 60.
			long remaining = ((index + pageCount) >= total) ? total : (index + pageCount);

			// GetSearchCount reads this key, so it reports the count for the last completed misc
			// search.
			Session["PreviousFilter"] = filter;

			ViewBag.ShowingResults = "Showing results " + (index + 1) + " to " + remaining + " of " + total + ".";
			ViewBag.PageCount = GetPaginationLength(total);
			ViewBag.ExtraResults = false;
			ViewBag.TotalResultCount = filter.Total;
			ViewBag.ResultCount = total;

			return result;
		}

		public int GetSearchCount()
		{
			SearchFilter filter = Session["PreviousFilter"] as SearchFilter;

			if (filter == null)
			{
				return 0;
			}

			SearchService search = Main.Instance().SearchService;

			return search.GetCountForSearch(filter);
		}

		/// <summary>
		/// Conditionally validates a CAPTCHA box.
		/// </summary>
		private Boolean CheckCaptcha(Boolean matchingNames)
		{
			// If recaptcha is disabled from web config then no validation is done.
			if (MvcApplication.SearchReCaptcha)
			{
				// If the last check indicated that there's matching names then the search that follows it doesn't need captcha.
				// A further matching names lookup is checked like any other search.
				if (matchingNames || System.Convert.ToString(Session["ReCaptcha_MatchingNames"]) != "True")
				{
					// Initialize ReCaptcha Counter
					int reCaptchaCounter = 0;

					// Continue from the search count stored in the session, if any.
					if (Session["ReCaptcha_Count"] != null)
					{
						// A value in this key is only ever written as an int here, so the unboxing
						// cast matches.
						reCaptchaCounter = (int)Session["ReCaptcha_Count"];
					}

					// Set default show captcha value to true.
					bool showCaptcha = true;

					// If no of sequential search calls without captcha validation are less than no of searches, then count this search

					if (MvcApplication.ReCaptchaNumberOfSearches > reCaptchaCounter)
					{
						// Counts this search as one of the free searches. The first search of a
						// cycle (counter 0) still shows the captcha.
						Session["ReCaptcha_Count"] = reCaptchaCounter + 1;

						// If the search is not the 1st one, then do not show captcha
						if (reCaptchaCounter > 0)
						{
							showCaptcha = false;
						}
					}
					// Else show captcha and set the counter back to 1
					else
					{
						// The captcha is shown and this search starts a new cycle. Example: with a
						// limit of 3, searches 2 and 3 skip the captcha and search 4 asks again.
						Session["ReCaptcha_Count"] = 1;
					}

					// Validate ReCaptcha.
					if (showCaptcha && !ReCaptcha.Validate(Request.Params["g-recaptcha-response"], Request.UserHostAddress))
					{
						// After a failed validation the next search asks for the captcha again.
						Session["ReCaptcha_Count"] = 0;
						return false;
					}
				}
			}

			// Assign the current matching names checkbox value to the session.
			Session["ReCaptcha_MatchingNames"] = matchingNames;

			return true;
		}

		/// <summary>
		/// Gets a list of matching names for the name specified.
		/// </summary>
		[ValidateInput(false)]
        public ActionResult GetMatchingNames(WebSearchFilter webfilter)
        {
			// Matching names always runs as a name search, whatever type the request carried.
			webfilter.searchType = SearchTypeEnum.Name;

			// Passing true means this lookup is itself checked, but the search after it skips the
			// captcha.
			if (!CheckCaptcha(true))
			{
				return PartialView("InvalidCaptcha");
			}

			this.SetSearchFilterForInitialSearchRequest(webfilter);

            SearchFilter filter = (SearchFilter)Session["SearchFilter"];
            filter.NameMatching = true;
			// A missing nickname choice counts as false.
			filter.IncludeNicknames = webfilter.includeNickNames.GetValueOrDefault();

			var list = Main.Instance().SearchService.GetMatchingNames(filter).OrderBy(x => x.FullName).ToList();

			return PartialView(list);
        }
    }
}
