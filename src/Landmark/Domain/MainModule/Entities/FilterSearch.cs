namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Holder of search filter helpers; the search controller imports it with "using static".
    /// </summary>
    public static class FilterSearch
    {
    }
}
