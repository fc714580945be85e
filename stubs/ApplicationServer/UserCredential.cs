// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// The password of an agent user (table UserCredential.json). Web users keep theirs on
    /// the WebUser itself.
    /// </summary>
    internal class UserCredential
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public string Password { get; set; }
    }
}
