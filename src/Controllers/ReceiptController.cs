/*
 * Builds the receipt page for a completed order and emails a plain-text receipt. ReceiptIndex
 * picks the order id, looks up the order and its receipt, totals the payments, chooses who to
 * notify, and then builds both an HTML message and an email body. On success it stores a redirect
 * address and order id in TempData, so the next ReceiptIndex request redirects instead of building
 * the page again. For anonymous shoppers, AnonymousShoppingCartCreditCardPayment then replaces the
 * view and message and deletes the anonymous user. A label-printer helper and two small actions
 * finish the controller.
 */
namespace LandmarkWeb.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web.Mvc;
    using System.Web.UI.WebControls;
    using Landmark.Domain.MainModule.Entities;
    using Landmark.ServiceAgents;
    using LandmarkWeb.Content.Misc;
    using LandmarkWeb.Models;
    using LandmarkWeb.Models.ECommerce;
    using Microsoft.Reporting.WebForms;
    using Order = Landmark.Domain.MainModule.Entities.Order;
    using WebUser = Landmark.Domain.MainModule.Entities.WebUser;

    /// <summary>
    /// Includes controller actions for the receipt view.
    /// </summary>
    public class ReceiptController : _FenrizaBaseController
    {
        /// <summary>
        /// Shows the receipt for a completed order and emails the receipt details.
        /// </summary>
        /// <param name="orderId">Order id for request.</param>
        /// <param name="purchaseandcreditcardfee">Text on order page prior document copy payment.</param>
        /// <returns>Current view index.</returns>
        [HttpGet]
        ////Page cannot be cached because after a Bt or Mb payment is done from the Receipt page, and user returns to the Receipt page, page data is tampered about.
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult ReceiptIndex(string orderId, string purchaseandcreditcardfee)
        {
            // Later lines call ToString on this application value, so stopping here when it is
            // missing keeps those calls from failing on null.
            if ((this.HttpContext.Application["AllowAnonymousShoppingCart"] == null))
            {
                return this.GoLogon();
            }

            ////Could be null (expired).  However, the landing page created when the user back-paths from the payment page must be web user prompted so passWord is preserved.
            this.CheckForValidActiveWebUser();

            // A TempData order id overrides the query-string argument, so an action that redirects
            // here decides which order is shown.
            if (this.TempData["ReceiptIndex_OrderId"] != null)
            {
                orderId = this.TempData["ReceiptIndex_OrderId"].ToString();
            }

            /////Ensures that user can only print again and ONLY if the anonymous shopping cart is in play after a purchase.
            this.Session["AllowAnonymousShoppingCartPrintAfterPurchase"] = false;

            int OrderID;
            string errorMessage;
            Order order;
            Receipt receipt;
            decimal PaymentAmount;
            decimal OutsideCreditCardFee;
            WebUser userToNotify;

            ////Check the Redirect Flag
            if (this.TempData["redirectToAddress"] != null)
            {
                // Prior purchases are keyed by the web user's id converted to int; nothing is
                // removed when no user is signed in.
                if (this.webUser != null)
                {
                    CartModelPriorPurchasesDictonary.Remove(Convert.ToInt32(this.webUser.Id));
                }

                //// The receipt page is skipped unless the delivery queues are in use.
                if (!Main.Instance().GetSettingValue.GetUsingDeliveryQueues()
                    || ((Main.Instance().GetSettingValue.WebAllowLogonWithAnonymousCart)
                    && this.HttpContext.Application["AllowAnonymousShoppingCart"].ToString().ToLower() == "true"
                    && !Main.Instance().IsActiveWebUserAnonymous))
                {
                    // The address is read and then cleared before redirecting, so a further visit
                    // no longer takes this branch; a page built earlier stores, for example,
                    // "~/OrderHistory/Index/?limitToSpecificOrder=42".
                    var redirectToAddress = this.TempData["redirectToAddress"].ToString();
                    this.TempData["redirectToAddress"] = null;

                    return this.Redirect(redirectToAddress);
                }

                // Reached only when delivery queues are on, because the condition above already
                // covers them being off, so any request carrying the redirect flag leaves through
                // one of these two branches.
                if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
                {
                    string routeName = "OneTimeViewDownloadIndex";
                    string controllerName = "OneTimeViewDownload";
                    string queueOrderId = this.TempData["orderId"].ToString();

                    // The order id saved by an earlier successful build is passed on under the
                    // OneTimeViewDownload_orderId key.
                    this.TempData["OneTimeViewDownload_orderId"] = (object)queueOrderId;
                    this.TempData["redirectToAddress"] = null;

                    return this.RedirectToAction(routeName, controllerName);
                }
            }

            // Validate orderID.
            OrderID = 0;
            if (orderId != null)
            {
                // TryParse sets OrderID to 0 on failure, so a null or non-numeric id such as "abc"
                // is looked up as order 0.
                int.TryParse(orderId, out OrderID);
            }

            // Whitespace-only text such as "   " becomes empty, so nothing visible is appended at
            // the end of the email body.
            if (string.IsNullOrWhiteSpace(purchaseandcreditcardfee))
            {
                purchaseandcreditcardfee = string.Empty;
            }

            this.Initialize(".blue");

            // This is needed for javascript display of the non codeBehind javascript function GeneratePrintableDocument(receiptNumber, divToShow).
            this.ViewBag.AllowOrderPrint = false;
            this.ViewBag.OrderId = OrderID;

            // An empty errorMessage marks success; each later stage runs only while it is still
            // empty, so the first failure recorded is the one the user sees.
            errorMessage = string.Empty;

            // Do Order Lookup.
            order = Main.Instance().OrderService.GetOrderById_ReceiptIndex(OrderID);

            if (order == null)
            {
                errorMessage = string.Format("Error:  Order {0} was not found.", OrderID);
            }

            // Get Receipt Number.
            receipt = null;
            if (errorMessage == string.Empty)
            {
                // Receipt number is returned even if document detail is waiting to be processed for first time during PostCashierOrder (EX to Cashiering.Cashiering.InsertReceiptEntries).
                receipt = Main.Instance().OrderService.GetReceiptForOrder(OrderID, false);

                if (receipt == null)
                {
                    errorMessage = string.Format("Error:  No receipt was not found for order {0}.", OrderID);
                }
            }

            PaymentAmount = 0.00M;
            OutsideCreditCardFee = 0.00M;
            if (errorMessage == string.Empty)
            {
                // Fetched again with the same arguments; the payments of this copy feed the totals
                // below.
                Receipt receiptForOrder = Main.Instance().OrderService.GetReceiptForOrder(OrderID, false);
                if (receiptForOrder == null || receiptForOrder.ReceiptPayments == null)
                {
                    errorMessage = "Error: Did not find a ReceiptPayment record for order " + order.Id.ToString();
                }
                else
                {
                    foreach (ReceiptPayment receiptPayment in receiptForOrder.ReceiptPayments)
                    {
                        // Without the zero, amount plus a null fee would be null,
                        // Convert.ToDecimal would turn it into 0, and that payment's amount would
                        // drop out of the total.
                        if (!receiptPayment.OutsideCreditCardFee.HasValue)
                            receiptPayment.OutsideCreditCardFee = new Decimal?(0.00M);
                        // Each payment is rounded to cents away from zero before it is summed; for
                        // amount 10.005 and fee 1.25, PaymentAmount gains 10.01 and
                        // OutsideCreditCardFee gains 11.26, the rounded amount plus fee.
                        PaymentAmount += Math.Round(Convert.ToDecimal(receiptPayment.PaymentAmount), 2, MidpointRounding.AwayFromZero);
                        OutsideCreditCardFee += Math.Round(Convert.ToDecimal(receiptPayment.PaymentAmount + receiptPayment.OutsideCreditCardFee), 2, MidpointRounding.AwayFromZero);
                    }
                }
            }

            userToNotify = this.webUser;

            // If using the anonymous shopping cart..
            if (userToNotify != null)
            {
                // A nonzero MasterAccountId means the master account, not the signed-in user,
                // receives the receipt.
                if ((webUser.MasterAccountId != null) && (webUser.MasterAccountId != 0))
                {
                    userToNotify = WebUser.GetById(Convert.ToUInt32(this.webUser.MasterAccountId));
                }

                // For an anonymous shopper on the anonymous cart, AddressLine2 is used as the
                // notification address.
                if (StringExtensions.NullSafeTrimToLower(this.HttpContext.Application["AllowAnonymousShoppingCart"].ToString()) == "true" && Main.Instance().IsActiveWebUserAnonymous)
                {
                    userToNotify.Email = webUser.AddressLine2;
                }

                if (errorMessage == string.Empty)
                {
                    // The address is checked only when a user exists, so a request with no
                    // signed-in user is not stopped for lack of an email.
                    if (string.IsNullOrWhiteSpace(userToNotify.Email))
                    {
                        errorMessage = string.Format("No email address on file to receive receipt {0}.", receipt.ReceiptNumber);
                    }
                }
            }

            if (errorMessage == string.Empty)
            {
                // These entries make the next ReceiptIndex request take the redirect branch,
                // instead of building the page and sending the email again.
                this.TempData["redirectToAddress"] = string.Format("~/OrderHistory/Index/?limitToSpecificOrder={0}", OrderID);
                this.TempData["orderId"] = OrderID; // used to redirect page in one time view download.
                this.ViewBag.orderIdForEmail = OrderID;

                this.ViewBag.OrderMessage = null;
                this.ViewBag.ReceiptMessage = null;

                StringBuilder sbReceiptMessage = new StringBuilder();
                sbReceiptMessage.Append("<div class='alert alert-info' style='width:50%'>");
                sbReceiptMessage.Append("<strong>");
                sbReceiptMessage.Append(string.Format(@"<h4 class='alert-heading'>Order Number {0} is complete.</h4>", OrderID));
                sbReceiptMessage.Append("</strong>");
                sbReceiptMessage.Append("<ol>");
                // The address is shown only when the user wants receipt emails; otherwise only the
                // number and total appear, and only for a receipt number above 0.
                if (userToNotify != null && userToNotify.WantReceiptEmail == true)
                {
                    sbReceiptMessage.Append(string.Format("Receipt Number {0} for {1} was sent to {2}.", receipt.ReceiptNumber, OutsideCreditCardFee.ToString("C"), userToNotify.Email));
                }
                else
                {
                    if (receipt.ReceiptNumber > 0)
                    {
                        sbReceiptMessage.Append(string.Format("Receipt Number {0} for {1}.", receipt.ReceiptNumber, OutsideCreditCardFee.ToString("C")));
                    }
                }
                sbReceiptMessage.Append("</ol>");
                sbReceiptMessage.Append("</div>");

                this.ViewBag.ReceiptMessageText = sbReceiptMessage.ToString();
                // Empty unless the internal label-printer mode applies; see the helper below.
                this.ViewBag.ReceiptMessageTextLabelPrinter = WebForInternalPrintingOfOrdersFormatForLabelPrinter(OrderID.ToString()); ;

                string subject;
                string sentMessage;
                string body;

                subject = string.Format("Purchase order receipt from {0} County.", LandmarkWeb.Main.Instance().GetSettingValue.GetCountyName());


                sentMessage = string.Format("An email for receipt {0} has been mailed.", receipt.ReceiptNumber);


                // The cashier date is formatted as MM/dd/yyyy; when the receipt number is 0,
                // today's date is used instead.
                body = string.Format("Order Id {0} was cashiered on {1}.", OrderID, Convert.ToDateTime(receipt.CashierDate).ToString("MM/dd/yyyy"));

                ////Cashiered date will also be empty when we have a payment error. And there is a yellow error box that renders for the user.
                if (receipt.ReceiptNumber == 0)
                {
                    body = string.Format("Order Id {0} was cashiered on {1}.", OrderID, System.DateTime.Now.ToString("MM/dd/yyyy"));
                }
                ////When anonymous user emails are being used on import, the correct email address should displayed in email and order history.
                if (userToNotify != null && webUser.Email != userToNotify.Email)
                {
                    body += Environment.NewLine;
                    body += string.Format("The actual purchase was made by {0}.", webUser.Email);
                }
                body += Environment.NewLine;
                body += string.Format("The Receipt Number is {0}.", receipt.ReceiptNumber);
                body += Environment.NewLine;
                // The convenience fee is the difference of the two totals; with 10.01 and 11.26
                // the line reads Document Fee = $10.01, Convenience Fee = $1.25, Total = $11.26,
                // in the current culture's currency format.
                body += string.Format("Document Fee = {0}, Convenience Fee = {1}, Total = {2}.", PaymentAmount.ToString("C"), (OutsideCreditCardFee - PaymentAmount).ToString("C"), OutsideCreditCardFee.ToString("C"));
                body += Environment.NewLine;
                string instrumentNumberLabel = Main.Instance().GetSettingValue.GetInstrumentNumberLabel();

                if (string.IsNullOrWhiteSpace(instrumentNumberLabel))
                {
                    // Fallback label used when the setting is blank.
                    instrumentNumberLabel = "Clerk File Number";
                }

                var docCount = 0;
                // Documents are numbered from 1, and the full detail of each is fetched by its
                // SearchDocumentId; book and page are added only when BookNumber is not blank, for
                // example "  1.  Clerk File Number X, Book 12, Page 34."
                foreach (Document document in order.Documents)
                {
                    docCount += 1;
                    Document docDetail = new DocumentModel().GetFullDocument(Convert.ToInt32(document.SearchDocumentId));

                    if (!string.IsNullOrWhiteSpace(docDetail.BookNumber))
                    {
                        body += string.Format("  {0}.  {1} {2},  Book {3}, Page {4}.", docCount, instrumentNumberLabel, docDetail.ClerkFileNumber, docDetail.BookNumber, docDetail.PageNumber);
                    }
                    else
                    {
                        body += string.Format("  {0}.  {1} {2}.", docCount, instrumentNumberLabel, docDetail.ClerkFileNumber);
                    }
                    body += Environment.NewLine;
                }

                body += Environment.NewLine;
                body += purchaseandcreditcardfee; ////This is the text users sees right before they click pay cc.

                if (userToNotify != null && userToNotify.WantReceiptEmail == true)
                {
                    // Sent on a background thread only when WantReceiptEmail is true; the names
                    // come from the signed-in user, but the address comes from userToNotify.
                    Misc.SendEmailBackGroundThread(sentMessage, webUser.LastName, webUser.FirstName, userToNotify.Email, subject, body, false);
                }
            }
            else
            {
                // Clearing the flag means a reload tries to build the receipt again instead of
                // redirecting; orderIdForEmail is 0 to mark the failure.
                this.TempData["redirectToAddress"] = null;
                this.ViewBag.orderIdForEmail = 0;

                this.ViewBag.OrderMessage = "An error occurred in the receipt process.";
                this.ViewBag.ReceiptMessage = errorMessage;
            }

            // Holds the order id on success and 0 on failure.
            this.TempData["limitToSpecificOrder"] = this.ViewBag.orderIdForEmail;

            // Anonymous Shopping Cart.
            var onHold = new { orderIdForEmail = this.ViewBag.orderIdForEmail };
            string nextController = "~/Views/Cart/ReceiptIndex.cshtml";
            // Runs after the message above is built, so for anonymous shoppers it replaces both
            // the view and ReceiptMessageText.
            nextController = this.AnonymousShoppingCartCreditCardPayment(orderId, userToNotify, nextController);

            this.ViewBag.Delay = Main.Instance().GetSettingValue.WebCartPurchaseNextDelay.ToString();
            this.ViewBag.ShowNextButton = Main.Instance().GetSettingValue.WebCartPurchaseShowNextButton == true ? "true" : "false";
            // SkipDelay is "true" only when both SkipDelay and ShowNextButton are on.
            this.ViewBag.SkipDelay = (Main.Instance().GetSettingValue.WebCartPurchaseSkipDelay && Main.Instance().GetSettingValue.WebCartPurchaseShowNextButton) == true ? "true" : "false";

            // The model is an anonymous object carrying only orderIdForEmail.
            return this.View(nextController, onHold);
        }

        /// <summary>
        /// Returns an empty string unless the default location equals "InternalWeb" ignoring case
        /// and the label-printer setting is on. Otherwise it returns the label title, a space and
        /// the order id, with [NEWLINE] turned into &lt;br /&gt; and the result trimmed; for
        /// example, title "Order[NEWLINE]No." and id "42" give "Order&lt;br /&gt;No. 42".
        /// </summary>
        public static string WebForInternalPrintingOfOrdersFormatForLabelPrinter(string OrderId)
        {
            string finalReturn = string.Empty;

            if (StringExtensions.IsEqualNoCase(Main.Instance().GetDefaultLocation, "InternalWeb") && Main.Instance().GetSettingValue.WebForInternalPrintingOfOrdersFormatForLabelPrinter)
            {
                string secondaryLine1 = $"{Main.Instance().GetSettingValue.LabelTitle} {OrderId}".Replace("[NEWLINE]", "<br />").Trim();

                StringBuilder sbLabel = new StringBuilder();
                // Copies each character in turn, so the result equals secondaryLine1.
                foreach (char ch in secondaryLine1)
                {
                    sbLabel.Append(ch);//Characters...
                }

                finalReturn = sbLabel.ToString();
            }

            return finalReturn;
        }

        /// <summary>
        /// Updates NextController for a purchase made with the anonymous shopping cart.
        /// </summary>
        /// <returns>The view to show next.</returns>
        private string AnonymousShoppingCartCreditCardPayment(string orderId, WebUser userToNotify, string nextController)
        {
            // Only anonymous shoppers on the anonymous cart get the pay-at-counter view. The
            // redirect flag is cleared, the anonymous user and logon are deleted, and the
            // disclaimer must be accepted again.
            if (StringExtensions.NullSafeTrimToLower(this.HttpContext.Application["AllowAnonymousShoppingCart"].ToString()).ToLower() == "true" && Main.Instance().IsActiveWebUserAnonymous)
            {
                nextController = "~/Views/Cart/ReceiptIndexPayAtCounter.cshtml";
                this.TempData["redirectToAddress"] = null;

                AccountController.AnonymousWebUserAndLogonDelete(Main.Instance().ActiveWebUserId);

                this.Session["AcceptedDisclaimerOncePerSession"] = "false";

                ////The actual message is found below with sbReceiptMessage.  
                this.ViewBag.viewMessage = null;
                string anonymousShopperPrinterMessage = Main.Instance().GetSettingValue.GetAnonymousShopperPrinterMessage;

                // With delivery queues on, an order that needs a certified fee blanks the printer
                // message, which makes the counter instructions appear below.
                if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
                {
                    // order requires certifying.
                    if (this.OrderRequiresCertifiedFee(Session[cPurchaseMustBeCertified]))
                    {
                        anonymousShopperPrinterMessage = string.Empty;
                    }
                }

                this.ViewBag.AnonymousShopperPrinterMessage = anonymousShopperPrinterMessage;

                StringBuilder sbReceiptMessage = new StringBuilder();
                sbReceiptMessage.Append("<div class='alert alert-info' style='width:50%'>");
                sbReceiptMessage.Append("<strong>");
                sbReceiptMessage.Append(string.Format(@"<h4 class='alert-heading'>Order Complete</h4>"));
                sbReceiptMessage.Append("</strong>");
                // orderId is HTML-encoded because text from the request or TempData is placed into
                // markup.
                sbReceiptMessage.Append(string.Format(@"<h4 class='alert-heading'>A credit card receipt has been sent to {0}.</h4>", System.Web.HttpUtility.HtmlEncode(orderId)));
                sbReceiptMessage.Append("<ol>");
                // An empty printer message lists counter steps with the transaction number;
                // otherwise printing after purchase is allowed again, reversing the false set at
                // the start of ReceiptIndex.
                if (anonymousShopperPrinterMessage == string.Empty)
                {
                    sbReceiptMessage.Append(string.Format(@"<li>Proceed to the counter.</li>"));
                    sbReceiptMessage.Append(string.Format(@"<li>Present Transaction # <strong>{0}</strong>.</li>", System.Web.HttpUtility.HtmlEncode(orderId)));
                }
                else
                {
                    this.Session["AllowAnonymousShoppingCartPrintAfterPurchase"] = true;
                    sbReceiptMessage.Append(anonymousShopperPrinterMessage);
                }

                sbReceiptMessage.Append("</ol>");
                sbReceiptMessage.Append("</div>");
                this.ViewBag.ReceiptMessageText = sbReceiptMessage.ToString();
            }

            return nextController;
        }

        /// <summary>
        /// Redirects to the home page.
        /// </summary>
        /// <returns>Redirect to the home index.</returns>
        [HttpPost]
        public ActionResult GoHome()
        {
            return this.Redirect("~/Home/Index");
        }

        public ActionResult PrintLabel(string PrintTextBody)
        {
            // Casting to object selects the View(viewName, model) overload, so the text becomes
            // the model rather than being taken as a master page name.
            return View("DocumentPrintLabel", (object)PrintTextBody);
        }
    }
}
