/*
 * Wraps an Order's id, status, documents and document count for an e-record submission view; the
 * other properties keep their defaults unless set elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models
{
    public class eRecordSubmissionModel {
        public long OrderId { get; set; }
        //order status
        public string OrderStatus { get; set; }
        //page count
        public int PageCount { get; set; }
        //fee amount
        public decimal FeeAmount { get; set; }
        //document type description
        public string DocumentTypeDescription { get; set; }
        //clerk file number
        public string CFN { get; set; }
        //cashier date
        public DateTime CashierDate{get; set;}
        //document names
        public List<Landmark.Domain.MainModule.Entities.DocumentName> DocumentNames{get; set;}
        //list of documents
        public List<Document> Documents{get; set;}
        //count of documents
        public int DocumentCount { get; set; }

        //constructor
        public eRecordSubmissionModel(Order order) {
            this.OrderId = order.Id;
            // A null or empty status shows as "PENDING", as on the order history rows.
            this.OrderStatus = !string.IsNullOrEmpty(order.Status) ? order.Status : "PENDING";
            // ToList gives the model its own list, so adding or removing entries here does not
            // change order.Documents.
            this.Documents = order.Documents.ToList();
            this.DocumentCount = Convert.ToInt32(order.DocumentCount);
        }
    }
}
