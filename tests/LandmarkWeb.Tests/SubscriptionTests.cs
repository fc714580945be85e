using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace LandmarkWeb.Tests
{
    /// <summary>
    /// Jobs U3, U5 to U8 over the seeded web users: subscriber@example.com (agent escrow 200.00, no
    /// subscription), master@example.com (paid to 2099, agent escrow 500.00, sub-account sub1), and
    /// escrow@example.com (no agent). The card stand-in declines; escrow pays for real.
    /// </summary>
    [Collection("Site")]
    public class SubscriptionTests
    {
        private readonly SiteFixture site;

        public SubscriptionTests(SiteFixture site)
        {
            this.site = site;
        }

        private const string Card = "CreditCardSelectedType=VISA&CardNumber=4111111111111111&CVV=123&CreditCardSelectedExpMonth=12&CreditCardSelectedExpYear=2035"
            + "&FirstName=Sam&LastName=Sample&ZipCode=00001&PhoneNumber=555-0100&EmailAddress=a%40example.com&EmailAddressConfirm=a%40example.com&AccountType=NONE";

        private static readonly Dictionary<string, HttpClient> Clients = new Dictionary<string, HttpClient>();

        /// <summary>A web user has one session at a time, so each user logs on once per site run.</summary>
        private HttpClient LogOn(string user, string password)
        {
            lock (Clients)
            {
                HttpClient client;
                if (!Clients.TryGetValue(site.Port + user, out client))
                {
                    Clients[site.Port + user] = client = site.NewClient();
                    Post(client, "Account/LogOn", "UserName=" + WebUtility.UrlEncode(user) + "&Password=" + WebUtility.UrlEncode(password));
                }
                return client;
            }
        }

        private static string Html(HttpResponseMessage response)
        {
            string html = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, (int)response.StatusCode + ":\n" + html);
            return html;
        }

        private static string Get(HttpClient client, string url)
        {
            return Html(client.GetAsync(url).Result);
        }

        private static string Post(HttpClient client, string url, string form)
        {
            return Html(client.PostAsync(url, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result);
        }

        /// <summary>GETs the form page and posts the fields with its anti-forgery token.</summary>
        private static string Submit(HttpClient client, string page, string action, string form)
        {
            string html = Get(client, page);
            if (!html.Contains("__RequestVerificationToken"))
                html = Get(client, page); // the first visit after a purchase goes to the account page once
            string token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return Post(client, action, "__RequestVerificationToken=" + WebUtility.UrlEncode(token) + "&" + form);
        }

        private static string Upload(HttpClient client, string page, string action, params string[] fields)
        {
            string html = Get(client, page);
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value), "__RequestVerificationToken");
            for (int i = 0; i < fields.Length; i += 2)
                content.Add(new StringContent(fields[i + 1]), fields[i]);
            content.Add(new ByteArrayContent(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 agreement")), "File", "agreement.pdf");
            return client.PostAsync(action, content).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void U3_Subscription_CardDeclined_EscrowPaysAndMovesPaidToDateByMonthsBought()
        {
            HttpClient client = LogOn("subscriber@example.com", "Subscriber#123");
            string page = "SubscriberMaintenance/SubscriberIndex", action = "SubscriberMaintenance/SubscriberIndex";
            Assert.Contains("$10.00", Get(client, page));
            Assert.Contains("the card was not accepted.", Submit(client, page, action, "CreditCardSelectedMonthsToPay=03&TotalAmountHiddenControl=%2410.00&AmountDisplay=10&" + Card + "&buttonPayCreditCart=Pay"));
            Assert.Contains("Subscription receipt", Submit(client, page, action, "CreditCardSelectedMonthsToPay=03&TotalAmountHiddenControl=%2410.00&AmountDisplay=10&buttonPayEscrow=Pay"));
            Assert.Contains("Paid To: " + DateTime.Now.AddMonths(3).ToString("M/d/yyyy"), Get(client, "AccountWebUser/AccountInfoWebUser"));
        }

        [Fact]
        public void U3_Subscription_NotLoggedOn_GoesToLogOn()
        {
            Assert.Contains("name=\"UserName\"", Get(site.NewClient(), "SubscriberMaintenance/SubscriberIndex"));
        }

        [Fact]
        public void U5_SubAccount_AddedWithMonthsPaidFromEscrow_FollowsMastersRules()
        {
            HttpClient client = LogOn("master@example.com", "Master#123");
            string page = "SubAccountMaintenance/SubAccountMaintenanceIndex", action = "SubAccountMaintenance/SubAccountMaintenanceUpdate";
            Func<int, string, string, string, string> row = (i, original, email, months) =>
                string.Format("&subAccounts[{0}].EmailOriginal={1}&subAccounts[{0}].Email={2}&subAccounts[{0}].Password=Pw%23123&subAccounts[{0}].FirstName=F&subAccounts[{0}].LastName=L&subAccounts[{0}].Active=true&subAccounts[{0}].MonthsToPurchase={3}",
                    i, WebUtility.UrlEncode(original), WebUtility.UrlEncode(email), months);
            string html = Submit(client, page, action, "buttonSubmitpayescrow=Pay" + row(0, "sub1@example.com", "sub1@example.com", "") + row(1, "", "sub5@example.com", "2") + row(2, "", "", ""));
            Assert.Contains("User sub5@example.com,   Months Purchased 2.", html);
            Assert.Contains("Total escrow purchase $20.00", html);
            html = Get(client, page);
            html = html.Contains("sub5@example.com") ? html : Get(client, page);
            Assert.Contains("value=\"sub5@example.com\"", html);
            Assert.Contains(DateTime.Now.AddMonths(2).ToString("M/d/yyyy"), html);

            // The master itself cannot be its own sub-account.
            html = Submit(client, page, action, "buttonSubmitcalculateandupdate=Calc" + row(0, "sub1@example.com", "master@example.com", ""));
            Assert.Contains("Master Account cannot be added as it&#39;s own sub-account.", html);
        }

        [Theory]
        [InlineData("0", "Invalid Payment Amount.")]
        [InlineData("50.00", "the card was not accepted.")]
        public void U6_EscrowDeposit_AmountCheckedAndCardStandInDeclines(string amount, string expected)
        {
            HttpClient client = LogOn("escrow@example.com", "Escrow#123");
            Assert.Contains(expected, Submit(client, "EscrowBalance/EscrowIndex", "EscrowBalance/EscrowIndex", "Amount=" + amount + "&AmountDisplay=" + amount + "&" + Card + "&UpdateEscrowBalanceCreditCard=Deposit"));
        }

        [Fact]
        public void U7_FTPSubscription_RequestedListedPaidFromEscrow_NotificationWithPdf()
        {
            HttpClient client = LogOn("master@example.com", "Master#123");
            Assert.Equal("Error: Name cannot be blank.", Upload(client, "FTPSubscription/Index", "FTPSubscription/Submit", "Name", "", "Email", "m@example.com", "SubscriptionType", "quarterly", "DataImages", "data"));
            Assert.Equal("", Upload(client, "FTPSubscription/Index", "FTPSubscription/Submit", "Name", "Ftp Buyer", "Email", "m@example.com", "SubscriptionType", "quarterly", "DataImages", "images"));
            string list = Get(client, "FTPSubscription/Index");
            string orderId = Regex.Match(list, "PaymentIndex\\?orderId=(\\d+)\"[^<]*Pay").Groups[1].Value;
            Assert.Contains("FTP Subscription Quarterly", list);
            Assert.Contains("$150.00", Get(client, "FTPSubscription/PaymentIndex?orderId=" + orderId));
            string done = Submit(client, "FTPSubscription/PaymentIndex?orderId=" + orderId, "FTPSubscription/PaymentIndex", "PaymentTypeId=3&AmountDisplay=150.00");
            Assert.Contains("FTP subscription order " + orderId + " is paid.", done);
            Assert.Matches("<td>" + orderId + "</td>.*<td>Yes</td>", Regex.Replace(Get(client, "FTPSubscription/Index"), "\\s+", " "));
            string folder = Path.Combine(Environment.GetEnvironmentVariable("SITE") ?? Path.Combine(site.RepoRoot, "src"), "App_Data", "mail");
            string mail = Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText).First(x => x.Contains("FTP subscription order " + orderId + " paid"));
            Assert.Contains("To: ftp@sample-county.example", mail);
            Assert.Contains("filename=FTPDocument.pdf", mail);
        }

        [Fact]
        public void U8_ServiceRequest_SubmittedListedAndPaid()
        {
            HttpClient client = LogOn("master@example.com", "Master#123");
            Assert.Equal("Error: Email cannot be blank.", Upload(client, "ServiceRequest/Index", "ServiceRequest/Submit", "Name", "Req", "Email", ""));
            Assert.Equal("", Upload(client, "ServiceRequest/Index", "ServiceRequest/Submit", "Name", "Service Buyer", "Email", "s@example.com"));
            string list = Regex.Replace(Get(client, "ServiceRequest/Index"), "\\s+", " ");
            string orderId = Regex.Match(list, "<td>(\\d+)</td><td>Service Buyer</td>").Groups[1].Value;
            Assert.Contains("<td>Pending</td>", list);
            string done = Submit(client, "ServiceRequest/PaymentIndex?orderId=" + orderId, "ServiceRequest/PaymentIndex", "PaymentTypeId=3&AmountDisplay=25.00");
            Assert.Contains("Service request order " + orderId + " is paid.", done);
            Assert.Matches("<td>" + orderId + "</td><td>Service Buyer</td>.*?<td>Yes</td>", Regex.Replace(Get(client, "ServiceRequest/Index"), "\\s+", " "));
        }
    }
}
