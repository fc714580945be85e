/*
 * Lists an agent's FTP subscription requests and emails a notice when one is submitted.
 * FTPSubscriptionModel.Load gets queue items from the order service, either for one order id or
 * for a date range. LoadData turns each item into an FTPSubscriptionModelDetail row and derives
 * its status from the completion date and the comment. Load errors are logged and shown through
 * InformationMessages rather than thrown. FTPSubscriptionSubmitModel binds the posted form. The
 * static SendFTPSubscriptionEmail fills an email template and can attach a PDF of the order's
 * first document.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Common;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Web;
using System.Net.Mail;
using LandmarkWeb.Models.Search;
using System.ComponentModel;

namespace LandmarkWeb.Models
{
    public class FTPSubscriptionModel
    {
        [DisplayName("From")]
        [DataType(DataType.Date)]
        [DateAttributeNotFutureDate()]
        public DateTime dateFrom { get; set; }
        [DisplayName("To")]
        [DataType(DataType.Date)]
        [DateAttributeNotFutureDate()]
        public DateTime dateTo { get; set; }
        /// <summary>
        /// Errors caught during loading are appended here for display. Init creates the collection
        /// in the constructor, so Load can add to it without a null check.
        /// </summary>
        public StringCollection InformationMessages { get; set; }
        public string htmlViewTitle { get; set; }

        public string limitToSpecificOrder { get; set; }

        public List<FTPSubscriptionModelDetail> Detail { get; set; }

        /// <summary>
        /// Agent whose requests are queried; Load passes the current value unchanged to both order
        /// service calls.
        /// </summary>
        public long AgentId { get; set; }

        public int MaxGrantorNameCount { get; set; }

        public int MaxGranteeNameCount { get; set; }


        /// <summary>
        /// Default constructor
        /// </summary>
        public FTPSubscriptionModel()
        {
            // AgentId starts at 0, and Load uses whatever value is present when it is called.
            Init(0);        
        }

        protected void Init(long agentId)
        {
            htmlViewTitle = "FTP Subscription History";
            InformationMessages = new StringCollection();
            AgentId = agentId;
        }

        /// <summary>
        /// Replaces Detail with one row per queue item from Load. When loading fails, Detail
        /// becomes an empty list and the error message is in InformationMessages. Each item's Order
        /// is dereferenced, so every returned item must carry its order.
        /// </summary>
        public void LoadData(int specificOrderToGet, int daysToSearch)
        {
            var res = Load(specificOrderToGet, daysToSearch);
            
            Detail = res.Select(x => new FTPSubscriptionModelDetail
            {
                Name = x.Order.ContactName,
                Email = x.Order.Email,
                OrderId = x.OrderId.GetValueOrDefault(),
                CompleteDate = (x.CompleteDate.HasValue) ? x.CompleteDate.Value.ToShortDateString() : "",
                Comment = x.Comment,
                Status = (!x.CompleteDate.HasValue) ? "Pending" : string.IsNullOrWhiteSpace(x.Comment) ? "Approved" : "Rejected"
                ,SubscriptionType = x.Order.Documents.FirstOrDefault()?.DocumentType?.Description
                ,Paid = x.Order.IsPosted()
            }).ToList();

        }

        /// <summary>
        /// A positive order id fetches that single subscription and wraps it in a list, which is
        /// empty when the service returns null. Any other value queries a date range that ends at
        /// the current time; dateTo is not read.
        /// </summary>
        List<Queue> Load(int specificOrderToGet, int daysToSearch)
        {
            try
            {
                if (specificOrderToGet > 0)
                {
                    var x = Main.Instance().OrderService.GetFTPSubscriptionByOrderId(AgentId, specificOrderToGet);
                    return (x != null) ? new List<Queue>() { x} : new List<Queue>();
                }
                else
                {
            

                    DateTime startDate = dateFrom;
                    if (daysToSearch > 0)
                    {

                        // A positive daysToSearch overrides dateFrom. With 7, the start is
                        // midnight of the day seven days before today, so the range covers those
                        // seven whole days plus today so far.
                        startDate = DateTime.Now.AddDays(-daysToSearch).Date;
                    }
                    DateTime endDate = DateTime.Now;
                    return Main.Instance().OrderService.GetFTPSubscriptions(AgentId, startDate, endDate);
                }
            }
            catch (Exception ex)
            {
               
                // Every exception is swallowed after the full text is logged. Only ex.Message
                // reaches the user, and control falls through to the empty list below.
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                InformationMessages.Add(ex.Message);
            }

            return new List<Queue>();
        }

        /// <summary>
        /// Eight captions in the same order as the FTPSubscriptionModelDetail properties, from
        /// OrderId under Transaction Id through Paid.
        /// </summary>
        public static StringCollection LoadTableHeaderColumnText()
        {
            StringCollection columns = new StringCollection
            {
                "Transaction Id",
                "Name",                
                "Email",
                "Type",
                "Complete Date",
                "Status",
                "Comment",
                "Paid"
            };
            
            return columns;
        }

        /// <summary>
        /// Sends one notice to the configured FTP subscription address. It returns without sending
        /// when that address is blank or when no loaded email type has the code
        /// FTPSubscriptionNotify. The template is filled in two passes: first the queue fields of
        /// item, then the stamp variables from order and from the first document of item.Order, so
        /// item.Order must not be null.
        /// </summary>
        public static void SendFTPSubscriptionEmail(Queue item, Landmark.Domain.MainModule.Entities.Order order)
        {
            if (String.IsNullOrWhiteSpace(Main.Instance().GetSettingValue.FTPSubscriptionNotificationEmail))
                return;

            EmailType emailType = MvcApplication.EmailTypes.Find(x => x.Code == "FTPSubscriptionNotify");

            if (emailType == null)
                return;

            string subject = Stamps.ReplaceQueueFields(emailType.Subject, item);
            string body = Stamps.ReplaceQueueFields(emailType.Body, item);

            // The document used for stamps comes from item.Order, while the attachment check below
            // uses the order argument.
            subject = Stamps.ReplaceStampVariables(subject, order, item.Order.Documents.FirstOrDefault(), null, null, Main.Instance().GetSettingValue.Prefs, MvcApplication.Users, Main.Instance().LookupRetriever, null, null, null);
            body = Stamps.ReplaceStampVariables(body, order, item.Order.Documents.FirstOrDefault(), null, null, Main.Instance().GetSettingValue.Prefs, MvcApplication.Users, Main.Instance().LookupRetriever, null, null, null);

            
            // only send a image attachement if there are some images
            byte[] attachment = null;
            // When there are no images, attachment stays null and SendEMail is still called, so
            // the notice goes out without a PDF.
            if (order != null && order.Documents != null && order.Documents.Count > 0 &&
                order.Documents[0].NormalImages != null && order.Documents[0].NormalImages.Count > 0)
                attachment = Main.Instance().OrderService.GetDocumentAsPDF(order.Documents.FirstOrDefault(), 0, ImageRequestLocation.Attachment, 0, 0, "", null);
            // The same file name is passed whether or not a PDF was built.
            string attachmentName = "FTPDocument.pdf";
            Main.SendEMail(Main.Instance().GetSettingValue.FTPSubscriptionNotificationEmail, "", subject, body, false, attachment, attachmentName);
        }

    }
    
    /// <summary>
    /// Binds the posted subscription form; File receives the uploaded files as an array.
    /// </summary>
    public class FTPSubscriptionSubmitModel
    {
        public string Name { get; set; }
        public string Email { get; set; }

        public string SubscriptionType { get; set; }

        public string DataImages { get; set; }

        public HttpPostedFileBase[] File { get; set; }

    
    }

    /// <summary>
    /// One display row built by LoadData. CompleteDate is already a short date string in the
    /// current culture, and is empty while the item is pending.
    /// </summary>
    public class FTPSubscriptionModelDetail
    {
        public long OrderId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }

        public string SubscriptionType { get; set; }
        public string CompleteDate { get; set; }

        public string Status { get; set; }

        public string Comment { get; set; }

        public bool Paid { get; set; }
       

    }

}
