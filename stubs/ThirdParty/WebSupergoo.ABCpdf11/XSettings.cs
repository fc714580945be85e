// Stand-in for WebSupergoo.ABCpdf11.XSettings (ABCpdf, a commercial PDF library that cannot be
// had): the licence call the site makes before using Doc. The stand-in needs no licence; it
// records the key it was given.
namespace WebSupergoo.ABCpdf11
{
    public static class XSettings
    {
        public static string License { get; private set; }

        /// <summary>
        /// Takes the redistribution licence key; true when a key was given.
        /// </summary>
        public static bool InstallRedistributionLicense(string license)
        {
            License = license;
            return !string.IsNullOrWhiteSpace(license);
        }
    }
}
