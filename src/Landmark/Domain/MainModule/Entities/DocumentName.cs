namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A party of a document. NameType holds the NameType value (grantor, grantee...) as a number.
    /// </summary>
    public class DocumentName
    {
        public long Id { get; set; }
        public long? DocumentId { get; set; }
        public int? NameType { get; set; }
        public string FullName { get; set; }
    }
}
