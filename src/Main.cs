/*
 * Sits between the web controllers and the Landmark application services for shopping-cart, fee,
 * payment, settings and permission work. Most instance members read request state from HttpContext
 * session and connection data from GlobalConnectionSingleton, and reach back through Instance() to
 * one shared Main object. Fee work first copies MvcApplication's cached fee, payment-type,
 * settings and rate tables into the static FeeCalculation class, then changes DocumentFee
 * quantities or variables and calls UpdateFees. Payments follow a fixed order: GetReceiptEntity
 * builds a ReceiptPostParams for an order, an Add*Payment method attaches a ReceiptPayment, and
 * PostandRetryAsNeeded saves it. If a save fails during a posting operation, PostandRetryAsNeeded
 * reloads the order and receipt and retries a bounded number of times.
 */
using FastMember;
using Landmark.Application.MainModule.BookTypeManagement;
using Landmark.Application.MainModule.DocumentTypeManagement;
using Landmark.Application.MainModule.FeeManagementService;
using Landmark.Application.MainModule.GlobalService;
using Landmark.Application.MainModule.OrderManagementService;
using Landmark.Application.MainModule.QueryManagementService;
using Landmark.Application.MainModule.RightsManagementService;
using Landmark.Application.MainModule.RoleManagementService;
using Landmark.Application.MainModule.SearchManagementService;
using Landmark.Application.MainModule.WebUserManagementService;
using Landmark.Application.MainModule.WorkerService;
using Landmark.Application.MainModule.WorkerService.DocumentInfo;
using Landmark.Application.MainModule.WorkerService.eRecord;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using Landmark.Infrastructure.CrossCutting.Utility.EMail;
using Landmark.Infrastructure.CrossCutting.Utility.TimeDelay;
using Landmark.ServiceAgents;
using LandmarkWeb.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Web;
using Document = Landmark.Domain.MainModule.Entities.Document;
using DocumentDTO = Landmark.Domain.MainModule.Entities.DocumentDTO;
using DocumentType = Landmark.Domain.MainModule.Entities.DocumentType;
using FileInfo = Landmark.Domain.MainModule.Entities.Images.FileInfo;
using ImageConstants = Landmark.Domain.MainModule.Entities.Images.ImageConstants;
using Order = Landmark.Domain.MainModule.Entities.Order;
using OrderDTO = Landmark.Application.MainModule.OrderManagementService.DTOs.OrderDTO;
using ProjectAccount = Landmark.Domain.MainModule.Entities.ProjectAccount;
using ReportViewerService = Landmark.ServiceAgents.ReportViewerService;
using Version = Landmark.Domain.MainModule.Entities.Version;
using WebUser = Landmark.Domain.MainModule.Entities.WebUser;


namespace LandmarkWeb
{
    public class Main
    {
        /// <summary>
        /// Static pass-throughs to FeeCalculation and the eRecord process. Each fee wrapper
        /// refreshes FeeCalculation's static tables from MvcApplication before it delegates, so a
        /// call never runs against tables left unset.
        /// </summary>
        static public class DomainServiceCalls
        {
            #region Fees

            /// <summary>
            /// Reads the old type id before overwriting it, because
            /// FeeCalculation.DocumentTypeChanged needs both the old and the new id to adjust the
            /// order's fees. The document is changed in place.
            /// </summary>
            public static void ChangeDocType(Order order, Document doc, long newDocTypeId)
            {
                InitFeeCalculationClass(false);
                long oldDocTypeId = 0;
                oldDocTypeId = doc.DocumentTypeId;
                doc.DocumentTypeId = newDocTypeId;
                FeeCalculation.DocumentTypeChanged(order, doc, oldDocTypeId, doc.DocumentTypeId);
            }

            /// <summary>
            /// Convenience overload that passes only the id of the new type; a null newDocType
            /// throws when its Id is read.
            /// </summary>
            public static void ChangeDocType(Order order, Document doc, DocumentType newDocType)
            {
                ChangeDocType(order, doc, newDocType.Id);
            }

            /// <summary>
            /// For callers that have already written the new DocumentTypeId onto the document and
            /// kept the previous id themselves. Unlike ChangeDocType, it does not touch
            /// doc.DocumentTypeId.
            /// </summary>
            public static void DocTypeChanged(Order order, Document doc, long oldDocTypeId)
            {
                InitFeeCalculationClass(false);
                FeeCalculation.DocumentTypeChanged(order, doc, oldDocTypeId, doc.DocumentTypeId);
            }

            /// <summary>
            /// Runs FeeCalculation's check on a single fee against the freshly copied tables;
            /// AddFee calls it right after attaching a new fee and before UpdateFees.
            /// </summary>
            public static void CheckDocumentFee(DocumentFee fee)
            {
                InitFeeCalculationClass(false);
                FeeCalculation.CheckDocumentFee(fee);
            }

            /// <summary>
            /// Lets FeeCalculation prepare a receipt entity before it is posted; only the tables
            /// are refreshed here, and the entity is passed through unchanged.
            /// </summary>
            public static void PrePost(ReceiptPostParams entity)
            {
                InitFeeCalculationClass(false);
                FeeCalculation.PrePost(entity);
            }

            /// <summary>
            /// The receipt queries from here down ask FeeCalculation about overages, shortages and
            /// refunds for one entity and return its answer unchanged.
            /// </summary>
            public static bool IsOverage(ReceiptPostParams entity)
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsOverage(entity);
            }

            public static bool IsCheckRefund(ReceiptPostParams entity)
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsCheckRefund(entity);
            }

            public static bool OverageAmountExceeded(ReceiptPostParams entity)
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.OverageAmountExceeded(entity);
            }

            public static bool DoesOutofRangeShortageExist(ReceiptPostParams entity)
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.DoesOutofRangeShortageExist(entity);
            }

            /// <summary>
            /// The methods from here to MaxOverageAmount take no entity, so their answers rest only
            /// on the tables just copied into FeeCalculation, such as Settings.
            /// </summary>
            public static bool AreShortagesAllowed()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.AreShortagesAllowed();
            }

            public static bool AreMinShortagesAllowed()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.AreMinShortagesAllowed();
            }

            public static bool IsShortagePaymentMissing()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsShortagePaymentMissing();
            }

            public static bool IsCashRefundPaymentMissing()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsCashRefundPaymentMissing();
            }

            public static bool IsCheckRefundFeeMissing()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsCheckRefundFeeMissing();
            }

            public static bool IsCheckRefundWritingFeeMissing()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsCheckRefundWritingFeeMissing();
            }

            public static bool IsOverPaymentFeeMissing()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsOverPaymentFeeMissing();
            }

            public static bool IsCashRefundFeeMissing()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsCashRefundFeeMissing();
            }

            /// <summary>
            /// The decimal limits here and below come straight from FeeCalculation once the tables
            /// have been refreshed.
            /// </summary>
            public static decimal MaxCashRefundFromCheck()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.MaxCashRefundFromCheck();
            }

            public static decimal MinAllowedShortage()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.MinAllowedShortage();
            }

            public static decimal MaxAllowedShortage()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.MaxAllowedShortage();
            }

            public static decimal MaxOverageAmount()
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.MaxOverageAmount();
            }


            /// <summary>
            /// fullCheck is passed to FeeCalculation.IsCashRefund unchanged.
            /// </summary>
            public static bool IsCashRefund(ReceiptPostParams entity, bool fullCheck)
            {
                InitFeeCalculationClass(false);
                return FeeCalculation.IsCashRefund(entity, fullCheck);
            }

            /// <summary>
            /// Copies seven MvcApplication caches into FeeCalculation's static fields. With reload
            /// true, only Fees, DocTypeFees, PaymentTypes and Settings are nulled first and then
            /// read back, so FeeCalculation gets whatever MvcApplication returns after the clear;
            /// Rates, Jurisdictions and JurisdictionRates are copied as they stand.
            /// </summary>
            public static void InitFeeCalculationClass(bool reload = false)
            {
                if (reload)
                {
                    MvcApplication.Fees = null;
                    MvcApplication.DocTypeFees = null;
                    MvcApplication.PaymentTypes = null;
                    MvcApplication.Settings = null;
                }
                FeeCalculation.Fees = MvcApplication.Fees;
                FeeCalculation.DocTypeFees = MvcApplication.DocTypeFees;
                FeeCalculation.PaymentTypes = MvcApplication.PaymentTypes;
                FeeCalculation.Settings = MvcApplication.Settings;
                // These three tables are never cleared by reload; they reach FeeCalculation
                // exactly as MvcApplication holds them.
                FeeCalculation.Rates = MvcApplication.Rates;
                FeeCalculation.Jurisdictions = MvcApplication.Jurisdictions;
                FeeCalculation.JurisdictionRates = MvcApplication.JurisdictionRates;
            }

            #endregion

            #region eRecord


            /// <summary>
            /// Builds a new ERecordProcess on each call from the cached settings, document types
            /// and agents, so nothing built here is shared between callers.
            /// </summary>
            public static ERecordProcess GetERecordProcess()
            {
                return ERecordProcess.CreateNew(new Setting.Retriever(MvcApplication.Settings), MvcApplication.DocumentTypes, MvcApplication.Agents);
            }

            #endregion
        }

        /// <summary>
        /// Lazily created by Instance(); the same object is then returned for the life of the
        /// AppDomain.
        /// </summary>
        private static Main _instance;

        /// <summary>
        /// Session key under which the TrieData correlation id, "subscriberCode-guid", is kept for
        /// the current user.
        /// </summary>
        public string CartSessionKey = "TrieDataCartID";
        #region CTOR DTOR

        /// <summary>
        /// Protected so callers go through Instance() rather than building their own Main.
        /// </summary>
        protected Main() { }

        /// <summary>
        /// Creates the object on first use and returns the same reference afterwards.
        /// </summary>
        public static Main Instance()
        {
            if (_instance == null)
                _instance = new Main();
            return _instance;
        }
        #endregion


        #region ECommerce
        /// <summary>
        /// Resolves DocType for every document on the order by id through SetDocumentType;
        /// CheckoutCart calls it after a post.
        /// </summary>
        public void SetOrderDocTypes(Order order)
        {
            foreach (var d in order.Documents)
            {
                SetDocumentType(d);
            }
        }
        /// <summary>
        /// True only when both connection flags match, compared case-insensitively:
        /// AllowAnonymousShoppingCart must be "TRUE" and DefaultLocation must be "INTERNALWEB".
        /// </summary>
        public bool IsAnnonymousShoppingCartAndInternalWeb()
        {
            return String.Equals(ServiceAgentActiveConnection.AllowAnonymousShoppingCart, "TRUE", StringComparison.CurrentCultureIgnoreCase) && String.Equals(ServiceAgentActiveConnection.DefaultLocation, "INTERNALWEB", StringComparison.CurrentCultureIgnoreCase);
        }
        /// <summary>
        /// Replaces doc.DocType with the result of DocumentType.GetById for the document's current
        /// DocumentTypeId.
        /// </summary>
        public void SetDocumentType(Document doc)
        {
            doc.DocType = DocumentType.GetById(doc.DocumentTypeId);
        }

        /// <summary>
        /// Loads the parent source of each child document on the order; documents already holding a
        /// source are left alone.
        /// </summary>
        public void EnsureAllChildDocsLoaded(Order order)
        {
            foreach (var d in order.Documents) EnsureChildDocLoaded(d);
        }

        /// <summary>
        /// Fetches the parent from the order service only when the document is a child, has no
        /// source yet, and carries a positive ParentDocId; a null or zero ParentDocId skips the
        /// fetch.
        /// </summary>
        public void EnsureChildDocLoaded(Document doc)
        {
            if (doc.IsChildDoc && doc.ChildDocSource() == null && doc.ParentDocId.GetValueOrDefault() > 0L)
            {
                Document parent = Instance().OrderService.GetDocumentById(doc.ParentDocId.Value);
                // The parent entity is stored as a DocumentDTO, so later child-document reads go
                // through this converted copy.
                doc.SetChildDocInnerSource(DocumentDTO.GetDTOFromDomainEntity(parent));
            }
        }

        /// <summary>
        /// Same pass as EnsureAllChildDocLoaded, but for search documents.
        /// </summary>
        public void EnsureAllSearchDocsLoaded(Order order)
        {
            foreach (var d in order.Documents) EnsureSearchDocLoaded(d);
        }
        public void EnsureSearchDocLoaded(Document doc)
        {
            // All four conditions must hold: the document is a search doc, no source is loaded
            // yet, and SearchDocumentId has a value above zero. If the lookup returns null, the
            // document stays without a source.
            if (doc.IsSearchDoc() && doc.Source() == null && doc.SearchDocumentId.HasValue && doc.SearchDocumentId.Value > 0L)
            {
                Document source = Instance().OrderService.GetDocumentById(doc.SearchDocumentId.Value);
                if (source != null)
                {
                    // The flag is set on the fetched entity before it is converted to a DTO and
                    // attached as the inner source.
                    source.ActingAsSearchDocData = true;
                    doc.SetInnerSource(DocumentDTO.GetDTOFromDomainEntity(source));
                }
            }
        }

        /// <summary>
        /// True only when TrieData on the web is active, the connection does not hide the cart, and
        /// the site is not an internal web that allows an anonymous cart. AddDocToCart uses this to
        /// choose between the TrieData cart and the local order cart.
        /// </summary>
        public bool ShowTrieDataShoppingCart
        {
            get
            {
                if (!Settings.TrieDataOnTheWebActive)
                    return false;

                if (Instance().ServiceAgentActiveConnection.HideShoppingCart)
                {
                    return false;
                }
                // x stays false unless the location is InternalWeb and the anonymous-cart setting
                // parses as a boolean true. An unparsable value such as "yes" leaves it false, so
                // the cart is shown.
                bool x = false;
                if(StringExtensions.IsEqualNoCase(Instance().GetDefaultLocation, "InternalWeb"))
                    bool.TryParse(Instance().GetAllowAnonymousShoppingCart, out x);
                if (x)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns "0" when the current web user has no saved cart. Otherwise it returns the
        /// subscriber code, a hyphen and the cart id; for example, code "S1" and cart 42 give
        /// "S1-42".
        /// </summary>
        public string GetTrieDataCorrelationId()
        {
            string id = "0";
            int userId = Instance().ActiveWebUserId;
            Order cart = Instance().OrderService.GetWebUserCartOrder((long)userId);
            // A cart with Id 0 has not been saved yet, so it does not produce a correlation id.
            if (cart != null && cart.Id > 0)
            {
                id = Instance().GetSettingValue.TrieDataOnTheWebSubscriberCode + "-" + cart.Id.ToString();
            }
            return id;
        }

        /// <summary>
        /// Session-based variant: the first call in a session stores "subscriberCode-" plus a new
        /// GUID under CartSessionKey, and later calls return that same stored string until
        /// ResetCorrelationId clears it.
        /// </summary>
        public string GetTrieDataCorrelationId(HttpContextBase context)
        {
            if(context.Session[CartSessionKey] == null)
            {
                Guid id = Guid.NewGuid();
                context.Session[CartSessionKey] = Instance().GetSettingValue.TrieDataOnTheWebSubscriberCode + "-" + id.ToString();
            }
            return context.Session[CartSessionKey].ToString();
        }

        /// <summary>
        /// Strips the "subscriberCode-" prefix from the session correlation id to leave the GUID
        /// part; for example, code "S1" and stored "S1-abc" give "abc". Replace removes every
        /// occurrence of that prefix, not only the leading one.
        /// </summary>
        public string GetTrieDataOrderId(HttpContextBase context)
        {
            string id = GetTrieDataCorrelationId(context);
            string orderid = id.Replace(Instance().GetSettingValue.TrieDataOnTheWebSubscriberCode + "-", "");
            return orderid;
        }

        /// <summary>
        /// Clearing the key makes the next GetTrieDataCorrelationId(context) create a fresh GUID;
        /// AddDocToTrieDataCart relies on this to start a new remote cart.
        /// </summary>
        public void ResetCorrelationId(HttpContextBase context)
        {
            context.Session[CartSessionKey] = null;
        }

        /// <summary>
        /// Reads "webuserId" from the current session. A missing value, or one that does not parse
        /// as an int, gives 0, and 0 is what IsWebUserLoggedIn treats as "not logged in".
        /// </summary>
        public int ActiveWebUserId
        {
            get
            {

                string webUserId = string.Empty;

                if (HttpContext.Current.Session["webuserId"] != null)
                    webUserId = HttpContext.Current.Session["webuserId"].ToString();

                int intWebUserId = 0;
                // TryParse writes 0 on failure, so the empty string used for a missing session
                // entry yields 0.
                int.TryParse(webUserId, out intWebUserId);

                return intWebUserId;
            }
        }

        /// <summary>
        /// Returns the empty string, never null, when the session has no "userName".
        /// </summary>
        public string ActiveWebUserName
        {
            get
            {
                string webUserName = string.Empty;

                if (HttpContext.Current.Session["userName"] != null)
                    webUserName = HttpContext.Current.Session["userName"].ToString();

                return webUserName;
            }
        }

        /// <summary>
        /// Loads the user from storage on every read, so each access to this property repeats the
        /// lookup. It is null when ActiveWebUserId is 0.
        /// </summary>
        public WebUser ActiveWebUser
        {
            get
            {
                WebUser webuser = null;
                if (ActiveWebUserId > 0)
                {
                    webuser = WebUser.GetById(ActiveWebUserId);
                }
                return webuser;
            }
        }

        /// <summary>
        /// Logged in simply means the session holds a web user id above zero.
        /// </summary>
        public bool IsWebUserLoggedIn
        {
            get 
            { 
                return ActiveWebUserId > 0 ? true : false; 
            }
        }

        /// <summary>
        /// Delegates the lookup by e-mail to the rights service.
        /// </summary>
        public WebUser GetWebUserByEmail(string email)
        {
            return Instance().RightService.GetByEMail(email);
        }

        /// <summary>
        /// A user counts as anonymous when its FirstName equals "anonymousshoppingcart", ignoring
        /// case. A null user or a blank FirstName gives false. Each mention of ActiveWebUser in the
        /// condition is a separate fetch.
        /// </summary>
        public bool IsActiveWebUserAnonymous
        {
            get
            {
                bool anon = false;
                if (ActiveWebUser != null && !String.IsNullOrWhiteSpace(ActiveWebUser.FirstName))
                {
                    anon = String.Equals("anonymousshoppingcart", ActiveWebUser.FirstName, StringComparison.CurrentCultureIgnoreCase);
                }
                return anon;
            }
        }

        /// <summary>
        /// The cart is shown only when e-commerce is on, a web user is logged in, and the
        /// connection does not hide the cart.
        /// </summary>
        public bool ShowCart
        {
            get
            {
                if (GetSettingValue.GetECommerce() && IsWebUserLoggedIn && !ServiceAgentActiveConnection.HideShoppingCart)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Sets a subscription order's single fee for a one-month term at the given tier. The order
        /// must have a first document that holds at least one fee, or this throws; only
        /// DocumentFees[0] of Documents[0] is changed.
        /// </summary>
        public void SetMonthsToSubscribe(Order monthlyOrder, int tierLevel)
        {
            if (monthlyOrder.Documents.Count == 0)
                throw new Exception("Missing Document on Order");
            if (monthlyOrder.Documents[0].DocumentFees.Count == 0)
                throw new Exception("Missing Document Fee on Order");
            DocumentFee df = monthlyOrder.Documents[0].DocumentFees[0];
            InitFeeCalculationClass(false);
            FeeCalculation.CheckDocumentFee(df);
            // Tier 3, for example, sets PageCount 3, SubscriptionMonths 1 and Quantity 3, and then
            // UpdateFees recalculates the fee totals from those variables.
            df.ChangeFeeVariable("PageCount", tierLevel, true, false);
            df.ChangeFeeVariable("SubscriptionMonths", 1, true, false);
            // Quantity is set both as the fee's property and as the "Quantity" fee variable.
            df.Quantity = (decimal)tierLevel;
            df.ChangeFeeVariable("Quantity", (decimal)tierLevel, true, false);
               
            monthlyOrder.Documents[0].UpdateFees();
        }

        /// <summary>
        /// Same as SetMonthsToSubscribe, but with a caller-supplied month count; for example, tier
        /// 2 and 6 months set Quantity 2, PageCount 2 and SubscriptionMonths 6.
        /// </summary>
        public void SetMonthsToSubscribeWithMultiple(Order monthlyOrder, int tierLevel, int months)
        {
            if (monthlyOrder.Documents.Count == 0)
                throw new Exception("Missing Document on Order");
            if (monthlyOrder.Documents[0].DocumentFees.Count == 0)
                throw new Exception("Missing Document Fee on Order");
            DocumentFee df = monthlyOrder.Documents[0].DocumentFees[0];
            InitFeeCalculationClass(false);
            FeeCalculation.CheckDocumentFee(df);
            df.Quantity = (decimal)tierLevel;
            df.ChangeFeeVariable("Quantity", (decimal)tierLevel, true, false);
            df.ChangeFeeVariable("PageCount", (decimal)tierLevel, true, false);
            df.ChangeFeeVariable("SubscriptionMonths", months, true, false);
            // The month count is also stored on the document itself, not only as a fee variable,
            // before the fees are recalculated.
            monthlyOrder.Documents[0].SubscriptionMonths = months;

            monthlyOrder.Documents[0].UpdateFees();
        }

        /// <summary>
        /// Puts the deposit amount into the quantity of the first fee on the first document and
        /// recalculates. The same presence checks as the subscription methods apply.
        /// </summary>
        public void SetEscrowDeposit(Order depositOrder, decimal amount)
        {
            if (depositOrder.Documents.Count == 0)
                throw new Exception("Missing Document on Order");
            if (depositOrder.Documents[0].DocumentFees.Count == 0)
                throw new Exception("Missing Document Fee on Order");
            DocumentFee df = depositOrder.Documents[0].DocumentFees[0];
            InitFeeCalculationClass(false);
            FeeCalculation.CheckDocumentFee(df);
            // The amount goes into Quantity directly; no fee variable is set here.
            df.Quantity = amount;
            depositOrder.Documents[0].UpdateFees();
        }

        /// <summary>
        /// Picks the fee code for the external site: the subscriber or the web-user copy fee,
        /// replaced by the matching Platt copy fee when the document is Platt and that setting is
        /// not empty. ActiveWebUser must not be null here.
        /// </summary>
        private string GetFeeForThisDocumentExternalWeb(bool isPlatt)
        {
            string getFeeForThisDocument = string.Empty;
            if (Instance().ActiveWebUser.IsSubscriber)
            {
                getFeeForThisDocument = GetSettingValue.GetWebSubscriberCopyFee();
                // The Platt setting is read twice, once to test that it is not empty and once to
                // use its value.
                if (isPlatt && !String.IsNullOrEmpty(GetSettingValue.GetSubscriberPlattCopyFee()))
                    getFeeForThisDocument = GetSettingValue.GetSubscriberPlattCopyFee();

            }
            else
            {
                getFeeForThisDocument = GetSettingValue.GetWebUserCopyFee();
                if (isPlatt && !String.IsNullOrEmpty(GetSettingValue.GetWebUserPlattCopyFee()))
                    getFeeForThisDocument = GetSettingValue.GetWebUserPlattCopyFee();
            }
            return getFeeForThisDocument;
        }

        /// <summary>
        /// Internal-site counterpart of GetFeeForThisDocumentExternalWeb, using the internal
        /// copy-fee settings with the same Platt override rule.
        /// </summary>
        private string GetFeeForThisDocumentInternalWeb(bool isPlatt)
        {
            string getFeeForThisDocument = string.Empty;
            if (Instance().ActiveWebUser.IsSubscriber)
            {
                getFeeForThisDocument = GetSettingValue.GetWebSubscriberInternalCopyFee();
                if (isPlatt && !String.IsNullOrEmpty(Instance().GetSettingValue.GetWebSubscriberInternalPlattCopyFee()))
                    getFeeForThisDocument = GetSettingValue.GetWebSubscriberInternalPlattCopyFee();
            }
            else
            {
                getFeeForThisDocument = GetSettingValue.GetWebUserInternalCopyFee();
                if (isPlatt && !String.IsNullOrEmpty(Instance().GetSettingValue.GetWebUserInternalPlattCopyFee()))
                    getFeeForThisDocument = GetSettingValue.GetWebUserInternalPlattCopyFee();
            }

            return getFeeForThisDocument;
        }

        /// <summary>
        /// Builds the list of fee codes to charge for copying a document. The base copy fee comes
        /// from the internal settings when the location is InternalWeb, and from the external
        /// settings when that gives nothing or the location is external. A second fee code is added
        /// when the document's type code appears in DocTypesWithWebCopyFee2, so the list holds
        /// zero, one or two entries. doc, when given, is used instead of loading the document by
        /// id.
        /// </summary>
        public StringCollection GetFeesForThisDocument(long id, Document doc = null)
        {
            StringCollection fc = new StringCollection();
            string fee;
            string documentCode = GetDocumentCode(id, doc);
            bool platt = IsPlatt(documentCode);
            // The location test is reused further down to decide which copy-fee-2 setting is read
            // first.
            bool internalWeb = StringExtensions.IsEqualNoCase(GetDefaultLocation, "InternalWeb");
            if (internalWeb)
            {
                fee = GetFeeForThisDocumentInternalWeb(platt);
                if (fee != string.Empty)
                    fc.Add(fee);
            }
            // Runs for external sites, and also for internal sites whose internal copy-fee setting
            // gave nothing to add.
            if (fc.Count == 0)
            {
                fee = GetFeeForThisDocumentExternalWeb(platt);
                if (!string.IsNullOrEmpty(fee))
                    fc.Add(fee);
            }




            bool usefee2 = false;
            string doctypecsv = GetSettingValue.DocTypesWithWebCopyFee2;
            if (!string.IsNullOrEmpty(doctypecsv))
            {

                // The setting is a comma list of type codes; empty items are dropped and each item
                // is trimmed. For example, "DEED, MTG" with documentCode "mtg" matches, because
                // the comparison ignores case.
                IEnumerable<string> doctypesThatHaveFee2 = doctypecsv.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
                foreach (var doctype in doctypesThatHaveFee2)
                {
                    if (String.Equals(doctype.Trim(), documentCode, StringComparison.CurrentCultureIgnoreCase))
                    {
                        usefee2 = true;
                        break;
                    }
                }
            }
            // For a matching type, the internal fee-2 setting is read first on an internal site,
            // then the external fee-2 setting if that is empty; the code is added only when one of
            // them is not empty.
            if (usefee2)
            {
                fee = string.Empty;
                if (internalWeb)
                {
                    if (Instance().ActiveWebUser.IsSubscriber)
                        fee = GetSettingValue.WebsubscriberInternalCopyFee2;
                    else
                        fee = GetSettingValue.WebUserInternalCopyFee2;
                }
                if (string.IsNullOrEmpty(fee))
                {
                    if (Instance().ActiveWebUser.IsSubscriber)
                        fee = GetSettingValue.WebSubscriber_CopyFee2;
                    else
                        fee = GetSettingValue.WebUser_CopyFee2;
                }
                if (!string.IsNullOrEmpty(fee))
                    fc.Add(fee);
            }
            return fc;
        }


        /// <summary>
        /// Alias for GetSettingValue, so both names read the same cached retriever.
        /// </summary>
        public Setting.Retriever Settings
        {
            get
            {
                return Instance().GetSettingValue;
            }
        }



        /// <summary>
        /// Sends the document to the remote TrieData cart instead of the local order cart. It
        /// resolves the type from the cached list and, when the setting asks for it, prefixes the
        /// clerk file number with the book type; for example, book "OR" and number "123" give
        /// "OR.123". cart and copyInfo are not used. It returns null in every case.
        /// </summary>
        public Document AddDocToTrieDataCart(Order cart, long id, CopyInfo copyInfo, Document docu,
             HttpContextBase context)
        {
            Document doc = docu == null ? Document.GetById(id) : docu;
            if (doc != null && doc.Id > 0)
            {
                // DocType is only replaced when the cached list holds a type with a positive id;
                // otherwise the document keeps what it had.
                DocumentType docType = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == doc.DocumentTypeId);
                if (docType != null && docType.Id > 0)
                    doc.DocType = docType;
                string fileNumber = doc.ClerkFileNumber.NullSafeTrim();
                if (Instance().GetSettingValue.TrieDataOnTheWebPassBookTypeWithCFN)
                    fileNumber = doc.BookType.NullSafeTrim() + "." + fileNumber;

                // The remote cart is identified by the GUID part of the session correlation id; a
                // quantity of "1" is always sent.
                ShoppingCart shoppingCart = new ShoppingCart(GetTrieDataOrderId(context), Settings.TrieDataOnTheWebURL, Settings.TrieDataOnTheWebPublisherId,
                    Settings.TrieDataOnTheWebSubscriberCode, Settings.TrieDataOnTheWebToken);
                String result = shoppingCart.AddORDocToShoppingCart(
                    fileNumber,
                    doc.TheDocTypeDescription,
                    doc.NormalPageCount.ToString(),
                    "1");
                // A result of "-1" leads to one more attempt: the session correlation id is
                // cleared, so a new GUID and therefore a new remote cart id are used. No further
                // attempts follow if this one also fails.
                if (result == "-1")
                {
                    ResetCorrelationId(context);
                    shoppingCart = new ShoppingCart(GetTrieDataOrderId(context), Settings.TrieDataOnTheWebURL, Settings.TrieDataOnTheWebPublisherId,
                    Settings.TrieDataOnTheWebSubscriberCode, Settings.TrieDataOnTheWebToken);
                    result = shoppingCart.AddORDocToShoppingCart(
                    fileNumber,
                    doc.TheDocTypeDescription,
                    doc.NormalPageCount.ToString(),
                    "1");
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a search-result document to the user's cart and charges its copy fees. When the
        /// TrieData cart is shown, the work goes to AddDocToTrieDataCart and its null result is
        /// returned. Otherwise it reuses or creates a search document on the order, adds each fee
        /// code from GetFeesForThisDocument, and saves through PostandRetryAsNeeded.
        /// </summary>
        public Document AddDocToCart(Order cart, long id, CopyInfo copyInfo, Document docu,
            HttpContextBase context)
        {
            Document doc;

            // This property reads settings and the session, so the same request can route
            // differently after a setting change.
            if (ShowTrieDataShoppingCart)
            {
                doc = AddDocToTrieDataCart(cart, id, copyInfo, docu, context);
            }
            else
            {

                // Looks for a search document already on the cart for this source id; only the
                // first match is considered.
                doc = cart.Documents.FirstOrDefault(x => x.SearchDocumentId == id);
                if (doc != null)
                {
                    //if we have a search doc and we are passed in copyinfo then if they are already the same then we return that search doc otherwise
                    //we add a search doc for the copyinfo which would be a new fee but the same doc
                    if (copyInfo != null)
                    {
                        var currentCopyInfo = doc.GetCopyInfo();
                        if (currentCopyInfo != null && Object.Equals(currentCopyInfo, copyInfo))
                            return doc;
                    }
                    else
                        return doc;
                }
                // A second search document for the same source is created when its copy selection
                // differs, so the same document can be on the cart twice with different fees.
                doc = cart.AddSearchDocument(id);
                if (copyInfo != null)
                    doc.SetCopyInfo(copyInfo);
                Instance().EnsureSearchDocLoaded(doc);
                doc.UpdatePropsFromSearchDoc();
                var fees = GetFeesForThisDocument(id, docu);
                foreach (string fee in fees)
                {
                    // Fee quantity is the document's page count, or 0 when unknown. When a copy
                    // selection is given, it is replaced by the count that
                    // copyInfo.SinglePagesCount reports.
                    int pagecount = doc.PageCount.GetValueOrDefault();
                    if (copyInfo != null)
                        pagecount = copyInfo.SinglePagesCount();
                    AddFee(doc, fee, pagecount);
                }

                // GetReceiptEntity leaves GLOperation at View, so a failed save here skips
                // PostandRetryAsNeeded's reload step and only retries.
                PostandRetryAsNeeded(GetReceiptEntity(cart), false);
            }
            
            return doc;
        }

        /// <summary>
        /// True only for a document with a positive id whose cached type has HideFromWeb set to
        /// true; null documents and unknown types give false.
        /// </summary>
        public bool DocumentHideFromWeb(Document doc)
        {

            bool hideFromWeb = false;
            if (doc != null && doc.Id>0)
            {
                var docType = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == doc.DocumentTypeId);
                if (docType != null && docType.Id>0 && docType.HideFromWeb == true)
                    hideFromWeb = true;
            }
            return hideFromWeb;
        }

        /// <summary>
        /// Returns the type code of the document, loaded by searchId unless one is passed in, or an
        /// empty string when either the document or its cached type is missing.
        /// </summary>
        public string GetDocumentCode(long searchId, Document document = null)
        {
            string code = string.Empty;
            Document doc = document == null ? Document.GetById(searchId) : document;
            if (doc != null && doc.Id > 0)
            {
                DocumentType docType = MvcApplication.DocumentTypes.FirstOrDefault(x => x.Id == doc.DocumentTypeId);
                if (docType != null && docType.Id > 0)
                    code = docType.Code;
            }

            return code;
        }

        /// <summary>
        /// Normalizes the code by trimming, lowering and removing every space, then compares it
        /// against each configured Platt code lowered; for example, "Plat Book " becomes
        /// "platbook". The configured codes are lowered but not trimmed or stripped of spaces.
        /// </summary>
        public bool IsPlatt(string documentCode)
        {
            bool isPlatt = false;
            documentCode = documentCode.NullSafeTrimToLower().Replace(" ", string.Empty);
            string[] plattCodes = Instance().GetSettingValue.GetPlattDocCodes();
            foreach (string plattCode in plattCodes)
            {
                if (plattCode.ToLower() == documentCode)
                {
                    isPlatt = true;
                    break;
                }
            }
            return isPlatt;
        }

        /// <summary>
        /// Deletes only the first cart document whose SearchDocumentId matches, then saves the
        /// cart. The save runs even when nothing matched.
        /// </summary>
        public void RemoveDocFromCart(Order cart, long id)
        {
            foreach (var d in cart.Documents)
            {
                if (d.SearchDocumentId == id)
                {
                    cart.DeleteDocument(d);
                    break;
                }
            }

            // Runs with the default View operation, so a failure here is retried without
            // reloading.
            PostandRetryAsNeeded(GetReceiptEntity(cart));
            
        }
        /// <summary>
        /// Same table copy as DomainServiceCalls.InitFeeCalculationClass, with the same reload
        /// behaviour; instance methods in this class call this one.
        /// </summary>
        public static void InitFeeCalculationClass(bool reload = false)
        {
            if (reload)
            {
                MvcApplication.Fees = null;
                MvcApplication.DocTypeFees = null;
                MvcApplication.PaymentTypes = null;
                MvcApplication.Settings = null;
            }
            FeeCalculation.Fees = MvcApplication.Fees;
            FeeCalculation.DocTypeFees = MvcApplication.DocTypeFees;
            FeeCalculation.PaymentTypes = MvcApplication.PaymentTypes;
            FeeCalculation.Settings = MvcApplication.Settings;
            FeeCalculation.Rates = MvcApplication.Rates;
            FeeCalculation.Jurisdictions = MvcApplication.Jurisdictions;
            FeeCalculation.JurisdictionRates = MvcApplication.JurisdictionRates;
        }

        /// <summary>
        /// Wraps one order in a ReceiptPostParams for the web location with View as the GL
        /// operation. A null order is looked up as id 0 and still placed in Orders.
        /// </summary>
        public ReceiptPostParams GetReceiptEntity(Order order, bool isCart = true)
        {
            ReceiptPostParams entity = new ReceiptPostParams();
            entity.Location = "Web";
            entity.ComingFromWeb = true;
            entity.Receipt = Instance().OrderService.GetReceiptForOrder(order == null ? 0L : order.Id, false);
            // For a cart, a missing receipt is left null and callers treat that as an empty cart.
            // For a non-cart order, a new receipt is created for it instead.
            if (entity.Receipt == null && !isCart)
            {
                entity.Receipt = Receipt.CreateNew(order);
            }
            List<Order> orders = new List<Order>();
            orders.Add(order);
            entity.Orders = orders;
            entity.Order.DataInGoodState = true;
            // The logged-in user on the receipt comes from the active service connection, not from
            // the web-user session.
            entity.LoggedInUser = GlobalConnectionSingleton.GetInstance().ActiveConnection.UserID;
            entity.GLOperation = ReceiptGLOperation.View;
            return entity;
        }

        /// <summary>
        /// Posts a fully paid cart. It throws when there are no payments or when Balance() is not
        /// zero. It sets GLOperation to Post before saving, which enables the reload path in
        /// PostandRetryAsNeeded. A BadStateError result is turned into an exception carrying
        /// PostExceptionMessage.
        /// </summary>
        public void CheckoutCart(ReceiptPostParams entity)
        {
            if (entity.Receipt.ReceiptPayments.Count() == 0)
                throw new Exception("Cannot Checkout - no payments");
            if (entity.Balance() != 0)
                throw new Exception("Cannot Checkout - balance outstanding");
            entity.GLOperation = ReceiptGLOperation.Post;

            InitFeeCalculationClass(false);
            // The reassignment is local; the caller's entity variable is not replaced by what the
            // post returns.
            entity = PostandRetryAsNeeded(entity);
            if (entity.BadStateError)
                throw new Exception(entity.PostExceptionMessage);
            // Search sources and document types are filled on the posted order so it can be shown
            // after checkout.
            EnsureAllSearchDocsLoaded(entity.Order);
            SetOrderDocTypes(entity.Order);
        }

        /// <summary>
        /// Creates a receipt with a POETA Payment and POETA Document for the cart passed in
        /// </summary>
        /// <param name="order">The Cart </param>
        /// <param name="projectAccountId">The POETA Project Account Id for the POETA document</param>
        /// <param name="saveReceipt">If true Call SaveOrderReceipt if false call SaveOrder</param>
        /// <param name="isCart">Whether not this order is the shopping cart</param>
        /// <returns>ReceiptPostParams</returns>
        public ReceiptPostParams AddPoetaPayment(Order order, long projectAccountId, bool saveReceipt = true, bool isCart = true)
        {
            // The payment amount is order.TotalFees(), not the receipt balance, so any payments
            // already on the receipt are not subtracted.
            ReceiptPostParams entity = GetReceiptEntity(order, isCart);
            decimal fee = order.TotalFees();

            // The POETA payment type is found by ProgramControl "poeta", ignoring case and
            // surrounding spaces. If none is found, the method throws "Missing POETA Payment
            // Type".
            var paymentType = MvcApplication.PaymentTypes.FirstOrDefault(x => x.ProgramControl.NullSafeTrimToLower() == "poeta");
            if (paymentType != null)
            {
                ReceiptPayment rp = ReceiptPayment.CreateNew();
                rp.Payor = order.ContactName;
                rp.PaymentTypeId = paymentType.Id;
                rp.GLNumberId = paymentType.GLNumberId;
                rp.PaymentAmount = fee;
                rp.PayorAddress1 = order.Address1;
                rp.PayorAddress2 = order.Address2;
                rp.PayorCity = order.City;
                rp.PayorState = order.State;
                rp.PayorZip = order.Zip;

                entity.Receipt.ReceiptPayments.Add(rp);
                // Seq is the payment's 1-based position once it is in the list; for example, a
                // receipt that already had one payment gives this one Seq 2.
                rp.Seq = entity.Receipt.ReceiptPayments.Count;
                // The order's pre-payment suspense is removed once the POETA payment is attached.
                order.DeletePrePaymentSuspense();

                var poetadt = MvcApplication.DocumentTypes.FirstOrDefault(x => x.ProgramControl.NullSafeTrimToLower() == "poeta");
                if (poetadt != null)
                {
                    //Create POETA Doc using the data they sent in and passed in accountId
                    Document poeta = Document.CreateNew();
                    poeta.DocumentTypeId = poetadt.Id;
                    poeta.DocType = poetadt;
                    poeta.Category = 1;
                    // If the project account id is not in the cached list, the POETA document is
                    // still added, but none of its fields are written.
                    var account = MvcApplication.ProjectAccounts.FirstOrDefault(x => x.Id == projectAccountId);

                    if (account != null)
                    {
                        // FastMember writes each configured field of the POETA type onto the
                        // document by its FieldName. A field whose name is not one of the seven
                        // poeta_* cases is set to null.
                        ObjectAccessor wrap = ObjectAccessor.Create(poeta);
                        List<DocumentTypeField> fields = MvcApplication.DocumentTypeFields.Where(x => x.DocumentTypeId == poetadt.Id).ToList();
                        foreach (var f in fields)
                        {
                            string value = null;
                            switch (f.FieldName.NullSafeTrimToLower())
                            {
                                case "poeta_project":
                                    value = account.Project;
                                    break;
                                case "poeta_organization":
                                    value = account.Organization;
                                    break;
                                case "poeta_expenditure":
                                    value = account.Expenditure;
                                    break;
                                case "poeta_task":
                                    value = account.Task;
                                    break;
                                case "poeta_award":
                                    value = account.Award;
                                    break;
                                case "poeta_accountnumber":
                                    value = account.AccountNumber;
                                    break;
                                case "poeta_accountname":
                                    value = account.AccountName;
                                    break;
                            }
                            wrap[f.FieldName] = value;

                        }
                    }
                    //Add it to the order
                    order.Documents.Add(poeta);
                    // saveReceipt chooses between saving the receipt with its new payment or
                    // saving only the order with the new document. If the POETA document type is
                    // missing, nothing is saved and the method throws.
                    if (saveReceipt)
                        Instance().OrderService.SaveOrderReceipt(entity);
                    else Instance().OrderService.SaveOrder(order);
                }
                else
                    throw new Exception("Missing POETA Document Type");
            }
            else
                throw new Exception("Missing POETA Payment Type");
            return entity;
        }

        /// <summary>
        /// Records a payment already taken by an outside processor. It persists an unsaved cart
        /// first, replaces all receipt payments with one payment for the full balance, and marks it
        /// SUCCESS and external with the given transaction id. A blank program control falls back
        /// to "CREDIT".
        /// </summary>
        public ReceiptPostParams AddCreditCardPaymentExternal(Order cart, string tranId, bool isCart, decimal fee, string programcontrol="CREDIT")
        {

            if (programcontrol.IsEmpty())
                programcontrol = "CREDIT";
            // An unsaved cart is posted once so the receipt can be looked up by a real order id;
            // the saved order from that post is used from here on.
            if(cart.Id == 0)
            {
                ReceiptPostParams ent = PostandRetryAsNeeded(GetReceiptEntity(cart, isCart));
                cart = ent.Order;
            }
            ReceiptPostParams entity = GetReceiptEntity(cart, isCart);
            if (entity.Receipt == null)
                throw new Exception("Cart Is Empty");

            // Clearing first means the balance read below is the whole amount owed, and this
            // becomes the only payment on the receipt.
            entity.Receipt.ReceiptPayments.Clear();
            ReceiptPayment rp = ReceiptPayment.CreateNew();
            rp.Payor = entity.Order?.ContactName;
            // Payment type lookup order for "credit": an exact ProgramControl match, then
            // CREDITONLINE, then CREDITONLINEEXTERNAL. Other program controls get only the exact
            // match.
            var paymentType = MvcApplication.PaymentTypes.Where(t => t.ProgramControl.NullSafeTrim().ToLower() == programcontrol.ToLower()).FirstOrDefault();

            if (paymentType == null && programcontrol.NullSafeTrimToLower() == "credit")
                paymentType = MvcApplication.PaymentTypes.Where(t => t.ProgramControl.NullSafeTrim().ToUpper() == "CREDITONLINE").FirstOrDefault();

            if (paymentType == null && programcontrol.NullSafeTrimToLower() == "credit")
                paymentType = MvcApplication.PaymentTypes.Where(t => t.ProgramControl.NullSafeTrim().ToUpper() == "CREDITONLINEEXTERNAL").FirstOrDefault();

            rp.PayorAddress1 = entity.Order?.Address1;
            rp.PayorAddress2 = entity.Order?.Address2;
            rp.PayorCity = entity.Order?.City;
            rp.PayorState = entity.Order?.State;
            rp.PayorZip = entity.Order?.Zip;

            rp.PaymentTypeId = paymentType.Id;
            rp.GLNumberId = paymentType.GLNumberId;
            rp.PaymentAmount = entity.Balance();
            rp.ReferenceNumber = tranId;
            rp.Status = "SUCCESS";
            rp.ExternalPayment = true;
            // The token records the amount paid; for example, a balance of 25.50 gives
            // "paid:25.50".
            rp.PaymentToken = "paid:" + rp.PaymentAmount.GetValueOrDefault().ToString();

            entity.Receipt.ReceiptPayments.Add(rp);
            rp.Seq = entity.Receipt.ReceiptPayments.Count;
            // The caller's fee is stored first, and UpdateCreditCardFee then overwrites it
            // whenever the payment type has an outside-card formula.
            rp.OutsideCreditCardFee =  fee;
            UpdateCreditCardFee(rp, paymentType);
            return entity;
        }

        /// <summary>
        /// Charges the cart's whole balance to a card or eCheck. It throws when the info is null or
        /// has neither a card number nor an account number. As in the external variant, an unsaved
        /// cart is posted first and existing payments are replaced by this one.
        /// </summary>
        public ReceiptPostParams AddCreditCardPayment(Order cart, CreditCardInformation creditCardInfo, string programControl = "CREDITONLINE", bool isCart = true)
        {
            if (creditCardInfo == null || (string.IsNullOrWhiteSpace(creditCardInfo.CardNumber) && string.IsNullOrWhiteSpace(creditCardInfo.AccountNumber)))
                throw new Exception("Missing Credit Card or ECheck Info");
            // Persists an unsaved cart with a plain View save so a receipt exists for the order
            // id.
            if (cart.Id == 0)
            {
                ReceiptPostParams ent = PostandRetryAsNeeded(GetReceiptEntity(cart));
                cart = ent.Order;
            }
            ReceiptPostParams entity = GetReceiptEntity(cart, isCart);
            if (entity.Receipt == null)
                throw new Exception("Cart Is Empty");

            entity.Receipt.ReceiptPayments.Clear();
            ReceiptPayment rp = ReceiptPayment.CreateNew();
            rp.Payor = entity.Order?.ContactName;
            var paymentType = MvcApplication.PaymentTypes.Where(t => t.ProgramControl.NullSafeTrim().ToLower() == programControl.ToLower()).FirstOrDefault();
            rp.PayorAddress1 = entity.Order?.Address1;
            rp.PayorAddress2 = entity.Order?.Address2;
            rp.PayorCity = entity.Order?.City;
            rp.PayorState = entity.Order?.State;
            rp.PayorZip = entity.Order?.Zip;

            rp.PaymentTypeId = paymentType.Id;
            rp.GLNumberId = paymentType.GLNumberId;
            // Read after the payments were cleared, so this is the full amount still owed.
            rp.PaymentAmount = entity.Balance();
            rp.CreditInfo = creditCardInfo;
            rp.WebPayment = true;

            entity.Receipt.ReceiptPayments.Add(rp);
            rp.Seq = entity.Receipt.ReceiptPayments.Count;
            UpdateCreditCardFee(rp, paymentType);

            return entity;
        }

        /// <summary>
        /// Sets the payment's outside-card fee from the payment type's formula. Nothing changes
        /// when the type is null or the formula is blank.
        /// </summary>
        private void UpdateCreditCardFee(ReceiptPayment payment, PaymentType pt)
        {
            if (pt != null)
            {
                string formula = pt.OutsideCCFormula.NullSafeTrim();
                decimal ccfee = 0;
                if (!formula.IsEmpty())
                {
                    TraceLogging.LogInfo("UpdatePaymentsWithOutSideCreditCardFees: formula=" + formula);
                    // A formula containing "%" is a percentage of the payment amount; for example,
                    // "3%" on 200.00 gives 6.00. A value that does not parse gives 0.
                    if (formula.IndexOf("%") > -1)
                    {
                        formula = formula.Replace("%", "");
                        decimal.TryParse(formula, out ccfee);
                        ccfee = payment.PaymentAmount.Value * ccfee / 100;
                    }
                    else
                    {
                        // Without "%", the formula is a flat fee; for example, "2.50" gives 2.50.
                        decimal.TryParse(formula, out ccfee);
                    }
                    payment.OutsideCreditCardFee = ccfee;
                }
            }
        }

        /// <summary>
        /// Adds one payment of the given type for order.TotalFees(), optionally with an
        /// outside-card fee, and optionally saves the receipt. A null paymentType, or addIfNeeded
        /// with a zero balance, returns the entity unchanged.
        /// </summary>
        public ReceiptPostParams AddGeneralPayment(Order order, PaymentType paymentType, bool saveReceipt = false, bool isCart = true, bool addIfNeeded = false, decimal ccFee = 0)
        {
            ReceiptPostParams entity = GetReceiptEntity(order, isCart);
            decimal fee = order.TotalFees();

            bool bAddPayment = true;
            // With addIfNeeded, a receipt already fully paid gets no extra payment.
            if (addIfNeeded)
            {
                if (entity.Balance() == 0)
                    bAddPayment = false;
            }
            if (paymentType != null && bAddPayment)
            { 
                ReceiptPayment rp = ReceiptPayment.CreateNew();
                rp.Payor = order.ContactName;
                rp.PaymentTypeId = paymentType.Id;
                rp.GLNumberId = paymentType.GLNumberId;
                rp.PaymentAmount = fee;
                rp.PayorAddress1 = order.Address1;
                rp.PayorAddress2 = order.Address2;
                rp.PayorCity = order.City;
                rp.PayorState = order.State;
                rp.PayorZip = order.Zip;
                // A zero ccFee leaves OutsideCreditCardFee at whatever ReceiptPayment.CreateNew
                // set.
                if (ccFee != 0)
                    rp.OutsideCreditCardFee = ccFee;
                entity.Receipt.ReceiptPayments.Add(rp);
                rp.Seq = entity.Receipt.ReceiptPayments.Count;
                entity.Order.DeletePrePaymentSuspense();
                

                if (saveReceipt)
                    Instance().OrderService.SaveOrderReceipt(entity);
            
            }
            return entity;
        }

       
        /// <summary>
        /// Pays the full cart balance from the agent's escrow account. It throws before any work
        /// when AgentCanPayCartWithEscrow is false. The same persist, clear and replace sequence as
        /// the card payments follows.
        /// </summary>
        public ReceiptPostParams AddEscrowPayment(Order cart, bool saveReceipt = false, bool isCart = true)
        {
            // The escrow check runs on the cart as passed in, before any first save of an unsaved
            // cart.
            if (!AgentCanPayCartWithEscrow(cart))
                throw new Exception("Agent Cannot pay cart");
            if (cart.Id == 0)
            {
                ReceiptPostParams ent = PostandRetryAsNeeded(GetReceiptEntity(cart));
                cart = ent.Order;
            }
            ReceiptPostParams entity = GetReceiptEntity(cart, isCart);
            if (entity.Receipt == null)
                throw new Exception("Cart Is Empty");

            entity.Receipt.ReceiptPayments.Clear();
            ReceiptPayment rp = ReceiptPayment.CreateNew();
            rp.Payor = entity.Order?.ContactName;
            // The escrow payment type is found by ProgramControl "escrow", ignoring case and
            // surrounding spaces.
            var paymentType = MvcApplication.PaymentTypes.Where(t => t.ProgramControl.NullSafeTrim().ToLower() == "escrow").FirstOrDefault();
            
            rp.PaymentTypeId = paymentType.Id;
            rp.GLNumberId = paymentType.GLNumberId;
            rp.PaymentAmount = entity.Balance();
            rp.PayorAddress1 = entity.Order?.Address1;
            rp.PayorAddress2 = entity.Order?.Address2;
            rp.PayorCity = entity.Order?.City;
            rp.PayorState = entity.Order?.State;
            rp.PayorZip = entity.Order?.Zip;

            entity.Receipt.ReceiptPayments.Add(rp);
            rp.Seq = entity.Receipt.ReceiptPayments.Count;
            // Suspense is removed from entity.Order, the order held by the fetched entity.
            entity.Order.DeletePrePaymentSuspense();

            if (saveReceipt)
            {
                Instance().OrderService.SaveOrderReceipt(entity);
            }
            return entity;
        } 


        /// <summary>
        /// True when the cart has a positive AgentId, the agent may pay by escrow, and the escrow
        /// balance minus the cart balance stays at or above the agent's minimum. Missing nullable
        /// values count as false or 0.
        /// </summary>
        public bool AgentCanPayCartWithEscrow(Order cart)
        {
            if (cart == null || cart.AgentId.GetValueOrDefault(0L) <= 0)
                return false;
            var ent = GetReceiptEntity(cart);
            Agent a = Agent.GetById(cart.AgentId.GetValueOrDefault(0L));
            // For example, escrow 500, cart balance 120 and minimum 300 give 380, which is at
            // least 300, so true; with a minimum of 400 the result is false.
            if (a.CanEscrowPayment.GetValueOrDefault(false) && a.EscrowBalance.GetValueOrDefault(0) - ent.Balance() >= a.MinAllowedEscrowBalance.GetValueOrDefault(0))
                return true;
            return false;
        }
        /// <summary>
        /// Returns 0 for a null cart or an agent id of 0 or less, and otherwise the agent's escrow
        /// balance, or 0 when that balance is unset.
        /// </summary>
        public decimal AgentEscrowBalance(Order cart)
        {
            if (cart == null || cart.AgentId.GetValueOrDefault(0L) <= 0)
                return 0;
            Agent a = Agent.GetById(cart.AgentId.GetValueOrDefault(0L));
            return a.EscrowBalance.GetValueOrDefault(0);
        }

        /// <summary>
        /// Same guard as AgentEscrowBalance, returning the agent's minimum allowed escrow balance.
        /// </summary>
        public decimal AgentEscrowBalanceMinimum(Order cart)
        {
            if (cart == null || cart.AgentId.GetValueOrDefault(0L) <= 0)
                return 0;
            Agent a = Agent.GetById(cart.AgentId.GetValueOrDefault(0L));
            return a.MinAllowedEscrowBalance.GetValueOrDefault(0);
        }
        /// <summary>
        /// Reports only the agent's escrow permission, without comparing balances.
        /// </summary>
        public bool AgentCanEscrow(Order cart)
        {
            if (cart == null || cart.AgentId.GetValueOrDefault(0L) <= 0)
                return false;
            Agent a = Agent.GetById(cart.AgentId.GetValueOrDefault(0L));
            return a.CanEscrowPayment.GetValueOrDefault(false);
        }

        /// <summary>
        /// Attaches a new fee looked up by code, ignoring case, then has FeeCalculation check it
        /// and recalculates the document. An unknown code leaves FeeId null.
        /// </summary>
        public void AddFee(Document doc, string feeName)
        {
            DocumentFee fee = DocumentFee.CreateNew();

            // Only the first fee with a matching code is used.
            var f = MvcApplication.Fees.FirstOrDefault(x => string.Equals(x.Code, feeName, StringComparison.CurrentCultureIgnoreCase));
            fee.FeeId = f?.Id;
            doc.DocumentFees.Add(fee);
            DomainServiceCalls.CheckDocumentFee(fee);
            doc.UpdateFees();
        }

        /// <summary>
        /// Like AddFee(doc, feeName), but it also sets the quantity after the fee check and before
        /// the recalculation; a null quantity leaves the quantity as the check set it.
        /// </summary>
        public void AddFee(Document doc, string feeName, decimal? quantity)
        {
            DocumentFee fee = DocumentFee.CreateNew();
            var f = MvcApplication.Fees.Find(x => string.Equals(x.Code, feeName, StringComparison.CurrentCultureIgnoreCase));
            fee.FeeId = f?.Id;
            doc.DocumentFees.Add(fee);
            DomainServiceCalls.CheckDocumentFee(fee);
            // Convert.ToInt32 rounds halves to the even integer, so 2.5 becomes 2 and 3.5 becomes
            // 4 before the value is stored back as a decimal.
            if (quantity.HasValue)
                fee.Quantity = Convert.ToInt32(quantity);
            doc.UpdateFees();
        }

        /// <summary>
        /// Changes the quantity of the document's first fee and recalculates; the document must
        /// already hold at least one fee.
        /// </summary>
        public void UpdateFee(Document doc, decimal quantity)
        {
            DocumentFee fee = doc.DocumentFees[0];
            InitFeeCalculationClass(false);
            FeeCalculation.CheckDocumentFee(fee);
            fee.Quantity = quantity;
            doc.UpdateFees();
        }

        /// <summary>
        /// Changes the quantity of a given fee, which should belong to doc so that UpdateFees picks
        /// up the change.
        /// </summary>
        public void UpdateFee(Document doc, DocumentFee fee, decimal quantity)
        {
            InitFeeCalculationClass(false);
            FeeCalculation.CheckDocumentFee(fee);
            fee.Quantity = quantity;
            doc.UpdateFees();
        }




        #endregion ECommerce

        #region Images
        /// <summary>
        /// Delegates to the order service, which decides whether the document image is watermarked
        /// for this user and web user.
        /// </summary>
        public bool ShouldShowWatermarkOnImage(long docId, long userId, long webuserId)
        {
            return OrderService.ShouldShowWatermarkOnImage(docId, userId, webuserId);
        }
        #endregion Images

        #region Login and Rights

        /// <summary>
        /// Backing store is the application-wide HttpRuntime cache, so every request and user
        /// shares one settings retriever. Assigning null removes the entry.
        /// </summary>
        private Setting.Retriever _settingRetriever
        {
            get { return HttpRuntime.Cache["Current.SettingRetrieve"] as Setting.Retriever; }
            set
            {
                if (value != null)
                    HttpRuntime.Cache["Current.SettingRetrieve"] = value;
                else
                    HttpRuntime.Cache.Remove("Current.SettingRetrieve");
            }
        }

        /// <summary>
        /// Builds the retriever from MvcApplication.Settings on first read, or after the entry was
        /// cleared, and caches it.
        /// </summary>
        public Setting.Retriever GetSettingValue
        {
            get
            {
                if (_settingRetriever == null)
                    _settingRetriever = new Setting.Retriever(MvcApplication.Settings);
                return _settingRetriever;
            }
            // Any assignment, whatever the value, clears the cached retriever, so the next read
            // rebuilds it from current settings.
            set
            {
                _settingRetriever = null;
            }
        }

        /// <summary>
        /// Application-wide cached lookup retriever, with the same null-removes behaviour as
        /// _settingRetriever.
        /// </summary>
        private LookupListRetriever _lookupRetriever
        {
            get { return HttpRuntime.Cache["Current.LookupRetriever"] as LookupListRetriever; }
            set
            {
                if (value != null)
                    HttpRuntime.Cache["Current.LookupRetriever"] = value;
                else
                    HttpRuntime.Cache.Remove("Current.LookupRetriever");
            }
        }

        /// <summary>
        /// Created from MvcApplication.Lookups when the cache has none; assigning any value clears
        /// it.
        /// </summary>
        public LookupListRetriever LookupRetriever
        {
            get
            {
                if (_lookupRetriever == null)
                {
                    _lookupRetriever = new LookupListRetriever(MvcApplication.Lookups);
                }
                return _lookupRetriever;
            }
            set
            {
                _lookupRetriever = null;
            }
        }

        /// <summary>
        /// The enum overload sends the enum member's name as the permission string.
        /// </summary>
        public bool DoesHavePermission(RightConstants permission, long userId)
        {
            return RightService.DoesHavePermission(permission.ToString(), userId);
        }

        public bool DoesHavePermission(string permission, long userId)
        {
            return RightService.DoesHavePermission(permission, userId);
        }

        /// <summary>
        /// Caches each answer in the session under "Permission_" + permission + "_" + userId; for
        /// example, permission "Edit" for user 5 uses "Permission_Edit_5". Later calls in the same
        /// session return the cached value without asking the rights service.
        /// </summary>
        public bool CurrentUserHasPermission(string permission)
        {
            bool hasPermission = false;
            // The user id comes from the session's "userId" entry, not from "webuserId" used by
            // ActiveWebUserId.
            if (HttpContext.Current.Session["Permission_" + permission + "_" + HttpContext.Current.Session["userId"]] == null)
            {
                hasPermission = RightService.DoesHavePermission(permission, Convert.ToInt32(HttpContext.Current.Session["userId"]));
                HttpContext.Current.Session["Permission_" + permission + "_" + HttpContext.Current.Session["userId"]] = hasPermission;
            }
            else
                hasPermission = (bool)HttpContext.Current.Session["Permission_" + permission + "_" + HttpContext.Current.Session["userId"]];
            return hasPermission;
        }


        /// <summary>
        /// The properties below read values straight from the current service connection.
        /// </summary>
        public LandmarkConnection ServiceAgentActiveConnection
        {
            get
            {
                return GlobalConnectionSingleton.GetInstance().ActiveConnection;
            }
        }

        public string CurrentConnectionName
        {
            get
            {
                return ServiceAgentActiveConnection.FriendlyConnectionName;
            }
        }
        public string CurrentLoggedInUser
        {
            get
            {
                return ServiceAgentActiveConnection.UserName;
            }
        }

        public string GetDefaultLocation
        {
            get
            {
                return ServiceAgentActiveConnection.DefaultLocation;
            }
        }
        public string GetAllowAnonymousShoppingCart
        {
            get
            {
                return ServiceAgentActiveConnection.AllowAnonymousShoppingCart;
            }
        }
        public string GetAllowAnonymousPrint
        {
            get
            {
                return ServiceAgentActiveConnection.AllowAnonymousPrint;
            }
        }

        public bool GetAllowAnonymousServiceRequest
        {
            get
            {
                return ServiceAgentActiveConnection.AllowAnonymousServiceRequest;
            }
        }

        /// <summary>
        /// False when WebUsesGeorgiaTabels is missing or does not parse as a boolean.
        /// </summary>
        public bool UseGeorgiaTabels
        {
            get
            {
                bool b = false;
                bool.TryParse(ServiceAgentActiveConnection.WebUsesGeorgiaTabels, out b);
                return b;
            }
        }

        public string WebUsesGeorgiaTabels
        {
            get
            {
                return ServiceAgentActiveConnection.WebUsesGeorgiaTabels;
            }
        }

        /// <summary>
        /// The settings cache is cleared after logging on so settings are rebuilt for the new
        /// connection on the next read.
        /// </summary>
        public LandmarkConnection Logon(LandmarkConnection connection)
        {
            LandmarkConnection conn = GlobalConnectionSingleton.GetInstance().Logon(connection, true);
            _settingRetriever = null;
            return conn;
        }
        /// <summary>
        /// Replaces the active connection from its XML form and clears the cached settings for the
        /// same reason as Logon.
        /// </summary>
        public void SetActiveConnection(string connection)
        {
            GlobalConnectionSingleton.GetInstance().SetActiveConnectionFromXML(connection);
            _settingRetriever = null;
        }
        /// <summary>
        /// Returns the active connection as XML, the form that SetActiveConnection accepts.
        /// </summary>
        public string GetActiveConnection()
        {
            return GlobalConnectionSingleton.GetInstance().ActiveConnection.ToXML();
        }


        #endregion

        #region service Calls

        /// <summary>
        /// Every service property below returns this one proxy from ProxyLocator, typed as a
        /// different interface; ILandmarkPresentationServices implements them all.
        /// </summary>
        ILandmarkPresentationServices Service
        {
            get
            {
                return ProxyLocator.Service();
            }
        }

        public IAbbreviationApplicationService AbbreviationService
        {
            get
            {
                return Service;
            }
        }

        public IBookTypeManagementService BookTypeService
        {
            get
            {
                return Service;
            }
        }

        public IDocumentTypeManagementService DocTypeService
        {
            get
            {
                return Service;
            }
        }

        public IFeeManagementService FeeService
        {
            get
            {
                return Service;
            }
        }

        public IOrderService OrderService
        {
            get
            {
                return Service;
            }
        }

        public IDocumentInfoService DocumentInfoService
        {
            get
            {
                return Service;
            }
        }

        public IQueryManagementservice QueryService
        {
            get
            {
                return Service;
            }
        }
        
        public IRoleManagementService RoleService
        {
            get
            {
                return Service;
            }
        }

        public ISearchService SearchService
        {
            get
            {
                return Service;
            }
        }

        public IRightsManagementService RightService
        {
            get
            {
                return Service;
            }
        }

        public IGlobalService GlobalService
        {
            get
            {
                return Service;
            }
        }

        public IWorkerService WorkerService
        {
            get
            {
                return Service;
            }
        }

        public IERecordService ERecordService
        {
            get
            {
                return Service;
            }
        }

        public IAlphaIndexService AlphaIndexService
        {
            get
            {
                return Service;
            }
        }

        public IWebUserManagementService WebUserService
        {
            get
            {
                return Service;
            }
        }

        #endregion service Calls


        /// <summary>
        /// Keeps the first receipt payment and its card details when that payment carries
        /// CreditInfo, so PostandRetryAsNeeded can put them back after a reload. Otherwise both ref
        /// values stay null.
        /// </summary>
        private static void SaveCreditCardInfoInCaseRollbackRequired(ReceiptPostParams entity, ref CreditCardInformation saveCreditInfo, ref ReceiptPayment saveReceiptPayments)
        {
            if (entity.Receipt != null && entity.Receipt.ReceiptPayments != null && entity.Receipt.ReceiptPayments.Count > 0)
            {
                ReceiptPayment payment = entity.Receipt.ReceiptPayments.FirstOrDefault();
                if (payment != null && payment.CreditInfo != null)
                {
                    saveCreditInfo = payment.CreditInfo;
                    saveReceiptPayments = payment;
                }
            }
        }

        /// <summary>
        /// Saves the receipt through the order service and retries on failure. With
        /// DefaultNumberofRetries N, a failing save is attempted up to N+1 times; for example, N=3
        /// gives attempts 0 to 3. A non-empty ProcessMessage from the save counts as a card error
        /// and is returned on the receipt without retrying. When the save ends up failing, it
        /// throws; if the reload steps fail, it instead returns the entity with BadStateError set.
        /// allowUserRetry is not used.
        /// </summary>
        public static ReceiptPostParams PostandRetryAsNeeded(ReceiptPostParams entity, bool allowUserRetry=false)
        {
            CreditCardInformation saveCreditInfo = null;
            ReceiptPayment saveReceiptPayment = null;
            // The card details must be captured before the first save, because the reload path
            // below replaces the receipt with one read from storage.
            SaveCreditCardInfoInCaseRollbackRequired(entity, ref saveCreditInfo, ref saveReceiptPayment);
            int i1 = 0;
            int i = 0;

            bool badCreditCardMessage = false;

            // i counts save attempts and i1 counts reload attempts; both go into RetriesPerformed
            // depending on how the loop ends.
            while (true)
            {
                try
                {
                    TraceLogging.LogInfo("Calling SaveOrderReceipt  iNumRetrysPerformed = " + i.ToString() + " ********");
                    entity = Instance().OrderService.SaveOrderReceipt(entity);
                    // A processing message is raised as an exception so it goes through the same
                    // reload handling as a failed save.
                    if (!entity.Receipt.ProcessMessage.IsEmpty())
                    {
                        badCreditCardMessage = true;
                        TraceLogging.LogInfo("CreditCardException: "+entity.Receipt.ProcessMessage);
                        throw new Exception(entity.Receipt.ProcessMessage);
                    }

                    break;
                }
                catch (Exception e)
                {
                    // For GLOperation values above View, such as the Post that CheckoutCart sets,
                    // a failure reloads both the order and its receipt before anything else
                    // happens. View saves skip this.
                    if (entity.GLOperation > ReceiptGLOperation.View)
                    {
                        TraceLogging.LogInfo("Data In Bad State Exception="+e.ToString());
                        try
                        {
                            i1 = 0;
                            // Each reload loop retries immediately, with no delay, up to
                            // DefaultNumberofRetries extra attempts, then rethrows to the outer
                            // catch.
                            while (true)
                            {
                                try
                                {
                                    // The reloaded order replaces the first entry of Orders, and
                                    // the receipt below is looked up by that order's id.
                                    entity.Orders[0] = Instance().OrderService.GetOrder(entity.Order.Id, false);
                                    entity.DataReloaded = true;
                                    TraceLogging.LogInfo("Data In Bad State - Reloaded Order");
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    if (i1 < TimeDelay.DefaultNumberofRetries)
                                    {
                                        TraceLogging.LogInfo("Data In Bad State - Retry Load Order #"+i1.ToString()+" Exception="+ex.ToString());
                                        i1++;
                                    }
                                    else
                                    {
                                        throw new Exception(ex.Message, ex);
                                    }
                                }
                            }
                            i1 = 0;
                            while (true)
                            {
                                try
                                {
                                    TraceLogging.LogInfo("Data In Bad State - Reloaded Everything");
                                    // The receipt is read again from storage so the retry starts
                                    // from the stored state.
                                    entity.Receipt = Instance().OrderService.GetReceiptForOrder(entity.Order == null ? 0L : entity.Order.Id,false);
                                    entity.DataReloaded = true;

                                    // If the reloaded receipt has no payments, the saved payment
                                    // is added back. Otherwise the saved card details are put on
                                    // every payment it has.
                                    if (entity.Receipt.ReceiptPayments.Count == 0 && saveReceiptPayment != null)
                                        entity.Receipt.ReceiptPayments.Add(saveReceiptPayment);
                                    else if (saveCreditInfo != null)
                                    {
                                        foreach (ReceiptPayment payment in entity.Receipt.ReceiptPayments)
                                            payment.CreditInfo = saveCreditInfo;
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    if (i1 < TimeDelay.DefaultNumberofRetries)
                                    {
                                        TraceLogging.LogInfo("Data In Bad State - Retry Load Receipt #"+i1.ToString()+" Exception="+ex.ToString());
                                        i1++;
                                    }
                                    else
                                    {
                                        throw new Exception(ex.Message, ex);
                                    }
                                }
                            }
                        }
                        catch (Exception e2)
                        {
                            // A reload that keeps failing ends the method without throwing. The
                            // caller sees BadStateError and a message, and RetriesPerformed holds
                            // the reload attempt count.
                            TraceLogging.LogInfo("Failure Due To Failure To Reload Order  Exception="+e2.ToString());
                            entity.RetriesPerformed = i1;
                            entity.PostExceptionMessage = "Failure To Reload Exception=" + e2.Message;
                            entity.BadStateError = true;                            
                            return entity;
                        }
                    }
                    // Card errors are not retried: the message goes on the current receipt, which
                    // is the reloaded one when a reload happened, and the entity is returned.
                    if(badCreditCardMessage)
                    {
                        entity.Receipt.ProcessMessage = e.Message;
                        return entity;
                    }
                    // Other failures wait through TimeDelay.ProcessTimeDelay with the attempt
                    // number and loop back to save again.
                    if (i < TimeDelay.DefaultNumberofRetries)
                    {
                        TraceLogging.LogInfo("PerformLoadTest - Retry iNumRetrysPerformed="+i.ToString()+" Exception="+e.ToString());
                        i++;
                        TimeDelay.ProcessTimeDelay(i);
                    }
                    else
                    {
                        TraceLogging.LogInfo("Test Skipped Due To Exceed Retrys  Exception="+e.ToString());
                        entity.RetriesPerformed = i;
                        entity.PostExceptionMessage = "Exceed Retrys Exception=" + e.ToString();
                        // Once the retries are used up, only the original message is rethrown;
                        // RetriesPerformed and PostExceptionMessage were set on the local entity
                        // first.
                        throw new Exception(e.Message);
                    }
                }
            }
            // On success, RetriesPerformed records how many failed attempts came before it, and
            // the message is cleared.
            entity.RetriesPerformed = i;
            entity.PostExceptionMessage = "";
            return entity;
        }

        /// <summary>
        /// Sends mail with the SMTP settings from the cached settings. Nothing is sent when they
        /// are null. A non-null byte array is sent as a single attachment named attachmentName.
        /// </summary>
        public static void SendEMail(string toEMailAddress, string toName, string subject, string body, bool EmailBodyIsHtml = false, byte[] ba = null, string attachmentName = "")
        {
            SMTPSettings smtpSettings = Instance().GetSettingValue.GetSMTPSettings();
            if (smtpSettings != null)
            {
                if (ba == null)
                {
                    EmailClient.SendEmail(
                    toEMailAddress,
                    toName,
                    subject,
                    body, smtpSettings, EmailBodyIsHtml);
                }
                else
                {
                    // The byte array is wrapped in a MemoryStream for the attachment.
                    System.Net.Mail.Attachment att = new System.Net.Mail.Attachment(new MemoryStream(ba), attachmentName);
                    System.Net.Mail.Attachment[] atts = new System.Net.Mail.Attachment[] { att };
                    EmailClient.SendEmail(toEMailAddress, toName, subject, body, atts, smtpSettings, EmailBodyIsHtml);
                }
            }
        }

        /// <summary>
        /// Static map shared by all requests, keyed "ssrs" and "crystal", each holding one report
        /// model object created when the class is first used.
        /// </summary>
        static Dictionary<string, IReportModel> _reportModels = new Dictionary<string, IReportModel>() { { "ssrs", new LandmarkWeb.Models.SSRSReportsModel() }, { "crystal",new LandmarkWeb.Models.CrystalReportsRun() } };
        public static Dictionary<string, IReportModel> ReportModels
        {
            get
            {
                return _reportModels;
            }
        }

        /// <summary>
        /// Uses the configured button text when it is not empty; otherwise it builds "Receive Email
        /// to Edit " followed by the fraud-alert title setting.
        /// </summary>
        public string FraudAlertEmailButtonText
        {
            get
            {
                if(!Instance().GetSettingValue.PropertyFraudAlertSendEmailButtonText.IsEmpty())
                    return Instance().GetSettingValue.PropertyFraudAlertSendEmailButtonText;
                else
                    return "Receive Email to Edit " + Instance().GetSettingValue.PropertyFraudAlertTitle;
            }
        }
    }
}
