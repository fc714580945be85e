// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using FENRIZA.Domain.Core.Entities;

namespace Landmark.ServiceAgents
{
    public static class ProxyLocator<T> where T : class, IObjectWithChangeTracker
    {
        private static readonly ILandmarkPresentationGlobalServices<T> Services = new LandmarkPresentationGlobalServices<T>();

        public static ILandmarkPresentationGlobalServices<T> Service()
        {
            return Services;
        }
    }
}
