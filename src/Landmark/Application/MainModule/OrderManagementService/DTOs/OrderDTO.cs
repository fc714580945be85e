namespace Landmark.Application.MainModule.OrderManagementService.DTOs
{
    /// <summary>
    /// The site names this type only in a using alias.
    /// </summary>
    public class OrderDTO
    {
    }
}
