namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The part every search filter has: the kind of search.
    /// </summary>
    public class SearchFilterItem
    {
        public SearchTypeEnum SearchType { get; set; }
    }
}
