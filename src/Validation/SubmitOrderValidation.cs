/*
 * Checks submitted order documents against per-field business rules and reports problems as
 * model-level errors in the MVC ModelStateDictionary given at construction. ValidationRules maps
 * rule keys to handlers that take a document and one of its fields. Each handler looks up sibling
 * fields by case-insensitive name, treats checkbox values of "true" or "on" as checked, and adds
 * an error when a dependent field is missing. Errors go through AddMessage or AddGeneralMessage,
 * which share one set of message texts. Handlers run on the same instance therefore report each
 * distinct message once, however many keys lead to the same rule.
 */
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DocumentType = Landmark.Domain.MainModule.Entities.DocumentType;

namespace LandmarkWeb.Validation
{
    
    /// <summary>
    /// Maps a rule key to a handler taking the document and the field that matched the key. Of the
    /// handlers registered here, only the land use code rule reads that field argument; the others
    /// look up what they need from the document.
    /// </summary>
    public class SubmitOrderValidationDictionary : Dictionary<string, Action<SubmitOrderDocumentModel, SubmitOrderDocumentTypeFieldModel>>
    {

    }

    public class SubmitOrderValidation
    {
        /// <summary>
        /// Receives every error raised by the handlers; it is assigned once in the constructor.
        /// </summary>
        private  ModelStateDictionary ModelState;
        /// <summary>
        /// Holds the exact texts already added to ModelState. For example, the CURRENTUSE and
        /// FORESTLAND keys share one handler, so a document carrying both fields would otherwise
        /// get the same assessor sign-off error twice.
        /// </summary>
        private HashSet<string> _messages = new HashSet<string>();


        /// <summary>
        /// Some keys deliberately share a handler (CURRENTUSE and FORESTLAND, TAXABLESELLINGPRICE
        /// and WAC). The dictionary uses the default ordinal comparer, so lookups must use the same
        /// upper-case spelling.
        /// </summary>
        public SubmitOrderValidationDictionary ValidationRules { get; private set; }

        /// <summary>
        /// The handlers registered below are instance methods, so each one writes into this
        /// instance's ModelState and shares its message set.
        /// </summary>
        public SubmitOrderValidation(ModelStateDictionary state)
        {
            ModelState = state;
            /* !!!*/
            /* The key that is mapped to these action validation MUST follow the following
             * ? consumer docType validation are formatted as follows
                   - ETAX_[non-whitespaced doctype name]
                   - EBKP_[non-whitespaced doctype name]
             * all program control types  (ETAX, EBKP) and all doc type names that require validation must be added
             * to the validaiton rules 
            */
            ValidationRules = new SubmitOrderValidationDictionary
            {
                { "ETAX_CURRENTUSE",  ETAX_CurrentUseValidation},
                { "ETAX_FORESTLAND",  ETAX_CurrentUseValidation},
                { "ETAX_INTERESTWAIVED",  ETAX_InterestWaivedValidation},
                { "ETAX_LANDUSECODE",  ETAX_LandUseCodeValidation},
                { "ETAX_PARTIALSALE",  ETAX_PartialSaleValidation},
                { "ETAX_PENALTYWAIVED",  ETAX_PenaltyWaivedValidation},
                { "ETAX_NOTICEOFCOMPLIANCE",  ETAX_NoticeOfComplianceValidation},
                { "ETAX_PROPERTYTAXEXEMPTION",  ETAX_PropertyTaxExemptionValidation},
                { "ETAX_TAXEXEMPT",  ETAX_TaxExemptValidation},
                {"ETAX_TAXABLESELLINGPRICE", ETAX_TaxableSellingPriceAndWACValication},
                 {"WAC", ETAX_TaxableSellingPriceAndWACValication},
                {"ACKNOWLEDGEMENTDATE", ETAX_AcknowledgementDateValidation}
            };
        }


        /// <summary>
        /// Formats a missing-field error with a one-based document number: index 0 and "WAC" give
        /// "Document 1 is missing WAC.". The empty key makes it a model-level error rather than one
        /// tied to an input.
        /// </summary>
        private void AddMessage(int index, string mess)
        {
            string message = String.Format("Document {0} is missing {1}.", index + 1, mess);
            if (_messages.Contains(message))
                return;

            ModelState.AddModelError("", message);
            _messages.Add(message);
        }

        /// <summary>
        /// Like AddMessage but without "is missing", so mess must carry its own verb. For example,
        /// index 2 gives "Document 3 has an invalid value for ...".
        /// </summary>
        private void AddGeneralMessage(int index, string mess)
        {
            string message = String.Format("Document {0} {1}.", index + 1, mess);
            if (_messages.Contains(message))
                return;

            ModelState.AddModelError("", message);
            _messages.Add(message);
        }

        /// <summary>
        /// Applies only when the document has a positive type id whose document type's
        /// ProgramControl equals EXCISETAX, ignoring case. An unknown id or any other program
        /// control is skipped silently.
        /// </summary>
        private void ETAX_AcknowledgementDateValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {
            if (d.DocumentTypeId > 0)
            {
                DocumentType documentType = MvcApplication.DocumentTypes
                    .FirstOrDefault(x => x.Id == d.DocumentTypeId);

                if (documentType != null && String.Equals(documentType.ProgramControl, "EXCISETAX", StringComparison.CurrentCultureIgnoreCase))
                {
                    SubmitOrderDocumentTypeFieldModel ackField = d.SingleDocumentTypeFields
                        .FirstOrDefault(x => x.FieldName?.Equals("AcknowledgementDate", StringComparison.CurrentCultureIgnoreCase) == true);

                    // A blank or absent acknowledgement date is accepted; only a supplied value is
                    // checked.
                    if (!string.IsNullOrWhiteSpace(ackField?.Value))
                    {
                        // The current date comes from the global service, not the web server
                        // clock. If it returns null, GetValueOrDefault yields DateTime.MinValue,
                        // and any parsed date after that is reported.
                        var curDateTime = Main.Instance().GlobalService.GetCurrentDateTime();
                        var ackDate = DateTime.MinValue;
                        // The prompt is shown to the user when present, otherwise the raw field
                        // name.
                        var ackDispName = !string.IsNullOrWhiteSpace(ackField.Prompt) ? ackField.Prompt : ackField.FieldName;

                        // Comparison is by date only and strictly greater, so today's date passes,
                        // while tomorrow's date or unparsable text is reported.
                        if (!DateTime.TryParse(ackField.Value, out ackDate) || ackDate.Date > curDateTime.GetValueOrDefault().Date)
                        {
                            AddGeneralMessage(d.Index, $"has an invalid value for {ackDispName}. The value must be a past date");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the taxable selling price supplied by the user
        /// 
        /// Validity Rules - 
        ///     Taxable selling price and WAC cannot both be null or empty.
        ///     If taxable selling price is not supplied, then 
        ///         WAC is required
        /// </summary>
        /// <param name="d"></param>
        private void ETAX_TaxableSellingPriceAndWACValication(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {
            //ETAX_TaxableSellingPrice and WAC are alternative
            //data could be supplied to either of it
            //or it could be supplied to both
            SubmitOrderDocumentTypeFieldModel taxablePriceFiled = d.SingleDocumentTypeFields
                .FirstOrDefault(x => x.FieldName?.Equals("ETAX_TaxableSellingPrice", StringComparison.CurrentCultureIgnoreCase) == true);

            SubmitOrderDocumentTypeFieldModel WACFiled = d.SingleDocumentTypeFields
                .FirstOrDefault(x => x.FieldName?.Equals("WAC", StringComparison.CurrentCultureIgnoreCase) == true);


            // taxablePrice stays 0 when the value is blank, unparsable or not positive. So "abc"
            // or "0" counts as not supplied, while any non-blank WAC text counts as supplied even
            // if it is not a number.
            decimal taxablePrice = 0;
            // The null-conditional guards the parse because the field-presence check only comes
            // after it.
            if(!string.IsNullOrWhiteSpace(taxablePriceFiled?.Value))
                decimal.TryParse(taxablePriceFiled.Value, out taxablePrice);

            //if there is no  taxable doc fields match, this is not an etax rule to be validated
            if (WACFiled == null || taxablePriceFiled == null)
                return;

            //however, if a taxable price or wac value exist (doesn't matter they are valid at this point)
            //both fields are regarded as supplied so it is it is nothing to validate here
            if (taxablePrice > 0 || !string.IsNullOrWhiteSpace(WACFiled?.Value))
                return;


            //so doc type is taxable and both ETAX_TaxableSellingPrice or WAC fields are null 
            //both missing
            string WACDisplayName = !string.IsNullOrWhiteSpace(WACFiled.Prompt) ? WACFiled.Prompt : "WAC";
            // Both names go into one message, for example "Document 2 is missing WAC or taxable
            // selling price.". Since both the WAC and TAXABLESELLINGPRICE keys run this rule, the
            // second identical message is dropped by _messages.
            string taxableDisplayName = !string.IsNullOrWhiteSpace(taxablePriceFiled.Prompt) ? taxablePriceFiled.Prompt : "taxable selling price";

            //tell the user that either of the fields must be supplied
            AddMessage(d.Index, $"{WACDisplayName} or {taxableDisplayName}");
        }

        private void ETAX_LandUseCodeValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {
            // Both lookups return null when the document lacks the field; the later
            // null-conditionals then leave the flags false.
            SubmitOrderDocumentTypeFieldModel treasurerSignOff = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_TreasurerSignOff", StringComparison.CurrentCultureIgnoreCase) == true);
            SubmitOrderDocumentTypeFieldModel mobileHomeField = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_MobileHome", StringComparison.CurrentCultureIgnoreCase) == true);
            bool isMobileHome = false;

            // bool.TryParse accepts "true" or "false" in any case. The check that follows also
            // accepts "on", the value an HTML checkbox posts when it has no value attribute.
            bool.TryParse(mobileHomeField?.Value, out isMobileHome);

            if (mobileHomeField?.Value == "on")
                isMobileHome = true;

            bool isTreasurerCheckOff = false;

            bool.TryParse(treasurerSignOff?.Value, out isTreasurerCheckOff);

            // Once the sign-off is ticked, no land use code can raise an error.
            if (treasurerSignOff?.Value == "on")
                isTreasurerCheckOff = true;

            //land use is already sign off, then we have nothing to validate
            if (isTreasurerCheckOff)
                return;

            // The setting is a comma-separated code list with empty entries dropped. It is null
            // when the setting itself is null.
            string[] treasurerCodes = Main.Instance().GetSettingValue
                .LandUseCodesForTreasurerSignOff?.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // The single code checked for mobile homes, compared as exact text.
            string mobileTreasurerCode = "11";

            //if treasurer codes are not specified for validation and the land use code is not mobile
            //don't bother going forward
            if (treasurerCodes == null && !isMobileHome)
                return;

            // sdtf.Value holds the selected codes joined by "||". For a mobile home, "05||11"
            // splits into "05" and "11" and matches the mobile code. For other homes with a
            // setting of "11,12", a value of "12" matches the list. A null value makes the test
            // not true and returns. treasurerCodes cannot be null in the else branch because that
            // case returned earlier.
            if (isMobileHome) //treasurerCodes specialization only works if the doc is not mobile home
            {

                //only the mobile home treasurer code requires the sign-off
                if (sdtf.Value?.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries).Any(x => string.Equals(x, mobileTreasurerCode)) != true)
                    return;
            }
            else
            {
                //only the codes listed for treasurer sign-off require the sign-off
                if (sdtf.Value?.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries).Any(x => treasurerCodes.Contains(x)) != true)
                    return;
            }

            string treasurerSignoffName = treasurerSignOff?.Prompt;

            // Reaching here means a code needing sign-off was selected without the sign-off being
            // ticked.
            AddMessage(d.Index, !string.IsNullOrWhiteSpace(treasurerSignoffName) ? treasurerSignoffName : "treasurer sign-off");
        }

        private void ETAX_CurrentUseValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {

            SubmitOrderDocumentTypeFieldModel forestLand = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_ForestLand", StringComparison.CurrentCultureIgnoreCase) == true);
            SubmitOrderDocumentTypeFieldModel currentUse = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_CurrentUse", StringComparison.CurrentCultureIgnoreCase) == true);
            SubmitOrderDocumentTypeFieldModel continuance = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_Continuance", StringComparison.CurrentCultureIgnoreCase) == true);
            SubmitOrderDocumentTypeFieldModel assessorSignOff = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_AssessorSignOff", StringComparison.CurrentCultureIgnoreCase) == true);
            
            bool isForestLand = false, isCurrentUse = false,
                 isContinuance = false, isAssessorSignOff = false;

            // The ETAX_CurrentUse value lands in isForestLand and ETAX_ForestLand in isCurrentUse.
            // The flags are only combined with OR below, so the crossed names do not change the
            // outcome.
            bool.TryParse(currentUse?.Value, out isForestLand);
            bool.TryParse(forestLand?.Value, out isCurrentUse);
            bool.TryParse(continuance?.Value, out isContinuance);
            bool.TryParse(assessorSignOff?.Value, out isAssessorSignOff);

            if (currentUse?.Value == "on")
                isForestLand = true;

            if (forestLand?.Value == "on")
                isCurrentUse = true;

            if (continuance?.Value == "on")
                isContinuance = true;

            if (assessorSignOff?.Value == "on")
                isAssessorSignOff = true;

            string assessorSignOffName = assessorSignOff?.Prompt;

            // Any one of current use, forest land or continuance being ticked without assessor
            // sign-off raises the error.
            if ((isCurrentUse || isForestLand || isContinuance) && !isAssessorSignOff)
                AddMessage(d.Index, !string.IsNullOrWhiteSpace(assessorSignOffName) ? assessorSignOffName : "assessor sign-off");
        }

        private void ETAX_InterestWaivedValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {
            
            SubmitOrderDocumentTypeFieldModel interestWaived = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_InterestWaived", StringComparison.CurrentCultureIgnoreCase) == true);
            SubmitOrderDocumentTypeFieldModel interestRemarks = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_InterestRemarks", StringComparison.CurrentCultureIgnoreCase) == true);

            bool isInterestWaived = false;

            bool.TryParse(interestWaived?.Value, out isInterestWaived);

            if (interestWaived?.Value == "on")
                isInterestWaived = true;

            string interestFriendlyName = interestRemarks?.Prompt;

            // Remarks that are whitespace only count as missing. If the remarks field is absent
            // from the document, the default name "interest remarks" is reported.
            if (isInterestWaived && string.IsNullOrWhiteSpace(interestRemarks?.Value))
                AddMessage(d.Index, !string.IsNullOrWhiteSpace(interestFriendlyName) ? interestFriendlyName : "interest remarks");
        }

        private void ETAX_PenaltyWaivedValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {

            SubmitOrderDocumentTypeFieldModel penaltyWaived = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_PenaltyWaived", StringComparison.CurrentCultureIgnoreCase) == true);

            SubmitOrderDocumentTypeFieldModel penaltyRemarks = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_PenaltyRemarks", StringComparison.CurrentCultureIgnoreCase) == true);

            bool isPenaltyWaived = false;

            bool.TryParse(penaltyWaived?.Value, out isPenaltyWaived);

            if (penaltyWaived?.Value == "on")
                isPenaltyWaived = true;

            string penaltyFriendlyName = penaltyRemarks?.Prompt;

            // Same pattern as the interest rule: a ticked waiver needs non-blank penalty remarks.
            if (isPenaltyWaived && string.IsNullOrWhiteSpace(penaltyRemarks?.Value))
                AddMessage(d.Index, !string.IsNullOrWhiteSpace(penaltyFriendlyName) ? penaltyFriendlyName : "penalty remarks");
        }

        private void ETAX_PartialSaleValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {

            SubmitOrderDocumentTypeFieldModel partialSale = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_PartialSale", StringComparison.CurrentCultureIgnoreCase) == true);
            SubmitOrderDocumentTypeFieldModel suppDocumentation = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_SupplementaryDocumentation", StringComparison.CurrentCultureIgnoreCase) == true);

            bool isPartialSale = false, isSuppDecumentation = false;
            bool.TryParse(partialSale?.Value, out isPartialSale);
            bool.TryParse(suppDocumentation?.Value, out isSuppDecumentation);

            if (partialSale?.Value == "on")
                isPartialSale = true;

            if (suppDocumentation?.Value == "on")
                isSuppDecumentation = true;

            string suppDocsName = suppDocumentation?.Prompt;

            // Supplementary documentation is a checkbox here, so it must be ticked rather than
            // filled in.
            if (isPartialSale && !isSuppDecumentation)
                AddMessage(d.Index, !string.IsNullOrWhiteSpace(suppDocsName) ? suppDocsName : "supplementary documentation");

        }

        private void ETAX_NoticeOfComplianceValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {

            SubmitOrderDocumentTypeFieldModel noticeOfCompliance = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_NoticeOfCompliance", StringComparison.CurrentCultureIgnoreCase) == true);
            SubmitOrderDocumentTypeFieldModel ownerSignOff = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_OwnerSignOff", StringComparison.CurrentCultureIgnoreCase) == true);

            bool isNoticeOfCompliance = false, isOwnerSignOff = false;
            // Only "on" counts as checked in this rule; bool.TryParse is not used, so a value of
            // "true" is not treated as ticked.
            if (noticeOfCompliance?.Value == "on")
                isNoticeOfCompliance = true;
            if (ownerSignOff?.Value == "on")
                isOwnerSignOff = true;

            string ownerSignOffName = ownerSignOff?.Prompt;

            if (isNoticeOfCompliance && !isOwnerSignOff)
                AddMessage(d.Index, !string.IsNullOrWhiteSpace(ownerSignOffName) ? ownerSignOffName : "owner sign-off");
        }

        private void ETAX_TaxExemptValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {

            SubmitOrderDocumentTypeFieldModel taxExempt = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_TaxExempt", StringComparison.CurrentCultureIgnoreCase) == true);
            
            SubmitOrderDocumentTypeFieldModel exemptRemarks = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_ExemptionRemarks", StringComparison.CurrentCultureIgnoreCase) == true);
            
            SubmitOrderDocumentTypeFieldModel exemptWACField = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("WAC", StringComparison.CurrentCultureIgnoreCase) == true);

            bool isTaxExempt = false;

            bool.TryParse(taxExempt?.Value, out isTaxExempt);

            if (taxExempt?.Value == "on")
                isTaxExempt = true;


            // Remarks and WAC are checked independently. With both blank, document index 0 gets
            // "Document 1 is missing exemption remarks." and "Document 1 is missing WAC.".
            if (isTaxExempt)
            {
                string exemptionRemarkFrendlyName = exemptRemarks?.Prompt;
                string exemptWACFriendlyName = exemptWACField?.Prompt;

                if (string.IsNullOrWhiteSpace(exemptRemarks?.Value))
                    AddMessage(d.Index, !string.IsNullOrWhiteSpace(exemptionRemarkFrendlyName) ? exemptionRemarkFrendlyName : "exemption remarks");

                //since we are not collecting the taxable selling price anymore
                //we require the WAC field to be collected
                if (string.IsNullOrWhiteSpace(exemptWACField?.Value))
                    AddMessage(d.Index, !string.IsNullOrWhiteSpace(exemptWACFriendlyName) ? exemptWACFriendlyName : "WAC");
            }
        }

        private void ETAX_PropertyTaxExemptionValidation(SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf)
        {

            // Any non-blank sign-off value, whether ticked or not, ends this rule.
            SubmitOrderDocumentTypeFieldModel treasurerSignOff = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_TreasurerSignOff", StringComparison.CurrentCultureIgnoreCase) == true);

            //treasurer sign-off is already supplied, then we have nothing to validate
            if (!string.IsNullOrWhiteSpace(treasurerSignOff?.Value))
                return;

            SubmitOrderDocumentTypeFieldModel hasPropertyField = d.SingleDocumentTypeFields.FirstOrDefault(x => x.FieldName?.Equals("ETAX_PropertyTaxExemption", StringComparison.CurrentCultureIgnoreCase) == true);

            bool hasPropertyType = false, isTreasurerCheckOff = false;

            bool.TryParse(hasPropertyField?.Value, out hasPropertyType);
            bool.TryParse(treasurerSignOff?.Value, out isTreasurerCheckOff);
           
            if (hasPropertyField?.Value == "on")
                hasPropertyType = true;

            if (treasurerSignOff?.Value == "on")
                isTreasurerCheckOff = true;


            string treasurerSignOffName = treasurerSignOff?.Prompt;

            // A property tax exemption marked as "true" or "on" without a treasurer sign-off
            // raises the error.
            if (hasPropertyType && !isTreasurerCheckOff)
                AddMessage(d.Index, !string.IsNullOrWhiteSpace(treasurerSignOffName) ? treasurerSignOffName : "treasurer sign-off");
        }
    }
}
