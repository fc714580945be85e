using System.Collections.Generic;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Shared document tables that documents read when they describe themselves (the document types).
    /// </summary>
    public static class DocumentQ
    {
        public static List<DocumentType> DocumentTypes { get; set; }
    }
}
