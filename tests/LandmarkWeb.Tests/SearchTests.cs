/*
 * Each test starts its own client through the shared site fixture, visits the root and accepts the
 * disclaimer, then posts search forms as the page does. Results are read back the way the grid
 * script reads them, by posting paging fields to Search/GetSearchResults. The tests compare the
 * document ids in DT_RowId against the seeded data. Later steps such as export, print, My List and
 * reports rely on the results held for that client by an earlier search, so the order of the calls
 * within each test matters. Every request made through Send must succeed, while Bytes returns the
 * body whatever the status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static LandmarkWeb.Tests.Web;

namespace LandmarkWeb.Tests
{
    /// <summary>
    /// The document search (jobs S1 to S10) over the seeded documents of stubs/data/Document.json,
    /// driven as the search page's forms and grid script do.
    /// </summary>
    [Collection("Site")]
    public class SearchTests
    {
        /// <summary>
        /// The fixture is shared by every class in the "Site" collection, which xUnit runs one
        /// class at a time.
        /// </summary>
        private readonly SiteFixture site;

        public SearchTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void SearchPage_AsksForTheDisclaimerFirst_ThenShowsTheSearchForms()
        {
            HttpClient client = site.NewClient();
            // Before the disclaimer is set, Search/Index answers with the Welcome page rather than
            // the forms.
            Send(client, HttpMethod.Get, "", null);
            Assert.Contains("Welcome", Send(client, HttpMethod.Get, "Search/Index", null));
            Send(client, HttpMethod.Get, "Search/SetDisclaimer", null);
            string html = Send(client, HttpMethod.Get, "Search/Index", null);
            foreach (string form in new[] { "searchCriteriaName", "searchCriteriaBookPage", "searchCriteriaMarriage", "searchCriteriaTorren", "searchCriteriaParcelId" })
                Assert.Contains("id=\"" + form + "\"", html);
            // The section query value picks which criteria form is shown; the name form is then
            // rendered hidden.
            html = Send(client, HttpMethod.Get, "search/index?theme=.blue&section=searchCriteriaConsideration&quickSearchSelection=", null);
            Assert.Contains("id=\"searchCriteriaConsideration\">", html);
            Assert.Contains("id=\"searchCriteriaName\" hidden", html);
        }

        /// <summary>
        /// Name type 0 gives the union of types 1 and 2 (5,13,15 plus 4,12 gives 4,5,12,13,15).
        /// Adding a 2022 date range with searchLikeType 0 narrows it to 4,5.
        /// </summary>
        [Theory]
        [InlineData("NameSearch", "name=SMITH JOHN&type=0&searchLikeType=1&bookType=0", "4,5,12,13,15")]
        [InlineData("NameSearch", "name=SMITH JOHN&type=1&searchLikeType=1&bookType=0", "5,13,15")]
        [InlineData("NameSearch", "name=SMITH JOHN&type=2&searchLikeType=1&bookType=0", "4,12")]
        [InlineData("NameSearch", "name=SMITH JOHN&type=0&searchLikeType=0&bookType=0&beginDate=01/01/2022&endDate=12/31/2022", "4,5")]
        [InlineData("NameSearch", "name=&type=0&searchLikeType=1&bookType=0", "")]
        [InlineData("QuickSearch", "name=DOE JANE&doctype=2,3&searchLikeType=1", "3,16")]
        [InlineData("MarriageSearch", "name=SMITH EMILY&type=2&MarriageDateInsteadOfRecordDate=true&beginDate=02/14/2024&endDate=02/14/2024", "10")]
        [InlineData("MarriageSearch", "name=SMITH EMILY&type=1", "")]
        [InlineData("BookPageSearch", "bookType=1&book=1100&page=44", "4")]
        [InlineData("RecordDateSearch", "beginDate=01/01/2023&endDate=12/31/2023", "6,7,8,9")]
        [InlineData("InstrumentNumberSearch", "instrumentNumber=2024000480&searchLikeType=0&bookType=0", "14")]
        [InlineData("CaseNumberSearch", "caseNumber=2023-CA&searchLikeType=1", "7")]
        [InlineData("ParcelIdSearch", "parcelId=12-34-56-0010&searchLikeType=0", "6,12,13")]
        [InlineData("ConsiderationSearch", "lowerBound=200000&upperBound=300000", "13,15,16")]
        [InlineData("DocumentTypeSearch", "doctype=7", "7,8")]
        [InlineData("LegalSearch", "legal=RIVER BEND&searchLikeType=2", "4,5,14")]
        [InlineData("LegalDocSearch", "Lot=3&Block=2&Subdivision=RIVER", "14")]
        [InlineData("AbstractSearch", "legallookupid=1&legalblock=A", "3,15,16")]
        public void EachSearchType_FindsTheDocumentsOfItsOwnFields(string action, string form, string expected)
        {
            HttpClient client = Start();
            Search(client, action, form);
            // Ids are sorted as numbers and joined with commas, so a search with no hits compares
            // as the empty string, as with an empty name or marriage type 1.
            Assert.Equal(expected, string.Join(",", Ids(client, 0, 25).OrderBy(x => x)));
        }

        [Fact]
        public void Grid_PagesThroughTheResults()
        {
            HttpClient client = Start();
            Search(client, "NameSearch", "name=SMITH JOHN&type=0&searchLikeType=1&bookType=0");
            // Three pages of two rows (starts 0, 2 and 4) together must give the same five ids as
            // one large page. The last page holds a single row.
            List<long> all = Ids(client, 0, 2).Concat(Ids(client, 2, 2)).Concat(Ids(client, 4, 2)).ToList();
            Assert.Equal(new long[] { 4, 5, 12, 13, 15 }, all.OrderBy(x => x));
            // The count is read for the last search held by this client and comes back as the bare
            // number text.
            Assert.Equal("5", Send(client, HttpMethod.Post, "Search/GetSearchCount", ""));
        }

        [Fact]
        public void MatchingNames_ListsTheNames_ThenSearchesThePickedOnes()
        {
            HttpClient client = Start();
            string html = Send(client, HttpMethod.Post, "Search/GetMatchingNames", "name=SMITH&type=0&searchLikeType=1&bookType=0");
            // The name list is scraped from the value attribute of the "pick" inputs and must come
            // back in alphabetical order.
            Assert.Equal(new[] { "SMITH EMILY", "SMITH JOHN", "SMITH JOHN JR" }, Regex.Matches(html, "name=\"pick\" value=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            // Picked names are joined by "|||". Only their documents come back, so picking SMITH
            // EMILY and SMITH JOHN JR leaves out the plain SMITH JOHN ids 4, 5 and 15.
            Search(client, "NameSearch", "name=SMITH&type=0&searchLikeType=1&bookType=0&selectedNames=SMITH EMILY|||SMITH JOHN JR");
            Assert.Equal("10,12,13", string.Join(",", Ids(client, 0, 25).OrderBy(x => x)));
        }

        [Fact]
        public void AdditionalSearch_RunsItsQuery_AndRefusesAnUnknownOne()
        {
            HttpClient client = Start();
            // An unknown query id still answers with a success status; only the body says the
            // query is not available.
            Assert.Contains("not available", Send(client, HttpMethod.Post, "Search/AdditionalSearch", "QueryId=999&ItemsJSON=[]"));
            // ItemsJSON is a URL-encoded JSON array of Name/Value pairs that gives the query's
            // parameters.
            Search(client, "AdditionalSearch", "QueryId=103&ItemsJSON=" + WebUtility.UrlEncode("[{\"Name\":\"name\",\"Value\":\"DOE\"},{\"Name\":\"year\",\"Value\":\"2021\"}]"));
            Assert.Equal("15,16", string.Join(",", Ids(client, 0, 25).OrderBy(x => x)));
        }

        [Fact]
        public void TorrensSearch_ListsCertificates_AndOpensTheDetail()
        {
            HttpClient client = Start();
            Search(client, "TorrenSearch", "ownername=SMITH&section=12");
            string json = Send(client, HttpMethod.Post, "Search/GetTorrenSearchResults", "draw=1&start=0&length=25");
            // Torrens rows carry ids like "doc_1" with no trailing underscore, which the Ids
            // pattern would not match, so they are scraped here.
            Assert.Equal(new[] { "doc_1" }, Regex.Matches(json, "\"DT_RowId\":\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("AFN-19-0001", Send(client, HttpMethod.Get, "Document/Torren?id=1&row=1", null));
        }

        [Fact]
        public void PrintExportAndReport_GiveTheResultRows()
        {
            HttpClient client = Start();
            // The search is posted directly instead of through Search because the page's inline
            // `names = [...]` array is needed.
            string page = Send(client, HttpMethod.Post, "Search/NameSearch", "name=SMITH JOHN&type=1&searchLikeType=0&bookType=0");
            Assert.DoesNotContain("No results were returned", page);
            List<long> ids = Ids(client, 0, 25);
            // The page's headers name the grid's data columns: numbered, past the row number, no icon, cart or hidden one.
            string[] names = JsonConvert.DeserializeObject<string[]>(Regex.Match(page, @"names = (\[[^\]]*\])").Groups[1].Value);
            // The first row of aaData is taken as an object whose numbered properties are the
            // grid's cells.
            var row = (JObject)JObject.Parse(Send(client, HttpMethod.Post, "Search/GetSearchResults", "draw=1&start=0&length=25"))["aaData"][0];
            string[] cols = row.Properties().Where(p => Regex.IsMatch(p.Name, "^[1-9][0-9]*$") && !Regex.IsMatch((string)p.Value, "^(hidden_|unclickable_|<i )")).Select(p => p.Name).ToArray();
            // The header count must equal the kept column count so that the i-th header labels the
            // i-th column.
            Assert.Equal(cols.Length, names.Length);
            // The column whose cell ends with 2021000101 is located, and its header must be "Clerk
            // File Number", which checks that the two lists line up.
            Assert.Equal("Clerk File Number", names[Array.FindIndex(cols, c => ((string)row[c]).EndsWith("2021000101"))]);
            // The export takes the column numbers as a bracketed list and the headers as JSON. The
            // greedy capture takes the "data" string up to the last quote of the response.
            string rows = Regex.Match(Send(client, HttpMethod.Post, "Search/GetSearchResultsExport", "cols=[" + string.Join(",", cols) + "]&headers=" + WebUtility.UrlEncode(JsonConvert.SerializeObject(names))), "\"data\":\"(.*)\"").Groups[1].Value;
            // This undoes the backslash escapes of the captured JSON string, so that the rows can
            // be posted back as plain text.
            rows = Regex.Unescape(rows);
            Assert.Contains("2021000101", rows);
            // A script tag is appended to the posted rows so the printed page can be checked for
            // it.
            string printed = Send(client, HttpMethod.Post, "Search/PrintResults", "format=print&filter=x&resultsToPrint=" + WebUtility.UrlEncode(rows + "<script>alert(1)</script>"));
            Assert.Contains("2022000316", printed);
            Assert.DoesNotContain("<script>alert", printed);
            // The export format returns an xlsx workbook. Its shared strings hold the cell text.
            string sheet = SheetText(Bytes(client, "Search/PrintResults", "format=export"));
            Assert.Contains("2021000101", sheet);
            Assert.Contains("Clerk File Number", sheet);
            // Shared strings would write any '<' in a cell as &lt;, so its absence means no cell
            // text carries markup.
            Assert.DoesNotContain("&lt;", sheet);
            // The report ids must be stored before the report is requested. The report then checks
            // its first four bytes for the PDF signature.
            Send(client, HttpMethod.Post, "Search/SetPrintReportIds", "ids=" + string.Join(",", ids));
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Bytes(client, "Search/PrintReport?type=detailed", null), 0, 4));
        }

        [Fact]
        public void MyList_AddsListsRemovesExportsAndPrints()
        {
            HttpClient client = Start();
            Search(client, "NameSearch", "name=SMITH JOHN&type=2&searchLikeType=1&bookType=0");
            // The grid page is fetched, as the browser does, before documents are added from it.
            Ids(client, 0, 25);
            string cols = "cols=[5,6,7,13]&headers=" + WebUtility.UrlEncode("[\"Name\",\"Grantor\",\"Grantee\",\"Number\"]");
            Send(client, HttpMethod.Post, "Search/AddDocumentToList", "documentId=4&" + cols);
            string list = Send(client, HttpMethod.Post, "Search/AddDocumentToList", "documentId=12&" + cols);
            // The answer to the second add lists both documents. Doc 4's label, book 1100 page 44,
            // matches what the book/page search finds.
            Assert.Contains("Book/Page 1100/44 (Doc 4)", list);
            string myList = Send(client, HttpMethod.Get, "Search/Index?section=myList", null);
            Assert.Contains("Book/Page 1450/60 (Doc 12)", myList);
            Assert.Contains("<h1>Sample County", myList);
            Assert.Contains("2024000210", SheetText(Bytes(client, "Search/ExportMyList", null)));
            // Remove and Clear post their links, as the list's script does.
            Send(client, HttpMethod.Post, Regex.Match(myList, "href=\"/(Document/RemoveDocumentFromListNoView\\?documentId=12)\"").Groups[1].Value, "");
            string printed = Send(client, HttpMethod.Get, "Search/PrintMyList", null);
            Assert.Contains("2022000315", printed);
            // After document 12 is removed its number is gone from the print, while document 4's
            // number remains.
            Assert.DoesNotContain("2024000210", printed);
            Send(client, HttpMethod.Post, Regex.Match(myList, "href=\"/(Document/ClearDocumentList)\"").Groups[1].Value, "");
            Assert.DoesNotContain("(Doc 4)", Send(client, HttpMethod.Get, "Search/Index?section=myList", null));
        }

        [Theory]
        [InlineData("search/DocumentByParcelId?parcelId=12-34-56-0001", "Document 3:")]
        [InlineData("search/DocumentByDocumentId?documentId=7", "Document 7:")]
        [InlineData("search/DocumentBy?ClerkFileNumber=2023000450", "Document 8:")]
        [InlineData("search/DocumentAndInfoByBookPage?key=assessor-key-1&booktype=OR&booknumber=1450&pagenumber=60", "Document 12:")]
        [InlineData("search/DocumentAndInfoByBookPage?key=WRONG&booktype=OR&booknumber=1450&pagenumber=60", "Error: Landmark Setting Key does not match")]
        [InlineData("search/DocumentAndInfoByBookPage?key=ASSESSOR-KEY-1&booktype=OR&booknumber=9999&pagenumber=1", "Error: Invalid Request")]
        [InlineData("search/DocumentAndInfoBySectionTownRange?key=STR-KEY-1&Section=22&Township=11&Range=33", "Search section 22 township 11 range 33")]
        [InlineData("search/DocumentAndInfoBySectionTownRange?key=str-key-1&Section=22&Township=11&Range=33", "Error: Failed robot check.")]
        [InlineData("search/DocumentAndInfoBySubDivision?key=STR-KEY-1&SubDivision=oak hills", "OAK HILLS</button>")]
        public void DeepLinks_OpenTheSiteOnTheirDocument_OnlyWithTheKey(string link, string expected)
        {
            HttpClient client = Start();
            // The key is matched regardless of case for book/page links, since the upper-case key
            // reaches "Invalid Request". The section/town/range key gives a failed robot check in
            // lower case.
            Assert.Contains(expected, Send(client, HttpMethod.Get, link, null));
        }

        [Fact]
        public void Document_ByInstrumentNumber_IsItsPdf()
        {
            HttpClient client = Start();
            // The instrument number in the path returns the document itself as a PDF, checked by
            // its content type and its leading bytes.
            using (var response = client.GetAsync("Search/Document/2021000101").Result)
            {
                Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(response.Content.ReadAsByteArrayAsync().Result, 0, 4));
            }
        }

        [Fact]
        public void LegalLookups_FindSubdivisionsLotStatusAndAbstracts()
        {
            HttpClient client = Start();
            Assert.Equal("[{\"id\":\"OAK HILLS\",\"text\":\"OAK HILLS\"}]", Send(client, HttpMethod.Post, "Search/Subdivisions", "searchText=oak"));
            Assert.Equal("{\"sold\":\"Sold\",\"fresh\":\"True\"}", Send(client, HttpMethod.Post, "Search/LotStatus", "subdivision=OAK HILLS&lot=5&block=A"));
            Assert.Contains("\"Name\":\"OAK HILLS\"", Send(client, HttpMethod.Post, "Search/FindAbstract", "SearchType=3&Subdivision=OAK"));
            // A two-letter subdivision text gives an empty body, whereas "OAK" finds OAK HILLS.
            Assert.Equal("", Send(client, HttpMethod.Post, "Search/FindAbstract", "SearchType=3&Subdivision=OA"));
        }

        /// <summary>
        /// This gives a client that has visited the root and accepted the disclaimer, so that the
        /// search actions return their pages rather than the Welcome page.
        /// </summary>
        private HttpClient Start()
        {
            HttpClient client = site.NewClient();
            Send(client, HttpMethod.Get, "", null);
            Send(client, HttpMethod.Get, "Search/SetDisclaimer", null);
            return client;
        }

        private static void Search(HttpClient client, string action, string form)
        {
            // A search post answers only with the results page; the rows themselves are fetched
            // afterwards through Ids.
            Assert.Contains("Search results", Send(client, HttpMethod.Post, "Search/" + action, form));
        }

        /// <summary>
        /// The document ids of one page of the grid, as its script asks for them.
        /// </summary>
        private static List<long> Ids(HttpClient client, int start, int length)
        {
            string json = Send(client, HttpMethod.Post, "Search/GetSearchResults", "draw=1&start=" + start + "&length=" + length);
            // Only ids in the form "doc_<number>_" are taken, in grid order.
            return Regex.Matches(json, "\"DT_RowId\":\"doc_([0-9]+)_").Cast<Match>().Select(m => long.Parse(m.Groups[1].Value)).ToList();
        }

        private static string Send(HttpClient client, HttpMethod method, string path, string form)
        {
            var request = new HttpRequestMessage(method, path);
            if (form != null)
                request.Content = Encoded(form.Replace(" ", "+"));
            using (HttpResponseMessage response = client.SendAsync(request).Result)
            {
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, method + " " + path + " gave " + (int)response.StatusCode + ":\n" + body);
                return body;
            }
        }

        private static byte[] Bytes(HttpClient client, string path, string form)
        {
            // The body is returned whatever the status. Its form is sent unchanged, so it must
            // already be encoded.
            var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, path);
            if (form != null)
                request.Content = Encoded(form);
            using (HttpResponseMessage response = client.SendAsync(request).Result)
                return response.Content.ReadAsByteArrayAsync().Result;
        }

        private static string SheetText(byte[] xlsx)
        {
            // An xlsx file is a zip archive, and this reads the shared strings part as raw XML
            // text.
            using (var zip = new ZipArchive(new MemoryStream(xlsx)))
            using (var reader = new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open()))
                return reader.ReadToEnd();
        }
    }
}
