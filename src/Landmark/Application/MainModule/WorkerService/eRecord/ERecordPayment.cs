namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    public class ERecordPayment : IERecordPayment
    {
        /// <summary>
        /// The program control of the payment type, e.g. "WEB".
        /// </summary>
        public string PaymentType { get; set; }
    }
}
