namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The direction of a previous/next step through search results.
    /// </summary>
    public enum NavigationDirectionEnum
    {
        Ascending = 0,
        Descending = 1
    }

    /// <summary>
    /// What a previous/next step moves by.
    /// </summary>
    public enum NavigationItemTypeEnum
    {
        ItemIsDocument = 0,
        ItemIsPage = 1
    }
}
