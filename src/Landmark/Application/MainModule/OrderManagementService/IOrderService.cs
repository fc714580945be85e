/*
 * Declares the order service contract: orders and web user carts, receipts and card payments,
 * document and page images, and redaction, service and FTP subscription requests. Listings by
 * period take a fromDate and toDate pair of DateTime values. Amounts and fees are decimal, and
 * images come back as raw byte arrays shaped by image type, request location, the user and web
 * user ids, and often a watermark. Service requests and FTP subscriptions are read back as Queue
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Imaging;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using Landmark.Services.SmartSearch;

namespace Landmark.Application.MainModule.OrderManagementService
{
    public interface IOrderService
    {
        #region Orders

        /// <summary>
        /// Optional defaults come from the declaration a call is compiled against, so a call
        /// through this interface gets bIsOnFile false and a_IncludeSuspenses true whatever the
        /// implementation declares.
        /// </summary>
        Order GetOrder(long orderId, bool bIsOnFile = false, bool a_IncludeSuspenses = true);

        Order SaveOrder(Order order);

        Order GetWebUserCartOrder(long webUserId);

        Order GetWebUserOrderById(long orderId);

        List<Order> GetWebUserOrders(long webUserId, DateTime fromDate, DateTime toDate);

        Order GetWebUserMonthlyOrder(long webUserId, int months);

        Order GetWebSubUserMonthlyOrder(long webUserId, int months);

        Order GetWebUserEscrowDepositOrder(long webUserId, decimal amount);

        Order GetOrderById_EscrowEmailUSPS(long orderId);

        Order GetOrderById_OneTimeDownload(long orderId);

        Order GetOrderById_ReceiptIndex(long orderId);

        Order GetOrderForWebImagesById(long orderId);

        List<Order> GetAgentErecordOrders(long agentId, DateTime fromDate, DateTime toDate);

        List<long> GetWebAccountUsersIds(long parentWebUserId);

        List<long> GetPurchasedDocumentSearchIdForAccount(long webUserId, DateTime fromDate, DateTime toDate, long searchDocumentId);

        Order UpdateWebPostageFee(Order order);

        bool IsOrderPendingCompletion(Order order, QueueItemType queueItemType);

        void PutOrderInQIfNeeded(Order order, QueueItemType queueItemType);

        void PerformPurgeForOrderById(long orderId);

        #endregion

        #region Receipts and payments

        /// <summary>
        /// Passing an Order picks this overload, and passing a long id picks the one below, where
        /// getExtras defaults to false.
        /// </summary>
        Receipt GetReceiptForOrder(Order order);

        Receipt GetReceiptForOrder(long orderId, bool getExtras = false);

        ReceiptPostParams SaveOrderReceipt(ReceiptPostParams entity);

        /// <summary>
        /// Takes and returns ReceiptPostParams like SaveOrderReceipt, so the result of one call can
        /// be handed to the other.
        /// </summary>
        ReceiptPostParams ProcessCreditCardStage(ReceiptPostParams entity);

        bool VendorSupportsTokensForPayments();

        /// <summary>
        /// Returns void and has no out parameters, so any token it obtains can only come back
        /// through the payment, receipt or order objects passed in.
        /// </summary>
        void GetTokenFromProvider(ReceiptPayment payment, Receipt receipt, Order order);

        decimal GetCreditCardFeeFromVendorAPI(string cardNumber, decimal amount);

        string GetCreditCardPaymentURL(string returnPath, string cancelPath, decimal amount, string email, long orderId);

        #endregion

        #region Documents and images

        Document GetDocumentById(long documentId);

        DocumentGA GetDocumentGAById(long documentId);

        bool ImageExist(long documentId);

        bool ShouldShowWatermarkOnImage(long documentId, long userId, long webUserId);

        byte[] GetDocumentAsPDF(Document document, int imageType, ImageRequestLocation location, long userId, long webUserId, string watermark, List<int> pageNumbers = null);

        byte[] GetDocumentAsTif(Document document, int imageType, ImageRequestLocation location, long userId, long webUserId, string watermark);

        byte[] GetPageAsPDF(Document document, int page, int imageType, ImageRequestLocation location, long userId, long webUserId);

        /// <summary>
        /// Unlike GetPagesAsPNG, this takes a single page number and leaves printImage and
        /// pageNumbers optional; the bulk call below has no page parameter and requires both.
        /// </summary>
        byte[] GetPageAsPNG(Document document, int page, int imageType, ImageRequestLocation location, long userId, long webUserId, int dpi, string productName, string customerName, bool forDisplay, string watermark, PrintImage printImage = null, List<int> pageNumbers = null);

        List<byte[]> GetPagesAsPNG(Document document, int imageType, ImageRequestLocation location, long userId, long webUserId, int dpi, string productName, string customerName, bool forDisplay, string watermark, PrintImage printImage, List<int> pageNumbers);

        TorrenSearchResult GetFullTorren(int torrenId);

        DataTable GetColumnInfo(string tableNames);

        #endregion

        #region Requests and subscriptions

        void SaveRedactionRequest(Document document, string name, string email, string notes, List<RedactionRequestDocumentItem> items);

        void SaveServiceRequest(long agentId, string name, string email, List<byte[]> files, List<string> extensions);

        List<Queue> GetServiceRequests(long agentId, DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Takes an int order id while GetOrder takes a long, so callers holding a long id must
        /// narrow it first.
        /// </summary>
        List<Queue> GetServiceRequestByOrderId(long agentId, int orderId);

        void SaveFTPSubscription(long agentId, string name, string email, string subscriptionType, string dataImages, byte[] fileData, string extension);

        List<Queue> GetFTPSubscriptions(long agentId, DateTime fromDate, DateTime toDate);

        Queue GetFTPSubscriptionByOrderId(long agentId, int orderId);

        List<DocumentLegalLookup> GetLegalLookups(DocumentLegalSearchFilter filter);

        #endregion
    }
}
