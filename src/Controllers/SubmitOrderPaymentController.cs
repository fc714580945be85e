/*
 * Runs the payment step that follows order submission. The GET PaymentIndexOrder loads an existing
 * order's total into session and redirects to GET PaymentIndex, which builds or restores a
 * CreditCardInformationModel and renders the payment form. POST PaymentIndex validates the form,
 * finds or creates the order, and can hand off to an external card provider; otherwise it
 * dispatches on the payment type's ProgramControl to a PayBy helper. Every failure lands in the
 * model's nvRangeErrors and goes back to GET PaymentIndex through TempData and a redirect. The
 * session keys "SubmitOrder_Model" and "SubmitOrder_TotalFees" carry the order between requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.ExternalCreditCard;
using StringExtensions = Landmark.Domain.MainModule.Entities.StringExtensions;

namespace LandmarkWeb.Controllers
{
    public class SubmitOrderPaymentController : _FenrizaBaseController
    {
        #region Globals
        /// <summary>
        /// TempData key under which a model with errors is carried across the redirect from the
        /// POST to the GET PaymentIndex.
        /// </summary>
        private const String cCreditCardInformationModel = "CreditCardInformationModel";
        #endregion
         
        #region Methods

        /// <summary>
        /// Builds the payment-type dropdown, with Id as the value and Description as the text.
        /// </summary>
        private SelectList GetPaymentTypeSelectList()
        {

            var creditCardVendorSupportsGetTokenInterface = Main.Instance().OrderService.VendorSupportsTokensForPayments();

            // Keeps only types whose Active and AvailableForErecordWeb flags are both set and true
            // (a null flag excludes the type) and sorts them by Description.
            var paymentTypes = MvcApplication.PaymentTypes.Where(x => x.Active.HasValue 
                && x.Active.Value && x.AvailableForErecordWeb.HasValue && x.AvailableForErecordWeb.Value).OrderBy(x => x.Description).ToList();
            
            return new SelectList(paymentTypes.Select(x => new {x.Id, x.Description}).ToList(), "Id", "Description");
        }

        /// <summary>
        /// Returns true only when the caller is an agent and the WebERecordRequirePayment setting
        /// is on; every other combination gives false.
        /// </summary>
        public static bool RequirePayment(bool isAgent)
        {
            var requirePayment = false;
            if (isAgent)
            {
                if (Main.Instance().GetSettingValue.WebERecordRequirePayment())                    
                    {requirePayment = true;}
            }
            return requirePayment;
        }

        /// <summary>
        /// Fills the ViewBag values the payment views read and returns the session user name, or an
        /// empty string when none is stored.
        /// </summary>
        private String LoadViewBag(bool bCartIsEmpty)
        {
            // Booleans are stored as lowercase "true"/"false" strings, not bool values.
            ViewBag.CartIsEmpty = bCartIsEmpty.ToString().ToLower();
            ViewBag.ShowMailingFields = Main.Instance().GetSettingValue.GetUsingDeliveryQueues().ToString().ToLower();
                        
            // Process the Min Order Fee Requirement.
            Decimal minOrderFee = 0.0m;
            String cVendorName = "";
            // Both ref arguments start empty and are filled by CartController with the minimum
            // order fee and the vendor text.
            CartController.SetMinOrderFeeValues(ref minOrderFee, ref cVendorName);
            // Wrapped in MvcHtmlString so Razor writes the value without HTML-encoding it.
            ViewBag.CreditCardProviderMinimumFeeAmount = new MvcHtmlString(minOrderFee.ToString());
            ViewBag.CreditCardProviderMinimumFeeAmountMsg = new MvcHtmlString(cVendorName);
            
            return (Session["userName"] == null) ? String.Empty : Session["userName"].ToString();
        }

        /// <summary>
        /// Copies each collected range error into ModelState under its own key so the view treats
        /// it as a model error, and returns true when at least one was copied.
        /// </summary>
        private bool ReportErrors(CreditCardInformationModel creditCardInformationModel)
        {
            bool result = false;

            for (int i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                result = true;
                ModelState.AddModelError(creditCardInformationModel.nvRangeErrors.GetKey(i), creditCardInformationModel.nvRangeErrors.Get(i));
            }
            return result;
        }
                     
        /// <summary>
        /// Entry point for paying an order that already exists, for example one opened from order
        /// history.
        /// </summary>
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult PaymentIndexOrder(string orderid)
        {
            // A missing or non-numeric id such as "abc" leaves orderId at 0, so no lookup is made
            // and the user is sent back to SubmitOrder.
            long orderId = 0;
            long.TryParse(orderid, out orderId);

            Order order = null;
            if (orderId > 0)
                order = Main.Instance().OrderService.GetOrder(orderId, false);

            // Seeds the two session keys PaymentIndex requires; ReturnToHistory makes the payment
            // form offer a way back to history.
            if (order != null && order.Id > 0)
            {
                Session["SubmitOrder_TotalFees"] = order.TotalFees();
                var model = new SubmitOrderModel {OrderId = order.Id, ReturnToHistory = true};
                Session["SubmitOrder_Model"] = model;     
            }else
            {
                return RedirectToAction("Index", "SubmitOrder");
            }


            return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
        }

        /// <summary>
        /// Payment of Record (POR)
        /// or REgular Credit Card processing.
        /// </summary>
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult PaymentIndex()
        {
            // Both PaymentIndex actions require an active web user and an
            // AllowAnonymousShoppingCart application value; otherwise the user is sent to logon.
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
                return GoLogon();

            // Comes from the submit index where it constructs a Order. Order collects the SubmitOrderModel.
            if (Session["SubmitOrder_Model"] == null || Session["SubmitOrder_TotalFees"] == null)
            {
                //Go back to beginning.
                return RedirectToAction("Index", "SubmitOrder");
            }

            // The session model is present here because of the check above; its OrderId may still
            // be 0 when the order has not been saved yet.
            var modelSubmitOrder = (SubmitOrderModel)Session["SubmitOrder_Model"];
            CreditCardInformationModel model = null;

            // A TempData model means the POST failed and redirected here, so the posted values and
            // their errors are shown again instead of defaults.
            if (TempData[cCreditCardInformationModel] != null)
            {
                // Overwrites the token stored in session with a fixed marker string before the
                // restored model is shown.
                Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";
                model = (CreditCardInformationModel)TempData[cCreditCardInformationModel];
            }
            else
            {
                // AllowECheckPayments is static, so this setting is applied to the model type as a
                // whole, not just to this instance.
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();
                model = new CreditCardInformationModel();
                model.PaymentTypeId = 0;
                model.LoadDefaultsFromWebUser(webUser, webUser.Email);
                model.PaymentTypes = GetPaymentTypeSelectList();

                // The earlier null check guarantees the application value exists; when it trims
                // and lowercases to "true", the defaults just loaded from the web user are
                // cleared.
                if (StringExtensions.NullSafeTrimToLower(HttpContext.Application["AllowAnonymousShoppingCart"].ToString()) == "true")
                    model.Clear();
            }

            if (modelSubmitOrder != null)
                model.ReturnToHistory = modelSubmitOrder.ReturnToHistory;

            #region Min Fee Vendor Issue Detection

            var hasVendorIssue = model.CreditCardVendorSuppportsGetFeeInterface();

            #region VENDOR REQUIRES FEES ARE "Added After" Actual Amount Due

            // Queries the vendor fee API with a fixed card number and amount; any exception is
            // logged and added as a form error so the user sees it.
            try
            {
                var minFee = Main.Instance().OrderService.GetCreditCardFeeFromVendorAPI("4111111111111111",
                    new decimal(100.00));
            }
            catch (Exception eFee)
            {
                TraceLogging.LogInfo("ERROR: " + eFee.ToString());
                model.nvRangeErrors.Add(String.Empty, eFee.Message);
            }

            #endregion

            #endregion

            var bWithMedian = false;

            Initialize(".blue");
            ViewBag.ViewMessage = "";

            var cartCheckOut = new CartCheckOutModel(webUser, bWithMedian);

            // Amount is always replaced with the session total, even on a restored model, so a
            // posted amount never survives the round trip.
            model.Amount = (decimal)Session["SubmitOrder_TotalFees"];

            // For example, a total of 0.00 is below 0.01 and adds "Amount due is invalid." to the
            // errors.
            if (model.Amount < (decimal)0.01)
                model.nvRangeErrors.Add(String.Empty, "Amount due is invalid. ");

            // The bool result is not needed here; the call only moves nvRangeErrors into
            // ModelState.
            ReportErrors(model);

            LoadViewBag(bWithMedian);

            return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", model);
        }

        /// <summary>
        /// Handles the payment form post. Every failure path stores the model in TempData and
        /// redirects to the GET action (post-redirect-get).
        /// </summary>
        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]
        public ActionResult PaymentIndex(CreditCardInformationModel creditCardInformationModel
            , FormCollection fc, string PurchaseWithCreditCard, string ReturnToRecording, string OrderHistory)
        {
            // Once the user is confirmed, the ReturnToRecording and OrderHistory buttons redirect
            // before any validation or payment runs.
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
                return GoLogon();

            // Overide Button Processing
            if (ReturnToRecording != null)
                return RedirectToAction("Index", "SubmitOrder", new { minimumFeeMessageDisplayed = false });

            if (OrderHistory != null)
                return RedirectToAction("Index", "eRecordOrderHistory", new { minimumFeeMessageDisplayed = false });


            var cIsMinimumFeeAmountError = String.Empty;
            // The dropdown is not posted back, so it is rebuilt before the model can be sent back
            // to the view.
            creditCardInformationModel.PaymentTypes = GetPaymentTypeSelectList();

            // Binding errors are copied only when no range errors exist yet; if some already
            // exist, processing goes on with the invalid ModelState.
            if (!ModelState.IsValid && creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                foreach (ModelState state in ViewData.ModelState.Values)
                {
                    foreach (ModelError error in state.Errors)
                    {
                        creditCardInformationModel.nvRangeErrors.Add(String.Empty, error.ErrorMessage);
                    }
                }
                TempData[cCreditCardInformationModel] = creditCardInformationModel;
                return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
            }

            long newOrderId = 0;
            // Without a selected payment type, nothing below runs and "Payment type not selected"
            // is returned instead.
            if (creditCardInformationModel.PaymentTypeSelected)
            {
                // Normalised with a null-safe trim and lowercase, so " CreditOnline " matches the
                // "creditonline" cases below; a null PaymentType gives null.
                String programControl = creditCardInformationModel.PaymentType == null
                    ? null
                    : StringExtensions.NullSafeTrimToLower(creditCardInformationModel.PaymentType.ProgramControl);

                // Only online card payments get range validation at this point; every other type
                // goes on unvalidated.
                switch (programControl)
                {                    
                    case "creditonline":                        
                        CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, Session[cSendDocumentMethodEmailOrUSPS]);
                        break;                    
                }                                                                                                  
                if (creditCardInformationModel.nvRangeErrors.Count > 0) 
                {                     

                    TempData[cCreditCardInformationModel] = creditCardInformationModel;
                    return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
                }

                // Resolves the order to pay in one of three ways: reload it by the session
                // OrderId, take Session["OrderModelFTP"] when there is no session model, or build
                // it from the eRecord model.
                var submitOrdersessionModel = (SubmitOrderModel)Session["SubmitOrder_Model"];
                Order cart = null;
                

                if (submitOrdersessionModel != null && submitOrdersessionModel.OrderId > 0)
                {
                    cart = Main.Instance().OrderService.GetOrder(submitOrdersessionModel.OrderId, false);
                }
                else
                {
                    if (submitOrdersessionModel == null)
                    {
                        cart = (Order)Session["OrderModelFTP"];
                        submitOrdersessionModel = new SubmitOrderModel();
                    }
                    else
                    {
                        // The eRecord order either already has an id, so it is reloaded, or it is
                        // saved now through AddAndSaveOrderReceipt, which returns the new order.
                        var erecordOrder = SubmitOrderController.GetERecordOrderFromModel(submitOrdersessionModel, CheckForValidActiveAgent());
                        if (erecordOrder != null && erecordOrder.OrderId > 0)
                        {
                            cart = Main.Instance().OrderService.GetOrder(erecordOrder.OrderId, false);
                        }
                        else
                        {
                            var postParams = Main.Instance().ERecordService.AddAndSaveOrderReceipt(erecordOrder, true);
                            cart = postParams.Order;
                        }
                    }
                }



                // Writing the id back into session makes a retry after any later error take the
                // reload path instead of saving the order again.
                submitOrdersessionModel.OrderId = newOrderId = cart.Id;
                Session["SubmitOrder_Model"] = submitOrdersessionModel;


                #region External Credit Card Payment
                var useExternalCreditCardPayment = false;

                // Both "CREDITONLINE" and "CREDITONLINEEXTERNAL" qualify, in any case; whether the
                // external provider is used still depends on WebUseExternalCreditCardProvider.
                if (String.Equals(creditCardInformationModel.PaymentType?.ProgramControl?.ToUpper(), "CREDITONLINE", StringComparison.CurrentCultureIgnoreCase)
                    || String.Equals(creditCardInformationModel.PaymentType?.ProgramControl?.ToUpper(), "CREDITONLINEEXTERNAL", StringComparison.CurrentCultureIgnoreCase))
                    useExternalCreditCardPayment = Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider;

                if (useExternalCreditCardPayment)
                {
                    // A null response falls through to local processing. A failure returns to the
                    // form. Otherwise the browser is sent to the provider, by an auto-posting form
                    // when Post is set or by a plain redirect.
                    var externalResponse = CartController.HandleExternalCreditCardPayment(Session, Request, Url, cart, "SubmitOrderPaymentOptions", CheckForValidActiveAgent(), "CREDIT");
                    if (externalResponse != null)
                    {
                        if (!externalResponse.Success)
                        {
                            creditCardInformationModel.nvRangeErrors.Add(String.Empty, externalResponse.Message);
                            TempData[cCreditCardInformationModel] = creditCardInformationModel;
                            return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
                        }

                        if (externalResponse.Post)
                        {
                            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml", new CreditCardInformationModel { ExternalPostData = externalResponse.PostData, External = externalResponse.Url });
                        }
                        else
                        {
                            return Redirect(externalResponse.Url);
                        }
                    }
                }
                #endregion
                // Dispatches on the normalised ProgramControl. Any value not listed, including
                // "creditonlineexternal" when the external provider is off, goes to the general
                // payment path.
                switch (programControl)
                {
                    case "poeta":
                        cart = PayByPoeta(creditCardInformationModel, cart);
                        break;
                    case "creditonline":
                        cart = PayByCreditCard(creditCardInformationModel, cart);
                        break;
                    case "escrow":
                        cart = PayByEscrow(creditCardInformationModel, cart);
                        break;
                    default:
                        cart = PayBySelectedType(creditCardInformationModel, cart);
                        break;
                }

                // Each PayBy helper reports problems only through nvRangeErrors, so this single
                // check covers all of them.
                if (creditCardInformationModel.nvRangeErrors.Count > 0)
                {
                    TempData[cCreditCardInformationModel] = creditCardInformationModel;
                    return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
                }

                // Builds the fee notice for online card payments. For a non-ECHECK card with
                // Amount 100 and AmountPlusFee 102.50, it reads "Purchase + Credit Card Fee =
                // $102.50." in the current culture's currency format. A vendor minimum-fee message
                // replaces it when present.
                if (String.Equals(programControl, "creditonline", StringComparison.CurrentCultureIgnoreCase))
                {
                    //CC PROCESSED.
                    String cIsMinimumFeeAmount = String.Empty;
                    String cOrderId = "0";

                    #region Min Fee Check to Display POP UP MESSAGE (Actual)

                    if (cart != null)
                    {
                        cOrderId = cart.Id.ToString();
                        if (creditCardInformationModel.CreditCardSelectedType != CreditCard.eCreditCardType.ECHECK)
                            if (creditCardInformationModel.Amount != creditCardInformationModel.AmountPlusFee())
                                cIsMinimumFeeAmount = "Purchase + Credit Card Fee = " +
                                                      creditCardInformationModel.AmountPlusFee().ToString("C") + ".";
                    }

                    //Vendor Required Charges.
                    if (!String.IsNullOrWhiteSpace(creditCardInformationModel.CreditCardProviderMinimumFeeMsg))
                        cIsMinimumFeeAmount = creditCardInformationModel.CreditCardProviderMinimumFeeMsg;

                    #endregion

                }
            }
            else
            {                
                creditCardInformationModel.nvRangeErrors.Add(String.Empty, "Payment type not selected");
                TempData[cCreditCardInformationModel] = creditCardInformationModel;
                return RedirectToAction("PaymentIndex", "SubmitOrderPayment");
            }

            // The receipt setting text has its "[orderid]" placeholder replaced, so order 1234
            // makes "[orderid]" read "1234".
            ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebERecordRequirePaymentReceiptMsg().Replace("[orderid]", newOrderId.ToString());

            String viewUrl = "~/Views/SubmitOrder/Complete.cshtml";

            return View(viewUrl);
        }

        /// <summary>
        /// Pays from the agent's escrow account; the order is returned unchanged, and every outcome
        /// other than success is recorded in nvRangeErrors.
        /// </summary>
        private Order PayByEscrow(CreditCardInformationModel model, Order order)
        {

            // Skips all work when earlier steps already recorded errors.
            if (model.nvRangeErrors.Count == 0)
            {
                try
                {
                    // The account must be escrow-enabled and then hold enough funds; each failed
                    // check adds its own message and returns without charging.
                    if (!Main.Instance().AgentCanEscrow(order))
                    {
                        const String message = "This account is not setup as an active escrow account user. Please select a different payment type or contact the county for additional information.";
                        model.nvRangeErrors.Add(String.Empty, message);
                        return order;
                    }

                    if (!Main.Instance().AgentCanPayCartWithEscrow(order))
                    {
                        const String message = "This account has insufficient funds to pay for this transaction. Please select a different payment type or contact the county for additional information.";
                        model.nvRangeErrors.Add(String.Empty, message);
                        return order;
                    }

                    // Exceptions from the escrow payment are caught below, logged, and turned into
                    // a form error message.
                    CreditCardInformationModel.ProcessEscrowPayment(model, order, true, true);

                }
                catch (Exception e)
                {
                    TraceLogging.LogInfo("ERROR: " + e.ToString());
                    model.nvRangeErrors.Add(String.Empty, e.Message);
                }
            }


            return order;

        }

        /// <summary>
        /// Pays against a selected project account; a null or zero ProjectAccountId adds "Project
        /// not selected" instead of attempting payment.
        /// </summary>
        private Order PayByPoeta(CreditCardInformationModel model, Order order)
        {
            if (model.nvRangeErrors.Count == 0)
            {
                if (model.ProjectAccountId.GetValueOrDefault() > 0)
                {
                    try
                    {

                        CreditCardInformationModel.ProcessPoetaPayment(model, order, true, true);
                    }
                    catch (Exception e)
                    {
                        TraceLogging.LogInfo("ERROR: " + e.ToString());
                        model.nvRangeErrors.Add(String.Empty, e.Message);
                    }
                }
                else
                {
                    // No project account
                    model.nvRangeErrors.Add(String.Empty, "Project not selected");                    
                }
            }
            return order;
        }

        /// <summary>
        /// Fallback for every payment type without its own handler; any exception from the general
        /// processor becomes a form error.
        /// </summary>
        private Order PayBySelectedType(CreditCardInformationModel model, Order order)
        {
            if (model.nvRangeErrors.Count == 0)
            {
                try
                {
                    CreditCardInformationModel.ProcessGeneralPayment(model, order, true, true);

                }
                catch (Exception e)
                {
                    TraceLogging.LogInfo("ERROR: " + e.ToString());
                    model.nvRangeErrors.Add(String.Empty, e.Message);
                }
            }

            return order;
        }
                     

        /// <summary>
        /// Runs validation again, checks the amount against the order, and then charges the card
        /// through the token or the direct vendor interface.
        /// </summary>
        private Order PayByCreditCard(CreditCardInformationModel creditCardInformationModel, Order cart)
        {
            // Also runs for requests that already passed this validation in the POST action, so
            // the check happens twice on that path.
            CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, Session[cSendDocumentMethodEmailOrUSPS]);
             
            if (creditCardInformationModel.nvRangeErrors.Count == 0) 
            {
                
                // Ensure the amounts are correct - we trust the cart amount as the reference.
                var totalFees = cart.TotalFees();
                // The order's own total is the reference: a posted Amount of 25.00 against an
                // order total of 30.00 adds "Cart total 30.00 does not match Order total 25.00."
                // and no charge is made.
                if (creditCardInformationModel.Amount != totalFees)
                    creditCardInformationModel.nvRangeErrors.Add(String.Empty, $"Cart total {totalFees} does not match Order total {creditCardInformationModel.Amount}.");
            }

            // Process Credit Card payment.
            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                try
                {
                    Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment.CreditCardInformation creditCardInfo
                      =  CreditCardInformationModel.PopulateCardFields(creditCardInformationModel);                            

                    #region PayUSA Token Np Version (If Vendor have Tokenization Enabled)

                        // When the vendor supports payment tokens, the token flow is used;
                        // otherwise the card details are sent directly for online payment.
                        if (Main.Instance().OrderService.VendorSupportsTokensForPayments())
                            CreditCardInformationModel.ProcessCreditCardPaymentToGetToken(creditCardInformationModel, cart, creditCardInfo);
                        else
                            CreditCardInformationModel.ProcessCreditCardOnlinePayment(creditCardInformationModel, cart, creditCardInfo);

                    #endregion                                                             

                }
                catch (Exception e)
                {
                    TraceLogging.LogInfo("ERROR: " + e.ToString());
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, e.Message);
                }
            }

            return cart;
        }
         

        //  Should handle any payment type. Just find the model we're looking for
        public ActionResult PaymentEntryEditor(CreditCardInformationModel model)
        {

            // Returns the payment-entry partial for the chosen type; with PaymentTypeId 0 the
            // partial is rendered with no type-specific data.
            if (model.PaymentTypeId > 0)
            {
                var useExternalCreditCardPayment = false;

                if (String.Equals(model.PaymentType?.ProgramControl, "CREDITONLINE", StringComparison.CurrentCultureIgnoreCase) 
                    || String.Equals(model.PaymentType?.ProgramControl, "CREDITONLINEEXTERNAL", StringComparison.CurrentCultureIgnoreCase))
                    useExternalCreditCardPayment = Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider;

                if (useExternalCreditCardPayment)
                {
                    // No order is passed here, and the type's own ProgramControl is sent as the
                    // payment kind.
                    var externalResponse = CartController.HandleExternalCreditCardPayment(Session, Request, Url, null, "SubmitOrderPaymentOptions", CheckForValidActiveAgent(), model.PaymentType?.ProgramControl);
                    if (externalResponse != null)
                    {
                        if (!externalResponse.Success)
                        {
                            // The literal "error" in External marks a failed external setup, and
                            // ExternalError holds the message for the partial.
                            model.External = "error";
                            model.ExternalError = externalResponse.Message;
                        }
                        else if (externalResponse.Post)
                        {
                            // For the post style, the partial gets the target URL, the post flag
                            // and the form data to submit.
                            model.External = externalResponse.Url;
                            model.ExternalPost = true;
                            model.ExternalPostData = externalResponse.PostData;
                        }
                        else
                        {
                            LoadViewBag(false);
                            model.External = externalResponse.Url;
                        }
                        return PartialView("PaymentEntry", model);
                    }
                }

                // POETA payments need the project list, sorted by Project, for the account choice
                // that PayByPoeta checks.
                if (String.Equals(model.PaymentType?.ProgramControl, "POETA", StringComparison.CurrentCultureIgnoreCase))
                    model.ProjectAccounts = MvcApplication.ProjectAccounts.OrderBy(x => x.Project).ToList();
            }

            LoadViewBag(false);
            return PartialView("PaymentEntry", model);
        }

        #endregion

    }

    /// <summary>
    /// Lets one of several submit buttons select an action method. It applies to methods only, once
    /// per method, and is inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MultipleButtonAttribute : ActionNameSelectorAttribute
    {
        public string Name { get; set; }
        public string Argument { get; set; }

        /// <summary>
        /// Accepts the method only when the request carries a value named "Name:Argument". For
        /// example, Name "action" and Argument "Save" look for "action:Save".
        /// </summary>
        public override bool IsValidName(ControllerContext controllerContext, string actionName, System.Reflection.MethodInfo methodInfo)
        {
            var isValidName = false;

            var keyValue = string.Format("{0}:{1}", Name, Argument);
            var value = controllerContext.Controller.ValueProvider.GetValue(keyValue);

            if (value != null)
            {
                // On a match, Argument is stored in the route values under Name, so the chosen
                // action can read which button was pressed.
                controllerContext.Controller.ControllerContext.RouteData.Values[Name] = Argument;
                isValidName = true;
            }

            return isValidName;
        }
    }
}
