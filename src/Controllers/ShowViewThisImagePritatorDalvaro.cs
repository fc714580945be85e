/*
 * County rules built on three plan names: "unlimited", "unlimited corporate" and "corporate". The
 * image bytes are never changed. Access is shown through the watermark instead: NewWaterMarkText
 * and ShowWaterMark drop it only when UserCanViewOrPrint allows the document. The subscription
 * workflow is narrowed under the "pritatorkansas" model. Fee-list validation, price-to-plan lookup
 * and fee levels all use the lowercase constants.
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
    public class ShowViewThisImagePritatorDalvaro : ShowViewThisImage
    {
        /// <summary>
        /// The constants are lowercase so they can be compared directly with values already passed
        /// through NullSafeTrimToLower.
        /// </summary>
        public const string cUnlimited = "unlimited";
        public const string cUnlimitedCorperate = "unlimited corporate";
        public const string cCorperate = "corporate";

        public ShowViewThisImagePritatorDalvaro(HttpSessionStateBase currentSession)
            : base(currentSession, false)
        {
        }

        #region AA - ApplySubscriptionBasedOnQuantityWorkFlow
        /// <summary>
        /// The base result is kept. Under the "pritatorkansas" model, it stays true only for a
        /// non-null user whose SubscriberLevel is 1, so a level 2 user gets false. Other models
        /// return the base result unchanged.
        /// </summary>
        public override bool ApplySubscriptionBasedOnQuantityWorkFlow(bool isEmployee, IWebUser webUser)
        {
            bool isSubscription = base.ApplySubscriptionBasedOnQuantityWorkFlow(isEmployee, webUser);
            if (isSubscription)
            {   //The webUser.SubscriptionType will either be na which will allow false as a return, this effectively puting into auto pay mode.
                //or non na which indicates a subscription type such as cProfessional or cPremium and this in effect makes the website work not paying per document.  Normal.

                if (Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantitiesModel == "pritatorkansas")
                {
                    // The null test comes first, and the short-circuit keeps SubscriberLevel from
                    // being read on a null user.
                    if (

                            (!(webUser != null))
                            ||
                            (webUser.SubscriberLevel != 1)

                        )
                    {
                        isSubscription = false;
                    }
                }
            }

            return isSubscription;

        }
        #endregion


        #region AA - BankNotEmpty
        /// <summary>
        /// Same rule as the other counties: with rights there is no label; otherwise the label is
        /// "Remove Watermark", with "(Bank=N)" unless the bank is 999999 or 888888.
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

        #region AA - ModifyImageAsNeeded
        /// <summary>
        /// Returns the bytes unchanged, because access here is expressed through the watermark.
        /// </summary>
        public override byte[] ModifyImageAsNeeded(Document document, byte[] byteArray)
        {
            return byteArray;
        }
        #endregion

        #region AA - NewWaterMarkText
        /// <summary>
        /// Starts from the site watermark text and marks the document as not printable. For a user
        /// with rights, the text is cleared and passed by ref to CheckForWatermarkAlways, which may
        /// change it, and printing is allowed. The method always returns true.
        /// </summary>
        public override bool NewWaterMarkText(

            WebUser webuser,
            Document document,
            out string newWaterMarkText, out bool bDocumentCanBePrinted)
        {
            #region AA) init
            bDocumentCanBePrinted = false;
            newWaterMarkText = Main.Instance().GetSettingValue.GetWebsiteWatermarkText();
            #endregion

            #region AB) user specific
            if (webuser != null)
            {
                if (UserCanViewOrPrint(webuser.Id, document.Id.ToString()))
                {
                    newWaterMarkText = string.Empty;
                    _FenrizaBaseController.CheckForWatermarkAlways(ref newWaterMarkText, null);
                    bDocumentCanBePrinted = true;
                }
            }
            #endregion

            #region AC) return value
            return true;
            #endregion
        }
        #endregion

        #region AA - Push the subscription watermark 
        /// <summary>
        /// Returns false only when UserCanViewOrPrint allows the document, and true otherwise.
        /// </summary>
        public override bool ShowWaterMark(long webuserId, long docId)
        {
            bool result = true;
            if (UserCanViewOrPrint(webuserId, docId.ToString()))
            {
                result = false;
            }
            return result;
        }
        #endregion

        #region AA - GetSubscriptionType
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
                    // Unlike Valvitec, the plan name is lowercased here to match the lowercase
                    // constants.
                    subscriptionTypeForBinding = OneFee.Quantity.NullSafeTrimToLower();

                    break;
                }
            }
            #endregion

            return subscriptionTypeForBinding;
        }
        #endregion

        #region AA - SetBankBasedSubscriptionType
        /// <summary>
        /// Lowercases the user's SubscriptionType in place. Both corporate types give fee level 200
        /// and "unlimited" gives 100, each as a bank purchase. Any other type returns false with 0.
        /// Unlike the AlmeRix rules, SubscriptionBank is not touched.
        /// </summary>
        public override bool SetBankBasedSubscriptionType(WebUser tWebUser,
            int bankPurchaseQuantity, out int FeeLevel)
        {
            bool isBankPurchase = false;
            FeeLevel = 0;
            tWebUser.SubscriptionType = tWebUser.SubscriptionType.NullSafeTrimToLower();


            {

                if (tWebUser.SubscriptionType == cUnlimitedCorperate || tWebUser.SubscriptionType == cCorperate)
                {
                    isBankPurchase = true;
                    FeeLevel = 200;
                }
                else if (tWebUser.SubscriptionType == cUnlimited)
                {
                    isBankPurchase = true;
                    FeeLevel = 100;
                }
            }

            return isBankPurchase;

        }
        #endregion

        #region AA - ValidateFeeList
        /// <summary>
        /// Each Quantity is trimmed and lowercased in place, so the caller's list keeps the change
        /// and the exact comparisons below ignore case. Entries containing "select" are skipped,
        /// the three plan names pass, and any other value adds a model-level error.
        /// </summary>
        public override void ValidateFeeList(List<OneFee> FeeList, NameValueCollection errors)
        {
            #region AA Validate the values for the current real estate fee schedule
            foreach (OneFee item in FeeList)
            {
                item.Quantity = item.Quantity.NullSafeTrimToLower();
                if (item.Quantity.NullSafeTrimToLower().Contains("select"))
                {
                    continue;
                }
                else if (
                    (item.Quantity == cUnlimited)
                    ||
                    (item.Quantity == cUnlimitedCorperate)
                    ||
                    (item.Quantity == cCorperate)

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
    }
}
