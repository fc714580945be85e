/*
 * Loads a marriage kiosk document type and its fields, with prompts rewritten for the preferred
 * language. The type code depends on the civil flag and, for non-civil types, on the language; the
 * type is fetched by that code and each field is localized before being added to the type's field
 * collection. A missing type raises an exception.
 */
using System;
using Landmark.Domain.MainModule.Entities;
namespace LandmarkWeb.Models
{
    public class DocumentType
    {
        public Landmark.Domain.MainModule.Entities.DocumentType GetDocumentType(bool civil, MarriageKioskLanguage.ePreferredLanguage ePreferredLanguage)
        {
            // Civil requests use MarriageCivilUnionKiosk whatever the language; non-civil ones use
            // MarriageKiosk, switched to MarriageKiosk2 for eLanguage4, eLanguage5 and eLanguage6.
            var docTypeCode = civil ? "MarriageCivilUnionKiosk" : "MarriageKiosk";
            if (!civil)
            {
                switch (ePreferredLanguage)
                {
                    case MarriageKioskLanguage.ePreferredLanguage.eLanguage4:
                    case MarriageKioskLanguage.ePreferredLanguage.eLanguage5:
                    case MarriageKioskLanguage.ePreferredLanguage.eLanguage6:
                        docTypeCode = "MarriageKiosk2";
                        break;
                }
            }
            var documentType = Main.Instance().DocTypeService.GetDocumentTypeByCode(docTypeCode);
            // An Id of 0 is treated the same as a missing row.
            if (documentType == null || documentType.Id == 0) throw new Exception(docTypeCode + " not defined in table DocumentType.");
            var fields = Main.Instance().DocTypeService.GetDocumentTypeFieldsByDocTypeId(documentType.Id);
            foreach (var field in fields)
            {
                if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eSpanish ||
                    ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eLanguage4)
                {
                    field.SpanishPrompt = field.SpanishPrompt.NullSafeTrim();
                    field.SpanishPromptHelper = field.SpanishPromptHelper.NullSafeTrim();
                    // The fallback reads field.Prompt before it is overwritten below, so it embeds
                    // the English prompt: Prompt "Name" with no Spanish text becomes "No Spanish
                    // Text Name".
                    if (field.SpanishPrompt == string.Empty)
                    {
                        field.SpanishPrompt = "No Spanish Text " + field.Prompt;
                    }
                    field.Prompt = field.SpanishPrompt;
                    field.EnglishPromptHelper = field.SpanishPromptHelper;
                    // Clearing the language-specific texts after copying leaves one language only,
                    // carried in Prompt and EnglishPromptHelper.
                    field.SpanishPromptHelper = field.SpanishPrompt = field.ChinesePromptHelper = field.ChinesePrompt = string.Empty;
                }
                else if (ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eChinese ||
                         ePreferredLanguage == MarriageKioskLanguage.ePreferredLanguage.eLanguage6)
                {
                    field.ChinesePrompt = field.ChinesePrompt.NullSafeTrim();
                    field.ChinesePromptHelper = field.ChinesePromptHelper.NullSafeTrim();
                    if (field.ChinesePrompt == string.Empty)
                    {
                        field.ChinesePrompt = "No Chinese Text" + field.Prompt;
                    }
                    field.Prompt = field.ChinesePrompt;
                    field.EnglishPromptHelper = field.ChinesePromptHelper;
                    field.ChinesePromptHelper = field.ChinesePrompt = field.SpanishPromptHelper = field.SpanishPrompt = string.Empty;
                }
                else if (ePreferredLanguage != MarriageKioskLanguage.ePreferredLanguage.eEnglish)
                {
                    field.SpanishPromptHelper = field.SpanishPrompt = field.ChinesePromptHelper = field.ChinesePrompt = string.Empty;
                }
                // Fields are appended to whatever the collection already holds.
                documentType.DocumentTypeFields.Add(field);
            }
            return documentType;
        }
    }
}
