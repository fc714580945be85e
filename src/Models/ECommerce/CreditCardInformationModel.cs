/*
 * Backs the web payment form for card, electronic-check, escrow, project-account and general
 * payments: it fills the form's drop lists, works out the fee shown beside each payment type,
 * checks the entered fields and hands the order to the application layer for posting. Fee data
 * comes from the online card payment type's formula string, which is parsed into a static
 * collection of hidden label tags that all model instances share and that each new model rebuilds
 * under a lock. Validation and the payment calls report problems by adding entries to
 * nvRangeErrors rather than throwing, so callers inspect that collection after each call. Amount,
 * the selected type and the card number feed the fee totals, which read configuration settings on
 * every call.
 */
using Landmark.Application.MainModule.OrderManagementService;
using Landmark.Domain.MainModule.Entities;
using Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment;
using LandmarkWeb.Content;
using LandmarkWeb.Controllers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace LandmarkWeb.Models.ECommerce
{
    /// <summary>
    /// Form model for one payment attempt; construction loads the drop lists and the shared fee
    /// labels, and the static Process methods take a filled model plus an order and post the
    /// payment.
    /// </summary>
    public class CreditCardInformationModel : BasicReport
    {
        #region Constructor
        /// <summary>
        /// Every new instance runs Init, so constructing a model also rebuilds the shared fee
        /// labels and, the first time in the process, probes the vendor fee API.
        /// </summary>
        public CreditCardInformationModel()
        {
            Init();
        }

        /// <summary>
        /// Amount is set through AmountDisplay, so after Init the display string is "0.00". The
        /// fee-interface probe runs last; its boolean result is discarded here and only its cached
        /// static value matters.
        /// </summary>
        private void Init()
        {
            DropListDefault = cSelectOne;
            Amount = 0.00M;
            TotalTheCustomerShouldHaveBeenCharged = 0;
            LoadCreditCards();
            LoadCreditCardExpMonth();
            LoadCreditCardExpYear();
            LoadCreditCardMonthsToPay();
            CreditCardVendorSuppportsGetFeeInterface();
        }
        #endregion
        #region Properties and Methods
        #region drop lists
        /// <summary>
        /// Marker used both as the first "pick one" entry in the month and year lists and as the
        /// card-list name of the NONE type; validation compares selections against it.
        /// </summary>
        public const string cSelectOne = "_Select_";


        public string DropListDefault { get; set; }

        /// <summary>
        /// Drives both fee choice and validation: ECHECK selects the bank-account path and every
        /// other value the card path.
        /// </summary>
        public CreditCard.eCreditCardType CreditCardSelectedType { get; set; }
        /// <summary>
        /// Rewritten by BaseFeeForThisOrder and FlatEcheckFee from CreditCardSelectedType each time
        /// they run, so it is current only after one of them has been called.
        /// </summary>
        public string CreditCardSelectedTypeAsString { get; set; }
        #endregion // drop lists

        [Display(Name = "Card Type")]
        public IEnumerable<CreditCard> CreditCardList { get; set; }

        public string External { get; set; }
        public string ExternalError { get; set; }
        public bool ExternalPost { get; set; }
        public string ExternalPostData { get; set; }

        /// <summary>
        /// Leaves an already assigned list alone; otherwise builds a new card list and, under the
        /// lock, a fresh static label collection, and assigns the list only after both are filled.
        /// </summary>
        public void LoadCreditCards()
        {
            if (CreditCardList != null && CreditCardList.Count() >= 0) return;

            List<CreditCard> newList = new List<CreditCard>();
            lock (_creditCardListFeeControlsLock)
            {
                // Replacing the collection before filling it matters because
                // AddCCFeeControlForViewToUse treats an existing label as already present; a
                // reused collection would keep old fees and skip adding cards to the new list.
                CreditCardListFeeControls = new System.Collections.Specialized.StringCollection();
                GetCreditCardListsAndValues(newList);
            }
            CreditCardList = newList;
        }

        /// <summary>
        /// Guards the swap and refill of the static CreditCardListFeeControls so two models built
        /// at once do not interleave their label entries.
        /// </summary>
        private static readonly object _creditCardListFeeControlsLock = new object();

        public static bool AllowECheckPayments = false;

        #region Display(Name = "Payment")]

        /// <summary>
        /// Fee key looked up by UnlimitedFTPAmount through CartCheckOutModel.GetFee.
        /// </summary>
        public const string cUnlimitedFTP = "UnlimitedFTP";

        /// <summary>
        /// Static and shared by all instances: one hidden HTML label per payment type, each
        /// carrying the fee value the page reads for that type.
        /// </summary>
        [Display(Name = "Payment")]
        public static StringCollection CreditCardListFeeControls { get; set; }

        /// <summary>
        /// Process-wide cache of the probe result; null means not yet probed, and once set it is
        /// never reset.
        /// </summary>
        private static Nullable<bool> _CreditCardVendorSuppportsGetFeeInterface { get; set; }
        /// <summary>
        /// Calls the vendor fee API once with a fixed card number and an amount of 1.00 and caches
        /// whether a usable fee came back; later calls, from any instance, return the cached
        /// answer.
        /// </summary>
        public bool CreditCardVendorSuppportsGetFeeInterface()
        {
            if (!_CreditCardVendorSuppportsGetFeeInterface.HasValue)
            {
                StringBuilder sbReceiptMessages = new StringBuilder();
                // Set to false before the call so an exception leaves false cached and the probe
                // is not repeated on later requests.
                _CreditCardVendorSuppportsGetFeeInterface = false;
                try
                {
                    decimal decAnswer = Main.Instance().OrderService.GetCreditCardFeeFromVendorAPI("4111111111111111", 1.00M);
                    // Any returned value above decimal.MinValue counts as support.
                    _CreditCardVendorSuppportsGetFeeInterface = decAnswer > decimal.MinValue;
                }
                catch (Exception ex)
                {
                    TraceLogging.LogInfo("ERROR: " + ex.ToString());
                    // The failure is reported on this instance's error list as well as traced, so
                    // the model that happened to run the probe shows it.
                    nvRangeErrors.Add(string.Empty, ex.Message);
                }
            }

            return Convert.ToBoolean(_CreditCardVendorSuppportsGetFeeInterface);
        }

        public decimal BaseFeeCreditCard()
        {
            return Main.Instance().GetSettingValue.CreditCardBaseFee();
        }

        public decimal CreditCardProviderMinimumConvenienceCharge()
        {
            return Main.Instance().GetSettingValue.CreditCardProviderMinimumConvenienceCharge();
        }

        public decimal BaseFeeECheck()
        {
            return Main.Instance().GetSettingValue.ECheckBaseFee();
        }

        /// <summary>
        /// Selects the electronic-check base fee when the selected type's name is "ECHECK" in any
        /// case, and the card base fee for every other type, NONE included.
        /// </summary>
        public decimal BaseFeeForThisOrder()
        {
            decimal retVal = 0.00M;
            CreditCardSelectedTypeAsString = CreditCardSelectedType.ToString();
            // An enum's ToString is not blank, so in practice this branch always runs and a base
            // fee is always read.
            if (!string.IsNullOrWhiteSpace(CreditCardSelectedTypeAsString))
            {
                if (CreditCardSelectedTypeAsString.ToLower() == "echeck")
                {
                    retVal = Main.Instance().GetSettingValue.ECheckBaseFee();
                }
                else
                {
                    retVal = Main.Instance().GetSettingValue.CreditCardBaseFee();  //eCheck lower must match with value on page
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the electronic-check base fee when the selected type is ECHECK and
        /// decimal.MaxValue otherwise; callers treat MaxValue as meaning "not an electronic check,
        /// use the card formula".
        /// </summary>
        public decimal FlatEcheckFee()
        {
            decimal retVal = decimal.MaxValue;
            CreditCardSelectedTypeAsString = CreditCardSelectedType.ToString();
            if (!string.IsNullOrWhiteSpace(CreditCardSelectedTypeAsString))
            {
                if (CreditCardSelectedTypeAsString.ToLower() == "echeck")
                {
                    retVal = Main.Instance().GetSettingValue.ECheckBaseFee();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Turns one fee term into a number: a term with '%' becomes a fraction and one without
        /// stays an amount. Example: "=3.5%" becomes "3.5" after stripping, then 3.5 × 0.01 =
        /// 0.035; "2.50" returns 2.50.
        /// </summary>
        private static decimal GetCardFee(string formula)
        {
            decimal cardFee = 0.00M;

            int isPercent = formula.IndexOf('%');
            formula = formula.Replace("%", string.Empty).Replace("=", string.Empty).Replace("$", string.Empty).Trim();//.removes the percent, equal and dollar signs and trims the value

            // An unparsable term leaves cardFee at zero, and zero skips the percent step.
            decimal.TryParse(formula, out cardFee);

            if (cardFee != 0.00M)
            {
                if (isPercent > -1)
                {
                    cardFee = cardFee * .01M;  //is a percentage
                }
            }
            return cardFee;
        }

        /// <summary>
        /// Fills the given card list and the static labels in a fixed order: the NONE entry first,
        /// then ECHECK when the setting allows web checks, then the card types from the formula. A
        /// blank formula leaves only NONE and possibly ECHECK.
        /// </summary>
        public static void GetCreditCardListsAndValues(List<CreditCard> CreditCardList)
        {
            AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.NONE, 0.00M, CreditCardList, false);
            string forumula = string.Empty;

            PaymentType cardProvider = CartCheckOutModel.GetPaymentType("CREDITONLINE");
            if (cardProvider != null)
            {
                forumula = cardProvider.OutsideCCFormula.NullSafeTrim();
                // Upper-cased with spaces and '$' removed, e.g. "Visa = 3 %" becomes "VISA=3%";
                // the per-type parser lowercases it again.
                forumula = forumula.ToUpper().Replace(" ", string.Empty).Replace("$", string.Empty);
            }

            //if ECheckAllowPercentage is true then we will add the echeck payment with the
            //formula from the card process

            if (Main.Instance().GetSettingValue.GetAllowECheckOnWeb())
            {
                if (Main.Instance().GetSettingValue.ECheckAllowPercentage()
                    && forumula != string.Empty)
                {
                    // The fee is computed on an amount of 100 and divided by 100 to give a
                    // per-dollar figure, e.g. 3.00 becomes 0.03; a negative result is stored as 0.
                    decimal echeckcost = OrderService.CCFormula.CalculateFee(forumula, "7", 100M, "echeck", true);
                    if (echeckcost < 0.00M) echeckcost = 0; else echeckcost = echeckcost / 100;

                    AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.ECHECK, echeckcost, CreditCardList, false);
                }
                else
                {
                    AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.ECHECK, 0.00M, CreditCardList, false);
                }
            }

            if (forumula != string.Empty)
            {
                // A comma or '=' marks a per-type formula; anything else is one fee applied to all
                // four card types.
                if (forumula.Contains(",")
                    || forumula.Contains("="))
                {
                    GetCreditCardListsAndValues_MMI_IIN_Process(forumula, CreditCardList);
                }
                else
                {
                    GetCreditCardListsAndValuesOriginalProcess(forumula, CreditCardList);
                }
            }
        }

        /// <summary>
        /// Returns the CREDIT payment type's formula, or "0%" when that type is missing, has a
        /// blank formula, or the external card provider setting is on.
        /// </summary>
        public static string ExternalCreditCardPercentage()
        {
            PaymentType cardProvider = CartCheckOutModel.GetPaymentType("CREDIT");
             if (Main.Instance().GetSettingValue.WebUseExternalCreditCardProvider) cardProvider = null;

            return (cardProvider != null && !string.IsNullOrWhiteSpace(cardProvider.OutsideCCFormula)) ? cardProvider.OutsideCCFormula : "0%"; 
        }

        /// <summary>
        /// Adds the four card types with the single parsed fee; a zero or unparsable fee adds none
        /// of them, so only NONE and possibly ECHECK remain in the list.
        /// </summary>
        private static void GetCreditCardListsAndValuesOriginalProcess(string forumula, List<CreditCard> CreditCardList)
        {
            decimal onFee;
            onFee = GetCardFee(forumula);

            //four common types must stay 
            if (onFee != 0.00M)
            {
                AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.MASTERCARD, onFee, CreditCardList, false);
                AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.DISCOVER, onFee, CreditCardList, false);
                AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.AMEX, onFee, CreditCardList, false);
                AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.VISA, onFee, CreditCardList, false);
            }
        }

        /// <summary>
        /// Parses a comma or '|' separated list whose terms are either a bare fee for all four card
        /// types or "key=fee", where the key is a leading card digit (3, 4, 5, 6) or a type name.
        /// Example: "3%,4=2.5%,amex=3.5%" adds all four at 0.03, then replaces the VISA label with
        /// 0.025 and the AMEX label with 0.035.
        /// </summary>
        private static void GetCreditCardListsAndValues_MMI_IIN_Process(string forumula, List<CreditCard> CreditCardList)
        {

            // A trailing comma is forced so the last term is always followed by a separator; the
            // resulting empty term is skipped below.
            if (forumula.Substring(forumula.Length - 1) != ",") forumula += ",";

            forumula = forumula.ToLower().Replace(" ", string.Empty).Replace("$", string.Empty).Replace("|", ",");

            string[] resultString = forumula.Split(new[] { ',' });
            int resultIndex;
            foreach (string item in resultString)
            {
                if (string.IsNullOrWhiteSpace(item))
                {
                    continue;
                }

                resultIndex = item.IndexOf("=");
                if (resultIndex == -1)  //-1 is not true, it didnt find an index
                {
                    decimal onFee = GetCardFee(item);
                    // Bare terms pass bReplace false: a type that already has a label keeps it and
                    // a second label with the same id is appended, so a bare default should come
                    // before the per-type overrides.
                    AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.AMEX, onFee, CreditCardList, false);
                    AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.DISCOVER, onFee, CreditCardList, false);
                    AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.MASTERCARD, onFee, CreditCardList, false);
                    AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.VISA, onFee, CreditCardList, false);
                }
                else
                {

                    if (item.Length < resultIndex + 1)
                    {
                        continue;
                    }
                    // The key is matched by prefix, so "4" and "visa" both select VISA; a key
                    // matching none of the four types is ignored.
                    string sCardValue = item.Substring(0, resultIndex).Trim().ToLower();

                    string ccFormulaTrimmed = item.Substring(resultIndex + 1);
                    decimal onFee = GetCardFee(ccFormulaTrimmed);

                    if (sCardValue.StartsWith("3") || sCardValue.StartsWith("amex"))
                    {
                        // Keyed terms use the default bReplace true, which swaps out any earlier
                        // label for that type so the override wins.
                        AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.AMEX, onFee, CreditCardList);
                    }
                    else if (sCardValue.StartsWith("4") || sCardValue.StartsWith("visa"))
                    {
                        AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.VISA, onFee, CreditCardList);
                    }
                    else if (sCardValue.StartsWith("5") || sCardValue.StartsWith("mastercard"))
                    {
                        AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.MASTERCARD, onFee, CreditCardList);
                    }
                    else if (sCardValue.StartsWith("6") || sCardValue.StartsWith("discover"))
                    {
                        AddCCFeeControlForViewToUse(CreditCard.eCreditCardType.DISCOVER, onFee, CreditCardList);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the type to the card list only when no label for it exists yet, then appends its
        /// hidden label. With bReplace true an existing label is removed first; with false it is
        /// kept beside the new one.
        /// </summary>
        private static void AddCCFeeControlForViewToUse(CreditCard.eCreditCardType eNameOnCard, decimal value, List<CreditCard> CreditCardList, bool bReplace = true)
        {

            bool bExists = false;
            string tagName = eNameOnCard.ToString();

            if (eNameOnCard == CreditCard.eCreditCardType.NONE)
            {
                // The NONE entry is shown in the list as the "pick one" marker, but its label id
                // still uses the enum name, giving idCCFeeNONE.
                tagName = cSelectOne;
            }

            // The label id is built from the enum name, e.g. id='idCCFeeVISA'; this exact text is
            // both the search key and the id written into the label.
            string findString = string.Format("id='idCCFee{0}'", eNameOnCard);

            int nPlaceToInsert = -1;
            for (int i = 0; i < CreditCardListFeeControls.Count; i++)
            {
                if (CreditCardListFeeControls[i].Contains(findString))
                {
                    bExists = true;
                    if (bReplace)
                    {
                        nPlaceToInsert = i;
                    }
                    break;
                }
            }

            if (!bExists)
            {
                CreditCardList.Add(new CreditCard { Name = tagName, CreditCardType = eNameOnCard });
            }

            if (nPlaceToInsert != -1)
            {
                CreditCardListFeeControls.RemoveAt(nPlaceToInsert); //if was found we need to clear it
            }
            // The fee is written with the decimal's default formatting, e.g. a 3% fee produces
            // "<label style='display:none;' id='idCCFeeVISA' >0.03</label> ".
            CreditCardListFeeControls.Add(string.Format(
                "<label style='display:none;' {0} >{1}</label> ", findString, value));
        }
        #endregion

        /// <summary>
        /// Builds the application-layer payment record from the form: every card and bank field
        /// starts empty, then only the set that matches the selected type is copied, trimmed.
        /// ECHECK copies the bank fields and any other type copies the card fields.
        /// </summary>
        public static CreditCardInformation PopulateCardFields(CreditCardInformationModel creditCardInformationModel)
        {
            CreditCardInformation paymentInformationNew = new CreditCardInformation();
            paymentInformationNew.CardNumber = string.Empty;
            paymentInformationNew.CardType = string.Empty;
            paymentInformationNew.ExpirationMonth = string.Empty;
            paymentInformationNew.ExpirationYear = string.Empty;
            paymentInformationNew.CVV = string.Empty;

            paymentInformationNew.AccountTypeCheckingOrSavings = string.Empty;
            paymentInformationNew.BankName = string.Empty;
            paymentInformationNew.AccountHolder = string.Empty;
            paymentInformationNew.ABARoutingNumber = string.Empty;
            paymentInformationNew.AccountNumber = string.Empty;

            if (creditCardInformationModel.CreditCardSelectedType != CreditCard.eCreditCardType.ECHECK)
            {
                paymentInformationNew.PaymentType = CreditPaymentType.Card;

                paymentInformationNew.CardNumber = creditCardInformationModel.CardNumber.NullSafeTrim();
                // ToString is called on the month and year strings directly, so for card payments
                // both must be non-null; ValidateModelRange checks this before this method is
                // reached.
                paymentInformationNew.ExpirationMonth = creditCardInformationModel.CreditCardSelectedExpMonth.ToString().NullSafeTrim();
                paymentInformationNew.ExpirationYear = creditCardInformationModel.CreditCardSelectedExpYear.ToString().NullSafeTrim();
                paymentInformationNew.CVV = creditCardInformationModel.CVV.NullSafeTrim();
            }
            else
            {
                paymentInformationNew.PaymentType = CreditPaymentType.ECheck;

                paymentInformationNew.AccountTypeCheckingOrSavings = creditCardInformationModel.AccountType.ToString().NullSafeTrim();
                paymentInformationNew.BankName = creditCardInformationModel.BankName.NullSafeTrim();
                paymentInformationNew.AccountHolder = creditCardInformationModel.AccountHolder.NullSafeTrim();
                paymentInformationNew.ABARoutingNumber = creditCardInformationModel.ABARoutingNumber.NullSafeTrim();
                paymentInformationNew.AccountNumber = creditCardInformationModel.AccountNumber.NullSafeTrim();
            }

            PaymentInformationBase paymentInformationBase = paymentInformationNew;
            paymentInformationBase.LastName = creditCardInformationModel.LastName.NullSafeTrim();
            paymentInformationBase.FirstName = creditCardInformationModel.FirstName.NullSafeTrim();
            paymentInformationBase.Address = creditCardInformationModel.Address1.NullSafeTrim();
            paymentInformationBase.City = creditCardInformationModel.City.NullSafeTrim();
            paymentInformationBase.State = creditCardInformationModel.State.NullSafeTrim();
            paymentInformationBase.ZipCode = creditCardInformationModel.ZipCode.NullSafeTrim();
            paymentInformationBase.PhoneNumber = creditCardInformationModel.PhoneNumber.NullSafeTrim();
            // The client's IP address is stored in the comments field of the payment record.
            paymentInformationNew.FreeFormComments = WebUserSessionLimits.GetIPAddress().NullSafeTrim();

            paymentInformationNew.Channel = "Web";

            return paymentInformationNew;
        }

        /// <summary>
        /// Bound form text for the amount; the Amount property converts to and from this string.
        /// </summary>
        [Required(ErrorMessage = "Amount"), Display(Name = "Amount")]
        [DisplayFormat(DataFormatString = "{0:C0}", ApplyFormatInEditMode = true),
        DataTypeAttribute(DataType.Currency)]
        public string AmountDisplay { get; set; }

        /// <summary>
        /// Currency-formats Amount for the current culture and removes the dollar sign, e.g. 1234.5
        /// gives "1,234.50" under a US culture.
        /// </summary>
        public string AmountGetString()
        {
            return Amount.ToString("C").Replace("$", string.Empty);
        }

        /// <summary>
        /// Reading converts AmountDisplay each time: a null string yields 0 and text that is not a
        /// number throws a FormatException, so the display text must be checked before Amount is
        /// read.
        /// </summary>
        public decimal Amount { get { return Convert.ToDecimal(AmountDisplay); } set { AmountDisplay = value.ToString(); } }

        /// <summary>
        /// Passed to CompareWebProjectedTotalToReceiptTotal after a card payment is saved.
        /// </summary>
        public decimal TotalTheCustomerShouldHaveBeenCharged { get; set; }
        #region Display(Name = "Card Number")]

        [Display(Name = "Card Number")]
        public string CardNumber { get; set; }

        [Display(Name = "CVV")]
        public string CVV { get; set; }
        #endregion

        #region Display(Name = "Expiration Month")]

        [Display(Name = "Expiration Month")]
        public string CreditCardSelectedExpMonth { get; set; }

        [Display(Name = "Expiration Month")]
        public IEnumerable<CreditCardExpMonthOrYear>
            CreditCardExpMonthList { get; set; }


        /// <summary>
        /// Builds the list once: the marker entry, then twelve entries whose text is the two-digit
        /// month plus its abbreviated name and whose value is the two-digit month, e.g. "03 Mar"
        /// with value "03". The current year only serves to build a valid date for the name.
        /// </summary>
        public void LoadCreditCardExpMonth()
        {
            if (CreditCardExpMonthList == null || CreditCardExpMonthList.Count() == 0)
            {
                List<CreditCardExpMonthOrYear> newList = new List<CreditCardExpMonthOrYear>();
                newList.Add(new CreditCardExpMonthOrYear(cSelectOne, cSelectOne));
                int intCurMonth = DateTime.Now.Year;
                for (int i = 1; i < 13; i++)
                {
                    DateTime dateTime = new DateTime(intCurMonth, i, 1);
                    newList.Add(new CreditCardExpMonthOrYear(string.Format("{0} {1}", i.ToString("00"), dateTime.ToString("MMM")), i.ToString("00")));
                }
                CreditCardExpMonthList = newList;
            }
        }
        #endregion

        #region Display(Name = "Month To Pay")]


        public string CreditCardSelectedMonthsToPay { get; set; }

        [Display(Name = "Month To Pay")]
        public IEnumerable<CreditCardMonthsToPay>
                CreditCardSelectedMonthsToPayList { get; set; }

        /// <summary>
        /// Builds 24 choices, "01 months" through "24 months", with values "01" to "24".
        /// </summary>
        public void LoadCreditCardMonthsToPay()
        {
            if (CreditCardSelectedMonthsToPayList == null || CreditCardSelectedMonthsToPayList.Count() == 0)
            {
                List<CreditCardMonthsToPay> newList = new List<CreditCardMonthsToPay>();
                for (int i = 1; i < 25; i++)
                {
                    newList.Add(new CreditCardMonthsToPay(String.Format("{0} months", i.ToString("00")), i.ToString("00")));
                }
                CreditCardSelectedMonthsToPayList = newList;
            }
        }
        #endregion

        #region Display(Name = "Expiration Year")]

        public string CreditCardSelectedExpYear { get; set; }

        [Display(Name = "Expiration Year")]
        public IEnumerable<CreditCardExpMonthOrYear>
                CreditCardExpYearList { get; set; }

        /// <summary>
        /// Builds the marker entry plus the current year and the nine after it as four-digit
        /// strings, so expiry years run from this year to nine years ahead.
        /// </summary>
        public void LoadCreditCardExpYear()
        {
            if (CreditCardExpYearList == null || CreditCardExpYearList.Count() == 0)
            {
                List<CreditCardExpMonthOrYear> newList = new List<CreditCardExpMonthOrYear>();
                newList.Add(new CreditCardExpMonthOrYear(cSelectOne, cSelectOne));
                int intCurMonth = DateTime.Now.Year;
                for (int i = 0; i < 10; i++)
                {
                    string n = (intCurMonth + i).ToString("0000");
                    newList.Add(new CreditCardExpMonthOrYear(n, n));
                }
                CreditCardExpYearList = newList;
            }
        }
        #endregion

        [Display(Name = "First Name")]
        public string FirstName { get; set; }

        [Display(Name = "Last Name")]
        public string LastName { get; set; }

        [Display(Name = "Phone Number")]
        public string PhoneNumber { get; set; }

        [Display(Name = "Zip Code")]
        public string ZipCode { get; set; }

        [Display(Name = "Email Address (Receipt Address)")]
        public string EmailAddress { get; set; }

        [Display(Name = "Confirm Email Address")]
        public string EmailAddressConfirm { get; set; }

        public string PageTitle { get; set; }
        public string Controller { get; set; }

        [Display(Name = "Address 1")]
        public string Address1 { get; set; }
        [Display(Name = "Address2")]
        public string Address2 { get; set; }
        [Display(Name = "City")]
        public string City { get; set; }
        [Display(Name = "State")]
        public string State { get; set; }

        /// <summary>
        /// NONE is the default value, and validation rejects it for electronic checks.
        /// </summary>
        public enum eCheckingOrSavings : int
        { NONE = 0, Checking, Savings, Corporate, CorporateSavings };

        #region CreditCardInformationECheck
          [Display(Name = "Account Type")]
        public eCheckingOrSavings AccountType { get; set; }
        [Display(Name = "Bank Name")]
        public string BankName { get; set; }
        [Display(Name = "Account Holder")]
        public string AccountHolder { get; set; }
        [Display(Name = "ABA Routing Number")]
        public string ABARoutingNumber { get; set; }
        [Display(Name = "Account Number")]
        public string AccountNumber { get; set; }
        [Display(Name = "Account Number Confirm")]
        public string AccountNumberConfirm { get; set; }
        #endregion

        //Used for check box user must agree to adjusted fee

        public bool CreditCardUserAcknowledgedFee { get; set; }

        /// <summary>
        /// When set, AmountPlusFee adds the UnlimitedFTP amount to the total.
        /// </summary>
        public bool UnlimitedFTPMessageCheckbox { get; set; }
        /// <summary>
        /// Finds the UnlimitedFTP fee and its disbursement named "total" (any case), falling back
        /// to the fee's first disbursement. Because the running value starts at zero, the result is
        /// the disbursement's MinAmount when that is positive and zero otherwise, including when
        /// the fee or disbursement is missing.
        /// </summary>
        public decimal UnlimitedFTPAmount()
        {
            decimal unlimitedFTP = 0.00M;
            FeeDisbursement fd = null;
            Fee f = CartCheckOutModel.GetFee(cUnlimitedFTP);

            if (f != null)
            {
                fd = (from m in Main<FeeDisbursement>.GetAll()
                      where m.FeeId == f.Id && m.VariableName.ToLower() == "total"
                      select m).FirstOrDefault();

                if (fd == null)
                {
                    fd = (from m in Main<FeeDisbursement>.GetAll()
                          where m.FeeId == f.Id
                          select m).FirstOrDefault();
                }
            }
            if (fd != null)
            {
                if (unlimitedFTP > fd.MaxAmount && fd.MaxAmount > 0)
                {
                    unlimitedFTP = fd.MaxAmount;
                }

                if (unlimitedFTP < fd.MinAmount)
                {
                    unlimitedFTP = fd.MinAmount;
                }
            }

            return unlimitedFTP;
        }

        public string UnlimitedFTPMessage
        {
            get
            {
                return Main.Instance().GetSettingValue.UnlimitedFTPMessage();
            }
        }
        #region PaymentTypes
        public SelectList PaymentTypes { get; set; }

        public long? PaymentTypeId { get; set; }
        public bool ReturnToHistory { get; set; }

        /// <summary>
        /// True only for an id above zero; null and zero both mean nothing is selected.
        /// </summary>
        public bool PaymentTypeSelected
        {
            get
            {
                return PaymentTypeId.GetValueOrDefault(0) > 0;
            }
        }

        /// <summary>
        /// Looks up the selected id in the application's cached payment types; null when nothing is
        /// selected or no type has that id.
        /// </summary>
        public PaymentType PaymentType
        {
            get
            {
                PaymentType pt = null;
                if (PaymentTypeSelected)
                    pt = MvcApplication.PaymentTypes.FirstOrDefault(x => x.Id == PaymentTypeId.GetValueOrDefault(-1));

                return pt;
            }
        }


        #endregion // PaymentTypes

        #region ProjectAccounts 
        public List<ProjectAccount> ProjectAccounts { get; set; }

        public long? ProjectAccountId { get; set; }
        #endregion ProjectAccounts


        /// <summary>
        /// Trims all free-text inputs in place; ValidateModelRange calls it first so the
        /// empty-string checks there see trimmed values.
        /// </summary>
        public void TrimAll()
        {
            CardNumber = CardNumber.NullSafeTrim();
            CVV = CVV.NullSafeTrim();
            FirstName = FirstName.NullSafeTrim();
            LastName = LastName.NullSafeTrim();
            ZipCode = ZipCode.NullSafeTrim();
            PhoneNumber = PhoneNumber.NullSafeTrim();
            EmailAddress = EmailAddress.NullSafeTrim();
            EmailAddressConfirm = EmailAddressConfirm.NullSafeTrim();
            Address1 = Address1.NullSafeTrim();
            Address2 = Address2.NullSafeTrim();
            City = City.NullSafeTrim();
            State = State.NullSafeTrim();
            ZipCode = ZipCode.NullSafeTrim();

            BankName = BankName.NullSafeTrim();
            AccountHolder = AccountHolder.NullSafeTrim();
            ABARoutingNumber = ABARoutingNumber.NullSafeTrim();
            AccountNumber = AccountNumber.NullSafeTrim();
            AccountNumberConfirm = AccountNumberConfirm.NullSafeTrim();
        }

        /// <summary>
        /// Resets the contact and card text fields and the fee acknowledgement; the bank-account
        /// fields, account type and selections are left as they are.
        /// </summary>
        public void Clear()
        {
            CardNumber = string.Empty;
            CVV = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
            ZipCode = string.Empty;
            PhoneNumber = string.Empty;
            EmailAddress = string.Empty;
            EmailAddressConfirm = string.Empty;
            Address1 = string.Empty;
            Address2 = string.Empty;
            City = string.Empty;
            State = string.Empty;
            ZipCode = string.Empty;
            CreditCardUserAcknowledgedFee = false;
        }

        /// <summary>
        /// Clears earlier errors, trims the inputs, then collects every problem into nvRangeErrors
        /// and returns true only when none were added. A missing payment type returns false at
        /// once; all other checks keep going so the user sees every error together.
        /// </summary>
        public static bool ValidateModelRange(CreditCardInformationModel creditCardInformationModel, object objSendDocumentMethodEmailOrUSPS)
        {
            creditCardInformationModel.nvRangeErrors.Clear();
            creditCardInformationModel.TrimAll();

            string SendDocumentMethodEmailOrUSPS = string.Empty;

            //generic model Ok
            if (objSendDocumentMethodEmailOrUSPS != null)
            {
                // The delivery method arrives as an object and is turned into a string only when
                // present; null leaves it empty, which skips the delivery checks.
                SendDocumentMethodEmailOrUSPS = objSendDocumentMethodEmailOrUSPS.ToString();
            }

            //amount validated somewhere else!
            string strPymntType = creditCardInformationModel.CreditCardSelectedType.ToString().NullSafeTrimToLower();
            if (strPymntType == cSelectOne
                || strPymntType == "none")
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Payment Type is Required.");
                return false;
            }

            // Electronic checks need an account type, a matching account number and confirmation,
            // a bank name, an account holder, and a routing number of 8 or 9 numeric characters.
            if (string.Equals(strPymntType, "ECHECK", StringComparison.CurrentCultureIgnoreCase))
            {
                if (creditCardInformationModel.AccountType == CreditCardInformationModel.eCheckingOrSavings.NONE)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Account Type must be Savings or Checking.");
                }

                if (creditCardInformationModel.AccountNumber == string.Empty)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Account Number is Required.");
                }
                else if (creditCardInformationModel.AccountNumber != creditCardInformationModel.AccountNumberConfirm)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Account Number and Account Number Confirm must match.");
                }

                if (creditCardInformationModel.BankName == string.Empty)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Bank Name is Required.");
                }

                if (creditCardInformationModel.AccountHolder == string.Empty)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Account Holder is Required.");
                }

                if (creditCardInformationModel.ABARoutingNumber == string.Empty)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "ABA Routing Number is Required.");
                }
                else if (!((creditCardInformationModel.ABARoutingNumber.Length == 9
                    || creditCardInformationModel.ABARoutingNumber.Length == 8)
                    && creditCardInformationModel.ABARoutingNumber.IsNumeric()))
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "ABA Routing Number must be 8 or 9 digits.");
                }
            }

            //folow same rules as if credit card

            if (!string.Equals(strPymntType, "ECHECK", StringComparison.CurrentCultureIgnoreCase))
            {
                // The fee acknowledgement is required only when a fee acknowledgement message is
                // configured.
                if (Main.Instance().GetSettingValue.GetCreditCardUserMustAcknowledgeFeeMessage.NullSafeTrim() != string.Empty)
                {
                    if (!creditCardInformationModel.CreditCardUserAcknowledgedFee)
                    {
                        creditCardInformationModel.nvRangeErrors.Add("", "Acknowledgement of Credit Card Fee is Required.");
                    }
                }

                if (creditCardInformationModel.CreditCardSelectedExpMonth == null || creditCardInformationModel.CreditCardSelectedExpMonth.ToString() == cSelectOne)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Credit Card Expiration Month Required.");
                }
                if (creditCardInformationModel.CreditCardSelectedExpYear == null || creditCardInformationModel.CreditCardSelectedExpYear.ToString() == cSelectOne)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Credit Card Expiration Year Required.");
                }

                //credit card vs card type test
                creditCardInformationModel.CardNumber = creditCardInformationModel.CardNumber.NullSafeTrim();
                if (string.IsNullOrWhiteSpace(creditCardInformationModel.CardNumber))
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Card Number is Required.");
                }
                else if (creditCardInformationModel.CardNumber.Length < 10)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Invalid Card Number.");
                }
                else
                {
                    if (strPymntType == "amex" && !creditCardInformationModel.CardNumber.StartsWith("3"))
                    {
                        creditCardInformationModel.nvRangeErrors.Add("", "Invalid Amex card Number.");
                    }
                    else if (strPymntType == "visa" && !creditCardInformationModel.CardNumber.StartsWith("4"))
                    {
                        creditCardInformationModel.nvRangeErrors.Add("", "Invalid Visa card Number.");
                    }
                    else if (strPymntType == "mastercard" && !creditCardInformationModel.CardNumber.StartsWith("5"))
                    {
                        creditCardInformationModel.nvRangeErrors.Add("", "Invalid Mastercard card Number.");
                    }
                    else if (strPymntType == "discover" && !creditCardInformationModel.CardNumber.StartsWith("6"))
                    {
                        creditCardInformationModel.nvRangeErrors.Add("", "Invalid Discover card Number.");
                    }
                }
                if (string.IsNullOrWhiteSpace(creditCardInformationModel.CVV))
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "CVV is Required. (Found on back of card.)");
                }
            }

            if (string.IsNullOrWhiteSpace(creditCardInformationModel.FirstName))
            {
                creditCardInformationModel.nvRangeErrors.Add("", "First Name is Required.");
            }

            if (string.IsNullOrWhiteSpace(creditCardInformationModel.LastName))
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Last Name is Required.");
            }

            if (string.IsNullOrWhiteSpace(creditCardInformationModel.ZipCode))
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Zip Code is Required.");
            }

            if (string.IsNullOrWhiteSpace(creditCardInformationModel.PhoneNumber))
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Phone Number is Required.");
            }

            // Email is required for every payment type and must match its confirmation and contain
            // '@'; no fuller format check is made.
            if (creditCardInformationModel.EmailAddress == string.Empty)
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Email Address is Required.");
            }
            else if (creditCardInformationModel.EmailAddress != creditCardInformationModel.EmailAddressConfirm)
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Email Address and Confirm Email Address must match.");
            }
            else if (!creditCardInformationModel.EmailAddress.Contains("@"))
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Email Address is invalid.");
            }

            // This call's own return value is not used; its errors reach the result through the
            // count on the next line.
            ValidateModelRangeForDeliveryQueues(creditCardInformationModel, SendDocumentMethodEmailOrUSPS);
            return creditCardInformationModel.nvRangeErrors.Count == 0 ? true : false;
        }

        /// <summary>
        /// Adds delivery-related errors only when delivery queues are enabled: a method containing
        /// "email" needs an email address, and one containing "usps" needs address, city, state and
        /// zip. Matching is case-insensitive and by substring.
        /// </summary>
        private static bool ValidateModelRangeForDeliveryQueues(CreditCardInformationModel creditCardInformationModel, string SendDocumentMethodEmailOrUSPS)
        {
            if (Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
            {
                if (!string.IsNullOrWhiteSpace(SendDocumentMethodEmailOrUSPS)
                    && Main.Instance().GetSettingValue.GetUsingDeliveryQueues())
                {
                    SendDocumentMethodEmailOrUSPS = SendDocumentMethodEmailOrUSPS.ToLower();

                    if (SendDocumentMethodEmailOrUSPS.Contains("email")
                        && creditCardInformationModel.EmailAddress == string.Empty)
                    {
                        creditCardInformationModel.nvRangeErrors.Add("", "For delivery of documents an Email Address is Required ");
                    }

                    if (SendDocumentMethodEmailOrUSPS.Contains("usps"))
                    {
                        if (string.IsNullOrWhiteSpace(creditCardInformationModel.Address1))
                        {
                            creditCardInformationModel.nvRangeErrors.Add("", "Address is Required.");
                        }

                        if (string.IsNullOrWhiteSpace(creditCardInformationModel.City))
                        {
                            creditCardInformationModel.nvRangeErrors.Add("", "City is Required.");
                        }

                        if (string.IsNullOrWhiteSpace(creditCardInformationModel.State))
                        {
                            creditCardInformationModel.nvRangeErrors.Add("", "State is Required.");
                        }
                        if (string.IsNullOrWhiteSpace(creditCardInformationModel.ZipCode))
                        {
                            creditCardInformationModel.nvRangeErrors.Add("", "Zip is Required.");
                        }
                    }

                }
            }
            return creditCardInformationModel.nvRangeErrors.Count == 0 ? true : false;
        }
        #endregion

        public static void CompareWebProjectedTotalToReceiptTotal(long orderId, decimal totalShownOnWeb, NameValueCollection errors)
        {
        }

        /// <summary>
        /// A non-blank userName takes precedence: the user is then looked up by email and the given
        /// user is ignored. When no user is found, an error is added and the form fields are left
        /// unchanged.
        /// </summary>
        public void LoadDefaultsFromWebUser(WebUser webUserGiven, string userName = "")
        {
            WebUser webUser = null;
            if (string.IsNullOrWhiteSpace(userName))
            {
                webUser = webUserGiven;
            }
            else
            {
                webUser = Main.Instance().GetWebUserByEmail(userName);
            }

            if (webUser != null)
            {
                FirstName = webUser.FirstName;
                LastName = webUser.LastName;
                PhoneNumber = webUser.PhoneNumber;
                ZipCode = webUser.ZipCode;
                Address1 = webUser.AddressLine1;
                Address2 = webUser.AddressLine2;
                City = webUser.City;
                State = webUser.State;
                EmailAddress = webUser.Email;
                EmailAddressConfirm = webUser.Email;
                PhoneNumber = webUser.PhoneNumber;
            }
            else
            {
                nvRangeErrors.Add(string.Empty, "Active user is not a valid web user.");
            }
        }

        /// <summary>
        /// Returns the escrow balance of the agent linked to the active web user, or zero when
        /// there is no user, no agent, or the agent cannot pay from escrow.
        /// </summary>
        public static decimal EscrowCurrentBalance()
        {
            decimal escrowBalance = 0.00M;
            WebUser webUser = Main.Instance().ActiveWebUser;
            if (webUser != null && webUser.AgentId > 0)
            {
                Agent agent = Main<Agent>.GetById(webUser.AgentId.GetValueOrDefault(0));
                if (agent != null && agent.CanEscrowPayment == true)
                {
                    escrowBalance = Convert.ToDecimal(agent.EscrowBalance);
                }
            }

            return escrowBalance;
        }

        /// <summary>
        /// Uses the same user and agent checks as EscrowCurrentBalance and reports only whether
        /// escrow payment is allowed.
        /// </summary>
        public static bool CanEscrow()
        {
            bool canEscrow = false;
            WebUser webUser = Main.Instance().ActiveWebUser;
            if (webUser != null && webUser.AgentId > 0)
            {
                Agent agent = Main<Agent>.GetById(webUser.AgentId.GetValueOrDefault(0));
                if (agent != null && agent.CanEscrowPayment == true)
                {
                    canEscrow = true;
                }
            }

            return canEscrow;
        }

#region //fees indicated on screen when selecting a payment type
        /// <summary>
        /// Returns the amount plus fees (the vendor's quoted card fee where the vendor has a fee
        /// interface), with the UnlimitedFTP amount added when its checkbox is set.
        /// </summary>
        public decimal AmountPlusFee()
        {
            decimal retVal = 0.00M;
            if (CreditCardVendorSuppportsGetFeeInterface())
            {
                // With a vendor fee interface the fee comes from the vendor for the current
                // Amount, quoted with the same fixed card number the probe uses, and the local
                // formula is not consulted.
                retVal = Amount + Main.Instance().OrderService.GetCreditCardFeeFromVendorAPI("4111111111111111", Amount);
            }
            else
            {
                retVal = AmountPlusFeeFromPaymentForumlar();
            }

            if (UnlimitedFTPMessageCheckbox){
                retVal += UnlimitedFTPAmount();
            }

            return retVal;
        }

        /// <summary>
        /// Computes the total from local settings. For an electronic check it adds the flat check
        /// fee. For cards it applies the formula, adds the base fee and enforces the minimum
        /// convenience charge, then rounds to cents. Finally it raises the total to the minimum
        /// order fee when needed. Example, percentage formula: Amount 100, formula "3%", base fee
        /// 0.30, minimum charge 1.00 gives 3.00 + 0.30 = 3.30, so the total is 103.30.
        /// </summary>
        public decimal AmountPlusFeeFromPaymentForumlar()
        {
            decimal retVal = 0.00M;

            // Besides giving the check fee, this call refreshes CreditCardSelectedTypeAsString,
            // which the minimum-fee test further down reads; that test must stay after this call.
            decimal FlatFeeEcheck = FlatEcheckFee();


            decimal decMinFee;
            string strOutsideMessage;
            string strOutsideMessage2;
            if (FlatFeeEcheck == decimal.MaxValue)
            {
                bool bFlatFee;
                decimal decValue;
                string sFormula;
                string sReceiptMessageFormula;
                string sReceiptMessageTotal;

                OutsideCreditFeePercentage(out bFlatFee, out decValue, out sFormula, out sReceiptMessageFormula, out sReceiptMessageTotal, Amount);
                if (bFlatFee)
                {
                    // The flat path adds only the parsed flat amount, e.g. formula "2.50" on 100
                    // gives 102.50; the base fee and minimum convenience charge are applied only
                    // on the percentage path.
                    retVal = Amount + decValue;
                }
                else
                {
                    decimal decFeeToCharge = Amount * decValue + BaseFeeForThisOrder();//in either percenter or formular
                    decimal predMinConvenienceCharteThen = Main.Instance().GetSettingValue.CreditCardProviderMinimumConvenienceCharge();
                    if(predMinConvenienceCharteThen > decFeeToCharge)
                    {
                        decFeeToCharge = predMinConvenienceCharteThen;
                    }

                    retVal = Amount + decFeeToCharge;
                }

                retVal = Math.Round(retVal, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                retVal = Amount + FlatFeeEcheck;
            }

            // The message is cleared on every call, so it is non-empty only when this calculation
            // raised the total to the minimum.
            CreditCardProviderMinimumFeeMsg = "";
            decMinFee = 0.0M;
            strOutsideMessage = "";
            strOutsideMessage2 = "";
            if (CreditCardSelectedTypeAsString.ToLower() != "echeck")  //value on the page needs to match
            {

                CartController.SetMinOrderFeeValues(ref decMinFee, ref strOutsideMessage2);

                // The whole total, not the fee alone, is compared with the minimum: with a minimum
                // of 5.00 and a total of 3.30, the total becomes 5.00.
                if (retVal < decMinFee)
                {
                    CreditCardProviderMinimumFeeMsg = strOutsideMessage2;

                    retVal = decMinFee;
                }
            }

            return retVal;
        }

        public string CreditCardProviderMinimumFeeMsg { get; set; }

        /// <summary>
        /// Reads the online card type's formula and returns whether it is flat, the flat amount or
        /// percentage fraction, the raw formula, and two display messages. Defaults are a flat fee
        /// of zero and empty strings, which stand when no online card type exists.
        /// </summary>
        public void OutsideCreditFeePercentage(out bool bFlatFee, out decimal decValue, out string formulaGiven, out string outSideFeeMessageFormula, out string outSideFeeMessageTotal, decimal Amount)
        {
            bFlatFee = true;//both formular and float pull this version
            decValue = 0.00M;
            formulaGiven = string.Empty;
            outSideFeeMessageFormula = string.Empty;
            outSideFeeMessageTotal = string.Empty;

            PaymentType cardProvider = MvcApplication.PaymentTypes.Where(t => t.ProgramControl.NullSafeTrim().ToLower() == "CREDITONLINE".ToLower()).FirstOrDefault();
            if (cardProvider != null)
            {
                formulaGiven = cardProvider.OutsideCCFormula.NullSafeTrim();

                string testFormular = formulaGiven;
                // A non-zero static override forces a flat fee of that amount, ignoring the
                // formula.
                if (_decForceFlatFeeTest != 0.00M)
                {
                    bFlatFee = true;
                    decValue = _decForceFlatFeeTest;
                }
                else if (testFormular.IndexOf("%") > -1)
                {
                    bFlatFee = false;
                    // Picks the percentage for this card's first digit from a formula such as
                    // "3%,4=2.5%" before it is converted to a fraction.
                    testFormular = GetPercentageFromFormula(this.CardNumber, testFormular);

                    decimal.TryParse(testFormular, out decValue);
                    decValue = decValue * .01M;
                }
                else
                {
                    bFlatFee = true;
                    // A formula without '%' is parsed as a flat amount; text that does not parse
                    // leaves zero.
                    decimal.TryParse(testFormular, out decValue);
                }
            }

            decimal BaseFee = this.BaseFeeForThisOrder();
            // The total message adds only the parsed value to Amount, so on the percentage path it
            // shows Amount plus a fraction, not the computed fee.
            outSideFeeMessageTotal = string.Format("Total Amount: {0}", (Amount + decValue).ToString("C")); ;


            if (bFlatFee)
            {
                outSideFeeMessageFormula = string.Format("Credit card will be charged an additional flat fee of {0}.", (BaseFee + decValue).ToString("C"));
            }
            else
            {
                // A configured acknowledgement message, if any, replaces the default wording, with
                // "[percent]" replaced by the raw formula.
                string userAckFeeDefintion = Main.Instance().GetSettingValue.GetCreditCardUserMustAcknowledgeFeeMessage.NullSafeTrim();
                if (userAckFeeDefintion == string.Empty)
                {
                    outSideFeeMessageFormula = string.Format("Credit card will be charged an additional {0}.", formulaGiven);
                }
                else
                {
                    outSideFeeMessageFormula = userAckFeeDefintion.Replace("[percent]", formulaGiven);
                }

                if (BaseFee > 0)
                {
                    outSideFeeMessageFormula += string.Format("  Includes a base fee of {0}.", BaseFee.ToString("C"));
                }
            }
        }

        /// <summary>
        /// Returns the first comma-separated term as the default and replaces it with the value of
        /// any later "key=value" term whose key equals the card number's first character. Example:
        /// card "4111..." and formula "3%,4=2.5%" give "3" then "2.5". A card number shorter than
        /// two characters matches no key, and name keys such as "visa" never equal a single
        /// character.
        /// </summary>
        private string GetPercentageFromFormula(string cardNumber, string formular)
        {
            //determine first type
            string discoverMasteramexVisa = string.Empty;
            if (cardNumber?.Length > 1)
            {
                discoverMasteramexVisa = cardNumber.Substring(0, 1);
            }

            string strPercentage = "0.00";
            formular = formular.Replace(" ", "").Replace("%", "");

            int nCnt = 0;
            string[] strArray = formular.Split(new[] { ',' });
            foreach (string strItem in strArray) //order so main forumularis first
            {
                if (nCnt++ == 0)
                {
                    strPercentage = strItem;
                }
                else if (strItem.IndexOf('=') > 0)
                {
                    //v2 value
                    string[] strLeftAndRight = strItem.Split(new[] { '=' });
                    if (strLeftAndRight.Length == 2)
                    {
                        if (strLeftAndRight[0].Trim() == discoverMasteramexVisa)
                        {
                            strPercentage = strLeftAndRight[1];
                        }
                    }
                }
            }
            return strPercentage;
        }
        #endregion

        /// <summary>
        /// Joins the messages with no separator; each empty entry becomes a newline, so callers
        /// insert empty entries where line breaks belong.
        /// </summary>
        public static string GetEmailMessageFromReceiptText(
            StringCollection sbReceiptMessages)
        {
            string strEmailMessage = string.Empty;
            foreach (string resultString
                in sbReceiptMessages)
            {
                if (resultString == string.Empty)
                {
                    strEmailMessage += Environment.NewLine;
                }
                else
                {
                    strEmailMessage += resultString;
                }
            }

            return strEmailMessage;
        }

        /// <summary>
        /// Records an externally processed payment against the order under the given transaction
        /// id; checkout true checks the cart out, and false only saves the receipt.
        /// </summary>
        public static ReceiptPostParams ProcessCreditCardPaymentExternal(
            Order cart,
            string tranId,
            bool isCart,
            decimal fee,
            string programcontrol = "CREDIT"
            , bool checkout = true
            )
        {
            ReceiptPostParams receiptPostParams = Main.Instance().AddCreditCardPaymentExternal(cart, tranId, isCart, fee, programcontrol);
            if (checkout)
            {
                Main.Instance().CheckoutCart(receiptPostParams);
            }
            else
            {
                Main.Instance().OrderService.SaveOrderReceipt(receiptPostParams);
            }

            return receiptPostParams;
        }

        /// <summary>
        /// The contact name is filled only when empty, while attention-to, address, phone and email
        /// always take the form's values.
        /// </summary>
        private static void UpdateOrderFields(Order order, CreditCardInformationModel webUser)
        {
            if (order.ContactName.IsEmpty()) order.ContactName = (webUser.FirstName + " " + webUser.LastName).Trim();

            order.AttentionTo = (webUser.FirstName + " " + webUser.LastName).Trim();
            order.Address1 = webUser.Address1;
            order.Address2 = webUser.Address2;
            order.City = webUser.City;
            order.State = webUser.State;
            order.Zip = webUser.ZipCode;
            order.PhoneNumber = webUser.PhoneNumber;
            order.Email = webUser.EmailAddress;
        }

        /// <summary>
        /// Writes the form contact details onto the order and adds an online card payment. When
        /// saveReceipt is set, it checks out, confirms a receipt and payment exist, and surfaces
        /// the processor message. Errors are added to the model and the post parameters are
        /// returned either way.
        /// </summary>
        public static ReceiptPostParams ProcessCreditCardPayment(
            CreditCardInformationModel creditCardInformationModel
            , Order cart
            , CreditCardInformation ccInfo
            , bool saveReceipt = true
            , bool isCart = true
            )
        {
            // Only a negative fee total is caught, and here the error is recorded without stopping
            // the payment.
            if (cart.TotalFees() < 0.00M)
                creditCardInformationModel.nvRangeErrors.Add("", "Cart Total Fees cannot be $0.");

            UpdateOrderFields(cart, creditCardInformationModel);
            ReceiptPostParams receiptPostParams = Main.Instance().AddCreditCardPayment(cart, ccInfo, "CREDITONLINE", isCart);

            if (receiptPostParams != null && saveReceipt)
            {
                Main.Instance().CheckoutCart(receiptPostParams);

                Receipt cartCC = Main.Instance().OrderService.GetReceiptForOrder(cart == null ? 0 : cart.Id, false /*getExtras - includeOtherFees */);
                if (cartCC == null || cartCC.ReceiptPayments == null)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Error: Did not find a ReceiptPayment record for order " + cart.Id.ToString());
                }

                if (receiptPostParams.Receipt == null)
                {
                    creditCardInformationModel.nvRangeErrors.Add("", "Error: No Receipt was generated.");
                }
                else if (!string.IsNullOrWhiteSpace(receiptPostParams.Receipt.ProcessMessage))
                {
                    string processMessage = receiptPostParams.Receipt.ProcessMessage;
                    // Only the text after the last colon is kept, e.g. "Gateway: Card declined"
                    // becomes "Card declined".
                    if (processMessage.LastIndexOf(":") > -1) processMessage = processMessage.Substring(processMessage.LastIndexOf(":") + 1).Trim();
                    creditCardInformationModel.nvRangeErrors.Add("", processMessage);
                }

                CompareWebProjectedTotalToReceiptTotal(cart.Id,
                    creditCardInformationModel.TotalTheCustomerShouldHaveBeenCharged,
                    creditCardInformationModel.nvRangeErrors);
            }


            return receiptPostParams;
        }

        /// <summary>
        /// Adds a payment under the token program control and asks the provider for a token for the
        /// first receipt payment. Only when no processor message came back and a token is present
        /// does it clear the order's pre-payment suspense and return the saved receipt; every other
        /// path returns null with an error added.
        /// </summary>
        public static ReceiptPostParams ProcessCreditCardPaymentToGetToken(
       CreditCardInformationModel creditCardInformationModel
       , Order cart
       , CreditCardInformation ccInfo
       )
        {
            if (cart.TotalFees() < 0.00M)
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Cart Total Fees cannot be $0.");
                return null;
            }

            UpdateOrderFields(cart, creditCardInformationModel);
            ReceiptPostParams receiptPostParams = Main.Instance().AddCreditCardPayment(cart, ccInfo, "CREDITONLINETOKEN", true);

            if (receiptPostParams == null || receiptPostParams.Receipt == null || receiptPostParams.Receipt.ReceiptPayments == null || receiptPostParams.Receipt.ReceiptPayments.Count == 0)
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Error generating payment.");
                return null;
            }

            Main.Instance().OrderService.GetTokenFromProvider(receiptPostParams.Receipt.ReceiptPayments.FirstOrDefault(), receiptPostParams.Receipt, cart);

            if (!string.IsNullOrWhiteSpace(receiptPostParams.Receipt.ProcessMessage))
            {
                string processMessage = receiptPostParams.Receipt.ProcessMessage;
                if (processMessage.LastIndexOf(":") > -1) processMessage = processMessage.Substring(processMessage.LastIndexOf(":") + 1).Trim();
                creditCardInformationModel.nvRangeErrors.Add("", processMessage);
            }
            else if (string.IsNullOrWhiteSpace(receiptPostParams.Receipt.ReceiptPayments.FirstOrDefault()?.PaymentToken))
            {
                creditCardInformationModel.nvRangeErrors.Add("", "No payment token received.");
            }
            else
            {
                receiptPostParams.Order.DeletePrePaymentSuspense();
                return Main.Instance().OrderService.SaveOrderReceipt(receiptPostParams);
            }

            return null;
        }

        /// <summary>
        /// Adds an online card payment set to pay each invoice and to charge the card before
        /// posting, then runs the card stage. It returns null on every path, so the outcome is seen
        /// only through nvRangeErrors.
        /// </summary>
        public static ReceiptPostParams ProcessCreditCardOnlinePayment(
            CreditCardInformationModel creditCardInformationModel
            , Order cart
            , CreditCardInformation ccInfo
            )
        {
            if (cart.TotalFees() < 0.00M)
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Cart Total Fees cannot be $0.");
                return null;
            }

            UpdateOrderFields(cart, creditCardInformationModel);
            ReceiptPostParams receiptPostParams = Main.Instance().AddCreditCardPayment(cart, ccInfo, "CREDITONLINE", true);

            if (receiptPostParams == null || receiptPostParams.Receipt == null || receiptPostParams.Receipt.ReceiptPayments == null || receiptPostParams.Receipt.ReceiptPayments.Count == 0)
            {
                creditCardInformationModel.nvRangeErrors.Add("", "Error generating payment.");
                return null;
            }

            receiptPostParams.GLOperation = ReceiptGLOperation.PayForEachInvoice;
            receiptPostParams.PayCreditCardBeforePost = true;
            receiptPostParams = Main.Instance().OrderService.ProcessCreditCardStage(receiptPostParams);

            if (!string.IsNullOrWhiteSpace(receiptPostParams.Receipt.ProcessMessage))
            {
                string processMessage = receiptPostParams.Receipt.ProcessMessage;
                if (processMessage.LastIndexOf(":") > -1) processMessage = processMessage.Substring(processMessage.LastIndexOf(":") + 1).Trim();

                creditCardInformationModel.nvRangeErrors.Add("", processMessage);
            }

            return null;
        }

        /// <summary>
        /// Checks the order's fee total is not negative, then posts the payment against the model's
        /// project account; a null account id is passed as 0.
        /// </summary>
        public static ReceiptPostParams ProcessPoetaPayment(
         CreditCardInformationModel model
         , Order order
         , bool saveReceipt = true
         , bool isCart = true
         )
        {

            if (order.TotalFees() < 0.00M)
            {
                model.nvRangeErrors.Add("", "Order Total Fees cannot be $0.");
                return null;
            }

            return Main.Instance().AddPoetaPayment(order, model.ProjectAccountId.GetValueOrDefault(), saveReceipt, isCart);
        }

        /// <summary>
        /// Same fee check, then posts the payment from the active agent's escrow through the
        /// application layer.
        /// </summary>
        public static ReceiptPostParams ProcessEscrowPayment(
         CreditCardInformationModel model
         , Order order
         , bool saveReceipt = true
         , bool isCart = true
         )
        {

            if (order.TotalFees() < 0.00M)
            {
                model.nvRangeErrors.Add("", "Order Total Fees cannot be $0.");
                return null;
            }

            return Main.Instance().AddEscrowPayment(order, saveReceipt, isCart);
        }

        /// <summary>
        /// Same fee check, then posts with the payment type chosen on the form, which is null when
        /// no PaymentTypeId is selected.
        /// </summary>
        public static ReceiptPostParams ProcessGeneralPayment(
         CreditCardInformationModel model
         , Order order
         , bool saveReceipt = true
         , bool isCart = true
         )
        {

            if (order.TotalFees() < 0.00M)
            {
                model.nvRangeErrors.Add("", "Order Total Fees cannot be $0.");
                return null;
            }

            return Main.Instance().AddGeneralPayment(order, model.PaymentType,  saveReceipt, isCart);
        }

        /// <summary>
        /// Static override read by OutsideCreditFeePercentage; at its zero value the formula
        /// decides the fee.
        /// </summary>
        private static decimal _decForceFlatFeeTest = 0.00M;

    }
}
