/*
 * Runs the web kiosk where applicants enter a marriage or civil-union license application and
 * receive an order receipt. A settings value picks one of several kiosk model classes, and every
 * action uses that choice to build, bind, restore or save the right model. That value is swapped
 * for a civil-union setting when the page title mentions civil or domestic. Index builds or
 * restores the model, fills the ViewBag and renders the model's own view; Save binds the posted
 * form, re-reads the state picklists, checks the captcha and hands off to
 * SaveNewMarriageApplication. On a validation failure the model goes through TempData and a
 * redirect back to Index; on success PostMarriageKiosk files one order holding one document.
 * Session carries the title, preferred language, intro-page flag and error lists between requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Helpers;
using LandmarkWeb.Models;
using DocumentType = Landmark.Domain.MainModule.Entities.DocumentType;


namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// MVC's default controller factory creates one instance per request, so the error lists and
    /// webDocType start fresh on each request. Session and TempData carry state across the Index,
    /// Save and redirect round trip.
    /// </summary>
    public class MarriageKioskController : Controller
    {
        #region Variables
        /// <summary>
        /// Source name passed to the global logger when PostMarriageKiosk catches an exception.
        /// </summary>
        private const string _logSource = "LandmarkWebMK";
        /// <summary>
        /// These names are what GetDataModelToUse returns, and they are also the TempData keys
        /// under which a rejected model is parked. The marriagekiosk value is also the document
        /// type code that LoadViewBag looks up for the FenreLia model.
        /// </summary>
        const string _defaultDataModel_marriagekiosk = "marriagekiosk";
        const string _marriagekioskcolorado = "marriagekioskcolorado";
        const string _marriagekioskmelvotro = "marriagekioskmelvotro";
        const string _marriagekioskgaldaro = "marriagekioskgaldaro";
        const string _marriagekioskzalvera = "marriagekioskzalvera";
        const string _marriagekioskmelvalia = "marriagekioskmelvalia";
        const string _marriagekioskpb = "marriagekioskpb";
        const string _marriagekioskkingwa = "marriagekioskkingwa";
        /// <summary>
        /// TempData key whose presence tells GetMarriageKioskModel that the request follows a
        /// failed save. Its value is the data model name, which is in turn the key of the stored
        /// model.
        /// </summary>
        const string _postedBackModelName = "postedBackModelName";

        /// <summary>
        /// Messages for the first party, the second party and both parties.
        /// SaveNewMarriageApplication fills these lists and copies them into Session so the page
        /// shown after the redirect can list them; Index only stores them when Session has none
        /// yet.
        /// </summary>
        readonly List<string> ErrorGroomFromController = new List<string>();
        readonly List<string> ErrorBrideFromController = new List<string>();
        readonly List<string> ErrorBothPartiesFromController = new List<string>();
        /// <summary>
        /// Document type helper used by SetDocumentType and by the combo-value and field-copy calls
        /// in PostMarriageKiosk.
        /// </summary>
        readonly LandmarkWeb.Models.DocumentType webDocType = new LandmarkWeb.Models.DocumentType();

        /// <summary>
        /// Turns the configured data model setting into one of the constants above. The result
        /// drives model creation in GetMarriageKioskModel and Save, and it is the TempData key used
        /// in SaveNewMarriageApplication, so all three must agree for a posted-back model to be
        /// found again.
        /// </summary>
        private string GetDataModelToUse(string title)
        {
            var DataModel = Main.Instance().GetSettingValue.GetMarriageDataModel().NullSafeTrimToLower();
            var DataModelCivil = Main.Instance().GetSettingValue.GetCivilUnionDataModel().NullSafeTrimToLower();
            var result = DataModel;
            // The civil setting wins only when it is non-blank and the title contains "civil" or
            // "domestic" in any case. For example, the title "Civil Union" with a civil setting of
            // " Colorado " gives "colorado", which maps to marriagekioskcolorado; a null title
            // leaves the marriage setting in place.
            if (!string.IsNullOrWhiteSpace(DataModelCivil) && (title?.IndexOf("civil", StringComparison.CurrentCultureIgnoreCase) >= 0
                || title?.IndexOf("domestic", StringComparison.CurrentCultureIgnoreCase) >= 0))
                result = DataModelCivil;

            // The comparisons are exact, but the settings were already trimmed and lowercased, so
            // "Generic" and " GENERIC " both match here.
            if (result == "generic")
            {
                result = _defaultDataModel_marriagekiosk;
            }
            else if (result == "colorado")
            {
                result = _marriagekioskcolorado;
            }
            else if (result == "melvotro")
            {
                result = _marriagekioskmelvotro;
            }
            else if (result == "galdaro")
            {
                result = _marriagekioskgaldaro;
            }
            else if (result == "zalvera")
            {
                result = _marriagekioskzalvera;
            }
            else if (result == "fenrelia")
            {
                // The setting value "fenrelia" maps to the constant named kingwa; every other
                // method pairs that constant with MarriageKioskFenreLiaModel.
                result = _marriagekioskkingwa;
            }
            else if (result == "melvalia")
            {
                result = _marriagekioskmelvalia;
            }
            else if (result == "pb")
            {
                result = _marriagekioskpb;
            }
            else
            {
                // A blank or unrecognised setting falls back to the generic model and adds a
                // message to the both-parties list. Save calls this method before
                // SaveNewMarriageApplication, and that method treats a non-empty both-parties list
                // as a failure, so the message blocks each save for as long as the setting stays
                // unknown.
                result = _defaultDataModel_marriagekiosk;
                ErrorBothPartiesFromController.Add("Error: Valid values for Setting MarriageDataModel are Generic, Colorado or MelvoTro");
            }
            return result;
        }

        /// <summary>
        /// Fills the ViewBag the kiosk views read: titles, colours, legal text and sorted picklists
        /// built by SelectDropDown from the model's DocumentTypeField members. Per-model branches
        /// add that model's extra lists, and the FenreLia branch also adds translated labels.
        /// </summary>
        private void LoadViewBag(MarriageKiosk marriageKiosk)
        {
            ViewBag.KioskTitle = marriageKiosk.kioskTitle;
            ViewBag.MarriageKioskBothParties = Main.Instance().GetSettingValue.GetMarriageKioskBothParties();
            ViewBag.MarriageKioskParty1 = Main.Instance().GetSettingValue.GetMarriageKioskParty1();
            ViewBag.MarriageKioskParty2 = Main.Instance().GetSettingValue.GetMarriageKioskParty2();
            ViewBag.MarriageKioskBackgroundColorBothParties = Main.Instance().GetSettingValue.GetMarriageKioskBothPartyiesColor();
            ViewBag.MarriageKioskBackgroundColor1 = Main.Instance().GetSettingValue.GetMarriageKioskBackgroundColor1();
            ViewBag.MarriageKioskBackgroundColor2 = Main.Instance().GetSettingValue.GetMarriageKioskBackgroundColor2();
            // Runs the model's dictionary through CorrectFormatMasks before the view gets it.
            ViewBag.MarriageDictionary = marriageKiosk.CorrectFormatMasks(marriageKiosk.LoadMarriageDictionary());
            ViewBag.ParentLegalGuardianTitle1 = Main.Instance().GetSettingValue.GetParentLegalGuardianTitle1();
            ViewBag.ParentLegalGuardianTitle2 = Main.Instance().GetSettingValue.GetParentLegalGuardianTitle2();
            ViewBag.MarriageKioskParty1LegalInfo = Main.Instance().GetSettingValue.MarriageKioskPartyLegalInfo();
            // p2 is read from the same setting as the first party's legal info. When that text is
            // blank, the second party also gets that first setting; otherwise the second party
            // gets MarriageKioskPartyLegalInfo2.
            var p2 = Main.Instance().GetSettingValue.MarriageKioskPartyLegalInfo();
            ViewBag.MarriageKioskParty2LegalInfo = string.IsNullOrWhiteSpace(p2) ? Main.Instance().GetSettingValue.MarriageKioskPartyLegalInfo() : Main.Instance().GetSettingValue.MarriageKioskPartyLegalInfo2();
            // Each picklist gets Ids 1, 2, 3 and so on in sorted order, and those Ids are what the
            // form posts back for race and previous-marriage fields.
            ViewBag.GroomRace = SelectDropDown(marriageKiosk.groomRace);
            ViewBag.BrideRace = SelectDropDown(marriageKiosk.brideRace);
            ViewBag.GroomPrevMar = SelectDropDown(marriageKiosk.groomLastMarriageEndedBy);
            ViewBag.BridePrevMar = SelectDropDown(marriageKiosk.brideMarriageEnded);
            // PreferredLanguage is round-tripped through its string form into the language enum
            // before the state list is built.
            ViewBag.SelectStateDropDown = marriageKiosk.SelectStateDropDown(Models.MarriageKioskLanguage.StringToEnum(marriageKiosk.PreferredLanguage.ToString()));
            ViewBag.SelectOne = "--Select One--";
            ViewBag.IsRequired = " is required.";

            // Matches the exact type by comparing ToString with the type's full name, which is
            // what object.ToString returns. A type not named in these branches gets only the
            // common ViewBag entries above.
            if (marriageKiosk.ToString() == typeof(MarriageKioskColoradoModel).ToString())
            {
                var model = (MarriageKioskColoradoModel)marriageKiosk;
                ViewBag.Gender = SelectDropDown(model.groomGender);
                ViewBag.GuardianMessage = string.Format("On ceremony day, person will be less than {0} years old.", Main.Instance().GetSettingValue.GetMinimumAgeNotToRequireGuardian());
                ViewBag.CeremonyType = SelectDropDown(model.bothCeremonyType);
                ViewBag.PresentMaritalStatus = SelectDropDown(model.bridePresentMaritalStatus);
                ViewBag.ProofOfAge = SelectDropDown(model.brideProofOfAge);
                // This court-type list is a static member shared by all requests. It is filled
                // only the first time it is found null or empty, and later requests reuse it.
                if (MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList == null ||
                    MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList.Count() == 0)
                {
                    MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList = SelectDropDown(model.groomDivorcedWidowedTypeOfCourt);
                }
                ViewBag.DivorcedWidowedTypeOfCourt = model.SelectDivorcedWidowedTypeOfCourtDropDown();
            }
            else if (marriageKiosk.ToString() == typeof(MarriageKioskMelvoTroModel).ToString())
            {
                var model = (MarriageKioskMelvoTroModel)marriageKiosk;

                ViewBag.Gender = SelectDropDown(model.groomGender);
                ViewBag.GuardianMessage = string.Format("On ceremony day, person will be less than {0} years old.", Main.Instance().GetSettingValue.GetMinimumAgeNotToRequireGuardian());
                ViewBag.PresentMaritalStatus = SelectDropDown(model.bridePresentMaritalStatus);
                ViewBag.ProofOfAge = SelectDropDown(model.brideProofOfAge);
                if (MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList == null ||
                    MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList.Count() == 0)
                {
                    MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList = SelectDropDown(model.groomDivorcedWidowedTypeOfCourt);
                }
                ViewBag.DivorcedWidowedTypeOfCourt = model.SelectDivorcedWidowedTypeOfCourtDropDown();
            }
            else if (marriageKiosk.ToString() == typeof(MarriageKioskGaldaRoModel).ToString())
            {
                var model = (MarriageKioskGaldaRoModel)marriageKiosk;

                ViewBag.Gender = SelectDropDown(model.groomGender);
                ViewBag.GuardianMessage = string.Format("On ceremony day, person will be less than {0} years old.", Main.Instance().GetSettingValue.GetMinimumAgeNotToRequireGuardian());
                ViewBag.PresentMaritalStatus = SelectDropDown(model.bridePresentMaritalStatus);
                ViewBag.ProofOfAge = SelectDropDown(model.brideProofOfAge);
                if (MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList == null ||
                    MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList.Count() == 0)
                {
                    MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList = SelectDropDown(model.groomDivorcedWidowedTypeOfCourt);
                }
                ViewBag.DivorcedWidowedTypeOfCourt = model.SelectDivorcedWidowedTypeOfCourtDropDown();
            }
            else if (marriageKiosk.ToString() == typeof(MarriageKioskZalveRaModel).ToString())
            {
                var model = (MarriageKioskZalveRaModel)marriageKiosk;

                ViewBag.Gender = SelectDropDown(model.groomGender);
                ViewBag.GuardianMessage = string.Format("On ceremony day, person will be less than {0} years old.", Main.Instance().GetSettingValue.GetMinimumAgeNotToRequireGuardian());
                ViewBag.PresentMaritalStatus = SelectDropDown(model.bridePresentMaritalStatus);
                ViewBag.ProofOfAge = SelectDropDown(model.brideProofOfAge);
                // Unlike the branches above, the ZalveRa branch rebuilds the shared static
                // court-type list on every call and assigns it to the ViewBag in the same
                // statement.
                ViewBag.DivorcedWidowedTypeOfCourt = MarriageKiosk._SelectListOfDivorcedWidowedTypeOfCourt_InitialList = SelectDropDown(model.groomDivorcedWidowedTypeOfCourt);
                ViewBag.Education = SelectDropDown(model.groomEducation);
                ViewBag.County = SelectDropDown(model.groomCounty);
            }
            else if (marriageKiosk.ToString() == typeof(MarriageKioskFenreLiaModel).ToString())
            {
                var model = (MarriageKioskFenreLiaModel)marriageKiosk;

                ViewBag.Gender = SelectDropDown(model.groomGender);
                ViewBag.PresentMaritalStatus = SelectDropDown(model.groomPresentMaritalStatus);
                ViewBag.PartyRoles = SelectDropDown(model.groomRole);
                // Looks up the document type whose trimmed, lowercased code is "marriagekiosk"
                // among the application's cached document types. The result may be null if none
                // matches, and it decides whether each party's email field doubles as a phone
                // field; the ViewBag gets the strings "true" or "false".
                var query = from t in MvcApplication.DocumentTypes
                            orderby t.Description
                            select t;
                var dt = query.ToList().FirstOrDefault(t => t.Code.NullSafeTrim().ToLower() == _defaultDataModel_marriagekiosk);
                ViewBag.GroomEmailUseAsPhone = MvcApplication.GroomEmailUseAsPhone(dt) ? "true" : "false";
                ViewBag.BrideEmailUseAsPhone = MvcApplication.BrideEmailUseAsPhone(dt) ? "true" : "false";

                // Without multi-language support, fixed English labels are used. With it, each
                // label is fetched by key for the applicant's preferred language, and the title
                // and legal text set earlier are overwritten.
                if (!LandmarkWeb.Models.MarriageKioskLanguage.InUse())
                {
                    ViewBag.Submit = "Submit";
                    ViewBag.Cancel = "Cancel";
                    ViewBag.CurrentResidence = "Current Residence";
                    ViewBag.PriorResidence = "Prior Residence if Current Residence less than 6 months";
                    ViewBag.ParentInformation = "Parent Information";
                }
                else
                {
                    ViewBag.KioskTitle = MarriageKioskLanguage.GetPromptFromKey("MarriageKiosk", marriageKiosk.PreferredLanguage);
                    ViewBag.MarriageKioskParty1LegalInfo = MarriageKioskLanguage.GetPromptFromKey("MarriageKioskPartyLegalInfo", marriageKiosk.PreferredLanguage);
                    ViewBag.MarriageKioskParty2LegalInfo = ViewBag.MarriageKioskParty1LegalInfo;
                    ViewBag.MarriageKioskParty1 = MarriageKioskLanguage.GetPromptFromKey("MarriageKioskParty1", marriageKiosk.PreferredLanguage);
                    ViewBag.MarriageKioskParty2 = MarriageKioskLanguage.GetPromptFromKey("MarriageKioskParty2", marriageKiosk.PreferredLanguage);
                    ViewBag.Submit = MarriageKioskLanguage.GetPromptFromKey("Submit", marriageKiosk.PreferredLanguage);
                    ViewBag.Cancel = MarriageKioskLanguage.GetPromptFromKey("Cancel", marriageKiosk.PreferredLanguage);
                    ViewBag.CurrentResidence = MarriageKioskLanguage.GetPromptFromKey("CurrentResidence", marriageKiosk.PreferredLanguage);
                    ViewBag.PriorResidence = MarriageKioskLanguage.GetPromptFromKey("PriorResidence", marriageKiosk.PreferredLanguage);
                    ViewBag.ParentInformation = MarriageKioskLanguage.GetPromptFromKey("ParentInformation", marriageKiosk.PreferredLanguage);
                    // Hyphens are stripped from the translated prompt and then re-added, so the
                    // prompt "-Select One-" and the prompt "Select One" both become "--Select
                    // One--".
                    var selectOne = MarriageKioskLanguage.GetPromptFromKey("SelectOne", marriageKiosk.PreferredLanguage).Replace("-", "");
                    ViewBag.SelectOne = "--" + selectOne + "--";
                    ViewBag.IsRequired = MarriageKioskLanguage.GetPromptFromKey("IsRequired", marriageKiosk.PreferredLanguage);
                }
            }
        }
        #endregion

        /// <summary>
        /// Restarts the kiosk for a new application. When an intro page is configured and the
        /// setting asks for it, the intro flag and language are cleared and the redirect goes to
        /// the MarriageIntro controller. Otherwise the intro is marked as visited, so Index will
        /// not bounce the user to the intro.
        /// </summary>
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]    //Added so when a user clicks back in maintain page, the refresh starts at the beginging
        public ActionResult StartNew()
        {
            var action = "Index";
            var controller = "MarriageKiosk";

            if(Main.Instance().GetSettingValue.MarriageIntroModel() != string.Empty && Main.Instance().GetSettingValue.MarriageStartNewLicenseGoBackToIntroPage)
            {
                // Clearing the intro flag makes Index send the next visit back through the intro
                // page, where the language is chosen again.
                Session["MarriageIntroVisited"] = null;
                Session["PreferredLanguage"] = null;
                controller = "MarriageIntro";
            }
            else
            {
                Session["MarriageIntroVisited"] = true;
            }

            var tempTitle = Session["kioskTitle"];  //Store this so that we can reuse it after the session variables are destroyed
            Session["kioskTitle"] = null;

            // The saved title goes along as a route value, so Index selects the same data model
            // and civil or marriage document type as before.
            return RedirectToAction(action, controller, new { title = tempTitle });
        }

        /// <summary>
        /// Returns the kiosk model for the chosen data model. After a failed save it returns the
        /// posted model from TempData; otherwise it returns a new empty model. Callers must set
        /// Session["PreferredLanguage"] first, because several branches call ToString on it.
        /// </summary>
        MarriageKiosk GetMarriageKioskModel(string title)
        {
            string DataModelToUse = GetDataModelToUse(title);
            MarriageKiosk mk = null;
            if (TempData[_postedBackModelName] != null)
            {
                // The view reads ResetInputFields; "false" here marks a posted-back model whose
                // entries are being shown again.
                ViewBag.ResetInputFields = "false";
                if (DataModelToUse == _defaultDataModel_marriagekiosk)
                {
                    mk = (MarriageKiosk)TempData[_defaultDataModel_marriagekiosk];
                    // Posted state fields hold either a picklist index or write-in text. This call
                    // converts text back to an index for the chosen language, so the state
                    // dropdown shows the earlier choice.
                    mk.ConvertTextToPickListIndexForStateWriteInDropList(LandmarkWeb.Models.MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                }
                else if (DataModelToUse == _marriagekioskmelvotro)
                {
                    var model = (MarriageKioskMelvoTroModel)TempData[_marriagekioskmelvotro];
                    model.ConvertTextToPickListIndexForStateWriteInDropList(LandmarkWeb.Models.MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                    mk = model;
                }
                else if (DataModelToUse == _marriagekioskgaldaro)
                {
                    var model = (MarriageKioskGaldaRoModel)TempData[_marriagekioskgaldaro];
                    model.ConvertTextToPickListIndexForStateWriteInDropList(LandmarkWeb.Models.MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                    mk = model;
                }
                else if (DataModelToUse == _marriagekioskcolorado)
                {
                    // The Colorado model is returned without any state picklist conversion.
                    var model = (MarriageKioskColoradoModel)TempData[_marriagekioskcolorado];
                    mk = model;
                }
                else if (DataModelToUse == _marriagekioskzalvera)
                {
                    var model = (MarriageKioskZalveRaModel)TempData[_marriagekioskzalvera];
                    model.ConvertTextToPickListIndexForStateWriteInDropList(LandmarkWeb.Models.MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                    mk = model;
                }
                else if (DataModelToUse == _marriagekioskkingwa)
                {
                    var model = (MarriageKioskFenreLiaModel)TempData[_marriagekioskkingwa];
                    model.ConvertTextToPickListIndexForStateWriteInDropList(LandmarkWeb.Models.MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                    mk = model;
                }
                else if (DataModelToUse == _marriagekioskmelvalia)
                {
                    var model = (MarriageKioskMelvaLiaModel)TempData[_marriagekioskmelvalia];
                    model.ConvertTextToPickListIndexForStateWriteInDropList(LandmarkWeb.Models.MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                    mk = model;
                }
                else if (DataModelToUse == _marriagekioskpb)
                {
                    var model = (MarriageKioskPBModel)TempData[_marriagekioskpb];
                    model.ConvertTextToPickListIndexForStateWriteInDropList(LandmarkWeb.Models.MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                    mk = model;
                }
                else
                {
                    // A data model with no branch leaves mk null, which the check after this block
                    // replaces with a generic model.
                    System.Diagnostics.Debug.Assert(false, "post back model name did not match an actual model");
                }
                // Both TempData entries are cleared at once, so a page refresh builds a fresh
                // model instead of restoring the old post.
                TempData[_postedBackModelName] = null;
                TempData[DataModelToUse] = null;
            }
            else
            {
                // No post-back is pending, so a new empty model of the chosen type is built.
                ViewBag.ResetInputFields = "true";

                if (DataModelToUse == _defaultDataModel_marriagekiosk)
                {
                    mk = new MarriageKiosk();
                }
                else if (DataModelToUse == _marriagekioskmelvotro)
                {
                    mk = new MarriageKioskMelvoTroModel();
                }
                else if (DataModelToUse == _marriagekioskgaldaro)
                {
                    mk = new MarriageKioskGaldaRoModel();
                }
                else if (DataModelToUse == _marriagekioskzalvera)
                {
                    mk = new MarriageKioskZalveRaModel();
                }
                else if (DataModelToUse == _marriagekioskcolorado)
                {
                    mk = new MarriageKioskColoradoModel();
                }
                else if (DataModelToUse == _marriagekioskkingwa)
                {
                    mk = new MarriageKioskFenreLiaModel();
                }
                else if (DataModelToUse == _marriagekioskmelvalia)
                {
                    // The MelvaLia model is built from the field list of the document type for
                    // this title's civil flag and the session language.
                    DocumentType dt = SetDocumentType(MarriageKiosk.IsCivil(title), MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));
                    mk = new MarriageKioskMelvaLiaModel(dt.DocumentTypeFields.ToList());
                }
                else if (DataModelToUse == _marriagekioskpb)
                {
                    mk = new MarriageKioskPBModel();
                }
            }
            // If no model was created, the generic model is used and a message is added to the
            // first party's list.
            if (mk == null)
            {
                ErrorGroomFromController.Add("Setting MarriageKioskDataModel must be 'Generic', 'MelvoTro', 'Colorado' or 'ZalveRa.");
                mk = new MarriageKiosk();
            }
            return mk;
        }

        /// <summary>
        /// Entry page of the kiosk. It sends visitors to the intro page when needed, defaults the
        /// language, builds or restores the model, checks that the document type's fields are set
        /// up and copies them into the model. It then fills the ViewBag and renders the view the
        /// model names.
        /// </summary>
        [LayoutInterject("_MarriageKioskLayout")]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]    //Added so when a user clicks back in maintain page, the refresh starts at the beginging
        public ActionResult Index(string title, string preferredlanguage, string testcase)
        {
            // Only the exact titles "civil union" and "domestic partnership", after trimming and
            // lowercasing, set this flag. GetDataModelToUse instead accepts any title containing
            // "civil" or "domestic".
            if (title.NullSafeTrimToLower() == "civil union" || title.NullSafeTrimToLower() == "domestic partnership")
            {
                ViewBag.DomesticPartnership = "true";
            }
            else
            {
                ViewBag.DomesticPartnership = "false";
            }

            // With an intro model configured, a visitor who has not passed through the intro is
            // sent there first; StartNew and the intro flow set or clear this flag.
            if (Main.Instance().GetSettingValue.MarriageIntroModel() != string.Empty && (Session["MarriageIntroVisited"] == null))
            {
                return RedirectToAction("Index", "MarriageIntro");
            }

            // The default language is stored here before GetMarriageKioskModel runs, because that
            // method and the lines below call ToString on this session value.
            if (Session["PreferredLanguage"] == null)
            {
                Session["PreferredLanguage"] = LandmarkWeb.Models.MarriageKioskLanguage.ePreferredLanguage.eNotApplicable;
            }

            MarriageKiosk marriageKiosk = GetMarriageKioskModel(title);

            // Convert.ToString turns a missing TempData entry into an empty string, so a fresh
            // visit shows no captcha error.
            marriageKiosk.ReCaptchaError = Convert.ToString(TempData["ReCaptchaError"]);

            DocumentType dt = SetDocumentType(MarriageKiosk.IsCivil(title), MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString()));

            // The session id tags entries this session adds to shared static lists;
            // PostMarriageKiosk removes them by this id after a save.
            marriageKiosk.SetSessionId(HttpContext.Session.SessionID);
            marriageKiosk.PreferredLanguage = MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString());

            // When the document type's fields are not set up, the kiosk shows only the error text
            // instead of the form.
            var errors = marriageKiosk.VerifyDocumentTypeFieldHasBeenSetup(dt);
            if (errors.Length > 0)
                return Content(errors.ToString());

            // Problems found while copying document type fields go into the first party's list,
            // which may be stored in Session just below.
            marriageKiosk.CopyDocumentDataFieldsToDefaultKioskDataModel(dt, this.ErrorGroomFromController);

            // Lists already in Session, such as those left by a failed save, are kept, so the
            // redirected page still shows them.
            if (Session["ErrorGroomFromController"] == null)
            {
                Session["ErrorGroomFromController"] = ErrorGroomFromController;
            }
            if (Session["ErrorBrideFromController"] == null)
            {
                Session["ErrorBrideFromController"] = ErrorBrideFromController;
            }
            if (Session["ErrorBothPartiesFromController"] == null)
            {
                Session["ErrorBothPartiesFromController"] = ErrorBothPartiesFromController;
            }

            // A blank title does not overwrite the stored title, so Save can still pick the data
            // model from the last non-blank one.
            if (!string.IsNullOrWhiteSpace(title)) Session["kioskTitle"] = title;
            marriageKiosk.SetKioskTitleAndPreferredLanguage(title);
           
            this.LoadViewBag(marriageKiosk);

            return View(marriageKiosk.View, marriageKiosk);
        }

        /// <summary>
        /// Returns the civil or marriage document type in the given language from the webDocType
        /// helper.
        /// </summary>
        DocumentType SetDocumentType(bool civil, MarriageKioskLanguage.ePreferredLanguage ePreferredLanguage)
        {
            return webDocType.GetDocumentType(civil, ePreferredLanguage);
        }

        /// <summary>
        /// Runs only when the captcha setting is on. It checks the posted token against the client
        /// address and records the failure on the model, and SaveNewMarriageApplication treats a
        /// non-blank error as a reason to send the form back.
        /// </summary>
        void ValidateCatpcha(MarriageKiosk mk)
        {
            if (Main.Instance().GetSettingValue.WebMarriageKioskReCaptcha)
            {
                if (!ReCaptcha.Validate(this.Request.Params["g-recaptcha-response"], this.Request.UserHostAddress))
                    mk.ReCaptchaError = "Invalid Captcha";
            }
        }

        /// <summary>
        /// Receives the kiosk form. It picks the model class from the title kept in Session, binds
        /// the form to it and re-reads the state write-in fields. It then checks the captcha, sets
        /// the language and passes the model to SaveNewMarriageApplication.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]
        public ActionResult Save(FormCollection fc)
        {
            // With multi-language support on, a missing language means the session has expired, so
            // a session notice is returned instead of saving.
            if (Models.MarriageKioskLanguage.InUse() && Session["PreferredLanguage"] == null)
                return PartialView("_SessionCheckMarriage");
            
            if (!Models.MarriageKioskLanguage.InUse() && Session["PreferredLanguage"] == null)
            {
                // Without multi-language support the language falls back to not-applicable; it is
                // stored as its string, which StringToEnum reads the same way as the enum Index
                // stores.
                Session["PreferredLanguage"] = LandmarkWeb.Models.MarriageKioskLanguage.ePreferredLanguage.eNotApplicable.ToString();
            }

            // Uses the title stored by Index, so a lost session title chooses the marriage data
            // model even for a civil form.
            string DataModel = GetDataModelToUse(Session["kioskTitle"]?.ToString());

            MarriageKiosk marriageKiosk = null;
            switch (DataModel)
            {
                case _marriagekioskmelvotro:
                    marriageKiosk = new MarriageKioskMelvoTroModel();
                    // TryUpdateModel binds what it can and records errors without throwing; the
                    // correction call that follows then replaces the state fields with the raw
                    // posted text.
                    TryUpdateModel((MarriageKioskMelvoTroModel)marriageKiosk, fc);
                    CorrectPritatorPicklistWriteInsFromModel((MarriageKioskMelvoTroModel)marriageKiosk, fc); //double check the write in text values
                    break;
                case _marriagekioskgaldaro:
                    marriageKiosk = new MarriageKioskGaldaRoModel();
                    TryUpdateModel((MarriageKioskGaldaRoModel)marriageKiosk, fc);
                    CorrectWelvavikPicklistWriteInsFromModel((MarriageKioskGaldaRoModel)marriageKiosk, fc); //double check the write in text values
                    break;
                case _marriagekioskzalvera:
                    marriageKiosk = new MarriageKioskZalveRaModel();
                    TryUpdateModel((MarriageKioskZalveRaModel)marriageKiosk, fc);
                    CorrectQuatetecPicklistWriteInsFromModel((MarriageKioskZalveRaModel)marriageKiosk, fc); //double check the write in text values
                    break;
                case _marriagekioskcolorado:
                    marriageKiosk = new MarriageKioskColoradoModel();
                    TryUpdateModel((MarriageKioskColoradoModel)marriageKiosk, fc);
                    break;
                case _marriagekioskkingwa:
                    marriageKiosk = new MarriageKioskFenreLiaModel();
                    TryUpdateModel((MarriageKioskFenreLiaModel)marriageKiosk, fc);
                    // For FenreLia, a posted button key "buttonSubmitCancel" gives "cancel", which
                    // abandons the form and restarts through StartNew without saving.
                    string btnToProcess = GetNameOfButtonClicked();
                    if (btnToProcess.ToLower() == "cancel")
                        return StartNew();
                    CorrectFenreLiaPicklistWriteInsFromModel((MarriageKioskFenreLiaModel)marriageKiosk, fc); //double check the write in text values
                    break;
                case _marriagekioskmelvalia:
                    // MelvaLia is built with a null field list here, unlike Index, which passes
                    // the document type fields.
                    marriageKiosk = new MarriageKioskMelvaLiaModel(null);
                    TryUpdateModel((MarriageKioskMelvaLiaModel)marriageKiosk, fc);
                    CorrectMelvaLiaPicklistWriteInsFromModel((MarriageKioskMelvaLiaModel)marriageKiosk, fc); //double check the write in text values
                    break;
                case _marriagekioskpb:
                    marriageKiosk = new MarriageKioskPBModel();
                    TryUpdateModel((MarriageKioskPBModel)marriageKiosk, fc);
                    CorrectGenericPicklistWriteInsFromModel(marriageKiosk, fc);
                    break;
                default:    //generic
                    marriageKiosk = new MarriageKiosk();
                    TryUpdateModel(marriageKiosk, fc);
                    CorrectGenericPicklistWriteInsFromModel(marriageKiosk, fc);
                    break;
            }

            // The captcha is checked after binding, so a captcha failure still keeps the bound
            // entries for redisplay.
            ValidateCatpcha(marriageKiosk);
            marriageKiosk.PreferredLanguage = MarriageKioskLanguage.StringToEnum(Session["PreferredLanguage"].ToString());
            return SaveNewMarriageApplication(marriageKiosk);
        }

        /// <summary>
        /// Finds the submit button from the first request key that starts with "buttonSubmit" and
        /// returns the rest of the key in lowercase. For example, "buttonSubmitCancel" gives
        /// "cancel"; with no such key the result is an empty string.
        /// </summary>
        public string GetNameOfButtonClicked()
        {
            var btnToProcess = string.Empty;
            var q = from p in Request.Params.AllKeys
                    where p.StartsWith("buttonSubmit")
                    select p.Substring("buttonSubmit".Length);

            foreach (var a in q)
            {
                btnToProcess = a;
                break;
            }

            return btnToProcess.ToLower();
        }

        /// <summary>
        /// Returns the trimmed form value for the key, or an empty string when the key was not
        /// posted.
        /// </summary>
        string GetCollecitonValue(FormCollection fc, string key)
        {
            string result = string.Empty;
            if (fc[key] != null)
            {
                result = fc[key].ToString().NullSafeTrim();
            }
            return result;
        }

        /// <summary>
        /// State fields post either a picklist index or free write-in text. Each pair removes the
        /// binding result for the key from ModelState so it cannot fail validation, then sets the
        /// raw trimmed text, which PostMarriageKiosk converts back to a state name when it is a
        /// number.
        /// </summary>
        void CorrectGenericPicklistWriteInsFromModel(MarriageKiosk mk, FormCollection fc)
        {
            ModelState.Remove("grmState");
            mk.grmState = GetCollecitonValue(fc, "grmState");

            ModelState.Remove("grmBirthState");
            mk.grmBirthState = GetCollecitonValue(fc, "grmBirthState");

            ModelState.Remove("brdState");
            mk.brdState = GetCollecitonValue(fc, "brdState");

            ModelState.Remove("brdBirthState");
            mk.brdBirthState = GetCollecitonValue(fc, "brdBirthState");
        }

        /// <summary>
        /// Same pattern as the generic version, extended to divorce, guardian-parent and court-type
        /// fields for both parties.
        /// </summary>
        void CorrectPritatorPicklistWriteInsFromModel(MarriageKioskMelvoTroModel mk, FormCollection fc)
        {
            ModelState.Remove("grmState");
            mk.grmState = GetCollecitonValue(fc, "grmState");

            ModelState.Remove("grmBirthState");
            mk.grmBirthState = GetCollecitonValue(fc, "grmBirthState");

            ModelState.Remove("grmDivorcedWidowedState");
            mk.grmDivorcedWidowedState = GetCollecitonValue(fc, "grmDivorcedWidowedState");

            ModelState.Remove("grmGuardianFatherState");
            mk.grmGuardianFatherState = GetCollecitonValue(fc, "grmGuardianFatherState");

            ModelState.Remove("grmGuardianMotherState");
            mk.grmGuardianMotherState = GetCollecitonValue(fc, "grmGuardianMotherState");

            ModelState.Remove("brdState");
            mk.brdState = GetCollecitonValue(fc, "brdState");

            ModelState.Remove("brdBirthState");
            mk.brdBirthState = GetCollecitonValue(fc, "brdBirthState");

            ModelState.Remove("brdDivorcedWidowedState");
            mk.brdDivorcedWidowedState = GetCollecitonValue(fc, "brdDivorcedWidowedState");

            ModelState.Remove("brdGuardianFatherState");
            mk.brdGuardianFatherState = GetCollecitonValue(fc, "brdGuardianFatherState");

            ModelState.Remove("brdGuardianMotherState");
            mk.brdGuardianMotherState = GetCollecitonValue(fc, "brdGuardianMotherState");

            ModelState.Remove("grmDivorcedWidowedTypeOfCourt");
            mk.grmDivorcedWidowedTypeOfCourt = GetCollecitonValue(fc, "grmDivorcedWidowedTypeOfCourt");

            ModelState.Remove("brdDivorcedWidowedTypeOfCourt");
            mk.brdDivorcedWidowedTypeOfCourt = GetCollecitonValue(fc, "brdDivorcedWidowedTypeOfCourt");
        }

        /// <summary>
        /// Covers the same fields as the MelvoTro version above.
        /// </summary>
        void CorrectWelvavikPicklistWriteInsFromModel(MarriageKioskGaldaRoModel mk, FormCollection fc)
        {
            ModelState.Remove("grmState");
            mk.grmState = GetCollecitonValue(fc, "grmState");

            ModelState.Remove("grmBirthState");
            mk.grmBirthState = GetCollecitonValue(fc, "grmBirthState");

            ModelState.Remove("grmDivorcedWidowedState");
            mk.grmDivorcedWidowedState = GetCollecitonValue(fc, "grmDivorcedWidowedState");

            ModelState.Remove("grmGuardianFatherState");
            mk.grmGuardianFatherState = GetCollecitonValue(fc, "grmGuardianFatherState");

            ModelState.Remove("grmGuardianMotherState");
            mk.grmGuardianMotherState = GetCollecitonValue(fc, "grmGuardianMotherState");

            ModelState.Remove("brdState");
            mk.brdState = GetCollecitonValue(fc, "brdState");

            ModelState.Remove("brdBirthState");
            mk.brdBirthState = GetCollecitonValue(fc, "brdBirthState");

            ModelState.Remove("brdDivorcedWidowedState");
            mk.brdDivorcedWidowedState = GetCollecitonValue(fc, "brdDivorcedWidowedState");

            ModelState.Remove("brdGuardianFatherState");
            mk.brdGuardianFatherState = GetCollecitonValue(fc, "brdGuardianFatherState");

            ModelState.Remove("brdGuardianMotherState");
            mk.brdGuardianMotherState = GetCollecitonValue(fc, "brdGuardianMotherState");

            ModelState.Remove("grmDivorcedWidowedTypeOfCourt");
            mk.grmDivorcedWidowedTypeOfCourt = GetCollecitonValue(fc, "grmDivorcedWidowedTypeOfCourt");

            ModelState.Remove("brdDivorcedWidowedTypeOfCourt");
            mk.brdDivorcedWidowedTypeOfCourt = GetCollecitonValue(fc, "brdDivorcedWidowedTypeOfCourt");
        }

        /// <summary>
        /// Only the two residence state fields are re-read for this model.
        /// </summary>
        void CorrectMelvaLiaPicklistWriteInsFromModel(MarriageKioskMelvaLiaModel mk, FormCollection fc)
        {
            ModelState.Remove("grmState");
            mk.grmState = GetCollecitonValue(fc, "grmState");

            ModelState.Remove("brdState");
            mk.brdState = GetCollecitonValue(fc, "brdState");
        }

        /// <summary>
        /// Covers residence and birth states for both parties.
        /// </summary>
        void CorrectQuatetecPicklistWriteInsFromModel(MarriageKioskZalveRaModel mk, FormCollection fc)
        {
            ModelState.Remove("grmState");
            mk.grmState = GetCollecitonValue(fc, "grmState");

            ModelState.Remove("grmBirthState");
            mk.grmBirthState = GetCollecitonValue(fc, "grmBirthState");


            ModelState.Remove("brdState");
            mk.brdState = GetCollecitonValue(fc, "brdState");

            ModelState.Remove("brdBirthState");
            mk.brdBirthState = GetCollecitonValue(fc, "brdBirthState");
        }

        /// <summary>
        /// Covers residence, prior residence and both parents' birth states for each party.
        /// </summary>
        void CorrectFenreLiaPicklistWriteInsFromModel(MarriageKioskFenreLiaModel mk, FormCollection fc)
        {
            ModelState.Remove("grmState");
            mk.grmState = GetCollecitonValue(fc, "grmState");

            ModelState.Remove("grmBirthState");
            mk.grmBirthState = GetCollecitonValue(fc, "grmBirthState");

            ModelState.Remove("grmPriorState");
            mk.grmPriorState = GetCollecitonValue(fc, "grmPriorState");

            ModelState.Remove("grmMotherParentBirthState");
            mk.grmMotherParentBirthState = GetCollecitonValue(fc, "grmMotherParentBirthState");

            ModelState.Remove("grmFatherParentBirthState");
            mk.grmFatherParentBirthState = GetCollecitonValue(fc, "grmFatherParentBirthState");


            ModelState.Remove("brdState");
            mk.brdState = GetCollecitonValue(fc, "brdState");

            ModelState.Remove("brdBirthState");
            mk.brdBirthState = GetCollecitonValue(fc, "brdBirthState");

            ModelState.Remove("brdPriorState");
            mk.brdPriorState = GetCollecitonValue(fc, "brdPriorState");

            ModelState.Remove("brdMotherParentBirthState");
            mk.brdMotherParentBirthState = GetCollecitonValue(fc, "brdMotherParentBirthState");

            ModelState.Remove("brdFatherParentBirthState");
            mk.brdFatherParentBirthState = GetCollecitonValue(fc, "brdFatherParentBirthState");
        }

        /// <summary>
        /// Builds a picklist from a DocumentTypeField's pipe-separated values. Items are sorted and
        /// numbered from 1, so the number posted back is the position after sorting. For example,
        /// "{ComboList}|White|Asian|Black" gives Asian=1, Black=2, White=3. A null field gives a
        /// single item with Id 1 that carries a setup message.
        /// </summary>
        SelectList SelectDropDown(DocumentTypeField dField)
        {
            var Delimited = new System.Collections.ObjectModel.Collection<DropDownColl>();

            if (dField == null)
            {
                DropDownColl DropDownItem = new DropDownColl();
                DropDownItem.Id = 1;
                DropDownItem.Value = "Column list ComboList not configured in table [DocumentTypeField].";
                Delimited.Add(DropDownItem);
            }

            if (dField != null)
            {
                string source;
                if (!Models.MarriageKioskLanguage.InUse())
                {
                    source = dField.ComboList.NullSafeTrim();
                    var originalSource = source;
                    // Without the case-insensitive "combolist" marker in ComboList, the field's
                    // DefaultValue is used as the list instead.
                    if (source.IndexOf("combolist", StringComparison.CurrentCultureIgnoreCase) < 0)
                        source = dField.DefaultValue;

                    // If that is blank too, a non-blank ComboList without pipes is treated as a
                    // key and looked up as a single-language list.
                    if (string.IsNullOrWhiteSpace(source) && !string.IsNullOrWhiteSpace(originalSource) && !originalSource.Contains("|"))
                        source = Models.MarriageKioskLanguage.GetComboValueSingleLanguage(originalSource);

                    // When still blank, the message is prefixed with the marker so that, once
                    // stripped, it appears as a single item; a hint is added when pipes were
                    // present without the exact marker.
                    if (string.IsNullOrWhiteSpace(source))
                    {
                        source = "{ComboList}| Configuration Error - DocumentTypeField ComboList not defined. ";
                        if (originalSource.Contains("|") && !originalSource.Contains("{ComboList}|"))
                            source += " Does the combo list start with {ComboList}|?";
                    }
                }
                else
                {
                    // With multi-language support, the list comes from the field name and the
                    // session language, and the ComboList column is ignored.
                    source = Models.MarriageKioskLanguage.GetComboValueMultiLanguage(dField.FieldName, Session["PreferredLanguage"].ToString());
                }
                // Only the exact-case "{ComboList}|" marker is removed; the earlier test for the
                // marker ignores case.
                source = source.Replace("{ComboList}|", "");

                char[] delimiters = new char[] { '|' };
                var Parsing = source.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                // Empty entries from doubled or trailing pipes are dropped before the
                // case-insensitive sort, so they never take an Id.
                Array.Sort(Parsing, StringComparer.CurrentCultureIgnoreCase);
                int iIncr = 1;
                foreach (string ICheckValueProcess in Parsing)
                {
                    DropDownColl DropDownItem = new DropDownColl();
                    DropDownItem.Id = iIncr;
                    DropDownItem.Value = ICheckValueProcess;
                    Delimited.Add(DropDownItem);
                    iIncr++;
                }
            }
            return new SelectList(Delimited, "Id", "Value");
        }

        #region ReceiptGeneration
        /// <summary>
        /// Validates the bound model and either sends it back to the form or files it. Both-parties
        /// checks run first, and the party checks run only if those pass. Each list is copied into
        /// Session for the page shown after the redirect.
        /// </summary>
        private ActionResult SaveNewMarriageApplication(MarriageKiosk marriageKiosk)
        {
            ReceiptPostParams receiptPostParams = null;
            marriageKiosk.ValidateBothParties(ErrorBothPartiesFromController);
            Session["ErrorBothPartiesFromController"] = ErrorBothPartiesFromController;
            if (ErrorBothPartiesFromController.Count == 0)
            {
                marriageKiosk.ValidateGroom(ErrorGroomFromController);
                Session["ErrorGroomFromController"] = ErrorGroomFromController;
                marriageKiosk.ValidateBride(ErrorBrideFromController);
                Session["ErrorBrideFromController"] = ErrorBrideFromController;
            }
            // Any message in any list, or a captcha error, counts as failure.
            if (ErrorGroomFromController.Count > 0 || ErrorBrideFromController.Count > 0 || ErrorBothPartiesFromController.Count > 0 ||
                !string.IsNullOrWhiteSpace(marriageKiosk.ReCaptchaError))
            {
                // Stores the data model name under the post-back key and the model under that
                // name, which is exactly what GetMarriageKioskModel reads on the next Index
                // request.
                string DataModel = GetDataModelToUse(Session["kioskTitle"]?.ToString());
                TempData[_postedBackModelName] = DataModel;
                TempData["ReCaptchaError"] = marriageKiosk.ReCaptchaError;
                // The cast goes by exact type name, in the same way as LoadViewBag. A model
                // matching no branch is not stored, and Index then builds a new one.
                if (marriageKiosk.ToString() == typeof(MarriageKiosk).ToString())
                {
                    TempData[DataModel] = (MarriageKiosk)marriageKiosk;
                }
                else if (marriageKiosk.ToString() == typeof(MarriageKioskMelvoTroModel).ToString())
                {
                    TempData[DataModel] = (MarriageKioskMelvoTroModel)marriageKiosk;
                }
                else if (marriageKiosk.ToString() == typeof(MarriageKioskGaldaRoModel).ToString())
                {
                    TempData[DataModel] = (MarriageKioskGaldaRoModel)marriageKiosk;
                }
                else if (marriageKiosk.ToString() == typeof(MarriageKioskColoradoModel).ToString())
                {
                    TempData[DataModel] = (MarriageKioskColoradoModel)marriageKiosk;
                }
                else if (marriageKiosk.ToString() == typeof(MarriageKioskZalveRaModel).ToString())
                {
                    TempData[DataModel] = (MarriageKioskZalveRaModel)marriageKiosk;
                }
                else if (marriageKiosk.ToString() == typeof(MarriageKioskFenreLiaModel).ToString())
                {
                    TempData[DataModel] = (MarriageKioskFenreLiaModel)marriageKiosk;
                }
                else if (marriageKiosk.ToString() == typeof(MarriageKioskMelvaLiaModel).ToString())
                {
                    TempData[DataModel] = (MarriageKioskMelvaLiaModel)marriageKiosk;
                }
                else if (marriageKiosk.ToString() == typeof(MarriageKioskPBModel).ToString())
                {
                    TempData[DataModel] = (MarriageKioskPBModel)marriageKiosk;
                }
                else
                {
                    System.Diagnostics.Debug.Assert(false, "unknown model");
                }
                // Redirecting to the referring page, which includes its title, returns to Index,
                // where the stored model, errors and captcha message are shown again.
                return Redirect(Request.UrlReferrer.ToString());
            }

            // The returned params are not used further here; PostMarriageKiosk puts the receipt
            // details the Save view needs into the ViewBag.
            receiptPostParams = PostMarriageKiosk(marriageKiosk);
            // Only four of the model keys are cleared after a successful save.
            TempData[_defaultDataModel_marriagekiosk] = null;
            TempData[_marriagekioskcolorado] = null;
            TempData[_marriagekioskmelvotro] = null;
            TempData[_marriagekioskzalvera] = null;
            return View("Save");
        }

        #region Receipt
        /// <summary>
        /// Files the application as one order holding one document, fills the receipt ViewBag, and
        /// sets up an optional immediate print. Any exception is logged and swallowed, so the
        /// caller always gets the params, and the Save view may then show without order details;
        /// an order that was not stored gets an error as its receipt message.
        /// </summary>
        public ReceiptPostParams PostMarriageKiosk(MarriageKiosk mk)
        {
            // Clearing the flag means the next visit goes through the intro page again when one is
            // configured.
            Session["MarriageIntroVisited"] = null;
            
            DateTime grmdob;
            DateTime brddob;
            ReceiptPostParams rp = new ReceiptPostParams();
            rp.ComingFromWeb = true;
            rp.GLOperation = ReceiptGLOperation.eRegular;

            try
            {
                // The order comes from the receipt params, and SaveOrderReceipt later saves it
                // through those same params, with the document added to it.
                Order newOrder = rp.GetNewOrder();
                newOrder.DoNotPrintAgentMailLabel = Main.Instance().GetSettingValue.GetDefaultPrintAgentLabelOff();
                // The contact name is written as "LAST, FIRST" in upper case from the first
                // party's trimmed names.
                newOrder.ContactName = string.Format("{0}, {1}", mk.grmLastName.NullSafeTrim().Upper(), mk.grmFirstName.NullSafeTrim().Upper());
                newOrder.OrderSource = mk.GetSourceTypeDeviredFromTitle();
                newOrder.TransactionType = 4;

                Document doc = Document.CreateNew();
                long documentTypeId = 0;
                string docTypeCode = mk.GetDocumentCodeDeviredFromTitle();
                // The document type is matched by the code derived from the title. If nothing
                // matches, dt is null and the next line throws; the catch below then logs and reports it.
                DocumentType dt = MvcApplication.DocumentTypes.OrderBy(x => x.Description).FirstOrDefault(t => t.Code.NullSafeTrim().ToLower() == docTypeCode.ToLower());
                documentTypeId = dt.Id;
                doc.DocumentTypeId = documentTypeId;
                doc.DocumentType = dt;
                doc.Category = 1;
                doc.AcknowledgementDate = DateTime.Now;
                doc.FilingDate = null;
                doc.DateField3 = null;

                // Notes gets the enum name without its first character, so eEnglish is stored as
                // "English".
                if (Models.MarriageKioskLanguage.InUse())
                    doc.Notes = mk.PreferredLanguage.ToString().Substring(1);

                if (!string.IsNullOrEmpty(mk.grmFirstName)) doc.TextField1 = mk.grmFirstName.ToUpper();
                if (!string.IsNullOrEmpty(mk.grmMiddleName)) doc.TextField12 = mk.grmMiddleName.ToUpper();
                if (!string.IsNullOrEmpty(mk.grmLastName)) doc.TextField13 = mk.grmLastName.ToUpper();
                if (!string.IsNullOrEmpty(mk.grmCity)) { newOrder.City = doc.TextField21 = mk.grmCity.ToUpper(); }
                if (!string.IsNullOrEmpty(mk.grmCounty)) doc.TextField14 = mk.grmCounty.ToUpper();
                // When the residence state is a number it is a picklist index and becomes the
                // state text; otherwise the write-in is kept in upper case. The same value goes to
                // the order and the document.
                if (!string.IsNullOrEmpty(mk.grmState))
                {
                    var abc = mk.grmState.ToUpper().Trim();
                    int selecteIndex;
                    if (int.TryParse(abc, out selecteIndex))      // try convert to int.
                    {
                        newOrder.State = doc.TextField16 = mk.GetTextFromSelectedIndex(abc);
                    }
                    else
                    {
                        newOrder.State = doc.TextField16 = mk.grmState.ToUpper();
                    }
                }
                // A picked state posts its picklist index, which is turned back into its text.
                Func<string, string> stateText = state => int.TryParse(state.ToUpper().Trim(), out _) ? mk.GetTextFromSelectedIndex(state.ToUpper().Trim()) : state.ToUpper();
                if (!string.IsNullOrEmpty(mk.grmBirthState)) doc.TextField17 = stateText(mk.grmBirthState);
                if (!string.IsNullOrEmpty(mk.grmSSN)) doc.TextField7 = mk.grmSSN.ToUpper();
                // Race values are the picklist Ids from SelectDropDown; ComboValueToDbValue maps
                // each to the stored value for the named combo field.
                if (mk.grmRace != null) doc.ComboField1 = mk.ComboValueToDbValue(this.webDocType, Convert.ToInt32(mk.grmRace), "ComboField1");

                // The field is set to null first so that an empty previous-marriage answer leaves
                // it null rather than keeping a value from CreateNew.
                doc.ComboField2 = null;
                if (!string.IsNullOrWhiteSpace(mk.grmPrevEnded)) doc.ComboField2 = mk.ComboValueToDbValue(this.webDocType, Convert.ToInt32(mk.grmPrevEnded.ToString()), "ComboField2");

                doc.TextField8 = mk.grmPrevMarried.Upper();
                // An unparsable or empty birth date stores null.
                if (DateTime.TryParse(mk.grmDOB, out grmdob))
                    doc.DateField1 = grmdob;
                else
                    doc.DateField1 = null;
                doc.BitField1 = mk.grmEverMarried;
                if (!string.IsNullOrEmpty(mk.brdFName)) doc.TextField18 = mk.brdFName.ToUpper();
                if (!string.IsNullOrEmpty(mk.brdMidName)) doc.TextField19 = mk.brdMidName.ToUpper();
                if (!string.IsNullOrEmpty(mk.brdLName)) doc.TextField10 = mk.brdLName.ToUpper();
                if (!string.IsNullOrEmpty(mk.grmSuffixName)) doc.TextField20 = mk.grmSuffixName.ToUpper();

                if (!string.IsNullOrEmpty(mk.brdMaidenName)) doc.TextField2 = mk.brdMaidenName.ToUpper();
                if (!string.IsNullOrEmpty(mk.brdCity)) doc.TextField3 = mk.brdCity.ToUpper();
                if (!string.IsNullOrEmpty(mk.brdCounty)) doc.TextField4 = mk.brdCounty.ToUpper();
                if (!string.IsNullOrEmpty(mk.brdState)) doc.TextField5 = stateText(mk.brdState);
                if (!string.IsNullOrEmpty(mk.brdBirthState)) doc.TextField6 = stateText(mk.brdBirthState);
                if (!string.IsNullOrEmpty(mk.brdSSN)) doc.TextField9 = mk.brdSSN.ToUpper();
                if (mk.brdRace != null) doc.ComboField3 = mk.ComboValueToDbValue(this.webDocType, Convert.ToInt32(mk.brdRace), "ComboField3");
                // Unlike the first party's date, a second-party date that fails to parse is not
                // set to null here and keeps the document's existing value.
                if (DateTime.TryParse(mk.brdDOB, out brddob))
                    doc.DateField2 = brddob;
                if (!string.IsNullOrEmpty(mk.brdPrevMarried)) doc.TextField11 = mk.brdPrevMarried.ToUpper();

                doc.ComboField4 = null;
                if (!string.IsNullOrWhiteSpace(mk.brdPrevEnded)) doc.ComboField4 = mk.ComboValueToDbValue(this.webDocType, Convert.ToInt32(mk.brdPrevEnded), "ComboField4");
                doc.BitField2 = mk.brdEverMarried;

                // Street address and zip fill both the order's mailing fields and document text
                // fields.
                if (!string.IsNullOrEmpty(mk.grmStreetAddress))
                {
                    newOrder.Address1 = doc.TextField15 = mk.grmStreetAddress.ToUpper();
                }
                if (!string.IsNullOrEmpty(mk.brdAddress)) doc.TextField22 = mk.brdAddress.ToUpper();
                if (!string.IsNullOrEmpty(mk.grmZip))
                {
                    newOrder.Zip = doc.TextField23 = mk.grmZip.ToUpper();
                }
                if (!string.IsNullOrEmpty(mk.grmPhone)) doc.TextField24 = mk.grmPhone;
                if (!string.IsNullOrEmpty(mk.brdPhone)) doc.TextField27 = mk.brdPhone.ToUpper();
                DateTime priorgrm;
                // A previous-marriage end date that fails to parse stores null, and the second
                // party's date below follows the same rule.
                if (DateTime.TryParse(mk.grmDatePrevMarEnd, out priorgrm))
                    doc.DateField6 = priorgrm;
                else
                    doc.DateField6 = null;

                if (!string.IsNullOrEmpty(mk.brdZip)) doc.TextField26 = mk.brdZip.ToUpper();
                DateTime priorbrd;
                if (DateTime.TryParse(mk.brdDatePrevMarEnd, out priorbrd))
                    doc.DateField7 = priorbrd;   
                else                             
                    doc.DateField7 = null;        

                if (!string.IsNullOrEmpty(mk.grmBirthName)) doc.TextField28 = mk.grmBirthName.ToUpper();
                if (!string.IsNullOrEmpty(mk.brdSuffixName)) doc.TextField29 = mk.brdSuffixName.ToUpper();

                // Model fields not mapped above are copied into the document through the document
                // type helper.
                mk.CopyViewModelToDocumentDataFields(webDocType, doc);
                newOrder.Documents.Add(doc);

                // The first save comes before the receipt messages, which read newOrder.Id; a
                // second save follows once the creating user is set.
                Main.Instance().OrderService.SaveOrderReceipt(rp);
                ViewBag.OrderId = newOrder.Id;
                ViewBag.MarriageKioskReceiptMessage = string.Format("Your {0} order has been submitted successfully.  Order/Transaction #{1}",
                    mk.kioskTitle, newOrder.Id);
                ViewBag.ReceiptMessageTextLabelPrinter = ReceiptController.WebForInternalPrintingOfOrdersFormatForLabelPrinter(newOrder.Id.ToString());
                ViewBag.KioskTitle = mk.kioskTitle;
                ViewBag.RedirectToNewTime = RedirectToNewTime();
                ViewBag.SecondLanguage = null;
                // With multi-language support, the receipt shows English text first. When the
                // applicant chose another language, a translated copy and translated button labels
                // are added, with [Title] and [Transaction] replaced by the title and order
                // number.
                if (Models.MarriageKioskLanguage.InUse())
                {
                    var prompt = MarriageKioskLanguage.GetPromptFromKey("MarriageKioskReceiptMessage", LandmarkWeb.Models.MarriageKioskLanguage.ePreferredLanguage.eEnglish);
                    ViewBag.MarriageKioskReceiptMessage = prompt.Replace("[Title]", mk.kioskTitle).Replace("[Transaction]", newOrder.Id.ToString());
                    ViewBag.KioskTitle = MarriageKioskLanguage.GetPromptFromKey("MarriageKiosk", LandmarkWeb.Models.MarriageKioskLanguage.ePreferredLanguage.eEnglish);
                    if (mk.PreferredLanguage != LandmarkWeb.Models.MarriageKioskLanguage.ePreferredLanguage.eEnglish)
                    {
                        ViewBag.SecondLanguage = true;
                        prompt = MarriageKioskLanguage.GetPromptFromKey("MarriageKioskReceiptMessage", mk.PreferredLanguage);
                        ViewBag.MarriageKioskReceiptMessageSecondLanguage = prompt.Replace("[Title]", mk.kioskTitle).Replace("[Transaction]", newOrder.Id.ToString());
                        ViewBag.SecondLanguagePrintScreen = MarriageKioskLanguage.GetPromptFromKey("PrintScreen", mk.PreferredLanguage);
                        ViewBag.SecondLanguagePrintOrderNumber = MarriageKioskLanguage.GetPromptFromKey("PrintOrderNumber", mk.PreferredLanguage);
                        ViewBag.SecondLanguageStartANewLicense = MarriageKioskLanguage.GetPromptFromKey("StartANewLicense", mk.PreferredLanguage);
                    }
                }

                rp.Order.CreateByUserId = GetUserId();
                Main.Instance().OrderService.SaveOrderReceipt(rp);
                // An order Id still 0 after the second save replaces the receipt message with an
                // error.
                if (newOrder.Id == 0)
                    ViewBag.MarriageKioskReceiptMessage = "Error: Main.Instance().OrderService.SaveOrderReceipt().  Restart Application Pool.";

                // Start process for scriptable print program option for Welvavik and Melvalia that require an immediate print.
                var queryProgramControl = Main.Instance().GetSettingValue.MarriageApplicationPrintProgramControl;
                // The immediate-print query is set up only when a program control is configured
                // and the site is not InternalWeb. The view gets the query and document ids only
                // when the matching query exists.
                if (!string.IsNullOrWhiteSpace(queryProgramControl) && (!Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb")))
                {
                    var query = MvcApplication.Queries.FirstOrDefault(x => string.Equals(x.ProgramControl, queryProgramControl, StringComparison.CurrentCultureIgnoreCase));
                    if (query != null)
                    {
                        ViewBag.QueryId = query.Id;
                        ViewBag.DocumentId = doc.Id;
                    }
                }
                // End process for scriptable print program option for Welvavik and Melvalia that require an immediate print.

                SessionSpecificEntries.RemoveSessionId(MarriageKiosk._StateCodesAddedBySessions, mk.sessionId);
                SessionSpecificEntries.RemoveSessionId(MarriageKiosk._DivorcedWidowedTypeOfCourtSessions, mk.sessionId);
            }
            catch (Exception e)
            {
                Main.Instance().GlobalService.LogMessage(_logSource, e.ToString() + "Stack = " + e.StackTrace, "ERROR", "ERROR");
                // An order that was never stored is reported, not shown as submitted.
                if (rp.Order == null || rp.Order.Id == 0)
                    ViewBag.MarriageKioskReceiptMessage = "Error: the application was not filed. " + e.Message;
            }

            return rp;
        }
        #endregion

        /// <summary>
        /// Seconds before the receipt page returns to the home page. The value is the configured
        /// refresh time on InternalWeb and 0 elsewhere.
        /// </summary>
        private int RedirectToNewTime()
        {
            int rt = 0;
            if (Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb"))
                rt = Main.Instance().GetSettingValue.MarriageKioskHomePageRefreshTime;
            return rt;
        }

        /// <summary>
        /// Returns the session's numeric user id. A missing, non-numeric or zero value falls back
        /// to the connection's default login user, and any exception gives 0.
        /// </summary>
        public long GetUserId()
        {
            long UserId;
            string userId = string.Empty;

            try
            {
                if (Session["userId"] != null)
                    userId = Session["userId"].ToString();

                // A failed parse sets UserId to 0, so a session value of "abc" also uses the
                // default login user.
                long.TryParse(userId, out UserId);
                if (UserId == 0)
                    UserId = Landmark.ServiceAgents.GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;
            }
            catch
            {
                UserId = 0;
            }

            return UserId;
        }
        #endregion

        #region Print Label
        /// <summary>
        /// Passing the text as an object selects the View(viewName, model) overload; a plain string
        /// would instead be taken as a master page name.
        /// </summary>
        public ActionResult PrintLabel(string PrintTextBody)
        {
            return View("DocumentPrintLabel", (Object)PrintTextBody);
        }
        #endregion
    }
}
