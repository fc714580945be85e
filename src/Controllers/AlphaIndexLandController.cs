using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LandmarkWeb.Models;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Same flow as AlphaIndexControllerM2, but the image URL is encoded only by turning spaces
    /// into '_'. GetImage turns every '_' back into a space.
    /// </summary>
    public class AlphaIndexLandController : _FenrizaBaseController
    {



        void SetViewBag()
        {
            Session["FileNotFound"] = String.Empty;

            //  Agent flags.
            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();

            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
        }



        [HttpGet]
        public ActionResult Index()
        {

            // When the AlphaIndexModel setting is "valvitec" (case-insensitive), GET redirects
            // away. If that setting is null, ToLower throws.
            if (Main.Instance().GetSettingValue.AlphaIndexModel.ToLower() == "valvitec")
            {
                  return RedirectToAction("AlphaIndexLand", "AlphaIndexLand");
            }

            Initialize(".blue");
            SetViewBag();

            AlphaIndexLandModel alphaIndexLandModel = new AlphaIndexLandModel();
            alphaIndexLandModel.LoadBookIndexes();

            // GET renders AlphaIndex.cshtml with an AlphaIndexLandModel, but the POST renders
            // AlphaLandIndex.cshtml.
            return View("~/Views/Search/AlphaIndex.cshtml", alphaIndexLandModel);
        }


        public PartialViewResult PDFPartialView()
        {
            return PartialView();
        }

        [HttpGet]
        public ActionResult AlphaIndexLand()
        {
            Initialize(".blue");
            SetViewBag();

            AlphaIndexLandModel alphaIndexLandModel = new AlphaIndexLandModel();
            alphaIndexLandModel.LoadBookIndexes();

            return View("~/Views/Search/AlphaLandIndex.cshtml", alphaIndexLandModel);
        }






        /// <summary>
        /// Search requires both a criteria and a book. A post with no button resets pageCurrent to
        /// 0, along with its ModelState entry, so the view shows 0.
        /// </summary>
        private void CheckForUserInputErrors(AlphaIndexLandModel alphaIndexLandModel, String Search, String Back, String Forward, String Download)
        {
            // Test for errors and bail.
            alphaIndexLandModel.nvRangeErrors.Clear();
            alphaIndexLandModel.InformationMessages.Clear();

            // Test for required data.
            if (Search != null)
            {
                if ( String.IsNullOrWhiteSpace(alphaIndexLandModel.selectedCriteria) )
                {
                    alphaIndexLandModel.nvRangeErrors.Add("", "A Criteria must be entered.");
                }

                if ( String.IsNullOrWhiteSpace(alphaIndexLandModel.SelectedAlpahIndex) )
                {
                    alphaIndexLandModel.nvRangeErrors.Add("", "An index book must be selected.");
                }
            }

            // Test for required data.
            if (Search == null && Back == null && Forward == null && Download == null)
            {
                ModelState.Remove("pageCurrent");
                alphaIndexLandModel.pageCurrent = 0;
            }
        }




        [HttpPost]
        public ActionResult Index(AlphaIndexLandModel alphaIndexLandModel,
            String Search, String Back, String Forward, String Download, FormCollection fc)
        {
            SetViewBag();

            // Fix up dropdown select list issue
            alphaIndexLandModel.SelectedAlpahIndex = fc["SelectedAlpahIndex"].ToString();

            // Check for user errors, return if error.
            CheckForUserInputErrors(alphaIndexLandModel, Search, Back, Forward, Download);

            // Reload our dropdown of indexes available.
            alphaIndexLandModel.LoadBookIndexes();

            // If no errors report page information.
            if (alphaIndexLandModel.nvRangeErrors.Count == 0)
            {

                // Seek out the AlphaIndes. If first time passed in could be null.
                AlphaPage alphaPage = null;
                // Books are looked up through AlphaIndexModel even though this controller uses
                // AlphaIndexLandModel.
                AlphaIndex alphaIndex = AlphaIndexModel.FindAlphaIndex(alphaIndexLandModel.SelectedAlpahIndex);

                if (alphaIndex == null)
                {
                    if (alphaIndexLandModel.SelectedAlpahIndex != "- Select one -")
                    {
                        alphaIndexLandModel.nvRangeErrors.Add(String.Empty, alphaIndexLandModel.SelectedAlpahIndex + " Not Found");
                    }
                }
                else
                {
                    // Never null; an unfound page is an empty AlphaPage. Errors recorded here are
                    // shown by ReportErrors.
                    alphaPage = FindTheAlphaPageUserAskedFor(alphaIndexLandModel, Search, Back, Forward, alphaIndex);

                    // When user types in (Search) a criteria, it is likely the user types in all capitals. hence the AlphaPage.Text property.
                    // which provides the correct capitalization.
                    //
                    // and CurrentCultureIgnoreCase works for Norwegian character sets
                    //    https://www.sitepoint.com/7-code-snippets-for-comparing-strings-in-c/
                    if (!String.Equals(alphaPage.IndexText, alphaIndexLandModel.selectedCriteria, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!String.IsNullOrWhiteSpace(alphaIndexLandModel.selectedCriteria))
                        {
                            alphaIndexLandModel.InformationMessages.Add(String.Format("Criteria {0} was not found.", alphaIndexLandModel.selectedCriteria));
                        }

                        // Without this removal the view would keep the posted criteria text.
                        ModelState.Remove("selectedCriteria");
                        alphaIndexLandModel.selectedCriteria = alphaPage.IndexText;
                    }

                }

                // Clear the URL Source for tif to jpg.
                ModelState.Remove("imageUrl");
                ModelState.Remove("pageCurrentXofYDesc");
                alphaIndexLandModel.imageUrl = string.Empty;
                alphaIndexLandModel.pageCurrentXofYDesc = "Not Found"; // Work around, 1 of 1 being flagged as invalid.

                // Move forward with page.
                if (alphaPage != null)
                {
                    // Now we know the desired page.   Set it in the model for display.
                    ModelState.Remove("pageCurrent");
                    alphaIndexLandModel.pageCurrent = 0;
                    if (alphaPage.SequenceNumber.HasValue)
                    {
                        // A page without a sequence number leaves pageCurrent at 0.
                        alphaIndexLandModel.pageCurrent = Convert.ToInt32(alphaPage.SequenceNumber);
                    }

                    // And write it back out to the display.
                    ModelState.Remove("pageDesired");
                    alphaIndexLandModel.pageDesired = alphaIndexLandModel.pageCurrent;

                    // Format 1 of 1
                    alphaIndexLandModel.pageCurrentXofYDesc = String.Format("{0} of {1}", alphaIndexLandModel.pageDesired, alphaIndex.PageCount);

                    // Was an image found during import processing.
                    if (!String.IsNullOrWhiteSpace(alphaPage.ImagePath))
                    {
                        if (Download == null)
                        {
                            // Construt the UTL for the object tag TIF.
                            // Have to fudge the name with an _ because of the file-as-url.
                            String name = alphaIndex.Name;

                            // The name and status go into the query unescaped; '&', '#' or ';' in
                            // them would split or cut off the URL.
                            alphaIndexLandModel.imageUrl = String.Format("AlphaIndexLand/GetImage/?name={0}&pagecount={1}&status={2}&pagedesired={3}",
                                name, alphaIndex.PageCount, alphaIndex.Status, alphaIndexLandModel.pageDesired);

                            // This replaces spaces in the whole URL, not just the name. A real '_'
                            // in a name or status comes back as a space in GetImage, and then the
                            // lookup may miss.
                            alphaIndexLandModel.imageUrl = alphaIndexLandModel.imageUrl.Replace(" ", "_");

                        }
                        else
                        {

                            // User clicked download.
                            String userName = Session["userName"] == null ? String.Empty : Session["userName"].ToString();
                            // Only ".com" and ".COM" are stripped, and '@' becomes '_'.
                            userName = userName.Replace(".com", String.Empty).Replace(".COM", String.Empty).Replace("@", "_");

                            String fileName = userName == String.Empty ? "AlphaIndex" : userName;
                            if (alphaIndexLandModel.SelectedAlpahIndex != String.Empty)
                            {
                                fileName = fileName + "_" + alphaIndexLandModel.SelectedAlpahIndex;
                            }

                            if (alphaIndexLandModel.selectedCriteria != String.Empty)
                            {
                                fileName = fileName + "_" + alphaIndexLandModel.selectedCriteria;
                            }
                            // The page Id makes each page's file name distinct.
                            fileName = fileName + "_" + alphaPage.Id.ToString();
                            fileName = fileName += ".tif";
                         

                            MemoryStream ms = AlphaIndexModel.GetImage(alphaPage);
                            // The File result owns the stream from here on.
                            return File(ms, "application/tif", fileName);

                        }
                    }
                    else
                    {
                        alphaIndexLandModel.InformationMessages.Add("No image is available.");
                    }
                }
            }

            ReportErrors(alphaIndexLandModel);
            return View("~/Views/Search/AlphaLandIndex.cshtml", alphaIndexLandModel);
        }


        /// <summary>
        /// Search looks up by text; otherwise the page is computed by SetPage. A page past the end
        /// falls back to the last page and adds an info message.
        /// </summary>
        private static AlphaPage FindTheAlphaPageUserAskedFor(AlphaIndexLandModel alphaIndexLandModel, String Search, String Back, String Forward, AlphaIndex alphaIndex)
        {

            AlphaPage alphaPage;

            // Handle search.  If user pressed search look directly for the matching criteria.
            // Otherwise search referes to the result of the initial load of the page.
            if (Search != null)
            {
                alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, alphaIndexLandModel.selectedCriteria);
                if (alphaPage == null)
                {
                    alphaIndexLandModel.nvRangeErrors.Add(String.Empty, string.Format("Page not found for {0}, criteria {1}.", alphaIndex.Name, alphaIndexLandModel.selectedCriteria));
                }
            }
            else
            {
                // Handle DOWNLOAD, FORWARD and BACK

                // Moving forward.
                SetPage(alphaIndexLandModel, Search, Back, Forward);

                // Look it up.
                alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, alphaIndexLandModel.pageDesired);

                // If alphaPage is null that is because the page user asked for is too high.
                // Create a message and present the last page to user.
                if (alphaPage == null)
                {
                    alphaPage = AlphaIndexModel.FindAlphaPageLastPage(alphaIndex);
                    alphaIndexLandModel.InformationMessages.Add("Last page is shown.");
                }

                if (alphaPage == null)
                {
                    alphaIndexLandModel.nvRangeErrors.Add(String.Empty, string.Format("Page not found for {0}, page {1}.", alphaIndex.Name, alphaIndexLandModel.pageDesired));
                }


            }

            if (alphaPage == null)
            {
                // An empty page is returned so callers need no null check.
                alphaPage = new AlphaPage();
            }

            return alphaPage;
        }


        /// <summary>
        /// Back has priority over Forward. The result is clamped to at least 1, and "The first page
        /// is shown." appears only when Back caused the clamp.
        /// </summary>
        private static void SetPage(AlphaIndexLandModel alphaIndexModel, String Search, String Back, String Forward)
        {
            int pageChange = 0;
            Boolean isBackAction = false;
            if (Back != null)
            {
                isBackAction = true;
                pageChange = alphaIndexModel.selectedPageNavigateBy * -1;
            }
            else if (Forward != null)
            {
                pageChange = alphaIndexModel.selectedPageNavigateBy;
            }
            alphaIndexModel.pageDesired = alphaIndexModel.pageCurrent + pageChange;

            if (alphaIndexModel.pageDesired < 1)
            {
                alphaIndexModel.pageDesired = 1;
                if (isBackAction)
                {
                    alphaIndexModel.InformationMessages.Add("The first page is shown.");
                }
            }
        }


        // Called when the html page for this model is displayed the GetImage's url is fed to the "data" property on the object.
        //
        public ActionResult GetImage(String name, String pagecount, String status, String pagedesired)
        {
            SetViewBag();

            AlphaIndex alphIndex = new AlphaIndex();
            // This undoes the space-to-'_' encoding from Index. Empty pagecount or pagedesired are
            // not defaulted here, and Convert.ToInt32("") throws outside the try block.
            alphIndex.Name = name.Replace("_", " ");
            alphIndex.PageCount = Convert.ToInt32(pagecount);
            alphIndex.Status = status.Replace("_", " ");
            Int32 pagedesiredInt32 = Convert.ToInt32(pagedesired);

            MemoryStream ms = null;

            AlphaPage alphaPage = AlphaIndexModel.FindAlphaPage(alphIndex, pagedesiredInt32);

            // A load failure is hidden; the browser gets an empty body and Session keeps the
            // message.
            try
            {
                ms = AlphaIndexModel.GetImage(alphaPage);

            }
            catch (Exception ex)
            {
                // Suppress the excpetion, the image on the html page will not load.
                Session["FileNotFound"] = ex.Message;
                ms = new MemoryStream();
            }


            // ToArray copies the buffer, so the stream itself is not handed to the result.
            return File(ms.ToArray(), "image/png");

        }


        /// <summary>
        /// Moves nvRangeErrors into ModelState for the view. The return value is unused here.
        /// </summary>
        private Boolean ReportErrors(AlphaIndexLandModel alphaIndexLandModel)
        {
            Boolean errors = false;

            for (int i = 0; i < alphaIndexLandModel.nvRangeErrors.Count; i++)
            {
                errors = true;
                ModelState.AddModelError(alphaIndexLandModel.nvRangeErrors.GetKey(i), alphaIndexLandModel.nvRangeErrors.Get(i));
            }
            return errors;
        }
    }
}
