using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using LandmarkWeb.Models.ECommerce;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Properties to display the eCommerce buttons on View and Cart pages.
    /// 
    ///  These values will determine if:
    ///  
    ///          showDocumentImage
    ///          showPrintMyListButton
    ///          showPrintAndPreviewButton
    ///          showViewThisImageButton
    /// 
    /// </summary>
    public class ShowViewThisImageProperties
    {
        /// <summary>
        /// These are sentinel bank sizes that mean "unlimited". Code elsewhere compares the bank to
        /// them exactly, so they must not be confused with real quantities.
        /// </summary>
        public const int UnlimitedBank                          = 999999;
        public const int UnlimitedBankCorporate                 = 888888;

        public const string SeltaraCounty                       = "seltara";
        public const string Ixrelin                                = "ixrelin";
        public const string PritatorDalvaro                       = "pritatorkansas";
        public const string AlmeRix = "almerix";

        /// <summary>
        /// "na" means the page did not decide this flag. It is different from "true" and "false".
        /// </summary>
        public const string NotApplicable                       = "na";

        /// <summary>
        /// Should the document image be shown?
        /// </summary>
        public string showDocumentImage { get; set; }

        /// <summary>
        /// Should the printMyList button be shown?
        /// </summary>
        public string showPrintMyListButton { get; set; }

        /// <summary>
        /// Should the printAndPreview button be shown?
        /// </summary>
        public string showPrintAndPreviewButton { get; set; }

        /// <summary>
        /// Should the view this image button be shown?
        /// </summary>
        public string showViewThisImageButton { get; set; }

        /// <summary>
        /// Should the view this image button be enabled?
        /// </summary>
        public string enableViewThisImageButton { get; set; }

        /// <summary>
        /// This property will be the text that is shown on the cashier or view page (if clerk present)
        /// </summary>
        public string showViewThisImageText { get; set; }

        public string showAddToCartButton { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ShowViewThisImageProperties()
        {
            // Every flag starts as "na". Paths that return early leave the flags they do not touch
            // at this value.
            this.enableViewThisImageButton = this.showAddToCartButton = this.showViewThisImageButton = this.showPrintAndPreviewButton = this.showPrintMyListButton = this.showDocumentImage = NotApplicable;
            showViewThisImageText = string.Empty;
        }

        /// <summary>
        /// Not logged on properties
        /// </summary>
        public void NotLoggedOn()
        {
            // The flags are stored as lower-case strings ("false") so the page can use them
            // directly. The add-to-cart flag is left as "na".
            this.enableViewThisImageButton = this.showViewThisImageButton = this.showPrintAndPreviewButton = this.showPrintMyListButton = this.showDocumentImage = false.ToString().ToLower();

            showAddToCartButton = NotApplicable;
        }

        /// <summary>
        /// Set Properties
        /// </summary>
        /// <param name="showDocumentImage"></param>
        /// <param name="showPrintMyListButton"></param>
        /// <param name="showPrintAndPreviewButton"></param>
        /// <param name="showViewThisImageButton"></param>
        /// <param name="enableViewThisImageButton"></param>
        /// <param name="showViewThisImageText"></param>
        public void Set(bool showDocumentImage, bool showPrintMyListButton, bool showPrintAndPreviewButton, bool showViewThisImageButton, bool enableViewThisImageButton, string showViewThisImageText, string showAddToCartButton)
        {
            this.showDocumentImage = showDocumentImage.ToString().ToLower();
            this.showPrintMyListButton = showPrintMyListButton.ToString().ToLower();
            this.showPrintAndPreviewButton = showPrintAndPreviewButton.ToString().ToLower();
            this.showViewThisImageButton = showViewThisImageButton.ToString().ToLower();
            this.enableViewThisImageButton = enableViewThisImageButton.ToString().ToLower();
            this.showViewThisImageText = showViewThisImageText;
            // Whatever string comes in is lower-cased. Callers pass either "False" or the "na"
            // constant.
            this.showAddToCartButton = showAddToCartButton.ToString().ToLower();
        }
    }

    /// <summary>
    /// Helper class to get properties for the eCommerce buttons on the document view and cart pages.
    /// 
    /// </summary>
    /// 
    public class ShowViewThisImage: _FenrizaBaseController
    {
        public const string cAllReadyViewedInSession    = "AllReadyViewedInSession";
        public const string cDayPass                    = "Day Pass";
        public const string cProfessional               = "Professional";
        public const string cPremium                    = "Premium";
        public const string cPremiumPlus                = "Premium Plus";

        /// <summary>
        /// This default is shared by all instances and is overwritten on every call to
        /// GetShowViewThisImage.
        /// </summary>
        public static string ModelNameInUse = "";

        public bool _SubscriberOnQuantityAllowMultipleMonths { get; set; }

        /// <summary>
        /// The session state will be used to track documents that have been already viewed.
        /// </summary>
        public HttpSessionStateBase _currentSession = null;

        public ShowViewThisImage(HttpSessionStateBase currentSession, bool SubscriberOnQuantityAllowMultipleMonths)
        {
            _currentSession = currentSession;
            _SubscriberOnQuantityAllowMultipleMonths = SubscriberOnQuantityAllowMultipleMonths;
            // The base class's active web user has to be validated during construction, because
            // later calls read webUser.
            CheckForValidActiveWebUser();
        }

        public static ShowViewThisImage GetShowViewThisImage(HttpSessionStateBase sess)
        {
            ShowViewThisImage showViewThisImage = null;

            // The result is null unless e-commerce and quantity-based subscriptions are both
            // switched on, so callers must check for null. Any model name that is not listed here
            // falls back to the Mesa model.
            if (Main.Instance().GetSettingValue.GetECommerce() && Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
            {
                // This is a static field, so every request shares it. It holds the model name read
                // on the most recent call.
                ModelNameInUse = Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantitiesModel;

                if (ModelNameInUse == ShowViewThisImageProperties.SeltaraCounty)
                {
                    showViewThisImage = new ShowViewThisImageSeltara(sess);
                }
                else if (ModelNameInUse == ShowViewThisImageProperties.Ixrelin)
                {
                    showViewThisImage = new ShowViewThisImageIxrelin(sess);
                }
                else if (ModelNameInUse == ShowViewThisImageProperties.PritatorDalvaro)
                {
                    showViewThisImage = new ShowViewThisImagePritatorDalvaro(sess);
                }
                else if (ModelNameInUse == ShowViewThisImageProperties.AlmeRix)
                {
                    showViewThisImage = new ShowViewThisImageAlmeRix(sess);
                }
                else
                {
                    showViewThisImage = new ShowViewThisImageMesa(sess);
                }

            }

            return showViewThisImage;
        }

        /// <summary>
        /// Lets make sure that this is a master subscription account
        /// or NULL to indicate a not logged on web user.
        /// </summary>
        /// <param name="WebUserId"></param>
        /// <returns></returns>
        public override WebUser GetMasterAccount(long WebUserId)
        {
            var masterAccount = base.GetMasterAccount(WebUserId); 

            // A missing master account is normal for an anonymous user (id 0 or less). For a
            // positive id it means the data is inconsistent, so the code fails loudly here instead
            // of going on as if nobody were logged on.
            if (masterAccount == null && WebUserId > 0 )
            {
                throw new Exception("Error:  Invalid Account Id " + webUser.Id.ToString());
            }
            return  masterAccount;
        }

        /// <summary>
        /// Documents that have been views by a pre-paid corporate account or unlimited account
        /// will have there id entered into a session list and managed by the session object.
        /// This prevents the bank from being decremented in the future for documents
        /// that have already been viewed.
        /// </summary>
        /// <returns></returns>
        public StringCollection GetAllReadyViewedInSessionList()
        {
            // The list is created the first time it is needed and stored in the session, so every
            // later call gets back that same collection.
            if (_currentSession[cAllReadyViewedInSession] == null)
            {
                _currentSession[cAllReadyViewedInSession] = new StringCollection();
            }
            StringCollection viewedDocs = (StringCollection)_currentSession[cAllReadyViewedInSession];

            return viewedDocs;
        }

        /// <summary>
        /// Check to see if the image was viewed in this session.  If so
        /// this will flag that it doesn't need to be decremented
        /// from the bank as it was previously viewed in this session.
        /// </summary>
        /// <returns></returns>
        public bool ImageWasViewedInThisSession(long webUserId, string documentId)
        {
            bool wasViewed = false;

            StringCollection viewedDocs = GetAllReadyViewedInSessionList();

            WebUser masterAccount = GetMasterAccount(webUserId);

            // Only unlimited or corporate-unlimited accounts that are still paid up get the
            // document recorded here. For them, asking the question is itself the view, so the
            // bank is never charged for it. Other accounts only get listed through DecrementBank.
            if (masterAccount != null &&
                (masterAccount.SubscriptionBank == ShowViewThisImageProperties.UnlimitedBank || masterAccount.SubscriptionBank == ShowViewThisImageProperties.UnlimitedBankCorporate) &&
                masterAccount.PaidToDate > DateTime.Now             
               )
            {
                viewedDocs.Add(documentId);
                _currentSession[cAllReadyViewedInSession] = viewedDocs;
            }

            // The list can hold the same id more than once, because both this method and
            // DecrementBank add to it without checking. The loop stops at the first match, so
            // repeats do no harm.
            foreach (string id in viewedDocs)
            {
                if (id == documentId)
                {
                    wasViewed = true;
                    break;
                }
            }

            return wasViewed;
        }

        /// <summary>
        /// Decrement the subscription bank by one.
        /// Add to list of those documents already viewed in this
        /// session.
        /// </summary>
        /// <param name="webUserId"></param>
        public void DecrementBank(long webUserId, string documentId)
        {
            WebUser masterAccount = GetMasterAccount(webUserId);

            if (masterAccount != null)
            {
                // The bank is charged to the master account, not to the sub account that viewed
                // the document. The viewed list is updated only after the charge, so a failed
                // charge does not mark the document as viewed.
                SubscriberMaintenanceOnQuantityController.DecrementBank(masterAccount.Id, -1);

                StringCollection viewedDocs = GetAllReadyViewedInSessionList();

                viewedDocs.Add(documentId);
                _currentSession[cAllReadyViewedInSession] = viewedDocs;
            }
        }

        /// <summary>
        /// Make sure there is a document image for this document.
        /// </summary>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public bool ImageExist(string documentId)
        {
            // The document id must be a numeric string that fits in UInt32. Any other value makes
            // Convert throw.
            return Main.Instance().OrderService.ImageExist(Convert.ToUInt32(documentId));
        }

        /// <summary>
        /// Get the document by id from the Document Model.
        /// </summary>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public Document GetDocumentById(string documentId)
        {
            Document returnDoc = null;

            Document doc = new DocumentModel().GetFullDocument(Convert.ToUInt32(documentId));

            if (doc != null && (doc.DocumentImagesCount() > 0 || doc.IsChildDoc))
            {
                returnDoc = doc;
            }

            return returnDoc;
        } 

        /// <summary>
        /// The main cart has been modifited with a subscriber pass and
        /// we are not an employee than we will work with the 
        /// subscription based on quantity models else the checks will pass thru.
        /// </summary>
        /// <returns></returns>
        public virtual bool ApplySubscriptionBasedOnQuantityWorkFlow(bool isEmployee, IWebUser webUser)
        {
            // Employees always bypass the subscription workflow.
            bool workFlowWillApply = Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities();

            if (isEmployee)
            {
                workFlowWillApply = false;
            }

            // The user is anonymous, allow anonymous shopping carts, and is on the Internal web then
            // no subscription based quantity is in play, lets allow them to pay with a credit card thru a normal shopping cart model.
            if (workFlowWillApply)
            {
                bool allowAnonymousShoppingCart = false;

                // Anonymous shopping carts are only honoured on the internal web location.
                // Elsewhere the setting is never read, and a value that cannot be parsed counts as
                // false.
                if (Main.Instance().GetDefaultLocation.IsEqualNoCase("InternalWeb"))
                {
                    bool.TryParse(Main.Instance().GetAllowAnonymousShoppingCart, out allowAnonymousShoppingCart);
                }
                if (allowAnonymousShoppingCart)
                {
                    workFlowWillApply = false;
                }
            }

            return workFlowWillApply;
        }

        /// <summary>
        /// If the document has been
        /// previously purchased, than the option to print or view is allowed.
        /// </summary>
        /// <returns></returns>
        public bool UserCanViewOrPrint(long webUserId, string documentId)
        {

            WebUser masterAccount = GetMasterAccount(webUserId);

            bool purchaseOrViewingAllowed = false;

            if (masterAccount != null)
            {
                // A document bought earlier can always be viewed. The session list is checked only
                // when there is no earlier purchase.
                if (CartModelPriorPurchasesDictonary.WasPurchased(Convert.ToInt32(masterAccount.Id), documentId))
                {
                    purchaseOrViewingAllowed = true;
                }

                if (!purchaseOrViewingAllowed)
                {
                    // For unlimited accounts this call also records the document as viewed in the
                    // session.
                    purchaseOrViewingAllowed = ImageWasViewedInThisSession(masterAccount.Id, documentId);
                }

                if (purchaseOrViewingAllowed)
                {
                    TraceLogging.LogInfo("Subscription model is allowing document to print.");
                }
            }

            return purchaseOrViewingAllowed;
        }

        /// <summary>
        /// This method will return an object for the web client to decide what
        /// and if buttons are to be displayed on the document view page.
        /// 
        /// We are going to check for:
        /// 
        ///     1.  Does a subscription bank get decremented?
        ///     2.  Is the document previously purchased and then allow viewing and printing without any costs?
        ///     3.  That the underlying image exist.
        ///     4.  That the documents and user are of the same county.
        /// </summary>
        /// <param name="webUserId"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public ShowViewThisImageProperties GetStatusOfViewThisImageButtonFace(long webUserId, string documentId)
        {
            ShowViewThisImageProperties returnShowViewThisImageProperties = new ShowViewThisImageProperties();

            // If the quantity workflow is off, or there is no image, only the View This Image
            // button flag is set to "false". Every other flag stays "na".
            if (!ApplySubscriptionBasedOnQuantityWorkFlow(IsEmployee(), webUser) ||
                     !ImageExist(documentId))
            {
                returnShowViewThisImageProperties.showViewThisImageButton = false.ToString().ToLower();
                return returnShowViewThisImageProperties;
            }

            // ImageExist has already passed, but GetDocumentById still returns null when there are
            // no image pages and the document is not a child document. The member access that
            // follows depends on the two checks agreeing.
            Document doc = GetDocumentById(documentId);

            if ((doc.DocumentType.HideFromWeb == true) ||
                 ForUnverifiedDocumentShowInfoButDoNotAllowPurchaseOrViewingOfImage(doc))
            {
                // Hidden document types and unverified documents get every flag set to "false".
                // This differs from the not-logged-on case, where the add-to-cart flag stays "na".
                returnShowViewThisImageProperties.Set(false, false, false, false, false, string.Empty, false.ToString());
                return returnShowViewThisImageProperties;
            }

            // This assumes a signed-on user. A web user id of 0 or less returns null, and the
            // member accesses that follow would then throw.
            WebUser masterAccount = GetMasterAccount(webUserId);

            // Bank has documents
            if (masterAccount.SubscriptionBank == null  ||                     
                masterAccount.PaidToDate == null              
             )
            { 
                returnShowViewThisImageProperties.Set(false, false, false, true, false, LandmarkWeb.Main.Instance().GetSettingValue.SubsriptionsAreBasedOnQuantitiesBankButtonText, ShowViewThisImageProperties.NotApplicable);
            }

            // Bank is empty  
            else if (masterAccount.SubscriptionBank < 1 || masterAccount.PaidToDate < DateTime.Now )
            { 
                string message = string.Empty;

                if (masterAccount.SubscriptionBank < 1)
                {
                    message = "Subscription Bank Empty";
                }
                else
                {
                    // PaidToDate is known to be non-null on this branch, so the conversion only
                    // unwraps the value.
                    DateTime d = Convert.ToDateTime(masterAccount.PaidToDate);
                    message = "Subscription Expired on " + d.ToShortDateString();
                }

                returnShowViewThisImageProperties.Set(false, false, false, true, false, message, ShowViewThisImageProperties.NotApplicable);
            }
            else // masterAccount.SubscriptionBank != null || masterAccount.SubscriptionBank > 0
            {
                // The subclass for each county model decides what to show when the bank still has
                // documents and the subscription is current.
                BankNotEmpty(webUserId, documentId, returnShowViewThisImageProperties, masterAccount);
            }

            return returnShowViewThisImageProperties;
        }

        /// <summary>
        /// Special requirements of a subscription model when the bank is not empty.
        /// </summary>
        /// <param name="ShowViewThisImageProperties"></param>
        /// <param name="masterAccount"></param>
        public virtual void BankNotEmpty(long webUserId, 
                                        string documentId, 
                                        ShowViewThisImageProperties ShowViewThisImageProperties, 
                                        WebUser masterAccount)
        {
        }

        /// <summary>
        /// Documents that  have metatdata but no image need to be changed.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public virtual byte[] ModifyImageAsNeeded(Document document, byte[] byteArray)
        {
            // Unverified documents get their image bytes swapped for a generated PNG showing the
            // configured message. All other documents return the caller's bytes unchanged.
            if (ForUnverifiedDocumentShowInfoButDoNotAllowPurchaseOrViewingOfImage(document))
            {
                byteArray = Tiff.CreateCustomMsgPNG(Main.Instance().GetSettingValue.AllowViewingOfUnVerifiedDocumentDetailsButNotImageMessage, false);
            }
            return byteArray;
        }

        /// <summary>
        ///  allow display of document info in search, 
        ///  but don't allow them to view the image.
        ///  
        ///   AllowViewingOfUnVerifiedDocumentDetailsButNotImageIsOn=True
        ///   HideUnVerifiedDocumentsFromsearch=False 
        ///      
        ///      and is not verified. 
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public virtual bool ForUnverifiedDocumentShowInfoButDoNotAllowPurchaseOrViewingOfImage(Document document)
        {
            bool forUnverifiedDocumentShowInfoButDoNotAllowPurchaseOrViewingOfImage = false;

            if (!Main.Instance().GetSettingValue.GetHideUnVerifiedDocumentsFromsearch() 
                &&
                Main.Instance().GetSettingValue.AllowViewingOfUnVerifiedDocumentDetailsButNotImage())
            {
                // Any status other than "v" counts as unverified, after trimming and lower-casing,
                // and that includes a null status.
                if (document.Status.NullSafeTrimToLower() != "v")
                {
                    forUnverifiedDocumentShowInfoButDoNotAllowPurchaseOrViewingOfImage = true;
                }
            }
            return forUnverifiedDocumentShowInfoButDoNotAllowPurchaseOrViewingOfImage;
        }

        /// <summary>
        /// Get the new watermark text for this document.
        /// By default no new watermark text is given and the document cannot be printed.
        /// </summary>
        /// <param name="webUser"></param>
        /// <param name="document"></param>
        /// <param name="newWaterMarkText"></param>
        /// <param name="bDocumentCanBePrinted"></param>
        /// <returns></returns>
        public virtual bool NewWaterMarkText(WebUser webUser, Document document, out string newWaterMarkText, out bool bDocumentCanBePrinted)
        {
            newWaterMarkText = string.Empty;
            bDocumentCanBePrinted = false;

            return false;
        }

        /// <summary>
        /// By default we are going to always show the watermark, however
        /// the County can override this method to define for themselves if the subsciber is
        /// allow to have the watermark removed if the document has been previously purchased.
        /// </summary>
        /// <param name="webuserId"></param>
        /// <param name="docId"></param>
        /// <returns></returns>
        public virtual bool ShowWaterMark(long webuserId, long docId)
        {
            return true;
        }

        /// <summary>
        /// The master subscriber can specify the maximum number of sub accounts allowed.
        /// </summary>
        /// <param name="subscriptionType"></param>
        /// <returns></returns>
        public virtual int MaxSubAccounts(string subscriptionType, out bool useModel)
        {
            useModel = false;
            // The base model takes the limit from the site-wide setting and ignores the
            // subscription type. Setting useModel to false tells the caller that no model-specific
            // limit applies.
            return Main.Instance().GetSettingValue.GetMaxSubAccountsPerMaster();
        }

        /// <summary>
        /// The subscription has just expired or has been expired for some time.
        /// </summary>
        public virtual bool ShowWhenExpiredMessage()
        {
            return true;
        }

        /// <summary>
        /// This is for special counties that rely on
        /// the expirationDays database column to define the 
        /// level of the subscription, level meaning a Day Pass, Monthly, or something
        /// that has to do with the number of months purchased.
        /// </summary>
        /// <param name="subscriptionType"></param>
        /// <param name="numberOfMonthsOrDayToBuy"></param>
        /// <param name="months"></param>
        /// <param name="days"></param>
        public virtual void MonthsToBuy(string subscriptionType, int numberOfMonthsOrDayToBuy, out int months, out int days)
        {
            months = 1;
            days = 0;

            // When annual subscriptions are turned on, a purchase always lasts 12 months.
            // Otherwise it lasts one month. The requested count is not used here.
            if (Main.Instance().GetSettingValue.GetUseAnnualSubscription)
            {
                months = 12;
            }
        }

        /// <summary>
        /// This is to allow County to set additional sub accounts not
        /// directly related to size of the bank purchased. It's possible
        /// that a county requires a million dollars to buy so much bank, but 
        /// only gets 2 additional sub accounts. This is intended to be an "on top of"
        /// method for those situations.
        /// </summary>
        /// <param name="subscriptionType"></param>
        /// <returns></returns>
        public virtual int SubAccountsAllowed(string subscriptionType)
        {
            System.Diagnostics.Debug.Assert(false, "Not implemented");
            return 0;
        }

        /// <summary>
        /// In subclassed versions of this we may have additional process we need to do.
        /// </summary>
        /// <param name="FeeList"></param>
        /// <param name="documentProductCost"></param>
        /// <returns></returns>
        public virtual string GetSubscriptionType(List<OneFee> FeeList, decimal documentProductCost)
        {
            return ("na");
        }

        /// <summary>
        /// Set the bank based on the subscription type.
        /// </summary>
        /// <param name="tWebUser"></param>
        /// <param name="bankPurchaseQuantity"></param>
        /// <param name="FeeLevel"></param>
        /// <returns></returns>
        public virtual bool SetBankBasedSubscriptionType(WebUser tWebUser, int bankPurchaseQuantity, out int FeeLevel)
        {
            FeeLevel = 0;
            return false;
        }

        /// <summary>
        /// This method is intended to validate the Fee List.
        /// This is a per County implementation.
        /// </summary>
        /// <param name="FeeList"></param>
        /// <param name="errors"></param>
        public virtual void ValidateFeeList(List<OneFee> FeeList, NameValueCollection errors)
        {
        }

        /// <summary>
        ///  Enforce restricted to subscribers only to purchase documents.
        /// </summary>
        /// <param name="tWebUser"></param>
        /// <returns></returns>
        public virtual string RedirectCartLinkIfNotACurrentSubscriber(WebUser tWebUser)
        {
            string redirectLink = string.Empty;

            if (Main.Instance().GetSettingValue.WebSubscriptionRequiredToPurchase())
            {
                bool needToBuySubscription = false;

                if (tWebUser == null)
                {
                    needToBuySubscription = true;
                }
                else if (tWebUser.SubscriberLevel == 0)
                {
                    needToBuySubscription = true;
                }
                else if (tWebUser.SubscriberLevel == 1)
                {
                    // Level 1 subscribers need a paid-to date that is still in the future. Any
                    // level other than 0 or 1 is never redirected.
                    if (tWebUser.PaidToDate == null || tWebUser.PaidToDate < DateTime.Now)
                    {
                        needToBuySubscription = true;
                    }
                }

                if (needToBuySubscription)
                {
                    // This is an app-relative path. The message travels in the query string, and
                    // the subscription page displays it.
                    redirectLink = "~/SubscriberMaintenanceOnQuantity/SubscriberOnQuantityIndex?subscribemessage=You must subscribe to purchase documents.";
                }
            }
            return redirectLink;
        }

        /// <summary>
        /// Special Case used to set the bank to unlimited
        /// </summary>
        /// <param name="subscriptionDesc"></param>
        /// <param name="Quanity"></param>
        /// <returns></returns>

        public virtual int SetBankSpecialCase(string subscriptionDesc, int Quanity)
        {
            // Check for Unlimited 
            subscriptionDesc = subscriptionDesc.NullSafeTrimToLower();

            // The match is on a substring of the lower-cased description. "corporate" is checked
            // only inside "unlimited", so the corporate sentinel always wins when both words
            // appear.
            if (subscriptionDesc.Contains("unlimited"))
            {
                Quanity = ShowViewThisImageProperties.UnlimitedBank;

                if (subscriptionDesc.Contains("corporate"))
                {
                    Quanity = ShowViewThisImageProperties.UnlimitedBankCorporate;
                }
            }
            return Quanity;
        }
        /// <summary>
        /// Certain counties set the expiration date based on subscription type and number of months.
        /// Subclasses of this method will do that.
        /// </summary>
        /// <param name="SubscriptionType"></param>
        /// <param name="PaidToDate"></param>
        /// <param name="numberOfMonthsOrDayToBuy"></param>
        public virtual void SetPaidtoDate(string SubscriptionType, ref DateTime PaidToDate, int numberOfMonthsOrDayToBuy)
        {
            int months, days;

            MonthsToBuy(SubscriptionType, numberOfMonthsOrDayToBuy, out months, out days);

            // When MonthsToBuy gives zero months and zero days, PaidToDate keeps the value the
            // caller passed in.
            if ((months + days) > 0)
            {
                // Sets the end to one minute before midnight at the end of the last day: add the
                // months, add days+1, drop today's time of day, then subtract a minute. Example:
                // bought at 14:30 on the 10th with months=1, days=0, this gives 23:59 on the 10th
                // of the next month.
                PaidToDate = DateTime.Now.AddMonths(months).AddDays(days + 1).Subtract(DateTime.Now.TimeOfDay).AddMinutes(-1);
            }
        }

        public virtual void NotLoggedOn(ShowViewThisImageProperties tShowViewThisImageProperties)
        {
            tShowViewThisImageProperties.NotLoggedOn();
        }
    }

}
