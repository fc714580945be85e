using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Imaging;
using Landmark.ServiceAgents;
using LandmarkWeb.Helpers;
using Xunit;
using Crypto = Landmark.Infrastructure.CrossCutting.Utility.Crypto.Crypto;

namespace LandmarkWeb.Tests
{
    /// <summary>Jobs D1 to D7: a document's panel, page images, print and download, files by number, redaction, reports.</summary>
    [Collection("Site")]
    public class DocumentTests
    {
        private readonly SiteFixture site;

        public DocumentTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>A new visitor who accepted the disclaimer and searched for DOE JANE (documents 1, 2 and 3).</summary>
        private HttpClient Searched()
        {
            HttpClient c = site.NewClient();
            Get(c, "Search/SetDisclaimer");
            Get(c, "Search/Index");
            Post(c, "Search/NameSearch", "name=DOE JANE&type=0&searchLikeType=0&bookType=0&doctype=&beginDate=01/01/1980&endDate=12/31/2030");
            Post(c, "Search/GetSearchResults", "draw=1&start=0&length=25");
            return c;
        }

        private static string Get(HttpClient c, string url) => c.GetStringAsync(url).Result;

        private static byte[] Bytes(HttpClient c, string url) => c.GetByteArrayAsync(url).Result;

        private static string Post(HttpClient c, string url, string form) =>
            c.PostAsync(url, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

        private static int PdfPages(byte[] pdf)
        {
            string text = System.Text.Encoding.ASCII.GetString(pdf);
            Assert.StartsWith("%PDF", text);
            return Regex.Matches(text, @"/Type\s*/Page\b").Count;
        }

        private static string Link(string html, string action) =>
            Regex.Match(html, "href=\"/Document/" + action + "([^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");

        [Fact]
        public void D1_Panel_ShowsPartiesLegalAndNumbers_AndNextStopsAtTheLastResult()
        {
            HttpClient c = Searched();
            string html = Get(c, "Document/Index?id=2&row=1");
            foreach (string part in new[] { "2021000102", "DOE JANE", "FIRST BANK", "LOT 5 BLOCK A OAK HILLS", "1001/25", "5 page(s)" })
                Assert.Contains(part, html);
            Assert.DoesNotContain("prevDocument", html);
            int visited = 1;
            string next;
            while ((next = Regex.Match(html, "href=\"([^\"]*)\" id=\"nextDocument\"").Groups[1].Value).Length > 0 && visited < 10)
            {
                html = Get(c, next.Substring(1));
                visited++;
                Assert.Contains("prevDocument", html);
            }
            Assert.Equal(3, visited);
        }

        [Theory]
        [InlineData(0, 1700, 2200)]
        [InlineData(90, 2200, 1700)]
        public void D2_PageImage_IsAPngOfThePage_TurnedByRotate(int rotate, int width, int height)
        {
            HttpClient c = Searched();
            using (var image = new Bitmap(new MemoryStream(Bytes(c, "Document/GetDocumentImage?documentId=2&pageNum=3&rotate=" + rotate))))
            {
                Assert.Equal(width, image.Width);
                Assert.Equal(height, image.Height);
            }
        }

        [Fact]
        public void D3_Download_HasOnePdfPagePerImage_AndPrintBeforePurchaseWarns()
        {
            HttpClient c = Searched();
            string html = Get(c, "Document/Index?id=2&row=1");
            Assert.Equal(5, PdfPages(Bytes(c, "Document/GetDocumentForDownLoad" + Link(html, "GetDocumentForDownLoad"))));
            string print = Get(c, "Document/GetDocumentForPrintPNG" + Link(html, "GetDocumentForPrintPNG"));
            Assert.Single(Regex.Matches(print, "data:image/png;base64"));
        }

        [Fact]
        public void D4_FilesByNumber()
        {
            HttpClient c = site.NewClient();
            Assert.Equal(5, PdfPages(Bytes(c, "Document/GetDocumentByCFN?cfn=2021000102")));
            Assert.Equal(2, PdfPages(Bytes(c, "Document/GetDocumentByBookPage?booktype=OR&booknumber=1001&pagenumber=10")));
            Assert.Equal(1, PdfPages(Bytes(c, "Document/GetDocumentByBookPage?booktype=OR&booknumber=9&pagenumber=9")));
            Assert.Empty(Bytes(c, "Document/GetDocumentByCFN?cfn=1999999999"));
            byte[] tif = Bytes(c, "Document/GetTifDocumentByCFN?cfn=2021000101");
            Assert.Equal(2, System.Drawing.Image.FromStream(new MemoryStream(tif)).GetFrameCount(System.Drawing.Imaging.FrameDimension.Page));
        }

        [Theory]
        [InlineData("pat@example.com", "please hide my SSN", true, "")]
        [InlineData("", "please hide my SSN", true, "Error: Email cannot be blank.")]
        [InlineData("pat@example.com", "", true, "Error: Notes cannot be blank.")]
        [InlineData("not-an-email", "please hide my SSN", true, "Error: Email is not valid.")]
        [InlineData("pat@example.com", "please hide my SSN", false, "Error: Missing Required File: Request for Redaction of Exempt Personal Information Form")]
        public void D6_RedactionRequest(string email, string notes, bool withFile, string answer)
        {
            HttpClient c = Searched();
            Get(c, "Document/Index?id=1&row=1");
            var form = new MultipartFormDataContent { { new StringContent("Pat Public"), "Name" }, { new StringContent(email), "Email" }, { new StringContent(notes), "Notes" } };
            if (withFile)
                form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "File", "form.pdf");
            Assert.Equal(answer, c.PostAsync("Document/RequestRedaction", form).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void D7_WebReport_ReturnsItsRowsAsPdf()
        {
            byte[] pdf = Bytes(site.NewClient(), "Document/RunReport?queryId=101&parameters=" + Uri.EscapeDataString("[\"1,2\"]"));
            Assert.True(PdfPages(pdf) >= 1);
            Assert.Equal("No access to query", Get(site.NewClient(), "Document/RunReport?queryId=999&parameters="));
        }

        [Fact]
        public void Watermark_ShownUnlessBoughtOrWatermarkFreeOrPrintMediaUser()
        {
            ILandmarkPresentationServices server = ProxyLocator.Service();
            Assert.True(server.ShouldShowWatermarkOnImage(1, 1, 0));
            Assert.True(server.ShouldShowWatermarkOnImage(1, 1, 1));
            Assert.False(server.ShouldShowWatermarkOnImage(1, 2, 0));
            server.SaveOrder(new Order { WebUserId = 1, CreateDate = DateTime.Now, Status = Order.PostedStatus, Documents = { new Document { SearchDocumentId = 4 } } });
            Assert.False(server.ShouldShowWatermarkOnImage(4, 1, 1));
            Assert.True(server.ShouldShowWatermarkOnImage(4, 1, 0));
        }

        [Theory]
        [InlineData("", 3, "1,2,3")]
        [InlineData("2-3", 3, "2,3")]
        [InlineData("1,3", 4, "1,3")]
        public void CopyInfo_PageRange_GivesThePagesToMake(string range, int pages, string expected)
        {
            var copy = new CopyInfo { PageRange = range, NumberofDocumentPages = pages };
            Assert.False(copy.PageRangeInValid());
            Assert.Equal(expected, string.Join(",", copy.SinglePagesInPageRange()));
            Assert.True(new CopyInfo { PageRange = "2-9", NumberofDocumentPages = 3 }.PageRangeInValid());
        }

        [Fact]
        public void CryptoValueProvider_ReadsTheEncryptedLinkBack_AndRefusesAChangedOne()
        {
            string token = Crypto.Encrypt(new Dictionary<string, string> { { "documentId", "7" } });
            var provider = new CryptoValueProvider(new System.Collections.Specialized.NameValueCollection { { "request", token }, { "page", "-1" } });
            Assert.True(provider.ContainsPrefix("documentId"));
            Assert.Equal("7", provider.GetValue("documentId").AttemptedValue);
            Assert.Equal("-1", provider.GetValue("page").AttemptedValue);
            var changed = new CryptoValueProvider(new System.Collections.Specialized.NameValueCollection { { "request", "x" + token.Substring(1) } });
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => changed.ContainsPrefix("documentId"));
        }

        [Fact]
        public void RedactionRequest_IsStoredAndReadsBack()
        {
            ProxyLocator.Service().SaveRedactionRequest(new Document { Id = 3, BookType = "OR" }, "Pat", "pat@example.com", "hide", new List<RedactionRequestDocumentItem> { new RedactionRequestDocumentItem { FileName = "f.pdf", File = new byte[] { 9 } } });
            RedactionRequest stored = ProxyLocator<RedactionRequest>.Service().GetAllEntities().Last();
            Assert.Equal(3, stored.DocumentId);
            Assert.Equal("f.pdf", stored.Files.Single().FileName);
        }
    }
}
