/*
 * Registers the order's fees and the buyer's contact details with a remote transaction service
 * over SOAP, then points the user at the external payment page keyed by the returned transaction
 * id. On success the id is also kept in session, so the call needs a live HttpContext with session
 * state.
 */
using Landmark.Domain.MainModule.Entities;
using System.Linq;
using System.ServiceModel;
using System.Web;
using tempuri.org;

namespace LandmarkWeb.Models.ExternalCreditCard.nCourt
{
    public class nCourtProvider
    {
        private ExternalCreditCardSetting _setting;
        private Order _order;
        private WebUser _user;
        private string _path;

        public nCourtProvider(ExternalCreditCardSetting setting, Order order, WebUser user, string path)
        {
            _setting = setting;
            _order = order;
            _user = user;
            _path = path;
        }

        public ExternalCreditCardResponse GetUrl()
        {
            // Each fee becomes a line item numbered from 0 in flattening order, with its amount
            // converted from decimal to double.
            var fees = this._order.Documents
                .SelectMany(x => x.DocumentFees)
                .Select((x, i) => new Gateway_Fee { Sequence = i, Description = x.Description, Amount = System.Convert.ToDouble(x.DisburseAmount), ItemNumber = x.Id.ToString() })
                .ToArray();

            BasicHttpBinding binding = new BasicHttpBinding();
            // Transport security means the service URL must be HTTPS.
            binding.Security.Mode = BasicHttpSecurityMode.Transport;

            Gateway_Save_TransactionSoapClient serviceClient = new Gateway_Save_TransactionSoapClient(binding, new EndpointAddress(this._setting.ServiceUrl));
            // When the user has a company name it goes in LastName with FirstName blank; otherwise
            // the personal first and last names are sent.
            GatewayResponse transaction = serviceClient.SaveTransactionInfo(this._setting.Username, this._setting.Password, new Gateway_Transaction
            {
                OrganizationGUID = this._setting.Token,
                InternalID = this._order.Id.ToString(),
                ReturnURL = this._path,
                FirstName = string.IsNullOrWhiteSpace(this._user.CompanyName) ? this._user.FirstName : "",
                LastName = string.IsNullOrWhiteSpace(this._user.CompanyName) ? this._user.LastName : this._user.CompanyName,
                Address1 = this._user.AddressLine1,
                Address2 = this._user.AddressLine2,
                City = this._user.City,
                State = this._user.State,
                Zip = this._user.ZipCode,
                PhoneNumber = this._user.PhoneNumber,
                EmailAddress = this._user.Email,
                FeeList = fees
            });

            // A failed save returns the service's message instead of a URL.
            if (transaction.Success)
            {
                // For TransId 123 the URL is ExternalUrl plus "?TransId=123", and the same id is
                // stored under "ExternalCreditCardTransId".
                HttpContext.Current.Session["ExternalCreditCardTransId"] = transaction.TransId;
                return new ExternalCreditCardResponse(true, null, this._setting.ExternalUrl + "?TransId=" + transaction.TransId);
            }
            else
                return new ExternalCreditCardResponse(false, transaction.Message, null);
        }
    }
}
