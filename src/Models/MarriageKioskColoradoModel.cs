/*
 * Colorado version of the marriage kiosk model. It uses its own view and extends the base
 * validation for the ceremony-wide, groom and bride sections. ValidateBothParties runs the base
 * checks, then clears fields that depend on a yes/no answer that isn't true, then checks blood
 * relation, ceremony date and ceremony type. ValidateGroom and ValidateBride copy the
 * divorced/widowed date into DatePrevMarEnd before their base checks. They then check gender,
 * marital status, previous-marriage details and whether a guardian is needed by age. Errors go
 * into the caller's lists, and fields on the model are changed along the way.
 */
using System;
using System.Collections.Generic;

namespace LandmarkWeb.Models
{
    public class MarriageKioskColoradoModel : MarriageKiosk_ExtendedProperties01
    {
        /// <summary>
        /// The controller renders this view for Colorado kiosks instead of the base view.
        /// </summary>
        public override string View { get { return "~/Views/MarriageKiosk/IndexColorado.cshtml"; } }

        public MarriageKioskColoradoModel() : base()
        {

        }

        //ensure required groupings of properties are as expected
        protected virtual void ModelCleanUp()
        {
            // A null blood-related answer, or any answer that doesn't normalize to true, empties
            // the description, so an earlier description isn't kept.
            if (this.bthBloodRelated == null || LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.bthBloodRelated) == false)
            {
                this.bthBloodRelatedDescription = string.Empty;
            }

            // If the groom was not previously married, every previous-marriage field is cleared.
            if (this.grmPreviousMarried == null || LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.grmPreviousMarried) == false)
            {
                this.grmDatePrevMarEnd = null;
                this.grmDivorcedWidowedDate = null;
                this.grmDivorcedWidowedCity = string.Empty;
                this.grmDivorcedWidowedState = string.Empty;
                this.grmDivorcedWidowedTypeOfCourt = string.Empty;
            }
            else
            {
                this.grmDatePrevMarEnd = "1";
            }
            // Whichever branch ran, DatePrevMarEnd ends equal to the divorced/widowed date, so it
            // is null when the groom was not previously married.
            this.grmDatePrevMarEnd = this.grmDivorcedWidowedDate;

            // Same rule for the bride's previous-marriage fields.
            if (this.brdPreviousMarried == null || LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.brdPreviousMarried) == false)
            {
                this.brdDatePrevMarEnd = null;
                this.brdDivorcedWidowedDate = null;
                this.brdDivorcedWidowedCity = string.Empty;
                this.brdDivorcedWidowedState = string.Empty;
                this.brdDivorcedWidowedTypeOfCourt = string.Empty;
            }
            else
            {
                this.brdDatePrevMarEnd = "1";
            }
            this.brdDatePrevMarEnd = this.brdDivorcedWidowedDate;

            // When no guardian is required, all of the groom's guardian fields are cleared, so the
            // guardian check later sees only values entered under a "yes".
            if (this.grmGuardianRequired == null || LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.grmGuardianRequired) == false)
            {
                this.grmGuardianFatherFirstName = string.Empty;
                this.grmGuardianFatherMiddleName = string.Empty;
                this.grmGuardianFatherLastName = string.Empty;
                this.grmGuardianFatherCity = string.Empty;
                this.grmGuardianFatherState = string.Empty;

                this.grmGuardianMotherFirstName = string.Empty;
                this.grmGuardianMotherMiddleName = string.Empty;
                this.grmGuardianMotherLastName = string.Empty;
                this.grmGuardianMotherCity = string.Empty;
                this.grmGuardianMotherState = string.Empty;
            }

            // Same clearing for the bride's guardian fields.
            if (this.brdGuardianRequired == null || LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.brdGuardianRequired) == false)
            {
                this.brdGuardianFatherFirstName = string.Empty;
                this.brdGuardianFatherMiddleName = string.Empty;
                this.brdGuardianFatherLastName = string.Empty;
                this.brdGuardianFatherCity = string.Empty;
                this.brdGuardianFatherState = string.Empty;

                this.brdGuardianMotherFirstName = string.Empty;
                this.brdGuardianMotherMiddleName = string.Empty;
                this.brdGuardianMotherLastName = string.Empty;
                this.brdGuardianMotherCity = string.Empty;
                this.brdGuardianMotherState = string.Empty;
            }

        }

        public void TrimAll()
        {
        }


        /// <summary>
        /// The base checks run first; cleanup then runs before the Colorado checks below, so the
        /// blood-related check sees the already-cleared description.
        /// </summary>
        public override void ValidateBothParties(List<string> errorBothPartiesFromController)
        {
            base.ValidateBothParties(errorBothPartiesFromController);

            // before doing validation and before getting to actual controller code, let object take care of required fields for second connected model
            TrimAll();
            ModelCleanUp();

            // Only an exactly empty description is flagged, and only when the answer normalizes to
            // true.
            if (this.bthBloodRelated != null && LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.bthBloodRelated) == true && this.bthBloodRelatedDescription == string.Empty)
            {
                errorBothPartiesFromController.Add("Blood Related Description is Required.");
            }
            // The reformatted date is stored back on the model before it is validated, so later
            // groom and bride age checks use the same string.
            this.bthMarriageDate = LandmarkWeb.Content.Misc.Misc.FormatDateString(this.bthMarriageDate);
            if (string.IsNullOrWhiteSpace(this.bthMarriageDate) || LandmarkWeb.Content.Misc.Misc.IsValidDate(this.bthMarriageDate) == false)
            {
                errorBothPartiesFromController.Add("Ceremony Date is Invalid");
            }
            else
            {
                // The span runs from the ceremony date to two years after today; if it is over
                // 110, the date is rejected as too far in the past.
                int ceremonyDateDifferenceInYears = LandmarkWeb.Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.bthMarriageDate), DateTime.Now.AddYears(2));
                if (ceremonyDateDifferenceInYears > 110)
                {
                    errorBothPartiesFromController.Add("Ceremony Date is outside of reasonable range.");
                }
            }
            // Ceremony type must be a real drop-down choice as judged by the base class.
            if (ValidDropListSelection(this.bthCeremonyType) == false)
            {
                errorBothPartiesFromController.Add("Ceremony Type is Required.");
            }
        }

        public override void ValidateGroom(List<string> errorGroomFromController)
        {
            // DatePrevMarEnd is reset and then filled only from a non-blank divorced/widowed date,
            // before the base validation reads it.
            this.grmDatePrevMarEnd = null;
            if (!string.IsNullOrWhiteSpace(this.grmDivorcedWidowedDate))
            {
                this.grmDatePrevMarEnd = this.grmDivorcedWidowedDate;
            }

            base.ValidateGroom(errorGroomFromController);
            if (ValidDropListSelection(this.grmGender) == false)
            {
                errorGroomFromController.Add("Gender is Required.");
            }
            if (ValidDropListSelection(this.grmPresentMaritalStatus) == false)
            {
                errorGroomFromController.Add("Present Marital Status is Required.");
            }

            if (this.grmPreviousMarried != null && LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.grmPreviousMarried) == true)
            {
                // These are exact string.Empty comparisons, and they apply only when the groom
                // answered that he was previously married.
                if (this.grmDivorcedWidowedTypeOfCourt == string.Empty)
                {
                    errorGroomFromController.Add("Previous Marriage Court is Invalid");
                }
                if (this.grmDivorcedWidowedCity == string.Empty)
                {
                    errorGroomFromController.Add("Previous Marriage City is Invalid");
                }
                if (this.grmDivorcedWidowedState == string.Empty)
                {
                    errorGroomFromController.Add("Previous Marriage Divorced,Widowed or Dissolved is Invalid");
                }
            }

            // The age check runs only when the guardian answer was given as false and both the
            // birth date and ceremony date are valid. If the age at the ceremony is below the
            // configured minimum, for example 16 against 18, the flag is forced to "true" and "Age
            // 16 at ceremony requires guardian." is added.
            if (this.grmGuardianRequired != null && LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.grmGuardianRequired) == false
                && !string.IsNullOrWhiteSpace(this.grmDOB) && LandmarkWeb.Content.Misc.Misc.IsValidDate(this.grmDOB)
                && !string.IsNullOrWhiteSpace(this.bthMarriageDate) && LandmarkWeb.Content.Misc.Misc.IsValidDate(this.bthMarriageDate))
            {
                int groomDifferenceInYears = LandmarkWeb.Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.grmDOB), Convert.ToDateTime(this.bthMarriageDate));
                if (groomDifferenceInYears < Main.Instance().GetSettingValue.GetMinimumAgeNotToRequireGuardian())
                {
                    this.grmGuardianRequired = "true";
                    errorGroomFromController.Add("Age " + groomDifferenceInYears + " at ceremony requires guardian.");
                }
            }

            // Because the flag may have just been set above, the guardian details are checked in
            // this same call.
            if (this.grmGuardianRequired != null && LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.grmGuardianRequired) == true)
            {
                // Either parent on its own is enough: first name, last name, city and state must
                // all be non-empty, and the middle name is optional.
                bool guardianIsValid = false;
                if (this.grmGuardianFatherFirstName != string.Empty && this.grmGuardianFatherLastName != string.Empty
                    && this.grmGuardianFatherCity != string.Empty && this.grmGuardianFatherState != string.Empty)
                {
                    guardianIsValid = true;
                }
                if (this.grmGuardianMotherFirstName != string.Empty && this.grmGuardianMotherLastName != string.Empty
                    && this.grmGuardianMotherCity != string.Empty && this.grmGuardianMotherState != string.Empty)
                {
                    guardianIsValid = true;
                }
                if (guardianIsValid == false)
                {
                    errorGroomFromController.Add("Guardian(s) is Required.");
                }
            }
        }

        /// <summary>
        /// Mirrors ValidateGroom using the bride's fields.
        /// </summary>
        public override void ValidateBride(List<string> errorBrideFromController)
        {
            this.brdDatePrevMarEnd = null;
            if (!string.IsNullOrWhiteSpace(this.brdDivorcedWidowedDate))
            {
                this.brdDatePrevMarEnd = this.brdDivorcedWidowedDate;
            }

            base.ValidateBride(errorBrideFromController);
            if (ValidDropListSelection(this.brdGender) == false)
            {
                errorBrideFromController.Add("Gender is Required.");
            }
            if (ValidDropListSelection(this.brdPresentMaritalStatus) == false)
            {
                errorBrideFromController.Add("Present Marital Status is Required.");
            }

            if (this.brdPreviousMarried != null && LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.brdPreviousMarried) == true)
            {
                if (this.brdDivorcedWidowedTypeOfCourt == string.Empty)
                {
                    errorBrideFromController.Add("Previous Marriage Court is Invalid");
                }
                if (this.brdDivorcedWidowedCity == string.Empty)
                {
                    errorBrideFromController.Add("Previous Marriage City is Invalid");
                }
                if (this.brdDivorcedWidowedState == string.Empty)
                {
                    errorBrideFromController.Add("Previous Marriage Divorced,Widowed or Dissolved is Invalid");
                }
            }

            // Same age rule as for the groom, using the bride's birth date and the shared ceremony
            // date.
            if (this.brdGuardianRequired != null && LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.brdGuardianRequired) == false
                && !string.IsNullOrWhiteSpace(this.brdDOB) && LandmarkWeb.Content.Misc.Misc.IsValidDate(this.brdDOB)
                && !string.IsNullOrWhiteSpace(this.bthMarriageDate) && LandmarkWeb.Content.Misc.Misc.IsValidDate(this.bthMarriageDate))
            {
                int bridesDifferenceInYears = LandmarkWeb.Content.Misc.Misc.TotalYearsBetweenDates(Convert.ToDateTime(this.brdDOB), Convert.ToDateTime(this.bthMarriageDate));
                if (bridesDifferenceInYears < Main.Instance().GetSettingValue.GetMinimumAgeNotToRequireGuardian())
                {
                    this.brdGuardianRequired = "true";
                    errorBrideFromController.Add("Age " + bridesDifferenceInYears + " at ceremony requires guardian.");
                }
            }

            // Needs at least one complete guardian parent, as for the groom.
            if (this.brdGuardianRequired != null && LandmarkWeb.Content.Misc.Misc.NormalizeTrueFalse(this.brdGuardianRequired) == true)
            {
                bool guardianIsValid = false;
                if (this.brdGuardianFatherFirstName != string.Empty && this.brdGuardianFatherLastName != string.Empty
                    && this.brdGuardianFatherCity != string.Empty && this.brdGuardianFatherState != string.Empty)
                {
                    guardianIsValid = true;
                }
                if (this.brdGuardianMotherFirstName != string.Empty && this.brdGuardianMotherLastName != string.Empty
                    && this.brdGuardianMotherCity != string.Empty && this.brdGuardianMotherState != string.Empty)
                {
                    guardianIsValid = true;
                }
                if (guardianIsValid == false)
                {
                    errorBrideFromController.Add("Guardian(s) is Required.");
                }
            }
        }
    }
}
