// Stand-in for WebSupergoo.ABCpdf11.XSettings (ABCpdf, a commercial PDF library that cannot be
// had): the licence call the site makes before using Doc. The licence check stays in force: the
// stand-in can verify no key, so it refuses every key it is given.
namespace WebSupergoo.ABCpdf11
{
    public static class XSettings
    {
        /// <summary>
        /// Takes the redistribution licence key; a key that cannot be verified (here: any key)
        /// is refused with an exception.
        /// </summary>
        public static bool InstallRedistributionLicense(string license)
        {
            throw new System.InvalidOperationException("The ABCpdf redistribution licence could not be verified.");
        }
    }
}
