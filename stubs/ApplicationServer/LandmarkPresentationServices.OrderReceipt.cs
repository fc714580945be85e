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
        /// receipt gets a new one for its first order. Card charges belong to the card gateway,
        /// which the stand-in does not reach: a payment carrying card data that was not charged
        /// is declined and counts for nothing. A post that then owes nothing is posted: the receipt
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
            foreach (ReceiptPayment payment in entity.Receipt.ReceiptPayments.Where(x => x.CreditInfo != null && !SameText(x.Status, ReceiptPayment.SuccessStatus)))
            {
                payment.Status = "DECLINED";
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
                }
            }
            Store.Save(entity.Receipt);
            return entity;
        }
    }
}
