namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Which side of a document a name search looks at.
    /// </summary>
    public enum SearchPartyTypeEnum
    {
        Both = 0,
        DirectName = 1,
        ReverseName = 2
    }
}
