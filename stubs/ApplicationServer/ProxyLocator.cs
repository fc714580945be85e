// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.

namespace Landmark.ServiceAgents
{
    public static class ProxyLocator
    {
        private static readonly ILandmarkPresentationServices Services = new LandmarkPresentationServices();

        public static ILandmarkPresentationServices Service()
        {
            return Services;
        }
    }
}
