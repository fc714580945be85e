/*
 * Extends the marriage kiosk model with more applicant details, kept as two parallel sets of
 * properties: DocumentTypeField descriptors named both/groom/bride, and string form values named
 * bth/grm/brd. CopyDocumentDataFieldsToDefaultKioskDataModel fills descriptors from a
 * DocumentType. LoadMarriageDictionary pairs each form-value name with its descriptor.
 * CopyViewModelToDocumentDataFields writes the form strings into a Document, turning them into
 * booleans, dates, or values looked up from combo and state indexes.
 * VerifyDocumentTypeFieldHasBeenSetup builds an HTML message listing columns that still carry
 * generic names. Every other override calls its base implementation, and all of them except
 * ValidateBothParties call it first.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using Landmark.Domain.MainModule.Entities;


#endregion

namespace LandmarkWeb.Models
{
    /// <summary>
    /// Adds the extra properties to MarriageKiosk and overrides its copy, validation and dictionary
    /// methods so the base steps run alongside the ones added here.
    /// </summary>
    public class MarriageKiosk_ExtendedProperties01 : MarriageKiosk
    {
        /// <summary>
        /// Sets nothing, so every descriptor and form value starts as null until a copy method or
        /// the caller assigns it.
        /// </summary>
        public MarriageKiosk_ExtendedProperties01()
        {
        }

        // DocumentTypeFields
        public DocumentTypeField bothApplyingForMaritalStatusOf { get; set; }
        /// <summary>
        /// Descriptors for the added fields. Of these, only bothBloodRelated is assigned by
        /// CopyDocumentDataFieldsToDefaultKioskDataModel in this class; LoadMarriageDictionary
        /// reads most of the rest.
        /// </summary>
        public DocumentTypeField bothBloodRelated { get; set; }
        public DocumentTypeField bothBloodRelatedDescription { get; set; }
        public DocumentTypeField bothCeremonyType { get; set; }
        /// <summary>
        /// Paired with bthMarriageDate under the key "bthMarriageDate" in LoadMarriageDictionary.
        /// </summary>
        public DocumentTypeField bothMarriageDate { get; set; }
        public DocumentTypeField groomBirthCity { get; set; }
        public DocumentTypeField brideBirthCity { get; set; }
        public DocumentTypeField groomGuardianRequired { get; set; }
        public DocumentTypeField brideGuardianRequired { get; set; }
        public DocumentTypeField groomGuardianFatherFirstName { get; set; }
        public DocumentTypeField groomGuardianFatherMiddleName { get; set; }
        public DocumentTypeField groomGuardianFatherLastName { get; set; }
        public DocumentTypeField groomGuardianFatherCity { get; set; }
        public DocumentTypeField groomGuardianFatherState { get; set; }
        public DocumentTypeField brideGuardianFatherFirstName { get; set; }
        public DocumentTypeField brideGuardianFatherMiddleName { get; set; }
        public DocumentTypeField brideGuardianFatherLastName { get; set; }
        public DocumentTypeField brideGuardianFatherCity { get; set; }
        public DocumentTypeField brideGuardianFatherState { get; set; }
        public DocumentTypeField groomGuardianMotherFirstName { get; set; }
        public DocumentTypeField groomGuardianMotherMiddleName { get; set; }
        public DocumentTypeField groomGuardianMotherLastName { get; set; }
        public DocumentTypeField groomGuardianMotherCity { get; set; }
        public DocumentTypeField groomGuardianMotherState { get; set; }
        public DocumentTypeField brideGuardianMotherFirstName { get; set; }
        public DocumentTypeField brideGuardianMotherMiddleName { get; set; }
        public DocumentTypeField brideGuardianMotherLastName { get; set; }
        public DocumentTypeField brideGuardianMotherCity { get; set; }
        public DocumentTypeField brideGuardianMotherState { get; set; }
        public DocumentTypeField groomPresentMaritalStatus { get; set; }
        public DocumentTypeField bridePresentMaritalStatus { get; set; }
        public DocumentTypeField groomProofOfAge { get; set; }
        public DocumentTypeField brideProofOfAge { get; set; }
        public DocumentTypeField groomPreviousMarried { get; set; }
        public DocumentTypeField bridePreviousMarried { get; set; }
        public DocumentTypeField groomPreviousMarriedName { get; set; }
        public DocumentTypeField bridePreviousMarriedName { get; set; }
        public DocumentTypeField groomGender { get; set; }
        public DocumentTypeField brideGender { get; set; }
        public DocumentTypeField groomDivorcedWidowedDate { get; set; }
        public DocumentTypeField groomDivorcedWidowedCity { get; set; }
        public DocumentTypeField groomDivorcedWidowedState { get; set; }
        public DocumentTypeField groomDivorcedWidowedTypeOfCourt { get; set; }
        public DocumentTypeField brideDivorcedWidowedDate { get; set; }
        public DocumentTypeField brideDivorcedWidowedCity { get; set; }
        public DocumentTypeField brideDivorcedWidowedState { get; set; }
        public DocumentTypeField brideDivorcedWidowedTypeOfCourt { get; set; }
        public DocumentTypeField groomAllLegalNamesOtherThanBirthOrCurrent { get; set; }
        public DocumentTypeField brideAllLegalNamesOtherThanBirthOrCurrent { get; set; }
        public DocumentTypeField groomFormerCivilPartnerNames { get; set; }
        public DocumentTypeField brideFormerCivilPartnerNames { get; set; }

        // View Model Properties
        public string bthApplyingForMaritalStatusOf { get; set; }
        /// <summary>
        /// Form values as strings. CopyViewModelToDocumentDataFields converts several of them, so
        /// their expected formats are noted where they differ from free text.
        /// </summary>
        public string bthBloodRelated { get; set; }
        public string bthBloodRelatedDescription { get; set; }
        /// <summary>
        /// Holds a combo index as digits, such as "2", which is converted with Convert.ToInt32 and
        /// looked up by ComboValueToDbValue.
        /// </summary>
        public string bthCeremonyType { get; set; }
        /// <summary>
        /// Parsed with DateTime.TryParse; text that does not parse leaves Document.MarriageDate
        /// null, and no error is raised.
        /// </summary>
        public string bthMarriageDate { get; set; }
        public string grmBirthCity { get; set; }
        public string brdBirthCity { get; set; }
        public string grmGuardianRequired { get; set; }
        public string brdGuardianRequired { get; set; }
        public string grmGuardianFatherFirstName { get; set; }
        public string grmGuardianFatherMiddleName { get; set; }
        public string grmGuardianFatherLastName { get; set; }
        public string grmGuardianFatherCity { get; set; }
        /// <summary>
        /// Holds a selected-list index as text, which GetTextFromSelectedIndex replaces with the
        /// matching entry before storing it on the Document.
        /// </summary>
        public string grmGuardianFatherState { get; set; }
        public string brdGuardianFatherFirstName { get; set; }
        public string brdGuardianFatherMiddleName { get; set; }
        public string brdGuardianFatherLastName { get; set; }
        public string brdGuardianFatherCity { get; set; }
        public string brdGuardianFatherState { get; set; }
        public string grmGuardianMotherFirstName { get; set; }
        public string grmGuardianMotherMiddleName { get; set; }
        public string grmGuardianMotherLastName { get; set; }
        public string grmGuardianMotherCity { get; set; }
        public string grmGuardianMotherState { get; set; }
        public string brdGuardianMotherFirstName { get; set; }
        public string brdGuardianMotherMiddleName { get; set; }
        public string brdGuardianMotherLastName { get; set; }
        public string brdGuardianMotherCity { get; set; }
        public string brdGuardianMotherState { get; set; }
        public string grmPresentMaritalStatus { get; set; }
        public string brdPresentMaritalStatus { get; set; }
        public string grmProofOfAge { get; set; }
        public string brdProofOfAge { get; set; }
        public string grmPreviousMarried { get; set; }
        public string brdPreviousMarried { get; set; }
        public string grmPreviousMarriedName { get; set; }
        public string brdPreviousMarriedName { get; set; }
        /// <summary>
        /// Numeric combo index, looked up under the field name "GroomGender"; a value that is not
        /// all digits throws at Convert.ToInt32.
        /// </summary>
        public string grmGender { get; set; }
        public string brdGender { get; set; }
        /// <summary>
        /// Parsed the same way as bthMarriageDate; a failed parse stores null.
        /// </summary>
        public string grmDivorcedWidowedDate { get; set; }
        public string grmDivorcedWidowedCity { get; set; }
        public string grmDivorcedWidowedState { get; set; }
        /// <summary>
        /// Index text that GetDivorcedWidowedTypeOfCourtCodeSelectedByUserFromIndex converts to a
        /// court code, always using English.
        /// </summary>
        public string grmDivorcedWidowedTypeOfCourt { get; set; }
        public string brdDivorcedWidowedDate { get; set; }
        public string brdDivorcedWidowedCity { get; set; }
        public string brdDivorcedWidowedState { get; set; }
        public string brdDivorcedWidowedTypeOfCourt { get; set; }
        public string grmAllLegalNamesOtherThanBirthOrCurrent { get; set; }
        public string brdAllLegalNamesOtherThanBirthOrCurrent { get; set; }
        public string grmFormerCivilPartnerNames { get; set; }
        public string brdFormerCivilPartnerNames { get; set; }

        /// <summary>
        /// Calls TrimAll before the base checks, so anything an override of TrimAll changes is
        /// already in place when base validation adds its errors to the list.
        /// </summary>
        public override void ValidateBothParties(List<string> errorBothPartiesFromController)
        {
            this.TrimAll();

            base.ValidateBothParties(errorBothPartiesFromController);
        }

        /// <summary>
        /// Adds no checks of its own; the groom error list is passed unchanged to the base class.
        /// </summary>
        public override void ValidateGroom(List<string> errorGroomFromController)
        {
            base.ValidateGroom(errorGroomFromController);
        }

        /// <summary>
        /// Adds no checks of its own; the bride error list is passed unchanged to the base class.
        /// </summary>
        public override void ValidateBride(List<string> errorBrideFromController)
        {
            base.ValidateBride(errorBrideFromController);
        }

        /// <summary>
        /// Empty here; because it is virtual, a derived class can override it to tidy values, and
        /// ValidateBothParties will run that override before validation.
        /// </summary>
        public virtual void TrimAll()
        {

        }

        /// <summary>
        /// Reports any DocumentTypeFields row whose FieldName is still one of the listed generic
        /// column names. An empty StringBuilder means no such row was found. Unlike the other
        /// overrides, it does not call the base version.
        /// </summary>
        public override StringBuilder VerifyDocumentTypeFieldHasBeenSetup(Landmark.Domain.MainModule.Entities.DocumentType docType)
        {
            // Collects the offending names in the order the rows are enumerated.
            StringCollection sc = new StringCollection();

            foreach (DocumentTypeField dtf in docType.DocumentTypeFields)
            {
                // The name is trimmed before matching so that padding around a stored name does
                // not stop it from being found.
                string fieldName = dtf.FieldName.NullSafeTrim();

                // Only exact matches count. A row whose name was changed to a friendly name falls
                // through the switch and is not reported.
                switch (fieldName)
                {
                    // Every case label here and below leads to the same Add; the blank line only
                    // splits the labels into two groups.
                    case "BitField3":
                    case "BitField4":
                    case "BitField5":
                    case "TextField36":
                    case "TextField37":
                    case "TextField38":
                    case "TextField42":
                    case "TextField43":
                    case "TextField46":
                    case "TextField47":
                    case "TextField48":
                    case "TextField52":
                    case "TextField53":
                    case "TextField39":
                    case "TextField40":
                    case "TextField41":
                    case "TextField44":
                    case "TextField45":
                    case "TextField49":
                    case "TextField50":
                    case "TextField51":
                    case "TextField54":
                    case "TextField55":
                    case "TextField62":
                    case "TextField63":

                    case "TextField35":
                    case "TextField30":
                    case "TextField31":
                    case "TextField56":
                    case "TextField57":
                    case "TextField60":
                    case "TextField58":
                    case "TextField59":
                    case "TextField61":
                    case "TextField70":
                    case "TextField71":
                    case "TextField72":
                    case "TextField73":
                    case "TextField74":
                    case "TextField75":
                    case "TextField76":

                        // A name is added once for each row that has it, so two rows named
                        // "TextField36" produce two lines in the message.
                        sc.Add(fieldName);
                        break;
                }
            }

            StringBuilder sb = new StringBuilder();

            // If nothing matched, the header is left out as well, and the caller gets an empty
            // builder.
            if (sc.Count > 0)
            {
                // The message contains HTML line breaks, so it is meant for a page and not for
                // plain text.
                sb.Append("The following columns were not setup with the correct friendly names in table DocumentTypeFields.  <br />");

                foreach (string fn in sc)
                {
                    // Adds one indented line per collected name. For example, a single unrenamed
                    // "BitField4" gives the header followed by one line containing BitField4.
                    sb.Append(string.Format("&nbsp; &nbspc {0} <br />", fn));
                }
            }

            return sb;
        }

        /// <summary>
        /// The base class copies its descriptors first; this override then looks only for the
        /// blood-related descriptor, which it matches by camel-cased field name.
        /// </summary>
        public override void CopyDocumentDataFieldsToDefaultKioskDataModel(Landmark.Domain.MainModule.Entities.DocumentType docType, List<string> ErrorGroomFromController)
        {
            base.CopyDocumentDataFieldsToDefaultKioskDataModel(docType, ErrorGroomFromController);

            foreach (DocumentTypeField dtf in docType.DocumentTypeFields)
            {
                // Stays empty when FieldName has no characters, so such a row matches no case.
                string camelFieldName = string.Empty;

                // Guards Substring(0, 1), which would throw ArgumentOutOfRangeException on an
                // empty string.
                if (dtf.FieldName.Length > 0)
                {
                    // Lower-cases only the first character. For example, "BloodRelated" becomes
                    // "bloodRelated" and "BitField3" becomes "bitField3".
                    camelFieldName = dtf.FieldName.Substring(0, 1).ToLower() + dtf.FieldName.Substring(1);
                }

                switch (camelFieldName)
                {
                    // The generic column name and the friendly name both set the same property. If
                    // both rows are present, the one that comes later in the enumeration is kept.
                    case "bitField3":
                    case "bloodRelated":
                        this.bothBloodRelated = dtf;
                        break;
                }
            }
        }

        /// <summary>
        /// The base class writes its own fields first. The extra fields are then copied here in
        /// three passes: plain text through Upper, dates through TryParse, and finally the combo,
        /// court and state indexes, which are replaced with their stored values.
        /// </summary>
        public override void CopyViewModelToDocumentDataFields(DocumentType webDocType, Document doc)
        {
            // Call the base function.
            base.CopyViewModelToDocumentDataFields(webDocType, doc);

            // Now perform MarriageKiosk_ExtendedProperties01 specific properties
            doc.ApplyingForMaritalStatusOf = this.bthApplyingForMaritalStatusOf.Upper();
            // Reset first so that a null form value clears any previous value on the Document,
            // rather than leaving it in place.
            doc.BloodRelated = null;

            if (this.bthBloodRelated != null)
            {
                // Throws FormatException for text other than "true" or "false", ignoring case and
                // surrounding whitespace.
                doc.BloodRelated = Convert.ToBoolean(this.bthBloodRelated);
            }

            doc.BloodRelatedDescription = this.bthBloodRelatedDescription.Upper();
            doc.CeremonyType = this.bthCeremonyType.Upper();
            // These assignments also set the index-based fields such as CeremonyType and the State
            // fields. The conversion passes further down read these values back from doc, so they
            // must come after this block.
            doc.GroomBirthCity = this.grmBirthCity.Upper();
            doc.BrideBirthCity = this.brdBirthCity.Upper();
            doc.GroomGuardianFatherFirstName = this.grmGuardianFatherFirstName.Upper();
            doc.GroomGuardianFatherMiddleName = this.grmGuardianFatherMiddleName.Upper();
            doc.GroomGuardianFatherLastName = this.grmGuardianFatherLastName.Upper();
            doc.GroomGuardianFatherCity = this.grmGuardianFatherCity.Upper();
            doc.GroomGuardianFatherState = this.grmGuardianFatherState.Upper();
            doc.BrideGuardianFatherFirstName = this.brdGuardianFatherFirstName.Upper();
            doc.BrideGuardianFatherMiddleName = this.brdGuardianFatherMiddleName.Upper();
            doc.BrideGuardianFatherLastName = this.brdGuardianFatherLastName.Upper();
            doc.BrideGuardianFatherCity = this.brdGuardianFatherCity.Upper();
            doc.BrideGuardianFatherState = this.brdGuardianFatherState.Upper();
            doc.GroomGuardianMotherFirstName = this.grmGuardianMotherFirstName.Upper();
            doc.GroomGuardianMotherMiddleName = this.grmGuardianMotherMiddleName.Upper();
            doc.GroomGuardianMotherLastName = this.grmGuardianMotherLastName.Upper();
            doc.GroomGuardianMotherCity = this.grmGuardianMotherCity.Upper();
            doc.GroomGuardianMotherState = this.grmGuardianMotherState.Upper();
            doc.BrideGuardianMotherFirstName = this.brdGuardianMotherFirstName.Upper();
            doc.BrideGuardianMotherMiddleName = this.brdGuardianMotherMiddleName.Upper();
            doc.BrideGuardianMotherLastName = this.brdGuardianMotherLastName.Upper();
            doc.BrideGuardianMotherCity = this.brdGuardianMotherCity.Upper();
            doc.BrideGuardianMotherState = this.brdGuardianMotherState.Upper();
            doc.GroomPresentMaritalStatus = this.grmPresentMaritalStatus.Upper();
            doc.BridePresentMaritalStatus = this.brdPresentMaritalStatus.Upper();
            doc.GroomProofOfAge = this.grmProofOfAge.Upper();
            doc.BrideProofOfAge = this.brdProofOfAge.Upper();
            doc.GroomPreviousMarriedName = this.grmPreviousMarriedName.Upper();
            doc.BridePreviousMarriedName = this.brdPreviousMarriedName.Upper();
            doc.GroomGender = this.grmGender.Upper();
            doc.BrideGender = this.brdGender.Upper();
            doc.GroomDivorcedWidowedCity = this.grmDivorcedWidowedCity.Upper();
            doc.GroomDivorcedWidowedState = this.grmDivorcedWidowedState.Upper();
            doc.GroomDivorcedWidowedTypeOfCourt = this.grmDivorcedWidowedTypeOfCourt.Upper();
            doc.BrideDivorcedWidowedCity = this.brdDivorcedWidowedCity.Upper();
            doc.BrideDivorcedWidowedState = this.brdDivorcedWidowedState.Upper();
            doc.BrideDivorcedWidowedTypeOfCourt = this.brdDivorcedWidowedTypeOfCourt.Upper();
            doc.GroomAllLegalNamesOtherThanBirthOrCurrent = this.grmAllLegalNamesOtherThanBirthOrCurrent.Upper();
            doc.BrideAllLegalNamesOtherThanBirthOrCurrent = this.brdAllLegalNamesOtherThanBirthOrCurrent.Upper();
            doc.GroomFormerCivilPartnerNames = this.grmFormerCivilPartnerNames.Upper();
            doc.BrideFormerCivilPartnerNames = this.brdFormerCivilPartnerNames.Upper();

            // dtTest is reused for all three dates. Each TryParse call overwrites it, so it never
            // carries a value over from one date to the next.
            DateTime dtTest;
            bool dateParsed;

            // Parses with the current culture. A null, empty or badly formatted string returns
            // false and does not throw.
            dateParsed = DateTime.TryParse(this.bthMarriageDate, out dtTest);

            // Writes null rather than DateTime.MinValue when parsing fails, so an unusable date is
            // stored as no date.
            if (dateParsed)
                doc.MarriageDate = dtTest;
            else
                doc.MarriageDate = null;

            dateParsed = DateTime.TryParse(this.grmDivorcedWidowedDate, out dtTest);

            if (dateParsed)
                doc.GroomDivorcedWidowedDate = dtTest;
            else
                doc.GroomDivorcedWidowedDate = null;

            dateParsed = DateTime.TryParse(this.brdDivorcedWidowedDate, out dtTest);

            if (dateParsed)
                doc.BrideDivorcedWidowedDate = dtTest;
            else
                doc.BrideDivorcedWidowedDate = null;

            // Perform ComboValueToDbValue()
            if (string.IsNullOrWhiteSpace(doc.CeremonyType))
            {
                // Blank or whitespace-only text becomes null, so the lookup below is skipped and
                // the column stays null.
                doc.CeremonyType = null;
            }

            // Worked example: a form value of "2" is stored in doc as "2", Convert.ToInt32 gives
            // 2, and ComboValueToDbValue(webDocType, 2, "CeremonyType") supplies the stored value.
            // Text that is not a number throws FormatException here.
            if (doc.CeremonyType != null)
                doc.CeremonyType = this.ComboValueToDbValue(webDocType, Convert.ToInt32(doc.CeremonyType.ToString()), "CeremonyType");

            if (string.IsNullOrWhiteSpace(doc.GroomGender))
            {
                doc.GroomGender = null;
            }

            if (doc.GroomGender != null)
                doc.GroomGender = this.ComboValueToDbValue(webDocType, Convert.ToInt32(doc.GroomGender.ToString()), "GroomGender");

            if (string.IsNullOrWhiteSpace(doc.BrideGender))
            {
                doc.BrideGender = null;
            }

            if (doc.BrideGender != null)
                doc.BrideGender = this.ComboValueToDbValue(webDocType, Convert.ToInt32(doc.BrideGender.ToString()), "BrideGender");

            if (string.IsNullOrWhiteSpace(doc.GroomPresentMaritalStatus))
            {
                doc.GroomPresentMaritalStatus = null;
            }

            if (doc.GroomPresentMaritalStatus != null)
                doc.GroomPresentMaritalStatus = this.ComboValueToDbValue(webDocType, Convert.ToInt32(doc.GroomPresentMaritalStatus.ToString()), "GroomPresentMaritalStatus");

            if (string.IsNullOrWhiteSpace(doc.BridePresentMaritalStatus))
            {
                doc.BridePresentMaritalStatus = null;
            }

            if (doc.BridePresentMaritalStatus != null)
                doc.BridePresentMaritalStatus = this.ComboValueToDbValue(webDocType, Convert.ToInt32(doc.BridePresentMaritalStatus.ToString()), "BridePresentMaritalStatus");

            if (string.IsNullOrWhiteSpace(doc.GroomProofOfAge))
            {
                doc.GroomProofOfAge = null;
            }

            if (doc.GroomProofOfAge != null)
                doc.GroomProofOfAge = this.ComboValueToDbValue(webDocType, Convert.ToInt32(doc.GroomProofOfAge.ToString()), "GroomProofOfAge");

            if (string.IsNullOrWhiteSpace(doc.BrideProofOfAge))
            {
                doc.BrideProofOfAge = null;
            }

            if (doc.BrideProofOfAge != null)
                doc.BrideProofOfAge = this.ComboValueToDbValue(webDocType, Convert.ToInt32(doc.BrideProofOfAge.ToString()), "BrideProofOfAge");

            if (string.IsNullOrWhiteSpace(doc.BrideDivorcedWidowedTypeOfCourt))
            {
                doc.BrideDivorcedWidowedTypeOfCourt = null;
            }

            if (doc.BrideDivorcedWidowedTypeOfCourt != null)
            {
                // The court-type index is turned into a code using the English list, whatever
                // language the applicant chose.
                doc.BrideDivorcedWidowedTypeOfCourt = this.GetDivorcedWidowedTypeOfCourtCodeSelectedByUserFromIndex(doc.BrideDivorcedWidowedTypeOfCourt.ToString(), MarriageKioskLanguage.ePreferredLanguage.eEnglish);
            }

            if (string.IsNullOrWhiteSpace(doc.GroomDivorcedWidowedTypeOfCourt))
            {
                doc.GroomDivorcedWidowedTypeOfCourt = null;
            }

            if (doc.GroomDivorcedWidowedTypeOfCourt != null)
            {
                // Same conversion as for the bride, also fixed to English.
                doc.GroomDivorcedWidowedTypeOfCourt = this.GetDivorcedWidowedTypeOfCourtCodeSelectedByUserFromIndex(doc.GroomDivorcedWidowedTypeOfCourt.ToString(), MarriageKioskLanguage.ePreferredLanguage.eEnglish);
            }

            if (string.IsNullOrWhiteSpace(doc.GroomDivorcedWidowedState))
            {
                doc.GroomDivorcedWidowedState = null;
            }

            // The state index is replaced with the text returned by GetTextFromSelectedIndex. This
            // lookup takes no field name, so it is the same for every state field.
            if (doc.GroomDivorcedWidowedState != null)
                doc.GroomDivorcedWidowedState = this.GetTextFromSelectedIndex(doc.GroomDivorcedWidowedState.ToString());

            if (string.IsNullOrWhiteSpace(doc.GroomGuardianFatherState))
            {
                doc.GroomGuardianFatherState = null;
            }

            if (doc.GroomGuardianFatherState != null)
                doc.GroomGuardianFatherState = this.GetTextFromSelectedIndex(doc.GroomGuardianFatherState.ToString());

            if (string.IsNullOrWhiteSpace(doc.GroomGuardianMotherState))
            {
                doc.GroomGuardianMotherState = null;
            }

            if (doc.GroomGuardianMotherState != null)
                doc.GroomGuardianMotherState = this.GetTextFromSelectedIndex(doc.GroomGuardianMotherState.ToString());

            if (string.IsNullOrWhiteSpace(doc.BrideDivorcedWidowedState))
            {
                doc.BrideDivorcedWidowedState = null;
            }

            if (doc.BrideDivorcedWidowedState != null)
                doc.BrideDivorcedWidowedState = this.GetTextFromSelectedIndex(doc.BrideDivorcedWidowedState.ToString());

            if (string.IsNullOrWhiteSpace(doc.BrideGuardianFatherState))
            {
                doc.BrideGuardianFatherState = null;
            }

            if (doc.BrideGuardianFatherState != null)
                doc.BrideGuardianFatherState = this.GetTextFromSelectedIndex(doc.BrideGuardianFatherState.ToString());

            if (string.IsNullOrWhiteSpace(doc.BrideGuardianMotherState))
            {
                doc.BrideGuardianMotherState = null;
            }

            if (doc.BrideGuardianMotherState != null)
                doc.BrideGuardianMotherState = this.GetTextFromSelectedIndex(doc.BrideGuardianMotherState.ToString());
        }

        /// <summary>
        /// Extends the base dictionary, which maps form-value property names to their
        /// DocumentTypeField descriptors. This lets a caller find a form value's descriptor by the
        /// form value's name.
        /// </summary>
        public override Dictionary<string, DocumentTypeField> LoadMarriageDictionary()
        {
            // The base entries must be loaded first, because the keys added below are put into the
            // same dictionary.
            var dict = base.LoadMarriageDictionary();

            // Dictionary.Add throws ArgumentException if a key is already present, so none of
            // these keys may also be added by the base class. A descriptor that was never assigned
            // is stored as a null value.
            dict.Add("bthBloodRelated", this.bothBloodRelated);
            dict.Add("bthBloodRelatedDescription", this.bothBloodRelatedDescription);
            dict.Add("bthCeremonyType", this.bothCeremonyType);
            dict.Add("bthMarriageDate", this.bothMarriageDate);
            dict.Add("grmBirthCity", this.groomBirthCity);
            dict.Add("brdBirthCity", this.brideBirthCity);
            dict.Add("grmGuardianFatherFirstName", this.groomGuardianFatherFirstName);
            dict.Add("grmGuardianFatherMiddleName", this.groomGuardianFatherMiddleName);
            dict.Add("grmGuardianFatherLastName", this.groomGuardianFatherLastName);
            dict.Add("grmGuardianFatherCity", this.groomGuardianFatherCity);
            dict.Add("grmGuardianFatherState", this.groomGuardianFatherState);
            dict.Add("brdGuardianFatherFirstName", this.brideGuardianFatherFirstName);
            dict.Add("brdGuardianFatherMiddleName", this.brideGuardianFatherMiddleName);
            dict.Add("brdGuardianFatherLastName", this.brideGuardianFatherLastName);
            dict.Add("brdGuardianFatherCity", this.brideGuardianFatherCity);
            dict.Add("brdGuardianFatherState", this.brideGuardianFatherState);
            dict.Add("grmGuardianMotherFirstName", this.groomGuardianMotherFirstName);
            dict.Add("grmGuardianMotherMiddleName", this.groomGuardianMotherMiddleName);
            dict.Add("grmGuardianMotherLastName", this.groomGuardianMotherLastName);
            dict.Add("grmGuardianMotherCity", this.groomGuardianMotherCity);
            dict.Add("grmGuardianMotherState", this.groomGuardianMotherState);
            dict.Add("brdGuardianMotherFirstName", this.brideGuardianMotherFirstName);
            dict.Add("brdGuardianMotherMiddleName", this.brideGuardianMotherMiddleName);
            dict.Add("brdGuardianMotherLastName", this.brideGuardianMotherLastName);
            dict.Add("brdGuardianMotherCity", this.brideGuardianMotherCity);
            dict.Add("brdGuardianMotherState", this.brideGuardianMotherState);
            dict.Add("grmPresentMaritalStatus", this.groomPresentMaritalStatus);
            dict.Add("brdPresentMaritalStatus", this.bridePresentMaritalStatus);
            dict.Add("grmProofOfAge", this.groomProofOfAge);
            dict.Add("brdProofOfAge", this.brideProofOfAge);
            dict.Add("grmPreviousMarriedName", this.groomPreviousMarriedName);
            dict.Add("brdPreviousMarriedName", this.bridePreviousMarriedName);
            dict.Add("grmGender", this.groomGender);
            dict.Add("brdGender", this.brideGender);
            dict.Add("grmDivorcedWidowedDate", this.groomDivorcedWidowedDate);
            dict.Add("grmDivorcedWidowedCity", this.groomDivorcedWidowedCity);
            dict.Add("grmDivorcedWidowedState", this.groomDivorcedWidowedState);
            dict.Add("grmDivorcedWidowedTypeOfCourt", this.groomDivorcedWidowedTypeOfCourt);
            dict.Add("brdDivorcedWidowedDate", this.brideDivorcedWidowedDate);
            dict.Add("brdDivorcedWidowedCity", this.brideDivorcedWidowedCity);
            dict.Add("brdDivorcedWidowedState", this.brideDivorcedWidowedState);
            dict.Add("brdDivorcedWidowedTypeOfCourt", this.brideDivorcedWidowedTypeOfCourt);
            dict.Add("grmAllLegalNamesOtherThanBirthOrCurrent", this.groomAllLegalNamesOtherThanBirthOrCurrent);
            dict.Add("brdAllLegalNamesOtherThanBirthOrCurrent", this.brideAllLegalNamesOtherThanBirthOrCurrent);

            // Returns the same dictionary the base class created, now with these entries added.
            return dict;
        }
    }
}
