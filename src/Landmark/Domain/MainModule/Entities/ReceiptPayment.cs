using FENRIZA.Domain.Core.Entities;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using Landmark.ServiceAgents;
using Newtonsoft.Json;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One payment on a receipt: the payment type and amount, the payor, and for card payments the
    /// processor's answer (Status "SUCCESS" once charged, reference and authorization codes).
    /// </summary>
    public class ReceiptPayment : IObjectWithChangeTracker
    {
        public const string SuccessStatus = "SUCCESS";

        public long Id { get; set; }
        public long? ReceiptId { get; set; }
        public int Seq { get; set; }
        public long PaymentTypeId { get; set; }
        public long? GLNumberId { get; set; }
        public decimal? PaymentAmount { get; set; }
        public decimal? OutsideCreditCardFee { get; set; }
        public string Payor { get; set; }
        public string PayorAddress1 { get; set; }
        public string PayorAddress2 { get; set; }
        public string PayorCity { get; set; }
        public string PayorState { get; set; }
        public string PayorZip { get; set; }
        public string ReferenceNumber { get; set; }
        public string AuthorizationCode { get; set; }
        public string Status { get; set; }
        public string PaymentToken { get; set; }
        public bool ExternalPayment { get; set; }
        public bool WebPayment { get; set; }

        /// <summary>
        /// For a payment made on an outside page: the page address and the data to post to it,
        /// separated by "|||".
        /// </summary>
        public string ExternalRequest { get; set; }

        /// <summary>
        /// Card or bank data for the charge; never stored.
        /// </summary>
        [JsonIgnore]
        public CreditCardInformation CreditInfo { get; set; }

        public static ReceiptPayment CreateNew()
        {
            return new ReceiptPayment();
        }

        public static ReceiptPayment GetById(long id)
        {
            return ProxyLocator<ReceiptPayment>.Service().GetById(id);
        }

        public static void Change(ReceiptPayment payment)
        {
            ProxyLocator<ReceiptPayment>.Service().ChangeEntity(payment);
        }
    }
}
