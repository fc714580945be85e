// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// saving an order with its receipt (the marriage kiosk's application, a cart's post).
using System;
using System.Linq;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.ServiceAgents
{
    internal sealed partial class LandmarkPresentationServices
    {
        private const string DeclinedMessage = "Declined: the card was not accepted.";

        /// <summary>
        /// Stores the orders of the post with their documents (each document also on its own, so
        /// that it can be read by its id) and the receipt with its payments; a post without a
        /// receipt gets a new one for its first order. A payment carrying card data that was not
        /// charged yet is charged, and a hosted-page payment of an unposted receipt is confirmed,
        /// by the card processor stand-in (declined unless a test approves charges): a declined
        /// one counts for nothing. A post that then owes nothing is posted: the receipt
        /// gets its number and cashier date, the orders the posted status.
        /// </summary>
        public ReceiptPostParams SaveOrderReceipt(ReceiptPostParams entity)
        {
            foreach (Order order in entity.Orders.Where(x => x != null))
            {
                order.ModifyDate = DateTime.Now;
                SaveWithDocuments(order, null);
            }

            if (entity.Receipt == null)
                entity.Receipt = Receipt.CreateNew(entity.Order);
            if (entity.Order != null)
                entity.Receipt.OrderId = entity.Order.Id;
            // The message tells of this post only (a card declined before is not declined again).
            entity.Receipt.ProcessMessage = null;
            ChargePayments(entity.Receipt, x => (x.CreditInfo != null && !SameText(x.Status, ReceiptPayment.SuccessStatus))
                || (x.ExternalPayment && !entity.Receipt.CashierDate.HasValue));

            if (!entity.Receipt.CashierDate.HasValue && entity.Balance() <= 0m)
            {
                entity.Receipt.CashierDate = DateTime.Now;
                entity.Receipt.ReceiptNumber = Store.GetAll<Receipt>().Select(x => x.ReceiptNumber).DefaultIfEmpty(0L).Max() + 1;
                foreach (Order order in entity.Orders.Where(x => x != null))
                {
                    order.Status = Order.PostedStatus;
                    Store.Save(order);
                    PostSubscriptionOrder(order);
                }
                DebitEscrow(entity);
            }
            Store.Save(entity.Receipt);
            return entity;
        }

        /// <summary>
        /// Stores the order, then each of its documents on its own (with the order's id, after
        /// beforeSave), then the order again with them.
        /// </summary>
        private static void SaveWithDocuments(Order order, Action<Document> beforeSave)
        {
            Store.Save(order);
            foreach (Document doc in order.Documents)
            {
                doc.OrderId = order.Id;
                beforeSave?.Invoke(doc);
                Store.Save(doc);
            }
            Store.Save(order);
        }

        /// <summary>
        /// Charges the receipt's payments that pass the filter; a decline goes on the receipt.
        /// </summary>
        private static void ChargePayments(Receipt receipt, Func<ReceiptPayment, bool> filter)
        {
            foreach (ReceiptPayment payment in receipt.ReceiptPayments.Where(filter))
            {
                if (!CardProcessorStandIn.Charge(payment))
                    receipt.ProcessMessage = DeclinedMessage;
            }
        }

        /// <summary>
        /// Escrow payments of a post are taken from the escrow account of the paying order's agent.
        /// </summary>
        private static void DebitEscrow(ReceiptPostParams entity)
        {
            decimal escrow = entity.Receipt.ReceiptPayments
                .Where(x => SameText(Store.GetById<PaymentType>(x.PaymentTypeId)?.ProgramControl, "ESCROW"))
                .Sum(x => x.PaymentAmount.GetValueOrDefault());
            Agent agent = escrow == 0m || entity.Order == null ? null : Store.GetById<Agent>(entity.Order.AgentId.GetValueOrDefault());
            if (agent == null)
                return;
            agent.EscrowBalance = agent.EscrowBalance.GetValueOrDefault() - escrow;
            Store.Save(agent);
        }
    }
}
