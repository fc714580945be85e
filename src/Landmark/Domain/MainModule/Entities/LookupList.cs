using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One entry of a named lookup list (ListName): the text shown (ListValue), the code stored
    /// (StringValue), and whether it is offered (Active).
    /// </summary>
    public class LookupList : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string ListName { get; set; }
        public string ListValue { get; set; }
        public string StringValue { get; set; }
        public bool Active { get; set; }
    }
}
