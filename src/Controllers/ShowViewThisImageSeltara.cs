/*
 * Keeps the image bytes as they are and expresses access through the watermark, using the same
 * UserCanViewOrPrint check for the watermark text, the watermark flag and the BankNotEmpty labels.
 * The subscription workflow is narrowed only when the configured model is "seltara". Fee lists,
 * plan names and fee levels are not overridden, so those come from ShowViewThisImage.
 * ShowViewThisImageIxrelin inherits all of this.
 */
using System.Web;
using System.Data.SqlClient;


using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;

using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System.ServiceModel;


namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Rules for this county: the image is unchanged and watermarked unless the user has rights;
    /// the subscription workflow is gated by the "seltara" model.
    /// </summary>
    public class ShowViewThisImageSeltara : ShowViewThisImage
    {
        public ShowViewThisImageSeltara(HttpSessionStateBase currentSession)
            : base(currentSession, false)
        {
        }

        #region AA - ApplySubscriptionBasedOnQuantityWorkFlow
        /// <summary>
        /// The base result stays true under the "seltara" model only for a non-null user with
        /// SubscriberLevel 1. The null test runs first, so SubscriberLevel is never read on a null
        /// user. Other models return the base result.
        /// </summary>
        public override bool ApplySubscriptionBasedOnQuantityWorkFlow(bool isEmployee, IWebUser webUser)
        {
            bool isSubscription = base.ApplySubscriptionBasedOnQuantityWorkFlow(isEmployee, webUser);
            if (isSubscription)
            {   //The webUser.SubscriptionType will either be na which will allow false as a return, this effectively puting into auto pay mode.
                //or non na which indicates a subscription type such as cProfessional or cPremium and this in effect makes the website work not paying per document.  Normal.
                if (Main.Instance().GetSettingValue.GetSubsriptionsAreBasedOnQuantitiesModel == "seltara")
                {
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
        /// With rights there is no pop-up label. Otherwise the label reads "Remove Watermark",
        /// followed by "(Bank=N)" unless the bank is 999999 or 888888.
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
        public override byte[] ModifyImageAsNeeded(Document document, byte[] byteArray)
        {
            return byteArray;
        }
        #endregion

        #region AA - NewWaterMarkText
        /// <summary>
        /// The site watermark applies and printing is off unless a signed-in user has rights. In
        /// that case the text is cleared, CheckForWatermarkAlways may set it again through the ref
        /// argument, and printing is allowed. The method always returns true.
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
        /// Returns false only when UserCanViewOrPrint allows this document for this user.
        /// </summary>
        public override bool ShowWaterMark(long webuserId, long docId)
        {
            bool result = true;
            if (UserCanViewOrPrint( webuserId , docId.ToString()))
            {
                result = false;
            }
            return result;
        }
        #endregion

    }
}
