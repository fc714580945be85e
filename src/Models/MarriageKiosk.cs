/*
 * Holds one marriage or civil-union kiosk form. It keeps two kinds of state: field definitions
 * (DocumentTypeField) taken from the kiosk document type, and each party's posted values as plain
 * strings. The kiosk title decides between civil and marriage mode, and that mode picks the
 * document code and source type. The Validate methods clear the list they are given, may rewrite
 * name fields in place, and append messages. State and court drop lists are numbered SelectLists
 * whose Id is the 1-based position. The selected-index methods turn a posted Id back into text,
 * and the Convert methods do the reverse, recording unknown text in static per-session write-in
 * lists shared by all requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Configuration;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb;
using LandmarkWeb.Controllers;
using LandmarkWeb.Content.Misc;
using System.Collections.ObjectModel;
using Landmark.ServiceAgents;
using Landmark.Domain.MainModule.Entities.Business;

namespace LandmarkWeb.Models
{

    public class MarriageKiosk
    {
        #region Class variables

        /// <summary>
        /// Document type codes returned by the two Devired-from-title methods: the first in
        /// marriage mode, the second when IsCivil accepts kioskTitle.
        /// </summary>
        private const string cMarriageKioskDocType = "MarriageKiosk";
        private const string cCivilUnionKioskDocType = "MarriageCivilUnionKiosk";

        /// <summary>
        /// Key that separates this form's write-in entries inside the static session lists;
        /// SetSessionId fills it only once.
        /// </summary>
        public string sessionId { get; set; }

        /// <summary>
        /// Decides civil versus marriage mode through IsCivil; SetKioskTitleAndPreferredLanguage
        /// fills it only while it is blank.
        /// </summary>
        public string kioskTitle { get; set; }

        /// <summary>
        /// Name of the view for this kiosk. The base class returns Index, and subclasses return
        /// full view paths.
        /// </summary>
        public virtual string View { get { return "Index"; } }

        /// <summary>
        /// Field definitions assigned by CopyDocumentDataFieldsToDefaultKioskDataModel. Each one
        /// stays null when the document type has no matching field.
        /// </summary>
        public DocumentTypeField notes { get; set; }
        public DocumentTypeField numberOfPages { get; set; }
        public DocumentTypeField fileDate { get; set; }
        public DocumentTypeField dateLicenseEffect { get; set; }
        public DocumentTypeField marriageDate { get; set; }

        public DocumentTypeField groomFirstName { get; set; }
        public DocumentTypeField groomMiddleName { get; set; }
        public DocumentTypeField groomLastName { get; set; }
        public DocumentTypeField groomSuffixName { get; set; }
        public DocumentTypeField groomBirthName { get; set; }
        public DocumentTypeField groomRace { get; set; }
        public DocumentTypeField groomStreetAddress { get; set; }
        public DocumentTypeField groomCity { get; set; }
        public DocumentTypeField groomState { get; set; }
        public DocumentTypeField groomCounty { get; set; }
        public DocumentTypeField groomZip { get; set; }
        public DocumentTypeField groomPhone { get; set; }
        public DocumentTypeField groomDateOfBirth { get; set; }
        public DocumentTypeField groomBirthStateOrCountry { get; set; }
        public DocumentTypeField groomPreviouslyMarried { get; set; }
        public DocumentTypeField groomDatePrevious { get; set; }
        public DocumentTypeField groomSSN { get; set; }
        public DocumentTypeField groomLastMarriageEndedBy { get; set; }
        public DocumentTypeField groomEverMarried { get; set; }
        public DocumentTypeField groomMarriages { get; set; }

        public DocumentTypeField brideFirstName { get; set; }
        public DocumentTypeField brideMiddleName { get; set; }
        public DocumentTypeField brideLastName { get; set; }
        public DocumentTypeField brideSuffixName { get; set; }
        public DocumentTypeField brideMaidenName { get; set; }
        public DocumentTypeField brideCity { get; set; }
        public DocumentTypeField brideCounty { get; set; }
        public DocumentTypeField brideState { get; set; }
        public DocumentTypeField brideBirthState { get; set; }
        public DocumentTypeField brideSSN { get; set; }
        public DocumentTypeField brideRace { get; set; }
        public DocumentTypeField brideMarriages { get; set; }
        public DocumentTypeField brideMarriageEnded { get; set; }
        public DocumentTypeField brideDOB { get; set; }
        public DocumentTypeField brideEverMarried { get; set; }
        public DocumentTypeField brideStreetAddress { get; set; }
        public DocumentTypeField brideZip { get; set; }
        public DocumentTypeField bridePhone { get; set; }
        public DocumentTypeField brideDateMarriageEnded { get; set; }
        public DocumentTypeField expirationDate { get; set; }

        /// <summary>
        /// Groom values as posted, held as raw strings. ValidateGroom may rewrite the name fields,
        /// grmDOB and grmDatePrevMarEnd in place.
        /// </summary>
        public string grmFirstName { get; set; }
        public string grmMiddleName { get; set; }
        public string grmLastName { get; set; }
        public string grmSuffixName { get; set; }
        public string grmBirthName { get; set; }
        public string grmRace { get; set; }
        public string grmSSN { get; set; }
        public string grmStreetAddress { get; set; }
        public string grmCity { get; set; }
        public string grmState { get; set; }
        public string grmCounty { get; set; }
        public string grmZip { get; set; }
        public string grmPhone { get; set; }
        public string grmDOB { get; set; }
        public string grmBirthState { get; set; }
        public bool grmEverMarried { get; set; }
        public string grmDatePrevMarEnd { get; set; }
        public string grmPrevEnded { get; set; }
        public string grmPrevMarried { get; set; }

        /// <summary>
        /// Bride values as posted, parallel to the grm properties. LoadMarriageDictionary pairs
        /// each posted name with its field definition.
        /// </summary>
        public string brdFName { get; set; }
        public string brdMidName { get; set; }
        public string brdLName { get; set; }
        public string brdMaidenName { get; set; }
        public string brdSuffixName { get; set; }
        public string brdRace { get; set; }
        public string brdSSN { get; set; }
        public string brdAddress { get; set; }
        public string brdCity { get; set; }
        public string brdState { get; set; }
        public string brdCounty { get; set; }
        public string brdZip { get; set; }
        public string brdPhone { get; set; }
        public string brdDOB { get; set; }
        public string brdBirthState { get; set; }
        public bool brdEverMarried { get; set; }
        public string brdPrevMarried { get; set; }
        public string brdDatePrevMarEnd { get; set; }
        public string brdPrevEnded { get; set; }
        public string MarriageKioskParty1LegalInfo { get; set; }
        public string MarriageKioskParty2LegalInfo { get; set; }

        public string ReCaptchaError { get; set; }

        /// <summary>
        /// Language used for state names and combo values. GetTextFromSelectedIndex treats
        /// eNotApplicable as English.
        /// </summary>
        public MarriageKioskLanguage.ePreferredLanguage PreferredLanguage { get; set; }

        /// <summary>
        /// Static, so one collection is shared by every kiosk instance and every request.
        /// </summary>
        public static NameValueCollection scStatesAppendList { get; set; }


        #endregion

        /// <summary>
        /// Keeps the first non-blank session id and ignores later calls, so write-in entries stay
        /// tied to one id for the life of the model.
        /// </summary>
        public void SetSessionId(string sessionId)
        {
            if (string.IsNullOrWhiteSpace(this.sessionId))
            {
                this.sessionId = sessionId;
            }
        }

        /// <summary>
        /// True when the title contains CIVIL in any case, or when it equals the configured
        /// civil-union title after both are trimmed and lower-cased. For a null title the
        /// null-conditional comparison with 0 is false, so only the second test can match.
        /// </summary>
        public static bool IsCivil(string kioskTitle)
        {
            return (kioskTitle?.IndexOf("CIVIL", StringComparison.CurrentCultureIgnoreCase) >= 0 || Main.Instance().GetSettingValue.WebCivilUnionTitle().NullSafeTrimToLower() == kioskTitle.NullSafeTrimToLower());
        }

        #region Class methods

        /// <summary>
        /// Sets the title only when none is set yet. A blank URL title falls back to the configured
        /// marriage title. Any title IsCivil accepts is replaced by the configured civil-union
        /// title, so later checks and displays all see that one spelling. The preferred language is
        /// not changed here.
        /// </summary>
        public virtual void SetKioskTitleAndPreferredLanguage(string titleFromUrl)
        {
            if (string.IsNullOrWhiteSpace(this.kioskTitle))
            {
                this.kioskTitle = titleFromUrl;
                if (string.IsNullOrWhiteSpace(titleFromUrl))
                {
                    this.kioskTitle = Main.Instance().GetSettingValue.WebMarriageKioskTitle();
                }
                else if (IsCivil(this.kioskTitle))
                {
                    this.kioskTitle = Main.Instance().GetSettingValue.WebCivilUnionTitle();
                }
            }
        }

        /// <summary>
        /// Returns MarriageCivilUnionKiosk when IsCivil accepts kioskTitle, and MarriageKiosk
        /// otherwise.
        /// </summary>
        public virtual string GetDocumentCodeDeviredFromTitle()
        {
            string result = cMarriageKioskDocType;
            if (IsCivil(this.kioskTitle))
            {
                result = cCivilUnionKioskDocType;
            }
            return result;
        }

        /// <summary>
        /// Gives the same two values as GetDocumentCodeDeviredFromTitle, for use as the source
        /// type.
        /// </summary>
        public virtual string GetSourceTypeDeviredFromTitle()
        {
            string result = cMarriageKioskDocType;
            if (IsCivil(this.kioskTitle))
            {
                result = MarriageKiosk.cCivilUnionKioskDocType;
            }
            return result;
        }

        /// <summary>
        /// Empty in this class; ValidateBothParties and subclass constructors call it.
        /// </summary>
        private void TrimAll()
        {
        }

        /// <summary>
        /// Base check of both parties: runs TrimAll and clears the list, so it reports no errors.
        /// </summary>
        public virtual void ValidateBothParties(List<string> errorBothPartiesFromController)
        {
            TrimAll();
            errorBothPartiesFromController.Clear();
        }

        /// <summary>
        /// Clears the list, then appends one message per problem found; an empty list afterwards
        /// means the groom data passed. A missing MarriageKiosk document type or Web_Cashier user
        /// is reported as an ordinary message. Name fields may be rewritten in place.
        /// </summary>
        public virtual void ValidateGroom(List<string> errorGroomFromController)
        {
            errorGroomFromController.Clear();
                    var documentTypes = MvcApplication.DocumentTypes.OrderBy(x => x.Description).ToList();
                    // The types are sorted by description first, so if several types share the
                    // code, the one whose description sorts first is used. The code comparison
                    // trims and lower-cases.
                    var marriageKioskDocumentType = documentTypes.FirstOrDefault(t => t.Code.NullSafeTrim().ToLower() == "marriagekiosk");
                    if (marriageKioskDocumentType == null)
                        errorGroomFromController.Add("Document Type 'MarriageKiosk' does not exist.");
                    else
                    {
                        // Each name check runs only when the document type defines that field and
                        // gives it a non-empty ValidCharacters pattern.
                        DocumentTypeField documentTypeField = MvcApplication.GetGroomLastNameField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {

                            // ValidCharacters is used as a regex. If it matches anywhere in the
                            // trimmed, upper-cased name, every match is deleted, the property
                            // takes the remainder, and the user is asked to review. For example,
                            // the pattern [0-9] turns 'Smith2' into 'SMITH'. A name with no match
                            // keeps its original case and spacing.
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(grmLastName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(grmLastName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorGroomFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    grmLastName = unMatchedInput;
                                }
                            }
                        }

                        // Same removal rule for the groom's first name.
                        documentTypeField = MvcApplication.GetGroomFirstNameField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(grmFirstName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(grmFirstName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorGroomFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    grmFirstName = unMatchedInput;
                                }
                            }
                        }

                        // Same removal rule for the middle name.
                        documentTypeField = MvcApplication.GetGroomMiddleNameField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(grmMiddleName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(grmMiddleName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorGroomFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    grmMiddleName = unMatchedInput;
                                }
                            }
                        }

                        // Same removal rule for the name suffix.
                        documentTypeField = MvcApplication.GetGroomNameSuffixField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(grmSuffixName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(grmSuffixName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorGroomFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    grmSuffixName = unMatchedInput;
                                }
                            }
                        }
                    }

                    // Compared case-insensitively on the trimmed user name. A missing user is
                    // reported but does not stop the date and phone checks below.
                    var Web_Cashier = MvcApplication.Users.FirstOrDefault(t => t.UserName.NullSafeTrim().ToLower() == "web_cashier".ToLower());
                    if (Web_Cashier == null)
                        errorGroomFromController.Add("User 'Web_Cashier' does not exist.");
                
            // The DOB is normalized and stored back before it is checked, so ValidateBride's
            // age-difference test later sees the formatted value.
            grmDOB = LandmarkWeb.Content.Misc.Misc.FormatDateString(grmDOB);
            if (!LandmarkWeb.Content.Misc.Misc.IsValidDate(grmDOB))
            {
                errorGroomFromController.Add("DOB is Invalid. mm/dd/yyyy");
            }
            else
            {
                // The DOB is parsed with Convert.ToDateTime, which uses the current culture, and
                // measured up to the current time.
                int age = LandmarkWeb.Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(grmDOB), DateTime.Now);

                // Age must fall between the configured minimum and 150. With a minimum of 18, ages
                // 18 to 150 pass, and 17 gives 'Age of 17 is Invalid'.
                if (age < Main.Instance().GetSettingValue.GetMinimumAgeStateAllowsMarriage() || age > 150)
                {
                    errorGroomFromController.Add("Age of " + age.ToString() + " is Invalid");
                }
            }

            // Null means the field was not posted, and it is skipped. An empty string after
            // formatting is also accepted. Any other text must be a valid date.
            if (grmDatePrevMarEnd != null)
            {
                grmDatePrevMarEnd = LandmarkWeb.Content.Misc.Misc.FormatDateString(grmDatePrevMarEnd);
                if (grmDatePrevMarEnd != String.Empty && !LandmarkWeb.Content.Misc.Misc.IsValidDate(grmDatePrevMarEnd))
                {
                    errorGroomFromController.Add("Date Previous Marriage Ended is Invalid");
                }
                else if (grmDatePrevMarEnd != String.Empty)
                {
                    // A valid end date more than 100 years in the past is rejected, and the
                    // message includes the year count.
                    int yearstart = LandmarkWeb.Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(grmDatePrevMarEnd), DateTime.Now);

                    if (yearstart > 100)
                    {
                        errorGroomFromController.Add("Date Previous Marriage Ended is Invalid. (" + yearstart.ToString() + " years ago.)");
                    }
                }
            }

            // Phone is optional: null or empty passes, and any other text must satisfy
            // IsPhoneNumber.
            if (grmPhone != null)
            {
                if (grmPhone != string.Empty && !LandmarkWeb.Content.Misc.Misc.IsPhoneNumber(grmPhone))
                {
                    errorGroomFromController.Add("Phone Number is Invalid");
                }
            }
        }

        /// <summary>
        /// Mirrors ValidateGroom for the bride fields, without the Web_Cashier check. At the end it
        /// adds an age-difference check that uses both parties' dates of birth.
        /// </summary>
        public virtual void ValidateBride(List<string> errorBrideFromController)
        {
            errorBrideFromController.Clear();
                    var documentTypes = MvcApplication.DocumentTypes.OrderBy(x => x.Description).ToList();
                    var marriageKioskDocumentType = documentTypes.FirstOrDefault(t => t.Code.NullSafeTrim().ToLower() == "marriagekiosk");
                    if (marriageKioskDocumentType == null)
                        errorBrideFromController.Add("Document Type 'MarriageKiosk' does not exist.");
                    else
                    {
                        // Same ValidCharacters removal as for the groom, applied in turn to the
                        // last, first and middle names and the suffix.
                        DocumentTypeField documentTypeField = MvcApplication.GetBrideLastNameField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(brdLName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(brdLName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorBrideFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    brdLName = unMatchedInput;
                                }
                            }

                        }

                        documentTypeField = MvcApplication.GetBrideFirstNameField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(brdFName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(brdFName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorBrideFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    brdFName = unMatchedInput;
                                }
                            }
                        }

                        documentTypeField = MvcApplication.GetBrideMiddleNameField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(brdMidName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(brdMidName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorBrideFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    brdMidName = unMatchedInput;
                                }
                            }
                        }

                        documentTypeField = MvcApplication.GetBrideNameSuffixField(marriageKioskDocumentType);
                        if (documentTypeField != null)
                        {
                            if (!documentTypeField.ValidCharacters.IsEmpty())
                            {
                                Match m = Regex.Match(brdSuffixName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters);
                                if (m.Success)
                                {
                                    string unMatchedInput = Regex.Replace(brdSuffixName.NullSafeTrimToUpper(), documentTypeField.ValidCharacters, string.Empty);
                                    errorBrideFromController.Add(documentTypeField.Prompt + " contained invalid characters that were removed - please review " + documentTypeField.Prompt + " and submit again.");
                                    brdSuffixName = unMatchedInput;
                                }
                            }
                        }
                    }
            
            // The bride DOB is normalized and stored back before the validity and age checks, as
            // on the groom side.
            brdDOB = LandmarkWeb.Content.Misc.Misc.FormatDateString(brdDOB);
            if (!LandmarkWeb.Content.Misc.Misc.IsValidDate(brdDOB))
            {
                errorBrideFromController.Add("DOB is Invalid. mm/dd/yyyy");
            }
            else
            {
                int age = LandmarkWeb.Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(brdDOB), DateTime.Now);

                // Same age range rule as for the groom: from the configured minimum up to 150.
                if (age < Main.Instance().GetSettingValue.GetMinimumAgeStateAllowsMarriage() || age > 150)
                {
                    errorBrideFromController.Add("Age of " + age.ToString() + " is Invalid");
                }
            }


            if (brdDatePrevMarEnd != null)
            {
                brdDatePrevMarEnd = LandmarkWeb.Content.Misc.Misc.FormatDateString(brdDatePrevMarEnd);
                // The formatted value is trimmed before the emptiness test here, so
                // whitespace-only text counts as empty.
                if (brdDatePrevMarEnd.Trim() != String.Empty && !LandmarkWeb.Content.Misc.Misc.IsValidDate(brdDatePrevMarEnd))
                {
                    errorBrideFromController.Add("Date Previous Marriage Ended is Invalid");
                }
                else if (brdDatePrevMarEnd.Trim() != String.Empty)
                {
                    int yearStart = LandmarkWeb.Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(brdDatePrevMarEnd), DateTime.Now);

                    if (yearStart > 100)
                    {
                        errorBrideFromController.Add("Date Previous Marriage Ended is Invalid. (" + yearStart.ToString() + " years ago.)");
                    }
                }
            }

            if (brdPhone != null)
            {
                if (brdPhone != string.Empty && !LandmarkWeb.Content.Misc.Misc.IsPhoneNumber(brdPhone))
                {
                    errorBrideFromController.Add("Phone Number is Invalid");
                }
            }

            // Runs only when both dates pass IsValidDate. grmDOB is checked as currently stored,
            // which is the formatted form only if ValidateGroom has already run.
            if (LandmarkWeb.Content.Misc.Misc.IsValidDate(brdDOB) && LandmarkWeb.Content.Misc.Misc.IsValidDate(grmDOB))
            {
                // Both limits come from settings;
                // IndexField.DatesGreaterThanYearSpanAndLessThanMinAge makes the actual decision.
                int minimumAgeNotRequireGuardian = Main.Instance().GetSettingValue.GetMinimumAgeNotToRequireGuardian();
                int maximumYearAgeDifferenceFromWebSetting = Main.Instance().GetSettingValue.MaximumYearAgeDifference;

                DateTime theBrdDOB;
                DateTime.TryParse(brdDOB, out theBrdDOB);
                DateTime theGrmDOB;
                DateTime.TryParse(grmDOB, out theGrmDOB);

                if (Landmark.Domain.MainModule.Entities.Business.IndexField.DatesGreaterThanYearSpanAndLessThanMinAge(theBrdDOB, theGrmDOB, maximumYearAgeDifferenceFromWebSetting, minimumAgeNotRequireGuardian))
                {
                    // The configured message is a template. {agedif} becomes the computed
                    // difference and {maxage} the configured maximum, so 'Gap {agedif} over
                    // {maxage}' with 12 and 10 becomes 'Gap 12 over 10'.
                    string errorAgeDiff = Main.Instance().GetSettingValue.MaximumYearAgeDifferenceWebMessage;
                    errorAgeDiff = errorAgeDiff.Replace("{agedif}", Landmark.Domain.MainModule.Entities.Business.IndexField.AgeDifference(theBrdDOB, theGrmDOB, maximumYearAgeDifferenceFromWebSetting, minimumAgeNotRequireGuardian).ToString());
                    errorAgeDiff = errorAgeDiff.Replace("{maxage}", maximumYearAgeDifferenceFromWebSetting.ToString());
                    errorBrideFromController.Add(errorAgeDiff);
                }
            }

        }

        /// <summary>
        /// Walks every field of docType, rewrites its prompt texts, and stores the field in the
        /// matching property. The prompt changes are written onto docType's own field objects, so a
        /// second call on the same DocumentType wraps the Spanish prompt again.
        /// </summary>
        public virtual void CopyDocumentDataFieldsToDefaultKioskDataModel(Landmark.Domain.MainModule.Entities.DocumentType docType, List<string> ErrorGroomFromController)
        {
            // move data structure to view model
            foreach (var documentTypeField in docType.DocumentTypeFields)
            {
                if (!string.IsNullOrWhiteSpace(documentTypeField.SpanishPrompt))
                {
                    // A Spanish prompt of 'Nombre' becomes ' (Nombre)', including the leading
                    // space.
                    documentTypeField.SpanishPrompt = string.Format(" ({0})",
                        documentTypeField.SpanishPrompt.ToString());
                }

                // create english name and english inline help
                if (!string.IsNullOrWhiteSpace(documentTypeField.Prompt))
                {
                    var engprompt = string.Empty;
                    if (documentTypeField.EnglishPromptHelper != null)
                        engprompt = documentTypeField.EnglishPromptHelper.ToString();

                    string spnPrompt = string.Empty;
                    if (documentTypeField.SpanishPromptHelper != null)
                        spnPrompt = documentTypeField.SpanishPromptHelper.ToString();

                    // The English helper is rewritten only when a Spanish helper exists. 'First
                    // name' with 'Nombre' gives 'First name (Nombre)', and a missing English
                    // helper gives ' (Nombre)'.
                    if (spnPrompt != String.Empty)
                        documentTypeField.EnglishPromptHelper = string.Format("{0} ({1})", engprompt, spnPrompt);
                }

                var fieldName = string.Empty;
                // Lower-cases only the first letter so the name lines up with the case labels:
                // 'TextField1' becomes 'textField1'. An empty name matches no label.
                if (documentTypeField.FieldName.Length > 0) fieldName = documentTypeField.FieldName.Substring(0, 1).ToLower() + documentTypeField.FieldName.Substring(1);
                // Each property accepts either a generic storage column name (textFieldN,
                // dateFieldN, comboFieldN, bitFieldN) or a descriptive name. Fields matching no
                // label are ignored. If two fields map to the same property, the later one in
                // docType's order wins.
                switch (fieldName)
                {
                    case "notes":
                        this.notes = documentTypeField;
                        break;
                    case "pageCount":
                        this.numberOfPages = documentTypeField;
                        break;
                    case "fileDate":
                        this.fileDate = documentTypeField;
                        break;
                    case "dateField3":
                        this.dateLicenseEffect = documentTypeField;
                        break;
                    case "dateField5":
                    case "marriageDate":
                        this.marriageDate = documentTypeField;
                        break;
                    case "textField1":
                    case "groomFirstName":
                        this.groomFirstName = documentTypeField;
                        break;
                    case "textField12":
                    case "groomMiddleName":
                        this.groomMiddleName = documentTypeField;
                        break;
                    case "textField13":
                    case "groomLastName":
                        this.groomLastName = documentTypeField;
                        break;
                    case "textField21":
                    case "groomCity":
                        this.groomCity = documentTypeField;
                        break;
                    case "textField14":
                    case "groomCounty":
                         this.groomCounty = documentTypeField;
                        break;
                    case "textField16":
                    case "groomState":
                        this.groomState = documentTypeField;
                        break;
                    case "textField17":
                    case "groomBirthStateOrCountry":
                        this.groomBirthStateOrCountry = documentTypeField;
                        break;
                    case "textField7":
                    case "groomSSN":
                        this.groomSSN = documentTypeField;
                        break;
                    case "comboField1":
                    case "groomRace":
                        this.groomRace = documentTypeField;
                        break;
                    case "textField8":
                    case "groomMarriages":
                        this.groomMarriages = documentTypeField;
                        break;
                    case "comboField2":
                    case "groomLastMarriageEndedBy":
                        this.groomLastMarriageEndedBy = documentTypeField;
                        break;
                    case "dateField1":
                    case "groomDateOfBirth":
                    case "groomDOB":
                        this.groomDateOfBirth = documentTypeField;
                        break;
                    case "bitField1":
                    case "groomEverMarried":
                        this.groomEverMarried = documentTypeField;
                        break;
                    case "textField18":
                    case "brideFirstName":
                        this.brideFirstName = documentTypeField;
                        break;
                    case "textField19":
                    case "brideMiddleName":
                        this.brideMiddleName = documentTypeField;
                        break;
                    case "textField10":
                    case "brideLastName":
                        this.brideLastName = documentTypeField;
                        break;
                    case "textField2":
                    case "brideMaidenName":
                        this.brideMaidenName = documentTypeField;
                        break;
                    case "textField3":
                    case "brideCity":
                        this.brideCity = documentTypeField;
                        break;
                    case "textField4":
                    case "brideCounty":
                        this.brideCounty = documentTypeField;
                        break;
                    case "textField5":
                    case "brideState":
                        this.brideState = documentTypeField;
                        break;
                    case "textField6":
                    case "brideBirthState":
                        this.brideBirthState = documentTypeField;
                        break;
                    case "textField9":
                    case "brideSSN":
                        this.brideSSN = documentTypeField;
                        break;
                    case "comboField3":
                    case "brideRace":
                        this.brideRace = documentTypeField;
                        break;
                    case "textField11":
                    case "brideMarriages":
                        this.brideMarriages = documentTypeField;
                        break;
                    case "comboField4":
                    case "brideMarriageEnded":
                        this.brideMarriageEnded = documentTypeField;
                        break;
                    case "dateField2":
                    case "brideDateOfBirth":
                    case "brideDOB":
                        this.brideDOB = documentTypeField;
                        break;
                    case "bitField2":
                    case "brideEverMarried":
                        this.brideEverMarried = documentTypeField;
                        break;
                    case "dateField4":
                    case "expirationDate":
                        this.expirationDate = documentTypeField;
                        break;
                    case "textField20":
                    case "groomSuffixName":
                        this.groomSuffixName = documentTypeField;
                        break;
                    case "textField15":
                    case "groomStreetAddress":
                        this.groomStreetAddress = documentTypeField;
                        break;
                    case "textField22":
                    case "brideStreetAddress":
                        this.brideStreetAddress = documentTypeField;
                        break;
                    case "textField23":
                    case "groomZip":
                        this.groomZip = documentTypeField;
                        break;
                    case "textField24":
                    case "groomPhone":
                        this.groomPhone = documentTypeField;
                        break;
                    case "dateField6":
                    case "groomDatePrevious":
                        this.groomDatePrevious = documentTypeField;
                        break;
                    case "textField26":
                    case "brideZip":
                        this.brideZip = documentTypeField;
                        break;
                    case "textField27":
                    case "bridePhone":
                        this.bridePhone = documentTypeField;
                        break;
                    case "dateField7":
                    case "brideDateMarriageEnded":
                        this.brideDateMarriageEnded = documentTypeField;
                        break;
                    case "textField28":
                    case "groomBirthName":
                        this.groomBirthName = documentTypeField;
                        break;
                    case "textField29":
                    case "brideSuffixName":
                        this.brideSuffixName = documentTypeField;
                        break;
                }
            }
        }

        /// <summary>
        /// This class reports nothing and returns an empty builder.
        /// </summary>
        public virtual StringBuilder VerifyDocumentTypeFieldHasBeenSetup(Landmark.Domain.MainModule.Entities.DocumentType docType)
        {
            StringBuilder errorOut = new StringBuilder();

            return errorOut;
        }

        /// <summary>
        /// Converts the four state and birth-state values on doc from the posted drop-list Id to a
        /// code or description, using GetTextFromSelectedIndex. Blank values become null and are
        /// not converted. webDocType is not read.
        /// </summary>
        public virtual void CopyViewModelToDocumentDataFields(DocumentType webDocType, Landmark.Domain.MainModule.Entities.Document doc)
        {
                #region convert selected Index to Code for State

                if (string.IsNullOrWhiteSpace(doc.GroomState))
                {
                    doc.GroomState = null;
                }
                if (doc.GroomState != null)
                {
                    doc.GroomState = GetTextFromSelectedIndex(doc.GroomState.ToString());
                }

                if (string.IsNullOrWhiteSpace(doc.GroomBirthStateOrCountry))
                {
                    doc.GroomBirthStateOrCountry = null;
                }
                if (doc.GroomBirthStateOrCountry != null)
                {
                    doc.GroomBirthStateOrCountry = GetTextFromSelectedIndex(doc.GroomBirthStateOrCountry.ToString());
                }

                if (string.IsNullOrWhiteSpace(doc.BrideState))
                {
                    doc.BrideState = null;
                }
                if (doc.BrideState != null)
                {
                    doc.BrideState = GetTextFromSelectedIndex(doc.BrideState.ToString());
                }

                if (string.IsNullOrWhiteSpace(doc.BrideBirthStateOrCountry))
                {
                    doc.BrideBirthStateOrCountry = null;
                }
                if (doc.BrideBirthStateOrCountry != null)
                {
                    doc.BrideBirthStateOrCountry = GetTextFromSelectedIndex(doc.BrideBirthStateOrCountry.ToString());
                }

                #endregion

        }

        /// <summary>
        /// Pairs each posted property name with the field definition found by
        /// CopyDocumentDataFieldsToDefaultKioskDataModel, so callers can look up prompts, masks and
        /// rules by form key. Values are null for fields the document type lacks. Some keys differ
        /// in wording from their fields, such as grmDatePrevMarEnd, which maps to
        /// groomDatePrevious.
        /// </summary>
        public virtual Dictionary<string, DocumentTypeField> LoadMarriageDictionary()
        {
            var marriageDict = new Dictionary<string, DocumentTypeField>()
                                   {
                                       {"grmFirstName", groomFirstName},
                                       {"grmMiddleName", groomMiddleName},
                                       {"grmLastName", groomLastName},
                                       {"grmSuffixName", groomSuffixName},
                                       {"grmBirthName", groomBirthName},
                                       {"grmRace", groomRace},
                                       {"grmSSN", groomSSN},
                                       {"grmStreetAddress", groomStreetAddress},
                                       {"grmCity", groomCity},
                                       {"grmState", groomState},
                                       {"grmCounty", groomCounty},
                                       {"grmZip", groomZip},
                                       {"grmPhone", groomPhone},
                                       {"grmDOB", groomDateOfBirth},
                                       {"grmBirthState", groomBirthStateOrCountry},
                                       {"grmEverMarried", groomEverMarried},
                                       {"grmDatePrevMarEnd", groomDatePrevious},
                                       {"grmPrevEnded", groomLastMarriageEndedBy},
                                       {"grmPrevMarried", groomMarriages},
                                       {"brdFName", brideFirstName},
                                       {"brdMidName", brideMiddleName},
                                       {"brdLName", brideLastName},
                                       {"brdMaidenName", brideMaidenName},
                                       {"brdSuffixName", brideSuffixName},
                                       {"brdRace", brideRace},
                                       {"brdSSN", brideSSN},
                                       {"brdAddress", brideStreetAddress},
                                       {"brdCity", brideCity},
                                       {"brdState", brideState},
                                       {"brdCounty", brideCounty},
                                       {"brdZip", brideZip},
                                       {"brdPhone", bridePhone},
                                       {"brdDOB", brideDOB},
                                       {"brdBirthState", brideBirthState},
                                       {"brdEverMarried", brideEverMarried},
                                       {"brdPrevMarried", brideMarriages},
                                       {"brdDatePrevMarEnd", brideDateMarriageEnded},
                                       {"brdPrevEnded", brideMarriageEnded}
                                   };
            return marriageDict;
        }

        public virtual Dictionary<string, DocumentTypeField> CorrectFormatMasks(Dictionary<string, DocumentTypeField> marriageDict)
        {
            foreach (var item in marriageDict)
            {
                if (item.Value != null && (!string.IsNullOrWhiteSpace(item.Value.FormatMask)))
                {
                    if (item.Value.FormatMask.ToLower() == "mm/dd/yyyy")
                        item.Value.FormatMask = "**/**/****";
                    item.Value.FormatMask = item.Value.FormatMask.Replace("9", "*");
                }
            }
            return marriageDict;
        }

        /// <summary>
        /// Treats blank text, '0', and any text containing 'select' in any case (such as '-- Select
        /// --') as no choice made.
        /// </summary>
        public virtual bool ValidDropListSelection(string selectedValue)
        {
            bool validDropListSelection = true;

            if (string.IsNullOrWhiteSpace(selectedValue) || selectedValue == "0" || selectedValue.ToLower().Contains("select"))
            {
                validDropListSelection = false;
            }

            return validDropListSelection;
        }

        /// <summary>
        /// Maps a 1-based drop-list position back to the stored combo text. The options come from
        /// the field's ComboList, from its DefaultValue when ComboList is blank, or from the
        /// language tables when multi-language is in use; the leading '{ComboList}|' marker is
        /// removed in each case. The options are split on | and sorted alphabetically, so pos
        /// counts in sorted order.
        /// </summary>
        public string ComboValueToDbValue(DocumentType webDocType, int pos, string combo)
        {
            char[] delimiterChars = { '|' };
            string result = "";

            try
            {
                var docType = new Landmark.Domain.MainModule.Entities.DocumentType();

                docType = webDocType.GetDocumentType(IsCivil(kioskTitle), this.PreferredLanguage);

                var fields = docType.DocumentTypeFields.Where(f => f.FieldName == combo);

                // If several fields share the name, the result of the last one is kept.
                foreach (DocumentTypeField field in fields)
                {
                    string origList = string.Empty;

                    // InUse decides whether the options come from the field definition or from the
                    // multi-language tables for PreferredLanguage.
                    if (!MarriageKioskLanguage.InUse())
                    {
                        origList = field.ComboList.NullSafeTrim();
                        if (origList == string.Empty)
                        {
                            origList = field.DefaultValue.NullSafeTrim();
                        }
                        origList = origList.Replace("{ComboList}|", "");
                    }
                    else
                    {
                        origList = MarriageKioskLanguage.GetComboValueMultiLanguage(field.FieldName, this.PreferredLanguage.ToString());
                        origList = origList.Replace("{ComboList}|", "");
                    }

                    var words = origList.Split(delimiterChars).OrderBy(x => x).ToArray();

                    if (words.Length > 0)
                    {
                        // The loop stops at pos - 1. With sorted options Divorced|Widowed, pos 2
                        // returns Widowed, pos 1 returns Divorced, and pos 0 also returns the
                        // first option. A pos past the end throws inside GetValue, and result
                        // keeps the last option reached.
                        for (int ix = 0; ix <= pos; ix++)
                        {
                            result = words.GetValue(ix).ToString().NullSafeTrim();
                            if (ix == (pos - 1))
                            {
                                break;
                            }
                        }
                    }

                    // A translated choice is converted back to English, so the value returned is
                    // in English whatever language was shown.
                    if (MarriageKioskLanguage.InUse() && result != string.Empty)
                    {
                        result = MarriageKioskLanguage.TranslateToEnglish(result, this.PreferredLanguage);
                    }
                }
            }
            catch (Exception)
            {
                // Failures trip only a debug assertion; the method still returns whatever result
                // held at that point, possibly empty.
                Debug.Assert(false, "bad picklist");
            }

            return result;
        }

        /// <summary>
        /// Reads every MarriageKioskStateCode row and maps its display name to its code. Spanish
        /// and eLanguage5 use the Spanish description when it is not blank, Chinese and eLanguage6
        /// use the Chinese one likewise, and all other cases use the English description.
        /// </summary>
        private NameValueCollection GetStateEntries(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            string stateName = string.Empty;

            NameValueCollection nvc = new NameValueCollection();

            List<MarriageKioskStateCode> stateCodeList = Main<MarriageKioskStateCode>.GetAll().ToList<MarriageKioskStateCode>();

            foreach (MarriageKioskStateCode stateCode in stateCodeList)
            {
                stateName = stateCode.DescEnglish.NullSafeTrim();
                if (PreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eSpanish || PreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eLanguage5)
                {
                    if (stateCode.DescSpanish.NullSafeTrim() != string.Empty)
                    {
                        stateName = stateCode.DescSpanish;
                    }
                }
                else if (PreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eChinese || PreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eLanguage6)
                {
                    if (stateCode.DescChinese.NullSafeTrim() != string.Empty)
                    {
                        stateName = stateCode.DescChinese;
                    }
                }
                // Two rows with the same name land under one key; NameValueCollection then returns
                // their codes joined with a comma.
                nvc.Add(stateName, stateCode.Code);
            }

            return nvc;
        }

        private SortedList GetStateCodeList(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            NameValueCollection nvc = GetStateEntries(PreferredLanguage);

            // The SortedList orders the entries by name before the display text is built.
            SortedList unsortedStateCodes = new SortedList(nvc.AllKeys.ToDictionary(k => k, k => nvc[k]));

            SortedList sortedStateCodes = new SortedList();

            foreach (DictionaryEntry state in unsortedStateCodes)
            {
                string key = state.Key.ToString().ToUpper().Trim();
                string value = state.Value.ToString().ToUpper().Trim();
                // Display text joins the upper-cased name and code: 'Texas' with 'TX' becomes
                // 'TEXAS (TX)'. The selected-index methods later split this text on the
                // parentheses.
                key = key + " (" + value + ")";
                sortedStateCodes.Add(key, value);
            }
            return sortedStateCodes;
        }

        /// <summary>
        /// Builds the state drop list. Each Id is the item's 1-based position, and each text is
        /// 'NAME (CODE)'. Write-in values recorded for this session follow the states, numbered on
        /// from the last state and carrying no code. Because Ids are positions, any change to the
        /// sort order or to the session's write-ins changes what a posted Id means.
        /// </summary>
        public SelectList SelectStateDropDown(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            SortedList sortedStateCodes = GetStateCodeList(PreferredLanguage);

            Collection<DropDownColl> ddrow = new Collection<DropDownColl>();
            var id = 1;
            foreach (DictionaryEntry state in sortedStateCodes)
            {
                DropDownColl item = new DropDownColl
                {
                    Id = id,
                    Value = state.Key.ToString(),
                    Code = (state.Value == null ? null : state.Value.ToString())
                };
                ddrow.Add(item);
                id++;
            }

            foreach (string writeInState in SessionSpecificEntries.GetWriteInListForSessionId(MarriageKiosk._StateCodesAddedBySessions, sessionId))
            {
                DropDownColl item = new DropDownColl
                {
                    Id = id,
                    Value = writeInState
                };
                ddrow.Add(item);
                id++;
            }

            var selectList = new SelectList(ddrow, "Id", "Value");
            return selectList;
        }

        /// <summary>
        /// Static and shared by every request; SessionSpecificEntries keeps the write-in state
        /// values apart by session id. ConvertCodeToStateCodeIndex adds the entries.
        /// </summary>
        public static List< SessionSpecificEntries > _StateCodesAddedBySessions = new List<SessionSpecificEntries>();

        /// <summary>
        /// Uses the same numbering scheme as the state list, built from the static initial court
        /// list sorted by text. Only the text is kept, so the original item values do not reach the
        /// new list.
        /// </summary>
        public SelectList SelectDivorcedWidowedTypeOfCourtDropDown()
        {
            SortedList sortedDivorceWidowedTypeOfCourts = new SortedList();
            // Iterating here throws while _SelectListOfDivorcedWidowedTypeOfCourt_InitialList is
            // still null, so it has to be assigned before this runs. Duplicate texts make
            // SortedList.Add throw.
            foreach (SelectListItem column in (MultiSelectList ) _SelectListOfDivorcedWidowedTypeOfCourt_InitialList)
            {
                sortedDivorceWidowedTypeOfCourts.Add(column.Text, column.Value);
            }

            Collection<DropDownColl> ddrow = new Collection<DropDownColl>();

            int id = 1;
            foreach (var DivorcedWidowedTypeOfCourtCode in sortedDivorceWidowedTypeOfCourts)
            {
                DropDownColl dropDownColl = new DropDownColl();
                dropDownColl.Id = id;
                dropDownColl.Value = ((DictionaryEntry)DivorcedWidowedTypeOfCourtCode).Key.ToString();

                ddrow.Add(dropDownColl);

                id++;
            }

            // Court write-ins for this session follow the sorted courts, with Ids continuing the
            // numbering.
            StringCollection writeinDivorcedWidowedCourts = SessionSpecificEntries.GetWriteInListForSessionId(MarriageKiosk._DivorcedWidowedTypeOfCourtSessions, sessionId);
            foreach (string writeinCourt in writeinDivorcedWidowedCourts)
            {
                DropDownColl dropDownColl = new DropDownColl();
                dropDownColl.Id = id;
                dropDownColl.Value = writeinCourt;
                ddrow.Add(dropDownColl);
                id++;
            }

            var selectList = new SelectList(ddrow, "Id", "Value");
            return selectList;
        }

        /// <summary>
        /// Static seed list for the court drop list, shared by all instances; it starts as null.
        /// </summary>
        public static SelectList _SelectListOfDivorcedWidowedTypeOfCourt_InitialList = null;

        /// <summary>
        /// Write-in court values per session, filled by ConvertCodeToDivorceCourtIndex.
        /// </summary>
        public static List<SessionSpecificEntries> _DivorcedWidowedTypeOfCourtSessions = new List<SessionSpecificEntries>();

        /// <summary>
        /// Turns a posted state Id into either the state code or its upper-cased description,
        /// depending on the MarriageKioskStateTextIsCode setting.
        /// </summary>
        public string GetTextFromSelectedIndex(string choice)
        {
            MarriageKioskLanguage.ePreferredLanguage PreferredLanguage = this.PreferredLanguage;
            if (PreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eNotApplicable)
            {
                PreferredLanguage = MarriageKioskLanguage.ePreferredLanguage.eEnglish;
            }

            string result = "";

            if (Main.Instance().GetSettingValue.MarriageKioskStateTextIsCode())
            {
                result = GetStateCodeSelectedByUserFromIndex(choice, PreferredLanguage);
            }
            else
            {
                result = GetStateDescriptionSelectedByUserFromIndex(choice, PreferredLanguage);
            }
            return result;
        }

        /// <summary>
        /// For a positive numeric choice, finds the drop-list item with that Id and takes the text
        /// inside its parentheses: Id 3 showing 'TEXAS (TX)' gives 'TX'. Write-in items have no
        /// parentheses, so their upper-cased text falls through to a lookup among state names,
        /// which replaces a matching name with its code. Non-numeric input goes straight to that
        /// lookup. Text that matches nothing is returned unchanged.
        /// </summary>
        public string GetStateCodeSelectedByUserFromIndex(string choice, MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            bool pickedFoundAction = false;
            string val = choice;
            int iSelected = 0;
            Int32.TryParse(choice, out iSelected);
            if (iSelected > 0)
            {
                SelectList selectList = SelectStateDropDown(PreferredLanguage);
                foreach (SelectListItem item in (MultiSelectList)  selectList)
                {
                    string key = item.Value;
                    if (string.Equals(key, choice, StringComparison.OrdinalIgnoreCase))
                    {
                        val = item.Text.NullSafeTrim().ToUpper();
                        int pos1 = val.IndexOf('(');
                        int pos2 = val.IndexOf(')');
                        // pos1 > 0 requires some text before the opening parenthesis.
                        if (pos1 > 0 && pos2 > pos1)
                        {
                            pickedFoundAction = true;
                            pos1 = pos1 + 1;
                            val = val.Substring(pos1, pos2 - pos1);
                        }
                        break;
                    }
                }
            }
            if (!pickedFoundAction)
            {
                NameValueCollection info = GetStateEntries(PreferredLanguage);
                foreach (string key in info)
                {
                    // Matching uses the current culture and ignores case; keys in a
                    // NameValueCollection are unique, so at most one entry replaces val.
                    if (string.Equals(key, val, StringComparison.CurrentCultureIgnoreCase))
                    {
                        val = info[key];
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Uses the same Id lookup but returns the upper-cased text before the parenthesis, so
        /// 'TEXAS (TX)' gives 'TEXAS'. A write-in item returns its whole upper-cased text. A
        /// non-numeric choice, or an Id not in the list, is returned unchanged.
        /// </summary>
        public string GetStateDescriptionSelectedByUserFromIndex(string choice, MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            bool pickedFoundAction = false;
            string val = choice;
            int iSelected = 0;
            Int32.TryParse(choice, out iSelected);
            if (iSelected > 0)
            {
                SelectList selectList = SelectStateDropDown(PreferredLanguage);
                foreach (SelectListItem item in (MultiSelectList)  selectList)
                {
                    string key = item.Value;
                    if (string.Equals(key, choice, StringComparison.OrdinalIgnoreCase))
                    {
                        val = item.Text.NullSafeTrim().ToUpper();
                        int pos = val.IndexOf("(");
                        if (pos > -1)
                        {
                            pickedFoundAction = true;
                            val = val.Substring(0, pos).Trim();
                        }
                        break;
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Parses the court drop list the same way the state-code method parses the state list.
        /// When no parenthesized code is found, the fallback looks the text up among the state
        /// names from GetStateEntries.
        /// </summary>
        public string GetDivorcedWidowedTypeOfCourtCodeSelectedByUserFromIndex(string choice, MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            bool pickedFoundAction = false;
            string val = choice;
            int iSelected = 0;
            Int32.TryParse(choice, out iSelected);
            if (iSelected > 0)
            {
                SelectList selectList = SelectDivorcedWidowedTypeOfCourtDropDown();
                foreach (SelectListItem item in (MultiSelectList)  selectList)
                {
                    string key = item.Value;
                    if (string.Equals(key, choice, StringComparison.OrdinalIgnoreCase))
                    {
                        val = item.Text.NullSafeTrim().ToUpper();
                        int pos1 = val.IndexOf('(');
                        int pos2 = val.IndexOf(')');

                        if (pos1 > 0 && pos2 > pos1)
                        {
                            pickedFoundAction = true;
                            pos1 = pos1 + 1;
                            val = val.Substring(pos1, pos2 - pos1);
                        }
                        break;
                    }
                }
            }
            if (!pickedFoundAction)
            {
                NameValueCollection info = GetStateEntries(PreferredLanguage);
                foreach (string key in info)
                {
                    if (string.Equals(key, val, StringComparison.CurrentCultureIgnoreCase))
                    {
                        val = info[key];
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Converts a code or name back to a state drop-list Id. Empty or already numeric input is
        /// returned as is.
        /// </summary>
        public string ConvertCodeToStateCodeIndex(string stateCode, MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            int iSelected = 0;
            if (stateCode == string.Empty)
            {
                return stateCode;
            }
            else if (Int32.TryParse(stateCode, out iSelected))
            {
                return stateCode;
            }
            else
            {
                int pos = 0;
                SelectList selectList = SelectStateDropDown(PreferredLanguage);
                foreach (SelectListItem item in (MultiSelectList)  selectList)
                {
                    string key = item.Value;
                    // Item values are the numeric Ids set by SelectStateDropDown, and this branch
                    // only receives non-numeric text.
                    if (string.Equals(key, stateCode, StringComparison.OrdinalIgnoreCase))
                    {
                        iSelected = pos + 1;
                        break;
                    }
                    pos++;
                }
                // With no match, the text gets the Id one past the last listed item and is stored
                // as a write-in for this session, so later SelectStateDropDown calls for the
                // session list it. With 10 entries listed, 'Ontario' becomes '11'.
                if (iSelected == 0)
                {
                    iSelected = pos + 1;
                    SessionSpecificEntries.AddUniqueSessionIdAndValue(MarriageKiosk._StateCodesAddedBySessions, sessionId, stateCode);
                }

                stateCode = iSelected.ToString();

                return stateCode;
            }
        }

        /// <summary>
        /// Performs the same conversion for the court drop list, recording unmatched text in the
        /// court write-in list.
        /// </summary>
        public string ConvertCodeToDivorceCourtIndex(string divorceCode)
        {
            int iSelected = 0;
            if (divorceCode == string.Empty)
            {
                return divorceCode;
            }
            else if (Int32.TryParse(divorceCode, out iSelected))
            {
                return divorceCode;
            }
            else
            {
                int pos = 0;
                SelectList selectList = SelectDivorcedWidowedTypeOfCourtDropDown();
                foreach (SelectListItem item in (MultiSelectList)  selectList)
                {
                    string key = item.Value;
                    if (string.Equals(key, divorceCode, StringComparison.OrdinalIgnoreCase))
                    {
                        iSelected = pos + 1;
                        break;
                    }
                    pos++;
                }
                if (iSelected == 0)
                {
                    iSelected = pos + 1;
                    SessionSpecificEntries.AddUniqueSessionIdAndValue(MarriageKiosk._DivorcedWidowedTypeOfCourtSessions, sessionId, divorceCode);
                }

                divorceCode = iSelected.ToString();

                return divorceCode;
            }
        }

        /// <summary>
        /// Replaces the four state values on the model with drop-list Ids, in place. Each new
        /// write-in lengthens the list used by the next call, so the call order decides which Ids
        /// the write-ins receive.
        /// </summary>
        public virtual void ConvertTextToPickListIndexForStateWriteInDropList(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            grmState = ConvertCodeToStateCodeIndex(grmState, PreferredLanguage);
            brdState = ConvertCodeToStateCodeIndex(brdState, PreferredLanguage);
            brdBirthState = ConvertCodeToStateCodeIndex(brdBirthState, PreferredLanguage);
            grmBirthState = ConvertCodeToStateCodeIndex(grmBirthState, PreferredLanguage);
        }

        /// <summary>
        /// Counts whole years from start to end. It takes the year difference minus one, then adds
        /// one if the end has reached the start's month and day. A start on month 6, day 15 and an
        /// end 24 years later on month 6, day 14 gives 23; on day 15 it gives 24.
        /// </summary>
        public int Years(System.DateTime start, System.DateTime end)
        {

            return (end.Year - start.Year - 1) +
                (((end.Month > start.Month) ||
                ((end.Month == start.Month) && (end.Day >= start.Day))) ? 1 : 0);

        }

        #endregion
    }
}
