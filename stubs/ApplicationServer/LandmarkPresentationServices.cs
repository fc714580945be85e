// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Landmark.Application.MainModule.SearchManagementService;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Imaging;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using Landmark.Services.SmartSearch;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// The application server's services over the in-memory store. A report whose
    /// ProgramControl the stand-in has no rows for, and a query's combo list (no seeded query
    /// has one), throw NotSupportedException.
    /// </summary>
    internal sealed partial class LandmarkPresentationServices : ILandmarkPresentationServices
    {
        /// <summary>
        /// OrderSource of the one open cart order of a web user.
        /// </summary>
        internal const string CartOrderSource = "WEBCART";

        private static DataStore Store
        {
            get { return DataStore.Instance; }
        }

        private static NotSupportedException NotSeeded()
        {
            return new NotSupportedException("the application server stand-in has no data for this");
        }

        internal static bool SameText(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        #region IBookTypeManagementService

        public List<BookType> BookTypeList()
        {
            return Store.GetAll<BookType>();
        }

        #endregion

        #region IDocumentTypeManagementService

        public List<DocumentType> GetOnlyDocumentTypes()
        {
            return Store.GetAll<DocumentType>();
        }

        public DocumentType GetDocumentTypeByCode(string code)
        {
            return Store.FirstOrDefault<DocumentType>(x => SameText(x.Code, code));
        }

        public List<DocumentTypeField> GetDocumentTypeFieldsByDocTypeId(long documentTypeId)
        {
            return Store.Find<DocumentTypeField>(x => x.DocumentTypeId == documentTypeId);
        }

        #endregion

        #region IFeeManagementService

        public List<Fee> GetAllFees()
        {
            return Store.GetAll<Fee>();
        }

        #endregion

        #region IGlobalService

        /// <summary>
        /// The store has no schema to bring up to date.
        /// </summary>
        public void PerformDBUpdate()
        {
        }

        public Setting GetSettingByKey(string key)
        {
            return Store.FirstOrDefault<Setting>(x => SameText(x.SettingName, key));
        }

        public DateTime? GetCurrentDateTime()
        {
            return DateTime.Now;
        }

        public void LogMessage(string source, string message, string category, string severity)
        {
            Store.Add(new LogEntry
            {
                LogDate = DateTime.Now,
                Source = source,
                Message = message,
                Category = category,
                Severity = severity
            });
        }

        #endregion

        #region IRightsManagementService

        public bool DoesHavePermission(string rightName, long userId)
        {
            return Store.FirstOrDefault<UserRight>(x => x.UserId == userId && SameText(x.RightName, rightName)) != null;
        }

        public List<Agent> GetAllAgents()
        {
            return Store.GetAll<Agent>();
        }

        public List<User> GetAllUsers()
        {
            return Store.GetAll<User>();
        }

        public List<User> GetAllUserRightsRole()
        {
            return Store.GetAll<User>();
        }

        public WebUser GetByEMail(string email)
        {
            return Store.FirstOrDefault<WebUser>(x => SameText(x.Email, email));
        }

        public List<Right> GetExclusionRightsForBooks()
        {
            return Store.Find<Right>(x => (x.RightName ?? string.Empty).Trim().StartsWith("exclusionright_book_", StringComparison.OrdinalIgnoreCase));
        }

        public List<UserPreference> GetLoggedInUserPreferences()
        {
            long userId = GlobalConnectionSingleton.GetInstance().ActiveConnection.UserID;
            return Store.Find<UserPreference>(x => x.UserId == userId);
        }

        public void SaveUserPreference(string key, string value)
        {
            SaveUserPreference(key, value, null);
        }

        public void SaveUserPreference(string key, string value, string category)
        {
            long userId = GlobalConnectionSingleton.GetInstance().ActiveConnection.UserID;
            UserPreference preference = Store.FirstOrDefault<UserPreference>(x => x.UserId == userId && SameText(x.PreferenceName, key))
                ?? new UserPreference { UserId = userId, PreferenceName = key };
            preference.PreferenceValue = value;
            if (category != null)
                preference.Category = category;
            Store.Save(preference);
        }

        #endregion

        #region IQueryManagementservice

        public List<Query> GetAllQueries()
        {
            return Store.GetAll<Query>();
        }

        public List<LookupListComboItem> GetComboListItems(string comboListValue)
        {
            throw NotSeeded();
        }

        #endregion

        #region IOrderService: orders

        public Order GetOrder(long orderId, bool bIsOnFile = false, bool a_IncludeSuspenses = true)
        {
            Order order = Store.GetById<Order>(orderId);
            if (order != null && !a_IncludeSuspenses)
                order.Suspenses = new List<Suspense>();
            return order;
        }

        /// <summary>
        /// Stores the order with its documents and fees (new ones get their Ids) and hands
        /// back the stored copy.
        /// </summary>
        public Order SaveOrder(Order order)
        {
            order.ModifyDate = DateTime.Now;
            Store.Save(order);
            return Store.GetById<Order>(order.Id);
        }

        /// <summary>
        /// The web user's open cart; an empty one is made and stored when there is none.
        /// </summary>
        public Order GetWebUserCartOrder(long webUserId)
        {
            Order cart = Store.Find<Order>(x => x.WebUserId == webUserId && SameText(x.OrderSource, CartOrderSource) && !x.IsPosted())
                .OrderBy(x => x.Id)
                .FirstOrDefault();
            if (cart != null)
                return cart;

            cart = NewWebUserOrder(Store.GetById<WebUser>(webUserId), CartOrderSource);
            cart.WebUserId = webUserId;
            Store.Add(cart);
            return Store.GetById<Order>(cart.Id);
        }

        /// <summary>
        /// A new (unsaved) order of the source, made by the default log-on for the web user if any.
        /// </summary>
        private static Order NewWebUserOrder(WebUser webUser, string source)
        {
            Order order = new Order
            {
                OrderSource = source,
                CreateByUserId = GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID
            };
            if (webUser != null)
            {
                order.WebUserId = webUser.Id;
                order.AgentId = webUser.AgentId;
                order.ContactName = (webUser.FirstName + " " + webUser.LastName).Trim();
                order.Email = webUser.Email;
            }
            return order;
        }

        public Order GetWebUserOrderById(long orderId)
        {
            return Store.GetById<Order>(orderId);
        }

        /// <summary>
        /// The web user's cart orders (the recorded documents bought) made between the two dates.
        /// </summary>
        public List<Order> GetWebUserOrders(long webUserId, DateTime fromDate, DateTime toDate)
        {
            return Store.Find<Order>(x => x.WebUserId == webUserId && SameText(x.OrderSource, CartOrderSource) && x.CreateDate >= fromDate && x.CreateDate <= toDate);
        }

        public Order GetOrderById_EscrowEmailUSPS(long orderId)
        {
            return Store.GetById<Order>(orderId);
        }

        public Order GetOrderById_OneTimeDownload(long orderId)
        {
            return Store.GetById<Order>(orderId);
        }

        public Order GetOrderById_ReceiptIndex(long orderId)
        {
            return Store.GetById<Order>(orderId);
        }

        /// <summary>
        /// The order with its documents whose images are shown: a line that bought a recorded
        /// document gives that document.
        /// </summary>
        public Order GetOrderForWebImagesById(long orderId)
        {
            Order order = Store.GetById<Order>(orderId);
            if (order != null)
                order.Documents = order.Documents.Select(x => x.SearchDocumentId.GetValueOrDefault() > 0 ? StoredDocument(x.SearchDocumentId.Value) : x).Where(x => x != null).ToList();
            return order;
        }

        public List<long> GetWebAccountUsersIds(long parentWebUserId)
        {
            // The account's users: the account itself and its sub-accounts.
            return Store.Find<WebUser>(x => x.Id == parentWebUserId || x.MasterAccountId == parentWebUserId).Select(x => x.Id).ToList();
        }

        /// <summary>
        /// The recorded documents bought on posted orders of the web user between the two
        /// dates; a searchDocumentId above 0 keeps only that document.
        /// </summary>
        public List<long> GetPurchasedDocumentSearchIdForAccount(long webUserId, DateTime fromDate, DateTime toDate, long searchDocumentId)
        {
            return Store.Find<Order>(x => x.WebUserId == webUserId && x.IsPosted() && x.CreateDate.Date >= fromDate.Date && x.CreateDate.Date <= toDate.Date)
                .SelectMany(x => x.Documents)
                .Where(x => x.SearchDocumentId.GetValueOrDefault() > 0 && (searchDocumentId <= 0 || x.SearchDocumentId == searchDocumentId))
                .Select(x => x.SearchDocumentId.Value)
                .Distinct()
                .ToList();
        }

        public bool IsOrderPendingCompletion(Order order, QueueItemType queueItemType)
        {
            return Store.Find<Queue>(x => x.OrderId == order.Id && x.QueueItemType == queueItemType && !x.CompleteDate.HasValue).Count > 0;
        }

        public void PutOrderInQIfNeeded(Order order, QueueItemType queueItemType)
        {
            if (IsOrderPendingCompletion(order, queueItemType))
                return;
            Queue item = Queue.CreateNew();
            item.OrderId = order.Id;
            item.QueueItemType = queueItemType;
            Store.Add(item);
        }

        public void PerformPurgeForOrderById(long orderId)
        {
            Order order = Store.GetById<Order>(orderId);
            if (order != null)
                Store.Delete(order);
        }

        #endregion

        #region IOrderService: receipts and payments

        public Receipt GetReceiptForOrder(Order order)
        {
            return GetReceiptForOrder(order == null ? 0L : order.Id, false);
        }

        public Receipt GetReceiptForOrder(long orderId, bool getExtras = false)
        {
            return Store.FirstOrDefault<Receipt>(x => x.OrderId == orderId);
        }

        /// <summary>
        /// The stand-in card vendor keeps no card tokens.
        /// </summary>
        public bool VendorSupportsTokensForPayments()
        {
            return false;
        }

        /// <summary>
        /// The stand-in card vendor declines: the receipt carries the decline.
        /// </summary>
        public void GetTokenFromProvider(ReceiptPayment payment, Receipt receipt, Order order)
        {
            receipt.ProcessMessage = DeclinedMessage;
        }

        #endregion

        #region IOrderService: documents and images

        /// <summary>
        /// The document with its order, as the server loads it (the site reads the submitting agent from it).
        /// </summary>
        public Document GetDocumentById(long documentId)
        {
            Document doc = Store.GetById<Document>(documentId);
            if (doc != null && doc.OrderId > 0)
                doc.Order = Store.GetById<Order>(doc.OrderId);
            return doc;
        }

        public DocumentGA GetDocumentGAById(long documentId)
        {
            return Store.GetById<DocumentGA>(documentId);
        }

        #endregion

        #region IWorkerService

        public void FraudAlertUnsubscribe(string email)
        {
            foreach (FraudAlert alert in Store.Find<FraudAlert>(x => SameText(x.EMail, email)))
                Store.Delete(alert);
        }

        #endregion

        #region ISearchService

        public List<Document> GetSearchDocumentsForOrderHistory(List<long> documentIds)
        {
            return documentIds.Distinct().Select(StoredDocument).Where(x => x != null).ToList();
        }

        #endregion

    }
}
