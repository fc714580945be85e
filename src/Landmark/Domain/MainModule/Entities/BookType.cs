using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A book type as the search pages list it; a hidden one (HideBook) is shown only to users
    /// with the right "AccessBook_" + Code.
    /// </summary>
    public class BookType : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public bool HideBook { get; set; }
    }
}
