/*
 * Holds one static ISimpleServiceLocator that callers read through Instance.
 */
namespace LandmarkWeb
{
    public class SimpleServiceLocator
    {
        public static void SetServiceLocatorProvider(ISimpleServiceLocator simpleServiceLocator)
        {
            Instance = simpleServiceLocator;
        }

        /// <summary>
        /// Null until a provider is set; each later set replaces it.
        /// </summary>
        public static ISimpleServiceLocator Instance { get; private set; }
    }


}
