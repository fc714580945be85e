namespace Landmark.Application.MainModule.RoleManagementService
{
    /// <summary>
    /// The site names this service only as a type; it calls none of its members.
    /// </summary>
    public interface IRoleManagementService
    {
    }
}
