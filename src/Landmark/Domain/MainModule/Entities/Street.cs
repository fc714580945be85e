using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A street name of the county, offered when addresses are entered.
    /// </summary>
    public class Street : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Street1 { get; set; }
    }
}
