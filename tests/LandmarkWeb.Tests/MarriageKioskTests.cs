/*
 * Tests the marriage licence kiosk in two ways. Over HTTP, Send posts url-encoded forms through
 * the intro (language, then the two yes answers) and on to the application save. In process, the
 * SubscriptionTests.InProcess runner calls MarriageKioskController directly, and the created order
 * and document are read back through ProxyLocator.Service(). The county models' validation methods
 * are also called on bare model objects. Two tests change shared state: the cached document types,
 * or the GetMarriageDataModel setting. Each puts that state back in a finally block, so later
 * tests in the "Site" collection see the seeded setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Landmark.ServiceAgents;
using LandmarkWeb.Models;
using Xunit;
using static LandmarkWeb.Tests.Web;

namespace LandmarkWeb.Tests
{
    /// <summary>
    /// The marriage licence kiosk (jobs M1 and M2) with the seeded Generic county model and the prompts of the
    /// MarriageKioskLanguage document type; the county models' own rules are called directly.
    /// </summary>
    [Collection("Site")]
    public class MarriageKioskTests
    {
        /// <summary>
        /// A complete, valid application as a url-encoded form body; the birth-date tests replace
        /// one field in it with Regex.Replace, and the county test appends its own choices.
        /// </summary>
        private const string Filled = "kioskTitle=Marriage License&grmFirstName=Kiosk&grmLastName=Tester&grmRace=4&grmState=46&grmDOB=01/02/1990"
            + "&grmBirthState=45&grmEverMarried=false&brdFName=Ana&brdLName=Tester&brdRace=2&brdState=45&brdDOB=03/04/1992&brdBirthState=33&brdEverMarried=false";

        private readonly SiteFixture site;

        public MarriageKioskTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void Intro_UnderTheKioskLayout_TakesTheLanguageIntoTheApplicationForm()
        {
            HttpClient client = site.NewClient();
            string html = Send(client, "MarriageIntro/Index", null);
            Assert.Contains("<h1>Marriage License Kiosk</h1>", html);
            // The kiosk layout has no navigation bar, unlike the site's normal pages.
            Assert.DoesNotContain("<nav>", html);
            Assert.Contains("value=\"eSpanish\"", html);
            // Choosing Spanish switches the intro text, and the same session carries that language
            // on to the application form.
            Assert.Contains("Antes de solicitar", Send(client, "MarriageIntro/SubmitMarriageIntroLanguageSelect", "idSelectedLanguage=eSpanish"));
            html = Send(client, "MarriageIntro/SubmitMarriageIntro", "BrideAnswer=yes&GroomAnswer=yes&buttonSubmitMarriage=");
            Assert.Contains("Fecha de nacimiento", html);
            Assert.DoesNotContain("Groom date of birth", html);
        }

        [Theory]
        [InlineData("select", "yes", "Party 1 must make a selection.")]
        [InlineData("yes", "no", "You must answer yes to proceed.")]
        public void Intro_WithoutTwoYesAnswers_StaysOnTheQuestions(string party1, string party2, string message)
        {
            HttpClient client = site.NewClient();
            Send(client, "MarriageIntro/Index", null);
            Send(client, "MarriageIntro/SubmitMarriageIntroLanguageSelect", "idSelectedLanguage=eEnglish");
            // "select" stands for an unanswered question, and "no" for a refusal; either one keeps
            // the questions on screen.
            string html = Send(client, "MarriageIntro/SubmitMarriageIntro", "BrideAnswer=" + party1 + "&GroomAnswer=" + party2 + "&buttonSubmitMarriage=");
            Assert.Contains(message, html);
            // No grmDOB input means the application form was not reached.
            Assert.DoesNotContain("name=\"grmDOB\"", html);
        }

        [Fact]
        public void Application_Saves_ShowsItsOrderNumber_AndPrintsItsLabel()
        {
            HttpClient client = site.NewClient();
            string html = Save(client, Filled);
            Match number = Regex.Match(html, @"Order/Transaction #(\d+)");
            Assert.True(number.Success, html);
            // The label page prints the posted text body, so the order number must come back in
            // it.
            Assert.Contains("Order " + number.Groups[1].Value, Send(client, "MarriageKiosk/PrintLabel?PrintTextBody=Order%20" + number.Groups[1].Value, null));
        }

        [Theory]
        [InlineData("grmDOB=", "DOB is Invalid. mm/dd/yyyy")]
        [InlineData("brdDOB=01/01/2015", "Age of")]
        public void Application_WithABadBirthDate_IsRefusedWithTheModelsMessage(string change, string message)
        {
            HttpClient client = site.NewClient();
            string name = change.Split('=')[0];
            // The field name is taken from the change so that only that pair is replaced. For
            // example "grmDOB=" turns "grmDOB=01/02/1990" into "grmDOB=", an empty groom birth
            // date.
            string html = Save(client, Regex.Replace(Filled, name + "=[^&]*", change));
            Assert.Contains(message, html);
            Assert.DoesNotContain("Order/Transaction", html);
            // The refused application is shown again with its form, not the receipt.
            Assert.Contains("name=\"grmDOB\"", html);
        }

        [Fact]
        public void SavedApplication_IsADocumentOfTheKioskType_InAPostedOrderWithItsReceipt()
        {
            var services = ProxyLocator.Service();
            var model = new MarriageKiosk { kioskTitle = "Marriage License", grmFirstName = "Read", grmLastName = "Back", grmState = "46", grmDOB = "01/02/1990", brdFName = "Ann", brdLName = "Back", brdDOB = "03/04/1992" };
            Landmark.Domain.MainModule.Entities.ReceiptPostParams posted;
            // The runner is disposed by the using block, and the call made inside it posts the
            // model directly, without the intro.
            using (var run = new SubscriptionTests.InProcess("pat@example.com"))
                posted = run.Controller<LandmarkWeb.Controllers.MarriageKioskController>().PostMarriageKiosk(model);

            var order = services.GetWebUserOrderById(posted.Order.Id);
            var document = services.GetDocumentById(order.Documents[0].Id);
            // The contact name is built from the groom, last name first and in upper case: "Back"
            // and "Read" give "BACK, READ".
            Assert.Equal("BACK, READ", order.ContactName);
            Assert.Equal("MarriageKiosk", order.OrderSource);
            Assert.True(order.IsPosted());
            Assert.Equal(101, document.DocumentTypeId);
            Assert.Equal(order.Id, document.OrderId);
            Assert.Equal("READ", document.TextField1);
            Assert.Equal("TX", document.TextField16);
            // A cashier date on the order's receipt shows that the receipt was posted along with
            // the order.
            Assert.NotNull(services.GetReceiptForOrder(order.Id, false).CashierDate);
        }

        [Fact]
        public void SavedApplication_StoresTheBridesPickedStatesAsText()
        {
            var model = new MarriageKiosk { kioskTitle = "Marriage License", grmFirstName = "Read", grmLastName = "Back", grmState = "46", grmDOB = "01/02/1990", brdFName = "Ann", brdLName = "Back", brdState = "46", brdBirthState = "46", brdDOB = "03/04/1992" };
            Landmark.Domain.MainModule.Entities.ReceiptPostParams posted;
            using (var run = new SubscriptionTests.InProcess("pat@example.com"))
                posted = run.Controller<LandmarkWeb.Controllers.MarriageKioskController>().PostMarriageKiosk(model);

            var document = ProxyLocator.Service().GetDocumentById(ProxyLocator.Service().GetWebUserOrderById(posted.Order.Id).Documents[0].Id);
            // Both of the bride's state picks are posted as the same code and must be stored as
            // the same state text in TextField5 and TextField6.
            Assert.Equal(new[] { "TX", "TX" }, new[] { document.TextField5, document.TextField6 });
        }

        [Fact]
        public void SavedApplication_WithoutTheKioskDocumentType_IsReportedAsNotFiled()
        {
            var model = new MarriageKiosk { kioskTitle = "Marriage License", grmFirstName = "Not", grmLastName = "Filed", grmDOB = "01/02/1990", brdFName = "Ann", brdLName = "Filed", brdDOB = "03/04/1992" };
            // Removes the kiosk type from the application's shared list, so that the post cannot
            // find the type it files under.
            MvcApplication.DocumentTypes.RemoveAll(x => x.Code == "MarriageKiosk");
            try
            {
                using (var run = new SubscriptionTests.InProcess("pat@example.com"))
                {
                    var controller = run.Controller<LandmarkWeb.Controllers.MarriageKioskController>();
                    // A failed filing gives an order id of 0, and the message is put in ViewBag.
                    Assert.Equal(0, controller.PostMarriageKiosk(model).Order.Id);
                    Assert.StartsWith("Error: the application was not filed.", (string)controller.ViewBag.MarriageKioskReceiptMessage);
                }
            }
            finally
            {
                // Runs even if an assertion fails; the list is set to null rather than left
                // without the kiosk type.
                MvcApplication.DocumentTypes = null;
            }
        }

        [Fact]
        public void ColoradoModel_RefusesABrideWithoutHerGender_ThoughTheGroomsIsPicked()
        {
            // Only the groom's gender is set, so the test shows that ValidateBride checks the
            // bride's own field.
            var model = new MarriageKioskColoradoModel { grmGender = "1", brdDOB = "03/04/1992", PreferredLanguage = MarriageKioskLanguage.ePreferredLanguage.eEnglish };
            var errors = new List<string>();
            model.ValidateBride(errors);
            Assert.Contains("Gender is Required.", errors);
        }

        [Theory]
        [InlineData(typeof(MarriageKioskColoradoModel), "Gender is Required.", "Present Marital Status is Required.")]
        [InlineData(typeof(MarriageKioskMelvoTroModel), "State is Required.", "Birth State is Required.")]
        [InlineData(typeof(MarriageKioskZalveRaModel), "Gender is Required.", "Birth State is Required.")]
        [InlineData(typeof(MarriageKioskFenreLiaModel), "Role is required.", null)]
        public void CountyModel_RefusesAGroomWithoutItsRequiredFields(Type county, string first, string second)
        {
            // Every county type is created through the MarriageKiosk base with only the groom's
            // birth date and the language set, so its required fields are empty; FenreLia has just
            // one expected message, so second is null.
            var model = (MarriageKiosk)Activator.CreateInstance(county);
            model.grmDOB = "01/02/1990";
            model.PreferredLanguage = MarriageKioskLanguage.ePreferredLanguage.eEnglish;
            var errors = new List<string>();
            model.ValidateGroom(errors);
            Assert.Contains(first, errors);
            if (second != null)
                Assert.Contains(second, errors);
        }

        /// <summary>M2 with the FenreLia and ZalveRa county models, in-process (the seed picks Generic): the FenreLia
        /// form offers the seeded party roles (IndexFenreLia shows them as grmRole and brdRole) and the groom's role is
        /// saved; the ZalveRa form saves with a court chosen. Each save gives its order number.</summary>
        [Theory]
        [InlineData("FenreLia", "&grmRole=2&brdRole=3", "GROOM")]
        [InlineData("ZalveRa", "&grmGender=1&brdGender=1&grmDivorcedWidowedTypeOfCourt=1", null)]
        public void CountyModel_OffersItsLists_AndSavesTheChoicesWithAnOrderNumber(string county, string choices, string groomRole)
        {
            // The county is switched through the stored setting, and the finally block switches it
            // back to Generic whatever the outcome.
            MarriageDataModel(county);
            try
            {
                using (var run = new SubscriptionTests.InProcess("pat@example.com"))
                {
                    // Sets the session values the intro would leave behind, so that Index renders
                    // the form directly.
                    System.Web.HttpContext.Current.Session["MarriageIntroVisited"] = true;
                    System.Web.HttpContext.Current.Session["PreferredLanguage"] = "eEnglish";
                    var form = (System.Web.Mvc.ViewResult)run.Controller<LandmarkWeb.Controllers.MarriageKioskController>().Index("Marriage License", null, null);
                    // Each county has its own view, for example
                    // ~/Views/MarriageKiosk/IndexFenreLia.cshtml.
                    Assert.Equal("~/Views/MarriageKiosk/Index" + county + ".cshtml", form.ViewName);
                    if (groomRole != null)
                        Assert.Equal(new[] { "Bride", "Groom", "Spouse" }, ((System.Web.Mvc.SelectList)form.ViewBag.PartyRoles).Select(x => x.Text));
                    // A second controller is made with the save button in its request, and the
                    // form is Filled plus the county's choices.
                    var saved = (System.Web.Mvc.ViewResult)run.Controller<LandmarkWeb.Controllers.MarriageKioskController>("buttonSubmitSave=").Save(run.Form(Filled + choices));
                    Assert.Matches(@"Order/Transaction #\d+", (string)saved.ViewBag.MarriageKioskReceiptMessage);
                    var order = ProxyLocator.Service().GetWebUserOrderById((long)saved.ViewBag.OrderId);
                    // For FenreLia, grmRole=2 is expected to be stored as "GROOM" in ComboField7;
                    // ZalveRa sets no role, so the expected value is null.
                    Assert.Equal(groomRole, ProxyLocator.Service().GetDocumentById(order.Documents[0].Id).ComboField7);
                }
            }
            finally
            {
                MarriageDataModel("Generic");
            }
        }

        private static void MarriageDataModel(string county)
        {
            // First throws if the seed has no GetMarriageDataModel row.
            var setting = Main<Landmark.Domain.MainModule.Entities.Setting>.GetAll().First(x => x.SettingName == "GetMarriageDataModel");
            setting.SettingValue = county;
            Main<Landmark.Domain.MainModule.Entities.Setting>.Change(setting);
            // After the changed row is saved, both MvcApplication.Settings and the instance's
            // GetSettingValue are set to null.
            MvcApplication.Settings = null;
            Main.Instance().GetSettingValue = null;
        }

        [Theory]
        [InlineData(17, "Age of 17 is Invalid")]
        [InlineData(30, null)]
        public void Model_RefusesAnAgeBelowTheSettingsMinimum(int years, string message)
        {
            // The birth date is the given number of years plus one day ago, so the age is exactly
            // that number of years: 17 yields "Age of 17 is Invalid", and 30 yields no age
            // message.
            var model = new MarriageKiosk { grmDOB = DateTime.Today.AddYears(-years).AddDays(-1).ToString("MM/dd/yyyy") };
            var errors = new List<string>();
            model.ValidateGroom(errors);
            // Counts only the age messages, since other fields left empty in this bare model add
            // other errors.
            Assert.Equal(message == null ? 0 : 1, errors.FindAll(e => e.StartsWith("Age of")).Count);
            if (message != null)
                Assert.Contains(message, errors);
        }

        private string Save(HttpClient client, string form)
        {
            // Walks the intro the way a visitor does, with English and two yes answers, because
            // Save needs that session state and the form's anti-forgery token.
            Send(client, "MarriageIntro/Index", null);
            Send(client, "MarriageIntro/SubmitMarriageIntroLanguageSelect", "idSelectedLanguage=eEnglish");
            string html = Send(client, "MarriageIntro/SubmitMarriageIntro", "BrideAnswer=yes&GroomAnswer=yes&buttonSubmitMarriage=");
            // The token comes from the form page the intro returns. The request sends the kiosk
            // form's address as its Referer, as a browser posting from that page would.
            return Send(client, "MarriageKiosk/Save", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(html)) + "&" + form + "&buttonSubmitSave=",
                "MarriageKiosk?title=Marriage%20License");
        }

        private string Send(HttpClient client, string path, string form, string referer = null)
        {
            // A null form means a GET; otherwise the form text is sent as the body of a POST.
            var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, new Uri(site.BaseAddress, path));
            if (form != null)
                request.Content = Encoded(form);
            if (referer != null)
                request.Headers.Referrer = new Uri(site.BaseAddress, referer);
            using (HttpResponseMessage response = client.SendAsync(request).Result)
            {
                string html = response.Content.ReadAsStringAsync().Result;
                // Fails on any non-success status, and puts the path, the status code and the body
                // in the message.
                Assert.True(response.IsSuccessStatusCode, path + " gave " + (int)response.StatusCode + ":\n" + html);
                return html;
            }
        }
    }
}
