/*
 * Carries one button id for cart item detail, starting as "0".
 */
using System.Web;

namespace LandmarkWeb.Models.ECommerce
{
    public class cartItemsDetail
    {
        public cartItemsDetail()
        {
            buttonId = "0";
        }

        public string buttonId { get; set; }

    }
}
