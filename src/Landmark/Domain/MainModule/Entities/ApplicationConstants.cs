namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Constants of the application.
    /// </summary>
    public static class ApplicationConstants
    {
        /// <summary>
        /// The licence key handed to the PDF library. Empty: no licence is installed with this
        /// build, so the library runs unlicensed.
        /// </summary>
        public const string abcLicense11 = "";
    }
}
