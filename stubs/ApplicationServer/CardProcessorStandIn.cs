// Stands in for the card processor and the hosted payment gateways behind the back-end application
// server (billing services): they take no payment. Only a test's own in-process call may set
// ApproveCharges; nothing in the site or its settings sets it.
using Landmark.Domain.MainModule.Entities;

namespace Landmark.ServiceAgents
{
    public static class CardProcessorStandIn
    {
        /// <summary>False (the default): every card charge is declined and no payment is found on
        /// return from a hosted payment page.</summary>
        public static bool ApproveCharges;

        /// <summary>Charges a card payment, or confirms a hosted-page payment with its gateway.</summary>
        internal static bool Charge(ReceiptPayment payment)
        {
            payment.Status = ApproveCharges ? ReceiptPayment.SuccessStatus : "DECLINED";
            return ApproveCharges;
        }
    }
}
