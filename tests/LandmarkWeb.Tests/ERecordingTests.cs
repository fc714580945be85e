/*
 * Drives the eRecording pages over HTTP as one logged-on agent: it uploads TIFF pages, posts
 * document forms built by Doc, submits them, pays on the payment page and then reads the order
 * back from the history and detail pages. Every test except the capture-handler one takes the
 * static agent client from NewSubmission, so they all share one session, and each test starts a
 * fresh submission before posting. SubmitTwoDocuments and Pay must run in that order, because the
 * payment page only exists after a submission. The capture test uses its own client and checks the
 * stored file on disk.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using Xunit;
using static LandmarkWeb.Tests.Web;

namespace LandmarkWeb.Tests
{
    /// <summary>
    /// Jobs E1 (eRecording submission), E2 (paying it) and E3 (the agent's eRecording history), and the imaging
    /// handlers. The seeded web user records@sample-title.example belongs to agent TITLE1 (escrow 500, project account
    /// P-100); deeds and mortgages require a parcel id, a grantor and grantee name and a legal with lot and subdivision;
    /// the recording fee of a one-page document is $10.00.
    /// </summary>
    [Collection("Site")]
    public class ERecordingTests
    {
        private readonly SiteFixture site;

        public ERecordingTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Builds a multipart body with one generated TIFF page under the part name "file", plus
        /// extra string parts taken from fields as name/value pairs, so fields must have an even
        /// length. For example ("contentType", "eRecordings") adds a part named contentType. The
        /// response body is returned as text, and the submission tests use that text as the
        /// document's Filename.
        /// </summary>
        private static string Upload(HttpClient client, string url, string name = "scan.tif", params string[] fields)
        {
            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(Tiff.CreateCustomMsgTiff("eRecording test page", false));
            file.Headers.ContentType = new MediaTypeHeaderValue("image/tiff");
            form.Add(file, "file", name);
            // Steps by two: fields[i] is the part name and fields[i + 1] its value.
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new StringContent(fields[i + 1]), fields[i]);
            return Html(client.PostAsync(url, form).Result);
        }

        /// <summary>
        /// The agent's browser (one for all the tests: a web user may be logged on in one session only) with a new
        /// submission started.
        /// </summary>
        private HttpClient NewSubmission()
        {
            // Logs on only once, because the client is static and outlives the per-test class
            // instances that xUnit creates; a second logon in a new client would end up with a
            // second session for the same user.
            if (agent == null)
            {
                agent = site.NewClient();
                LogOn(agent, "records@sample-title.example", "Record#2024");
            }
            // Runs on every call, even with an existing client, so each test begins with a new,
            // empty submission rather than the previous test's documents.
            GetHtml(agent, "SubmitOrder/Index?bNew=true");
            return agent;
        }

        private static HttpClient agent;

        /// <summary>The form fields of the current document as the submission page posts them.</summary>
        private static List<string> Doc(int index, int typeId, string file, string parcel = "P-100", string grantor = "SELLER", string lot = "7", int pages = 1)
        {
            // Three prefixes for the posted model paths: the current document, its type-specific
            // fields and the fields of its first legal group.
            string d = "CurrentDocument.", s = d + "SingleDocumentTypeFields[", l = d + "GroupLegals[0].LegalFields[";
            // A flat list that alternates field names and values. The defaults (parcel, grantor
            // last name, lot, one page) pass every rule in the class summary, so each theory case
            // breaks exactly one of them by overriding a single argument. PageCount is posted both
            // under the document prefix and bare.
            return new List<string>
            {
                "SharedProperties.DocumentLimit", "5", d + "Index", index.ToString(), d + "DocMode", "Import", d + "DocumentTypeId", typeId.ToString(),
                d + "Filename", file, d + "PageCount", pages.ToString(), "PageCount", pages.ToString(),
                s + "0].FieldName", "TextField1", s + "0].DataType", "STRING", s + "0].Value", parcel,
                s + "1].FieldName", "Consideration1", s + "1].DataType", "DECIMAL", s + "1].Value", "150000",
                d + "GrantorNames[0].Index", "0", d + "GrantorNames[0].NameType", "0", d + "GrantorNames[0].LastName", grantor, d + "GrantorNames[0].FirstName", "ANN",
                d + "GranteeNames[0].Index", "0", d + "GranteeNames[0].NameType", "1", d + "GranteeNames[0].LastName", "BUYER", d + "GranteeNames[0].FirstName", "BOB",
                d + "GroupLegals[0].Index", "0", d + "GroupLegals[0].DocIndex", index.ToString(),
                l + "0].FieldName", "DocumentLegal.Lot", l + "0].DataType", "STRING", l + "0].Value", lot,
                l + "1].FieldName", "DocumentLegal.Subdivision", l + "1].DataType", "STRING", l + "1].Value", "OAK HILLS"
            };
        }

        /// <summary>The hidden fields of a page or editor whose names start with prefix, as its form posts them.</summary>
        private static IEnumerable<string> Hidden(string html, string prefix)
        {
            // The pattern only matches inputs written with type, name and value in that order.
            // Each match yields its name and its HTML-decoded value, so the result has the same
            // name/value shape that Doc produces. The result is lazy, so each enumeration runs the
            // regex again.
            return Regex.Matches(html, "<input type=\"hidden\" name=\"(" + Regex.Escape(prefix) + "[^\"]*)\" value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) });
        }

        /// <summary>Enters a deed and a mortgage, each with an uploaded one-page TIFF, and submits them: the payment page.</summary>
        private static string SubmitTwoDocuments(HttpClient client)
        {
            // The text returned by the upload serves as the deed's Filename in the next post.
            string first = Upload(client, "SubmitOrder/UploadImportImage");
            // Posts the deed as document 0 with NextDocIndex 1, which saves it and opens an empty
            // second document; the page then says "Document 2".
            Assert.Contains("Document 2", Html(PostForm(client, "SubmitOrder/LoadDocumentByIndex", Doc(0, 1, first).Concat(new[] { "NextDocIndex", "1" }))));
            string second = Upload(client, "SubmitOrder/UploadImportImage");
            // Back to the deed from the mortgage: its own type is shown, not the one posted.
            Assert.Contains("<option selected=\"selected\" value=\"1\">DEED", Html(PostForm(client, "SubmitOrder/LoadDocumentByIndex", Doc(1, 2, second).Concat(new[] { "NextDocIndex", "0" }))));
            // Posts the mortgage again, now with grantor LENDER, and presses Submit. The payment
            // page returned carries this last version, which is why the history later lists
            // "LENDER, ANN".
            return Html(PostForm(client, "SubmitOrder/Index", Doc(1, 2, second, grantor: "LENDER").Concat(new[] { "NextDocIndex", "1", "buttonSubmitSubmitOrder", "Submit" })));
        }

        private static string Pay(HttpClient client, params string[] fields)
        {
            // Fetches the payment page first, only to take its anti-forgery token for the post.
            string page = GetHtml(client, "SubmitOrderPayment/PaymentIndex");
            string token = Token(page);
            // The amount is fixed at 20.00 to match the two one-page documents of
            // SubmitTwoDocuments at $10.00 each.
            return Html(PostForm(client, "SubmitOrderPayment/PaymentIndex", new[] { "__RequestVerificationToken", token, "AmountDisplay", "20.00" }.Concat(fields)));
        }

        [Fact]
        public void E1_E2_E3_SubmitTwoDocuments_PreviewPayFromProjectAccount_SeeInHistoryAndDetail()
        {
            HttpClient client = NewSubmission();
            string file = Upload(client, "SubmitOrder/UploadImportImage");
            // The preview of the uploaded TIFF comes back as a PDF; the first four bytes are
            // compared with the PDF signature.
            byte[] pdf = client.GetAsync("SubmitOrder/GetImportPreview?filename=" + file).Result.Content.ReadAsByteArrayAsync().Result;
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            // Posting document 0 with type 1 and NextDocIndex 0 stays on the same document and
            // renders that type's fields, including Parcel ID.
            Assert.Contains("Parcel ID", Html(PostForm(client, "SubmitOrder/LoadDocumentByIndex",
                new[] { "SharedProperties.DocumentLimit", "5", "CurrentDocument.Index", "0", "CurrentDocument.DocumentTypeId", "1", "NextDocIndex", "0" })));
            // The blank editors are requested for index 1, the second legal group and the second
            // grantor row, and their markup carries that index in the field names.
            Assert.Contains("Subdivision", GetHtml(client, "SubmitOrder/BlankGroupLegalEditor?groupLegalIndex=1&docIndex=0"));
            Assert.Contains("GrantorNames[1].LastName", GetHtml(client, "SubmitOrder/BlankNameEditorRow?nameIndex=1&nameType=0&docIndex=0"));

            string payment = SubmitTwoDocuments(client);
            Assert.Contains("$20.00", payment);
            // Only payment types that take money are offered: card, escrow, project account.
            Assert.Contains(">Escrow</option>", payment);
            Assert.DoesNotContain(">Web payment</option>", payment);
            Assert.Contains("<h2>Landmark Web Official Records Search</h2>", payment);
            // Payment type 5 makes the entry editor show the project field; the same type is then
            // paid with project account 1.
            Assert.Contains("Project", Html(PostForm(client, "SubmitOrderPayment/PaymentEntryEditor", new[] { "PaymentTypeId", "5" })));
            string done = Pay(client, "PaymentTypeId", "5", "ProjectAccountId", "1");
            // The order number is read from the confirmation text; an empty match means the
            // payment was not taken.
            string order = Regex.Match(done, "Your eRecording order (\\d+) has been submitted").Groups[1].Value;
            Assert.NotEqual("", order);

            string history = GetHtml(client, "eRecordOrderHistory");
            Assert.Contains("SubmitOrder/OrderDetail/" + order, history);
            Assert.Contains("LENDER, ANN", history);
            // The link comes from raw HTML, so "&amp;" is turned back into "&" before the URL is
            // requested.
            string image = Regex.Match(history, "href=\"/(Document/GetDocumentForPrintPNG[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");
            Assert.Contains("data:image/png;base64", GetHtml(client, image));
            string detail = GetHtml(client, "SubmitOrder/OrderDetail/" + order);
            Assert.Contains("Status: POSTED", detail);
            // The legal is shown as lot then subdivision: Doc's "7" and "OAK HILLS" give "7 OAK
            // HILLS".
            Assert.Contains("7 OAK HILLS", detail);
            Assert.Contains("SELLER, ANN; BUYER, BOB", detail);

            // Another party's order (the seed's web cart 900) is neither shown nor found; an order number that is no
            // number is not found either.
            Assert.Contains("<h2>eRecording Order History</h2>", GetHtml(client, "SubmitOrder/OrderDetail/900"));
            Assert.DoesNotContain("OrderDetail/900", GetHtml(client, "eRecordOrderHistory?limitToSpecificOrder=900"));
            // A non-numeric id is reported by name in the error text.
            Assert.Contains("ERROR: Order Id abc was not found.", GetHtml(client, "eRecordOrderHistory?limitToSpecificOrder=abc"));
        }

        [Fact]
        public void E1_SubmissionPage_WithoutASubmissionInTheSession_StartsANewOne()
        {
            HttpClient client = NewSubmission();
            // Logs off and on again with the shared client, so the session holds no submission and
            // later tests still find the agent logged on.
            GetHtml(client, "Account/LogOff");
            LogOn(client, "records@sample-title.example", "Record#2024");
            // Index without bNew=true would otherwise show an existing submission; here it must
            // start at Document 1.
            Assert.Contains("<h3>Document 1</h3>", GetHtml(client, "SubmitOrder/Index"));
        }

        [Theory]
        [InlineData("", "SELLER", "7", 1, "Document 2 is missing a value for Parcel ID.")]
        [InlineData("P-100", "", "7", 1, "Document 2 has a Direct Name name missing a last or business name.")]
        [InlineData("P-100", "SELLER", "", 1, "Document 2 is missing a value for legal group #1 Lot.")]
        [InlineData("P-100", "SELLER", "7", 3, "Document 2 has an entered page count that does not match the actual number of pages.")]
        [InlineData("P 100", "SELLER", "7", 1, "Document 2 has a value for Parcel ID that contained invalid characters that were removed")]
        public void E1_Submission_WithAFaultyDocument_IsRefusedWithTheMessage(string parcel, string grantor, string lot, int pages, string message)
        {
            // The first document is always valid, so each expected message names Document 2.
            HttpClient client = NewSubmission();
            string first = Upload(client, "SubmitOrder/UploadImportImage");
            Html(PostForm(client, "SubmitOrder/LoadDocumentByIndex", Doc(0, 1, first).Concat(new[] { "NextDocIndex", "1" })));
            string second = Upload(client, "SubmitOrder/UploadImportImage");
            string html = Html(PostForm(client, "SubmitOrder/Index", Doc(1, 2, second, parcel, grantor, lot, pages).Concat(new[] { "NextDocIndex", "1", "buttonSubmitSubmitOrder", "Submit" })));
            // The expected text is HTML-encoded the way the page renders it, so characters such as
            // quotes in a message still compare equal.
            Assert.Contains(WebUtility.HtmlEncode(message), html);
            Assert.Contains("eRecording Submission", html);
        }

        /// <summary>Add document (the page's script posts the form, with its shared properties) gives the new document the
        /// default type's fields, and Save document keeps their required marks.</summary>
        [Fact]
        public void E1_AddedDocument_HasTheDefaultTypesFields_WhoseRequiredMarksStayOnSave()
        {
            HttpClient client = NewSubmission();
            // Takes the SharedProperties hidden fields the page itself carries, rather than the
            // values Doc hard-codes.
            IEnumerable<string> shared = Hidden(GetHtml(client, "SubmitOrder/Index"), "SharedProperties.");
            // Only the index and NextDocIndex 1 are posted with them, which is what the Add
            // document script sends; the server creates document 2 with the default type.
            string added = Html(PostForm(client, "SubmitOrder/LoadDocumentByIndex", shared.Concat(new[] { "CurrentDocument.Index", "0", "NextDocIndex", "1" })));
            Assert.Contains("<h3>Document 2</h3>", added);
            Assert.Contains("Parcel ID *", added);
            // Re-posts the added document's own hidden fields with type 1 and the Save button, so
            // the save goes through the same binding the browser uses.
            string saved = Html(PostForm(client, "SubmitOrder/Index", shared.Concat(Hidden(added, "CurrentDocument."))
                .Concat(new[] { "CurrentDocument.DocumentTypeId", "1", "NextDocIndex", "1", "buttonSubmitSave", "Save document" })));
            Assert.Contains("Parcel ID *", saved);
        }

        /// <summary>A legal field that the deed's type does not define (a section, from another type) is passed over.</summary>
        [Fact]
        public void E1_Submission_WithALegalFieldThatTheTypeLacks_GoesOnToPayment()
        {
            HttpClient client = NewSubmission();
            string file = Upload(client, "SubmitOrder/UploadImportImage");
            // Index 2 comes after the two legal fields that Doc already posts for group 0.
            string l = "CurrentDocument.GroupLegals[0].LegalFields[2].";
            string html = Html(PostForm(client, "SubmitOrder/Index", Doc(0, 1, file)
                .Concat(new[] { l + "FieldName", "DocumentLegal.Section", l + "DataType", "STRING", l + "Value", "12", "NextDocIndex", "0", "buttonSubmitSubmitOrder", "Submit" })));
            // Reaching the payment page with a single document's fee shows that the extra Section
            // field was ignored rather than refused.
            Assert.Contains("$10.00", html);
        }

        [Fact]
        public void E1_Submission_WithoutAnImage_IsRefused()
        {
            HttpClient client = NewSubmission();
            // An empty Filename stands for a document whose image was never uploaded.
            string html = Html(PostForm(client, "SubmitOrder/Index", Doc(0, 1, "").Concat(new[] { "NextDocIndex", "0", "buttonSubmitSubmitOrder", "Submit" })));
            Assert.Contains("Document 1 is missing an uploaded image.", html);
        }

        [Theory]
        [InlineData(new[] { "PaymentTypeId", "3" }, "has been submitted")]
        [InlineData(new[] { "PaymentTypeId", "5" }, "Project not selected")]
        [InlineData(new[] { "PaymentTypeId", "2", "CreditCardSelectedType", "VISA", "CardNumber", "4111111111111111", "CVV", "123", "CreditCardSelectedExpMonth", "12",
            "CreditCardSelectedExpYear", "2030", "FirstName", "Robin", "LastName", "Recorder", "Address1", "1 Main", "City", "Sampleton", "State", "ST", "ZipCode", "00001",
            "EmailAddress", "records@sample-title.example", "EmailAddressConfirm", "records@sample-title.example", "PhoneNumber", "5551234", "CreditCardUserAcknowledgedFee", "true" },
            "the card was not accepted")]
        public void E2_Payment_ByEscrowIsTaken_WithoutProjectOrByDeclinedCardIsRefused(string[] fields, string expected)
        {
            HttpClient client = NewSubmission();
            SubmitTwoDocuments(client);
            // Each case posts only its own payment fields; the expected text tells apart a taken
            // payment (escrow), a missing project and a refused card.
            Assert.Contains(expected, Pay(client, fields));
        }

        [Fact]
        public void Handlers_CaptureStoresTheUpload()
        {
            // A fresh client with no logon, separate from the shared agent.
            HttpClient client = site.NewClient();
            // The three content-type fields choose the folder the handler stores the file under.
            string json = Upload(client, "WebCaptureHandler.ashx", "capture-test.tif", "contentType", "eRecordings", "contentTypeDocumentClass", "Orders", "contentTypeDescription", "test");
            // The id is read from the JSON reply as 36 hex-and-hyphen characters; an empty match
            // makes the file check fail.
            string id = Regex.Match(json, "\"id\":\"([0-9a-f-]{36})\"").Groups[1].Value;
            // The expected path is SiteFolder/App_Data/DocumentStore/eRecordings/Orders/{id}.tif,
            // built from the posted content type and document class; the JSON is passed as the
            // failure message.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(site.SiteFolder, "App_Data", "DocumentStore", "eRecordings", "Orders", id + ".tif")), json);
        }
    }
}
