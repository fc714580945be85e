/*
 * Runs a paged viewer for alpha index books. The GET action either redirects to another search
 * controller, chosen by a setting, or shows the view with the book list loaded. The POST action
 * reads the chosen book from the form and checks the input. It then finds a page by criteria or by
 * stepping Back/Forward, and either builds an image URL that calls GetImage or streams the page as
 * a tif download. Book name and status are wrapped in bracket tokens for that URL, and GetImage
 * unwraps them. Errors gathered in nvRangeErrors reach the view only through ReportErrors.
 */
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    public class AlphaIndexController : _FenrizaBaseController
    {
        /// <summary>
        /// Clears Session["FileNotFound"] at the start of every action that calls this. A message
        /// stored by a failed GetImage therefore lasts only until the next such request.
        /// </summary>
        private void SetViewBag()
        {
            Session["FileNotFound"] = string.Empty;
            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
        }

        [HttpGet]
        public ActionResult Index()
        {
            // The setting is trimmed and lower-cased first, so "AlphaSearch " also redirects. Any
            // other value, including empty, falls through to this controller's own view.
            string sAlphaIndexModel = Main.Instance().GetSettingValue.AlphaIndexModel.NullSafeTrimToLower();

            if (sAlphaIndexModel == "alphasearch")
            {
                Session["AlpahSearch"] = null;
                return RedirectToAction("AlphaSearchIndex", "AlphaSearch");
            }
            else if (sAlphaIndexModel == "alphasearchm2")
            {
                Session["AlpahSearch"] = null;
                return RedirectToAction("AlphaSearchIndexM2", "AlphaSearchM2");
            }

            Initialize(".blue");

            SetViewBag();

            AlphaIndexModel alphaIndexModel = new AlphaIndexModel();
            alphaIndexModel.LoadBookIndexes();

            return View("~/Views/Search/AlphaIndex.cshtml", alphaIndexModel);
        }

        /// <summary>
        /// Errors and messages are cleared on every post, so the view only shows what this request
        /// found. Both checks run only when the Search button was pressed. Their empty keys make
        /// them model-level errors rather than field errors.
        /// </summary>
        private void CheckForUserInputErrors(AlphaIndexModel alphaIndexModel, string Search, string Back, string Forward, string Download)
        {
            alphaIndexModel.nvRangeErrors.Clear();
            alphaIndexModel.InformationMessages.Clear();

            if (Search != null)
            {
                if (string.IsNullOrWhiteSpace(alphaIndexModel.selectedCriteria))
                {
                    alphaIndexModel.nvRangeErrors.Add("", "A Criteria must be entered.");
                }

                if (string.IsNullOrWhiteSpace(alphaIndexModel.SelectedAlpahIndex))
                {
                    alphaIndexModel.nvRangeErrors.Add("", "An index book must be selected.");
                }
            }

            // No named button means the form was posted another way, so paging restarts.
            // ModelState.Remove is needed because MVC HTML helpers render the posted value from
            // ModelState ahead of the model's value.
            if (Search == null && Back == null && Forward == null && Download == null)
            {
                ModelState.Remove("pageCurrent");
                alphaIndexModel.pageCurrent = 0;
            }
        }

        [HttpPost]
        public ActionResult Index(AlphaIndexModel alphaIndexModel, string Search, string Back, string Forward, string Download
            , FormCollection fc
            )
        {
            SetViewBag();

            // Pull the selected value from form.
            alphaIndexModel.SelectedAlpahIndex = fc["SelectedAlpahIndex"].ToString();

            CheckForUserInputErrors(alphaIndexModel, Search, Back, Forward, Download);

            // The book list is loaded again so the view can render it after the post.
            alphaIndexModel.LoadBookIndexes();

            if (alphaIndexModel.nvRangeErrors.Count == 0)
            {
                AlphaPage alphaPage = null;

                AlphaIndex alphaIndex = AlphaIndexModel.FindAlphaIndex(alphaIndexModel.SelectedAlpahIndex);

                if (alphaIndex == null)
                {
                    // The placeholder entry of the dropdown is not reported as a missing book.
                    if (alphaIndexModel.SelectedAlpahIndex != "- Select one -")
                    {
                        alphaIndexModel.nvRangeErrors.Add(string.Empty, alphaIndexModel.SelectedAlpahIndex + " Not Found");
                    }
                }
                else
                {
                    // When a book matches, the returned page is never null. If the page's
                    // IndexText differs from the entered criteria (trimmed, case-insensitive), the
                    // criteria box is overwritten with the page's text. The "not found" message is
                    // added only when Search was pressed with non-blank criteria.
                    alphaPage = FindTheAlphaPageUserAskedFor(alphaIndexModel, Search, Back, Forward, alphaIndex, Download);

                    string dbCriteria = alphaPage.IndexText.NullSafeTrim().ToLower();
                    string testCriteria = alphaIndexModel.selectedCriteria.NullSafeTrim().ToLower();

                    if (!string.Equals(dbCriteria, testCriteria, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (Search != null && !string.IsNullOrWhiteSpace(alphaIndexModel.selectedCriteria))
                        {
                            alphaIndexModel.InformationMessages.Add(string.Format("Criteria {0} was not found.", alphaIndexModel.selectedCriteria));
                        }

                        ModelState.Remove("selectedCriteria");
                        alphaIndexModel.selectedCriteria = alphaPage.IndexText;
                    }
                }

                // These defaults stay when no book matched, so the view shows "Not Found" and no
                // image.
                ModelState.Remove("imageUrl");
                ModelState.Remove("pageCurrentXofYDesc");
                alphaIndexModel.imageUrl = string.Empty;
                alphaIndexModel.pageCurrentXofYDesc = "Not Found";

                // Page number comes from SequenceNumber, or 0 when it has none. For example,
                // SequenceNumber 12 in a book with PageCount 40 gives pageDesired 12 and "12 of
                // 40".
                if (alphaPage != null)
                {
                    ModelState.Remove("pageCurrent");
                    alphaIndexModel.pageCurrent = 0;

                    if (alphaPage.SequenceNumber.HasValue)
                    {
                        alphaIndexModel.pageCurrent = Convert.ToInt32(alphaPage.SequenceNumber);
                    }

                    ModelState.Remove("pageDesired");
                    alphaIndexModel.pageDesired = alphaIndexModel.pageCurrent;

                    alphaIndexModel.pageCurrentXofYDesc = string.Format("{0} of {1}", alphaIndexModel.pageDesired, alphaIndex.PageCount);

                    if (!string.IsNullOrWhiteSpace(alphaPage.ImagePath))
                    {
                        if (Download == null)
                        {
                            // This was done to try to get around IIS filtering out url's with characters not allowed.
                            // This only affects Image files and not even the download.
                            // The event was _handler.BeforeHandlerExecute with error Request path has invalid characters: ..etc.etc.
                            string name = alphaIndex.Name.Replace(" ", cBlk).Replace("#", cPSG).Replace("_", cUNS).Replace("&", cAND).Replace(";", cSMI);
                            // None of the tokens contain a space, '#', '_', '&' or ';', so a later
                            // Replace never re-encodes an earlier token. For example, "Book #1"
                            // becomes "Book[cBLk][cPsG]1".
                            string status = alphaIndex.Status.Replace(" ", cBlk).Replace("#", cPSG).Replace("_", cUNS).Replace("&", cAND).Replace(";", cSMI);

                            alphaIndexModel.imageUrl = string.Format("AlphaIndex/GetImage/?name={0}&pagecount={1}&status={2}&pagedesired={3}",
                                name,
                                alphaIndex.PageCount,
                                status,
                                alphaIndexModel.pageDesired);
                        }
                        else   // Download tif file.
                        {
                            // ".com" is removed and '@' becomes '_'. With no user in session the
                            // prefix is "AlphaIndex", so book "Deeds", criteria "Smith" and page
                            // Id 42 give "AlphaIndex_Deeds_Smith_42.tif".
                            string userName = Session["userName"] == null ? string.Empty : Session["userName"].ToString();
                            userName = userName.Replace(".com", string.Empty).Replace(".COM", string.Empty).Replace("@", "_");
                            string userNameForFileName = userName == string.Empty ? "AlphaIndex" : userName;

                            if (alphaIndexModel.SelectedAlpahIndex != string.Empty)
                            {
                                userNameForFileName = userNameForFileName + "_" + alphaIndexModel.SelectedAlpahIndex;
                            }

                            if (alphaIndexModel.selectedCriteria != string.Empty)
                            {
                                userNameForFileName = userNameForFileName + "_" + alphaIndexModel.selectedCriteria;
                            }

                            userNameForFileName = userNameForFileName + "_" + alphaPage.Id.ToString();

                            userNameForFileName += ".tif";

                            // Download returns here and skips ReportErrors and the view.
                            MemoryStream memoryStream = AlphaIndexModel.GetImage(alphaPage);

                            return File(memoryStream, "application/tif", userNameForFileName);
                        }
                    }
                    else
                    {
                        alphaIndexModel.InformationMessages.Add("No image is available.");
                    }
                }
            }
            // Every non-download path ends here, including the path where input checks failed.
            ReportErrors(alphaIndexModel);

            return View("~/Views/Search/AlphaIndex.cshtml", alphaIndexModel);
        }


        /// <summary>
        /// Always returns a page, never null. A post with no Search, Back or Forward but non-null
        /// criteria is treated as Search. The Download button then takes the "download" branch and
        /// fetches pageCurrent, so the file matches the page on screen. With null criteria it falls
        /// to SetPage instead, which keeps pageCurrent (raised to at least 1).
        /// </summary>
        private static AlphaPage FindTheAlphaPageUserAskedFor(AlphaIndexModel alphaIndexModel, string Search, string Back, string Forward, AlphaIndex alphaIndex, string download)
        {
            if (Search == null && Back == null && Forward == null)
            {
                if (alphaIndexModel != null && alphaIndexModel.selectedCriteria != null)
                {
                    Search = "Search";
                }
            }

            AlphaPage alphaPage;

            if (Search != null)
            {
                if (download.NullSafeTrimToLower() == "download")
                {
                    alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, alphaIndexModel.pageCurrent);
                }
                else
                {
                    alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, alphaIndexModel.selectedCriteria);

                    if (alphaPage == null)
                    {
                        alphaIndexModel.nvRangeErrors.Add(string.Empty, string.Format("Page not found for {0}, criteria {1}.", alphaIndex.Name, alphaIndexModel.selectedCriteria));
                    }
                }
            }
            else
            {
                // A desired page beyond the end falls back to the last page with a message. The
                // error below fires only if the book has no last page either, and then both
                // messages are shown.
                SetPage(alphaIndexModel, Search, Back, Forward);

                alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, alphaIndexModel.pageDesired);

                if (alphaPage == null)
                {
                    alphaPage = AlphaIndexModel.FindAlphaPageLastPage(alphaIndex);

                    alphaIndexModel.InformationMessages.Add("Last page is shown.");
                }

                if (alphaPage == null)
                {
                    alphaIndexModel.nvRangeErrors.Add(string.Empty, string.Format("Page not found for {0}, page {1}.", alphaIndex.Name, alphaIndexModel.pageDesired));
                }
            }

            if (alphaPage == null)
            {
                // The empty placeholder lets the caller read IndexText and the other fields
                // without null checks.
                alphaPage = new AlphaPage();
            }

            return alphaPage;
        }

        /// <summary>
        /// Sets pageDesired from pageCurrent plus or minus selectedPageNavigateBy. Only the lower
        /// bound is clamped here; going past the end is handled by the last-page fallback. For
        /// example, pageCurrent 5 with navigate-by 10 and Back gives -5, which is clamped to 1 with
        /// "The first page is shown." Forward gives 15. With neither button, pageDesired equals
        /// pageCurrent.
        /// </summary>
        private static void SetPage(AlphaIndexModel alphaIndexModel, string Search, string Back, string Forward)
        {
            int pages = 0;
            bool showInformation = false;

            if (Back != null)
            {
                showInformation = true;
                pages = (alphaIndexModel.selectedPageNavigateBy) * -1;
            }
            else if (Forward != null)
            {
                pages = alphaIndexModel.selectedPageNavigateBy;
            }

            alphaIndexModel.pageDesired = alphaIndexModel.pageCurrent + pages;

            if (alphaIndexModel.pageDesired < 1)
            {
                alphaIndexModel.pageDesired = 1;

                if (showInformation)
                {
                    alphaIndexModel.InformationMessages.Add("The first page is shown.");
                }
            }
        }


        // This was done to try to get around IIS filtering out url's with characters not allowed.
        // Not even needed when viewing files like Doc's and Pdfs and downloadable items,
        // just images.
        // The event was _handler.BeforeHandlerExecute with error Request path has invalid characters: ..etc.etc.

        private const string cUNS = "[cUnS]";
        /// <summary>
        /// Bracketed tokens put in place of characters in the image URL's query values. They are
        /// decoded in GetImage in the same order.
        /// </summary>
        private const string cBlk = "[cBLk]";
        private const string cPSG = "[cPsG]";
        private const string cAND = "[cAnD]";
        private const string cSMI = "[cSmI]";


        /// <summary>
        /// Target of the image URL built by the POST action. It builds a temporary AlphaIndex from
        /// the query values alone instead of looking the book up. Empty pagecount or pagedesired
        /// defaults to "1". When reading the image throws, the message is kept in
        /// Session["FileNotFound"] and an empty body is sent as image/png.
        /// </summary>
        public ActionResult GetImage(string name, string pagecount, string status, string pagedesired)
        {
            SetViewBag();

            if (pagecount == string.Empty) { pagecount = "1"; }
            if (pagedesired == string.Empty) { pagedesired = "1"; }

            AlphaIndex alphaIndex = new AlphaIndex();
            alphaIndex.Name = name.Replace(cBlk, " ").Replace(cPSG, "#").Replace(cUNS, "_").Replace(cAND, "&").Replace(cSMI, ";");
            alphaIndex.PageCount = Convert.ToInt32(pagecount);
            alphaIndex.Status = status.Replace(cBlk, " ").Replace(cPSG, "#").Replace(cUNS, "_").Replace(cAND, "&").Replace(cSMI, ";");

            int iPageDesired = Convert.ToInt32(pagedesired);

            MemoryStream ms = null;

            AlphaPage alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, iPageDesired);

            try
            {
                ms = AlphaIndexModel.GetImage(alphaPage);
            }
            catch (System.Exception ex)
            {
                Session["FileNotFound"] = ex.Message;

                ms = new MemoryStream();
            }

            return File(ms.ToArray(), "image/png");
        }

        /// <summary>
        /// Copies each collected entry into ModelState under its stored key, where an empty key
        /// shows in the validation summary. Returns true if there was at least one entry.
        /// </summary>
        private bool ReportErrors(AlphaIndexModel alphaIndexModel)
        {
            bool errors = false;

            for (int i = 0; i < alphaIndexModel.nvRangeErrors.Count; i++)
            {
                errors = true;

                ModelState.AddModelError(alphaIndexModel.nvRangeErrors.GetKey(i), alphaIndexModel.nvRangeErrors.Get(i));
            }

            return errors;

        }
    }
}
