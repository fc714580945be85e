/*
 * Shows and saves the signed-in web user's account page. The GET action builds the model from the
 * user's email, fills the ViewBag and clears the password fields before rendering. The POST action
 * puts back any password left blank, applies the update, copies range-validation errors into
 * ModelState and re-renders from freshly loaded data. The two actions share state through
 * TempData: LoadViewBag stores the current passwords there, and the next POST reads them back.
 */
using Landmark.Domain.MainModule.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;
using LandmarkWeb.Models;
using LandmarkWeb.Content.Misc;

namespace LandmarkWeb.Controllers
{
    public class AccountWebUserController : _FenrizaBaseController
    {
        public AccountWebUserController() {}
        /// <summary>
        /// Fills the ViewBag flags the account view uses and saves the model's current passwords in
        /// TempData. The POST action reads those passwords back when the form leaves them blank.
        /// </summary>
        void LoadViewBag(AccountWebUserModel tAccountWebUserModel)
        {
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ECommerce = SetECommerce();
            TempData["Password1"] = tAccountWebUserModel.WebUserModel.Password;
            TempData["Password2"] = tAccountWebUserModel.WebUserModel.ConfirmPassword;
            // Keeps a "true" set by an earlier request, and defaults to "false" otherwise.
            if (TempData["AccountWebUserUpdated"] == null)
            {
                TempData["AccountWebUserUpdated"] = "false";
            }
            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
            ViewBag.ShowSubscriptionLink = false.ToString();
            // The subscription link is shown only to accounts with MasterAccountId 0 when a
            // subscriber payment fee code is configured. The message flag below depends on the fee
            // code alone.
            if (tAccountWebUserModel.WebUserModel.MasterAccountId == 0)
            {
                ViewBag.ShowSubscriptionLink = Main.Instance().GetSettingValue.GetSubscriberPaymentFeeCode() == string.Empty ? "false" : "true";
            }
            ViewBag.ShowSubscriptionLinkMessage = Main.Instance().GetSettingValue.GetSubscriberPaymentFeeCode() == string.Empty ? "false" : "true";
            bool lShowEscrowLink = false;
            // The escrow flag comes from the signed-in webUser, not from the model. It is true
            // only when that user's agent exists and has CanEscrowPayment set to true.
            if (webUser.AgentId.HasValue)
            {
                var lAgent = Main<Agent>.GetById(Convert.ToInt32(webUser.AgentId));
                if (lAgent != null 
                    && lAgent.CanEscrowPayment != null && lAgent.CanEscrowPayment == true)
                {
                    lShowEscrowLink = true;
                }
            }

            ViewBag.ShowEscrowLink = lShowEscrowLink;
        }
        /// <summary>
        /// Adds each nvRangeErrors entry to ModelState under its own key. Returns true if there was
        /// at least one entry.
        /// </summary>
        bool ReportErrors(AccountWebUserModel accountWebUserInformationModel)
        {
            bool reportedError = false;

            for (int lIndex = 0; lIndex < accountWebUserInformationModel.WebUserModel.nvRangeErrors.Count; lIndex++)
            {
                reportedError = true;
                ModelState.AddModelError(accountWebUserInformationModel.WebUserModel.nvRangeErrors.GetKey(lIndex), accountWebUserInformationModel.WebUserModel.nvRangeErrors.Get(lIndex));
            }
            return reportedError;
        }

        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult AccountInfoWebUser()
        {
            // Sends the user to logon unless they are a valid active web user and the
            // application-level AllowAnonymousShoppingCart entry exists.
            if (!CheckForValidActiveWebUser()
                || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }
            Initialize(".blue");
            AccountWebUserModel lAccountWebUserInformationModel = new AccountWebUserModel(webUser.Email);
            // LoadViewBag runs before the passwords are blanked, so TempData holds the stored
            // values while the form shows empty fields.
            LoadViewBag(lAccountWebUserInformationModel);

            lAccountWebUserInformationModel.WebUserModel.Password = string.Empty;
            lAccountWebUserInformationModel.WebUserModel.ConfirmPassword = string.Empty;

            if (RegisterWebUserModel.SubscriptionHasExpired(webUser))
            {
                lAccountWebUserInformationModel.WebUserModel.InformationMessages.Add("The subscription for this account has expired.");
            }

            if (!RegisterWebUserModel.ValidMasterChild(webUser))
            {
                lAccountWebUserInformationModel.WebUserModel.InformationMessages.Add("Warning:  An account should not be setup as its own master account.");
            }

            // The extra message is shown once and then cleared.
            if (TempData["AdditionalInfoMsg"] != null)
            {
                lAccountWebUserInformationModel.WebUserModel.InformationMessages.Add(TempData["AdditionalInfoMsg"].ToString());
                TempData["AdditionalInfoMsg"] = null;
            }

            return View("~/Views/Account/AccountInfoWebUser.cshtml", lAccountWebUserInformationModel);
        }

        [HttpPost]
        public ActionResult Index(AccountWebUserModel accountWebUserModel, string nameUpdateAccount)
        {
            if (!CheckForValidActiveWebUser()
                || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            Debug.Assert(nameUpdateAccount != null, "Query string must be wrong.");

            // A blank password means "unchanged". Its ModelState entry is removed so it cannot
            // fail validation, and the value saved in TempData by the previous render is restored.
            if (string.IsNullOrWhiteSpace(accountWebUserModel.WebUserModel.Password))
            {
                ModelState.Remove("Password");
                accountWebUserModel.WebUserModel.Password = TempData["Password1"].ToString().NullSafeTrim();
            }

            if (string.IsNullOrWhiteSpace(accountWebUserModel.WebUserModel.ConfirmPassword))
            {
                ModelState.Remove("ConfirmPassword");
                accountWebUserModel.WebUserModel.ConfirmPassword = TempData["Password2"].ToString().NullSafeTrim();
            }

            ModelState.Remove("WantReceiptEmail");
            accountWebUserModel.WebUserModel.WantReceiptEmail = Misc.GetBooleanValueFromCheckBox(accountWebUserModel.WebUserModel.WantReceiptEmail);

            // LoadViewBag rewrites TempData with the passwords now in the model, so a later POST
            // can restore them again.
            LoadViewBag(accountWebUserModel);
            AccountUpdate(accountWebUserModel);
            ReportErrors(accountWebUserModel);

            // The view is built from a model reloaded by email, so it shows stored values, not the
            // posted ones. The "updated" flag is set only if no binding or range errors were
            // recorded.
            accountWebUserModel = new AccountWebUserModel(webUser.Email);
            if (ModelState.IsValid)
            {
                TempData["AccountWebUserUpdated"] = "true";
            }
            return View("~/Views/Account/AccountInfoWebUser.cshtml", accountWebUserModel);
        }
        /// <summary>
        /// Applies the update only when ModelState is valid and ValidateModelRange("NotOnUpdate")
        /// leaves nvRangeErrors empty. Otherwise the errors stay for ReportErrors. In every case,
        /// AgentModel is reloaded and the session user name is refreshed.
        /// </summary>
        public void AccountUpdate(AccountWebUserModel accountWebUserInformationModel)
        {
            if (ModelState.IsValid)
            {
                accountWebUserInformationModel.WebUserModel.ValidateModelRange("NotOnUpdate");
                if (0 == accountWebUserInformationModel.WebUserModel.nvRangeErrors.Count)  // -- all tests for invalid fields passed.
                {
                    accountWebUserInformationModel.WebUserModel.UpdateWebUserPre(webUser);

                    accountWebUserInformationModel.AgentModel = new AccountInformationModel((long)accountWebUserInformationModel.WebUserModel.AgentId);
                }
            }
            accountWebUserInformationModel.AgentModel = accountWebUserInformationModel.LoadAgentUser(accountWebUserInformationModel.WebUserModel.AgentId);
            Session["userName"] = accountWebUserInformationModel.WebUserModel.UserName;
        }
    }
}
