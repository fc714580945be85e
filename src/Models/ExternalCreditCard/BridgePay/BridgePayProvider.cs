using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.Services;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace LandmarkWeb.Models.ExternalCreditCard.BridgePay
{
    public class BridgePayProvider
    {
        private readonly ExternalCreditCardSetting _setting;
        private readonly Order _order;
        private readonly WebUser _user;
        private readonly string _path;
        private readonly string _cancelPath;
        private readonly string _purchaseToken;

        public BridgePayProvider(ExternalCreditCardSetting setting, Order order, WebUser user, string path, string cancelPath, string purchaseToken)
        {
            _setting = setting;
            _order = order;
            _user = user;
            _path = path;
            _cancelPath = cancelPath;
            _purchaseToken = purchaseToken;
        }

        public ExternalCreditCardResponse GetUrl()
        {
            ExternalCreditCardResponse result = null;

            var total = Math.Round(this._order.Documents.SelectMany(x => x.DocumentFees).Sum(x => x.DisburseAmount), 2, MidpointRounding.AwayFromZero);

            if (!string.IsNullOrWhiteSpace(_purchaseToken))
            {
                var softwareVendorVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace('.', '-');

                BridgePayPostData postData = new BridgePayPostData
                {
                    TotalAmt = total,
                    TransType = "Sale",
                    Mode = "PaymentForm",
                    PurchaseToken = _purchaseToken,
                    Login = _setting.Username,
                    Password = _setting.Password,
                    InvoiceNum = this._order.Id.ToString(),
                    ReceiptURL = _path,
                    CompleteURL = _path,
                    CancelUrl = _cancelPath,
                    SoftwareVendor = "Sample Vendor Landmark-"  + softwareVendorVersion
            };

                result = new ExternalCreditCardResponse(true, null, _setting.ExternalUrl) { Post = true, PostData = JsonConvert.SerializeObject(postData) };

            }
            else
            {
                result = new ExternalCreditCardResponse(false, "Unable to generate BridgePay purchase token.", null);
            }

            return result;
        }

        public string GetPurchaseToken()
        {
            string result = null;
            IActionService service = null;
            try
            {
                var total = Math.Round(this._order.Documents.SelectMany(x => x.DocumentFees).Sum(x => x.DisburseAmount), 2, MidpointRounding.AwayFromZero);
                var amount = (int)(total * 100);

                service = ServiceUtilities.GetChannelFactory<IActionService>(_setting.ServiceUrl, 5).CreateChannel();
                result = service.AcquirePurchaseToken(_setting.Username, _setting.Password, null, amount, null, this._order.Id.ToString());

                ((System.ServiceModel.ICommunicationObject)service).Close();
            }
            catch
            {
                if (service != null) ((System.ServiceModel.ICommunicationObject)service).Abort();
                throw;
            }

            return result;
        }

        private string GetPurchaseToken(string username, string password, decimal amount, long orderId)
        {
            
            string result = null;
            IActionService service = null;
            try
            {
                var convertedAmount = (int)(amount * 100);
                
                service = ServiceUtilities.GetChannelFactory<IActionService>(_setting.ServiceUrl, 5).CreateChannel();
                result = service.AcquirePurchaseToken(username, password, null, convertedAmount, null, orderId.ToString());

                ((System.ServiceModel.ICommunicationObject)service).Close();
            }
            catch
            {
                if (service != null) ((System.ServiceModel.ICommunicationObject)service).Abort();
                throw;
            }

            return result;
        }
    }

    class BridgePayPostData
    {
        public string PurchaseToken { get; set; }
        public string Mode { get; set; }
        public string TransType { get; set; }
        public decimal TotalAmt { get; set; }
        public string InvoiceNum { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string ReceiptURL { get; set; }
        public string ReturnReceiptUrl { get; set; }
        public string CompleteURL { get; set; }
        public string FailURL { get; set; }
        public string CancelUrl { get; set; }
        public string ReturnURL { get; set; }
        public string SoftwareVendor { get; set; }
    }
}

namespace LandmarkWeb.Models.ExternalCreditCard.BridgePay
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ActionServiceClient : System.ServiceModel.ClientBase<LandmarkWeb.Models.ExternalCreditCard.BridgePay.IActionService>, LandmarkWeb.Models.ExternalCreditCard.BridgePay.IActionService
    {

        public ActionServiceClient()
        {
        }

        public ActionServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public ActionServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ActionServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ActionServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public string AcquirePurchaseToken(string userName, string passWord, string certificationId, int transactionAmount, string purchaserInfo, string transactionInfo)
        {
            return base.Channel.AcquirePurchaseToken(userName, passWord, certificationId, transactionAmount, purchaserInfo, transactionInfo);
        }

        public global::System.Threading.Tasks.Task<string> AcquirePurchaseTokenAsync(string userName, string passWord, string certificationId, int transactionAmount, string purchaserInfo, string transactionInfo)
        {
            return base.Channel.AcquirePurchaseTokenAsync(userName, passWord, certificationId, transactionAmount, purchaserInfo, transactionInfo);
        }
    }
}
