namespace LandmarkWeb.welveLia {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="welveLia.ProcessingGatewaySoap")]
    public interface ProcessingGatewaySoap {
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode VT_Transaction_POST(System.Xml.XmlNode xmlPost);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode VT_CreateToken_POST(System.Xml.XmlNode xmlPost);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode VT_CreateToken_GET(System.Xml.XmlNode xmlGet);
        
        [System.ServiceModel.OperationContractAttribute()]
        string VT_Transaction_GET_nonNET(string strXML_GET);
        
        [System.ServiceModel.OperationContractAttribute()]
        string VT_Transaction_POST_nonNET(string strXML_POST);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode VT_Transaction_GET(System.Xml.XmlNode xmlGet);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode VT_Transaction_POST_Manatron(System.Xml.XmlNode xmlPost);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode VT_Transaction_GET_Manatron(System.Xml.XmlNode xmlGet);
        
        [System.ServiceModel.OperationContractAttribute()]
        string SendPaymentInformation(string xmlPost);
        
        [System.ServiceModel.OperationContractAttribute()]
        string SendPaymentVerificationRequest(string xmlPost);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode GetPaymentCategories(System.Xml.XmlNode xmlRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode GetPaymentTypes(System.Xml.XmlNode xmlRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        string test_nonNET(string strTEST);
        
        [System.ServiceModel.OperationContractAttribute()]
        string calculatefee_nonNET(string strXML_Fee);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode calculatefee_nonNET_XMLObjectResponse(string strXML_Fee);
        
        [System.ServiceModel.OperationContractAttribute()]
        string processTransaction_nonNET(string strXML_Transaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode processTransaction_nonNET_XMLObjectResponse(string strXML_Transaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        string processCredit_nonNET(string strXML_Credit);
        
        [System.ServiceModel.OperationContractAttribute()]
        string export_DetailedTransactions_nonNET(string strXML_ExportRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        string export_DetailedTransactions_Update_nonNET(string strXML_ExportRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Data.DataSet export_FeeStructure_CreditCards(System.Xml.XmlNode strXML_CCFeeRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode GetDebitAccount(System.Xml.XmlNode xmlDoc);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode GetDebitAccountHistory(System.Xml.XmlNode xmlDoc);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode calculateFee(System.Xml.XmlNode xmlFee);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode export_DetailedTransactions(System.Xml.XmlNode xmlExportRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        string verifyPaymentID_nonNET(string strXML_VerifyRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        string verifyTransaction_nonNET(string strXML_VerifyRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode verifyTransaction(System.Xml.XmlNode xmlVerifyRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode export_DetailedTransactions_Update(System.Xml.XmlNode xmlExportRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode export_checkReturns(System.Xml.XmlNode xmlExportRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode export_creditCardCredits(System.Xml.XmlNode xmlExportRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode export_checkCredits(System.Xml.XmlNode xmlExportRequest);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode verifyPaymentID(System.Xml.XmlNode xmlPaymentID);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode processHarrisTransaction(System.Xml.XmlNode xmlTransaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode processTransaction(System.Xml.XmlNode xmlTransaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode processCredit(System.Xml.XmlNode xmlCredit);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode insertPaymentIDLookup(System.Xml.XmlNode xmlPaymentIDLookUp);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode deletePaymentIDLookup(System.Xml.XmlNode xmlPaymentIDLookUp);
        
        [System.ServiceModel.OperationContractAttribute()]
        bool process_CC_Credit_Vantiv_LITE(string strClientKey, long dblAmountToBeCredited, string strTransactionID, int intCollectionMode, int intVoidCredit, int intCardType);
        
        [System.ServiceModel.OperationContractAttribute()]
        string recurringTransaction_TokenCreation_nonNet(string strTransaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode recurringTransaction_TokenCreation(System.Xml.XmlNode xmlTransaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        string updateToken_nonNet(string strTransaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode updateToken(System.Xml.XmlNode xmlTransaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        string processRecurringTransaction_ByToken_nonNet(string strTransaction);
        
        [System.ServiceModel.OperationContractAttribute()]
        System.Xml.XmlNode processRecurringTransaction_ByToken(System.Xml.XmlNode xmlTransaction);
    }
}
