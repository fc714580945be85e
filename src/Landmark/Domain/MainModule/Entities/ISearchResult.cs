namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A row of any kind of search result; each row stands for one document.
    /// </summary>
    public interface ISearchResult
    {
        long DocumentId { get; }
    }
}
