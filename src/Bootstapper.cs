
/*
 * Installs a UnityServiceLocator as the shared provider behind SimpleServiceLocator.Instance.
 */
namespace LandmarkWeb
{
    public class Bootstapper
    {
        public static void InitializeIoc()
        {
            SimpleServiceLocator.SetServiceLocatorProvider(new UnityServiceLocator());
        }
    }
}
