/*
 * Builds order-history report rows for a web user. It loads posted orders in a date window, a
 * single order or the user's cart, and hides orders past a purchase-history expiry setting. Each
 * ordered document becomes a DocumentDetails row with page selection, copy counts and
 * currency-formatted fees. LoadAccountFamilyIds must run before LoadOrdersDetailForManyOrders:
 * rows are built only for orders whose web user id is in that family list, and whether the list is
 * empty decides which expiry setting applies. Document type descriptions live in a static cache
 * that all instances share until Reset clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landmark.Domain.MainModule.Entities;


namespace LandmarkWeb.Models.ECommerce
{
    public class OrderReportModel : FromToReportModel
    {
        /// <summary>
        /// Lazily built cache mapping both the lower-cased type code and the type id (as a string)
        /// to the description; null until the first lookup and again after Reset.
        /// </summary>
        private static Dictionary<string, string> _DocumentTypeDescriptons;

        public string userName { get; set; }
        public int userId { get; set; }
        public string limitToSpecificOrder { get; set; }
        /// <summary>
        /// Filled only by LoadAccountFamilyIds. While empty, the non-subscription expiry setting is
        /// used and no order passes the family check in LoadOrdersDetailForManyOrders.
        /// </summary>
        private List<int> MasterAndAllSubAccountWebUserIds { get; set; }
        /// <summary>
        /// When false, IsOrderInElectronicOrPaperRequestQueue returns false without asking the
        /// order service.
        /// </summary>
        private bool _UsingDeliveryQueues { get; set; }

        /// <summary>
        /// The next description lookup then rebuilds the cache from MvcApplication.DocumentTypes.
        /// </summary>
        public static void Reset()
        {
            _DocumentTypeDescriptons = null;
        }

        /// <summary>
        /// Accepts either a code (case-insensitive) or an id. For example, a type with code "DEED"
        /// and id 7 is stored under "deed" and "7", so "Deed" and "7" both find it. An unknown key
        /// leaves docTypeDescription null before NullSafeTrim is applied, and a null argument
        /// throws at ToLower.
        /// </summary>
        public static string GetDocumentTypeDescriptionFromCodeOrId(string docTypeCode)
        {
            string docTypeDescription = string.Empty;
            // Reads the field once into a local, so the lookup below uses the same dictionary even
            // if Reset runs in between.
            var descriptions = _DocumentTypeDescriptons;
            if (descriptions == null)
            {
                descriptions = new Dictionary<string, string>();
                var docTypes = MvcApplication.DocumentTypes;
                foreach (var item in docTypes)
                {
                    // Codes and ids share one key space; on any collision, including a code that
                    // equals another type's id, the first item seen wins.
                    if (!descriptions.ContainsKey(item.Code.ToLower()))
                    {
                        descriptions.Add(item.Code.ToLower(), item.Description);
                    }

                    if (!descriptions.ContainsKey(item.Id.ToString()))
                    {
                        descriptions.Add(item.Id.ToString(), item.Description);
                    }
                }
                // The field is assigned only after the dictionary is fully built.
                _DocumentTypeDescriptons = descriptions;
            }
            descriptions.TryGetValue(docTypeCode.ToLower(), out docTypeDescription);

            return docTypeDescription.NullSafeTrim();
        }

        /// <summary>
        /// Rows are only appended, never cleared here, so repeated detail loads on one instance
        /// accumulate.
        /// </summary>
        public List<DocumentDetails> OrderDetailsLine = new List<DocumentDetails>();

        public OrderReportModel()
        {
            Init(null, false);
        }

        public OrderReportModel(WebUser webUser, bool UsingDeliveryQueues)
        {
            Init(webUser, UsingDeliveryQueues);
        }

        /// <summary>
        /// Runs base.Init before setting the defaults. Without a web user the report has an empty
        /// name and user id 0. Convert.ToInt32 throws if the id does not fit in an int.
        /// </summary>
        protected virtual void Init(WebUser webUser, bool UsingDeliveryQueues)
        {
            base.Init();
            htmlViewTitle = "Order History";
            limitToSpecificOrder = string.Empty;
            MasterAndAllSubAccountWebUserIds = new List<int>();
            userName = string.Empty;
            userId = 0;
            if (webUser != null)
            {
                userName = webUser.Email;
                userId = Convert.ToInt32(webUser.Id);
            }

            _UsingDeliveryQueues = UsingDeliveryQueues;
        }


        public void LoadAccountFamilyIds(WebUser webUser)
        {
            // Clears first, so calling this again replaces the family rather than adding to it.
            MasterAndAllSubAccountWebUserIds.Clear();

            foreach (long id in Main.Instance().OrderService.GetWebAccountUsersIds(webUser.Id))
                MasterAndAllSubAccountWebUserIds.Add(Convert.ToInt32(id));
        }

        /// <summary>
        /// Linear scan of the family list; false whenever LoadAccountFamilyIds has not filled it.
        /// </summary>
        public bool IsUserInMasterSubAccountFamily(int userId)
        {
            bool bret = false;
            foreach (int id in MasterAndAllSubAccountWebUserIds)
            {
                if (userId == id)
                {
                    bret = true;
                    break;
                }
            }

            return bret;
        }

        /// <summary>
        /// Returns how many days back to search and sets a cutoff message. Without the repurchase
        /// requirement, or with "never", it returns 32767 and an empty message. The parsing must
        /// stay in step with ShowThisOrder.
        /// </summary>
        public int PurchaseHistoryExpiresDateMessage(out string userMessage)
        {
            userMessage = string.Empty;

            int defaultDays = 32767;
            DateTime startingCutOffDate = DateTime.MaxValue;

            if (Main.Instance().GetSettingValue.GetRepurchaseRequired)
            {
                string exSetting = string.Empty;
                if (MasterAndAllSubAccountWebUserIds.Count == 0)
                    exSetting = Main.Instance().GetSettingValue.NonSubscriptionPurchaseHistoryExpires();
                else
                    exSetting = Main.Instance().GetSettingValue.SubscriptionPurchaseHistoryExpires();

                // Spaces are stripped so "3 Months" and "3months" parse alike; "hour" is tested
                // before "day", and anything else is read as months.
                exSetting = exSetting.ToLower().Replace(" ", string.Empty);
                if (exSetting != "never")
                {
                    // hr starts at 1, so day and month settings get one extra hour. A failed
                    // TryParse sets its target to 0, so an unreadable hour count gives hr 0.
                    int hr = 1, days = 0, months = 0;

                    if (exSetting.Contains("hour"))
                    {
                        exSetting = exSetting.Replace("hours", string.Empty).Replace("hour", string.Empty);
                        int.TryParse(exSetting, out hr);
                    }
                    else if (exSetting.Contains("day"))
                    {
                        exSetting = exSetting.Replace("days", string.Empty).Replace("day", string.Empty);
                        int.TryParse(exSetting, out days);
                    }
                    else
                    {
                        exSetting = exSetting.Replace("months", string.Empty).Replace("month", string.Empty);
                        int.TryParse(exSetting, out months);
                    }

                    TimeSpan ts;

                    // Example: "3 Months" gives months 3 and hr 1, so the cutoff is three months
                    // and one hour before now.
                    startingCutOffDate = DateTime.Now.AddMonths(-months).AddDays(-days).AddHours(-hr);

                    // Convert.ToInt32 rounds to the nearest integer, ties to even. For "3 months",
                    // 13 hours is about 0.54 days and rounds to 1, giving 93 + 0 + 1 = 94. For "48
                    // hours", 60 hours is 2.5 days and rounds to 2, giving 2.
                    ts = TimeSpan.FromHours(hr + 12);
                    defaultDays = months * 31 + days + Convert.ToInt32(ts.TotalDays);

                    userMessage = string.Format("Purchase History will not display purchases made prior to {0}.", startingCutOffDate.ToShortDateString());
                }
            }

            return defaultDays;
        }

        /// <summary>
        /// Hides an order once its ModifyDate plus the parsed months, days and hr is in the past.
        /// Example: "30 days" with ModifyDate 40 days ago expires 30 days and 1 hour after that
        /// date, so the order is hidden.
        /// </summary>
        public bool ShowThisOrder(Order order)
        {
            bool bShow = true;
            if (Main.Instance().GetSettingValue.GetRepurchaseRequired)
            {
                string exSetting = string.Empty;
                if (MasterAndAllSubAccountWebUserIds.Count == 0)
                    exSetting = Main.Instance().GetSettingValue.NonSubscriptionPurchaseHistoryExpires();
                else
                    exSetting = Main.Instance().GetSettingValue.SubscriptionPurchaseHistoryExpires();

                exSetting = exSetting.ToLower().Replace(" ", string.Empty);
                if (exSetting != "never")
                {
                    int hr = 1, days = 0, months = 0;


                    if (exSetting.Contains("hour"))
                    {
                        exSetting = exSetting.Replace("hours", string.Empty).Replace("hour", string.Empty);
                        int.TryParse(exSetting, out hr);
                    }
                    else if (exSetting.Contains("day"))
                    {
                        exSetting = exSetting.Replace("days", string.Empty).Replace("day", string.Empty);
                        int.TryParse(exSetting, out days);
                    }
                    else
                    {
                        exSetting = exSetting.Replace("months", string.Empty).Replace("month", string.Empty);
                        int.TryParse(exSetting, out months);
                    }

                    DateTime completionDate = Convert.ToDateTime(order.ModifyDate);
                    DateTime expireDate = completionDate.AddMonths(months).AddDays(days);

                    if (expireDate.AddHours(hr) < DateTime.Now)
                        bShow = false;
                }
            }

            return bShow;
        }

        /// <summary>
        /// Three modes: one order by id, posted orders in a date window, or the user's cart. Every
        /// branch creates the list before calling a service, so an exception caught below yields an
        /// empty or partly filled list, reported as an information message.
        /// </summary>
        public List<Order> LoadOrders(bool completedOrders, int specificOrderToGet = 0, int daysToSearch = 0)
        {
            CallFromAllPublicMethods();

            List<Order> Orders = null;
            try
            {
                // Single-order mode ignores the date range and userId, but still requires the
                // order to be posted and not expired.
                if (specificOrderToGet > 0)
                {
                    Orders = new List<Order>();
                    Order ord = Main.Instance().OrderService.GetWebUserOrderById(specificOrderToGet);
                    if (ord.IsPosted() && ShowThisOrder(ord))
                        Orders.Add(ord);
                }
                else if (completedOrders)
                {
                    DateTime dtNow = DateTime.Now;
                    DateTime fdate = dateFrom;

                    // A positive daysToSearch replaces dateFrom. Example: 94 gives a start of 94
                    // days and 23 hours before now.
                    if (daysToSearch > 0)
                    {
                        dtNow = DateTime.Now;
                        dtNow = dtNow.AddDays(-daysToSearch);
                        fdate = dtNow.AddHours(-23);
                    }

                    // The end of the window always comes from dateTo plus 23 hours, whatever
                    // daysToSearch is.
                    dtNow = dateTo;
                    DateTime tdate = dtNow.AddHours(23);
                    Orders = new List<Order>();
                    var orders = Main.Instance().OrderService.GetWebUserOrders(userId, fdate, tdate);
                    foreach (var order in orders.Where(x => x.IsPosted()))
                    {
                        if (ShowThisOrder(order))
                        { Orders.Add(order); }
                    }
                }
                else
                {
                    Orders = new List<Order>();
                    // Cart mode returns a one-element list with no posting or expiry filter.
                    var cart = Main.Instance().OrderService.GetWebUserCartOrder(userId);

                    Orders.Add(cart);
                }

            }
            catch (Exception ex)
            {
                InformationMessagesAsHtmlDiv(ex.Message);
            }

            return Orders;
        }

        /// <summary>
        /// A null list returns silently; an empty list adds a no-history message. Details are built
        /// only for orders whose WebUserId is in the family loaded by LoadAccountFamilyIds.
        /// </summary>
        public void LoadOrdersDetailForManyOrders(List<Order> orders, bool calledFromCardController)
        {
            if (orders == null)
                return;

            if (orders.Count == 0)
                InformationMessages.Add(string.Format("User {0} has no order history in this date range.", userName));

            foreach (Order ord in orders)
                if (IsUserInMasterSubAccountFamily(Convert.ToInt32(ord.WebUserId)))
                    LoadOrderDetailForOneOrderFull(ord, calledFromCardController);
        }

        /// <summary>
        /// The paper queue is checked only when the order is not pending in the electronic queue.
        /// </summary>
        public bool IsOrderInElectronicOrPaperRequestQueue(Order ord)
        {
            bool b = false;
            if (_UsingDeliveryQueues)
            {
                b = Main.Instance().OrderService.IsOrderPendingCompletion(ord, QueueItemType.ElectronicRequest);
                if (!b)
                    b = Main.Instance().OrderService.IsOrderPendingCompletion(ord, QueueItemType.PaperRequest);
            }
            return b;
        }

        /// <summary>
        /// Adds one row per order document that has a positive SearchDocumentId and whose search
        /// document is returned by SearchService. The cashier date comes from the order's receipt,
        /// formatted yyyy/MM/dd, or stays empty.
        /// </summary>
        private void LoadOrderDetailForOneOrderFull(Order ord, bool calledFromCardController)
        {
            string cashierDate = string.Empty;
            var receipt = Main.Instance().OrderService.GetReceiptForOrder(ord.Id, false);
            if (receipt != null && receipt.CashierDate != null)
                cashierDate = Convert.ToDateTime(receipt.CashierDate).ToString("yyyy/MM/dd");


            // Maps each order-document id to its search-document id; Add throws on a duplicate
            // order-document id.
            Dictionary<long, long> ordDocSrcDocProps = new Dictionary<long, long>();
            foreach (var dtl in ord.Documents)
                if (dtl.SearchDocumentId > 0)
                    ordDocSrcDocProps.Add(dtl.Id, dtl.SearchDocumentId.Value);

            // These early returns also skip the postage adjustment at the end.
            if (ordDocSrcDocProps.Count == 0)
                return;

            List<Document> searchDocs = Main.Instance().SearchService.GetSearchDocumentsForOrderHistory(ordDocSrcDocProps.Values.ToList());
            if (searchDocs == null || searchDocs.Count == 0)
                return;

            foreach (var ordDocId in ordDocSrcDocProps.Keys)
            {
                long srcPropId = ordDocSrcDocProps[ordDocId];
                Document srcDoc = searchDocs.Find(x => x.Id == srcPropId);
                Document dtlLite = ord.Documents.FirstOrDefault(x => x.Id == ordDocId);

                if (srcDoc == null || dtlLite == null)
                    continue;

                DocumentDetails eachDocumentDetailForView = new DocumentDetails();
                eachDocumentDetailForView.CashierDate = cashierDate;
                eachDocumentDetailForView.OrderId = ord.Id.ToString().NullSafeTrim();
                eachDocumentDetailForView.DocumentId = ordDocId.ToString().NullSafeTrim();
                eachDocumentDetailForView.SearchDocumentId = srcPropId.ToString().NullSafeTrim();

                eachDocumentDetailForView.pages = dtlLite.PageCount.GetValueOrDefault();
                eachDocumentDetailForView.doctype = srcDoc.BookType ?? string.Empty;

                eachDocumentDetailForView.description = srcDoc.DocumentType.Description;
                // Without copy info, the row counts as one uncertified copy of all pages.
                if (!string.IsNullOrWhiteSpace(dtlLite.CopyInfo))
                {
                    CopyInfo ci = dtlLite.GetCopyInfo();
                    if (ci != null)
                    {
                        // The page count is set on the copy info before SinglePagesCount and
                        // TotalCopiesPageCount are read.
                        ci.NumberofDocumentPages = dtlLite.PageCount.GetValueOrDefault();

                        if (!string.IsNullOrWhiteSpace(ci.PageRange))
                        {
                            eachDocumentDetailForView.PageSelection = ci.PageRange;
                            eachDocumentDetailForView.PageSelectionCount = ci.SinglePagesCount();
                        }
                        else
                        {
                            eachDocumentDetailForView.PageSelection = "ALL";
                            eachDocumentDetailForView.PageSelectionCount = eachDocumentDetailForView.pages;
                        }

                        if (ci.CertifyCopies)
                            eachDocumentDetailForView.CertifiedCopies = ci.CertifiedCopies;
                        else
                            eachDocumentDetailForView.CertifiedCopies = 0;

                        // Zero copies still shows one uncertified copy. Example: 5 copies with
                        // certification and 2 certified gives 3 uncertified; without certification
                        // all 5 count as uncertified.
                        if (ci.NumberofCopies == 0)
                            eachDocumentDetailForView.UncertifiedCopies = 1 ;
                        else
                        {
                            if (ci.CertifyCopies)
                                eachDocumentDetailForView.UncertifiedCopies = ci.NumberofCopies - ci.CertifiedCopies;
                            else
                                eachDocumentDetailForView.UncertifiedCopies = ci.NumberofCopies;
                        }

                        eachDocumentDetailForView.TotalCopiesPageCount = ci.TotalCopiesPageCount;
                    }
                }
                else
                {
                    eachDocumentDetailForView.PageSelection = "ALL";
                    eachDocumentDetailForView.PageSelectionCount = eachDocumentDetailForView.pages;
                    eachDocumentDetailForView.UncertifiedCopies = 1;
                    eachDocumentDetailForView.TotalCopiesPageCount = eachDocumentDetailForView.pages;
                }


                // Must follow the assignment of description, which GetFeesPerDoc reads to choose
                // the plat postage fee.
                GetFeesPerDoc(eachDocumentDetailForView, dtlLite, calledFromCardController, searchDocs);

                eachDocumentDetailForView.ClerkFileNumber = srcDoc.ClerkFileNumber ?? string.Empty;
                eachDocumentDetailForView.Book = srcDoc.BookNumber ?? string.Empty;
                eachDocumentDetailForView.Page = srcDoc.PageNumber ?? string.Empty;

                // The result depends only on the order, so every row of that order gets the same
                // value, with one service round trip per document.
                eachDocumentDetailForView.InQueueWaitingToBeCertified = IsOrderInElectronicOrPaperRequestQueue(ord);

                OrderDetailsLine.Add(eachDocumentDetailForView);
            }


            // With the web postage control, the postage shown for the order goes on
            // OrderDetailsLine[0]. Because the list accumulates across orders, that row may belong
            // to an earlier order; then this order's documents do not contain it and nothing
            // changes.
            Fee postageFee = FeeCalculation.GetFeeByProgramControl("webpostagefee");
            if (postageFee?.Id > 0 && OrderDetailsLine?.Count > 0)
            {
                DocumentDetails firstItem = OrderDetailsLine[0];
                Document dtl = ord.Documents.FirstOrDefault(x => x.Id == Convert.ToInt64(firstItem.DocumentId));
                if (dtl != null)
                     firstItem.USPSFee = (dtl.FeeAmountByProgramControlString("webpostagefee")).ToString("C").NullSafeTrim();
            }
        }

        /// <summary>
        /// Outside the card controller, or without delivery queues, the document fee is just
        /// TotalFees and the other two are zero. Otherwise each fee is found as the change in
        /// TotalFees when it is added to the document for a moment.
        /// </summary>
        public void GetFeesPerDoc(DocumentDetails eachDocumentDetailForView, Document dtlLite, bool calledFromCardController, List<Document> searchDocs)
        {
            decimal documentFee = 0.00m,
                  uspsFee = 0.00m,
                  certifiedFee = 0.00m;

            if (calledFromCardController && Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
            {
                Main.InitFeeCalculationClass(false);

                // Removing these first gives a baseline without certification or postage, against
                // which the deltas below are measured.
                CartCheckOutModel.RemoveDocumentFee(dtlLite, "Certify");
                CartCheckOutModel.RemoveDocumentFee(dtlLite, "POSTAGE FEE");

                documentFee = dtlLite.TotalFees(); //we exclude the postage fee amount below .... if control is specified

                CopyInfo ci = dtlLite.GetCopyInfo();
                // The certify fee is priced when copies-per-document is off (as one certification)
                // or when the copy info asks for certification. Example: baseline 10.00, Certify
                // added for 3 copies makes 16.00, so certifiedFee is 6.00.
                if (!Main.Instance().GetSettingValue.WebCartCopiesPerDocument || ( ci?.CertifyCopies ?? false ) )
                {
                    int numberOfCertCopies = Main.Instance().GetSettingValue.WebCartCopiesPerDocument ? ci.CertifiedCopies : 1;

                    CartCheckOutModel.AddDocumentFee(dtlLite, "Certify", numberOfCertCopies);
                    certifiedFee = (dtlLite.TotalFees() - documentFee);

                    CartCheckOutModel.RemoveDocumentFee(dtlLite, "Certify");
                }

                // Each per-copy fee that applies to this document is re-added with a quantity of
                // the total copies page count.
                if (Main.Instance().GetSettingValue.WebCartCopiesPerDocument && ci != null)
                {
                    ci.NumberofDocumentPages = dtlLite.PageCount.GetValueOrDefault();
                    int numberOfPages = ci.TotalCopiesPageCount;

                    //NOTE: This has to be adjusted if there is to be a new fee added that is per copy             
                    HashSet<string> feeNames = new HashSet<string>() {
                        Main.Instance().GetSettingValue.WebUser_CopyFee2,
                        Main.Instance().GetSettingValue.WebUserInternalCopyFee2,
                        Main.Instance().GetSettingValue.WebSubscriber_CopyFee2,
                        Main.Instance().GetSettingValue.WebsubscriberInternalCopyFee2,
                        Main.Instance().GetSettingValue.GetWebUserPlattCopyFee(),
                        Main.Instance().GetSettingValue.GetWebSubscriberCopyFee(),
                        Main.Instance().GetSettingValue.GetWebSubscriberInternalCopyFee(),
                        Main.Instance().GetSettingValue.GetWebSubscriberInternalPlattCopyFee(),
                        Main.Instance().GetSettingValue.GetWebUserCopyFee(),
                        Main.Instance().GetSettingValue.GetWebUserInternalCopyFee(),
                        Main.Instance().GetSettingValue.GetWebUserInternalPlattCopyFee()
                    };

                    Document parentDoc = null;
                    if (searchDocs != null)
                        parentDoc = searchDocs.FirstOrDefault(x => x.Id == dtlLite.SearchDocumentId.GetValueOrDefault() && x.Id == dtlLite.SearchDocumentId);

                    System.Collections.Specialized.StringCollection sc = Main.Instance().GetFeesForThisDocument(dtlLite.SearchDocumentId.GetValueOrDefault(), parentDoc);
                    foreach (string feeName in sc)
                    {
                        if (feeNames.Contains(feeName))
                        {
                            CartCheckOutModel.RemoveDocumentFee(dtlLite, feeName);
                            CartCheckOutModel.AddDocumentFee(dtlLite, feeName, numberOfPages);
                        }
                    }
                }

                // The baseline is recomputed because the per-copy fees above may have changed the
                // total.
                documentFee = dtlLite.TotalFees(); //put it here due to recalculation just above for copies per doc

                Fee postageFee = FeeCalculation.GetFeeByProgramControl("webpostagefee");
                // With the web postage control, the order's postage is updated through the service
                // and this document's share is taken out of the document fee.
                if (postageFee?.Id > 0 && dtlLite.Order != null)
                {
                    Main.Instance().OrderService.UpdateWebPostageFee(dtlLite.Order);
                    uspsFee = dtlLite.FeeAmountByProgramControlString("webpostagefee");
                    documentFee = dtlLite.TotalFees() - uspsFee; 
                }
                else
                {
                    string gFeeName = "POSTAGE FEE";
                    string desc = eachDocumentDetailForView.description.NullSafeTrimToLower();
                    // The plat postage fee is used only if the description starts with "plat" or
                    // contains " plat " and that fee exists.
                    if (((desc.StartsWith("plat") || desc.Contains(" plat ")) && CartCheckOutModel.GetFee("POSTAGE FEE PLAT") != null))
                        gFeeName = "POSTAGE FEE PLAT";

                    // The quantity is the page count, or 0 when PageCount is null. Both postage
                    // names are removed afterwards, so only the delta remains.
                    CartCheckOutModel.AddDocumentFee(dtlLite, gFeeName, Convert.ToInt32(dtlLite.PageCount));
                    uspsFee = (dtlLite.TotalFees() - documentFee);

                    CartCheckOutModel.RemoveDocumentFee(dtlLite, "POSTAGE FEE");
                    CartCheckOutModel.RemoveDocumentFee(dtlLite, "POSTAGE FEE PLAT");
                }
            }
            else
            {
                documentFee = dtlLite.TotalFees();
            }

            // Formatted as currency in the current culture. Example: 10.00 + 1.50 + 6.00 gives a
            // total of 17.50, shown as "$17.50" under en-US.
            eachDocumentDetailForView.documentfee = documentFee.ToString("C").NullSafeTrim();
            eachDocumentDetailForView.USPSFee = uspsFee.ToString("C").NullSafeTrim();
            eachDocumentDetailForView.certifiedFee = certifiedFee.ToString("C").NullSafeTrim();

            decimal documentTotalCost = documentFee + uspsFee + certifiedFee;

            eachDocumentDetailForView.documentTotalCost = documentTotalCost.ToString("C").NullSafeTrim();
        }
    }

}
