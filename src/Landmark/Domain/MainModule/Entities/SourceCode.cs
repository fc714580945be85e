using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A source code an order or document can be marked with.
    /// </summary>
    public class SourceCode : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
    }
}
