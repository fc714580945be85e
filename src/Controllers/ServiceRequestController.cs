/*
 * Serves the service-request pages. It lists an agent's orders for a range of days or for one
 * order number. It accepts PDF or TIFF uploads with a name and email, and it takes payment for a
 * request order. Index and PaymentIndex first check the ShowServiceRequest setting, then require a
 * valid active web user unless AllowAnonymousServiceRequest is true. GET PaymentIndex stores the
 * order in Session under cOrderModel. POST PaymentIndex, PaymentEntryEditor and ExternalCreditCard
 * read it back, pay by the payment type's program control, and on success check out and queue an
 * OrderPosted record.
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using Landmark.ServiceAgents;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.ExternalCreditCard;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    public class ServiceRequestController : _FenrizaBaseController
    {
        /// <summary>
        /// TempData key for a payment model whose post failed. The next GET PaymentIndex finds the
        /// model under this key and reuses it, errors included, instead of building a fresh one.
        /// </summary>
        const string cCreditCardInformationModel = "CreditCardInformationModelServiceRequest";
        /// <summary>
        /// Session key for the Order loaded by GET PaymentIndex. The payment post, the editor
        /// refresh and the external card return all read the order from here rather than reloading
        /// it.
        /// </summary>
        const string cOrderModel = "OrderModelServiceRequest";
        /// <summary>
        /// Written into the card model so the shared SubmitOrderPayment views target this
        /// controller; the POST action sets the same literal directly.
        /// </summary>
        const string FENRIZAWebOrderController = "ServiceRequest";

        /// <summary>
        /// Resolves the agent in three steps. With no valid active web user, it uses the agent of
        /// the connection's default login user. With a valid user and a loaded webUser, it uses
        /// that user's agent. Otherwise it reads the "agentId" Session value. A null agent id
        /// becomes 0 through GetValueOrDefault.
        /// </summary>
        private long GetAgentId()
        {
            if (!CheckForValidActiveWebUser())
                return Main<Landmark.Domain.MainModule.Entities.User>.GetById(Landmark.ServiceAgents.GlobalConnectionSingleton.GetInstance().ActiveConnection.DefaultLoginUserID).AgentId.GetValueOrDefault();
            else if (webUser != null)
                return webUser.AgentId.GetValueOrDefault();
            else
            {
                // TryParse leaves agentId at 0 when the Session, the key or the text is missing or
                // not numeric, so callers get 0 rather than an exception.
                long.TryParse(this.Session?["agentId"]?.ToString(), out long agentId);
                return agentId;
            }
        }

        [HttpGet]
        public ActionResult Index(string limitToSpecificOrder)
        {
            // A disabled feature sends the caller to logon before any lookup or model work is
            // done.
            if (Main.Instance().GetSettingValue.ShowServiceRequest() == false)
                return GoLogon();

            // Convert.ToBoolean on a missing application entry gives false, so anonymous callers
            // get in only when the flag is explicitly true.
            if (CheckForValidActiveWebUser() == false && Convert.ToBoolean(this.HttpContext.Application["AllowAnonymousServiceRequest"]) == false)
                return GoLogon();

            DocumentModel.PreLoadLookupCodesImportantToTheWeb();

            Initialize(".blue");

            // Stays 0 for the single-order case; only the seven-day branch below overwrites it.
            ViewBag.DaysSearch = 0;
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();

            var mdl = new ServiceRequestModel();
            mdl.AgentId = GetAgentId();
            // Single quotes are stripped before the value is stored or converted, so "12'3"
            // becomes "123". Text that is empty or whitespace after stripping falls back to the
            // seven-day listing.
            if (limitToSpecificOrder != null)
                limitToSpecificOrder = limitToSpecificOrder.Replace("'", string.Empty);
            if (!string.IsNullOrWhiteSpace(limitToSpecificOrder))
            {
                mdl.limitToSpecificOrder = limitToSpecificOrder;
                // A non-zero order number with daysToSearch 0 asks LoadView for that one order
                // only.
                LoadView(mdl, Convert.ToInt32(mdl.limitToSpecificOrder), 0);
            }
            else
            {
                // The default range runs from midnight seven days back up to the current moment.
                // For example, on a Wednesday afternoon dateFrom is the previous Wednesday at
                // 00:00.
                mdl.dateTo = DateTime.Now;
                mdl.dateFrom = DateTime.Now.AddDays(-7).Date;
                LoadView(mdl, 0, 7);

                ViewBag.DaysSearch = 7;
            }           

            return PartialView("~/Views/ServiceRequest/Index.cshtml", mdl);
        }

        [HttpPost]
        public ActionResult Index(ServiceRequestModel model)
        {
            if (!Main.Instance().GetSettingValue.ShowServiceRequest())
                return GoLogon();
            if (CheckForValidActiveWebUser() == false && Convert.ToBoolean(this.HttpContext.Application["AllowAnonymousServiceRequest"]) == false)
                return GoLogon();

            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
            // Computed on every post so the view can decide per request whether an agent may
            // submit.
            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();

            model.AgentId = GetAgentId();

            //process pressed button
            var sButtonNameClicked = Request.Params.AllKeys.Where(p => p.StartsWith("button")).Select(p => p.Substring("button".Length)).First();
            // The clicked submit control is found from the posted keys. The first key that starts
            // with "button" has that prefix removed, so "buttonSubmitLast14Days" gives
            // "SubmitLast14Days" and a 14-day search. Names that match no preset leave DaysSearch
            // at 0.
            var DaysSearch = 0;

            if (String.Equals(sButtonNameClicked, "SubmitLast2Days", StringComparison.CurrentCultureIgnoreCase))
                DaysSearch = 2;
            else if (String.Equals(sButtonNameClicked, "SubmitLast7Days", StringComparison.CurrentCultureIgnoreCase))
                DaysSearch = 7;
            else if (String.Equals(sButtonNameClicked, "SubmitLast14Days", StringComparison.CurrentCultureIgnoreCase))
                DaysSearch = 14;
            else if (String.Equals(sButtonNameClicked, "SubmitLastYear", StringComparison.CurrentCultureIgnoreCase))
                DaysSearch = 365;

            // SubmitForSpecificOrder takes priority over any dates posted with the form and loads
            // just that order number.
            if (String.Equals(sButtonNameClicked, "SubmitForSpecificOrder", StringComparison.CurrentCultureIgnoreCase))
            {
                LoadView(model, Convert.ToInt32(model.limitToSpecificOrder), 0);
            }
            else if (DaysSearch > 0) //last x days
            {
                // For a preset button the posted dates are replaced: dateFrom becomes midnight
                // DaysSearch days ago and dateTo becomes now, so "SubmitLast2Days" covers today
                // and the two days before.
                var dateFrom = model.dateFrom;
                if (DaysSearch > 0)
                    dateFrom = DateTime.Now.AddDays(-DaysSearch).Date;
                model.dateTo = DateTime.Now;
                model.dateFrom = dateFrom;
                LoadView(model, 0, DaysSearch);
            }
            else
            {
                // A custom range is turned into a whole-day count. Convert.ToInt32 rounds half to
                // even, so a 2.5-day span gives 2 and a 3.5-day span gives 4.
                DaysSearch = Convert.ToInt32((model.dateTo - model.dateFrom).TotalDays);
                LoadView(model, 0, DaysSearch);
            }

            ViewBag.DaysSearch = DaysSearch;
            return PartialView("~/Views/ServiceRequest/Index.cshtml", model);
        }

        /// <summary>
        /// Returns a string instead of a view. It returns empty text when the feature is off, an
        /// "Error: ..." message for the first failed check, and null once the request is saved.
        /// Checks run in this order: name, email presence, first file, extensions, then email
        /// format.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public string Submit(ServiceRequestSubmitModel model)
        {
            //They could be submitting from a browser and JavaScript might be turned off...
            //This code will also validate field data on the server, the same as the browser will validate it before submitting it...
            if (!Main.Instance().GetSettingValue.ShowServiceRequest())
                return string.Empty;
            else if (string.IsNullOrWhiteSpace(model.Name))
                return "Error: Name cannot be blank.";
            else if (string.IsNullOrWhiteSpace(model.Email))
                return "Error: Email cannot be blank.";
            else if (model.File.Length == 0 || model.File[0] == null || model.File[0].ContentLength == 0)
                return "Error: A file must be uploaded.";

            // Every non-empty upload must end in .pdf, .tif or .tiff, compared case-insensitively.
            // "SCAN.PDF" passes, but one "scan.png" rejects the whole request before any file is
            // read. Null or zero-length entries are skipped here and in the read loop below.
            foreach (var file in model.File.Where(x => x?.ContentLength > 0))
            {
                if (!string.Equals(Path.GetExtension(file.FileName), ".pdf", StringComparison.CurrentCultureIgnoreCase) &&
                    !string.Equals(Path.GetExtension(file.FileName), ".tif", StringComparison.CurrentCultureIgnoreCase) &&
                    !string.Equals(Path.GetExtension(file.FileName), ".tiff", StringComparison.CurrentCultureIgnoreCase))
                    return "Error: File must be a pdf or tif.";
            }

            // The DataAnnotations email rule runs only after the file checks, so a bad file is
            // reported before a bad address.
            var emailValidator = new EmailAddressAttribute();
            if (!emailValidator.IsValid(model.Email))
                return "Error: Email is not valid.";
            
            // These are parallel lists: index i of buffers and index i of extensions describe the
            // same upload, and SaveServiceRequest receives them together.
            var buffers = new List<byte[]>();
            var extensions = new List<string>();
            foreach (var file in model.File.Where(x => x?.ContentLength > 0))
            {
                extensions.Add(Path.GetExtension(file.FileName));

                using (var stream = file.InputStream)
                {
                    //----  read from network
                    byte[] transmissionBuffer = new byte[16 * 1024];
                    // Copies the upload in 16 KB chunks. Only bytesRead bytes of each chunk are
                    // written, so a 40,000-byte file arrives as 16,384 + 16,384 + 7,232 bytes with
                    // no leftover buffer content.
                    using (var ms = new MemoryStream())
                    {
                        int bytesRead;
                        while ((bytesRead = stream.Read(transmissionBuffer, 0, transmissionBuffer.Length)) > 0)
                        {
                            ms.Write(transmissionBuffer, 0, bytesRead);
                        }

                        buffers.Add(ms.ToArray());
                    }
                }
            }

            // The agent is resolved at save time through the same three-step lookup as the listing
            // pages, so an anonymous caller's request is filed under the default login user's
            // agent.
            Main.Instance().OrderService.SaveServiceRequest(GetAgentId(), model.Name, model.Email, buffers, extensions);

            // Null marks success to the caller, as distinct from the empty string for a disabled
            // feature and the "Error:" texts.
            return null;
        }

        /// <summary>
        /// Does nothing without a valid active web user, so anonymous callers get the model's dates
        /// but no header row and no order data. A non-zero specificOrderOnly selects one order;
        /// otherwise daysToSearch sets the window.
        /// </summary>
        private void LoadView(ServiceRequestModel model, int specificOrderOnly, int daysToSearch)
        {
            if (!CheckForValidActiveWebUser()) return;

            ViewBag.OrdersHeader = ServiceRequestModel.LoadTableHeaderColumnText();
            model.LoadData(specificOrderOnly, daysToSearch);
        }

        private SelectList GetPaymentTypeSelectList()
        {
            // Offers only payment types that are both active and available for eRecord web, sorted
            // by description, with Id as the option value.
            return new SelectList(MvcApplication.PaymentTypes
                .Where(x => x.Active == true && x.AvailableForErecordWeb == true)
                .OrderBy(x => x.Description)
                .Select(x => new { x.Id, x.Description }).ToList(),
                "Id",
                "Description"
            );
        }

        /// <summary>
        /// Assumes a Session with a cart already exists.
        /// </summary>
        private void LoadViewBag(bool bCartIsEmpty)
        {
            // bool.ToString gives "True" or "False", which is lowered to "true" or "false" for the
            // view.
            ViewBag.CartIsEmpty = bCartIsEmpty.ToString().ToLower();

            decimal fee = 0.0M;
            string feeType = "";
            // CartController fills fee and feeType by reference. If it leaves them unset, the view
            // receives 0 and an empty message.
            CartController.SetMinOrderFeeValues(ref fee, ref feeType);

            ViewBag.CreditCardProviderMinimumFeeAmount = new MvcHtmlString(fee.ToString());
            ViewBag.CreditCardProviderMinimumFeeAmountMsg = new MvcHtmlString(feeType);
        }

        /// <summary>
        /// Report server-side validation errors on the form.
        /// </summary>
        /// <param name="creditCardInformationModel"></param>
        private void ReportErrors(CreditCardInformationModel creditCardInformationModel)
        {
            // Copies each name and message pair in order. Pairs added with an empty key land under
            // the empty ModelState key, which is tied to no single field.
            for (int i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                //ModelState property belongs to the Controller; it is the same as ViewData.ModelState 
                ModelState.AddModelError(creditCardInformationModel.nvRangeErrors.GetKey(i), creditCardInformationModel.nvRangeErrors.Get(i));
            }
        }

        [HttpGet]
        public ActionResult PaymentIndex(long orderId)
        {
            // Unlike Index, a disabled feature here redirects to the request listing instead of
            // logon.
            if (Main.Instance().GetSettingValue.ShowServiceRequest() == false)
                return RedirectToAction("Index", "ServiceRequest");
            if (CheckForValidActiveWebUser() == false && Convert.ToBoolean(this.HttpContext.Application["AllowAnonymousServiceRequest"]) == false)
                return GoLogon();

            CreditCardInformationModel creditCardInformationModel;
            // A TempData model means a previous post failed and handed its model over. The
            // LastProcessedToken session value is overwritten with a reset marker before that
            // model is reused.
            if (TempData[cCreditCardInformationModel] != null) //From Redirect
            {
                Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";
                creditCardInformationModel = (CreditCardInformationModel)TempData[cCreditCardInformationModel];
            }
            else
            {
                // AllowECheckPayments is static, so this assignment sets the value on the type for
                // every later request, not just this model.
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();
                creditCardInformationModel = new CreditCardInformationModel()
                {
                    PaymentTypeId = 0
                };
                if (CheckForValidActiveWebUser()) creditCardInformationModel.LoadDefaultsFromWebUser(webUser, webUser.Email);

                // Payment types are loaded only for a fresh model. When AllowAnonymousShoppingCart
                // is "true", the model is then cleared, which also removes any defaults loaded
                // from the web user.
                creditCardInformationModel.PaymentTypes = GetPaymentTypeSelectList();

                //When we allow anonymous access on this site, automatically "clear" the customer credit card info.
                if (HttpContext.Application["AllowAnonymousShoppingCart"].ToString().NullSafeTrimToLower() == "true") creditCardInformationModel.Clear();
            }

            try
            {
                // Calls the vendor fee API with a fixed card number and a 1.00 amount, and the
                // result is not used. An exception is logged and added as a form error, and the
                // page still renders.
                Main.Instance().OrderService.GetCreditCardFeeFromVendorAPI("4111111111111111", 1.00M);
            }
            catch (Exception ex)
            {
                Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, ex.Message); //it adds it to an *actual* web form control (with js) so close and try again...
            }

            Initialize(".blue");
            ViewBag.ViewMessage = "";

            // The order is reloaded and put in Session here. The POST reads only the Session copy,
            // so this GET must run first in the same session.
            var order = Main.Instance().OrderService.GetOrder(orderId: orderId, bIsOnFile: false);
             
            //it might have been *created* right here from Session... i think we are only recovering it from the data source to get the correct fee/total...
            Session[cOrderModel] = order;

            creditCardInformationModel.Amount = order.TotalFees();
            // Any total below one cent, including zero, adds an error but still renders the
            // payment page.
            if (creditCardInformationModel.Amount < new decimal(.01)) //they can use ".01" for testing..?
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Amount due is invalid. ");

            ReportErrors(creditCardInformationModel);
            LoadViewBag(bCartIsEmpty: false);

            creditCardInformationModel.Controller = FENRIZAWebOrderController;
            creditCardInformationModel.PageTitle = "Service Request Payment";

            return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
        }

        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        //Only let them submit once by checking the Session for the used token. If they post with an already used token, it will redirect to the Index/PaymentIndex        
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]
        public ActionResult PaymentIndex(CreditCardInformationModel creditCardInformationModel)
        {
            // A posted ReturnToRecording field, whatever its value, sends the caller back to the
            // request listing without paying.
            if (Main.Instance().GetSettingValue.ShowServiceRequest() == false || Request.Form["ReturnToRecording"] != null)
                return RedirectToAction("Index", "ServiceRequest");
            if (CheckForValidActiveWebUser() == false && Convert.ToBoolean(this.HttpContext.Application["AllowAnonymousServiceRequest"]) == false)
                return GoLogon();

            creditCardInformationModel.Controller = "ServiceRequest";
            creditCardInformationModel.PageTitle = "Service Request Payment";
            creditCardInformationModel.PaymentTypes = GetPaymentTypeSelectList();

            // Binding errors are copied into nvRangeErrors only when it is still empty. The model
            // is then kept in TempData for the next GET.
            if (!ModelState.IsValid && creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                foreach (ModelError error in ViewData.ModelState.Values.SelectMany(x => x.Errors))
                {
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, error.ErrorMessage);
                }
                TempData[cCreditCardInformationModel] = creditCardInformationModel;
                return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
            }

            // This is the order GET PaymentIndex placed in Session; the cast fails if the Session
            // holds something else under this key.
            var order = (Order)Session[cOrderModel];
            ReceiptPostParams rpp = null;
            if (creditCardInformationModel.PaymentTypeSelected)
            {
                // The external provider is tried only when the WebUseExternalCreditCardProvider
                // setting is on and the program control is CREDITONLINE or CREDITONLINEEXTERNAL. A
                // failed result returns to the form with its message. A Post result renders an
                // auto-posting redirect page; otherwise the browser is sent to the provider URL. A
                // null result falls through to the switch below.
                if ((string.Equals(creditCardInformationModel.PaymentType?.ProgramControl?.ToUpper(), "CREDITONLINE", StringComparison.CurrentCultureIgnoreCase) || string.Equals(creditCardInformationModel.PaymentType?.ProgramControl?.ToUpper(), "CREDITONLINEEXTERNAL", StringComparison.CurrentCultureIgnoreCase)) && Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider)
                {
                    var result = CartController.HandleExternalCreditCardPayment(Session, Request, Url, order, "ServiceRequest", CheckForValidActiveAgent(), "CREDIT");
                    if (result != null)
                    {
                        if (!result.Success)
                        {
                            creditCardInformationModel.nvRangeErrors.Add(string.Empty, result.Message);
                            TempData[cCreditCardInformationModel] = creditCardInformationModel;
                            ReportErrors(creditCardInformationModel);
                            return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
                        }
                        else if (result.Post) return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml", new CreditCardInformationModel() { ExternalPostData = result.PostData, External = result.Url });
                        else return Redirect(result.Url);
                    }
                }

                //If they are (now) creating transactions b4 the payment screen, they could have submitted more than once for the same Transaction/OrderId. 
                switch (creditCardInformationModel.PaymentType?.ProgramControl.NullSafeTrimToLower())
                {
                    // Program control is trimmed and lowered, so "CreditOnline" and " creditonline
                    // " both match. "creditonlineexternal" has no case of its own and goes to the
                    // general handler.
                    case "creditonline":
                        rpp = PayByCreditCard(creditCardInformationModel, order); //there is order.IsDeposit but this buttons labeled "Deposit With Card"
                        break;
                    case "poeta":
                        rpp = PayByPoeta(creditCardInformationModel, order);
                        break;
                    case "escrow":
                        rpp = PayByEscrow(creditCardInformationModel, order);
                        break;
                    default:
                        rpp = PayBySelectedType(creditCardInformationModel, order);
                        break;
                }

                // Each handler reports problems only through nvRangeErrors and returns null, so
                // this check is what stops checkout after a failed payment.
                if (creditCardInformationModel.nvRangeErrors.Count > 0)
                {
                    TempData[cCreditCardInformationModel] = creditCardInformationModel;
                    ReportErrors(creditCardInformationModel);
                    return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
                }
            }
            else
            { //What if they don't have javascript enabled and are breaking the payment type using View Source html to bypass the onclick hide() methods?
                // Reached when the model reports no payment type selected, for example when the
                // form is posted without script-driven selection.
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Payment type not selected");
                TempData[cCreditCardInformationModel] = creditCardInformationModel; //TempData = Dictionary across next request
                ReportErrors(creditCardInformationModel);
                return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
            }

            //IF we went through a payment option instead of cancelling and coming here as a redirect with token... SO we don't record... they need to recreate it and pay again
            Main.Instance().CheckoutCart(rpp);
            // Checkout failure is reported through the receipt's ProcessMessage. A non-empty
            // message returns to the form and no OrderPosted queue record is added.
            if (!string.IsNullOrWhiteSpace(rpp.Receipt.ProcessMessage))
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, rpp.Receipt.ProcessMessage);
                TempData[cCreditCardInformationModel] = creditCardInformationModel;
                ReportErrors(creditCardInformationModel);
                return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
            }
            // The receipt message setting may contain "[orderid]". For example, "Request [orderid]
            // received" becomes "Request 1042 received" for order 1042.
            ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebServiceRequestReceiptMessage.Replace("[orderid]", order.Id.ToString());

            // Queued only after checkout succeeds; every earlier return leaves the order unqueued.
            AddPostedQueue(order.Id);

            return View("~/Views/ServiceRequest/Complete.cshtml");
        }

        private void AddPostedQueue(long orderId)
        {
            // Creates a queue record of type OrderPosted pointing at the order and saves it.
            var queue = Queue.CreateNew();
            queue.QueueType = (int)InternalQueueType.OrderPosted;
            queue.OrderId = orderId;
            Main<Queue>.Add(queue);
        }

        private ReceiptPostParams PayByEscrow(CreditCardInformationModel model, Order order)
        {
            // Each Pay method exits with null when errors already exist, and turns exceptions into
            // logged form errors, so the caller's single error check sees every failure.
            if (model.nvRangeErrors.Count > 0) return null;
            try
            {
                // The account must first be an escrow user and then have enough funds for this
                // order; each failure gets its own message and no payment is made.
                if (!(Main.Instance().AgentCanEscrow(order)))
                {
                    model.nvRangeErrors.Add(string.Empty, "This account is not setup as an active escrow account user. Please select a different payment type or contact the county for additional information.");
                }
                else if (!(Main.Instance().AgentCanPayCartWithEscrow(order)))
                {
                    model.nvRangeErrors.Add(string.Empty, "This account has insufficient funds to pay for this transaction. Please select a different payment type or contact the county for additional information.");
                }
                else return CreditCardInformationModel.ProcessEscrowPayment(model, order, false);
            }
            catch (Exception ex)
            {
                Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                model.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            return null;
        }

        private ReceiptPostParams PayByPoeta(CreditCardInformationModel model, Order order)
        {
            if (model.nvRangeErrors.Count > 0) return null;

            // A null or zero ProjectAccountId yields "Project not selected" without calling the
            // payment service.
            if (model.ProjectAccountId.GetValueOrDefault() > 0)
            {
                try
                {
                    return CreditCardInformationModel.ProcessPoetaPayment(model, order, false);
                }
                catch (Exception ex)
                {
                    Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                    model.nvRangeErrors.Add(string.Empty, ex.Message);
                }
            }
            else
                model.nvRangeErrors.Add(string.Empty, "Project not selected");

            return null;
        }

        private ReceiptPostParams PayBySelectedType(CreditCardInformationModel model, Order order)
        {
            if (model.nvRangeErrors.Count > 0) return null;

            try
            {
                return CreditCardInformationModel.ProcessGeneralPayment(model, order, false);
            }
            catch (Exception ex)
            {
                Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                model.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            return null;
        }

        private ReceiptPostParams PayByCreditCard(CreditCardInformationModel creditCardInformationModel, Order cart)
        {
            // Range validation adds its problems to nvRangeErrors, and any problem stops the
            // payment before the amount check.
            CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, Session[cSendDocumentMethodEmailOrUSPS]);//this adds errors to rangeErrors
            if (creditCardInformationModel.nvRangeErrors.Count > 0) return null;

            //everytime we go through Payment index, we have to make this check..
            var cartAmount = cart.TotalFees();
            // The posted amount must exactly equal the order's TotalFees. For example, a posted
            // 25.00 against a 25.50 order gives "Cart total 25.50 does not match Order total
            // 25.00."
            if (creditCardInformationModel.Amount != cartAmount)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, string.Format("Cart total {0} does not match Order total {1}.", cartAmount, creditCardInformationModel.Amount));
                return null;
            }

            try
            {                
                // Card fields are built inside the try, so an exception from building them or from
                // the charge becomes a form error.
                CreditCardInformation ccInfo = CreditCardInformationModel.PopulateCardFields(creditCardInformationModel);
                return CreditCardInformationModel.ProcessCreditCardPayment(creditCardInformationModel, cart, ccInfo, false);
            }
            catch (Exception ex)
            {
                Landmark.Domain.MainModule.Entities.TraceLogging.LogInfo("ERROR: " + ex.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, ex.Message); //it adds it to an *actual* web form control (with js) so close and try again...
            }

            return null;
        }

        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult CancelCreditCard()
        {
            //They pressed cancel before payment... we will assume the cart session has not been modified and abide by the "Keep this cart with changes warning"
            return RedirectToAction("Index", "ServiceRequest");
        }

        /// This is a private Api for ajax calls from the Paymententry.js when payment types are selected
        /// <summary>
        /// Refresh the payment UI based on the passed particular Payment Type
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult PaymentEntryEditor(CreditCardInformationModel model)
        {
            // PaymentTypeId of 0 or less skips all type-specific work and returns the plain
            // editor.
            if (model.PaymentTypeId > 0)
            {
                // This uses the same external-provider test as the POST. Here the outcome goes
                // into model fields for the partial view instead of being a redirect: External is
                // "error" plus ExternalError on failure, the URL plus post data for a Post result,
                // or the URL alone.
                if ((string.Equals(model.PaymentType?.ProgramControl, "CREDITONLINE", StringComparison.CurrentCultureIgnoreCase) || string.Equals(model.PaymentType?.ProgramControl, "CREDITONLINEEXTERNAL", StringComparison.CurrentCultureIgnoreCase)) && Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider)
                {
                    var result = CartController.HandleExternalCreditCardPayment(Session, Request, Url, (Order)Session[cOrderModel], "ServiceRequest", CheckForValidActiveAgent(), model.PaymentType?.ProgramControl);
                    if (result != null)
                    {
                        if (!result.Success)
                        {
                            model.External = "error";
                            model.ExternalError = result.Message;
                        }
                        else if (result.Post)
                        {
                            model.External = result.Url;
                            model.ExternalPost = true;
                            model.ExternalPostData = result.PostData;
                        }
                        else
                        {
                            LoadViewBag(false);

                            model.External = result.Url;
                        }

                        return PartialView("~/Views/SubmitOrderPayment/PaymentEntry.cshtml", model);
                    }
                }

                // POETA payments need a project choice, so project accounts are supplied sorted by
                // project.
                if (string.Equals(model.PaymentType?.ProgramControl, "POETA", StringComparison.CurrentCultureIgnoreCase)) 
                    model.ProjectAccounts = MvcApplication.ProjectAccounts.OrderBy(x => x.Project).ToList();
            }

            // Send them back to the entry for more entries.
            LoadViewBag(false);

            return PartialView("~/Views/SubmitOrderPayment/PaymentEntry.cshtml", model);
        }

        public ActionResult ExternalCreditCard(string reference, string guid, string method, string certified, string username, string token, string ptgorderid, string payprogcontrol, string ptgprovider, string waitcontinue, string ptgtranid, string ptgfee)
        {
            // Every arrival is logged before any branching, and again as "Processing" once the
            // token checks pass.
            MvcApplication.LogCreditCard("Received", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            //Certify always sends back username for all clients so we must check username.
            //null - is self generated
            //"Certify true" means certify generated the payment using encryptedUsersGuid
            //reference is only true if certify generated the gateway call

            var referenceNumber = "";
            decimal fee = 0;
            // The first call has no waitcontinue. It parks the provider parameters in CC_Wait_
            // Session keys, reads the reference number and fee from the request by provider, and
            // redirects to Wait/Index. ReturnController records this controller's route name.
            if (waitcontinue.IsEmpty())
            {

                var action = "Index";
                var controller = "Wait";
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

                var provider = ptgprovider;
                referenceNumber = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetReferenceNumberFromRequest(provider, Request);
                fee = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetFeeFromRequest(provider, Request);
                Session["CC_Wait_tranid"] = referenceNumber;
                Session["CC_Wait_fee"] = fee.ToString();

                return RedirectToAction(action, controller);
            }

            // On the continued call the reference number and fee come from ptgtranid and ptgfee. A
            // blank or non-numeric fee leaves fee at 0.
            referenceNumber = ptgtranid;
            decimal.TryParse(ptgfee.NullSafeTrim(), out fee);

            // Processing continues only if reference is non-empty, equals the token derived from
            // guid, and the provider accepts the full request URL and token with the configured
            // password. Otherwise the caller is redirected to PaymentIndex.
            if (string.IsNullOrWhiteSpace(reference) || CartController.GetToken(guid) != reference || 
                !LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider, Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token)) return RedirectToAction("PaymentIndex", "ServiceRequest");

            MvcApplication.LogCreditCard("Processing", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            //#1 certify valid person... right
            bool ckUserLoggedInAsValid = username != Convert.ToString(System.Web.HttpContext.Current.Session["userName"]);
            // When the returned username differs from the Session's userName, that user is logged
            // on with bypass and the Session user info is rebuilt; the agent id is "0" when the
            // attempt has no agent.
            if (ckUserLoggedInAsValid)
            {
                var logon = new LogOnModel() { UserName = username };
                logon.SetByPass(true); //this will be an API request and we are trusting our own generated url unless the user is able to decrypt the token... (effort:payoff is way off to decrypt/alter builtin certify fns with different license)       
                LogonAttempt attempt = logon.LogonUser();

                AccountController.SetUserSessionInfo(true, logon.UserName, attempt.UserId, attempt.WebUserId, attempt.Agent_ != null ? attempt.Agent_.Id.ToString() : "0");
            }

            //they might just redirect to different browser now...!. GetOrder
            var order = null as Order;
            // The Session order is preferred and a failed cast is ignored. Otherwise the order is
            // loaded by ptgorderid, which Convert.ToInt64 must parse.
            if (Session[cOrderModel] != null) try { order = (Order)Session[cOrderModel]; } catch { }
            if (order == null) order = Main.Instance().OrderService.GetOrder(Convert.ToInt64(ptgorderid), bIsOnFile: false);

            // Records the payment with the provider's reference, fee and program control. It then
            // shows the same receipt message and adds the same OrderPosted queue record as the
            // POST path.
            CreditCardInformationModel.ProcessCreditCardPaymentExternal(order, referenceNumber, false, fee, payprogcontrol);

            ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebServiceRequestReceiptMessage.Replace("[orderid]", order.Id.ToString());

            AddPostedQueue(order.Id);

            return View("~/Views/ServiceRequest/Complete.cshtml");
        }

    }
}
