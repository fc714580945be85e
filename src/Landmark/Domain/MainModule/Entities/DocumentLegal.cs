namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One legal description of a document: the text and its parts (parcel id, lot, block, unit,
    /// building, subdivision, section/township/range, quarter).
    /// TemplateId/TemplateDocType name the document type whose fields describe this legal.
    /// </summary>
    public class DocumentLegal
    {
        public long Id { get; set; }
        public long? DocumentId { get; set; }
        public string Description { get; set; }
        public long? TemplateId { get; set; }
        public string ParcelID { get; set; }
        public string Lot { get; set; }
        public string Block { get; set; }
        public string Unit { get; set; }
        public string Building { get; set; }
        public string Subdivision { get; set; }
        public string Section { get; set; }
        public string Township { get; set; }
        public string Range { get; set; }
        public string Quarter { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public DocumentType TemplateDocType { get; set; }
    }
}
