namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The rights the site checks; a right's name is the member's ToString().
    /// </summary>
    public enum RightConstants
    {
        CanPrintMedia,
        CanViewDocuments,
        Export_ECorderDocument,
        HiddenPageLevelCartMgmt,
        MarksUpdate,
        VIEWASSESSORINFO,
        ViewDocValidStamp,
        WebViewHideNamesAndImages
    }
}
