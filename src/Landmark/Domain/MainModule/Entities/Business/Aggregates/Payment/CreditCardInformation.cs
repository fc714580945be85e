/*
 * Carries what a payor enters for one electronic payment: the inherited name, address and phone,
 * plus the card fields and the bank-account fields side by side.
 */
namespace Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment
{
    /// <summary>
    /// Card or bank account (eCheck) data entered for a payment, with the payor (PaymentInformationBase).
    /// </summary>
    public class CreditCardInformation : PaymentInformationBase
    {
        /// <summary>
        /// Card or ECheck says which of the two field groups applies; nothing in this class clears
        /// or checks the other group.
        /// </summary>
        public CreditPaymentType PaymentType { get; set; }
        public string Channel { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string ExpirationMonth { get; set; }
        public string ExpirationYear { get; set; }
        public string CVV { get; set; }
        public string BankName { get; set; }
        public string ABARoutingNumber { get; set; }
        public string AccountNumber { get; set; }
        public string AccountHolder { get; set; }
        public string AccountTypeCheckingOrSavings { get; set; }
        public string FreeFormComments { get; set; }
    }
}
