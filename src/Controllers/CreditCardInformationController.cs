/*
 * Two MVC controllers take payment for the web user's cart: one handles card or e-check payment,
 * including the browser return from an external payment provider, and the other pays an order from
 * escrow. Both use the same error loop. Errors collect in the model's nvRangeErrors, the model is
 * stashed in TempData, and the request redirects to the GET page action, whose ReportErrors copies
 * them into ModelState. A successful payment redirects to the ReceiptIndex action of the Receipt
 * controller, with the order id in both TempData and the route. Paid orders are handed to
 * PutOrderInDeliveryQueueIfNeeded using the delivery-method and certified flags kept in Session.
 */
using System;
using System.Text;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;

namespace LandmarkWeb.Controllers
{
    public class CreditCardInformationController : _FenrizaBaseController
    {
        #region Helper Methods

        /// <summary>
        /// Sets the view flags the payment page reads and returns the session user name, or an
        /// empty string when none is stored.
        /// </summary>
        private string LoadViewBag(bool bCartIsEmpty)
        {
            // bool.ToString gives "True"/"False", so lowercasing yields the "true"/"false" strings
            // the view receives.
            this.ViewBag.CartIsEmpty = bCartIsEmpty.ToString().ToLower();

            this.ViewBag.ShowMailingFields = Main.Instance().GetSettingValue.GetUsingDeliveryQueues().ToString().ToLower();

            decimal minOrderFeeAmt = 0.0M;
            string minOrderFeeMsg = "";
            // SetMinOrderFeeValues fills both values by reference. If it leaves them alone, the
            // view gets amount 0 and an empty message.
            LandmarkWeb.Controllers.CartController.SetMinOrderFeeValues(ref minOrderFeeAmt, ref minOrderFeeMsg);
            // Wrapping the values in MvcHtmlString stops Razor from HTML-encoding them when
            // rendered.
            this.ViewBag.CreditCardProviderMinimumFeeAmount = new MvcHtmlString(minOrderFeeAmt.ToString());
            this.ViewBag.CreditCardProviderMinimumFeeAmountMsg = new MvcHtmlString(minOrderFeeMsg);

            return Session["userName"] == null ? string.Empty : Session["userName"].ToString();
        }

        /// <summary>
        /// Copies each key/message pair from nvRangeErrors into ModelState so the view can show
        /// them, and returns true if there was at least one. An empty key, as used throughout,
        /// makes the error model-level rather than tied to a field.
        /// </summary>
        private bool ReportErrors(CreditCardInformationModel creditCardInformationModel)
        {
            bool reported = false;

            for (int i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                reported = true;

                ModelState.AddModelError(
                    creditCardInformationModel.nvRangeErrors.GetKey(i)
                    , creditCardInformationModel.nvRangeErrors.Get(i));
            }

            return reported;
        }

        #endregion

        //Returns to Credit Card Options Screen, Payment Screen. Can be called due to error.
        [HttpGet]
        [OutputCache(Duration = 0, NoStore = true, VaryByParam = "None")]
        public ActionResult CreditCardInformation()
        {
			// Only the presence of the AllowAnonymousShoppingCart application value is checked
			// here; its value is read later to decide whether to clear defaults.
			if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
			}
            else
            {
				#region MOVED here22

				CreditCardInformationModel creditCardInformationModel = null;

                // A model in TempData means Index redirected back here after a failed post, so the
                // user's entries and errors are shown again instead of fresh defaults.
                if(TempData["CreditCardInformationModel"] != null)
                {
                    //Don't break it up into multiple attempts. They don't know how to count them anyway.
                    Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";

                    creditCardInformationModel = (CreditCardInformationModel)TempData["CreditCardInformationModel"];
                }
                else
                {
                    // AllowECheckPayments is set on the model class itself, not the instance, and
                    // only when a fresh model is built.
                    CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();

                    //Gather card holder information.
                    creditCardInformationModel = new CreditCardInformationModel();
                    creditCardInformationModel.LoadDefaultsFromWebUser(webUser, webUser.Email);

                    // In anonymous-cart mode the defaults just loaded from the web user are wiped,
                    // so the form starts empty.
                    if (StringExtensions.NullSafeTrimToLower(HttpContext.Application["AllowAnonymousShoppingCart"].ToString()) == "true")
                    {
                        creditCardInformationModel.Clear();
                    }
                }

                bool creditCardServicesAvailable = false;

                // The vendor check's result is kept in a local that is not read further in this
                // action.
                creditCardServicesAvailable = creditCardInformationModel.CreditCardVendorSuppportsGetFeeInterface();

                StringBuilder minimumCCFeeApplied = new StringBuilder();

                //If the credit card gateway element doesn't appear in the database, these are their default values. If the customer doesn't have an
                //encrypted password configured, we cannot get the associated fees.
                try
                {
                    // The fee returned by this vendor call does not matter here. An exception from
                    // it becomes a model-level error on the form, which is how a gateway
                    // configuration problem surfaces to the user.
                    decimal fee = Main.Instance().OrderService.GetCreditCardFeeFromVendorAPI("4111111111111111", 1.00M);
                }
                catch(Exception e)
                {
                    TraceLogging.LogInfo("ERROR: " + e.ToString());
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, e.Message);
                }

                bool bCartIsEmpty = false;
                // A cart counts as empty when none exists or it holds no documents. Empty or not,
                // the page still renders, with the flag passed to the view.
                Landmark.Domain.MainModule.Entities.Order cart = Main.Instance().OrderService.GetWebUserCartOrder(webUser.Id);
                if (cart == null || cart.Documents.Count < 1)
                {
                    bCartIsEmpty = true;
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, "The shopping cart is empty. ");
                }
                else
                {
                    CartCheckOutModel webUserCartCheckout = new CartCheckOutModel(webUser, Main.Instance().GetSettingValue.GetUsingDeliveryQueues());

                    creditCardInformationModel.Amount = cart.TotalFees();
                    // Totals below one unit are rejected; for example, a cart whose TotalFees is
                    // 0.50 adds "Amount due is invalid."
                    if (creditCardInformationModel.Amount < 1.00M)
                    {
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Amount due is invalid. ");
                    }
                }

                // Errors gathered above (fee lookup, empty cart, invalid amount) are added to
                // those carried in from TempData before the view renders.
                ReportErrors(creditCardInformationModel);

                #endregion

                this.Initialize(".blue");

                string bodyOnLoad = LoadViewBag(bCartIsEmpty);

                return View("~/Views/Cart/CreditCardInformation.cshtml", creditCardInformationModel);
            }
        }

        //Called if they press the "Don't Charge My Card" button.
        [HttpPost]
        [OutputCache(Duration = 0, NoStore = true, VaryByParam = "None")]
        public ActionResult CancelCreditCard()
        {
            //Go back to the cart that they couldn't pay anything for.
            return RedirectToAction("Index", "Cart");
        }

        //Called if they want to Return to Cart from the ErrorMessage Screen.
        public ActionResult ReturnToCartNoEditChecks()
        {
			if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }
            else
                return RedirectToAction("Index", "Cart");
        }

        //This is the main entryway to this controller.
        [HttpPost]
        [OutputCache(Duration = 0, NoStore = true, VaryByParam = "None")]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]
        public ActionResult Index(CreditCardInformationModel creditCardInformationModel,
            FormCollection fc, String PurchaseWithCreditCard, string ReturnToCart)
        {
			if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
			}
            else
			{
                #region MOVED here23

                Landmark.Domain.MainModule.Entities.Order cart = null;
				string statusMsg = string.Empty;

				// The Return to Cart button is checked before any validation, so leaving never
				// fails on bad form input.
				if (ReturnToCart != null)
				{
					return RedirectToAction("Index", "Cart");
				}

                // Binding errors are copied into nvRangeErrors only when the model has none
                // already. The model then travels through TempData to the GET action, which turns
                // the list back into ModelState errors.
                if (!ModelState.IsValid && creditCardInformationModel.nvRangeErrors.Count == 0)
                {
                    foreach (ModelState modelState in ViewData.ModelState.Values)
                    {
                        foreach (ModelError error in modelState.Errors)
                        {
                            creditCardInformationModel.nvRangeErrors.Add(string.Empty, error.ErrorMessage);  //string.Empty so KeyValuePairs don't raise an exception.
                        }
                    }
                    TempData["CreditCardInformationModel"] = creditCardInformationModel;
                    return RedirectToAction("CreditCardInformation", "CreditCardInformation");
                }

                // Payment runs only when the purchase button was pressed. Otherwise cart stays
                // null, no errors are added, and the redirect below goes to the receipt with
                // OrderId "0".
                if (PurchaseWithCreditCard != null)
                    cart = PayByCreditCard(creditCardInformationModel, cart);

                // Any error from PayByCreditCard sends the user back to the form with their
                // entries intact rather than to the receipt.
                if (creditCardInformationModel.nvRangeErrors.Count > 0)
                {
                    TempData["CreditCardInformationModel"] = creditCardInformationModel;

                    return RedirectToAction("CreditCardInformation", "CreditCardInformation");
                }
                else
                {
                    string feeMsg = string.Empty;
                    string orderIdToDisplay = "0";

                    if (cart != null)
                    {
                        orderIdToDisplay = cart.Id.ToString();
                        // The fee message applies only to card payments whose total including the
                        // fee differs from the bare amount. For example, Amount 50.00 and
                        // AmountPlusFee 51.50 gives "Purchase + Credit Card Fee = $51.50." in a US
                        // culture, since "C" uses the current culture.
                        if (creditCardInformationModel.CreditCardSelectedType != CreditCard.eCreditCardType.ECHECK)
                        {
                            if (creditCardInformationModel.Amount != creditCardInformationModel.AmountPlusFee())
                            {
                                feeMsg = string.Format("Purchase + Credit Card Fee = {0}."
                                    ,  creditCardInformationModel.AmountPlusFee().ToString("C")
                                );

                                if(Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
                                {
                                    feeMsg = string.Format("Purchase and Delivery + Credit Card Fee {0}."
                                        , creditCardInformationModel.AmountPlusFee().ToString("C")
                                    );
                                }
                            }
                        }
                    }

                    // A provider minimum-fee message, when present, replaces whichever fee message
                    // was built above.
                    if (!string.IsNullOrWhiteSpace(creditCardInformationModel.CreditCardProviderMinimumFeeMsg))
                        feeMsg = creditCardInformationModel.CreditCardProviderMinimumFeeMsg;

                    string controllerToCallReceipt = "Receipt";
                    string methodToCallReceipt = "ReceiptIndex";

                    var dict = new RouteValueDictionary();
                    dict.Add("OrderId", orderIdToDisplay);
                    dict.Add("msg", feeMsg);
                    TempData["ReceiptIndex_OrderId"] = orderIdToDisplay;

                    // Redirects to the ReceiptIndex action of the Receipt controller, passing
                    // OrderId and msg as query values and also keeping the order id in TempData.
                    return RedirectToAction(methodToCallReceipt, controllerToCallReceipt, dict);

                #endregion
                }
			}
		}

		//Called externally by an Order Payment Providers like PayProg; call made from browser after succesful payment.
    public ActionResult ExternalCreditCard(
      string reference,
      string guid,
      string method,
      string certified,
      string username,
      string token,
      string ptgorderid,
      string payprogcontrol,
      string ptgprovider,
      string waitcontinue,
      string ptgtranid,
      string ptgfee
      )
    {
      // Every hit is logged with all query values before any decision, including the first pass
      // that only redirects to the wait page.
      MvcApplication.LogCreditCard("Received", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue,
        ptgtranid, ptgfee);
			//Unify handling of ptgtranid, ptgfee and Index and ExternalCreditCard pages.
			string referenceNumber = "";
			decimal fee = 0;

      bool userNameChange;
      Order order;

      // Two passes are made. Without waitcontinue, the request values go into Session under
      // CC_Wait_ keys and the browser is sent to the wait page. The payment is processed only when
      // a request arrives with waitcontinue set.
      if (StringExtensions.IsEmpty(waitcontinue))
      {

        string controllerToGo = "Index";
        string methodToGo = "Wait";

        // Stores this controller's route name so the wait page knows where to send the
        // continuation request.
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

					string provider = ptgprovider;
					// On the first pass, the reference number and fee are read from the request by
					// provider-specific helpers. On the second pass they come straight from the
					// ptgtranid and ptgfee query values.
					referenceNumber = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetReferenceNumberFromRequest(provider, Request);
					fee = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetFeeFromRequest(provider, Request);
					Session["CC_Wait_tranid"] = referenceNumber;
					Session["CC_Wait_fee"] = fee.ToString();
			
        // The arguments are action then controller, so this goes to the Index action of the Wait
        // controller.
        return RedirectToAction(controllerToGo, methodToGo);
      }

			//Values are passed in from the URL per PayProg; different than Post Body in other payment providers.
			referenceNumber = ptgtranid;
			// A missing or unparsable ptgfee leaves fee at 0, because TryParse sets its out value
			// to zero on failure.
			decimal.TryParse(ptgfee.NullSafeTrim(), out fee);

			// The reference must match the token CartController derives from guid; a blank or
			// mismatched reference returns to the cart without paying.
			if (string.IsNullOrWhiteSpace(reference) || CartController.GetToken(guid) != reference)
      {
        return RedirectToAction("Index", "Cart");
      }
      else
      {
        // The provider token is checked against the configured provider name and password and the
        // full request URL before anything is charged.
        if (!LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider, Main.Instance().GetSettingValue.WebExternalCreditCardPassword,
            Request.Url.ToString(), token))
        {
          return RedirectToAction("Index", "Cart");
        }
        else
        {
          MvcApplication.LogCreditCard("Processing", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue,
            ptgtranid, ptgfee);

					// When the user named by the provider differs from the session user, that user
					// is logged on with the bypass flag set and the session user info is rebuilt,
					// so the cart lookup below uses their cart.
					userNameChange = username != Convert.ToString(System.Web.HttpContext.Current.Session["userName"]);

          if (userNameChange)
          {
						LogOnModel logOnModel = new LogOnModel
            {
              UserName = username
            };

            logOnModel.SetByPass(true);

            LogonAttempt reader = logOnModel.LogonUser();

            AccountController.SetUserSessionInfo(true, logOnModel.UserName, reader.UserId, reader.WebUserId, reader.Agent_ != null ? reader.Agent_.Id.ToString() : "0");
          }

          // With no model and no card info, GetCreditCardOrder only loads the cart and queues
          // delivery, using the method and certified values from the request.
          order = GetCreditCardOrder(null, null, method, certified);

          if (order == null)
            return RedirectToAction("Index", "Cart");

          // Records the externally completed payment on the order with the provider's reference
          // number, fee and control value.
          CreditCardInformationModel.ProcessCreditCardPaymentExternal(order, referenceNumber, true, fee, payprogcontrol, true);

					string controllerToCallReceipt = "ReceiptIndex";
					string methodToCallReceipt = "Receipt";

                    TempData["ReceiptIndex_OrderId"] = order.Id;

                    // Goes to the ReceiptIndex action of the Receipt controller with an empty
                    // message.
                    return RedirectToAction(controllerToCallReceipt, methodToCallReceipt, new { OrderId = order.Id, msg = "" });

				}
            }
        }

        /// <summary>
        /// Validates the posted form, checks that it still matches the stored cart, then charges
        /// the card. Every failure is added to nvRangeErrors instead of thrown, and the caller
        /// reads that list.
        /// </summary>
        private Order PayByCreditCard(CreditCardInformationModel creditCardInformationModel, Order cart)
        {
            // Range validation reports its problems as entries in nvRangeErrors, which gate every
            // later step.
            CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, Session[cSendDocumentMethodEmailOrUSPS]);

            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                Order webUserCart = Main.Instance().OrderService.GetWebUserCartOrder(System.Convert.ToInt32(webUser.Id));

                if (webUserCart == null)
                {
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, "The shopping cart is empty. ");
                }
                else if (creditCardInformationModel.Amount != webUserCart.TotalFees())
                {
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty,
                        string.Format("Cart total {0} does not match Order total {1}.", webUserCart.TotalFees(), creditCardInformationModel.Amount));
                }
            }

            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                try
                {
                    if (StringExtensions.NullSafeTrimToLower(HttpContext.Application["AllowAnonymousShoppingCart"].ToString()) == "true")
                    {
                        // In anonymous-cart mode the entered email address is stored in the web
                        // user's AddressLine2 and saved before charging.
                        webUser.AddressLine2 = creditCardInformationModel.EmailAddress;
                        Main<WebUser>.Change(webUser);
                    }

                    CreditCardInformation ccInfo = CreditCardInformationModel.PopulateCardFields(creditCardInformationModel);
                    cart = GetCreditCardOrder(creditCardInformationModel, ccInfo);
                }
                catch (Exception e)
                {
                    TraceLogging.LogInfo("ERROR: " + e.ToString());
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, e.Message);
                    System.Diagnostics.Debug.WriteLine(string.Format("WEBAPP EXCEPTION = {0}", e.Message));
                }
            }

            return cart;
        }

				//Called by PayByCreditCard and, after PayProg reports payment, by the local ExternalCreditCard Method.
        private Order GetCreditCardOrder(CreditCardInformationModel creditCardInformationModel, CreditCardInformation ccInfo, object method = null, object certified = null)
        {
            // Loads the active web user's cart. Only when card info is supplied is a payment
            // processed here, which is the PayByCreditCard path.
            Order cart = Main.Instance().OrderService.GetWebUserCartOrder(Convert.ToInt32(Main.Instance().ActiveWebUser.Id));

            if (ccInfo != null)
                CreditCardInformationModel.ProcessCreditCardPayment(creditCardInformationModel, cart, ccInfo, true, true);

            //Check if email or USPS is proper payment method.
            if (cart != null && (creditCardInformationModel == null || creditCardInformationModel.nvRangeErrors.Count == 0))
            {
                // Explicit method and certified values take priority over the Session flags.
                // Queueing happens only for an existing cart with no payment errors, and a null
                // model counts as no errors.
                PutOrderInDeliveryQueueIfNeeded(OrderRequiresPostageFee(method != null ? method : Session[cSendDocumentMethodEmailOrUSPS]),
                    OrderRequiresCertifiedFee(certified != null ? certified : Session[cPurchaseMustBeCertified]), cart);
            }

            return cart;
        }

    }

    /// <summary>
    /// Pays a specific order from escrow and sends it by email or USPS. Its GET page and post
    /// action share the same TempData error loop as the card controller, and a successful payment
    /// queues the order for delivery and redirects to the receipt.
    /// </summary>
    public class EscrowEmailUSPSController : _FenrizaBaseController
    {
        #region Helper Methods

        /// <summary>
        /// Shows the order total when orderID parses to a positive number. For example, "abc" fails
        /// to parse, stays 0, and the message reads "Invalid order number abc".
        /// </summary>
        private void LoadViewBag(string orderID)
        { 
            SetGlobalApplicationVariables();

            this.ViewBag.LegalEscrow = Main.Instance().GetSettingValue.GetLegalEscrow();

            long escrowSelectedOrderID = 0;
            long.TryParse(orderID, out escrowSelectedOrderID);

            this.ViewBag.OrderTotalMessage = "Invalid order number " + orderID;
            if (escrowSelectedOrderID > 0)
            {
                Landmark.Domain.MainModule.Entities.Order escrowOrder = Main.Instance().OrderService.GetOrderById_EscrowEmailUSPS(escrowSelectedOrderID);
                this.ViewBag.OrderTotalMessage = string.Format("Order Total: {0}", escrowOrder.TotalFees().ToString("C"));
            }
        }

        /// <summary>
        /// Same ModelState copy as the card controller's ReportErrors, for the escrow model.
        /// </summary>
        private bool ReportErrors(EscrowEmailUSPSModel escrowEmailUSPSModel)
        {
            bool reported = false;

            for (int i = 0; i < escrowEmailUSPSModel.nvRangeErrors.Count; i++)
            {
                reported = true;

                ModelState.AddModelError(
                    escrowEmailUSPSModel.nvRangeErrors.GetKey(i)
                    , escrowEmailUSPSModel.nvRangeErrors.Get(i));
            }

            return reported;
        }
        #endregion

        /// <summary>
        /// Shows the escrow page. A model in TempData means the post action failed and redirected
        /// back, so its entries and errors are redisplayed.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0, NoStore = true, VaryByParam = "None")]
        public ActionResult EscrowEmailUSPSIndex(string orderId)
        {
			// Unlike the other actions, a failed user check here goes to the home page rather than
			// logon.
			if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
			{
                return GoHome();
            }
            else
            {
                this.Initialize(".blue");
                LoadViewBag(orderId);

                EscrowEmailUSPSModel escrowEmailUSPSModel = null;

                if (TempData["EscrowEmailUSPSModel"] != null)
                {
                    escrowEmailUSPSModel = (EscrowEmailUSPSModel)TempData["EscrowEmailUSPSModel"];
                }
                else
                {

                    escrowEmailUSPSModel = new EscrowEmailUSPSModel(webUser, orderId.NullSafeTrim());
                }

                ReportErrors(escrowEmailUSPSModel);

                return View("~/Views/Cart/EscrowEmailUSPSIndex.cshtml", escrowEmailUSPSModel);
            }
        }


        //Go to Cart Controller without checks.
        //These are the cancel buttons on the Escrow Email Page and Escrow USPS Page.
        public ActionResult ReturnToCartNoEditChecks()
        {
			// Only the active user is checked here, not the anonymous-cart setting.
			if (!CheckForValidActiveWebUser())
            {
                return GoLogon();
            }
            else
                return RedirectToAction("Index", "Cart");
        }

        /// <summary>
        /// Copies the form's contact and address fields onto the order. ContactName is filled only
        /// when empty, but AttentionTo is always overwritten. Trim keeps a missing first or last
        /// name from leaving a stray space.
        /// </summary>
        private void UpdateOrderFields(Order order, LandmarkWeb.Models.ECommerce.EscrowEmailUSPSModel webUser)
        {
            if (StringExtensions.IsEmpty(order.ContactName))
                order.ContactName = (webUser.FirstName + " " + webUser.LastName).Trim();

            order.AttentionTo = (webUser.FirstName + " " + webUser.LastName).Trim();
            order.Address1 = webUser.Address1;
            order.Address2 = webUser.Address2;
            order.City = webUser.City;
            order.State = webUser.State;
            order.Zip = webUser.ZipCode;
            order.PhoneNumber = webUser.PhoneNumber;
            order.Email = webUser.EmailAddress;
        }

			//Called by the button to complete payment for escrow.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CompletePaymentAndSend(LandmarkWeb.Models.ECommerce.EscrowEmailUSPSModel escrowEmailUSPSModel)
        {
			if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
			}
            else
			{
                // These defaults send the user back to the escrow page for the same order id. They
                // change to the receipt only after a successful payment with no errors.
                string controllerToCall = "EscrowEmailUSPSIndex";
                string methodToCall = "EscrowEmailUSPS";

                var dict = new RouteValueDictionary();
                dict.Add("orderId", escrowEmailUSPSModel.OrderID);

                // Errors carried in from an earlier attempt are dropped so only this attempt's
                // problems are reported.
                escrowEmailUSPSModel.nvRangeErrors.Clear();

                long formOrderID = 0;
				// An unparsable order id becomes 0 and is then looked up, usually ending in the
				// not-found error below.
				long.TryParse(escrowEmailUSPSModel.OrderID, out formOrderID);
				Order order = Main.Instance().OrderService.GetOrder(formOrderID, false);

                // Another web user's order is treated as not found.
                if (order == null || order.WebUserId != webUser.Id)
                {
                    escrowEmailUSPSModel.nvRangeErrors.Add(string.Empty,
                        string.Format("ERROR: Order Id {0} was not found.", formOrderID));
				}
                else
                {
                    escrowEmailUSPSModel.Amount = order.TotalFees();

                    // Form validation is skipped when the session's delivery method calls for it;
                    // otherwise the postage requirement decides which fields must be valid.
                    if (SkipValidationForQueues(Session[cSendDocumentMethodEmailOrUSPS]) ||
                        escrowEmailUSPSModel.ValidateModelRange(OrderRequiresPostageFee(Session[cSendDocumentMethodEmailOrUSPS])))
                    {
                        UpdateOrderFields(order, escrowEmailUSPSModel);
                        // Delivery is queued only after the escrow payment reports success.
                        bool paySuccess = LandmarkWeb.Models.ECommerce.CartCheckOutModel.PayUsingEscrow(order);
	                    if (paySuccess)
	                    {
		                    PutOrderInDeliveryQueueIfNeeded(OrderRequiresPostageFee(Session[cSendDocumentMethodEmailOrUSPS]),
			                    OrderRequiresCertifiedFee(Session[cPurchaseMustBeCertified]), order);
	                    }

	                    if (paySuccess && escrowEmailUSPSModel.nvRangeErrors.Count == 0)
                        {
                            controllerToCall = "ReceiptIndex";
                            methodToCall = "Receipt";

                            TempData["ReceiptIndex_OrderId"] = order.Id;
                        }
                    }
                }

                // Errors travel to the GET action through TempData. A failed payment with no
                // errors redirects back without a stored model, so the page builds a fresh one.
                if (escrowEmailUSPSModel.nvRangeErrors.Count > 0)
                {
                    TempData["EscrowEmailUSPSModel"] = escrowEmailUSPSModel;
                }

                return RedirectToAction(controllerToCall, methodToCall, dict);
            }
        }
    }
}
