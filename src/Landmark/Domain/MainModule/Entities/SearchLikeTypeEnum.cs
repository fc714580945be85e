namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// How a name is matched: the whole value, its start, or anywhere in it.
    /// </summary>
    public enum SearchLikeTypeEnum
    {
        Exact = 0,
        StartsWith = 1,
        Contains = 2
    }
}
