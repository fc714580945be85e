/*
 * Lists an agent's service requests, with a status worked out from paired submission and review
 * queue items. ServiceRequestModel.Load fetches queue items for one order or for a date range,
 * logging errors and reporting them rather than throwing. LoadData groups the items by order into
 * ServiceRequestDetail rows. ServiceRequestSubmitModel binds the posted form.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Common;
using System.Data;
using System.Web;
using LandmarkWeb.Models.Search;

namespace LandmarkWeb.Models
{
    public class ServiceRequestModel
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
        /// Load appends error messages here; Init creates the collection in the constructor.
        /// </summary>
        public StringCollection InformationMessages { get; set; }
        public string htmlViewTitle { get; set; }

        public string limitToSpecificOrder { get; set; }

        public List<ServiceRequestDetail> Detail { get; set; }

        public long AgentId { get; set; }

        public int MaxGrantorNameCount { get; set; }

        public int MaxGranteeNameCount { get; set; }


        /// <summary>
        /// Default constructor
        /// </summary>
        public ServiceRequestModel()
        {
            Init(0);
        }

        protected void Init(long agentId)
        {
            htmlViewTitle = "Service Request History";
            InformationMessages = new StringCollection();
            AgentId = agentId;
        }

        public void LoadData(int specificOrderToGet, int daysToSearch)
        {
            var res = Load(specificOrderToGet, daysToSearch);
            // Groups by OrderId, counting a missing id as 0, so each order yields one row.
            var rr = res.GroupBy(x => x.OrderId.GetValueOrDefault());

            // Every group must contain a ServiceRequestSubmission item, because First throws
            // otherwise. pending means that submission has no completion date, and approved means
            // its comment is blank. complete means a ServiceRequestReview item exists and has a
            // completion date.
            Predicate<System.Linq.IGrouping<long, Queue>> pending = new Predicate<System.Linq.IGrouping<long, Queue>>(x => !x.First(y => y.QueueItemType == QueueItemType.ServiceRequestSubmission).CompleteDate.HasValue);
            Predicate<System.Linq.IGrouping<long, Queue>> approved = x => string.IsNullOrWhiteSpace(x.First(y => y.QueueItemType == QueueItemType.ServiceRequestSubmission).Comment);
            Predicate<System.Linq.IGrouping<long, Queue>> complete = new Predicate<System.Linq.IGrouping<long, Queue>>(x => x.FirstOrDefault(y => y.QueueItemType == QueueItemType.ServiceRequestReview)?.CompleteDate != null);
            // Name, email and Paid come from the first item in each group, whatever its type.
            Detail = rr.Select(x => new ServiceRequestDetail
            {
                Name = x.First().Order.ContactName,
                Email = x.First().Order.Email,
                OrderId = x.First().OrderId.GetValueOrDefault(),
                CompleteDate = x.FirstOrDefault(y => y.QueueItemType == QueueItemType.ServiceRequestReview)?.CompleteDate?.ToShortDateString() ?? "",
                Comment = x.First(y => y.QueueItemType == QueueItemType.ServiceRequestSubmission).Comment,
                Approved = !pending(x) && approved(x),
                Status = pending(x) ? "Pending" : complete(x) ? "Complete" : approved(x) ? "Approved" : "Rejected",
                Paid = x.First().Order.IsPosted(),
            }).ToList();

        }

        /// <summary>
        /// A positive order id returns the service's list for that order. Otherwise the range runs
        /// from dateFrom, or from midnight daysToSearch days ago when that is positive, up to the
        /// current time. Exceptions are logged, added to InformationMessages, and give an empty
        /// list.
        /// </summary>
        List<Queue> Load(int specificOrderToGet, int daysToSearch)
        {
            try
            {
                if (specificOrderToGet > 0)
                {
                    return Main.Instance().OrderService.GetServiceRequestByOrderId(AgentId, specificOrderToGet);
                }
                else
                {


                    DateTime startDate = dateFrom;
                    if (daysToSearch > 0)
                    {

                        startDate = DateTime.Now.AddDays(-daysToSearch).Date;
                    }
                    DateTime endDate = DateTime.Now;

                    return Main.Instance().OrderService.GetServiceRequests(AgentId, startDate, endDate);
                }
            }
            catch (Exception ex)
            {

                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                InformationMessages.Add(ex.Message);
            }

            return new List<Queue>();
        }

        /// <summary>
        /// Seven captions in detail-property order; the Approved flag on each row has no column.
        /// </summary>
        public static StringCollection LoadTableHeaderColumnText()
        {
            StringCollection columns = new StringCollection
            {
                "Transaction Id",
                "Name",                
                "Email",                
                "Complete Date",
                "Status",
                "Comment",
                "Paid"
            };

            return columns;
        }
    }
    public class ServiceRequestSubmitModel
    {
        public string Name { get; set; }
        public string Email { get; set; }

        public HttpPostedFileBase[] File { get; set; }

    }

    /// <summary>
    /// One row per order built by LoadData. Status holds the display text, and Approved is true
    /// only for a finished submission with a blank comment.
    /// </summary>
    public class ServiceRequestDetail
    {

        public long OrderId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }

        public string CompleteDate { get; set; }

        public string Status { get; set; }

        public string Comment { get; set; }

        public bool Paid { get; set; }

        public bool Approved { get; set; }

    }

}
