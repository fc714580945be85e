using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace LandmarkWeb.Tests
{
    /// <summary>
    /// What the tests that drive the site as a browser share: requests and their forms, the anti-forgery
    /// token of a page, and logging on. Form fields are given as name, value, name, value, ...
    /// </summary>
    internal static class Web
    {
        /// <summary>The text of the page, whatever its status.</summary>
        public static string Get(HttpClient client, string url)
        {
            return client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The text of the page, which must answer 200 OK.</summary>
        public static string GetHtml(HttpClient client, string url)
        {
            return Html(client.GetAsync(url).Result);
        }

        /// <summary>The text of the answer to the posted fields, whatever its status.</summary>
        public static string Post(HttpClient client, string url, params string[] fields)
        {
            using (var response = PostForm(client, url, fields))
            {
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>The answer to the posted fields.</summary>
        public static HttpResponseMessage PostForm(HttpClient client, string url, params string[] fields)
        {
            return client.PostAsync(url, Form(fields)).Result;
        }

        public static HttpResponseMessage PostForm(HttpClient client, string url, IEnumerable<string> fields)
        {
            return PostForm(client, url, fields.ToArray());
        }

        public static FormUrlEncodedContent Form(params string[] fields)
        {
            return new FormUrlEncodedContent(Enumerable.Range(0, fields.Length / 2).Select(i => new KeyValuePair<string, string>(fields[2 * i], fields[2 * i + 1])));
        }

        /// <summary>A form encoded already, as name=value&amp;name=value.</summary>
        public static StringContent Encoded(string form)
        {
            return new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
        }

        /// <summary>The text of the answer, which must be 200 OK.</summary>
        public static string Html(HttpResponseMessage response)
        {
            string html = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, (int)response.StatusCode + ":\n" + html);
            return html;
        }

        /// <summary>The anti-forgery token of the page's form.</summary>
        public static string Token(string html)
        {
            return Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        }

        /// <summary>
        /// Logs the client on as a browser does, from the log-on page, and checks that the log-on was taken:
        /// the path it lands on.
        /// </summary>
        public static string LogOn(HttpClient client, string user, string password)
        {
            GetHtml(client, "Account/LogOn");
            using (var response = PostForm(client, "Account/LogOn", "UserName", user, "Password", password))
            {
                Assert.DoesNotContain("name=\"Password\"", Html(response));
                return response.RequestMessage.RequestUri.AbsolutePath;
            }
        }
    }
}
