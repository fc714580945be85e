/*
 * Declares the payment type string an eRecording payment carries.
 */
namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    public interface IERecordPayment
    {
        string PaymentType { get; set; }
    }
}
