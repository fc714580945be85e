/*
 * Handles a signed-in web user buying or renewing a subscription, by credit card, e-check, escrow
 * or an external card provider. The GET SubscriberIndex builds a CreditCardInformationModel,
 * prices it through FindSubscriberFee and fills the ViewBag through LoadViewBag. The POST
 * SubscriberIndex prices it again, builds the subscription order and picks a payment path from the
 * pressed button, then finishes in CompleteTransaction. Every failure is added to the model's
 * nvRangeErrors list, and ReportErrors copies that list into ModelState. A failed POST stores the
 * model in TempData and redirects to the GET, which reuses it. ExternalCreditCard is the
 * provider's return point: its first call parks the parameters in session for a wait page, and a
 * second call with waitcontinue set records the payment.
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.ExternalCreditCard;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

// ReSharper disable once CheckNamespace
namespace LandmarkWeb.Controllers
{
    public class SubscriberMaintenanceController : _FenrizaBaseController
    {
        private const string _annualSubscription = "ANNUAL SUBSCRIPTION";
        private const string _WebSubscriberMonthlyFee = "Web Subscriber Monthly Fee";

        /// <summary>
        /// Besides filling the ViewBag, resets the delivery-method and certified-purchase session
        /// flags to false, so the subscription page starts with neither option set.
        /// </summary>
        private void LoadViewBag(Decimal monthlyFee, StringCollection sbReceiptMessages)
        {
            ViewBag.LegalSubscription = Main.Instance().GetSettingValue.GetLegalSubscription();
            ViewBag.SubscriberFee = monthlyFee;

            ViewBag.ReceiptMessages = sbReceiptMessages;

            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();

            ViewBag.ECommerce = SetECommerce();

            this.Session[cSendDocumentMethodEmailOrUSPS] = false;
            this.Session[cPurchaseMustBeCertified] = false;

            ViewBag.UseAnnualSubscription = Main.Instance().GetSettingValue.GetUseAnnualSubscription;

            // Both out values are thrown away; only the message text goes to the view.
            int i;
            DateTime dtExpire;
            ViewBag.SubscriptionMessage = MakeSubscriptionMessage(out i, out dtExpire);
        }

        /// <summary>
        /// Returns the subscription status text, with days remaining and an expiry date as out
        /// values. When annual subscriptions are off, the configured message comes back unchanged,
        /// with days 0 and an expiry one year from now. In annual mode, a five-character expire
        /// setting is a fixed yearly date. Any other length gives a rolling year counted from the
        /// web user's paid-to date.
        /// </summary>
        private string MakeSubscriptionMessage(out int days, out DateTime dtExpire)
        {
            days = 0;
            dtExpire = DateTime.Now.AddYears(1);
            var smsg = Main.Instance().GetSettingValue.GetSubscriptionMessage;
            var exp = Main.Instance().GetSettingValue.GetSubscriptionExpireMMYY;

            if (Main.Instance().GetSettingValue.GetUseAnnualSubscription)
            {

                // Rolling year. A paid-to date that is today or already past, or missing
                // (GetValueOrDefault gives DateTime.MinValue), starts the year from now. Otherwise
                // the year is added to the paid-to date: paid up two months ahead gives an expiry
                // about fourteen months away, roughly 425 days.
                if (exp.Length != 5)
                {
                    DateTime today = DateTime.Now;
                    if (webUser.PaidToDate.GetValueOrDefault().Date <= today.Date)
                    {
                        dtExpire = today.AddYears(1);
                    }
                    else
                    {
                        dtExpire = webUser.PaidToDate.GetValueOrDefault().AddYears(1);
                    }

                    // Convert.ToInt32 on a double rounds to the nearest whole number, with ties
                    // going to the even number, so 364.6 days becomes 365.
                    days = Convert.ToInt32((dtExpire - today).TotalDays);
                    smsg = Main.Instance().GetSettingValue.GetSubscriptionMessage
                        .Replace("[DAYS]", days.ToString()).Replace("[EXPIREDATE]", dtExpire.ToString("MM/dd/yyyy"));

                    // Below the configured threshold, the soon-to-expire message replaces the
                    // normal one, with both placeholders filled the same way.
                    if (days < Main.Instance().GetSettingValue.GetSubscriptionSoonToExpireDays)
                    {
                        smsg = Main.Instance().GetSettingValue.GetSubscriptionSoonToExpireDaysMassage
                            .Replace("[DAYS]", days.ToString()).Replace("[EXPIREDATE]", dtExpire.ToString("MM/dd/yyyy"));
                    }
                }
                else
                {
                    // The current year is appended to the setting and the result is parsed with
                    // the current culture. If parsing fails, TryParse leaves dtExpire at
                    // DateTime.MinValue. Adding 23:59 makes the expiry cover the whole last day.
                    exp = String.Format("{0}/{1}", exp, DateTime.Now.Year);
                    DateTime.TryParse(exp, out dtExpire);
                    dtExpire = dtExpire.AddHours(23.0).AddMinutes(59);

                    DateTime today = DateTime.Now;
                    // Takes only the hour and minute off the current time, so "today" is about the
                    // start of the day and the day count is measured from there.
                    today = today.AddHours(-DateTime.Now.Hour);
                    today = today.AddMinutes(-DateTime.Now.Minute);

                    // If this year's fixed date has already passed, it moves to next year. A date
                    // two months in the past gives about 300 days.
                    if (dtExpire > today)
                        days = Convert.ToInt32((dtExpire - today).TotalDays);
                    else
                    {
                        dtExpire = dtExpire.AddYears(1);
                        days = Convert.ToInt32((dtExpire - today).TotalDays);
                    }

                    smsg = Main.Instance().GetSettingValue.GetSubscriptionMessage
                        .Replace("[DAYS]", days.ToString()).Replace("[EXPIREDATE]", dtExpire.ToString("MM/dd/yyyy"));

                    if (days < Main.Instance().GetSettingValue.GetSubscriptionSoonToExpireDays)
                    {
                        smsg = Main.Instance().GetSettingValue.GetSubscriptionSoonToExpireDaysMassage
                            .Replace("[DAYS]", days.ToString()).Replace("[EXPIREDATE]", dtExpire.ToString("MM/dd/yyyy"));
                    }

                }
            }

            // Only the non-annual path can leave this placeholder, because both annual branches
            // replace it. An unfilled message is blanked so the raw placeholder is never shown.
            if (smsg.Contains("[EXPIREDATE]"))
            {
                smsg = string.Empty;
            }

            return smsg;
        }

        /// <summary>
        /// Copies each nvRangeErrors entry into ModelState under its own key; an empty key makes a
        /// model-level error for the validation summary. Returns whether any entry existed, though
        /// the callers here ignore that.
        /// </summary>
        private bool ReportErrors(CreditCardInformationModel creditCardInformationModel)
        {
            bool anyErrors = false;
            for (int i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                anyErrors = true;
                this.ModelState.AddModelError(creditCardInformationModel.nvRangeErrors.GetKey(i), creditCardInformationModel.nvRangeErrors.Get(i));
            }

            return anyErrors;
        }

        public ActionResult ReturnToAccountInfo()
        {
            // Both checks must pass: a valid active web user, and an AllowAnonymousShoppingCart
            // entry present in application state.
            if (CheckForValidActiveWebUser() == false || 
                HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            return RedirectToAction("AccountInfoWebUser", "AccountWebUser");
        }

        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult SubscriberIndex()
        {
            // A redirect already waiting in TempData comes before every other check.
            string tempRedirectTo = RedirectToTempDataIfDefined();
            if (tempRedirectTo != string.Empty)
            {
                return Redirect(tempRedirectTo);
            }

            if (CheckForValidActiveWebUser() == false ||
                HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            // Subscriptions priced by quantity are handled entirely by
            // SubscriberMaintenanceOnQuantityController.
            if (Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
            {
                return RedirectToAction("SubscriberOnQuantityIndex", "SubscriberMaintenanceOnQuantity");
            }

            CreditCardInformationModel creditCardInformationModel = null;
            // A model in TempData means the POST failed and redirected here. Its entered values
            // and errors are reused instead of building a new one, and the session's
            // LastProcessedToken is reset first.
            if (TempData["CreditCardInformationModel"] != null)
            {
                this.Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";
                creditCardInformationModel = (CreditCardInformationModel)TempData["CreditCardInformationModel"];
            }
            else
            {
                // AllowECheckPayments is set on the type, not on the instance, so the setting
                // applies to every CreditCardInformationModel.
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();
                creditCardInformationModel = new CreditCardInformationModel();
                creditCardInformationModel.LoadDefaultsFromWebUser(webUser, webUser.Email);
            }

            // Saved so DidSubscriptionLevelChanged can tell, after payment, whether the level
            // changed. That method reads this key with no null check, so this GET must run first.
            this.Session["InitialSubscriberLevel"] = webUser.SubscriberLevel;

            // PaidToDate is nullable, and a lifted comparison with null is false, so users without
            // a paid-to date get no notice.
            if (webUser.PaidToDate < DateTime.Now)
            {
                creditCardInformationModel.InformationMessages.Add(@"Active subscriver rights and privileges will not be available until this account is logged out and logged back in after purchase.");
                TempData["AdditionalInfoMsg"] = "Notice: You will need to log out and in again to the website before you will be able to view images.";
            }

            decimal FeeAmount = 0.00m;
            // FindSubscriberFee adds any pricing problems to nvRangeErrors; ReportErrors below
            // moves them into ModelState for the view.
            FindSubscriberFee(creditCardInformationModel, ref FeeAmount);
            creditCardInformationModel.Amount = FeeAmount;
            Initialize(".blue");
            LoadViewBag(FeeAmount, new StringCollection());
            ReportErrors(creditCardInformationModel);
            return View(creditCardInformationModel);
        }

        /// <summary>
        /// Starts from the total fees of a one-month order for the web user, then clamps that total
        /// to the fee disbursement of the configured fee code. Max applies only when above zero;
        /// min always applies. With max 10.00 and min 5.00, a total of 12.50 becomes 10.00 and 3.00
        /// becomes 5.00. Each problem adds an error, and the steps keep running after one is found.
        /// </summary>
        private void FindSubscriberFee(CreditCardInformationModel creditCardInformationModel, ref decimal FeeAmount)
        {
            FeeAmount = 0.00m;
            // Fee which will be calculated
            string feeCode = Main.Instance().GetSettingValue.GetSubscriberPaymentFeeCode();
            if (feeCode == string.Empty)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, @"SubscriberPaymentFeeCode must be name a fee.");
            }

            Order subscriptionOrder = Main.Instance().OrderService.GetWebUserMonthlyOrder(webUser.Id, 1);
            FeeAmount = subscriptionOrder.TotalFees();

            FeeDisbursement fd = null;
            Fee fee = CartCheckOutModel.GetFee(feeCode);
            if (fee == null)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, string.Format("Fee = [{0}] not found.", feeCode));
            }

            if (fee != null)
            {
                // The disbursement whose VariableName is "total", matched case-insensitively,
                // wins; otherwise the first disbursement for the fee is used.
                fd = Main<FeeDisbursement>.GetAll().Where(m => m.FeeId == fee.Id && m.VariableName.ToLower() == "total").FirstOrDefault();
                if (fd == null)
                {
                    fd = Main<FeeDisbursement>.GetAll().Where(m => m.FeeId == fee.Id).FirstOrDefault();
                }
            }


            if (fd != null)
            {
                if (FeeAmount > fd.MaxAmount && fd.MaxAmount > 0)
                {
                    FeeAmount = fd.MaxAmount;
                }

                if (FeeAmount < fd.MinAmount)
                {
                    FeeAmount = fd.MinAmount;
                }
            }

            // Anything under one cent, including zero when no fees or disbursement apply, is
            // reported as invalid.
            if (FeeAmount < 0.01m)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, @"Fee Amount is invalid.");
            }
        }

        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult CancelCreditCard()
        {
            return RedirectToAction("SubscriberIndex", "SubscriberMaintenance");
        }

        /// <summary>
        /// Runs twice per payment. The first call, without waitcontinue, stores every parameter in
        /// session and reads the transaction id and fee from the raw request in the way the named
        /// provider sends them. The second call, with waitcontinue, takes them from ptgtranid and
        /// ptgfee, checks them and records the payment.
        /// </summary>
        public ActionResult ExternalCreditCard(string reference, string guid, string method, string certified,
            string username, string token, string ptgorderid, string payprogcontrol, string ptgprovider,
            string waitcontinue, string ptgtranid, string ptgfee)
        {
            MvcApplication.LogCreditCard("Received", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            string tranid1 = "";
            decimal amount1 = 0;
            if (waitcontinue.IsEmpty())
            {
                var controller = "Index";
                var action = "Wait";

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

                string prov = ptgprovider;

                tranid1 = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetReferenceNumberFromRequest(prov, Request);
                amount1 = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetFeeFromRequest(prov, Request);


                Session["CC_Wait_tranid"] = tranid1;
                Session["CC_Wait_fee"] = amount1.ToString();

                // RedirectToAction takes the action name first, so this goes to the Index action
                // of the Wait controller.
                return RedirectToAction(controller, action);
            }

            tranid1 = ptgtranid;
            // An unparsable or missing fee leaves the amount at 0.
            Decimal.TryParse(ptgfee.NullSafeTrim(), out amount1);

            // The reference must equal the token CartController.GetToken derives from guid; if
            // not, nothing is recorded and the user goes back to the cart.
            if (string.IsNullOrWhiteSpace(reference) || CartController.GetToken(guid) != reference)
            {
                return RedirectToAction("Index", "Cart");
            }

            string tranid = tranid1;
            Decimal amount = amount1;

            // The provider token is checked against the configured provider, its password and the
            // full request URL before any payment is recorded.
            if (!LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider,
                Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token))
            {
                return RedirectToAction("Index", "Cart");
            }

            MvcApplication.LogCreditCard("Processing", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, tranid, ptgfee);

            // If the returning username differs from the session's user, that user is logged on
            // with the bypass flag and the session is set up, so the rest of this method acts for
            // the paying user.
            bool symlink = username != Convert.ToString(System.Web.HttpContext.Current.Session["userName"]);
            if (symlink)
            {
                LogOnModel m = new LogOnModel();
                m.UserName = username;
                m.SetByPass(true);
                LogonAttempt u2 = m.LogonUser();
                AccountController.SetUserSessionInfo(true, m.UserName, u2.UserId, u2.WebUserId, u2.Agent_ != null ? u2.Agent_.Id.ToString() : "0");
            }

            // Convert.ToInt64 throws FormatException when ptgorderid is not numeric.
            Order order = Main.Instance().OrderService.GetOrder(Convert.ToInt64(ptgorderid), false);

            // Payment is recorded only while the order has no receipt, so a repeated callback does
            // not pay twice. When a receipt exists, the null result is treated by MVC as an empty
            // response.
            if (Main.Instance().OrderService.GetReceiptForOrder(order.Id, false) == null)
            {
                ReceiptPostParams postparam = CreditCardInformationModel.ProcessCreditCardPaymentExternal(
                    order, tranid, false, amount, payprogcontrol, true);
                postparam.ExternalPayment = true;
                // With external set, CompleteTransaction sends no receipt email and does the
                // history and annual paid-to updates itself.
                return CompleteTransaction(null, true);
            }

            return null;
        }

        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]
        public ActionResult SubscriberIndex(CreditCardInformationModel creditCardInformationModel, FormCollection form)
        {
            // The pressed button is sent as a key that starts with "button"; "buttonPayEscrow"
            // gives "PayEscrow". First throws if no such key is posted.
            string buttonName = Request.Params.AllKeys
                .Where(p => p.StartsWith("button"))
                .Select(p => p.Substring("button".Length)).First();
            StringCollection sbReceiptMessages = new StringCollection();
            if (CheckForValidActiveWebUser() == false || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            // Model-binding errors are moved into nvRangeErrors only when it is empty, so every
            // later check reads one list.
            if (!ModelState.IsValid && creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                foreach (ModelState modelState in ViewData.ModelState.Values)
                {
                    foreach (ModelError error in modelState.Errors)
                    {
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, error.ErrorMessage);
                    }
                }
            }

            decimal FeeAmount = 0.00m;
            FindSubscriberFee(creditCardInformationModel, ref FeeAmount);

            int monthsToBuy = 0;

            // Annual mode always buys 12 months, and the posted month choice is dropped from
            // validation.
            if (Main.Instance().GetSettingValue.GetUseAnnualSubscription)
            {
                ModelState.Remove("CreditCardSelectedMonthsToPay");
                monthsToBuy = 12;
                creditCardInformationModel.CreditCardSelectedMonthsToPay = monthsToBuy.ToString();
            }

            // A non-numeric month choice parses to 0 and adds an error, but a zero-month order is
            // still built below.
            int.TryParse(creditCardInformationModel.CreditCardSelectedMonthsToPay, out monthsToBuy);

            if (monthsToBuy == 0)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Months to buy is invalid.");
            }

            Order subscriptionOrder = Main.Instance().OrderService.GetWebUserMonthlyOrder(webUser.Id, monthsToBuy);
            // The month count is set here, and again inside PayUsingCreditCard and PayUsingEscrow.
            Main.Instance().SetMonthsToSubscribe(subscriptionOrder, monthsToBuy);


            decimal ammount = 0.00m;
            string AmmountStr = form["TotalAmountHiddenControl"].Replace("$", string.Empty).NullSafeTrim();
            Decimal.TryParse(AmmountStr, out ammount);

            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                // Button names are compared case-insensitively. An unknown name adds "No payment
                // method selected."
                if (string.Equals(buttonName, "PayCreditCartExternal", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Saved first so the order has an Id for the external provider.
                    Main.Instance().OrderService.SaveOrder(subscriptionOrder);

                    object o = Session[cPurchaseMustBeCertified];
                    // The certified-purchase session slot holds the order id only for the length
                    // of this call; the earlier value is then put back.
                    Session[cPurchaseMustBeCertified] = subscriptionOrder.Id;
                    var response = CartController.HandleExternalCreditCardPayment(Session, Request, Url, subscriptionOrder,
                        "SubscriberMaintenance", CheckForValidActiveAgent(), "CREDIT");
                    Session[cPurchaseMustBeCertified] = o;

                    if (response != null)
                    {
                        if (!response.Success)
                        {
                            creditCardInformationModel.nvRangeErrors.Add(string.Empty, response.Message);
                        }
                        else
                        {
                            // Providers that need a form post get an auto-posting partial view;
                            // others get a plain redirect to their URL.
                            if (response.Post)
                                return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml",
                                    new CreditCardInformationModel { ExternalPostData = response.PostData, External = response.Url });

                            return Redirect(response.Url);
                        }
                    }
                    else
                    {
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, "External payment could not be started.");
                    }
                }
                else if (string.Equals(buttonName, "PayCreditCart", StringComparison.CurrentCultureIgnoreCase))
                {
                    sbReceiptMessages = PayUsingCreditCard(subscriptionOrder, creditCardInformationModel, monthsToBuy, FeeAmount);
                }
                else if (string.Equals(buttonName, "PayEscrow", StringComparison.CurrentCultureIgnoreCase))
                {
                    sbReceiptMessages = PayUsingEscrow(subscriptionOrder, creditCardInformationModel, monthsToBuy, FeeAmount);
                    CheckForValidActiveWebUser();
                }
                else
                {
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, "No payment method selected.");
                }

                // Runs only when the payment added no errors. History is captured with the paid-to
                // date from before the change. In annual mode, PaidToDate is then set to the
                // expiry MakeSubscriptionMessage works out from that old date.
                if (creditCardInformationModel.nvRangeErrors.Count == 0)
                {
                    SubscriberMaintenanceOnQuantityController.CaptureSubsciptionHistory(webUser.Id, 0, webUser.PaidToDate);

                    if (Main.Instance().GetSettingValue.GetUseAnnualSubscription)
                    {
                        int i;
                        DateTime dtExpire;
                        MakeSubscriptionMessage(out i, out dtExpire);

                        webUser.PaidToDate = dtExpire;
                        Main<WebUser>.Change(webUser);
                    }
                }
            }
            ReportErrors(creditCardInformationModel);

            // On success the receipt view is returned directly. Otherwise the model goes into
            // TempData, and the redirect to the GET shows its errors again.
            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                return CompleteTransaction(sbReceiptMessages, false);
            }

            ViewBag.LegalSubscription = Main.Instance().GetSettingValue.GetLegalSubscription();

            TempData["redirectToAddress"] = null;
            TempData["CreditCardInformationModel"] = creditCardInformationModel;
            return RedirectToAction("SubscriberIndex", "SubscriberMaintenance");
        }

        /// <summary>
        /// Shared end of both payment paths. If PaidToDate is still before now, cart copy fees are
        /// repriced, and sub-accounts always get their paid-to dates updated. In-site payments
        /// email the receipt and reprice the cart after a level change. External payments instead
        /// record history and the annual paid-to date here, because their POST never reached that
        /// step.
        /// </summary>
        private ActionResult CompleteTransaction(StringCollection sbReceiptMessages, bool external = false)
        {
            if (external)
            {
                CheckForValidActiveWebUser();
            }

            if (webUser.PaidToDate < DateTime.Now)
            {
                ResetRights();
                ResetDocumentFees();
            }

            SubscriberMaintenanceOnQuantityController.UpdatedPaidToDateOfSubAccounts(webUser.Id);
            if (!external)
            {
                TempData["redirectToAddress"] = UrlAccountInfo();
                var subject1 = string.Format("Subscription receipt from {0} County.", Main.Instance().GetSettingValue.GetCountyName());
                Misc.SendEmailBackGroundThread(string.Empty, webUser.LastName, webUser.FirstName, webUser.Email, subject1, CreditCardInformationModel.GetEmailMessageFromReceiptText(sbReceiptMessages), false);

                DidSubscriptionLevelChanged();

                return View("~/Views/SubscriberMaintenance/SubscriberIndexReceipt.cshtml");
            }
            else
            {
                SubscriberMaintenanceOnQuantityController.CaptureSubsciptionHistory(webUser.Id, 0, webUser.PaidToDate);

                if (Main.Instance().GetSettingValue.GetUseAnnualSubscription)
                {
                    int i;
                    DateTime dtExpire;
                    MakeSubscriptionMessage(out i, out dtExpire);

                    webUser.PaidToDate = dtExpire;
                    Main<WebUser>.Change(webUser);
                }

                return RedirectToAction("AccountInfo", "Account");
            }
        }

        private void DidSubscriptionLevelChanged()
        {
            // The same user and application-state checks as the actions; if either fails, nothing
            // is repriced.
            if (CheckForValidActiveWebUser() == false || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return;
            }

            if (Main.Instance().ShowTrieDataShoppingCart)
            {
                return;
            }

            int SubscriberLevel;
            // Reads the level saved by the GET SubscriberIndex; a missing session value throws
            // here.
            int.TryParse(this.Session["InitialSubscriberLevel"].ToString(), out SubscriberLevel);

            // On a level change, every cart document is removed and added again so its fees are
            // worked out at the new level.
            if (SubscriberLevel != webUser.SubscriberLevel)
            {
                WebUser wub = Main<WebUser>.GetById(webUser.Id);

                Order Order = Main.Instance().OrderService.GetWebUserCartOrder(wub.Id);
                // Ids are gathered before any removal, so the loops don't walk Order.Documents
                // while documents are taken out of the order.
                List<long> l = new List<long>();

                foreach (Document d in Order.Documents)
                    l.Add((long)Convert.ToUInt32(d.SearchDocumentId));

                foreach (long d in l)
                    Main.Instance().RemoveDocFromCart(Order, d);

                foreach (long d in l)
                    Main.Instance().AddDocToCart(Order, d, null, null, HttpContext);
            }
            return;
        }

        /// <summary>
        /// Goes through the user's loaded orders and, for each document fee whose ProgramControl is
        /// "copyfee", finds the active fee with the same description. If its code is one of four
        /// web-user copy fees, the matching subscriber fee is chosen. Document, old code and new
        /// code are stored in three lists that share one index, so a document with two matching
        /// fees appears twice. The swap loop then walks them in step, and the orders are saved only
        /// if at least one swap happened.
        /// </summary>
        private void ResetDocumentFees()
        {
            List<Document> l = new List<Document>();
            StringCollection acrFees = new StringCollection();
            StringCollection feeReplacements = new StringCollection();

            CartCheckOutModel CartCheckOutModel = new CartCheckOutModel(webUser, Main.Instance().GetSettingValue.GetUsingDeliveryQueues());
            CartCheckOutModel.SendDocumentMethod = CartCheckOutModel.eSendDocumentMethod.OptionNotSelected;
            CartCheckOutModel.UncertifiedOrCertified = CartCheckOutModel.eUncertifiedOrCertified.NoOptionsSelected;
            List<Order> Orders = CartCheckOutModel.orderReportModel.LoadOrders(false, 0, 0);
            int i = -1;
            if (Orders != null)
            {
                foreach (Order s in Orders)
                {
                    foreach (Document d in s.Documents)
                    {
                        foreach (var feeCode in d.DocumentFees.Where(m => string.Equals(m.ProgramControl, "copyfee", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            Fee fee = MvcApplication.Fees.Where(t => t.Description.NullSafeTrimToLower() == feeCode.Description.ToLower() && t.Active == true).FirstOrDefault();
                            if (fee != null && fee.Id > 0)
                            {
                                string newFeeCode = "";
                                if (fee.Code == Main.Instance().GetSettingValue.GetWebUserCopyFee())
                                {
                                    newFeeCode = Main.Instance().GetSettingValue.GetWebSubscriberCopyFee();
                                }
                                else if (fee.Code == Main.Instance().GetSettingValue.GetWebUserPlattCopyFee())
                                {
                                    newFeeCode = Main.Instance().GetSettingValue.GetSubscriberPlattCopyFee();
                                }
                                else if (fee.Code == Main.Instance().GetSettingValue.GetWebUserInternalCopyFee())
                                {
                                    newFeeCode = Main.Instance().GetSettingValue.GetWebSubscriberInternalCopyFee();
                                }
                                else if (fee.Code == Main.Instance().GetSettingValue.WebUser_CopyFee2)
                                {
                                    newFeeCode = Main.Instance().GetSettingValue.WebSubscriber_CopyFee2;
                                }

                                if (newFeeCode != "")
                                {
                                    l.Add(d);
                                    acrFees.Add(fee.Code);
                                    feeReplacements.Add(newFeeCode);
                                }
                            }
                        }
                    }
                }
            }

            i = -1;
            foreach (Document d in l)
            {
                i++;
                CartCheckOutModel.RemoveDocumentFee(d, acrFees[i]);
                // The replacement fee is added using the document's page count.
                CartCheckOutModel.AddDocumentFee(d, feeReplacements[i], d.PageCount);
            }

            // i above -1 means at least one fee was swapped.
            if (i > -1)
            {
                foreach (Order s in Orders)
                {
                    Main.Instance().OrderService.SaveOrder(s);
                }
            }
        }

        private void ResetRights()
        {
            return;
        }

        /// <summary>
        /// Clears the two session flags, checks the card fields and charges the order. A charging
        /// exception becomes a model error rather than ending the method. The receipt text is built
        /// even when checking or charging fails; the caller uses the text only if nvRangeErrors
        /// stays empty.
        /// </summary>
        private StringCollection PayUsingCreditCard(Order subscriptionOrder, CreditCardInformationModel creditCardInformationModel, int monthsToBuy, decimal monthyFee)
        {
            StringCollection sbReceiptMessages = new StringCollection();
            Main.Instance().SetMonthsToSubscribe(subscriptionOrder, monthsToBuy);

            try
            {
                this.Session[cPurchaseMustBeCertified] = null;
                this.Session[cSendDocumentMethodEmailOrUSPS] = null;
                if (CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, this.Session[cSendDocumentMethodEmailOrUSPS]))
                {
                    try
                    {
                        CreditCardInformation ci = CreditCardInformationModel.PopulateCardFields(creditCardInformationModel);
                        var results = CreditCardInformationModel.ProcessCreditCardPayment(creditCardInformationModel, subscriptionOrder, ci, true, true);
                    }
                    catch (Exception e)
                    {
                        TraceLogging.LogInfo("ERROR: " + e.ToString());
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, e.Message);
                    }
                }

                // The receipt opening depends on the chosen type: e-check, or credit card for
                // every other type.
                if (creditCardInformationModel.CreditCardSelectedType != CreditCard.eCreditCardType.ECHECK)
                {
                    sbReceiptMessages.Add(string.Format("Credit Card used for subscription purchase by {0} {1}.", webUser.FirstName, webUser.LastName));
                }
                else
                {
                    sbReceiptMessages.Add(string.Format("ECheck used for subscription purchase by {0} {1}.", webUser.FirstName, webUser.LastName));
                }

                sbReceiptMessages.Add(string.Empty);

                if (Main.Instance().GetSettingValue.GetUseAnnualSubscription == false)
                {
                    sbReceiptMessages.Add(string.Format("Months purchased {0}.  Fee per month {1}.",
                        monthsToBuy, monthyFee.ToString("C")));
                }
                else
                {
                    sbReceiptMessages.Add(string.Format("Annual subscription fee {0}.", monthyFee.ToString("C")));
                }

                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Format("Total purchase {0}.", creditCardInformationModel.Amount.ToString("C")));
                sbReceiptMessages.Add(string.Empty);

                if (creditCardInformationModel.CreditCardSelectedType != CreditCard.eCreditCardType.ECHECK)
                {
                    // A card-fee line appears only when AmountPlusFee differs from Amount.
                    if (creditCardInformationModel.Amount != creditCardInformationModel.AmountPlusFee())
                    {
                        sbReceiptMessages.Add(string.Format("Total purchase + Credit Card Fee = {0}.", creditCardInformationModel.AmountPlusFee().ToString("C")));
                        sbReceiptMessages.Add(string.Empty);
                    }
                }

                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Format("Sent to {0} on {1}.", webUser.Email, DateTime.Now.ToShortDateString()));
            }
            catch (Exception e)
            {
                TraceLogging.LogInfo("ERROR: " + e.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, e.Message);
            }

            return sbReceiptMessages;
        }

        /// <summary>
        /// Checks the escrow balance first; a shortfall adds an error and skips the payment, but
        /// the receipt lines are still built. A failed escrow payment returns an empty collection
        /// early. In both cases the error makes the caller discard the text.
        /// </summary>
        private StringCollection PayUsingEscrow(Order subscriptionOrder, CreditCardInformationModel creditCardInformationModel, int monthsToBuy, decimal monthyFee)
        {
            StringCollection sbReceiptMessages = new StringCollection();
            Main.Instance().SetMonthsToSubscribe(subscriptionOrder, monthsToBuy);
            bool AgentCanPayCart = CartCheckOutModel.AgentCanPayCartWithEscrow(subscriptionOrder);
            if (!AgentCanPayCart)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, @"Insufficient balance for purchase.");
            }

            try
            {
                if (creditCardInformationModel.nvRangeErrors.Count == 0)
                {
                    if (CartCheckOutModel.PayUsingEscrow(subscriptionOrder) == false)
                    {
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, @"Payment by escrow failed.");
                        return sbReceiptMessages;
                    }
                }

                sbReceiptMessages.Add(string.Format("Escrow used for subscription purchase by {0} {1}.", webUser.FirstName, webUser.LastName));
                sbReceiptMessages.Add(string.Empty);

                if (Main.Instance().GetSettingValue.GetUseAnnualSubscription == false)
                {
                    sbReceiptMessages.Add(string.Format("Months purchased {0}.  Fee per month {1}.",
                        monthsToBuy, monthyFee.ToString("C")));
                }
                else
                {
                    sbReceiptMessages.Add(string.Format("Annual subscription fee {0}.", monthyFee.ToString("C")));
                }

                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Format("Total purchase {0}.", creditCardInformationModel.Amount.ToString("C")));
                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Format("Sent to {0} on {1}.", webUser.Email, DateTime.Now.ToShortDateString()));
            }
            catch (Exception e)
            {
                TraceLogging.LogInfo("ERROR: " + e.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, e.Message);
            }

            return sbReceiptMessages;
        }
    }
}
