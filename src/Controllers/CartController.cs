/*
 * Runs the web shopping cart: showing the pending order, saving copy counts for each document,
 * checking page selections, and turning the checkout form into a redirect to credit card,
 * pay-at-counter, escrow or back to the cart. Index builds a CartCheckOutModel, or reuses one that
 * a failed Checkout left in TempData, strips delivery and certify fees from the order and loads
 * its lines for the ShoppingCart view. Checkout removes unwanted documents and finds the pressed
 * button from a form key that starts with "button". It records the certification and delivery
 * choices in session, adds the fees back and routes by button; any accumulated error sends the
 * model through TempData back to Index. The session flags written during checkout are read again
 * when fees are added and when the external card return URL is built, so they must be set before
 * either step. External payment callbacks check a token before marking a ReceiptPayment as
 * SUCCESS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.TrieData;
using System.ServiceModel.Security;
using System.Security.Principal;
using Newtonsoft.Json;
using System.Web.Configuration;
using System.Text.RegularExpressions;
using LandmarkWeb.Models.ExternalCreditCard;
using System.ServiceModel;
using System.Web.UI;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace LandmarkWeb.Controllers
{
    public class CartController : _FenrizaBaseController
    {
        /// <summary>
        /// GetToken places this value on both sides of its input, so the same value must be in
        /// effect when a token is issued and when it is checked.
        /// </summary>
        public const string _salt = "SALT_PLACEHOLDER";
        /// <summary>
        /// Called by both Index and Checkout. It resets each cart-page ViewBag value to a default
        /// and then overlays values read from settings.
        /// </summary>
        private void LoadViewBag(string DocumentIdsInShoppingCart)
        {
            ViewBag.CurrentEscrow = string.Empty;
            ViewBag.OrdersHeader = new StringCollection();
            ViewBag.MaxFeeIfAllPurchased = "0.00";
            ViewBag.DocumentIdsInShoppingCart = DocumentIdsInShoppingCart;
            ViewBag.PayByButtonText = "Pay By Credit Card";

            // IB Rules #55183: Web payment bulding: Handling Escrow Payment rename and add ECheck
            if (Main.Instance().GetSettingValue.GetAllowECheckOnWeb())
            {
                // Replaces the default button caption only when e-check is allowed on the web;
                // otherwise the credit-card-only caption set above stays.
                ViewBag.PayByButtonText = "Pay By Credit Card / ECheck";
            }

            // Wrapping the setting text in MvcHtmlString makes Razor write it without
            // HTML-encoding, so markup stored in these settings is rendered as markup.
            ViewBag.CertifiedUSPSMessageCheckout = new MvcHtmlString(Main.Instance().GetSettingValue.GetDeliveryQueueCertifiedUSPSMessageCheckout);
            ViewBag.CertifiedEmailMessageCheckout = new MvcHtmlString(Main.Instance().GetSettingValue.GetDeliveryQueueCertifiedEmailMessageCheckout);
            ViewBag.UnCertifiedUSPSMessageCheckout = new MvcHtmlString(Main.Instance().GetSettingValue.GetDeliveryQueueUnCertifiedUSPSMessageCheckout);
            ViewBag.UnCertifiedEmailMessageCheckout = new MvcHtmlString(Main.Instance().GetSettingValue.GetDeliveryQueueUnCertifiedEmailMessageCheckout);

            // Each of the three session flags is seeded with false only when it is missing, so a
            // choice recorded by an earlier Checkout survives a return to the cart. Later code
            // calls ToString() on these entries, for example GetSendDocumentMethodEmailOrUSPS on
            // the certified flag, and that call throws on a null entry.
            if (Session[cSendDocumentMethodEmailOrUSPS] == null)
            {
                Session[cSendDocumentMethodEmailOrUSPS] = false;
            }
            if (Session[cPurchaseMustBeCertified] == null)
            {
                Session[cPurchaseMustBeCertified] = false;
            }
            if (Session[cPurchaseContainsUnCertifiedDocs] == null)
            {
                Session[cPurchaseContainsUnCertifiedDocs] = false;
            }

            // The booleans are passed to the view as the lowercase strings "true" or "false".
            ViewBag.UncertifiedDocumentsUseDeliveryQueues = Main.Instance().GetSettingValue.GetUncertifiedDocumentsUseDeliveryQueues.ToString().ToLower();
            ViewBag.HideWebEmailCertOption = Main.Instance().GetSettingValue.HideWebEmailCertOption.ToString().ToLower();
            ViewBag.SubscriptionDocumentOnQuantityCartMessage = string.Empty;
            // The subscription quantity message is filled only for an active subscriber on
            // quantities; everyone else gets the empty string set just above.
            if (IsAcitveSubscriberBasedOnQuantities())
            {
                ViewBag.SubscriptionDocumentOnQuantityCartMessage = Main.Instance().GetSettingValue.SubscriptionDocumentOnQuantityCartMessage();
            }

            // These start at zero and empty, and SetMinOrderFeeValues overwrites both through ref.
            decimal CreditCardProviderMinimumFeeAmount = 0.0m;
            string CreditCardProviderMinimumFeeAmountMsg = "";
            SetMinOrderFeeValues(ref CreditCardProviderMinimumFeeAmount, ref CreditCardProviderMinimumFeeAmountMsg);

            ViewBag.CreditCardProviderMinimumFeeAmount = new MvcHtmlString(CreditCardProviderMinimumFeeAmount.ToString());
            ViewBag.CreditCardProviderMinimumFeeAmountMsg = new MvcHtmlString(CreditCardProviderMinimumFeeAmountMsg);
            ViewBag.WebPostageInfo = Main.Instance().GetSettingValue.WebPostageInfo;
            ViewBag.WebCartCopiesPerDocument = Main.Instance().GetSettingValue.WebCartCopiesPerDocument ? "true" : "false";
            ViewBag.WebCartShowTotalPages = Main.Instance().GetSettingValue.WebCartShowTotalPages ? "true" : "false";
            SetGlobalApplicationVariables();
        }

        /// <summary>
        /// Fills both outputs from settings. The fee is the configured minimum purchase. When that
        /// fee is non-zero, the message is the configured template with its placeholder replaced by
        /// the fee in currency format; for example 5 becomes "$5.00" under a US culture. If the
        /// minimum convenience charge is larger than the fee, the message is replaced by a fixed
        /// sentence naming that charge, while minOrderFee keeps the purchase minimum. A zero
        /// minimum gives an empty message unless the convenience charge is above zero.
        /// </summary>
        public static void SetMinOrderFeeValues(ref decimal minOrderFee, ref string minOrderFeeMsg)
        {
            minOrderFeeMsg = string.Empty;
            minOrderFee = Main.Instance().GetSettingValue.CreditCardProviderMinimumPurchase();


            if (minOrderFee != 0.00m)
            {
                minOrderFeeMsg = Main.Instance().GetSettingValue.CreditCardProviderMinimumFeeMsg().Replace("[__CreditCardProviderMinimumFeeAmount__]", minOrderFee.ToString("C"));
            }

            if (Main.Instance().GetSettingValue.CreditCardProviderMinimumConvenienceCharge() > minOrderFee)
            {
                minOrderFeeMsg = string.Format("The minimum convenience credit card charge is ${0}", (Main.Instance().GetSettingValue.CreditCardProviderMinimumConvenienceCharge()));
            }
        }

        /// <summary>
        /// Copies each entry of the model's nvRangeErrors into ModelState so the view can show it.
        /// The entry's key becomes the field name; this controller adds every entry with an empty
        /// key, so they appear as model-level errors. It returns true when at least one entry was
        /// copied, and Index ignores that value.
        /// </summary>
        private bool ReportErrors(CartCheckOutModel cartCheckoutModel)
        {
            bool retValue = false;
            for (int i = 0; i < cartCheckoutModel.basicReport.nvRangeErrors.Count; i++)
            {
                retValue = true;
                ModelState.AddModelError(cartCheckoutModel.basicReport.nvRangeErrors.GetKey(i), cartCheckoutModel.basicReport.nvRangeErrors.Get(i));
            }
            return retValue;
        }

        /// <summary>
        /// Sets the escrow balance text and the display styles of the escrow and e-check buttons on
        /// the model. CanPayWithEscrow supplies the three balances, but its can-pay flag is then
        /// overwritten by AgentCanPayCartWithEscrow for the user's current cart order. Only that
        /// second result decides whether the escrow button is shown.
        /// </summary>
        private void CanPayWithEscrowViewMessage(CartCheckOutModel cartCheckOutModel)
        {
            bool CanPayInEscrow = false;
            decimal escrowBalance = 0;
            decimal unpostedEscrow = 0;
            decimal refundableBalance = 0;
            CartCheckOutModel.CanPayWithEscrow(cartCheckOutModel.userId, out CanPayInEscrow, out escrowBalance
                                                                                           , out unpostedEscrow, out refundableBalance);

            // IB Rules #55183: Web payment bulding: Handling Escrow Payment rename and add echeck
            CanPayInEscrow = CartCheckOutModel.AgentCanPayCartWithEscrow(Main.Instance().OrderService.GetWebUserCartOrder(cartCheckOutModel.userId));

            // Cleared before the checks, so a model reused from TempData does not keep a stale
            // style or balance text.
            ViewBag.CurrentEscrow = string.Empty;
            cartCheckOutModel.PayEscrowButtonDisplayStyle = string.Empty;
            if (CanPayInEscrow)
            {
                cartCheckOutModel.PayEscrowButtonDisplayStyle = "shownormal";
                // Currency formatting can show a negative value in parentheses, for example
                // "($12.50)". The two Replace calls turn that into "-$12.50".
                ViewBag.CurrentEscrow = string.Format("Escrow Balance {0}", escrowBalance.ToString("C")).Replace("(", "-").Replace(")", string.Empty);
            }
            // This check runs after the can-pay test. When unposted escrow is below the refundable
            // balance, the button becomes "shownreadonly" even if it was just set to "shownormal",
            // and also when it was hidden.
            if (unpostedEscrow < refundableBalance)
            {
                cartCheckOutModel.PayEscrowButtonDisplayStyle = "shownreadonly";
            }

            // Anonymous carts never show the escrow balance text; the button style set above is
            // not changed here.
            if (System.Convert.ToBoolean(HttpContext.Application["AllowAnonymousShoppingCart"]))
            {
                ViewBag.CurrentEscrow = string.Empty;
            }

            // IB Rules #55183: Web payment bulding: Handling Escrow Payment rename and add echeck
            if (Main.Instance().GetSettingValue.GetAllowECheckOnWeb())
            {
                cartCheckOutModel.PayECheckButtonDisplayStyle = "shownormal";
            }
            else
            {
                cartCheckOutModel.PayECheckButtonDisplayStyle = "none";
            }
        }


        /// <summary>
        /// Renders this action's default view after Initialize; it loads no cart data itself.
        /// </summary>
        public ActionResult DisplayCart()
        {
            Initialize(".blue");
            return View();
        }
        public string GetCorrelationId()
        {
            return Main.Instance().GetTrieDataCorrelationId(HttpContext);
        }

        /// <summary>
        /// Passes the posted order info to TrieDataPay.PayOrder and returns a serialized
        /// GenericResponse. An empty result string from PayOrder means success, code "1"; any other
        /// text means failure, code "0". The text from PayOrder is not included in the response.
        /// </summary>
        [HttpPost]
        public String PaymentPost(OrderInfo data)
        {
            TraceLogging.LogInfo("CartController.PaymentPost - Start");
            GenericResponse genresp = new GenericResponse();
            string result = TrieDataPay.PayOrder(data);

            if (result.IsEmpty())
            {
                genresp.ResponseCode = "1";
                genresp.ResponseDetails = "SUCCESS";
            }
            else
            {
                genresp.ResponseCode = "0";
                genresp.ResponseDetails = "FAILURE";
            }

            string jsonDataResp = JsonConvert.SerializeObject(genresp);
            TraceLogging.LogInfo("CartController.PaymentPost - response = " + jsonDataResp);
            TraceLogging.LogInfo("CartController.PaymentPost - End");
            return jsonDataResp;
        }
        /// <summary>
        /// HandleExternalCreditCardPayment builds the provider's cancel URL from the controller
        /// name it is given plus "/CancelCreditCard". This action sends the user back to the cart
        /// with caching disabled.
        /// </summary>
        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult CancelCreditCard()
        {
            return RedirectToAction("Index", "Cart");
        }

        /// <summary>
        /// A post to Index is redirected to the GET Index, so a browser refresh repeats the GET and
        /// not the post.
        /// </summary>
        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult Index()
        {
            return RedirectToAction("Index", "Cart");
        }

        /// <summary>
        /// Shows the cart. It first settles who the user is, then checks any pending
        /// view-this-image redirect, then loads the order and its copy details into a
        /// CartCheckOutModel for the ShoppingCart view.
        /// </summary>
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult Index(string DocumentIdsInShoppingCart)
        {
            // The block is entered when the user is not a valid active web user, or when the
            // application value AllowAnonymousShoppingCart was never set. A missing value always
            // goes home; true creates and signs in an anonymous shopper and continues; false goes
            // to the logon page. A valid user with the value present skips the block.
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                if (HttpContext.Application["AllowAnonymousShoppingCart"] == null)
                {
                    return GoHome();
                }
                else if (System.Convert.ToBoolean(HttpContext.Application["AllowAnonymousShoppingCart"]))
                {
                    AccountController.AnonymousWebUserAndLogonCreate();
                    AccountController.SetUserSessionInfoAnonymousShopper();
                }
                else
                {
                    return GoLogon();
                }
            }
            // When a view-this-image record is in session and the user is not a current
            // subscriber, RedirectCartLinkIfNotACurrentSubscriber returns a non-empty link, and
            // that link is followed instead of showing the cart.
            ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
            if (showViewThisImage != null)
            {
                string rl = showViewThisImage.RedirectCartLinkIfNotACurrentSubscriber(webUser);
                if (rl != string.Empty)
                {
                    return Redirect(rl);
                }
            }



            Initialize(".blue");
            LoadViewBag(DocumentIdsInShoppingCart);
            ViewBag.CartHasACertifiedCopy = "false";

            CartCheckOutModel cartCheckOutModel = null;
            // Checkout saves its model here when it found errors, so the user's selections and
            // error messages reappear after the redirect. TempData removes the entry after this
            // request reads it.
            if (TempData["CartCheckOutModel"] != null)
            {//If car checkout had an error then it was saved to the temp
                cartCheckOutModel = (CartCheckOutModel)TempData["CartCheckOutModel"];
            }
            else
            {
                // A new model starts with no delivery method and no certification option selected,
                // so the user must pick them before paying.
                cartCheckOutModel = new CartCheckOutModel(webUser, Main.Instance().GetSettingValue.GetUsingDeliveryQueues());
                cartCheckOutModel.SendDocumentMethod = CartCheckOutModel.eSendDocumentMethod.OptionNotSelected;
                cartCheckOutModel.UncertifiedOrCertified = CartCheckOutModel.eUncertifiedOrCertified.NoOptionsSelected;
            }
            // Recomputed even for a model reused from TempData, because escrow balances can change
            // between requests.
            CanPayWithEscrowViewMessage(cartCheckOutModel);//Make payment in escrow button visible when there are funds in the escrow
            cartCheckOutModel.orderReportModel.LoadAccountFamilyIds(webUser);
            // Cleared before loading so the lines are not doubled when the model came from
            // TempData.
            cartCheckOutModel.orderReportModel.OrderDetailsLine.Clear();
            // LoadOrders returns null when the user has no pending order. Only the first order has
            // its fees stripped. Checkout adds the fees back through AddPostageFeesToOrder once
            // the choices are known.
            List<Order> orders = cartCheckOutModel.orderReportModel.LoadOrders(false);
            if (orders != null)
            {
                RemovePostageFeesFromOrder(orders[0]);
                cartCheckOutModel.orderReportModel.LoadOrdersDetailForManyOrders(orders, true);

                // Collects the copy info of every document across all loaded orders and drops
                // documents that have none. For example, if one document has PageRange "1-3" and
                // another has CertifyCopies set, both flags become true.
                List<CopyInfo> copies = orders.SelectMany(x => x.Documents.Select(y => y.GetCopyInfo())).ToList();
                copies = copies.Where(x => x != null).ToList();
                cartCheckOutModel.ContainsPageSelections = copies.Any(x => !string.IsNullOrWhiteSpace(x.PageRange));
                ViewBag.CartHasACertifiedCopy = copies.Any(x => x.CertifyCopies) ? "true" : "false";

            }
            else
            {
                // An empty key makes ReportErrors add this message as a model-level error.
                cartCheckOutModel.basicReport.nvRangeErrors.Add(string.Empty, "There are no pending orders for this user.");
            }

            if (RegisterWebUserModel.SubscriptionHasExpired(webUser)) cartCheckOutModel.basicReport.InformationMessages.Add("The subscription for this account has expired.");
            ViewBag.OrdersHeader = CartCheckOutModel.LoadTableHeaderColumnText();


            // ModelState is filled last, so errors added anywhere above, including those carried
            // over in TempData, are all shown.
            ReportErrors(cartCheckOutModel);
            return View("ShoppingCart", cartCheckOutModel);
        }



        /// <summary>
        /// Target of Checkout's PayAtCounter branch. An anonymous shopper's temporary web user and
        /// logon are deleted first, and the per-session disclaimer flag is reset to "false". The
        /// page shows counter instructions that include the transaction number from the route.
        /// </summary>
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult ReceiptIndexPayAtCounter(string orderId)
        {
            if (Main.Instance().IsActiveWebUserAnonymous) AccountController.AnonymousWebUserAndLogonDelete(Main.Instance().ActiveWebUserId);
            Session["AcceptedDisclaimerOncePerSession"] = "false";
            ViewBag.viewMessage = null;
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class='alert alert-info' style='width:50%'>");
            sb.Append("<strong>");
            sb.Append("<h4 class='alert-heading'>To collect documents:</h4>");
            sb.Append("</strong>");
            sb.Append("<ol>");
            sb.Append("<li>Proceed to the counter.</li>");
            sb.Append(string.Format("<li>Present Transaction # <strong>{0}</strong>.</li>", orderId));
            sb.Append("<li>Clerk will accept payment and print document(s).</li>");
            sb.Append("</ol>");
            sb.Append("</div>");
            ViewBag.ReceiptMessageText = sb.ToString();
            ViewBag.ShowSimplePrint = false;
            ViewBag.AnonymousShopperPrinterMessage = string.Empty;
            // Printing on the receipt page is offered only when the setting allows it; the order
            // id reaches the view only in that case.
            if (Main.Instance().GetSettingValue.AnonymousShopperPayAtCounterCanPrint)
            {
                ViewBag.OrderId = orderId;
                ViewBag.ShowSimplePrint = true;
            }
            // A non-empty label-printer rendering also turns on ShowSimplePrint, even when the
            // setting above is off.
            string w = ReceiptController.WebForInternalPrintingOfOrdersFormatForLabelPrinter(orderId);
            if (w != string.Empty)
            {
                ViewBag.ShowSimplePrint = true.ToString();
            }
            ViewBag.ReceiptMessageTextLabelPrinter = w;
            return View("~/Views/Cart/ReceiptIndexPayAtCounter.cshtml");
        }


        /// <summary>
        /// The posted form is ignored; the user is sent home.
        /// </summary>
        [HttpPost]
        public ActionResult StartNewSearch(FormCollection form)
        {
            return GoHome();
        }

        /// <summary>
        /// Replays a stored external payment request for a ReceiptPayment. The token must equal
        /// GetToken of the id. ExternalRequest holds the target URL and the post data joined by
        /// "|||"; for example "url|||a=1&amp;b=2" gives External "url" and ExternalPostData
        /// "a=1&amp;b=2". A payment whose status is set to anything other than ERROR returns null,
        /// which MVC turns into an empty result.
        /// </summary>
        public ActionResult ExternalPost(long id, string token)
        {
            if (GetToken(id.ToString()) != token)
                return null;

            ReceiptPayment payment = ReceiptPayment.GetById(id);

            if (String.IsNullOrWhiteSpace(payment.Status) || payment.Status == "ERROR")
            {
                string[] paramters = payment.ExternalRequest.Split(new string[] { "|||" }, StringSplitOptions.None);

                return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml", new CreditCardInformationModel()
                {
                    ExternalPostData = paramters[1],
                    External = paramters[0]
                });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Provider callback. The token is validated against the provider name, the password and
        /// the full request URL. On success the payment is marked SUCCESS with the authorization
        /// code taken from the "confirmation" request parameter. A failed check returns an empty
        /// result and leaves the payment unchanged.
        /// </summary>
        public ActionResult ExternalCreditCardPost(long id, string token)
        {
            if (!ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider, Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token))
            {
                return null;
            }

            ReceiptPayment payment = ReceiptPayment.GetById(id);
            payment.Status = "SUCCESS";
            payment.AuthorizationCode = Request.Params["confirmation"];
            // The reference number is the code with a fixed prefix; for example a confirmation of
            // "A1" gives "  AuthCode=A1".
            payment.ReferenceNumber = "  AuthCode=" + payment.AuthorizationCode;

            ReceiptPayment.Change(payment);

            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentPost.cshtml");
        }

        /// <summary>
        /// ValidateInput(false) together with Request.Unvalidated lets the XML postback bypass
        /// ASP.NET request validation, which would otherwise reject the angle brackets. The payment
        /// id comes from the XML's product PaymentId. The token is compared with
        /// ExternalCreditCardPostBack.GetToken of that raw string. The fee is recorded only when it
        /// is positive.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult ExternalPostPointAndPay()
        {

            // Declared outside the try so the catch block can log whatever was read before a
            // failure.
            long id = 0;
            string token = "";
            string confirmation = "";
            string postbackxmldata = "";
            decimal fees = 0;
            try
            {
                postbackxmldata = Request.Unvalidated.Form["postbackXML"];

                ExternalCreditCardPostBack model = ExternalCreditCardPostBack.LoadXML(postbackxmldata);

                id = 0;
                // A PaymentId that is not numeric leaves id at 0.
                Int64.TryParse(model.Product.PaymentId, out id);
                token = model.Product.Token;
                confirmation = model.OrderId;
                fees = model.Fees;


                if (token != ExternalCreditCardPostBack.GetToken(model.Product.PaymentId))
                {
                    return null;
                }

                ReceiptPayment payment = ReceiptPayment.GetById(id);
                payment.Status = "SUCCESS";
                payment.AuthorizationCode = confirmation;
                payment.ReferenceNumber = "  AuthCode=" + payment.AuthorizationCode;
                if (fees > 0) payment.OutsideCreditCardFee = fees;
                ReceiptPayment.Change(payment);
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo("ExternalPostPointAndPay: Exception = " + ex.ToString());
                TraceLogging.LogInfo("ExternalPostPointAndPay: PostBackXML=" + postbackxmldata);
                TraceLogging.LogInfo("ExternalPostPointAndPay: id=" + id.ToString());
                TraceLogging.LogInfo("ExternalPostPointAndPay: token=" + token);
                TraceLogging.LogInfo("ExternalPostPointAndPay: confirmation=" + confirmation);
            }
            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentPost.cshtml");
        }

        /// <summary>
        /// Same page as a successful postback; no payment record is touched.
        /// </summary>
        public ActionResult ExternalPostPointAndPayCancel()
        {
            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentPost.cshtml");
        }


        /// <summary>
        /// Same flow as ExternalCreditCardPost, but the reference number and fee are read through
        /// the "PAYNOWLINK" provider helpers. The fee is always written, even when it is zero.
        /// </summary>
        public ActionResult ExternalCreditCardPostPayNow(long id, string token)
        {
            if (!ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider, Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token))
            {
                return null;
            }
            string provider = "PAYNOWLINK";

            string confirmation = ExternalCreditCard.GetReferenceNumberFromRequest(provider, Request);
            decimal fees = ExternalCreditCard.GetFeeFromRequest(provider, Request);

            ReceiptPayment payment = ReceiptPayment.GetById(id);
            payment.Status = "SUCCESS";
            payment.AuthorizationCode = confirmation;
            payment.OutsideCreditCardFee = fees;
            payment.ReferenceNumber = "  AuthCode=" + payment.AuthorizationCode;

            ReceiptPayment.Change(payment);

            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentPost.cshtml");
        }

        /// <summary>
        /// Same page as a successful postback; no payment record is touched.
        /// </summary>
        public ActionResult ExternalCreditCardPostPayNowCancel()
        {
            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentPost.cshtml");
        }


        /// <summary>
        /// Stores copy counts for one document in the user's pending orders, which is found by
        /// SearchDocumentId as the first match across all loaded orders. NumberofCopies is the
        /// total of both kinds. When there are no certified copies, CertifyCopies is cleared but
        /// CertifiedCopies keeps its previous value.
        /// </summary>
        [HttpPost]
        public void SaveCopies(long documentid, int certified, int uncertified)
        {

            OrderReportModel orderReportModel = new OrderReportModel(Main.Instance().ActiveWebUser, Main.Instance().GetSettingValue.GetUsingDeliveryQueues());
            List<Order> orders = orderReportModel.LoadOrders(false);
            Document document = orders.SelectMany(x => x.Documents).Where(x => x.SearchDocumentId == documentid).FirstOrDefault();
            CopyInfo copyInfo = document.GetCopyInfo() ?? new CopyInfo();
            certified = certified <= 0 ? 0 : certified;
            uncertified = uncertified <= 0 ? 0 : uncertified;
            // Negative counts are clamped to zero, and a request for zero copies becomes one
            // uncertified copy. For example, certified 2 and uncertified -1 give CertifyCopies
            // true, CertifiedCopies 2 and NumberofCopies 2; 0 and 0 give NumberofCopies 1.
            if (certified + uncertified == 0) uncertified = 1;
            if (certified > 0)
            {
                copyInfo.CertifyCopies = true;
                copyInfo.CertifiedCopies = certified;
            }
            else copyInfo.CertifyCopies = false;
            copyInfo.NumberofCopies = certified + uncertified;
            document.SetCopyInfo(copyInfo);
            Document.Change(document);
        }


        /// <summary>
        /// Handles every cart button. It removes the documents marked on the form. Unless the
        /// button was UpdateCart, it records the certification and delivery choices, adds fees, and
        /// routes by button. Any error collected along the way overrides the chosen route and sends
        /// the model back to Index through TempData.
        /// </summary>
        [HttpPost]
        public ActionResult Checkout(FormCollection form)
        {

            // Unlike Index, an invalid user or a missing anonymous-cart setting goes straight to
            // logon.
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null) return GoLogon();

            CartCheckOutModel cartCheckoutModel = new CartCheckOutModel(webUser, Main.Instance().GetSettingValue.GetUsingDeliveryQueues());
            // Drops the entry stored under this user's id in CartModelPriorPurchasesDictonary
            // before the cart is changed.
            CartModelPriorPurchasesDictonary.Remove(System.Convert.ToInt32(webUser.Id));
            // The returned order holds the documents left after removal; it can be null, and the
            // UpdateCart branch treats null as an empty cart.
            Order order = CartCheckOutModel.RemoveUnwantedDocumentsFromCart(Main.Instance().ActiveWebUserId, GetDocumentsToRemoveFromBasket(form));
            // The button is identified from the key name; for example a key "buttonPayEscrow"
            // gives "PayEscrow". First() throws InvalidOperationException when no key starts with
            // "button".
            string buttonPressed = (from p in Request.Params.AllKeys where p.StartsWith("button") select p.Substring("button".Length)).First();

            bool updateCartButtonWasPressed = false;
            string action = "noAction";
            string controller = "noController";
            object routeValues = new { DocumentIdsInShoppingCart = string.Empty };


            // UpdateCart only removes documents. An emptied cart becomes an error, so the user
            // returns to Index with the message.
            if (string.Equals(buttonPressed, "UpdateCart", StringComparison.CurrentCultureIgnoreCase))
            {
                updateCartButtonWasPressed = true;
                if (order == null || order.Documents.Count < 1)
                {//Entire shopping cart had the documents removed
                    action = "Index";
                    controller = "Cart";
                    routeValues = new { DocumentIdsInShoppingCart = ViewBag.DocumentIdsInShoppingCart };
                    cartCheckoutModel.basicReport.nvRangeErrors.Add(string.Empty, "Order contains no documents");
                }
            }

            // A non-blank pay-at-counter name from the request replaces the order name.
            if (!string.IsNullOrWhiteSpace(Request.Params["payatcountername"]) && order != null) order.OrderName = Request.Params["payatcountername"];

            string PurchaseMustBeCertified = string.Empty;
            string SendDocumentMethodEmailOrUSPS = string.Empty;
            // The choices are read only for payment buttons, because UpdateCart does not charge.
            if (!updateCartButtonWasPressed)
            {
                // In copies-per-document mode the flags come from each document's CopyInfo. Any
                // certifying document makes the purchase certified. A document with no CopyInfo
                // counts as holding uncertified copies (?? true) but not certified ones (??
                // false). Otherwise the certification radio choice on the form decides.
                if (Main.Instance().GetSettingValue.WebCartCopiesPerDocument)
                {
                    Session[cPurchaseMustBeCertified] = order.Documents.Any(x => x.GetCopyInfo()?.CertifyCopies ?? false);
                    Session[cPurchaseContainsUnCertifiedDocs] = order.Documents.Any(x => x.GetCopyInfo()?.HasUnCertifiedCopies ?? true);
                }
                else
                    PurchaseMustBeCertified = GetPurchaseMustBeCertified(form, cartCheckoutModel.basicReport.nvRangeErrors);

                // Read after certification, because GetSendDocumentMethodEmailOrUSPS consults the
                // certified flag in session.
                SendDocumentMethodEmailOrUSPS = GetSendDocumentMethodEmailOrUSPS(form, cartCheckoutModel.basicReport.nvRangeErrors);
                // Server-side guard: pay-at-counter is refused unless anonymous carts are enabled,
                // and the error stops the payment branches below.
                if (string.Equals(buttonPressed, "PayAtCounter", StringComparison.CurrentCultureIgnoreCase) && HttpContext.Application["AllowAnonymousShoppingCart"].ToString().ToLower() != "true")
                {
                    cartCheckoutModel.basicReport.nvRangeErrors.Add(string.Empty, "Pay At Counter should only be visible when AllowAnonymousShoppingCart is true.");
                }
            }

            // Fees are added only when no error was found so far, so a rejected checkout leaves
            // the order as Index stripped it.
            if (!updateCartButtonWasPressed && cartCheckoutModel.basicReport.nvRangeErrors.Count == 0)
            {
                // AddPostageFeesToOrder removes the delivery fees before adding them, so repeated
                // checkouts do not stack them.
                AddPostageFeesToOrder(order);


                // When the external provider is enabled, a successful response is either an
                // auto-posting page or a plain redirect, and a failure adds its message. A null
                // response means no external provider, and the user goes to the on-site
                // CreditCardInformation page.
                if (string.Equals(buttonPressed, "PayCreditCart", StringComparison.CurrentCultureIgnoreCase))
                {
                    ExternalCreditCardResponse res = HandleExternalCreditCardPayment(Session, Request, Url, order, "CreditCardInformation", CheckForValidActiveAgent(), "CREDIT");
                    if (res != null)
                    {
                        if (!res.Success) cartCheckoutModel?.basicReport.nvRangeErrors.Add(string.Empty, res.Message);
                        else
                        {
                            if (res.Post)
                                return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml", new CreditCardInformationModel()
                                {
                                    ExternalPostData = res.PostData,
                                    External = res.Url
                                });
                            else return Redirect(res.Url);
                        }
                    }
                    action = "CreditCardInformation";
                    controller = "CreditCardInformation";
                    routeValues = null;
                }


                // Saves the order with status PAYATCOUNTER and sends the user to the counter
                // receipt page for that order id.
                if (string.Equals(buttonPressed, "PayAtCounter", StringComparison.CurrentCultureIgnoreCase))
                {
                    action = "ReceiptIndexPayAtCounter";
                    controller = "Cart";
                    routeValues = new { orderId = order.Id.ToString() };
                    order.Status = "PAYATCOUNTER";
                    Main.Instance().OrderService.SaveOrder(order);
                }

                // With delivery queues and USPS delivery, the escrow payment moves to its own
                // page. Otherwise escrow is charged now, and after a successful charge the
                // projected web total is compared with the receipt total, which may add errors.
                if (string.Equals(buttonPressed, "PayEscrow", StringComparison.CurrentCultureIgnoreCase))
                {

                    if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues() && SendDocumentMethodEmailOrUSPS == CartCheckOutModel.eSendDocumentMethod.USPS.ToString())
                    {
                        action = "EscrowEmailUSPSIndex";
                        controller = "EscrowEmailUSPS";
                        routeValues = new { orderId = order.Id.ToString() };
                    }
                    else
                    {
                        if (CartCheckOutModel.PayUsingEscrow(order))
                            CreditCardInformationModel.CompareWebProjectedTotalToReceiptTotal(order.Id, cartCheckoutModel.TotalTheCustomerShouldHaveBeenCharged, cartCheckoutModel.basicReport.nvRangeErrors);
                        // With no errors, the receipt page gets the order id through TempData. The
                        // order is queued for delivery according to the postage and certified
                        // flags held in session.
                        if (cartCheckoutModel.basicReport.nvRangeErrors.Count == 0)
                        {
                            action = "ReceiptIndex";
                            controller = "Receipt";
                            TempData["ReceiptIndex_OrderId"] = order.Id;
                            PutOrderInDeliveryQueueIfNeeded(OrderRequiresPostageFee(Session[cSendDocumentMethodEmailOrUSPS]), OrderRequiresCertifiedFee(Session[cPurchaseMustBeCertified]), order);
                        }
                        else
                        {
                            cartCheckoutModel.basicReport.nvRangeErrors.Add(string.Empty, "Error: Pay Using Escrow Failed.");
                        }
                    }
                }
            }

            // Also seeds any session flag that is still missing.
            LoadViewBag(ViewBag.DocumentIdsInShoppingCart);

            // An error from any step overrides the route chosen above. The model goes through
            // TempData to Index, which reads it back.
            if (cartCheckoutModel.basicReport.nvRangeErrors.Count > 0)
            {
                //Cart had an error turn to the cart screen
                action = "Index";
                controller = "Cart";
                TempData["CartCheckOutModel"] = cartCheckoutModel;
            }

            return RedirectToAction(action, controller, routeValues);
        }

        /// <summary>
        /// Static, and takes Session, Request and Url as parameters, so it can run without a
        /// controller instance. The controller argument names the controller whose
        /// ExternalCreditCard and CancelCreditCard actions the provider returns to. It returns null
        /// when the external provider setting is off.
        /// </summary>
        public static ExternalCreditCardResponse HandleExternalCreditCardPayment(HttpSessionStateBase Session, HttpRequestBase Request, UrlHelper Url, Order order, string controller, bool CheckForValidActiveAgent, string paymentprogramcontrol = "CREDIT")
        {
            if (!Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider)
            {
                return null;
            }

            string provider = Main.Instance().GetSettingValue.WebExternalCreditCardProvider;
            // With no order given, one is taken from the SubmitOrder model in session. An existing
            // order id is loaded; otherwise a receipt is added with pre-payment suspense, and its
            // order is used.
            if (order == null)
            {
                IERecordOrder eRecordOrder = SubmitOrderController.GetERecordOrderFromModel((SubmitOrderModel)Session["SubmitOrder_Model"], CheckForValidActiveAgent);
                if (eRecordOrder != null && eRecordOrder.OrderId > 0)
                {
                    order = Main.Instance().OrderService.GetOrder(eRecordOrder.OrderId, false);
                }
                else
                {
                    eRecordOrder.AddPrePaymentSuspense = true;
                    ReceiptPostParams receiptPostParams = Main.Instance().ERecordService.AddAndSaveOrderReceipt(eRecordOrder, true);
                    order = receiptPostParams.Order;
                }
            }

            string orderIdParameter = "";
            if (order != null)
            {
                // The order id is added to the return URL only when an order is known.
                orderIdParameter = "&ptgorderid=" + order.Id.ToString().NullSafeTrim();
            }
            if (paymentprogramcontrol.IsEmpty()) paymentprogramcontrol = "CREDIT";

            // The return URL carries both the guid and GetToken(guid), so the pair can be checked
            // by recomputing the token from the guid.
            string guid = Guid.NewGuid().ToString();
            string siteUrl = string.Format("{0}://{1}{2}", _FenrizaBaseController.URLScheme(Request.Url), Request.Url.Authority, Url.Content("~"));
            // The delivery method and certified flags are taken from session, so they must be set
            // by Checkout's choice readers before this runs.
            string returnUrl = siteUrl + controller + "/ExternalCreditCard?reference=" + GetToken(guid)
                                + "&guid=" + guid
                                + "&method=" + Convert.ToString(Session[cSendDocumentMethodEmailOrUSPS])
                                + "&certified=" + Convert.ToString(Session[cPurchaseMustBeCertified])
                                + "&username=" + System.Web.HttpContext.Current.Session["userName"]?.ToString()
                                + orderIdParameter
                                + "&payprogcontrol=" + paymentprogramcontrol
                                + "&ptgprovider=" + provider;
            string cancelUrl = siteUrl + controller + "/CancelCreditCard";

            ExternalCreditCardSetting setting = new ExternalCreditCardSetting()
            {
                ExternalUrl = Main.Instance().GetSettingValue.WebExternalCreditCardUrl,
                Password = Main.Instance().GetSettingValue.WebExternalCreditCardPassword,
                Username = Main.Instance().GetSettingValue.WebExternalCreditCardUserName,
                Provider = Main.Instance().GetSettingValue.WebExternalCreditCardProvider,
                ServiceUrl = Main.Instance().GetSettingValue.WebExternalCreditCardEndpoint,
                Token = Main.Instance().GetSettingValue.WebExternalCreditCardToken
            };

            // The previous token is cleared from session before a new one is requested. If the
            // provider returns a blank token, the previous one is reused. A token is stored back
            // only when it is non-blank; for example, an empty reply on a second attempt keeps the
            // first token.
            string previousPurchaseToken = Convert.ToString(Session["PurchaseToken"]);
            Session["PurchaseToken"] = null;
            string purchaseToken = ExternalCreditCard.GetPurchaseToken(setting, order, Main.Instance().ActiveWebUser, returnUrl, cancelUrl, null);
            if (string.IsNullOrWhiteSpace(purchaseToken) && !string.IsNullOrWhiteSpace(previousPurchaseToken)) purchaseToken = previousPurchaseToken;
            if (!string.IsNullOrWhiteSpace(purchaseToken)) Session["PurchaseToken"] = purchaseToken;

            return ExternalCreditCard.GetExternalCreditCardUrl(setting, order, Main.Instance().ActiveWebUser, returnUrl, cancelUrl, purchaseToken);
        }


        //Hash value from Web to link back from ExternalPaymentLink and check qs token
        public static String GetToken(string i)
        {
            Regex rgx = new Regex("[^a-zA-Z0-9]");
            return rgx.Replace(GetSHA256Hash(_salt + i + _salt), "");
        }

        /// <summary>
        /// SHA-256 over the UTF-8 bytes gives 32 bytes, which is 44 Base64 characters ending in one
        /// '='; TrimEnd removes that character and leaves 43.
        /// </summary>
        private static string GetSHA256Hash(String input)
        {
            //get the hash value as a byte array first
            byte[] hashValue =
              new System.Security.Cryptography.SHA256CryptoServiceProvider().
              ComputeHash(new System.Text.UTF8Encoding().GetBytes(input));

            //now convert it to base64 to get back a string
            return Convert.ToBase64String(hashValue).TrimEnd("=".ToCharArray());

        }

        /// <summary>
        /// Defaults the session value to the not-relevant enum value. For non-anonymous carts with
        /// delivery queues, a SendDocumentMethod field that is present must equal Email or USPS,
        /// which are stored as strings; any other value adds an error. A missing field adds no
        /// error. The trimmed form value is returned even when it is not valid. Checkout's guard
        /// ensures the application value read here is not null.
        /// </summary>
        private string GetSendDocumentMethodEmailOrUSPS(FormCollection form, NameValueCollection errors)
        {
            bool noErrorsHaveOccurred = true;
            string retValue = string.Empty;
            Session[cSendDocumentMethodEmailOrUSPS] = CartCheckOutModel.eSendDocumentMethod.CountyDoesNotUseThisFeatureOrNotRelevantToPurchaseType;
            if (HttpContext.Application["AllowAnonymousShoppingCart"].ToString().ToLower() == "false")
            {
                if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
                {


                    if (form["SendDocumentMethod"] != null)
                    {
                        noErrorsHaveOccurred = false;
                        retValue = form["SendDocumentMethod"].ToString().NullSafeTrim();

                        if (retValue == CartCheckOutModel.eSendDocumentMethod.Email.ToString())
                        {
                            noErrorsHaveOccurred = true;
                            Session[cSendDocumentMethodEmailOrUSPS] = CartCheckOutModel.eSendDocumentMethod.Email.ToString();
                        }
                        else if (retValue == CartCheckOutModel.eSendDocumentMethod.USPS.ToString())
                        {
                            noErrorsHaveOccurred = true;
                            Session[cSendDocumentMethodEmailOrUSPS] = CartCheckOutModel.eSendDocumentMethod.USPS.ToString();
                        }
                    }

                    // An uncertified purchase, when uncertified documents skip delivery queues,
                    // cancels any error and resets the method to not-relevant. The flag's string
                    // form is "False" for the bool, so lowering it matches "false".
                    if (Session[cPurchaseMustBeCertified].ToString().ToLower() == "false" && !Main.Instance().GetSettingValue.GetUncertifiedDocumentsUseDeliveryQueues)
                    {
                        noErrorsHaveOccurred = true;
                        Session[cSendDocumentMethodEmailOrUSPS] = CartCheckOutModel.eSendDocumentMethod.CountyDoesNotUseThisFeatureOrNotRelevantToPurchaseType;
                    }
                }
            }
            if (!noErrorsHaveOccurred)
            {
                errors.Add(string.Empty, "Send Document Method is Required.");
            }
            return retValue;

        }

        /// <summary>
        /// Resets both certification flags to false. With delivery queues, an
        /// UncertifiedOrCertified field that is present must be Certified or Uncertified, or an
        /// error is added; a missing field adds no error. In this path the uncertified-docs flag
        /// stays false. The trimmed form value is returned.
        /// </summary>
        private string GetPurchaseMustBeCertified(FormCollection form, NameValueCollection errors)
        {
            bool noErrorsHaveOccurred = true;
            string retValue = string.Empty;
            Session[cPurchaseMustBeCertified] = false;
            Session[cPurchaseContainsUnCertifiedDocs] = false;
            if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
            {

                if (form["UncertifiedOrCertified"] != null)
                {
                    noErrorsHaveOccurred = false;
                    retValue = form["UncertifiedOrCertified"].ToString().NullSafeTrim();


                    if (retValue == CartCheckOutModel.eUncertifiedOrCertified.Certified.ToString())
                    {
                        noErrorsHaveOccurred = true;
                        Session[cPurchaseMustBeCertified] = true;
                    }
                    else if (retValue == CartCheckOutModel.eUncertifiedOrCertified.Uncertified.ToString())
                    {
                        noErrorsHaveOccurred = true;
                        Session[cPurchaseMustBeCertified] = false;
                    }
                }
            }

            if (!noErrorsHaveOccurred)
            {
                errors.Add(string.Empty, "Uncertified / Certified is Required.");
            }
            return retValue;
        }

        /// <summary>
        /// Works only with delivery queues. It strips certify, postage and web postage fees from
        /// each document, and saves the order only when at least one removal reported a change.
        /// </summary>
        private void RemovePostageFeesFromOrder(Order order)
        {
            if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
            {
                Main.InitFeeCalculationClass();
                bool DoSave = false;
                foreach (Document document in order.Documents)
                {
                    if (CartCheckOutModel.RemoveDocumentFee(document, "Certify") || CartCheckOutModel.RemoveDocumentFee(document, "POSTAGE FEE") || CartCheckOutModel.RemoveDocumentFee(document, "POSTAGE FEE PLAT")) DoSave = true;
                    if (CartCheckOutModel.RemoveDocumentFee(document, "webpostagefee")) DoSave = true;
                }
                if (DoSave) Main.Instance().OrderService.SaveOrder(order);
            }
        }

        /// <summary>
        /// Works only with delivery queues. It strips the old delivery fees, fetches the search
        /// documents once for their types and fees, then adds certify, copy and postage fees to
        /// each document from the session choices. If a "webpostagefee" fee is configured (Id above
        /// 0), the per-document postage fee is skipped and UpdateWebPostageFee adjusts the whole
        /// order once. The order is saved at the end whether or not anything changed.
        /// </summary>
        private void AddPostageFeesToOrder(Order order)
        {
            if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
            {
                RemovePostageFeesFromOrder(order);
                Dictionary<long, long> dicSearchDocuments = new Dictionary<long, long>();
                // Maps each document id to its search document id, skipping documents without a
                // positive search id; ContainsKey keeps the first entry for each document id.
                foreach (var d in order.Documents)
                    if (d.SearchDocumentId.GetValueOrDefault() > 0 && !dicSearchDocuments.ContainsKey(d.Id))
                        dicSearchDocuments.Add(d.Id, d.SearchDocumentId.GetValueOrDefault());
                var searchDocuments = Main.Instance().SearchService.GetSearchDocumentsForOrderHistory(dicSearchDocuments.Values.ToList());

                var certifyOrderRequired = OrderRequiresCertifiedFee(Session[cPurchaseMustBeCertified]);
                var postageFeeRequired = OrderRequiresPostageFee(Session[cSendDocumentMethodEmailOrUSPS]);
                var postageFeeConfig = FeeCalculation.GetFeeByProgramControl("webpostagefee");
                var webPostageFeePresent = postageFeeConfig?.Id > 0;

                foreach (var document in order.Documents)
                {
                    if (Main.Instance().GetSettingValue.WebCartCopiesPerDocument)
                    {
                        CopyInfo copyInfo = document.GetCopyInfo();
                        if (copyInfo != null)
                        {
                            // The certify fee is charged once per certified copy, for example 3
                            // certified copies give a Certify fee with quantity 3.
                            if (copyInfo.CertifyCopies && copyInfo.CertifiedCopies > 0) CartCheckOutModel.AddDocumentFee(document, "Certify", copyInfo.CertifiedCopies);
                            // Set from the document's page count before TotalCopiesPageCount is
                            // read.
                            copyInfo.NumberofDocumentPages = document.PageCount.GetValueOrDefault();
                            int totalPages = copyInfo.TotalCopiesPageCount;

                            // The HashSet merges settings that name the same fee, so a copy fee
                            // found on the document is replaced only once.
                            HashSet<string> copyFees = new HashSet<string> {Main.Instance().GetSettingValue.WebUser_CopyFee2,
                                                                            Main.Instance().GetSettingValue.WebUserInternalCopyFee2,
                                                                            Main.Instance().GetSettingValue.WebSubscriber_CopyFee2,
                                                                            Main.Instance().GetSettingValue.WebsubscriberInternalCopyFee2,
                                                                            Main.Instance().GetSettingValue.GetWebUserPlattCopyFee(),
                                                                            Main.Instance().GetSettingValue.GetWebSubscriberCopyFee(),
                                                                            Main.Instance().GetSettingValue.GetWebSubscriberInternalCopyFee(),
                                                                            Main.Instance().GetSettingValue.GetWebSubscriberInternalPlattCopyFee(),
                                                                            Main.Instance().GetSettingValue.GetWebUserCopyFee(),
                                                                            Main.Instance().GetSettingValue.GetWebUserInternalCopyFee(),
                                                                            Main.Instance().GetSettingValue.GetWebUserInternalPlattCopyFee()};
                            Document searchDocument = null;
                            if (searchDocuments != null) searchDocument = searchDocuments.FirstOrDefault(x => x.Id == document.SearchDocumentId);
                            StringCollection feesWithThisDocument = Main.Instance().GetFeesForThisDocument(document.SearchDocumentId.GetValueOrDefault(), searchDocument);
                            foreach (var fee in feesWithThisDocument)
                            {
                                if (copyFees.Contains(fee))
                                {
                                    // Each copy fee that applies to this document is replaced by
                                    // one whose quantity is the total pages across all copies.
                                    CartCheckOutModel.RemoveDocumentFee(document, fee);
                                    CartCheckOutModel.AddDocumentFee(document, fee, totalPages);
                                }
                            }
                        }
                    }
                    else
                    if (certifyOrderRequired) CartCheckOutModel.AddDocumentFee(document, "Certify", 1);

                    if (postageFeeRequired && !webPostageFeePresent)
                    {
                        string programControl = "POSTAGE FEE";
                        // The plat postage fee is used when that fee exists and the lowered,
                        // trimmed document type starts with "plat" or contains " plat ". For
                        // example "Plat Map" matches, while "Subdivision plat" does not, because
                        // nothing follows the last word.
                        if (CartCheckOutModel.GetFee("POSTAGE FEE PLAT") != null)
                        {
                            string type = "";
                            Document searchDocument = searchDocuments.FirstOrDefault(x => x.Id == document.SearchDocumentId);
                            if (searchDocument != null) type = searchDocument.DocumentType.Description.NullSafeTrimToLower();
                            if (type.StartsWith("plat") || type.Contains(" plat ")) programControl = "POSTAGE FEE PLAT";
                        }
                        // Postage is charged by the document's page count.
                        CartCheckOutModel.AddDocumentFee(document, programControl, Convert.ToInt32(document.PageCount));
                    }
                }
                // The single & evaluates both booleans; the result equals &&.
                if (webPostageFeePresent & postageFeeRequired) order = Main.Instance().OrderService.UpdateWebPostageFee(order);
                Main.Instance().OrderService.SaveOrder(order);
            }
        }


        /// <summary>
        /// Removes one document from the cart for a valid user. Exceptions are logged and
        /// swallowed, and the method always returns true, so the caller cannot tell whether the
        /// removal worked.
        /// </summary>
        [HttpPost]
        public bool UpdateCartJSON(string SearchDocumentId)
        {
            if (CheckForValidActiveWebUser())
            {
                try
                {
                    StringCollection SearchDocumentIds = new StringCollection();
                    SearchDocumentIds.Add(SearchDocumentId);
                    CartCheckOutModel.RemoveUnwantedDocumentsFromCart(Convert.ToInt32(webUser.Id), SearchDocumentIds);
                }
                catch (Exception ex)
                {
                    TraceLogging.LogInfo("UpdateCartJSONr " + webUser.Id.ToString() + " " + ex.ToString());
                }
            }

            return true;
        }

        /// <summary>
        /// This routine scans thru the posted form inputs for fields with documentremove or documentkeep in them.  The good info is on the 
        /// tail end of the field in the dynamically created name and that is what gets returned.  
        /// /// </summary>
        /// <param name="form"></param>
        /// <returns>a StringCollection of the documents that need to be removed from the basket</returns>
        private StringCollection GetDocumentsToRemoveFromBasket(FormCollection form)
        {
            StringCollection sc = new StringCollection();
            foreach (var key in form.AllKeys)
            {
                // Keys are lowercased, so "DocumentRemove123" yields "123". A keep key only blanks
                // a matching remove entry found earlier in form order, and the blanked entry stays
                // in the collection as an empty string.
                string k = key.ToLower();
                if (k.StartsWith("documentremove") || k.StartsWith("documentkeep"))
                {
                    string idToRemove = k.Replace("documentremove", string.Empty).Replace("documentkeep", string.Empty);
                    if (k.StartsWith("documentremove"))
                    {
                        sc.Add(idToRemove);
                    }
                    else //This is a keep value so go thru the collection and blank out any matches
                    {
                        for (int i = 0; i < sc.Count - 1; i++)
                        {
                            if (sc[i] == idToRemove)
                            {
                                sc[i] = string.Empty;
                                break;
                            }
                        }

                    }
                }
            }
            return sc;
        }

        /// <summary>
        /// Reads a flag from the active connection; a value that does not parse leaves it false.
        /// </summary>
        public bool UseGeorgiaTables()
        {
            bool useGeorgiaTabels = false;
            bool.TryParse(Main.Instance().ServiceAgentActiveConnection.WebUsesGeorgiaTabels, out useGeorgiaTabels);
            return useGeorgiaTabels;
        }

        /// <summary>
        /// Checks a page selection for one document and returns JSON of the form {valid: bool}.
        /// "ALL", in any case, is valid without a lookup. The id is cleaned of brackets and quotes,
        /// so "['1234']" becomes 1234. Ids of 2 or below stay invalid. Otherwise the page range is
        /// tested against the document's page count through CopyInfo.PageRangeInValid.
        /// </summary>
        [HttpGet]
        public JsonResult CheckForValidPageSelection(string documentId, string pageSelection)
        {
            bool valid = false;
            if (!string.IsNullOrWhiteSpace(pageSelection))
            {
                if (string.Equals(pageSelection, "ALL", StringComparison.CurrentCultureIgnoreCase))
                {
                    valid = true;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(documentId))
                    {
                        documentId = documentId.Replace("[", string.Empty).Replace("]", string.Empty).Replace("'", string.Empty).Trim();
                        long id;
                        long.TryParse(documentId, out id);
                        if (id > 2)
                        {
                            Document doc = null;
                            if (UseGeorgiaTables())
                            {
                                // With Georgia tables, the id refers to a DocumentGA row, and the
                                // actual document is the one its GADocumentId points to.
                                DocumentGA documentGA = Main.Instance().OrderService.GetDocumentGAById(id);
                                if (documentGA != null && documentGA.GADocumentId.GetValueOrDefault() > 0)
                                {
                                    doc = Main.Instance().OrderService.GetDocumentById(documentGA.GADocumentId.GetValueOrDefault());
                                }
                            }
                            else
                            {
                                doc = Main.Instance().OrderService.GetDocumentById(id);
                            }
                            if (doc != null)
                            {
                                CopyInfo copyInfo = new CopyInfo { NumberofDocumentPages = doc.PageCount.GetValueOrDefault(), PageRange = pageSelection };
                                valid = !copyInfo.PageRangeInValid();
                            }
                        }
                    }
                }
            }
            return Json(new { valid }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds, removes or reports a document in the cart and returns the button states as JSON.
        /// The id is cleaned like in CheckForValidPageSelection but parsed as int, so a blank or
        /// unparsable id becomes 0.
        /// </summary>
        public JsonResult SetGetItemInCartAndReturnStatusList(string documentId, string pageSelection)
        {
            if (string.IsNullOrWhiteSpace(documentId)) { documentId = "0"; }
            documentId = documentId.Replace("[", string.Empty).Replace("]", string.Empty).Replace("'", string.Empty).Trim();
            List<cartButtonState> cartButtonStateList = new List<cartButtonState>();
            int userId = Main.Instance().ActiveWebUserId;

            int docId = 0;
            int.TryParse(documentId, out docId);

            // An anonymous shopper is created only when a real document is involved, nobody is
            // signed in, and anonymous carts are enabled.
            if (docId > 0 && userId == 0 && System.Convert.ToBoolean(HttpContext.Application["AllowAnonymousShoppingCart"]))
            {
                AccountController.AnonymousWebUserAndLogonCreate();
                userId = Main.Instance().ActiveWebUserId;
                AccountController.SetUserSessionInfoAnonymousShopper();
            }

            // For ids above 2, a non-subscriber with a pending view-this-image record gets a JSON
            // redirect to the subscription page instead of a cart change.
            // CheckForValidActiveWebUser is called before webUser is read.
            if (docId > 2 && userId > 0)
            {
                ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
                if (showViewThisImage != null)
                {
                    CheckForValidActiveWebUser();

                    string rl = showViewThisImage.RedirectCartLinkIfNotACurrentSubscriber(webUser);
                    if (rl != string.Empty)
                    {
                        return Json(new { redirect = "/SubscriberMaintenanceOnQuantity/SubscriberOnQuantityIndex?subscribemessage=You must subscribe to purchase documents.", redirectTo = true }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
 
            // A user id with no user name in session gets an empty list. With no user at all, the
            // cart is handled only when ShowTrieDataShoppingCart is set, and userId 0 is passed
            // through.
            if (userId > 0)
            {
                string userName = Session["userName"] == null ? string.Empty : Session["userName"].ToString().ToLower();
                if (userName != string.Empty)
                {
                    CartModel cartModel = new CartModel();
                    cartButtonStateList = cartModel.SetGetItemInCartWebUser(docId, userId, pageSelection, this.GetUserId, this.HttpContext);
                }
                else
                {
                    cartButtonStateList = new List<cartButtonState>();
                }
            }
            else if (Main.Instance().ShowTrieDataShoppingCart)
            {
                CartModel cartModel = new CartModel();
                cartButtonStateList = cartModel.SetGetItemInCartWebUser(docId, userId, pageSelection, this.GetUserId, this.HttpContext);
            }
            return Json(cartButtonStateList, JsonRequestBehavior.AllowGet);
        }
    }
}
