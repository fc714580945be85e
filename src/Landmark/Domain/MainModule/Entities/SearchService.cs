namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The counting part of the search service. The search controller assigns Main's
    /// ISearchService to a variable of this type, so ISearchService extends this interface.
    /// </summary>
    public interface SearchService
    {
        /// <summary>
        /// The number of documents the filter finds, without paging.
        /// </summary>
        int GetCountForSearch(SearchFilter filter);
    }
}
