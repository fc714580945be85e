using Landmark.Domain.MainModule.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Cryptography;


using System.Web.Mvc;

namespace LandmarkWeb.Models.ECommerce
{
    // Inherit from BasicReport to use Count on errors collection. 

    public class SubmitOrderPaymentOptionsModel : BasicReport
    {
        /// <summary>
        /// Values posted as PaymentOptionsId; Validate accepts only these two.
        /// </summary>
        public const string cPOETA = "POETA";
        public const string cCreditCard = "CREDITCARD";

        #region Properties

        // E-Record customer and needs to pay for order. 
        public PaymentType PaymentType {
            get {
                PaymentType e = null;

                // Matches the code after trimming and lowercasing; null when no such payment type
                // is loaded.
                e = MvcApplication.PaymentTypes.FirstOrDefault(x => x.Code.NullSafeTrimToLower() == "poeta");

                return e;
            }
        }

        public string PaymentOption { get; set; }

        // see Init
        public List<PaymentOptions> tPaymentOptions { get; set; }

        // Project Accounts
        public List<ProjectAccount> ProjectAccounts { get; set; }

        // Select POETA  as a payment method
        public long? ProjectAccountId { get; set; }

        #endregion Properties

        #region methods

        public SubmitOrderPaymentOptionsModel()
            : base()
        {

            Init();
        }


        /// <summary>
        /// Determine if credit card or PoETA options are available as a payment option.
        /// 
        /// Do we charge for ERecord service?  If not no need for CreditCard.  If we do verify that credit card is available.
        /// Do Project Accounts Exist?
        /// </summary>
        /// <param name="canCreditCard"></param>
        /// <param name="canPoeta"></param>
        public static void ERecordCanMakePayments(bool isAgent, out bool canCreditCard, out bool canPoeta)
        {
            canCreditCard = false;
            canPoeta = false;

            // Non-agents get neither option.
            if (isAgent)
            {
                if (Main.Instance().GetSettingValue.WebERecordRequirePayment())
                {
                    // Credit card is offered only when payment is required and the vendor supports
                    // payment tokens.
                    canCreditCard = Main.Instance().OrderService.VendorSupportsTokensForPayments();
                }

                // Only project accounts with a non-blank name enable POETA.
                var e = MvcApplication.ProjectAccounts.OrderBy(x => x.Project).Where(x => x.AccountName.NullSafeTrim() != string.Empty).ToList();

                if (e.Count > 0)
                {
                    canPoeta = true;
                }
            }

            return;
        }
    /// <summary>
    /// Builds the option list and loads project accounts for the POETA pick.
    /// </summary>
    private void Init()
        {
            tPaymentOptions = new List<PaymentOptions>();

            // Display items may be localized.  Use code in controller to retrieve for display. 
            tPaymentOptions.Add(new PaymentOptions("SELECT", "SELECT"));
            tPaymentOptions.Add(new PaymentOptions(cCreditCard, cCreditCard));

            // Load project accounts and PoETA selection
            ProjectAccounts = MvcApplication.ProjectAccounts.OrderBy(x => x.Project).ToList();
            // Unlike ERecordCanMakePayments, accounts with blank names also count here.
            if (ProjectAccounts.Count > 0)
            {
                tPaymentOptions.Add(new PaymentOptions(cPOETA, cPOETA));
            }

        }

        public bool Validate(System.Web.Mvc.FormCollection fc)
        {
            bool result = true;

            PaymentOption = string.Empty;
            var a = fc["PaymentOptionsId"];
            if (a != null)
            {
                PaymentOption = fc["PaymentOptionsId"].ToString();
            }

            if ((PaymentOption != cCreditCard) && (PaymentOption != cPOETA))
            {
                nvRangeErrors.Add(String.Empty, "Invalid Payment Option " + PaymentOption);
            }

            // Project Account may be null except on POETA submit. So null is accepted and
            // Project Number id for POETA must be provided. - 
            // Ensure it can be found. Select from bootom of POETA ID
            ProjectAccountId = 0;
            if (PaymentOption == cPOETA)
            {
                a = fc["ProjectAccountId"];
                if (a != null)
                {
                    string sProjectAccountId = fc["ProjectAccountId"].ToString();
                    long longValue;
                    // An unparsable id leaves longValue at 0, reported below like a missing one.
                    long.TryParse(sProjectAccountId, out longValue);
                    ProjectAccountId = longValue;
                }

                if (ProjectAccountId == 0)
                {
                    nvRangeErrors.Add(String.Empty, "Invalid Project Number Selected. ");
                }
            }

            // Counts any errors already in nvRangeErrors before this call, not just those added
            // here.
            if (nvRangeErrors.Count > 0)
            {
                result = false;
            }

            return result;
        }
        #endregion methods

    }

}
