/*
 * Runs the payment-option step of checkout for an e-recording order. The GET Index shows the
 * options view. When a failed POST has left a model in TempData, it reloads that model and its
 * range errors. The POST validates the chosen option and loads or creates the order from the
 * "SubmitOrder_Model" session entry. It then either redirects to card payment or charges a project
 * account and shows the completion view. ExternalCreditCard handles calls from an outside card
 * processor: without waitcontinue it stores the request values in session and redirects to a wait
 * page; with waitcontinue it checks tokens, restores the user's logon if needed, finds the order
 * and records the payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LandmarkWeb.Models;

using Landmark.Application.MainModule.OrderManagementService;
using Landmark.Application.MainModule.WorkerService.eRecord;
using Landmark.Domain.MainModule.Entities;

using LandmarkWeb.Models.ECommerce;

namespace LandmarkWeb.Controllers
{
    public class SubmitOrderPaymentOptionsController : _FenrizaBaseController
    {
        /// <summary>
        /// TempData key written by the POST Index on failure and read by the GET Index, so the
        /// model and its errors survive the redirect between them.
        /// </summary>
        private const string cSubmitOrderPaymentOptionsModel = "SubmitOrderPaymentOptionsModel";

        /// <summary>
        /// Gives true only for an agent, and only when the vendor supports tokens for payments and
        /// the web e-record require-payment setting is on. Every non-agent gets false without
        /// either setting being read.
        /// </summary>
        public static bool RequirePayment(bool isAgent)
        {
            bool rb = false;

            if (isAgent)
            {
                if (Main.Instance().OrderService.VendorSupportsTokensForPayments() && Main.Instance().GetSettingValue.WebERecordRequirePayment())
                {
                    rb = true;
                }
            }
            return rb;

        }

        #region Private Methods

        private void LoadViewBag()
        {
            // No entries used.
        }

        /// <summary>
        /// Copies each entry of nvRangeErrors into ModelState under its own key so the view can
        /// show it. Returns true when there was at least one entry. An empty collection leaves
        /// ModelState untouched and returns false. Index ignores the result.
        /// </summary>
        private bool ReportErrors(SubmitOrderPaymentOptionsModel creditCardInformationModel)
        {
            var nvr = false;
            for (int i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                nvr = true;
                ModelState.AddModelError(creditCardInformationModel.nvRangeErrors.GetKey(i), creditCardInformationModel.nvRangeErrors.Get(i));
            }
            return nvr;
        }

        #endregion

        #region Check For Credit Card
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult Index()
        {
            // Sends the user to logon unless there is a valid active web user and the application
            // holds any non-null "AllowAnonymousShoppingCart" entry.
            if (CheckForValidActiveWebUser() == false || HttpContext.Application["AllowAnonymousShoppingCart"] == null) return GoLogon();

            SubmitOrderPaymentOptionsModel viewModel = null;

            // A model is in TempData only right after the POST redirected back on failure. Reading
            // TempData marks it for removal, so a later refresh starts from a new empty model.
            if (TempData[cSubmitOrderPaymentOptionsModel] != null)
            {
                /* Allowed here because there is no risk involved. */
                Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";
                viewModel = (SubmitOrderPaymentOptionsModel)TempData[cSubmitOrderPaymentOptionsModel];
            }
            else
            {
                viewModel = new SubmitOrderPaymentOptionsModel();
            }

            Initialize(".blue");
            // Errors carried over from the failed POST are turned into ModelState errors here,
            // before the view renders.
            ReportErrors(viewModel);

            LoadViewBag();
            return View("~/Views/SubmitOrderPaymentoptions/Index.cshtml", viewModel);
        }
        #endregion

        #region Submit Order Payment Options
        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequestAttribute()]
        public ActionResult Index(SubmitOrderPaymentOptionsModel tSubmitOrderPaymentOptionsModel, FormCollection fc, string ReturnToRecording)
        {
            if (CheckForValidActiveWebUser() == false || HttpContext.Application["AllowAnonymousShoppingCart"] == null) return GoLogon();

            // Any non-null ReturnToRecording goes back to SubmitOrder before validation, and the
            // order is neither loaded nor saved.
            if (ReturnToRecording != null)
                return RedirectToAction("Index", "SubmitOrder", new { isFilingErecord = false });

            // Validation works on the raw form values. Whether the request proceeds is judged
            // later only by ModelState and the nvRangeErrors count.
            tSubmitOrderPaymentOptionsModel.Validate(fc);

            var os = Main.Instance().OrderService;
            // The session entry is cast to SubmitOrderModel. The agent flag passed in is the
            // result of CheckForValidActiveAgent.
            var order = SubmitOrderController.GetERecordOrderFromModel((SubmitOrderModel)Session["SubmitOrder_Model"], CheckForValidActiveAgent());

            Order o = null;
            // An order with a positive OrderId already exists and is reloaded. Otherwise a receipt
            // is added and saved with the flag false, and its Order is used; ExternalCreditCard
            // passes true at the same point.
            if (order != null && order.OrderId > 0)
            {
                o = Main.Instance().OrderService.GetOrder(order.OrderId, false);
            }
            else
            {
                var es = Main.Instance().ERecordService;
                var rpp = Main.Instance().ERecordService.AddAndSaveOrderReceipt(order, false);
                o = rpp.Order;
            }

            // An error with an empty key is added when the total is negative, which keeps both
            // payment branches below from running.
            if (o.TotalFees() < 0)
                tSubmitOrderPaymentOptionsModel.nvRangeErrors.Add(string.Empty, "Order Total Fees cannot be $0.");
            #region Submit Order Page submit

            // Both ModelState and the model's own error list must be clean before any option is
            // acted on.
            if (ModelState.IsValid && tSubmitOrderPaymentOptionsModel.nvRangeErrors.Count == 0)
            {
                // "CREDITCARD" only redirects to card entry; no payment is taken here. Any option
                // other than "CREDITCARD" or "POETA" falls through to the redirect back to GET
                // Index.
                if (tSubmitOrderPaymentOptionsModel.PaymentOption == "CREDITCARD")
                {
                    return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
                }
                else if (tSubmitOrderPaymentOptionsModel.PaymentOption == "POETA")
                {
                    // PayByPoeta signals failure only by adding to nvRangeErrors, so the count is
                    // checked again before showing completion.
                    PayByPoeta(tSubmitOrderPaymentOptionsModel, o);
                    if (tSubmitOrderPaymentOptionsModel.nvRangeErrors.Count == 0)
                    {
                        // The receipt message setting has its "[orderid]" placeholder replaced by
                        // the order's Id; with Id 1234 every "[orderid]" becomes "1234".
                        ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebERecordRequirePaymentReceiptMsg().Replace("[orderid]", o.Id.ToString());
                        string returnUrl = "~/Views/SubmitOrder/Complete.cshtml";
                        return View(returnUrl);
                    }
                }
            }
            #endregion

            #region Model Validity Failure
            // Every failed or unfinished path stores the model in TempData and redirects, so the
            // GET Index shows it again with its errors.
            TempData[cSubmitOrderPaymentOptionsModel] = tSubmitOrderPaymentOptionsModel;
            return RedirectToAction("Index", "SubmitOrderPaymentOptions");
            #endregion
        }
        #endregion

        #region External Credit Card processing

        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult CancelCreditCard(string reference, string guid, string ptgorderid)
        {
            // Ignores all three arguments and always sends the user back to the card payment page.
            return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
        }

        /// <summary>
        /// Request GET url parameters.
        /// </summary>
        /// <param name="reference">1) string Identifier of the order (Guid-val).</param>
        /// <param name="guid">2) string Identifier of the basket</param>
        /// <param name="method">3) string Credit card type short code (MC/VISA/AMEX).</param>
        /// <param name="certified">4) string Ignored, always set to true.</param>
        /// <param name="username">5) string Username from websource authentication.</param>
        /// <param name="token">6) string Validation token specified in the configuration for the credit card processing.</param>
        /// <param name="ptgorderid">7) string (Optional) Order Id passed in to be specific as to what order we are checking out.</param>
        /// <param name="payprogcontrol">8) string (Optional) External PinPoint Token value specified by the entity paired with the PinPoint service.</param> 

        /// <param name="ptgprovider">9) bool false/true False.</param>
        /// <param name="waitcontinue">10) string (Optional) * routing to "wait" page for history data to enable external pinpoint charge check value validity during a short period of time.</param> 
        /// <param name="ptgtranid">11) string Transaction Reference value if returned from processing.</param>
        /// <param name="ptgfee">12) string Amount charged for the transaction as configured in "configuser.xml".</param>
        /// <returns></returns>

        public ActionResult ExternalCreditCard(/* None specified by the calling functions but list in comment order */
                                               /*  1*/ string reference, /*  2*/ string guid, /*  3*/ string method, /*  4*/ string certified,
                                               /*  5*/ string username, /*  6*/ string token, /*  7*/ string ptgorderid, /*  8*/ string payprogcontrol,
                                               /*  9*/ string ptgprovider, /* 10*/ string waitcontinue, /* 11*/ string ptgtranid, /* 12*/ string ptgfee
            )
        {
            /* interim logging for trouble shooting in DEV/TEST/because it is a remote call from external service */
            string loggedToken = string.IsNullOrEmpty(token) ? token : "***";
            // The token is logged as "***" whenever it has content. Null or empty tokens are
            // logged unchanged.
            MvcApplication.LogCreditCard("Received", reference, guid, method, certified, username, loggedToken, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);
            string tranID = "";
            decimal fee = 0;
            bool newSession;
            Order lOrder;
            // A call without waitcontinue caches each request value in session under a "CC_Wait_"
            // key, together with the current controller name. It then redirects to the Wait
            // controller's Index.
            if (StringExtensions.IsEmpty(waitcontinue))
            {
                string action = "Index";
                string controller = "Wait";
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

                var p = ptgprovider;
                // On this call the transaction reference and fee are read from the request by
                // provider-specific helpers, not from ptgtranid and ptgfee. The fee goes into
                // session as a string.
                tranID = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetReferenceNumberFromRequest(p, Request);
                fee = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetFeeFromRequest(p, Request);

                Session["CC_Wait_tranid"] = tranID;
                Session["CC_Wait_fee"] = fee.ToString();
                /** go to the wait controller through the redirect to allow a "brief" wait for history determination **/
                return RedirectToAction(action, controller);
            }
            else
            {
                // On the continuing call tranID and fee come from ptgtranid and ptgfee. A missing
                // or unparsable fee leaves fee at 0, because TryParse sets its out value to 0 on
                // failure.
                tranID = ptgtranid; /* transaction for poll resume */

                decimal.TryParse(StringExtensions.NullSafeTrim(ptgfee), out fee);
                // If any one check fails, the payment is dropped: an empty reference, a cart token
                // for guid that differs from reference, or ValidateToken returning false.
                // ValidateToken is given the provider, the password, the full request URL and the
                // token.
                if (string.IsNullOrWhiteSpace(reference) || /* order cart - should never be empty */
                    CartController.GetToken(guid) != reference || /* Cart Token != Request value */
                    LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider,
                            Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token) == false)
                {
                    /** ignore the payment and return to the cart for another try **/
                    return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
                }
                MvcApplication.LogCreditCard("Processing", reference, guid, method, certified, username, loggedToken, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);
                // Convert.ToString turns a missing session "userName" into an empty string. So
                // with no session user, any non-empty username counts as a new session.
                newSession = username != Convert.ToString(System.Web.HttpContext.Current.Session["userName"]);

                if (newSession)
                {
                    // Logs the posted user on with bypass set, then writes the session info. The
                    // agent id is "0" when the logon has no agent.
                    LogOnModel lLogOnModel = new LogOnModel() { UserName = username };
                    lLogOnModel.SetByPass(true);
                    LogonAttempt lLogon = lLogOnModel.LogonUser();
                    AccountController.SetUserSessionInfo(true, lLogOnModel.UserName, lLogon.UserId, lLogon.WebUserId, (lLogon.Agent_ != null ? lLogon.Agent_.Id.ToString() : "0"));
                }

                lOrder = null;
                // The order is looked up first by an explicit ptgorderid that is non-empty and not
                // "0". Convert.ToInt64 throws on non-numeric text. The session model is the
                // fallback.
                if (lOrder == null && !StringExtensions.IsEmpty(ptgorderid) && StringExtensions.NullSafeTrim(ptgorderid) != "0")
                {
                    // The result of CheckForValidActiveAgent is not used here.
                    CheckForValidActiveAgent();
                    lOrder = Main.Instance().OrderService.GetOrder(Convert.ToInt64(ptgorderid), false);

                }
                if (lOrder == null && Session["SubmitOrder_Model"] != null)
                    {
                    var order = SubmitOrderController.GetERecordOrderFromModel((SubmitOrderModel)Session["SubmitOrder_Model"], CheckForValidActiveAgent());
                    if (order != null && order.OrderId > 0)
                    {
                        lOrder = Main.Instance().OrderService.GetOrder(order.OrderId, false);
                    }
                    else
                    {
                        // Unlike the POST Index, this saves the receipt with the flag true.
                        var rpp = Main.Instance().ERecordService.AddAndSaveOrderReceipt(order, true);
                        lOrder = rpp.Order;
                    }
                }
                // If neither ptgorderid nor the session model yields an order, "Order not found"
                // is logged and the user goes back to the payment page.
                if (lOrder == null)
                {
                    MvcApplication.LogCreditCard("Order not found", reference, guid, method, certified, username, loggedToken, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);
                    return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
                }
                /* CA-6144 - remove uniquely assigned table for this cart/order when on credit card processing. */
                lOrder.DeletePrePaymentSuspense();

                // Records the external payment on the order with the transaction reference, the
                // fee and the payprogcontrol value.
                CreditCardInformationModel.ProcessCreditCardPaymentExternal(lOrder, tranID, false, fee, payprogcontrol, false);

                // Shows the same completion message and view as the project-account branch of the
                // POST Index.
                ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebERecordRequirePaymentReceiptMsg().Replace("[orderid]", lOrder.Id.ToString());
                string returnUrl = "~/Views/SubmitOrder/Complete.cshtml"; /* do General Completed view */
                return View(returnUrl);
            }
        }
        #endregion

        /// <summary>
        /// Charges the order to the model's project account; a missing ProjectAccountId becomes 0.
        /// Any exception is logged and its message is added to nvRangeErrors under an empty key.
        /// Nothing is thrown to the caller, so Index learns of failure only through that list.
        /// </summary>
        public void PayByPoeta(SubmitOrderPaymentOptionsModel tSubmitOrderPaymentOptionsModel, Order order)
        {
            long projAccountId = tSubmitOrderPaymentOptionsModel.ProjectAccountId.GetValueOrDefault();

            try
            {
                var rpp = Main.Instance().AddPoetaPayment(order, projAccountId, true, true);
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ERROR: " + ex);
                tSubmitOrderPaymentOptionsModel.nvRangeErrors.Add(string.Empty, ex.Message); 
            }

            return;
        }
    }
}
