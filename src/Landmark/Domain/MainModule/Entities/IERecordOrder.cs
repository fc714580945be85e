namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// An eRecording submission as an order: the web order it belongs to, and whether a prepayment
    /// suspense is added when it is posted.
    /// </summary>
    public interface IERecordOrder
    {
        int OrderId { get; set; }
        bool AddPrePaymentSuspense { get; set; }
    }
}
