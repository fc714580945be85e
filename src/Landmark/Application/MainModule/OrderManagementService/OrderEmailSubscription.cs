using FENRIZA.Domain.Core.Entities;

namespace Landmark.Application.MainModule.OrderManagementService
{
    /// <summary>
    /// An e-mail address that asked to hear about the progress of an order.
    /// </summary>
    public class OrderEmailSubscription : IObjectWithChangeTracker
    {
        public long Id { get; set; }

        public long OrderId { get; set; }

        public string EmailAddress { get; set; }
    }
}
