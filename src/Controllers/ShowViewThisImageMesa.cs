/*
 * County rules that keep the stored image only for users with rights and otherwise return a PNG
 * message in its place. The base constructor gets false. BankNotEmpty labels the pop-up "Show
 * Image". ModifyImageAsNeeded picks which message, if any, replaces the bytes, based on document
 * verification, sign-in state and the master account's rights.
 */
using System.Web;
using System.Data.SqlClient;


using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;

using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;
using LandmarkWeb.Models;
using System.ServiceModel;

namespace LandmarkWeb.Controllers
{
    public class ShowViewThisImageMesa : ShowViewThisImage
    {

        public ShowViewThisImageMesa(HttpSessionStateBase currentSession)
            : base(currentSession, false)
        {
        }
        #region AA - BankNotEmpty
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
                string showImageInPopUp = string.Format("Show Image (Bank={0})", masterAccount.SubscriptionBank);
                if (masterAccount.SubscriptionBank == 999999 || masterAccount.SubscriptionBank == 888888)
                {
                    showImageInPopUp = "Show Image";
                }
                // The first flag is false here, while it is true in the other counties'
                // BankNotEmpty.
                ShowViewThisImageProperties.Set(false, false, false, true, true, showImageInPopUp, "na");
            }
            #endregion

        }
        #endregion

        #region AA - ModifyImageAsNeeded
        public override byte[] ModifyImageAsNeeded(Document document, byte[] byteArray)
        {
            #region 1) Check subscribers stuff

            string msg = string.Empty;
            // Called before webUser is read. Its return value is not used; the null test below
            // decides whether there is a master account.
            CheckForValidActiveWebUser();
            WebUser masterAccount;

            if (webUser == null)
            {
                masterAccount = null;
            }
            else
            {
                masterAccount = GetMasterAccount(GetWebUserId);
            }


            #endregion

            #region 2)  Create image of varying messages

            // The unverified-document message takes precedence over both subscriber messages.
            if (ForUnverifiedDocumentShowInfoButDoNotAllowPurchaseOrViewingOfImage(document))
            {
                byteArray = Tiff.CreateCustomMsgPNG(Main.Instance().GetSettingValue.AllowViewingOfUnVerifiedDocumentDetailsButNotImageMessage, false);
            }
            else
            {
                if (masterAccount == null)
                {
                    msg = Main.Instance().GetSettingValue.NonSubscriberImageMessage();
                }
                else if (!UserCanViewOrPrint(masterAccount.Id, document.Id.ToString()))
                {
                    msg = Main.Instance().GetSettingValue.SubscriberImageMessage();
                }

                // An empty message means the user may see the image, and the original bytes are
                // returned.
                if (msg != string.Empty)
                {
                    byteArray = Tiff.CreateCustomMsgPNG(msg, false);
                }

            }

            #endregion

            #region 3) Return

            //Either the image as is OR the message image
            return byteArray;
            #endregion

        }
        #endregion
    }
}
