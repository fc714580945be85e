// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// saving an order with its receipt (the marriage kiosk's application, a cart's post).
using System;
using System.Linq;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.ServiceAgents
{
    internal sealed partial class LandmarkPresentationServices
    {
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
                Store.Save(order);
                foreach (Document doc in order.Documents)
                {
                    doc.OrderId = order.Id;
                    Store.Save(doc);
                }
                Store.Save(order);
            }

            if (entity.Receipt == null)
                entity.Receipt = Receipt.CreateNew(entity.Order);
            if (entity.Order != null)
                entity.Receipt.OrderId = entity.Order.Id;
            // The message tells of this post only (a card declined before is not declined again).
            entity.Receipt.ProcessMessage = null;
            foreach (ReceiptPayment payment in entity.Receipt.ReceiptPayments.Where(x => (x.CreditInfo != null && !SameText(x.Status, ReceiptPayment.SuccessStatus))
                || (x.ExternalPayment && !entity.Receipt.CashierDate.HasValue)))
            {
                if (!CardProcessorStandIn.Charge(payment))
                    entity.Receipt.ProcessMessage = "Declined: the card was not accepted.";
            }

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
