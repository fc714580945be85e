using System;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment
{
    /// <summary>
    /// A record of a subscriber account's unused bank (pages left) and paid-to date, kept when the
    /// subscription changes.
    /// </summary>
    public class SubscriptionHistory : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long WebUserId { get; set; }
        public long? UnusedBank { get; set; }
        public DateTime? PaidToDate { get; set; }
        public DateTime CreateDate { get; set; }

        public static SubscriptionHistory CreateNew(long webUserId, long? unusedBank, DateTime? paidToDate)
        {
            return new SubscriptionHistory
            {
                WebUserId = webUserId,
                UnusedBank = unusedBank,
                PaidToDate = paidToDate,
                CreateDate = DateTime.Now
            };
        }
    }
}
