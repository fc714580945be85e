using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using Landmark.ServiceAgents;
using LandmarkWeb.Controllers;
using LandmarkWeb.Models.ECommerce;
using Xunit;
using static LandmarkWeb.Tests.Web;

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
        /// <summary>
        /// The shared running site, injected through the "Site" collection fixture.
        /// </summary>
        private readonly SiteFixture site;

        public SubscriptionTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Card fields shared by the card tests; the site over HTTP declines them, and in process
        /// they are approved while an InProcess is alive.
        /// </summary>
        private const string Card = "CreditCardSelectedType=VISA&CardNumber=4111111111111111&CVV=123&CreditCardSelectedExpMonth=12&CreditCardSelectedExpYear=2035"
            + "&FirstName=Sam&LastName=Sample&ZipCode=00001&PhoneNumber=555-0100&EmailAddress=a%40example.com&EmailAddressConfirm=a%40example.com&AccountType=NONE";

        /// <summary>
        /// Static because xUnit creates a new class instance for each test; the key starts with the
        /// port, so a site started on another port gets fresh log-ons.
        /// </summary>
        private static readonly Dictionary<string, HttpClient> Clients = new Dictionary<string, HttpClient>();

        /// <summary>A web user has one session at a time, so each user logs on once per site run.</summary>
        private HttpClient LogOn(string user, string password)
        {
            // Locked so two callers cannot both create and log on a client for the same user.
            lock (Clients)
            {
                HttpClient client;
                if (!Clients.TryGetValue(site.Port + user, out client))
                {
                    Clients[site.Port + user] = client = site.NewClient();
                    // Log-on happens only when the client is new; later tests reuse its session
                    // cookie.
                    Web.LogOn(client, user, password);
                }
                return client;
            }
        }

        private static string Post(HttpClient client, string url, string form)
        {
            // The form text must already be URL-encoded, as in the %40 and %24 the callers write.
            return Html(client.PostAsync(url, Encoded(form)).Result);
        }

        /// <summary>GETs the form page and posts the fields with its anti-forgery token.</summary>
        private static string Submit(HttpClient client, string page, string action, string form)
        {
            // The token is read from a GET made with the same client, so it pairs with that
            // client's anti-forgery cookie; each Submit fetches a fresh one.
            string token = Token(GetHtml(client, page));
            return Post(client, action, "__RequestVerificationToken=" + WebUtility.UrlEncode(token) + "&" + form);
        }

        /// <summary>The receipt's way back to the account: through its job's page, which takes the purchase's pending address.</summary>
        private static string BackToAccount(HttpClient client, string receipt)
        {
            // Takes the href of the "Back to account" link without its leading slash and GETs it
            // relative to BaseAddress; with no such link, the group is empty and the site root is
            // fetched.
            return GetHtml(client, Regex.Match(receipt, "href=\"/([^\"]*)\">Back to account<").Groups[1].Value);
        }

        private static string Upload(HttpClient client, string page, string action, params string[] fields)
        {
            string html = GetHtml(client, page);
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(Token(html)), "__RequestVerificationToken");
            for (int i = 0; i < fields.Length; i += 2)
                content.Add(new StringContent(fields[i + 1]), fields[i]);
            content.Add(new ByteArrayContent(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 agreement")), "File", "agreement.pdf");
            // The raw body is returned, so the tests can compare exact text such as "" for success
            // or an "Error: ..." line.
            return client.PostAsync(action, content).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void U3_Subscription_CardDeclined_EscrowPaysAndMovesPaidToDateByMonthsBought()
        {
            HttpClient client = LogOn("subscriber@example.com", "Subscriber#123");
            string page = "SubscriberMaintenance/SubscriberIndex", action = "SubscriberMaintenance/SubscriberIndex";
            Assert.Contains("$10.00", GetHtml(client, page));
            // Three months at the $10.00 monthly price shown above is the $30.00 total that is
            // posted.
            string declined = Submit(client, page, action, "CreditCardSelectedMonthsToPay=03&TotalAmountHiddenControl=%2430.00&AmountDisplay=30.00&" + Card + "&buttonPayCreditCart=Pay");
            Assert.Contains("the card was not accepted.", declined);
            Assert.Contains("Amount to be charged <span id=\"AmountCharged\">$30.00</span>", declined); // for the 03 months chosen
            // The second Submit fetches a new token from the page and pays the same three months
            // from escrow.
            string receipt = Submit(client, page, action, "CreditCardSelectedMonthsToPay=03&TotalAmountHiddenControl=%2430.00&AmountDisplay=30.00&buttonPayEscrow=Pay");
            Assert.Contains("Subscription receipt", receipt);
            // The subscriber starts with no subscription, so the paid-to date is three months from
            // today, in M/d/yyyy form.
            Assert.Contains("Paid To: " + DateTime.Now.AddMonths(3).ToString("M/d/yyyy"), BackToAccount(client, receipt));
            Assert.Contains("<h2>Escrow deposit</h2>", GetHtml(client, "EscrowBalance/EscrowIndex"));
            Assert.Contains("<h2>Order History</h2>", GetHtml(client, "OrderHistory"));
        }

        [Fact]
        public void U3_Subscription_NotLoggedOn_GoesToLogOn()
        {
            // A client with no cookies is redirected to the log-on form, recognised by its
            // UserName field.
            Assert.Contains("name=\"UserName\"", GetHtml(site.NewClient(), "SubscriberMaintenance/SubscriberIndex"));
        }

        [Fact]
        public void U4_BankPage_WithTheSeedsMonthlySettings_TellsOfTheSettingAndTheCardIsDeclined()
        {
            HttpClient client = LogOn("bank@example.com", "Bank#123");
            string page = "SubscriberMaintenanceOnQuantity/SubscriberOnQuantityIndex";
            string html = GetHtml(client, page);
            // The seed runs monthly subscriptions, so the quantity page reports the setting, yet
            // still lists its tiers and takes a card that is then declined.
            Assert.Contains("Error in setting ECommerce or SubsriptionsAreBasedOnQuantities.", html);
            Assert.Contains("50 for $100.00", html);
            Assert.Contains("the card was not accepted.", Submit(client, page, page, "FeeListID=100.00&AmountDisplay=100.00&" + Card + "&buttonPayCreditCart=Pay"));
        }

        [Fact]
        public void U5_SubAccount_AddedWithMonthsPaidFromEscrow_FollowsMastersRules()
        {
            HttpClient client = LogOn("master@example.com", "Master#123");
            string page = "SubAccountMaintenance/SubAccountMaintenanceIndex", action = "SubAccountMaintenance/SubAccountMaintenanceUpdate";
            // Builds one sub-account row of form fields: an empty original email marks a new row,
            // and empty months buys nothing.
            Func<int, string, string, string, string> row = (i, original, email, months) =>
                string.Format("&subAccounts[{0}].EmailOriginal={1}&subAccounts[{0}].Email={2}&subAccounts[{0}].Password=Pw%23123&subAccounts[{0}].FirstName=F&subAccounts[{0}].LastName=L&subAccounts[{0}].Active=true&subAccounts[{0}].MonthsToPurchase={3}",
                    i, WebUtility.UrlEncode(original), WebUtility.UrlEncode(email), months);
            // Row 0 keeps sub1 as it is, row 1 adds sub5 with two months, and row 2 is blank.
            string html = Submit(client, page, action, "buttonSubmitpayescrow=Pay" + row(0, "sub1@example.com", "sub1@example.com", "") + row(1, "", "sub5@example.com", "2") + row(2, "", "", ""));
            Assert.Contains("User sub5@example.com,   Months Purchased 2.", html);
            // Two months at $10.00 each is the $20.00 taken from escrow.
            Assert.Contains("Total escrow purchase $20.00", html);
            Assert.Contains("<h2>Account Information</h2>", BackToAccount(client, html));
            html = GetHtml(client, page);
            Assert.Contains("value=\"sub5@example.com\"", html);
            // Reloading the page shows sub5 with a paid-to date two months from today.
            Assert.Contains(DateTime.Now.AddMonths(2).ToString("M/d/yyyy"), html);

            // The master itself cannot be its own sub-account.
            html = Submit(client, page, action, "buttonSubmitcalculateandupdate=Calc" + row(0, "sub1@example.com", "master@example.com", ""));
            Assert.Contains("Master Account cannot be added as it&#39;s own sub-account.", html);

            // The card total is the months' price plus the vendor's fee (none from the stand-in).
            html = Submit(client, page, action, "buttonSubmitcalculateandupdate=Calc" + row(0, "sub1@example.com", "sub1@example.com", "1"));
            // One month at $10.00 with no vendor fee gives $10.00.
            Assert.Contains("Credit Card Total $10.00", html);
        }

        /// <summary>A password typed for a sub-account, on either maintenance model, is stored hashed.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void U5_SubAccountPassword_IsStoredHashed(bool quantity)
        {
            // The second case switches this process to quantity-based settings so that the
            // quantity model runs against the same code path.
            using (var run = new InProcess("master@example.com", quantity))
            {
                SubAccountMaintenanceModel model = quantity ? new SubAccountMaintenanceOnQuantityModel() : new SubAccountMaintenanceModel();
                // Sets the existing rows directly instead of binding them from a form, with a
                // typed password.
                model.subAccountsExisting = new List<SubAccount> { new SubAccount { EmailOriginal = "sub1@example.com", Email = "sub1@example.com", Password = "Typed#123", Active = true } };
                model.AddUpdateSubAccounts(run.User);
                WebUser sub = Main.Instance().GetWebUserByEmail("sub1@example.com");
                Assert.Equal(1, sub.PasswordSalt);
                Assert.DoesNotContain("Typed#123", sub.PasswordHash);
            }
        }

        [Fact]
        public void U5_SubAccountPage_DoesNotSendTheStoredPassword()
        {
            HttpClient client = LogOn("master@example.com", "Master#123");
            // The password input of the first row is rendered empty.
            Assert.Contains("<input type=\"password\" name=\"subAccounts[0].Password\" value=\"\" />", GetHtml(client, "SubAccountMaintenance/SubAccountMaintenanceIndex"));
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
            // An empty body means the request was accepted.
            Assert.Equal("", Upload(client, "FTPSubscription/Index", "FTPSubscription/Submit", "Name", "Ftp Buyer", "Email", "m@example.com", "SubscriptionType", "quarterly", "DataImages", "images"));
            string list = GetHtml(client, "FTPSubscription/Index");
            // The new order's id is taken from the Pay link in the list.
            string orderId = Regex.Match(list, "PaymentIndex\\?orderId=(\\d+)\"[^<]*Pay").Groups[1].Value;
            Assert.Contains("FTP Subscription Quarterly", list);
            Assert.Contains("$150.00", GetHtml(client, "FTPSubscription/PaymentIndex?orderId=" + orderId));
            string done = Submit(client, "FTPSubscription/PaymentIndex?orderId=" + orderId, "FTPSubscription/PaymentIndex", "PaymentTypeId=3&AmountDisplay=150.00");
            Assert.Contains("FTP subscription order " + orderId + " is paid.", done);
            // Whitespace is collapsed so the pattern sees the order's id and a later Yes cell on
            // one line.
            Assert.Matches("<td>" + orderId + "</td>.*<td>Yes</td>", Regex.Replace(GetHtml(client, "FTPSubscription/Index"), "\\s+", " "));
            // The notification is found by recipient and by subject text carrying the order id,
            // and must attach FTPDocument.pdf.
            string mail = site.Mail("ftp@sample-county.example", "FTP subscription order " + orderId + " paid");
            Assert.Contains("To: ftp@sample-county.example", mail);
            Assert.Contains("filename=FTPDocument.pdf", mail);
        }

        [Fact]
        public void U8_ServiceRequest_SubmittedListedAndPaid()
        {
            HttpClient client = LogOn("master@example.com", "Master#123");
            Assert.Equal("Error: Email cannot be blank.", Upload(client, "ServiceRequest/Index", "ServiceRequest/Submit", "Name", "Req", "Email", ""));
            Assert.Equal("", Upload(client, "ServiceRequest/Index", "ServiceRequest/Submit", "Name", "Service Buyer", "Email", "s@example.com"));
            string list = Regex.Replace(GetHtml(client, "ServiceRequest/Index"), "\\s+", " ");
            // The id comes from the row whose name cell is Service Buyer, on the page with
            // whitespace collapsed.
            string orderId = Regex.Match(list, "<td>(\\d+)</td><td>Service Buyer</td>").Groups[1].Value;
            Assert.Contains("<td>Pending</td>", list);
            string done = Submit(client, "ServiceRequest/PaymentIndex?orderId=" + orderId, "ServiceRequest/PaymentIndex", "PaymentTypeId=3&AmountDisplay=25.00");
            Assert.Contains("Service request order " + orderId + " is paid.", done);
            // The lazy match ties the nearest Yes cell to this order's row.
            Assert.Matches("<td>" + orderId + "</td><td>Service Buyer</td>.*?<td>Yes</td>", Regex.Replace(GetHtml(client, "ServiceRequest/Index"), "\\s+", " "));
        }

        [Fact]
        public void U8_ServiceRequest_CardDeclined_ShowsTheDeclineNotPaid()
        {
            HttpClient client = LogOn("master@example.com", "Master#123");
            Assert.Equal("", Upload(client, "ServiceRequest/Index", "ServiceRequest/Submit", "Name", "Card Buyer", "Email", "c@example.com"));
            string orderId = Regex.Match(Regex.Replace(GetHtml(client, "ServiceRequest/Index"), "\\s+", " "), "<td>(\\d+)</td><td>Card Buyer</td>").Groups[1].Value;
            Assert.Contains("the card was not accepted.", Submit(client, "ServiceRequest/PaymentIndex?orderId=" + orderId, "ServiceRequest/PaymentIndex", "PaymentTypeId=2&AmountDisplay=25.00&" + Card));
        }

        // In-process: the site's own controllers and models run in this process, where the test
        // approves the card processor stand-in's charges (the site over HTTP always declines).

        [Fact]
        public void U3_PaidCard_MovesPaidToDateByTheMonthsBought()
        {
            using (var run = new InProcess("subscriber@example.com"))
            {
                // The button name becomes the request's Params, which tells the controller which
                // button was pressed, while the model and the hidden total come from their own
                // form text.
                var result = (ViewResult)run.Controller<SubscriberMaintenanceController>("buttonPayCreditCart=Pay").SubscriberIndex(run.Model(Card + "&CreditCardSelectedMonthsToPay=03&AmountDisplay=30"), run.Form("TotalAmountHiddenControl=$30.00"));
                Assert.Equal("~/Views/SubscriberMaintenance/SubscriberIndexReceipt.cshtml", result.ViewName);
                // Only the date part is compared, three months after today.
                Assert.Equal(DateTime.Today.AddMonths(3), Main<WebUser>.GetById(run.User.Id).PaidToDate.Value.Date);
            }
        }

        [Fact]
        public void U3_HostedPage_PaidThere_MovesPaidToDateByTheMonthsBought()
        {
            using (var run = new InProcess("buyer2@example.com", hosted: true))
            {
                // With a hosted page the controller redirects there; the query of that redirect
                // URL is what the page would send back.
                var hosted = (RedirectResult)run.Controller<SubscriberMaintenanceController>("buttonPayCreditCartExternal=Pay").SubscriberIndex(run.Model("CreditCardSelectedMonthsToPay=03&AmountDisplay=30"), run.Form("TotalAmountHiddenControl=$30.00"));
                var back = HttpUtility.ParseQueryString(new Uri(hosted.Url).Query); // the approving page sends the buyer back at once
                // The return call is made with the values read from the redirect, as the approving
                // page would make it.
                run.Controller<SubscriberMaintenanceController>().ExternalCreditCard(back["reference"], back["guid"], back["method"], back["certified"], back["username"], null, back["ptgorderid"], back["payprogcontrol"], back["ptgprovider"], "1", "T-1", "30.00");
                Assert.Equal(DateTime.Today.AddMonths(3), Main<WebUser>.GetById(run.User.Id).PaidToDate.Value.Date);
            }
        }

        [Fact]
        public void U3_AnnualSubscription_FromEscrow_MovesPaidToDateByOneYear()
        {
            // The annual setting is changed directly here, and set clears both setting caches so
            // the next read sees the new value.
            Setting annual = Main<Setting>.GetAll().FirstOrDefault(x => x.SettingName == "GetUseAnnualSubscription") ?? new Setting { SettingName = "GetUseAnnualSubscription" };
            Action<string> set = value => { annual.SettingValue = value; Main<Setting>.Change(annual); MvcApplication.Settings = null; Main.Instance().GetSettingValue = null; };
            set("true");
            try
            {
                using (var run = new InProcess("subscriber@example.com"))
                {
                    // The year runs from the later of today and a paid-to date still in the
                    // future, so a past date gives today plus one year.
                    DateTime from = run.User.PaidToDate.HasValue && run.User.PaidToDate.Value.Date > DateTime.Today ? run.User.PaidToDate.Value.Date : DateTime.Today;
                    run.Controller<SubscriberMaintenanceController>("buttonPayEscrow=Pay").SubscriberIndex(run.Model("AmountDisplay=120"), run.Form("TotalAmountHiddenControl=$120.00"));
                    Assert.Equal(from.AddYears(1), Main<WebUser>.GetById(run.User.Id).PaidToDate.Value.Date);
                }
            }
            finally
            {
                set("false");
            }
        }

        [Fact]
        public void U6_PaidCard_DepositRaisesTheEscrowBalanceByTheAmount()
        {
            using (var run = new InProcess("escrow@example.com"))
            {
                var result = (ViewResult)run.Controller<EscrowBalanceController>().EscrowIndex(run.Model(Card + "&AmountDisplay=50.00"), run.Form(""), "Deposit", null);
                Assert.Equal("~/Views/Cart/EscrowIndexReceipt.cshtml", result.ViewName);
                // The user's agent is read after the deposit, and its escrow balance must equal
                // the 50.00 paid.
                Assert.Equal(50m, Main<Agent>.GetById(Main<WebUser>.GetById(run.User.Id).AgentId.Value).EscrowBalance);
            }
        }

        [Fact]
        public void U4_PaidBankPurchase_SetsTheBankAndPaidToDate_SubAccountFollows_ViewingTakesOneFromTheMaster()
        {
            using (var run = new InProcess("master@example.com", true))
            {
                // A bank of 7 before the purchase is what the history must record as unused.
                run.User.SubscriptionBank = 7;
                Main<WebUser>.Change(run.User);
                run.Controller<SubscriberMaintenanceOnQuantityController>().SubscriberOnQuantityIndex();
                // The 100.00 fee buys the tier of 50 documents.
                var result = (ViewResult)run.Controller<SubscriberMaintenanceOnQuantityController>("buttonPayCreditCart=Pay").SubscriberOnQuantityIndex(run.Model(Card + "&AmountDisplay=100.00"), run.Form("FeeListID=100.00"));
                Assert.Equal("~/Views/SubscriberMaintenanceOnQuantity/SubscriberIndexOnQuantityReceipt.cshtml", result.ViewName);
                WebUser master = Main<WebUser>.GetById(run.User.Id);
                Assert.Equal(50, master.SubscriptionBank);
                Assert.Equal(DateTime.Today.AddMonths(1).AddDays(1).AddMinutes(-1), master.PaidToDate.Value, TimeSpan.FromSeconds(1)); // 23:59 a month ahead
                // The active sub-account takes the master's new paid-to date.
                Assert.Equal(master.PaidToDate, Main.Instance().GetWebUserByEmail("sub1@example.com").PaidToDate);
                Assert.Equal(7, Main<SubscriptionHistory>.GetAll().Last(x => x.WebUserId == master.Id).UnusedBank); // the bank the purchase ended

                // The session switches to the sub-account, and its viewing takes one from the
                // master's bank, so 50 becomes 49.
                run.LogOn("sub1@example.com");
                run.Controller<DocumentController>().ViewThisImageUpdate("15");
                Assert.Equal(49, Main<WebUser>.GetById(master.Id).SubscriptionBank);
            }
        }

        [Theory]
        [InlineData(false, 3, 0, 30.00)]   // monthly: the subscriber fee of 10.00 a month
        [InlineData(true, 10, 0, 25.00)]   // quantity: bank fee for 10 documents, one month
        [InlineData(true, 50, 3, 300.00)]  // quantity: bank fee for 50 documents, three months
        public void SetMonthsToSubscribe_PricesTheTierForTheMonths(bool quantity, int tier, int months, decimal total)
        {
            // A tier of 10 for one month costs 25.00; a tier of 50 for three months costs 3 ×
            // 100.00 = 300.00; and monthly, three months cost 3 × 10.00 = 30.00.
            using (var run = new InProcess("bank@example.com", quantity))
            {
                Order order = Main.Instance().OrderService.GetWebUserMonthlyOrder(run.User.Id, 1);
                // A months value of 0 means the single-month call, which records one subscription
                // month.
                if (months == 0)
                    Main.Instance().SetMonthsToSubscribe(order, tier);
                else
                    Main.Instance().SetMonthsToSubscribeWithMultiple(order, tier, months);
                Assert.Equal(total, order.TotalFees());
                Assert.Equal(months == 0 ? 1 : months, order.Documents[0].SubscriptionMonths);
            }
        }

        [Theory]
        [InlineData(5, 4)]
        [InlineData(999999, 999999)]  // unlimited
        public void DecrementBank_TakesOneUnlessTheBankIsUnlimited(int bank, int left)
        {
            using (var run = new InProcess("bank@example.com"))
            {
                run.User.SubscriptionBank = bank;
                Main<WebUser>.Change(run.User);
                // A bank of 999999 counts as unlimited and is left unchanged.
                SubscriberMaintenanceOnQuantityController.DecrementBank(run.User.Id);
                Assert.Equal(left, Main<WebUser>.GetById(run.User.Id).SubscriptionBank);
            }
        }

        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]   // an inactive sub-account keeps its date
        [InlineData(false, true, false)]   // monthly subscriptions: only while sub-account months are free
        public void SubAccounts_FollowTheMastersPaidToDate(bool quantity, bool active, bool follows)
        {
            using (var run = new InProcess("master@example.com", quantity))
            {
                WebUser sub = Main.Instance().GetWebUserByEmail("sub1@example.com");
                sub.Active = active;
                // A date far in the past makes it plain whether the sub-account followed the
                // master.
                sub.PaidToDate = new DateTime(2001, 1, 1);
                Main<WebUser>.Change(sub);
                SubscriberMaintenanceOnQuantityController.UpdatedPaidToDateOfSubAccounts(run.User.Id);
                // The sub-account should hold the master's paid-to date when it follows, and the
                // old date otherwise.
                Assert.Equal(follows ? run.User.PaidToDate : sub.PaidToDate, Main<WebUser>.GetById(sub.Id).PaidToDate);
                // The database outlives the test, so the sub-account is made active again for the
                // other tests.
                sub.Active = true;
                Main<WebUser>.Change(sub);
            }
        }

        /// <summary>
        /// A request of the site in this process: HttpContext.Current with a session logged on as
        /// the user (by the site's own SetUserSessionInfo) and the card processor stand-in approving
        /// charges until disposed; with quantity, this process's settings switch to subscriptions
        /// based on quantities paid with the bank fee until disposed; with hosted, to the hosted payment page.
        /// </summary>
        internal sealed class InProcess : IDisposable
        {
            /// <summary>
            /// Remembered so that Dispose resets only the settings this run changed.
            /// </summary>
            private readonly bool quantity, hosted;

            public InProcess(string email, bool quantity = false, bool hosted = false)
            {
                this.quantity = quantity;
                this.hosted = hosted;
                // Settings are written first, before the caches below read them.
                if (quantity)
                    Settings("GetSubsriptionsAreBasedOnQuantities", "true", "GetSubscriberPaymentFeeCode", "SUBBANK");
                if (hosted)
                    Settings("WebUseExternalCreditCardProvider", "true", "WebExternalCreditCardProvider", "PayNowLink");
                // Outside a web host Mono reads the web configuration only while HttpContext.Current
                // is null: the cache, the model metadata and the XML serializer of the connection
                // read theirs once, here, before it is set.
                HttpRuntime.Cache["Current.Settings"] = MvcApplication.Settings;
                ModelMetadataProviders.Current.GetMetadataForType(null, typeof(CreditCardInformationModel));
                GlobalConnectionSingleton.GetInstance();
                // The sub-account and payment code read the session through this context, so it
                // must exist before the log-on.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
                // An in-process session with a 20-minute timeout, created fresh for each run.
                SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                    new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
                CardProcessorStandIn.ApproveCharges = true;
                try
                {
                    // If the log-on fails, Dispose undoes the settings, the approval and the
                    // context before the error is rethrown.
                    LogOn(email);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public WebUser User { get; private set; }

            public void LogOn(string email)
            {
                User = Main.Instance().GetWebUserByEmail(email);
                // A user without an agent passes agent id 0.
                AccountController.SetUserSessionInfo(true, email, 1, User.Id, User.AgentId.GetValueOrDefault().ToString());
                HttpContext.Current.Session["InitialSubscriberLevel"] = User.SubscriberLevel;
            }

            /// <summary>
            /// The buttons text is parsed as a query string and becomes the request's Params; the
            /// empty default means no button was pressed.
            /// </summary>
            public T Controller<T>(string buttons = "") where T : Controller, new()
            {
                var controller = new T();
                controller.ControllerContext = new ControllerContext(new Context(HttpUtility.ParseQueryString(buttons)), new System.Web.Routing.RouteData(), controller);
                // The controller gets a UrlHelper so it can build redirect and link URLs.
                controller.Url = new UrlHelper(controller.ControllerContext.RequestContext);
                return controller;
            }

            public FormCollection Form(string form)
            {
                return new FormCollection(HttpUtility.ParseQueryString(form));
            }

            /// <summary>The model bound from the form fields as the site binds a post.</summary>
            public CreditCardInformationModel Model(string form)
            {
                var context = new ModelBindingContext
                {
                    ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(CreditCardInformationModel)),
                    ValueProvider = new NameValueCollectionValueProvider(HttpUtility.ParseQueryString(form), System.Globalization.CultureInfo.InvariantCulture)
                };
                // A HomeController is built only to supply a ControllerContext for the binder.
                return (CreditCardInformationModel)new DefaultModelBinder().BindModel(Controller<HomeController>().ControllerContext, context);
            }

            public void Dispose()
            {
                // Charges go back to being declined and the context is cleared before the settings
                // are reset.
                CardProcessorStandIn.ApproveCharges = false;
                HttpContext.Current = null;
                // Settings are reset to fixed values (false, SUBMONTH) rather than to any values
                // read before the run.
                if (quantity)
                    Settings("GetSubsriptionsAreBasedOnQuantities", "false", "GetSubscriberPaymentFeeCode", "SUBMONTH");
                if (hosted)
                    Settings("WebUseExternalCreditCardProvider", "false");
            }

            /// <summary>Sets each named setting (name, value, name, value, ...) in this process.</summary>
            private static void Settings(params string[] pairs)
            {
                for (int i = 0; i < pairs.Length; i += 2)
                {
                    // A missing setting is created under its name.
                    Setting setting = Main<Setting>.GetAll().FirstOrDefault(x => x.SettingName == pairs[i]) ?? new Setting { SettingName = pairs[i] };
                    setting.SettingValue = pairs[i + 1];
                    Main<Setting>.Change(setting);
                }
                // Both caches are cleared so the next read reloads from the database.
                MvcApplication.Settings = null;
                Main.Instance().GetSettingValue = null;
            }
        }

        /// <summary>The request context of a controller: the session of HttpContext.Current, the
        /// posted buttons as the request's parameters, and the site's application state.</summary>
        private sealed class Context : HttpContextWrapper
        {
            private readonly Request request;

            /// <summary>
            /// The base wraps HttpContext.Current, so the session comes from there while the
            /// request is replaced.
            /// </summary>
            public Context(System.Collections.Specialized.NameValueCollection buttons) : base(HttpContext.Current)
            {
                request = new Request { Values = buttons };
            }

            public override HttpRequestBase Request
            {
                get { return request; }
            }

            public override HttpApplicationStateBase Application
            {
                // Each read returns a new object whose every key reads "false" and drops any
                // write.
                get { return new ApplicationState(); }
            }

            public override HttpResponseBase Response
            {
                // Wraps the current response but leaves virtual paths unchanged.
                get { return new Response(); }
            }
        }

        private sealed class Request : HttpRequestBase
        {
            /// <summary>
            /// Code that reads the query string or server variables finds an empty collection
            /// rather than null.
            /// </summary>
            private readonly System.Collections.Specialized.NameValueCollection empty = new System.Collections.Specialized.NameValueCollection();
            public System.Collections.Specialized.NameValueCollection Values;

            public override System.Collections.Specialized.NameValueCollection Params
            {
                get { return Values; }
            }

            public override System.Collections.Specialized.NameValueCollection QueryString
            {
                get { return empty; }
            }

            public override System.Collections.Specialized.NameValueCollection ServerVariables
            {
                get { return empty; }
            }

            public override Uri Url
            {
                // Requests always appear to come to the site root on loopback.
                get { return new Uri("http://127.0.0.1/"); }
            }

            public override string ApplicationPath
            {
                get { return "/"; }
            }

            public override HttpBrowserCapabilitiesBase Browser
            {
                // A browser capability set holding only the browser name "Test".
                get { return new HttpBrowserCapabilitiesWrapper(new HttpBrowserCapabilities { Capabilities = new System.Collections.Hashtable { { "browser", "Test" } } }); }
            }
        }

        private sealed class Response : HttpResponseWrapper
        {
            public Response() : base(HttpContext.Current.Response)
            {
            }

            public override string ApplyAppPathModifier(string virtualPath)
            {
                // Returns the path unchanged, with nothing inserted into it.
                return virtualPath;
            }
        }

        private sealed class ApplicationState : HttpApplicationStateBase
        {
            public override object this[string name]
            {
                // Every application value reads "false", and writes are ignored.
                get { return "false"; }
                set { }
            }
        }
    }
}
