/*
 * Sells quantity-based subscriptions to the logged-on web user. The GET action prices every
 * configured quantity and shows the purchase form. The POST action maps the chosen cost back to a
 * quantity, builds a monthly order and pays it by card, external card provider or escrow. Fee
 * choices are parsed once from a setting into static fields shared by all requests, so
 * BuildFeeListViewBag must run before anything reads _FeeList. Errors accumulate in the model's
 * nvRangeErrors, and a failed post carries the model through TempData back to the GET action. A
 * paid purchase ends in CompleteTransaction, either directly or, for external cards, after
 * ExternalCreditCard returns from a wait page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Landmark.Application.MainModule.OrderManagementService;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using LandmarkWeb.Models.ExternalCreditCard;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LandmarkWeb.Controllers
{
    public class SubscriberMaintenanceOnQuantityController : _FenrizaBaseController
    {
        private const string _annualSubscription = "ANNUAL SUBSCRIPTION";
        private const string _WebSubscriberMonthlyFee = "Web Subscriber Monthly Fee";

        /// <summary>
        /// Static, so it is filled on the first successful call to BuildFeeListViewBag in the
        /// process and then reused by every user and request. Later changes to the setting are not
        /// seen here until the process restarts.
        /// </summary>
        private static List<OneFee> _FeeList = null;
        /// <summary>
        /// Becomes the quantity given to an 'unlimited' choice. It is one above the largest numeric
        /// quantity, 999999 when several choices have no number, or 1 when there is only one
        /// choice.
        /// </summary>
        private static int _MaxSpecificCopiesDocumentCount = 0;

        private void BuildFeeListViewBag()
        {
            string grid = Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantitiesRange();

            // Parsing happens only while the list is still null; every later call just republishes
            // the cached list to the ViewBag.
            if (_FeeList == null)
            {
                List<OneFee> feeList = new List<OneFee>();

                bool bSpecialHeaderFormat = true;
                // The setting is a comma-separated list of quantity|cost entries. For example,
                // '5|$10,10|$18' yields quantities '5' and '10' with costs '10' and '18' once the
                // dollar signs are stripped.
                string strQuantitiesRange = Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantitiesRange();
                // When COPIES appears anywhere, it is removed from the upper-cased text and each
                // label is later lower-cased. A label such as 'Unlimited Copies' then becomes
                // 'unlimited' and matches the lower-case tests in the post action; otherwise
                // labels keep their case.
                if (strQuantitiesRange.ToUpper().Contains(@"COPIES"))
                {
                    strQuantitiesRange = strQuantitiesRange.ToUpper().Replace(@"COPIES", String.Empty);
                }
                else
                {
                    bSpecialHeaderFormat = false;
                }
                strQuantitiesRange = strQuantitiesRange.Replace(@"$", String.Empty).Trim();
                string[] quanities = strQuantitiesRange.Split(',');
                foreach (string q in quanities)
                {
                    // Each entry must contain a pipe. Without one, IndexOf returns -1 and
                    // Substring throws, which ends the build before _FeeList is assigned.
                    int n = q.IndexOf(@"|");
                    string strQ = String.Empty;
                    if (bSpecialHeaderFormat)
                    {
                        strQ = q.Substring(0, n).NullSafeTrimToLower();
                    }
                    else
                    {
                        strQ = q.Substring(0, n).NullSafeTrim();
                    }

                    int intQ = 0;
                    // Labels that are not numbers, such as an unlimited or select label, parse to
                    // 0 and leave the maximum alone.
                    Int32.TryParse(strQ, out intQ);
                    if (intQ > _MaxSpecificCopiesDocumentCount)
                    {
                        // The maximum is kept one above the largest quantity. With quantities 5
                        // and 10 it ends at 11 in either order, so the unlimited value exceeds
                        // every numeric choice.
                        _MaxSpecificCopiesDocumentCount = intQ + 1;
                    }

                    // The cost is everything after the pipe and stays text; the post action
                    // converts it with Convert.ToDecimal, so it must be numeric there.
                    string strCost = q.Substring(n + 1, q.Length - n - 1);
                    feeList.Add(new OneFee(strQ, strCost));
                }

                if (quanities.Length > 1 && _MaxSpecificCopiesDocumentCount == 0)
                {
                    //  In case there are more than 1 choices, but none of them are select copies that unlocks any amount of copies.
                    _MaxSpecificCopiesDocumentCount = 999999; ;
                }

                // This runs after the loop, so a single entry such as '10|18' leaves the maximum
                // at 1 rather than 11.
                if (quanities.Length == 1)
                {
                    //  In case there is just 1 choice, it must be unlocking for 1 copy.
                    _MaxSpecificCopiesDocumentCount = 1; ;
                }
                // Assigned only after the whole setting has parsed, so a throwing entry leaves
                // _FeeList null and the next call parses again.
                _FeeList = feeList;
            }

            ViewBag.FeeList = _FeeList;
        }

        /// <summary>
        /// Fills every ViewBag value the purchase view reads: legal text, the fee list, an optional
        /// status message, the multi-month flag as lower-case 'true' or 'false', a fixed month list
        /// and the quantity heading.
        /// </summary>
        private void LoadViewBag()
        {
            ViewBag.LegalSubscription = Main.Instance().GetSettingValue.GetLegalSubscription();

            BuildFeeListViewBag();

            ViewBag.SubscriptionMessage = string.Empty;

            // Defaults to 'false' so the view has a value even when the session holds no
            // ShowViewThisImage.
            ViewBag.SubscriberOnQuantityAllowsMultipleMonths = false.ToString().ToLower();

            ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
            if (showViewThisImage != null)
            {
                ViewBag.SubscriberOnQuantityAllowsMultipleMonths = showViewThisImage._SubscriberOnQuantityAllowMultipleMonths.ToString().ToLower();
                // Text from GetSubscriptionMessage is appended only when ShowWhenExpiredMessage
                // allows it.
                if (showViewThisImage.ShowWhenExpiredMessage())
                {
                    ViewBag.SubscriptionMessage += GetSubscriptionMessage();
                }
            }

            // Values 1 to 12 are what the post action reads back from MonthsList; single-digit
            // texts are padded with a space to line up with two-digit ones.
            List<SelectListItem> months = new List<SelectListItem>();
            months.Add(new SelectListItem() { Text = " 1 Month", Value = 1.ToString() });
            months.Add(new SelectListItem() { Text = " 2 Months", Value = 2.ToString() });
            months.Add(new SelectListItem() { Text = " 3 Months", Value = 3.ToString() });
            months.Add(new SelectListItem() { Text = " 4 Months", Value = 4.ToString() });
            months.Add(new SelectListItem() { Text = " 5 Months", Value = 5.ToString() });
            months.Add(new SelectListItem() { Text = " 6 Months", Value = 6.ToString() });
            months.Add(new SelectListItem() { Text = " 7 Months", Value = 7.ToString() });
            months.Add(new SelectListItem() { Text = " 8 Months", Value = 8.ToString() });
            months.Add(new SelectListItem() { Text = " 9 Months", Value = 9.ToString() });
            months.Add(new SelectListItem() { Text = "10 Months", Value = 10.ToString() });
            months.Add(new SelectListItem() { Text = "11 Months", Value = 11.ToString() });
            months.Add(new SelectListItem() { Text = "12 Months", Value = 12.ToString() });

            ViewBag.MonthsList = months;
            ViewBag.QuantityofDocumentstoPurchase = "Quantity of Documents to Purchase";

            // One model name gets a different heading for the quantity choice.
            if (ShowViewThisImage.ModelNameInUse == "almerix")
            {
                ViewBag.QuantityofDocumentstoPurchase = "Type of Subscription to Purchase";
            }
        }

        /// <summary>
        /// Copies each key and message from nvRangeErrors into ModelState in order. Returns true
        /// when there was at least one; an empty collection leaves ModelState untouched.
        /// </summary>
        private bool ReportErrors(CreditCardInformationModel creditCardInformationModel)
        {
            bool bReportedErrors = false;
            for (int i = 0; i < creditCardInformationModel.nvRangeErrors.Count; i++)
            {
                //  There are errors from model, show them first.
                bReportedErrors = true;
                ModelState.AddModelError(creditCardInformationModel.nvRangeErrors.GetKey(i), creditCardInformationModel.nvRangeErrors.Get(i));
            }

            return bReportedErrors;
        }

        /// <summary>
        /// Goes to the account page only when the web-user check passes and the application entry
        /// AllowAnonymousShoppingCart exists; otherwise it goes to logon.
        /// </summary>
        public ActionResult ReturnToAccountInfo()
        {
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            return RedirectToAction("AccountInfoWebUser", "AccountWebUser");
        }

        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult SubscriberOnQuantityIndex()
        {
            // A non-empty result is a pending redirect address and takes priority over showing the
            // form.
            string strCommandError = RedirectToTempDataIfDefined();
            if (strCommandError != string.Empty)
            {
                return Redirect(strCommandError);
            }
            else
                if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
                {
                    return GoLogon();
                }

            CreditCardInformationModel creditCardInformationModel = null;
            // A model in TempData comes from a failed post, which stores it before redirecting
            // here. The user's entries and collected errors are shown again instead of fresh
            // defaults.
            if (TempData["CreditCardInformationModel"] != null)
            {
                // When redisplaying after a failed post, the LastProcessedToken session entry is
                // set to a reset marker whose text names the duplicate-request filter on the post
                // action.
                Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";
                creditCardInformationModel = (CreditCardInformationModel)TempData["CreditCardInformationModel"];
            }
            else
            {
                // AllowECheckPayments is static on the model, so it is set from the setting before
                // a new model is built and loaded with the web user's defaults and email.
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();
                creditCardInformationModel = new CreditCardInformationModel();
                creditCardInformationModel.LoadDefaultsFromWebUser(webUser, webUser.Email);
            }

            ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
            if (showViewThisImage == null)
            {
                // A missing ShowViewThisImage is reported as an error but does not stop the page;
                // later steps skip the calls that need it.
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Error in setting ECommerce or SubsriptionsAreBasedOnQuantities.");
            }

            // TestFeeSetup runs before LoadViewBag. Both call BuildFeeListViewBag, and only the
            // first successful call in the process parses the setting.
            TestFeeSetup(creditCardInformationModel);
            Initialize(".blue");
            LoadViewBag();

            // A subscribemessage query value is shown as one more error line.
            if (Request.QueryString["subscribemessage"] != null)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, Request.QueryString["subscribemessage"].ToString());
            }

            ReportErrors(creditCardInformationModel);
            return View(creditCardInformationModel);
        }

        /// <summary>
        /// Checks configuration by pricing each numeric quantity as a one-month order for the
        /// current user and recording an error for every total under one cent. It also records an
        /// error when SubscriberPaymentFeeCode is empty, and ShowViewThisImage then adds its own
        /// fee-list checks. Non-numeric quantities are not priced, and no save is called here.
        /// </summary>
        private void TestFeeSetup(CreditCardInformationModel creditCardInformationModel)
        {
            // Needed because the loop below reads _FeeList, which is null until the list is built.
            BuildFeeListViewBag();

            //  Test payment fee.
            string paymentFee = Main.Instance().GetSettingValue.GetSubscriberPaymentFeeCode();
            if (paymentFee == string.Empty)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Setting [SubscriberPaymentFeeCode] must name a fee.");
            }

            decimal dFee = 0.0M;
            // One order is fetched for a single month and re-priced for each quantity in turn;
            // only its TotalFees after each SetMonthsToSubscribe call is inspected.
            Order subscriptionOrder = Main.Instance().OrderService.GetWebUserMonthlyOrder(webUser.Id, 1);
            foreach (OneFee oneFee in _FeeList)
            {
                int intQuantity = 0;
                Int32.TryParse(oneFee.Quantity, out intQuantity);
                if (intQuantity > 0)
                {
                    Main.Instance().SetMonthsToSubscribe(subscriptionOrder, intQuantity);
                    dFee = subscriptionOrder.TotalFees();
                    if (dFee < 0.01M)
                    {
                        string message = String.Format("Setting [SubscriberPaymentFeeCode] points to Fee [{0}].  For {0} document for {1} month return total fee of {2}", paymentFee, intQuantity, dFee);
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, message);
                    }
                }
            }


            ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
            if (showViewThisImage != null)
            {
                showViewThisImage.ValidateFeeList(_FeeList, creditCardInformationModel.nvRangeErrors);
            }

        }

        /// <summary>
        /// Resolves the clicked payment button and the chosen fee, derives quantity and months, and
        /// prices a monthly order. It then pays the order and either completes the transaction or
        /// redirects to the GET action with the errors in TempData.
        /// </summary>
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequestAttribute()]
        [HttpPost]
        public ActionResult SubscriberOnQuantityIndex(CreditCardInformationModel creditCardInformationModel, FormCollection form)
        {
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            // The clicked submit button is found by name: a key such as 'buttonPayCreditCart'
            // yields 'PayCreditCart'. First throws when no request key starts with 'button'.
            string strPaymentType = Request.Params.AllKeys.Where(p => p.StartsWith(@"button")).Select(p => p.Substring(@"button".Length)).First();

            // Model-binding errors are copied in only when the model carries no range errors of
            // its own yet.
            if (!ModelState.IsValid & creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                foreach (ModelState modelState in ViewData.ModelState.Values)
                {
                    foreach (ModelError error in modelState.Errors)
                    {
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, error.ErrorMessage);
                    }
                }
            }

            ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
            string strSubriptionType = string.Empty;
            int intQuantity = 0;
            decimal dProductCost = 0.00M;
            // FeeListID carries the chosen cost, not an index. It is parsed as a decimal, and an
            // unparsable value leaves 0; a missing field makes ToString throw.
            string strFeeListID = form["FeeListID"].ToString();
            decimal.TryParse(strFeeListID, out dProductCost);
            // Amount is set to the bare cost before any UnlimitedFTP addition, and PayUsingEscrow
            // later multiplies this value for its receipt total.
            creditCardInformationModel.Amount = dProductCost;  //  Need to use this for the service to process it.

            // Relies on _FeeList having been built by an earlier request in this process. The
            // first fee whose cost equals the posted cost wins, so two choices with the same cost
            // can't be told apart. Example: posted '18' against '5|10,10|18' gives quantity 10. An
            // unlimited label gives the stored maximum, a select label gives 0, and no match
            // leaves 0.
            foreach (OneFee oneFee in _FeeList)
            {
                if (Convert.ToDecimal(oneFee.Cost) == dProductCost)
                {
                    strSubriptionType = oneFee.Quantity.ToLower();
                    if (strSubriptionType.Contains(@"unlimited"))
                    {
                        intQuantity = _MaxSpecificCopiesDocumentCount;
                    }
                    else
                        if (oneFee.Quantity.ToLower().Contains(@"select"))
                    {
                        intQuantity = 0;
                    }
                    else
                    {
                        Int32.TryParse(oneFee.Quantity, out intQuantity);
                    }
                    break;
                }
            }

            bool bUseBank = false;
            int monthsOrDaysPurchased = 1;
            if (showViewThisImage != null)
            {
                // Sets the subscription type on the session's webUser from the chosen cost. When
                // SetBankBasedSubscriptionType returns true, the purchase is bank-based and its
                // out count replaces intQuantity, which can replace the 0 from a select choice.
                webUser.SubscriptionType = showViewThisImage.GetSubscriptionType(_FeeList, dProductCost);
                int numberofdocumentstopurchase = 0;
                if (showViewThisImage.SetBankBasedSubscriptionType(webUser, intQuantity, out numberofdocumentstopurchase))
                {
                    bUseBank = true;
                    intQuantity = numberofdocumentstopurchase;
                }
                // Months are read from MonthsList only when multi-month purchases are allowed;
                // otherwise the count stays 1. A Day Pass, compared without case, always counts as
                // 1. An unparsable value becomes 0 and triggers the months error below.
                if (showViewThisImage._SubscriberOnQuantityAllowMultipleMonths)
                {
                    Int32.TryParse(form["MonthsList"].ToString(), out monthsOrDaysPurchased);

                    if (webUser.SubscriptionType.ToLower() == @"Day Pass".ToLower())
                    {
                        monthsOrDaysPurchased = 1;
                    }
                }
            }

            // Added after Amount was set, so only dProductCost, the figure the card receipt shows,
            // includes the UnlimitedFTP price.
            if (creditCardInformationModel.UnlimitedFTPMessageCheckbox)
            {
                //  Payment amount needs to be less them UnlimitedFTP.
                dProductCost += creditCardInformationModel.UnlimitedFTPAmount();
            }

            int intCartItemOwnershipRemaining = 0;
            string strCartOwnership = string.Empty;
            // Checked before payment. True here means the user had no active quantity
            // subscription, so CompleteTransaction will reload the cart; the out values are not
            // used.
            bool bDoNotUpdateWebUserRamaining = !SubsriptionsAreBasedOnQuantitiesIsActiveForUser(webUser.Id, out strCartOwnership, out intCartItemOwnershipRemaining);

            Order subscriptionOrder = null;
            // Only one of the two input errors is reported: the months check runs only when a
            // quantity was chosen.
            if (intQuantity < 1)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Error:  Please select a quantity to purchase.");
            }
            else
                if (monthsOrDaysPurchased < 1)
                    {
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Error:  Please select a number of months to purchase.");
                    }

            // Pricing happens only with no errors so far, so subscriptionOrder stays null on every
            // error path.
            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                int numberOfMonthsOrDayToBuy = 0;
                // For time-based purchases, MonthsToBuy returns two counts that are summed into
                // the count passed to GetWebUserMonthlyOrder, and both stay 0 without
                // ShowViewThisImage. For a bank purchase, the bank size itself is that count.
                if (!bUseBank)
                {
                    int minDocsPerTransaction = 0;
                    int msgIndex = 0;
                    if (showViewThisImage != null)
                    {
                        showViewThisImage.MonthsToBuy(webUser.SubscriptionType, monthsOrDaysPurchased, out minDocsPerTransaction, out msgIndex);
                    }

                    numberOfMonthsOrDayToBuy = minDocsPerTransaction + msgIndex;   //  There are months or days.
                }
                else
                {
                    numberOfMonthsOrDayToBuy = intQuantity;   //  Using a bank so there are bank items.
                }

                subscriptionOrder = Main.Instance().OrderService.GetWebUserMonthlyOrder(webUser.Id, numberOfMonthsOrDayToBuy);
                // One month, or a Day Pass, prices the order by quantity with
                // SetMonthsToSubscribe. Two or more months use SetMonthsToSubscribeWithMultiple,
                // which also takes the month count.
                if (monthsOrDaysPurchased < 2)
                {
                    Main.Instance().SetMonthsToSubscribe(subscriptionOrder, intQuantity);
                }
                else
                {
                    Main.Instance().SetMonthsToSubscribeWithMultiple(subscriptionOrder, intQuantity, monthsOrDaysPurchased);
                }


                if (creditCardInformationModel.UnlimitedFTPMessageCheckbox)
                {
                    // The UnlimitedFTP fee goes on the order's first document. Removing it before
                    // adding keeps a single copy when the document already carried one.
                    Document doc = subscriptionOrder.Documents[0];
                    CartCheckOutModel.RemoveDocumentFee(doc, "UnlimitedFTP");
                    CartCheckOutModel.AddDocumentFee(doc, "UnlimitedFTP");
                }

                decimal totalPurchaseWithFees = subscriptionOrder.TotalFees();

                // A total under one cent counts as a setup error and blocks payment, as in
                // TestFeeSetup.
                if (totalPurchaseWithFees < 0.01M)
                {
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, String.Format("Error: Purchase of {0} resulted in fee of {1}", intQuantity, totalPurchaseWithFees));
                }
            }

            StringCollection sbReceiptMessages = new StringCollection();
            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                if (strPaymentType.Equals(@"PayCreditCartExternal", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The order is saved first so its Id can travel to the provider and come back.
                    Main.Instance().OrderService.SaveOrder(subscriptionOrder);
                    var preserveCertified = Session[cPurchaseMustBeCertified];
                    // For the duration of the provider call, the session entry is swapped for a
                    // JSON description of this purchase and restored afterwards.
                    // ExternalCreditCard parses these same property names from its certified
                    // argument, so they must stay in step. numberOfMonthsOrDayToBuy here carries
                    // monthsOrDaysPurchased.
                    Session[cPurchaseMustBeCertified] = JsonConvert.SerializeObject(new { subscriptionDesc = strSubriptionType, bankPurchaseQuantity = intQuantity, numberOfMonthsOrDayToBuy = monthsOrDaysPurchased, bWillNeedNewRights = bDoNotUpdateWebUserRamaining, subscriptionOrder.Id });

                    var ret = CartController.HandleExternalCreditCardPayment(Session, Request, Url, subscriptionOrder, @"SubscriberMaintenance", CheckForValidActiveAgent(), "CREDIT");

                    Session[cPurchaseMustBeCertified] = preserveCertified;
                    // A failed result becomes an error. A successful one either renders the
                    // ExternalPaymentRedirect partial with the provider's post data and URL or
                    // redirects to that URL. The purchase is then finished later in
                    // ExternalCreditCard.
                    if (ret != null)
                    {
                        if (!ret.Success)
                        {
                            creditCardInformationModel.nvRangeErrors.Add(string.Empty, ret.Message);
                        }
                        else if (ret.Post)
                        {
                            return PartialView("~/Views/SubmitOrderPayment/ExternalPaymentRedirect.cshtml", new CreditCardInformationModel { ExternalPostData = ret.PostData, External = ret.Url });
                        }
                        else
                        {
                            return Redirect(ret.Url);
                        }
                    }
                }
                else
                    if (strPaymentType.Equals(@"PayCreditCart", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Card and escrow payments add any failures to nvRangeErrors and return
                        // receipt lines; the error check below decides between finishing and
                        // redisplaying.
                        sbReceiptMessages = PayUsingCreditCard(subscriptionOrder, creditCardInformationModel, intQuantity, monthsOrDaysPurchased, dProductCost, strSubriptionType);
                    }
                    else
                        if (strPaymentType.Equals(@"PayEscrow", StringComparison.CurrentCultureIgnoreCase))
                        {
                            sbReceiptMessages = PayUsingEscrow(subscriptionOrder, creditCardInformationModel, intQuantity, monthsOrDaysPurchased, dProductCost);
                        }
                        else
                        {
                            // Any other button suffix is rejected as an error.
                            creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Unknown button " + strPaymentType);
                        }
            }

            if (creditCardInformationModel.nvRangeErrors.Count == 0)
            {
                // The bank and paid-to date are written only after a payment method has reported
                // no error.
                return CompleteTransaction(creditCardInformationModel, strSubriptionType, intQuantity, monthsOrDaysPurchased, bDoNotUpdateWebUserRamaining, sbReceiptMessages);
            }
            else
            {
                // Post/Redirect/Get: the pending redirect address is cleared, and the model with
                // its errors travels through TempData to the GET action.
                TempData["redirectToAddress"] = null;
                TempData["CreditCardInformationModel"] = creditCardInformationModel;
                return RedirectToAction(@"SubscriberOnQuantityIndex", @"SubscriberMaintenanceOnQuantity");
            }
        }

        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult CancelCreditCard()
        {
            // Redisplays the form; this action stores nothing in TempData.
            return RedirectToAction(@"SubscriberOnQuantityIndex", @"SubscriberMaintenanceOnQuantity");
        }

        /// <summary>
        /// Return point from the external card provider, handled in two passes. On the first pass
        /// the parameters are parked in session. On the second pass the call is verified, the user
        /// is logged on if needed, the saved order is paid and the transaction completed.
        /// </summary>
        public ActionResult ExternalCreditCard(string reference, string guid, string method, string certified, string username, string token, string ptgorderid, string payprogcontrol, string ptgprovider, string waitcontinue, string ptgtranid, string ptgfee)
        {
            // Every call is logged as Received; the Processing log follows only a passed
            // verification.
            MvcApplication.LogCreditCard(@"Received", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            string ordernumber = "";
            decimal fees = 0;

            // Without waitcontinue, every parameter and the current controller name is stored
            // under CC_Wait_ session keys and the browser goes to Index on the Wait controller.
            // Nothing is verified or paid on this pass.
            if (waitcontinue.IsEmpty())
            {
                var controller = "Wait";
                var action = "Index";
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

                // On the first pass, the transaction number and fee come from provider-specific
                // request parsing and are stored in session. On the second pass they come from
                // ptgtranid and ptgfee instead, and a blank or unparsable fee leaves 0.
                ordernumber = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetReferenceNumberFromRequest(provider, Request);
                fees = LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.GetFeeFromRequest(provider, Request);

                Session["CC_Wait_tranid"] = ordernumber;
                Session["CC_Wait_fee"] = fees.ToString();

                return RedirectToAction(action, controller);
            }

            ordernumber = ptgtranid;
            decimal.TryParse(ptgfee.NullSafeTrim(), out fees);

            // All three checks must pass, or the user is sent to the cart. The reference must be
            // non-blank and equal the token CartController derives from guid. The token must also
            // validate against the configured provider, password and full request URL.
            if (string.IsNullOrWhiteSpace(reference) || CartController.GetToken(guid) != reference || !LandmarkWeb.Models.ExternalCreditCard.ExternalCreditCard.ValidateToken(Main.Instance().GetSettingValue.WebExternalCreditCardProvider, Main.Instance().GetSettingValue.WebExternalCreditCardPassword, Request.Url.ToString(), token))
            {
                return RedirectToAction(@"Index", @"Cart");
            }

            MvcApplication.LogCreditCard(@"Processing", reference, guid, method, certified, username, token, ptgorderid, payprogcontrol, ptgprovider, waitcontinue, ptgtranid, ptgfee);

            // When the session's user name differs from username, that user is logged on with
            // SetByPass(true) and the session info is rebuilt before the order is processed; agent
            // id "0" is stored when there is no agent.
            var attemptLogOn = username != Convert.ToString(System.Web.HttpContext.Current.Session["userName"]);
            if (attemptLogOn)
            {
                var attempt = new LogOnModel { UserName = username };
                attempt.SetByPass(true);
                var logonAttempt = attempt.LogonUser();
                AccountController.SetUserSessionInfo(true, attempt.UserName, logonAttempt.UserId, logonAttempt.WebUserId, logonAttempt.Agent_ != null ? logonAttempt.Agent_.Id.ToString() : "0");
            }

            // certified is the JSON built in the post action: its Id selects the saved order, and
            // its other members feed CompleteTransaction. Being dynamic, a mismatched member
            // surfaces only at run time.
            dynamic purchase = JObject.Parse(certified);
            dynamic order = Main.Instance().OrderService.GetOrder(purchase.Id);
            dynamic success = CreditCardInformationModel.ProcessCreditCardPaymentExternal(order, ordernumber, false, fees, payprogcontrol);
            success.ExternalPayment = true;

            // Passes null for the model and receipt lines, which CompleteTransaction touches only
            // when external is false.
            return CompleteTransaction(null, purchase.subscriptionDesc, purchase.bankPurchaseQuantity, purchase.numberOfMonthsOrDayToBuy, purchase.bWillNeedNewRights, null, true);
        }

        /// <summary>
        /// Optionally reloads the cart, replaces the bank and adjusts the paid-to date, then copies
        /// that date to sub-accounts. After that it either builds, emails and shows a receipt or,
        /// for external payments, redirects to the account page. The model and sbReceiptMessages
        /// must be non-null unless external is true.
        /// </summary>
        private ActionResult CompleteTransaction(CreditCardInformationModel creditCardInformationModel, string subscriptionDesc, int bankPurchaseQuantity, int numberOfMonthsOrDayToBuy, bool bWillNeedNewRights, StringCollection sbReceiptMessages, bool external = false)
        {
            // An external return re-runs the web-user check, ignoring its result, before webUser
            // is used below.
            if (external)
                CheckForValidActiveWebUser();

            if (bWillNeedNewRights)
            {
                //This updates the search results with the new quantity on rights.
                UnloadAndReloadCart();
            }

            // Must come before UpdatedPaidToDateOfSubAccounts, which copies the master's freshly
            // saved PaidToDate.
            SetBank(subscriptionDesc, bankPurchaseQuantity, numberOfMonthsOrDayToBuy);

            UpdatedPaidToDateOfSubAccounts(webUser.Id);

            if (!external)
            {
                // Re-read so the receipt shows the PaidToDate that SetBank just saved rather than
                // the session copy.
                WebUser userFromDb = Main<WebUser>.GetById(webUser.Id);

                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Format("Subscription paid to {0}.", Convert.ToDateTime(userFromDb.PaidToDate).ToShortDateString()));
                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Empty);
                sbReceiptMessages.Add(string.Format("Sent to {0} on {1}.", userFromDb.Email, DateTime.Now.ToShortDateString()));

                TempData["redirectToAddress"] = UrlAccountInfo();

                string strSubject = string.Format("Subscription receipt from {0} County.", Main.Instance().GetSettingValue.GetCountyName());
                // Mail goes only to the address typed on the form, on a background thread; a blank
                // address skips it.
                if (!string.IsNullOrWhiteSpace(creditCardInformationModel.EmailAddress))
                {
                    Misc.SendEmailBackGroundThread(string.Empty, webUser.LastName, webUser.FirstName, creditCardInformationModel.EmailAddress, strSubject, CreditCardInformationModel.GetEmailMessageFromReceiptText(sbReceiptMessages), false);
                }

                return View(@"~/Views/SubscriberMaintenanceOnQuantity/SubscriberIndexOnQuantityReceipt.cshtml");
            }
            else
                return RedirectToAction("AccountInfo", "Account");
        }

        /// <summary>
        /// Runs only when sub-account subscriptions are free or subscriptions are quantity-based.
        /// Each active linked account then gets the master's PaidToDate and is saved, while
        /// inactive ones are left as they are. If the list includes the master's own id, that
        /// account is rewritten with its own date.
        /// </summary>
        public static void UpdatedPaidToDateOfSubAccounts(long masterID)
        {
            if (Main.Instance().GetSettingValue.MonthlySubAccountSubscriptionsAreFree() || Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
            {
                WebUser userMasterFromDb = Main<WebUser>.GetById(masterID);

                foreach (long userId in Main.Instance().OrderService.GetWebAccountUsersIds(userMasterFromDb.Id))
                {
                    WebUser userSubFromDb = Main<WebUser>.GetById(userId);
                    if (userSubFromDb.Active == true)
                    {
                        userSubFromDb.PaidToDate = userMasterFromDb.PaidToDate;
                        Main<WebUser>.Change(userSubFromDb);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a text list of the master's linked accounts and marks inactive ones. The master's
        /// own id is skipped but still counted, so numbering can have gaps: a master listed second
        /// gives entries 1 and 3. A NewLine entry precedes every id, the master's included.
        /// </summary>
        public static StringCollection GetListOfRelatedAccounts(long masterID)
        {
            StringCollection sbReceiptMessages = new StringCollection();
            WebUser userMasterFromDb = Main<WebUser>.GetById(masterID);
            sbReceiptMessages.Add(string.Format("Master Account {0} has the following subaccounts.", userMasterFromDb.Email));

            int i = 0;
            foreach (long userId in Main.Instance().OrderService.GetWebAccountUsersIds(userMasterFromDb.Id))
            {
                sbReceiptMessages.Add(Environment.NewLine);
                i++;
                WebUser userSubFromDb = Main<WebUser>.GetById(userId);

                if (masterID == userId)
                {

                }
                else
                {
                    if (userSubFromDb.Active == true)
                    {
                        sbReceiptMessages.Add(string.Format("     {0}.  {1}", i, userSubFromDb.Email));
                    }
                    else
                    {
                        sbReceiptMessages.Add(string.Format("     {0}.  {1} *** This account is inactive. *** ", i, userSubFromDb.Email));
                    }
                }
            }

            return sbReceiptMessages;
        }

        /// <summary>
        /// Removes every document from the user's cart and adds each back, and returns without
        /// change when the user check fails. Ids are copied out before any removal so the loop over
        /// Documents does not run while the cart changes. A negative or over-range SearchDocumentId
        /// makes Convert.ToUInt32 throw.
        /// </summary>
        private void UnloadAndReloadCart()
        {
            if (!CheckForValidActiveWebUser() || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return;
            }

            WebUser userFromDb = Main<WebUser>.GetById(webUser.Id);
            Order orderCart = Main.Instance().OrderService.GetWebUserCartOrder(userFromDb.Id);

            List<long> docIds = new List<long>();
            foreach (Document doc in orderCart.Documents)
            {
                docIds.Add(Convert.ToUInt32(doc.SearchDocumentId));
            }

            foreach (long docId in docIds)
            {
                Main.Instance().RemoveDocFromCart(orderCart, docId);
            }

            foreach (long docId in docIds)
            {
                Main.Instance().AddDocToCart(orderCart, docId, null, null, HttpContext);
            }
        }

        /// <summary>
        /// Replaces the bank rather than adding to it: the new quantity, after SetBankSpecialCase
        /// adjusts it, overwrites whatever remained. SetPaidtoDate then adjusts the stored paid-to
        /// date by reference using numberOfMonthsOrDayToBuy. The bank and date from before the
        /// change go to CaptureSubsciptionHistory.
        /// </summary>
        private void SetBank(string subscriptionDesc, int Quanity, int numberOfMonthsOrDayToBuy)
        {
            ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
            if (showViewThisImage != null)
            {
                Quanity = showViewThisImage.SetBankSpecialCase(subscriptionDesc, Quanity);
            }

            WebUser userFromDb = Main<WebUser>.GetById(webUser.Id);
            // Convert.ToInt32 of a null bank gives 0, which is then recorded as the unused bank.
            int subscriptionBank = Convert.ToInt32(userFromDb.SubscriptionBank);
            DateTime? paidToDate = userFromDb.PaidToDate;

            userFromDb.SubscriptionBank = Quanity;
            userFromDb.SubscriberLevel = 1;
            userFromDb.SubscriptionType = subscriptionDesc;

            // A null PaidToDate converts to DateTime.MinValue, and SetPaidtoDate starts from that
            // value.
            DateTime dtPaidToDate = Convert.ToDateTime(userFromDb.PaidToDate);

            if (showViewThisImage != null)
            {
                showViewThisImage.SetPaidtoDate(userFromDb.SubscriptionType, ref dtPaidToDate, numberOfMonthsOrDayToBuy);
            }

            userFromDb.PaidToDate = dtPaidToDate;
            Main<WebUser>.Change(userFromDb);
            CaptureSubsciptionHistory(userFromDb.Id, subscriptionBank, paidToDate);
        }

        /// <summary>
        /// Writes a history row holding the previous bank and paid-to date only when
        /// WebRecordSubscriptionHistory is on.
        /// </summary>
        public static void CaptureSubsciptionHistory(long masterAccountId, long? unUsedBank, DateTime? PaidToDate)
        {
            if (Main.Instance().GetSettingValue.WebRecordSubscriptionHistory)
            {
                SubscriptionHistory sub = SubscriptionHistory.CreateNew(masterAccountId, unUsedBank, PaidToDate);
                Main<SubscriptionHistory>.Change(sub);
            }
        }

        /// <summary>
        /// Adds Quanity to the bank, so the default -1 uses up one document and a positive value
        /// adds some back. The sentinel values 999999 and 888888, which GetSubscriptionMessage
        /// treats as unlimited, are never changed, and a null bank stays null.
        /// </summary>
        public static void DecrementBank(long webUserId, int Quanity = -1)
        {
            WebUser userFromDb = Main<WebUser>.GetById(webUserId);
            if (userFromDb.SubscriptionBank == 999999 || userFromDb.SubscriptionBank == 888888)
            {
                return;
            }

            userFromDb.SubscriptionBank += Quanity;
            Main<WebUser>.Change(userFromDb);
        }

        /// <summary>
        /// True only when quantity subscriptions are switched on and the user's bank is above zero
        /// with a paid-to date later than now; SubscriptionBank then holds the bank. When the
        /// feature is on but inactive for the user, SubscriptionMessage carries the log-off advice.
        /// With the feature off, the outs stay empty and 0.
        /// </summary>
        public static bool SubsriptionsAreBasedOnQuantitiesIsActiveForUser(long webUserId, out string SubscriptionMessage, out int SubscriptionBank)
        {
            bool bResult = false;

            SubscriptionMessage = string.Empty;
            SubscriptionBank = 0;

            if (Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantities())
            {
                WebUser userFromDB = Main<WebUser>.GetById(webUserId);
                if (userFromDB.SubscriptionBank != null && userFromDB.PaidToDate != null)
                {
                    if (userFromDB.SubscriptionBank > 0 && userFromDB.PaidToDate > DateTime.Now)
                    {
                        bResult = true;
                        SubscriptionBank = Convert.ToInt32(userFromDB.SubscriptionBank);
                    }
                }

                SubscriptionMessage = !bResult ? @"After purchase, Log Off then Log On to have full subscription rights." : string.Empty;
            }

            return bResult;
        }

        /// <summary>
        /// Charges the card or e-check through the model, then builds receipt lines for the order
        /// number, payer, purchase, duration and total. Exceptions from payment or from building
        /// the receipt are logged and added to nvRangeErrors rather than thrown.
        /// </summary>
        private StringCollection PayUsingCreditCard(Order subscriptionOrder, CreditCardInformationModel creditCardInformationModel, int bankPurchaseQuantity, int numberOfMonthsOrDayToBuy, decimal productCost, string subscriptionDesc)
        {
            // A count below 1 is raised to 1 so the duration and total lines never use zero.
            if (numberOfMonthsOrDayToBuy < 1)
            {
                numberOfMonthsOrDayToBuy = 1;
            }

            StringCollection sbReceiptMessages = new StringCollection();

            try
            {
                // Both session values are cleared first, so ValidateModelRange always receives
                // null for the send method here.
                Session[cPurchaseMustBeCertified] = null;
                Session[cSendDocumentMethodEmailOrUSPS] = null;

                if (CreditCardInformationModel.ValidateModelRange(creditCardInformationModel, Session[cSendDocumentMethodEmailOrUSPS]))
                {
                    try
                    {
                        CreditCardInformation creditCardInfo = CreditCardInformationModel.PopulateCardFields(creditCardInformationModel);
                        CreditCardInformationModel.ProcessCreditCardPayment(creditCardInformationModel, subscriptionOrder, creditCardInfo, true, true);
                    }
                    catch (Exception ex)
                    {
                        TraceLogging.LogInfo(@"ERROR: " + ex.ToString());
                        creditCardInformationModel.nvRangeErrors.Add(string.Empty, ex.Message);
                    }
                }

                string strPaymentType = creditCardInformationModel.CreditCardSelectedType.ToString().NullSafeTrimToLower();
                sbReceiptMessages.Add(string.Format("Order Number {0}.", subscriptionOrder.Id));
                sbReceiptMessages.Add(string.Empty);
                if (!strPaymentType.Equals(@"ECHECK", StringComparison.CurrentCultureIgnoreCase))
                {
                    sbReceiptMessages.Add(string.Format("Credit Card used for subscription purchase by {0} {1}.", webUser.FirstName, webUser.LastName));
                }
                else
                {
                    sbReceiptMessages.Add(string.Format(@"ECheck used for subscription purchase by {0} {1}.", webUser.FirstName, webUser.LastName));
                }

                sbReceiptMessages.Add(string.Empty);

                int dummy = 0;
                // A numeric subscriptionDesc means a plain bank of documents. Anything else is
                // named by the first keyword that matches, with 'premium plus' tested before
                // 'premium' so the longer name wins; a generic unlimited line is used when none
                // match.
                bool isNumeric = Int32.TryParse(subscriptionDesc, out dummy);
                if (!isNumeric)
                {
                    sbReceiptMessages.Add(string.Empty);
                    string strMessage = string.Format("Unlimited bank purchased for {0}", productCost.ToString("C"));
                    if (subscriptionDesc.ToLower().Contains(@"corporate"))
                    {
                        strMessage = string.Format("Unlimited corporate bank purchased for {0}", productCost.ToString("C"));
                    }
                    else
                        if (subscriptionDesc.ToLower().Contains(@"day pass"))
                    {
                        strMessage = string.Format("Day Pass bank purchased for {0}", productCost.ToString("C"));
                    }
                    else
                            if (subscriptionDesc.ToLower().Contains(@"professional"))
                    {
                        strMessage = string.Format("Professional bank purchased for {0}", productCost.ToString("C"));
                    }
                    else
                                if (subscriptionDesc.ToLower().Contains(@"premium plus"))
                    {
                        strMessage = string.Format("Premium Plus bank purchased for {0}", productCost.ToString("C"));
                    }
                    else

                                if (subscriptionDesc.ToLower().Contains(@"premium"))
                    {
                        strMessage = string.Format("Premium bank purchased for {0}", productCost.ToString("C"));
                    }

                                sbReceiptMessages.Add(strMessage);

                    if (creditCardInformationModel.UnlimitedFTPMessageCheckbox)
                    {
                        sbReceiptMessages.Add(string.Empty);
                        sbReceiptMessages.Add(string.Format(@"Unlimited FTP purchased for {0}", creditCardInformationModel.UnlimitedFTPAmount().ToString("C")));
                    }
                }

                if (isNumeric)
                {
                    sbReceiptMessages.Add(string.Format(@"Bank of {0}, purchased for {1}", bankPurchaseQuantity, productCost.ToString("C")));
                }

                sbReceiptMessages.Add(string.Empty);

                // Shows 12 months whenever annual subscriptions are on, otherwise the bought
                // count; a Day Pass shows days instead.
                string strDuration = string.Format("Duration of subscription is {0} months.", Main.Instance().GetSettingValue.GetUseAnnualSubscription ? 12 : numberOfMonthsOrDayToBuy);
                if (subscriptionDesc.ToLower().Contains(@"day pass"))
                    strDuration =string.Format("Duration of subscription is {0} day.", numberOfMonthsOrDayToBuy);

                sbReceiptMessages.Add(strDuration);
                sbReceiptMessages.Add(string.Empty);
                // The total is the model's amount plus fee times the count; for example, 10.50 for
                // 3 months prints 31.50 in currency format.
                sbReceiptMessages.Add(string.Format("Total purchase with fees is {0}.", (creditCardInformationModel.AmountPlusFee() * numberOfMonthsOrDayToBuy).ToString(@"C")));

                int intCartItemOwnershipRemaining = 0;
                string strCartOwnership = string.Empty;
                // Checked after payment: if the subscription is still not active for the user, the
                // log-off advice is appended to the receipt.
                bool bResult3 = SubsriptionsAreBasedOnQuantitiesIsActiveForUser(webUser.Id, out strCartOwnership, out intCartItemOwnershipRemaining);
                if (!bResult3)
                {
                    sbReceiptMessages.Add(string.Empty);
                    sbReceiptMessages.Add(string.Empty);
                    sbReceiptMessages.Add(strCartOwnership);
                }
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo(@"ERROR: " + ex.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            return sbReceiptMessages;
        }

        /// <summary>
        /// Builds status text from the session's webUser, not the database. It shows the paid-to
        /// date and bank while active, or an expiry reason once the date has passed or the bank is
        /// empty. The status stays empty when PaidToDate is null or SubscriberLevel is below 1. The
        /// expiry a purchase made today would get is always appended.
        /// </summary>
        public string GetSubscriptionMessage()
        {
            string sbSubcriptionMessage = string.Empty;

            DateTime dtPaidToDate = Convert.ToDateTime(webUser.PaidToDate);

            if (webUser.SubscriberLevel > 0)
            {
                // Active requires both a future paid-to date and a positive bank; the sentinels
                // 999999 and 888888 print as unlimited.
                if (dtPaidToDate > DateTime.Now && webUser.SubscriptionBank > 0)
                {
                    if (webUser.SubscriptionBank == 999999 || webUser.SubscriptionBank == 888888)
                    { sbSubcriptionMessage = string.Format("Unlimited Subscription Paid To {0}.", dtPaidToDate); }
                    else
                        sbSubcriptionMessage = string.Format("Subscription Paid To {0}. Bank {1}. A new subscription will end this subscription.", dtPaidToDate, webUser.SubscriptionBank);
                }
                else
                {
                    // An empty bank is reported first, even when the date has also passed.
                    if (webUser.SubscriptionBank < 1)
                    {
                        sbSubcriptionMessage = @"Subscription Expired because the bank is empty. ";
                    }
                    else
                    {
                        if (webUser.SubscriptionBank == 999999 || webUser.SubscriptionBank == 888888)
                        { sbSubcriptionMessage = string.Format("Subscription Expired on {0} ", dtPaidToDate.ToShortDateString()); }
                        else
                            sbSubcriptionMessage = string.Format("Subscription Expired on {0} with remaining bank of {1}. ", dtPaidToDate.ToShortDateString(), Convert.ToInt32(webUser.SubscriptionBank));
                    }
                }
            }

            if (webUser.PaidToDate == null)
            {
                sbSubcriptionMessage = string.Empty;
            }

            ShowViewThisImage showViewThisImage = ShowViewThisImage.GetShowViewThisImage(Session);
            int minMonthsPerTransaction = 0;
            int dayIndex = 0;

            if (showViewThisImage != null)
            {
                showViewThisImage.MonthsToBuy(webUser.SubscriptionType, 1, out minMonthsPerTransaction, out dayIndex);
            }

            // MonthsToBuy for one unit supplies months and days. For example, 1 month and 0 days
            // gives today plus one month and one day; without ShowViewThisImage the date is
            // tomorrow.
            sbSubcriptionMessage += string.Format("  A subcription purchased today will expire on {0}.", DateTime.Now.AddMonths(minMonthsPerTransaction).AddDays(dayIndex + 1).ToShortDateString());

            if (webUser.SubscriberLevel < 1)
            {
                sbSubcriptionMessage += @" After purchase, Log Off then Log On to have full subscription rights.";
            }

            return sbSubcriptionMessage;
        }

        /// <summary>
        /// Pays from the agent's escrow balance. monthsToBuy receives the purchased quantity and is
        /// applied to the order again with SetMonthsToSubscribe before the balance check. An
        /// insufficient balance records an error and skips the payment.
        /// </summary>
        private StringCollection PayUsingEscrow(Order subscriptionOrder, CreditCardInformationModel creditCardInformationModel, int monthsToBuy, int numberOfMonthsOrDayToBuy, decimal monthyFee)
        {
            if (numberOfMonthsOrDayToBuy < 1)
            {
                numberOfMonthsOrDayToBuy = 1;
            }

            StringCollection sbReceiptMessages = new StringCollection();

            Main.Instance().SetMonthsToSubscribe(subscriptionOrder, monthsToBuy);

            bool canPayWithEscrow = CartCheckOutModel.AgentCanPayCartWithEscrow(subscriptionOrder);
            if (!canPayWithEscrow)
            {
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Insufficient balance for purchase.");
            }

            try
            {
                bool bResult = false;
                if (creditCardInformationModel.nvRangeErrors.Count == 0)
                {
                    bResult = CartCheckOutModel.PayUsingEscrow(subscriptionOrder);
                }

                // Only a failed payment with no earlier error returns early. After an
                // insufficient-balance error the receipt lines are still built, and the post
                // action discards them once it sees the error.
                if (!bResult && creditCardInformationModel.nvRangeErrors.Count == 0)
                {
                    creditCardInformationModel.nvRangeErrors.Add(string.Empty, "Payment by escrow failed.");
                    return sbReceiptMessages;
                }

                sbReceiptMessages.Add(string.Format("Escrow used for subscription purchase by {0} {1}.", webUser.FirstName, webUser.LastName));

                sbReceiptMessages.Add(string.Empty);
                // Annual mode prints the fee as an annual fee followed by a duration line;
                // otherwise it prints months and the fee per month.
                if (!Main.Instance().GetSettingValue.GetUseAnnualSubscription)
                {
                    sbReceiptMessages.Add(string.Format("Months purchased {0}.  Fee per month {1}.", monthsToBuy, monthyFee.ToString(@"C")));
                }
                else
                {
                    sbReceiptMessages.Add(string.Format("Annual subscription fee {0}.", monthyFee.ToString(@"C")));
                    sbReceiptMessages.Add(string.Empty);
                    sbReceiptMessages.Add(string.Format("Duration of subscription is {0} months.", numberOfMonthsOrDayToBuy));
                }

                sbReceiptMessages.Add(string.Empty);
                // The total is Amount, the bare chosen cost set in the post action, times the
                // count; for example, 18 for 2 months gives 36.
                sbReceiptMessages.Add(string.Format("Total purchase {0}.", (creditCardInformationModel.Amount * numberOfMonthsOrDayToBuy).ToString(@"C")));
            }
            catch (Exception ex)
            {
                TraceLogging.LogInfo(@"ERROR: " + ex.ToString());
                creditCardInformationModel.nvRangeErrors.Add(string.Empty, ex.Message);
            }

            return sbReceiptMessages;
        }
    }
}
