// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// document detail, page images (PNG, PDF, TIFF) with the watermark rule, redaction requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using FENRIZA.Domain.Core.Entities;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Imaging;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// A redaction request as the server keeps it: one per document it names.
    /// </summary>
    public class RedactionRequest : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long DocumentId { get; set; }
        public string BookType { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public DateTime RequestDate { get; set; }
        public List<RedactionRequestDocumentItem> Files { get; set; }
    }

    internal sealed partial class LandmarkPresentationServices
    {
        /// <summary>
        /// The scanned pages of each document (one-page TIFFs, by "document:type"), made at first
        /// use from the document's own data: the image store of the server.
        /// </summary>
        private static readonly ConcurrentDictionary<string, List<byte[]>> PageStore = new ConcurrentDictionary<string, List<byte[]>>();

        /// <summary>
        /// Watermark statuses of the callers under which no watermark is drawn.
        /// </summary>
        private static readonly string[] NoWatermarkStatuses = { "NoWatermarkSpecialCase", "AssessorSpecialAccess" };

        /// <summary>
        /// Gives each stored document without page images one image per page of its page count:
        /// the server's index of the scanned pages, whose images StoredPages makes.
        /// </summary>
        static LandmarkPresentationServices()
        {
            foreach (Document doc in Store.Find<Document>(x => x.DocumentImages.Count == 0 && x.PageCount.GetValueOrDefault() > 0))
            {
                for (int i = 1; i <= doc.PageCount.Value; i++)
                    doc.DocumentImages.Add(new DocumentImage { Id = doc.Id * 1000 + i, DocumentId = doc.Id, ImageSequence = i });
                Store.Save(doc);
            }
        }

        /// <summary>
        /// The stored document with its document type.
        /// </summary>
        private static Document StoredDocument(long documentId)
        {
            Document doc = Store.GetById<Document>(documentId);
            if (doc != null)
                doc.DocType = Store.GetById<DocumentType>(doc.DocumentTypeId);
            return doc;
        }

        public void LoadDocumentDetailForOrderHistory(SearchResult searchResult)
        {
            searchResult.DocumentInfo = StoredDocument(searchResult.DocumentId);
        }

        public bool ImageExist(long documentId)
        {
            Document doc = Store.GetById<Document>(documentId);
            return doc != null && doc.DocumentImages.Count > 0;
        }

        /// <summary>
        /// Images are watermarked unless the document is watermark free, the user (not the
        /// site's default log-on) holds the right CanPrintMedia, or the web user bought the
        /// document on a posted order.
        /// </summary>
        public bool ShouldShowWatermarkOnImage(long documentId, long userId, long webUserId)
        {
            Document doc = Store.GetById<Document>(documentId);
            if (doc != null && doc.webWatermarkFreeImage)
                return false;
            if (userId > 0 && userId != GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID
                && DoesHavePermission(RightConstants.CanPrintMedia.ToString(), userId))
                return false;
            if (webUserId > 0 && GetPurchasedDocumentSearchIdForAccount(webUserId, DateTime.MinValue, DateTime.MaxValue, documentId).Count > 0)
                return false;
            return true;
        }

        public byte[] GetPageAsPNG(Document document, int page, int imageType, ImageRequestLocation location, long userId, long webUserId, int dpi, string productName, string customerName, bool forDisplay, string watermark, PrintImage printImage = null, List<int> pageNumbers = null)
        {
            if (pageNumbers != null && !pageNumbers.Contains(page))
                return null;
            return GetPagesAsPNG(document, imageType, location, userId, webUserId, dpi, productName, customerName, forDisplay, watermark, printImage, new List<int> { page }).FirstOrDefault();
        }

        public List<byte[]> GetPagesAsPNG(Document document, int imageType, ImageRequestLocation location, long userId, long webUserId, int dpi, string productName, string customerName, bool forDisplay, string watermark, PrintImage printImage, List<int> pageNumbers)
        {
            var result = new List<byte[]>();
            foreach (Bitmap page in PageBitmaps(document, imageType, userId, webUserId, watermark, pageNumbers, dpi))
            {
                using (page)
                {
                    byte[] png = Tiff.ToPng(page);
                    if (printImage != null && printImage.Rotate != 0)
                        png = ImageProcessing.RotatePNG(png, printImage.Rotate);
                    result.Add(png);
                }
            }
            return result;
        }

        public byte[] GetPageAsPDF(Document document, int page, int imageType, ImageRequestLocation location, long userId, long webUserId)
        {
            return ToPdf(PageBitmaps(document, imageType, userId, webUserId, string.Empty, new List<int> { page }, 0));
        }

        public byte[] GetDocumentAsPDF(Document document, int imageType, ImageRequestLocation location, long userId, long webUserId, string watermark, List<int> pageNumbers = null)
        {
            return ToPdf(PageBitmaps(document, imageType, userId, webUserId, watermark, pageNumbers, 0));
        }

        public byte[] GetDocumentAsTif(Document document, int imageType, ImageRequestLocation location, long userId, long webUserId, string watermark)
        {
            List<Bitmap> pages = PageBitmaps(document, imageType, userId, webUserId, watermark, null, 0);
            try
            {
                return pages.Count == 0 ? null : Tiff.WriteTiff(pages.ToArray());
            }
            finally
            {
                pages.ForEach(x => x.Dispose());
            }
        }

        /// <summary>
        /// Keeps the request with its files for the document.
        /// </summary>
        public void SaveRedactionRequest(Document document, string name, string email, string notes, List<RedactionRequestDocumentItem> items)
        {
            Store.Add(new RedactionRequest
            {
                DocumentId = document == null ? 0 : document.Id,
                BookType = document == null ? null : document.BookType,
                Name = name,
                Email = email,
                Notes = notes,
                RequestDate = DateTime.Now,
                Files = items ?? new List<RedactionRequestDocumentItem>()
            });
        }

        /// <summary>
        /// The bounds and neighbours of the current document (the filter's BookTypeCodeCurrent,
        /// BookCurrent, PageCurrent and InstrumentNumberCurrent) among the documents a web search
        /// sees, in the twelve rows that document navigation reads by position: 0-1 the first and
        /// last book of the book type, 2-3 the first and last page of the current book, 4-5 the
        /// lowest and highest clerk file number, 6-7 the previous and next book, 8-9 the documents
        /// before and after by book and page, 10-11 the documents before and after by clerk file
        /// number. Where there is none (at an end) the row is empty, with document id 0.
        /// </summary>
        private List<SearchResult> CommonValues(SearchFilter filter)
        {
            List<Document> docs = SearchDocuments(filter);
            Func<Document, long> pageKey = d => Number(d.BookNumber, 0) * 1000000L + Number(d.PageNumber, 0);
            long current = Number(filter.BookCurrent, 0) * 1000000L + Number(filter.PageCurrent, 0);
            List<Document> pages = docs.Where(d => SameText(d.BookType, filter.BookTypeCodeCurrent)).OrderBy(pageKey).ThenBy(d => d.Id).ToList();
            List<Document> book = pages.Where(d => SameText(d.BookNumber, filter.BookCurrent)).ToList();
            Func<Document, string> cfnKey = d => (d.ClerkFileNumber ?? string.Empty).Trim().PadLeft(30, '0');
            string cfn = (filter.InstrumentNumberCurrent ?? string.Empty).Trim().PadLeft(30, '0');
            List<Document> cfns = docs.Where(d => !string.IsNullOrWhiteSpace(d.ClerkFileNumber)).OrderBy(cfnKey, StringComparer.Ordinal).ToList();
            int bookNumber = Number(filter.BookCurrent, 0);
            return new[]
            {
                pages.FirstOrDefault(), pages.LastOrDefault(), book.FirstOrDefault(), book.LastOrDefault(), cfns.FirstOrDefault(), cfns.LastOrDefault(),
                pages.LastOrDefault(d => Number(d.BookNumber, 0) < bookNumber), pages.FirstOrDefault(d => Number(d.BookNumber, 0) > bookNumber),
                pages.LastOrDefault(d => pageKey(d) < current), pages.FirstOrDefault(d => pageKey(d) > current),
                cfns.LastOrDefault(d => string.CompareOrdinal(cfnKey(d), cfn) < 0), cfns.FirstOrDefault(d => string.CompareOrdinal(cfnKey(d), cfn) > 0)
            }.Select(d => d == null ? new SearchResult() : ToResult(d, null, filter)).ToList();
        }

        /// <summary>
        /// The receipt of the stored order as report rows: one for each document of the order with
        /// its fees, one for each payment of its receipt. No rows for an unknown order.
        /// </summary>
        private byte[] ReceiptDataTable(Query query, string orderId)
        {
            long id;
            long.TryParse(orderId, out id);
            Order order = Store.GetById<Order>(id);
            Receipt receipt = GetReceiptForOrder(id);
            var table = new DataTable(query.Description ?? "Receipt");
            table.Columns.Add("orderid", typeof(long));
            table.Columns.Add("Receipt Number", typeof(long));
            table.Columns.Add("Cashier Date", typeof(DateTime));
            table.Columns.Add("Item", typeof(string));
            table.Columns.Add("Amount", typeof(decimal));
            Action<string, decimal> add = (item, amount) => table.Rows.Add(id, (object)receipt?.ReceiptNumber ?? DBNull.Value, (object)receipt?.CashierDate ?? DBNull.Value, item, amount);
            foreach (Document doc in order == null ? new List<Document>() : order.Documents)
            {
                Document recorded = StoredDocument(doc.SearchDocumentId.GetValueOrDefault()) ?? StoredDocument(doc.Id) ?? doc;
                add(string.Format("{0} {1}", recorded.TheDocTypeDescription, recorded.ClerkFileNumber).Trim(), doc.TotalFees());
            }
            foreach (ReceiptPayment payment in receipt == null ? new List<ReceiptPayment>() : receipt.ReceiptPayments)
                add(string.Format("Payment {0} {1}", Store.GetById<PaymentType>(payment.PaymentTypeId)?.Description, payment.Status), payment.PaymentAmount.GetValueOrDefault());
            return System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(table));
        }

        /// <summary>
        /// The pages of the document (all, or those of pageNumbers) as bitmaps, scaled to dpi when
        /// given, watermarked by the rule unless the caller's status says otherwise.
        /// </summary>
        private List<Bitmap> PageBitmaps(Document document, int imageType, long userId, long webUserId, string watermarkStatus, List<int> pageNumbers, int dpi)
        {
            var bitmaps = new List<Bitmap>();
            Document doc = document == null ? null : StoredDocument(document.Id);
            if (doc == null)
                return bitmaps;
            List<byte[]> pages = StoredPages(doc, imageType);
            string text = null;
            if (!NoWatermarkStatuses.Contains(watermarkStatus ?? string.Empty) && ShouldShowWatermarkOnImage(doc.Id, userId, webUserId))
                text = GetSettingByKey("GetWebsiteWatermarkText")?.SettingValue;
            for (int i = 1; i <= pages.Count; i++)
            {
                if (pageNumbers != null && !pageNumbers.Contains(i))
                    continue;
                Bitmap page = Tiff.ReadPages(pages[i - 1])[0];
                if (dpi > 0 && Math.Abs(page.HorizontalResolution - dpi) > 1)
                {
                    var scaled = new Bitmap(page, (int)(page.Width * dpi / page.HorizontalResolution), (int)(page.Height * dpi / page.VerticalResolution));
                    scaled.SetResolution(dpi, dpi);
                    page.Dispose();
                    page = scaled;
                }
                if (!string.IsNullOrWhiteSpace(text))
                    DrawWatermark(page, text);
                bitmaps.Add(page);
            }
            return bitmaps;
        }

        /// <summary>
        /// The scanned pages of the document's images of the type, one TIFF per page, each
        /// showing the document's type, numbers and page.
        /// </summary>
        private static List<byte[]> StoredPages(Document doc, int imageType)
        {
            List<DocumentImage> images = imageType == (int)DocumentImageType.TransferForm ? doc.TransferFormImages : doc.DocumentImages;
            return PageStore.GetOrAdd(doc.Id + ":" + imageType, key => images.OrderBy(x => x.ImageSequence.GetValueOrDefault())
                .Select(x => Tiff.CreateCustomMsgTiff(string.Format("{0}\nClerk File Number {1}\nBook {2} Page {3}\nImage {4} of {5}",
                    doc.TheDocTypeDescription, doc.ClerkFileNumber, doc.BookNumber, doc.PageNumber, x.ImageSequence, images.Count), false))
                .ToList());
        }

        private static void DrawWatermark(Bitmap page, string text)
        {
            using (Graphics g = Graphics.FromImage(page))
            using (var font = new Font(FontFamily.GenericSansSerif, page.Width / 12f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.FromArgb(110, 128, 128, 128)))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TranslateTransform(page.Width / 2f, page.Height / 2f);
                g.RotateTransform(-45);
                g.DrawString(text, font, brush, 0, 0, format);
            }
        }

        private static byte[] ToPdf(List<Bitmap> pages)
        {
            try
            {
                if (pages.Count == 0)
                    return null;
                using (var output = new MemoryStream())
                {
                    TiffPdfWriter.TiffToPdf(Tiff.WriteTiff(pages.ToArray()), output);
                    return output.ToArray();
                }
            }
            finally
            {
                pages.ForEach(x => x.Dispose());
            }
        }
    }
}
