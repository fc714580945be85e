/*
 * States of a document with respect to cart, purchase and availability.
 */
namespace LandmarkWeb.Models.ECommerce
{
    public enum eDocumentCartStatusEnum
    {
        eUnknown,
        eDocumentAlreadyPurchased,
        eDocInCart,
        eDocNotInCart,
        eRemoved,
        eUnavailble
    }
}
