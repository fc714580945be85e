/*
 * Serves the one-time download page for an order placed through the anonymous shopping cart, and
 * returns that order's documents as PDF files. OneTimeViewDownloadIndex reads the order id from
 * TempData, checks that the order and its receipt exist, then calls LoadViewBag to build the
 * page's messages and the list of documents that can be downloaded. LoadViewBag keeps the order id
 * in session. DownloadOneDocument and GoToOrderHistory read it back from there, and
 * DownloadOneDocument puts it into TempData again for the index action.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Mvc;
using System.IO;
using System.Linq;


namespace LandmarkWeb.Controllers
{
    public class OneTimeViewDownloadController : _FenrizaBaseController
    {
        private void LoadViewBag(int iOrderId, StringCollection WarningMessages)
        {
            ViewBag.OrderId = iOrderId;

            // The order id is stored in session because DownloadOneDocument and GoToOrderHistory
            // read it from there, not from the request.
            Session["OneTimeViewDownloadOrderId"] = iOrderId;

            string sMessage = string.Empty;
            // The certified and uncertified flags come from session values that are set outside
            // this controller, so the page depends on them being set before it is shown.
            bool bPurchaseMustBeCertified = OrderRequiresCertifiedFee(Session[cPurchaseMustBeCertified]);
            bool bPurchaseContainsUnCertifiedDocs = GetSessionBool(Session[cPurchaseContainsUnCertifiedDocs]);
            ViewData[cPurchaseMustBeCertified] = bPurchaseMustBeCertified;
            ViewBag.bPurchaseContainsUnCertifiedDocs = bPurchaseContainsUnCertifiedDocs;
            // Gives the same result as bHasUnCertifiedPart below. It is the string "true" unless
            // the order is certified only.
            ViewBag.CanDownloadDocs = !bPurchaseMustBeCertified || bPurchaseContainsUnCertifiedDocs ? "true" : "false";

            bool bUserDeliversOuts = OrderRequiresPostageFee(Session[cSendDocumentMethodEmailOrUSPS]);

            // The certified message is chosen by delivery method. The uncertified message is then
            // appended. For an order that is not certified, sMessage is still empty here, so only
            // the uncertified text is shown.
            if (bPurchaseMustBeCertified && bUserDeliversOuts)
            {
                sMessage = Main.Instance().GetSettingValue.GetDeliveryQueueCertifiedUSPSMessage;
            }
            else if (bPurchaseMustBeCertified && !bUserDeliversOuts)
            {
                sMessage = Main.Instance().GetSettingValue.GetDeliveryQueueCertifiedEmailMessage;
            }

            bool bHasUnCertifiedPart = bPurchaseContainsUnCertifiedDocs || !bPurchaseMustBeCertified;
            if (bHasUnCertifiedPart && bUserDeliversOuts)
            {
                sMessage += Main.Instance().GetSettingValue.GetDeliveryQueueUnCertifiedUSPSMessage;
            }
            else if (bHasUnCertifiedPart && !bUserDeliversOuts)
            {
                sMessage += Main.Instance().GetSettingValue.GetDeliveryQueueUnCertifiedEmailMessage;
            }

            // For example, a setting text "Order [order] is ready" with iOrderId 42 becomes "Order
            // 42 is ready".
            ViewBag.UserInfoMessage = sMessage.Replace("[order]", iOrderId.ToString());

            List<long?> iSearchDocIdCount = new List<long?>();
            Landmark.Domain.MainModule.Entities.Order oOrder;

            oOrder = Main.Instance().OrderService.GetOrderById_OneTimeDownload((long)iOrderId);
            if (oOrder != null)
            {
                foreach (var document in oOrder.Documents)
                {
                    // Only documents with a positive SearchDocumentId are counted. Among those, a
                    // document is kept when it has no copy info at all or has uncertified copies.
                    if (document.SearchDocumentId != null && document.SearchDocumentId > 0)
                    {
                        Landmark.Domain.MainModule.Entities.CopyInfo oCopyInfo = document.GetCopyInfo();
                        if (oCopyInfo == null || oCopyInfo.HasUnCertifiedCopies)
                            iSearchDocIdCount.Add(document.SearchDocumentId);
                    }
                }
            }

            ViewBag.SearchDocumentIds = iSearchDocIdCount;
            // One id gives "Download Document". Three ids give "Download 3 Documents", and none
            // gives "Download 0 Documents".
            ViewBag.DownloadButtonFace = iSearchDocIdCount.Count == 1 ? "Download Document" : string.Format("Download {0} Documents", iSearchDocIdCount.Count);
            // An empty list is reported as an error only for orders that are not certified only,
            // because certified-only orders have nothing to download.
            if (iSearchDocIdCount.Count < 1 && !bPurchaseMustBeCertified)
            {
                WarningMessages.Add(string.Format("Error: Document not found for OrderId={0}.", iOrderId));
            }

            ViewBag.WarningMessages = WarningMessages;
        }

        private bool TestData(ref string orderId, StringCollection WarningMessages)
        {
            // Always false, so ViewBag.Testing is false and orderId and WarningMessages are left
            // unchanged.
            bool ReturnValue = false;

            ViewBag.Testing = ReturnValue;
            return ReturnValue;
        }

        [HttpGet()]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult OneTimeViewDownloadIndex()
        {
            StringCollection WarningMessages = new StringCollection();
            string orderId = string.Empty;

            // The application flag only has to be non-null. Its value is not checked.
            if (!CheckForValidActiveWebUser() || (HttpContext.Application["AllowAnonymousShoppingCart"] == null))
                return GoLogon();

            if (TempData["OneTimeViewDownload_orderId"] != null)
            {
                orderId = TempData["OneTimeViewDownload_orderId"].ToString();
            }

            int siteOrderId = 0;

            // TryParse leaves siteOrderId at 0 when no id is present or the id is not numeric, so
            // the lookup then runs for order 0.
            if (orderId != null)
            {
                int.TryParse(orderId, out siteOrderId);
            }

            Landmark.Domain.MainModule.Entities.Order order = Main.Instance().OrderService.GetOrderById_OneTimeDownload(siteOrderId);
            if (order == null)
            {
                WarningMessages.Add(string.Format("Error:  Order {0} was not found.", siteOrderId));
            }

            Landmark.Domain.MainModule.Entities.Receipt receipt = null;
            // The receipt is looked up only when the order was found. The only warning that can
            // exist at this point is a missing order, so order is not null here.
            if (WarningMessages.Count == 0)
            {
                receipt = Main.Instance().OrderService.GetReceiptForOrder(order.Id, false);

                if (receipt == null)
                {
                    WarningMessages.Add(string.Format("Error:  No receipt was found for order {0}.", siteOrderId));
                }
            }

            Initialize(".blue");

            LoadViewBag(siteOrderId, WarningMessages);

            return View();
        }

        //Anonymous User -- no login required
        public ActionResult DownloadOneDocument(string strSearchDocId)
        {
            string downloadFileName = string.Empty;
            Stream fileStream = null;

            // If the session has no order id, TryParse receives null and iOrderId stays 0.
            int.TryParse(Session["OneTimeViewDownloadOrderId"]?.ToString(), out int iOrderId);

            // The index action reads the order id from this TempData entry.
            TempData["OneTimeViewDownload_orderId"] = iOrderId;

            long SearchDocId = 0;
            long.TryParse(strSearchDocId, out SearchDocId);

            string sUserName = "";
            sUserName = (Session["userName"] == null) ? "AnonymousUser" : Session["userName"].ToString();
            sUserName = sUserName.Replace(".com", "").Replace(".COM", "");
            sUserName = sUserName.Replace(".", "").Replace("@", "_");
            string sCountyName = Main.Instance().GetSettingValue.GetPreference("CountyName").Replace(" ", "_").Replace(".", "_");
            string sClerkFileLabel = Main.Instance().GetSettingValue.GetInstrumentNumberLabel();
            if (string.IsNullOrWhiteSpace(sClerkFileLabel))
            {
                sClerkFileLabel = "Clerk File Number";
            }

            Landmark.Domain.MainModule.Entities.Order orderInfo = Main.Instance().OrderService.GetOrderById_OneTimeDownload(iOrderId);

            if (orderInfo != null)
            foreach (Landmark.Domain.MainModule.Entities.Document document in orderInfo.Documents.Where(m => m.SearchDocumentId == SearchDocId))
            {
                Landmark.Domain.MainModule.Entities.CopyInfo copyInfo = null;

                Landmark.Domain.MainModule.Entities.Document originalDoc = Main.Instance().OrderService.GetDocumentById(document.Id);

                if (originalDoc != null && !string.IsNullOrWhiteSpace(originalDoc.CopyInfo))
                {
                    copyInfo = originalDoc.GetCopyInfo();
                }

                List<int> pageRange = null;
                // A page range is passed only when the copy info exists and its range is valid.
                // Otherwise pageRange stays null.
                if (copyInfo != null && !copyInfo.PageRangeInValid())
                {
                    pageRange = copyInfo.SinglePagesInPageRange();
                }

                // The file name and PDF use the document loaded by SearchDocId, while the copy
                // info comes from the document loaded by document.Id.
                Landmark.Domain.MainModule.Entities.Document doc = Main.Instance().OrderService.GetDocumentById(SearchDocId);
                downloadFileName = string.Format("{0}_{1}_{2}_{3}_{4}.pdf", sCountyName,sUserName, sClerkFileLabel, doc.ClerkFileNumber, System.DateTime.Now.ToShortDateString());

                byte[] pdfBytes = Main.Instance().OrderService.GetDocumentAsPDF(doc, 0, (Landmark.Domain.MainModule.Entities.ImageRequestLocation)Enum.Parse(typeof(Landmark.Domain.MainModule.Entities.ImageRequestLocation), Main.Instance().GetDefaultLocation), GetUserId, (long)Main.Instance().ActiveWebUserId, "NoWatermarkSpecialCase", pageRange);
                // A null result becomes a one-byte array, so a file response is still returned.
                if (pdfBytes == null)
                {
                    pdfBytes = new byte[1];
                }
                fileStream = new System.IO.MemoryStream(pdfBytes);
            }

            // No order, or no document with the requested id, produces a one-byte file named
            // NotFound.pdf.
            if (fileStream == null)
            {
                downloadFileName = "NotFound.pdf";
                fileStream = new MemoryStream(new byte[1]);
            }

            return File(fileStream, "application/pdf", downloadFileName);
        }

        //Anonymous User -- no login required
        public ActionResult GoToOrderHistory()
        {
            if (!CheckForValidActiveWebUser() || (HttpContext.Application["AllowAnonymousShoppingCart"] == null))
                return GoLogon();

            Int32.TryParse(Session["OneTimeViewDownloadOrderId"]?.ToString(), out int iOrderId);

            // Sends the browser to the order history filtered to this order. The action then
            // returns null because the redirect has already been written to the response.
            Response.Redirect(string.Format("~/OrderHistory/Index/?limitToSpecificOrder={0}", iOrderId));
            return null;
        }

    }
}
