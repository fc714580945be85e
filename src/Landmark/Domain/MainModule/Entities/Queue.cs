using System;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// An item of the work queue for an order (a delivery to make, a request to review...); done
    /// once CompleteDate is set.
    /// </summary>
    public class Queue : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long? OrderId { get; set; }
        public Order Order { get; set; }
        public int? QueueType { get; set; }
        public QueueItemType QueueItemType { get; set; }
        public string Comment { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? CompleteDate { get; set; }

        public static Queue CreateNew()
        {
            return new Queue { CreateDate = DateTime.Now };
        }
    }
}
