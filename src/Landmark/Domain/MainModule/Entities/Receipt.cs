using System;
using System.Collections.Generic;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The receipt of an order: its payments, its number and cashier date once posted, and the
    /// message of the card processing (empty when the charge went through).
    /// </summary>
    public class Receipt : IObjectWithChangeTracker
    {
        public Receipt()
        {
            ReceiptPayments = new List<ReceiptPayment>();
        }

        public long Id { get; set; }
        public long? OrderId { get; set; }
        public long ReceiptNumber { get; set; }
        public DateTime? CashierDate { get; set; }
        public string ProcessMessage { get; set; }
        public List<ReceiptPayment> ReceiptPayments { get; set; }

        /// <summary>
        /// A new, unposted receipt for the order.
        /// </summary>
        public static Receipt CreateNew(Order order)
        {
            Receipt receipt = new Receipt();
            if (order != null && order.Id > 0)
                receipt.OrderId = order.Id;
            return receipt;
        }
    }
}
