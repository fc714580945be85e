// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// The site names this service only as a type; it calls none of its members.
    /// </summary>
    public interface IAbbreviationApplicationService
    {
    }
}
