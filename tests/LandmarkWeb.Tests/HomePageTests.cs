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

        [Theory]
        [InlineData("")]
        [InlineData("Home/Error")]
        public void HomeAndErrorPages_ShowCountyName(string path)
        {
            using (var response = site.Client.GetAsync(path).Result)
            {
                string html = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.StatusCode == HttpStatusCode.OK, "GET /" + path + " gave " + (int)response.StatusCode + ":\n" + html);
                Assert.Contains("<h1>Sample County", html);
            }
        }
    }
}
