using System.Net;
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

        [Fact]
        public void HomePage_ShowsCountyName()
        {
            using (var response = site.Client.GetAsync("").Result)
            {
                string html = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.StatusCode == HttpStatusCode.OK, "GET / gave " + (int)response.StatusCode + ":\n" + html);
                Assert.Contains("Sample County", html);
            }
        }
    }
}
