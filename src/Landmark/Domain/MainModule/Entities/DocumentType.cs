using System.Collections.Generic;
using System.Linq;
using Landmark.ServiceAgents;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A type of document (deed, mortgage, plat, marriage license...): its code, book, category,
    /// web and eRecording flags, index fields, and through DocumentTypeFee the fees it carries.
    /// </summary>
    public class DocumentType
    {
        public DocumentType()
        {
            DocumentTypeFields = new List<DocumentTypeField>();
        }

        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string ProgramControl { get; set; }
        public bool? Active { get; set; }
        public long? BookId { get; set; }
        public string BookDesc { get; set; }
        public DocTypeCategory DocCategory { get; set; }
        public bool? HideFromWeb { get; set; }
        public bool? WebHideFromFeeCalculator { get; set; }
        public int? WebFilter { get; set; }
        public bool? Recordable { get; set; }
        public bool? Redaction { get; set; }
        public bool? PreventInternalERecording { get; set; }
        public string eRecordWebPrompt { get; set; }
        public List<DocumentTypeField> DocumentTypeFields { get; set; }

        /// <summary>
        /// "CODE - Description".
        /// </summary>
        public string CodeDesc
        {
            get { return (Code ?? string.Empty).Trim() + " - " + (Description ?? string.Empty).Trim(); }
        }

        public static DocumentType GetById(long id)
        {
            List<DocumentType> types = DocumentQ.DocumentTypes ?? ProxyLocator.Service().GetOnlyDocumentTypes();
            return types.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// The fees attached to this document type.
        /// </summary>
        public List<DocumentTypeFee> GetFees()
        {
            List<DocumentTypeFee> all = FeeCalculation.DocTypeFees ?? ProxyLocator<DocumentTypeFee>.Service().GetAllEntities();
            return all.Where(x => x.DocumentTypeId == Id).ToList();
        }
    }
}
