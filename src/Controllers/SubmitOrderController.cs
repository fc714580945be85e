/*
 * Runs a multi-step web e-recording submission whose state, a SubmitOrderModel holding one or more
 * documents, lives in session under cSubmitOrderModel between requests. The GET Index seeds that
 * model and redirects. The POST Index and LoadDocumentByIndex merge the posted current document
 * into the model and rebuild the dropdowns and field metadata that a post does not carry. Uploads
 * are stored under the scan upload directory with generated names, and later steps resolve those
 * names through CombineUploadPath. On the submit button the validators add errors to ModelState,
 * and ProcessSubmitOrder maps the model to an order, saves a receipt, and then either redirects to
 * payment or shows completion.
 */
using Landmark.Application.MainModule.OrderManagementService;
using Landmark.Application.MainModule.WorkerService.eRecord;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using LandmarkWeb.Models;
using LandmarkWeb.Validation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    public class SubmitOrderController : _FenrizaBaseController
    {
        /// <summary>
        /// Session key for the in-progress submission model. Index, LoadDocumentByIndex and
        /// BlankGroupLegalEditor all read the same object through it, so each of them must write
        /// its changes back under this key. It is separate from the "SubmitOrder_Model" key, which
        /// ProcessSubmitOrder sets and the GET Index clears.
        /// </summary>
        public const string cSubmitOrderModel = "submitOrderModel";

        # region Controller Functions 

        /// <summary>
        /// Resolves the directory that uploaded and scanned images are written to and read from. A
        /// non-empty configured path is used as given; otherwise a folder under the application
        /// root is used. Directory.CreateDirectory does nothing when the folder already exists, so
        /// every call makes sure the folder is present before the caller reads or writes.
        /// </summary>
        private string GetScanUploadPath()
        {
            string scanUploadPath = System.Web.Configuration.WebConfigurationManager.AppSettings["atala_uploadpath"].ToString();
            string systemBasePath = System.Web.HttpRuntime.AppDomainAppPath;

            if (!string.IsNullOrEmpty(scanUploadPath))
            {
                Directory.CreateDirectory(scanUploadPath);
                return scanUploadPath;
            }
            else
            {
                string path = System.IO.Path.Combine(systemBasePath, @"atala-capture-upload");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Builds a fresh submission with one blank document (Index 0) in import mode, one empty
        /// grantor row (NameType 0) and one empty grantee row (NameType 1). The default document
        /// type id stays 0 unless the configured code matches a type that is recordable, active and
        /// not barred from internal e-recording. That is the same filter GetDocumentTypeSelectList
        /// uses, so a nonzero default id is one the dropdown lists.
        /// </summary>
        private SubmitOrderModel GetModel()
        {
            
            long documentLimit = Main.Instance().GetSettingValue.eRecordWebDocumentLimit;
            string defaultDocTypeCode = Main.Instance().GetSettingValue.ERecordSubmissionDefaultDocType;
            var context = System.Web.HttpContext.Current;
            var model = new SubmitOrderModel();
            var defaultDocType = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Code == defaultDocTypeCode && x.Recordable.GetValueOrDefault() && x.Active.GetValueOrDefault() && !x.PreventInternalERecording.GetValueOrDefault());
            long defaultDocTypeId = 0;
            if (defaultDocType != null)
                defaultDocTypeId = defaultDocType.Id;
            model.SharedProperties = new SubmitOrderSharedModel()
            {
                DefaultDocType = defaultDocTypeCode,
                DefaultDocTypeId = defaultDocTypeId,
                DocCount = 1,
                DocumentLimit = Convert.ToInt32(documentLimit),
                EnableWebScan = Main.Instance().GetSettingValue.GetEnableErecordWebScan(),
                IncludeNames =
                        Main.Instance().GetSettingValue
                            .ERecordSubmissionShowNames,
                ScanUploadPath = GetScanUploadPath(),
                ShowDocTypes =
                    Main.Instance().GetSettingValue
                        .ERecordSubmissionShowDocTypes
            };
            model.Documents = new List<SubmitOrderDocumentModel>()
                                  {
                                      new SubmitOrderDocumentModel()
                                          {
                                              Index = 0,
                                              DeleteDocument = false,
                                              DocMode = "Import",
                                              GrantorNames = new List<SubmitOrderDocumentNameModel>()
                                                                 {
                                                                     new SubmitOrderDocumentNameModel()
                                                                         {
                                                                             Index = 0,
                                                                             DeleteName = false,
                                                                             NameType = 0,
                                                                             DocIndex = 0
                                                                         }
                                                                 },
                                              GranteeNames = new List<SubmitOrderDocumentNameModel>()
                                                                 {
                                                                     new SubmitOrderDocumentNameModel()
                                                                         {
                                                                             Index = 0,
                                                                             DeleteName = false,
                                                                             NameType = 1,
                                                                             DocIndex = 0
                                                                         }
                                                                 },
                                              DocumentTypeId = defaultDocTypeId,
                                              GroupLegals = new List<SubmitOrderDocumentGroupLegalModel>()
                                          }
                                  };
            // The current document is the same object as the first list entry, so an edit made
            // through either reference is seen through both until a later POST replaces them.
            model.CurrentDocument = model.Documents.FirstOrDefault();
            model.PaymentTypes = GetPaymentTypeSelectList();
            model.SharedProperties.DocCount = 1;
            // These shared values are filled in before SyncSharedProperties is called, which is
            // the same order the POST and load actions follow after they update them.
            model.SharedProperties.NonDeletedDocumentCount = model.NonDeletedDocumentCount;
            model.SharedProperties.DocumentTypes = GetDocumentTypeSelectList(model.SharedProperties.DefaultDocType, model.SharedProperties.ShowDocTypes);
            model.SyncSharedProperties();

            model.SubmitOrderReport = new SubmitOrderReportModel();

            // The agent id is read from session. A missing or non-numeric value leaves it at 0,
            // and then no agent is attached to the report and no subscription email is prefilled.
            long agentId = 0;
            long.TryParse(Convert.ToString(context.Session["agentId"]), out agentId);
            if (agentId > 0)
            {
                model.SubmitOrderReport.AgentId = agentId;

                Agent agent = MvcApplication.Agents.FirstOrDefault(x => x.Id == agentId);
                model.SubscribeEmail = agent.Email;
            }

            return model;
        }

        /// <summary>
        /// Lists document types that are recordable, active and not barred from internal
        /// e-recording, sorted by description, as Id/Description pairs. When a default code is
        /// configured and ShowDocTypes is false, only types with that code are listed, which fixes
        /// the user's choice. With no default code, the full list is shown whatever ShowDocTypes
        /// says. If the default code matches no eligible type, the restricted list is empty.
        /// </summary>
        private SelectList GetDocumentTypeSelectList(string defaultDocTypeCode, bool showDocTypes)
        {
            var docTypeList =
                MvcApplication.DocumentTypes.Where(
                    x => x.Recordable.GetValueOrDefault() && x.Active.GetValueOrDefault() && !x.PreventInternalERecording.GetValueOrDefault())
                    .OrderBy(x => x.Description).ToList();

            if (!string.IsNullOrEmpty(defaultDocTypeCode))
            {
                if (showDocTypes)
                {
                    return new SelectList(docTypeList.Select(z => new { z.Id, z.Description }).ToList(), "Id", "Description");
                }
                else
                {
                    return new SelectList(docTypeList.Where(x => x.Code == defaultDocTypeCode).Select(z => new { z.Id, z.Description }).ToList(), "Id", "Description");

                }
            }
            else
            {
                return new SelectList(docTypeList.Select(z => new { z.Id, z.Description }).ToList(), "Id", "Description");
            }
        }

        /// <summary>
        /// A null Active or AvailableForErecordWeb value counts as false, so only payment types
        /// flagged true on both appear.
        /// </summary>
        private SelectList GetPaymentTypeSelectList()
        {
            var paymentTypeList =
                MvcApplication.PaymentTypes.Where(
                    x => x.Active.HasValue && x.Active.Value && x.AvailableForErecordWeb.HasValue && x.AvailableForErecordWeb.Value).ToList();

            return new SelectList(paymentTypeList.Select(x => new { x.Id, x.Description }).ToList(), "Id", "Description");
        }

        /// <summary>
        /// GET entry point. When bNew is set or the session holds no submission, a new model is
        /// stored in session and the browser is redirected back here with bNew=false. A refresh of
        /// the resulting page therefore reuses the session model instead of starting a new one.
        /// </summary>
        public ActionResult Index(bool bNew = false)
        {
            if (!CheckForValidActiveWebUser())
                return GoLogon();

            Initialize(".blue");
            SubmitOrderModel model = null;
            // With no submission in the session (e.g. a direct link), a new one is started.
            if (bNew || System.Web.HttpContext.Current.Session[cSubmitOrderModel] == null)
            {
                model = GetModel();
                model.bNew = true;
                System.Web.HttpContext.Current.Session[cSubmitOrderModel] = model;

                // Clears the copy that ProcessSubmitOrder keeps under its own key, so a new
                // submission does not carry an order id left there by an earlier one.
                base.Session["SubmitOrder_Model"] = null;
                return RedirectToAction("Index", new { bNew = false });
            }
            else
            {
                model = (SubmitOrderModel)System.Web.HttpContext.Current.Session[cSubmitOrderModel];
                model.bNew = false;
            }

            return View(model);
        }

        /// <summary>
        /// Handles every button on the form. Only the current document is posted, so it is merged
        /// into the session model by matching its Index; the session model must already exist,
        /// which the GET action ensures. Dropdowns and field list items are not posted back and are
        /// rebuilt here before rendering. Only the "submitorder" button validates and processes the
        /// order; any other button redisplays the form with the merged data.
        /// </summary>
        [HttpPost]
        public ActionResult Index(SubmitOrderModel model)
        {
            if (!CheckForValidActiveWebUser())
                return GoLogon();
            else
                ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();

            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();

            var action = GetNameOfButtonClicked();
            var sessionModel = (SubmitOrderModel)System.Web.HttpContext.Current.Session[cSubmitOrderModel];
            // FindIndex matches on the document's Index property, not on its list position. A
            // posted Index that is absent from the session gives -1, and the indexed assignment
            // below then throws.
            var currentDocIndex = sessionModel.Documents.FindIndex(x => x.Index == model.CurrentDocument.Index);
            // The page count is posted on the outer model rather than on the document, so it is
            // copied onto the document before the merge.
            model.CurrentDocument.PageCount = model.PageCount;
            sessionModel.Documents[currentDocIndex] = model.CurrentDocument;
            sessionModel.CurrentDocument = model.CurrentDocument;
            sessionModel.NextDocIndex = model.CurrentDocument.Index;
            sessionModel.SubscribeEmail = model.SubscribeEmail;
            sessionModel.SubscribeToEmails = model.SubscribeToEmails;
            sessionModel.PaymentTypes = GetPaymentTypeSelectList();
            sessionModel.SharedProperties.DocCount = sessionModel.Documents.Count();
            sessionModel.SharedProperties.NonDeletedDocumentCount = sessionModel.NonDeletedDocumentCount;
            sessionModel.SharedProperties.DocumentTypes = GetDocumentTypeSelectList(sessionModel.SharedProperties.DefaultDocType, sessionModel.SharedProperties.ShowDocTypes);
            sessionModel.SyncSharedProperties();
            // Passing false keeps the posted field values, because field lists are only rebuilt
            // when they are empty. ListItems are then attached again to each field below, since
            // SelectList options are not part of the post.
            UpdateDocumentTypeFieldItems(false, sessionModel.CurrentDocument);
            if (sessionModel.CurrentDocument.SingleDocumentTypeFields?.Count > 0)
            {
                foreach (var tf in sessionModel.CurrentDocument.SingleDocumentTypeFields)
                {
                    // Each field's options come from its configuration row for the document's
                    // type. A field with no matching row, or with no combo list, gets null.
                    var dtf = GetDocumentTypeFieldByDocumentTypeIdAndFieldName(sessionModel.CurrentDocument.DocumentTypeId.GetValueOrDefault(), tf.FieldName);
                    tf.ListItems = GetDocumentTypeFieldSelectList(dtf);
                }
            }
            if (sessionModel.CurrentDocument.GroupLegals?.Count > 0)
            {
                foreach (var gl in sessionModel.CurrentDocument.GroupLegals)
                {
                    foreach (var glf in gl.LegalFields)
                    {
                        var dtf = GetDocumentTypeFieldByDocumentTypeIdAndFieldName(sessionModel.CurrentDocument.DocumentTypeId.GetValueOrDefault(), glf.FieldName);
                        glf.ListItems = GetDocumentTypeFieldSelectList(dtf);
                    }
                }
            }

            // The merged model is written back before validation. A failed submit therefore
            // redisplays with the user's edits kept, including values the validators changed in
            // place by stripping characters.
            System.Web.HttpContext.Current.Session[cSubmitOrderModel] = sessionModel;
            if (string.Compare(action, "submitorder", true) == 0)
            {
                // ValidateViewInput runs first so that its errors are already in ModelState when
                // IsValid is read.
                if (ValidateViewInput(sessionModel) && ModelState.IsValid)
                    return this.ProcessSubmitOrder(sessionModel);
                else
                    return View("Index", sessionModel);
            }
            else
            {
                return View("Index", sessionModel);
            }
        }

        /// <summary>
        /// Returns an empty name row for the client to add to the form. The caller supplies the
        /// row's position, whether it is a grantor (0) or grantee (1) row, and the index of the
        /// document that owns it.
        /// </summary>
        public ActionResult BlankNameEditorRow(int nameIndex, int nameType, int docIndex)
        {
            return PartialView("NameEditorRow",
                new SubmitOrderDocumentNameModel()
                    {Index = nameIndex, NameType = nameType, DeleteName = false, DocIndex = docIndex});
        }

        /// <summary>
        /// Returns an empty legal group editor for a document that is already in the session model,
        /// with docIndex used as a position in the Documents list. The group's fields are the
        /// document type's group fields (LegalGroup &gt; 0), each with an empty value. Each field
        /// is given a data type by reflection over the Document and DocumentLegal properties.
        /// </summary>
        public ActionResult BlankGroupLegalEditor(int groupLegalIndex, int docIndex)
        {

            var docMembers = typeof(Document).GetProperties();
            var docLegalMembers = typeof(DocumentLegal).GetProperties();

            var ses = (SubmitOrderModel)System.Web.HttpContext.Current.Session[cSubmitOrderModel];
            var dmodel = ses.Documents[docIndex];

            var newGroupLegal = new SubmitOrderDocumentGroupLegalModel()
            {
                Index = groupLegalIndex,
                DocIndex = docIndex,
                DeleteGroup = false,
                LegalFields = GetDocumentTypeFieldModelsForDocumentTypeId(dmodel.DocumentTypeId.GetValueOrDefault(), true)
            };
            foreach (var item in newGroupLegal.LegalFields)
            {
                PopulateDocumentTypeFieldDataType(item, docMembers, docLegalMembers);
            }
            return PartialView("GroupLegalEditor", newGroupLegal);
        }

        /// <summary>
        /// Saves the posted current document into the session model and switches to the document at
        /// model.NextDocIndex. When that index is past the end of the list, a new blank document is
        /// added. If adding one would exceed the document limit, the method returns null and no
        /// partial is rendered. Otherwise it returns the editor for the newly current document with
        /// its field metadata rebuilt.
        /// </summary>
        public ActionResult LoadDocumentByIndex(SubmitOrderModel model)
        {

            var ses = (SubmitOrderModel)System.Web.HttpContext.Current.Session[cSubmitOrderModel];
            var currentDocIndex = ses.Documents.FindIndex(x => x.Index == model.CurrentDocument.Index);
            ses.Documents[currentDocIndex] = model.CurrentDocument;

            // The limit and the count come from the posted model, and a limit of 0 means
            // unlimited. Example: with a limit of 3 and 3 non-deleted documents, 3 < 3 is false,
            // so no fourth document is created; with 2 documents it is allowed.
            bool okToCreateNewDoc = model.SharedProperties.DocumentLimit == 0 ||
                                    (model.NonDeletedDocumentCount < model.SharedProperties.DocumentLimit);
            if (model.NextDocIndex >= ses.Documents.Count)
            {
                if (okToCreateNewDoc)
                {
                    // The new document gets the shared default type and one empty grantor row and
                    // one empty grantee row, like GetModel's first document. Each name carries the
                    // new document's index.
                    ses.Documents.Add(new SubmitOrderDocumentModel()
                    {
                        Index = model.NextDocIndex,
                        DeleteDocument = false,
                        DocMode = "Import",
                        GrantorNames = new List<SubmitOrderDocumentNameModel>()
                            {
                                new SubmitOrderDocumentNameModel()
                                    {
                                        Index = 0,
                                        DeleteName = false,
                                        NameType = 0,
                                        DocIndex = model.NextDocIndex
                                    }
                            },
                        GranteeNames = new List<SubmitOrderDocumentNameModel>()
                            {
                                new SubmitOrderDocumentNameModel()
                                    {
                                        Index = 0,
                                        DeleteName = false,
                                        NameType = 1,
                                        DocIndex = model.NextDocIndex
                                    }
                            },
                        DocumentTypeId = model.SharedProperties.DefaultDocTypeId,
                        GroupLegals = new List<SubmitOrderDocumentGroupLegalModel>(),
                        SharedProperties = model.SharedProperties
                    });
                }
                else
                    return null;
            }

            // A type change only matters when the user stays on the same document. The comparison
            // must run before CurrentDocument is reassigned below. At this point
            // ses.CurrentDocument still refers to the object from the previous request, while its
            // list slot already holds the posted one.
            var CurrentDocIndexEqNextDocIndex = model.CurrentDocument.Index == model.NextDocIndex;
            var documentTypeChange = false;
            if (CurrentDocIndexEqNextDocIndex)
            {
                documentTypeChange = model.CurrentDocument.DocumentTypeId != ses.CurrentDocument.DocumentTypeId;
            }
            ses.CurrentDocument =
                ses.Documents.FirstOrDefault(x => x.Index == model.NextDocIndex);
            ses.PaymentTypes = GetPaymentTypeSelectList();
            ses.SharedProperties.DocCount = ses.Documents.Count();
            ses.SharedProperties.NonDeletedDocumentCount = ses.NonDeletedDocumentCount;
            ses.SharedProperties.DocumentTypes = GetDocumentTypeSelectList(ses.SharedProperties.DefaultDocType, ses.SharedProperties.ShowDocTypes);
            ses.SyncSharedProperties();
            // When the type changed, UpdateDocumentTypeFieldItems drops the old field lists and
            // legal groups so that fields for the new type are built. Otherwise the values already
            // entered are kept.
            UpdateDocumentTypeFieldItems(documentTypeChange, ses.CurrentDocument);

            if (ses.CurrentDocument.SingleDocumentTypeFields?.Count > 0)
            {
                foreach (var tf in ses.CurrentDocument.SingleDocumentTypeFields)
                {
                    var dtf = GetDocumentTypeFieldByDocumentTypeIdAndFieldName(ses.CurrentDocument.DocumentTypeId.GetValueOrDefault(), tf.FieldName);
                    tf.ListItems = GetDocumentTypeFieldSelectList(dtf);
                }
            }
            if (ses.CurrentDocument.GroupLegals?.Count > 0)
            {
                foreach (var gl in ses.CurrentDocument.GroupLegals)
                {
                    foreach (var glf in gl.LegalFields)
                    {
                        var dtf = GetDocumentTypeFieldByDocumentTypeIdAndFieldName(ses.CurrentDocument.DocumentTypeId.GetValueOrDefault(), glf.FieldName);
                        glf.ListItems = GetDocumentTypeFieldSelectList(dtf);
                    }
                }
            }


            System.Web.HttpContext.Current.Session[cSubmitOrderModel] = ses;
            return PartialView("~/Views/SubmitOrder/EditorTemplates/SubmitOrderDocumentModel.cshtml",
                                   ses.CurrentDocument);
        }

        /// <summary>
        /// Resolves dropdown values from a combo list setting. A value starting with
        /// "{combolist}{table:" names a cached table: the text after the last colon, minus its
        /// final character, is the table name. Example: "{combolist}{table:agents}" has length 25
        /// and its last colon at index 17, so Substring(18, 6) gives "agents", and agent codes are
        /// listed in code order. An unknown table name gives an empty list. Any other value, or the
        /// default value when the setting is blank, goes to the lookup retriever.
        /// </summary>
        private List<string> GetComboListItems(string comboList, string defaultValue)
        {
            var items = new List<string>();
            if (!string.IsNullOrWhiteSpace(comboList) && comboList.StartsWith("{combolist}{table:", StringComparison.CurrentCultureIgnoreCase))
            {
                comboList = comboList.NullSafeTrimToLower();
                var colonIndex = comboList.LastIndexOf(':');
                if (colonIndex > 0 && colonIndex < comboList.Length)
                {
                    var tableName = comboList.Substring(colonIndex + 1, comboList.Length - colonIndex - 2);
                    if (!string.IsNullOrWhiteSpace(tableName))
                    {
                        switch (tableName)
                        {
                            case "agents":
                                items.AddRange(MvcApplication.Agents.OrderBy(x => x.Code).Select(x => x.Code));
                                break;
                            case "documenttypes":
                                items.AddRange(MvcApplication.DocumentTypes.OrderBy(x => x.Code).Select(x => x.Code));
                                break;
                            case "fees":
                                items.AddRange(MvcApplication.Fees.OrderBy(x => x.Code).Select(x => x.Code));
                                break;
                            case "jurisdictions":
                                // Jurisdictions are the one table listed by a combined code and
                                // description instead of the bare code.
                                items.AddRange(MvcApplication.Jurisdictions.OrderBy(x => x.Code).Select(x => x.CodeDescription()));
                                break;
                            case "sourcecodes":
                                items.AddRange(MvcApplication.SourceCodes.OrderBy(x => x.Code).Select(x => x.Code));
                                break;
                            case "streets":
                                items.AddRange(MvcApplication.Streets.OrderBy(x => x.Street1).Select(x => x.Street1));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            else
            {
                items = Main.Instance().LookupRetriever.GetComboItems(string.IsNullOrWhiteSpace(comboList) ? defaultValue : comboList);
            }
            return items;
        }

        /// <summary>
        /// Field names are matched case-insensitively. When no configuration row matches, the
        /// result is null, which GetDocumentTypeFieldSelectList treats as having no dropdown.
        /// </summary>
        private DocumentTypeField GetDocumentTypeFieldByDocumentTypeIdAndFieldName(long documentTypeId, string fieldName)
        {
            return MvcApplication.DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == documentTypeId && string.Equals(x.FieldName, fieldName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Builds the dropdown for a configured field. It returns null when the field has no combo
        /// list or when the list comes back empty, so the view gets no options. A leading "*" sends
        /// the rest of the setting straight to the lookup retriever; anything else goes through
        /// GetComboListItems. The field's default value is marked as the selected item.
        /// </summary>
        private SelectList GetDocumentTypeFieldSelectList(DocumentTypeField dtf)
        {
            SelectList ret = null;
            if (dtf != null && !string.IsNullOrWhiteSpace(dtf.ComboList))
            {
                List<string> items = null;
                if (dtf.ComboList.StartsWith("*"))
                {
                    items = Main.Instance().LookupRetriever.GetComboItems(dtf.ComboList.Substring(1));
                }
                else
                {
                    items = GetComboListItems(dtf.ComboList, dtf.DefaultValue);
                }
                var comboList = items.Select(x => new SelectListItem { Text = x, Value = x }).ToList();
                // When the setting after its first character is "WAC", each item keeps its code as
                // the value but shows the looked-up description as its text.
                if (dtf.ComboList.Substring(1) == "WAC")
                    comboList.ForEach(x => x.Text = Document.GetLookupListDescription(x.Value, "WAC"));
                if (comboList.Count > 0)
                    ret = new SelectList(comboList, dtf.DefaultValue);
            }
            return ret;
        }

        /// <summary>
        /// Turns the document type's field configuration into editable field models with empty
        /// values. Fields that are not available for e-recording are excluded, and so are the
        /// names, page count and link fields listed in suppressFields. With group=true it returns
        /// fields with LegalGroup &gt; 0 in configuration order; otherwise it returns fields with
        /// no or zero LegalGroup, sorted by DisplayOrder. A type id of 0 or less returns null
        /// rather than an empty list.
        /// </summary>
        private List<SubmitOrderDocumentTypeFieldModel> GetDocumentTypeFieldModelsForDocumentTypeId(long documentTypeId,
                                                                                                    bool group = false)
        {
            List<SubmitOrderDocumentTypeFieldModel> ret = null;
            if (documentTypeId > 0)
            {
                var suppressFields = new List<string>() {"DirectNames", "ReverseNames", "NameCount", "PageCount","DocLink","DocLinks"};

                var dtfs =
                    MvcApplication.DocumentTypeFields.Where(
                        x => x.DocumentTypeId == documentTypeId && x.AvailableForERecord.GetValueOrDefault() && !suppressFields.Contains(x.FieldName)).ToList();

                if (group)
                {
                    ret = dtfs.Where(x => x.LegalGroup.HasValue && x.LegalGroup.Value > 0)
                        .Select(
                            x =>
                            new SubmitOrderDocumentTypeFieldModel()
                                {
                                    Prompt = x.Prompt,
                                    FieldName = x.FieldName,
                                    Value = string.Empty,
                                    Required = x.RequiredForERecord.GetValueOrDefault(),
                                    ListItems = GetDocumentTypeFieldSelectList(x),
                                    ComboList = x.ComboList
                                }).ToList();
                }
                else
                {
                    ret = dtfs.Where(x => !x.LegalGroup.HasValue || x.LegalGroup.Value == 0)
                        .OrderBy(x => x.DisplayOrder)
                        .Select(
                            x =>
                            new SubmitOrderDocumentTypeFieldModel()
                                {
                                    Prompt = x.Prompt,
                                    FieldName = x.FieldName,
                                    Value = string.Empty,
                                    Required = x.RequiredForERecord.GetValueOrDefault(),
                                    ListItems = GetDocumentTypeFieldSelectList(x),
                                    ComboList = x.ComboList
                                }).ToList();

                }
            }

            return ret;
        }

        /// <summary>
        /// Makes sure a document has field models for its type. On a type change, every field list
        /// and legal group is dropped first. Lists are rebuilt only when they are null or empty, so
        /// values the user entered survive later calls. With no type selected (null or 0), nothing
        /// is built, and after a type change the lists stay null.
        /// </summary>
        private void UpdateDocumentTypeFieldItems(bool documentTypeChange, SubmitOrderDocumentModel docModel)
        {
            if (documentTypeChange)
            {
                docModel.SingleDocumentTypeFields = null;
                docModel.GroupLegalDocumentTypeFields = null;
                docModel.GroupLegals = null;
            }
            if (docModel.DocumentTypeId.GetValueOrDefault() > 0)
            {
                var dt = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == docModel.DocumentTypeId.GetValueOrDefault());
                // The type-specific prompt is refreshed on every call, even when the field lists
                // are kept.
                docModel.DocumentTypePrompt = dt.eRecordWebPrompt;
                if (docModel.SingleDocumentTypeFields == null || docModel.SingleDocumentTypeFields.Count() == 0)
                {
                    docModel.SingleDocumentTypeFields = GetDocumentTypeFieldModelsForDocumentTypeId(
                            docModel.DocumentTypeId.GetValueOrDefault());
                }
                if (docModel.GroupLegalDocumentTypeFields == null || docModel.GroupLegalDocumentTypeFields.Count() == 0)
                {
                    docModel.GroupLegalDocumentTypeFields = GetDocumentTypeFieldModelsForDocumentTypeId(
                            docModel.DocumentTypeId.GetValueOrDefault(), true);
                }
                PopulateDocumentTypeFieldDataTypes(docModel);
            }
        }

        /// <summary>
        /// Sets the field's DataType from the CLR type of the entity property it names, defaulting
        /// to STRING. A "DOCUMENTLEGAL." prefix, in any letter case, selects a DocumentLegal
        /// property; any other name is looked up on Document. For a nullable type, the underlying
        /// type is used. Example: Nullable&lt;DateTime&gt; gives DATETIME and Nullable&lt;Int32&gt;
        /// gives INT, while an Int64 property or an unknown field name gives STRING.
        /// </summary>
        private void PopulateDocumentTypeFieldDataType(SubmitOrderDocumentTypeFieldModel documentTypeFieldModel, System.Reflection.PropertyInfo[] docMembers, System.Reflection.PropertyInfo[] docLegalMembers)
        {
            if (documentTypeFieldModel != null)
            {
                documentTypeFieldModel.DataType = "STRING";
                System.Reflection.PropertyInfo pi = null;
                if (documentTypeFieldModel.FieldName.StartsWith("DOCUMENTLEGAL.", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Upper-casing first lets Replace remove the prefix whatever case it was
                    // written in; the property match that follows ignores case anyway.
                    var name = documentTypeFieldModel.FieldName.ToUpper().Replace("DOCUMENTLEGAL.", string.Empty);
                    pi = docLegalMembers.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.CurrentCultureIgnoreCase));
                }
                else
                {
                    pi = docMembers.FirstOrDefault(x => string.Equals(x.Name, documentTypeFieldModel.FieldName, StringComparison.CurrentCultureIgnoreCase));
                }
                if (pi != null)
                {
                    // Type.Name gives the CLR name, such as Boolean or Int32, so it is upper-cased
                    // to match the switch labels.
                    var dataTypeString = pi.PropertyType.Name.ToUpper();
                    if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        dataTypeString = pi.PropertyType.GetGenericArguments()[0].Name.ToUpper();
                    }
                    switch (dataTypeString)
                    {
                        case "BOOL":
                        case "BOOLEAN":
                            documentTypeFieldModel.DataType = "BOOL";
                            break;
                        case "DATE":
                        case "DATETIME":
                            documentTypeFieldModel.DataType = "DATETIME";
                            break;
                        case "DECIMAL":
                            documentTypeFieldModel.DataType = "DECIMAL";
                            break;
                        case "INT":
                        case "INT32":
                            documentTypeFieldModel.DataType = "INT";
                            break;
                        default:
                            documentTypeFieldModel.DataType = "STRING";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Assigns data types only to fields whose DataType is still empty, so a type is worked out
        /// once for each field model and then kept. The two property arrays are fetched once and
        /// shared by every field.
        /// </summary>
        private void PopulateDocumentTypeFieldDataTypes(SubmitOrderDocumentModel documentModel)
        {
            if (documentModel != null)
            {
                var docMembers = typeof(Document).GetProperties();
                var docLegalMembers = typeof(DocumentLegal).GetProperties();
                if (documentModel.SingleDocumentTypeFields != null)
                {
                    foreach (var documentTypeFieldModel in documentModel.SingleDocumentTypeFields.Where(x => string.IsNullOrEmpty(x.DataType)).ToList())
                    {
                        PopulateDocumentTypeFieldDataType(documentTypeFieldModel, docMembers, docLegalMembers);
                    }
                }
                if (documentModel.GroupLegalDocumentTypeFields != null)
                {
                    foreach (var documentTypeFieldModel in documentModel.GroupLegalDocumentTypeFields.Where(x => string.IsNullOrEmpty(x.DataType)).ToList())
                    {
                        PopulateDocumentTypeFieldDataType(documentTypeFieldModel, docMembers, docLegalMembers);
                    }
                }
            }
        }

        private static string CombineUploadPath(string basePath, string filename)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                baseFull += System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, filename));
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new HttpException(404, "File not found.");
            return fullPath;
        }

        /// <summary>
        /// Returns a PDF preview of an uploaded file. For a .tif, only the first page is extracted
        /// and converted, using the print height and plot scaling settings. A .pdf is returned as
        /// stored. The name is resolved under the upload directory before anything is read.
        /// </summary>
        public FileResult GetImportPreview(string filename)
        {
            string filepath = CombineUploadPath(GetScanUploadPath(), filename);
            Byte[] data = null;
            if (filename.ToLower().EndsWith(".tif"))
            {
                data = ConvertTifToPDF.ConvertUsingABCPDF(BitMiracleWrap.SinglePageFromMultiPage(System.IO.File.ReadAllBytes(filepath), 0).ToArray(), "", Main.Instance().GetSettingValue.GetAllowPrintingWithRecordHeight, Main.Instance().GetSettingValue.GetAllowPrintingPlotScaling);
            }
            else if (filename.ToLower().EndsWith(".pdf"))
            {
                data = System.IO.File.ReadAllBytes(filepath);
            }
            return File(data, "application/pdf");
        }

        /// <summary>
        /// Upload endpoint. It returns the generated stored file name, or an empty string when no
        /// file or an empty file was posted. A document's Filename must hold this returned name for
        /// validation and order building to find the file under the upload directory.
        /// </summary>
        public string UploadImportImage(System.Web.HttpPostedFileBase file)
        {
            return this.UploadImportImageAsIs(file);
        }

        /// <summary>
        /// The file is saved under a new GUID name, so the name the user supplied plays no part in
        /// the stored path. The extension comes only from the declared content type:
        /// application/pdf gives .pdf, image/tiff gives .tif, and any other type is saved with no
        /// extension.
        /// </summary>
        private string UploadImportImageAsIs(System.Web.HttpPostedFileBase file)
        {

            string retFilename = string.Empty;
            if (file != null && file.ContentLength > 0)
            {
                string ext = string.Empty;
                var fileBytes = new Byte[file.ContentLength];

                file.InputStream.Read(fileBytes, 0, file.ContentLength);
                if (string.Compare(file.ContentType, "application/pdf", true) == 0)
                {
                    ext = ".pdf";
                }
                else if (string.Compare(file.ContentType, "image/tiff", true) == 0)
                {
                    ext = ".tif";
                }

                retFilename = string.Format("{0}{1}",Guid.NewGuid().ToString(),ext);

                var savepath = System.IO.Path.Combine(GetScanUploadPath(), retFilename);

                System.IO.File.WriteAllBytes(savepath, fileBytes);
            }
            return retFilename;
        }

        /// <summary>
        /// Turns a validated session model into an order. Whether payment is needed is decided from
        /// the agent status; when it is, the new order carries a pre-payment suspense. The receipt
        /// call creates and saves the order, and a receipt error returns the form with the message.
        /// An order that requires payment and has fees goes to the payment action. Otherwise any
        /// suspense is removed and the completion view shows the configured receipt message.
        /// </summary>
        private ActionResult ProcessSubmitOrder(SubmitOrderModel model)
        {
            MvcApplication.LogVerbose("ProcessSubmitOrder: Start");
            var requirePayment = SubmitOrderPaymentController.RequirePayment(CheckForValidActiveAgent());

            MvcApplication.LogVerbose("ProcessSubmitOrder: requirePayment=" + requirePayment.ToString());
            if (!requirePayment)
            {
                MvcApplication.LogVerbose("ProcessSubmitOrder: CheckForValidActiveAgent=" + CheckForValidActiveAgent().ToString());
                MvcApplication.LogVerbose("ProcessSubmitOrder: WebERecordRequirePayment="+Main.Instance().GetSettingValue.WebERecordRequirePayment().ToString());
            }

            IOrderService orderService = Main.Instance().OrderService;
            var eRecording = SubmitOrderController.GetERecordOrderFromModel(model, CheckForValidActiveAgent());

            Order order = null;
            // If the model already carries an order id set by an earlier pass through this method,
            // that order is purged and the id reset to 0. The submission is then created again as
            // a new order with a new receipt.
            if (eRecording != null && eRecording.OrderId > 0)
            {
                Main.Instance().OrderService.PerformPurgeForOrderById(eRecording.OrderId);
                model.OrderId = 0;
                eRecording.OrderId = 0;
                Session["SubmitOrder_Model"] = model;
            }

            if (eRecording != null && eRecording.OrderId > 0)
            {
                MvcApplication.LogVerbose("ProcessSubmitOrder: GetOrder=" + eRecording.OrderId.ToString());
                order = Main.Instance().OrderService.GetOrder(eRecording.OrderId, false);
            }
            else
            {
                if (eRecording == null)
                    MvcApplication.LogVerbose("ProcessSubmitOrder: eRecording is null");
                else
                    MvcApplication.LogVerbose("ProcessSubmitOrder: eRecording.OrderId=" + eRecording.OrderId.ToString());
                IERecordService eRecordService = Main.Instance().ERecordService;
                // Requiring payment marks the new order with a pre-payment suspense, which is
                // removed further down when the order turns out to owe no fees.
                eRecording.AddPrePaymentSuspense = requirePayment;
                MvcApplication.LogVerbose("ProcessSubmitOrder: AddAndSaveOrderReceipt");
                ReceiptPostParams rpp = Main.Instance().ERecordService.AddAndSaveOrderReceipt(eRecording, true);
                MvcApplication.LogVerbose("ProcessSubmitOrder: rpp.Order.Id="+rpp.Order.Id.ToString());
                // For a new submission model.OrderId is still 0 here, so any exception message
                // passed back by the receipt call stops the flow with a model error.
                if (model.OrderId == 0 && !rpp.PassedExceptionMessage.IsEmpty())
                {
                    ModelState.AddModelError("", rpp.PassedExceptionMessage);

                    ViewBag.ViewMessage = "Error Submitting Order!";
                    MvcApplication.LogVerbose("ProcessSubmitOrder: return View");
                    return View(model);
                }

                order = rpp.Order;
                model.OrderId = rpp.Order.Id;
                Session["SubmitOrder_Model"] = model;
                // The subscription is stored against the new order id, so it is only created once
                // the receipt has succeeded.
                if (model.SubscribeToEmails)
                {
                    Main<OrderEmailSubscription>.Add(
                        new OrderEmailSubscription()
                            {
                                OrderId = model.OrderId,
                                EmailAddress = model.SubscribeEmail
                            });
                }
            }
            if (order == null)
            {
                ViewBag.ViewMessage = "Error Submitting Order!";
                MvcApplication.LogVerbose("ProcessSubmitOrder: return View");
                return View(model);
            }
            else if (requirePayment && order.TotalFees() > 0)
            {
                // Both values go into session before the redirect because the payment action runs
                // in a separate request.
                Session["SubmitOrder_Model"] = model;
                Session["SubmitOrder_TotalFees"] = order.TotalFees();
                MvcApplication.LogVerbose("ProcessSubmitOrder: RedirectToAction PaymentIndex");
                return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
            }
            else
            {
                // Payment was required but the order owes nothing, because TotalFees is 0. The
                // suspense added when the order was created is deleted and the order is saved
                // again.
                if (requirePayment)
                {
                    MvcApplication.LogVerbose("ProcessSubmitOrder: requirePayment DeletePrePaymentSuspense");
                    order.DeletePrePaymentSuspense();
                    MvcApplication.LogVerbose("ProcessSubmitOrder: requirePayment SaveOrder");
                    Main.Instance().OrderService.SaveOrder(order);
            MvcApplication.LogVerbose("ProcessSubmitOrder: requirePayment SaveOrder:complete");
                }
                if (order == null || order.Id == 0)
                {
                    ViewBag.ViewMessage = "Error Submitting Order!";
                    MvcApplication.LogVerbose("ProcessSubmitOrder: Error Submitting Order");
                    return View(model);
                }
                else
                {
                    // The configured message has its "[orderid]" token replaced with the order id;
                    // for example, order 1042 turns "Order [orderid] received" into "Order 1042
                    // received".
                    ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebERecordRequirePaymentReceiptMsg().Replace("[orderid]",order.Id.ToString());
                    string viewName = "~/Views/SubmitOrder/Complete.cshtml";
MvcApplication.LogVerbose("ProcessSubmitOrder: Return View: SubmitComplete");
                    return View(viewName);
                }
            }
        }

        /// <summary>
        /// Maps the submission model onto an e-record order for the receipt service. Only
        /// non-deleted documents, legal groups and names are copied. Each name object is shared
        /// between its document's direct or reverse names and the order-level grantors or grantees.
        /// Images become one TIFF per page, and the pages are counted into PageCount. When
        /// Documents is null, the record holds only its order id and its lists stay null.
        /// </summary>
        public static IERecordOrder GetERecordOrderFromModel(SubmitOrderModel model,bool CheckForValidActiveAgent)
        {
            var eRecord = new StandardERecord();
            eRecord.OrderId = model.OrderId;

            if (model.Documents != null)
            {
                eRecord.Grantors = new List<IERecordName>();
                eRecord.Grantees = new List<IERecordName>();
                eRecord.Documents = new List<IERecordDocument>();
                eRecord.ReturnParties = new List<IERecordName>();
                eRecord.PreparedParties = new List<IERecordName>();
                eRecord.Payments = new List<IERecordPayment>();

                long agentId = 0;
                // The agent id comes from session. A missing, zero or unknown agent leaves
                // AgentCode empty.
                long.TryParse(Convert.ToString(System.Web.HttpContext.Current.Session["agentId"]), out agentId);

                string agentCode = string.Empty;
                if (agentId > 0)
                {
                    var selectedAgent = MvcApplication.Agents.Where(x => x.Id == agentId).FirstOrDefault();
                    if (selectedAgent != null && !string.IsNullOrEmpty(selectedAgent.Code))
                    {
                        agentCode = selectedAgent.Code;
                    }

                }
                eRecord.AgentCode = agentCode;
                eRecord.AgentId = agentId;
                foreach (var doc in model.Documents.Where(x => !x.DeleteDocument.HasValue || !x.DeleteDocument.Value))
                {
                    var currDoc = new ERecordDocument();
                    currDoc.Images = new List<IERecordImagePage>();
                    currDoc.Legals = new List<IERecordLegal>();
                    currDoc.DocLinks = new List<IERecordDocLink>();
                    currDoc.PageCount = 0;
                    currDoc.DirectNames = new List<IERecordName>();
                    currDoc.ReverseNames = new List<IERecordName>();

                    // The document type must exist in the cache, and the e-record carries its code
                    // rather than its id.
                    var docType = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == doc.DocumentTypeId);
                    currDoc.DocType = docType.Code;
                    if (doc.SingleDocumentTypeFields?.Count > 0)
                    {
                        currDoc.DictDocTypeFieldValues = new Dictionary<string, string>();
                        foreach (var dtf in doc.SingleDocumentTypeFields)
                        {
                            var value = dtf.Value;
                            // A checkbox posts "on" when checked and nothing when unchecked. So
                            // "ON" in any case becomes "true", and anything else, including null,
                            // becomes "false".
                            if (dtf.DataType == "BOOL")
                            {
                                if (dtf.Value == null)
                                {
                                    value = "false";
                                }
                                else if (string.Equals(dtf.Value, "ON", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    value = "true";
                                }
                                else
                                    value = "false";
                            }
                            // Dictionary.Add throws on a duplicate key, so field names must be
                            // unique within a document's field list.
                            currDoc.DictDocTypeFieldValues.Add(dtf.FieldName, value);
                        }
                    }
                    if (doc.GroupLegals?.Count > 0)
                    {
                        currDoc.DictDocTypeGroupFieldValues = new List<Dictionary<string, string>>();
                        // Each non-deleted legal group becomes its own dictionary in the list, and
                        // the groups keep their order.
                        foreach (var groups in doc.GroupLegals.Where(x => !x.DeleteGroup.GetValueOrDefault()))
                        {
                            var group = new Dictionary<string, string>();
                            foreach (var field in groups.LegalFields)
                            {
                                var value = field.Value;
                                if (field.DataType == "BOOL")
                                {
                                    if (field.Value == null)
                                    {
                                        value = "false";
                                    }
                                    else if (string.Equals(field.Value, "ON", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        value = "true";
                                    }
                                    else
                                        value = "false";
                                }
                                group.Add(field.FieldName, value);
                            }
                            currDoc.DictDocTypeGroupFieldValues.Add(group);
                        }
                    }
                    if (doc.GrantorNames != null)
                    {
                        foreach (var name in doc.GrantorNames.Where(x => !x.DeleteName.HasValue || (x.DeleteName.HasValue && !x.DeleteName.Value)).ToList())
                        {
                            var newName = new ERecordName();
                            // Builds "Last, First Middle" and leaves out the comma part when there
                            // is no first name. Example: SMITH, JOHN, A gives "SMITH, JOHN A",
                            // while SMITH with no first name gives "SMITH" even if a middle name
                            // was entered. The length check in ValidateGrantorNames adds 3 for
                            // these separators.
                            newName.FullName = name.LastName + (!string.IsNullOrEmpty(name.FirstName) ? ", " + name.FirstName + (!string.IsNullOrEmpty(name.MiddleName) ? " " + name.MiddleName : string.Empty) : string.Empty);
                            currDoc.DirectNames.Add(newName);
                            eRecord.Grantors.Add(newName);
                        }
                    }
                    if (doc.GranteeNames != null)
                    {
                        foreach (var name in doc.GranteeNames.Where(x => !x.DeleteName.HasValue || (x.DeleteName.HasValue && !x.DeleteName.Value)).ToList())
                        {
                            var newName = new ERecordName();
                            newName.FullName = name.LastName + (!string.IsNullOrEmpty(name.FirstName) ? ", " + name.FirstName + (!string.IsNullOrEmpty(name.MiddleName) ? " " + name.MiddleName : string.Empty) : string.Empty);
                            currDoc.ReverseNames.Add(newName);
                            eRecord.Grantees.Add(newName);
                        }
                    }
                    List<Byte[]> tiffPages = null;
                    Byte[] imageData = null;
                    Byte[] pdfData = null;
                    // An imported file takes precedence; the scanned file is used only when no
                    // import name is set and an upload path exists. A .pdf is rendered into
                    // separate TIFF pages, and a .tif is read here and split below. The endings
                    // are matched case-sensitively, against the lower-case extensions
                    // UploadImportImageAsIs writes, and any other ending gives no pages.
                    if (!string.IsNullOrEmpty(doc.Filename))
                    {
                        if (doc.Filename.EndsWith(".pdf"))
                        {
                            pdfData = System.IO.File.ReadAllBytes(CombineUploadPath(model.SharedProperties.ScanUploadPath, doc.Filename));
                            // Split PDF into blobs that are tiffs
                            tiffPages = ConvertTifToPDF.PDFToSeperateTiffPages(pdfData, 0).ToList();
                        }
                        else if (doc.Filename.EndsWith(".tif"))
                        {
                            imageData = System.IO.File.ReadAllBytes(CombineUploadPath(model.SharedProperties.ScanUploadPath, doc.Filename));
                        }
                    }
                    else if (!string.IsNullOrEmpty(model.SharedProperties.ScanUploadPath) && !string.IsNullOrEmpty(doc.ScanFilename))
                    {
                        imageData = System.IO.File.ReadAllBytes(CombineUploadPath(model.SharedProperties.ScanUploadPath, doc.ScanFilename));
                    }


                    // Multi-page TIFF data from either source is split into single-page images.
                    if (imageData != null)
                        tiffPages = BitMiracleWrap.SinglePageFromMultiPage(imageData, 0);

                    if (tiffPages?.Count>0)
                    {
                        foreach (var page in tiffPages)
                        {
                            var eRecDocImagePage = new ERecordImagePage();
                            eRecDocImagePage.Image = page;
                            eRecDocImagePage.ImageType = DocumentImageType.Regular;
                            currDoc.PageCount = currDoc.PageCount + 1;

                            currDoc.Images.Add(eRecDocImagePage);
                        }
                    }


                    eRecord.Documents.Add(currDoc);
                }

                // Decided with the same agent flag that ProcessSubmitOrder passes in, so the WEB
                // payment entry agrees with the suspense set there.
                bool requirePayment = SubmitOrderPaymentController.RequirePayment(CheckForValidActiveAgent);
                if (requirePayment)
                {
                    eRecord.Payments.Add(new ERecordPayment() {PaymentType = "WEB"});
                }

                return eRecord;
            }

            return eRecord;
        }

        # endregion
        /// <summary>
        /// A string counts as valid only if MailAddress parses it and its bare Address equals the
        /// whole input. A display-name form such as Name &lt;address&gt; parses, but its Address is
        /// only the part inside the brackets, so it is rejected. Any parse exception also gives
        /// false.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        #region Validation

        /// <summary>
        /// All five checks are evaluated before the results are combined. Every kind of problem
        /// therefore lands in ModelState in one pass, instead of stopping at the first check that
        /// fails.
        /// </summary>
        private bool ValidateViewInput(SubmitOrderModel model)
        {
            bool files = ValidateFile(model);
            bool docType = ValidateDocTypeSelected(model);
            bool docFields = ValidateDocumentTypeFields(model);
            bool names = ValidateDocumentNames(model);
            bool email = ValidateEmailSubscription(model);

            return files && docType && docFields && names && email;
        }

        /// <summary>
        /// An address is only required when the user asked for status emails.
        /// </summary>
        private bool ValidateEmailSubscription(SubmitOrderModel model)
        {
            bool ret = true;
            if (model.SubscribeToEmails && (string.IsNullOrEmpty(model.SubscribeEmail) || !IsValidEmail(model.SubscribeEmail)))
            {
                ModelState.AddModelError("", "Please enter a valid email address to get status updates for this order.");
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Validates type fields, legal groups and names for each non-deleted document, stopping
        /// after the first document that leaves ModelState invalid. IsValid covers every error
        /// added so far, including those from ValidateFile and ValidateDocTypeSelected, which
        /// ValidateViewInput runs earlier. An error from those checks therefore ends the loop after
        /// the first document.
        /// </summary>
        private bool ValidateDocumentTypeFields(SubmitOrderModel model)
        {
            // BOOL fields are exempt from the required-value check, since an unchecked box posts
            // no value.
            var suppressValidationTypes = new List<string>() { "BOOL" };
            var validation = new SubmitOrderValidation(ModelState);
            if (model.Documents != null && model.Documents.Count > 0)
            {
                foreach (var d in model.Documents.Where(x => !x.DeleteDocument.HasValue  || (x.DeleteDocument.HasValue && !x.DeleteDocument.Value)))
                {
                    if (!ValidateDocument(suppressValidationTypes, d, validation))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads column information for the two entity tables into a static cache on the first
        /// call. Because the cache is static, later calls from any request reuse it.
        /// </summary>
        public void InitDocumentFields()
        {
            if (IndexField.ColumnInfo == null)
                IndexField.ColumnInfo =Main.Instance().OrderService.GetColumnInfo("'Document','DocumentLegal'");
        }

        /// <summary>
        /// Every validator below adds its errors to ModelState instead of returning a result.
        /// IsValid afterwards reflects this document and anything that was added before it.
        /// </summary>
        private bool ValidateDocument(List<string> suppressValidationTypes, SubmitOrderDocumentModel d, SubmitOrderValidation validation)
        {
            InitDocumentFields();
            ValidateSingleDocumentTypeField(suppressValidationTypes, d, validation);
            ValidateGroupLegals(suppressValidationTypes, d);
            // Grantor and grantee checks run here whatever the IncludeNames setting is; only
            // ValidateDocumentNames looks at that setting.
            ValidateGrantorNames(suppressValidationTypes, d);
            ValidateGranteeNames(suppressValidationTypes, d);
            return ModelState.IsValid;
        }

        /// <summary>
        /// Checks every field of every legal group against its configuration row for the document's
        /// type, matching field names exactly. Fields without a row are skipped by each check.
        /// </summary>
        private void ValidateGroupLegals(List<string> suppressValidationTypes, SubmitOrderDocumentModel d)
        {
            if (d.GroupLegals == null || d.GroupLegals.Count == 0)
                return;

            foreach (var groupLegal in d.GroupLegals)
            {
                if (groupLegal.LegalFields?.Count <= 0)
                    continue;


                foreach (var glf in groupLegal.LegalFields)
                {
                    var dtf =
                        MvcApplication.DocumentTypeFields.FirstOrDefault(
                            x => x.DocumentTypeId == d.DocumentTypeId.GetValueOrDefault() && x.FieldName == glf.FieldName);
                    if (dtf != null && dtf.RequiredForERecord.GetValueOrDefault())
                    {
                        // A required field that is not BOOL and has a null or empty value adds an
                        // error. The group number shown is the group's Index plus one.
                        if (!suppressValidationTypes.Contains(glf.DataType) && string.IsNullOrEmpty(glf.Value))
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} is missing a value for legal group #{1} {2}.",
                                                         d.Index + 1, groupLegal.Index + 1, dtf.Prompt));
                    }
                    if (dtf != null)
                    {
                        // The limit is the smaller of FieldSize and a positive MaxLength. Example:
                        // FieldSize 50 with MaxLength 30 gives 30, MaxLength 0 or 60 keeps 50, and
                        // a result of 0 turns the length check off. The trimmed value is what gets
                        // measured.
                        int fieldSize = dtf.FieldSize;
                        if (dtf.MaxLength.GetValueOrDefault() > 0 && dtf.MaxLength.GetValueOrDefault() < fieldSize)
                            fieldSize = dtf.MaxLength.GetValueOrDefault();
                        if (fieldSize > 0 && glf.Value.NullSafeTrim().Length > fieldSize)
                        {
                            ModelState.AddModelError("", string.Format(
                                                             "Document {0} has a value for legal group #{1} {2} that is {3} characters long which is greater than the maximum allowed size of {4}.",
                                                             d.Index + 1, groupLegal.Index + 1, dtf.Prompt, glf.Value.NullSafeTrim().Length,
                                                             fieldSize));
                        }
                    }

                    // A match of the ValidCharacters pattern counts as forbidden content. The
                    // value is then replaced by its trimmed, upper-cased form with every match
                    // removed, and an error asks the user to submit again; a value with no match
                    // is left untouched. Example: with pattern [^A-Z0-9 ], " lot 5# " becomes "LOT
                    // 5".
                    if (dtf != null && !dtf.ValidCharacters.IsEmpty())
                    {
                        var match = Regex.Match(glf.Value.NullSafeTrimToUpper(), dtf.ValidCharacters);
                        if (match.Success)
                        {
                            var newValue = Regex.Replace(glf.Value.NullSafeTrimToUpper(), dtf.ValidCharacters,
                                                         string.Empty);
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} has a value for legal group #{1} {2} that contained invalid characters that were removed - please review and submit again.",
                                                         d.Index + 1, groupLegal.Index + 1, dtf.Prompt));
                            glf.Value = newValue;
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Checks each grantor name against the DirectNames configuration row for the document's
        /// type. When no such row exists, no grantor check is done.
        /// </summary>
        private void ValidateGrantorNames(List<string> suppressValidationTypes, SubmitOrderDocumentModel d)
        {
            if (d.GrantorNames == null || d.GrantorNames.Count == 0)
                return;
            var docTypeField = MvcApplication.DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == d.DocumentTypeId.GetValueOrDefault() && x.FieldName == "DirectNames");
            if (docTypeField != null)
            {
                int fieldSize = docTypeField.FieldSize;
                if (docTypeField.MaxLength.GetValueOrDefault() > 0 &&
                    docTypeField.MaxLength.GetValueOrDefault() < fieldSize)
                    fieldSize = docTypeField.MaxLength.GetValueOrDefault();

                foreach (var name in d.GrantorNames)
                {
                    // The combined length adds 3 for the ", " and " " that
                    // GetERecordOrderFromModel puts between the parts. Example: SMITH, JOHN, A
                    // gives 5 + 4 + 1 + 3 = 13, the length of "SMITH, JOHN A", and with a
                    // fieldSize of 12 this adds an error.
                    if (fieldSize > 0 && (name.LastName.NullSafeTrim().Length + name.FirstName.NullSafeTrim().Length + name.MiddleName.NullSafeTrim().Length + 3) > fieldSize)
                    {
                        ModelState.AddModelError("", string.Format(
                                                        "Document {0} has a value for {1} #{2} that is {3} characters long which is greater than the maximum allowed size of {4}.",
                                                        d.Index + 1, docTypeField.Prompt, name.Index + 1, name.LastName.NullSafeTrim().Length + name.FirstName.NullSafeTrim().Length + name.MiddleName.NullSafeTrim().Length + 3,
                                                        fieldSize));
                    }

                    // Last, first and middle names are each cleaned separately with the same
                    // pattern, each with its own error. The cleaned, upper-cased value replaces
                    // the part in place.
                    if (!docTypeField.ValidCharacters.IsEmpty())
                    {
                        var match = Regex.Match(name.LastName.NullSafeTrimToUpper(), docTypeField.ValidCharacters);
                        if (match.Success)
                        {
                            var newValue = Regex.Replace(name.LastName.NullSafeTrimToUpper(), docTypeField.ValidCharacters,
                                                         string.Empty);
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} has a value for {1} #{2} Last Name that contained invalid characters that were removed - please review and submit again.",
                                                         d.Index + 1, docTypeField.Prompt, name.Index + 1));
                            name.LastName = newValue;
                        }
                    }
                    if (!docTypeField.ValidCharacters.IsEmpty())
                    {
                        var match = Regex.Match(name.FirstName.NullSafeTrimToUpper(), docTypeField.ValidCharacters);
                        if (match.Success)
                        {
                            var newValue = Regex.Replace(name.FirstName.NullSafeTrimToUpper(), docTypeField.ValidCharacters,
                                                         string.Empty);
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} has a value for {1} #{2} First Name that contained invalid characters that were removed - please review and submit again.",
                                                         d.Index + 1, docTypeField.Prompt, name.Index + 1));
                            name.FirstName = newValue;
                        }
                    }
                    if (!docTypeField.ValidCharacters.IsEmpty())
                    {
                        var match = Regex.Match(name.MiddleName.NullSafeTrimToUpper(), docTypeField.ValidCharacters);
                        if (match.Success)
                        {
                            var newValue = Regex.Replace(name.MiddleName.NullSafeTrimToUpper(), docTypeField.ValidCharacters,
                                                         string.Empty);
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} has a value for {1} #{2} Middle Name that contained invalid characters that were removed - please review and submit again.",
                                                         d.Index + 1, docTypeField.Prompt, name.Index + 1));
                            name.MiddleName = newValue;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Applies the grantor rules to grantee names: the combined length plus 3 is checked
        /// against the field size, and each name part gets the character cleanup.
        /// </summary>
        private void ValidateGranteeNames(List<string> suppressValidationTypes, SubmitOrderDocumentModel d)
        {
            if (d.GranteeNames == null || d.GranteeNames.Count == 0)
                return;
            var docTypeField = MvcApplication.DocumentTypeFields.FirstOrDefault(x => x.DocumentTypeId == d.DocumentTypeId.GetValueOrDefault() && x.FieldName == "DirectNames");
            if (docTypeField != null)
            {
                int fieldSize = docTypeField.FieldSize;
                if (docTypeField.MaxLength.GetValueOrDefault() > 0 &&
                    docTypeField.MaxLength.GetValueOrDefault() < fieldSize)
                    fieldSize = docTypeField.MaxLength.GetValueOrDefault();
                foreach (var name in d.GranteeNames)
                {
                    if (fieldSize > 0 && (name.LastName.NullSafeTrim().Length + name.FirstName.NullSafeTrim().Length + name.MiddleName.NullSafeTrim().Length + 3) > fieldSize)
                    {
                        ModelState.AddModelError("", string.Format(
                                                            "Document {0} has a value for {1} #{2} that is {3} characters long which is greater than the maximum allowed size of {4}.",
                                                            d.Index + 1, docTypeField.Prompt, name.Index + 1, name.LastName.NullSafeTrim().Length + name.FirstName.NullSafeTrim().Length + name.MiddleName.NullSafeTrim().Length + 3,
                                                            fieldSize));
                    }

                    if (!docTypeField.ValidCharacters.IsEmpty())
                    {
                        var match = Regex.Match(name.LastName.NullSafeTrimToUpper(), docTypeField.ValidCharacters);
                        if (match.Success)
                        {
                            var newValue = Regex.Replace(name.LastName.NullSafeTrimToUpper(), docTypeField.ValidCharacters,
                                                         string.Empty);
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} has a value for {1} #{2} Last Name that contained invalid characters that were removed - please review and submit again.",
                                                         d.Index + 1, docTypeField.Prompt, name.Index + 1));
                            name.LastName = newValue;
                        }
                    }
                    if (!docTypeField.ValidCharacters.IsEmpty())
                    {
                        var match = Regex.Match(name.FirstName.NullSafeTrimToUpper(), docTypeField.ValidCharacters);
                        if (match.Success)
                        {
                            var newValue = Regex.Replace(name.FirstName.NullSafeTrimToUpper(), docTypeField.ValidCharacters,
                                                         string.Empty);
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} has a value for {1} #{2} First Name that contained invalid characters that were removed - please review and submit again.",
                                                         d.Index + 1, docTypeField.Prompt, name.Index + 1));
                            name.FirstName = newValue;
                        }
                    }
                    if (!docTypeField.ValidCharacters.IsEmpty())
                    {
                        var match = Regex.Match(name.MiddleName.NullSafeTrimToUpper(), docTypeField.ValidCharacters);
                        if (match.Success)
                        {
                            var newValue = Regex.Replace(name.MiddleName.NullSafeTrimToUpper(), docTypeField.ValidCharacters,
                                                         string.Empty);
                            ModelState.AddModelError("",
                                                     string.Format(
                                                         "Document {0} has a value for {1} #{2} Middle Name that contained invalid characters that were removed - please review and submit again.",
                                                         d.Index + 1, docTypeField.Prompt, name.Index + 1));
                            name.MiddleName = newValue;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// For each field that has a configuration row, runs the built-in string checks and then
        /// any custom rule that SubmitOrderValidation registers under the upper-cased field name.
        /// Fields with no row for the document's type are skipped completely. The custom rule runs
        /// whatever the field's data type is.
        /// </summary>
        private void ValidateSingleDocumentTypeField(List<string> suppressValidationTypes, SubmitOrderDocumentModel d, SubmitOrderValidation validation)
        {
            if(d.SingleDocumentTypeFields==null || d.SingleDocumentTypeFields?.Count==0)
                return;

            foreach (var sdtf in d.SingleDocumentTypeFields)
            {
                var dtf =
                    MvcApplication.DocumentTypeFields.FirstOrDefault(
                        x => x.DocumentTypeId == d.DocumentTypeId.GetValueOrDefault() && x.FieldName == sdtf.FieldName);
                if (dtf == null)
                    continue;

                DocumentFieldValidation(suppressValidationTypes, d, sdtf, dtf);

                if(validation.ValidationRules.ContainsKey(sdtf.FieldName.ToUpper()))
                    validation.ValidationRules[sdtf.FieldName.ToUpper()](d,sdtf);
            }
        }

        private void DocumentFieldValidation(List<string> suppressValidationTypes, SubmitOrderDocumentModel d, SubmitOrderDocumentTypeFieldModel sdtf, DocumentTypeField dtf)
        {
            // Only fields whose DataType is STRING, in any letter case, get the required, length
            // and character checks.
            if (sdtf.DataType.NullSafeTrimToLower() != "string") return;
            if (dtf.RequiredForERecord.GetValueOrDefault())
            {
                if (!suppressValidationTypes.Contains(sdtf.DataType) && string.IsNullOrEmpty(sdtf.Value))
                    ModelState.AddModelError("",
                                             string.Format("Document {0} is missing a value for {1}.", d.Index + 1,
                                                           dtf.Prompt));
            }
            // The same limit rule as for legal groups applies: the smaller of FieldSize and a
            // positive MaxLength, where 0 means no limit.
            int fieldSize = dtf.FieldSize;
            if (dtf.MaxLength.GetValueOrDefault() > 0 && dtf.MaxLength.GetValueOrDefault() < fieldSize)
                fieldSize = dtf.MaxLength.GetValueOrDefault();
            if (fieldSize > 0 && sdtf.Value.NullSafeTrim().Length > fieldSize)
            {
                ModelState.AddModelError("", string.Format(
                                                "Document {0} has a value for {1} that is {2} characters long which is greater than the maximum allowed size of {3}.",
                                                d.Index + 1, dtf.Prompt, sdtf.Value.NullSafeTrim().Length, fieldSize));
            }

            // Cleanup replaces the value with its trimmed, upper-cased form minus every pattern
            // match, as ValidateGroupLegals does.
            if (!dtf.ValidCharacters.IsEmpty())
            {
                var match = Regex.Match(sdtf.Value.NullSafeTrimToUpper(), dtf.ValidCharacters);
                if (match.Success)
                {
                    var newValue = Regex.Replace(sdtf.Value.NullSafeTrimToUpper(), dtf.ValidCharacters, string.Empty);
                    ModelState.AddModelError("",
                                             string.Format(
                                             "Document {0} has a value for {1} that contained invalid characters that were removed - please review and submit again.", d.Index + 1, dtf.Prompt));
                    sdtf.Value = newValue;
                }
            }
        }

        /// <summary>
        /// Every non-deleted document needs a type id above 0, and a null or empty document list is
        /// itself an error. Every document missing a type is reported, not only the first.
        /// </summary>
        private bool ValidateDocTypeSelected(SubmitOrderModel model)
        {
            bool retVal = true;

            if (model.Documents != null && model.Documents.Count() > 0)
            {
                foreach (
                    var doc in model.Documents.Where(x => !x.DeleteDocument.HasValue || (x.DeleteDocument.HasValue && !x.DeleteDocument.Value)))
                {
                    if (doc.DocumentTypeId.GetValueOrDefault() <= 0)
                    {
                        ModelState.AddModelError("", string.Format("Document {0} is missing a document type selection.", doc.Index + 1));
                        retVal = false;
                    }
                }
            }
            else
            {
                ModelState.AddModelError("", "No documents included in the order!");
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Checks each non-deleted document's image according to its DocMode, compared without
        /// regard to case: import mode needs an uploaded Filename and scan mode a ScanFilename. Any
        /// other mode is not checked. For a file that is present, all five image checks run and
        /// each adds its own error. A null document list passes here because
        /// ValidateDocTypeSelected reports it.
        /// </summary>
        private bool ValidateFile(SubmitOrderModel model)
        {
            bool retVal = true;

            if (model.Documents != null && model.Documents.Count() > 0)
            {
                foreach (var doc in model.Documents.Where(x => !x.DeleteDocument.HasValue || (x.DeleteDocument.HasValue && !x.DeleteDocument.Value)))
                {
                    if (string.Compare(doc.DocMode, "import", true) == 0)
                    {
                        if (string.IsNullOrEmpty(doc.Filename))
                        {
                            ModelState.AddModelError("", string.Format("Document {0} is missing an uploaded image.", doc.Index + 1));
                            retVal = false;
                        }
                        else
                        {
                            // The stored name is resolved under the upload directory. A name that
                            // leads outside it throws from CombineUploadPath instead of adding a
                            // model error.
                            var filePath = CombineUploadPath(model.SharedProperties.ScanUploadPath, doc.Filename);
                            var pageCnt = CheckImagePageCount(filePath, doc.PageCount, doc.Index);
                            var dpi = CheckImageDPI(filePath, doc.Index);
                            var fsize = CheckFileSize(filePath, doc.Index);
                            var imgformat = CheckImageFormatGood(filePath, doc.Index);
                            var imgsize = CheckImageSizeGood(filePath, doc.Index);
                            retVal = retVal && pageCnt && dpi && fsize && imgformat && imgsize && true;
                        }
                    }
                    else if (string.Compare(doc.DocMode, "scan", true) == 0)
                    {
                        if (string.IsNullOrEmpty(doc.ScanFilename))
                        {
                            ModelState.AddModelError("", string.Format("Document {0} is missing a scanned image.", doc.Index + 1));
                            retVal = false;
                        }
                        else
                        {
                            var scanPath = CombineUploadPath(model.SharedProperties.ScanUploadPath, doc.ScanFilename);
                            var pageCnt = CheckImagePageCount(scanPath, doc.PageCount, doc.Index);
                            var dpi = CheckImageDPI(scanPath, doc.Index);
                            var fsize = CheckFileSize(scanPath, doc.Index);
                            var imgformat = CheckImageFormatGood(scanPath, doc.Index);
                            var imgsize = CheckImageSizeGood(scanPath, doc.Index);
                            retVal = retVal && pageCnt && dpi && fsize && imgformat && imgsize && true;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Compares the page count the user entered with the file's real page count. The extension
        /// is lower-cased and "tiff" is folded into "tif", so .TIF, .tif and .tiff are all counted
        /// as TIFF. Every other extension is counted as a PDF.
        /// </summary>
        private bool CheckImagePageCount(string path, int docPageCount, int docIndex)
        {
            bool ret = false;

            int fileCount = 0;
            string ext = Path.GetExtension(path).NullSafeTrimToLower().Replace(".", "").Replace("tiff", "tif");
            if (ext == "tif")
                fileCount = Tiff.PageCount(path);
            else
                fileCount = ConvertTifToPDF.GetPdfPageCount(path);

            if (docPageCount != fileCount)
            {
                ModelState.AddModelError("", string.Format("Document {0} has an entered page count that does not match the actual number of pages.", docIndex + 1));

            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// A setting of 0 turns the check off, 1 needs 300 DPI or more, and 2 needs exactly 300. A
        /// TIFF's resolution is read directly. A PDF's resolution comes from its first page
        /// rendered as TIFF, so a PDF with no pages leaves dpi at 0 and fails both rules.
        /// </summary>
        private bool CheckImageDPI(string path, int docIndex)
        {
            int check = Main.Instance().GetSettingValue.GetDPICheck();
            if (check == 0)
                return true;

            bool retval = false;
            double dpi = 0;
            string ext = Path.GetExtension(path).NullSafeTrimToLower().Replace(".", "").Replace("tiff", "tif");
            Byte[] data = System.IO.File.ReadAllBytes(path);
            if (ext == "tif")
            {
                dpi = Tiff.GetDPI(data);
            }
            else
            {
                List<byte[]> pdfTiffs = ConvertTifToPDF.PDFToSeperateTiffPages(data, 0).ToList();
                foreach (var tiff in pdfTiffs)
                {
                    dpi = Tiff.GetDPI(tiff);
                    break;
                }
            }

            if (check == 0)
            {
                retval = true;
            }
            else if (check == 1)
            {
                if (dpi >= 300)
                {
                    retval = true;
                }
                else
                {
                    ModelState.AddModelError("", string.Format("Document {0} image resolution must be at least 300 DPI.", docIndex + 1));
                }
            }
            else if (check == 2)
            {
                if (dpi == 300)
                {
                    retval = true;
                }
                else
                {
                    ModelState.AddModelError("", string.Format("Document {0} image resolution must be 300 DPI.", docIndex + 1));
                }
            }

            return retval;
        }

        /// <summary>
        /// A limit of 0 turns the check off. Otherwise the file's byte length must not exceed the
        /// limit, so a file exactly at the limit passes.
        /// </summary>
        private bool CheckFileSize(string path, int docIndex)
        {
            bool sizetest = false;
            var imgMaxFsize = Main.Instance().GetSettingValue.MaxWebERecordFileuploadSizeInBytes;
            if (imgMaxFsize == 0)
                return true;

            var data = System.IO.File.ReadAllBytes(path);
            if (imgMaxFsize == 0 || data.Length <= imgMaxFsize)
            {
                sizetest = true;
            }
            else
            {
                ModelState.AddModelError("", string.Format("Document {0} image size too large, cannot be greater than {1} bytes.", docIndex + 1, imgMaxFsize));
            }

            return sizetest;
        }

        private bool CheckImageFormatGood(string path, int docIndex)
        {
            return true;
        }

        /// <summary>
        /// Compares page dimensions in inches against four settings, each applied only when it is
        /// above 0; when all four are 0 the file is not read. A PDF is judged by its first page
        /// rendered as TIFF. Example: with a maximum width of 8.5, a page 11 inches wide fails, and
        /// the message lists every configured limit.
        /// </summary>
        private bool CheckImageSizeGood(string path, int docIndex)
        {
            var imgMaxWidth = Main.Instance().GetSettingValue.eRecordMaximumPageWidth;
            var imgMaxHeight = Main.Instance().GetSettingValue.eRecordMaximumPageHeight;
            var imgMinWidth = Main.Instance().GetSettingValue.eRecordMinimumPageWidth;
            var imgMinHeight = Main.Instance().GetSettingValue.eRecordMinimumPageHeight;

            if (imgMinWidth + imgMinHeight + imgMaxWidth + imgMaxHeight == 0)
                return true;

            bool sizetest = true;
            Byte[] data = null;
            string ext = System.IO.Path.GetExtension(path).NullSafeTrimToLower().Replace(".", "").Replace("tiff", "tif");
            data = System.IO.File.ReadAllBytes(path);

            if (ext == "pdf")
            {
                List<byte[]> pdfTiffs = ConvertTifToPDF.PDFToSeperateTiffPages(data, 0).ToList();
                foreach (var tiff in pdfTiffs)
                {
                    data = tiff;
                    break;
                }
            }
            System.Windows.Size size = Tiff.GetSize(data);

            if ((imgMinWidth > 0 && size.Width < imgMinWidth) ||
                (imgMinHeight > 0 && size.Height < imgMinHeight) ||
                (imgMaxHeight > 0 && size.Height > imgMaxHeight) ||
                (imgMaxWidth > 0 && size.Width > imgMaxWidth))
            {
                string imgLimitMsg = GetImageLimitMessage(imgMinWidth, imgMinHeight, imgMaxWidth, imgMaxHeight, size);
                sizetest = false;
                ModelState.AddModelError("", string.Format("Invalid image size! {0} Document # {1} has a size of {2} by {3} inches.", imgLimitMsg,
                       docIndex, Math.Round(size.Width, 2), Math.Round(size.Height, 2)));
            }
            return sizetest;
        }

        /// <summary>
        /// Writes each configured limit as a sentence ending in a space, then removes the final
        /// space. Example: with only a maximum width of 8.5 and a maximum height of 14, the result
        /// is "Images must not exceed 8.5 inches in width. Images must not exceed 14 inches in
        /// height." With no limits set, the message is empty.
        /// </summary>
        private string GetImageLimitMessage(double minWidth, double minHeight, double maxWidth, double maxHeight, System.Windows.Size imageSize)
        {
            string msg = string.Empty;
            var sb = new StringBuilder();
            if (minWidth > 0)
                sb.Append(string.Format("Images must be at least {0} inches in width. ", minWidth));
            if (minHeight > 0)
                sb.Append(string.Format("Images must be at least {0} inches in height. ", minHeight));
            if (maxWidth > 0)
                sb.Append(string.Format("Images must not exceed {0} inches in width. ", maxWidth));
            if (maxHeight > 0)
                sb.Append(string.Format("Images must not exceed {0} inches in height. ", maxHeight));

            if (sb.Length > 0)
                msg = sb.Remove(sb.Length - 1, 1).ToString();

            return msg;
        }

        /// <summary>
        /// Runs only when names are switched on for the site. Each non-deleted document needs at
        /// least one non-deleted grantor and one grantee, and every kept name needs a last name.
        /// Both name lists must be non-null. The party labels in the messages come from application
        /// state.
        /// </summary>
        private bool ValidateDocumentNames(SubmitOrderModel model)
        {
            bool retVal = true;

            if (model.SharedProperties.IncludeNames && model.Documents != null && model.Documents.Count() > 0)
            {
                foreach (var doc in model.Documents.Where(x => !x.DeleteDocument.HasValue || (x.DeleteDocument.HasValue && !x.DeleteDocument.Value)))
                {
                    var grantorNames =
                        doc.GrantorNames.Where(x => !x.DeleteName.HasValue || (x.DeleteName.HasValue && !x.DeleteName.Value)).ToList();
                    var granteeNames =
                        doc.GranteeNames.Where(x => !x.DeleteName.HasValue || (x.DeleteName.HasValue && !x.DeleteName.Value)).ToList();

                    if (grantorNames == null || grantorNames.Count() <= 0)
                    {
                        var grantorNamesListsErr = string.Format("Document {0} is missing a {1} name.", doc.Index + 1, HttpContext.Application["PartyType_DirectName"].ToString());
                        ModelState.AddModelError("", grantorNamesListsErr);
                        retVal = false;
                    }
                    else
                    {
                        bool nameTest = ValidateDocumentNameSet(grantorNames, doc.Index, HttpContext.Application["PartyType_DirectName"].ToString());
                        if (!nameTest)
                        {
                            retVal = false;
                        }
                    }

                    if (granteeNames == null || granteeNames.Count() <= 0)
                    {
                        var granteeNameErr = string.Format("Document {0} is missing a {1} name.", doc.Index + 1, HttpContext.Application["PartyType_ReverseName"].ToString());
                        ModelState.AddModelError("", granteeNameErr);
                        retVal = false;
                    }
                    else
                    {
                        bool nameTest = ValidateDocumentNameSet(granteeNames, doc.Index, HttpContext.Application["PartyType_ReverseName"].ToString());
                        if (!nameTest)
                        {
                            retVal = false;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reports only the first name in a set that lacks a last name, then stops. One error is
        /// added per set however many names are blank.
        /// </summary>
        private bool ValidateDocumentNameSet(List<SubmitOrderDocumentNameModel> names, int docIndex, string nameType)
        {
            foreach (var name in names)
            {
                if (string.IsNullOrEmpty(name.LastName))
                {
                    ModelState.AddModelError("", string.Format("Document {0} has a {1} name missing a last or business name.", docIndex + 1, nameType));
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Order Details
        /// <summary>
        /// Shows the e-recording details of an order after the same web-user check that Index
        /// makes. A missing or non-numeric session agent id becomes 0 before the ownership
        /// comparison.
        /// </summary>
        public ActionResult OrderDetail(long id)
        {
            if (!CheckForValidActiveWebUser())
            {
                return GoLogon();
            }
            else
            {
                ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
                ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
                ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
                ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();

                long agentId = 0;
                long.TryParse(Convert.ToString(Session["agentId"]), out agentId);
                Order order = Main.Instance().OrderService.GetOrder(id, false);
                // Only the session agent's own orders are shown.
                if (order == null || order.AgentId != agentId)
                    return RedirectToAction("Index", "eRecordOrderHistory");
                eRecordSubmissionModel model = new eRecordSubmissionModel(order);

                return View("eRecordSubmission", model);
            }
        }
        #endregion

    }
}
