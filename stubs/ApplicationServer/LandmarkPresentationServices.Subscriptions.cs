// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// the orders of subscriptions, sub-account months and escrow deposits with their bookkeeping once
// paid, FTP data-feed subscriptions and service requests.
using System;
using System.Collections.Generic;
using System.Linq;
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;

namespace Landmark.ServiceAgents
{
    internal sealed partial class LandmarkPresentationServices
    {
        internal const string MonthlyOrderSource = "WEBMONTHLY";
        internal const string SubUserMonthlyOrderSource = "WEBSUBMONTHLY";
        internal const string EscrowDepositOrderSource = "WEBESCROW";
        internal const string FTPSubscriptionOrderSource = "WEBFTP";
        internal const string ServiceRequestOrderSource = "WEBSERVICEREQUEST";

        /// <summary>
        /// A new (unsaved) order of the web user for the subscriber fee (setting
        /// GetSubscriberPaymentFeeCode) of the months; the months are kept on its document.
        /// </summary>
        public Order GetWebUserMonthlyOrder(long webUserId, int months)
        {
            return MonthlyOrder(webUserId, months, MonthlyOrderSource);
        }

        /// <summary>
        /// As GetWebUserMonthlyOrder, for months of a sub-account (or of all the sub-accounts of a
        /// master when the master's id is given).
        /// </summary>
        public Order GetWebSubUserMonthlyOrder(long webUserId, int months)
        {
            return MonthlyOrder(webUserId, months, SubUserMonthlyOrderSource);
        }

        private Order MonthlyOrder(long webUserId, int months, string source)
        {
            return NewFeeOrder(Store.GetById<WebUser>(webUserId), source, "SUBSCRIPTION",
                GetSettingByKey("GetSubscriberPaymentFeeCode")?.SettingValue, months, months);
        }

        /// <summary>
        /// A new (unsaved) deposit order of the amount into the web user's agent; a web user
        /// without an agent gets an escrow agent of its own.
        /// </summary>
        public Order GetWebUserEscrowDepositOrder(long webUserId, decimal amount)
        {
            WebUser webUser = Store.GetById<WebUser>(webUserId);
            if (webUser != null && webUser.AgentId.GetValueOrDefault() == 0)
            {
                Agent agent = Store.Add(new Agent
                {
                    Code = "WEB" + webUser.Id,
                    AgentName = (webUser.FirstName + " " + webUser.LastName).Trim(),
                    Email = webUser.Email,
                    Active = true,
                    CanEscrowPayment = true,
                    EscrowBalance = 0m,
                    MinAllowedEscrowBalance = 0m
                });
                webUser.AgentId = agent.Id;
                Store.Save(webUser);
            }
            Fee fee = Store.FirstOrDefault<Fee>(x => SameText(x.ProgramControl, "ESCROWDEPOSIT"));
            return NewFeeOrder(webUser, EscrowDepositOrderSource, "ESCROWDEPOSIT", fee?.Code, amount, 0);
        }

        /// <summary>
        /// Keeps the FTP subscription request as an unpaid order of the agent (its document of the
        /// subscription type carries the uploaded file and the data/images choice) with its queue item.
        /// </summary>
        public void SaveFTPSubscription(long agentId, string name, string email, string subscriptionType, string dataImages, byte[] fileData, string extension)
        {
            string code = "FTP" + (subscriptionType ?? string.Empty).ToUpperInvariant();
            Order order = NewFeeOrder(null, FTPSubscriptionOrderSource, code, code, 1, 0);
            order.Documents[0].Notes = dataImages;
            SaveRequest(order, agentId, name, email, new List<byte[]> { fileData }, new List<string> { extension }, null);
        }

        public List<Queue> GetFTPSubscriptions(long agentId, DateTime fromDate, DateTime toDate)
        {
            return Requests(FTPSubscriptionOrderSource, agentId, x => x.CreateDate >= fromDate && x.CreateDate <= toDate);
        }

        public Queue GetFTPSubscriptionByOrderId(long agentId, int orderId)
        {
            return Requests(FTPSubscriptionOrderSource, agentId, x => x.Id == orderId).FirstOrDefault();
        }

        /// <summary>
        /// Keeps the service request as an unpaid order (with its open receipt) of the agent, the
        /// uploaded files as the pages of its document, and a submission queue item that the county
        /// reviews.
        /// </summary>
        public void SaveServiceRequest(long agentId, string name, string email, List<byte[]> files, List<string> extensions)
        {
            Order order = NewFeeOrder(null, ServiceRequestOrderSource, "SERVICEREQ", "SERVICEREQ", 1, 0);
            SaveRequest(order, agentId, name, email, files, extensions, QueueItemType.ServiceRequestSubmission);
        }

        public List<Queue> GetServiceRequests(long agentId, DateTime fromDate, DateTime toDate)
        {
            return Requests(ServiceRequestOrderSource, agentId, x => x.CreateDate >= fromDate && x.CreateDate <= toDate);
        }

        public List<Queue> GetServiceRequestByOrderId(long agentId, int orderId)
        {
            return Requests(ServiceRequestOrderSource, agentId, x => x.Id == orderId);
        }

        /// <summary>
        /// The bookkeeping of a posted order: a subscription order moves the web user's paid-to date
        /// (from today when it has passed) by the months bought and makes the user a subscriber; a
        /// deposit order raises the escrow balance of its agent by the amount. With annual
        /// subscriptions the site moves the web user's own paid-to date by the year itself.
        /// </summary>
        private void PostSubscriptionOrder(Order order)
        {
            if (SameText(order.OrderSource, MonthlyOrderSource) || SameText(order.OrderSource, SubUserMonthlyOrderSource))
            {
                WebUser webUser = Store.GetById<WebUser>(order.WebUserId.GetValueOrDefault());
                if (webUser == null)
                    return;
                DateTime from = webUser.PaidToDate.HasValue && webUser.PaidToDate.Value > DateTime.Now ? webUser.PaidToDate.Value : DateTime.Now;
                if (!SameText(order.OrderSource, MonthlyOrderSource) || !SameText(GetSettingByKey("GetUseAnnualSubscription")?.SettingValue, "true"))
                    webUser.PaidToDate = from.AddMonths(order.Documents.Sum(x => x.SubscriptionMonths));
                webUser.SubscriberLevel = Math.Max(1, webUser.SubscriberLevel);
                Store.Save(webUser);
            }
            else if (SameText(order.OrderSource, EscrowDepositOrderSource))
            {
                Agent agent = Store.GetById<Agent>(order.AgentId.GetValueOrDefault());
                if (agent == null)
                    return;
                agent.EscrowBalance = agent.EscrowBalance.GetValueOrDefault() + order.TotalFees();
                agent.CanEscrowPayment = true;
                Store.Save(agent);
            }
        }

        private Order NewFeeOrder(WebUser webUser, string source, string documentTypeCode, string feeCode, decimal quantity, int months)
        {
            Order order = NewWebUserOrder(webUser, source);
            DocumentType type = Store.FirstOrDefault<DocumentType>(x => SameText(x.Code, documentTypeCode));
            Document doc = Document.CreateNew();
            doc.DocumentTypeId = type == null ? 0 : type.Id;
            doc.DocType = type;
            doc.SubscriptionMonths = months;
            doc.PageCount = 1;
            doc.Order = order;
            order.Documents.Add(doc);

            Fee fee = Store.FirstOrDefault<Fee>(x => SameText(x.Code, feeCode));
            if (fee != null)
            {
                DocumentFee df = DocumentFee.CreateNew();
                df.FeeId = fee.Id;
                df.Description = fee.Description;
                df.ProgramControl = fee.ProgramControl;
                df.Quantity = quantity;
                df.Document = doc;
                doc.DocumentFees.Add(df);
                if (FeeCalculation.Fees == null || FeeCalculation.Fees.Count == 0)
                    FeeCalculation.Fees = Store.GetAll<Fee>();
                FeeCalculation.CalculateFee(doc, df);
            }
            return order;
        }

        private void SaveRequest(Order order, long agentId, string name, string email, List<byte[]> files, List<string> extensions, QueueItemType? itemType)
        {
            order.AgentId = agentId;
            order.ContactName = name;
            order.Email = email;
            Document doc = order.Documents[0];
            doc.PageCount = files.Count;
            for (int i = 0; i < files.Count; i++)
                doc.DocumentImages.Add(new DocumentImage { ImageSequence = i + 1 });
            Store.Add(order);
            doc.OrderId = order.Id;
            Store.Save(doc);
            Store.Add(Receipt.CreateNew(order));

            Queue item = Queue.CreateNew();
            item.OrderId = order.Id;
            if (itemType.HasValue)
                item.QueueItemType = itemType.Value;
            Store.Add(item);
            item.Order = Store.GetById<Order>(order.Id);
            order.Queues.Add(item);
            Store.Save(order);
        }

        /// <summary>
        /// The queue items of the agent's request orders of the source that pass the filter, each
        /// with its order and the order's document types.
        /// </summary>
        private List<Queue> Requests(string source, long agentId, Func<Order, bool> filter)
        {
            Dictionary<long, Order> orders = Store.Find<Order>(x => SameText(x.OrderSource, source) && x.AgentId.GetValueOrDefault() == agentId && filter(x))
                .ToDictionary(x => x.Id);
            List<Queue> items = Store.Find<Queue>(x => x.OrderId.HasValue && orders.ContainsKey(x.OrderId.Value) && !x.QueueType.HasValue);
            foreach (Queue item in items)
            {
                item.Order = orders[item.OrderId.Value];
                foreach (Document doc in item.Order.Documents)
                    doc.DocType = Store.GetById<DocumentType>(doc.DocumentTypeId);
            }
            return items.OrderBy(x => x.OrderId).ToList();
        }
    }
}
