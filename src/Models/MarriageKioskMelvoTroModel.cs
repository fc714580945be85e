/*
 * Serves one kiosk variant's marriage application on top of MarriageKiosk_ExtendedProperties01. It
 * picks the Razor view, adds per-party required-field messages to the error lists after the base
 * validation runs, and binds document-type field descriptors to model properties by field name.
 * ValidateBothParties trims the model and copies the divorced/widowed dates into the
 * previous-marriage-end fields before base validation. ValidateGroom and ValidateBride set those
 * end dates again before calling their base versions. Every override calls its base method first,
 * so this class's assignments and messages come after the shared ones.
 */
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Content.Misc;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// Class to handle the Colorado Mariage Kiosk Page
    /// </summary>
    public class MarriageKioskMelvoTroModel : MarriageKiosk_ExtendedProperties01
    {
        public override string View
        {
            // Application-relative path of the Razor view that renders this variant.
            get { return "~/Views/MarriageKiosk/IndexMelvoTro.cshtml"; }
        }

        public MarriageKioskMelvoTroModel()
        {
            // Trims the values present at construction. ValidateBothParties trims again because
            // posted values arrive later.
            TrimAll();
        }

        protected virtual void ModelCleanUp()
        {
            // Copies each party's divorced/widowed date into the previous-marriage-end field
            // without checking for empty text. The per-party validators apply the empty check
            // themselves.
            grmDatePrevMarEnd = grmDivorcedWidowedDate;
            brdDatePrevMarEnd = brdDivorcedWidowedDate;
        }

        private void TrimAll()
        {
            // Delegates entirely to the shared trimming. Being private, it is what the constructor
            // and ValidateBothParties here call.
            base.TrimAll();
        }

        public override void ValidateBothParties(List<string> errorBothPartiesFromController)
        {
            // Trimming must come before the copy so that the copied dates and the base checks see
            // trimmed text.
            TrimAll();
            ModelCleanUp();

            base.ValidateBothParties(errorBothPartiesFromController);
        }

        public override void ValidateGroom(List<string> errorGroomFromController)
        {
            // Reset first so that a blank or whitespace date leaves the end date null instead of
            // keeping a stale value. For example, "  " gives null, and "01/02/2000" is copied as
            // is.
            grmDatePrevMarEnd = null;
            if (!String.IsNullOrWhiteSpace(grmDivorcedWidowedDate))
            {
                grmDatePrevMarEnd = grmDivorcedWidowedDate;
            }

            // Base validation runs after the end date is set, so it sees the current value. The
            // checks below only append further messages to the same list.
            base.ValidateGroom(errorGroomFromController);

            if (!ValidDropListSelection(grmGender))
            {
                errorGroomFromController.Add("Gender is Required.");
            }

            if (!ValidDropListSelection(grmPresentMaritalStatus))
            {
                errorGroomFromController.Add("Present Marital Status is Required.");
            }

            if (!ValidDropListSelection(grmState))
            {
                errorGroomFromController.Add("State is Required.");
            }

            if (!ValidDropListSelection(grmBirthState))
            {
                errorGroomFromController.Add("Birth State is Required.");
            }

            // The previous-marriage details are required only when the flag is present and
            // normalizes to true.
            if (grmPreviousMarried != null && Misc.NormalizeTrueFalse(grmPreviousMarried) == true)
            {

                // Compared against String.Empty, so only an exact empty string adds this message.
                // A null value adds none.
                if (grmDivorcedWidowedTypeOfCourt == String.Empty)
                {
                    errorGroomFromController.Add("Previous Marriage Court is Invalid");
                }
                if (grmDivorcedWidowedCity == String.Empty)
                {
                    errorGroomFromController.Add("Previous Marriage City is Invalid");
                }

                if (!ValidDropListSelection(grmDivorcedWidowedState))
                {
                    errorGroomFromController.Add("Previous Marriage State is Invalid.");
                }
            }

            // Each guardian needs both a first and a last name. One message per guardian is added
            // if either name is an empty string, whatever the marital or age fields hold.
            if (grmGuardianFatherFirstName == String.Empty || grmGuardianFatherLastName == String.Empty)
            {
                errorGroomFromController.Add("Guardian One is Required.");
            }

            if (grmGuardianMotherFirstName == String.Empty || grmGuardianMotherLastName == String.Empty)
            {
                errorGroomFromController.Add("Guardian Two is Required.");
            }
        }

        public override void ValidateBride(List<string> errorBrideFromController)
        {
            brdDatePrevMarEnd = null;
            if (!String.IsNullOrWhiteSpace(brdDivorcedWidowedDate))
            {
                brdDatePrevMarEnd = brdDivorcedWidowedDate;
            }

            base.ValidateBride(errorBrideFromController);

            if (!ValidDropListSelection(brdGender))
            {
                errorBrideFromController.Add("Gender is Required.");
            }

            if (!ValidDropListSelection(brdPresentMaritalStatus))
            {
                errorBrideFromController.Add("Present Marital Status is Required.");
            }

            if (!ValidDropListSelection(brdState))
            {
                errorBrideFromController.Add("State is Required.");
            }

            if (!ValidDropListSelection(brdBirthState))
            {
                errorBrideFromController.Add("Birth State is Required.");
            }

            if (brdPreviousMarried != null && Misc.NormalizeTrueFalse(brdPreviousMarried) == true)
            {
                if (brdDivorcedWidowedTypeOfCourt == String.Empty)
                {
                    errorBrideFromController.Add("Previous Marriage Court is Invalid");
                }
                if (brdDivorcedWidowedCity == String.Empty)
                {
                    errorBrideFromController.Add("Previous Marriage City is Invalid");
                }

                if (!ValidDropListSelection(brdDivorcedWidowedState))
                {
                    errorBrideFromController.Add("Previous Marriage State is Invalid.");
                }
            }


            if (brdGuardianFatherFirstName == String.Empty || brdGuardianFatherLastName == String.Empty)
            {
                errorBrideFromController.Add("Guardian One is Required.");
            }

            if (brdGuardianMotherFirstName == String.Empty || brdGuardianMotherLastName == String.Empty)
            {
                errorBrideFromController.Add("Guardian Two is Required.");
            }
        }

        public override void CopyViewModelToDocumentDataFields(DocumentType webDocType, Document doc)
        {
            base.CopyViewModelToDocumentDataFields(webDocType, doc);
        }

        /// <summary>
        /// The base mapping runs first. This loop then binds the variant-specific descriptors, so a
        /// name matched here replaces whatever the base assigned to the same property.
        /// </summary>
        public override void CopyDocumentDataFieldsToDefaultKioskDataModel(Landmark.Domain.MainModule.Entities.DocumentType docType, List<string> ErrorGroomFromController)
        {
            base.CopyDocumentDataFieldsToDefaultKioskDataModel(docType, ErrorGroomFromController);
            foreach (DocumentTypeField field in docType.DocumentTypeFields)
            {
                string ModelPropertyName = string.Empty;
                if (field.FieldName.Length > 0)
                {
                    // Lower-cases only the first character to turn a field name into a model
                    // property name. For example, "TextField72" gives "textField72" and
                    // "CeremonyType" gives "ceremonyType". An empty FieldName leaves an empty
                    // string that matches no case.
                    ModelPropertyName = field.FieldName.Substring(0, 1).ToLower() + field.FieldName.Substring(1);
                }
                switch (ModelPropertyName)
                {
                    // Each property accepts either the generic slot name or the descriptive name.
                    // If a document type defines both, the field that comes later in
                    // DocumentTypeFields wins.
                    case "textField72":
                    case "bloodRelatedDescription":
                        bothBloodRelatedDescription = field;
                        break;
                    case "textField73":
                    case "ceremonyType":
                        bothCeremonyType = field;
                        break;
                    case "dateField5":
                    case "marriageDate":
                        bothMarriageDate = field;
                        break;


                    case "textField76":
                    case "applyingForMaritalStatusOf":
                        bothApplyingForMaritalStatusOf = field;
                        break;

                    // The two guardian-required flags are bit slots, not text slots.
                    case "bitField4":
                    case "groomGuardianRequired":
                        groomGuardianRequired = field;
                        break;
                    case "bitField5":
                    case "brideGuardianRequired":
                        brideGuardianRequired = field;
                        break;

                    case "textField36":
                    case "groomGuardianFatherFirstName":
                        groomGuardianFatherFirstName = field;
                        break;
                    case "textField37":
                    case "groomGuardianFatherMiddleName":
                        groomGuardianFatherMiddleName = field;
                        break;
                    case "textField38":
                    case "groomGuardianFatherLastName":
                        groomGuardianFatherLastName = field;
                        break;
                    case "textField42":
                    case "groomGuardianFatherCity":
                        groomGuardianFatherCity = field;
                        break;
                    case "textField43":
                    case "groomGuardianFatherState":
                        groomGuardianFatherState = field;
                        break;

                    case "textField46":
                    case "brideGuardianFatherFirstName":
                        brideGuardianFatherFirstName = field;
                        break;
                    case "textField47":
                    case "brideGuardianFatherMiddleName":
                        brideGuardianFatherMiddleName = field;
                        break;
                    case "textField48":
                    case "brideGuardianFatherLastName":
                        brideGuardianFatherLastName = field;
                        break;
                    case "textField52":
                    case "brideGuardianFatherCity":
                        brideGuardianFatherCity = field;
                        break;
                    case "textField53":
                    case "brideGuardianFatherState":
                        brideGuardianFatherState = field;
                        break;

                    case "textField39":
                    case "groomGuardianMotherFirstName":
                        groomGuardianMotherFirstName = field;
                        break;
                    case "textField40":
                    case "groomGuardianMotherMiddleName":
                        groomGuardianMotherMiddleName = field;
                        break;
                    case "textField41":
                    case "groomGuardianMotherLastName":
                        groomGuardianMotherLastName = field;
                        break;
                    case "textField44":
                    case "groomGuardianMotherCity":
                        groomGuardianMotherCity = field;
                        break;
                    case "textField45":
                    case "groomGuardianMotherState":
                        groomGuardianMotherState = field;
                        break;

                    case "textField49":
                    case "brideGuardianMotherFirstName":
                        brideGuardianMotherFirstName = field;
                        break;
                    case "textField50":
                    case "brideGuardianMotherMiddleName":
                        brideGuardianMotherMiddleName = field;
                        break;
                    case "textField51":
                    case "brideGuardianMotherLastName":
                        brideGuardianMotherLastName = field;
                        break;
                    case "textField54":
                    case "brideGuardianMotherCity":
                        brideGuardianMotherCity = field;
                        break;
                    case "textField55":
                    case "brideGuardianMotherState":
                        brideGuardianMotherState = field;
                        break;

                    case "textField32":
                    case "groomPresentMaritalStatus":
                        groomPresentMaritalStatus = field;
                        break;
                    case "textField33":
                    case "bridePresentMaritalStatus":
                        bridePresentMaritalStatus = field;
                        break;

                    case "textField62":
                    case "groomProofOfAge":
                        groomProofOfAge = field;
                        break;
                    case "textField63":
                    case "brideProofOfAge":
                        brideProofOfAge = field;
                        break;

                    case "textField34":
                    case "groomPreviousMarriedName":
                        groomPreviousMarriedName = field;
                        break;
                    case "textField35":
                    case "bridePreviousMarriedName":
                        bridePreviousMarriedName = field;
                        break;

                    // The groom and bride previous-married flags are bit slots 1 and 2. Their text
                    // companions are textField34 and textField35, bound just above.
                    case "bitField1":
                    case "groomPreviousMarried":
                        groomPreviousMarried = field;
                        break;
                    case "bitField2":
                    case "bridePreviousMarried":
                        bridePreviousMarried = field;
                        break;

                    case "textField30":
                    case "groomGender":
                        groomGender = field;
                        break;
                    case "textField31":
                    case "brideGender":
                        brideGender = field;
                        break;

                    // Each party's previous-marriage block spans a date slot, two text slots for
                    // city and state, and a separate text slot for the court type.
                    case "dateField6":
                    case "groomDivorcedWidowedDate":
                        groomDivorcedWidowedDate = field;
                        break;
                    case "textField56":
                    case "groomDivorcedWidowedCity":
                        groomDivorcedWidowedCity = field;
                        break;
                    case "textField57":
                    case "groomDivorcedWidowedState":
                        groomDivorcedWidowedState = field;
                        break;
                    case "textField60":
                    case "groomDivorcedWidowedTypeOfCourt":
                        groomDivorcedWidowedTypeOfCourt = field;
                        break;

                    case "dateField7":
                    case "brideDivorcedWidowedDate":
                        brideDivorcedWidowedDate = field;
                        break;
                    case "textField58":
                    case "brideDivorcedWidowedCity":
                        brideDivorcedWidowedCity = field;
                        break;
                    case "textField59":
                    case "brideDivorcedWidowedState":
                        brideDivorcedWidowedState = field;
                        break;
                    case "textField61":
                    case "brideDivorcedWidowedTypeOfCourt":
                        brideDivorcedWidowedTypeOfCourt = field;
                        break;

                    case "textField70":
                    case "groomAllLegalNamesOtherThanBirthOrCurrent":
                        groomAllLegalNamesOtherThanBirthOrCurrent = field;
                        break;
                    case "textField71":
                    case "brideAllLegalNamesOtherThanBirthOrCurrent":
                        brideAllLegalNamesOtherThanBirthOrCurrent = field;
                        break;
                    case "textField74":
                    case "brideBirthCity":
                        brideBirthCity = field;
                        break;
                    case "textField75":
                    case "groomBirthCity":
                        groomBirthCity = field;
                        break;




                    // Only these two descriptors get the mandatory check below. Any other
                    // unmatched property keeps the value it had before this call.
                    case "textField65":
                    case "brideFormerCivilPartnerNames":
                        brideFormerCivilPartnerNames = field;
                        break;
                    case "textField64":
                    case "groomFormerCivilPartnerNames":
                        groomFormerCivilPartnerNames = field;
                        break;
                }
            }
            // Mandatory check
            if (brideFormerCivilPartnerNames is null)
            {
                // An empty descriptor is substituted so that later code reading this property does
                // not meet null. The mapping problem is reported to the caller through the error
                // list.
                brideFormerCivilPartnerNames = new DocumentTypeField();
                // The error goes to the list passed in as ErrorGroomFromController even though the
                // field belongs to the bride.
                ErrorGroomFromController.Add("Document Type Error:  textField65 not mapped to brideFormerCivilPartnerNames");
            }
            if (groomFormerCivilPartnerNames is null)
            {
                groomFormerCivilPartnerNames = new DocumentTypeField();
                ErrorGroomFromController.Add("Document Type Error:  textField64 not mapped to groomFormerCivilPartnerNames");
            }
        }

        public override void ConvertTextToPickListIndexForStateWriteInDropList(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            // The base converts its own state fields first. This method then converts the guardian
            // and previous-marriage states added for this page.
            base.ConvertTextToPickListIndexForStateWriteInDropList(PreferredLanguage);
            grmGuardianFatherState = ConvertCodeToStateCodeIndex(grmGuardianFatherState, PreferredLanguage);
            grmGuardianMotherState = ConvertCodeToStateCodeIndex(grmGuardianMotherState, PreferredLanguage);
            brdGuardianFatherState = ConvertCodeToStateCodeIndex(brdGuardianFatherState, PreferredLanguage);
            brdGuardianMotherState = ConvertCodeToStateCodeIndex(brdGuardianMotherState, PreferredLanguage);
            grmDivorcedWidowedState = ConvertCodeToStateCodeIndex(grmDivorcedWidowedState, PreferredLanguage);
            brdDivorcedWidowedState = ConvertCodeToStateCodeIndex(brdDivorcedWidowedState, PreferredLanguage);
            // Court types use their own pick list, and the conversion takes no language.
            grmDivorcedWidowedTypeOfCourt = ConvertCodeToDivorceCourtIndex(grmDivorcedWidowedTypeOfCourt);
            brdDivorcedWidowedTypeOfCourt = ConvertCodeToDivorceCourtIndex(brdDivorcedWidowedTypeOfCourt);

        }
    }
}
