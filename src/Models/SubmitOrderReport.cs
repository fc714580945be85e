/*
 * Builds the rows of an agent's order history. LoadOrders fetches either one order or all of
 * AgentId's e-record orders in a date window. LoadOrdersDetailForManyOrders then turns each
 * document of each order into a SubmitOrderDocumentDetail appended to OrderDocumentDetailList.
 * While adding rows, the model keeps the largest grantor and grantee name counts seen so the view
 * can size its name columns. LoadTableHeaderColumnText supplies the header captions, whose
 * optional columns depend on the filing-date setting, the clerk file number flag, the payment flag
 * and the receipt link setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models.ECommerce;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// One row of the order history table; every value is a preformatted display string except
    /// pages and the two flags.
    /// </summary>
    public class SubmitOrderDocumentDetail
    {
        public string OrderId { get; set; }

        public string SubmitDate { get; set; }

        public string FilingDate { get; set; }

        public string OrderStatus { get; set; }

        public string DocumentId { get; set; }

        public string SearchDocumentId { get; set; }

        public string doctype { get; set; }

        public int pages { get; set; }

        public string fee { get; set; }

        public string description { get; set; }

        public string ClerkFileNumber { get; set; }

        public string CashierDate { get; set; }

        public bool NeedToPay { get; set; }
        public bool InQueueWaitingToBeCertified { get; set; }

        public List<string> GrantorNames { get; set; }

        public List<string> GranteeNames { get; set; }

        /// <summary>
        /// Ids and fee default to "0" and text to empty, so a row whose full document cannot be
        /// loaded still renders.
        /// </summary>
        public SubmitOrderDocumentDetail()
        {
            this.OrderId = "0";
            this.SubmitDate = this.FilingDate = string.Empty;
            this.DocumentId = "0";
            this.SearchDocumentId = "0";
            this.doctype = string.Empty;
            this.pages = 0;
            this.fee = "0";
            this.description = string.Empty;
            this.ClerkFileNumber = string.Empty;
            this.GrantorNames = new List<string>();
            this.GranteeNames = new List<string>();
        }

        /// <summary>
        /// Returns captions in column order, so the grid must use the same optional columns. Eleven
        /// columns are fixed; with clerk numbers hidden, payment required and receipts off, the
        /// list has 12 entries. A grantorTitle of "Grantor" gives "Grantor Names".
        /// </summary>
        public static StringCollection LoadTableHeaderColumnText(string grantorTitle, string granteeTitle, bool requirePayment)
        {
            StringCollection ls = new System.Collections.Specialized.StringCollection();
            ls.Add("Transaction Id");
            if (!Main.Instance().GetSettingValue.UseFilingDateForSearch) //If UseFilingDateForSearch set to true then we show filing date instead of submit date
            {
                ls.Add("Submit Date");
            }
            else
            {
                ls.Add("Filing Date");
            }
            ls.Add("Status");
            ls.Add("Book Type");
            ls.Add("Pages");
            ls.Add("Fee");
            ls.Add("Description");
            if (!MvcApplication.HideClerkFileNumber) ls.Add(Main.Instance().GetSettingValue.GetInstrumentNumberLabel());
            ls.Add("Cashier Date");
            ls.Add(string.Format("{0} Names", grantorTitle));
            ls.Add(string.Format("{0} Names", granteeTitle));
            ls.Add("Document Image");
            if (requirePayment)
            {
                ls.Add("Paid");
            }
            if (Main.Instance().GetSettingValue.WebShowReceiptLink)
            {
                ls.Add("Receipt");
            }

            return ls;
        }
    }

    public class SubmitOrderReportModel : FromToReportModel
    {
        public SubmitOrderReportModel() : base()
        {
            this.Init(0, false);
        }

        /// <summary>
        /// AgentId is 0 after the parameterless constructor, and LoadOrders filters and queries by
        /// whatever AgentId holds when it runs.
        /// </summary>
        protected virtual void Init(long agentId, bool UsingDeliveryQueues)
        {
            base.Init();
            this.htmlViewTitle = @"Order History";
            this.limitToSpecificOrder = string.Empty;
            this.AgentId = agentId;
        }

        public string limitToSpecificOrder { get; set; }

        public long AgentId { get; set; }

        /// <summary>
        /// The highest grantor count among rows loaded so far; it only grows and is never reset in
        /// this class.
        /// </summary>
        public int MaxGrantorNameCount { get; set; }

        public int MaxGranteeNameCount { get; set; }

        public bool RequirePayment { get; set; }

        #region "load orders"

        /// <summary>
        /// Returns null if the service call throws, after logging the error and showing it as an
        /// information message. For a specific order it returns an empty or one-item list;
        /// otherwise it returns the agent's e-record orders.
        /// </summary>
        public List<Order> LoadOrders(int specificOrderToGet, int daysToSearch)
        {
            CallFromAllPublicMethods();
            List<Order> orderlist = null;

            try
            {
                // The fetched order is added only if the lookup finds it and it is AgentId's own,
                // so the list holds no null entry and no other agent's order.
                if (specificOrderToGet > 0)
                {
                    orderlist = new List<Order>();
                    Landmark.Domain.MainModule.Entities.Order o = Main.Instance().OrderService.GetOrder(specificOrderToGet, a_IncludeSuspenses: false);
                    if (o != null && o.AgentId == AgentId) orderlist.Add(o);
                }else{

                    // Without daysToSearch, the window starts at the model's dateFrom; the end is
                    // always the current time.
                    DateTime dsFrom = this.dateFrom;
                    DateTime dsTo;
                    if (daysToSearch > 0)
                    {
                        DateTime xx = DateTime.Now;
                        xx = xx.AddDays(-(daysToSearch));
                        // Example: daysToSearch 7 starts the window at midnight seven days before
                        // today.
                        dsFrom = xx.Date;
                    }

                    dsTo = DateTime.Now;
                    orderlist = Main.Instance().OrderService.GetAgentErecordOrders(this.AgentId, dsFrom, dsTo);
                }
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                InformationMessagesAsHtmlDiv(ex.Message);
            }
            return orderlist;
        }

        public void LoadOrdersDetailForManyOrders(List<Order> orders)
        {
            if (orders == null)
            {
                // Null comes from a failed LoadOrders that has already reported its error, so
                // nothing more is added.
                return;
            }

            if (orders.Count == 0)
            {
                // An empty list shows this message and adds no rows.
                InformationMessages.Add("You do not have any orders in this date range.");
            }
            foreach (Order order in orders)
            {
                this.LoadOrderDetailForOneOrderFull(order);
            }
        }

        /// <summary>
        /// Adds one row per document. Order-level values such as cashier date, status and payment
        /// need are repeated on every row of the order.
        /// </summary>
        private void LoadOrderDetailForOneOrderFull(Order ord)
        {
            string cashierDate = string.Empty;
            // One receipt lookup per order; the cashier date stays blank when there is no receipt
            // or no cashier date.
            Landmark.Domain.MainModule.Entities.Receipt lReceipt = Main.Instance().OrderService.GetReceiptForOrder(ord.Id);
            if (lReceipt != null && lReceipt.CashierDate.HasValue)
            {
                cashierDate = Convert.ToDateTime(lReceipt.CashierDate).ToString("yyyy/MM/dd");
            }

            foreach (Document doc in ord.Documents)
            {
                SubmitOrderDocumentDetail odm = new SubmitOrderDocumentDetail();
                odm.CashierDate = cashierDate;
                odm.OrderId = StringExtensions.NullSafeTrim(ord.Id.ToString());
                odm.SubmitDate = ord.CreateDate.ToString("yyyy/MM/dd");
                if (doc.FilingDate.HasValue)
                {
                    odm.FilingDate = Convert.ToDateTime(doc.FilingDate).ToString("yyyy/MM/dd");
                }
                // An empty status shows as "PENDING"; a suspended order overrides this just below.
                odm.OrderStatus = string.IsNullOrEmpty(ord.Status) ? "PENDING" : ord.Status.Trim();

                if (ord.IsSuspended)
                {
                    odm.OrderStatus = "SUSPENDED";
                    foreach (Suspense sp in ord.Suspenses)
                    {
                        // Each suspense reason goes on its own line, so two suspenses give
                        // "SUSPENDED" followed by two " -- reason" lines.
                        odm.OrderStatus = odm.OrderStatus + System.Environment.NewLine + " -- " + sp.Reason;
                    }
                }

                odm.NeedToPay = ord.NeedToPayInCompleteOnLineERecord();

                odm.DocumentId = StringExtensions.NullSafeTrim(doc.Id.ToString());
                odm.pages = doc.PageCount.HasValue ? Convert.ToInt32(doc.PageCount) : 0;
                // The currency format follows the current culture.
                odm.fee = StringExtensions.NullSafeTrim(doc.TotalFees().ToString("C"));

                // The full document is fetched again because book type, type description, clerk
                // number and names come from it; if it is null, those fields keep their
                // constructor defaults.
                Landmark.Domain.MainModule.Entities.Document d = new DocumentModel().GetFullDocument(doc.Id);
                if (d != null)
                {
                    odm.doctype = d.BookType != null ? d.BookType : "NONE";
                    odm.description = OrderReportModel.GetDocumentTypeDescriptionFromCodeOrId(d.DocumentTypeId.ToString());
                    odm.ClerkFileNumber = d.ClerkFileNumber != null ? d.ClerkFileNumber : string.Empty;

                    if (d.DocumentNames != null && d.DocumentNames.Count() > 0)
                    {
                        // Names with no NameType, or with any other type, appear in neither list.
                        var grantors = d.DocumentNames.Where(x => x.NameType.HasValue && x.NameType.Value == (int)NameType.Grantor).ToList();
                        var grantees = d.DocumentNames.Where(x => x.NameType.HasValue && x.NameType.Value == (int)NameType.Grantee).ToList();
                        
                        //This section added in order to calculate which number we should send back for the number of grantor and grantee name columns so that the header can be configured properly to show those columns.
                        if(grantors.Count > this.MaxGrantorNameCount)
                        {
                            this.MaxGrantorNameCount = grantors.Count;
                        }
                        foreach (Landmark.Domain.MainModule.Entities.DocumentName dn in grantors)
                        {
                            odm.GrantorNames.Add(dn.FullName);
                        }
                        //This section added in order to calculate which number we should send back for the number of grantor and grantee name columns so that the header can be configured properly to show those columns.
                        if (grantees.Count > this.MaxGranteeNameCount)
                        {
                            this.MaxGranteeNameCount = grantees.Count;
                        }

                        foreach (Landmark.Domain.MainModule.Entities.DocumentName dn in grantees)
                        {
                            odm.GranteeNames.Add(dn.FullName);
                        }
                    }
                }
                // Rows accumulate across orders and across calls; the list is never cleared in
                // this class.
                this.OrderDocumentDetailList.Add(odm);
            } //end foreach doc in order
        }

        #endregion

        public List<SubmitOrderDocumentDetail> OrderDocumentDetailList = new List<SubmitOrderDocumentDetail>();
    }
}
