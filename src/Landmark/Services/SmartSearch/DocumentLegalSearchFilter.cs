namespace Landmark.Services.SmartSearch
{
    /// <summary>
    /// A search of the legal (plat) lookups. SearchType says which fields count; ActiveOnly leaves
    /// out inactive lookups, SubdivisionLikeSearch matches the subdivision anywhere in the name
    /// instead of whole, AbstractMode asks for the abstract view with its details.
    /// </summary>
    public class DocumentLegalSearchFilter
    {
        public DocumentLegalSearchType SearchType { get; set; }
        public bool AbstractMode { get; set; }
        public bool ActiveOnly { get; set; }
        public bool SubdivisionLikeSearch { get; set; }
        public string ParcelID { get; set; }
        public string PlatBook { get; set; }
        public string PlatPage { get; set; }
        public string Section { get; set; }
        public string Township { get; set; }
        public string Range { get; set; }
        public string Subdivision { get; set; }
        public string Lot { get; set; }
        public string Block { get; set; }
    }
}
