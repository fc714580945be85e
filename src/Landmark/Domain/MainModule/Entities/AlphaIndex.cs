namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One name of the alpha (name) index with its number of index pages and its status.
    /// </summary>
    public class AlphaIndex
    {
        public string Name { get; set; }
        public int PageCount { get; set; }
        public string Status { get; set; }
    }
}
