using System;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// An index field of a document type: the Document property it fills (FieldName), its prompts,
    /// size, mask, allowed characters, default value and eRecording flags.
    /// </summary>
    public class DocumentTypeField : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long DocumentTypeId { get; set; }
        public string FieldName { get; set; }
        public string Prompt { get; set; }
        public string SpanishPrompt { get; set; }
        public string ChinesePrompt { get; set; }
        public string EnglishPromptHelper { get; set; }
        public string SpanishPromptHelper { get; set; }
        public string ChinesePromptHelper { get; set; }
        public string ComboList { get; set; }
        public string DefaultValue { get; set; }
        public int? DisplayOrder { get; set; }
        public int FieldSize { get; set; }
        public int? MaxLength { get; set; }
        public string FormatMask { get; set; }
        public string ValidCharacters { get; set; }
        public int? LegalGroup { get; set; }
        public bool? AvailableForERecord { get; set; }
        public bool? RequiredForERecord { get; set; }

        /// <summary>
        /// The trimmed default value ("" when none). With resolveDates, the default "TODAY" gives
        /// today's date (MM/dd/yyyy).
        /// </summary>
        public string GetDefaultValue(bool resolveDates)
        {
            string value = (DefaultValue ?? string.Empty).Trim();
            if (resolveDates && string.Equals(value, "TODAY", StringComparison.OrdinalIgnoreCase))
                return DateTime.Today.ToString("MM/dd/yyyy");
            return value;
        }
    }
}
