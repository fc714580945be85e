/*
 * Gets a ready payment link from the order service, passing the return and cancel paths, the
 * order's total fees, its email and its id.
 */
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.ExternalCreditCard.PayNowLink
{
    public class PayNowLinkProvider
    {
        private readonly ExternalCreditCardSetting _setting;
        private readonly Order _order;
        private readonly WebUser _user;
        private readonly string _path;
        private readonly string _cancelPath;

        public PayNowLinkProvider(ExternalCreditCardSetting setting, Order order, WebUser user, string path, string cancelPath)
        {
            _setting = setting;
            _order = order;
            _user = user;
            _path = path;
            _cancelPath = cancelPath;
        }

        public ExternalCreditCardResponse GetUrl()
        {
            string paynowLink = "";
            paynowLink = Main.Instance().OrderService.GetCreditCardPaymentURL(_path, _cancelPath, this._order.TotalFees(), this._order.Email, this._order.Id);

            // Unlike the form-posting providers, Post is false and there is no PostData; the link
            // itself is the target.
            return new ExternalCreditCardResponse(true, null, paynowLink)
            {
                Post = false,
                PostData = null
            };
        }
    }
}
