/*
 * Builds the search page. It returns the logon view early when the user is restricted, then copies
 * site settings into ViewBag for the view and into Session for later requests. It reads one-shot
 * auto-search flags left in Session and clears them, sets the session agent, and runs the session
 * and disclaimer checks. Last, it configures the searches from the section, quick selection and
 * theme parameters.
 */
using System;
using System.Web.Mvc;
using LandmarkWeb.Models;

namespace LandmarkWeb.Controllers
{
    public partial class SearchController : _FenrizaBaseController
    {
        //
        // GET: /Search/

        [OutputCache(Duration=0, VaryByParam="None", NoStore=true)]
        public ActionResult Index(string section = "searchCriteriaName", string quickSearchSelection = "", string theme = ".blue")
        {
            // Returning here skips every Session write below, so a restricted user's session is
            // left unchanged.
            if (RestrictUserToLogonView()) return GoLogon();
            new CommonSearch().TimedOutTest();
            // True only when the setting is exactly 2; for example, 1 or 0 both give false.
            Session["ShowAllLegalFields"] = Main.Instance().GetSettingValue.WebShowAllLegalFieldsAvailableI == 2;
            // The chained assignment puts the same text in ViewBag and Session: the county name,
            // one space, then the customer type.
            ViewBag.CountyDisplayName = Session["CountyDisplayName"] = Main.Instance().GetSettingValue.GetCountyName() + " " + Main.Instance().GetSettingValue.CustomerType;
            ViewBag.ShowBasicLegalSearch = Main.Instance().GetSettingValue.ShowBasicLegalSearch;
            ViewBag.ShowDocLegal = Main.Instance().GetSettingValue.ShowDocLegalSearch();
            ViewBag.ShowMarriageSearch = Main.Instance().GetSettingValue.GetShowMarriageSearch();
            ViewBag.ShowTorrenSearch = Main.Instance().GetSettingValue.ShowTorrens;
            ViewBag.ShowParcelSearchSection = Main.Instance().GetSettingValue.ShowParcelSearchSection();
            ViewBag.CommaInNames = Main.Instance().GetSettingValue.GetCommaInNames();
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
            ViewBag.ECommerce = SetECommerce();
            
            // These go into Session rather than ViewBag, so they stay readable by later requests
            // in the same session.
            Session["ShowTownInSearch"] = Main.Instance().GetSettingValue.GetShowTownInSearch();
            Session["ShowLocationInSearch"] = Main.Instance().GetSettingValue.GetShowLocationInSearch();
            Session["ShowImageCountInSearch"] = Main.Instance().GetSettingValue.GetShowImageCountInSearch();

            ViewBag.Towns = Main.Instance().GetSettingValue.Towns();
            // This flag is one-shot: its value is copied to ViewBag and the Session entry is
            // nulled, so reloading the page does not repeat the auto search.
            if (Session["AutoSectionTownRangeSearch"] != null)
            {
                ViewBag.AutoSectionTownRangeSearch = Session["AutoSectionTownRangeSearch"].ToString();
                Session["AutoSectionTownRangeSearch"] = null;

                // Empty defaults mean the view always gets strings, even when the optional entries
                // below are absent.
                ViewBag.AutoSectionTownRangeSearchSection = string.Empty;
                ViewBag.AutoSectionTownRangeSearchTownship = string.Empty;
                ViewBag.AutoSectionTownRangeSearchRange = string.Empty;
                ViewBag.AutoSectionTownRangeSearchSubDivision = string.Empty;
                // Only the section key is tested, so township and range must be set whenever
                // section is, or ToString on a null entry throws.
                if (Session["AutoSectionTownRangeSearchSection"] != null)
                {
                    ViewBag.AutoSectionTownRangeSearchSection = Session["AutoSectionTownRangeSearchSection"].ToString();
                    ViewBag.AutoSectionTownRangeSearchTownship = Session["AutoSectionTownRangeSearchTownship"].ToString();
                    ViewBag.AutoSectionTownRangeSearchRange = Session["AutoSectionTownRangeSearchRange"].ToString();
                }
                if (Session["AutoSectionTownRangeSearchSubDivision"] != null)
                {
                    ViewBag.AutoSectionTownRangeSearchSubDivision = Session["AutoSectionTownRangeSearchSubDivision"].ToString();
                }
            }

            // Holds an empty string when there is no request and true when there is one, and the
            // entry is cleared so it fires once.
            ViewBag.AutoSectionGoToBookPageSearch = string.Empty;
            if (Session["AutoSectionGoToBookPageSearch"] != null)
            {
                Session["AutoSectionGoToBookPageSearch"] = null;
                ViewBag.AutoSectionGoToBookPageSearch = true;
            }

            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();

            ViewBag.WebAlphaSearchAutoTabSection = Main.Instance().GetSettingValue.WebAlphaSearchAutoTabSection;
            ViewBag.WebAlphaSearchAutoTabTownship = Main.Instance().GetSettingValue.WebAlphaSearchAutoTabTownship;
            ViewBag.WebAlphaSearchAutoTabRange = Main.Instance().GetSettingValue.WebAlphaSearchAutoTabRange;

            // With no logged-in agent, the application's default agent is used instead.
            Session["Agent"] = Session["agentloggedin"] == null ? MvcApplication.DefaultAgent : Session["agentloggedin"];
            SetGlobalApplicationVariables();

            new CommonSearch().CheckForSessionSettings();
            new CommonSearch().RedirectIfNotDisclaimerAccepted();
            // After the fallback above, this is null only when the default agent itself is null.
            if (Session["Agent"] == null)
            {
                HideSpecialFunctionalities();
            }
            // The defaults apply when the query omits them, for example section
            // "searchCriteriaName" and theme ".blue".
            SetupSearchesForSite(section, quickSearchSelection, theme);
            return View("Index");
        }
    }
}
