namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Links a staff user to one of the roles.
    /// </summary>
    public class UserRole
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long RoleId { get; set; }
        public Role Role { get; set; }
    }
}
