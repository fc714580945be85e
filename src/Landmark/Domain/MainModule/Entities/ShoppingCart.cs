using System.Collections.Generic;
using System.Globalization;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The cart of the outside TrieData store for one correlation (order) id: where the store is,
    /// who sells (publisher, subscriber code, token) and the documents put in it. It holds the
    /// items only; nothing is sent anywhere.
    /// </summary>
    public class ShoppingCart
    {
        public ShoppingCart(string orderId, string url, string publisherId, string subscriberCode, string token)
        {
            OrderId = orderId;
            Url = url;
            PublisherId = publisherId;
            SubscriberCode = subscriberCode;
            Token = token;
            Items = new List<ShoppingCartItem>();
        }

        public string OrderId { get; private set; }
        public string Url { get; private set; }
        public string PublisherId { get; private set; }
        public string SubscriberCode { get; private set; }
        public string Token { get; private set; }
        public List<ShoppingCartItem> Items { get; private set; }

        /// <summary>
        /// Puts an official-records document in the cart and returns its position ("1" for the
        /// first). Returns "-1" when the cart has no order id, so the caller starts a new one.
        /// </summary>
        public string AddORDocToShoppingCart(string fileNumber, string documentType, string pageCount, string quantity)
        {
            if (string.IsNullOrWhiteSpace(OrderId))
                return "-1";
            Items.Add(new ShoppingCartItem
            {
                FileNumber = fileNumber,
                DocumentType = documentType,
                PageCount = pageCount,
                Quantity = quantity
            });
            return Items.Count.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A document in the TrieData cart.
    /// </summary>
    public class ShoppingCartItem
    {
        public string FileNumber { get; set; }
        public string DocumentType { get; set; }
        public string PageCount { get; set; }
        public string Quantity { get; set; }
    }
}
