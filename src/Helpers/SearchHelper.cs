using System.Collections.Generic;
using System.Linq;
using System.Web;
using LandmarkWeb.Models.WebDocument;

namespace LandmarkWeb.Helpers
{
    /// <summary>
    /// Looks up configured prompts and cached pick lists for legal-description search fields, using
    /// the document type remembered in session.
    /// </summary>
    public static class SearchHelper
    {
        public static string GetPromptForDocLegalField(HttpSessionStateBase session, string field)
        {
            // When the session has no document type yet, the first LR, PR, Agency or FB type is
            // stored there, so later calls in the same session reuse it. A null result is not
            // cached and is looked up again next time.
            var docType = session["DocLegalDocumentType"] as Landmark.Domain.MainModule.Entities.DocumentType ??
                          (session["DocLegalDocumentType"] = MvcApplication.DocumentTypes.FirstOrDefault(x => x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.LRDocument ||
                                                                                  x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.PRDocument ||
                                                                                  x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.Agency || 
                                                                                  x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.FBDocument)) as Landmark.Domain.MainModule.Entities.DocumentType;
            // With no matching document type, the raw field name is returned unchanged.
            if (docType != null)
            {
                // Configured field names carry a "DocumentLegal." prefix and match
                // case-insensitively, so "lot" finds "DocumentLegal.Lot".
                var docTypeField =
                    docType.DocumentTypeFields.FirstOrDefault(
                        x => string.Equals(x.FieldName, "DocumentLegal." + field, System.StringComparison.CurrentCultureIgnoreCase));
                // A configured prompt replaces the name even when it is null or blank, unlike
                // GetFields, which falls back to the name.
                if (docTypeField != null) field = docTypeField.Prompt;
            }
            return field;
        }

        /// <summary>
        /// Take the list of legal field names and convert into a list of web document type field objects
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public static List<WebDocumentTypeField> GetFields(string[] fields)
        {
            //Grab our user information and their selected document type in their session
            var session = HttpContext.Current.Session;

            // Shares the session key and fallback choice with GetPromptForDocLegalField, so both
            // methods see the same document type.
            var docType = session["DocLegalDocumentType"] as Landmark.Domain.MainModule.Entities.DocumentType ??
                          (session["DocLegalDocumentType"] = MvcApplication.DocumentTypes.FirstOrDefault(x => x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.LRDocument ||
                                                                                  x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.PRDocument ||
                                                                                  x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.Agency ||
                                                                                  x.DocCategory == Landmark.Domain.MainModule.Entities.DocTypeCategory.FBDocument)) as Landmark.Domain.MainModule.Entities.DocumentType;
            //Covert the list of field names to our required Web structure and look at the cache for which ones have a combo source
            var fieldList = fields.Select(x => new WebDocumentTypeField { Item = x }).ToList();
            foreach (var field in fieldList)
            {
                //See if we have a configured prompt value and use that if so
                var docTypeField = docType?.DocumentTypeFields.FirstOrDefault(
                        x => string.Equals(x.FieldName, "DocumentLegal." + field.Item,
                            System.StringComparison.CurrentCultureIgnoreCase));

                // A blank or whitespace prompt falls back to the field name, so every returned
                // field has a label.
                if (!string.IsNullOrWhiteSpace(docTypeField?.Prompt)) field.Prompt = docTypeField.Prompt;
                else field.Prompt = field.Item;

                // The mapping keys are uppercase, so the field name is uppercased before lookup.
                // Fields not in the mapping get no ComboItems.
                if (_combomapping.ContainsKey(field.Item.ToUpper()))
                {
                    // get the combo values from the list in the db
                    // ie the list names are "Lot" not DocumentTypeFields.LOT
                    string combolist = _combomapping[field.Item.ToUpper()];
                    // The cache is keyed by list name, so fields mapped to the same list share one
                    // entry.
                    var key = $"Current.DocumentTypeFields.{combolist}";

                    // A miss stores the filtered lookups in the application-wide cache, and later
                    // requests reuse them until the cache evicts the entry. An empty list is
                    // cached too.
                    if (!(HttpRuntime.Cache[key] is List <Landmark.Domain.MainModule.Entities.LookupList> list))
                        HttpRuntime.Cache[key] = list =
                            MvcApplication.Lookups
                                .Where(x => string.Equals(x.ListName, combolist,
                                    System.StringComparison.CurrentCultureIgnoreCase))
                                .ToList();
                    field.ComboItems = list;
                }
            }
            return fieldList;
        }

        /// <summary>
        /// Maps an uppercase legal field name to its lookup list name. QUARTER is the one entry
        /// whose list name differs from its key.
        /// </summary>
        static Dictionary<string, string> _combomapping = new Dictionary<string, string>
        {
            // eg. for field DocumentLegal.Lot there are multiple ComboItems under list named Lot.
            // UPPERCASE the keys:
            {"LOT", "LOT"},
            {"QUARTER", "QUARTERS"},
            {"TOWN", "TOWN"},
            {"RANGE", "RANGE"},
            {"TOWNSHIP", "TOWNSHIP"},
            {"SECTION", "SECTION"},
            {"SUBDIVISION", "SUBDIVISION"},
            {"BUILDING", "BUILDING"},
            {"UNIT", "UNIT"},
            {"BLOCK", "BLOCK"},
            {"CONDO", "CONDO"},
        };
    }
}
