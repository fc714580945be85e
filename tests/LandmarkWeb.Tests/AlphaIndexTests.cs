using System.Net;
using System.Net.Http;
using Xunit;
using static LandmarkWeb.Tests.Web;

namespace LandmarkWeb.Tests
{
    /// <summary>
    /// Jobs X1 (alpha index books) and X2 (alpha search) over the seeded index books: Deed Additions 1 is book DA1 of
    /// 12 pages (OAK PARK on page 11), Deed Additions 2 is DA2 of 2 pages, Deed Lands 1 is DL1 of 4 pages.
    /// </summary>
    [Collection("Site")]
    public class AlphaIndexTests
    {
        private readonly SiteFixture site;

        public AlphaIndexTests(SiteFixture site)
        {
            this.site = site;
        }

        private static string ImageUrl(string html)
        {
            string src = System.Text.RegularExpressions.Regex.Match(html, "<img id=\"alphaPage\" src=\"([^\"]+)\"").Groups[1].Value;
            return WebUtility.HtmlDecode(src).TrimStart('/');
        }

        private static void AssertPng(HttpResponseMessage response)
        {
            byte[] bytes = response.Content.ReadAsByteArrayAsync().Result;
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            Assert.True(bytes.Length > 100 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G');
        }

        private static string[] Page(string book, string button, int navigateBy, int current, string criteria = "")
        {
            return new[] { "SelectedAlpahIndex", book, "selectedCriteria", criteria, "selectedPageNavigateBy", navigateBy.ToString(), "pageCurrent", current.ToString(), button, button };
        }

        [Fact]
        public void X1_AlphaIndex_OpensBook_PagesShowsImageAndDownloads()
        {
            HttpClient client = site.NewClient();
            Assert.Contains("Deed Additions 1", GetHtml(client, "AlphaIndex"));

            string html = Html(PostForm(client, "AlphaIndex", "SelectedAlpahIndex", "Deed Additions 1", "selectedCriteria", "", "selectedPageNavigateBy", "1", "pageCurrent", "0"));
            Assert.Contains("1 of 12", html);
            AssertPng(client.GetAsync(ImageUrl(html)).Result);

            html = Html(PostForm(client, "AlphaIndex", Page("Deed Additions 1", "Forward", 1, 1, "ASPEN GROVE")));
            Assert.Contains("2 of 12", html);

            using (HttpResponseMessage download = PostForm(client, "AlphaIndex", Page("Deed Additions 1", "Download", 1, 2, "ASPEN GROVE")))
            {
                Assert.Equal(HttpStatusCode.OK, download.StatusCode);
                Assert.EndsWith(".tif", download.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.True(download.Content.ReadAsByteArrayAsync().Result.Length > 100);
            }
        }

        [Theory]
        [InlineData("Back", 10, 3, "", "1 of 12", "The first page is shown.")]
        [InlineData("Forward", 10, 5, "", "12 of 12", "Last page is shown.")]
        [InlineData("Search", 1, 1, "CEDAR PARK", "4 of 12", null)]
        [InlineData("Search", 1, 1, "BIRCH", "2 of 12", "Criteria BIRCH was not found.")]
        public void X1_AlphaIndex_PagingStopsAtTheEnds_AndSearchFindsThePage(string button, int navigateBy, int current, string criteria, string expected, string message)
        {
            string html = Html(PostForm(site.NewClient(), "AlphaIndex", Page("Deed Additions 1", button, navigateBy, current, criteria)));
            Assert.Contains(">" + expected + "<", html);
            if (message != null)
                Assert.Contains(message, html);
            else
                Assert.DoesNotContain("class=\"info\"", html);
        }

        [Fact]
        public void X1_AlphaIndexLand_ShowsLandPageImage()
        {
            HttpClient client = site.NewClient();
            Assert.Contains("Deed Lands 1", GetHtml(client, "AlphaIndexLand/AlphaIndexLand"));
            string html = Html(PostForm(client, "AlphaIndexLand", "SelectedAlpahIndex", "Deed Lands 1", "selectedCriteria", "", "selectedPageNavigateBy", "1", "pageCurrent", "0"));
            Assert.Contains("1 of 4", html);
            AssertPng(client.GetAsync(ImageUrl(html)).Result);
        }

        [Theory]
        [InlineData("AlphaSearch/AlphaSearchIndexPost")]
        [InlineData("AlphaSearchM2/AlphaSearchIndexPostM2")]
        public void X2_AlphaSearch_FindsAdditionBook_AndPagesThroughIt(string searchUrl)
        {
            HttpClient client = site.NewClient();
            string controller = searchUrl.Split('/')[0], post = searchUrl.Replace("IndexPost", "ImageIndexPost");
            Assert.Contains("MAPLE RIDGE", Get(client, controller + "/GetAdditions?AlphaSearchType=Addition&AlphaIndexType=Deed&AdditionName=ma"));

            string html = Html(PostForm(client, searchUrl, "AlphaSearchType", "Addition", "AlphaIndexType", "Deed", "ReqAddition", "maple ridge"));
            Assert.Contains("<td>DA1</td><td>9</td>", html);

            html = GetHtml(client, controller + "/ViewImage?documentId=9");
            Assert.Contains("Page 9 of 12.", html);
            Assert.Contains("data:image/png;base64,iVBOR", html);

            Assert.Contains("Page: 10 of 12.", Html(PostForm(client, post, "GoToBook", "", "GoToPage", "", "Forward", "Forward")));
            using (HttpResponseMessage download = PostForm(client, post, "GoToBook", "", "GoToPage", "", "Download", "Download"))
            {
                Assert.Contains("_Book_DA1_Page_10.tif", download.Content.Headers.ContentDisposition.FileName);
            }
        }

        [Theory]
        [InlineData("AlphaSearch/AlphaSearchIndexPost", "Addition", "OAK PARK", "", "<td>DA2</td><td>1</td>")]
        [InlineData("AlphaSearch/AlphaSearchIndexPost", "Lands", "", "12", "<td>12</td><td>11</td><td>6</td><td>DL1</td><td>3</td>")]
        [InlineData("AlphaSearch/AlphaSearchIndexPost", "Addition", "NO SUCH PLACE", "", null)]
        [InlineData("AlphaSearchM2/AlphaSearchIndexPostM2", "Lands", "", "12", "<td>12</td><td>11</td><td>6</td><td>DL1</td><td>3</td>")]
        [InlineData("AlphaSearchM2/AlphaSearchIndexPostM2", "Addition", "NO SUCH PLACE", "", null)]
        public void X2_AlphaSearch_FindsOrMisses(string searchUrl, string type, string addition, string section, string expected)
        {
            string html = Html(PostForm(site.NewClient(), searchUrl, "AlphaSearchType", type, "AlphaIndexType", "Deed", "ReqAddition", addition,
                "ReqSection", section, "ReqTownship", section == "" ? "" : "11", "ReqRange", section == "" ? "" : "6"));
            if (expected == null)
                Assert.Contains("No results found.", html);
            else
                Assert.Contains(expected, html);
        }

        [Theory]
        [InlineData("ASPEN GROVE", 1, "Back", "Page: 1 of 12.")]
        [InlineData("MAPLE RIDGE", 9, "Back10", "Page: 1 of 12.")]
        [InlineData("OAK PARK", 11, "Forward10", "Page: 12 of 12.")]
        [InlineData("WILLOW BEND", 12, "Forward", "Page: 12 of 12.")]
        [InlineData("ASPEN GROVE", 1, "Last", "Page: 12 of 12.")]
        [InlineData("OAK PARK", 11, "GoToBook=da2", "Book:DA2")]
        [InlineData("OAK PARK", 11, "GoToBook=zz", "Book:zz - Not Found")]
        public void X2_AlphaSearch_PagingStopsAtTheEnds(string addition, int documentId, string button, string expected)
        {
            HttpClient client = site.NewClient();
            Html(PostForm(client, "AlphaSearch/AlphaSearchIndexPost", "AlphaSearchType", "Addition", "AlphaIndexType", "Deed", "ReqAddition", addition));
            GetHtml(client, "AlphaSearch/ViewImage?documentId=" + documentId);
            string[] form = button.StartsWith("GoToBook=") ? new[] { "GoToBook", button.Substring(9), "GoToPage", "" } : new[] { "GoToBook", "", "GoToPage", "", button, button };
            string html = Html(PostForm(client, "AlphaSearch/AlphaSearchImageIndexPost", form));
            Assert.Contains(expected, html);
        }
    }
}
