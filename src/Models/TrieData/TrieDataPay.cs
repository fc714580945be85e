/*
 * Models an order received as JSON, with its line items and their certified-document sets, and
 * logs it. PayOrder serializes an OrderInfo and writes the JSON to two logs, returning an empty
 * string on success or the exception message on failure, so callers test for "" rather than catch.
 * Test instead builds an OrderInfo by reading JSON from a fixed local file. OrderInfo.GetOrderId
 * derives a numeric order id from the CorrelationId text, not from the OrderId property.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Landmark.ServiceAgents;
using System.ServiceModel;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Net.Mail;
using Landmark.Domain.MainModule.Entities;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.IO;

namespace LandmarkWeb.Models.TrieData
{
    public class TrieDataPay
    {
        /// <summary>
        /// Reads and deserializes JSON from a fixed local path; File.ReadAllText throws if the file
        /// is absent, and nothing here catches that.
        /// </summary>
        public static OrderInfo Test()
        {
            OrderInfo orderInfo = new OrderInfo();

            string text = System.IO.File.ReadAllText(@"c:\temp\triedata\2.txt");
            orderInfo = JsonConvert.DeserializeObject<OrderInfo>(text);

            return orderInfo;
        }

        public static string PayOrder(OrderInfo orderInfo)
        {
			// Logged outside the try, so a failure here escapes to the caller instead of becoming
			// the returned message.
			Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("TrieDataPay.PayOrder - Start");

            string str;

			try
			{
				str = JsonConvert.SerializeObject(orderInfo);

				Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("TrieDataPay.PayOrder - orderInfo = " + str);

				// The same JSON goes to a second log with a prefix, after the trace log above.
				MvcApplication.LogInformation("TRIEDATA: " + str);

				// An empty string signals success; any exception from serializing or logging is
				// returned as its message instead.
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}
    }

    public class OrderInfo
    {
		/// <summary>
		/// Parses the text after the first "-" in the trimmed CorrelationId, dropping everything up
		/// to and including the first "#" in that text if there is one. E.g. "host-Order#123" gives
		/// "Order#123", then "123", so 123; "host-456" has no "#", IndexOf gives -1, plus 1 is 0,
		/// so "456" is kept and parsed. No "-", nothing after it, or unparsable text yields 0,
		/// since TryParse sets its out value to 0 on failure.
		/// </summary>
		public long GetOrderId()
		{
			long orderId = 0;

			//10.106.9.47-Order#66026
			int idx = StringExtensions.NullSafeTrim(CorrelationId).IndexOf("-");
			if ( idx > -1 && StringExtensions.NullSafeTrim(CorrelationId).Length > idx + 1 )
			{
				string s = StringExtensions.NullSafeTrim(CorrelationId).Substring(idx + 1);
				s = s.Substring(s.IndexOf("#") + 1);

				long.TryParse(s, out orderId);
			}
			return orderId;
		}

		[JsonProperty("CorrelationId")]
        public string CorrelationId { get; set; }

        [JsonProperty("OrderId")]
        public string OrderId { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("Phone")]
        public string Phone { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        /// <summary>
        /// The order totals are strings while LineItem fees are decimals, and this type neither
        /// sums them nor checks one against the other.
        /// </summary>
        [JsonProperty("TotalAmount")]
        public string TotalAmount { get; set; }

        [JsonProperty("TotalAdminFee")]
        public string TotalAdminFee { get; set; }

        [JsonProperty("TotalTechFee")]
        public string TotalTechFee { get; set; }

        [JsonProperty("CreditCardFees")]
        public string CreditCardFees { get; set; }

        /// <summary>
        /// Not nullable, so JSON without OrderDate leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("OrderDate")]
        public DateTime OrderDate { get; set; }

        [JsonProperty("PaymentReference")]
        public string PaymentReference { get; set; }

        [JsonProperty("LineItems")]
        public List<LineItem> LineItems { get; set; }

        [JsonProperty("Field1")]
        public string Field1 { get; set; }

        [JsonProperty("Field2")]
        public string Field2 { get; set; }

        [JsonProperty("Field3")]
        public string Field3 { get; set; }

        [JsonProperty("Field4")]
        public string Field4 { get; set; }

        [JsonProperty("Field5")]
        public string Field5 { get; set; }
    }

    public class LineItem
    {
        [JsonProperty("OrderDetailId")]
        public int OrderDetailId { get; set; }

        [JsonProperty("DocumentType")]
        public string DocumentType { get; set; }

        [JsonProperty("DocIdentifier")]
        public string DocIdentifier { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("CaseNo")]
        public string CaseNo { get; set; }

        [JsonProperty("AdminFee")]
        public decimal AdminFee { get; set; }

        [JsonProperty("TechFee")]
        public decimal TechFee { get; set; }

        [JsonProperty("Quantity")]
        public int Quantity { get; set; }

        [JsonProperty("PageCount")]
        public int PageCount { get; set; }

        /// <summary>
        /// Nullable, so an absent or null JSON value stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("StatusCode")]
        public int? StatusCode { get; set; }

        [JsonProperty("FulfilledQty")]
        public int? FulfilledQty { get; set; }

        [JsonProperty("RegisteredUserLoginName")]
        public string RegisteredUserLoginName { get; set; }

        [JsonProperty("ReactionStatus")]
        public string ReactionStatus { get; set; }

        [JsonProperty("CertifiedDocumentSet")]
        public List<CertifiedDocumentSet> CertifiedDocumentSet { get; set; }

        [JsonProperty("Field1")]
        public string Field1 { get; set; }

        [JsonProperty("Field2")]
        public string Field2 { get; set; }

        [JsonProperty("Field3")]
        public string Field3 { get; set; }

        [JsonProperty("Field4")]
        public string Field4 { get; set; }

        [JsonProperty("Field5")]
        public string Field5 { get; set; }
    }

    public class CertifiedDocumentSet
    {
        [JsonProperty("UniqueCode")]
        public string UniqueCode { get; set; }
    }

    public class GenericResponse
    {
        public string ResponseCode { get; set; }
        public string ResponseDetails { get; set; }
    }
}
