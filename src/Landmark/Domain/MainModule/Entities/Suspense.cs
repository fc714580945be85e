namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A suspense (money held on an order that is not yet applied), with its reason.
    /// </summary>
    public class Suspense
    {
        public long Id { get; set; }
        public long? OrderId { get; set; }
        public decimal Amount { get; set; }
        public string Reason { get; set; }
        public bool PrePayment { get; set; }
    }
}
