using System.Collections.Generic;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A staff (internal) user, such as the web cashier or the kiosk user; AgentId links a user to
    /// an agent account.
    /// </summary>
    public class User : IObjectWithChangeTracker
    {
        public User()
        {
            UserRoles = new List<UserRole>();
        }

        public long Id { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public long? AgentId { get; set; }
        public List<UserRole> UserRoles { get; set; }
    }
}
