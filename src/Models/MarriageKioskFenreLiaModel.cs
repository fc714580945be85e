using Landmark.Domain.MainModule.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// The inherited groom and bride values used below (names, DOB, street address, city, zip,
    /// county, gender, marital status) come from MarriageKiosk_ExtendedProperties01. This class
    /// declares only the extra columns.
    /// </summary>
    public class MarriageKioskFenreLiaModel : MarriageKiosk_ExtendedProperties01
    {
        /// <summary>
        /// Overrides the base View, so this model renders its own Razor page instead of the default
        /// kiosk page.
        /// </summary>
        public override string View => "~/Views/MarriageKiosk/IndexFenreLia.cshtml";

        /// <summary>
        /// These descriptors stay null until CopyDocumentDataFieldsToDefaultKioskDataModel finds a
        /// matching field in the document type. LoadMarriageDictionary then passes the
        /// ceremony-date and email descriptors on to callers.
        /// </summary>
        public DocumentTypeField bothCeremonyDate { get; set; } //custom datetime column #3

        public DocumentTypeField groomRole { get; set; } //custom combobox column #7
        public DocumentTypeField groomIAgree { get; set; } //custom bool column #3
        /// <summary>
        /// This descriptor is bound from column textField44 or from a field named groomEmail or
        /// groomEMail, and the posted value is saved to TextField44.
        /// </summary>
        public DocumentTypeField groomEmail { get; set; }
        public DocumentTypeField groomPriorStreetAddress { get; set; } //custom text column #7
        public DocumentTypeField groomPriorCity { get; set; } //custom text column #8
        public DocumentTypeField groomPriorState { get; set; } //custom text column #43
        public DocumentTypeField groomPriorZip { get; set; } //custom text column #9
        public DocumentTypeField groomMotherParentBirthName { get; set; } //custom text column #24
        public DocumentTypeField groomFatherParentBirthName { get; set; } //custom text column #34
        public DocumentTypeField groomMotherParentBirthState { get; set; } //custom text column #25 
        public DocumentTypeField groomFatherParentBirthState { get; set; } //custom text column #35
        public DocumentTypeField groomControlOfGuardian { get; set; } //custom bool column #1
        public DocumentTypeField groomCourtOrderUnder16 { get; set; } //custom bool column #7

        public DocumentTypeField brideRole { get; set; } //custom combobox column #8
        public DocumentTypeField brideIAgree { get; set; } //custom bool column #4
        /// <summary>
        /// This descriptor is bound from column textField45 or from a field named brideEmail or
        /// brideEMail, and the posted value is saved to TextField45.
        /// </summary>
        public DocumentTypeField brideEmail { get; set; }
        public DocumentTypeField bridePriorStreetAddress { get; set; } //custom text column #50
        public DocumentTypeField bridePriorCity { get; set; } //custom text column #51
        public DocumentTypeField bridePriorState { get; set; } //custom text column #53
        public DocumentTypeField bridePriorZip { get; set; } //custom text column #52
        public DocumentTypeField brideMotherParentBirthName { get; set; } //custom text column #37
        public DocumentTypeField brideFatherParentBirthName { get; set; } //custom text column #39
        public DocumentTypeField brideMotherParentBirthState { get; set; } //custom text column #38
        public DocumentTypeField brideFatherParentBirthState { get; set; } //custom text column #40
        public DocumentTypeField brideControlOfGuardian { get; set; } //custom bool column #2
        public DocumentTypeField brideCourtOrderUnder16 { get; set; } //custom bool column #8

        /// <summary>
        /// These are the posted values that match the descriptors above. When
        /// CopyViewModelToDocumentDataFields runs, the role strings must parse as integers for
        /// Convert.ToInt32, and the state strings must hold picklist indexes for
        /// GetTextFromSelectedIndex.
        /// </summary>
        public string bthCeremonyDate { get; set; }

        public string grmRole { get; set; }
        /// <summary>
        /// The agreement, guardian-control and court-order flags are copied straight into BitField
        /// columns without any conversion.
        /// </summary>
        public bool grmIAgree { get; set; }
        public string grmEmail { get; set; }
        public string grmPriorStreetAddress { get; set; }
        public string grmPriorCity { get; set; }
        public string grmPriorState { get; set; }
        public string grmPriorZip { get; set; }
        public string grmMotherParentBirthName { get; set; } 
        public string grmFatherParentBirthName { get; set; }
        public string grmMotherParentBirthState { get; set; }
        public string grmFatherParentBirthState { get; set; }
        public bool grmControlOfGuardian { get; set; }
        /// <summary>
        /// ValidateGroom checks this flag against the computed age. Unless a setting hides the
        /// court-order questions, the flag must be set when the age is under 16 and clear when it
        /// is 16 or more.
        /// </summary>
        public bool grmCourtOrderUnder16 { get; set; }

        public string brdRole { get; set; }
        public bool brdIAgree { get; set; }
        public string brdEmail { get; set; }
        public string brdPriorStreetAddress { get; set; }
        public string brdPriorCity { get; set; }
        public string brdPriorState { get; set; }
        public string brdPriorZip { get; set; }
        public string brdMotherParentBirthName { get; set; }
        public string brdFatherParentBirthName { get; set; }
        public string brdMotherParentBirthState { get; set; }
        public string brdFatherParentBirthState { get; set; }
        public bool brdControlOfGuardian { get; set; }
        public bool brdCourtOrderUnder16 { get; set; }


        /// <summary>
        /// Runs this class's TrimAll, which calls base.TrimAll first, so a newly built model has
        /// both the inherited and the extra text values passed through NullSafeTrimToUpper.
        /// </summary>
        public MarriageKioskFenreLiaModel() : base()  // Constructor
        {
            this.TrimAll();
        }

        /// <summary>
        /// This hook runs inside ValidateBothParties after trimming and before the base checks. It
        /// is empty here, so a derived model can override it to adjust values before any check sees
        /// them.
        /// </summary>
        protected virtual void ModelCleanUp()
        {
        }

        #region TrimAll properties
        /// <summary>
        /// This method is private and has the same name as the base method, so calls to TrimAll
        /// from inside this class resolve to this version. It runs base.TrimAll and then passes the
        /// ceremony date, the extra text values and several inherited ones through
        /// NullSafeTrimToUpper. Role strings and bool flags are not touched here. The name checks
        /// in ValidateGroom and ValidateBride call NullSafeTrimToUpper on each name themselves
        /// before matching.
        /// </summary>
        private void TrimAll()
        {
            base.TrimAll();
            // The ceremony date goes through this step before ValidateBothParties hands it to
            // FormatDateString.
            this.bthCeremonyDate = this.bthCeremonyDate.NullSafeTrimToUpper();

            this.grmFirstName = this.grmFirstName.NullSafeTrimToUpper();
            this.grmLastName = this.grmLastName.NullSafeTrimToUpper();
            this.grmDOB = this.grmDOB.NullSafeTrimToUpper();
            this.grmBirthName = this.grmBirthName.NullSafeTrimToUpper();
            this.grmStreetAddress = this.grmStreetAddress.NullSafeTrimToUpper();
            this.grmCity = this.grmCity.NullSafeTrimToUpper();
            this.grmZip = this.grmZip.NullSafeTrimToUpper();
            // Email values also pass through NullSafeTrimToUpper here. The validators later trim
            // them again with NullSafeTrim before checking the format.
            this.grmEmail = this.grmEmail.NullSafeTrimToUpper();
            this.grmPriorStreetAddress = this.grmPriorStreetAddress.NullSafeTrimToUpper();
            this.grmPriorCity = this.grmPriorCity.NullSafeTrimToUpper();
            this.grmPriorState = this.grmPriorState.NullSafeTrimToUpper();
            this.grmPriorZip = this.grmPriorZip.NullSafeTrimToUpper();
            this.grmCounty = this.grmCounty.NullSafeTrimToUpper();
            this.grmMotherParentBirthName = this.grmMotherParentBirthName.NullSafeTrimToUpper();
            this.grmFatherParentBirthName = this.grmFatherParentBirthName.NullSafeTrimToUpper();
            this.grmMotherParentBirthState = this.grmMotherParentBirthState.NullSafeTrimToUpper();
            this.grmFatherParentBirthState = this.grmFatherParentBirthState.NullSafeTrimToUpper();

            this.brdFName = this.brdFName.NullSafeTrimToUpper();
            this.brdMidName = this.brdMidName.NullSafeTrimToUpper();
            this.brdLName = this.brdLName.NullSafeTrimToUpper();
            this.brdMaidenName = this.brdMaidenName.NullSafeTrimToUpper();
            this.brdDOB = this.brdDOB.NullSafeTrimToUpper();
            this.brdAddress = this.brdAddress.NullSafeTrimToUpper();
            this.brdCity = this.brdCity.NullSafeTrimToUpper();
            this.brdZip = this.brdZip.NullSafeTrimToUpper();
            this.brdEmail = this.brdEmail.NullSafeTrimToUpper();
            this.brdPriorStreetAddress = this.brdPriorStreetAddress.NullSafeTrimToUpper();
            this.brdPriorCity = this.brdPriorCity.NullSafeTrimToUpper();
            this.brdPriorState = this.brdPriorState.NullSafeTrimToUpper();
            this.brdPriorZip = this.brdPriorZip.NullSafeTrimToUpper();
            this.brdMotherParentBirthName = this.brdMotherParentBirthName.NullSafeTrimToUpper();
            this.brdFatherParentBirthName = this.brdFatherParentBirthName.NullSafeTrimToUpper();
            this.brdMotherParentBirthState = this.brdMotherParentBirthState.NullSafeTrimToUpper();
            this.brdFatherParentBirthState = this.brdFatherParentBirthState.NullSafeTrimToUpper();
        }
        #endregion TrimAll properties

        #region Validation Model from Controller

        /// <summary>
        /// The order of steps matters. TrimAll and ModelCleanUp normalize the values before the
        /// base checks see them, and the ceremony date is formatted only after the base has run.
        /// Messages are added to the list the caller passes in, and this method does not clear that
        /// list first, unlike ValidateGroom and ValidateBride.
        /// </summary>
        public override void ValidateBothParties(List<string> errorBothPartiesFromController)
        {
            this.TrimAll();  // fix spaces
            this.ModelCleanUp();  //fix property names and values
            base.ValidateBothParties(errorBothPartiesFromController);

            // The ceremony date is normalized in place. Removing slashes and spaces from the
            // result tells a blank entry apart from a real date. For example, a result made only
            // of separators, such as " / / ", becomes empty, so the date is set to null and every
            // ceremony-date check below is skipped.
            this.bthCeremonyDate = Content.Misc.Misc.FormatDateString(this.bthCeremonyDate);
            string tempDate = this.bthCeremonyDate.Replace("/", string.Empty).Replace(" ", string.Empty).Trim();
            if (tempDate == string.Empty)
            {
                this.bthCeremonyDate = null;
            }

            #region English
            // The two language blocks test InUse() and its negation, so only one of them adds
            // messages. This block uses fixed English text, and the other looks up prompts by key
            // for PreferredLanguage.
            if (!MarriageKioskLanguage.InUse())  // English
            {
                if (this.bthCeremonyDate != null)
                {
                    // A date that fails the format check gets a message with the mm/dd/yyyy hint
                    // and is not range-checked.
                    if (!Content.Misc.Misc.IsValidDate(this.bthCeremonyDate))
                    {
                        errorBothPartiesFromController.Add("Ceremony Date is Invalid. mm/dd/yyyy");
                    }
                    else
                    {
                        // This counts the whole years between the ceremony date and now. Taking
                        // the absolute value makes a distance of 100 years in either direction
                        // pass and a distance of 101 fail. For example, a result of -101 gives
                        // 101, which is greater than 100 and so is rejected.
                        int totalYears = Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.bthCeremonyDate), DateTime.Now);
                        if (Math.Abs(totalYears) > 100)// Use the abs func to find diff in case ceremony date is a future event
                        {
                            errorBothPartiesFromController.Add("Ceremony Date is Invalid");
                        }
                    }
                }
            }
            #endregion English
            #region spanish
            // This block runs the same checks as the English block. Both failure cases use the
            // CeremonyDateInvalid prompt, so the format failure and the range failure show the
            // same message.
            if (MarriageKioskLanguage.InUse())
            {
                if (this.bthCeremonyDate != null)
                {
                    if (!Content.Misc.Misc.IsValidDate(this.bthCeremonyDate))
                    {
                        errorBothPartiesFromController.Add(MarriageKioskLanguage.GetPromptFromKey("CeremonyDateInvalid", this.PreferredLanguage));
                    }
                    else
                    {
                        int totalYears = Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.bthCeremonyDate), DateTime.Now);
                        if (Math.Abs(totalYears) > 100)// Use the abs func to find diff in case ceremony date is a future event
                        {
                            errorBothPartiesFromController.Add(MarriageKioskLanguage.GetPromptFromKey("CeremonyDateInvalid", this.PreferredLanguage));
                        }
                    }
                }
            }
            #endregion spanish
        }

        /// <summary>
        /// Clears the list first, so the groom list holds only messages from this call, and
        /// base.ValidateGroom is never called. The steps are: find the MarriageKiosk document type,
        /// strip characters from the name fields according to that type's field settings, confirm
        /// that the Web_Cashier user exists, then check date of birth and age, court order, email
        /// or phone, and role. A missing document type is reported, but the later checks still run.
        /// </summary>
        public override void ValidateGroom(List<string> errorGroomFromController)
        {
            #region OpenCountyDocType
            errorGroomFromController.Clear();
            // The code comparison trims and lower-cases the type code, so " MarriageKiosk "
            // matches. If several types share that code, sorting by Description decides which one
            // FirstOrDefault returns.
            List<Landmark.Domain.MainModule.Entities.DocumentType> LandmarkDocTypes = MvcApplication.DocumentTypes.OrderBy(x => x.Description).ToList();
            Landmark.Domain.MainModule.Entities.DocumentType webDocType = LandmarkDocTypes.Where(t => t.Code.NullSafeTrim().ToLower() == "marriagekiosk").FirstOrDefault();
            if (webDocType == null)
            {
                errorGroomFromController.Add("Document Type 'MarriageKiosk' does not exist.");
            }
            else
            {
                #region Validate Last Name is valid
                // ValidCharacters is used as a pattern of characters to remove. An empty pattern
                // skips the check. If the pattern matches the trimmed, upper-cased name, every
                // match is deleted, the stored name is replaced, and a message built from the
                // field's Prompt asks the user to review it. For example, with a pattern of [0-9]
                // and the name "doe2", the name becomes "DOE" and one message is added. When
                // nothing matches, the stored name stays exactly as entered.
                DocumentTypeField defField = MvcApplication.GetGroomLastNameField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.grmLastName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.grmLastName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorGroomFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.grmLastName = v;
                        }
                    }
                }
                #endregion

                #region Validate First Name is valid
                // The first name gets the same stripping rule, using the document type's
                // first-name descriptor.
                defField = MvcApplication.GetGroomFirstNameField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.grmFirstName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.grmFirstName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorGroomFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.grmFirstName = v;
                        }
                    }
                }
                #endregion

                #region Validate Middle Name is valid
                // The middle name gets the same stripping rule. It is the first place
                // grmMiddleName is trimmed and upper-cased, because TrimAll does not include it.
                defField = MvcApplication.GetGroomMiddleNameField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.grmMiddleName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.grmMiddleName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorGroomFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.grmMiddleName = v;
                        }
                    }
                }
                #endregion

                #region Validate SuffixName is valid
                // The name suffix gets the same stripping rule, using the suffix descriptor from
                // the document type.
                defField = MvcApplication.GetGroomNameSuffixField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.grmSuffixName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.grmSuffixName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorGroomFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.grmSuffixName = v;
                        }
                    }
                }
                #endregion
            }
            #endregion OpenCountyDocType

            #region Check for WebCashier User
            // The user is looked up by trimmed name compared without regard to case. Only whether
            // the user exists matters here, and the object is not used again in this method.
            User user = MvcApplication.Users.Where(t => t.UserName.NullSafeTrim().ToLower() == "web_cashier".ToLower()).FirstOrDefault();
            if (user == null)
            {
                errorGroomFromController.Add("User 'Web_Cashier' does not exist.");
            }
            #endregion

            #region Validate English
            // This English block formats and checks the date of birth, the age and court-order
            // rules, email or phone, and role, adding a fixed English message for each failure.
            if (!MarriageKioskLanguage.InUse())  // English
            {
                // The date of birth is reformatted in place, so the caller sees the formatted
                // string even when the date then fails validation.
                this.grmDOB = Content.Misc.Misc.FormatDateString(this.grmDOB);
                if (!Content.Misc.Misc.IsValidDate(this.grmDOB))
                {
                    errorGroomFromController.Add("Date Of Birth is Invalid. mm/dd/yyyy");
                }
                else
                {
                    // Check Date and Time To see if they are in the allowed range
                    int totalYears = Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.grmDOB), DateTime.Now);
                    // The age rules are checked in order and the first match wins. An age below
                    // the configured minimum or above 150 is invalid. Otherwise, when the
                    // court-order questions are shown, an age under 16 needs the court-order flag
                    // and an age of 16 or more must not have it. For example, with a minimum of 14
                    // and an age of 15 with the flag clear, the message is "court order is
                    // required". With an age of 17 and the flag set, the message ends "when age is
                    // 17."
                    if (totalYears < Main.Instance().GetSettingValue.GetMinimumAgeStateAllowsMarriage() || totalYears > 150)
                    {
                        errorGroomFromController.Add("Age of " + totalYears.ToString() + " is Invalid");
                    }
                    else if (totalYears < 16 && !grmCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorGroomFromController.Add("A court order is required when age is less than 16 years.");
                    }
                    else if (totalYears > 15 && grmCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorGroomFromController.Add("A court order is not required when age is " + totalYears.ToString() + ".");
                    }

                }

                // The document type can make the email field serve as a phone field. In that case
                // a value that is not a valid email is accepted, and only an empty value produces
                // an error.
                this.grmEmail = this.grmEmail.NullSafeTrim();
                if (this.grmEmail != string.Empty)
                {
                    if (!Content.Misc.Misc.IsValidEmail(this.grmEmail))
                    {
                        if (!MvcApplication.GroomEmailUseAsPhone(webDocType))
                            errorGroomFromController.Add("Email is invalid");
                    }
                }
                if (MvcApplication.GroomEmailUseAsPhone(webDocType) && this.grmEmail.IsEmpty())
                {
                    errorGroomFromController.Add("Phone is required.");
                }
                // An unchosen role arrives as null or as a placeholder. Any text that contains
                // SELECT, in any letter case, counts as not chosen.
                if (this.grmRole == null || this.grmRole.ToUpper().Contains("SELECT"))
                {
                    errorGroomFromController.Add("Role is required.");
                }
            }
            #endregion Validate English

            #region Validate Spanish
            // This block runs the same checks as the English block, using MarriageKioskLanguage
            // prompts. The AgeOfInValid prompt has a [Years] token that is replaced by the age,
            // while the CourtOrderNotRequiredAge prompt has the age and a period added to its end.
            if (MarriageKioskLanguage.InUse())
            {
                this.grmDOB = Content.Misc.Misc.FormatDateString(this.grmDOB);
                if (!Content.Misc.Misc.IsValidDate(this.grmDOB))
                {
                    errorGroomFromController.Add(MarriageKioskLanguage.GetPromptFromKey("DateOfBirthIsInvalid", this.PreferredLanguage));
                }
                else
                {
                    // Check Date and Time To see if they are in the allowed range
                    int totalYears = Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.grmDOB), DateTime.Now);
                    if (totalYears < Main.Instance().GetSettingValue.GetMinimumAgeStateAllowsMarriage() || totalYears > 150)
                    {
                        errorGroomFromController.Add(MarriageKioskLanguage.GetPromptFromKey("AgeOfInValid", this.PreferredLanguage).Replace("[Years]", totalYears.ToString()));
                    }
                    else if (totalYears < 16 && !grmCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorGroomFromController.Add(MarriageKioskLanguage.GetPromptFromKey("CourtOrderRequiredAge", this.PreferredLanguage));
                    }
                    else if (totalYears > 15 && grmCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorGroomFromController.Add(MarriageKioskLanguage.GetPromptFromKey("CourtOrderNotRequiredAge", this.PreferredLanguage) + totalYears.ToString() + ".");
                    }

                }
                this.grmEmail = this.grmEmail.NullSafeTrim();
                if (this.grmEmail != string.Empty)
                {
                    if (!Content.Misc.Misc.IsValidEmail(this.grmEmail))
                    {
                        if (!MvcApplication.GroomEmailUseAsPhone(webDocType))
                            errorGroomFromController.Add(MarriageKioskLanguage.GetPromptFromKey("EmailInvalid", this.PreferredLanguage));
                    }
                }
                // The phone-required message is the same fixed English text in both language
                // blocks, not a prompt looked up by key.
                if (MvcApplication.GroomEmailUseAsPhone(webDocType) && this.grmEmail.IsEmpty())
                {
                    errorGroomFromController.Add("Phone is required.");
                }
                if (this.grmRole == null || this.grmRole.ToUpper().Contains("SELECT"))
                {
                    errorGroomFromController.Add(MarriageKioskLanguage.GetPromptFromKey("RoleRequired", this.PreferredLanguage));
                }
            }
            #endregion Validate Spanish

        }

        /// <summary>
        /// Mirrors ValidateGroom for the bride values, and it also clears its list and never calls
        /// the base. It uses BrideEmailUseAsPhone for the email-as-phone decision. Unlike
        /// ValidateGroom, it does not check for the Web_Cashier user, and its English invalid-date
        /// message reads "DOB is Invalid".
        /// </summary>
        public override void ValidateBride(List<string> errorBrideFromController)
        {
            #region OpenCountyDocType
            errorBrideFromController.Clear();
            List<Landmark.Domain.MainModule.Entities.DocumentType> LandmarkDocTypes = MvcApplication.DocumentTypes.OrderBy(x => x.Description).ToList();
            // The document type is looked up the same way as for the groom: trimmed, lower-cased
            // code, with the first entry by Description order winning.
            Landmark.Domain.MainModule.Entities.DocumentType webDocType = LandmarkDocTypes.Where(t => t.Code.NullSafeTrim().ToLower() == "marriagekiosk").FirstOrDefault();
            if (webDocType == null)
            {
                errorBrideFromController.Add("Document Type 'MarriageKiosk' does not exist.");
            }
            else
            {

                #region Validate Last Name is valid
                // The bride's last name gets the same stripping rule: each match of
                // ValidCharacters is deleted from the trimmed, upper-cased value, and a message
                // built from the Prompt is added.
                DocumentTypeField defField = MvcApplication.GetBrideLastNameField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.brdLName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.brdLName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorBrideFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.brdLName = v;
                        }
                    }
                }
                #endregion

                #region Validate First Name is valid
                // The bride's first name gets the same stripping rule, using the bride's
                // first-name descriptor.
                defField = MvcApplication.GetBrideFirstNameField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.brdFName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.brdFName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorBrideFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.brdFName = v;
                        }
                    }
                }
                #endregion

                #region Validate Middle Name is valid
                // The bride's middle name gets the same stripping rule. TrimAll already trims and
                // upper-cases this value.
                defField = MvcApplication.GetBrideMiddleNameField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.brdMidName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.brdMidName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorBrideFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.brdMidName = v;
                        }
                    }
                }
                #endregion

                #region Validate SuffixName is valid
                // The bride's name suffix gets the same stripping rule. This value is not part of
                // TrimAll, so this is where it first gets trimmed.
                defField = MvcApplication.GetBrideNameSuffixField(webDocType);
                if (defField != null)
                {
                    if (!defField.ValidCharacters.IsEmpty())
                    {
                        Match match = Regex.Match(this.brdSuffixName.NullSafeTrimToUpper(), defField.ValidCharacters);
                        if (match.Success)
                        {
                            string v = System.Text.RegularExpressions.Regex.Replace(this.brdSuffixName.NullSafeTrimToUpper(), defField.ValidCharacters, string.Empty);
                            errorBrideFromController.Add(defField.Prompt + " contained invalid characters that were removed - please review " + defField.Prompt + " and submit again.");
                            this.brdSuffixName = v;
                        }
                    }
                }
                #endregion

            }
            #endregion OpenCountyDocType


            #region English
            // This English block checks the bride's date of birth, age and court order, email or
            // phone, and role.
            if (!MarriageKioskLanguage.InUse())  // English
            {
                // The bride's date of birth is reformatted in place before it is checked, just as
                // the groom's is.
                this.brdDOB = Content.Misc.Misc.FormatDateString(this.brdDOB);
                if (!Content.Misc.Misc.IsValidDate(this.brdDOB))
                {
                    errorBrideFromController.Add("DOB is Invalid. mm/dd/yyyy");
                }
                else
                {
                    int totalYears = Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.brdDOB), DateTime.Now);
                    // The age rules match the groom's: the configured minimum and the limit of 150
                    // come first, then the court-order flag must agree with being under 16, unless
                    // the setting hides those questions.
                    if (totalYears < Main.Instance().GetSettingValue.GetMinimumAgeStateAllowsMarriage() || totalYears > 150)
                    {
                        errorBrideFromController.Add("Age of " + totalYears.ToString() + " is Invalid");
                    }
                    else if (totalYears < 16 && !brdCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorBrideFromController.Add("A court order is required when age is less than 16 years.");
                    }
                    else if (totalYears > 15 && brdCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorBrideFromController.Add("A court order is not required when age is " + totalYears.ToString() + ".");
                    }

                }
                // An email that fails validation is an error only when the email field is not
                // being used as a phone field.
                this.brdEmail = this.brdEmail.NullSafeTrim();
                if (this.brdEmail != string.Empty)
                {
                    if (!Content.Misc.Misc.IsValidEmail(this.brdEmail))
                    {
                        if (!MvcApplication.BrideEmailUseAsPhone(webDocType))
                            errorBrideFromController.Add("Email is invalid");
                    }
                }

                if (MvcApplication.BrideEmailUseAsPhone(webDocType) && this.brdEmail.IsEmpty())
                {
                    errorBrideFromController.Add("Phone is required.");
                }

                // A null role, or one that contains SELECT in any letter case, counts as not
                // chosen.
                if (this.brdRole == null || this.brdRole.ToUpper().Contains("SELECT"))
                {
                    errorBrideFromController.Add("Role is required.");
                }
            }
            #endregion English

            #region spanish
            // This block runs the same bride checks as the English block, with prompts looked up
            // by key. The phone-required message is still fixed English text here.
            if (MarriageKioskLanguage.InUse())
            {
                this.brdDOB = Content.Misc.Misc.FormatDateString(this.brdDOB);
                if (!Content.Misc.Misc.IsValidDate(this.brdDOB))
                {
                    errorBrideFromController.Add(MarriageKioskLanguage.GetPromptFromKey("DateOfBirthIsInvalid", this.PreferredLanguage));
                }
                else
                {
                    int totalYears = Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.brdDOB), DateTime.Now);
                    if (totalYears < Main.Instance().GetSettingValue.GetMinimumAgeStateAllowsMarriage() || totalYears > 150)
                    {
                        errorBrideFromController.Add(MarriageKioskLanguage.GetPromptFromKey("AgeOfInValid", this.PreferredLanguage).Replace("[Years]", totalYears.ToString()));
                    }
                    else if (totalYears < 16 && !brdCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorBrideFromController.Add(MarriageKioskLanguage.GetPromptFromKey("CourtOrderRequiredAge", this.PreferredLanguage));
                    }
                    else if (totalYears > 15 && brdCourtOrderUnder16 && !Main.Instance().GetSettingValue.HideWAMarriageGaurdianCourtOrderQuestions)
                    {
                        errorBrideFromController.Add(MarriageKioskLanguage.GetPromptFromKey("CourtOrderNotRequiredAge", this.PreferredLanguage) + totalYears.ToString() + ".");
                    }

                }
                this.brdEmail = this.brdEmail.NullSafeTrim();
                if (this.brdEmail != string.Empty)
                {
                    if (!Content.Misc.Misc.IsValidEmail(this.brdEmail))
                    {
                        if (!MvcApplication.BrideEmailUseAsPhone(webDocType))
                            errorBrideFromController.Add(MarriageKioskLanguage.GetPromptFromKey("EmailInvalid", this.PreferredLanguage));
                    }
                }
                if (MvcApplication.BrideEmailUseAsPhone(webDocType) && this.brdEmail.IsEmpty())
                {
                    errorBrideFromController.Add("Phone is required.");
                }
                if (this.brdRole == null || this.brdRole.ToUpper().Contains("SELECT"))
                {
                    errorBrideFromController.Add(MarriageKioskLanguage.GetPromptFromKey("RoleRequired", this.PreferredLanguage));
                }
            }
            #endregion spanish

        }
        #endregion Validation Model from Controller

        /// <summary>
        /// Writes this model into doc after the base copy. Every extra column is assigned on each
        /// call, so values left over from an earlier load are replaced or cleared rather than kept.
        /// </summary>
        public override void CopyViewModelToDocumentDataFields(DocumentType webDocType, Document doc)
        {
            base.CopyViewModelToDocumentDataFields(webDocType, doc);

            DateTime dtCeremonyTemp;
            // DateTime.TryParse uses the current culture. A null, empty or unreadable ceremony
            // date stores null instead of throwing.
            if (DateTime.TryParse(this.bthCeremonyDate, out dtCeremonyTemp))
            {
                doc.DateField3 = dtCeremonyTemp;
            }
            else
            {
                doc.DateField3 = null;
            }

            //groom
            doc.ComboField7 = null;
            // The role holds a picklist index, and ComboValueToDbValue maps it to the stored
            // value. It first tries the column name and, if that gives an empty string, tries the
            // named field GroomRole, which matches the two naming styles the field-binding switch
            // accepts. Convert.ToInt32 throws FormatException if the role is not a number.
            if (!string.IsNullOrWhiteSpace(this.grmRole))
            {
                doc.ComboField7 = ComboValueToDbValue(webDocType, Convert.ToInt32(this.grmRole.ToString()), "ComboField7");
                if (doc.ComboField7 == string.Empty)
                {
                    doc.ComboField7 = ComboValueToDbValue(webDocType, Convert.ToInt32(this.grmRole.ToString()), "GroomRole");
                }
            }
            // The bool flags are copied as they are, with the agreement flag going to BitField3
            // and the court-order flag to BitField7.
            doc.BitField3 = this.grmIAgree;
            doc.BitField7 = this.grmCourtOrderUnder16;
            doc.TextField7 = this.grmPriorStreetAddress;
            doc.TextField8 = this.grmPriorCity;
            doc.TextField9 = this.grmPriorZip;
            doc.TextField43 = this.grmPriorState; // This is only used to send to Landmark
            // A blank state becomes null, so nothing is stored. Otherwise the posted picklist
            // index is replaced by its text through GetTextFromSelectedIndex. The same two steps
            // repeat for each state column below.
            if (string.IsNullOrWhiteSpace(doc.TextField43))
            {
                doc.TextField43 = null;
            }
            if (doc.TextField43 != null)
            {
                doc.TextField43 = GetTextFromSelectedIndex(doc.TextField43.ToString());
            }

            // The email is stored in TextField44 after the trimming and checks in ValidateGroom,
            // so it may be a phone number when the document type uses the field that way.
            doc.TextField44 = grmEmail;
            doc.BitField1 = this.grmControlOfGuardian;
            doc.BitField7 = this.grmCourtOrderUnder16;
            doc.TextField24 = this.grmMotherParentBirthName;
            doc.TextField25 = this.grmMotherParentBirthState;
            // The groom's mother's birth state follows the same null-or-convert rule as the prior
            // state.
            if (string.IsNullOrWhiteSpace(doc.TextField25))
            {
                doc.TextField25 = null;
            }
            if (doc.TextField25 != null)
            {
                doc.TextField25 = GetTextFromSelectedIndex(doc.TextField25.ToString());
            }
            doc.TextField34 = this.grmFatherParentBirthName;
            doc.TextField35 = this.grmFatherParentBirthState;
            // The groom's father's birth state follows the same null-or-convert rule.
            if (string.IsNullOrWhiteSpace(doc.TextField35))
            {
                doc.TextField35 = null;
            }
            if (doc.TextField35 != null)
            {
                doc.TextField35 = GetTextFromSelectedIndex(doc.TextField35.ToString());
            }

            //brde 
            doc.ComboField8 = null;
            // The bride's role is mapped the same way as the groom's, first by the name
            // ComboField8 and then, if that gives an empty string, by BrideRole.
            if (!string.IsNullOrWhiteSpace(this.brdRole))
            {
                doc.ComboField8 = ComboValueToDbValue(webDocType, Convert.ToInt32(this.brdRole.ToString()), "ComboField8");
                if (doc.ComboField8 == string.Empty)
                {
                    doc.ComboField8 = ComboValueToDbValue(webDocType, Convert.ToInt32(this.brdRole.ToString()), "BrideRole");
                }

            }
            // The bride's agreement and court-order flags go to BitField4 and BitField8.
            doc.BitField4 = this.brdIAgree;
            doc.BitField8 = this.brdCourtOrderUnder16;
            doc.TextField50 = this.brdPriorStreetAddress;
            doc.TextField51 = this.brdPriorCity;
            doc.TextField52 = this.brdPriorZip;

            doc.TextField53 = this.brdPriorState; // this is only to be saved to Landmark
            // A blank bride prior state becomes null, and any other value is converted from its
            // picklist index to text.
            if (string.IsNullOrWhiteSpace(doc.TextField53))
            {
                doc.TextField53 = null;
            }
            if (doc.TextField53 != null)
            {
                doc.TextField53 = GetTextFromSelectedIndex(doc.TextField53.ToString());
            }

            // The bride's email, or phone when the field is used that way, is stored in
            // TextField45.
            doc.TextField45 = this.brdEmail;
            doc.BitField2 = this.brdControlOfGuardian;
            doc.BitField8 = this.brdCourtOrderUnder16;
            doc.TextField37 = this.brdMotherParentBirthName;
            doc.TextField38 = this.brdMotherParentBirthState;
            // The bride's mother's birth state follows the same null-or-convert rule.
            if (string.IsNullOrWhiteSpace(doc.TextField38))
            {
                doc.TextField38 = null;
            }
            if (doc.TextField38 != null)
            {
                doc.TextField38 = GetTextFromSelectedIndex(doc.TextField38.ToString());
            }
            doc.TextField39 = this.brdFatherParentBirthName;
            doc.TextField40 = this.brdFatherParentBirthState;
            // The bride's father's birth state follows the same null-or-convert rule.
            if (string.IsNullOrWhiteSpace(doc.TextField40))
            {
                doc.TextField40 = null;
            }
            if (doc.TextField40 != null)
            {
                doc.TextField40 = GetTextFromSelectedIndex(doc.TextField40.ToString());
            }
        }

        /// <summary>
        /// Turns stored state text for the six extra state values back into picklist indexes in
        /// PreferredLanguage, after the base handles its own state values. This leaves the values
        /// in the index form that CopyViewModelToDocumentDataFields reads with
        /// GetTextFromSelectedIndex.
        /// </summary>
        public override void ConvertTextToPickListIndexForStateWriteInDropList(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            base.ConvertTextToPickListIndexForStateWriteInDropList(PreferredLanguage);  // This takes care of grmState, grmBirthState, brdState, and brdBirthState for kingsCounty

            //In country specific model need to convert text to picklist index for Extended Properity 01 States
            this.grmPriorState = this.ConvertCodeToStateCodeIndex(this.grmPriorState, PreferredLanguage);
            this.grmMotherParentBirthState = this.ConvertCodeToStateCodeIndex(this.grmMotherParentBirthState, PreferredLanguage);
            this.grmFatherParentBirthState = this.ConvertCodeToStateCodeIndex(this.grmFatherParentBirthState, PreferredLanguage);

            // The bride's three state values are converted the same way as the groom's three.
            this.brdPriorState = this.ConvertCodeToStateCodeIndex(this.brdPriorState, PreferredLanguage);
            this.brdMotherParentBirthState = ConvertCodeToStateCodeIndex(this.brdMotherParentBirthState, PreferredLanguage);
            this.brdFatherParentBirthState = ConvertCodeToStateCodeIndex(this.brdFatherParentBirthState, PreferredLanguage);
        }

        /// <summary>
        /// Fills every value with sample text, prefixed G for groom and B for bride. The dates are
        /// eight-digit strings with no separators. When a property is assigned twice, the later
        /// value stands, so the groom mother's birth name ends as "G MotherParentBirthName" and
        /// brdCounty ends as "B County".
        /// </summary>
        public void LoadTestDataForAllFields()
        {
            // The counters are pre-incremented where they are used, so the first state value
            // produced is "2", not "1".
            int stateIndex = 1;
            int countyIndex = 1;
            bthCeremonyDate = "05082017";
            
            //Groom Block
            grmRole = "GROOM";
            grmIAgree = true;
            grmFirstName = "G John";
            grmMiddleName = "G Quincy";
            grmLastName = "G Doe";
            grmSuffixName = "G Sr.";
            grmBirthName = "G Birth Name";
            grmGender = "2";
            grmPresentMaritalStatus = "2";
            grmGuardianRequired = "1";
            grmStreetAddress = "G 100 sample street";
            grmCity = "G Sampletown";
            // Each ++stateIndex gives the next number: grmState 2, grmPriorState 3, grmBirthState
            // 4, grmMotherParentBirthState 5 and then 7, grmFatherParentBirthState 6, brdState 8,
            // brdPriorState 9, brdBirthState 10, brdMotherParentBirthState 11 and
            // brdFatherParentBirthState 12.
            grmState = (++stateIndex).ToString();
            grmCounty = "G County";
            grmZip = "G 12401";
            grmEmail = "groom.sample@mail.example";

            grmPriorStreetAddress = "G Prior 100 sample street";
            grmPriorCity = "G Prior Sampletown";
            grmPriorState = (++stateIndex).ToString();
            grmPriorZip = "G 12402";
            grmDOB = "08151964";
            grmBirthState = (++stateIndex).ToString();
            grmMotherParentBirthName = "G MotherParentBirthState";
            grmMotherParentBirthState = (++stateIndex).ToString();
            grmFatherParentBirthName = "G FatherParentBirthName";
            grmFatherParentBirthState = (++stateIndex).ToString();
            grmControlOfGuardian = true;
            grmCourtOrderUnder16 = true;
            grmMotherParentBirthName = "G MotherParentBirthName";
            grmMotherParentBirthState = (++stateIndex).ToString();

            //Bride Block
            brdRole = "SPOUSE";
            brdIAgree = true;
            brdFName = "B Jane";
            brdMidName = "B Ann";
            brdLName = "B Roe";
            brdSuffixName = "B SuffixName";
            brdMaidenName = "B BirthName";
            brdGender = "1";
            brdPresentMaritalStatus = "3";
            brdGuardianRequired = "1";
            brdAddress = "B StreetAddress";
            brdCity = "B City";
            brdState = (++stateIndex).ToString();
            // countyIndex becomes 2 here, but brdCounty is overwritten two lines later with "B
            // County".
            brdCounty = (++countyIndex).ToString();
            brdZip = "B 32713";
            brdCounty = "B County";
            brdEmail = "bride.sample@mail.example";

            brdPriorStreetAddress = "B PriorStreetAddress";
            brdPriorCity = "B PriorCity";
            brdPriorState = (++stateIndex).ToString();
            brdPriorZip = "B 32714";
            brdDOB = "10021961";
            brdBirthState = (++stateIndex).ToString();
            brdMotherParentBirthName = "B MotherParentBirthName";
            brdMotherParentBirthState = (++stateIndex).ToString();
            brdFatherParentBirthName = "B FatherParentBirthName";
            brdFatherParentBirthState = (++stateIndex).ToString();
            brdControlOfGuardian = true;
            brdCourtOrderUnder16 = true;
        }

        /// <summary>
        /// Binds descriptors from docType after the base binds the shared ones. For each field, the
        /// first letter of FieldName is lower-cased and the result is matched against either the
        /// generic column name or a named alias. For example, "TextField43" becomes "textField43"
        /// and "GroomPriorState" becomes "groomPriorState", and both land in groomPriorState. Names
        /// that match nothing are ignored, and if two fields map to the same property, the later
        /// one in the list wins. The error list is passed only to the base.
        /// </summary>
        public override void CopyDocumentDataFieldsToDefaultKioskDataModel(Landmark.Domain.MainModule.Entities.DocumentType docType, List<string> ErrorGroomFromController)
        {
            base.CopyDocumentDataFieldsToDefaultKioskDataModel(docType, ErrorGroomFromController);
            foreach (DocumentTypeField t in docType.DocumentTypeFields)
            {
                string field = string.Empty;
                // This guard keeps Substring(0, 1) from throwing on an empty name. An empty
                // FieldName leaves field empty, which falls through to the default case.
                if (t.FieldName.Length > 0)
                {
                    field = t.FieldName.Substring(0, 1).ToLower() + t.FieldName.Substring(1); // Make sure the field names match the Property older names ie: "drvrFirstName"
                }
                switch (field)
                {
                    case "dateField3":
                    case "bothCeremonyDate":
                        bothCeremonyDate = t;
                        break;
                    case "bitField3":
                    case "groomIAgree":
                        groomIAgree = t;
                        break;

                    // These cases also bind inherited descriptors, such as gender, marital status
                    // and county, that this class does not declare.
                    case "textField30":
                    case "groomGender":
                        groomGender = t;
                        break;
                    case "textField32":
                    case "groomPresentMaritalStatus":
                        groomPresentMaritalStatus = t;
                        break;

                    case "bitField1":
                    case "groomControlOfGuardian":
                        groomControlOfGuardian = t;
                        break;
                    case "bitField7":
                    case "groomCourtOrderUnder16":
                        groomCourtOrderUnder16 = t;
                        break;

                    case "textField7":
                    case "groomPriorStreetAddress":
                        groomPriorStreetAddress = t;
                        break;
                    case "textField8":
                    case "groomPriorCity":
                        groomPriorCity = t;
                        break;
                    case "textField9":
                    case "groomPriorZip":
                        groomPriorZip = t;
                        break;
                    case "textField43":
                    case "groomPriorState":
                        groomPriorState = t;
                        break;
                    case "textField24":
                    case "groomMotherParentBirthName":
                        groomMotherParentBirthName = t;
                        break;
                    case "textField25":
                    case "groomMotherParentBirthState":
                        groomMotherParentBirthState = t;
                        break;
                    case "textField34":
                    case "groomFatherParentBirthName":
                        groomFatherParentBirthName = t;
                        break;
                    case "textField35":
                    case "groomFatherParentBirthState":
                        groomFatherParentBirthState = t;
                        break;

                    case "textField14":
                    case "groomCounty":
                        groomCounty = t;
                        break;
                    // Both "Email" and "EMail" spellings are accepted. Only the first letter is
                    // lower-cased, so the rest of the name is still matched case-sensitively.
                    case "textField44":
                    case "groomEmail":
                    case "groomEMail":
                        groomEmail = t;
                        break;
                    case "comboField7":
                    case "groomRole":
                        groomRole = t;
                        break;


                    // The bride cases mirror the groom's but map to their own columns, such as
                    // bitField4, textField31, textField50 to textField53 and comboField8.
                    case "bitField4":
                    case "brideIAgree":
                        brideIAgree = t;
                        break;
                    case "textField31":
                    case "brideGender":
                        brideGender = t;
                        break;
                    case "textField33":
                    case "bridePresentMaritalStatus":
                        bridePresentMaritalStatus = t;
                        break;
                    case "bitField2":
                    case "brideControlOfGuardian":
                        brideControlOfGuardian = t;
                        break;
                    case "bitField8":
                    case "brideCourtOrderUnder16":
                        brideCourtOrderUnder16 = t;
                        break;

                    case "textField50":
                    case "bridePriorStreetAddress":
                        bridePriorStreetAddress = t;
                        break;
                    case "textField51":
                    case "bridePriorCity":
                        bridePriorCity = t;
                        break;
                    case "textField52":
                    case "bridePriorZip":
                        bridePriorZip = t;
                        break;
                    case "textField53":
                    case "bridePriorState":
                        bridePriorState = t;
                        break;
                    case "textField37":
                    case "brideMotherParentBirthName":
                        brideMotherParentBirthName = t;
                        break;
                    case "textField38":
                    case "brideMotherParentBirthState":
                        brideMotherParentBirthState = t;
                        break;
                    case "textField39":
                    case "brideFatherParentBirthName":
                        brideFatherParentBirthName = t;
                        break;
                    case "textField40":
                    case "brideFatherParentBirthState":
                        brideFatherParentBirthState = t;
                        break;
                    case "textField4":
                    case "brideCounty":
                        brideCounty = t;
                        break;
                    case "textField45":
                    case "brideEmail":
                    case "brideEMail":
                        brideEmail = t;
                        break;

                    case "comboField8":
                    case "brideRole":
                        brideRole = t;
                        break;

                    default:
                        break;
                }
            }
        }
        #region wa
        /// <summary>
        /// Extends the base dictionary with this model's ceremony-date and email descriptors, keyed
        /// by the name of the matching value property. Dictionary.Add throws ArgumentException on a
        /// duplicate key, so these three keys must not already be in the base dictionary. A
        /// descriptor is null if CopyDocumentDataFieldsToDefaultKioskDataModel has not bound it.
        /// </summary>
        public override Dictionary<string, DocumentTypeField> LoadMarriageDictionary()
        {
            Dictionary<string, DocumentTypeField> docDictionary = base.LoadMarriageDictionary(); // load shared dictionary from other markriage entites
            #region Add County Unique Data columns
            docDictionary.Add("bthCeremonyDate", this.bothCeremonyDate);
            
            docDictionary.Add("grmEmail", this.groomEmail);
            docDictionary.Add("brdEmail", this.brideEmail);
            #endregion


            return docDictionary;
        }
        #endregion wa
    }
}
