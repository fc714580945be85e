/*
 * Drives a fee calculator for one document type, in two steps. SetFields finds the fee
 * disbursement formulas attached to the type, pulls out each {VARIABLE} they use, and adds the
 * variable names of disbursed entries. It then matches each name to one of the type's
 * DocumentTypeFields and to a Document property, and builds FeeField prompts with a UI type.
 * SetFees takes those fields back, writes each value into the matching property of a new Document,
 * attaches the type's fees, recalculates them, and copies each fee's description and total into
 * Fees. Both methods read shared caches on MvcApplication. SetFields also needs DocumentType to
 * name an entry in DocumentTypesForFeeCalculator, which Initialize supplies when it is unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models
{
    public class FeeCalculatorModel
    {
        /// <summary>
        /// Document type id. It is matched against DocumentTypeId in DocumentTypeFields and against
        /// Id in DocumentTypesForFeeCalculator.
        /// </summary>
        public long DocumentType { get; set; }
        
        public List<FeeModel> Fees { get; set; }
        /// <summary>
        /// Filled by SetFields and read back by SetFees.
        /// </summary>
        public HashSet<FeeField> Fields { get; set; }

        /// <summary>
        /// These type lists pick the UI type in SetFields. Nullable forms are listed too, so int
        /// and int? both give "number".
        /// </summary>
        private readonly List<Type> numberTypes = new List<Type>() { typeof(int), typeof(long), typeof(int?), typeof(long?) };
        private readonly List<Type> moneyTypes = new List<Type>() { typeof(decimal), typeof(decimal?) };
        private readonly List<Type> dateTypes = new List<Type>() { typeof(DateTime), typeof(DateTime?) };
        private readonly List<Type> boolTypes = new List<Type>() { typeof(bool), typeof(bool?) };

        /// <summary>
        /// Maps a Document property name or formula variable to the DocumentTypeField name that is
        /// tried when no field has the direct name. For example, variable Consideration1 is found
        /// through the field TransferConsideration1.
        /// </summary>
        private readonly Dictionary<string, string> alternateFieldMapping = new Dictionary<string, string>()
        {
            {"Consideration1","TransferConsideration1"},
            {"CityDistrict","TransferCityDistrict"},
            {"FilingDate","FilingDateTime"},
            {"Consideration5","Consideration5x"},
            {"PageCountMT","PageCount"}
        };

        /// <summary>
        /// The reverse map, from a posted field name to a Document property name. It has no entry
        /// for PageCount, so a field with that name is looked up as a property of that name
        /// unchanged.
        /// </summary>
        private readonly Dictionary<string, string> alternateFieldMappingBack = new Dictionary<string, string>()
        {
                        {"TransferConsideration1","Consideration1"},
            {"TransferCityDistrict","CityDistrict"},
            {"FilingDateTime","FilingDate"},
            {"Consideration5x","Consideration5"}
        };

        /// <summary>
        /// Only replaces a zero or negative id. It takes the first cached type's Id, or 0 when the
        /// list is empty, through ?. and ??.
        /// </summary>
        public void Initialize()
        {
            if (DocumentType <= 0)
                DocumentType = MvcApplication.DocumentTypesForFeeCalculator.FirstOrDefault()?.Id ?? 0;
        }

        /// <summary>
        /// Builds a Document from Fields, prices it, and replaces Fees with the result.
        /// </summary>
        public void SetFees()
        {
            Main.InitFeeCalculationClass(false);

            // Public instance properties of Document, searched by name for each posted field.
            PropertyInfo[] properties = typeof(Document).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var flds = MvcApplication.DocumentTypeFields.Where(x => x.DocumentTypeId == DocumentType).ToList();

            Document doc = new Document();
            doc.DocumentTypeId = DocumentType;

            // With Fields null, the Document keeps only its type and default values before its
            // fees are computed.
            if (Fields != null)
            {
                foreach (FeeField field in Fields)
                {
                    var fieldName = field.FieldName;
                    if (alternateFieldMappingBack.ContainsKey(field.FieldName))
                        fieldName = alternateFieldMappingBack[field.FieldName];

                    var prop = Array.Find(properties, x => x.Name == fieldName);
                    // Skips a field when Document has no such property, or when the name is not
                    // one of this type's fields. FilingDate is exempt, because SetFields creates
                    // it from formulas with no DocumentTypeField behind it. The membership check
                    // uses the posted name, not the mapped one: posted TransferConsideration1 sets
                    // property Consideration1 but is checked as TransferConsideration1.
                    if (prop == null || 
                        (!fieldName.Equals("FILINGDATE", StringComparison.CurrentCultureIgnoreCase) && 
                        !flds.Any(y => y.FieldName == field.FieldName)))
                        continue;

                    // For a bool property, any non-null value counts as "True" and null as
                    // "False". For other value types, a null value becomes the type's default as
                    // text ("0" for int). For a nullable type, CreateInstance gives null, so the
                    // text is empty.
                    if (boolTypes.Contains(prop.PropertyType))
                        field.Value = (field.Value != null).ToString();
                    else if (prop.PropertyType.IsValueType && field.Value == null)
                        field.Value = Convert.ToString(Activator.CreateInstance(prop.PropertyType));

                    // Parses the text with the converter for the property's type. Text that type
                    // cannot parse makes ConvertFrom throw.
                    prop.SetValue(doc, TypeDescriptor.GetConverter(prop.PropertyType).ConvertFrom(field.Value));
                }
            }
            // basically re-implement the function for calculating fees.
            FeeCalculation.AddFeesAttachedToDocumentType(doc, DocumentType);
            // Fees are attached first, then UpdateFees computes DocumentFees, which the next step
            // reads.
            doc.UpdateFees();


            // One FeeModel for each DocumentFee, taking its description and total amount.
            Fees = doc.DocumentFees.Select(documentFee => new FeeModel
            {
                Name = documentFee.Description,
                Amount = documentFee.TotalAmount
            }).ToList();
        }

        /// <summary>
        /// Rebuilds Fields with only the inputs the type's fees use, sorted by display order and
        /// then by id.
        /// </summary>
        public void SetFields()
        {
            // Null when DocumentType matches no cached type, and the queries below dereference it.
            var docType = MvcApplication.DocumentTypesForFeeCalculator.Find(x => x.Id == DocumentType);

            PropertyInfo[] properties = typeof(Document).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // A null DisplayOrder sorts as 0, and ties are broken by Id.
            var docFields = MvcApplication.DocumentTypeFields.Where(x => x.DocumentTypeId == DocumentType).OrderBy(x => x.DisplayOrder.GetValueOrDefault()).ThenBy(x => x.Id).ToList();

            Fields = new HashSet<FeeField>();
            HashSet<FeeField> needFields = new HashSet<FeeField>();

            // Captures the text between braces, with no closing brace inside. For example,
            // "{Consideration1} * 2" yields Consideration1.
            Regex reg = new Regex(@"\{([^\}]+)\}", RegexOptions.Compiled); // match all vars

            // for each variable used by the disbursements of the fees attached to this document type
            foreach (string match in MvcApplication.Fees.Where(x => docType.GetFees()
                .Any(y => y.FeeId == x.Id))
                .SelectMany(x => x.FeeDisbursements)
                .SelectMany(x => reg.Matches(x.FormulaFunction).Cast<Match>()).Where(x => x.Success).Select(x => x.Groups[1].Value).Distinct())
            {
                // FILINGDATE, in any case, always becomes a "Record Date" date field named
                // FilingDate, even though the type has no such field. Its DisplayOrder is left at
                // its default.
                if (match.Equals("FILINGDATE", StringComparison.CurrentCultureIgnoreCase))
                {
                    needFields.Add(new FeeField
                    {
                        FieldName = "FilingDate",
                        Prompt = "Record Date",
                        FieldType = "date"
                    });
                    continue;
                }
                
                var fieldName = match;

                DocumentTypeField field = null;

                // The direct name is tried first; the alternate name is used only when no field
                // has the direct name.
                field = docFields.Find(y => y.FieldName == fieldName);
                if (field == null)
                {
                    if (alternateFieldMapping.ContainsKey(match))
                        fieldName = alternateFieldMapping[match];
                }
                field = docFields.Find(y => y.FieldName == fieldName);

                if (field == null)
                    continue;

                // The property is looked up by the formula's own name, which may differ from the
                // field's name after mapping.
                var prop = Array.Find(properties, x => x.Name == match);
                if (prop == null)
                    continue;

                // Stays empty for types outside the four lists, such as string.
                string fieldType = "";
                if (numberTypes.Contains(prop.PropertyType))
                    fieldType = "number";
                else if (dateTypes.Contains(prop.PropertyType))
                    fieldType = "date";
                else if (moneyTypes.Contains(prop.PropertyType))
                    fieldType = "money";
                else if (boolTypes.Contains(prop.PropertyType))
                    fieldType = "bool";

                // Formula-derived fields carry the field's default value as their starting Value.
                needFields.Add(new FeeField
                {
                    FieldName = field.FieldName,
                    Prompt = field.Prompt,
                    FieldType = fieldType,
                    DisplayOrder = field.DisplayOrder.GetValueOrDefault(),
                    Id = field.Id,
                    Value = field.GetDefaultValue(false).ToString()
                });
            }

            // Second pass: adds fields for the variable names of disbursed entries that the
            // formula scan did not produce.
            foreach (Fee fee in MvcApplication.Fees.Where(x => docType.GetFees()
                .Any(y => y.FeeId == x.Id)))
            {

                foreach (var disbursement in fee.FeeDisbursements)
                {
                    // Only disbursed entries add an input.
                    if (!disbursement.Disburse)
                        continue;

                    var fieldName = disbursement.VariableName;
                    DocumentTypeField field = null;

                    field = docFields.Find(y => y.FieldName == fieldName);
                    if (field == null)
                    {
                        if (alternateFieldMapping.ContainsKey(disbursement.VariableName))
                            fieldName = alternateFieldMapping[disbursement.VariableName];
                    }
                    field = docFields.Find(y => y.FieldName == fieldName);
                    if (field == null)
                        continue;


                    var prop = Array.Find(properties, x => x.Name == disbursement.VariableName);
                    if (prop == null)
                        continue;


                    string fieldType = "";
                    if (numberTypes.Contains(prop.PropertyType))
                        fieldType = "number";
                    else if (dateTypes.Contains(prop.PropertyType))
                        fieldType = "date";
                    else if (moneyTypes.Contains(prop.PropertyType))
                        fieldType = "money";
                    else if (boolTypes.Contains(prop.PropertyType))
                        fieldType = "bool";

                    // A field already added from a formula is kept, with its default Value, and is
                    // not duplicated without one.
                    if (needFields.Any(x => x.FieldName == field.FieldName))
                        continue;

                    // No Value is set here, so these inputs start without one.
                    needFields.Add(new FeeField
                    {
                        FieldName = field.FieldName,
                        Prompt = field.Prompt,
                        FieldType = fieldType,
                        DisplayOrder = field.DisplayOrder.GetValueOrDefault(),
                        Id = field.Id
                    });
                }
            }

            // just add the fields that we need, in the correct order
            foreach (FeeField f in needFields.OrderBy(t => t.DisplayOrder).ThenBy(t => t.Id))
                Fields.Add(f);
        }
    }

    

    /// <summary>
    /// One computed fee line: its description and total amount.
    /// </summary>
    public class FeeModel
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
