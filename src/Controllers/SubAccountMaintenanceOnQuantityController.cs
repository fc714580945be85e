/*
 * Serves a signed-in user's page for maintaining the sub-accounts under a master account. The GET
 * index either restores a model handed over in TempData after a failed post, or builds a new one
 * with the user's sub-accounts and card defaults. It then fills ViewBag and copies the model's
 * errors into ModelState. The POST saves the receipt-email choice and passes the posted
 * sub-account rows to the model. If the model reports errors, the POST stores the model in
 * TempData and redirects to the index; otherwise it redirects to account info.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Mvc;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;

#endregion Using Directives

namespace LandmarkWeb.Controllers
{
    public class SubAccountMaintenanceOnQuantityController : _FenrizaBaseController
    {
        #region Constants

        /// <summary>
        /// Application-state key; every action sends the user to logon when this entry is null or
        /// the web user is not valid and active.
        /// </summary>
        private const string cAllowAnonymousShoppingCart = "AllowAnonymousShoppingCart";
        /// <summary>
        /// TempData key that carries the model across the redirect from the POST to the index, so
        /// the user's entries and errors survive one round trip.
        /// </summary>
        private const string csubAccountMaintenanceOnQuantityModel = "subAccountMaintenanceOnQuantityModel";

        #endregion Constants

        #region Methods

        #region LoadViewBag

        /// <summary>
        /// The maximum sub-account count comes from the session's ShowViewThisImage for the user's
        /// subscription type when that object defines one, else from the global setting; the count
        /// replaces [MaxSubAccountsPerMaster] in the legal text.
        /// </summary>
        private void LoadViewBag( decimal productTotal, StringCollection sbReceiptMessages, bool WantReceiptEmail )
        {
            bool maxSubAccountsDefined = false;
            int maxSubAccounts = 0;

            var showViewThisImage = ShowViewThisImage.GetShowViewThisImage( Session );

            if ( showViewThisImage != null )
            {
                maxSubAccounts = showViewThisImage.MaxSubAccounts( webUser.SubscriptionType, out maxSubAccountsDefined );
            }

            // Still false when no ShowViewThisImage is in session or when it reported no value for
            // this subscription type.
            if ( !maxSubAccountsDefined )
            {
                maxSubAccounts = Main.Instance().GetSettingValue.GetMaxSubAccountsPerMaster();
            }

            ViewBag.LegalSubAccounts = Main.Instance().GetSettingValue.GetLegalSubAccounts().Replace( "[MaxSubAccountsPerMaster]", maxSubAccounts.ToString() );

            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ECommerce = SetECommerce();

            ViewBag.WantReceiptEmail = WantReceiptEmail;

            // Both session flags are reset to false each time this page's ViewBag is built.
            Session[cSendDocumentMethodEmailOrUSPS] = false;
            Session[cPurchaseMustBeCertified] = false;

            string subscriptionStatusMsg = string.Empty;

            // A null paid-to date is treated as one year ago, which always produces the expired
            // message below.
            DateTime paidToDate = webUser.PaidToDate == null ? DateTime.Now.AddYears( -1 ) : Convert.ToDateTime( webUser.PaidToDate );

            // A 12-hour grace applies: a paid-to time of midnight still reads "will expire" until
            // noon of that day, and reads expired from then on.
            if ( paidToDate.AddHours( 12 ) < DateTime.Now )
                subscriptionStatusMsg = "The Master Account Subscription has expired.";
            else
                subscriptionStatusMsg = string.Format( "The Master Account Subscription will expire on {0}.", paidToDate.ToLongDateString() );

            ViewBag.SubscriptionStatusMsg = subscriptionStatusMsg;
        }

        #endregion LoadViewBag

        #region ReportErrors

        /// <summary>
        /// Adds each range error from the model and from its credit card sub-model to ModelState
        /// under its own key, and returns true if either collection had any entries.
        /// </summary>
        private bool ReportErrors( SubAccountMaintenanceOnQuantityModel subAccountMaintenanceOnQuantityModel )
        {
            bool errorsReported = false;

            for ( var i = 0; i < subAccountMaintenanceOnQuantityModel.nvRangeErrors.Count; i++ )
            {
                errorsReported = true;
                ModelState.AddModelError( subAccountMaintenanceOnQuantityModel.nvRangeErrors.GetKey( i ), subAccountMaintenanceOnQuantityModel.nvRangeErrors.Get( i ) );
            }

            for ( var i = 0; i < subAccountMaintenanceOnQuantityModel.creditCardInformationModel.nvRangeErrors.Count; i++ )
            {
                errorsReported = true;
                ModelState.AddModelError( subAccountMaintenanceOnQuantityModel.creditCardInformationModel.nvRangeErrors.GetKey( i ), subAccountMaintenanceOnQuantityModel.creditCardInformationModel.nvRangeErrors.Get( i ) );
            }

            return errorsReported;
        }

        #endregion ReportErrors

        #region "SubAccountMaintenanceOnQuantity"

        [OutputCache( NoStore = true, Duration = 0, VaryByParam = "None" )]
        [HttpGet]
        public ActionResult SubAccountMaintenanceOnQuantityIndex()
        {
            if ( !CheckForValidActiveWebUser() || HttpContext.Application[cAllowAnonymousShoppingCart] == null )
                return GoLogon();

            // A non-empty result is a pending redirect, which is taken before any page is built.
            string returnUrl = RedirectToTempDataIfDefined();

            if ( returnUrl != string.Empty )
                return Redirect( returnUrl );

            SubAccountMaintenanceOnQuantityModel subAccountMaintenanceOnQuantityModel = null;

            // Present only after a POST that had sub-account errors, so the posted rows and their
            // errors are kept; the card defaults are reloaded from the web user.
            if ( TempData[csubAccountMaintenanceOnQuantityModel] != null )
            {
                subAccountMaintenanceOnQuantityModel = (SubAccountMaintenanceOnQuantityModel)TempData[csubAccountMaintenanceOnQuantityModel];
                subAccountMaintenanceOnQuantityModel.creditCardInformationModel.LoadDefaultsFromWebUser( webUser, webUser.Email );
            }

            else
            {
                string subscriptionStatusMsg;

                // The e-check flag is static on CreditCardInformationModel and is set only on this
                // fresh-load path.
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();

                subAccountMaintenanceOnQuantityModel = new SubAccountMaintenanceOnQuantityModel();
                subAccountMaintenanceOnQuantityModel.creditCardInformationModel.LoadDefaultsFromWebUser( webUser, webUser.Email );
                subAccountMaintenanceOnQuantityModel.LoadSubAccounts( webUser, out subscriptionStatusMsg );         
            }

            Initialize( ".blue" );

            LoadViewBag( subAccountMaintenanceOnQuantityModel.creditCardInformationModel.Amount, new StringCollection(), Convert.ToBoolean( webUser.WantReceiptEmail ) );
            // Shows on the page any errors carried by a restored model, or any errors that
            // LoadSubAccounts recorded.
            ReportErrors( subAccountMaintenanceOnQuantityModel );

            return View( "~/Views/Account/SubAccountMaintenanceOnQuantityIndex.cshtml", subAccountMaintenanceOnQuantityModel );
        }

        [HttpGet]
        public ActionResult SubAccountMaintenanceOnQuantityUpdate()
        {
            if ( !CheckForValidActiveWebUser() || HttpContext.Application[cAllowAnonymousShoppingCart] == null )
                return GoLogon();

            string returnUrl = RedirectToTempDataIfDefined();

            if ( returnUrl != string.Empty )
                return Redirect( returnUrl );

            // Renders the index view without a model.
            return View( "~/Views/Account/SubAccountMaintenanceOnQuantityIndex.cshtml" );
        }

        [HttpPost]
        public ActionResult SubAccountMaintenanceOnQuantityUpdate( SubAccountMaintenanceOnQuantityModel subAccountMaintenanceOnQuantityModel,
                                                                   List<SubAccount> subAccounts,
                                                                   FormCollection fc )
        {
            if ( !CheckForValidActiveWebUser() || HttpContext.Application[cAllowAnonymousShoppingCart] == null )
                return GoLogon();

            // The receipt-email preference is saved first, whether or not the sub-account update
            // succeeds.
            UpdateParentAccount( fc );

            // The list bound from the form becomes the model's existing sub-accounts before they
            // are added or updated.
            subAccountMaintenanceOnQuantityModel.subAccountsExisting = subAccounts;

            if ( subAccountMaintenanceOnQuantityModel.AddUpdateSubAccounts( webUser ) )
                {        
                string subscriptionStatusMsg;

                // Clearing the posted values from ModelState lets the reloaded sub-accounts, not
                // the stale form values, fill the view's fields.
                ModelState.Remove( "subAccountsExisting" );
                subAccountMaintenanceOnQuantityModel.LoadSubAccounts( webUser, out subscriptionStatusMsg );

            }

            // The count is taken from the model's own errors only, so credit card errors alone do
            // not trigger the redirect back.
            int subAccountErrorCount = subAccountMaintenanceOnQuantityModel.nvRangeErrors.Count;
            ReportErrors( subAccountMaintenanceOnQuantityModel );

            if ( subAccountErrorCount > 0 )
            {
                // TempData keeps the model for exactly the next request, which is the index action
                // below.
                TempData[csubAccountMaintenanceOnQuantityModel] = subAccountMaintenanceOnQuantityModel;
                return RedirectToAction( "SubAccountMaintenanceOnQuantityIndex", "SubAccountMaintenanceOnQuantity" );
            }

            // Both TempData entries are cleared so that a later visit to the index starts fresh.
            TempData[csubAccountMaintenanceOnQuantityModel] = null;
            TempData["redirectToAddress"] = null;

            return ReturnToAccountInfo();
        }

        #region ReturnToAccountInfo

        /// <summary>
        /// Repeats the user check before it redirects to the account information page.
        /// </summary>
        public ActionResult ReturnToAccountInfo()
        {
            if ( !CheckForValidActiveWebUser() || HttpContext.Application[cAllowAnonymousShoppingCart] == null )
                return GoLogon();

            return RedirectToAction( "AccountInfoWebUser", "AccountWebUser" );
        }

        #endregion ReturnToAccountInfo

        /// <summary>
        /// Reads the checkbox into a boolean and saves it through a new AccountWebUserModel for the
        /// user's email, then runs the web-user check again.
        /// </summary>
        private void UpdateParentAccount( FormCollection fc )
        {
            bool wantReceiptEmail = Misc.GetBooleanValueFromCheckBox( fc["cbWantReceiptEmail"] );
            AccountWebUserModel accountWebUserModel = new AccountWebUserModel( webUser.Email );
            accountWebUserModel.WebUserModel.WantReceiptEmail = wantReceiptEmail;
            accountWebUserModel.WebUserModel.UpdateWebUserPre( webUser );
            CheckForValidActiveWebUser();
        }

        #endregion "SubAccountMaintenanceOnQuantity"

        #endregion Methods
    }
}
