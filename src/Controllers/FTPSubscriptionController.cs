/*
 * Serves the FTP subscription pages: two Index actions list the agent's orders for a date window
 * or a single order number, and Submit validates a subscription request with an uploaded pdf or
 * tif and passes the file bytes to the order service. The payment flow starts at the PaymentIndex
 * GET, which loads the order into session under cOrderModel. The payment POST, PaymentEntryEditor
 * and ExternalCreditCard later read that order back. The POST sends credit types to an external
 * provider when the site is set up for one, and hands other types to a PayBy helper chosen by
 * program control; it then checks out the order and sends the subscription email. Payment errors
 * are collected in the model's nvRangeErrors, then copied into ModelState for display and into
 * TempData so the next GET can reuse the model.
 */
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.ExternalCreditCard;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using static Landmark.Infrastructure.CrossCutting.Utility.CommonFunctions;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// The GET and POST Index, Submit and both PaymentIndex actions stop early when the FTP
    /// subscription setting is off. PaymentEntryEditor, CancelCreditCard and ExternalCreditCard do
    /// not check that setting.
    /// </summary>
    public class FTPSubscriptionController : _FenrizaBaseController
    {
        /// <summary>
        /// TempData key for a payment model that failed on POST, so the next PaymentIndex GET
        /// reuses its entered values and errors instead of building a new model.
        /// </summary>
        private const string cCreditCardInformationModel = "CreditCardInformationModelFTP";
        /// <summary>
        /// Session key for the Order loaded by the PaymentIndex GET; the payment POST,
        /// PaymentEntryEditor and ExternalCreditCard read the order back from it.
        /// </summary>
        private const string cOrderModel = "OrderModelFTP";

        [HttpGet]
        public ActionResult Index(string limitToSpecificOrder)
        {
            // The anonymous-cart application value only has to exist, whatever its value, and the
            // feature must be enabled; otherwise the user goes to log on.
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null || !Main.Instance().GetSettingValue.ShowFTPSubscription())
                return GoLogon();

            DocumentModel.PreLoadLookupCodesImportantToTheWeb();

            Initialize(".blue");

            ViewBag.DaysSearch = 0;
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();

            var ftpSubscriptionModel = new FTPSubscriptionModel();
            // The session agentId is parsed loosely: a missing or non-numeric value leaves
            // websiteAgentId at 0, and the model's AgentId is then left unchanged.
            long.TryParse(Convert.ToString(System.Web.HttpContext.Current.Session["agentId"]), out var websiteAgentId);
            if (websiteAgentId > 0)
                ftpSubscriptionModel.AgentId = websiteAgentId;

            // Single quotes are removed before the order number is used; a value made only of
            // quotes becomes empty and falls through to the default seven-day search.
            if (limitToSpecificOrder != null)
                limitToSpecificOrder = limitToSpecificOrder.Replace("'", string.Empty);

            if (!string.IsNullOrWhiteSpace(limitToSpecificOrder))
            {
                ftpSubscriptionModel.limitToSpecificOrder = limitToSpecificOrder;
                // Convert.ToInt32 throws on non-numeric text, so a non-number order parameter
                // fails the request instead of falling back to a date search.
                LoadView(ftpSubscriptionModel, Convert.ToInt32(ftpSubscriptionModel.limitToSpecificOrder), 0);
            }
            else
            {
                // Default window runs from midnight seven days ago to now; for example, at 15:00
                // on the 10th it spans the 3rd at 00:00 to the 10th at 15:00, and 7 is passed as
                // the day count.
                ftpSubscriptionModel.dateTo = DateTime.Now;
                ftpSubscriptionModel.dateFrom = DateTime.Now.AddDays(-7).Date;
                LoadView(ftpSubscriptionModel, 0, 7);
                ViewBag.DaysSearch = 7;
            }

            return PartialView("~/Views/FTPSubscription/Index.cshtml", ftpSubscriptionModel);
        }

        [HttpPost]
        public ActionResult Index(FTPSubscriptionModel ftpSubscriptionModel)
        {
            // Unlike the GET, this action does not require the anonymous shopping cart application
            // value.
            if (!CheckForValidActiveWebUser() || !Main.Instance().GetSettingValue.ShowFTPSubscription())
                return GoLogon();

            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ShowFraudAlert = Main.Instance().GetSettingValue.GetShowFraudAlert();
            ViewBag.ShowAlphaIndex = Main.Instance().GetSettingValue.GetShowAlphaIndex();
            ViewBag.AllowAgentSubmit = CheckForValidActiveAgentCanErecord();

            long.TryParse(Convert.ToString(System.Web.HttpContext.Current.Session["agentId"]), out var websiteAgentId);
            if (websiteAgentId > 0)
                ftpSubscriptionModel.AgentId = websiteAgentId;

            // The clicked button is found from a posted key that starts with button; for example,
            // buttonSubmitLast7Days gives SubmitLast7Days. First throws if no such key was posted.
            var button = Request.Params.AllKeys.Where(p => p.StartsWith("button")).Select(p => p.Substring("button".Length)).First();

            var daysSearch = 0;
            // Each preset button maps to a day count. Any other suffix leaves 0, which selects the
            // specific-order path or the custom-range path below.
            if (string.Equals(button, "SubmitLast2Days", StringComparison.CurrentCultureIgnoreCase))
            {
                daysSearch = 2;
            }
            else if (string.Equals(button, "SubmitLast7Days", StringComparison.CurrentCultureIgnoreCase))
            {
                daysSearch = 7;
            }
            else if (string.Equals(button, "SubmitLast14Days", StringComparison.CurrentCultureIgnoreCase))
            {
                daysSearch = 14;
            }
            else if (string.Equals(button, "SubmitLastYear", StringComparison.CurrentCultureIgnoreCase))
            {
                daysSearch = 365;
            }

            if (string.Equals(button, "SubmitForSpecificOrder", StringComparison.CurrentCultureIgnoreCase))
            {
                // Same conversion as the GET, so a non-numeric limitToSpecificOrder throws here
                // too.
                LoadView(ftpSubscriptionModel, Convert.ToInt32(ftpSubscriptionModel.limitToSpecificOrder), 0);
            }
            else if (daysSearch > 0)
            {
                var dateFrom = ftpSubscriptionModel.dateFrom;
                if (daysSearch > 0)
                {
                    // Preset windows replace the posted dates: dateFrom becomes midnight
                    // daysSearch days ago and dateTo becomes now.
                    dateFrom = DateTime.Now.AddDays(-daysSearch).Date;
                }
                ftpSubscriptionModel.dateTo = DateTime.Now;
                ftpSubscriptionModel.dateFrom = dateFrom;
                LoadView(ftpSubscriptionModel, 0, daysSearch);
            }
            else
            {
                // Custom range: the span between the posted dates is rounded to whole days. For
                // example, the 1st at 00:00 to the 4th at 12:00 is 3.5 days, which Convert.ToInt32
                // rounds half to even, giving 4.
                daysSearch = Convert.ToInt32((ftpSubscriptionModel.dateTo - ftpSubscriptionModel.dateFrom).TotalDays);
                LoadView(ftpSubscriptionModel, 0, daysSearch);
            }

            // The view receives the day count actually used, including the custom-range value.
            ViewBag.DaysSearch = daysSearch;

            return PartialView("~/Views/FTPSubscription/Index.cshtml", ftpSubscriptionModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public string Submit(FTPSubscriptionSubmitModel model)
        {
            // Returns a plain string instead of a view: empty when the feature is off, an Error:
            // message for the first failed check in order, or null once the subscription is saved.
            if (!Main.Instance().GetSettingValue.ShowFTPSubscription())
                return string.Empty;

            if (string.IsNullOrWhiteSpace(model.Name))
                return "Error: Name cannot be blank.";

            if (string.IsNullOrWhiteSpace(model.Email))
                return "Error: Email cannot be blank.";

            if (string.IsNullOrWhiteSpace(model.SubscriptionType))
                return "Error: Subscription Type cannot be blank.";

            // The match is exact and case-sensitive, so Quarterly, or annually with spaces around
            // it, is rejected.
            var subscriptionTypes = new string[] { "quarterly", "annually" };
            if (!subscriptionTypes.Contains(model.SubscriptionType))
                return "Error: Subscription Type does not have a valid.";

            if (string.IsNullOrWhiteSpace(model.DataImages))
                return "Error: Data/Images cannot be blank.";

            // The same exact, case-sensitive match applies; data, images and dataimages are the
            // only accepted values.
            var dataImagesTypes = new string[] { "data", "images", "dataimages" };
            if (!dataImagesTypes.Contains(model.DataImages))
                return "Error: Data/Images does not have a valid.";

            // Only the first uploaded file is checked and saved. An empty array, a null first
            // entry or a zero-length upload returns this message.
            if (model.File.Length == 0 || model.File[0] == null || model.File[0].ContentLength == 0)
                return "Error: A file must be uploaded.";

            // The extension test ignores case, so REPORT.PDF or scan.TIFF pass; it looks only at
            // the file name, not the file content.
            if (!string.Equals(Path.GetExtension(model.File[0].FileName), ".pdf", System.StringComparison.CurrentCultureIgnoreCase) 
                && !string.Equals(Path.GetExtension(model.File[0].FileName), ".tif", System.StringComparison.CurrentCultureIgnoreCase) 
                && !string.Equals(Path.GetExtension(model.File[0].FileName), ".tiff", System.StringComparison.CurrentCultureIgnoreCase))
                return "Error: File must be a pdf or tif.";

            // The email format is checked after the file checks, so a request with both a bad
            // email and a bad file reports the file error.
            var emailValidator = new EmailAddressAttribute();
            var validEmail = emailValidator.IsValid(model.Email);
            if (!validEmail)
                return "Error: Email is not valid.";

            // Local function that copies the stream into memory in 16 KB chunks until Read returns
            // 0. For example, a 40,000-byte file arrives as reads of 16384, 16384 and 7232 bytes
            // when each read fills the buffer.
            byte[] ConvertToBytes(Stream stream)
            {
                var datastream = new byte[16384];
                using (var byteStream = new MemoryStream())
                {
                    int read;
                    while ((read = stream.Read(datastream, 0, datastream.Length)) > 0)
                        byteStream.Write(datastream, 0, read);

                    return byteStream.ToArray();
                }
            }

            byte[] fileData = null;
            var extension = Path.GetExtension(model.File[0].FileName);
            // The using block disposes the upload stream once its bytes are copied.
            using (var stream = model.File[0].InputStream) fileData = ConvertToBytes(stream);

            // A missing or non-numeric session agent id is saved as 0.
            long.TryParse(Convert.ToString(System.Web.HttpContext.Current.Session["agentId"]), out var websiteAgentId);
            // The extension keeps its original case and leading dot, for example .TIF, as taken
            // from the uploaded file name.
            Main.Instance().OrderService.SaveFTPSubscription(websiteAgentId, model.Name, model.Email, model.SubscriptionType, model.DataImages, fileData, extension);

            return null;
        }

        /// <summary>
        /// Shared by both Index actions: it puts the table header text on ViewBag and has the model
        /// load its rows. Callers pass either an order number with 0 days, or 0 with a day count.
        /// </summary>
        private void LoadView(FTPSubscriptionModel ftpSubscriptionModel, int specificOrderOnly, int daysToSearch)
        {
            ViewBag.OrdersHeader = FTPSubscriptionModel.LoadTableHeaderColumnText();
            ftpSubscriptionModel.LoadData(specificOrderOnly, daysToSearch);
        }

        private SelectList GetPaymentTypeSelectList()
        {
            // Builds the payment type dropdown from the application-wide list: only active types
            // available for web e-recording, sorted by description, with Id as the value and
            // Description as the text.
            var paymentTypes = MvcApplication.PaymentTypes.Where(x =>
                x.Active == true
                && x.AvailableForErecordWeb == true)
                .OrderBy(x => x.Description)
                .Select(x => new
                {
                    x.Id,
                    x.Description
                }).ToList();

            var selectList = new SelectList(paymentTypes, "Id", "Description");
            return selectList;
        }

        private void LoadViewBag(bool bCartIsEmpty)
        {
            // The flag is stored as lowercase text, "true" or "false". The minimum fee amount and
            // its message are filled through ref by CartController.SetMinOrderFeeValues.
            ViewBag.CartIsEmpty = bCartIsEmpty.ToString().ToLower();

            var minimumFeeAmount = 0.0m;
            var minimumFeeAmountMsg = "";
            CartController.SetMinOrderFeeValues(ref minimumFeeAmount, ref minimumFeeAmountMsg);
            ViewBag.CreditCardProviderMinimumFeeAmount = new MvcHtmlString(minimumFeeAmount.ToString());
            ViewBag.CreditCardProviderMinimumFeeAmountMsg = new MvcHtmlString(minimumFeeAmountMsg);
        }

        private void ReportErrors(CreditCardInformationModel creditCardInformationModel)
        {
            // Copies each collected payment error into ModelState in order, using the key it was
            // added with; most keys here are empty, which makes them model-level errors.
            for (var i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                ModelState.AddModelError(creditCardInformationModel.nvRangeErrors.GetKey(i), creditCardInformationModel.nvRangeErrors.Get(i));
            }
        }

        [HttpGet]
        public ActionResult PaymentIndex(long orderId)
        {
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
                return GoLogon();

            if (!Main.Instance().GetSettingValue.ShowFTPSubscription())
            {
                return RedirectToAction("Index", "FTPSubscription");
            }

            CreditCardInformationModel creditCardInformationModel;
            // A model left in TempData by a failed POST is reused, so the user's entries and
            // errors come back. The session's LastProcessedToken is overwritten with a reset
            // marker first.
            if (TempData[cCreditCardInformationModel] != null)
            {
                Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";
                creditCardInformationModel = (CreditCardInformationModel)TempData[cCreditCardInformationModel];
            }
            else
            {
                // AllowECheckPayments is set through the type name rather than an instance, so it
                // is static and applies to every CreditCardInformationModel, not just the one
                // built here.
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();

                creditCardInformationModel = new CreditCardInformationModel
                {
                    PaymentTypeId = 0
                };

                creditCardInformationModel.LoadDefaultsFromWebUser(webUser, webUser.Email);
                creditCardInformationModel.PaymentTypes = GetPaymentTypeSelectList();

                // Defaults from the web user are cleared again when the anonymous-cart value reads
                // "true" after trimming and lowercasing.
                if (HttpContext.Application["AllowAnonymousShoppingCart"].ToString().NullSafeTrimToLower() == "true")
                    creditCardInformationModel.Clear();
            }

            // A failed warm-up call is logged and shown as a page error, but the payment page
            // still loads.
            try
            {
                // warm up the endpoint to avoid timeout
                Main.Instance().OrderService.GetCreditCardFeeFromVendorAPI("4111111111111111", 1.00m);
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            Initialize(".blue");
            ViewBag.ViewMessage = "";

            // The order is loaded fresh on each GET and stored in session for the later steps. Its
            // fee total is the amount due, and a total under one cent, such as 0.00 or a negative
            // value, is flagged.
            var order = Main.Instance().OrderService.GetOrder(orderId);

            Session[cOrderModel] = order;

            creditCardInformationModel.Amount = order.TotalFees();
            if (creditCardInformationModel.Amount < 0.01m)
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Amount due is invalid. ");

            // Errors from a reused model, the warm-up call and the amount check are all surfaced
            // together here.
            ReportErrors(creditCardInformationModel);

            LoadViewBag(false);
            // Controller and PageTitle let the shared SubmitOrderPayment view serve this FTP flow.
            creditCardInformationModel.Controller = "FTPSubscription";
            creditCardInformationModel.PageTitle = "FTP Subscription Payment";

            return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
        }

        [HttpPost]
        [OutputCache(Duration = 0, VaryByParam = "None", NoStore = true)]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]

        public ActionResult PaymentIndex(CreditCardInformationModel creditCardInformationModel)
        {
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
                return GoLogon();

            // A ReturnToRecording form field with any value sends the user back to the order list
            // without processing payment.
            if (!Main.Instance().GetSettingValue.ShowFTPSubscription() || Request.Form["ReturnToRecording"] != null)
            {
                return RedirectToAction("Index", "FTPSubscription");
            }

            // Controller, title and dropdown are set before any path below can render the payment
            // view.
            creditCardInformationModel.Controller = "FTPSubscription";
            creditCardInformationModel.PageTitle = "FTP Subscription Payment";
            creditCardInformationModel.PaymentTypes = GetPaymentTypeSelectList();

            //Put ModelState not valid errors on model.nvRangeErrors
            if (!ModelState.IsValid && creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                //Put ModelState errors into the nvRangeErrors collection
                var allModelStateErrors = ViewData.ModelState.Values.SelectMany(x => x.Errors);
                foreach (var a in allModelStateErrors)
                {
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, a.ErrorMessage);
                }

                // Binding errors are copied only when the model has no payment errors yet; the
                // model also goes into TempData for the next GET.
                TempData[cCreditCardInformationModel] = creditCardInformationModel;

                return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
            }

            // This is the order stored by the GET. It is null when the session holds no order
            // under this key.
            var cart = (Landmark.Domain.MainModule.Entities.Order)Session[cOrderModel];
            ReceiptPostParams receiptPostParams = null;

            if (creditCardInformationModel.PaymentTypeSelected)
            {
                // Credit types go to the external provider only when the site uses one. If that
                // call returns null, the type falls through to the switch below.
                if ((string.Equals(creditCardInformationModel.PaymentType?.ProgramControl, "CREDITONLINE", StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(creditCardInformationModel.PaymentType?.ProgramControl, "CREDITONLINEEXTERNAL", StringComparison.CurrentCultureIgnoreCase))
                    && Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider)
                {
                    // The program control passed here is always CREDIT, whereas PaymentEntryEditor
                    // passes the selected type's own program control.
                    var externalCreditCardResponse = CartController.HandleExternalCreditCardPayment(Session, Request, Url, cart, "FTPSubscription", CheckForValidActiveAgent(), "CREDIT");

                    if (externalCreditCardResponse != null)
                    {
                        if (!externalCreditCardResponse.Success)
                        {
                            //To show error message, the message contents must be in the creditCardInformationModel.nvRangeErrors
                            creditCardInformationModel.nvRangeErrors.Add(string.Empty, externalCreditCardResponse.Message);

                            TempData[cCreditCardInformationModel] = creditCardInformationModel;
                            ReportErrors(creditCardInformationModel);

                            return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
                        }

                        // The provider asks for either a form POST, which is rendered through the
                        // ExternalPaymentRedirect partial with the target URL and post data, or a
                        // plain redirect to its URL.
                        if (externalCreditCardResponse.Post)
                        {
                            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml",
                                new CreditCardInformationModel()
                                {
                                    ExternalPostData = externalCreditCardResponse.PostData,
                                    External = externalCreditCardResponse.Url
                                });
                        }

                        return Redirect(externalCreditCardResponse.Url);
                    }
                }

                // The program control is trimmed and lowercased before the switch; a null
                // PaymentType gives null, which goes to the general handler.
                switch (creditCardInformationModel.PaymentType?.ProgramControl.NullSafeTrimToLower())
                {
                    case "creditonline":
                        receiptPostParams = PayByCreditCard(creditCardInformationModel, cart);
                        break;
                    case "poeta":
                        receiptPostParams = PayByPoeta(creditCardInformationModel, cart);
                        break;
                    case "escrow":
                        receiptPostParams = PayByEscrow(creditCardInformationModel, cart);
                        break;
                    default:
                        receiptPostParams = PayBySelectedType(creditCardInformationModel, cart);
                        break;
                }

                // Each PayBy helper reports failure by adding to nvRangeErrors and returning null,
                // so this check has to come before CheckoutCart.
                if (creditCardInformationModel.nvRangeErrors.Count > 0)
                {
                    TempData[cCreditCardInformationModel] = creditCardInformationModel;
                    ReportErrors(creditCardInformationModel);

                    return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
                }
            }
            else
            {
                //To show error message, the message contents must be in the creditCardInformationModel.nvRangeErrors
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Payment type not selected");

                TempData[cCreditCardInformationModel] = creditCardInformationModel;
                ReportErrors(creditCardInformationModel);

                return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
            }

            // Checkout runs once no helper has recorded an error. A non-empty ProcessMessage on
            // the receipt counts as a failure and keeps the user on the payment page.
            Main.Instance().CheckoutCart(receiptPostParams);
            if (!string.IsNullOrWhiteSpace(receiptPostParams.Receipt.ProcessMessage))
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, receiptPostParams.Receipt.ProcessMessage);
                TempData[cCreditCardInformationModel] = creditCardInformationModel;
                ReportErrors(creditCardInformationModel);
                return View("~/Views/SubmitOrderPayment/PaymentIndex.cshtml", creditCardInformationModel);
            }

            // The [orderid] token in the receipt message setting is replaced with the order id;
            // for example, "Order [orderid] paid" becomes "Order 1234 paid".
            ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebFTPSubscriptionReceiptMessage.Replace("[orderid]", cart.Id.ToString());

            // The email gets the order's first queue, or null when the order has none.
            FTPSubscriptionModel.SendFTPSubscriptionEmail(cart.Queues.FirstOrDefault(), cart);

            return View("~/Views/FTPSubscription/Complete.cshtml");
        }

        /// <summary>
        /// Returns null when errors already exist, the agent has no escrow access, the balance is
        /// too low, or processing throws. Each case except the first adds its own message.
        /// </summary>
        private ReceiptPostParams PayByEscrow(CreditCardInformationModel model, Landmark.Domain.MainModule.Entities.Order order)
        {
            if (model.nvRangeErrors.Count > 0)
                return null;

            try
            {
                // check user has access to escrow and enough balance to pay
                if (!Main.Instance().AgentCanEscrow(order))
                {
                    model.nvRangeErrors.Add(string.Empty, "This account is not setup as an active escrow account user. Please select a different payment type or contact the county for additional information.");
                }
                else if (!Main.Instance().AgentCanPayCartWithEscrow(order))
                {
                    model.nvRangeErrors.Add(string.Empty, "This account has insufficient funds to pay for this transaction. Please select a different payment type or contact the county for additional information.");
                }
                else
                {
                    return CreditCardInformationModel.ProcessEscrowPayment(model, order, false, false);
                }
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                model.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Requires a project account id above zero; a null or zero id adds "Project not selected",
        /// and a processing exception adds its message.
        /// </summary>
        private ReceiptPostParams PayByPoeta(CreditCardInformationModel model, Landmark.Domain.MainModule.Entities.Order order)
        {
            if (model.nvRangeErrors.Count > 0)
                return null;

            if (model.ProjectAccountId.GetValueOrDefault() > 0)
            {
                try
                {
                    return CreditCardInformationModel.ProcessPoetaPayment(model, order, false, false);
                }
                catch (Exception ex)
                {
                    TraceLogging.LogInfo("ERROR: " + ex.ToString());
                    model.nvRangeErrors.Add(string.Empty, ex.Message);
                }
            }
            else
                model.nvRangeErrors.Add(string.Empty, "Project not selected");

            return null;
        }

        /// <summary>
        /// Handles any program control that the switch does not name; an exception becomes a page
        /// error instead of escaping.
        /// </summary>
        private ReceiptPostParams PayBySelectedType(CreditCardInformationModel model, Landmark.Domain.MainModule.Entities.Order order)
        {
            if (model.nvRangeErrors.Count > 0)
                return null;

            try
            {
                return CreditCardInformationModel.ProcessGeneralPayment(model, order, false, false);
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                model.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Range validation runs first, using the session's send-document-method value. The posted
        /// amount must then equal the order's fee total before the card fields are built and
        /// charged.
        /// </summary>
        private ReceiptPostParams PayByCreditCard(CreditCardInformationModel creditCardInformationModel, Landmark.Domain.MainModule.Entities.Order cart)
        {
            //Model server side validation
            CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, Session[cSendDocumentMethodEmailOrUSPS]);
            if (creditCardInformationModel.nvRangeErrors.Count > 0)
                return null;

            var amountToPay = cart.TotalFees();
            if (creditCardInformationModel.Amount != amountToPay)
            {
                // This is an exact decimal comparison, so a posted 25.00 against a total of 25.005
                // fails.
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, string.Format("Cart total {0} does not match Order total {1}.", amountToPay, creditCardInformationModel.Amount));
                return null;
            }

            try
            {
                var creditCardInformation = CreditCardInformationModel.PopulateCardFields(creditCardInformationModel);

                return CreditCardInformationModel.ProcessCreditCardPayment(creditCardInformationModel, cart, creditCardInformation, false, false);
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ERROR: " + ex.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Changes no state and only returns to the order list; output caching is turned off for
        /// the response.
        /// </summary>
        [HttpPost]
        [OutputCache(Duration = 0, VaryByParam = "None", NoStore = true)]
        public ActionResult CancelCreditCard()
        {
            return RedirectToAction("Index", "FTPSubscription");
        }

        /// <summary>
        /// Re-renders the payment entry partial for the chosen type. For credit types with an
        /// external provider, it stores the provider's target in External, plus the POST data when
        /// the provider wants a POST, or "error" and the message on failure. For POETA it loads
        /// project accounts sorted by project. A type id of 0 just renders the partial.
        /// </summary>
        public ActionResult PaymentEntryEditor(CreditCardInformationModel model)
        {
            if (model.PaymentTypeId > 0)
            {
                if ((string.Equals(model.PaymentType?.ProgramControl, "CREDITONLINE", StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(model.PaymentType?.ProgramControl, "CREDITONLINEEXTERNAL", StringComparison.CurrentCultureIgnoreCase))
                    && Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider)
                {
                    var externalCreditCardResponse = CartController.HandleExternalCreditCardPayment(Session, Request, Url, (Landmark.Domain.MainModule.Entities.Order)Session[cOrderModel], "FTPSubscription", CheckForValidActiveAgent(), model.PaymentType?.ProgramControl);

                    if (externalCreditCardResponse != null)
                    {
                        if (!externalCreditCardResponse.Success)
                        {
                            model.External = "error";
                            model.ExternalError = externalCreditCardResponse.Message;
                        }
                        else
                        {
                            if (externalCreditCardResponse.Post)
                            {
                                model.External = externalCreditCardResponse.Url;
                                model.ExternalPost = true;
                                model.ExternalPostData = externalCreditCardResponse.PostData;
                            }
                            else
                            {
                                LoadViewBag(false);
                                model.External = externalCreditCardResponse.Url;
                            }
                        }

                        return PartialView("~/Views/SubmitOrderPayment/PaymentEntry.cshtml", model);
                    }
                }

                if (string.Equals(model.PaymentType?.ProgramControl, "POETA", StringComparison.CurrentCultureIgnoreCase))
                    model.ProjectAccounts = MvcApplication.ProjectAccounts.OrderBy(x => x.Project).ToList();
            }

            LoadViewBag(false);
            return PartialView("~/Views/SubmitOrderPayment/PaymentEntry.cshtml", model);
        }

        /// <summary>
        /// Return point from the external card provider. Without waitcontinue, the callback values
        /// are saved under CC_Wait_ session keys and the user is redirected to the Index action of
        /// the Wait controller. With waitcontinue, the transaction id and fee come from the ptg
        /// parameters; the reference and token are checked, the payer is signed in if needed, and
        /// the order is charged and completed.
        /// </summary>
        public ActionResult ExternalCreditCard(string reference, string guid, string method, string certified, string username, string token,
            string ptgorderid, string payprogcontrol, string ptgprovider, string waitcontinue, string ptgtranid, string ptgfee)
        {
            MvcApplication.LogCreditCard("Received", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            string tranid = "";
            decimal fee = 0;
            bool isdifferentuser;
            Landmark.Domain.MainModule.Entities.Order cart;

            if (StringExtensions.IsEmpty(waitcontinue))
            {
                var returnAction = "Index";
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

                // The transaction id and fee are read from the raw request according to the
                // provider name, then saved in session as text.
                var method2 = ptgprovider;
                tranid = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetReferenceNumberFromRequest(method2, Request);
                fee = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetFeeFromRequest(method2, Request);
                Session["CC_Wait_tranid"] = tranid;
                Session["CC_Wait_fee"] = fee.ToString();

                return RedirectToAction(returnAction, action);
            }
            {
                tranid = ptgtranid;
                // A blank or non-numeric ptgfee leaves the fee at 0.
                decimal.TryParse(ptgfee.NullSafeTrim(), out fee);
            }

            // The reference must match the token stored for the guid, and the provider token must
            // validate against the request URL; if either check fails, the user goes back to the
            // payment page.
            if (string.IsNullOrWhiteSpace(reference) || CartController.GetToken(guid) != reference ||
                !LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider, Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token))
            {
                return RedirectToAction("PaymentIndex", "FTPSubscription");
            }

            MvcApplication.LogCreditCard("Processing", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            // When the callback names a different user than the session, that user is logged on
            // through LogOnModel with SetByPass(true). Session info is then reset, with agent id
            // "0" when no agent is linked.
            isdifferentuser = username != Convert.ToString(System.Web.HttpContext.Current.Session["userName"]);
            if (isdifferentuser)
            {
                var model = new LogOnModel { UserName = username };
                model.SetByPass(true);
                var loginResult = model.LogonUser();

                AccountController.SetUserSessionInfo(true, model.UserName, loginResult.UserId, loginResult.WebUserId, loginResult.Agent_ != null ? loginResult.Agent_.Id.ToString() : "0");
            }

            cart = null;
            // The session order is preferred; a failed cast is ignored and the order is reloaded
            // by ptgorderid, which must then convert to a number.
            if (Session[cOrderModel] != null)
            {
                try
                {
                    cart = (Landmark.Domain.MainModule.Entities.Order)Session[cOrderModel];
                }
                catch
                {
                }
            }
            if (cart == null)
                cart = Main.Instance().OrderService.GetOrder(Convert.ToInt64(ptgorderid));

            // The payment is recorded with the provider's transaction id, fee and program control.
            var receiptPostParams = CreditCardInformationModel.ProcessCreditCardPaymentExternal(cart, tranid, false, fee, payprogcontrol, true);

            ViewBag.ViewMessage = Main.Instance().GetSettingValue.WebFTPSubscriptionReceiptMessage.Replace("[orderid]", cart.Id.ToString());

            // As on the POST path, the email uses the order's first queue, or null when there is
            // none.
            FTPSubscriptionModel.SendFTPSubscriptionEmail(cart.Queues.FirstOrDefault(), cart);

            return View("~/Views/FTPSubscription/Complete.cshtml");
        }
    }
}
