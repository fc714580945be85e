using System.IO;
using System.Xml.Serialization;
using LandmarkWeb.Controllers;

namespace LandmarkWeb.Models.ExternalCreditCard
{
    /// <summary>
    /// The XML that the Point and Pay hosted page posts back (form field postbackXML): the provider's
    /// order id (the confirmation), its fees, and the product paid for, which carries the site's
    /// payment id and the token the site gave it.
    /// </summary>
    [XmlRoot("PostBack")]
    public class ExternalCreditCardPostBack
    {
        public string OrderId { get; set; }
        public decimal Fees { get; set; }
        public PostBackProduct Product { get; set; }

        public class PostBackProduct
        {
            public string PaymentId { get; set; }
            public string Token { get; set; }
        }

        public static ExternalCreditCardPostBack LoadXML(string xml)
        {
            using (StringReader reader = new StringReader(xml))
                return (ExternalCreditCardPostBack)new XmlSerializer(typeof(ExternalCreditCardPostBack)).Deserialize(reader);
        }

        /// <summary>
        /// The token the site hands the provider with a payment id (the same hash as the other providers' links).
        /// </summary>
        public static string GetToken(string paymentId)
        {
            return CartController.GetToken(paymentId);
        }
    }
}
