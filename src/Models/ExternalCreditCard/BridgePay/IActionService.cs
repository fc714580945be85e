namespace LandmarkWeb.Models.ExternalCreditCard.BridgePay
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://bridgepaynetsecuretx.com/actionservice", ConfigurationName="BridgePay.IActionService")]
    public interface IActionService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://bridgepaynetsecuretx.com/actionservice/IActionService/AcquirePurchaseToken", ReplyAction="http://bridgepaynetsecuretx.com/actionservice/IActionService/AcquirePurchaseTokenResponse" +
            "")]
        string AcquirePurchaseToken(string userName, string passWord, string certificationId, int transactionAmount, string purchaserInfo, string transactionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://bridgepaynetsecuretx.com/actionservice/IActionService/AcquirePurchaseToken", ReplyAction="http://bridgepaynetsecuretx.com/actionservice/IActionService/AcquirePurchaseTokenResponse" +
            "")]
        System.Threading.Tasks.Task<string> AcquirePurchaseTokenAsync(string userName, string passWord, string certificationId, int transactionAmount, string purchaserInfo, string transactionInfo);
    }
}
