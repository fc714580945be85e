namespace Landmark.Services.SmartSearch
{
    /// <summary>
    /// What a legal (plat) lookup search is by: parcel id, plat book and page, section/township/range,
    /// or subdivision name.
    /// </summary>
    public enum DocumentLegalSearchType
    {
        ParcelId,
        PlatBook,
        Pls,
        Subdivision
    }
}
