using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A named rate of the fee tables (for example a tax rate), loaded into FeeCalculation.
    /// </summary>
    public class Rate : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }
}
