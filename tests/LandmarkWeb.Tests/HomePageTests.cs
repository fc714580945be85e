/*
 * Each listed page is loaded on a fresh client after the disclaimer is accepted, and the test
 * checks that the county heading and the Alpha Index menu link appear. Pages given with no form
 * are fetched and must answer 200; pages given a form are posted and must answer 500.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace LandmarkWeb.Tests
{
    [Collection("Site")]
    public class HomePageTests
    {
        private readonly SiteFixture site;

        public HomePageTests(SiteFixture site)
        {
            this.site = site;
        }

        [Theory]
        [InlineData("", null)]
        [InlineData("Home/Error", null)]
        [InlineData("Search/Index?section=searchCriteriaConsideration", null)]
        [InlineData("Search/ConsiderationSearch", "lowerBound=abc&upperBound=0")]
        [InlineData("Support", null)]
        [InlineData("Admin", null)]
        [InlineData("UITest", null)]
        public void EveryPage_ShowsCountyNameAndMenu(string path, string form)
        {
            HttpClient client = site.NewClient();
            // The root visit and then the disclaimer come first, because before the disclaimer the
            // search pages show a Welcome page instead.
            Web.Get(client, "");
            Web.Get(client, "Search/SetDisclaimer");
            using (var response = form == null ? client.GetAsync(path).Result : client.PostAsync(path, Web.Encoded(form)).Result)
            {
                string html = response.Content.ReadAsStringAsync().Result;
                // The only posted case sends a non-numeric lower bound, so a 500 is expected and
                // its error page must still carry the layout.
                Assert.True(response.StatusCode == (form == null ? HttpStatusCode.OK : HttpStatusCode.InternalServerError), "/" + path + " gave " + (int)response.StatusCode + ":\n" + html);
                Assert.Contains("<h1>Sample County", html);
                Assert.Contains("<a href=\"/AlphaIndex\">Alpha Index</a>", html);
            }
        }
    }
}
