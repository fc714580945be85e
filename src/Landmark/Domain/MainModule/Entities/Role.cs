namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A role a staff user can hold.
    /// </summary>
    public class Role
    {
        public long Id { get; set; }
        public string RoleName { get; set; }
    }
}
