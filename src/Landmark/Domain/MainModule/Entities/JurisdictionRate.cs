using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The value of a rate within one jurisdiction.
    /// </summary>
    public class JurisdictionRate : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long JurisdictionId { get; set; }
        public long RateId { get; set; }
        public decimal Amount { get; set; }
    }
}
