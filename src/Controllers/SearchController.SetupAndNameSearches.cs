/*
 * Prepares the search pages and starts name, marriage and quick searches. Setup fills ViewBag with
 * the book types and document types the current user may see, the document groups, the
 * quick-search questions and a minimum date, and it also stores the theme in session. Each search
 * action runs the timeout check, sets the search type on the posted filter, and calls
 * SetSearchFilterForInitialSearchRequest, which builds the session "SearchFilter". It then returns
 * page 1 of the results. Rights checks use the web user id when it is positive and the base user
 * id otherwise.
 */
namespace LandmarkWeb.Controllers
{
    using LandmarkWeb.Models;
    using LandmarkWeb.Models.Search;
    using Landmark.Domain.MainModule.Entities;
    using DocumentType = Landmark.Domain.MainModule.Entities.DocumentType;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Web;
    using System.Web.Mvc;
    using Landmark.ServiceAgents;
    using LandmarkWeb.Content.Misc;

    public partial class SearchController : _FenrizaBaseController
    {
        public PartialViewResult GetDocumentList()
        {
            // Falls back to an empty list when the session holds no document list, so the partial
            // view always gets a list.
            return PartialView("DocumentListSection", this.Session["UserDocumentList"] == null ? new List<Models.MyList.MyListItem>() : (List<Models.MyList.MyListItem>)(this.Session["UserDocumentList"]));
        }

        /// <summary>
        /// Drops a book type in two cases. The first is when an "exclusionright_book_" right exists
        /// for its code and the user holds that right without also holding "AccessBook_" for the
        /// code. The second is when the book is hidden and the user lacks "AccessBook_". For
        /// example, if code R is excluded and the user holds the exclusion but not AccessBook_R, R
        /// is skipped.
        /// </summary>
        private List<BookType> GetAllowedBookTypes()
        {
            var userId = this.GetWebUserId > 0 ? this.GetWebUserId : base.GetUserId;

            List<Landmark.Domain.MainModule.Entities.Right> list = LandmarkWeb.Main.Instance().RightService.GetExclusionRightsForBooks();
            // Names are lowercased and trimmed so that the Contains check below ignores case and
            // surrounding spaces.
            List<string> rightsList = list.Select(x => x.RightName.ToLower().Trim()).ToList();

            List<BookType> bookTypesFiltered = new List<BookType>();

            foreach (BookType bt in MvcApplication.BookTypes)
            {
                if (rightsList.Contains(("exclusionright_book_" + bt.Code).ToLower().Trim()))
                {
                    if (LandmarkWeb.Main.Instance().RightService.DoesHavePermission("exclusionright_book_" + bt.Code, userId))
                    {
                        // If given the exclusion right specifically for this book type, we must stop looking at these exclusion 
                        // rights. E.g. Public has exclusion right against BookR, but Clerk has access to BookR, so we must make 
                        // BookR accessible
                        if (!LandmarkWeb.Main.Instance().RightService.DoesHavePermission("AccessBook_" + bt.Code, userId))
                        {
                            continue;
                        }
                    }
                }

                if (bt.HideBook && !LandmarkWeb.Main.Instance().RightService.DoesHavePermission("AccessBook_" + bt.Code, userId))
                {
                    continue;
                }

                bookTypesFiltered.Add(bt);
            }

            return bookTypesFiltered;
        }

        private List<DocumentType> GetAllowedDocTypes()
        {
            List<DocumentType> matchingResults = new List<DocumentType>();
            // Only recordable or image-category types whose WebFilter is null or 0 are considered,
            // sorted by description, before the per-book access check.
            foreach (DocumentType docType in MvcApplication.DocumentTypes.Where(x => (x.Recordable == true || x.DocCategory == DocTypeCategory.Image) && x.WebFilter.GetValueOrDefault() == 0).OrderBy(x => x.Description).ToList())
            {
                if (IsDocTypeAccessable(docType))
                    matchingResults.Add(docType);
            }

            return matchingResults;
        }

        public bool IsDocTypeAccessable(DocumentType dt)
        {
            // A type with no book id, or a book id of 0, has no book restriction.
            if (dt == null || dt.BookId.GetValueOrDefault() == 0)
                return true;

            var bt = MvcApplication.BookTypes.FirstOrDefault(t => t.Id == dt.BookId.GetValueOrDefault());
            // Only hidden books need the AccessBook right here; exclusion rights are not checked
            // for document types.
            if (bt.HideBook)
            {
                var userId = this.GetWebUserId > 0 ? this.GetWebUserId : base.GetUserId;

                if (!LandmarkWeb.Main.Instance().RightService.DoesHavePermission("AccessBook_" + bt.Code, userId))
                    return false;
            }

            return true;
        }

        private void SetupSearchesForSite(string section, string quickSearchSelection, string theme)
        {
            // The theme goes into session as well as ViewBag so that later requests can read it.
            this.Session["Theme"] = theme;

            ViewBag.Theme = theme;
            ViewBag.Section = section;
            ViewBag.Title = "Landmark Web Official Records Search";
            ViewBag.BookTypes = GetAllowedBookTypes();
            ViewBag.DocTypes = GetAllowedDocTypes();
            ViewBag.DocGroups = MvcApplication.DocumentGroups.OrderBy(x => x.Description.ToString()).ToList();
            ViewBag.QuickSearchSelection = quickSearchSelection;

            DocumentGroupModel dgm = new DocumentGroupModel();
            ViewBag.QuickSearchDocGroups = dgm.LoadQuickSearchQuestions();

            ViewBag.MinDate = (Misc.GetDefaultBeginDate());
            ViewBag.chkMarriageDateInsteadOfRecordDate = true;
        }

        public void SetDisclaimer()
        {
            // A restricted user is sent to the logon page with a message and is not marked as
            // having accepted the disclaimer.
            if (this.RestrictUserToLogonView())
            {
                this.Session["RequireWebLogon"] = "A valid login is required before searching for documents.";
                this.Response.Redirect("~/Account/Logon");
                return;
            }
            
            this.Session["AcceptedDisclaimerOncePerSession"] = "true";
            this.Session["AcceptedDisclaimer"] = true;

            return;
        }

        private void HideSpecialFunctionalities()
        {
        }

        [HttpPost]
        public PartialViewResult NameSearch(WebSearchFilter webfilter)
        {
            new CommonSearch().TimedOutTest();

            webfilter.searchType = SearchTypeEnum.NameSearch;
            SetSearchFilterForInitialSearchRequest(webfilter);
            // Reads back the filter that the previous call stored in session, so this must run
            // after it; a missing includeNickNames value becomes false.
            SearchFilter filter = (SearchFilter)this.Session["SearchFilter"];
            filter.IncludeNicknames = webfilter.includeNickNames.GetValueOrDefault();
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult MarriageSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();

            filter.searchType = SearchTypeEnum.MarriageSearch;
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        [HttpPost]
        public PartialViewResult QuickSearch(WebSearchFilter filter)
        {
            new CommonSearch().TimedOutTest();

            filter.searchType = SearchTypeEnum.QuickSearch;
            // A quick search always forces type "0", whatever was posted.
            filter.type = "0";
            SetSearchFilterForInitialSearchRequest(filter);
            return GetResultsForPage(1);
        }

        /// <summary>
        /// Turns a comma-separated list of document type ids into matching type codes and sets
        /// filter.DocTypeIds to the matched ids. Empty or whitespace input returns an empty string
        /// and leaves DocTypeIds untouched.
        /// </summary>
        private static string SetDocumentTypesForFilter(string doctype, SearchFilter filter)
        {
            List<DocumentType> dts = MvcApplication.DocumentTypes;
            List<string> docCodes = new List<string>();
            List<long> docIds = new List<long>();
            string retVal;

            if (doctype != null && doctype.Trim().Length > 0)
            {
                // Trailing commas are removed so that Split does not yield an empty final entry.
                doctype = doctype.NullSafeTrim().TrimEnd(',');
                string[] docTypes = doctype.Split(",".ToCharArray());
                for (int i = 0; i < docTypes.Count(); i++)
                {
                    int checkInt;
                    // An entry that does not parse, such as "x", becomes 0; int.TryParse allows
                    // surrounding spaces, so " 7" becomes 7.
                    int.TryParse(docTypes[i], out checkInt);
                    docTypes[i] = checkInt.ToString();
                }
                // The join keeps only ids that match a known document type, in input order. For
                // example, "5,x,7," gives 5, 0 and 7; if types 5 and 7 exist, their codes are
                // returned as "code5,code7" and the 0 is dropped.
                foreach (var dt in docTypes.Join(dts, x => long.Parse(x), x => x.Id, (x, y) => y))
                {
                    docCodes.Add(dt.Code);
                    docIds.Add(dt.Id);
                }

                filter.DocTypeIds = docIds;

                retVal = string.Join(",", docCodes);
            }
            else
            {
                retVal = string.Empty;
            }

            return retVal;
        }
    }
}
