/*
 * Base MVC controller that holds the shared access checks, session flags and application-wide
 * display settings for the records-search site. An action calls Initialize to fill the ViewBag and
 * write per-request session values. Initialize then calls SetGlobalApplicationVariables, which
 * loads application-level values only while RefreshApplicationVariables is null (ResetCache clears
 * it) and runs SessionDefaults on every call. The caller's identity comes from three places: the
 * active web user held in the webUser field, an agentId in session, and a numeric userId in
 * session that falls back to the connection's default login user. The view, print, carousel and
 * e-commerce checks combine identity with settings and store their results in Session, sometimes
 * as bools and sometimes as lowercase strings. Many of these checks call IsEmployee, which has the
 * side effect of writing Session["ECommerce"].
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.Crypto;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    public class _FenrizaBaseController : Controller
    {
        /// <summary>
        /// Key names shared with derived controllers; each constant's value equals its own name.
        /// </summary>
        public const string cPurchaseMustBeCertified = "PurchaseMustBeCertified";
        public const string cPurchaseContainsUnCertifiedDocs = "PurchaseContainsUnCertifiedDocs";
        public const string cSendDocumentMethodEmailOrUSPS = "SendDocumentMethodEmailOrUSPS";
        /// <summary>
        /// Set only as a side effect of CheckForValidActiveWebUser. It can be null even when that
        /// check returns true, because an agent also passes, so code in this class tests it again
        /// before use.
        /// </summary>
        public WebUser webUser { get; set; }

        #region rights and permissions
        /// <summary>
        /// Re-reads the active web user on every call and overwrites webUser. If no web user is
        /// found, it falls back to the agent check, so a true result means either a web user or an
        /// agent is present.
        /// </summary>
        public bool CheckForValidActiveWebUser()
        {
            var retval = true;
            webUser = Main.Instance().ActiveWebUser;
            if (webUser == null)
            {
                retval = false;
            }
            if (!retval)
            {
                retval = CheckForValidActiveAgent();
            }
            return retval;
        }

        public bool IsEmployee()
        {
            var retval = false;
            // Employee status means a valid web user at SubscriberLevel 2. An agent with no web
            // user fails because webUser is null.
            if (CheckForValidActiveWebUser() && webUser != null && webUser.SubscriberLevel == 2)
            {
                retval = true;
                // Guards against running without a request context, where Session would be
                // unavailable. Whenever an employee is found, this write overrides any ECommerce
                // value that SetECommerce stored earlier.
                if (HttpContext != null && Session != null)
                {
                    Session["ECommerce"] = false; // ignore all of this e-commerce stuff (either for the county or opted by the user)
                }
            }
            return retval;
        }

        /// <summary>
        /// Requires SubscriberLevel 1 and a PaidToDate strictly later than the current local time.
        /// A paid-to date equal to now counts as expired.
        /// </summary>
        public bool IsAcitveSubscriber()
        {
            var retval = false;
            if (CheckForValidActiveWebUser() && webUser != null && webUser.SubscriberLevel == 1)
            {
                if (webUser.PaidToDate > DateTime.Now)
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// The steps run in a fixed order. IndexModelType must fill the sIndex fields before they
        /// are copied to the ViewBag. Session["CountyDisplayName"] must be written before
        /// SetGlobalApplicationVariables, which reads it with ToString.
        /// </summary>
        public void Initialize(string theme = ".blue")
        {
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();

            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
            // The model setting is a comma-separated list and is lowercased as a whole. Titles are
            // trimmed but keep their case, and neither list is trimmed per entry.
            var sIndexModelType = Main.Instance().GetSettingValue.AlphaIndexModel.NullSafeTrimToLower();
            string sIndexModelTitle = Main.Instance().GetSettingValue.AlphaIndexMenuTitle.NullSafeTrim();

            IndexModelType(sIndexModelType, sIndexModelTitle);
            ViewBag.ShowAlphaModelIndex = sIndexAlpha;
            ViewBag.ShowAlphaModelSearch = sIndexSearch;
            ViewBag.ShowAlphaModelSearchM2 = sIndexSearchM2;

            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();
            // Both SetECommerce here and ShowAddToCartButtons on the next line write
            // Session["ECommerce"]. The value left in session is the one from the last call.
            ViewBag.ECommerce = SetECommerce();
            ViewBag.ShowAddToCartButtons = ShowAddToCartButtons();

            // do not cache these values in session, they are settings that can be changed from one document to another, oppsite parent controller.
            Session["ShowTownInSearch"] = Main.Instance().GetSettingValue.GetShowTownInSearch();
            Session["ShowLocationInSearch"] = Main.Instance().GetSettingValue.GetShowLocationInSearch();
            Session["ShowImageCountInSearch"] = Main.Instance().GetSettingValue.GetShowImageCountInSearch();
            // One assignment fills both the ViewBag and the session with the county name and
            // customer type, joined by a space.
            ViewBag.CountyDisplayName = Session["CountyDisplayName"] =
                Main.Instance().GetSettingValue.GetCountyName() + " " + Main.Instance().GetSettingValue.CustomerType;
            Session["navigationType"] = "instrument";
            Session["Theme"] = theme;
            DocumentGroupModel tDocumentGroupModel = new DocumentGroupModel();
            ViewBag.QuickSearchDocGroups = tDocumentGroupModel.LoadQuickSearchQuestions();

            ViewBag.Theme = theme;
            ViewBag.Title = "Landmark Web Official Records Search";
            ViewBag.Version = MvcApplication.GetWebSiteVersion();
            SetGlobalApplicationVariables();
            // Reset on every Initialize, so a permission granted earlier in the session does not
            // carry into the next page.
            Session["AllowAnonymousShoppingCartPrintAfterPurchase"] = false;
        }

        /// <summary>
        /// Returns true only when the e-commerce setting is on, the cart is shown, a userName is in
        /// session, the caller is not an employee, and the active connection does not hide the
        /// cart. The result is stored in Session["ECommerce"] even when it is false.
        /// </summary>
        public bool SetECommerce()
        {
            var retval = false;
            if (Main.Instance().GetSettingValue.GetECommerce())
            {
                retval = Main.Instance().ShowCart && Session["userName"] != null;
                if (retval)
                {
                    // Employees do not use this fancy e-commerce stuff - they are exclusively using the regular document search system
                    if (IsEmployee())
                    {
                        retval = false;
                    }
                }
                if (retval)
                {
                    // Connection string says not to use the shopping cart
                    if (Main.Instance().ServiceAgentActiveConnection.HideShoppingCart)
                    {
                        retval = false;
                    }
                }
            }
            Session["ECommerce"] = retval;
            return retval;
        }

        public bool IsAcitveSubscriberBasedOnQuantities()
        {
            // When subscriptions are not quantity-based, this returns false at once, even for a
            // paid subscriber.
            if (!Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
            {
                return false;
            }
            var retval = IsAcitveSubscriber();
            // webUser cannot be null here, because IsAcitveSubscriber only returns true after
            // checking it. A bank balance of 0 or below turns an active subscriber into false.
            if (retval && webUser.SubscriptionBank < 1)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Follows MasterAccountId one step only. If the master itself has a master, that link is
        /// not followed. A missing user or a null/zero master id returns the user that was looked
        /// up.
        /// </summary>
        public virtual WebUser GetMasterAccount(long WebUserId)
        {
            var retval = Main<WebUser>.GetById(WebUserId);
            if (retval != null && retval.MasterAccountId != null && retval.MasterAccountId > 0)
            {
                retval = Main<WebUser>.GetById(Convert.ToInt32(retval.MasterAccountId));
            }
            return retval;
        }

        public bool IsUnlimittedSubscriber()
        {
            var retval = false;
            // Only these two exact bank values count as unlimited. Any other balance, however
            // large, is treated as limited.
            if (IsAcitveSubscriberBasedOnQuantities() &&
                (webUser.SubscriptionBank == 999999 || webUser.SubscriptionBank == 888888))
            {
                retval = true;
            }
            return retval;
        }

        public bool CheckForValidActiveAgent()
        {
            // The HttpContext test avoids touching Session outside a request. The agentId must be
            // non-empty and, after trimming, not "0". For example, " 0 " fails, but a non-numeric
            // value passes here and is only parsed by CheckForValidActiveAgentCanErecord.
            bool retval = ((HttpContext != null) && Session?["agentId"] != null
                && !string.IsNullOrEmpty(Session["agentId"].ToString()) && Session["agentId"].ToString().NullSafeTrim() != "0");
            return retval;
        }

        public bool CheckForValidActiveAgentCanErecord()
        {
            long agentId;
            bool retval = false;

            if (CheckForValidActiveAgent())
            {
                // Needs a numeric agentId above zero and a matching entry in the cached Agents
                // list. An id with no matching agent yields false through the null-coalescing
                // default.
                if (Int64.TryParse(Session["agentId"].ToString(), out agentId) &&
                            agentId > 0)
                {
                    retval = MvcApplication.Agents.Find(x => x.Id == agentId)?.AllowERecordSubmission ?? false;
                }
            }
            return retval;
        }

        /// <summary>
        /// A property that re-reads Session and the connection on every access. A missing,
        /// unparsable or zero userId falls back to the connection's DefaultLoginUserID. Any
        /// exception, including one from that lookup, yields 0, so 0 means no id could be found at
        /// all.
        /// </summary>
        public long GetUserId
        {
            get
            {
                long retval = 0;
                string sId = string.Empty;
                try
                {
                    if (Session["userId"]!=null)
                    {
                        sId = Session["userId"].ToString();
                    }
                    // TryParse leaves retval at 0 on failure, which sends control to the
                    // default-login fallback.
                    long.TryParse(sId, out retval);
                    if (retval == 0)
                    {
                        retval = Landmark.ServiceAgents.GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;
                    }
                }
                catch (Exception)
                {
                    retval = 0;
                }
                return retval;
            }
        }

        /// <summary>
        /// Loads the web user lazily, only when webUser is still null. Returns 0 when there is no
        /// web user, including when the caller is signed in only as an agent.
        /// </summary>
        public long GetWebUserId
        {
            get
            {
                long retval = 0;
                if (webUser == null)
                {
                    CheckForValidActiveWebUser();
                }
                if (webUser != null)
                {
                    retval = webUser.Id;
                }
                return retval;
            }
        }

        public ActionResult GoHome()
        {
            return RedirectToAction("Index", "Home");
        }
        public ActionResult GoLogon()
        {
            return RedirectToAction("LogOn", "Account");
        }

        /// <summary>
        /// Returns true when the visitor must be sent to the logon page. This applies only when the
        /// location-specific require-logon setting and the show-web-logon setting are both on. A
        /// web user, an agent, or a session user id other than the default login id lifts the
        /// restriction.
        /// </summary>
        public bool RestrictUserToLogonView()
        {
            var retval = false;

            bool? bMainMenuOption = null;
            // Enum.Parse is case-sensitive here and throws ArgumentException if the configured
            // location is not an ImageRequestLocation member name.
            ImageRequestLocation tDefaultLocation = (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation);
            if (tDefaultLocation == ImageRequestLocation.InternalWeb)
            {
                bMainMenuOption = Main.Instance().GetSettingValue.GetRequireWebLogonInternalWeb();
            }
            else
            {
                bMainMenuOption = Main.Instance().GetSettingValue.GetRequireWebLogon();
            }

            if (bMainMenuOption == true && Main.Instance().GetSettingValue.GetShowWebLogon())
            {
                retval = true;
                if (this.CheckForValidActiveWebUser())
                {
                    retval = false;
                }
                else if (this.CheckForValidActiveAgent())
                {
                    retval = false;
                }
                else if ((GetUserId > 0 && (GetUserId != Landmark.ServiceAgents.GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID)))
                {
                    // this person has logged in with a user id other than the default login user id,
                    // so the logon view restriction does not apply.
                    retval = false;
                }
                
            }
            return retval;
        }

        public string UrlAccountInfo()
        {
            return "~/Account/AccountInfo";
        }


        /// <summary>
        /// Read-once accessor. It returns the stored address and clears it, or returns an empty
        /// string when none is stored.
        /// </summary>
        public string RedirectToTempDataIfDefined()
        {
            string retval = string.Empty;

            if (TempData["redirectToAddress"] != null)
            {
                retval = (TempData["redirectToAddress"]).ToString();
                TempData["redirectToAddress"] = null; // reset this value so that it does not get redirected to the wrong place at a later time. Clear as soon as the value is used.
            }

            return retval;

        }
        #endregion rights and permissions


        public string GetNameOfButtonClicked()
        {
            string retval = string.Empty;
            // Request.Params merges query string, form, cookies and server variables. A key such
            // as "buttonSubmitSearch" yields "Search", which is returned as "search".
            var enu = from p in Request.Params.AllKeys
                      where p.StartsWith("buttonSubmit")
                      select p.Substring("buttonSubmit".Length);

            // Only the first matching key in AllKeys order is used. When nothing matches, the
            // result is an empty string.
            foreach (var s in enu)
            {
                retval = s;
                break;
            }
            return retval.ToLower();
        }

        protected void SetGlobalApplicationVariables()
        {
            if (this.HttpContext != null)
            {
                // The application values are loaded once and stay until ResetCache nulls this key.
                // Lock keeps other requests from writing application state while the block runs.
                if (this.HttpContext.Application["RefreshApplicationVariables"] == null)
                {
                    this.HttpContext.Application.Lock();
                    this.HttpContext.Application["RefreshApplicationVariables"] = Main.Instance().GetSettingValue.GetRefreshApplicationVariables();
                    // Throws if Session["CountyDisplayName"] is null, so callers must set it
                    // first, as Initialize does before calling this method.
                    this.HttpContext.Application["LegalDisclaimer"] = Main.Instance().GetSettingValue.GetLegalDisclaimer().Replace("__CountyDisplayName__", this.Session["CountyDisplayName"].ToString());
                    this.HttpContext.Application["ImportantInformation"] = Main.Instance().GetSettingValue.GetImportantInformation();
                    this.HttpContext.Application["ShowParcelSearch"] = Main.Instance().GetSettingValue.GetShowParcelSearch();
                    this.HttpContext.Application["ShowParcelSearchSection"] = Main.Instance().GetSettingValue.ShowParcelSearchSection();
                    this.HttpContext.Application["WebShowConsiderationSearch"] = Main.Instance().GetSettingValue.WebShowConsiderationSearch();
                    this.HttpContext.Application["ShowCaseNumberSearch"] = Main.Instance().GetSettingValue.GetShowCaseNumberSearch();
                    this.HttpContext.Application["ShowRedactionDateOnWeb"] = Main.Instance().GetSettingValue.GetShowRedactionDateOnWeb();
                    this.HttpContext.Application["InstrumentNumberText"] = Main.Instance().GetSettingValue.GetWebInstrumentNumberText();
                    this.HttpContext.Application["InstrumentNumberLabel"] = Main.Instance().GetSettingValue.GetInstrumentNumberLabel();
                    this.HttpContext.Application["InstrumentNumberLabelLowerCase"] = Main.Instance().GetSettingValue.GetInstrumentNumberLabel().ToLower();
                    this.HttpContext.Application["InstrumentNumberLabelAbbreviation"] = Main.Instance().GetSettingValue.GetInstrumentNumberLabelAbbreviation();
                    // Resets disclaimer acceptance only for the session whose request triggered
                    // the reload. SessionDefaults below may set it back to "true".
                    this.Session["AcceptedDisclaimerOncePerSession"] = "false";
                    this.HttpContext.Application["ConsiderationLabel"] = Main.Instance().GetSettingValue.GetConsiderationLabel();
                    this.HttpContext.Application["ConsiderationLabelLowerCase"] = Main.Instance().GetSettingValue.GetConsiderationLabel().ToLower();

                    // The case-number search label is one of two fixed texts, stored with a
                    // lowercase copy for use inside sentences.
                    if (Main.Instance().GetSettingValue.ReLabelCaseNumberSearchExciseNumberSearch)
                    {
                        this.HttpContext.Application["CaseNumberLabel"] = "Excise Number Search";
                        this.HttpContext.Application["CaseNumberLabelLowerCase"] = "Excise Number Search".ToLower();
                    }
                    else
                    {
                        this.HttpContext.Application["CaseNumberLabel"] = "Case Number Search";
                        this.HttpContext.Application["CaseNumberLabelLowerCase"] = "Case Number Search".ToLower();
                    }
                    this.HttpContext.Application["DefaultWebMaxResults"] = Main.Instance().GetSettingValue.GetDefaultWebMaxResults();
                    this.HttpContext.Application["PartyType_Both"] = Main.Instance().GetSettingValue.GetPartyTypeText("Both");
                    this.HttpContext.Application["PartyType_DirectName"] = Main.Instance().GetSettingValue.GetPartyTypeText("Direct Name");
                    this.HttpContext.Application["PartyType_ReverseName"] = Main.Instance().GetSettingValue.GetPartyTypeText("Reverse Name");
                    this.HttpContext.Application["WebLabelPrintPreviewAll"] = Main.Instance().GetSettingValue.GetWebLabelPrintPreviewAll();
                    this.HttpContext.Application["WebLabelPrintPreviewSingle"] = Main.Instance().GetSettingValue.GetWebLabelPrintPreviewSingle();
                    this.HttpContext.Application["WebLabelDocumentPreview"] = Main.Instance().GetSettingValue.WebLabelDocumentPreview;

                    bool bAllowAnonymousShoppingCart = false;
                    // The anonymous shopping cart can only be enabled on the InternalWeb location.
                    // Elsewhere it stays false whatever the setting says, and unparsable text also
                    // leaves it false.
                    if (Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb"))
                        bool.TryParse(Main.Instance().GetAllowAnonymousShoppingCart, out bAllowAnonymousShoppingCart);
                    this.HttpContext.Application["AllowAnonymousShoppingCart"] = bAllowAnonymousShoppingCart;

                    bool bAllowAnonymousPrint = false;
                    // Unlike the cart flag, anonymous printing is read on every location. Text
                    // that does not parse as a bool leaves it false.
                    bool.TryParse(Main.Instance().GetAllowAnonymousPrint, out bAllowAnonymousPrint);
                    this.HttpContext.Application["AllowAnonymousPrint"] = bAllowAnonymousPrint;

                    this.HttpContext.Application["AllowAnonymousServiceRequest"] = Main.Instance().GetAllowAnonymousServiceRequest;
                    this.HttpContext.Application["UsingDeliveryQueues"] = Main.Instance().GetSettingValue.GetUsingDeliveryQueues();
                    this.HttpContext.Application["DefaultRequiredValueBackgroundColor"] = Main.Instance().GetSettingValue.GetDefaultRequiredValueBackgroundColor();

                    List<SelectListItem> enu = new List<SelectListItem>();
                    var bks = from m in MvcApplication.Books
                              orderby m.Description
                              select m;

                    // The shared book list starts with an "All" entry valued "-1" and preselected,
                    // followed by the cached books ordered by Description.
                    enu.Add(new SelectListItem()
                    {
                        Text = "All",
                        Value = "-1",
                        Selected = true
                    });
                    foreach (var bk in bks)
                    {
                        enu.Add(new SelectListItem()
                        {
                            Text = bk.Description,
                            Value = bk.Id.ToString(),
                            Selected = false
                        });
                    }
                    this.HttpContext.Application["BookTypes"] = enu;

                    string menuSetting = "";
                    // The stored text is an HTML attribute that pages insert to block the
                    // right-click menu. It is empty when the setting is off.
                    if (Main.Instance().GetSettingValue.WebHideRightClickMenu)
                    {
                        menuSetting = "oncontextmenu='return false;'";
                    }
                    this.HttpContext.Application["WebContextMenuSetting"] = menuSetting;
                    this.HttpContext.Application.UnLock();
                }
                // Runs on every call that has a request context, even when the application block
                // above was skipped.
                SessionDefaults();
            }
        }

        /// <summary>
        /// Applies per-session defaults in order: the print restriction, transfer-image visibility,
        /// the scroll-list default (set only once per session), the subscriber flag and the
        /// e-commerce flag.
        /// </summary>
        public void SessionDefaults()
        {
            SetRestrictPrintingUntilAfterPurchase();
            SetTransferImageVisibility();
            if (Session["DocumentScrollSelectListDefault"] == null)
            {
                Session["DocumentScrollSelectListDefault"] = Main.Instance().GetSettingValue.DocumentScrollSelectListDefault();

            }
            // Called for its side effect on Session["ECommerce"]. SetECommerce two lines later
            // writes that key again with the final result.
            this.IsEmployee();
            // Stored as the string "true" or "false", not as a bool.
            Session["IsAcitveSubscriber"] = IsAcitveSubscriber().ToString().ToLower();
            SetECommerce();

            // When the connection hides the legal disclaimer, the session is marked as having
            // accepted it. One key gets a string and the other a bool.
            if (Main.Instance().ServiceAgentActiveConnection.HideLegalDisclaimer)
            {
                Session["AcceptedDisclaimerOncePerSession"] = "true";
                Session["AcceptedDisclaimer"] = true;
                Session["CountyDisplayName"] = Main.Instance().GetSettingValue.GetCountyName() + " " + Main.Instance().GetSettingValue.CustomerType;
            }
        }

        public void SetTransferImageVisibility()
        {

            // GetUserId falls back to the default login id, so anonymous visitors are checked
            // against that user's MarksUpdate right. If the result is 0, any earlier
            // ShowTransImages value stays as it was.
            if (GetUserId > 0)
            {
                var hasRight = Main.Instance().RightService.DoesHavePermission(Landmark.Domain.MainModule.Entities.RightConstants.MarksUpdate.ToString(), GetUserId);
                Session["ShowTransImages"] = hasRight;
            }
        }

        /// <summary>
        /// The purchase restriction is computed only when the session key is missing or empty. The
        /// employee override and the carousel refresh at the end run on every call.
        /// </summary>
        public void SetRestrictPrintingUntilAfterPurchase()
        {
            if (Session == null)
            {
                return;
            }

            if (Session["RestrictPrintingUntilAfterPurchase"] == null || Session["RestrictPrintingUntilAfterPurchase"].ToString() == string.Empty)
            {
                bool bRestrictPrintingUntilAfterPurchase = false;
                // Written as false right away so the key exists before the final decision is
                // stored at the end of the block.
                Session["RestrictPrintingUntilAfterPurchase"] = bRestrictPrintingUntilAfterPurchase;
                if (Main.Instance().GetSettingValue.GetECommerce())
                {
                    // Web Settings - system does have Shopping Cart Functionality
                    bRestrictPrintingUntilAfterPurchase = Main.Instance().GetSettingValue.GetRestrictPrintingUntilAfterPurchase();

                    // Web User - User has shopping cart, look at their subscription level
                    var webUser = Main.Instance().ActiveWebUser;
                    if (webUser !=  null && webUser.ActiveSubscriptionLevel > 1)
                    {
                        // web user has a paid level of subscription - no need to restrict printing
                        bRestrictPrintingUntilAfterPurchase = false;
                    }

                    if (webUser == null)
                    {
                        // With no web user, a session user id holding both CanPrintMedia and
                        // CanViewDocuments lifts the restriction. Because of the GetUserId
                        // fallback, this can also be the default login user.
                        if (bRestrictPrintingUntilAfterPurchase && GetUserId > 0)
                        {

                            // Employee - not paying through the shopping cart
                            // Even though this user is getting tankced by the Web Settings, that will only 
                            // impact Web Users
                            var hasCanPrintMediaRight = Main.Instance().RightService.DoesHavePermission(Landmark.Domain.MainModule.Entities.RightConstants.CanPrintMedia.ToString(), GetUserId);
                            var hasCanViewDocumentsRight = Main.Instance().RightService.DoesHavePermission(Landmark.Domain.MainModule.Entities.RightConstants.CanViewDocuments.ToString(), GetUserId);
                            if (hasCanPrintMediaRight && hasCanViewDocumentsRight)
                            {
                                bRestrictPrintingUntilAfterPurchase = false;
                            }
                        }
                    }
                }

                bool showLinks = false;
                // The value comes from SetGlobalApplicationVariables. A missing or non-"true"
                // value leaves showLinks false.
                if (HttpContext.Application["AllowAnonymousPrint"] != null &&
                         HttpContext.Application["AllowAnonymousPrint"].ToString().NullSafeTrimToLower() == "true")
                    showLinks = true;
                if (!showLinks)
                {
                    // only override this if you have selected to show links connected to the shopping cart functionality.
                    if (HttpContext.Application["AllowAnonymousShoppingCart"] == null ||
                        HttpContext.Application["AllowAnonymousShoppingCart"].ToString().NullSafeTrimToLower() == "true")
                    {
                        bRestrictPrintingUntilAfterPurchase = true;
                    }
                }

                // Refreshes the carousel, view and print session flags once, during the first
                // evaluation in the session.
                EnableCarouselButtons(); // if the carousel needs to be enabled, it should be done here with the restriction check inside of the function, once per session!

                if (!bRestrictPrintingUntilAfterPurchase)
                {
                    // Shopping cart system says not to restrict printing until someone logs on. 
                    // The external web site will restrict printing until someone logs on.
                    bool bRestrictWebBrowsing = false;
                    // On any location other than InternalWeb, the browse-to-page-1 setting
                    // restricts printing until someone is signed in.
                    if (!Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb") && Main.Instance().GetSettingValue.GetRestrictWebBrowsingToPage1UntilLoggedOn())
                    {
                        // External web site
                        // The county wants to prevent the browsing of the images until someone has logged in and paid (a Trie user can have the
                        // same restriction as a normal use)
                        bRestrictWebBrowsing = true; 
                    }
                    if (bRestrictWebBrowsing)
                    {
                        // CheckForValidActiveWebUser also accepts an agent and refreshes the
                        // webUser field as a side effect.
                        if (!CheckForValidActiveWebUser())
                        {
                            bRestrictPrintingUntilAfterPurchase = true;
                        }
                    }
                }
                // Anonymous printing takes precedence over every rule above, including the
                // browsing restriction.
                if (showLinks)
                    bRestrictPrintingUntilAfterPurchase = false;
                Session["RestrictPrintingUntilAfterPurchase"] = bRestrictPrintingUntilAfterPurchase;
            }

            // The employee override writes the string "false" while the block above writes a bool.
            // The comparison below uses ToString().ToLower() so both forms read the same way,
            // since true.ToString() is "True".
            if (IsEmployee())
            {
                // County preference is to establish employee rights that will supercede the individual use restrictions.
                Session["RestrictPrintingUntilAfterPurchase"] = "false";
            }

            // The key is never null here: the early return covers a missing Session, and the block
            // above fills the key when it is missing or empty.
            if (Session["RestrictPrintingUntilAfterPurchase"].ToString().ToLower() == "true")
            {
                // there are two sets of rules that can conflict. one for viewing the document and one for purchasing or subscribing.
                // if you are only restricting printing until after the purchase the the user should still be allowed to view the documents.
                EnableCarouselButtons();
            }
        }

        /// <summary>
        /// Nulls the cached settings and lookup lists, resets two model caches, and clears
        /// RefreshApplicationVariables so the next SetGlobalApplicationVariables reloads the
        /// application values. LoadCache then refills the cache.
        /// </summary>
        protected void ResetCache()
        {
            MvcApplication.Settings = null;
            Main.Instance().GetSettingValue = null;
            MvcApplication.Fees = null;
            MvcApplication.DocTypeFees = null;
            MvcApplication.PaymentTypes = null;
            MvcApplication.DocumentTypes = null;
            MvcApplication.Agents = null;
            MvcApplication.Books = null;
            MvcApplication.DocumentGroups = null;
            MvcApplication.Subdivisions = null;
            MvcApplication.Quarters = null;
            MvcApplication.Users = null;
            MvcApplication.DocumentTypeModels = null;
            BookTypesDateRestrictionsHash.Reset();
            OrderReportModel.Reset();
            HttpContext.Application["RefreshApplicationVariables"] = null;
            MvcApplication.LoadCache();
        }

        protected virtual void PutOrderInDeliveryQueueIfNeeded(bool bUSPS, bool bCertfied, Order order)
        {
            // used by  DocumentPageNew, CartCheckOut and DownLoad

            if (!Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
                return;
            // A missing anonymous-cart flag counts as "true" here too. In that case, or when it is
            // true, no order is queued.
            if (HttpContext.Application["AllowAnonymousShoppingCart"] == null || HttpContext.Application["AllowAnonymousShoppingCart"].ToString().NullSafeTrimToLower() == "true")
                return;
            // An uncertified order is queued only when uncertified documents also use delivery
            // queues. For example, uncertified with that setting off returns without queuing.
            if (!bCertfied && !Main.Instance().GetSettingValue.GetUncertifiedDocumentsUseDeliveryQueues)
            {
                return;
            }
            // A USPS order goes to the later postal queue, and any other delivery method goes to
            // the immediate email queue.
            if (bUSPS)
            {
                Main.Instance().OrderService.PutOrderInQIfNeeded(order, QueueItemType.Later_US_Postal_Service);
            }
            else
            {
                Main.Instance().OrderService.PutOrderInQIfNeeded(order, QueueItemType.Now_Email);
            }
        }

        /// <summary>
        /// True only when the value's text equals the USPS member name of eSendDocumentMethod. Null
        /// or any other text returns false.
        /// </summary>
        protected bool OrderRequiresPostageFee(object objSendDocumentMethodEmailOrUSPS)
        {
            bool retval = false;
            if (objSendDocumentMethodEmailOrUSPS != null)
            {
                // Notice: right now this category is only being used in one setup. This method assumes that Relevant means it only adds an extra fee
                // to the order if it is connected to the virutal document purchase process - the info can still be stored on the order and utilized manually
                // if the delivery queues are used. But this portion of the process is not relevant.

                if (objSendDocumentMethodEmailOrUSPS.ToString() == CartCheckOutModel.eSendDocumentMethod.USPS.ToString())
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// True only when the value's text equals the "not relevant" member name. Null or any other
        /// method returns false.
        /// </summary>
        protected bool SkipValidationForQueues(object objSendDocumentMethodEmailOrUSPS)
        {
            bool retval = false;
            if (objSendDocumentMethodEmailOrUSPS != null)
            {
                // Notice: right now this category is only being used in one setup. This method assumes that Relevant means it only adds an extra fee
                // to the order if it is connected to the virutal document purchase process - the info can still be stored on the order and utilized manually
                // if the delivery queues are used. But this portion of the process is not relevant.

                if (objSendDocumentMethodEmailOrUSPS.ToString() == CartCheckOutModel.eSendDocumentMethod.CountyDoesNotUseThisFeatureOrNotRelevantToPurchaseType.ToString())
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Accepts either a bool-like value or the enum name. For example, a boxed true gives
        /// "True", which lowercases to "true" and matches; the text "Certified" matches the enum
        /// check. Null returns false.
        /// </summary>
        protected bool OrderRequiresCertifiedFee(object objUncertifiedOrCertified)
        {
            bool retval = false;
            if (objUncertifiedOrCertified != null)
            {
                if (objUncertifiedOrCertified.ToString().ToLower() == "true")
                {
                    retval = true;
                }

                if (objUncertifiedOrCertified.ToString() == CartCheckOutModel.eUncertifiedOrCertified.Certified.ToString())
                {
                    retval = true;
                }

            }
            return retval;
        }

        /// <summary>
        /// Compares the value's text to "true" ignoring case, so both bools and strings stored in
        /// Session work. Null and any other text return false.
        /// </summary>
        protected bool GetSessionBool(object sessionvalue)
        {
            bool retval = false;
            if (sessionvalue != null)
            {
                if (sessionvalue.ToString().ToLower() == "true")
                {
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Wraps the tag and value in a one-entry dictionary for Crypto.Encrypt. A null, empty or
        /// whitespace value returns an empty string without calling Crypto.
        /// </summary>
        protected string EncryptTag(string tag, string value)
        {
            

            Dictionary<string, string> dict = null;
            string retval = string.Empty;
            if (!string.IsNullOrWhiteSpace(value))
            {
                dict = new Dictionary<string, string>();
                dict.Add(tag, value);
                retval = Crypto.Encrypt(dict);
            }

            return retval;
        }

        /// <summary>
        /// Starts from the document-view setting. An external site with the page-1 browse
        /// restriction needs a valid web user or agent, and the delivery-queue setting without
        /// printing allowed turns the buttons off. Employees always get true. The result is stored
        /// as a lowercase string.
        /// </summary>
        protected bool EnableViewButtons()
        {
            bool tRetVal = Main.Instance().GetSettingValue.GetWebAllowDocumentViewButton;
            if (tRetVal)
            {
                bool restrictResources = false;
                if (!Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb") && Main.Instance().GetSettingValue.GetRestrictWebBrowsingToPage1UntilLoggedOn())
                {
                    restrictResources = true;
                }

                if (restrictResources)
                {
                    if (!CheckForValidActiveWebUser())
                    {
                        tRetVal = false;
                    }
                }

                if (tRetVal && Main.Instance().GetSettingValue.GetUncertifiedDocumentsUseDeliveryQueues && !Main.Instance().GetSettingValue.WebAllowPrintingWhenUsingDeliveryQueues)
                {
                    if (!Main.Instance().GetSettingValue.WebAllowPrintingWhenUsingDeliveryQueues)
                    {
                        tRetVal = false;
                    }
                }

            }
            // employee override all suppression of view settings.
            if (!tRetVal && IsEmployee())
            {
                tRetVal = true;
            }
            Session["EnableViewButtons"] = tRetVal.ToString().ToLower();
            return tRetVal;
        }

        protected bool EnablePrintButtons()
        {
            bool tRetVal = false;
            int tWebAllowDocumentPrinting = Main.Instance().GetSettingValue.GetWebAllowDocumentPrinting();
            // Setting 0 allows printing in any browser, and setting 2 allows it only when the
            // browser name contains "chrome". For example, setting 2 in another browser gives
            // false unless the caller is an employee.
            if ((tWebAllowDocumentPrinting == 0) || (Request.Browser.Browser.ToLower().Contains("chrome") && tWebAllowDocumentPrinting == 2))
            {
                tRetVal = true;

                bool restrictResources = false;
                if (!Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb") && Main.Instance().GetSettingValue.GetRestrictWebBrowsingToPage1UntilLoggedOn())
                {
                    restrictResources = true;
                }

                if (restrictResources)
                {
                    if (!CheckForValidActiveWebUser())
                    {
                        tRetVal = false;
                    }
                }

                if (tRetVal && Main.Instance().GetSettingValue.GetUncertifiedDocumentsUseDeliveryQueues && !Main.Instance().GetSettingValue.WebAllowPrintingWhenUsingDeliveryQueues)
                {
                    if (!Main.Instance().GetSettingValue.WebAllowPrintingWhenUsingDeliveryQueues)
                    {
                        tRetVal = false;
                    }
                }

            }
            // employee override all suppression of print settings.
            if (!tRetVal && IsEmployee())
            {
                tRetVal = true;
            }
            // Stored as the lowercase string "true" or "false" for views to read.
            Session["EnablePrintButtons"] = tRetVal.ToString().ToLower();
            return tRetVal;
        }

        protected void EnableCarouselButtons()
        {
            // Both calls write their own session flags before the carousel is decided.
            bool bViewButtons = EnableViewButtons();
            bool bPrintButtons = EnablePrintButtons();
            bool bDisplayCarousel = false;
            // The non-short-circuit | always evaluates IsEmployee, so Session["ECommerce"] is
            // cleared for employees even when the view or print buttons are already enabled.
            if (IsEmployee() | bViewButtons | bPrintButtons || Main.Instance().GetSettingValue.WebDisplayNavButtonsRegardlessOfOtherRules)
            {
                bDisplayCarousel = true;
            }

            if (bDisplayCarousel)
            {
                // Stored as the lowercase string "true" or "false", matching the other button
                // flags.
                Session["EnableCarouselButtons"] = true.ToString().ToLower();
            }
            else
            {
                Session["EnableCarouselButtons"] = false.ToString().ToLower();
            }
        }

        public  bool GetIfGeorgiaTables()
        {

            bool _GetIfGeorgiaTablesRetVal = false;

            // The connection value is text parsed as a bool, and unparsable text gives false. Both
            // it and the GeorgiaExport setting must be true.
            bool.TryParse(Main.Instance().ServiceAgentActiveConnection.WebUsesGeorgiaTabels, out _GetIfGeorgiaTablesRetVal);


            return _GetIfGeorgiaTablesRetVal && Main.Instance().GetSettingValue.GeorgiaExport;
        }

        public  bool ShowAddToCartButtons()
        {
            // Starts from SetECommerce, which also rewrites Session["ECommerce"].
            bool retVal = SetECommerce();

            // Hidden for active quantity-based subscribers when the setting to hide add-to-cart
            // for quantity subscriptions is on.
            if (retVal && this.IsAcitveSubscriberBasedOnQuantities() && Main.Instance().GetSettingValue.WebHideAddToCartWhenSubsriptionsAreBasedOnQuantities)
            {
                retVal = false;
            }

            if (!retVal)
            {
                // When ShowTrieDataShoppingCart is set, the buttons are shown regardless of the
                // checks above.
                if (Main.Instance().ShowTrieDataShoppingCart)
                {
                    retVal = true;

                }
            }

            return retVal;
        }

        public static void CheckForWatermarkAlways(ref string currentWaterMark, WebUser tWebUser)
        {
            // Only a blank watermark is filled in, and any non-blank value is left untouched. For
            // example, "" becomes "[" plus the configured text plus "]" when a rule applies.
            if (currentWaterMark.NullSafeTrim() != string.Empty)
                return; // focus on cleaning up values that are blank - if this is a restriction - clean up should be made in the restrict logic or we could have conflicts, so anyplace this is used must be evaluated for blank value after checking specific restrictions

            // Every county except one specific name uses the generic rules. The branch below
            // applies only to that county.
            if (Main.Instance().GetSettingValue.GetCountyName().ToLower().Trim() != "cherokee")
            {
                _FenrizaBaseController.CheckForWatermarkAlwaysGeneric(ref currentWaterMark);
                return;
            }
            var b = Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb");
            // On the internal site this branch changes nothing, so the watermark stays blank.
            if (b)
            {
                // leave this case in here so we can work on internal web use
            }
            if (!b)
            {
                // On that county's external site, a missing user or a user at subscriber level 0
                // gets the bracketed watermark.
                if (tWebUser == null || tWebUser.SubscriberLevel == 0)
                {
                    currentWaterMark = string.Format("[{0}]",Main.Instance().GetSettingValue.GetWebsiteWatermarkText());
                }
            }
        }

        public static void CheckForWatermarkAlwaysGeneric(ref string currentWaterMark)
        {
            if (currentWaterMark.NullSafeTrim() != string.Empty)
                return;
            // The internal and external sites each have their own always-watermark setting. Only
            // the one matching the current location is consulted.
            bool internalWeb = Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb");
            if (internalWeb && (Main.Instance().GetSettingValue.WebWatermarkAlwaysInternal ))
            {
                currentWaterMark = string.Format("[{0}]", Main.Instance().GetSettingValue.GetWebsiteWatermarkText());
            }
            else if (!internalWeb &&  (Main.Instance().GetSettingValue.WebWatermarkAlwaysExternal))
            {
                currentWaterMark = string.Format("[{0}]", Main.Instance().GetSettingValue.GetWebsiteWatermarkText());
            }
        }

        #region legacy method to support external instrument search calls
        /// <summary>
        /// Marks the disclaimer accepted (as a string) and creates an empty filter and result list
        /// only when they are missing, so search state already in the session is kept.
        /// </summary>
        internal void ExternalURLCallSetup()
        {
            Session["AcceptedDisclaimer"] = "true";
            if (Session["SearchFilter"] == null)
                Session["SearchFilter"] = new SearchFilter();
            if (Session["SearchResults"] == null)
                Session["SearchResults"] = new List<SearchResult>();
            if (Session["CountyDisplayName"] == null)
                Session["CountyDisplayName"] = Main.Instance().GetSettingValue.GetCountyName() + " " + Main.Instance().GetSettingValue.CustomerType;
        }
        #endregion legacy method to support external instrument search calls

        public  string GetDocumentFieldConfidentialText()
        {
            // Callers holding the Export_ECorderDocument right see no confidential placeholder.
            // With the GetUserId fallback, anonymous visitors are checked against the default
            // login user.
            if (Main.Instance().RightService.DoesHavePermission(Landmark.Domain.MainModule.Entities.RightConstants.Export_ECorderDocument.ToString(), GetUserId))
                return string.Empty;

            return Main.Instance().GetSettingValue.DocumentFieldConfidentialText;
        }

        #region alpha model
        /// <summary>
        /// Filled by IndexModelType and copied to the ViewBag by Initialize. Each field stays empty
        /// unless a matching entry appears in the model list.
        /// </summary>
        private string sIndexAlpha ="";
        private  string sIndexSearch ="";
        private  string sIndexSearchM2 ="";

        private void IndexModelType(string sIndexModelType, string sIndexModelTitle)
        {

            // Entries are not trimmed individually, so " alphasearch" falls to the default branch
            // and sets the plain alpha index flag.
            string[] s = sIndexModelType.Split(',');

            string[] t;
            int tl = s.Length;
            t = sIndexModelTitle.Split(',');
            int l = t.Length;

            // Example: "alpha,alphasearch" gives sIndexAlpha "default", sIndexSearch "alphasearch"
            // and leaves sIndexSearchM2 empty. Empty entries from repeated commas set nothing.
            for (int x = 0; x < tl; x++)
            {
                switch (s[x].ToLower())
                {
                    case "alphasearch":
                        sIndexSearch = "alphasearch";
                        break;
                    case "alphasearchm2":
                        sIndexSearchM2 = "alphasearchm2";
                        break;
                    default:
                        if (s[x].Length > 0)
                        {
                            sIndexAlpha = "default";
                        }
                        break;
                }
            }
            IndexModelTypeA(sIndexModelType, sIndexModelTitle);
        }
        /// <summary>
        /// Pairs each model entry with the title at the same position. When there are fewer titles
        /// than entries, the later entries reuse the last title.
        /// </summary>
        private void IndexModelTypeA(string sIndexModelType, string sIndexModelTitle)
        {

            string[] s = sIndexModelType.Split(',');

            string[] t = sIndexModelTitle.Split(',');

            string y;
            for (int x = 0; x < s.Length; x++)
            {
                
                // Example: models "alpha,alphasearch,alphasearchm2" with titles "Index,Search"
                // give Index, Search, Search. The third entry falls past the end of the titles and
                // takes the last one.
                if (x + 1 > t.Length)
                {
                    y = t.Last();
                }
                else
                {
                    y = t.Length >= x ? t[x] : string.Empty;
                }
                if (s[x].Length > 0)
                {
                    // Matching ignores case, as in IndexModelType, so these names agree with the
                    // flags set there.
                    switch (s[x].ToUpper())
                    {
                        case "ALPHASEARCH":
                            ViewBag.AlphaModelSearchTitle = y ?? "Alpha Search";
                            break;
                        case "ALPHASEARCHM2":
                            ViewBag.AlphaModelSearchM2Title = y ?? "AlphaSearch M2";
                            break;
                        default:
                            ViewBag.AlphaModelIndexTitle = y ?? "Alpha Index";
                            break;
                    }
                }
            }
        }
        #endregion alpha model


        /// <summary>
        /// Returns https when the connection forces it, otherwise the scheme of the given URI.
        /// </summary>
        public static string URLScheme( Uri uri) 
        {
            bool tForceHttpsForAzure = Main.Instance().ServiceAgentActiveConnection.ForceHttpsForAzure;
            if (tForceHttpsForAzure)
                return Uri.UriSchemeHttps;
            return uri.Scheme;
        }

        /// <summary>
        /// Returns the connection's force-https flag.
        /// </summary>
        public static bool NoPortWithForce()
        {
            bool tForceHttpsForAzure = Main.Instance().ServiceAgentActiveConnection.ForceHttpsForAzure;
            if (tForceHttpsForAzure)
                return true;
            return false;
        }
    }
}
