#region Library Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System.IO;

#endregion

namespace LandmarkWeb.Controllers
{
    public class AlphaIndexControllerM2 : _FenrizaBaseController
    {

        /// <summary>
        /// The bracketed tokens stand in for space, '#', '_', '&amp;' and ';' in the GetImage query
        /// string, and GetImage reverses them. Each token must stay unique and must contain none of
        /// those five characters, or the reverse mapping breaks.
        /// </summary>
        private const String cUNS = "[cUnS]";
        private const String cBlk = "[cBLk]";
        private const String cPSG = "[cPsG]";
        private const String cAND = "[cAnD]";
        private const String cSMI = "[cSmI]";


        /// <summary>
        /// Runs on every request, including the image request, and clears Session["FileNotFound"]
        /// first. A failure recorded by an earlier GetImage call therefore lasts only until the
        /// next action runs.
        /// </summary>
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

            Debug.Assert(false, "I think this was bad copy an paste");

            Initialize(".blue");
            SetViewBag();

            AlphaIndexModel alphaIndexModel = new AlphaIndexModel();
            alphaIndexModel.LoadBookIndexes();

            return View("~/Views/Search/AlphaIndex.cshtml", alphaIndexModel);
        }


        /// <summary>
        /// Fills nvRangeErrors, which the caller checks before any lookup. Both lists are cleared
        /// first so messages from the posted model do not carry over. Search alone requires both a
        /// criteria and a book; Back, Forward and Download need neither.
        /// </summary>
        private void CheckForUserInputErrors(AlphaIndexModel alphaIndexModel, String Search, String Back, String Forward, String Download )
        {
            // Test for errors and bail.
            alphaIndexModel.nvRangeErrors.Clear();
            alphaIndexModel.InformationMessages.Clear();

            // Test for required data.
            if ( Search != null )
            {
                if ( String.IsNullOrWhiteSpace(alphaIndexModel.selectedCriteria) )
                {
                    alphaIndexModel.nvRangeErrors.Add("", "A Criteria must be entered.");
                }

                if (String.IsNullOrWhiteSpace(alphaIndexModel.SelectedAlpahIndex))
                {
                    alphaIndexModel.nvRangeErrors.Add("", "An index book must be selected.");
                }
            }

            // Test for required data.
            if (Search == null && Back == null && Forward == null && Download == null)
            {
                // A post with no button named, such as a dropdown change, restarts paging. The
                // ModelState entry has to go as well, or the view shows the posted value instead
                // of 0.
                ModelState.Remove("pageCurrent");
                alphaIndexModel.pageCurrent = 0;
            }

        }


        [HttpPost]
        public ActionResult Index( AlphaIndexModel alphaIndexModel, 
            String Search, String Back, String Forward, String Download, FormCollection fc  )
        {
            SetViewBag();

            // Fix up dropdown select list issue
            alphaIndexModel.SelectedAlpahIndex = fc["SelectedAlpahIndex"].ToString();

            // Check for user errors, return if error.
            CheckForUserInputErrors(alphaIndexModel, Search, Back, Forward, Download);

            // Reload our dropdown of indexes available.
            alphaIndexModel.LoadBookIndexes();

            // If no errors report page information.
            if (alphaIndexModel.nvRangeErrors.Count == 0)
            {

                // Seek out the AlphaIndes. If first time passed in could be null.
                AlphaPage alphaPage = null;
                // Must come after LoadBookIndexes, which reloads the dropdown whether or not there
                // are errors.
                AlphaIndex alphaIndex = AlphaIndexModel.FindAlphaIndex(alphaIndexModel.SelectedAlpahIndex);

                if (alphaIndex == null)
                {
                    // The dropdown placeholder is not a real book, so it produces no error and the
                    // page just shows no image.
                    if ( alphaIndexModel.SelectedAlpahIndex != "- Select one -")
                    {
                        alphaIndexModel.nvRangeErrors.Add(String.Empty, alphaIndexModel.SelectedAlpahIndex + " Not Found");
                    }
                }
                else
                {
                    // Never returns null; a missing page becomes an empty AlphaPage. Its errors
                    // are added to nvRangeErrors, and ReportErrors shows them even though this
                    // branch has already passed the error check.
                    alphaPage = FindTheAlphaPageUserAskedFor(alphaIndexModel, Search, Back, Forward, alphaIndex);

                    // When user types in (Search) a criteria, it is likely the user types in all capitals. hence the AlphaPage.Text property.
                    // which provides the correct capitalization.
                    //
                    // and CurrentCultureIgnoreCase works for Norwegian character sets
                    //    https://www.sitepoint.com/7-code-snippets-for-comparing-strings-in-c/
                    if (!String.Equals(alphaPage.IndexText, alphaIndexModel.selectedCriteria, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!String.IsNullOrWhiteSpace(alphaIndexModel.selectedCriteria))
                        {
                            alphaIndexModel.InformationMessages.Add(String.Format("Criteria {0} was not found.", alphaIndexModel.selectedCriteria));
                        }

                        // The ModelState entry is removed so the view shows the value replaced
                        // here, not the posted one. The same applies to every ModelState.Remove
                        // before a model assignment below.
                        ModelState.Remove("selectedCriteria");
                        alphaIndexModel.selectedCriteria = alphaPage.IndexText;
                    }

                }

                // Clear the URL Source for tif to jpg.
                ModelState.Remove("imageUrl");
                ModelState.Remove("pageCurrentXofYDesc");
                alphaIndexModel.imageUrl = string.Empty;
                // This text shows when no page is found. The comment notes it avoids "1 of 1"
                // being flagged as invalid.
                alphaIndexModel.pageCurrentXofYDesc = "Not Found"; // Work around, 1 of 1 being flagged as invalid.

                // Move forward with page.
                if (alphaPage != null)
                {
                    // Now we know the desired page.   Set it in the model for display.
                    ModelState.Remove("pageCurrent");
                    alphaIndexModel.pageCurrent = 0;
                    if (alphaPage.SequenceNumber.HasValue)
                    {
                        // A page without a sequence number stays at 0, and the next Forward adds
                        // to 0.
                        alphaIndexModel.pageCurrent = Convert.ToInt32(alphaPage.SequenceNumber);
                    }

                    // And write it back out to the display.
                    ModelState.Remove("pageDesired");
                    alphaIndexModel.pageDesired = alphaIndexModel.pageCurrent;

                    // Format 1 of 1
                    alphaIndexModel.pageCurrentXofYDesc = String.Format("{0} of {1}", alphaIndexModel.pageDesired, alphaIndex.PageCount);

                    // Was an image found during import processing.
                    if (!String.IsNullOrWhiteSpace(alphaPage.ImagePath))
                    {
                        if (Download == null)
                        {
                            // Construt the UTL for the object tag TIF.
                            // Have to fudge the name with an _ because of the file-as-url.
                            String name = alphaIndex.Name.Replace( " ", cBlk  ).Replace( "#", cPSG ).Replace( "_", cUNS ).Replace( "&", cAND ).Replace( ";", cSMI );
                            String status = alphaIndex.Status.Replace(" ", cBlk).Replace("#", cPSG).Replace("_", cUNS).Replace("&", cAND).Replace(";", cSMI);

                            // This URL is relative and is resolved by the browser against the
                            // current page. It targets the AlphaIndex controller, not this one.
                            alphaIndexModel.imageUrl = String.Format("AlphaIndex/GetImage/?name={0}&pagecount={1}&status={2}&pagedesired={3}",
                                name, alphaIndex.PageCount, status, alphaIndexModel.pageDesired);
                        }
                        else
                        {
                            // User clicked download.
                            String userName = Session["userName"] == null ? String.Empty : Session["userName"].ToString();
                            userName = userName.Replace(".com", String.Empty).Replace(".COM", String.Empty).Replace("@", "_");

                            String fileName = userName == String.Empty ? "AlphaIndex" : userName;
                            if (alphaIndexModel.SelectedAlpahIndex != String.Empty)
                            {
                                fileName = fileName + "_" + alphaIndexModel.SelectedAlpahIndex;
                            }

                            // A null criteria is not String.Empty, so this test passes and the
                            // name gets "_" followed by nothing.
                            if (alphaIndexModel.selectedCriteria != String.Empty)
                            {
                                fileName = fileName + "_" + alphaIndexModel.selectedCriteria;
                            }
                            // The page Id ends the name, so two downloads with the same book and
                            // criteria still differ.
                            fileName = fileName + "_" + alphaPage.Id.ToString();
                            fileName = fileName += ".tif";
   
                            MemoryStream ms = AlphaIndexModel.GetImage( alphaPage );
                            // The File result takes the stream, so it is not disposed here.
                            return File(ms, "application/tif", fileName);
                        }
                    }
                    else
                    {
                        alphaIndexModel.InformationMessages.Add("No image is available.");
                    }
                }
            }

            ReportErrors(alphaIndexModel);
            return View("~/Views/Search/AlphaIndex.cshtml", alphaIndexModel);
        }


        /// <summary>
        /// Search looks up by criteria text; anything else looks up by the page number SetPage
        /// computes. A page found past the end falls back to the last page.
        /// </summary>
        private static AlphaPage FindTheAlphaPageUserAskedFor(AlphaIndexModel alphaIndexModel, String Search, String Back, String Forward, AlphaIndex alphaIndex)
        {

            AlphaPage alphaPage;

            // Handle search.  If user pressed search look directly for the matching criteria.
            // Otherwise search referes to the result of the initial load of the page.
            if (Search != null)
            {
                alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, alphaIndexModel.selectedCriteria);
                if (alphaPage == null)
                {
                    alphaIndexModel.nvRangeErrors.Add(String.Empty, string.Format("Page not found for {0}, criteria {1}.", alphaIndex.Name, alphaIndexModel.selectedCriteria));
                }
            }
            else
            {
                // Handle DOWNLOAD, FORWARD and BACK

                // Moving forward.
                SetPage(alphaIndexModel, Search, Back, Forward);

                // Look it up.
                alphaPage = AlphaIndexModel.FindAlphaPage(alphaIndex, alphaIndexModel.pageDesired);

                // If alphaPage is null that is because the page user asked for is too high.
                // Create a message and present the last page to user.
                if (alphaPage == null)
                {
                    // An info message is added even when this fallback also returns null, together
                    // with the error below.
                    alphaPage = AlphaIndexModel.FindAlphaPageLastPage(alphaIndex);
                    alphaIndexModel.InformationMessages.Add("Last page is shown.");
                }

                if (alphaPage == null)
                {
                    alphaIndexModel.nvRangeErrors.Add(String.Empty, string.Format("Page not found for {0}, page {1}.", alphaIndex.Name, alphaIndexModel.pageDesired));
                }


            }

            if (alphaPage == null)
            {
                // Callers read IndexText and ImagePath without a null check, so an empty page
                // stands in for "not found".
                alphaPage = new AlphaPage();
            }

            return alphaPage;
        }


        /// <summary>
        /// Back subtracts and Forward adds selectedPageNavigateBy to pageCurrent; Back wins if both
        /// are posted. The result is clamped to at least 1, for example 3 - 10 = -7 becomes 1.
        /// There is no upper clamp here; FindTheAlphaPageUserAskedFor falls back to the last page.
        /// </summary>
        private static void SetPage(AlphaIndexModel alphaIndexModel, String Search, String Back, String Forward)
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
        public ActionResult GetImage(String name, String pagecount, String status, String pagedesired )
        {
            SetViewBag();

            // Only empty strings get the default. A missing parameter binds as null, and
            // Convert.ToInt32(null) returns 0.
            if (pagecount == string.Empty)
            {
                pagecount = "1";
            }
            if (pagedesired == string.Empty)
            {
                pagedesired = "1";
            }

            AlphaIndex alphIndex = new AlphaIndex();
            // This reverses the encoding done in Index, restoring the name and status used for the
            // lookup.
            alphIndex.Name = name.Replace( cBlk, " " ).Replace( cPSG, "#" ).Replace( cUNS, "_" ).Replace( cAND, "&" ).Replace( cSMI, ";");
            alphIndex.PageCount = Convert.ToInt32( pagecount );
            alphIndex.Status = status.Replace(cBlk, " ").Replace(cPSG, "#").Replace(cUNS, "_").Replace(cAND, "&").Replace(cSMI, ";");
            Int32 pagedesiredInt32 = Convert.ToInt32( pagedesired );

             MemoryStream ms = null;

            AlphaPage alphaPage = AlphaIndexModel.FindAlphaPage(alphIndex, pagedesiredInt32 );

            // Any load failure returns an empty body instead of an error page. The message is kept
            // in Session["FileNotFound"] until the next SetViewBag call.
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


            // The body is served as image/png, whatever GetImage returns.
            return File(ms.ToArray(), "image/png");

        }


        /// <summary>
        /// Copies nvRangeErrors into ModelState so the view's validation summary shows them.
        /// Returns whether any were added; callers here ignore it.
        /// </summary>
        private Boolean ReportErrors(AlphaIndexModel alphaIndexModel)
        {
            Boolean errors = false;

            for (int i = 0; i < alphaIndexModel.nvRangeErrors.Count; i++)
            {
                errors = true;
                ModelState.AddModelError(alphaIndexModel.nvRangeErrors.GetKey(i), alphaIndexModel.nvRangeErrors.Get(i));
            }
            return errors;
        }


    }
}
