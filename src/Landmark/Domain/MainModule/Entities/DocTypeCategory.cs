namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The category of a document type: land records, plats, agency and federal filings, images, and the rest.
    /// </summary>
    public enum DocTypeCategory
    {
        Misc = 0,
        LRDocument = 1,
        PRDocument = 2,
        Agency = 3,
        FBDocument = 4,
        Image = 5
    }
}
