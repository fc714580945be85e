/*
 * Lets a signed-in master account manage its sub-accounts and buy months for them, paid from
 * escrow or by card. The GET index action builds a fresh SubAccountMaintenanceModel, or restores
 * one passed through TempData, then adds fees and settings to ViewBag. The POST update action
 * saves the form, then either stores sub-account details or runs PaymentRequired and
 * MakePaymentForEachSubAccount. Errors collect in the model's two nvRangeErrors collections and
 * are copied into ModelState by ReportErrors. When any error exists, or the button is
 * "calculateandupdate", the model goes back to the index action through TempData. Otherwise a
 * receipt email is sent on a background thread and the receipt view is shown.
 */
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Content.Misc;
using LandmarkWeb.Controllers;
using LandmarkWeb.Models;
using LandmarkWeb.Models.ECommerce;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Mvc;

namespace LandmarkWeb.Controllers
{
    public class SubAccountMaintenanceController : _FenrizaBaseController
    {
        /// <summary>
        /// Fills ViewBag for the index view. productTotal is the escrow figure and creditCardCharge
        /// is the card figure. Callers pass the model's Amount as the first and the GetTotalFees
        /// result as the second. It also resets two session flags, so it has side effects beyond
        /// the view data.
        /// </summary>
        private void LoadViewBag(decimal productTotal, decimal creditCardCharge, StringCollection sbReceiptMessages, int MaxMonthsThatCanBePurchased, bool WantReceiptEmail)
        {
            // The fixed text is HTML with &nbsp; spacing, for display in the view.
            // creditCardChargeInDollars keeps the plain decimal text without a currency symbol.
            ViewBag.productTotal = String.Format("&nbsp; &nbsp; Escrow Total {0}", productTotal.ToString("C"));
            ViewBag.creditCardCharge = String.Format("&nbsp; &nbsp; Credit Card Total {0}", creditCardCharge.ToString("C"));
            ViewBag.creditCardChargeInDollars = creditCardCharge.ToString();
            string strLegalSubAccounts = "";
            // The legal text holds a "[MaxSubAccountsPerMaster]" token, which is replaced with the
            // configured maximum. For example, a setting of 5 turns the token into "5".
            strLegalSubAccounts = Main.Instance().GetSettingValue.GetLegalSubAccounts().Replace(
                        "[MaxSubAccountsPerMaster]",
                        Main.Instance().GetSettingValue.GetMaxSubAccountsPerMaster().ToString());
            ViewBag.LegalSubAccounts = strLegalSubAccounts;
            ViewBag.ReceiptMessages = sbReceiptMessages;
            ViewBag.MaxMonthsThatCanBePurchased = MaxMonthsThatCanBePurchased;
            ViewBag.ShowWebLogon = Main.Instance().GetSettingValue.GetShowWebLogon();
            ViewBag.ECommerce = SetECommerce();
            ViewBag.WantReceiptEmail = WantReceiptEmail;
            // PayUsingCreditCard passes this session value to ValidateModelRange. Each call here
            // resets it to false, together with the certified-purchase flag.
            Session[cSendDocumentMethodEmailOrUSPS] = false;
            Session[cPurchaseMustBeCertified] = false;
        }
        // NOTE.  We cannot use the errors from 
        //  this.ModelState AddModelError, it only shows the last one.
        //  ViewData.ModelState.AddModelError
        private bool ReportErrors(SubAccountMaintenanceModel subAccountMaintenanceModel)
        {
            // Copies both error collections, the sub-account one and then the card one, into
            // ModelState so the view can show every message. The result is true when either
            // collection has at least one entry.
            bool anyErrors = false;
            // Set up error messages
            for (int nvcIndex = 0;
                nvcIndex < subAccountMaintenanceModel.nvRangeErrors.Count;
                nvcIndex++)
            {
                anyErrors = true;
                // Each entry's key becomes the ModelState key. Entries added elsewhere in this
                // controller use string.Empty, which in MVC makes them model-level errors rather
                // than errors tied to a field.
                ModelState.AddModelError(subAccountMaintenanceModel.nvRangeErrors.GetKey(nvcIndex),
                    subAccountMaintenanceModel.nvRangeErrors.Get(nvcIndex));
            }

            for (int nvcIndex = 0;
                    nvcIndex < subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Count;
                    nvcIndex++)
            {
                anyErrors = true;
                ModelState.AddModelError(subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.GetKey(nvcIndex),
                    subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Get(nvcIndex));
            }
            // Both callers ignore this value and count errors themselves from the two collections.
            return anyErrors;
        }

        // GET:  SubAccountMaintenanceIndex
        [HttpGet]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        public ActionResult SubAccountMaintenanceIndex()
        {
            // The same guard opens every action. A user who fails the active check, or a missing
            // "AllowAnonymousShoppingCart" application entry, sends the request to logon.
            if (!CheckForValidActiveWebUser()
                || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            // If TempData contains information then we come back from puchasing a credit card - email or ecommerce error.
            string redirectString = RedirectToTempDataIfDefined();
            // A non-empty string from TempData takes priority over rendering. This is how the
            // POST's "~/Account/AccountInfo" target is followed after a finished purchase.
            if (redirectString != String.Empty) return Redirect(redirectString);

            SubAccountMaintenanceModel tmpSubAccountMaintenanceModel = null;
            // The POST action stores the model here when it found errors or the button was
            // "calculateandupdate". The posted sub-accounts and errors are then redisplayed
            // instead of being reloaded from storage.
            if (TempData["subAccountMaintenanceModel"] != null)
            {
                // Filter out PreventDuplicateRequestAttribute Filter, we come back from a credit card entry.
                Session["LastProcessedToken"] = "Reset_PreventDuplicateRequestAttribute";
                // Card defaults are reloaded from the web user on the restored model as well, so
                // those fields show the user's saved values again.
                tmpSubAccountMaintenanceModel = (SubAccountMaintenanceModel)TempData["subAccountMaintenanceModel"];
                // Falling here when credit card entered correctly.  passed back.
                tmpSubAccountMaintenanceModel.creditCardInformationModel.LoadDefaultsFromWebUser(
                       webUser,
                       webUser.Email);
            }
            else
            {
                // This is set on the CreditCardInformationModel type, not on the instance, so the
                // setting is shared by every model. It is refreshed only when no model comes back
                // through TempData.
                CreditCardInformationModel.AllowECheckPayments = Main.Instance().GetSettingValue.GetAllowECheckOnWeb();
                // reset items
                tmpSubAccountMaintenanceModel = new SubAccountMaintenanceModel();
                tmpSubAccountMaintenanceModel.creditCardInformationModel.LoadDefaultsFromWebUser(
                        webUser,
                        webUser.Email);
                string sbMessages;
                // The messages LoadSubAccounts returns through sbMessages are not shown or stored.
                tmpSubAccountMaintenanceModel.LoadSubAccounts(webUser, out sbMessages);
            }

            decimal totalFee = 0.00m;
            // GetTotalFees computes the charge for this web user. LoadViewBag shows it as the
            // "Credit Card Total", while the model's Amount is shown as the "Escrow Total".
            tmpSubAccountMaintenanceModel.GetTotalFees(out totalFee, webUser.Id);
            LoadViewBag(tmpSubAccountMaintenanceModel.creditCardInformationModel.Amount,
                totalFee, new StringCollection(), tmpSubAccountMaintenanceModel.MasterAccountMonthBalance,
                Convert.ToBoolean(webUser.WantReceiptEmail));
            // Puts any errors carried by a model restored from TempData into ModelState before
            // rendering.
            ReportErrors(tmpSubAccountMaintenanceModel);
            return View("~/Views/Account/SubAccountMaintenanceIndex.cshtml", tmpSubAccountMaintenanceModel);
        }

        /// <summary>
        /// A GET to the update address runs only the guard and the TempData redirect check. It then
        /// renders the index view with no model.
        /// </summary>
        [HttpGet]
        public ActionResult SubAccountMaintenanceUpdate()
        {
            if (!CheckForValidActiveWebUser()
                   || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }

            // If TempData contains information then we come back from puchasing a credit card - email or ecommerce error.
            string redirectString = RedirectToTempDataIfDefined();
            if (redirectString != String.Empty) return Redirect(redirectString);
            return View("~/Views/Account/SubAccountMaintenanceIndex.cshtml");
        }

        /// <summary>
        /// The duplicate-request filter is the one the index action resets through
        /// Session["LastProcessedToken"] when a model comes back from TempData.
        /// </summary>
        [HttpPost]
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "None")]
        [ValidateAntiForgeryToken]
        [PreventDuplicateRequest]
        public ActionResult SubAccountMaintenanceUpdate(SubAccountMaintenanceModel subAccountMaintenanceModel,
            List<SubAccount> subAccounts, FormCollection fc)
        {
            if (!CheckForValidActiveWebUser()
                || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }
            // Processing continues even when model binding failed. Binding errors are kept by
            // copying them into nvRangeErrors, which travels through TempData where ModelState
            // would not.
            if (!ModelState.IsValid)
            {
                // Binding errors are copied only when the model has no range errors yet. They are
                // added with an empty key, so they become model-level messages.
                if (subAccountMaintenanceModel.nvRangeErrors.Count == 0)
                {
                    foreach (ModelState modelState in ViewData.ModelState.Values)
                    {
                        foreach (ModelError error in modelState.Errors)
                        {
                            subAccountMaintenanceModel.nvRangeErrors.Add(string.Empty, error.ErrorMessage);
                        }
                    }
                }
            }

            // The receipt-email preference is saved before the button is examined, so it is stored
            // for every button, including ones that end with errors.
            UpdateParentAccount(fc);
            string        buttonClicked = GetNameOfButtonClicked();
            subAccountMaintenanceModel.subAccountsExisting = subAccounts;

            StringCollection sbReceiptMessages = new StringCollection();
            int totalErrors = 0;
            // Buttons are matched by name prefix. For "nopayment" with no errors, control falls
            // through to the receipt view and email, and the receipt lists the related accounts
            // returned at 164.
            if (buttonClicked.StartsWith("nopayment")
                || buttonClicked.StartsWith("calculateandupdate"))
            {
                subAccountMaintenanceModel.AddUpdateSubAccounts(webUser);
                // Paid-to dates are refreshed after the sub-accounts are added or updated and
                // before validation. The validation and the related-account list then see the
                // updated records.
                SubscriberMaintenanceOnQuantityController.UpdatedPaidToDateOfSubAccounts(webUser.Id);
                subAccountMaintenanceModel.ValidateModelRangeSubAccountDetails(webUser);
                sbReceiptMessages = SubscriberMaintenanceOnQuantityController.GetListOfRelatedAccounts(webUser.Id);
                // The error count covers both collections. A non-zero count sends the model back
                // to the index through TempData.
                totalErrors = subAccountMaintenanceModel.nvRangeErrors.Count + subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Count;
            }
            else
            if (buttonClicked.StartsWith("pay"))
            {
                // PaymentRequired validates, pays and builds the receipt lines. It returns the
                // total fee, which LoadViewBag passes through as the card figure, and the error
                // count, which decides the redirect below.
                PaymentRequired(subAccountMaintenanceModel, fc, buttonClicked, out decimal totalFee,
                     out sbReceiptMessages, out totalErrors);
                LoadViewBag(subAccountMaintenanceModel.creditCardInformationModel.Amount,
                     totalFee, sbReceiptMessages, subAccountMaintenanceModel.MasterAccountMonthBalance, true);
            }

            ReportErrors(subAccountMaintenanceModel);
            // A button matching none of the prefixes leaves totalErrors at 0 and the message list
            // empty, so it also reaches the receipt path.
            if (totalErrors > 0
                || buttonClicked == "calculateandupdate")
            {
                // Passing the model through TempData and redirecting lets the index action
                // redisplay the posted data and errors. A refresh of the resulting page repeats
                // only that GET.
                TempData["subAccountMaintenanceModel"] = subAccountMaintenanceModel;
                return RedirectToAction("SubAccountMaintenanceIndex", "SubAccountMaintenance");
            }

            // Purchase Done
            TempData["redirectToAddress"] = String.Format("~/Account/AccountInfo");
            string emailSubject = String.Format("Subscription receipt from {0} County.", Main.Instance().GetSettingValue.GetCountyName());
            // The receipt lines become the email body. The email is sent on a background thread,
            // so the receipt view does not wait for it.
            Misc.SendEmailBackGroundThread(String.Empty, webUser.LastName, webUser.FirstName, webUser.Email,
                emailSubject, CreditCardInformationModel.GetEmailMessageFromReceiptText(sbReceiptMessages), false);

            return View("~/Views/Account/SubAccountMaintenanceIndexReceipt.cshtml");
        }

        /// <summary>
        /// Runs the payment steps in a fixed order. Sub-accounts are saved first, card fields are
        /// refreshed from the form, the total is computed, both validations run, and then payment
        /// is made. Payment is skipped for each sub-account while any validation error exists, so
        /// the validations must come before MakePaymentForEachSubAccount.
        /// </summary>
        private void PaymentRequired(SubAccountMaintenanceModel subAccountMaintenanceModel, FormCollection fc,
            string buttonClicked, out decimal creditCardCharge, out StringCollection sbReceiptMessages, out int totalErrors)
        {
            if (!buttonClicked.StartsWith("pay"))
            {
                subAccountMaintenanceModel.creditCardInformationModel.LoadDefaultsFromWebUser(
                    webUser,
                    webUser.Email);
            }

            // Check for any errors in username entry, remove errors if present
            if (subAccountMaintenanceModel.AddUpdateSubAccounts(webUser))
            {
                // sbMessages is lost from then on, not stored yet...
            }

            // Clear these out.
            CorrectCreditCardModelState(subAccountMaintenanceModel, fc);

            creditCardCharge = 0.00m;
            // The out parameter must be assigned on every path, so it is set to zero before
            // GetTotalFees writes the actual charge.
            subAccountMaintenanceModel.GetTotalFees(out creditCardCharge, webUser.Id);
            subAccountMaintenanceModel.ValidateModelRangeSubAccountDetails(webUser);
            subAccountMaintenanceModel.ValidateModelRangeCreditCardOrECheckDetails(fc, buttonClicked, webUser.Id);
            sbReceiptMessages = MakePaymentForEachSubAccount(subAccountMaintenanceModel, buttonClicked);
            // Inserting at index 0 puts the master account line before the "Payment by ..." header
            // that MakePaymentForEachSubAccount adds first.
            sbReceiptMessages.Insert(0, "Master Account " + webUser.Email + Environment.NewLine + Environment.NewLine);
            // The count is taken after payment, so payment failures added to either collection
            // also send the model back to the index.
            totalErrors = subAccountMaintenanceModel.nvRangeErrors.Count + subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Count;

        }

        /// <summary>
        /// Each ModelState entry is removed so the view renders the values set on the model here
        /// rather than the attempted posted values. Most form keys carry an "id" prefix that some
        /// of the removed ModelState keys do not.
        /// </summary>
        private void CorrectCreditCardModelState(SubAccountMaintenanceModel subAccountMaintenanceModel,
                FormCollection fc )
        {
            object objValue = null;

            // The flag defaults to false because an unchecked checkbox is not posted. Only a
            // present value, converted by GetBooleanValueFromCheckBox, can set it.
            ModelState.Remove("CreditCardUserAcknowledgedFee");
            subAccountMaintenanceModel.creditCardInformationModel.CreditCardUserAcknowledgedFee = false;
            objValue = fc["CreditCardUserAcknowledgedFee"];
            if (objValue != null)
            {
                // Input Control, takes any value, so we need to sanitize it.
                subAccountMaintenanceModel.creditCardInformationModel.CreditCardUserAcknowledgedFee =
                Misc.GetBooleanValueFromCheckBox(objValue.ToString().NullSafeTrim());
            }

            //Once user pushes back button the text boxes are blank, we need to prevent this but allow the post to
            // show the credit card with correct information.
            ModelState.Remove("CardNumber");
            if (fc["idCardNumber"] != null) subAccountMaintenanceModel.creditCardInformationModel.CardNumber = fc["idCardNumber"].ToString().NullSafeTrim();

            ModelState.Remove("idCVV");
            if (fc["idCVV"] != null) subAccountMaintenanceModel.creditCardInformationModel.CVV = fc["idCVV"].ToString().NullSafeTrim();

            ModelState.Remove("idFirstName");
            if (fc["idFirstName"] != null) subAccountMaintenanceModel.creditCardInformationModel.FirstName = fc["idFirstName"].ToString().NullSafeTrim();

            ModelState.Remove("idLastName");
            if (fc["idLastName"] != null) subAccountMaintenanceModel.creditCardInformationModel.LastName = fc["idLastName"].ToString().NullSafeTrim();

            ModelState.Remove("idZipCode");
            if (fc["idZipCode"] != null) subAccountMaintenanceModel.creditCardInformationModel.ZipCode = fc["idZipCode"].ToString().NullSafeTrim();

            ModelState.Remove("idPhoneNumber");
            if (fc["idPhoneNumber"] != null) subAccountMaintenanceModel.creditCardInformationModel.PhoneNumber = fc["idPhoneNumber"].ToString().NullSafeTrim();

            ModelState.Remove("idCreditCardSelectedTypeAsString");
            if (fc["idCreditCardSelectedTypeAsString"] != null)
                subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedTypeAsString = fc["idCreditCardSelectedTypeAsString"].ToString().NullSafeTrim();

            ModelState.Remove("CreditCardSelectedType");
            // The enum comes from CreditCardSelectedTypeAsString, set just above, not from the
            // posted "CreditCardSelectedType" value, so this step must follow that one. If
            // "idCreditCardSelectedTypeAsString" was absent, the model's earlier text is used.
            if (fc["CreditCardSelectedType"] != null)
                subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedType =
                CreditCard.TextToEnum(subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedTypeAsString);

            ModelState.Remove("idCreditCardSelectedExpMonth");
            if (fc["idCreditCardSelectedExpMonth"] != null) subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedExpMonth = fc["idCreditCardSelectedExpMonth"].ToString().NullSafeTrim();

            ModelState.Remove("idCreditCardSelectedExpYear");
            if (fc["idCreditCardSelectedExpYear"] != null) subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedExpYear = fc["idCreditCardSelectedExpYear"].ToString().NullSafeTrim();

            ModelState.Remove("EmailAddress");
            if (fc["EmailAddress"] != null) subAccountMaintenanceModel.creditCardInformationModel.EmailAddress = fc["EmailAddress"].ToString().NullSafeTrim();

            ModelState.Remove("EmailAddressConfirm");
            if (fc["EmailAddressConfirm"] != null) subAccountMaintenanceModel.creditCardInformationModel.EmailAddressConfirm = fc["EmailAddressConfirm"].ToString().NullSafeTrim();

            ModelState.Remove("AccountHolder");
            if (fc["AccountHolder"] != null) subAccountMaintenanceModel.creditCardInformationModel.AccountHolder = fc["AccountHolder"].ToString().NullSafeTrim();

            ModelState.Remove("BankName");
            if (fc["BankName"] != null) subAccountMaintenanceModel.creditCardInformationModel.BankName = fc["BankName"].ToString().NullSafeTrim();

            ModelState.Remove("ABARoutingNumber");
            if (fc["ABARoutingNumber"] != null) subAccountMaintenanceModel.creditCardInformationModel.ABARoutingNumber = fc["ABARoutingNumber"].ToString().NullSafeTrim();

            ModelState.Remove("AccountNumber");
            if (fc["AccountNumber"] != null) subAccountMaintenanceModel.creditCardInformationModel.AccountNumber = fc["AccountNumber"].ToString().NullSafeTrim();

            ModelState.Remove("Address1");
            if (fc["Address1"] != null) subAccountMaintenanceModel.creditCardInformationModel.Address1 = fc["Address1"].ToString().NullSafeTrim();

            ModelState.Remove("Address2");
            if (fc["Address2"] != null) subAccountMaintenanceModel.creditCardInformationModel.Address2 = fc["Address2"].ToString().NullSafeTrim();
        }

        /// <summary>
        /// Runs the same guard and then redirects to the account information page of
        /// AccountWebUser.
        /// </summary>
        public ActionResult ReturnToAccountInfo()
        {
            if (!CheckForValidActiveWebUser()
                || HttpContext.Application["AllowAnonymousShoppingCart"] == null)
            {
                return GoLogon();
            }
            return RedirectToAction("AccountInfoWebUser", "AccountWebUser");
        }

        /// <summary>
        /// Builds the receipt lines while paying each sub-account in subAccountsBuyingMonths. It
        /// does this only for buttons starting with "pay"; any other button returns an empty
        /// collection.
        /// </summary>
        private StringCollection MakePaymentForEachSubAccount(SubAccountMaintenanceModel subAccountMaintenanceModel,
           string buttonClicked)
        {
            StringCollection sbReceiptMessages = new StringCollection();

            if (buttonClicked.StartsWith("pay"))
            {
                // An amount below one cent adds an error. The error check at the top of the loop
                // then skips every sub-account, so nothing is paid.
                if (subAccountMaintenanceModel.creditCardInformationModel.Amount < Convert.ToDecimal(.01))
                {
                    subAccountMaintenanceModel.nvRangeErrors.Add(string.Empty, "Error:  Invalid purchase amount.");
                }
                foreach (SubAccount subAccount in subAccountMaintenanceModel.subAccountsBuyingMonths)
                {
                    // The count is rechecked on each pass, so the first failing payment stops
                    // payment for every later sub-account. The loop still runs to the end.
                    int totalErrors = subAccountMaintenanceModel.nvRangeErrors.Count + subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Count;
                    if (totalErrors > 0)
                    {
                        continue;
                    }

                    WebUser webUserSubAccount = Main.Instance().GetWebUserByEmail(subAccount.Email);
                    // Creates an order for the sub-account's web user, found by email, covering
                    // MonthsToPurchase months.
                    Order order = Main.Instance().OrderService.GetWebSubUserMonthlyOrder(webUserSubAccount.Id,
                    Convert.ToInt32(subAccount.MonthsToPurchase));
                    if (buttonClicked == "payescrow")
                    {
                        // The header is added only while the list is empty, so it becomes entry 0.
                        // With one entry, PayUsingEscrow knows it is handling the first
                        // sub-account.
                        if (sbReceiptMessages.Count == 0) sbReceiptMessages.Add("Payment by Escrow:" + Environment.NewLine);
                        PayUsingEscrow(order, subAccountMaintenanceModel, sbReceiptMessages);
                    }

                    // "paycreditcart" must match the button name exactly. ECheck is told apart by
                    // the selected card type, not by a separate button.
                    if (buttonClicked == "paycreditcart")
                    {
                        string creditCardType = "Payment by Credit Card:";
                        if (subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedType ==
                            CreditCard.eCreditCardType.ECHECK)
                        {
                            creditCardType = "Payment by ECheck:";
                        }
                        creditCardType = creditCardType + Environment.NewLine;
                        if (sbReceiptMessages.Count == 0)
                        {
                            sbReceiptMessages.Add(creditCardType);
                        }
                        PayUsingCreditCard(order, subAccountMaintenanceModel, sbReceiptMessages);
                    }
                    // This line is added after the payment call whether or not that call added an
                    // error.
                    sbReceiptMessages.Add(string.Format("User {0},   Months Purchased {1}. {2}", subAccount.Email, subAccount.MonthsToPurchase, 
                        Environment.NewLine));
                }
                // An empty entry separates the per-user lines from the totals.
                sbReceiptMessages.Add(string.Empty);
                if (buttonClicked == "payescrow")
                {
                    sbReceiptMessages.Add(String.Format("Total escrow purchase {0}", subAccountMaintenanceModel.creditCardInformationModel.Amount.ToString("C")));
                }
                if (buttonClicked == "paycreditcart")
                {
                    if (subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedType !=
                        CreditCard.eCreditCardType.ECHECK)
                    {
                        sbReceiptMessages.Add(string.Format("Total credit card purchase {0}", subAccountMaintenanceModel.creditCardInformationModel.Amount.ToString("C")));
                        // The fee line appears only when AmountPlusFee differs from Amount. For
                        // example, an Amount of 20.00 with a 0.60 fee adds "Total purchase +
                        // credit card Fee = $20.60.", formatted with the "C" currency format.
                        if (subAccountMaintenanceModel.creditCardInformationModel.Amount != subAccountMaintenanceModel.creditCardInformationModel.AmountPlusFee())
                        {
                            sbReceiptMessages.Add(Environment.NewLine);
                            sbReceiptMessages.Add(string.Format("Total purchase + credit card Fee = {0}.", subAccountMaintenanceModel.creditCardInformationModel.AmountPlusFee().ToString("C")));
                        }
                    }
                    if (subAccountMaintenanceModel.creditCardInformationModel.CreditCardSelectedType ==
                        CreditCard.eCreditCardType.ECHECK)
                    {
                        sbReceiptMessages.Add(string.Format("ECheck card purchase {0}", subAccountMaintenanceModel.creditCardInformationModel.Amount.ToString("C")));
                        if (subAccountMaintenanceModel.creditCardInformationModel.Amount != subAccountMaintenanceModel.creditCardInformationModel.AmountPlusFee())
                        {
                            sbReceiptMessages.Add(Environment.NewLine);
                            sbReceiptMessages.Add(string.Format("Total purchase + ECheck Fee {0}.", subAccountMaintenanceModel.creditCardInformationModel.AmountPlusFee().ToString("C")));
                        }
                    }
                }
            }
            return sbReceiptMessages;
        }


        /// <summary>
        /// Charges one order with the model's card data, but only after ValidateModelRange passes.
        /// Any exception is logged and its message is added to the sub-account errors, which stops
        /// later payments in the loop. The receipt list is returned unchanged.
        /// </summary>
        private StringCollection PayUsingCreditCard(Order order, SubAccountMaintenanceModel subAccountMaintenanceModel,
            StringCollection sbReceiptMessages)
        {
            try
            {
                if (CreditCardInformationModel.ValidateModelRange(subAccountMaintenanceModel.creditCardInformationModel,
                    Session[cSendDocumentMethodEmailOrUSPS]))
                {
                    try
                    {
                        var cardInformation = CreditCardInformationModel.PopulateCardFields(subAccountMaintenanceModel.creditCardInformationModel);
                        CreditCardInformationModel.ProcessCreditCardPayment(subAccountMaintenanceModel.creditCardInformationModel,
                         order, cardInformation, true, true);
                    }
                    catch (Exception exc)
                    {
                        TraceLogging.LogInfo("ERROR: " + exc.ToString());
                        subAccountMaintenanceModel.nvRangeErrors.Add(string.Empty, exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                TraceLogging.LogInfo("ERROR: " + exc.ToString());
                subAccountMaintenanceModel.nvRangeErrors.Add(string.Empty, exc.Message);
            }
            return sbReceiptMessages;
        }

        private StringCollection PayUsingECheck(Order order, SubAccountMaintenanceModel subAccountMaintenanceModel,
            StringCollection sbReceiptMessages)
        {
            try
            {
                if (CreditCardInformationModel.ValidateModelRange(subAccountMaintenanceModel.creditCardInformationModel,
                    Session[cSendDocumentMethodEmailOrUSPS]))
                {
                    try
                    {
                        subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Add(String.Empty, "ECHECK Payment not implemented");
                    }
                    catch (Exception exc)
                    {
                        TraceLogging.LogInfo("ERROR: " + exc.ToString());
                        subAccountMaintenanceModel.nvRangeErrors.Add(string.Empty, exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                TraceLogging.LogInfo("ERROR: " + exc.ToString());
                subAccountMaintenanceModel.nvRangeErrors.Add(string.Empty, exc.Message);
            }
            return sbReceiptMessages;
        }


        /// <summary>
        /// Pays one order from escrow and reports failures in the card error collection. The caller
        /// counts that collection too, so later payments stop.
        /// </summary>
        private StringCollection PayUsingEscrow(Order order, SubAccountMaintenanceModel subAccountMaintenanceModel,
            StringCollection sbReceiptMessages)
        {
            // Now that we have the total, validate amount of funds in escrow once, before the first order is paid.
            if (sbReceiptMessages.Count == 1
                && CreditCardInformationModel.EscrowCurrentBalance() < subAccountMaintenanceModel.creditCardInformationModel.Amount)
            {
                subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Add(string.Empty, 
                    "Escrow balance is insufficient for purchase.");
                return sbReceiptMessages;
            }
            try
            {
                // A false result adds an error and returns at once. An exception is logged and its
                // message is added to the same collection.
                if (!CartCheckOutModel.PayUsingEscrow(order))
                {
                    subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Add(string.Empty,
                        "Payment by escrow failed.");
                    return sbReceiptMessages;
                }
            }
            catch (Exception exc)
            {
                TraceLogging.LogInfo("ERROR: " + exc.ToString());
                subAccountMaintenanceModel.creditCardInformationModel.nvRangeErrors.Add(string.Empty, exc.Message);
            }


            return sbReceiptMessages;
        }

        /// <summary>
        /// Saves the receipt-email checkbox to the signed-in user's record through a fresh
        /// AccountWebUserModel loaded by email. A missing or unchecked box goes through
        /// GetBooleanValueFromCheckBox like any other value.
        /// </summary>
        private void UpdateParentAccount(FormCollection fc)
        {
            bool wantReceiptEmail = Misc.GetBooleanValueFromCheckBox(fc["cbWantReceiptEmail"]);
            AccountWebUserModel accountWebUserModel = new AccountWebUserModel(webUser.Email);
            accountWebUserModel.WebUserModel.WantReceiptEmail = wantReceiptEmail;
            accountWebUserModel.WebUserModel.UpdateWebUserPre(webUser);
            CheckForValidActiveWebUser();
        }


    }
}
