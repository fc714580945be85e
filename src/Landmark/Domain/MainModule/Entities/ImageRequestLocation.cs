namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Where a document image is asked for from; the site's default location setting names one of
    /// these (it is parsed by name).
    /// </summary>
    public enum ImageRequestLocation
    {
        ExternalWeb,
        InternalWeb,
        Attachment
    }
}
