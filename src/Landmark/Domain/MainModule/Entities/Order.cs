using System;
using System.Collections.Generic;
using System.Linq;
using FENRIZA.Domain.Core.Entities;
using Newtonsoft.Json;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// An order: a web user's cart, a subscription or escrow deposit order, or an eRecording
    /// submission. It holds the documents (each with its fees), the contact and mailing address,
    /// the agent, the suspenses that hold it, and its delivery queue items.
    /// </summary>
    public class Order : IObjectWithChangeTracker
    {
        /// <summary>
        /// Status of an order whose receipt has been posted (paid).
        /// </summary>
        public const string PostedStatus = "POSTED";

        public Order()
        {
            Documents = new List<Document>();
            Suspenses = new List<Suspense>();
            DocumentGAs = new List<DocumentGA>();
            Queues = new List<Queue>();
            CreateDate = DateTime.Now;
        }

        public long Id { get; set; }
        public long? WebUserId { get; set; }
        public long? AgentId { get; set; }
        public long? CreateByUserId { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string Status { get; set; }
        public string OrderName { get; set; }
        public string OrderSource { get; set; }
        public int? TransactionType { get; set; }
        public string ContactName { get; set; }
        public string AttentionTo { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public bool? DoNotPrintAgentMailLabel { get; set; }

        /// <summary>
        /// Set by a receipt post when the order's data was checked and may be saved.
        /// </summary>
        [JsonIgnore]
        public bool DataInGoodState { get; set; }

        public List<Document> Documents { get; set; }
        public List<Suspense> Suspenses { get; set; }
        public List<DocumentGA> DocumentGAs { get; set; }
        public List<Queue> Queues { get; set; }

        public int DocumentCount
        {
            get { return Documents == null ? 0 : Documents.Count; }
        }

        /// <summary>
        /// An order is held while it has a suspense.
        /// </summary>
        public bool IsSuspended
        {
            get { return Suspenses != null && Suspenses.Count > 0; }
        }

        public bool IsPosted()
        {
            return string.Equals((Status ?? string.Empty).Trim(), PostedStatus, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An eRecording submitted on line with a prepayment suspense waits for its payment.
        /// </summary>
        public bool NeedToPayInCompleteOnLineERecord()
        {
            return !IsPosted() && Suspenses != null && Suspenses.Any(x => x.PrePayment);
        }

        public decimal TotalFees()
        {
            return Documents == null ? 0m : Documents.Sum(x => x.TotalFees());
        }

        /// <summary>
        /// Adds a cart item for the recorded document with the given id.
        /// </summary>
        public Document AddSearchDocument(long searchDocumentId)
        {
            Document doc = Document.CreateNew();
            doc.SearchDocumentId = searchDocumentId;
            doc.OrderId = Id;
            doc.Order = this;
            Documents.Add(doc);
            return doc;
        }

        public void DeleteDocument(Document document)
        {
            Documents.Remove(document);
        }

        /// <summary>
        /// Removes the prepayment suspenses once a payment covers the order.
        /// </summary>
        public void DeletePrePaymentSuspense()
        {
            if (Suspenses != null)
                Suspenses.RemoveAll(x => x.PrePayment);
        }
    }
}
