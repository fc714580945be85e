using System.Collections.Generic;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Index data shown with a document that does not come from its own columns: the document type
    /// description and the links to related documents that the search service loads.
    /// </summary>
    public class DocumentIndexField
    {
        public string DocumentType { get; set; }
        public List<Document> DocLinks { get; set; }
    }
}
