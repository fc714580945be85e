using System.Collections.Generic;
using System.Linq;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Everything a receipt post works on: the orders (the first is the order being paid), the
    /// receipt with its payments, what to do (GLOperation), and how the post went.
    /// </summary>
    public class ReceiptPostParams
    {
        public ReceiptPostParams()
        {
            Orders = new List<Order>();
        }

        public List<Order> Orders { get; set; }
        public Receipt Receipt { get; set; }
        public ReceiptGLOperation GLOperation { get; set; }
        public string Location { get; set; }
        public bool ComingFromWeb { get; set; }
        public long LoggedInUser { get; set; }
        public bool ExternalPayment { get; set; }
        public bool PayCreditCardBeforePost { get; set; }
        public bool DataReloaded { get; set; }
        public bool BadStateError { get; set; }
        public int RetriesPerformed { get; set; }
        public string PostExceptionMessage { get; set; }

        /// <summary>
        /// The message of a post that failed, for the user.
        /// </summary>
        public string PassedExceptionMessage
        {
            get { return PostExceptionMessage; }
        }

        public Order Order
        {
            get { return Orders == null ? null : Orders.FirstOrDefault(); }
        }

        /// <summary>
        /// Adds a new, empty order to post.
        /// </summary>
        public Order GetNewOrder()
        {
            Order order = new Order();
            Orders.Add(order);
            return order;
        }

        /// <summary>
        /// What is still owed: the fees of the orders less the payments of the receipt.
        /// A negative balance is an overpayment.
        /// </summary>
        public decimal Balance()
        {
            return FeeCalculation.TotalDue(this) - FeeCalculation.TotalPaid(this);
        }
    }
}
