/*
 * Runs the marriage kiosk intro screen. Index uses a setting to pick one of three intro models and
 * views. It fills the prompts from settings, or from language prompts when MarriageKioskLanguage
 * is in use, and renders the chosen view. LanguageSelect and its submit action store
 * Session["PreferredLanguage"] and return to Index. Each of the three submit actions first works
 * out a target from the clicked button. Then it validates in the preferred language. On errors it
 * puts the model in TempData and redirects to Index, which shows the model again with its errors.
 * On success it sets Session["MarriageIntroVisited"] and goes to MarriageKiosk.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using LandmarkWeb.Models;

namespace LandmarkWeb.Controllers
{
    public class MarriageIntroController : _FenrizaBaseController
    {
        /// <summary>
        /// TempData key that carries a failed submission's model across the redirect back to Index.
        /// </summary>
        private const string cTempModel           = "tempmodel";

        /// <summary>
        /// Values compared with the lowercased, trimmed MarriageIntroModel setting; "generic"
        /// selects the base model and the default view.
        /// </summary>
        private const string cMarriageIntroModel  = "generic";
        private const string cMarriageIntroFenreLia = "fenrelia";
        private const string cMarriageIntroMelvaLia = "melvalia";

        /// <summary>
        /// Sets both titles from settings; Index later overwrites KioskTitle with a language prompt
        /// when languages are in use.
        /// </summary>
        private void LoadViewBag(string modelToUse)
        {
            ViewBag.KioskTitle = Main.Instance().GetSettingValue.MarriageIntroIconText();
            ViewBag.MarriageIntroTitle = Main.Instance().GetSettingValue.MarriageIntroTitle();
        }

        /// <summary>
        /// Clears ModelState so that only the model's own range errors are shown, then copies each
        /// name/value pair into it. An entry with an empty key, such as the invalid-setting
        /// message, becomes a model-level error rather than a field error.
        /// </summary>
        private void ReportErrors(MarriageIntroModel marriageIntroModel)
        {
            ModelState.Clear();

            for (int i = 0; i < marriageIntroModel.nvRangeErrors.Count; i++)
            {
                ModelState.AddModelError(marriageIntroModel.nvRangeErrors.GetKey(i), marriageIntroModel.nvRangeErrors.Get(i));
            }
        }

        [LayoutInterject("_MarriageKioskLayout")]
        [OutputCache(NoStore=true, Duration=0, VaryByParam ="None")]
        [HttpGet]
        public ActionResult Index()
        {
            // Clears the kioskTitle session value on each visit to the intro page.
            Session["kioskTitle"] = null;

            // There are three cases. With languages off, the preference is fixed to
            // eNotApplicable. With languages on but nothing chosen, the language page is rendered
            // directly under this URL. With a language already chosen, execution continues.
            if (MarriageKioskLanguage.InUse() == false)
            {
                // We have no way of knowing if we are a departmental or public kiosk. Let the view determine which is being used.
                Session["PreferredLanguage"] = MarriageKioskLanguage.ePreferredLanguage.eNotApplicable.ToString();
            }
            else if (Session["PreferredLanguage"] == null)
            {
                // The MarriageKioskLanguage flag has been set, but the preferred language is still not set. Go do it.
                return LanguageSelect();
            }

            MarriageIntroModel marriageIntroModel = null;
            // Lowercased and trimmed, so a setting of " FenreLia " still matches
            // cMarriageIntroFenreLia.
            string sWhichModelToUse               = Main.Instance().GetSettingValue.MarriageIntroModel().ToLower().Trim();

            // True on a fresh visit; it is turned off below when a failed submission is being
            // shown again.
            ViewBag.ResetInputFields = true;

            // A model is present only right after a submit action found errors. The cast is chosen
            // by the current setting, and an unrecognised setting leaves the model null.
            if (TempData[cTempModel] != null)
            {
                ViewBag.ResetInputFields = false;

                if (sWhichModelToUse == cMarriageIntroModel)
                    marriageIntroModel = (MarriageIntroModel)TempData[cTempModel];
                else if (sWhichModelToUse == cMarriageIntroFenreLia)
                    marriageIntroModel = (MarriageIntroFenreLiaModel)TempData[cTempModel];
                else if (sWhichModelToUse == cMarriageIntroMelvaLia)
                    marriageIntroModel = (MarriageIntroMelvaLiaModel)TempData[cTempModel];
            }

            // Nothing was restored, so a blank model of the configured type is created.
            if (marriageIntroModel == null)
            {
                if (sWhichModelToUse == cMarriageIntroModel)
                    marriageIntroModel = new MarriageIntroModel();
                else if (sWhichModelToUse == cMarriageIntroFenreLia)
                    marriageIntroModel = new MarriageIntroFenreLiaModel();
                else if (sWhichModelToUse == cMarriageIntroMelvaLia)
                    marriageIntroModel = new MarriageIntroMelvaLiaModel();
            }

            // The setting matched none of the three values, so the code falls back to the generic
            // model and view. It adds an empty-key error, which ReportErrors turns into a
            // model-level message.
            if (marriageIntroModel == null)
            {
                sWhichModelToUse   = cMarriageIntroModel;
                marriageIntroModel = new MarriageIntroModel();
                marriageIntroModel.nvRangeErrors.Add(string.Empty, "Setting MarriageIntroModel has invalid value.");
            }

            LoadViewBag(sWhichModelToUse);

            string sContinueText = "";
            string sCancelText   = "";
            
            // Starts as the redirect setting; the submit actions replace it with the title chosen
            // by the clicked button.
            marriageIntroModel.MarriageIntroRedirectToUrlTitle = Main.Instance().GetSettingValue.MarriageIntroRedirect();
            List<SelectListItem> lstYesNo = new List<SelectListItem>();

            // With languages off, every text comes from settings. The yes/no list is built in
            // English as Select, No, Yes, with Select preselected.
            if (MarriageKioskLanguage.InUse() == false)
            {
                marriageIntroModel.MarriageIntroTitle  = Main.Instance().GetSettingValue.MarriageIntroTitle();
                marriageIntroModel.BrideQuestionText   = Main.Instance().GetSettingValue.MarriageIntroParty1Question();
                marriageIntroModel.GroomQuestionText   = Main.Instance().GetSettingValue.MarriageIntroParty2Question();
                marriageIntroModel.MarriageKioskParty1 = Main.Instance().GetSettingValue.GetMarriageKioskParty1();
                marriageIntroModel.MarriageKioskParty2 = Main.Instance().GetSettingValue.GetMarriageKioskParty2();

                lstYesNo.Add(new SelectListItem() { Text = "--Select--", Value = "Select", Selected = true });
                lstYesNo.Add(new SelectListItem() { Text = "No", Value = "No" });
                lstYesNo.Add(new SelectListItem() { Text = "Yes", Value = "Yes" });
                ViewBag.lstYesNo = lstYesNo;

                sContinueText = "Continue to Marriage Kiosk";
                // Only the MelvaLia variant uses a different continue label.
                if (sWhichModelToUse == cMarriageIntroMelvaLia)
                    sContinueText = "Continue to Marriage Application";

                sCancelText   = "Cancel";

                marriageIntroModel.ValidationSummaryErrorTitle = "Please correct errors:";
            }
            else
            {                
                // Cannot be null here, because the earlier check returned the language page when
                // languages are in use and no preference was set.
                MarriageKioskLanguage.ePreferredLanguage ePrefLanguage = MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString());

                ViewBag.KioskTitle = MarriageKioskLanguage.GetPromptFromKey("MarriageKiosk", ePrefLanguage);
                marriageIntroModel.MarriageIntroTitle  = MarriageKioskLanguage.GetPromptFromKey("MarriageIntroTitle",   ePrefLanguage);
                marriageIntroModel.BrideQuestionText   = MarriageKioskLanguage.GetPromptFromKey("MarriageIntroParty1Question", ePrefLanguage);
                marriageIntroModel.GroomQuestionText   = MarriageKioskLanguage.GetPromptFromKey("MarriageIntroParty2Question", ePrefLanguage);

                marriageIntroModel.MarriageKioskParty1 = MarriageKioskLanguage.GetPromptFromKey("MarriageKioskParty1", ePrefLanguage);
                marriageIntroModel.MarriageKioskParty2 = MarriageKioskLanguage.GetPromptFromKey("MarriageKioskParty2", ePrefLanguage);

                // Builds the localized list in the order select, yes, no, which differs from the
                // English branch order of No then Yes.
                MarriageKioskLanguage.BuildSelectListItemList(ref lstYesNo, "select", ePrefLanguage, true);
                MarriageKioskLanguage.BuildSelectListItemList(ref lstYesNo, "yes",    ePrefLanguage, false);
                MarriageKioskLanguage.BuildSelectListItemList(ref lstYesNo, "no",     ePrefLanguage, false);
                ViewBag.lstYesNo = lstYesNo;

                sContinueText = MarriageKioskLanguage.GetPromptFromKey("ContinueToKiosk", ePrefLanguage);
                sCancelText   = MarriageKioskLanguage.GetPromptFromKey("Cancel", ePrefLanguage);

                marriageIntroModel.ValidationSummaryErrorTitle = MarriageKioskLanguage.GetPromptFromKey("ValidationSummaryErrorTitle", ePrefLanguage);
            }

            ViewBag.ContinueToKiosk = sContinueText;
            ViewBag.Cancel          = sCancelText;

            // For using on returns
            Session["GroomQuestionText"] = marriageIntroModel.GroomQuestionText;
            Session["BrideQuestionText"] = marriageIntroModel.BrideQuestionText;

            // Runs after all the texts are set. It reports errors restored from TempData, or the
            // invalid-setting error.
            ReportErrors(marriageIntroModel);

            // The view follows the same setting. Both "generic" and the fallback case render
            // MarriageIntroIndex.
            string sView = "~/Views/MarriageKiosk/MarriageIntroIndex.cshtml";
            if (sWhichModelToUse == cMarriageIntroFenreLia)
                sView    = "~/Views/MarriageKiosk/MarriageIntroFenreLia.cshtml";
            else if (sWhichModelToUse == cMarriageIntroMelvaLia)
                sView    = "~/Views/MarriageKiosk/MarriageIntroMelvaLia.cshtml";

            return View(sView, marriageIntroModel);
        }

        [LayoutInterject("_MarriageKioskLayout")]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [HttpGet]
        public ActionResult LanguageSelect()
        {
            // Index can call this directly when a language is required but missing, so the page
            // may appear under Index's URL.
            ViewBag.KioskTitle           = Main.Instance().GetSettingValue.MarriageIntroIconText();

            // Shared prompts are fetched with eAll, while each continue label is fetched in its
            // own language.
            ViewBag.CorrectInputErrors   = MarriageKioskLanguage.GetPromptFromKey("CorrectInputErrors",   MarriageKioskLanguage.ePreferredLanguage.eAll);
            ViewBag.LanguageSelectTitle  = MarriageKioskLanguage.GetPromptFromKey("LanguageSelectTitle",  MarriageKioskLanguage.ePreferredLanguage.eAll);

            ViewBag.ContinueEnglish      = MarriageKioskLanguage.GetPromptFromKey("ContinueToKiosk", MarriageKioskLanguage.ePreferredLanguage.eEnglish);
            ViewBag.ContinueSpanish      = MarriageKioskLanguage.GetPromptFromKey("ContinueToKiosk", MarriageKioskLanguage.ePreferredLanguage.eSpanish);
            ViewBag.ContinueChinese      = MarriageKioskLanguage.GetPromptFromKey("ContinueToKiosk", MarriageKioskLanguage.ePreferredLanguage.eChinese);

            ViewBag.LanguageSelect = MarriageKioskLanguage.GetSortedSelectListOfLanguages("Language", "", "");

            return View("~/Views/MarriageKiosk/MarriageIntroLanguageSelect.cshtml");
        }

        /// <summary>
        /// Maps the clicked button's name to a title by substring match, tested in order: marriage,
        /// then civil, then home. For example, a name containing both "marriage" and "civil"
        /// resolves to the marriage title. Only "home" sets bLeave, and the result is then the
        /// redirect setting used as a URL. A name matching none of them returns an empty string
        /// with bLeave false.
        /// </summary>
        private string GetGoToUrlDisplayTitle(string ButtonName, out bool bLeave)
        {
            bLeave = false;
            string sGoToURLTitle = string.Empty;

            if (ButtonName.Contains("marriage"))
            {
                sGoToURLTitle = Main.Instance().GetSettingValue.MarriageIntroMarriageLinkTitle();
            }
            else if (ButtonName.Contains("civil"))
            {
                sGoToURLTitle = Main.Instance().GetSettingValue.MarriageIntroCivilUnionLinkTitle();
            }
            else if (ButtonName.Contains("home"))
            {
                bLeave        = true;
                sGoToURLTitle = Main.Instance().GetSettingValue.MarriageIntroRedirect();
            }

            return sGoToURLTitle.Trim();
        }

        [HttpPost]
        public ActionResult SubmitMarriageIntroLanguageSelect(FormCollection fc)
        {
            // The preference is cleared first. If the form lacks idSelectedLanguage, an empty
            // string is passed to StringToEnum, and whatever it returns is stored.
            string sPrefLanguage = string.Empty;

            Session["PreferredLanguage"] = null;

            if (fc["idSelectedLanguage"] != null)
            {
                sPrefLanguage = fc["idSelectedLanguage"].ToString();
            }

            Session["PreferredLanguage"] = MarriageKioskLanguage.StringToEnum(sPrefLanguage).ToString();

            // Index then reads the stored preference and builds the localized intro page.
            return RedirectToAction("Index", "MarriageIntro");
        }

        [HttpPost]
        public ActionResult SubmitMarriageIntro(MarriageIntroModel marriageIntroModel)
        {
            bool bLeave;
            // The title is computed before any other check, because the home button leaves at once
            // using that title as the URL.
            marriageIntroModel.MarriageIntroRedirectToUrlTitle = GetGoToUrlDisplayTitle(GetNameOfButtonClicked(), out bLeave);
            if (bLeave)
                return Redirect(marriageIntroModel.MarriageIntroRedirectToUrlTitle);
            
            // Session["PreferredLanguage"] has to be set before this runs. Index always sets it,
            // or redirects to LanguageSelect, so an expired session is sent back to Index.
            if (Session["PreferredLanguage"] == null)
                return RedirectToAction("Index", "MarriageIntro");
            // Validate fills nvRangeErrors in the preferred language; a count above zero means the
            // page is shown again.
            marriageIntroModel.Validate(MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
            if (marriageIntroModel.nvRangeErrors.Count > 0)
            {
                // Index restores this model once, turns ResetInputFields off and reports the
                // errors through ModelState.
                TempData[cTempModel] = marriageIntroModel;
                return RedirectToAction("Index", "MarriageIntro");
            }

            Session["MarriageIntroVisited"] = true;
            // The title chosen by the button goes to MarriageKiosk's Index as a route value,
            // alongside the flag that marks the intro as completed.
            return RedirectToAction("Index", "MarriageKiosk", new { title = marriageIntroModel.MarriageIntroRedirectToUrlTitle });
        }

        [HttpPost]
        public ActionResult SubmitMarriageIntroFenreLiaModel(MarriageIntroFenreLiaModel marriageIntroFenreLiaModel)
        {
            bool bLeave;
            // Same flow as SubmitMarriageIntro, with an added cancel branch.
            marriageIntroFenreLiaModel.MarriageIntroRedirectToUrlTitle = GetGoToUrlDisplayTitle(GetNameOfButtonClicked(), out bLeave);
            if (bLeave)
            {
                return Redirect(marriageIntroFenreLiaModel.MarriageIntroRedirectToUrlTitle);
            }
            else if (GetNameOfButtonClicked() == "cancel")
            {
                Session["PreferredLanguage"] = null;
                Session["MarriageIntroVisited"] = null;

                return RedirectToAction("Index", "MarriageIntro");
            }
            else
            {
                // An expired session loses the preference, so the user is sent back to Index to
                // set it again.
                if (Session["PreferredLanguage"] == null)
                    return RedirectToAction("Index", "MarriageIntro");
                marriageIntroFenreLiaModel.Validate(MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                if (marriageIntroFenreLiaModel.nvRangeErrors.Count > 0)
                {
                    // Index casts this back to MarriageIntroFenreLiaModel when the setting is
                    // "fenrelia".
                    TempData[cTempModel] = marriageIntroFenreLiaModel;
                    return RedirectToAction("Index", "MarriageIntro");
                }

                // Marks the intro as completed before handing over to the kiosk.
                Session["MarriageIntroVisited"] = true;
                return RedirectToAction("Index", "MarriageKiosk", new { title = marriageIntroFenreLiaModel.MarriageIntroRedirectToUrlTitle });
            }
        }

        [HttpPost]
        public ActionResult SubmitMarriageIntroMelvaLiaModel(MarriageIntroMelvaLiaModel introModel)
        {
            bool bLeave;
            // The home and cancel handling matches SubmitMarriageIntroFenreLiaModel.
            introModel.MarriageIntroRedirectToUrlTitle = GetGoToUrlDisplayTitle(GetNameOfButtonClicked(), out bLeave);
            if (bLeave)
                return Redirect(introModel.MarriageIntroRedirectToUrlTitle);
            else if (GetNameOfButtonClicked() == "cancel")
            {
                // Clears the language and the visited flag, so the next Index request starts the
                // intro from the beginning.
                Session["PreferredLanguage"] = null;
                Session["MarriageIntroVisited"] = null;
                return RedirectToAction("Index", "MarriageIntro");
            }
            
            // Restore the question texts saved for use on returns
            if (Session["GroomQuestionText"] != null) introModel.GroomQuestionText = Session["GroomQuestionText"].ToString();
            // Each text is restored only if Index stored it in this session; otherwise the bound
            // value is kept.
            if (Session["BrideQuestionText"] != null) introModel.BrideQuestionText = Session["BrideQuestionText"].ToString();

            if (Session["PreferredLanguage"] == null)
                return RedirectToAction("Index", "MarriageIntro");
            // Validation runs after the texts are restored, so the model carries them when it is
            // validated or passed back through TempData.
            introModel.Validate(MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
            if (introModel.nvRangeErrors.Count > 0)
            {
                // Index casts this back to MarriageIntroMelvaLiaModel when the setting is
                // "melvalia".
                TempData[cTempModel] = introModel;
                return RedirectToAction("Index", "MarriageIntro");
            }

            // On success the visited flag is set and the chosen title is passed to MarriageKiosk's
            // Index.
            Session["MarriageIntroVisited"] = true;
            return RedirectToAction("Index", "MarriageKiosk", new { title = introModel.MarriageIntroRedirectToUrlTitle });
        }
    }
}
