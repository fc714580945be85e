namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Constants of the application.
    /// </summary>
    public static class ApplicationConstants
    {
        /// <summary>
        /// The licence key handed to the PDF library. Empty: no key ships, and the library's
        /// licence call refuses it.
        /// </summary>
        public const string abcLicense11 = "";
    }
}
