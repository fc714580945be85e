using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A named group of document types (a comma-separated list of ids), optionally offered as a quick search.
    /// </summary>
    public class DocumentGroup : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public string DocumentTypeIds { get; set; }
        public bool? IsQuickSearch { get; set; }
        public string QuickSearchText { get; set; }
    }
}
