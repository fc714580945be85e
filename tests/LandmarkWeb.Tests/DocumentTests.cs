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
using static LandmarkWeb.Tests.Web;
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

        /// <summary>A new visitor who accepted the disclaimer and searched for DOE JANE (documents 15, 16 and 3).</summary>
        private HttpClient Searched()
        {
            HttpClient c = site.NewClient();
            Get(c, "Search/SetDisclaimer");
            Get(c, "Search/Index");
            // The name search only records the criteria; posting the grid request is what produces
            // the results that D1's previous and next links walk through (three documents for this
            // name).
            Post(c, "Search/NameSearch", "name=DOE JANE&type=0&searchLikeType=0&bookType=0&doctype=&beginDate=01/01/1980&endDate=12/31/2030");
            Post(c, "Search/GetSearchResults", "draw=1&start=0&length=25");
            return c;
        }

        /// <summary>
        /// Blocks on the task so every test runs its requests strictly in order on one client and
        /// its session.
        /// </summary>
        private static string Get(HttpClient c, string url) => c.GetStringAsync(url).Result;

        private static byte[] Bytes(HttpClient c, string url) => c.GetByteArrayAsync(url).Result;

        private static string Post(HttpClient c, string url, string form) =>
            c.PostAsync(url, Encoded(form)).Result.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Counts page objects in the raw PDF. The \b stops "/Type /Pages" (the page tree) from
        /// counting as a page. ASCII decoding is enough because the markers are ASCII.
        /// </summary>
        private static int PdfPages(byte[] pdf)
        {
            string text = System.Text.Encoding.ASCII.GetString(pdf);
            Assert.StartsWith("%PDF", text);
            return Regex.Matches(text, @"/Type\s*/Page\b").Count;
        }

        /// <summary>
        /// Returns the query string after the action, with "&amp;amp;" turned back into "&amp;", or
        /// an empty string when there is no such link.
        /// </summary>
        private static string Link(string html, string action) =>
            Regex.Match(html, "href=\"/Document/" + action + "([^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");

        [Fact]
        public void D1_Panel_ShowsPartiesLegalAndNumbers_AndNextStopsAtTheLastResult()
        {
            HttpClient c = Searched();
            string html = Get(c, "Document?id=16&row=1");
            foreach (string part in new[] { "2021000102", "DOE JANE", "FIRST BANK", "LOT 5 BLOCK A OAK HILLS", "1001/25", "5 page(s)" })
                Assert.Contains(part, html);
            // Document 16 opened as row 1 is the first result, so there is no previous link.
            Assert.DoesNotContain("prevDocument", html);
            int visited = 1;
            string next;
            // The cap of 10 ends the loop even if the next link never disappears. Visited counts
            // the first page, so 3 means two steps to the last result.
            while ((next = Regex.Match(html, "href=\"([^\"]*)\" id=\"nextDocument\"").Groups[1].Value).Length > 0 && visited < 10)
            {
                // Dropping the leading slash makes the path resolve relative to the client's base
                // address instead of replacing its path.
                html = Get(c, next.Substring(1));
                visited++;
                Assert.Contains("prevDocument", html);
            }
            Assert.Equal(3, visited);
        }

        [Theory]
        [InlineData(0, 1700, 2200)]
        [InlineData(90, 2200, 1700)]
        public void D2_PageImage_OfThePanelsCarousel_IsAPngOfThePage_TurnedByRotate(int rotate, int width, int height)
        {
            HttpClient c = Searched();
            Assert.Contains("href=\"/Document/DocumentImageCarouselImage?pageNum=3\"", Get(c, "Document/Index?id=16&row=1"));
            string src = Regex.Match(Get(c, "Document/DocumentImageCarouselImage?pageNum=3"), "src=\"/(Document/GetDocumentImage[^\"]*pageNum=3[^\"]*)\"").Groups[1].Value;
            using (var image = new Bitmap(new MemoryStream(Bytes(c, src.Replace("&amp;", "&") + "&rotate=" + rotate))))
            {
                Assert.Equal(width, image.Width);
                Assert.Equal(height, image.Height);
            }
        }

        [Fact]
        public void D3_Download_HasOnePdfPagePerImage_AndPrintBeforePurchaseWarns()
        {
            HttpClient c = Searched();
            string html = Get(c, "Document/Index?id=16&row=1");
            // Five PDF pages, matching the "5 page(s)" the panel shows for document 16.
            Assert.Equal(5, PdfPages(Bytes(c, "Document/GetDocumentForDownLoad" + Link(html, "GetDocumentForDownLoad"))));
            string print = Get(c, "Document/GetDocumentForPrintPNG" + Link(html, "GetDocumentForPrintPNG"));
            // The print page of the five-page document carries exactly one embedded PNG.
            Assert.Single(Regex.Matches(print, "data:image/png;base64"));
        }

        [Fact]
        public void D4_FilesByNumber()
        {
            HttpClient c = site.NewClient();
            Assert.Equal(5, PdfPages(Bytes(c, "Document/GetDocumentByCFN?cfn=2021000102")));
            Assert.Equal(2, PdfPages(Bytes(c, "Document/GetDocumentByBookPage?booktype=OR&booknumber=1001&pagenumber=10")));
            Assert.Equal(1, PdfPages(Bytes(c, "Document/GetDocumentByBookPage?booktype=OR&booknumber=9&pagenumber=9")));
            // An unknown number answers an empty body, not an error status.
            Assert.Empty(Bytes(c, "Document/GetDocumentByCFN?cfn=1999999999"));
            byte[] tif = Bytes(c, "Document/GetTifDocumentByCFN?cfn=2021000101");
            // The TIFF is multi-page, so its frame count is the page count.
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
            Get(c, "Document/Index?id=15&row=1");
            var form = new MultipartFormDataContent { { new StringContent("Pat Public"), "Name" }, { new StringContent(email), "Email" }, { new StringContent(notes), "Notes" } };
            if (withFile)
                form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "File", "form.pdf");
            // An empty answer means the request was accepted. Any refusal is one "Error: ..."
            // line.
            Assert.Equal(answer, c.PostAsync("Document/RequestRedaction", form).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The lines of text of a PDF the report stand-in writes.</summary>
        private static string PdfText(byte[] pdf)
        {
            var text = new System.Text.StringBuilder();
            // Code page 28591 maps each byte to exactly one char, so regex indexes into the string
            // are byte offsets into pdf.
            string raw = System.Text.Encoding.GetEncoding(28591).GetString(pdf);
            // The lookbehind keeps "endstream" from matching as the start of a stream.
            foreach (Match m in Regex.Matches(raw, "(?<!end)stream\r?\n"))
            {
                // The +2 skips the two-byte zlib header, because DeflateStream reads raw deflate
                // data only.
                int start = m.Index + m.Length + 2, end = raw.IndexOf("endstream", start);
                var inflated = new MemoryStream();
                try
                {
                    using (var inflate = new System.IO.Compression.DeflateStream(new MemoryStream(pdf, start, end - start), System.IO.Compression.CompressionMode.Decompress))
                        inflate.CopyTo(inflated);
                }
                catch (Exception e) when (e is IOException || e is InvalidDataException) { } // the zlib checksum, or a stream not deflated
                text.Append(System.Text.Encoding.GetEncoding(28591).GetString(inflated.ToArray()));
            }
            // Only strings drawn with Tj are kept. Escaped parentheses stay escaped, so "(s)" must
            // be looked for as "\(s\)".
            return string.Join("\n", Regex.Matches(text.ToString(), @"\((.*?)\) Tj").Cast<Match>().Select(x => x.Groups[1].Value));
        }

        [Fact]
        public void D7_WebReportListedForItsRight_RunsWithItsRows_AndTheReceiptOfAnOrder()
        {
            HttpClient c = site.NewClient();
            // Without a logon no report is listed.
            Assert.Equal("", Post(c, "Report/GetQueries", ""));
            Post(c, "Account/LogOn", "UserName=CLERK1&Password=Clerk%232024");
            Assert.Contains("\"Description\":\"Documents of a Party\",\"Id\":105", Post(c, "Report/GetQueries", ""));
            string rows = PdfText(Bytes(c, "Document/RunReport?queryId=105&parameters=" + Uri.EscapeDataString("[\"DOE JANE\",\"2021\"]")));
            Assert.Contains("16 | 2021000102 |", rows);
            Assert.Contains("2 row\\(s\\)", rows);
            // The receipt takes its parameters as an encrypted dictionary, in the same form as the
            // site's own links.
            string receipt = PdfText(Bytes(c, "Document/ShowReceipt?request=" + Crypto.Encrypt(new Dictionary<string, string> { { "orderid", "900" } })));
            Assert.Contains("900 | 5001 | 06/03/2024 09:35:00 | MORTGAGE 2021000102 | 5", receipt);
            Assert.Contains("Payment Cash SUCCESS | 6", receipt);
            Assert.Equal("No access to query", Get(c, "Document/RunReport?queryId=999&parameters="));
        }

        /// <summary>
        /// Each row gives the typed book/page or CFN, the document it lands on, and its previous
        /// and next neighbours. A 0 means no link on that side.
        /// </summary>
        [Theory]
        [InlineData("Page", "1001/10", 15, 0, 16)]
        [InlineData("Page", "1500/12", 14, 13, 0)]
        [InlineData("Cfn", "2020000900", 11, 0, 15)]
        [InlineData("Cfn", "2024000480", 14, 13, 0)]
        public void D1_NavigationByBookPageAndByCfn_MovesToTheNeighbour_AndStopsAtTheEnds(string kind, string typed, int id, int prev, int next)
        {
            HttpClient c = Searched();
            Assert.Equal(id.ToString(), Get(c, kind == "Page" ? "Document/DirectNavByBookPage?bookType=1&bookPageNumber=" + typed : "Document/DirectNavByCFN?cfnNumber=" + typed));
            string html = Get(c, "Document/Index?id=" + id + "&row=1");
            Func<string, string> linked = side => Regex.Match(html, "href=\"/Document/Index/(\\d+)[^\"]*\" id=\"" + side + kind + "Document\"").Groups[1].Value;
            Assert.Equal(prev == 0 ? "" : prev.ToString(), linked("prev"));
            Assert.Equal(next == 0 ? "" : next.ToString(), linked("next"));
        }

        [Theory]
        [InlineData("Document/GetDocumentImage?documentId=999&pageNum=1")]
        [InlineData("Search/Document?id=1999999999")]
        public void UnknownDocument_AnswersTheNoImagePicture(string url)
        {
            // An unknown document is answered with the sample noImage.png, byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(site.RepoRoot, "src", "images", "samples", "noImage.png")), Bytes(Searched(), url));
        }

        /// <summary>The quantity subscriber viewer@example.com, in this process with quantity subscriptions on.</summary>
        [Theory]
        [InlineData("false", 3, 2099, "Show Image (Bank=3)", "true")]
        [InlineData("false", 0, 2099, "Subscription Bank Empty", "false")]
        [InlineData("false", 3, 2020, "Subscription Expired on", "false")]
        [InlineData("true", 3, 2099, null, null)]   // anonymous carts on the internal web: no bank in play
        public void D5_ViewThisImageButtonFace_ByBankAndDate_AndAViewShowsTheImage(string anonymousCart, int bank, int paidToYear, string face, string enabled)
        {
            // This is a process-wide setting. The finally restores it so later tests in the
            // collection see the original value.
            var connection = GlobalConnectionSingleton.GetInstance().ActiveConnection;
            string was = connection.AllowAnonymousShoppingCart;
            connection.AllowAnonymousShoppingCart = anonymousCart;
            try
            {
                using (var run = new SubscriptionTests.InProcess("viewer@example.com", true))
                {
                    run.User.SubscriptionBank = bank;
                    run.User.PaidToDate = new DateTime(paidToYear, 12, 31);
                    // Saved so the controller reads the changed bank and paid-to date.
                    Main<WebUser>.Change(run.User);
                    Func<LandmarkWeb.Controllers.ShowViewThisImageProperties> faceOf = () => (LandmarkWeb.Controllers.ShowViewThisImageProperties)run.Controller<LandmarkWeb.Controllers.DocumentController>().ViewThisImageButtonFace("16").Data;
                    var before = faceOf();
                    // With no face expected, the empty prefix matches any text.
                    Assert.StartsWith(face ?? "", before.showViewThisImageText);
                    Assert.Equal(face == null ? "false" : "true", before.showViewThisImageButton);
                    Assert.Equal(enabled ?? "na", before.enableViewThisImageButton);
                    if (enabled == "true")
                    {
                        run.Controller<LandmarkWeb.Controllers.DocumentController>().ViewThisImageUpdate("16");
                        // One view uses one unit of the bank.
                        Assert.Equal(bank - 1, Main<WebUser>.GetById(run.User.Id).SubscriptionBank);
                        Assert.Equal("true", faceOf().showDocumentImage);
                    }
                }
            }
            finally
            {
                connection.AllowAnonymousShoppingCart = was;
            }
        }

        [Theory]
        [InlineData("", 3, "1,2,3")]
        [InlineData("2-3", 3, "2,3")]
        [InlineData("1,3", 4, "1,3")]
        public void CopyInfo_PageRange_GivesThePagesToMake(string range, int pages, string expected)
        {
            var copy = new CopyInfo { PageRange = range, NumberofDocumentPages = pages };
            // An empty range means every page, and a list or a span within the page count is
            // valid. A span past the last page (2-9 of 3) is invalid.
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
            // Keys outside the token are read from the plain collection unchanged.
            Assert.Equal("-1", provider.GetValue("page").AttemptedValue);
            // The changed token is accepted at construction and only throws on the first lookup.
            var changed = new CryptoValueProvider(new System.Collections.Specialized.NameValueCollection { { "request", "x" + token.Substring(1) } });
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => changed.ContainsPrefix("documentId"));
        }
    }
}
