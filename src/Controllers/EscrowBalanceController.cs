/*
 * Takes escrow deposits that fund the logged-in web user's agent balance, either by charging a
 * card or eCheck directly or by handing off to an external card provider and accepting its
 * callback. The GET EscrowIndex shows the form. The POST either runs PayByCreditCard or saves an
 * escrow order and redirects to the provider. ExternalCreditCard receives the provider's return in
 * two passes, parking the callback values in Session under CC_Wait_* keys on the first pass.
 * Validation errors travel back to the GET action as a CreditCardInformationModel in TempData,
 * where ReportErrors turns them into ModelState errors. LoadViewBag builds the receipt HTML that
 * the receipt view shows.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using Landmark.ServiceAgents;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.ExternalCreditCard;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;

namespace LandmarkWeb.Controllers
{
    public class EscrowBalanceController : _FenrizaBaseController
    {
        #region ViewBag

        /// <summary>
        /// Load viewbag with all required fields
        /// </summary>
        /// <param name="sbReceiptMessages"></param>
        private void LoadViewBag(StringCollection sbReceiptMessages)
        {
            // Runs on every page this controller renders, so both purchase Session flags are reset
            // to false each time, including after a payment.
            ViewBag.LegalEscrow = Main.Instance().GetSettingValue.GetLegalEscrow();
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ECommerce = SetECommerce();
            Session[cSendDocumentMethodEmailOrUSPS] = false;
            Session[cPurchaseMustBeCertified] = false;

            ViewBag.ReceiptMessages = null;

            StringBuilder sbHtmlReceiptContainer = new StringBuilder();

            sbHtmlReceiptContainer.Append("<div class='alert alert-info' style='width:50%'>");
            sbHtmlReceiptContainer.Append("<strong>");
            sbHtmlReceiptContainer.Append(String.Format("<h4 class='alert-heading'>{0} is complete.</h4>", "Escrow Receipt"));
            sbHtmlReceiptContainer.Append("</strong>");
            sbHtmlReceiptContainer.Append("<ul>");

            foreach (string msg in sbReceiptMessages)
            {
                // Spacer entries such as String.Empty and Environment.NewLine become blank here
                // and are skipped, so they add no list item to the HTML receipt.
                string sMessage = msg.Replace(Environment.NewLine, string.Empty).Trim();
                if (!string.IsNullOrWhiteSpace(sMessage))
                {
                    sbHtmlReceiptContainer.Append("<li>");
                    // Each message is HTML-encoded because ReceiptMessageText is emitted as raw
                    // markup, so text such as an agent name shows as text and not as tags.
                    sbHtmlReceiptContainer.Append(HttpUtility.HtmlEncode(sMessage));
                    sbHtmlReceiptContainer.Append("</li>");
                }
            }

            sbHtmlReceiptContainer.Append("</ul>");
            sbHtmlReceiptContainer.Append("</div>");

            ViewBag.ReceiptMessageText = sbHtmlReceiptContainer.ToString();

            // Scheme, authority and application root are joined in front of the fixed route,
            // giving an absolute address for the escrow form under any virtual directory.
            ViewBag.PageURL = String.Format("{0}://{1}{2}", URLScheme(Request.Url), Request.Url.Authority, Url.Content("~")) + "EscrowBalance/EscrowIndex";
        }

        #endregion

        /// <summary>
        /// Report errors?
        /// </summary>
        /// <param name="creditCardInformationModel"></param>
        /// <returns></returns>
        private bool ReportErrors(CreditCardInformationModel creditCardInformationModel)
        {
            // Copies every entry of nvRangeErrors into ModelState under its key, with empty keys
            // becoming model-level errors, and returns true when at least one was copied.
            bool modelErrors = false;
            for (int i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                modelErrors = true;
                ModelState.AddModelError(creditCardInformationModel.nvRangeErrors.GetKey(i), creditCardInformationModel.nvRangeErrors.Get(i));
            }
            return modelErrors;
        }

        /// <summary>
        /// GET: EscrowIndex
        /// 
        /// NOTE: DO NOT EVER USE [ValidateInput(false)] because it allowes CSS to be 
        ///       posted in the input fields resulting in hacking. INSTEAD use:
        ///       
        ///       [AllowHtml]
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult EscrowIndex()
        {
            // A redirect target stored in TempData takes priority over showing the form.
            string sRedirect = RedirectToTempDataIfDefined();
            if (sRedirect != string.Empty)
            {
                return Redirect(sRedirect);
            }

            // The page needs both a valid active web user and the AllowAnonymousShoppingCart
            // application entry; if either is missing, the user goes to logon.
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            CreditCardInformationModel creditCardInformationModel = null;

            // A model in TempData means a POST failed and redirected here, so its nvRangeErrors
            // are shown instead of fresh defaults.
            if (TempData["CreditCardInformationModel"] != null)
            {
                //prevent "Page expired message" - the actual problem was missing antiforgerytoken due to the PreventDuplicateRequest tag
                Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";

                //we are doing these redirects to override the problem with redirecting
                //to GopgetLogonOrConfirmation in the preventduplicate request tag.
                //this could be better handled in preventduplicate request but it is res diffecult
                //to maintain session in the case of certain types of users.
                creditCardInformationModel = (CreditCardInformationModel)TempData["CreditCardInformationModel"];
            }
            else
            {
                // Get defaults from db
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();
                // AllowECheckPayments is static and is set before construction, so the new model
                // and its defaults already see the current eCheck setting.
                creditCardInformationModel = new CreditCardInformationModel();
                creditCardInformationModel.LoadDefaultsFromWebUser(webUser, webUser.Email);
            }

            // An agent that holds a positive escrow balance but has CanEscrowPayment off gets the
            // flag switched on and saved just by viewing this page.
            if (webUser.AgentId != null && webUser.AgentId != 0)
            {
                var agent = Main<Landmark.Domain.MainModule.Entities.Agent>.GetById(Convert.ToInt32(webUser.AgentId));
                if (agent != null && agent.CanEscrowPayment == false && agent.EscrowBalance > 0.00M)
                {
                    agent.CanEscrowPayment = true;
                    Main<Landmark.Domain.MainModule.Entities.Agent>.Change(agent);
                }
            }

            Initialize(".blue");

            // Do we have any errors ??
            ReportErrors(creditCardInformationModel);

            // The empty collection leaves ReceiptMessageText with only the heading and an empty
            // list on the form page.
            StringCollection sbReceiptMessages = new StringCollection();
            LoadViewBag(sbReceiptMessages);

            return View("~/Views/Cart/EscrowIndex.cshtml", creditCardInformationModel);
        }

        public ActionResult ReturnToAccountInfo()
        {
            // Make sure the session is valid and the web user is logged in
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }
            return RedirectToAction("AccountInfoWebUser", "AccountWebUser");
        }

        /// <summary>
        /// Cancelling posts here and only redirects back to the GET form; nothing is saved or
        /// reversed.
        /// </summary>
        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult CancelCreditCard()
        {
            return RedirectToAction("EscrowIndex", "EscrowBalance");
        }

        /// <summary>
        /// The provider's return is handled in two passes. With waitcontinue empty, the values are
        /// parked in Session and the user goes to Wait/Index. With waitcontinue set, the payment is
        /// validated and applied and the receipt is shown.
        /// </summary>
        public ActionResult ExternalCreditCard(string reference, string guid, string method, string certified, string username, string token, string ptgorderid, string payprogcontrol, string ptgprovider, string waitcontinue, string ptgtranid, string ptgfee)
        {
            MvcApplication.LogCreditCard("Received", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            var confirmationid = "";
            var fee = 0.0m;

            // First pass: the confirmation id and fee are read from the provider-specific request
            // through ExternalCreditCard, keyed by ptgprovider, not from query arguments.
            if (waitcontinue.IsEmpty())
            {
                var waitAction = "Index";
                var waitController = "Wait";

                Session["CC_Wait_ReturnController"] = ControllerContext.RouteData.Values["controller"].ToString();
                Session["CC_Wait_reference"] = reference;
                Session["CC_Wait_guid"] = guid;
                Session["CC_Wait_method"] = method;
                Session["CC_Wait_certified"] = certified;
                Session["CC_Wait_username"] = username;
                Session["CC_Wait_token"] = token;
                Session["CC_Wait_ptgorderid"] = ptgorderid;
                Session["CC_Wait_payprogcontrol"] = payprogcontrol;
                Session["CC_Wait_ptgprovider"] = ptgprovider;

                var targetprovider = ptgprovider;
                confirmationid = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetReferenceNumberFromRequest(targetprovider, Request);
                fee = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetFeeFromRequest(targetprovider, Request);

                Session["CC_Wait_tranid"] = confirmationid;
                // The fee is stored as text, so a later pass has to parse it back to a decimal.
                Session["CC_Wait_fee"] = fee.ToString();

                return RedirectToAction(waitAction, waitController);
            }

            // Second pass: the transaction id and fee come from ptgtranid and ptgfee, not from the
            // Request.
            confirmationid = ptgtranid;
            // If TryParse fails, fee is set to 0; for example "abc" gives 0, so the receipt omits
            // the fee line below.
            decimal.TryParse(ptgfee.NullSafeTrim(), out fee);

            // The payment is refused and the user returned to the form when the reference is
            // blank, does not equal the token CartController derives from guid, or the provider's
            // token check on the full request URL with the configured provider and password fails.
            if (string.IsNullOrWhiteSpace(reference) || CartController.GetToken(guid) != reference || !LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider, Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token))
            {
                return RedirectToAction("EscrowIndex", "EscrowBalance");
            }

            MvcApplication.LogCreditCard("Processing", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            // The callback can arrive in a session that belongs to a different user or to no user,
            // so the username is compared with the one stored in Session.
            var requiredLogon = username != Convert.ToString(System.Web.HttpContext.Current.Session["userName"]);

            if (requiredLogon)
            {
                // SetByPass(true) lets LogonUser sign in by username alone, and the session is
                // then filled in with an agent id of "0" when the logon has no agent.
                var logOn = new LandmarkWeb.Models.LogOnModel { UserName = username }; ;
                logOn.SetByPass(true);
                LogonAttempt logonUser = logOn.LogonUser();
                AccountController.SetUserSessionInfo(true, logOn.UserName, logonUser.UserId, logonUser.WebUserId, logonUser.Agent_ != null ? logonUser.Agent_.Id.ToString() : "0");
            }

            Order order = null;
            // order is always null at this point, so it is always loaded by ptgorderid;
            // Convert.ToInt64 throws on non-numeric text.
            if (order == null)
                order = Main.Instance().OrderService.GetOrder(Convert.ToInt64(ptgorderid), false);

            var agent = Main<Landmark.Domain.MainModule.Entities.Agent>.GetById(Convert.ToInt32(order.AgentId));

            // The balance is read before processing and the agent is reloaded afterwards, because
            // processing changes the stored balance. For example, 100 before and an order of 50
            // show 150 after.
            var beginningEscrowBalance = Convert.ToDecimal(agent.EscrowBalance);

            CreditCardInformationModel.ProcessCreditCardPaymentExternal(order, confirmationid, false, fee, payprogcontrol, true);
            agent = Main<Landmark.Domain.MainModule.Entities.Agent>.GetById(Convert.ToInt32(order.AgentId));
            var NewEscrowBalance = Convert.ToDecimal(agent.EscrowBalance);

            var action = "EscrowIndexReceipt";
            var controller = "EscrowBalance";

            // Sets the account info page as the redirectToAddress target in TempData, the same key
            // RedirectToTempDataIfDefined reads in the GET action.
            TempData["redirectToAddress"] = string.Format("~/{0}/{1}", "Account", "AccountInfo");

            var email = string.Format("Escrow balance deposit receipt from {0} County.", Main.Instance().GetSettingValue.GetCountyName());

            StringCollection sbReceiptMessages = new StringCollection();

            sbReceiptMessages.Add(String.Format("Escrow Deposit Order # {0}", order.Id.ToString()));
            sbReceiptMessages.Add(String.Empty);
            sbReceiptMessages.Add(String.Format("Credit Card transaction updated escrow balance for {0}.", agent.AgentName));
            sbReceiptMessages.Add(String.Empty);

            sbReceiptMessages.Add(String.Format("Beginning Balance {0} + Purchase {1} = New Escrow Balance {2}",
                                                            beginningEscrowBalance.ToString("C"),
                                                            order.TotalFees(),
                                                            NewEscrowBalance.ToString("C")));
            sbReceiptMessages.Add(String.Empty);

            // This entry and the String.Empty spacers are dropped from the HTML receipt, but the
            // email below is built from the same full collection.
            sbReceiptMessages.Add(Environment.NewLine);

            // The fee line appears only for a positive fee. For example, an order total of 50 and
            // a fee of 1.25 give "Purchase + Fee(s) = $51.25." in the current culture's currency
            // format.
            if (fee > 0)
            {
                sbReceiptMessages.Add(String.Format("Purchase + Fee(s) = {0}.", (order.TotalFees() + fee).ToString("C")));
                sbReceiptMessages.Add(String.Empty);
            }

            sbReceiptMessages.Add(String.Format("Sent to {0} on {1}.", agent.Email, DateTime.Now.ToShortDateString()));

            LoadViewBag(sbReceiptMessages);

            // The email is queued on a background thread and goes to the web user's address, not
            // the agent address named in the receipt text.
            Misc.SendEmailBackGroundThread(string.Empty, webUser.LastName, webUser.FirstName, webUser.Email, email, CreditCardInformationModel.GetEmailMessageFromReceiptText(sbReceiptMessages), false);

            return View("~/Views/Cart/EscrowIndexReceipt.cshtml");
        }

        /// <summary>
        /// The anti-forgery token and PreventDuplicateRequest guard the post. This explains the
        /// LastProcessedToken reset in the GET action when it shows a redirected model.
        /// </summary>
        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]
        public ActionResult EscrowIndex(CreditCardInformationModel creditCardInformationModel, FormCollection fc, string UpdateEscrowBalanceCreditCard, string GoHome)
        {
            // Make sure the session is valid and the web user is logged in
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            // Binding errors are copied into nvRangeErrors with empty keys only when no range
            // errors exist yet. The model then travels through TempData to the GET action, which
            // adds them back to ModelState.
            if (!ModelState.IsValid && creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                foreach (ModelState modelState in ViewData.ModelState.Values)
                {
                    foreach (ModelError error in modelState.Errors)
                    {
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, error.ErrorMessage);
                    }
                }
                TempData["CreditCardInformationModel"] = creditCardInformationModel;
                return RedirectToAction("EscrowIndex", "EscrowBalance");
            }

            // A user with no agent gets one from a throwaway 1.00 escrow deposit order, and the
            // user is saved. This must happen before payment, because PayByCreditCard loads the
            // agent by webUser.AgentId.
            if (webUser.AgentId == null || webUser.AgentId == 0)
            {
                Order EscrowOrder = Main.Instance().OrderService.GetWebUserEscrowDepositOrder(webUser.Id, 1.00M);
                webUser.AgentId = EscrowOrder.AgentId;
                Main<WebUser>.Change(webUser);
            }

            StringCollection sbReceiptMessages = new StringCollection();

            if (Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider)
            {
                // Amounts under one cent are rejected; for example, 0 or 0.005 add "Invalid
                // Payment Amount."
                if (creditCardInformationModel.Amount < 0.01M)
                {
                    creditCardInformationModel.nvRangeErrors.Add(String.Empty, "Invalid Payment Amount.");
                }
                else
                {
                    //put the escrow balance creation here, not in the payment processing for credit cards
                    Order EscrowOrder = Main.Instance().OrderService.GetWebUserEscrowDepositOrder(Convert.ToInt64(Main.Instance().ActiveWebUserId), creditCardInformationModel.Amount);
                    // The order is saved before the handoff so that it has an Id for the
                    // provider's callback, which later loads the order by ptgorderid.
                    Main.Instance().OrderService.SaveOrder(EscrowOrder);
                    // For the length of HandleExternalCreditCardPayment, the certified-purchase
                    // Session slot holds the escrow order Id, and the earlier value is put back
                    // once the call returns.
                    var actualPurchaseCertifiedValue = Session[cPurchaseMustBeCertified];
                    Session[cPurchaseMustBeCertified] = EscrowOrder.Id;
                    var epr = CartController.HandleExternalCreditCardPayment(Session, Request, Url, EscrowOrder,
                        "EscrowBalance", CheckForValidActiveAgent(), "CREDIT");
                    Session[cPurchaseMustBeCertified] = actualPurchaseCertifiedValue;
                    // A null result adds no error, so control falls through to the receipt branch
                    // below with an empty message list.
                    if (epr != null)
                    {
                        if (!epr.Success)
                        {
                            creditCardInformationModel.nvRangeErrors.Add(String.Empty, epr.Message);
                        }
                        else
                        {
                            // Some providers must be reached by a form post, so a partial view
                            // carries PostData to the provider URL; others take a plain redirect.
                            if (epr.Post)
                            {
                                return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml", new CreditCardInformationModel { ExternalPostData = epr.PostData, External = epr.Url });
                            }
                            else
                            {
                                return Redirect(epr.Url);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without an external provider, the card or eCheck is charged here, and any
                // failure shows up only as entries in nvRangeErrors.
                sbReceiptMessages = PayByCreditCard(creditCardInformationModel);
            }

            CheckForValidActiveWebUser();

            // Copies the user's agent and receipt-email preference to the linked sub-accounts,
            // since the agent may have just been assigned above.
            SaveSubAccountsDependentData(webUser);

            LoadViewBag(sbReceiptMessages);

            var action = "noAction";
            var controller = "noController";

            object values = null;

            // With errors, the model goes through TempData and a redirect back to the form. On
            // success, the receipt view is rendered directly, without a redirect.
            if (creditCardInformationModel.nvRangeErrors.Count > 0)
            {
                action = "EscrowIndex";
                controller = "EscrowBalance";
                TempData["CreditCardInformationModel"] = creditCardInformationModel;
            }
            else
            {
                action = "EscrowIndexReceipt";
                controller = "EscrowBalance";

                TempData["redirectToAddress"] = string.Format("~/{0}/{1}", "Account", "AccountInfo");

                var email = string.Format("Escrow balance deposit receipt from {0} County.", Main.Instance().GetSettingValue.GetCountyName());

                Misc.SendEmailBackGroundThread(string.Empty, webUser.LastName, webUser.FirstName, webUser.Email, email, CreditCardInformationModel.GetEmailMessageFromReceiptText(sbReceiptMessages), false);

                return View("~/Views/Cart/EscrowIndexReceipt.cshtml");
            }

            return RedirectToAction(action, controller, values);
        }

        /// <summary>
        /// Validates the model, checks the amount and agent, charges the payment and returns the
        /// receipt lines. On any failure it returns an empty or partial list and reports the
        /// problem through nvRangeErrors, which the caller checks.
        /// </summary>
        private StringCollection PayByCreditCard(CreditCardInformationModel creditCardInformationModel)
        {
            StringCollection sbReceiptMessages = new StringCollection();

            // The Session flag passed here is the one LoadViewBag set to false when the form was
            // last rendered.
            CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, Session[cSendDocumentMethodEmailOrUSPS]);

            if (creditCardInformationModel.Amount < 0.01M)
            {
                creditCardInformationModel.nvRangeErrors.Add(String.Empty, "Invalid Payment Amount.");
            }
            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                // Populate card fields
                CreditCardInformation CreditCardInformationData = CreditCardInformationModel.PopulateCardFields(creditCardInformationModel);
                // A null AgentId converts to 0, which normally finds no agent and adds "Invalid
                // Agent."
                var AgentInfo = Main<Landmark.Domain.MainModule.Entities.Agent>.GetById(Convert.ToInt32(webUser.AgentId));
                if (AgentInfo == null)
                {
                    creditCardInformationModel.nvRangeErrors.Add(String.Empty, "Invalid Agent.");
                }
                if (creditCardInformationModel.nvRangeErrors.Count == 0)
                {
                    try
                    {
                        var beginningEscrowBalance = Convert.ToDecimal(AgentInfo.EscrowBalance);

                        // The deposit order is created for the active web user with the entered
                        // amount and then charged with the populated card data.
                        Order escrowOrder = Main.Instance().OrderService.GetWebUserEscrowDepositOrder(Convert.ToInt64(Main.Instance().ActiveWebUserId), creditCardInformationModel.Amount);
                        CreditCardInformationModel.ProcessCreditCardPayment(creditCardInformationModel,
                                                                                escrowOrder,
                                                                                CreditCardInformationData,
                                                                                true, true);

                        // The agent is reloaded because ProcessCreditCardPayment changes the
                        // stored escrow balance; the reloaded balance is the "New Escrow Balance".
                        AgentInfo = Main<Landmark.Domain.MainModule.Entities.Agent>.GetById(Convert.ToInt32(webUser.AgentId));

                        var NewEscrowBalance = Convert.ToDecimal(AgentInfo.EscrowBalance);

                        sbReceiptMessages.Add(String.Format("Escrow Deposit Order # {0}", escrowOrder.Id.ToString()));

                        sbReceiptMessages.Add(String.Empty);

                        // The receipt wording follows the selected payment type, with eCheck
                        // payments named separately.
                        if (creditCardInformationModel.CreditCardSelectedType != CreditCard.eCreditCardType.ECHECK)
                        {
                            sbReceiptMessages.Add(String.Format("Credit Card transaction updated escrow balance for {0}.", AgentInfo.AgentName));
                        }
                        else
                        {
                            sbReceiptMessages.Add(String.Format("ECheck transaction updated escrow balance for {0}.", AgentInfo.AgentName));
                        }
                        sbReceiptMessages.Add(String.Empty);

                        sbReceiptMessages.Add(String.Format("Beginning Balance {0} + Purchase {1} = New Escrow Balance {2}",
                                                                    beginningEscrowBalance.ToString("C"),
                                                                    creditCardInformationModel.AmountGetString(),
                                                                    NewEscrowBalance.ToString("C")));
                        sbReceiptMessages.Add(String.Empty);

                        sbReceiptMessages.Add(Environment.NewLine);

                        // A fee line is added only when AmountPlusFee differs from Amount. For
                        // example, 100 and 102.50 give "Purchase + Fee(s) = $102.50."
                        if (creditCardInformationModel.Amount != creditCardInformationModel.AmountPlusFee())
                        {
                            sbReceiptMessages.Add(String.Format("Purchase + Fee(s) = {0}.", creditCardInformationModel.AmountPlusFee().ToString("C")));
                            sbReceiptMessages.Add(String.Empty);
                        }

                        sbReceiptMessages.Add(String.Format("Sent to {0} on {1}.", AgentInfo.Email, DateTime.Now.ToShortDateString()));
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and its message becomes a form error; receipt
                        // lines added before the failure stay in the list, but the caller takes
                        // the error path because nvRangeErrors is no longer empty.
                        Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                        creditCardInformationModel.nvRangeErrors.Add(String.Empty, ex.Message);
                    }
                }

            }
            return sbReceiptMessages;
        }

        /// <summary>
        /// Only a master account, one with MasterAccountId null or 0, pushes its AgentId and
        /// WantReceiptEmail to every other user id returned for it; the parent itself is filtered
        /// out, and each sub-account is saved one at a time.
        /// </summary>
        private void SaveSubAccountsDependentData(WebUser WebUserParent)
        {
            if (WebUserParent.MasterAccountId == null || WebUserParent.MasterAccountId == 0)
            {
                List<long> SubAccounts = Main.Instance().OrderService.GetWebAccountUsersIds(WebUserParent.Id);
                foreach (var userid in SubAccounts.Where(m => m != WebUserParent.Id))
                {
                    WebUser webSubUser = Main<WebUser>.GetById(userid);
                    webSubUser.AgentId = WebUserParent.AgentId;
                    webSubUser.WantReceiptEmail = WebUserParent.WantReceiptEmail;
                    Main<WebUser>.Change(webSubUser);
                }
            }
        }
    }
}
