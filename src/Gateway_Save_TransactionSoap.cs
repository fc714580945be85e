/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="Gateway_Save_TransactionSoap")]
public interface Gateway_Save_TransactionSoap {
    
    // CODEGEN: Generating message contract since the operation SaveTransactionInfo is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SaveTransactionInfo", ReplyAction="*")]
    SaveTransactionInfoResponse SaveTransactionInfo(SaveTransactionInfoRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SaveTransactionInfo", ReplyAction="*")]
    System.Threading.Tasks.Task<SaveTransactionInfoResponse> SaveTransactionInfoAsync(SaveTransactionInfoRequest request);
    
    // CODEGEN: Generating message contract since the operation GetTransactionInfoByTransID is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetTransactionInfoByTransID", ReplyAction="*")]
    GetTransactionInfoByTransIDResponse GetTransactionInfoByTransID(GetTransactionInfoByTransIDRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetTransactionInfoByTransID", ReplyAction="*")]
    System.Threading.Tasks.Task<GetTransactionInfoByTransIDResponse> GetTransactionInfoByTransIDAsync(GetTransactionInfoByTransIDRequest request);
    
    // CODEGEN: Generating message contract since the operation GetTransactionInfoByInternalID is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetTransactionInfoByInternalID", ReplyAction="*")]
    GetTransactionInfoByInternalIDResponse GetTransactionInfoByInternalID(GetTransactionInfoByInternalIDRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetTransactionInfoByInternalID", ReplyAction="*")]
    System.Threading.Tasks.Task<GetTransactionInfoByInternalIDResponse> GetTransactionInfoByInternalIDAsync(GetTransactionInfoByInternalIDRequest request);
    
    // CODEGEN: Generating message contract since the operation GetTransactionInfoByItemNumber is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetTransactionInfoByItemNumber", ReplyAction="*")]
    GetTransactionInfoByItemNumberResponse
        GetTransactionInfoByItemNumber(GetTransactionInfoByItemNumberRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetTransactionInfoByItemNumber", ReplyAction="*")]
    System.Threading.Tasks.Task<GetTransactionInfoByItemNumberResponse>
        GetTransactionInfoByItemNumberAsync(GetTransactionInfoByItemNumberRequest request);
    
    // CODEGEN: Generating message contract since the operation UpdateUDFields is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UpdateUDFields", ReplyAction="*")]
    UpdateUDFieldsResponse UpdateUDFields(UpdateUDFieldsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UpdateUDFields", ReplyAction="*")]
    System.Threading.Tasks.Task<UpdateUDFieldsResponse> UpdateUDFieldsAsync(UpdateUDFieldsRequest request);
    
    // CODEGEN: Generating message contract since the operation GetPaidTransactionByDate is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetPaidTransactionByDate", ReplyAction="*")]
    GetPaidTransactionByDateResponse GetPaidTransactionByDate(GetPaidTransactionByDateRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetPaidTransactionByDate", ReplyAction="*")]
    System.Threading.Tasks.Task<GetPaidTransactionByDateResponse> GetPaidTransactionByDateAsync(GetPaidTransactionByDateRequest request);
}
