namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Whether the images of a document may be viewed on the web.
    /// </summary>
    public enum DocumentSecurity
    {
        Default = 0,
        Viewable = 1,
        NotViewable = 2
    }
}
