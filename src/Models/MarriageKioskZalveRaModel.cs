/*
 * Serves another kiosk variant's marriage application on top of
 * MarriageKiosk_ExtendedProperties01. It adds city-limits flags and education picks for each
 * party. These travel in two forms: DocumentTypeField descriptors, bound from the document type by
 * CopyDocumentDataFieldsToDefaultKioskDataModel, and posted values, which
 * CopyViewModelToDocumentDataFields writes onto a Document. Validation appends per-party messages
 * after the base checks and resets the previous-marriage count and how-ended fields for a party
 * never married. LoadMarriageDictionary exposes the new descriptors by model property name. Its
 * values are null until the binding method has run.
 */
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Content.Misc;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// Class to handle the Alabama Mariage Kiosk Page
    /// </summary>
    public class MarriageKioskZalveRaModel : MarriageKiosk_ExtendedProperties01
    {

        // Document Levels Fields
        public DocumentTypeField groomAddressInsideCityLimits { get; set; }
        /// <summary>
        /// These descriptors are assigned only by CopyDocumentDataFieldsToDefaultKioskDataModel
        /// here, and stay null if no field name matched.
        /// </summary>
        public DocumentTypeField brideAddressInsideCityLimits { get; set; }

        public DocumentTypeField groomEducation { get; set; }
        public DocumentTypeField brideEducation { get; set; }

        // Records
        public bool grmAddressInsideCityLimits { get; set; }

        /// <summary>
        /// Holds a pick-list index as text. CopyViewModelToDocumentDataFields parses it with
        /// Convert.ToInt32.
        /// </summary>
        public string grmEducation { get; set; }

        public bool brdAddressInsideCityLimits { get; set; }

        public string brdEducation { get; set; }

        public override string View
        {
            get { return "~/Views/MarriageKiosk/IndexZalveRa.cshtml"; }
        }

        public MarriageKioskZalveRaModel()
        {
            // Runs at construction, while the education strings are still unset, so NullSafeTrim
            // receives null there.
            TrimAll();
        }

        protected virtual void ModelCleanUp()
        {
            grmDatePrevMarEnd = grmDivorcedWidowedDate;
            brdDatePrevMarEnd = brdDivorcedWidowedDate;
        }

        private void TrimAll()
        {
            // Only the two education strings are trimmed. The base trimming is not called from
            // here.
            grmEducation = grmEducation.NullSafeTrim();
            brdEducation = brdEducation.NullSafeTrim();
        }

        public override void ValidateBothParties(List<string> errorBothPartiesFromController)
        {
            TrimAll();
            // Trimming comes first so the copied dates and the base checks see trimmed values.
            ModelCleanUp();

            base.ValidateBothParties(errorBothPartiesFromController);
        }

        public override void ValidateGroom(List<string> errorGroomFromController)
        {
            // Reset first so that a blank or whitespace date leaves the end date null rather than
            // a stale value.
            grmDatePrevMarEnd = null;
            if (!String.IsNullOrWhiteSpace(grmDivorcedWidowedDate))
            {
                grmDatePrevMarEnd = grmDivorcedWidowedDate;
            }

            base.ValidateGroom(errorGroomFromController);

            if (!ValidDropListSelection(grmGender))
            {
                errorGroomFromController.Add("Gender is Required.");
            }

            if (!ValidDropListSelection(grmState))
            {
                errorGroomFromController.Add("State is Required.");
            }

            if (!ValidDropListSelection(grmBirthState))
            {
                errorGroomFromController.Add("Birth State is Required.");
            }

            // A party who was never married has the count forced to "0" and how-ended cleared, so
            // leftover input is discarded and not validated.
            if(Misc.NormalizeTrueFalse(grmEverMarried.ToString()) == false)
            {
                grmPrevMarried = "0";
                grmPrevEnded = String.Empty;
            } 
            else
            {
                if (String.IsNullOrWhiteSpace(grmPrevMarried))
                {
                    errorGroomFromController.Add("Previous Marriage Count is Invalid");
                }
                else
                {
                    int numericLength = 0;
                    // The count must parse as an int and must not be zero. For example, "2"
                    // passes, "0" or "two" adds the numeric message, and an empty value is already
                    // caught by the check above.
                    if ((!int.TryParse(grmPrevMarried, out numericLength)) || numericLength == 0)
                    {
                        errorGroomFromController.Add("Previous Marriage Count must be numeric.");
                    }
                }
                if (String.IsNullOrWhiteSpace(grmPrevEnded))
                {
                    errorGroomFromController.Add("Previous Marriage How Ended is Invalid");
                }
            }
            


            // A message is added for each guardian with an empty first or last name, whatever the
            // party's other answers are.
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

            if (!ValidDropListSelection(brdState))
            {
                errorBrideFromController.Add("State is Required.");
            }

            if (!ValidDropListSelection(brdBirthState))
            {
                errorBrideFromController.Add("Birth State is Required.");
            }

            // Follows the same rules as the groom's block: forced to "0" and empty when never
            // married, otherwise a nonzero integer count and a how-ended value are required.
            if(Misc.NormalizeTrueFalse(brdEverMarried.ToString()) == false)
            {
                brdPrevMarried = "0";
                brdPrevEnded = String.Empty;
            }
            else
            {

                if (String.IsNullOrWhiteSpace(brdPrevMarried))
                {
                    errorBrideFromController.Add("Previous Marriage Count is Invalid");
                }
                else
                {
                    int numericLength = 0;
                    if ((!int.TryParse(brdPrevMarried, out numericLength)) || numericLength == 0)
                    {
                        errorBrideFromController.Add("Previous Marriage Count must be numeric.");
                    }
                }
                if (String.IsNullOrWhiteSpace(brdPrevEnded))
                {
                    errorBrideFromController.Add("Previous Marriage How Ended is Invalid");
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
            // The base copies the shared fields first. The fields below are written after it, so
            // they take precedence.
            base.CopyViewModelToDocumentDataFields(webDocType, doc);

            // None Standard fields
            doc.GroomAddressInsideCityLimits = grmAddressInsideCityLimits;
            // A blank education pick is stored as null. Otherwise the index text goes through
            // Convert.ToInt32, which throws on non-numeric text, and is then mapped through the
            // pick list named "GroomEducation".
            if (String.IsNullOrWhiteSpace(grmEducation))
            {
                doc.GroomEducation = null;
            }
            else
            {
                doc.GroomEducation = ComboValueToDbValue(webDocType, Convert.ToInt32(grmEducation), "GroomEducation");
            }

            if (String.IsNullOrWhiteSpace(grmCounty))
            {
                doc.GroomCounty = null;
            }
            else
            {
                // The county is first looked up under its descriptive field name. If that gives an
                // empty string, the lookup is repeated under the generic slot name, TextField14
                // for the groom and TextField4 for the bride.
                doc.GroomCounty = ComboValueToDbValue(webDocType, Convert.ToInt32(grmCounty), "GroomCounty");
                if (doc.GroomCounty == String.Empty)
                {
                    doc.GroomCounty = ComboValueToDbValue(webDocType, Convert.ToInt32(grmCounty), "TextField14");
                }
            }

            doc.BrideAddressInsideCityLimits = brdAddressInsideCityLimits;
            if (String.IsNullOrWhiteSpace(brdEducation))
            {
                doc.BrideEducation = null;
            }
            else
            {
                doc.BrideEducation = ComboValueToDbValue(webDocType, Convert.ToInt32(brdEducation), "BrideEducation");
            }
            if (String.IsNullOrWhiteSpace(brdCounty))
            {
                doc.BrideCounty = null;
            }
            else
            {
                doc.BrideCounty = ComboValueToDbValue(webDocType, Convert.ToInt32(brdCounty), "BrideCounty");
                if (doc.BrideCounty == String.Empty)
                {
                    doc.BrideCounty = ComboValueToDbValue(webDocType, Convert.ToInt32(brdCounty), "TextField4");
                }
            }
        }

        /// <summary>
        /// Declared without override, so the method is chosen by the static type of the reference.
        /// It converts every party, birth, guardian and previous-marriage state itself instead of
        /// calling the base version.
        /// </summary>
        public void ConvertTextToPickListIndexForStateWriteInDropList(MarriageKioskLanguage.ePreferredLanguage PreferredLanguage)
        {
            grmState = ConvertCodeToStateCodeIndex(grmState, PreferredLanguage);
            brdState = ConvertCodeToStateCodeIndex(brdState, PreferredLanguage);
            brdBirthState = ConvertCodeToStateCodeIndex(brdBirthState, PreferredLanguage);
            grmBirthState = ConvertCodeToStateCodeIndex(grmBirthState, PreferredLanguage);
            grmGuardianFatherState = ConvertCodeToStateCodeIndex(grmGuardianFatherState, PreferredLanguage);
            grmGuardianMotherState = ConvertCodeToStateCodeIndex(grmGuardianMotherState, PreferredLanguage);
            brdGuardianFatherState = ConvertCodeToStateCodeIndex(brdGuardianFatherState, PreferredLanguage);
            brdGuardianMotherState = ConvertCodeToStateCodeIndex(brdGuardianMotherState, PreferredLanguage);
            grmDivorcedWidowedState = ConvertCodeToStateCodeIndex(grmDivorcedWidowedState, PreferredLanguage);
            brdDivorcedWidowedState = ConvertCodeToStateCodeIndex(brdDivorcedWidowedState, PreferredLanguage);
        }

        public override void CopyDocumentDataFieldsToDefaultKioskDataModel(Landmark.Domain.MainModule.Entities.DocumentType docType, List<string> ErrorGroomFromController)
        {
            base.CopyDocumentDataFieldsToDefaultKioskDataModel(docType, ErrorGroomFromController);
            // Each FieldName has its first letter lower-cased and is then matched against either
            // the generic slot name or the descriptive name. For example, "ComboField5" gives
            // "comboField5", which binds groomEducation.
            foreach (DocumentTypeField field in docType.DocumentTypeFields)
            {
                string ModelPropertyName = string.Empty;
                if (field.FieldName.Length > 0)
                {
                    ModelPropertyName = field.FieldName.Substring(0, 1).ToLower() + field.FieldName.Substring(1);
                }
                switch (ModelPropertyName)
                {
                    // The city-limits flags are bit slots and the education picks are combo slots.
                    // The rest below are text slots.
                    case "bitField10":
                    case "groomAddressInsideCityLimits":
                        groomAddressInsideCityLimits = field;
                        break;
                    case "bitField9":
                    case "brideAddressInsideCityLimits":
                        brideAddressInsideCityLimits = field;
                        break;
                    case "comboField5":
                    case "groomEducation":
                        groomEducation = field;
                        break;
                    case "comboField6":
                    case "brideEducation":
                        brideEducation = field;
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

                    case "textField30":
                    case "groomGender":
                        groomGender = field;
                        break;
                    case "textField31":
                    case "brideGender":
                        brideGender = field;
                        break;

                    case "textField74":
                    case "brideBirthCity":
                        brideBirthCity = field;
                        break;
                    case "textField75":
                    case "groomBirthCity":
                        groomBirthCity = field;
                        break;
                }
            }
        }

        /// <summary>
        /// Extends the base dictionary with the four added descriptors, keyed by model property
        /// name. Dictionary.Add throws if the base dictionary already holds any of these keys.
        /// </summary>
        public override Dictionary<string, DocumentTypeField> LoadMarriageDictionary()
        {
            // The values are the descriptors bound by
            // CopyDocumentDataFieldsToDefaultKioskDataModel, so that method should run first or
            // the entries will be null.
            Dictionary<string, DocumentTypeField> DocumentDictionary = base.LoadMarriageDictionary();
            DocumentDictionary.Add("grmAddressInsideCityLimits", groomAddressInsideCityLimits);
            DocumentDictionary.Add("grmEducation", groomEducation);         
            
            DocumentDictionary.Add("brdAddressInsideCityLimits", brideAddressInsideCityLimits);
            DocumentDictionary.Add("brdEducation", brideEducation);
            return DocumentDictionary;
        }

    }
}
