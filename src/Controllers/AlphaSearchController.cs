/*
 * Serves a search page and an image viewer that share one AlphaSearchModel kept in session under a
 * single key. A POST runs the addition or lands search and stores the model. ViewImage then opens
 * one result's image and sets the viewer's position. The image POST moves that position by button,
 * page number or book number, and can also download the current page or redirect to the main
 * search. IndexToLM turns the stored criteria into a redirect to another search action, and
 * GetAdditions returns name suggestions as JSON. IndexToLM and ViewImage return an error text when
 * no model has been stored yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using Landmark.Application.MainModule.SearchManagementService;
using Landmark.Domain.MainModule.Entities;

using LandmarkWeb.Models;
using System.Drawing;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// MVC controller whose actions share state only through the session model and a few session
    /// flags.
    /// </summary>
    public class AlphaSearchController : _FenrizaBaseController
    {
        /// <summary>
        /// Session key for the shared model; every action that reads or writes the model uses it,
        /// and AlphaSearchIndex drops the entry when the reset flag is set.
        /// </summary>
        public const string cTempModel = "AlpahSearch";

        /// <summary>
        /// Fills ViewBag with values the views read. The download-hide flag starts as "false" and
        /// takes the configured setting only for a user who is neither an employee nor an active
        /// subscriber. Both values are lowercased text, so a bool setting reaches the view in the
        /// same form as "false". The model argument is not read.
        /// </summary>
        void LoadViewBag(AlphaSearchModel tAlphaSearchModel)
        {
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
        /// Clears whatever binding put into ModelState, then copies the model's range errors into
        /// it by position, so the view shows only the model's own messages. An empty error list
        /// leaves ModelState empty.
        /// </summary>
        void ReportErrors(AlphaSearchModel tAlphaSearchModel)
        {
            ModelState.Clear();
            for (int x = 0; x < tAlphaSearchModel.nvRangeErrors.Count; x++)
            {
                ModelState.AddModelError(tAlphaSearchModel.nvRangeErrors.GetKey(x), tAlphaSearchModel.nvRangeErrors.Get(x));
            }
        }

        /// <summary>
        /// Shows the search page; output caching is turned off so the page reflects the current
        /// session model.
        /// </summary>
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [HttpGet]
        public ActionResult AlphaSearchIndex()
        {
            AlphaSearchModel tAlphaSearchModel = null;

            // The image POST sets this flag when the user jumps to another book. The next visit
            // here consumes the flag and discards the stored model, so the page starts from a
            // fresh one.
            if (Session["AlphaSearchResetFilters"] != null)
            {
                Session["AlphaSearchResetFilters"] = null;
                Session[cTempModel] = null;
            }

            if (Session[cTempModel] == null)
            {
                tAlphaSearchModel = new AlphaSearchModel();
            }
            else
            {
                tAlphaSearchModel = (AlphaSearchModel)Session[cTempModel];
            }

            // ModelDefaults runs before the view is rendered so the search and index types are not
            // NA and the result list has at least one row.
            Initialize(".blue");
            ModelDefaults(tAlphaSearchModel);
            LoadViewBag(tAlphaSearchModel);
            ReportErrors(tAlphaSearchModel);

            return View("~/Views/Search/AlphaSearchIndex.cshtml", tAlphaSearchModel);
        }

        /// <summary>
        /// Redirects from the stored criteria to another search action, passing the key from
        /// settings. Lands searches send section, township and range; every other search type sends
        /// the addition name.
        /// </summary>
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [HttpGet]
        public ActionResult IndexToLM()
        {
            string strRetUrl = string.Empty;
            AlphaSearchModel tAlphaSearchModel = (AlphaSearchModel)Session[cTempModel];
            if (tAlphaSearchModel == null) { return Content("Error: Invalid Model"); }
            string key = Main.Instance().GetSettingValue.WebDocumentAndInfoBySectionTownRangeKey();

            if (tAlphaSearchModel.AlphaSearchType == AlphaSearchModel.eAlphaSearchType.Lands)
            {
                // Example: section " 12", township "3 " and range "4" become
                // /app/search/DocumentAndInfoBySectionTownRange?Key=...&Section=12&Township=3&Range=4,
                // where /app is the application path. These three values are trimmed but not
                // URL-encoded.
                string ReqSection = StringExtensions.NullSafeTrim(tAlphaSearchModel.ReqSection);
                string ReqTownship = StringExtensions.NullSafeTrim(tAlphaSearchModel.ReqTownship);
                string ReqRange = StringExtensions.NullSafeTrim(tAlphaSearchModel.ReqRange);

                strRetUrl = string.Format("{0}/search/{1}?Key={2}&Section={3}&Township={4}&Range={5}", HttpContext.Request.ApplicationPath, "DocumentAndInfoBySectionTownRange", key, ReqSection, ReqTownship, ReqRange);
            }
            else
            {
                // Apostrophes, at signs and ampersands are removed before the value is encoded into
                // the query string.
                string ReqAddition = StringExtensions.NullSafeTrimToUpper(tAlphaSearchModel.ReqAddition).Replace("'", "").Replace("@", "").Replace("&", "");
                // The cleaned name is trimmed and upper-cased before encoding. Example: "o'neil &
                // co" becomes "ONEIL  CO", which encodes as ONEIL++CO.
                strRetUrl = string.Format("{0}/search/{1}?Key={2}&SubDivision={3}", HttpContext.Request.ApplicationPath, "DocumentAndInfoBySubDivision", key, HttpUtility.UrlEncode(ReqAddition));
            }

            return Redirect(strRetUrl);
        }

        /// <summary>
        /// Fills unset choices in place: search type NA becomes Addition and index type NA becomes
        /// Deed. The addition name is trimmed, and an empty result list gets one blank row so the
        /// view has a row to render. Values already set are left alone, so a second call changes
        /// nothing further.
        /// </summary>
        static void ModelDefaults(AlphaSearchModel tAlphaSearchModel)
        {
            if (tAlphaSearchModel.AlphaSearchType == AlphaSearchModel.eAlphaSearchType.NA)
            {
                tAlphaSearchModel.AlphaSearchType = AlphaSearchModel.eAlphaSearchType.Addition;
            }

            if (tAlphaSearchModel.AlphaIndexType == AlphaSearchModel.eAlphaIndexType.NA)
            {
                tAlphaSearchModel.AlphaIndexType = AlphaSearchModel.eAlphaIndexType.Deed;
            }

            tAlphaSearchModel.ReqAddition = StringExtensions.NullSafeTrim(tAlphaSearchModel.ReqAddition);

            if (tAlphaSearchModel.tAlpahSearchResultModel.Count == 0)
            {
                tAlphaSearchModel.tAlpahSearchResultModel.Add(new AlpahSearchResultModel());
            }
        }

        /// <summary>
        /// Runs a search from the posted form. Old results are cleared first so rows from a
        /// previous search never mix with new ones, and TestData and Validate run before the
        /// search. Only Addition and Lands start a search; any other type leaves the list empty.
        /// ModelDefaults and ReportErrors are not applied on this path.
        /// </summary>
        [HttpPost]
        public ActionResult AlphaSearchIndexPost(AlphaSearchModel tAlphaSearchModel)
        {
            tAlphaSearchModel.tAlpahSearchResultModel.Clear();
            tAlphaSearchModel.TestData();
            tAlphaSearchModel.Validate();

            if (tAlphaSearchModel.AlphaSearchType == AlphaSearchModel.eAlphaSearchType.Addition)
            {
                tAlphaSearchModel.FindAdditionIndex();
            }
            else if (tAlphaSearchModel.AlphaSearchType == AlphaSearchModel.eAlphaSearchType.Lands)
            {
                tAlphaSearchModel.FindLandsIndex();
            }

            // Storing the model here is what lets IndexToLM, ViewImage and the image POST work on
            // these results.
            Session[cTempModel] = tAlphaSearchModel;
            LoadViewBag(tAlphaSearchModel);

            return View("~/Views/Search/AlphaSearchIndex.cshtml", tAlphaSearchModel);
        }

        /// <summary>
        /// Opens the viewer at one result. The result is matched by comparing its DocumentId text
        /// with the given string, and only the first match is used. With no match, the stored model
        /// is saved back unchanged and the viewer shows whatever image bytes it already held.
        /// </summary>
        public ActionResult ViewImage(String documentId)
        {
            AlphaSearchModel tAlphaSearchModel = (AlphaSearchModel)Session[cTempModel];
            if (tAlphaSearchModel == null) { return Content("Error: Invalid Model"); }

            foreach (AlpahSearchResultModel resultModel in tAlphaSearchModel.tAlpahSearchResultModel)
            {
                if (resultModel.DocumentId.ToString() == documentId)
                {
                    // The book lookup runs first. SetImagePageInfoForFirstImage then searches the
                    // back/next list for the same document id to set the index and page text, and
                    // the image bytes are loaded last.
                    tAlphaSearchModel.GetAlphaIndexByBook(resultModel.BookNumber);

                    SetImagePageInfoForFirstImage(documentId, tAlphaSearchModel);

                    tAlphaSearchModel.ImageByteArray = GetImage(resultModel.ImageShare, resultModel.ImagePath);
                    break;
                }
            }

            Session[cTempModel] = tAlphaSearchModel;
            LoadViewBag(tAlphaSearchModel);
            return View("~/Views/Search/AlphaSearchImageIndex.cshtml", tAlphaSearchModel);
        }

        /// <summary>
        /// Handles every viewer button. Each button arrives as a named string that is non-null only
        /// when that button was pressed, and the go-to fields come through the FormCollection. A
        /// changed book reloads first, a changed page jumps next, and otherwise the first pressed
        /// button moves the index. The image and page text are refreshed after that, and Download
        /// and FindDocument are handled last, so a download returns the page just moved to.
        /// </summary>
        [HttpPost]
        public ActionResult AlphaSearchImageIndexPost(string First, string Back, string Back10, string Forward, string Forward10, string Last, string Download, string FindDocument, FormCollection fc)
        {
            CheckForValidActiveWebUser();
            AlphaSearchModel tAlphaSearchModel = (AlphaSearchModel)Session[cTempModel];

            // With no stored model or no back/next list there is nothing to page through, so a new
            // default model is stored and shown.
            if (tAlphaSearchModel == null || tAlphaSearchModel.tAlpahSearchBackNextModel == null)
            {
                tAlphaSearchModel = new AlphaSearchModel();
                ModelDefaults(tAlphaSearchModel);
                Session[cTempModel] = tAlphaSearchModel;
                LoadViewBag(tAlphaSearchModel);
                return View("~/Views/Search/AlphaSearchImageIndex.cshtml", tAlphaSearchModel);
            }

            AlpahSearchBackNextModel tFoundModel = null;

            // All navigation below needs at least one page. With an empty list nothing moves, and
            // the no-results message is added further down.
            if (tAlphaSearchModel.tAlpahSearchBackNextModel.Count > 0)
            {
                bool bGoToBookChange = false;
                string strBookNumberRaw = string.Empty;

                // The posted book number is trimmed and lowercased, then compared with the model's
                // GoToBook; only a differing value counts as a book change.
                if (fc["GoToBook"] != null)
                {
                    strBookNumberRaw = StringExtensions.NullSafeTrimToLower(fc["GoToBook"].ToString());
                    if (strBookNumberRaw != tAlphaSearchModel.GoToBook)
                    {
                        bGoToBookChange = true;
                    }
                }

                if (bGoToBookChange)
                {
                    long lFirstDocumentId = 0;
                    // A book change also marks the search filters for reset, so the next
                    // AlphaSearchIndex visit starts from a new model.
                    Session["AlphaSearchResetFilters"] = true;
                    tAlphaSearchModel.FindAlpahSearchBook(strBookNumberRaw);
                    // The first result with a positive DocumentId is opened through ViewImage,
                    // which is called for its effect on the stored model. Its returned view is not
                    // used, and navigation continues below.
                    foreach (AlpahSearchResultModel result in tAlphaSearchModel.tAlpahSearchResultModel)
                    {
                        if (result.DocumentId > 0)
                        {
                            lFirstDocumentId = result.DocumentId;
                            break;
                        }
                    }

                    if (lFirstDocumentId > 0)
                    {
                        this.ViewImage(lFirstDocumentId.ToString());
                    }
                    else
                    {
                        // With no positive document id, the viewer gets a generated TIFF carrying
                        // the text "Book:<number> - Not Found", index 0 and "Page 0 of 0.", and
                        // the action returns at once.
                        tAlphaSearchModel.BookPage = string.Format("Book:{0} - Not Found", strBookNumberRaw);
                        tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = 0;
                        tAlphaSearchModel.pageCurrentXofYDesc = "Page 0 of 0.";
                        tAlphaSearchModel.ImageByteArray = Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation.Tiff.CreateCustomMsgTiff(tAlphaSearchModel.BookPage, false);
                        LoadViewBag(tAlphaSearchModel);
                        return View("~/Views/Search/AlphaSearchImageIndex.cshtml", tAlphaSearchModel);
                    }
                }


                bool bGoToPageChange = false;
                if (fc["GoToPage"] != null)
                {
                    // The raw posted value is compared with the stored GoToPage, which is cleared
                    // after every jump. A page number posted again therefore triggers another
                    // jump, while an empty field matches as long as the stored value is empty.
                    if (fc["GoToPage"].ToString() != tAlphaSearchModel.GoToPage)
                    {
                        bGoToPageChange = true;
                    }
                }

                if (bGoToPageChange)
                {
                    string strPageNumberRaw = StringExtensions.NullSafeTrimToLower(fc["GoToPage"].ToString());

                    tAlphaSearchModel.GoToPage = strPageNumberRaw;

                    // An exact match on the trimmed, lowercased page number is tried first;
                    // LastOrDefault picks the last entry when several share that number.
                    tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel.Where(m => StringExtensions.NullSafeTrimToLower(m.PageNumber) == tAlphaSearchModel.GoToPage).LastOrDefault();

                    if (tFoundModel == null)  //look for the last page not past the requested one
                    {
                        // Fallback: the requested number is parsed (text that is not a number
                        // gives 0) and made positive, and the loop keeps the last entry whose
                        // parsed page number is not above it. Example: pages 1, 2 and 5 with a
                        // request of 4 or -4 pick page 2. Entries whose page number is not numeric
                        // parse to 0 and so always qualify.
                        int iFront = 0;
                        int.TryParse(tAlphaSearchModel.GoToPage, out iFront);
                        foreach (AlpahSearchBackNextModel backNextModel in tAlphaSearchModel.tAlpahSearchBackNextModel)
                        {
                            int iBack = 0;
                            int.TryParse(backNextModel.PageNumber, out iBack);
                            iFront = Math.Abs(iFront);
                            if (iBack <= iFront)
                            {
                                tFoundModel = backNextModel;
                            }
                        }
                    }

                    // If nothing qualified, the first entry is used. The index is then found by
                    // counting entries until the same object is reached, so it is tFoundModel's
                    // position in the list.
                    tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = 0;
                    if (tFoundModel == null)
                    {
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[0];
                    }

                    foreach (AlpahSearchBackNextModel backNextModel in tAlphaSearchModel.tAlpahSearchBackNextModel)
                    {
                        if (backNextModel == tFoundModel)
                        {
                            break;
                        }
                        else
                        {
                            tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed++;
                        }
                    }

                    // Clearing GoToPage is what makes the comparison above treat the next posted
                    // page number as a change.
                    tAlphaSearchModel.GoToPage = string.Empty;
                }

                // Only one move applies per post, in this order of precedence: page jump, First,
                // Last, Forward, Forward10, Back10, Back. If none applies, tFoundModel stays null
                // and the image and page text stay as they were.
                if (tAlphaSearchModel.tAlpahSearchBackNextModel.Count > 0)
                {
                    if (bGoToPageChange)
                    {
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (First != null)
                    {
                        tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = 0;
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Last != null)
                    {
                        tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModel.tAlpahSearchBackNextModel.Count - 1;
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Forward != null)
                    {
                        tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed + 1;

                        if (tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed > tAlphaSearchModel.tAlpahSearchBackNextModel.Count - 1)
                        {
                            tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModel.tAlpahSearchBackNextModel.Count - 1;
                        }
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Forward10 != null)
                    {
                        // Steps past either end are clamped. Example: with 100 entries, Forward10
                        // from index 95 gives 105, clamped to 99; Back10 from index 4 gives -6,
                        // clamped to 0.
                        tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed + 10;

                        if (tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed > tAlphaSearchModel.tAlpahSearchBackNextModel.Count - 1)
                        {
                            tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModel.tAlpahSearchBackNextModel.Count - 1;
                        }
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Back10 != null)
                    {
                        tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed - 10;
                        if (tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed < 0)
                        {
                            tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = 0;
                        }
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed];
                    }
                    else if (Back != null)
                    {
                        tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed - 1;
                        if (tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed < 0)
                        {
                            tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = 0;
                        }
                        tFoundModel = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed];
                    }       
            
                    if (tFoundModel != null)
                    {
                        // The image is reloaded for a move only here. The total in the page text
                        // is the last entry's page number, not the entry count: with pages 1 to
                        // 120 and index 2, the text reads "Page: 3 of 120."
                        tAlphaSearchModel.ImageByteArray = GetImage(tFoundModel.ImageShare, tFoundModel.ImagePath);
                        tAlphaSearchModel.BookPage = String.Format("Book:{0}", tFoundModel.BookNumber);

                        string strTotalPages = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.tAlpahSearchBackNextModel.Count - 1].PageNumber;
                        string strCurrentPage = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed].PageNumber;

                        string strAnswer = string.Format("Page: {0} of {1}.", strCurrentPage, strTotalPages);

                        tAlphaSearchModel.pageCurrentXofYDesc = strAnswer;
                    }
                }
            }

            // Download requires at least one entry, since DownloadFile indexes the list at the
            // current position.
            if (Download != null && tAlphaSearchModel.tAlpahSearchBackNextModel.Count > 0)
            {
                return DownloadFile(tAlphaSearchModel);
            }

            // FindDocument redirects to the main search page unless a ShowViewThisImage record in
            // session supplies a different URL for the web user. An empty returned URL keeps the
            // default address, and the AutoSectionGoToBookPageSearch flag is set and
            // ExternalURLCallSetup is called first.
            if (FindDocument != null)
            {
                string strUrl = base.HttpContext.Request.ApplicationPath + "/search/index?theme=.blue&section=searchCriteriaConsideration&quickSearchSelection=";
                ShowViewThisImage tShowViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
                if (tShowViewThisImage != null)
                {

                    string strUpdatedURL = tShowViewThisImage.RedirectCartLinkIfNotACurrentSubscriber(webUser);
                    if (strUpdatedURL == string.Empty)
                    {
                        Session["AutoSectionGoToBookPageSearch"] = true;
                        this.ExternalURLCallSetup();
                    }
                    else
                    {
                        strUrl = strUpdatedURL;
                    }
                }
                return Redirect(strUrl);
            }

            // Reaching here with an empty list adds a "No results found." entry to the model's
            // range errors before the viewer is shown.
            if (tAlphaSearchModel.tAlpahSearchBackNextModel.Count == 0)
            {
                tAlphaSearchModel.nvRangeErrors.Add(string.Empty, "No results found.");
            }
            LoadViewBag(tAlphaSearchModel);
            return View("~/Views/Search/AlphaSearchImageIndex.cshtml", tAlphaSearchModel);
        }

        /// <summary>
        /// Returns the current page as a TIFF download. The file name starts with the session user
        /// name, with ".com" and ".COM" removed and "@" turned into "_", or with "AlphaSearch" when
        /// there is no user name. It then adds the book and page of the entry at the current index.
        /// Example: no user name, book 12 and page 3 give AlphaSearch_Book_12_Page_3.tif. The
        /// current index must lie inside the list.
        /// </summary>
        ActionResult DownloadFile(AlphaSearchModel tAlphaSearchModel)
        {
            MemoryStream msTiff = null;
            string strUserName = this.Session["userName"] == null ? string.Empty : this.Session["userName"].ToString();

            strUserName = strUserName.Replace(".com", string.Empty).Replace(".COM", string.Empty).Replace("@", "_");
            string strfileName = strUserName == string.Empty ? "AlphaSearch" : strUserName;

            strfileName = strfileName + "_Book_" + tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed].BookNumber;
            strfileName = strfileName + "_Page_" + tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed].PageNumber;
            strfileName += ".tif";

            AlphaPage page = new AlphaPage();
            page.ImageShare = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed].ImageShare;
            page.ImagePath = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed].ImagePath;
            msTiff = AlphaIndexModel.GetImage(page);

            return File(msTiff, "application/tif", strfileName);
        }

        /// <summary>
        /// Sets the viewer position for a document id; an id that does not parse becomes 0. The
        /// counter is incremented before the comparison, so on a match i - 1 is the zero-based
        /// position: a match on the third entry gives i = 3 and index 2. The page text then reads
        /// "Page &lt;current&gt; of &lt;last&gt;." using the last entry's page number. Without a
        /// match nothing is changed.
        /// </summary>
        void SetImagePageInfoForFirstImage(string documentId, AlphaSearchModel tAlphaSearchModel)
        {
            long lDocumentId = 0;
            long.TryParse(documentId, out lDocumentId);
            int i = 0;
            foreach (AlpahSearchBackNextModel backNextModel in tAlphaSearchModel.tAlpahSearchBackNextModel)
            {
                i++;
                if (backNextModel.DocumentId == lDocumentId)
                {
                    tAlphaSearchModel.BookPage = String.Format("Book:{0}", backNextModel.BookNumber);
                    if (i - 1 > -1)
                    {
                        i = i - 1;
                    }
                    tAlphaSearchModel.ArrayIndexOfDocumentBeingViewed = i;

                    string strCurPage = tAlphaSearchModel.tAlpahSearchBackNextModel[i].PageNumber;
                    string strLastPage = tAlphaSearchModel.tAlpahSearchBackNextModel[tAlphaSearchModel.tAlpahSearchBackNextModel.Count - 1].PageNumber;

                    tAlphaSearchModel.pageCurrentXofYDesc = string.Format("Page {0} of {1}.", strCurPage, strLastPage);
                    break;
                }


            }
        }

        /// <summary>
        /// Returns the image bytes for a share and path, both trimmed, read through
        /// AlphaIndexModel.GetImage. If that call throws, the exception message is stored in
        /// Session["FileNotFound"] and an empty array is returned, so callers get zero bytes
        /// instead of an exception. ToArray copies the bytes out, which is why the stream can be
        /// disposed in the finally block.
        /// </summary>
        public byte[] GetImage(string ImageShare, string ImagePath)
        {
            MemoryStream ms = null;
            try
            {
                bool bImageShareExists = false;

                if (bImageShareExists == false)
                {
                    AlphaPage page = new AlphaPage();
                    page.ImageShare = StringExtensions.NullSafeTrim(ImageShare);
                    page.ImagePath = StringExtensions.NullSafeTrim(ImagePath);

                    try
                    {
                        ms = AlphaIndexModel.GetImage(page);
                    }
                    catch (Exception ex)
                    {
                        Session["FileNotFound"] = ex.Message;
                        ms = new MemoryStream();
                    }
                }

                //setup image not found error message
                if (bImageShareExists == true)
                {
                    Bitmap imageFileNotFound = ConvertStringToImage("File Not Found.");
                    ms = new MemoryStream();
                    imageFileNotFound.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                }

                return ms.ToArray();
            }
            finally
            {
                if (ms != null) { ms.Dispose(); }
            }
        }

        /// <summary>
        /// Draws the given text in red Arial 15 on a 250 by 50 bitmap filled black, laying the text
        /// out inside that whole rectangle.
        /// </summary>
        private Bitmap ConvertStringToImage(string inputString)
        {
            Bitmap bmp = new Bitmap(250, 50);
            //create font object while assigning Font Face, Font Size and Font Styles 
            Font fnt = new Font("Arial", 15);
            //create a graphics object and assign the bitmap to it
            Graphics g = Graphics.FromImage(bmp);
            SolidBrush drawingbrush = new SolidBrush(System.Drawing.Color.Black);
            SolidBrush drawingbrush2 = new SolidBrush(System.Drawing.Color.Red);
            RectangleF rectf = new RectangleF(0, 0, 250, 50);
            //Fill the background image
            g.FillRectangle(drawingbrush, rectf);
            //Draw the String
            g.DrawString(inputString, fnt, drawingbrush2, rectf);
            return bmp;
        }

        /// <summary>
        /// Type-ahead source for addition names. The arguments are trimmed and passed to the alpha
        /// index service. When the service is missing or returns null, the list becomes a single
        /// empty name, so the client gets one blank item instead of nothing. Ids run in order from
        /// 1: names A and B give Id 1 for A and Id 2 for B. GET is allowed for the JSON response.
        /// </summary>
        public ActionResult GetAdditions(string AlphaSearchType, string AlphaIndexType, string AdditionName)
        {
            AlphaSearchType = StringExtensions.NullSafeTrim(AlphaSearchType);
            AlphaIndexType = StringExtensions.NullSafeTrim(AlphaIndexType);
            AdditionName = StringExtensions.NullSafeTrim(AdditionName);

            List<string> additionNames = null;
            IAlphaIndexService iAlphaIndexService = Main.Instance().AlphaIndexService;

            if (iAlphaIndexService != null)
            {
                additionNames = iAlphaIndexService.GetAlphaIndexAdditionNames(AlphaSearchType, AlphaIndexType, AdditionName);
            }

            if (additionNames == null)
            {
                additionNames = new List<string>();
                additionNames.Add(string.Empty);
            }

            List<TypeAHeadResults> TypeAHeadAlphaSearchGetBookPageDesignerCode = new List<TypeAHeadResults>();
            foreach (string name in additionNames)
            {
                TypeAHeadResults item = new TypeAHeadResults();

                item.Id = TypeAHeadAlphaSearchGetBookPageDesignerCode.Count + 1;
                item.Name = name;
                TypeAHeadAlphaSearchGetBookPageDesignerCode.Add(item);
            }

            return Json(TypeAHeadAlphaSearchGetBookPageDesignerCode, JsonRequestBehavior.AllowGet);
        }

    }

    /// <summary>
    /// Item shape for the type-ahead JSON: a 1-based sequence Id and the name text.
    /// </summary>
    public class TypeAHeadResults
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
