/*
 * Serves an alpha index search by addition name or by section, township and range, keeping one
 * AlphaSearchModelM2 in session under cTempModel between requests. The search POST fills the
 * model's results and stores it. ViewImage then picks one result, loads that book's page list and
 * shows its first image. The image POST pages through that list with buttons or book and page
 * dropdowns, downloads the current page, or redirects to another search. IndexToLM redirects to a
 * document search built from the stored criteria, and GetAdditions answers the addition-name
 * typeahead as JSON.
 */
#region Using Directives

using System;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Collections.Generic;
using System.Drawing;

using System.Web.Mvc;
using LandmarkWeb.Models;
using Landmark.Domain.MainModule.Entities;
using Landmark.Application.MainModule.SearchManagementService;
using System.Linq;

#endregion

namespace LandmarkWeb.Controllers
{
    public class AlphaSearchM2Controller : _FenrizaBaseController
    {

        /// <summary>
        /// Session key under which every action in this controller stores and reads the shared
        /// search model, so all of them must use this same constant.
        /// </summary>
        public const string cTempModel = "AlpahSearchM2";

        #region LoadViewBag_ReportErrors_SetViewModel

        /// <summary>
        /// Fills ViewBag values the views need. The hide flag is written as lowercase "true" or
        /// "false" so it can be used directly as a script boolean. The model argument is not read.
        /// </summary>
        void LoadViewBag(AlphaSearchModelM2 tAlphaSearchModelM2)
        {
            // Employees and active subscribers keep this default of "false". Only users who are
            // neither get the configured setting.
            ViewBag.WebHideAlphaSearchDownloadButtonForSubscriberLevel0 = false.ToString().ToLower();

            if (!IsEmployee())
            {
                if (!IsAcitveSubscriber())
                {
                    ViewBag.WebHideAlphaSearchDownloadButtonForSubscriberLevel0 = Main.Instance().GetSettingValue.WebHideAlphaSearchDownloadButtonForSubscriberLevel0.ToString().ToLower();
                }
            }
            ViewBag.WebAlphaSearchAutoTabSection = Main.Instance().GetSettingValue.WebAlphaSearchAutoTabSection;
            ViewBag.WebAlphaSearchAutoTabTownship = Main.Instance().GetSettingValue.WebAlphaSearchAutoTabTownship;
            ViewBag.WebAlphaSearchAutoTabRange = Main.Instance().GetSettingValue.WebAlphaSearchAutoTabRange;
            
        }

        /// <summary>
        /// Rebuilds ModelState from the model's nvRangeErrors collection. It is cleared first so
        /// only these messages reach the view, not binding errors from earlier in the request.
        /// </summary>
        private void ReportErrors(AlphaSearchModelM2 tAlphaSearchModelM2)
        {
            ModelState.Clear();
            for (int i = 0; i < tAlphaSearchModelM2.nvRangeErrors.Count; i++)
            {
                // The collection is read by position, so a key that holds several values gives one
                // error with the values joined together.
                ModelState.AddModelError(tAlphaSearchModelM2.nvRangeErrors.GetKey(i), tAlphaSearchModelM2.nvRangeErrors.Get(i));
            }
        }

        #endregion LoadViewBag_ReportErrors_SetViewModel
        #region AlphaSearchIndex Get and Post

        /// <summary>
        /// Output caching is turned off because the page depends on per-user session state.
        /// </summary>
        [OutputCache(Duration = 0, VaryByParam = "None", NoStore = true), HttpGet]
        public ActionResult AlphaSearchIndexM2()
        {
            AlphaSearchModelM2 tAlphaSearchModelM2 = null;

            // A pending reset request, which the book dropdown sets in the image POST, discards
            // the stored model once and clears the flag so later visits keep their state.
            if (Session["AlphaSearchResetFilters"] != null)
            {
                Session["AlphaSearchResetFilters"] = null;
                Session[cTempModel] = null;
            }

            if (Session[cTempModel] == null)
            {
                tAlphaSearchModelM2 = new AlphaSearchModelM2();
            }
            else
            {
                tAlphaSearchModelM2 = (AlphaSearchModelM2)Session[cTempModel];
            }

            // Initialize is called with the ".blue" value that the FindDocument redirect also
            // passes as its theme.
            Initialize(".blue");

            // ModelDefaults runs on both new and restored models, so the view always gets a set
            // search type, a set index type and at least one result row.
            ModelDefaults(tAlphaSearchModelM2);

            LoadViewBag(tAlphaSearchModelM2);

            ReportErrors(tAlphaSearchModelM2);

            return View("~/Views/Search/AlphaSearchIndexM2.cshtml", tAlphaSearchModelM2);
        }

        /// <summary>
        /// Move into the more full featured Document And Info by legal. Which is hard coded to Alpha Index.
        /// </summary>
        /// <returns></returns>
        [OutputCache(Duration = 0, VaryByParam = "None", NoStore = true), HttpGet]
        public ActionResult IndexToLM()
        {
            // Builds a redirect to the fuller document search from the criteria last stored by the
            // search POST. There is no redirect when no model is in session.
            string urlToGo = string.Empty;
            AlphaSearchModelM2 tAlphaSearchModelM2 = (AlphaSearchModelM2)Session[cTempModel];

            if (tAlphaSearchModelM2 == null)
            {
                return Content("Error: Invalid Model");
            }

            // The same configured key is passed in both branches of the redirect.
            string key = Main.Instance().GetSettingValue.WebDocumentAndInfoBySectionTownRangeKey();

            if (tAlphaSearchModelM2.AlphaSearchType == AlphaSearchModelM2.eAlphaSearchType.Lands)
            {
                // For a Lands search the trimmed section, township and range go into the query
                // string as they are.
                string section = tAlphaSearchModelM2.ReqSection.NullSafeTrim();
                string township = tAlphaSearchModelM2.ReqTownship.NullSafeTrim();
                string range = tAlphaSearchModelM2.ReqRange.NullSafeTrim();

                urlToGo = $"{this.HttpContext.Request.ApplicationPath}/search/DocumentAndInfoBySectionTownRange?Key={key}&Section={section}&Township={township}&Range={range}";

            }
            else
            {
                // Any other search type is treated as an addition search. The name is trimmed and
                // uppercased before the characters below are stripped.
                string sub = tAlphaSearchModelM2.ReqAddition.NullSafeTrimToUpper();
                // Quotes, @ and & are removed before the value is encoded into the query string.
                sub = sub.Replace("'", "").Replace("@", "").Replace("&", "");

                urlToGo = $"{this.HttpContext.Request.ApplicationPath}/search/DocumentAndInfoBySubDivision?Key={key}&SubDivision={HttpUtility.UrlEncode(sub)}";
            }


            return Redirect(urlToGo);
        }

        /// <summary>
        /// Replaces unset values with the defaults shown in the form. NA becomes Addition and Deed.
        /// </summary>
        static private void ModelDefaults(AlphaSearchModelM2 tAlphaSearchModelM2)
        {
            if (tAlphaSearchModelM2.AlphaSearchType == AlphaSearchModelM2.eAlphaSearchType.NA)
            {
                tAlphaSearchModelM2.AlphaSearchType = AlphaSearchModelM2.eAlphaSearchType.Addition;
            }


            if (tAlphaSearchModelM2.AlphaIndexType == AlphaSearchModelM2.eAlphaIndexType.NA)
            {
                tAlphaSearchModelM2.AlphaIndexType = AlphaSearchModelM2.eAlphaIndexType.Deed;
            }

            tAlphaSearchModelM2.ReqAddition = tAlphaSearchModelM2.ReqAddition.NullSafeTrim(); 

            // One empty result row is added when there are none, so the view can always render at
            // least one row.
            if (tAlphaSearchModelM2.tAlpahSearchResultModelM2.Count == 0)
            {
                tAlphaSearchModelM2.tAlpahSearchResultModelM2.Add(new AlpahSearchResultModelM2());
            }
        }

        /// <summary>
        /// Runs a new search from the posted form. The model comes from form binding, not from
        /// session, and replaces the stored model at the end.
        /// </summary>
        [HttpPost]
        public ActionResult AlphaSearchIndexPostM2(AlphaSearchModelM2 tAlphaSearchModelM2)
        {
            // Results from any earlier search are dropped before the new lookup.
            tAlphaSearchModelM2.tAlpahSearchResultModelM2.Clear();

            // get data: There is some data modification in here.
            tAlphaSearchModelM2.TestData();

            // Validate runs before the search on the data that TestData may have changed.
            tAlphaSearchModelM2.Validate();

            // Only Addition and Lands run a lookup. Any other type is stored and shown with empty
            // results.
            if (tAlphaSearchModelM2.AlphaSearchType == AlphaSearchModelM2.eAlphaSearchType.Addition)
            {
                tAlphaSearchModelM2.FindAdditionIndex();
            }
            else if (tAlphaSearchModelM2.AlphaSearchType == AlphaSearchModelM2.eAlphaSearchType.Lands)
            {
                tAlphaSearchModelM2.FindLandsIndex();
            }

            // The model is stored so ViewImage, IndexToLM and the image POST can work on these
            // results.
            Session[cTempModel] = tAlphaSearchModelM2;

            LoadViewBag(tAlphaSearchModelM2);
            // ReportErrors is not called here, unlike the GET.
            return View("~/Views/Search/AlphaSearchIndexM2.cshtml", tAlphaSearchModelM2);
        }
        #endregion AlphaSearchIndex Get and Post
        #region AlphaSearchImageIndex

        // Called from "AlphaSearchIndex.cshtml" as a Url.Action when a link document is selected
        public ActionResult ViewImage(string documentId)
        {
            // Works on the stored model, not on posted data. The documentId is compared as text
            // against each result's DocumentId.
            AlphaSearchModelM2 tAlphaSearchModelM2 = (AlphaSearchModelM2)Session[cTempModel];

            if (tAlphaSearchModelM2 == null)
            {
                return Content("Error: Invalid Model");
            }

            foreach (AlpahSearchResultModelM2 asResultModelM2 in tAlphaSearchModelM2.tAlpahSearchResultModelM2)
            {
                // Only the first result with a matching id is used. If none match, the model is
                // stored and shown unchanged.
                if (asResultModelM2.DocumentId.ToString() == documentId)
                {
                    // The book is loaded before SetImagePageInfoForFirstImage, which searches the
                    // model's page list for the same document id.
                    tAlphaSearchModelM2.GetAlphaIndexByBook(asResultModelM2.BookNumber);
                    SetImagePageInfoForFirstImage(documentId, tAlphaSearchModelM2);
                    tAlphaSearchModelM2.ImageByteArray = GetImage(asResultModelM2.ImageShare, asResultModelM2.ImagePath);

                    // We are done. Exit the loop.
                    break;
                }
            }

            // The updated model is written back so the paging POST starts at this document's
            // index.
            Session[cTempModel] = tAlphaSearchModelM2;

            LoadViewBag(tAlphaSearchModelM2);

            return View("~/Views/Search/AlphaSearchImageIndexM2.cshtml", tAlphaSearchModelM2);
        }

        // Called from "AlphaSearchIndex.cshtml" as a Url.Action when we need to handle Back button
        [HttpPost]
        public ActionResult AlphaSearchImageIndexPostM2(string First, string Back, string Back10, string Forward, string Forward10, string Last, string Download, string FindDocument, FormCollection fc)
        {
            // Each string parameter is the name of a submit button and is non-null only for the
            // button that was pressed. The form collection carries the two dropdowns.
            CheckForValidActiveWebUser();
            AlphaSearchModelM2 tAlphaSearchModelM2 = (AlphaSearchModelM2)Session[cTempModel];
            AlpahSearchBackNextModelM2 asBackNextModelM2Curr = null;

            // With no model or no page list there is nothing to page through. A fresh default
            // model replaces the session one.
            if (tAlphaSearchModelM2 == null || tAlphaSearchModelM2.tAlpahSearchBackNextModelM2 == null)
            {
                // The fresh default model is shown without an image or paging state.
                tAlphaSearchModelM2 = new AlphaSearchModelM2();
                ModelDefaults(tAlphaSearchModelM2);

                Session[cTempModel] = tAlphaSearchModelM2;

                LoadViewBag(tAlphaSearchModelM2);

                return View("~/Views/Search/AlphaSearchImageIndexM2.cshtml", tAlphaSearchModelM2);
            }

            asBackNextModelM2Curr = null;
            // An empty page list skips all navigation and falls through to the "No results found."
            // message below.
            if (tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count > 0)
            {
                bool goToBookFlagDiff = false;  // Flag for selectedFlag diff for callback.
                string goToBookValue = string.Empty;
                
                // Get Current Page
                if (fc["GoToBook"] != null)
                {
                    // The posted book is trimmed and lowercased before it is compared with the
                    // model's GoToBook. Any difference counts as a new book choice.
                    goToBookValue = fc["GoToBook"].ToString().NullSafeTrimToLower();
                    if(goToBookValue != tAlphaSearchModelM2.GoToBook)
                    {
                        goToBookFlagDiff = true;
                    }
                }


                // User highted new selection from dropdown. Go to book/page requested.    
                if (goToBookFlagDiff)
                {
                    long documentId = 0;

                    // A new book choice marks the filters for reset, so the next visit to the
                    // search page starts with an empty model.
                    Session["AlphaSearchResetFilters"] = true;

                    tAlphaSearchModelM2.FindAlpahSearchBook(goToBookValue);

                    // The first result with a positive DocumentId is the one that is opened.
                    foreach (AlpahSearchResultModelM2 foundAlphaSearch in tAlphaSearchModelM2.tAlpahSearchResultModelM2)
                    {
                        if (foundAlphaSearch.DocumentId > 0)
                        {
                            documentId = foundAlphaSearch.DocumentId;
                            break;
                        }
                    }

                    if (documentId > 0)
                    {
                        // ViewImage updates the model held in session and its returned view is
                        // discarded. This method then goes on to the page dropdown and the
                        // buttons.
                        ViewImage(documentId.ToString());
                    }
                    else
                    {
                        // we did not find the book\page they were looking for.
                        tAlphaSearchModelM2.BookPage = $"Book:{goToBookValue} - Not Found";
                        // When no document is found, a TIFF with the not-found text is shown in
                        // place of the page image, and the index is reset to 0.
                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = 0;
                        tAlphaSearchModelM2.pageCurrentXofYDesc = "Page 0 of 0.";

                        tAlphaSearchModelM2.ImageByteArray = Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation.Tiff
                            .CreateCustomMsgTiff(tAlphaSearchModelM2.BookPage);

                        LoadViewBag(tAlphaSearchModelM2);

                        return View("~/Views/Search/AlphaSearchImageIndexM2.cshtml", tAlphaSearchModelM2);
                    }

                }


                bool goToPageFlagDiff = false; 
                if (fc["GoToPage"] != null)
                {
                    // The raw posted page value is compared without trimming, but it is trimmed
                    // and lowercased before the lookup.
                    if (fc["GoToPage"].ToString() != tAlphaSearchModelM2.GoToPage)
                    {
                        goToPageFlagDiff = true;
                    }
                }

                // User highted new selection from dropdown.
                if (goToPageFlagDiff)
                {
                    string gotToPageValue = fc["GoToPage"].ToString().NullSafeTrimToLower();

                    tAlphaSearchModelM2.GoToPage = gotToPageValue;

                    // This looks for an exact match on the lowercased page number. With several
                    // matches the last one in the list wins.
                    foreach(AlpahSearchBackNextModelM2 assBackNextModelM2 in tAlphaSearchModelM2.tAlpahSearchBackNextModelM2
                        .Where(m=>m.PageNumber.NullSafeTrimToLower() == tAlphaSearchModelM2.GoToPage))
                    {
                        asBackNextModelM2Curr = assBackNextModelM2;
                    }

                    if(asBackNextModelM2Curr == null)
                    {
                        // We did not find an exact match based on what the user picked from the
                        // drop down select. Look for the page closest to what was requested.
                        int goingTOInt = 0;
                        // A page value that is not a number parses to 0.
                        int.TryParse(tAlphaSearchModelM2.GoToPage,out goingTOInt);

                        foreach (AlpahSearchBackNextModelM2 assBackNextModelM2 in tAlphaSearchModelM2.tAlpahSearchBackNextModelM2)
                        {
                            int pageNumberInt = 0;
                            // Page numbers that are not numbers also count as 0, so they always
                            // qualify as being at or below the target.
                            int.TryParse(assBackNextModelM2.PageNumber,out pageNumberInt);
                            goingTOInt = Math.Abs(goingTOInt);
                            // The last entry in list order whose page number is at most the target
                            // is kept. For example, pages 1, 2, 5, 7 with a target of 4 end on
                            // page 2.
                            if (pageNumberInt > goingTOInt)
                            {
                                continue;
                            }
                            else
                            {
                                asBackNextModelM2Curr = assBackNextModelM2;
                            }
                        }


                    }

                    // Find Array Index
                    tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = 0;
                    // If nothing is at or below the target, for example a target of 0 when every
                    // page is 1 or more, the first entry is used.
                    if (asBackNextModelM2Curr == null)
                    {
                        // We did not find a close match. The user picked a page that does not 
                        // exist. User the default.
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[0];
                    }

                    bool foundPage = false;
                    // Find page entered (The page is exactly the page the user picked from the drop down. Usually we do not get here.)
                    foreach (AlpahSearchBackNextModelM2 assBackNextModelM2 in tAlphaSearchModelM2.tAlpahSearchBackNextModelM2)
                    {
                        // The entry is matched by reference, and its position becomes the viewed
                        // index. For example, the third entry gives an index of 2.
                        if (assBackNextModelM2 == asBackNextModelM2Curr)
                        {
                            foundPage = true;
                            break;
                        }

                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed++;

                    }

                    // Flag: No longer needed, but for future enhancements' sake.
                    tAlphaSearchModelM2.GoToPage = string.Empty;

                }

                if (tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count > 0)
                {
                    
                    // A dropdown choice takes priority over any button, and the index found above
                    // is used as it is.
                    if (goToPageFlagDiff)
                    {
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (First != null)
                    {
                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = 0;
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Last != null)
                    {
                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count - 1;
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Forward != null)
                    {
                        // Forward and Forward10 stop at the last entry. For example, with 25
                        // entries at index 20, Forward10 gives 30, which is clamped to 24.
                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed + 1;
                        if (tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed > tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count - 1)
                        {
                            tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count - 1;
                        }
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Forward10 != null)
                    {
                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed + 10;
                        if (tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed > tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count - 1)
                        {
                            tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count - 1;
                        }
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Back10 != null)
                    {
                        // Back10 and Back stop at the first entry. For example, Back10 from index
                        // 3 gives -7, which is clamped to 0.
                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed - 10;
                        if (tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed < 0)
                        {
                            tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = 0;
                        }
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Back != null)
                    {
                        tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed - 1;
                        if (tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed < 0)
                        {
                            tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = 0;
                        }
                        asBackNextModelM2Curr = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed];
                    }

                    // If no button or dropdown chose a page, the image and captions already on the
                    // model are kept.
                    if (asBackNextModelM2Curr != null)
                    {
                        tAlphaSearchModelM2.ImageByteArray = GetImage(asBackNextModelM2Curr.ImageShare, asBackNextModelM2Curr.ImagePath);
                        tAlphaSearchModelM2.BookPage = string.Format("Book:{0}", asBackNextModelM2Curr.BookNumber);

                        // Build the page X of Y output
                        string pageY = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count - 1].PageNumber;
                        string pageX = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed].PageNumber;

                        string pageCurrentXofYDesc = $"Page: {pageX} of {pageY}.";

                        tAlphaSearchModelM2.pageCurrentXofYDesc = pageCurrentXofYDesc;
                    }

                }
            }

            // From View Selection
            if (Download != null && tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count > 0)
            {
                return DownloadFile(tAlphaSearchModelM2);
            }
            else if (FindDocument != null)
            {
                // By default this goes to the main search page. The image helper in session can
                // replace this with its own link for users who are not current subscribers.
                string whereToGo = $"{this.HttpContext.Request.ApplicationPath}/search/index?theme=.blue&section=searchCriteriaConsideration&quickSearchSelection=";
                ShowViewThisImage theSmartViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
                if (theSmartViewThisImage != null)
                {
                    string redirectToPlanB = theSmartViewThisImage.RedirectCartLinkIfNotACurrentSubscriber(webUser);
                    if (redirectToPlanB != string.Empty)
                    {
                        whereToGo = redirectToPlanB;
                    }
                    else
                    {
                        // Have the search button go to the page and book.
                        Session["AutoSectionGoToBookPageSearch"] = true;
                        ExternalURLCallSetup();
                    }

                }

                return Redirect(whereToGo);
            }

            if (tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count == 0)
            {
                // The message is added with an empty key, which ReportErrors would turn into a
                // model-level error.
                tAlphaSearchModelM2.nvRangeErrors.Add(string.Empty, "No results found.");
            }

            LoadViewBag(tAlphaSearchModelM2);

            return View("~/Views/Search/AlphaSearchImageIndexM2.cshtml", tAlphaSearchModelM2);
        }


        /// <summary>
        /// Streams the page at the current index as a TIFF attachment.
        /// </summary>
        private ActionResult DownloadFile(AlphaSearchModelM2 tAlphaSearchModelM2)
        {
            MemoryStream ms = null;

            var webUser = Session["userName"] == null ? string.Empty : Session["userName"].ToString();
            // The file name starts from the session user name, with ".com" or ".COM" removed and
            // "@" replaced by "_". Without a user it starts with "AlphaSearch".
            webUser = webUser.Replace(".com", string.Empty).Replace(".COM", string.Empty).Replace("@", "_");
            string fileName = webUser == string.Empty ? "AlphaSearch" : webUser;

            // Book and page come from the current entry. For example, with no user, book 12 page 3
            // gives "AlphaSearch_Book_12_Page_3.tif".
            fileName = fileName + "_Book_" + tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed].BookNumber;
            fileName = fileName + "_Page_" + tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed].PageNumber;
            fileName += ".tif";

            AlphaPage alphaPage = new Landmark.Domain.MainModule.Entities.AlphaPage();
            alphaPage.ImageShare = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed].ImageShare;
            alphaPage.ImagePath = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed].ImagePath;
            // This reads the image through AlphaIndexModel directly, not through GetImage, so a
            // failure in this call is not caught here.
            ms = AlphaIndexModel.GetImage(alphaPage);

            return File(ms, "application/tif", fileName);
        }

        #endregion AlphaSearchImageIndex

        #region Helpers

        /// <summary>
        /// Sets the book caption, the viewed index and the "Page X of Y" caption for the page-list
        /// entry whose DocumentId matches. Nothing changes if there is no match.
        /// </summary>
        private void SetImagePageInfoForFirstImage(string documentId, AlphaSearchModelM2 tAlphaSearchModelM2)
        {
            long docID;
            // An id that is not a number parses to 0.
            long.TryParse(documentId, out docID);
            int asResultModelM2ArrayIndex = 0;
            foreach (AlpahSearchBackNextModelM2 asResultModelM2 in tAlphaSearchModelM2.tAlpahSearchBackNextModelM2)
            {
                // The counter is raised before the comparison, so the match at position n holds
                // n+1 and is brought back to n below. For example, the third entry gives index 2.
                asResultModelM2ArrayIndex++;
                if (asResultModelM2.DocumentId == docID)
                {
                    tAlphaSearchModelM2.BookPage = string.Format("Book:{0}", asResultModelM2.BookNumber);

                    if ((asResultModelM2ArrayIndex - 1) > -1)
                    {
                        asResultModelM2ArrayIndex = asResultModelM2ArrayIndex - 1;
                    }

                    tAlphaSearchModelM2.ArrayIndexOfDocumentBeingViewed = asResultModelM2ArrayIndex;

                    string pageX = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[asResultModelM2ArrayIndex].PageNumber;


                    // As in the paging POST, the total shown is the page number of the last entry.
                    string pageTotalPages = tAlphaSearchModelM2.tAlpahSearchBackNextModelM2[tAlphaSearchModelM2.tAlpahSearchBackNextModelM2.Count - 1].PageNumber;

                    tAlphaSearchModelM2.pageCurrentXofYDesc = $"Page {pageX} of {pageTotalPages}.";

                    break;
                }
            }
        }

        /// <summary>
        /// Returns the image at the share and path as bytes.
        /// </summary>
        public byte[] GetImage(string ImageShare, string ImagePath)
        {
            MemoryStream ms = null;
            try
            {

                bool forceExceptionTest = false;

                if (forceExceptionTest == false)
                {
                    Landmark.Domain.MainModule.Entities.AlphaPage aPage = new Landmark.Domain.MainModule.Entities.AlphaPage() { ImageShare = ImageShare.NullSafeTrim(), ImagePath = ImagePath.NullSafeTrim() };
                    try
                    {
                        // If the read throws, its message is stored in session under
                        // "FileNotFound" and an empty stream is used, so the caller gets an empty
                        // array rather than an exception.
                        ms = AlphaIndexModel.GetImage(aPage);
                    }
                    catch (Exception exWannahandleTheFileNotFoundHere)
                    {
                        // If file not found the exception will be trapped above.
                        // Exception handled here
                        Session["FileNotFound"] = exWannahandleTheFileNotFoundHere.Message;
                        ms = new MemoryStream();
                    }
                }

                if (forceExceptionTest == true)
                {
                    Bitmap bitmap = ConvertStringToImage("File Not Found.");
                    ms = new MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                }

                // The bytes are copied out before the finally block disposes the stream.
                return ms.ToArray();
            }
            finally
            {
                if (ms != null)
                    ms.Dispose();
            }
        }

        /// <summary>
        /// Draws the text in red Arial 15 on a 250 by 50 black bitmap, wrapped inside that
        /// rectangle.
        /// </summary>
        private Bitmap ConvertStringToImage(string inputString)
        {

            //now create the actual image
            Bitmap bmpImage = new Bitmap(250, 50);
            Font theFont = new Font("Arial", 15);
            Graphics gfxImage = Graphics.FromImage(bmpImage);
            SolidBrush blackBrush = new SolidBrush(Color.Black);
            SolidBrush redBrush = new SolidBrush(Color.Red);
            RectangleF rect = new RectangleF(0, 0, 250, 50);

            //Fill in the color black for background. Default is transparent.
            gfxImage.FillRectangle(blackBrush, rect);

            //Draw with red
            gfxImage.DrawString(inputString, theFont, redBrush, rect);

            //and send it on its way

            return bmpImage;
        }

        #endregion Helpers

        #region ajax calls

        /// <summary>
        /// This will be run when the user types inside the Addition Name field. It will auto complete additions.
        /// This code runs in the controller when there's a call to AlphaSearchController from AlphaSearchIndex.cshtml.
        /// If helps get additions as the user types.
        /// </summary>
        /// <param name="AlphaSearchType"></param>
        /// <param name="AlphaIndexType"></param>
        /// <param name="AdditionName"></param>
        /// <returns></returns>
        public ActionResult GetAdditions(string AlphaSearchType, string AlphaIndexType, string AdditionName)
        {
            // All three inputs are trimmed before they are passed to the directory lookup.
            AlphaSearchType = AlphaSearchType.NullSafeTrim();
            AlphaIndexType = AlphaIndexType.NullSafeTrim();
            AdditionName = AdditionName.NullSafeTrim();

            List<string> list = null;

            IAlphaIndexService alphaIndexService = Main.Instance().AlphaIndexService;
            if (alphaIndexService != null)
            {
                list = alphaIndexService.GetAlphaIndexAdditionNamesFromAlphaPageDirectory(AlphaSearchType, AlphaIndexType, AdditionName);
            }

            // When there is no service or no list, one empty name is returned, so the caller
            // always gets at least one item.
            if (list == null)
            {
                list = new List<string>();
                list.Add(string.Empty);
            }

            /* This could be an AutoComplete but we have options showing 50 at a time. We also have the
             * Alpha files sorted by addition number having the number with the addition name, mush together
             * because we do not know what the uses will look for(number of addition name). 
             * */
            List<TypeAHeadResults> resultsTA = new List<TypeAHeadResults>();
            foreach (string item in list)
            {
                TypeAHeadResults tTypeAheadResults = new TypeAHeadResults();
                // Ids are numbered from 1 in list order.
                tTypeAheadResults.Id = resultsTA.Count + 1;
                tTypeAheadResults.Name = item;
                resultsTA.Add(tTypeAheadResults);
            }

            // AllowGet is needed because the typeahead calls this with GET, which JsonResult
            // refuses by default.
            return Json(resultsTA, JsonRequestBehavior.AllowGet);
        }

        #endregion ajax calls
    }
}
