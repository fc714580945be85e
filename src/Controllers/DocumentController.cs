/*
 * Serves the document detail page. Index loads a document by id into session, and partial views
 * render its information, navigation, image carousel and My List. Other actions stream single
 * pages as PNG and build PDF, TIFF or print-ready PNG output for one document, the session My List
 * or a whole order. The actions share state through session keys: CurrentDocument, DocumentId,
 * Row, navigationType, DocumentImageCarouselCount, WaterMarkText, DocumentWasPurchased and
 * UserDocumentList. GetDocumentView, GetDocumentInformationSection and DocumentImageCarouselImage
 * read the CurrentDocument that Index stores, so Index has to run earlier in the session.
 * Watermark and print decisions combine settings, employee status, the quantity-based subscription
 * rules reached through ShowViewThisImage, earlier purchases and agent submissions.
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Imaging;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using Landmark.ServiceAgents;
using LandmarkWeb.Helpers;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.MyList;
using LandmarkWeb.Models.Search;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml.Serialization;


namespace LandmarkWeb.Controllers
{
    public class DocumentController : _FenrizaBaseController
    {
        /// <summary>
        /// Cache for the compiled My List title script, shared by every request in the application
        /// domain. DocumentListTitleScript fills it from the WebDocumentListFormat setting the
        /// first time it is needed. Once it is set it is never rebuilt, so a later change to that
        /// setting has no effect here until the application restarts.
        /// </summary>
        private static Script<string> _documentListTitleScript = null;

        #region partial views
        /// <summary>
        /// Resolves the navigation dropdown default in this order: the argument, then the value
        /// already in session, then the DocumentScrollSelectListDefault setting. id and row go
        /// through long.Parse and int.Parse, so non-numeric text throws FormatException instead of
        /// returning a view.
        /// </summary>
        public PartialViewResult DocumentNavigation(string id, string row, string navigationType, string defaultNavigationSelect)
        {
            if (string.IsNullOrWhiteSpace(defaultNavigationSelect))
            {
                if (Session["DocumentScrollSelectListDefault"] != null)
                {
                    defaultNavigationSelect = Session["DocumentScrollSelectListDefault"].ToString();
                }
                else
                {
                    defaultNavigationSelect = Main.Instance().GetSettingValue.DocumentScrollSelectListDefault();
                }
            }
            // The chosen value is written back even when it came from the argument, so later calls
            // that pass nothing keep the user's last selection.
            Session["DocumentScrollSelectListDefault"] = defaultNavigationSelect;

            // The model receives the whole session so it can read the search results and position
            // that Index and the search page left there.
            var model = new DocumentNavigationModel(long.Parse(id), int.Parse(row), Session, navigationType);
            return PartialView(model);
        }

        /// <summary>
        /// Returns the partial only for a positive id that the order service resolves. Otherwise it
        /// returns null, which MVC turns into an empty response, so the client has to handle a
        /// blank body.
        /// </summary>
        public PartialViewResult Torren(int id, int row)
        {
            if (id > 0)
            {
                var torren = Main.Instance().OrderService.GetFullTorren(id);
                if (torren != null)
                {
                    // Stores the caller's row so that later navigation partials know the position
                    // in the result list.
                    Session["Row"] = row;
                    return PartialView(torren);
                }
            }
            // Reached for an id of zero or less, or when GetFullTorren finds nothing.
            return null;
        }

        /// <summary>
        /// Returns an empty string both on success and when redaction requests are switched off.
        /// Every failure is a message starting with "Error:". Checks run in a fixed order and stop
        /// at the first failure: feature flag, blank email, blank notes, email format, then at
        /// least one file. For example, a request with both email and notes blank reports only the
        /// email error.
        /// </summary>
        [HttpPost]
        public string RequestRedaction(RedactionRequestModel model)
        {
            // With the feature off, the request is dropped silently, and the empty string looks
            // the same as success to the caller.
            if (!Main.Instance().GetSettingValue.ShowRedactionRequest())
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(model.Email))
            {
                return "Error: Email cannot be blank.";
            }

            if (string.IsNullOrWhiteSpace(model.Notes))
            {
                return "Error: Notes cannot be blank.";
            }

            if (!new EmailAddressAttribute().IsValid(model.Email))
            {
                return "Error: Email is not valid.";
            }

            var files = new List<RedactionRequestDocumentItem>();
            // The uploads are taken only when the array is non-empty and every slot is non-null. A
            // single null slot discards all the files, and the request then fails with the
            // missing-form error below.
            if (model.File != null && model.File.Length != 0 && model.File.All(x => x != null))
            {
                foreach (var file in model.File)
                {
                    // Each upload is copied completely into memory so that the bytes outlive the
                    // request stream, which the using block disposes once the copy ends.
                    using (Stream stream = file.InputStream)
                    {
                        // The 16 KB buffer is reused for every read. Only the number of bytes
                        // actually read is written each time, so a final short chunk does not add
                        // stale bytes.
                        byte[] buffer = new byte[16 * 1024];

                        using (MemoryStream ms = new MemoryStream())
                        {
                            int read;
                            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, read);
                            }

                            files.Add(new RedactionRequestDocumentItem { FileName = file.FileName, File = ms.ToArray() });
                        }
                    }
                }
            }

            // The redaction form has to be attached. A request whose uploads were all rejected by
            // the check above also ends here.
            if (files.Count==0)
            {
                return "Error: Missing Required File: Request for Redaction of Exempt Personal Information Form";
            }
            else
            {
                // MyList sends one request per document in the session list. Otherwise it covers
                // only the document Index last stored as CurrentDocument.
                if (model.MyList)
                {
                    SaveRedactionMyList(model, files);
                }
                else
                {
                    SaveRedactionCurrentDocument(model, files);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Calls SaveRedactionRequest once per My List entry, with the same name, email, notes and
        /// file bytes each time. An empty list saves nothing, and RequestRedaction still reports
        /// success.
        /// </summary>
        private void SaveRedactionMyList(RedactionRequestModel model, List<RedactionRequestDocumentItem> files)
        {
            var myList = GetDocumentListFromSession(Session);
            foreach (var documentListItem in myList)
            {
                // Only Id and BookType are set. BookType takes the list item's DocumentBookPage
                // value, which is all the save call gets to identify the document.
                var document = new Document { Id = documentListItem.DocumentId, BookType = documentListItem.DocumentBookPage };
                Main.Instance().OrderService.SaveRedactionRequest(document, model.Name, model.Email, model.Notes, files);
            }
        }

        /// <summary>
        /// Depends on Index having stored CurrentDocument. If the session holds no Document, the
        /// cast yields null and that null is passed to the order service.
        /// </summary>
        private void SaveRedactionCurrentDocument(RedactionRequestModel model, List<RedactionRequestDocumentItem> files)
        {
            var document = Session["CurrentDocument"] as Document;

            Main.Instance().OrderService.SaveRedactionRequest(document, model.Name, model.Email, model.Notes, files);
        }

        #endregion

        #region views

        /// <summary>
        /// The multi-document viewer exists only when WebMyListImageViewer is on. Otherwise the
        /// null result becomes an empty response.
        /// </summary>
        public ActionResult MultipleView()
        {
            ViewBag.Title = "Image Viewer";
            if (Main.Instance().GetSettingValue.WebMyListImageViewer)
            {
                return View();               
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Main document page entry. It checks the disclaimer, settles navigationType and the view
        /// flags, works out which document to show from the id, the session search filter and My
        /// List, loads that document and then stores it and its position in session for the
        /// follow-up partial requests.
        /// </summary>
        public PartialViewResult Index(string id, string row, string navigationType = "instrument")
        {
            long documentId;
            Document document = null;

            this.ViewBag.HideDeletedPagesFromWeb = Main.Instance().GetSettingValue.HideDeletedPagesFromWeb;

            // A missing row becomes "0", because SetDocumentIndexVars parses it with int.Parse and
            // would throw on null.
            if (row == null)
            {
                row = "0";
            }

            // Until the disclaimer has been accepted, only the session-check partial is returned
            // and no session state is changed.
            if (Session["AcceptedDisclaimer"] == null)
            {
                return PartialView("_SessionCheck");
            }

            // The first request records navigationType. After that the session value wins over the
            // parameter, and only SetSessionNavigation or the write at the end of this method
            // changes it.
            if (Session["navigationType"] == null)
            {
                Session["navigationType"] = navigationType;
            }
            else
            {
                navigationType = Session["navigationType"].ToString();
            }

            ViewBag.ECommerce = SetECommerce();
            ViewBag.ShowAddToCartButtons = ShowAddToCartButtons();
            Session["ShowTownInSearch"] = Main.Instance().GetSettingValue.GetShowTownInSearch();
            Session["ShowLocationInSearch"] = Main.Instance().GetSettingValue.GetShowLocationInSearch();
            Session["ShowImageCountInSearch"] = Main.Instance().GetSettingValue.GetShowImageCountInSearch();

            var bookTypes = MvcApplication.BookTypes;
            // Runs before the search filter is read because it resets ViewBag.SearchFilter to
            // null. The XML set a few lines below would be lost if the order were reversed.
            SetDocumentIndexVars(id, row, bookTypes);

            // Unlike SetDocumentIndexVars, which turns an unusable id into "0", this parse throws
            // on non-numeric or missing id text.
            documentId = long.Parse(id);
            long currentDocIdBeforeWeCheckForSearchCriteria = documentId;
            dynamic searchFilter = null;
            IEnumerable<ISearchResult> searchResults = null;
            // Both values come from the search page. The results give the position of a document,
            // and the filter decides whether a search context exists at all.
            if (Session["SearchResults"] != null)
            {
                searchResults = (IEnumerable<ISearchResult>)this.Session["SearchResults"];                
            }
            if (Session["SearchFilter"] != null)
            {
                searchFilter = this.Session["SearchFilter"];
                // The filter's runtime type is serialized to XML so that the view can post the
                // search back, for example when the user returns to the result list.
                XmlSerializer xmlSerializerX = new XmlSerializer(searchFilter.GetType());
                using (StringWriter textWriter = new StringWriter())
                {
                    xmlSerializerX.Serialize(textWriter, searchFilter);
                    ViewBag.SearchFilter = textWriter.ToString();
                }
            }

            // Three cases. Id 0 with a search filter opens the first My List document, or goes
            // back to search when the list is empty. Any request without a filter is sent back to
            // search. Otherwise the requested id is used as is.
            if (documentId == 0 && searchFilter != null)
            {
                var myDocList = GetDocumentListFromSession(this.Session);
                if (myDocList.Count > 0)
                {
                    currentDocIdBeforeWeCheckForSearchCriteria = myDocList[0].DocumentId;
                    documentId = currentDocIdBeforeWeCheckForSearchCriteria;
                    ViewBag.DocumentId = documentId;
                    // Row is the 1-based position in the search results. TakeWhile counts the
                    // entries before the first match. For results with ids 5, 9 and 12 and
                    // document 12, two entries come first, so row becomes "3". An id that is
                    // missing from the results gives the result count plus one.
                    row = (searchResults.TakeWhile(x => x.DocumentId != documentId).Count() + 1).ToString(); //placing the current document onto the search results and setting the vars.
                    ViewBag.Row = row;
                    // The view variables are rebuilt with the substituted document id and row, so
                    // the watermark decision and CurrentRow match the document actually shown.
                    SetDocumentIndexVars(documentId.ToString(), row, bookTypes);
                }
                else
                {
                    // An empty Document is set first so that the load below is skipped for the
                    // empty-list case.
                    document = new Document();
                    Response.Redirect("~/Search/Index");
                }
            }
            else if (searchFilter == null)
            {
                Response.Redirect("~/Search/Index");
            }
            else
            {
                // Reparses the original id. It equals documentId here because the My List
                // substitution happens only in the first branch.
                currentDocIdBeforeWeCheckForSearchCriteria = long.Parse(id);
            }

            // Loads the full document only when no branch has already supplied one.
            if (document == null)
            {
                document = new DocumentModel().GetFullDocument(currentDocIdBeforeWeCheckForSearchCriteria);
            }

            // Documents stored without a type description get it from the application's cached
            // DocumentTypes, matched by DocumentTypeId. When no cached type matches, the blank
            // description is left as it is.
            if (document != null && (document.DocIndexField.DocumentType ?? "").Length == 0)
            {
                var documentType = MvcApplication.DocumentTypes.Find(x => x.Id == document.DocumentTypeId);
                if (documentType != null)
                    document.DocIndexField.DocumentType = documentType.Description;
            }

            //This is important.  We need to store the correct webdocument id to determine whether something has been purchased.  
            //We also need the original document id refer back to the original document.

            Session["DocumentWasPurchased"] = DocumentCanBePrinted(document.RealWebDocumentId > 0 ? document.RealWebDocumentId.ToString() : document.Id.ToString()).ToString().ToLower();
            // These four keys are what GetDocumentView, GetDocumentInformationSection,
            // SaveRedactionCurrentDocument, the carousel actions and GetCurrentRowFromSession read
            // later. Any new entry path that shows a document has to write them as well.
            Session["CurrentDocument"] = document;
            Session["DocumentId"] = ViewBag.DocumentId;
            Session["Row"] = ViewBag.Row;
            Session["navigationType"] = navigationType;

            return PartialView("Index", document);
        }

        //the following checks for direct searches for a particular CFN
        public string DirectNavByCFN(string cfnNumber)
        {
            //this prepares the Index view for navigating back to a set of search results.
            //searchType has to be CFN (3)
            //cfn has to exist
            //numberOfRows has to be set to 1 
            //maxResults has to be set to 1 
            string retVal = "";
            // A blank or whitespace CFN skips the search and returns an empty string. The client
            // reads an empty string as "no match" and a number as the document id to open.
            if (cfnNumber.Trim().Length > 0)
            {

                // WebPerformingSearch marks the search as a web search. The ClerkFileNumber type
                // searches on both the instrument number and its current form, and only the first
                // result is used.
                SearchFilter filter = new SearchFilter();
                filter.WebPerformingSearch = true;

                filter.SearchType = SearchTypeEnum.ClerkFileNumber;
                filter.InstrumentNumber = cfnNumber;
                filter.InstrumentNumberCurrent = cfnNumber;
                var results = new CommonSearch().GetSearchResults(filter, 1, false, 1);

                if (results != null && results.Count > 0)
                {
                    retVal = results[0].DocumentId.ToString();
                }
            }

            return retVal;
        }

        //the following checks for direct searches for a particular booktype, book and page
        //user has to be a member and registered
        //the button is only shown in a DocumentKeyFields search
        public string DirectNavByBookPage(string bookPageNumber, string bookType)
        {
            //this prepares the Index view for navigating back to a set of search results.
            //searchType has to be Book and Page.  Also, booktype, bookpagenumber and
            //numberOfRows has to be set to 1 
            //maxResults has to be set to 1 
            string retVal = string.Empty;


            //so the bookpage number comes back 9/9  so I need to slash it and make sure the values
            //exist for the fields
            bookPageNumber = bookPageNumber.NullSafeTrim().Replace(",", "/");
            // Commas become slashes first, so "12,34" and "12/34" both split into book "12" and
            // page "34". Text without a separator gives one element, and the method returns an
            // empty string. Parts after the second are ignored.
            string[] bookPageArray = bookPageNumber.Split("/".ToCharArray());
            if (bookPageArray.Length > 1)
            {
                var filter = new SearchFilter();
                filter.WebPerformingSearch = true;

                // bookType has to be numeric, because long.Parse throws otherwise. The description
                // is the matching cached book type's Code, or null when no id matches.
                filter.BookType = long.Parse(bookType);
                filter.BookTypeDesc = MvcApplication.BookTypes.FirstOrDefault(x => x.Id == filter.BookType)?.Code;
                filter.Book = bookPageArray[0];
                filter.Page = bookPageArray[1];
                filter.SearchType = SearchTypeEnum.BookAndPage;
                filter.MaxResults = 1;
                SearchResult tSearchResult = null;

                var results = new CommonSearch().GetSearchResults(filter, 1, false, 1);
                if (results != null && results.Count > 0)
                {
                    tSearchResult = results[0];
                }
                if (tSearchResult != null)
                {
                    // The search result counts only when its Book and Page equal the requested
                    // strings exactly, with the same case and no trimming. Otherwise the method
                    // returns an empty string even though the search found something.
                    if ((filter.Book == tSearchResult.Book) && (filter.Page == tSearchResult.Page))
                    {
                        //this booktype could either be "" or "all of county 
                        bool foundRecordMatch = false;
                        // A description that starts with "all ", for example "All of county",
                        // accepts a result of any book type. In every other case the result's
                        // BookType has to name a Code in the cached book types, compared
                        // case-insensitively.
                        if (filter.BookTypeDesc.NullSafeTrimToLower().StartsWith("all "))
                        {
                            foundRecordMatch = true;
                        }
                        else
                        {
                            var foundRecord = MvcApplication.BookTypes.FirstOrDefault(x => x.Code == tSearchResult.BookType);
                            if (foundRecord.Code.NullSafeTrimToLower() == tSearchResult.BookType.NullSafeTrimToLower())
                            {
                                foundRecordMatch = true;
                            }
                        }

                        if (foundRecordMatch)
                        {
                            retVal = tSearchResult.DocumentId.ToString();
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fills the per-document view and session values that Index needs. These are the county
        /// display name, the id and row, the book type list, CurrentRow and the watermark text to
        /// draw on images. Index calls it a second time when it swaps in a My List document.
        /// </summary>
        private void SetDocumentIndexVars(string id, string row, List<BookType> bookTypes)
        {
            // The display name is the county name and the customer type joined by one space. It
            // goes to both ViewBag and session so that later partials can show it without
            // recomputing.
            ViewBag.CountyDisplayName = Session["CountyDisplayName"] = Main.Instance().GetSettingValue.GetCountyName() + " " + Main.Instance().GetSettingValue.CustomerType;
            ViewBag.DocumentId = id;
            ViewBag.Row = row;
            ViewBag.SearchFilter = null;
            ViewBag.BookTypes = bookTypes;

            // Stored as an int, because GetCurrentRowFromSession reads it back with an (int) cast.
            Session["CurrentRow"] = int.Parse(row);

            long documentId = 0;
            // Non-numeric or negative ids are turned into "0" before Convert.ToUInt32 sees them,
            // which would otherwise throw. For example, "-5" and "abc" both become "0".
            if (!long.TryParse(id, out documentId) || documentId < 0)
            {
                id = "0";
            }

            var watermarkText = string.Empty;
            // Convert.ToInt32 of a missing session userId yields 0. The document, user and active
            // web user ids are handed to ShouldShowWatermarkOnImage, and the site watermark text
            // is used only when it returns true.
            if (ShouldShowWatermarkOnImage(Convert.ToUInt32(id), Convert.ToInt32(Session["userId"]), Main.Instance().ActiveWebUserId))
            {
                watermarkText = Main.Instance().GetSettingValue.GetWebsiteWatermarkText();
            }
            // The user check runs immediately before webUser is handed to CheckForWatermarkAlways,
            // which may still replace the text chosen above. SetWatermarkTextForPrint uses the
            // same pairing.
            CheckForValidActiveWebUser();
            _FenrizaBaseController.CheckForWatermarkAlways(ref watermarkText, webUser);

            //if there is an active user with recent search values, we need to set the watermark to some text
            //this case happens when a pdf book and page search is performed which creates a temporary fake register web user.
            Session["WaterMarkText"] = watermarkText;
        }

        //this decides whether there should be a watermark for document image..  These are three cases under which
        //the document image should be watermarked. 
        //imagine a user that purchased a document = the user would see a watermarkless version of only the purchased document image.  All others would be watermarked
        //imagine an admin whose user role is an internal user able to set global images as is - the user would see watermarkless version of all document images.
        //imagine a document that must be watermarked not matter the user type - admin or not.  The user would see watermarked version of all document images.
        public bool ShouldShowWatermarkOnImage(long docId, long userId, long webuserId)
        {
            // Starts from watermark = true. Three checks run in order, and each runs only while
            // the watermark still applies. The first is the quantity-based subscription rule, then
            // the employee override, then the shared rule in Main for this document and user. The
            // first check that clears the watermark stops the rest.
            StringBuilder sbLog = new StringBuilder();

            // The reasons for a watermark-free result are collected here and written to the trace
            // log only when some check cleared the watermark, so the normal watermarked case logs
            // nothing.
            var watermark = true;
            //borrowing the watermarkless button management method from batch.
            if (IsAcitveSubscriberBasedOnQuantities())
            {
                ShowViewThisImage showWatermarkNoMatterLoginLevel = ShowViewThisImage.GetShowViewThisImage(Session);
                if (showWatermarkNoMatterLoginLevel != null)
                {
                    watermark = showWatermarkNoMatterLoginLevel.ShowWaterMark(webuserId, docId);
                    if (!watermark)
                    {
                        sbLog.AppendLine("No watermark because IsAcitveSubscriberBasedOnQuantities() and GetShowViewThisImage()");
                    }
                }
            }
            // The override helper returns the string "YES" or "NA", so the comparison is on text
            // and not on a boolean.
            if (watermark && this.OverrideRightsAndRolesForEmployeeAndWatermarks() =="YES")
            {
                watermark = false;  //never see watermaked image if this is true and if user is an employee
                sbLog.AppendLine("No watermark because OverrideRightsAndRolesForEmployeeAndWatermarks()");
            }
            if (watermark)
            {
                // Last check, used only when neither the subscription rule nor the employee
                // override removed the watermark. The ids are logged with it because this rule
                // depends on them.
                watermark = Main.Instance().ShouldShowWatermarkOnImage(docId, userId, webuserId);
                if (!watermark)
                {
                    sbLog.AppendLine("Main.Instance().ShouldShowWatermarkOnImage(docId, userId, webuserId)");
                    sbLog.AppendLine(string.Format("docId={0}, userId={1}, webuserId={2}",docId, userId, webuserId));
                }
            }

            if (sbLog.Length > 0)
            {
                TraceLogging.LogInfo("ShouldShowWatermarkOnImage()");
                TraceLogging.LogInfo(sbLog.ToString());
            }

            return watermark;
        }

        //this will be used if there is an active account and the active user is an internal user.
        private string OverrideRightsAndRolesForEmployeeAndWatermarks()
        {
            // Returns "YES" only for an employee while WebSubscriberLevel2AlwaysWatermarkFree is
            // on, and "NA" otherwise. Callers compare against "YES" to choose the
            // NoWatermarkSpecialCase status.
            string retVal = "NA";
            //we are only considering internal employees
            if (IsEmployee())
            {
                if (Main.Instance().GetSettingValue.WebSubscriberLevel2AlwaysWatermarkFree)
                {
                    retVal = "YES"; //never see watermaked image if this is true and if user is an employee
                }
            }
            return retVal;
        }

        /// <summary>
        /// The session key holds an expiry time. Special assessor access stays active while the
        /// local clock is before it. For example, with an expiry of 10:30, a call at 10:29 returns
        /// true, and a call at 10:31 returns false and removes the key.
        /// </summary>
        public bool IsSpecialCaseAssessorSearch()
        {
            bool retVal = false;
            if (Session["DocumentAndInfoByBookPageAssessorSpecialAccess"] != null)
            {
                DateTime dt = (DateTime)Session["DocumentAndInfoByBookPageAssessorSpecialAccess"];
                if (DateTime.Now < dt)
                {
                    retVal = true;
                }
                else
                {
                    // Clearing the expired value means later calls skip the cast and comparison,
                    // and the access cannot come back without a new expiry being stored.
                    Session["DocumentAndInfoByBookPageAssessorSpecialAccess"] = null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Renders whatever Document Index last stored. With no Document in session the cast yields
        /// null and the view receives a null model.
        /// </summary>
        public PartialViewResult GetDocumentView()
        {
            return PartialView("DocumentView", (Document)Session["CurrentDocument"]);
        }

        /// <summary>
        /// Builds the information panel for the session's current document. It decides the cart and
        /// payment links, fills legal template types, and renders the field data through
        /// Document.GetData with the preferences shown. The document is dereferenced without a
        /// check, so Index has to have stored it.
        /// </summary>
        public PartialViewResult GetDocumentInformationSection()
        {
            ViewBag.ECommerce = SetECommerce();
            // An empty separator is used when RemoveCommaFromNamesOnWeb is on, so names are joined
            // without a comma.
            string commaBetweenNames = Main.Instance().GetSettingValue.GetPreference<bool>("RemoveCommaFromNamesOnWeb") ? "" : ",";

            var d = ((Document)Session["CurrentDocument"]);

            var showAddToCartButtons = ShowAddToCartButtons();
            // Documents covered by the verified-document cart rules lose their add-to-cart buttons
            // even when the user would otherwise see them.
            if (showAddToCartButtons && CartModel.ApplyVerifiedDocumentRules(d))
            {
                showAddToCartButtons = false;
            }

            ViewBag.ShowAddToCartButtons = showAddToCartButtons;
            // SetPaymentLinkInfo repeats the verified-document and cart-button checks on its own,
            // so it does not depend on the adjusted local flag above.
            SetPaymentLinkInfo(d);

            // Has to run before GetData, which renders the legals and uses each legal's
            // TemplateDocType.
            UpdateDocTypesInLegals(d);

            // Task 16357: Avoid showing BookType legal rules in document legal descriptions by clearing
            // out BookTypeLegalRule for non template documents ("{DOCUMENT}") when document has groups, otherwise
            // when DocumentLegal.Data parses the default rules: Main.Instance().GetSettingValue.EmptyLegalRule
            // the wrong FullTemplateType is being looked up in the database (Task 16702)
            if (d.HasGroups)
            {
                DocumentQ.DocumentTypes = MvcApplication.DocumentTypes;
                d.LegalRule = Main.Instance().GetSettingValue.EmptyLegalRule;                
            }

            // GetData gets grantorFirst = true only when NamesToShowOnWeb is 0. Any other value
            // puts grantees first.
            var namesToShowOnSearchResults = Main.Instance().GetSettingValue.GetPreference<int>("NamesToShowOnWeb");
            string dynamicDocLinks = GetDynamicDocLinks(d, GetWebUserId, base.GetUserId);
            var appraiserLink = MvcApplication.AppraiserLink;
            // useModifiedBy is true when the user lacks the VIEWASSESSORINFO right. The last
            // positional false is the final GetData argument, and the remaining values come
            // straight from preferences and cached application settings.
            ViewBag.docData = d.GetData(bUrlEncode: true,
                                  appraiserLink: appraiserLink,
                                  grantorFirst: namesToShowOnSearchResults == 0 ? true : false,
                                  commaBetweenNames: commaBetweenNames,
                                  dynamicDocLinks: dynamicDocLinks,
                                  legalSummaryPlacement: Main.Instance().GetSettingValue.GetPreference<int>("WebDocumentLegalSummaryShowOnBottom"),
                                  postfixDocTypeInLinks: Main.Instance().GetSettingValue.GetPreference<bool>("WebPostfixDocumentTypeToDoclinks"),
                                  hideClerkFileNumber: MvcApplication.HideClerkFileNumber,
                                  enforceBookTypeMatch: Main.Instance().GetSettingValue.GetPreference<bool>("WebEnforceBookTypeMatchForDocLinks"),
                                  useModifiedBy: !Main.Instance().RightService.DoesHavePermission(RightConstants.VIEWASSESSORINFO.ToString(), GetUserId),
                                  confidentialText: GetDocumentFieldConfidentialText(),
                                  parcelPropertyAppraiserUrl: Main.Instance().GetSettingValue.ParcelPropertyAppraiserUrl,
                                  parcelTaxCollectorUrl: Main.Instance().GetSettingValue.ParcelTaxCollectorUrl,
                                  false);
            ViewBag.SearchFilterDefaultBookType = d.BookType;
            return PartialView("DocumentInformation", d);
        }

        private void UpdateDocTypesInLegals(Document doc)
        {
            // If TemplateId > 0, TemplateDocType may be equal to null which can cause exceptions when
            // used in calls like String.Format() in Document.GetLegalsHtml()
            foreach (var dl in doc.DocumentLegals)
            {
                // Query database to retrieve the document type if one was not found on document retrieval
                if (dl.TemplateId.GetValueOrDefault() > 0  &&  (dl.TemplateDocType == null  ||  dl.TemplateDocType.Id != dl.TemplateId.GetValueOrDefault()))
                {
                    // Runs when the legal has a positive TemplateId and its template type is
                    // missing or has another id. For example, TemplateId 40 with a cached
                    // TemplateDocType of id 12 is replaced by cached type 40. FirstOrDefault
                    // leaves null when 40 is not cached.
                    dl.TemplateDocType = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == dl.TemplateId.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Builds one HTML anchor per other document in the same order, as in "&lt;a id='123'
        /// class='docLink' ...&gt;Type-BookPage&lt;/a&gt;". The links appear only when
        /// ShowTransactionDocLinks is on and the document has an OrderId. Document types excluded
        /// from web searches for this user, and types flagged HideFromWeb, are left out.
        /// </summary>
        public static string GetDynamicDocLinks(Document doc, long webuserid, long userid)
        {
            var webSearchFilter = new SearchFilter
            {
                WebPerformingSearch = true,
                UserIdRunningSearch = webuserid > 0 ? webuserid : userid
            };

            Main.Instance().SearchService.SetExcludedDocTypesOnFilter(webSearchFilter);
            // The exclusion setting is a comma-separated list of type ids compared as strings. For
            // example, "3,17" excludes a related document whose DocumentTypeId is 17.
            var excludedDocTypes = webSearchFilter.DocTypesToExclude.NullSafeTrim().Split(',');
            var sb = new StringBuilder();
            try
            {
                if (doc != null && doc.OrderId > 0)
                {
                    if (Main.Instance().GetSettingValue.ShowTransactionDocLinks)
                    {
                        var order = Main.Instance().OrderService.GetOrderForWebImagesById(doc.OrderId);
                        // The document itself is skipped, so only its siblings in the order are
                        // linked.
                        foreach (var relatedDoc in order.Documents.Where(m => m.Id != doc.Id))
                        {
                            var exclude = false;
                            foreach (var docType in excludedDocTypes)
                            {
                                if (docType == relatedDoc.DocumentTypeId.ToString())
                                {
                                    exclude = true;
                                }
                            }

                            var type = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == relatedDoc.DocumentTypeId);
                            // HideFromWeb on the cached type excludes the document even when the
                            // search exclusions allow it.
                            if (type?.HideFromWeb == true)
                                exclude = true;

                            if (!exclude)
                            {

                                var strDocType = OrderReportModel.GetDocumentTypeDescriptionFromCodeOrId(relatedDoc.DocumentTypeId.ToString());
                                strDocType = string.Format("{0}-{1}", strDocType, relatedDoc.BookPage);

                                // Each anchor carries the related document's id in the id
                                // attribute and the docLink class. The page script uses these to
                                // open the linked document instead of following an href.
                                sb.AppendLine(string.Format("<a id='" + relatedDoc.Id.ToString() + "' class='docLink' href='javascript:void(0);'>" + strDocType + "</a>"));
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure, for example a timed-out order query, is swallowed. Debug builds
                // stop at the assertion, while release builds return the links built before the
                // failure.
                Debug.Assert(false); //this should not ever happen - the document order query has the potential to time out.
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the document's images in ascending ImageSequence order as a new list, so callers
        /// can change the list without reordering the document's own collection.
        /// </summary>
        private List<DocumentImage> GetAllDocumentImages(Document document)
        {
            var files = new List<DocumentImage>();
            foreach (var file in document.DocumentImages.OrderBy(x => x.ImageSequence))
            {
                files.Add(file);
            }
            return files;
        }

        /// <summary>
        /// Loads the document from the document model each time instead of using the session copy,
        /// so the carousel can show a document other than the current one.
        /// </summary>
        public PartialViewResult DocumentImageCarousel(string documentId)
        {
            var document = new DocumentModel().GetFullDocument(long.Parse(documentId));
            return PartialView("DocumentImageCarousel", document);
        }

        public PartialViewResult GetDocumentList()
        {
            return PartialView("DocumentListSection", GetDocumentListFromSession(Session));
        }

        /// <summary>
        /// Removes every entry with the given id, duplicates included, writes the list back to
        /// session and re-renders the section.
        /// </summary>
        public PartialViewResult RemoveDocumentFromList(string documentId)
        {
            var docList = GetDocumentListFromSession(Session);

            if (docList != null)
            {
                // long.Parse runs inside the predicate, so a non-numeric id throws only when the
                // list has at least one entry.
                docList.RemoveAll(x => x.DocumentId == long.Parse(documentId));

                Session["UserDocumentList"] = docList;
            }

            return PartialView("DocumentListSection", docList);
        }

        [HttpPost]
        public void ClearDocumentList()
        {
            // Replaces the list with a new empty one instead of clearing the existing instance.
            // Code still holding the old list keeps its contents.
            Session["UserDocumentList"] = new List<MyListItem>();
        }

        [HttpPost]
        public void RemoveDocumentFromListNoView(string documentId)
        {
            var docList = GetDocumentListFromSession(Session);

            if (docList != null)
            {
                docList.RemoveAll(x => x.DocumentId == long.Parse(documentId));
                Session["UserDocumentList"] = docList;
            }
        }

        /// <summary>
        /// Lazily compiles the WebDocumentListFormat setting as a C# script that returns a string.
        /// MyListItem is the globals type, so the script's expression can use the item's members
        /// directly.
        /// </summary>
        public static Script<string> DocumentListTitleScript
        {
            get
            {
                if (_documentListTitleScript == null)
                {
                    // References to the assemblies holding Document and WebSearchResults let the
                    // script use those types.
                    var scriptOptions = ScriptOptions.Default
                        .WithReferences(typeof(Document).Assembly, typeof(WebSearchResults).Assembly);
                    _documentListTitleScript = CSharpScript.Create<string>(Main.Instance().GetSettingValue.WebDocumentListFormat, scriptOptions, typeof(MyListItem));
                    // Compiling here means the compile cost is paid on first access to the
                    // property rather than in the first RunAsync.
                    _documentListTitleScript.Compile();
                }
                return _documentListTitleScript;
            }
        }

        /// <summary>
        /// Returns the session My List, or a new empty list when none is stored. That empty list is
        /// not saved to session, so items added to it are kept only when the caller writes it back.
        /// It never returns null.
        /// </summary>
        public static List<MyListItem> GetDocumentListFromSession(HttpSessionStateBase session)
        {
            var retVal = session["UserDocumentList"] == null ? new List<MyListItem>() : (List<MyListItem>)session["UserDocumentList"];
            if (retVal.Count > 0)
            {
                //rebuild the titles - since this might be stored in the session - the title might not be up to date.

                foreach (var item in retVal)
                {
                    // Only blank titles are computed. RunAsync is blocked on with .Result, and the
                    // title is written into the item stored in session, so each item's script runs
                    // once until its title is cleared.
                    if (string.IsNullOrWhiteSpace(item.Title))
                        item.Title = DocumentListTitleScript.RunAsync(item).Result.ReturnValue;
                }

            }
            return retVal;
        }

        /// <summary>
        /// Reuses the session document when its Id matches the requested id, and otherwise loads
        /// it. The page index is stored in both ViewBag and session for the details view.
        /// </summary>
        public PartialViewResult GetDocumentDetails(string id, int index)
        {
            this.ViewBag.HideDeletedPagesFromWeb = Main.Instance().GetSettingValue.HideDeletedPagesFromWeb;
            this.ViewBag.DocumentIndex = index;
            Session["DocumentIndexSession"] = index;

            Document document = Session["CurrentDocument"] as Document;

            if (document == null || (document.Id != long.Parse(id)))
                document = new DocumentModel().GetFullDocument(long.Parse(id));


            bool showLastPage = true;

            // When browsing is limited to page 2 until logon, a visitor without a userName in
            // session cannot jump to the last page of a document with more than two normal images.
            // Deleted pages are counted according to HideDeletedPagesFromWeb.
            if (Main.Instance().GetSettingValue.GetRestrictWebBrowsingToPage2UntilLoggedOn() && document != null && document.DocumentImagesCount(DocumentImageType.NormalImage, this.ViewBag.HideDeletedPagesFromWeb) > 2)
            {
                if (this.Session["userName"] == null)
                    showLastPage = false;
            }

            // Lowercased so the view can emit it directly as a "true" or "false" script literal.
            this.ViewBag.ShowLastPage = showLastPage.ToString().ToLower();

            return PartialView("DocumentDetailsSection", document);
        }

        /// <summary>
        /// Works like GetDocumentInformationSection but loads the document by id rather than taking
        /// it from session. It passes null confidential text and does not set the cart button or
        /// document-group legal rule values.
        /// </summary>
        public PartialViewResult GetDocumentInformation(string id)
        {
            ViewBag.BookTypes = MvcApplication.BookTypes;
            string commaBetweenNames = Main.Instance().GetSettingValue.GetPreference<bool>("RemoveCommaFromNamesOnWeb") ? "" : ",";
            var doc = new DocumentModel().GetFullDocument(long.Parse(id));

            SetPaymentLinkInfo(doc);

            UpdateDocTypesInLegals(doc);

            ViewBag.docData = doc.GetData(bUrlEncode: true,
                                  appraiserLink: MvcApplication.AppraiserLink,
                                  grantorFirst: Main.Instance().GetSettingValue.GetPreference<int>("NamesToShowOnWeb") == 0 ? true : false,
                                  commaBetweenNames: commaBetweenNames,
                                  dynamicDocLinks: GetDynamicDocLinks(doc, GetWebUserId, base.GetUserId),
                                  legalSummaryPlacement: Main.Instance().GetSettingValue.GetPreference<int>("WebDocumentLegalSummaryShowOnBottom"),
                                  postfixDocTypeInLinks: Main.Instance().GetSettingValue.GetPreference<bool>("WebPostfixDocumentTypeToDoclinks"),
                                  hideClerkFileNumber: MvcApplication.HideClerkFileNumber,
                                  enforceBookTypeMatch: Main.Instance().GetSettingValue.GetPreference<bool>("WebEnforceBookTypeMatchForDocLinks"),
                                  useModifiedBy: !Main.Instance().RightService.DoesHavePermission(RightConstants.VIEWASSESSORINFO.ToString(), GetUserId),
                                  confidentialText: null,
                                  parcelPropertyAppraiserUrl: Main.Instance().GetSettingValue.ParcelPropertyAppraiserUrl,
                                  parcelTaxCollectorUrl: Main.Instance().GetSettingValue.ParcelTaxCollectorUrl,
                                  false);
            ViewBag.SearchFilterDefaultBookType = doc.BookType;
            return PartialView("DocumentInformation", doc);
        }

        private void SetPaymentLinkInfo(Document tDocument)
        {
            //this provides the ability for a user to be diverted to an outside url for purchasing
            //a paper copy of a document; the url is a function of the setting value

            string webExternalPaymentURL = Main.Instance().GetSettingValue.GetPreference<string>("WebExternalPaymentURL");

            // The payment link needs a non-blank WebExternalPaymentURL. Each later branch can only
            // turn it off again.
            var showPayment = (!string.IsNullOrWhiteSpace(webExternalPaymentURL));

            // Turned off for a missing document or type, a type hidden from the web, a document
            // under the verified-document cart rules, or a user who is not shown cart buttons. The
            // first matching reason applies and the result is false in every one of these cases.
            if (tDocument == null || tDocument.DocumentType == null)
            {
                showPayment = false;
            }
            else if (tDocument.DocumentType.HideFromWeb == true)
            {
                showPayment = false;
            }
            else if (CartModel.ApplyVerifiedDocumentRules(tDocument))
            {
                showPayment = false;
            }
            else if (!ShowAddToCartButtons())
            {
                //The reason being, if the document goes to CE, AND we're using this new SAS one-time fee differently, we don't want to create the acknowledge form.  
                //Basically, if you're a subscriber, and are using SAS differently, there should be no view or purchase buttons on the search results screen, just the information screen like it was before SAS.  
                //----
                //If we were to allow the user to generate an acknowledge form and it was a deal where we had created it once already, it would only 'debit the counter' 
                //the first time you run it, after that it would be the same as having created it once.  This is just about preventing the creation of acknowledge forms unless needed.  
                //-----
                //In the case where we're doing SAS like we always have, right behind the search results screen would be the 'Purchase' screen, where they would generate the form.  
                //With our change for the SAS screen, that 'Purchase' screen is no longer where we force them to create it, so the 'Payments' link needs to go away, only 'Purchase' shows.

                showPayment = false;
            }

            // When hidden, the URL and message are set to empty strings instead of being left
            // unset, so the view can read them without null checks.
            ViewBag.ShowPayment = showPayment;
            if (!showPayment)
            {
                ViewBag.PaymentUrl = string.Empty;
                ViewBag.PaymentMessage = string.Empty;
            }
            else
            {
                //This provides a standard Payment text
                ViewBag.PaymentUrl = webExternalPaymentURL;
                ViewBag.PaymentMessage = Main.Instance().GetSettingValue.GetPreference<string>("WebExternalPaymentMessage");
            }
            return;
        }

        /// <summary>
        /// Returns the stored row and writes 1 into session when none exists yet, so later reads
        /// get that same value. SetDocumentIndexVars stores the value as an int, which the cast
        /// below relies on.
        /// </summary>
        private int GetCurrentRowFromSession()
        {
            if (Session["CurrentRow"] == null)
            {
                Session["CurrentRow"] = 1;
            }

            return (int)Session["CurrentRow"];
        }

        #endregion

        #region images

        /// <summary>
        /// Returns one page as a PNG. It resolves which page to show, loads the document, fetches
        /// the image with the right watermark status, falls back to a placeholder image, applies
        /// rotation and then the view and subscription rules. Any exception is logged and the
        /// action returns null, which becomes an empty response.
        /// </summary>
        [HttpGet]
        public FileContentResult GetDocumentImage(string documentId, string index = "0", string pageNum = "0", string type = "normal", int? rotate = null)
        {
            bool hideDeletedPages = Main.Instance().GetSettingValue.HideDeletedPagesFromWeb;
            int realSeq = 0;
            bool dataValid = true;

            DateTime dtBeginTime = DateTime.Now;
            TraceLogging.LogInfo(" ");
            TraceLogging.LogInfo("DocumentController.GetDocumentImage - START");
            try
            {

                //if the carousels are global, then assign page to index, then add the session variable of document to the page;
                int localIndex = int.Parse(index);
                int requiredPageNum = int.Parse(pageNum);
                // A positive pageNum is an absolute page. Otherwise index is an offset from the
                // page last shown, as stored in DocumentImageCarouselCount. With a stored 3, index
                // "1" gives page 4 and index "-1" gives page 2.
                if (requiredPageNum > 0) //Floating carousel pages are global and pagenum > 0
                {
                    localIndex = requiredPageNum;
                }
                else if (Session["DocumentImageCarouselCount"] != null) //Floating carousel pages could not be global and pagenum == 0
                {
                    int count = Convert.ToInt32(Session["DocumentImageCarouselCount"]);
                    localIndex = localIndex + count; //Add previous page displayed
                }

                // Results below 1, for example stepping back from page 1, are clamped to the first
                // page.
                if (localIndex <= 0)
                    localIndex = 1;

                Document document = null;
                byte[] result = new byte[0];

                if (documentId != "0")
                {
                    long docId = long.Parse(documentId);

                    document = Session["CurrentDocument"] as Document;

                    // An id of -1 means "use the session document", which is what
                    // DocumentImageCarouselImage sends when session has no DocumentId. Any other
                    // id that differs from the session document causes a fresh load.
                    if (document == null || (document.Id != docId && docId != -1))
                        document = new DocumentModel().GetFullDocument(docId);

                    // With deleted pages hidden, the position is clamped to the count of
                    // non-deleted images of that type and then mapped to the real ImageSequence,
                    // skipping deleted pages. For example, with page 2 deleted, position 2 maps to
                    // sequence 3.
                    if (hideDeletedPages)
                    {
                        if (String.Compare(type, "normal", true) == 0)
                        {
                            if (document.DocumentImagesCount(DocumentImageType.NormalImage, hideDeletedPages) < localIndex)
                                localIndex = document.DocumentImagesCount(DocumentImageType.NormalImage, hideDeletedPages);
                            realSeq = document.GetImageSequenceAccountingForDeletedPages(DocumentImageType.NormalImage, localIndex);
                        }
                        else if (String.Compare(type, "transferform", true) == 0)
                        {

                            if (document.DocumentImagesCount(DocumentImageType.TransferForm, hideDeletedPages) < localIndex)
                                localIndex = document.DocumentImagesCount(DocumentImageType.TransferForm, hideDeletedPages);
                            realSeq = document.GetImageSequenceAccountingForDeletedPages(DocumentImageType.TransferForm, localIndex);
                        }
                    }
                    else
                    {
                        //follow the old code when we are not hiding deleted pages
                        if (String.Compare(type, "normal", true) == 0 && document.NormalImages.Count < localIndex)
                        {
                            // Without hiding, the position is clamped to the image count of the
                            // requested type and used directly as the sequence.
                            localIndex = document.NormalImages.Count;
                        }
                        else if (String.Compare(type, "transferform", true) == 0 && document.TransferFormImages.Count < localIndex)
                        {
                            localIndex = document.TransferFormImages.Count;
                        }
                    }

                    // A document with no images of the requested type clamps to 0 above, so the
                    // position is raised back to 1 before it is stored.
                    if (localIndex <= 0)
                        localIndex = 1;

                    // The clamped position is stored for the next relative request,
                    // DocumentImageCarouselCount, ShowNavigationButtons and the print actions that
                    // print the page being viewed.
                    Session["DocumentImageCarouselCount"] = localIndex;
                }

                // A document with no normal images at all (deleted ones count here) gets an image
                // only when it is a child document. Otherwise the empty result leads to the
                // placeholder.
                if (document != null && (document.DocumentImagesCount(DocumentImageType.NormalImage, false) > 0 || document.IsChildDoc))
                {
                    string customerName = string.Empty;
                    string productName = string.Empty;
                    // Non-zero only for plats viewed in Internet Explorer when a reduced DPI is
                    // configured.
                    int dpiOverRide = ReducePlatForIE11(document);

                    var watermarkStatus = "";
                    if (this.OverrideRightsAndRolesForEmployeeAndWatermarks() == "YES") watermarkStatus = "NoWatermarkSpecialCase"; //never see watermaked image if this is true and if user is an employee
                    // Assessor special access is assigned last, so it wins over the employee
                    // status when both apply.
                    if (IsSpecialCaseAssessorSearch()) watermarkStatus = "AssessorSpecialAccess";

                    // Without hidden pages the position is the real sequence. With them, realSeq
                    // was already mapped above.
                    if (!hideDeletedPages)
                        realSeq = localIndex;

                    if (String.Compare(type, "normal", true) == 0)
                    {
                        // The default location text has to name an ImageRequestLocation member, or
                        // Enum.Parse throws and the catch block returns null.
                        result = Main.Instance().OrderService.GetPageAsPNG(document, realSeq, (int)DocumentImageType.NormalImage, (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation), GetUserId, Main.Instance().ActiveWebUserId,
                            dpiOverRide, productName, customerName, true, watermarkStatus);
                    }
                    else if (String.Compare(type, "transferform", true) == 0)
                    {
                        result = Main.Instance().OrderService.GetPageAsPNG(document, realSeq, (int)DocumentImageType.TransferForm, (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation), GetUserId, Main.Instance().ActiveWebUserId, dpiOverRide, productName, customerName, true,
                            watermarkStatus);
                    }
                }

                // Both a null and a zero-length image fall back to the placeholder file. dataValid
                // = false then skips the statistics and subscription steps below.
                if (result == null || result.Length == 0)
                {
                    dataValid = false;
                    // WebClient reads the local placeholder through the path from Server.MapPath,
                    // so the response still carries a PNG.
                    result = new WebClient().DownloadData(Server.MapPath("~/images/samples/noImage.png"));
                }

                // Rotation is applied to the placeholder as well, so a rotated view stays rotated
                // even when no image was found.
                if (rotate.HasValue && rotate.Value > 0)
                    result = ImageProcessing.RotatePNG(result, rotate.Value);

                // Statistics and access rules apply only to a real page image.
                if (dataValid)
                {
                    // Save View image history log:
                    RecordViewPrintStatistics("VIEWONLY", document.Id);

                    // A non-null value means the quantity-based subscription feature is active for
                    // this session. Its workflow can alter the image and sets the watermark text
                    // and purchase flag that the page script reads.
                    var bAllowImageToBeViewedOrNot = ShowViewThisImage.GetShowViewThisImage(Session);
                    if (bAllowImageToBeViewedOrNot != null)
                    {
                        CheckForValidActiveWebUser();

                        if (bAllowImageToBeViewedOrNot.ApplySubscriptionBasedOnQuantityWorkFlow(IsEmployee(), webUser))
                        {
                            result = bAllowImageToBeViewedOrNot.ModifyImageAsNeeded(document, result);

                            //we have to return watermark text that gets set into a session variable.
                            //we have to put something helpful for a user it.
                            string watermarkText; bool boughtAndPaid;
                            // When the subscription rules supply new watermark text, it replaces
                            // the session text. Otherwise, for a known user, the purchase flag
                            // comes from UserCanViewOrPrint. For an anonymous user the flag keeps
                            // the value set by NewWaterMarkText.
                            if (bAllowImageToBeViewedOrNot.NewWaterMarkText(webUser, document, out watermarkText, out boughtAndPaid))
                                Session["WaterMarkText"] = watermarkText;
                            else if (webUser != null)
                                boughtAndPaid = bAllowImageToBeViewedOrNot.UserCanViewOrPrint(webUser.Id, document.Id.ToString());

                            // Stored as "true" or "false" in lowercase, the same form Index
                            // writes, so client-side checks compare one spelling.
                            Session["DocumentWasPurchased"] = boughtAndPaid.ToString().ToLower();
                        }
                    }
                    else
                    {
                        //normal case....  show image that is unverified with a message if not verified
                        if (!Main.Instance().GetSettingValue.GetHideUnVerifiedDocumentsFromsearch())
                        {
                            // Applies only while unverified documents are shown in search. When
                            // details of unverified documents may be viewed but their images may
                            // not, the image is swapped for a generated message.
                            if (Main.Instance().GetSettingValue.AllowViewingOfUnVerifiedDocumentDetailsButNotImage())
                            {
                                // Any status other than "v" (trimmed, case-insensitive) counts as
                                // unverified.
                                if (document.Status.NullSafeTrimToLower() != "v")
                                {
                                    result = Tiff.CreateCustomMsgPNG(Main.Instance().GetSettingValue.AllowViewingOfUnVerifiedDocumentDetailsButNotImageMessage);
                                }
                            }
                        }
                    }
                }

                return new FileContentResult(result, "image/png");
            }
            catch (Exception errCpi)
            {
                //Task 16297:  This is here for debugging.  Helps a lot when deployment is done in Golive.
                //If it is a hard-error in this module, then the record will have to be written directly in this module.
                Main.Instance().GlobalService.LogMessage("LandmarkWeb", errCpi.ToString(), "ERROR", "ERROR");
            }
            finally
            {
                // Elapsed time is logged on every exit, including the error path. Milliseconds
                // come first, so 1.25 seconds logs as "1250 Miliseconds  (1.25 Seconds)".
                DateTime dtEndTime = DateTime.Now;
                TimeSpan tsDifference = dtEndTime.Subtract(dtBeginTime);
                string strDifference = string.Format("{1} Miliseconds  ({0} Seconds)", tsDifference.TotalSeconds, tsDifference.TotalMilliseconds);

                TraceLogging.LogInfo("DocumentController.GetDocumentImage - END: " + strDifference);
                TraceLogging.LogInfo("  ");
            }

            // Reached only after the catch block has logged an exception. The null result gives
            // the browser an empty image response.
            return null;
        }

        /// <summary>
        /// Parses the connection's AllowAnonymousShoppingCart text. Anything other than a
        /// bool.TryParse value such as "true" or "false" counts as false.
        /// </summary>
        bool AnonymousShoppingCartEnabled
        {
            get
            {
                bool val = false;
                bool.TryParse(GlobalConnectionSingleton.GetInstance().ActiveConnection.AllowAnonymousShoppingCart, out val);
                return val;
            }
        }

        private bool IsInternalWeb
        {
            get
            {
                // Compares the configured default location with "InternalWeb" without regard to
                // case.
                return Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb");
            }
        }

        /// <summary>
        /// Replaces the base GetUserId for this controller. On the internal site with an anonymous
        /// cart, every request runs as the connection's default login user. Otherwise the session
        /// userId is used, and a missing, unparsable or zero value also falls back to that default
        /// user. For example, session "42" gives 42 and no session value gives the default id.
        /// </summary>
        private new long GetUserId
        {
            get
            {
                long userId = 0;
                if (IsInternalWeb && AnonymousShoppingCartEnabled)
                {
                    userId = GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;
                }
                else
                {
                    // The session value is converted through ToString, so both a stored string and
                    // a stored number parse.
                    var u = (Session["userId"] != null ? Session["userId"].ToString() : "");
                    long.TryParse(u, out userId);

                    // If Session["userId"] is not set like after a reset/restart, fall back to the default login user
                    if (userId == 0)
                        userId = GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID;
                }

                return userId;
            }
        }

        #region Carousel images for doc page

        public PartialViewResult DocumentImageCarouselImage(string index = "0", string pageNum = "0", string type = "normal")
        {
            bool hideDeletedPages = Main.Instance().GetSettingValue.HideDeletedPagesFromWeb;
            // "-1" tells GetDocumentImage to keep the session document instead of loading one by
            // id.
            string documentId = Session["DocumentId"] != null ? Session["DocumentId"].ToString() : "-1";
            Document document = Session["CurrentDocument"] as Document;

            // Uses the same relative-index rule as GetDocumentImage but neither clamps nor stores
            // the result, because the resolved page is used only for the signature and legal
            // flags. The view passes the raw index and pageNum on to the image request.
            int localIndex = int.Parse(index);
            int requiredPageNum = int.Parse(pageNum);
            if (requiredPageNum > 0) //Floating carousel pages are global and pagenum > 0
            {
                localIndex = requiredPageNum;
            }
            else if (Session["DocumentImageCarouselCount"] != null) //Floating carousel pages could not be global and pagenum == 0
            {
                int count = Convert.ToInt32(Session["DocumentImageCarouselCount"]);
                localIndex = localIndex + count; //Add previous page displayed
            }

            DocumentImage documentImage = null;
            if (hideDeletedPages)
            {
                int realSeq = 0;
                if (String.Compare(type, "normal", true) == 0)
                {
                    realSeq = document.GetImageSequenceAccountingForDeletedPages(DocumentImageType.NormalImage, localIndex);
                    // With deleted pages hidden, the visible position is mapped to the real
                    // sequence, and only a non-deleted image with that sequence counts.
                    documentImage = document.DocumentImages.FirstOrDefault(x => !x.Deleted.GetValueOrDefault() && x.ImageSequence.GetValueOrDefault() == realSeq);
                }
                else if (String.Compare(type, "transferform", true) == 0)
                {
                    realSeq = document.GetImageSequenceAccountingForDeletedPages(DocumentImageType.TransferForm, localIndex);
                    documentImage = document.TransferFormImages.FirstOrDefault(x => !x.Deleted.GetValueOrDefault() && x.ImageSequence.GetValueOrDefault() == realSeq);
                }
            }
            else
            {
                if (String.Compare(type, "normal", true) == 0)
                {
                    // Without hiding, the position is matched directly against ImageSequence. When
                    // nothing matches, both flags below stay false.
                    documentImage = document.DocumentImages.FirstOrDefault(x => x.ImageSequence.GetValueOrDefault() == localIndex);
                }
                else if (String.Compare(type, "transferform", true) == 0)
                {
                    documentImage = document.TransferFormImages.FirstOrDefault(x => x.ImageSequence.GetValueOrDefault() == localIndex);
                }
            }

            // The flags are false when no image matched.
            bool signaturePage = (document != null && documentImage != null && documentImage.SignaturePage.GetValueOrDefault());
            bool legalPage = (document != null && documentImage != null && documentImage.LegalPage.GetValueOrDefault());
            return PartialView("DocumentImageCarouselImage",
                new DocumentImageCarousel() { index = index, pageNum = pageNum, documentid = documentId, signaturePage = signaturePage, legalPage = legalPage, type = type });
        }

        [HttpGet]
        public PartialViewResult DocumentImageCarouselImage2(int documentId)
        {
            // Records the document for later carousel requests and returns the carousel for
            // absolute page 1, with flags taken from that first image of the session document.
            Session["DocumentId"] = documentId;
            bool signaturePage = false;
            bool legalPage = false;
            Document document = Session["CurrentDocument"] as Document;
            if (document != null)
            {
                DocumentImage documentImage = document.DocumentImages.FirstOrDefault(x => x.ImageSequence.GetValueOrDefault() == 1);

                signaturePage = (document != null && documentImage != null && documentImage.SignaturePage.GetValueOrDefault());
                legalPage = (document != null && documentImage != null && documentImage.LegalPage.GetValueOrDefault());
            }

            return PartialView("DocumentImageCarouselImage", new DocumentImageCarousel() { index = "0", pageNum = "1", documentid = documentId.ToString(), signaturePage = signaturePage, legalPage = legalPage, type = "normal" });
        }

        [HttpGet]
        public string DocumentImageCarouselCount(string type = "normal")
        {
            // Returns "0" before any page has been shown. ShowNavigationButtons reads the current
            // page through this value.
            string retVal = "0";
            if (Session["DocumentImageCarouselCount"] != null)
            {
                retVal = ((int)Session["DocumentImageCarouselCount"]).ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Every button starts visible (see the state class constructor). When
        /// EnableCarouselButtons is "false" in session, all are hidden. On an external site limited
        /// to page 2 before logon, page 1 then shows Next and page 2 shows Previous, so an
        /// anonymous visitor can move only between those two pages.
        /// </summary>
        public JsonResult ShowNavigationButtons()
        {
            int count = Convert.ToInt32(DocumentImageCarouselCount());

            JsonResult result = null;
            NavigationButtonsVisibleState nbvs = new NavigationButtonsVisibleState();

            if (Session["EnableCarouselButtons"] != null && (Session["EnableCarouselButtons"]).ToString().ToLower() == "false")
            {
                //this allows anonymous users to open a page and view the document with carousel
                nbvs.showGoToNavButtons = false;
                nbvs.shownextDocumentImageButton = false;
                nbvs.showPreviousDocumentImageButton = false;

                if (!Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb") && Main.Instance().GetSettingValue.GetRestrictWebBrowsingToPage2UntilLoggedOn())
                {
                    if (count == 1)
                    {
                        nbvs.shownextDocumentImageButton = true;
                    }

                    if (count == 2)
                    {
                        nbvs.showPreviousDocumentImageButton = true;
                    }
                }
            }

            result = Json(nbvs, JsonRequestBehavior.AllowGet);

            return result;
        }

        /// <summary>
        /// ASCII encoding turns every non-ASCII character into '?', so the bytes round-trip only
        /// for 7-bit text.
        /// </summary>
        private byte[] GetByteArrayFromString(string s)
        {
            return System.Text.Encoding.ASCII.GetBytes(s);
        }

        public FileContentResult GetDocumentAsPdfByCFN(string cfn)
        {
            // Same result as GetDocumentByCFN. Only the action name differs.
            return GetDocumentByCFN(cfn);

        }
        public FileContentResult GetDocumentByCFN(string cfn)
        {
            Document document;
            // Input rejected by IsSqlSafe gets a null result, which is an empty response rather
            // than a message PDF.
            if (!StringExtensions.IsSqlSafe(cfn))
            {
                return null;
            }

            // The CFN is trimmed and lowercased here and compared in the same form against the
            // loaded document below, so case and surrounding spaces do not matter.
            cfn = StringExtensions.NullSafeTrimToLower(cfn);

            #region Main.Instance().SearchService.GetSearchResults(SearchFilter filter)

            // The instrument-number search is limited to one result. That result is accepted only
            // when its ClerkFileNumber matches exactly after normalization, and page 0 asks for
            // every page.
            SearchFilter filter = new SearchFilter();
            filter.SearchType = SearchTypeEnum.InstrumentNumber; // 12;
            filter.InstrumentNumber = cfn;
            filter.MaxResults = 1;
            var results = Main.Instance().SearchService.GetSearchResults(filter);

            if (results != null && results.Count > 0)
            {

                byte[] result = new byte[0];

                document = new DocumentModel().GetFullDocument(results[0].DocumentId);
                if (document != null)
                {
                    if (StringExtensions.NullSafeTrimToLower(document.ClerkFileNumber) == cfn)
                    {
                        result = Main.Instance().OrderService.GetDocumentAsPDF(document, 0,
                            (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation),
                            GetUserId, Main.Instance().ActiveWebUserId, "");  //page 0 menas all
                    }
                }

                // The not-found message PDF is built only when the order service hands back null.
                if (result == null)
                {
                    string zzImage = string.Format("Landmark:  CFN={0} DocumentId={1}.  Not Found.", cfn, document.Id);
                    var bZZImage = Tiff.CreateCustomMsgTiff(zzImage);

                    var pdfStream = new MemoryStream();
                    TiffPdfWriter.TiffToPdf(bZZImage, pdfStream);

                    result = pdfStream.ToArray();
                }

                var file = new FileContentResult(result, "application/pdf");
                // With WebDocumentByCFNPDFDownload on, the browser receives "<cfn>.pdf" as a
                // download. Otherwise no name is set and the PDF is returned without one.
                file.FileDownloadName = Main.Instance().GetSettingValue.WebDocumentByCFNPDFDownload ? cfn + ".pdf" : null;

                return file;
            }
            #endregion

            return null;
        }

        /// <summary>
        /// TIFF version of the CFN lookup. Its search also covers document types that are normally
        /// excluded from search, and the response is always a TIFF named after the normalized CFN,
        /// either the document or a generated not-found page.
        /// </summary>
        public FileContentResult GetTifDocumentByCFN(string cfn)
        {
            byte[] result = null;
            cfn = StringExtensions.NullSafeTrimToLower(cfn);

            #region Main.Instance().SearchService.GetSearchResults(SearchFilter filter)

            SearchFilter filter = new SearchFilter();
            filter.SearchType = SearchTypeEnum.InstrumentNumber; // 12;
            filter.InstrumentNumber = cfn;
            filter.MaxResults = 1;
            filter.IncludeDefaultSearchExcludedDocTypes = true;

            var results = Main.Instance().SearchService.GetSearchResults(filter);


            if (results != null && results.Count > 0)
            {
                var document = new DocumentModel().GetFullDocument(results[0].DocumentId);
                // The loaded document must carry the same normalized clerk file number, so a near
                // match from the search is not returned.
                if (StringExtensions.NullSafeTrimToLower(document.ClerkFileNumber) == cfn)
                {
                    result = Main.Instance().OrderService.GetDocumentAsTif(document, 0,
                        (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation),
                        GetUserId, Main.Instance().ActiveWebUserId, "");  //page 0 menas all
                }
            }

            // Covers both an empty search and a CFN mismatch, so callers get an image in every
            // case.
            if (result == null)
            {
                string zzImage = string.Format("Landmark:  CFN={0}  Not Found.", cfn);
                result = Tiff.CreateCustomMsgTiff(zzImage);
            }

            var file = new FileContentResult(result, "image/tiff");
            file.FileDownloadName = cfn + ".tiff";

            return file;
            #endregion
        }

        public FileContentResult GetDocumentByBookPage(string booktype, string booknumber, string pagenumber)
        {
            // Book and page text rejected by IsSqlSafe gets a one-page PDF saying the parameters
            // are invalid. Every path of this action returns a PDF.
            if (!StringExtensions.IsSqlSafe(booknumber) || !StringExtensions.IsSqlSafe(pagenumber))
            {
                var pdfcontentz = Tiff.CreateCustomMsgTiff("Invalid parameters used.");

                System.IO.MemoryStream pdfStream = new System.IO.MemoryStream();
                Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation.TiffPdfWriter.TiffToPdf(pdfcontentz, pdfStream);

                return new FileContentResult(pdfStream.ToArray(), "application/pdf");

            }

            #region Main.Instance().SearchService.GetSearchResults(SearchFilter filter)
            //NOW serarch by book and page number
            var zzMessageForAdmin = string.Empty;
            byte[] result = null;
            long booktypeid = 0;
            // Book type codes are matched case-insensitively after trimming. An unknown code falls
            // back to the configured default book type code.
            var bk = MvcApplication.Books.FirstOrDefault(t => StringExtensions.NullSafeTrimToLower(t.Code) == StringExtensions.NullSafeTrimToLower(booktype));
            if (bk == null || bk.Id <= 0)
            {
                //fall back to the default book type
                bk = MvcApplication.Books.FirstOrDefault(t => StringExtensions.NullSafeTrimToLower(t.Code) == StringExtensions.NullSafeTrimToLower(Main.Instance().GetSettingValue.GetDefaultBookTypeCode()));
            }

            if (bk != null)
            {
                booktypeid = bk.Id;
            }
            else
            {
                // When even the default is not found, the message is set and the search below is
                // skipped.
                zzMessageForAdmin = "Unknown booktype=" + StringExtensions.NullSafeTrim(booktype);
            }

            SearchFilter filter = new SearchFilter();
            filter.SearchType = SearchTypeEnum.BookAndPage;
            filter.BookType = booktypeid;
            filter.BookTypeDesc = MvcApplication.BookTypes.FirstOrDefault(x => x.Id == filter.BookType)?.Code;
            filter.Book = booknumber;
            filter.Page = pagenumber;
            // Up to three candidates are fetched because the search can return near matches. The
            // loop keeps the first one whose book type, book and page all match.
            filter.MaxResults = 3;

            Document document = null;
            List<SearchResult> results = null;
            if (zzMessageForAdmin == string.Empty)
            {
                results = Main.Instance().SearchService.GetSearchResults(filter);
            }

            if (zzMessageForAdmin == string.Empty && results != null && results.Count > 0)
            {
                foreach (var searchresult in results)
                {

                    document = new DocumentModel().GetFullDocument(searchresult.DocumentId);

                    if (document != null)
                    {
                        //modifying this to even check for booktype


                        bool boolCheck = false;
                        // With SearchRemoveLeadingZeros on, book and page compare after leading
                        // zeros are stripped, so "007" matches "7". Book type still has to match
                        // exactly after trimming and lowercasing.
                        if (Main.Instance().GetSettingValue.GetPreference<bool>("SearchRemoveLeadingZeros"))
                        {
                            boolCheck= (StringExtensions.NullSafeTrimToLower(document.BookType) == StringExtensions.NullSafeTrimToLower(bk.Code) &&
                                        StripLeadingZerosMatch(StringExtensions.NullSafeTrimToLower(document.BookNumber), StringExtensions.NullSafeTrimToLower(booknumber))  &&
                                        StripLeadingZerosMatch(StringExtensions.NullSafeTrimToLower(document.PageNumber), StringExtensions.NullSafeTrimToLower(pagenumber)));
                        }
                        else
                        {
                            boolCheck = (StringExtensions.NullSafeTrimToLower(document.BookType) == StringExtensions.NullSafeTrimToLower(bk.Code) &&
                                       StringExtensions.NullSafeTrimToLower(document.BookNumber) == StringExtensions.NullSafeTrimToLower(booknumber) &&
                                       StringExtensions.NullSafeTrimToLower(document.PageNumber) == StringExtensions.NullSafeTrimToLower(pagenumber));

                        }


                        // The first matching candidate's full PDF, with page 0 meaning all pages,
                        // is used and the loop stops.
                        if (boolCheck)
                        {
                            result = Main.Instance().OrderService.GetDocumentAsPDF(document, 0,
                                (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation),
                                GetUserId, Main.Instance().ActiveWebUserId, "");  //page 0 menas all
                            break;
                        }
                    }
                }
            }

            if (zzMessageForAdmin == string.Empty)
            {
                // A null PDF, or a single-byte one, is treated as not found, and the message names
                // the type, book and page that were requested.
                if (result == null || result.Length == 1)
                {
                    // Task 17025: We no longer want to show error messages to the user, all these error messages are shown in a page.
                    zzMessageForAdmin = string.Format("Landmark:  Document Image not found for Type={0}, Book={1} and Page={2}.", bk.Code.NullSafeTrim(), filter.Book.NullSafeTrim(), filter.Page.NullSafeTrim());
                }
            }

            // Messages are drawn as a TIFF and converted to PDF so that the response type stays
            // application/pdf.
            if (zzMessageForAdmin != string.Empty)
            {
                var zzMSG = Tiff.CreateCustomMsgTiff(zzMessageForAdmin);
                var pdfStream = new System.IO.MemoryStream();
                TiffPdfWriter.TiffToPdf(zzMSG, pdfStream);

                result = pdfStream.ToArray();
            }

            return new FileContentResult(result, "application/pdf");

            #endregion
        }

        public FileContentResult GetDocumentBySectionTownshipRangeQuarter(string section, string township, string range, string quarter)
        {
            // Parameters rejected by IsSqlSafe get a one-page PDF saying so instead of a search.
            if (!(StringExtensions.IsSqlSafe(section)
                 && StringExtensions.IsSqlSafe(township)
                 && StringExtensions.IsSqlSafe(range)
                 && StringExtensions.IsSqlSafe(quarter)))
            {
                var pdfcontentz = Tiff.CreateCustomMsgTiff("Invalid parameters used.");

                var pdfcontentz2 = new System.IO.MemoryStream();
                Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation.TiffPdfWriter.TiffToPdf(pdfcontentz, pdfcontentz2);

                return new FileContentResult(pdfcontentz2.ToArray(), "application/pdf");

            }

            #region Main.Instance().SearchService.GetSearchResults(SearchFilter filter)
            var zzMessageForAdmin = string.Empty;
            byte[] result = null;

            SearchFilter filter = new SearchFilter();
            filter.SearchType = SearchTypeEnum.SectionTownshipRange;
            filter.Section = section;
            filter.Township = township;
            filter.Range = range;
            filter.Quarter = quarter;
            // An exact quarter match and no date limits apply, with at most three results.
            filter.ExactQuarterSearch = true;
            filter.DoNotUseDates = true;
            filter.MaxResults = 3;
            Document document = null;
            List<SearchResult> results = null;
            if (zzMessageForAdmin == string.Empty)
            {
                results = Main.Instance().SearchService.GetSearchResults(filter);
            }

            if (zzMessageForAdmin == string.Empty && results != null && results.Count > 0)
            {
                SearchResult mostAppropriate = null;
                // With several results, the one with the earliest RecordDate is used. For example,
                // among results dated in 1990 and 2005, the 1990 record is printed in full.
                if (results.Count == 1)
                {
                    mostAppropriate = results.FirstOrDefault();
                }
                else
                {
                    //take checked and not checked and oldest date
                    mostAppropriate = results.OrderBy(x => x.RecordDate).FirstOrDefault();
                }
                document = new DocumentModel().GetFullDocument(mostAppropriate.DocumentId);
                result = Main.Instance().OrderService.GetDocumentAsPDF(document, 0,
                    (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation),
                    GetUserId, Main.Instance().ActiveWebUserId, "");  //page 0 menas all
            }

            if (zzMessageForAdmin == string.Empty)
            {
                if (result == null || result.Length == 1)
                {
                    // Task 17025: We no longer want to show error messages to the user, all these error messages are shown in a page.
                    zzMessageForAdmin = "Landmark:  Document Image not found for Section=" + section + ", Township=" + township + ", Range=" + range + ", and Quarter=" + quarter + ".";
                }
            }

            // Messages are drawn as a TIFF and converted to PDF so that the response type stays
            // application/pdf.
            if (zzMessageForAdmin != string.Empty)
            {
                var zzMSG = Tiff.CreateCustomMsgTiff(zzMessageForAdmin);

                var pdfStream = new System.IO.MemoryStream();
                TiffPdfWriter.TiffToPdf(zzMSG, pdfStream);

                result = pdfStream.ToArray();
            }

            return new FileContentResult(result, "application/pdf");

            #endregion
        }

        private string StripLeadingZeros(string s)
        {
            // Zeros are stripped only when the text has some other character. "0070" becomes "70",
            // "000" stays "000" and null stays null, so "0" and "00" do not match each other.
            if (s?.Any(x=>x!='0')??false)
                return s?.TrimStart(new[] { '0' });

            return s;
        }

        /// <summary>
        /// Ordinal equality after stripping. Two nulls match, and null never matches a string.
        /// </summary>
        private bool StripLeadingZerosMatch(string s1, string s2)
        {
            return string.Equals(StripLeadingZeros(s1), StripLeadingZeros(s2));
        }

        /// <summary>
        /// Returns a PDF for printing. A document that may not be printed gets a one-page notice
        /// instead, unless multiview is set. A printable one is recorded in the statistics and
        /// rendered as the current page or the whole document, limited to the purchased page range
        /// when purchaseDocumentId carries copy info.
        /// </summary>
        [CryptoValueProvider]
        public FileContentResult GetDocumentForPrint(string documentId, int page, string purchaseDocumentId, string type = "normal", bool fromorderhistory = false, bool multiview = false)
        {
            DateTime dtBeginTime = DateTime.Now;

            // Every non-negative page is replaced by the page last shown in the carousel. Only a
            // negative value survives, and it selects the whole-document branch below.
            page = page > -1 ? Convert.ToInt32(Session["DocumentImageCarouselCount"]) : page;

            TraceLogging.LogInfo(" ");
            TraceLogging.LogInfo("DocumentController.GetDocumentForPrint - START");

            try
            {
                Document doc = null;
                // Order history documents come from the order service. Otherwise the full document
                // is loaded, and the id switches to RealWebDocumentId when one exists, because
                // purchases are recorded against that id.
                if (fromorderhistory)
                    doc = Main.Instance().OrderService.GetDocumentById(long.Parse(documentId));
                else
                {
                    doc = new DocumentModel().GetFullDocument(long.Parse(documentId));
                    documentId = doc.RealWebDocumentId > 0 ? doc.RealWebDocumentId.ToString() : documentId;
                }
                byte[] result = new byte[0];
                bool printable = true;

                // multiview skips the purchase check, so the multi-document viewer can print
                // documents that would otherwise get the notice.
                if (!DocumentCanBePrinted(documentId.ToString())  && !multiview)
                {
                    printable = false;

                    // The PDF library licence is installed before each use. The notice is made as
                    // a TIFF and placed on a single PDF page.
                    WebSupergoo.ABCpdf11.XSettings.InstallRedistributionLicense(ApplicationConstants.abcLicense11);
                    using (WebSupergoo.ABCpdf11.Doc pdf = new WebSupergoo.ABCpdf11.Doc())
                    {
                        result = Tiff.CreateCustomMsgTiff("Document must be purchased before it can be printed.");

                        using (WebSupergoo.ABCpdf11.XImage image = new WebSupergoo.ABCpdf11.XImage())
                        {
                            image.SetData(result);
                            pdf.Page = pdf.AddPage();
                            pdf.AddImage(image);
                            result = pdf.GetData();
                        }
                    }
                }

                // Print statistics are recorded only for printable requests, against the id chosen
                // above.
                if (printable)
                {
                    // we want to record printing statistics
                    RecordViewPrintStatistics("PDF", Convert.ToUInt32(documentId));

                    CopyInfo copyInfo = null;
                    List<int> pageNumbersToCreate = null;
                    if (!string.IsNullOrWhiteSpace(purchaseDocumentId))
                    {
                        var purchaseDocument = Main.Instance().OrderService.GetDocumentById(long.Parse(purchaseDocumentId));
                        if (purchaseDocument != null && !string.IsNullOrWhiteSpace(purchaseDocument.CopyInfo))
                            copyInfo = purchaseDocument.GetCopyInfo();
                    }

                    // A purchase with a valid page range limits output to those single pages.
                    // Otherwise the list stays null and every page is included.
                    if (copyInfo != null && !copyInfo.PageRangeInValid())
                        pageNumbersToCreate = copyInfo.SinglePagesInPageRange();

                    DocumentImageType type0 = DocumentImageType.NormalImage;
                    Enum.TryParse<DocumentImageType>(type, out type0);

                    // A positive page prints one page, and any other value prints the whole
                    // document with the copy-info page list.
                    if (page > 0)
                    {
                        result = Main.Instance().OrderService.GetPageAsPDF(doc, page, (int)type0,
                    (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation), GetUserId, Main.Instance().ActiveWebUserId);
                    }
                    else
                    {
                        result = Main.Instance().OrderService.GetDocumentAsPDF(doc, (int)type0,
                            (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation), GetUserId, Main.Instance().ActiveWebUserId,
                            "", pageNumbersToCreate);
                    }
                }

                return new FileContentResult(result, "application/pdf");
            }
            finally
            {
                DateTime dtEndTime = DateTime.Now;
                TimeSpan tsDifference = dtEndTime.Subtract(dtBeginTime);
                string strDifference = string.Format("{1} Miliseconds  ({0} Seconds)", tsDifference.TotalSeconds, tsDifference.TotalMilliseconds);

                TraceLogging.LogInfo("DocumentController.GetDocumentForPrint - END: " + strDifference);
                TraceLogging.LogInfo("  ");
            }
        }

        /// <summary>
        /// Returns the whole document as a PDF attachment and logs the elapsed time. It applies the
        /// purchased page range from purchaseDocumentId the same way as GetDocumentForPrint, but
        /// without that method's printability check.
        /// </summary>
        [CryptoValueProvider]
        public ActionResult GetDocumentForDownLoad(string documentId, string documentName, string purchaseDocumentId, bool fromorderhistory = false)
        {
            DateTime dtBeginTime = DateTime.Now;
            TraceLogging.LogInfo(" ");
            TraceLogging.LogInfo("DocumentController.GetDocumentForDownLoad - START");

            try
            {
                string name;

                if (!string.IsNullOrWhiteSpace(documentName))
                {
                    name = documentName;
                }
                else
                {
                    string u = (this.Session["userName"] == null ? string.Empty : this.Session["userName"].ToString());
                    u = u.Replace(".com", string.Empty).Replace(".COM", string.Empty).Replace(".", string.Empty).Replace("@", "_");

                    name = string.Format("{0}_{1}_{2}.pdf", u, documentId, DateTime.Now.ToShortDateString());
                }

                Document doc = null;
                if (fromorderhistory)
                    doc = Main.Instance().OrderService.GetDocumentById(long.Parse(documentId));
                else
                {
                    doc = new DocumentModel().GetFullDocument(long.Parse(documentId));
                    // Order history documents keep the requested id. Others switch to
                    // RealWebDocumentId for the file name when one exists.
                    documentId = doc.RealWebDocumentId > 0 ? doc.RealWebDocumentId.ToString() : documentId;
                }

                CopyInfo copyInfo = null;
                List<int> pageNumbersToCreate = null;
                if (!string.IsNullOrWhiteSpace(purchaseDocumentId))
                {
                    var purchaseDocument = Main.Instance().OrderService.GetDocumentById(long.Parse(purchaseDocumentId));
                    if (purchaseDocument != null && !string.IsNullOrWhiteSpace(purchaseDocument.CopyInfo))
                    {
                        copyInfo = purchaseDocument.GetCopyInfo();
                    }
                }
                if (copyInfo != null && !copyInfo.PageRangeInValid())
                {
                    pageNumbersToCreate = copyInfo.SinglePagesInPageRange();
                }

                // Page 0 requests every page, limited by pageNumbersToCreate when the purchase has
                // a valid range.
                var result = Main.Instance().OrderService.GetDocumentAsPDF(doc, 0,
                    (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation),
                    GetUserId, Main.Instance().ActiveWebUserId, "", pageNumbersToCreate);
                var stream = new System.IO.MemoryStream(result);
                return File(stream, "application/pdf", name);
            }
            finally
            {
                DateTime dtEndTime = DateTime.Now;
                TimeSpan tsDifference = dtEndTime.Subtract(dtBeginTime);
                string strDifference = string.Format("{1} Miliseconds  ({0} Seconds)", tsDifference.TotalSeconds, tsDifference.TotalMilliseconds);

                TraceLogging.LogInfo("DocumentController.GetDocumentForDownLoad - END: " + strDifference);
                TraceLogging.LogInfo("  ");
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The stored value takes precedence over the navigationType argument on the next Index
        /// call.
        /// </summary>
        [HttpPost]
        public void SetSessionNavigation(string navigationType)
        {
            Session["navigationType"] = navigationType;
        }

        /// <summary>
        /// Sets the document id that DocumentImageCarouselImage sends on to GetDocumentImage.
        /// </summary>
        [HttpPost]
        public void SetSessionDocumentId(int documentId)
        {
            Session["DocumentId"] = documentId;
        }

        /// <summary>
        /// Stored in session as the image viewer's fit mode.
        /// </summary>
        [HttpPost]
        public void SetSessionImageViewerFit(int fitType)
        {
            Session["ImageViewerFit"] = fitType;
        }

        /// <summary>
        /// Builds a plain-text report of every My List document's data fields and returns it as a
        /// .txt download. The file name includes DateTime.Now.ToString(), whose format follows the
        /// current culture.
        /// </summary>
        public ActionResult PrintAllDocumentInfoForDocsInMyList()
        {
            int cnt = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Document Information Details from Landmarks 'My List'. " + DateTime.Now.ToString());

            var documents = GetDocumentListFromSession(Session);
            foreach (var document in documents)
            {
                // Fills legal template types first, so the item's data reflects the cached
                // document types.
                if (document?.Document != null)
                    UpdateDocTypesInLegals(document.Document);
                sb.AppendLine(string.Empty);
                sb.AppendFormat("Document {0} of {1}. {2}", ++cnt, documents.Count, System.Environment.NewLine);

                // Each Data entry is a title with its lines. A "sep" title becomes a blank line,
                // titles containing "link" are skipped, and blank lines are dropped.
                foreach (var title in document.Data)
                {
                    var lcaseTitle = title.Key.ToLower();
                    if (lcaseTitle == "sep")
                    {
                        sb.AppendLine(string.Empty);
                    }
                    else
                    {
                        if (lcaseTitle.Contains("link"))
                        {
                            continue;
                        }

                        foreach (var line in title.Value)
                        {
                            if (line.Trim() != string.Empty)
                            {
                                var trimmedLine = line.Trim();
                                // A line that starts with an anchor keeps only its text. For
                                // example, "<a id='5' class='docLink'>Deed</a>" is written as
                                // "Deed".
                                if (trimmedLine.StartsWith("<a") && trimmedLine.Contains(">"))
                                {
                                    trimmedLine = trimmedLine.Substring(trimmedLine.IndexOf(">") + 1);
                                    trimmedLine = trimmedLine.Replace("</a>", string.Empty);
                                }

                                // Each value is written as "Title:" followed by three tabs, so a
                                // title with several lines is repeated on each of them.
                                sb.AppendFormat("{0}:\t\t\t{1}{2}", title.Key, trimmedLine, System.Environment.NewLine);
                            }
                        }
                    }
                }
            }

            // cnt counts documents written. When the list is empty, the file holds only the header
            // and this message.
            if (cnt == 0)
            {
                sb.AppendLine("No documents in 'My List'. ");
            }

            return File(StringExtensions.GenerateStreamFromString(sb.ToString()), "application/txt", "Landmark My List Details " + DateTime.Now.ToString() + ".txt");
        }

        /// <summary>
        /// Prints every My List document as PNG pages. Documents the quantity-based subscription
        /// rules deny to this user are skipped without a notice.
        /// </summary>
        public ActionResult PrintAllDocsInMyList()
        {
            var noWatermarkSpecialCase = false;
            // This flag is passed as the printPurchaseWarning argument. Purchase notices for
            // unprintable documents are therefore added only when e-commerce is on and no web user
            // is active.
            if (Main.Instance().GetSettingValue.GetECommerce() && Main.Instance().ActiveWebUser == null)
            {
                noWatermarkSpecialCase = true;
            }

            var bAllowImageToBeViewedOrNot = ShowViewThisImage.GetShowViewThisImage(Session);

            List<long> docList = new List<long>();
            var documents = GetDocumentListFromSession(Session);

            foreach (var d in documents)
            {
                CheckForValidActiveWebUser();
                // The skip applies only when the subscription workflow is active. Anonymous users
                // are then always skipped, and known users are skipped for documents they cannot
                // view or print.
                if (bAllowImageToBeViewedOrNot != null
                    && bAllowImageToBeViewedOrNot.ApplySubscriptionBasedOnQuantityWorkFlow(IsEmployee(), webUser))
                {
                    //this is an inaccessible doc
                    if ((webUser == null || !bAllowImageToBeViewedOrNot.UserCanViewOrPrint(webUser.Id, d.DocumentId.ToString())))
                    {
                        continue;
                    }
                }

                docList.Add(d.DocumentId);
            }

            // -1 asks for all pages of each document.
            return GetManyDocumentForPrintPNG(docList, -1, noWatermarkSpecialCase);
        }

        /// <summary>
        /// Prints every document of an order as PNG pages, choosing the watermark status from the
        /// anonymous-cart-after-purchase flag and assessor access.
        /// </summary>
        [CryptoValueProvider]
        public ActionResult PrintOrder(string orderid)
        {
            int orderIdAsInt = 0;
            // An order id that cannot be parsed becomes 0 and is looked up as order 0.
            int.TryParse(orderid, out orderIdAsInt);

            List<long> docList = new List<long>();
            var order = Main.Instance().OrderService.GetOrderForWebImagesById(orderIdAsInt);
            foreach (var doc in order.Documents)
            {
                docList.Add(doc.Id);
            }

            var noWatermarkSpecialCase = false;
            if (Main.Instance().GetSettingValue.GetECommerce() && Main.Instance().ActiveWebUser == null)
            {
                noWatermarkSpecialCase = true;
            }

            var watermarkStatus = "";
            // After an anonymous cart purchase, the order prints without a watermark and the
            // session watermark text is cleared.
            if (Session["AllowAnonymousShoppingCartPrintAfterPurchase"] != null && Session["AllowAnonymousShoppingCartPrintAfterPurchase"].ToString().ToLower() == "true")
            {
                watermarkStatus = "NoWatermarkSpecialCase";
                this.Session["WaterMarkText"] = string.Empty; //kind of brute force
            }

            // Assessor special access replaces that status when it is active.
            // GetManyDocumentForPrintPNG applies the employee and assessor overrides again.
            if (IsSpecialCaseAssessorSearch()) watermarkStatus = "AssessorSpecialAccess";

            return GetManyDocumentForPrintPNG(docList, -1, noWatermarkSpecialCase,  //-1 for all pages of each passed document
                                             watermarkStatus
                                             );
        }

        /// <summary>
        /// Prints one document, the current carousel page or all pages, as PNG. It passes the
        /// position, size, zoom and rotation settings, requests purchase notices and passes an
        /// empty watermark status.
        /// </summary>
        [CryptoValueProvider]
        public ActionResult GetDocumentForPrintPNG(string documentId, int page, string type = "normal", int locationX = 0, int locationY = 0, int sizeX = 0, int sizeY = 0, decimal zoom = 0, int rotate = 0, string purchaseDocumentId = "", bool fromorderhistory = false)
        {
            long docId;

            List<long> docList = new List<long>();
            // An id that cannot be parsed becomes 0.
            long.TryParse(documentId, out docId);
            docList.Add(docId);

            PrintImage setting = new PrintImage
            {
                Location = new PrintImageLocation { X = locationX, Y = locationY },
                Rotate = rotate,
                Size = new PrintImageSize { Width = sizeX, Height = sizeY },
                Zoom = zoom
            };

            return GetManyDocumentForPrintPNG(docList, page, true, "", type, setting, purchaseDocumentId, fromorderhistory);
        }

        /// <summary>
        /// Lets an active agent print a document it submitted itself. The agent has to be active in
        /// the cached list, be allowed electronic recording submission, and be the agent on the
        /// document's order.
        /// </summary>
        private bool CheckForAgentViewingSubmittedDoc(string documentId)
        {
            bool retVal = false;
            if (CheckForValidActiveAgent())
            {
                long agentId = 0;
                // The agent id is read through HttpContext.Current.Session, not the controller's
                // Session property. A value that cannot be parsed leaves 0 and the method returns
                // false.
                long.TryParse(System.Web.HttpContext.Current.Session["agentId"].ToString(), out agentId);

                long docId = 0;
                long.TryParse(documentId, out docId);

                if (agentId > 0 && docId > 0)
                {
                    var agent = MvcApplication.Agents.Where(x => x.Id == agentId && x.Active.HasValue && x.Active.Value).FirstOrDefault();
                    var document = Main.Instance().OrderService.GetDocumentById(docId);

                    //an agent that is allowed to submit electronic recordings may print the documents it submitted
                    if (agent != null && agent.AllowERecordSubmission == true && document?.Order != null
                        && document.Order.AgentId.GetValueOrDefault() == agentId)
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Decides whether a document may be printed, in this order. First the purchase and
        /// e-commerce check. Next the quantity-based subscription rule when that check refused.
        /// Then non-employees are blocked when delivery queues are used without quantity-based
        /// subscriptions and printing with delivery queues is not allowed. Last, an agent that
        /// submitted the document may still print it. The collected reasons are logged.
        /// </summary>
        private bool DocumentCanBePrinted(string documentId)
        {
            StringBuilder sbLog = new StringBuilder();

            this.CheckForValidActiveWebUser();

            // The e-commerce check runs first, and the other rules only add to or remove from its
            // answer.
            var printable = VerifyDocumentsCanBePrinted(documentId);

            if (!printable)
            {
                ShowViewThisImage bAllowImageToBePrintedOrNot = ShowViewThisImage.GetShowViewThisImage(Session);
                if (bAllowImageToBePrintedOrNot != null
                    && bAllowImageToBePrintedOrNot.ApplySubscriptionBasedOnQuantityWorkFlow(IsEmployee(), webUser) && webUser!=null)
                {
                    printable = bAllowImageToBePrintedOrNot.UserCanViewOrPrint(webUser.Id, documentId.ToString());
                    if (printable) sbLog.AppendLine("ApplySubscriptionBasedOnQuantityWorkFlow() is allowing print.");
                }
            }

            // This veto applies only to non-employees, and only under that combination of
            // delivery-queue and subscription settings.
            if (printable && !IsEmployee() && Main.Instance().GetSettingValue.GetUsingDeliveryQueues() && !Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities()
                 && !Main.Instance().GetSettingValue.WebAllowPrintingWhenUsingDeliveryQueues)
            {
                printable = false;
                sbLog.AppendLine("WebAllowPrintingWhenUsingDeliveryQueues is not allowing print.");
            }

            // The agent check comes last, so an agent that submitted the document can print it
            // even after the delivery-queue veto.
            if (!printable)
            {
                printable = CheckForAgentViewingSubmittedDoc(documentId);
                if (printable) sbLog.AppendLine("CheckForAgentViewingSubmittedDoc() is allowing print.");
            }

            TraceLogging.LogInfo(sbLog.ToString());

            return printable;
        }

        private bool VerifyDocumentsCanBePrinted(string documentId)
        {
            // Runs first so the RestrictPrintingUntilAfterPurchase session value is set before it
            // is read below with ToString.
            SetRestrictPrintingUntilAfterPurchase();

            bool printable = true;
            // A finished anonymous cart purchase allows printing at once, before any e-commerce
            // rule is checked.
            if (Session["AllowAnonymousShoppingCartPrintAfterPurchase"] != null && Session["AllowAnonymousShoppingCartPrintAfterPurchase"].ToString().ToLower() == "true")
            {
                TraceLogging.LogInfo("AllowAnonymousShoppingCartPrintAfterPurchase is allowing print.");
                return printable;
            }

            // Without e-commerce, or when printing is not restricted until purchase, every
            // document is printable.
            if (Main.Instance().GetSettingValue.GetECommerce())
            {
                if (Session != null && Session["RestrictPrintingUntilAfterPurchase"].ToString().ToLower() == "true")
                {
                    // desktop model
                    printable = false;

                    WebUser wu = Main.Instance().ActiveWebUser;

                    //Task 16745 Hack:  There should be a much better way of handling orders - for different account levels - such as what we have in our ECommerce Model
                    //The account level filtering was set up at a much later date - the document could be purchased before the subscription account was enacted.
                    //This really needs to be flipped around to be completely accurate.... but I've added the following code as a hack - if  the user is a paid subscriber -  allow printing regardless
                    if (wu != null)
                    {
                        // A web user with ActiveSubscriptionLevel above 1 may print any document.
                        // Other users need a recorded purchase.
                        if (wu.ActiveSubscriptionLevel > 1)
                        {
                            printable = true; //such a power level suggests the user is a paying consumer surely is privy to print the document. 
                            TraceLogging.LogInfo("ActiveSubscriptionLevel > 1 is allowing print.");
                        }
                        else
                        {
                            // Checks the cached purchase dictionary first. When it has no record,
                            // the order service is asked whether the account purchased the
                            // document, with the current time given as both start and end.
                            printable = LandmarkWeb.Models.ECommerce.CartModelPriorPurchasesDictonary.WasPurchased(Convert.ToInt32(wu.Id), documentId.ToString());
                            if (printable)
                            {
                                TraceLogging.LogInfo("CartModelPriorPurchasesDictonary.WasPurchased() is allowing print.");
                            }
                            if (!printable)
                            {
                                if (Main.Instance().OrderService.GetPurchasedDocumentSearchIdForAccount(wu.Id, DateTime.Now, DateTime.Now, Convert.ToUInt32(documentId)).Count() > 0)
                                {
                                    TraceLogging.LogInfo("GetPurchasedDocumentSearchIdForAccount() is allowing print.");
                                    printable = true;
                                }
                            }
                        }
                    }
                }
            }
            return printable;
        }

        #region images for document page 
        /// <summary>
        /// Builds the print view model for a list of documents, as base64 PNG pages in order. It
        /// records a print statistic for every document. Unprintable documents add a notice page
        /// when printPurchaseWarning is set. Printable ones add the requested page or all pages,
        /// and the session watermark text is updated for each.
        /// </summary>
        public ActionResult GetManyDocumentForPrintPNG(List<long> docList, int page, bool printPurchaseWarning = true, string noWaterMark = "", string type = "normal", PrintImage imageSetting = null, string purchaseDocumentId = "", bool fromorderhistory = false)
        {
            DateTime dtBeginTime = DateTime.Now;

            // The employee override and then assessor access replace whatever watermark status the
            // caller passed, and assessor access wins when both apply.
            if (OverrideRightsAndRolesForEmployeeAndWatermarks() == "YES") noWaterMark = "NoWatermarkSpecialCase"; //never see watermaked image if this is true and if user is an employee
            if (IsSpecialCaseAssessorSearch()) noWaterMark = "AssessorSpecialAccess";

            // A non-negative page becomes the carousel's current page, and -1 keeps all-pages
            // mode.
            page = page > -1 ? Convert.ToInt32(Session["DocumentImageCarouselCount"]) : page;

            TraceLogging.LogInfo(" ");
            TraceLogging.LogInfo("DocumentController.GetDocumentForPrint - START");

            try
            {
                string customerName = string.Empty;
                string productName = string.Empty;

                DocumentPrintPNG withPages = new DocumentPrintPNG();
                withPages.Pages = new List<string>();

                foreach (var x in docList)
                {
                    long webDocumentId = x;
                    Document doc = null;
                    if (fromorderhistory)
                        doc = Main.Instance().OrderService.GetDocumentById(webDocumentId);
                    else
                    {

                        doc = new DocumentModel().GetFullDocument(webDocumentId);
                        // As in GetDocumentForPrint, purchases are checked against
                        // RealWebDocumentId when there is one. The original id x is kept for
                        // SetWatermarkTextForPrint.
                        webDocumentId = doc.RealWebDocumentId > 0 ? doc.RealWebDocumentId : webDocumentId;
                    }

                    // The print statistic is recorded before the permission check, so refused
                    // attempts are logged as well.
                    bool printable = true;
                    // we want to record printing statistics
                    RecordViewPrintStatistics("PRINT", webDocumentId);


                    if (!DocumentCanBePrinted(webDocumentId.ToString()))
                    {
                        printable = false;
                        // The notice names the id checked for purchase and the CFN, or "No CFN
                        // Number" when no document was loaded.
                        if (printPurchaseWarning)
                        {
                            string cfnNumber = "No CFN Number";
                            if (doc != null)
                            {
                                cfnNumber = "CFN " + doc.ClerkFileNumber;
                            }
                            byte[] resultPNG = Tiff.CreateCustomMsgPNG(String.Format("Document {0}, {1} must be purchased before it can be printed.",
                                                                            webDocumentId, cfnNumber));
                            withPages.Pages.Add(Convert.ToBase64String(resultPNG));
                        }
                    }

                    if (printable)
                    {
                        CopyInfo copyInfo = null;
                        List<int> pageNumbersToCreate = null;
                        if (!string.IsNullOrWhiteSpace(purchaseDocumentId))
                        {
                            var purchaseDocument = Main.Instance().OrderService.GetDocumentById(long.Parse(purchaseDocumentId));
                            if (purchaseDocument != null && !string.IsNullOrWhiteSpace(purchaseDocument.CopyInfo))
                            {
                                copyInfo = purchaseDocument.GetCopyInfo();
                            }
                        }

                        // A valid purchased page range limits the pages rendered. Otherwise the
                        // list stays null and every page is included.
                        if (copyInfo != null && !copyInfo.PageRangeInValid())
                            pageNumbersToCreate = copyInfo.SinglePagesInPageRange();

                        DocumentImageType type0 = DocumentImageType.NormalImage;
                        Enum.TryParse<DocumentImageType>(type, out type0);

                        var imageLocation = (ImageRequestLocation)Enum.Parse(typeof(ImageRequestLocation), Main.Instance().GetDefaultLocation);
                        int dpiOverRide = 0;
                        // A positive page renders one page, and a null image for it adds nothing.
                        // Otherwise every page of the type is rendered.
                        if (page > 0)
                        {
                            var result = Main.Instance().OrderService.GetPageAsPNG(doc, page, (int)type0, imageLocation,
                                GetUserId, Main.Instance().ActiveWebUserId, dpiOverRide, productName, customerName, false, noWaterMark, imageSetting, pageNumbersToCreate);

                            if(result != null)
                                withPages.Pages.Add(Convert.ToBase64String(result));
                        }
                        else
                        {
                            var results = Main.Instance().OrderService.GetPagesAsPNG(doc, (int)type0, imageLocation,
                                GetUserId, Main.Instance().ActiveWebUserId, dpiOverRide, productName, customerName, false, noWaterMark, imageSetting, pageNumbersToCreate);

                            foreach (var result in results)
                            {
                                withPages.Pages.Add(Convert.ToBase64String(result));
                            }
                        }
                        // The watermark text and purchase flag in session move along with each
                        // printed document, because one-time fee rules can differ between
                        // documents.
                        SetWatermarkTextForPrint(x, doc);
                    }
                }

                // When nothing was added, for example when every document was refused and no
                // notices were requested, a single "No image available" image is used so the print
                // view always has a page.
                if (withPages.Pages.Count == 0)
                {
                    var result = Tiff.CreateCustomMsgTiff("No image available");
                    withPages.Pages.Add(Convert.ToBase64String(result.ToArray()));
                }

                return PartialView("DocumentPrintPNG", withPages);
            }
            finally
            {
                DateTime dtEndTime = DateTime.Now;
                TimeSpan tsDifference = dtEndTime.Subtract(dtBeginTime);
                string strDifference = string.Format("{1} Miliseconds  ({0} Seconds)", tsDifference.TotalSeconds, tsDifference.TotalMilliseconds);

                TraceLogging.LogInfo("DocumentController.GetDocumentForPrint - END: " + strDifference);
                TraceLogging.LogInfo("  ");
            }
        }

        /// <summary>
        /// Refreshes the session watermark text for a printed document. It repeats the decision
        /// SetDocumentIndexVars makes and then applies the quantity-based subscription rules, which
        /// may replace the text and set DocumentWasPurchased.
        /// </summary>
        private void SetWatermarkTextForPrint(long id, Document document)
        {
            // Once DocumentWasPurchased holds a non-blank value, this method changes nothing.
            if (Session["DocumentWasPurchased"] != null && Session["DocumentWasPurchased"].ToString().Trim() != "") return;

            //sometimes the document is watermark free.. for instance in the documentlist dialog it will appear watermark free.. but the browser is
            //paginated, and the page turn could let the print dialog print a watermark free document of the prior page.

            if (id == 0) return;                                //manual search - if there is only one document forced to the web node.. then the document id will be 0... and may be watermarked, and may be not... 

            if (document.webWatermarkFreeImage) return;         //if document should always be watermark free, why do anything?

            var wf = string.Empty;
            // The same watermark decision as SetDocumentIndexVars, so the printed watermark
            // matches what the viewer showed for this id.
            var b = ShouldShowWatermarkOnImage(Convert.ToUInt32(id), Convert.ToInt32(Session["userId"]), Main.Instance().ActiveWebUserId);
            if (b)
            {
                wf = Main.Instance().GetSettingValue.GetWebsiteWatermarkText();
            }
            CheckForValidActiveWebUser();
            _FenrizaBaseController.CheckForWatermarkAlways(ref wf, webUser);

            //if there is an active user with recent search values, we need to set the watermark to some text
            //this case happens when a pdf book and page search is performed which creates a temporary fake register web user.
            Session["WaterMarkText"] = wf;

            //watermarks could change from document to document based upon one time fee rules.
            var asbiqdol = ShowViewThisImage.GetShowViewThisImage(Session);
            // The subscription rules may replace the text just stored, and they record whether the
            // document was bought and paid.
            if (asbiqdol != null && document != null)
            {
                CheckForValidActiveWebUser();
                if (asbiqdol.ApplySubscriptionBasedOnQuantityWorkFlow(IsEmployee(), webUser))
                {

                    string watermarkText; bool boughtAndPaid;
                    // When no new text is supplied, a known user's purchase flag comes from
                    // UserCanViewOrPrint. An anonymous user keeps the flag that NewWaterMarkText
                    // set.
                    if (asbiqdol.NewWaterMarkText(webUser, document, out watermarkText, out boughtAndPaid))
                        Session["WaterMarkText"] = watermarkText;
                    else if (webUser != null)
                        boughtAndPaid = asbiqdol.UserCanViewOrPrint(webUser.Id, id.ToString());

                    Session["DocumentWasPurchased"] = boughtAndPaid.ToString().ToLower();
                }
            }


        }

        /// <summary>
        /// Returns the configured printing message when printing is off (setting 0), or when the
        /// setting is 2 and the browser name contains the one name checked. It returns null in
        /// every other case and whenever the message is blank. For example, setting 1 never shows
        /// the message.
        /// </summary>
        public string GetPrintingMessage()
        {
            int webAllowDocumentPrinting = Main.Instance().GetSettingValue.GetWebAllowDocumentPrinting();
            string webPrintingMessage = Main.Instance().GetSettingValue.GetWebPrintingMessage();
            if ((webAllowDocumentPrinting == 0 || (Request.Browser.Browser.Contains("Chrome") && webAllowDocumentPrinting == 2)) && !string.IsNullOrWhiteSpace(webPrintingMessage))
            {
                return webPrintingMessage;
            }
            else
                return null;
        }
        #endregion


        /// <summary>
        /// Returns the state of the "view this image" button as JSON. The result is null (an empty
        /// response) when the subscription feature is inactive, a not-logged-on state for anonymous
        /// users, and an empty JsonResult when building the JSON fails.
        /// </summary>
        public JsonResult ViewThisImageButtonFace(string documentId)
        {
            JsonResult result = null;

            var viewowner = ShowViewThisImage.GetShowViewThisImage(Session);
            if (viewowner == null)
            {
                return result;
            }

            // Anonymous visitors get properties filled by NotLoggedOn and no per-document lookup.
            if (!CheckForValidActiveWebUser())
            {
                //this is a special case in which the web user is not logged on
                ShowViewThisImageProperties stvi = new ShowViewThisImageProperties();
                viewowner.NotLoggedOn(stvi);
                result = Json(stvi, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // The button state for a logged-on user depends on that user's id and the
                // document.
                var stvi = viewowner.GetStatusOfViewThisImageButtonFace(webUser.Id, documentId);
                try
                {
                    result = Json(stvi, JsonRequestBehavior.AllowGet);
                }
                catch (Exception ex)
                {
                    TraceLogging.LogInfo("ERROR: " + ex.ToString());
                    return new JsonResult();
                }

            }

            return result;
        }


        /// <summary>
        /// Charges one view of the document to the logged-on user's balance through DecrementBank.
        /// Requests from anonymous users, ids that are not numbers, and sessions without the
        /// subscription feature do nothing. The response is empty in every case.
        /// </summary>
        public EmptyResult ViewThisImageUpdate(string documentId)
        {
            if (CheckForValidActiveWebUser())
            {
                documentId = StringExtensions.NullSafeTrim(documentId);
                var did = 0;
                // int.TryParse rejects ids outside the int range as well as non-numeric text.
                if (int.TryParse(documentId, out did))
                {
                    var viewowner = ShowViewThisImage.GetShowViewThisImage(Session);
                    if (viewowner != null)
                    {
                        viewowner.DecrementBank(webUser.Id, did.ToString());
                    }
                    
                }
            }


            return new EmptyResult();
        }

        /// <summary>
        /// Records a view or print in print history when WebRecordPrintHistory is on and a web user
        /// with a positive id is present. "VIEWONLY" leaves PrintDate unset, and any other label,
        /// such as "PDF" or "PRINT", stamps the current time.
        /// </summary>
        private void RecordViewPrintStatistics(string PdfOrPrint, long documentId)
        {
            if (Main.Instance().GetSettingValue.WebRecordPrintHistory)
            {
                if (this.webUser != null && this.webUser.Id > 0)
                {
                    // The master account id stays 0 unless the active web user check passes.
                    long masterId = 0;
                    if (CheckForValidActiveWebUser())
                        masterId = AccountInformationModel.GetMasterAccountId(this.webUser.Id);

                    long userid = Convert.ToInt64(this.Session["userId"]);

                    // Zero ids are stored as null rather than 0. For example, an anonymous session
                    // userId gives a record with no user id.
                    PrintHistory pr = PrintHistory.CreateNew(masterId > 0 ? masterId : (long?)null, userid > 0 ? userid : (long?)null, documentId);
                    if (PdfOrPrint != "VIEWONLY")
                        pr.PrintDate = DateTime.Now;
                    Main<PrintHistory>.Change(pr);
                }
            }
        }

        //10421, This will force the viewing dpi down for the particular document type for a particular browser version
        private int ReducePlatForIE11(Document document)
        {
            // Returns 0, meaning no override, unless WebReducePlatForIE11ViewingToDPI is positive,
            // the browser name contains "explorer" in any case, and the document type is a plat.
            // That means a description equal to "plat" in any case, or a CodeDesc containing
            // lowercase "plat".
            int dpiOverRide = 0;
            if (Main.Instance().GetSettingValue.WebReducePlatForIE11ViewingToDPI > 0)
            {
                string browser = Request.Browser.Browser.ToLower();
                if (browser.Contains("explorer"))
                {
                    if (document.DocumentType.Description.ToLower() == "plat" || document.DocumentType.CodeDesc.Contains("plat"))
                    {
                        dpiOverRide = Main.Instance().GetSettingValue.WebReducePlatForIE11ViewingToDPI;
                    }
                }
            }
            return dpiOverRide;
        }

        [CryptoValueProvider]
        public ActionResult ShowReceipt(string orderid)
        {
            // Uses the first cached query whose ProgramControl is "receipt" in any case. The order
            // id is wrapped as a one-element JSON array, so orderid 77 is passed as ["77"].
            long queryId = MvcApplication.Queries.FirstOrDefault(x => x.ProgramControl.NullSafeTrimToLower() == "receipt").Id;
            return this.RunReport(queryId, "[\"" + orderid + "\"]");
        }

        /// <summary>
        /// Runs a cached query as a PDF report. The query must be in MvcApplication.Queries and
        /// have a positive id. Parameter values arrive as a JSON string array, and the report model
        /// is chosen by the query's type.
        /// </summary>
        public ActionResult RunReport(long queryId, string parameters, bool setFilename = true)
        {
            // Access is defined by the cached query list. An id outside it gets "No access to
            // query" before the id range check.
            if (!MvcApplication.Queries.Any(x => x.Id == queryId))
                return Content("No access to query");
            if (queryId <= 0)
                return Content("Invalid Query");

            Query query = MvcApplication.Queries.FirstOrDefault(x => x.Id == queryId);
            if (query == null)
                return Content("Invalid Query");

            // Values are assigned to QueryParameters by position, so the first array element fills
            // the first parameter. They are written onto the Query instance held in
            // MvcApplication.Queries and stay there until the next run overwrites them.
            List<string> paramValues = !string.IsNullOrWhiteSpace(parameters)? JsonConvert.DeserializeObject<List<string>>(parameters): new List<string>();
            if (paramValues.Count > 0)
            {
                for (int i = 0; i < paramValues.Count; i++)
                    query.QueryParameters[i].ParamValue = paramValues[i];
            }

            // ReportModels is keyed by the lowercased QueryType.
            var model = Main.ReportModels[query.QueryType.ToLower()];
            try
            {
                // With setFilename the browser gets "<Description>.pdf" as the download name.
                // Otherwise the PDF is returned without a name.
                if (setFilename)
                    return File(model.GetReportStream(query), "application/pdf", query.Description + ".pdf");
                else
                    return File(model.GetReportStream(query), "application/pdf");
            }
            catch (System.Exception ex)
            {
                // Report failures are logged and the user is redirected to the Home controller's
                // Error action.
                MvcApplication.LogError(ex);
                return RedirectToAction("Error", "Home");
            }
        }

        /// <summary>
        /// JSON shape returned by ShowNavigationButtons. The property names are serialized as
        /// written, with their lowercase first letters.
        /// </summary>
        public class NavigationButtonsVisibleState
        {
            public bool showGoToNavButtons { get; set; }
            public bool shownextDocumentImageButton { get; set; }
            public bool showPreviousDocumentImageButton { get; set; }

            /// <summary>
            /// Every button starts visible, and ShowNavigationButtons turns buttons off only in the
            /// restricted case.
            /// </summary>
            public NavigationButtonsVisibleState()
            {
                showGoToNavButtons = shownextDocumentImageButton = showPreviousDocumentImageButton = true;
            }
        }
    }
}
