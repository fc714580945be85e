namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One legal description of a document, as text.
    /// TemplateId/TemplateDocType name the document type whose fields describe this legal.
    /// </summary>
    public class DocumentLegal
    {
        public long Id { get; set; }
        public long? DocumentId { get; set; }
        public string Description { get; set; }
        public long? TemplateId { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public DocumentType TemplateDocType { get; set; }
    }
}
