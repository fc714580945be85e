/*
 * Subscription and image-view rules for one county, overriding ShowViewThisImage and passing true
 * to its constructor. The plans are the base constants cDayPass, cProfessional, cPremium and
 * cPremiumPlus. A fee price maps to a plan name, a plan name maps to a fee level, a sub-account
 * limit and a purchase length, and SetPaidtoDate uses MonthsToBuy to set the expiry.
 */
using System.Collections.Generic;
using System.Linq;

using System.Web;
using System.Configuration;
using System.Data.SqlClient;

using System.Collections.Specialized;

using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;

using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System;
using System.ServiceModel;

namespace LandmarkWeb.Controllers
{
    public class ShowViewThisImageAlmeRix : ShowViewThisImage
    {
        public ShowViewThisImageAlmeRix(HttpSessionStateBase currentSession)
            : base(currentSession, true)
        {
        }

        #region AA

        /// <summary>
        /// Always returns false, so the expired message is never shown for this county.
        /// </summary>
        public override bool ShowWhenExpiredMessage()
        {
            return false;
        }


        #region AA - BankNotEmpty
        /// <summary>
        /// When UserCanViewOrPrint allows the document, the properties are set with no pop-up
        /// label. Otherwise the label reads "Remove Watermark (Bank=N)", or just "Remove Watermark"
        /// when the bank is 999999 or 888888.
        /// </summary>
        public override void BankNotEmpty(
                long webUserId,
                string documentId, ShowViewThisImageProperties ShowViewThisImageProperties, WebUser masterAccount)
        {

            #region AA) document NOT in the subscription
            if (UserCanViewOrPrint(webUserId, documentId))
            {
                ShowViewThisImageProperties.Set(true, false, true, false, false, string.Empty, "na");
            }
            #endregion
            #region AB) document IS in the subscription
            else
            {
                string showImageInPopUp = string.Format("Remove Watermark (Bank={0})", masterAccount.SubscriptionBank);
                if (masterAccount.SubscriptionBank == 999999 || masterAccount.SubscriptionBank == 888888)
                {
                    showImageInPopUp = "Remove Watermark";
                }
                ShowViewThisImageProperties.Set(true, false, false, true, true, showImageInPopUp, "na");
            }
            #endregion

        }
        #endregion



        /// <summary>
        /// The comparisons are trimmed and lowercase. Premium allows 3 sub-accounts, PremiumPlus 9,
        /// and every other type 0. useModel is always set to true.
        /// </summary>
        public override int MaxSubAccounts(string subscriptionType, out bool useModel)
        {
            int MaxSubAccounts = 0;
            useModel = true;

            if (subscriptionType.NullSafeTrimToLower() == cPremium.NullSafeTrimToLower())
            {
                MaxSubAccounts = 3;
            }
            else if (subscriptionType.NullSafeTrimToLower() == cPremiumPlus.NullSafeTrimToLower())
            {
                MaxSubAccounts = 9;
            }



            return MaxSubAccounts;

        }


        #region AA - GetSubscriptionType
        /// <summary>
        /// Returns the trimmed Quantity, keeping its case, of the first fee whose Cost converts to
        /// the given price. If none matches it returns "na". For example, fees [DayPass 5,
        /// Professional 50] with price 50 give "Professional".
        /// </summary>
        public override string GetSubscriptionType(List<OneFee> FeeList, decimal documentProductCost)
        {
            #region AA) binding variables            
            string subscriptionTypeForBinding = "na";
            #endregion

            #region AB) loops through all price records
            foreach (OneFee OneFee in FeeList)
            {
                if (
                    Convert.ToDecimal(OneFee.Cost) == documentProductCost
                    )
                {
                    subscriptionTypeForBinding = OneFee.Quantity.Trim();

                    break;
                }
            }
            #endregion

            return subscriptionTypeForBinding;
        }
        #endregion


        #region AA - SetBankBasedSubscriptionType
        /// <summary>
        /// Lowercases the user's SubscriptionType in place, which the caller sees. Any type other
        /// than "na" counts as a bank purchase and sets the bank to 999999. The fee level is 100,
        /// 200, 300 or 400 for the four plans. An unknown non-"na" type still returns true, with
        /// FeeLevel 0.
        /// </summary>
        public override bool SetBankBasedSubscriptionType(WebUser tWebUser,
            int bankPurchaseQuantity, out int FeeLevel)
        {
            bool isBankPurchase = false;
            FeeLevel = 0;
            tWebUser.SubscriptionType = tWebUser.SubscriptionType.NullSafeTrimToLower();

            if (tWebUser.SubscriptionType !=
                "na".NullSafeTrimToLower()
                )
            {

                isBankPurchase = true;
                tWebUser.SubscriptionBank = 999999;
                if (tWebUser.SubscriptionType == cDayPass.NullSafeTrimToLower())
                {
                    FeeLevel = 100;
                }
                else if (tWebUser.SubscriptionType == cProfessional.NullSafeTrimToLower())
                {
                    FeeLevel = 200;
                }
                else if (tWebUser.SubscriptionType == cPremium.NullSafeTrimToLower())
                {
                    FeeLevel = 300;
                }
                else if (tWebUser.SubscriptionType == cPremiumPlus.NullSafeTrimToLower())
                {
                    FeeLevel = 400;
                }


            }

            return isBankPurchase;


        }
        #endregion

        #region AA - MonthsToBuy
        /// <summary>
        /// A day pass gives days equal to the count. Any of the other three plans gives months
        /// equal to the count. An unknown type gives 0 for both. For example, "professional" with 3
        /// gives months 3 and days 0.
        /// </summary>
        public override void MonthsToBuy(string subscriptionType, int numberOfMonthsOrDayToBuy, out int months, out int days)
        {
            days = 0;
            months = 0;
            if (
                    subscriptionType.NullSafeTrimToLower() == cDayPass.NullSafeTrimToLower()
                )
            {
                days = 1;
            }
            else if
                (
                    (subscriptionType.NullSafeTrimToLower() == cProfessional.NullSafeTrimToLower())
                    ||
                    (subscriptionType.NullSafeTrimToLower() == cPremium.NullSafeTrimToLower())
                    ||
                    (subscriptionType.NullSafeTrimToLower() == cPremiumPlus.NullSafeTrimToLower())
                )
            {
                months = 1;
            }

            days = days * numberOfMonthsOrDayToBuy;
            months = months * numberOfMonthsOrDayToBuy;
        }
        #endregion

        #region AA - ValidateFeeList
        /// <summary>
        /// Entries containing "select" in any case are skipped. Unlike the other methods here, the
        /// plan check is exact, case-sensitive and untrimmed. Each other value adds a model-level
        /// error.
        /// </summary>
        public override void ValidateFeeList(List<OneFee> FeeList, NameValueCollection errors)
        {
            #region AA Validate the values for the current real estate fee schedule
            foreach (OneFee item in FeeList)
            {
                if (item.Quantity.NullSafeTrimToLower().Contains("select"))
                {
                    continue;
                }
                else if (
                    (item.Quantity == cDayPass)
                    ||
                    (item.Quantity == cProfessional)
                    ||
                    (item.Quantity == cPremium)
                    ||
                    (item.Quantity == cPremiumPlus)
                    )
                {
                    continue;
                }
                else
                {
                    errors.Add(string.Empty, string.Format("Setting SubsriptionsAreBasedOnQuantitiesRange has invalid value [{0}].", item.Quantity));
                }
            }
            #endregion
        }
        #endregion

        #region AA - SetBankSpecialCase

        /// <summary>
        /// A description that contains any plan name, compared case-insensitively as a substring,
        /// returns 999999. Otherwise the quantity is returned unchanged.
        /// </summary>
        public override int SetBankSpecialCase(
            string subscriptionDesc, int Quanity)
        {
            subscriptionDesc = subscriptionDesc.NullSafeTrimToLower();
            if (
                    (subscriptionDesc.Contains(cDayPass.ToLower()))
                    ||
                    (subscriptionDesc.Contains(cProfessional.ToLower()))
                    ||
                    (subscriptionDesc.Contains(cPremium.ToLower()))
                    ||
                    (subscriptionDesc.Contains(cPremiumPlus.ToLower()))
                )
            {
                Quanity = 999999;
            }
            return Quanity;
        }
        #endregion

        #region AA - SetPaidtoDate
        /// <summary>
        /// A day pass expires one second before the same time tomorrow, whatever the count, because
        /// only days &gt; 0 is tested. Month plans step the months forward, move to the next
        /// midnight and go back a minute. At 14:30 with one month, the result is 23:59 on the same
        /// day of the month one month later. When neither applies, PaidToDate is left unchanged.
        /// </summary>
        public override void SetPaidtoDate(string SubscriptionType, ref DateTime PaidToDate, int numberOfMonthsOrDayToBuy)
        {
            #region AA
            int months;
            int days;
            MonthsToBuy(SubscriptionType, numberOfMonthsOrDayToBuy, out months, out days);
            if (days > 0)
            {
                PaidToDate = DateTime.Now.AddDays(1).AddSeconds(-1);
            }
            else if (months > 0)
            {
                PaidToDate = DateTime.Now.AddMonths(months).AddDays(1).Subtract(DateTime.Now.TimeOfDay).AddMinutes(-1);
            }
            #endregion
        }
        #endregion

        #region AA - NotLoggedOn
        public override void NotLoggedOn(

            ShowViewThisImageProperties tShowViewThisImageProperties
            )
        {
            // The base runs first, and its value for showPrintAndPreviewButton is then replaced
            // with the string "true".
            base.NotLoggedOn(tShowViewThisImageProperties);
            tShowViewThisImageProperties.showPrintAndPreviewButton = true.ToString().ToLower();
        }
        #endregion

        #endregion
    }
}
