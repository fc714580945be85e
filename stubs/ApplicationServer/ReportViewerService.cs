// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// The site names this type only in a using alias.
    /// </summary>
    public class ReportViewerService
    {
    }
}
