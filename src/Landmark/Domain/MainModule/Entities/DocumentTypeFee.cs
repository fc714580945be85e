using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A fee attached to a document type: every document of that type carries the fee.
    /// </summary>
    public class DocumentTypeFee : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long DocumentTypeId { get; set; }
        public long FeeId { get; set; }
    }
}
