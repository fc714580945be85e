/*
 * Holds the display state of one cart button: id, text, alert message, inflation flag and cart
 * status, with the constructor giving every field except gaButtonId a default.
 */
using System.Web;

namespace LandmarkWeb.Models.ECommerce
{
    public class cartButtonState
    {
        public cartButtonState()
        {
            buttonId = "0";
            buttonText = "unknown";
            alertMsg = "";
            eDocumentCartStatus = eDocumentCartStatusEnum.eUnknown;
            inflateButton = false;
        }

        public string buttonId { get; set; }
        /// <summary>
        /// The constructor leaves this unset, so it stays null until assigned.
        /// </summary>
        public string gaButtonId { get; set; }

        public string buttonText { get; set; }

        public string alertMsg { get; set; }

        public bool inflateButton { get; set; }
        public eDocumentCartStatusEnum eDocumentCartStatus { get; set; }

    }
}
