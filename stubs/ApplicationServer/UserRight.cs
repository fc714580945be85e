// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// A right granted to a user (table UserRight.json), matched by name without regard to
    /// case, e.g. "CanViewDocuments" or "AccessBook_OR".
    /// </summary>
    internal class UserRight
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public string RightName { get; set; }
    }
}
