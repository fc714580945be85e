// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// the cart's postage, and the card vendor's fee and hosted-payment services (billing services: the
// stand-in charges no fee and takes no payment unless a test sets CardProcessorStandIn.ApproveCharges).
using System.Linq;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.ServiceAgents
{
    internal sealed partial class LandmarkPresentationServices
    {
        /// <summary>
        /// The order's postage (fee with program control "webpostagefee") is charged once per order,
        /// on its first document, for the pages of all its documents.
        /// </summary>
        public Order UpdateWebPostageFee(Order order)
        {
            Fee postage = FeeCalculation.GetFeeByProgramControl("webpostagefee");
            if (postage == null || order == null)
                return order;
            foreach (Document document in order.Documents)
                document.DocumentFees.RemoveAll(x => x.FeeId == postage.Id);
            Document first = order.Documents.FirstOrDefault();
            if (first != null)
            {
                DocumentFee fee = DocumentFee.CreateNew();
                fee.FeeId = postage.Id;
                fee.Quantity = order.Documents.Sum(x => x.PageCount.GetValueOrDefault());
                first.DocumentFees.Add(fee);
                first.UpdateFees();
            }
            return order;
        }

        /// <summary>
        /// Charges the card payments of the post with the card processor stand-in (declined unless
        /// a test approves charges).
        /// </summary>
        public ReceiptPostParams ProcessCreditCardStage(ReceiptPostParams entity)
        {
            ChargePayments(entity.Receipt, x => x.CreditInfo != null);
            return entity;
        }

        /// <summary>
        /// The stand-in card vendor quotes no convenience fee.
        /// </summary>
        public decimal GetCreditCardFeeFromVendorAPI(string cardNumber, decimal amount)
        {
            return 0m;
        }

        /// <summary>
        /// The stand-in hosted payment page (HostedPaymentPage.ashx) takes no payment and posts the buyer
        /// back to the cancel address (the buyer is sent to the return address only when a test approves charges).
        /// </summary>
        public string GetCreditCardPaymentURL(string returnPath, string cancelPath, decimal amount, string email, long orderId)
        {
            if (CardProcessorStandIn.ApproveCharges)
                return returnPath;
            return new System.Uri(new System.Uri(cancelPath), "/HostedPaymentPage.ashx?amount=" + amount.ToString("C")
                + "&cancel=" + System.Uri.EscapeDataString(cancelPath)).AbsoluteUri;
        }
    }
}
