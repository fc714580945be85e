/*
 * Runs the public sign-up and removal flow for fraud alerts, with email verification. A posted
 * form is trimmed, upper-cased and validated into a FraudAlert entity. A create saves the record
 * with a pending marker appended to FullName, and both create and remove send an email whose links
 * carry the alert's LinkGuid as Base64 in the request value. Following such a link, optionally
 * after a reCAPTCHA, either strips the marker and saves the alert, activating it, or deletes the
 * record, and then a final email is sent. Email text comes from EmailType templates when they
 * exist, otherwise from built-in HTML or plain text, while ViewBag and TempData carry settings,
 * messages and echoed form values to the views.
 */
using ExpressMath;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Helpers;
using LandmarkWeb.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Landmark.Infrastructure.CrossCutting.Utility.Crypto;
using System.Text.RegularExpressions;
using System.Text;
using Landmark.ServiceAgents;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Apart from the lazily loaded email type list, the controller reads everything it needs from
    /// settings, the posted form or the store on each call.
    /// </summary>
    public class FraudAlertController : _FenrizaBaseController
    {
        private const char _delimitChar = '|';
        /// <summary>
        /// Appended to FullName while an alert waits for email verification and removed once the
        /// link is followed. Its 26 characters plus one are reserved in ValidateCheckFieldLen so
        /// the saved name with the marker still fits in 2500.
        /// </summary>
        private const string _unAuthenticatedFlag = "__AuthenticatedFlagFalse__";
        /// <summary>
        /// Fills ViewBag with the disclaimer, display switches and the list of alert-email
        /// languages for the form. Any exception is swallowed, so the view still renders with
        /// whatever ViewBag values were set before the failure.
        /// </summary>
        private void LoadViewBag()
        {
            try
            {
                string disclaimer = Main.Instance().GetSettingValue.GetLegalDisclaimerFraudAlert();
                // A missing disclaimer becomes empty so the Replace below never runs on null.
                if (string.IsNullOrWhiteSpace(disclaimer))
                {
                    disclaimer = string.Empty;
                }

                string displayName = string.Empty;

                if (Session["CountyDisplayName"] != null)
                {
                    displayName = Session["CountyDisplayName"].ToString();
                }

                // Example: "Filed in __CountyDisplayName__" with a session display name of
                // "Example County" becomes "Filed in Example County"; with no session value the
                // placeholder is removed.
                disclaimer = disclaimer.Replace("__CountyDisplayName__", displayName);

                ViewBag.LegalDisclaimerFraudAlert = disclaimer;

                ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();
                ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
                ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
                ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
                ViewBag.ShowSubscribedMessage = Main.Instance().GetSettingValue.WebShowFraudCaptureEmailOptionMessage;
                List<string> fraudLang = new List<string>();
                string defLang = "";
                // Languages are read from email type codes of the form "fraudalert_<language>",
                // and the prefix is 11 characters, which Substring(11) skips. "FraudAlert_Spanish"
                // yields "Spanish". Codes such as "FraudAlertSignUp_First" do not match, because
                // their 11th character is 's' rather than '_'.
                foreach(var et in Main<EmailType>.GetAll())
                {
                    if (et.Code.NullSafeTrimToLower().StartsWith("fraudalert_"))
                    {
                        string ff = et.Code.Substring(11).NullSafeTrim();
                        if (!ff.IsEmpty())
                        {
                            // Duplicate language names are dropped, and the first spelling seen is
                            // kept.
                            if (!fraudLang.Contains(ff))
                            {
                                fraudLang.Add(ff);
                                // English is preferred as the default whenever it is present,
                                // whatever its position in the list.
                                if (ff.NullSafeTrimToLower() == "english") defLang = ff;
                            }
                        }
                    }
                }

                // Without English, the first language found becomes the default. With no languages
                // at all, the default stays empty.
                if (fraudLang.Count > 0 && defLang.IsEmpty()) defLang = fraudLang[0];

                ViewBag.Languages = fraudLang;
                ViewBag.DefaultLanguage = defLang;
                // When no language codes exist, the selector is hidden and ValidateAll does not
                // require a language either.
                ViewBag.ShowLanguages = fraudLang.Count > 0;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the form's redisplay values in TempData. With bSet true (first GET), every field
        /// is blank and Personal is selected. With bSet false, the posted values are echoed back so
        /// a failed submit shows what was typed.
        /// </summary>
        private void GetPoorMansModel(bool bSet, FormCollection form)
        {
            LoadViewBag();
            // Cleared on every call, so a message from an earlier request is never shown again.
            TempData["FraudAlertMessage"] = string.Empty;

            if (bSet)
            {
                ViewBag.fraud_type = "Personal";
                TempData["rdoPersonalChecked"] = "checked";
                TempData["rdoBusinessChecked"] = string.Empty;

                //--Personal--
                TempData["firstname"] = string.Empty;
                TempData["confirmfirstname"] = string.Empty;
                TempData["middlename"] = string.Empty;
                TempData["confirmmiddlename"] = string.Empty;
                TempData["lastname"] = string.Empty;
                TempData["confirmlastname"] = string.Empty;

                TempData["email"] = string.Empty;
                TempData["confirmemail"] = string.Empty;

                //--Business--
                TempData["bussinessLabel1"] = string.Empty;
                TempData["bussinessLabel2"] = string.Empty;
                TempData["confirmbussinessLabel1"] = string.Empty;
                TempData["confirmbussinessLabel2"] = string.Empty;

                // Optional fields get a TempData key only when their setting turns them on, so a
                // hidden field never has a stored value.
                if (Main.Instance().GetSettingValue.WebShowFraudAlertPhoneNumber)
                    TempData["phone"] = string.Empty;

                if (!Main.Instance().GetSettingValue.WebShowFraudCaptureEmailOptionMessage.IsEmpty())
                {
                    TempData["subscribetonewsletter"] = null;
                }

                if (Main.Instance().GetSettingValue.WebShowFraudAlertAddress)
                {
                    TempData["address1"] = string.Empty;
                    TempData["city"] = string.Empty;
                    TempData["zip"] = string.Empty;
                }
                if (Main.Instance().GetSettingValue.WebShowFraudAlertParcelID)
                {
                    TempData["parcel"] = string.Empty;
                }
                if (Main.Instance().GetSettingValue.WebShowFraudAlertLegalDescription)
                {
                    TempData["legaldescription"] = string.Empty;
                }
            }
            else
            {
                // If fraud_type is neither "Personal" nor "Business", neither radio flag is
                // written on this path.
                ViewBag.fraud_type = form["fraud_type"];

                if( form["fraud_type"] == "Personal")
                {
                    TempData["rdoPersonalChecked"] = "checked";
                    TempData["rdoBusinessChecked"] = string.Empty;
                }

                if( form["fraud_type"] == "Business")
                {
                    TempData["rdoPersonalChecked"] = string.Empty;
                    TempData["rdoBusinessChecked"] = "checked";
                }

                // This runs before TrimInput, so the echoed values are exactly as posted,
                // untrimmed and in their original case.
                TempData["firstName"] = form["firstName"];
                TempData["confirmfirstname"] = form["confirmfirstname"]; ;

                TempData["middlename"] = form["middleName"];
                TempData["confirmmiddlename"] = form["confirmmiddlename"];

                TempData["lastname"] = form["lastname"];
                TempData["confirmlastname"] = form["confirmlastname"];

                TempData["email"] = form["email"];
                TempData["confirmemail"] = form["confirmemail"];

                TempData["businessname"] = form["businessname"];
                TempData["confirmbusinessname"] = form["confirmbusinessname"];

                if (Main.Instance().GetSettingValue.WebShowFraudAlertPhoneNumber)
                    TempData["phone"] = form["phone"];

                if (Main.Instance().GetSettingValue.WebShowFraudAlertAddress)
                {
                    TempData["address1"] = form["address1"];
                    TempData["city"] = form["city"];
                    TempData["zip"] = form["zip"];
                }
                if (Main.Instance().GetSettingValue.WebShowFraudAlertParcelID)
                {
                    TempData["parcel"] = form["parcel"];
                }
                if (Main.Instance().GetSettingValue.WebShowFraudAlertLegalDescription)
                {
                    TempData["legaldescription"] = form["legaldescription"];
                }

                if (!Main.Instance().GetSettingValue.WebShowFraudCaptureEmailOptionMessage.IsEmpty())
                {
                    TempData["subscribetonewsletter"] = form["subscribetonewsletter"]; ;
                }

                // The language is echoed so the chosen entry stays selected after a validation
                // failure.
                TempData["emaillanguage"] = form["emaillanguage"];
            }
        }

        /// <summary>
        /// First visit: sets up the base page and shows an empty form with Personal selected.
        /// </summary>
        public ActionResult Index()
        {
            base.Initialize(".blue");
            GetPoorMansModel(true, null);
            return View();
        }

        /// <summary>
        /// Handles both buttons on the form. It validates the input into a new entity, saves a
        /// pending alert (create) or finds the matching one (remove), sets the completion message
        /// and sends the verification email. On a validation failure or an email error, the form
        /// view is shown again with ModelState errors.
        /// </summary>
        [HttpPost]
        public ActionResult Index(FormCollection form)
        {
            GetPoorMansModel(false, form);
            // The clicked button's name picks the path; only "CreateAlert" and "RemoveAlert" are
            // accepted by ValidateViewInput.
            string ButtonName = GetNameOfButtonClicked();

            // Create a new fraud alert
            var fa = Landmark.Domain.MainModule.Entities.FraudAlert.CreateNew();

            bool bRet = ValidateViewInput(form, ButtonName, fa);

            string viewName = string.Empty;

            // viewName is set to Complete here and cleared again if sending the email fails.
            if (bRet == true)
            {
                viewName = "~/Views/FraudAlert/Complete.cshtml";

                CreateCompetitionMessage(ButtonName, fa);

                if (StringExtensions.IsEqualNoCase(ButtonName, "CreateAlert"))
                {
                    // Create saves a new pending record, replacing any matching one, before the
                    // email is sent so its link points at a stored GUID.
                    AddUnAuthenticatedEntry(fa);
                }
                else
                {
                    // Remove does not save anything. It only looks up the Id of a matching stored
                    // alert, which is 0 when none matches on the service's criteria.
                    fa.Id = GetTableIdentity(fa);
                }

                string ErrorMsg = string.Empty;

                SendEmail(ButtonName, fa, ref ErrorMsg);

                // SendEmail's result is treated as an error only when it begins with "error" in
                // any case. For example, "Error: mail server unavailable" fails, while an empty
                // string counts as success.
                if (ErrorMsg.ToLower().StartsWith("error"))
                {
                    ModelState.AddModelError(string.Empty, ErrorMsg);
                    // An empty view name makes MVC render the view named after the action, Index,
                    // so the form is shown again with the errors.
                    viewName = string.Empty;
                }
            }

            return View(viewName);
        }

        /// <summary>
        /// Runs the checks in a fixed order: general checks always run and add all their errors,
        /// button-specific checks run only if those pass, and length checks run only if both pass.
        /// A false result leaves at least one ModelState error.
        /// </summary>
        private bool ValidateViewInput(FormCollection form, string ButtonName, Landmark.Domain.MainModule.Entities.FraudAlert fa)
        {
            // Trimming and upper-casing first means every later comparison and stored value uses
            // the normalized form.
            TrimInput(form);

            //--Validate General Inputs--
            bool bRet1 = ValidateAll(fa, form, (StringExtensions.NullSafeTrimToLower(ButtonName) == "removealert"));

            //--Action Button Specific Validation--
            inputValidation validation = null;
            // The delegate lets create and remove share one call site with different rules.
            if (StringExtensions.IsEqualNoCase(ButtonName, "CreateAlert"))
            {
                validation = ValidateCreate;
            }
            else if (StringExtensions.IsEqualNoCase(ButtonName, "RemoveAlert"))
            {
                validation = ValidateRemove;
            }
            else
            {
                // validation stays null here. That is reached only through bRet1 being true, which
                // this branch prevents.
                bRet1 = false;
                ModelState.AddModelError(string.Empty, "Unknown option submitted.");
            }

            if (bRet1 == true)
            {
                bRet1 = validation(fa, form);
                if (bRet1 == true)
                {
                    // Lengths are checked last, on the entity as built, including the combined
                    // full name.
                    bRet1 = ValidateCheckFieldLen(fa);
                }
            }

            return bRet1;
        }

        /// <summary>
        /// Saves a new alert in the pending state. The marker is appended first, so the
        /// match-and-delete lookup and the Add both see the marked name and the stored FullName
        /// carries it. It is stripped from the in-memory object afterwards so the completion
        /// message and email show the plain name.
        /// </summary>
        private void AddUnAuthenticatedEntry(Landmark.Domain.MainModule.Entities.FraudAlert fa)
        {
            fa.FullName = AddRemoveAuthenticatedFlagToFullName(true, fa.FullName);

            //--DELETE any existing deterministicly -- should only use the unauthenticated one moving forward
            GetTableIdentity(fa, true);

            Main<Landmark.Domain.MainModule.Entities.FraudAlert>.Add(fa);

            //--Needs to removed after its saved--
            fa.FullName = AddRemoveAuthenticatedFlagToFullName(false, fa.FullName);
        }
        /// <summary>
        /// Normalizes the posted form in place: values are trimmed and upper-cased, and optional
        /// fields are touched only when their setting shows them. Stored names and emails therefore
        /// end up upper case.
        /// </summary>
        private void TrimInput(FormCollection form)
        {
            //--Personal--
            form["firstname"] = form["firstname"].NullSafeTrim().ToUpper();
            form["middlename"] = form["middlename"].NullSafeTrim().ToUpper();
            form["lastname"] = form["lastname"].NullSafeTrim().ToUpper();

            form["confirmfirstname"] = form["confirmfirstname"].NullSafeTrim().ToUpper();
            form["confirmmiddlename"] = form["confirmmiddlename"].NullSafeTrim().ToUpper();
            // The key casing differs from the other lines, but FormCollection is a
            // NameValueCollection, whose keys are looked up case-insensitively by default.
            form["confirmlastName"] = form["confirmlastName"].NullSafeTrim().ToUpper();

            form["email"] = form["email"].NullSafeTrim().ToUpper();
            form["confirmemail"] = form["confirmemail"].NullSafeTrim().ToUpper();

            if (Main.Instance().GetSettingValue.WebShowFraudAlertPhoneNumber)
                form["phone"] = form["phone"].NullSafeTrim().ToUpper();

            if (Main.Instance().GetSettingValue.WebShowFraudAlertAddress)
            {
                form["address1"] = form["address1"].NullSafeTrimToUpper();
                form["city"] = form["city"].NullSafeTrimToUpper();
                form["zip"] = form["zip"].NullSafeTrimToUpper();
            }
            if (Main.Instance().GetSettingValue.WebShowFraudAlertParcelID)
            {
                form["parcel"] = form["parcel"].NullSafeTrimToUpper();
            }
            if (Main.Instance().GetSettingValue.WebShowFraudAlertLegalDescription)
            {
                form["legaldescription"] = form["legaldescription"].NullSafeTrimToUpper();
            }
        }

        /// <summary>
        /// Copies form values onto the entity and runs the checks shared by create and remove.
        /// Every failure adds its own ModelState error instead of returning early, so all problems
        /// show at once. The remove flag only skips the phone check.
        /// </summary>
        private bool ValidateAll(Landmark.Domain.MainModule.Entities.FraudAlert fa, FormCollection form, bool remove)
        {
            bool bRet = true;

            //--Personal--
            if (form["fraud_type"] == "Personal")
            {
                fa.Business = false;
                fa.FirstName = form["firstname"];
                fa.LastName = form["lastname"];

                // With the middle-name setting on, the middle name is appended to FirstName. For
                // example, first "JOHN" and middle "A" give FirstName "JOHN A", which later feeds
                // FullName and the 500-character first-name limit.
                if (Main.Instance().GetSettingValue.ShowMiddleNameOnWebForFraudAlert)
                {
                    if (form["middlename"] != null && !(form["middlename"].ToString().IsEmpty()))
                    {
                        fa.FirstName = fa.FirstName + " " + form["middlename"].ToString().NullSafeTrim();
                    }
                }
                // The TrimNamesBetweenComas preference is read from the raw preference list. If it
                // is missing or is not "true"/"false", TryParse leaves false and a space is kept
                // after the separator.
                var settingName = Main.Instance().GetSettingValue.Prefs.Where(t => t.SettingKey == "TrimNamesBetweenComas").FirstOrDefault();
                bool val = false;
                bool.TryParse(settingName?.SettingValue, out val);
                var spaceBetweenName = val ? "" : " ";
                var NameComma = Main.Instance().GetSettingValue.NameComma;
                // When the separator itself is a space, no second space is added.
                if (NameComma == " ") spaceBetweenName = "";
                // Example: last "SMITH", first "JOHN A", NameComma "," gives "SMITH, JOHN A". With
                // the trim preference on, it gives "SMITH,JOHN A". With NameComma " ", it gives
                // "SMITH JOHN A".
                fa.FullName = fa.LastName + NameComma + spaceBetweenName + fa.FirstName;
            }
            //--Business--
            else if (form["fraud_type"] == "Business")
            {
                fa.Business = true;
                // For a business, the whole name is the business name; FirstName and LastName are
                // not set on this path.
                fa.FullName = form["businessname"];
            }
            else
            {
                ModelState.AddModelError(string.Empty, "Type of alert was not selected.");
                bRet = false;
            }

            fa.EMail = form["email"];
            // The email must be non-blank and equal to the confirmation ignoring case. Only then
            // is its shape checked, so one bad email produces one message.
            if (fa.EMail.Trim() == string.Empty || StringExtensions.IsEqualNoCase(form["email"], form["confirmemail"]) == false)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Email and Confirm Email do not match.");
            }
            else if (fa.EMail.Contains("@") == false || fa.EMail.Contains(".") == false)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Email address should contain '@' and '.'.");
            }

            //--Generic--
            if (Main.Instance().GetSettingValue.WebShowFraudAlertPhoneNumber && !remove)
            {
                // Phone is copied and checked only when the field is shown and the request is not
                // a removal.
                fa.PhoneNumber = form["phone"];
                 // The pattern is not anchored, so IsMatch succeeds when any part of the value
                 // fits. "(123)456-7890", "123-456-7890" and "1234567890" all pass.
                 if (!System.Text.RegularExpressions.Regex.IsMatch(fa.PhoneNumber, @"\(?\d{3}\)?-? *\d{3}-? *-?\d{4}"))
                {
                    bRet = false;
                    ModelState.AddModelError(string.Empty, "Phone number is not valid, example format (123)456-7890");
                }
            }

            // Optional fields are copied only when shown. Otherwise they stay as
            // FraudAlert.CreateNew left them, and the length checks use ?. on them.
            if (Main.Instance().GetSettingValue.WebShowFraudAlertAddress)
            {
                fa.Address1 = form["address1"];
                fa.City = form["city"];
                fa.Zip = form["zip"];
            }
            if (Main.Instance().GetSettingValue.WebShowFraudAlertParcelID)
            {
                fa.ParcelId = form["parcel"];
            }
            if (Main.Instance().GetSettingValue.WebShowFraudAlertLegalDescription)
            {
                fa.LegalDescription = form["legaldescription"];
            }
            if (!Main.Instance().GetSettingValue.WebShowFraudCaptureEmailOptionMessage.IsEmpty())
            {
                // Any non-blank posted value, such as a checkbox's "on", turns subscription on; an
                // absent field turns it off.
                fa.SubscribeEmail = !string.IsNullOrWhiteSpace(form["subscribeToNewsletter"]);
            }
            fa.Language = form["emaillanguage"];

            // A language is required only when at least one "fraudalert_<language>" email type
            // exists. This is the same rule LoadViewBag uses to show the selector.
            if (fa.Language.IsEmpty())
            {
                bool hv = false;
                foreach (EmailType et in Main<EmailType>.GetAll())
                {
                    if (et.Code.NullSafeTrimToLower().StartsWith("fraudalert_"))
                    {
                        string ff = et.Code.Substring(11).NullSafeTrim();
                        if (!ff.IsEmpty())
                        {
                            hv = true;
                            break;
                        }
                    }
                }
                if (hv)
                {
                    bRet = false;
                    ModelState.AddModelError(string.Empty, "Language must be selected");
                    
                }
            }
            
            return bRet;
        }

        /// <summary>
        /// Checks for create: every confirmation field must match, and no stored alert may already
        /// match this entity.
        /// </summary>
        private bool ValidateCreate(Landmark.Domain.MainModule.Entities.FraudAlert fa, FormCollection form)
        {
            bool bRet = true;

            if (fa.Business == false)
            {
                // Compares the trimmed form first name, not fa.FirstName, because fa.FirstName may
                // already have the middle name appended.
                if (fa.FirstName.Trim() == string.Empty || StringExtensions.IsEqualNoCase(StringExtensions.NullSafeTrim(form["firstname"].ToString()), form["confirmfirstname"]) == false)
                {
                    ModelState.AddModelError(string.Empty, "First name and Confirm First Name are not the same.");
                    bRet = false;
                }

                if (Main.Instance().GetSettingValue.ShowMiddleNameOnWebForFraudAlert)
                {
                    // If either middle-name field was posted, both must be present and equal
                    // ignoring case and surrounding spaces. For example, "a " and "A" pass, while
                    // "A" with no confirmation fails.
                    if (form["middlename"] != null || form["confirmmiddlename"] != null)
                    {
                        if (!(form["middlename"] != null && form["confirmmiddlename"] != null) || StringExtensions.NullSafeTrimToLower(form["middlename"].ToString()) != StringExtensions.NullSafeTrimToLower(form["confirmmiddlename"].ToString()))
                        {
                            ModelState.AddModelError(string.Empty, "Middle name and Confirm Middle Name are not the same.");
                            bRet = false;
                        }
                    }
                }

                // The last name is compared with the confirmation ignoring case; an empty last
                // name always fails.
                if (fa.LastName.Trim() == string.Empty || StringExtensions.IsEqualNoCase(fa.LastName, form["confirmlastName"]) == false)
                {
                    ModelState.AddModelError(string.Empty, "Last name and Confirm Last Name are not the same.");
                    bRet = false;
                }
            }

            if (fa.Business == true)
            {
                if (fa.FullName.Trim() == string.Empty || StringExtensions.IsEqualNoCase(fa.FullName, form["confirmbusinessname"]) == false)
                {
                    ModelState.AddModelError(string.Empty, "Last name and Confirm Last Name are not the same.");
                    bRet = false;
                }
            }

            // The duplicate lookup runs only when the name checks passed. What counts as a match
            // is decided by GetMatchingFraudAlert in the document service.
            if (bRet == true && GetTableIdentity(fa) != 0)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, string.Format("An alert has already been recorded for {0} with {1}.", fa.FullName, fa.EMail));
            }

            return bRet;
        }

        /// <summary>
        /// A removal only needs at least one stored alert with the same email, ignoring case. Name
        /// and property fields are not compared here.
        /// </summary>
        private bool ValidateRemove(Landmark.Domain.MainModule.Entities.FraudAlert fa, FormCollection form)
        {
            bool bRet = true;

            if (Main<Landmark.Domain.MainModule.Entities.FraudAlert>.GetAll().FirstOrDefault(t => t.EMail.ToLower() == fa.EMail.ToLower()) == null)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, string.Format("No alert has been recorded for {0}.", fa.EMail));
            }

            return bRet;
        }

        /// <summary>
        /// Enforces the stored field limits and reports each overflowing field separately.
        /// </summary>
        private bool ValidateCheckFieldLen(Landmark.Domain.MainModule.Entities.FraudAlert fa)
        {
            bool bRet = true;

            if (fa.EMail.Length > 255)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Email length too long.");
            }
            // FirstName may include the middle name, so the message names both when that setting
            // is on.
            if (fa.FirstName.Length > 500)
            {
                bRet = false;
                if (Main.Instance().GetSettingValue.ShowMiddleNameOnWebForFraudAlert)
                    ModelState.AddModelError(string.Empty, "First and Middle Names length too long.");
                else
                    ModelState.AddModelError(string.Empty, "First Name length too long.");
            }

            if (fa.LastName.Length > 500)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Last Name length too long.");
            }
            // The limit is 2500 − 26 − 1 = 2473 characters, leaving room for the pending marker
            // appended when the alert is saved.
            if (fa.FullName.Length > 2500 - _unAuthenticatedFlag.Length - 1)
            {
                bRet = false;
                if (fa.Business == true)
                    ModelState.AddModelError(string.Empty, "Business Name length too long.");
                else
                    ModelState.AddModelError(string.Empty, "First Name + Last Name length too long.");
            }
            // Unset optional fields give a null length, and null > 900 is false, so they always
            // pass.
            if (fa.Address1?.Length > 900)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Street Address length too long.");
            }
            if (fa.City?.Length > 50)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "City length too long.");
            }
            if (fa.Zip?.Length > 50)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Zip length too long.");
            }
            if (fa.ParcelId?.Length > 50)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Parcel # length too long.");
            }
            if (fa.LegalDescription?.Length > 900)
            {
                bRet = false;
                ModelState.AddModelError(string.Empty, "Legal Description length too long.");
            }
            return bRet;
        }

        /// <summary>
        /// Looks up the stored alert the document service considers a match. It returns its Id, or
        /// 0 when none is found. With bDelete, the match is deleted instead and 0 is always
        /// returned.
        /// </summary>
        private long GetTableIdentity(Landmark.Domain.MainModule.Entities.FraudAlert fa, bool bDelete = false)
        {
            long val = 0;

            Landmark.Domain.MainModule.Entities.FraudAlert fa2 = Main.Instance().DocumentInfoService.GetMatchingFraudAlert(fa);

            if (fa2 != null)
            {
                if (bDelete == true)
                {
                    Main<Landmark.Domain.MainModule.Entities.FraudAlert>.Delete(fa2);
                }
                else
                {
                    val = fa2.Id;
                }
            }

            return val;
        }

        /// <summary>
        /// Builds the HTML info box shown on the Complete view. Registration wording is used for
        /// "CreateAlert" and removal wording for anything else.
        /// </summary>
        private void CreateCompetitionMessage(string ButtonName, Landmark.Domain.MainModule.Entities.FraudAlert fa)
        {

            string CompetitionMsg = string.Format("{0} Registration Process Nearly Complete", Main.Instance().GetSettingValue.PropertyFraudAlertTitle);

            if (!StringExtensions.IsEqualNoCase(ButtonName, "CreateAlert"))
            {
                CompetitionMsg = string.Format("{0} Removal Process Nearly Complete", Main.Instance().GetSettingValue.PropertyFraudAlertTitle);
            }

            var text = new System.Text.StringBuilder();
            text.Append("<div class='alert alert-info' style='width:50%'>");
            text.Append("<strong>");
            text.Append(string.Format("<h4 class='alert-heading'>{0}</h4>", CompetitionMsg));
            text.Append("</strong>");
            text.Append("<ul>");
            // The email address is HTML-encoded before going into the markup; the title setting is
            // inserted as is.
            text.Append(string.Format("<li> An email was sent to {0} with directions to complete the process.</li>", HttpUtility.HtmlEncode(fa.EMail)));
            text.Append("</ul>");
            text.Append("</div>");

            ViewBag.viewMessage = text.ToString();
        }

        /// <summary>
        /// Chooses the first-step template type from the button and passes back the mail result for
        /// Index to inspect.
        /// </summary>
        private void SendEmail(string ButtonName, Landmark.Domain.MainModule.Entities.FraudAlert fa, ref string ErrorMsg)
        {
            ErrorMsg = string.Empty;

            if (StringExtensions.IsEqualNoCase(ButtonName, "CreateAlert"))
            {
                ErrorMsg = SendFraudAlertEmail(Landmark.Domain.MainModule.Entities.FraudEmailType.First, fa);
            }
            else
            {
                ErrorMsg = SendFraudAlertEmail(Landmark.Domain.MainModule.Entities.FraudEmailType.FirstRemove, fa);
            }
        }

        /// <summary>
        /// Wraps the value under the key "request" and encrypts the dictionary; a null or blank
        /// value gives an empty string without calling Crypto.
        /// </summary>
        private static string EncryptId(string fraudAlertIdenity)
        {
            Dictionary<string, string> requestHash = null;
            string encryptedId = string.Empty;

            if (!string.IsNullOrWhiteSpace(fraudAlertIdenity))
            {
                requestHash = new Dictionary<string, string>();
                requestHash.Add("request", fraudAlertIdenity);
                encryptedId = Crypto.Encrypt(requestHash);
            }
            return encryptedId;
        }
        /// <summary>
        /// The link token is the alert's GUID as 16 bytes in Base64, which is always 24 characters
        /// ending in "==". Callers URL-encode it because Base64 can contain '+', '/' and '='.
        /// GetFraudAertIdFromBase64 reverses this.
        /// </summary>
        private string EncryptId(Landmark.Domain.MainModule.Entities.FraudAlert fa)
        {
                // May assign a GUID and save the record before the token is built.
                UpdateLinkGuidIfNeeded(fa);
                Guid val = Guid.Parse(fa.LinkGuid);

                string fraudUrl = Convert.ToBase64String(val.ToByteArray());
                return  fraudUrl;
        }

        /// <summary>
        /// Entry point of the registration link. When the captcha setting is on, the token is
        /// parked in ViewBag and the captcha page posts it back to ValidateCaptcha; otherwise the
        /// alert is activated at once.
        /// </summary>
        public ActionResult ValidateFraudAlertRegister(string request)
        {
            if (Main.Instance().GetSettingValue.WebShowFraudCompleteRegisterCaptcha)
            {
                ViewBag.Request = request;
                ViewBag.ReCaptchaError = string.Empty;
                return View("~/Views/FraudAlert/Captcha.cshtml");
            }
            else
                return ValidateFraudAlert(request);
        }

        [HttpPost]
        public ActionResult ValidateCaptcha(FormCollection formCollection)
        {
            // The && short-circuits, so reCAPTCHA is called only when the setting is on. With the
            // setting off, the result is always "Invalid Captcha".
            var errorInvalidCaptcha =
                    Main.Instance().GetSettingValue.WebShowFraudCompleteRegisterCaptcha
                    && ReCaptcha.Validate(Request.Params["g-recaptcha-response"], Request.UserHostAddress)
                ? string.Empty
                : "Invalid Captcha";

            bool isCaptchaValid = string.IsNullOrWhiteSpace(errorInvalidCaptcha);
            if (isCaptchaValid)
            {
               // The token comes back from the captcha page's "request" field and continues into
               // the normal activation.
               return ValidateFraudAlert(formCollection.GetValue("request").AttemptedValue);
            }
            else
            {
                // On failure, the same token and the error are put back so the captcha page can be
                // retried.
                ViewBag.Request = formCollection.GetValue("request").AttemptedValue;
                ViewBag.ReCaptchaError = errorInvalidCaptcha;
                return View("~/Views/FraudAlert/Captcha.cshtml");
            }            
        }

        /// <summary>
        /// Turns a link token back into an alert Id: Base64 to 16 bytes to Guid, then the stored
        /// alert whose LinkGuid equals it ignoring case and spaces.
        /// </summary>
        private long  GetFraudAertIdFromBase64(string base64)
        {
            // Convert.FromBase64String throws FormatException on malformed text, and the Guid
            // constructor throws ArgumentException unless there are exactly 16 bytes.
            byte[] decryptGenericData = Convert.FromBase64String(base64);
            Guid val = new Guid(decryptGenericData);
            // Guid.ToString() gives the lower-case hyphenated form; both sides are lower-cased so
            // stored GUIDs in either case match.
            var gs = val.ToString();
            // Every alert is loaded and filtered in memory.
            var fraud = Main<Landmark.Domain.MainModule.Entities.FraudAlert>.GetAll().Where(t => t.LinkGuid.NullSafeTrim().ToLower() == gs.ToLower()).ToList();
            if (fraud.Count < 1) return 0;
            // With several matches, the last one in GetAll order wins; with none, 0 is returned.
            return fraud[fraud.Count - 1].Id;
        }
        /// <summary>
        /// Completes registration from the emailed link. A found alert loses its pending marker and
        /// is saved, which makes it active, and then a completion email is sent. The
        /// acknowledgement page is shown whatever happened.
        /// </summary>
        public ActionResult ValidateFraudAlert(string request)
        {
            // The subject and the "Failed" body line are used only by the not-found branch below.
            string subject = string.Format("{0} Verification Creation from {1} {2}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, Main.Instance().GetSettingValue.GetCountyName(), Main.Instance().GetSettingValue.CustomerType);

            System.Text.StringBuilder messageBody = new System.Text.StringBuilder();
            messageBody.AppendLine(Main.Instance().GetSettingValue.PropertyFraudAlertTitle + " Registration Process Failed");

            long adc = 0;
            // Decoding happens before the try, so a bad token's exception is not handled by the
            // catch below.
            adc = GetFraudAertIdFromBase64(request);

            try
            {
                Landmark.Domain.MainModule.Entities.FraudAlert fa = Main<Landmark.Domain.MainModule.Entities.FraudAlert>.GetById(adc);
                if (fa != null && fa.Id > 0)
                {
                    // Removing the marker and saving is the step that turns a pending alert into
                    // an active one.
                    fa.FullName = AddRemoveAuthenticatedFlagToFullName(false, fa.FullName);

                    Main<Landmark.Domain.MainModule.Entities.FraudAlert>.Change(fa);

                    // The prepared failure text is discarded once the alert is found.
                    messageBody.Clear();

                    // The mail result is not checked here; the splash page is shown either way.
                    SendFraudAlertEmail(Landmark.Domain.MainModule.Entities.FraudEmailType.Complete, fa);
                }
                else
                {
                    string subject1 = Main.Instance().GetSettingValue.PropertyFraudAlertTitle;

                    LandmarkWeb.Content.Misc.Misc.SendEmail(subject1, fa.FullName, string.Empty, fa.EMail, subject, messageBody.ToString(), false);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged as info with an "ERROR:" prefix; the text appended to
                // messageBody goes nowhere after this.
                Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                messageBody.AppendLine(ex.Message);
            }

            // The same acknowledgement is shown whether activation succeeded, found nothing or
            // threw.
            AcknowledgeEmailSplashViewMsg();

            return View("~/Views/FraudAlert/AcknowledgeEmailSplashView.cshtml");
        }

        /// <summary>
        /// Passes the address to the worker service and shows the page with the address as its
        /// model.
        /// </summary>
        public ActionResult Unsubscribe(string email)
        {
            Main.Instance().WorkerService.FraudAlertUnsubscribe(email);
            // The cast selects View(object model); a plain string would be taken as a view name.
            return View((object)email);
        }

        /// <summary>
        /// Completes removal from an emailed link. The alert named by the token is deleted and a
        /// removal-complete email is sent; the acknowledgement page is shown in every case.
        /// </summary>
        public ActionResult ValidateFraudAlertUnRegister(string request)
        {
            string subject = string.Format("{0} Verification Creation from {1} {2}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, Main.Instance().GetSettingValue.GetCountyName(), Main.Instance().GetSettingValue.CustomerType);

            System.Text.StringBuilder messageBody = new System.Text.StringBuilder();
            messageBody.AppendLine(Main.Instance().GetSettingValue.PropertyFraudAlertTitle + " Removal Process Failed");

            long adc = 0;
            adc = GetFraudAertIdFromBase64(request);

            try
            {
                // Convert.ToUInt32 throws OverflowException for Ids above uint.MaxValue; that
                // exception is caught and logged below.
                Landmark.Domain.MainModule.Entities.FraudAlert fa = Main<Landmark.Domain.MainModule.Entities.FraudAlert>.GetById(Convert.ToUInt32(adc));
                if (fa != null)
                {
                    // The default login user is recorded as modifier before the delete.
                    fa.ModifyByUserId = GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;

                    Main<Landmark.Domain.MainModule.Entities.FraudAlert>.Delete(fa);

                    // The email is built from the in-memory entity, which still holds its values
                    // after the stored row is deleted.
                    SendFraudAlertEmail(Landmark.Domain.MainModule.Entities.FraudEmailType.RemoveComplete, fa);
                }
            }
            catch (Exception ex)
            {
                Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                messageBody.AppendLine(ex.Message);
            }

            AcknowledgeEmailSplashViewMsg();

            return View("~/Views/FraudAlert/AcknowledgeEmailSplashView.cshtml");
        }

        /// <summary>
        /// Adds or removes the unauthenticated marker on the fraud alert name.
        /// </summary>
        /// <param name="fullName">The fraudalert name</param>
        private string AddRemoveAuthenticatedFlagToFullName(bool bAdd, string fullName)
        {
            // Example: "SMITH, JOHN" becomes "SMITH, JOHN__AuthenticatedFlagFalse__", and removal
            // turns it back. Removal replaces every occurrence, so a name marked twice also comes
            // back clean.
            if (bAdd)
            {
                fullName += _unAuthenticatedFlag;
            }
            else
            {
                fullName = fullName.Replace(_unAuthenticatedFlag, string.Empty);
            }

            return fullName;
        }

        /// <summary>
        /// Sets the fixed HTML acknowledgement shown after a verification link is followed; it
        /// contains no request data.
        /// </summary>
        public void AcknowledgeEmailSplashViewMsg()
        {
            var text = new System.Text.StringBuilder();
            text.Append("<div class='alert alert-info' style='width:50%'>");
            text.Append("<strong>");
            text.Append(string.Format("<h4 class='alert-heading'>Email Acknowledgement</h4>"));
            text.Append("</strong>");
            text.Append("<ul>");
            text.Append(string.Format("<li>A response to the verification email has been received.</li>"));
            text.Append(string.Format("<li>A final acknowledgement email has been returned to sender.</li>"));
            text.Append("</ul>");
            text.Append("</div>");

            ViewBag.ReceiptMessageText = text.ToString();
        }

        /// <summary>
        /// Loaded on first use and then reused for the lifetime of this controller instance, which
        /// MVC creates per request.
        /// </summary>
        List<EmailType> _emailTypes = null;
        private List<EmailType> EmailTypes
        {
            get
            {
                if (_emailTypes == null) _emailTypes = Main<EmailType>.GetAll();
                return _emailTypes;
            }
        }

        /// <summary>
        /// Finds the template whose code is "FraudAlertSignUp_" plus the enum name, for example
        /// "FraudAlertSignUp_FirstRemove", ignoring case and spaces. A match with Id 0 counts as
        /// absent, so the built-in text is used.
        /// </summary>
        private EmailType GetFraudAlertEmailType(FraudEmailType etype)
        {
            var rtn = EmailTypes.FirstOrDefault(t => t.Code.NullSafeTrimToLower() == ("FraudAlertSignUp_" + etype.ToString()).NullSafeTrimToLower());
            if (rtn != null && rtn.Id == 0) rtn = null;
            return rtn;
        }
        /// <summary>
        /// Makes sure the alert has a GUID for its link. When one is assigned, the record is saved
        /// with the pending marker on its name, and the in-memory name is left without the marker.
        /// </summary>
        private void UpdateLinkGuidIfNeeded(Landmark.Domain.MainModule.Entities.FraudAlert fa)
        {
            if (fa.LinkGuid.IsEmpty())
            {
                fa.AssignGUIDIfNeeded();
                if (!fa.FullName.Contains(_unAuthenticatedFlag)) fa.FullName = AddRemoveAuthenticatedFlagToFullName(true, fa.FullName);
                Main<Landmark.Domain.MainModule.Entities.FraudAlert>.Change(fa);
                if (fa.FullName.Contains(_unAuthenticatedFlag)) fa.FullName = AddRemoveAuthenticatedFlagToFullName(false, fa.FullName);
            }
        }

        /// <summary>
        /// Builds and sends one email of the given type and returns the mail helper's result, which
        /// Index checks for an "error" prefix. A template, if present, supplies the header, body
        /// and footer expanded with the entity's values. Otherwise built-in HTML (First,
        /// FirstRemove) or plain text (Complete, RemoveComplete) is used, and other types send
        /// nothing.
        /// </summary>
        private string SendFraudAlertEmail(FraudEmailType etype, Landmark.Domain.MainModule.Entities.FraudAlert fa)
        {
            System.Text.StringBuilder messageBody = new System.Text.StringBuilder();

            string subject = Main.Instance().GetSettingValue.PropertyFraudAlertTitle;

            string href;

            string clickHereText;

            string protectionTitle = subject;

            var et = GetFraudAlertEmailType(etype);
            if (et != null)
            {
                subject = et.Subject;
                messageBody.Clear();

                if (etype == FraudEmailType.First)
                {
                    // The registration link is stored on the entity before the header is expanded.
                    fa.Link = GetFALink(fa, true);
                }
                
                messageBody.Append(fa.ReplaceVars(et.Header));
                // For a removal, the body is repeated once per stored alert with the same email.
                // Each copy gets ItemNumber "01", "02" and so on and its own removal link; the
                // header and footer use the requesting entity.
                if(etype== FraudEmailType.FirstRemove)
                {
                    var ix = 0;
                    foreach(var fa2 in  Main<Landmark.Domain.MainModule.Entities.FraudAlert>.GetAll().Where(t => t.EMail.ToLower() == fa.EMail.ToLower()).ToList())
                    {
                        ix++;
                        fa2.ItemNumber = ix.ToString("00");
                        fa2.Link = GetFALink(fa2, false);
                        messageBody.Append(fa2.ReplaceVars( et.Body));
                    }
                }
                else
                    messageBody.Append(fa.ReplaceVars(et.Body));
                
                messageBody.Append(fa.ReplaceVars(et.Footer));

                string subject1 = string.Format("{0} sent to {1}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, fa.FullName);
               
              
                // The template's HTML flag decides whether the body is sent as HTML.
                string rtn = LandmarkWeb.Content.Misc.Misc.SendEmail(subject1, fa.FullName, string.Empty, fa.EMail, subject, messageBody.ToString(), et.IsHtml== true);

                return rtn;
            }
            else // DEFAULT SCRIPTS
            if (etype == FraudEmailType.First)
            {
                // Built-in registration email, used when no FraudAlertSignUp_First template
                // exists. It carries one "click here" link to ValidateFraudAlertRegister.
                messageBody.AppendLine("The " + Main.Instance().GetSettingValue.PropertyFraudAlertTitle + " registration process is nearly complete");
                messageBody.AppendLine("<br /> <br />");
                messageBody.AppendLine("To complete the alert for '" + HttpUtility.HtmlEncode(fa.MonitorValues) + "' ");
                href = Url.Action("ValidateFraudAlertRegister", "FraudAlert") + "/?request=";

                string encryptedFAId = EncryptId(fa);
                // The Base64 token is URL-encoded so '+', '/' and '=' survive the query string;
                // ASP.NET decodes it again when binding request.
                encryptedFAId = System.Web.HttpUtility.UrlEncode(encryptedFAId);

                href += encryptedFAId;

                // NoPortWithForce decides whether the host is written without a port or with the
                // current request's port.
                if (NoPortWithForce())
                    clickHereText = string.Format("<a href='{0}://{1}{2}'>click here </a>", URLScheme(base.HttpContext.Request.Url), base.HttpContext.Request.Url.Host, href);
                else
                    clickHereText = string.Format("<a href='{0}://{1}:{2}{3}'>click here </a>", URLScheme(base.HttpContext.Request.Url), base.HttpContext.Request.Url.Host, base.HttpContext.Request.Url.Port, href);
                messageBody.AppendLine(clickHereText + ".");

                messageBody.AppendLine("<br /> <br />");
                messageBody.AppendLine("Once the alert is active, a final confirmation email will be sent.");
                subject = string.Format("{0} Verification Creation from {1} {2}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, Main.Instance().GetSettingValue.GetCountyName(), Main.Instance().GetSettingValue.CustomerType);

                protectionTitle = string.Format("{0} sent to {1}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, fa.FullName);
                return LandmarkWeb.Content.Misc.Misc.SendEmail(protectionTitle, fa.FullName, string.Empty, fa.EMail, subject, messageBody.ToString(), true);
            }
            else
            if(etype== FraudEmailType.FirstRemove)
            {
                // Built-in removal email: one numbered entry and removal link per stored alert
                // sharing the requester's email, for example "01. …" and "02. …".
                messageBody.AppendLine("The " + Main.Instance().GetSettingValue.PropertyFraudAlertTitle + " removal process is nearly complete");
                messageBody.AppendLine("<br />");
                messageBody.AppendLine("To complete the alert removal.  Click on the link for each property that is to no longer be monitored.");
                messageBody.AppendLine("<br /> <br />");
                var ix = 0;
                foreach (var fa2 in Main<Landmark.Domain.MainModule.Entities.FraudAlert>.GetAll().Where(t => t.EMail.ToLower() == fa.EMail.ToLower()).ToList())
                {
                    ix++;
                    // MonitorValues are HTML-encoded because this body is sent as HTML.
                    messageBody.AppendLine(string.Format("{0}. {1}",ix.ToString("00"),HttpUtility.HtmlEncode(fa2.MonitorValues)));
                    href = Url.Action("ValidateFraudAlertUnRegister", "FraudAlert") + "/?request=";

                    string encryptedFAId = EncryptId(fa2);
                    encryptedFAId = System.Web.HttpUtility.UrlEncode(encryptedFAId);

                    href += encryptedFAId;

                    if (NoPortWithForce())
                        clickHereText = string.Format("<a href='{0}://{1}{2}'>click here to remove</a>", URLScheme(base.HttpContext.Request.Url), base.HttpContext.Request.Url.Host, href);
                    else
                        clickHereText = string.Format("<a href='{0}://{1}:{2}{3}'>click here to remove</a>", URLScheme(base.HttpContext.Request.Url), base.HttpContext.Request.Url.Host, base.HttpContext.Request.Url.Port, href);
                    messageBody.AppendLine(clickHereText + ".");

                    messageBody.AppendLine("<br /> <br />");
                }
                subject = string.Format("{0} Verification Removal from {1} {2}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, Main.Instance().GetSettingValue.GetCountyName(), Main.Instance().GetSettingValue.CustomerType);

                protectionTitle = string.Format("{0} sent to {1}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, fa.FullName);
                return LandmarkWeb.Content.Misc.Misc.SendEmail(protectionTitle, fa.FullName, string.Empty, fa.EMail, subject, messageBody.ToString(), true);
            }
            else
            if (etype == FraudEmailType.Complete)
            {
                // Built-in completion email, sent as plain text, so MonitorValues are inserted
                // unencoded.
                messageBody.AppendLine("The " + Main.Instance().GetSettingValue.PropertyFraudAlertTitle + " registration process is complete.");
                messageBody.AppendLine(string.Empty);

                string messageBodyStart = string.Format("A confirmation alert will be sent to {0} when a document is filed when '{1}'.", fa.EMail, fa.MonitorValues);

                messageBody.AppendLine(messageBodyStart);

                subject = string.Format("{0} Verification Creation Complete from {1} {2}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, Main.Instance().GetSettingValue.GetCountyName(), Main.Instance().GetSettingValue.CustomerType);
                return LandmarkWeb.Content.Misc.Misc.SendEmail(protectionTitle, fa.FullName, string.Empty, fa.EMail, subject, messageBody.ToString(), false);
            }
            else
            if (etype == FraudEmailType.RemoveComplete)
            {
                // Built-in removal confirmation, also plain text, built from the already-deleted
                // entity's values.
                messageBody.AppendLine(Main.Instance().GetSettingValue.PropertyFraudAlertTitle + " Removal Process Complete Confirmation");
                messageBody.AppendLine("Email " + fa.EMail + ", is no longer associated with " + fa.MonitorValues + ".");

                subject = string.Format("{0} Verification Removal Complete from {1} {2}.", Main.Instance().GetSettingValue.PropertyFraudAlertTitle, Main.Instance().GetSettingValue.GetCountyName(), Main.Instance().GetSettingValue.CustomerType);
                return LandmarkWeb.Content.Misc.Misc.SendEmail(protectionTitle, fa.FullName, string.Empty, fa.EMail, subject, messageBody.ToString(), false);
            }
            else
            {
                // Any other type sends nothing; the empty string counts as success in Index.
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds the HTML anchor for a verification link: a register or unregister action URL,
        /// followed by "/?request=" and the URL-encoded Base64 GUID, with host and optional port
        /// taken from the current request.
        /// </summary>
        private string GetFALink(Landmark.Domain.MainModule.Entities.FraudAlert fa, bool register, string clickHereText = "")
        {
            string href;
            string url;
            // EncryptId may assign and save a GUID first, so calling this for an alert without one
            // changes the stored record.
            string encryptedFAId = EncryptId(fa);

            if (register) {
                href = Url.Action("ValidateFraudAlertRegister", "FraudAlert") + "/?request=";
                // Link text defaults per direction when the caller passes none.
                if (clickHereText.IsEmpty()) clickHereText = "click here";
            }
            else
            {
                href = Url.Action("ValidateFraudAlertUnRegister", "FraudAlert") + "/?request=";
                if (clickHereText.IsEmpty()) clickHereText = "click here to remove";
            }
            encryptedFAId = System.Web.HttpUtility.UrlEncode(encryptedFAId);

            href += encryptedFAId;

            // Same port rule as the built-in emails, so template and default links have the same
            // shape.
            if (NoPortWithForce())
                url = string.Format("<a href='{0}://{1}{2}'>{3}</a>", URLScheme(base.HttpContext.Request.Url), base.HttpContext.Request.Url.Host, href, clickHereText);
            else
                url = string.Format("<a href='{0}://{1}:{2}{3}'>{4}</a>", URLScheme(base.HttpContext.Request.Url), base.HttpContext.Request.Url.Host, base.HttpContext.Request.Url.Port, href, clickHereText);
            return url;
        }

        public FraudAlertController() { }
        /// <summary>
        /// Signature shared by ValidateCreate and ValidateRemove, so ValidateViewInput can pick one
        /// by button name and call it once.
        /// </summary>
        private delegate bool inputValidation(Landmark.Domain.MainModule.Entities.FraudAlert fa, FormCollection form);
    }
}
