#pragma warning disable 1591
using Landmark.Web.EFilingSVC;

namespace tempuri.org {
    using System.Diagnostics;
    using System.ComponentModel;
    using System;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Gateway_Transaction", Namespace="http://tempuri.org/")]
    public class Gateway_Transaction : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private Gateway_Fee[] FeeListField;
        
        private string OrganizationGUIDField;
        
        private string TransactionIDField;
        
        private string InternalIDField;
        
        private string ReturnURLField;
        
        private string FirstNameField;
        
        private string LastNameField;
        
        private string Address1Field;
        
        private string Address2Field;
        
        private string CityField;
        
        private string StateField;
        
        private string ZipField;
        
        private string PhoneNumberField;
        
        private string EmailAddressField;
        
        private string PaidFirstNameField;
        
        private string PaidLastNameField;
        
        private string PaidAddressField;
        
        private string PaidCityField;
        
        private string PaidStateField;
        
        private string PaidZipField;
        
        private string UDField1Field;
        
        private string UDField2Field;
        
        private string UDField3Field;
        
        private string UDField4Field;
        
        private string UDField5Field;
        
        private string UDField6Field;
        
        private bool IsPaidField;
        
        private System.DateTime PaidDateField;
        
        private string PaidMessageField;
        
        private string PaidInvoiceNumberField;
        
        private string AccountIDField;
        
        private string PartyIDField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public Gateway_Fee[] FeeList {
            get {
                return this.FeeListField;
            }
            set {
                this.FeeListField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OrganizationGUID {
            get {
                return this.OrganizationGUIDField;
            }
            set {
                this.OrganizationGUIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string TransactionID {
            get {
                return this.TransactionIDField;
            }
            set {
                this.TransactionIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string InternalID {
            get {
                return this.InternalIDField;
            }
            set {
                this.InternalIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string ReturnURL {
            get {
                return this.ReturnURLField;
            }
            set {
                this.ReturnURLField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string FirstName {
            get {
                return this.FirstNameField;
            }
            set {
                this.FirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string LastName {
            get {
                return this.LastNameField;
            }
            set {
                this.LastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string Address1 {
            get {
                return this.Address1Field;
            }
            set {
                this.Address1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string Address2 {
            get {
                return this.Address2Field;
            }
            set {
                this.Address2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string City {
            get {
                return this.CityField;
            }
            set {
                this.CityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string State {
            get {
                return this.StateField;
            }
            set {
                this.StateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string Zip {
            get {
                return this.ZipField;
            }
            set {
                this.ZipField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=12)]
        public string PhoneNumber {
            get {
                return this.PhoneNumberField;
            }
            set {
                this.PhoneNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=13)]
        public string EmailAddress {
            get {
                return this.EmailAddressField;
            }
            set {
                this.EmailAddressField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=14)]
        public string PaidFirstName {
            get {
                return this.PaidFirstNameField;
            }
            set {
                this.PaidFirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=15)]
        public string PaidLastName {
            get {
                return this.PaidLastNameField;
            }
            set {
                this.PaidLastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=16)]
        public string PaidAddress {
            get {
                return this.PaidAddressField;
            }
            set {
                this.PaidAddressField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=17)]
        public string PaidCity {
            get {
                return this.PaidCityField;
            }
            set {
                this.PaidCityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=18)]
        public string PaidState {
            get {
                return this.PaidStateField;
            }
            set {
                this.PaidStateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=19)]
        public string PaidZip {
            get {
                return this.PaidZipField;
            }
            set {
                this.PaidZipField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=20)]
        public string UDField1 {
            get {
                return this.UDField1Field;
            }
            set {
                this.UDField1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=21)]
        public string UDField2 {
            get {
                return this.UDField2Field;
            }
            set {
                this.UDField2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=22)]
        public string UDField3 {
            get {
                return this.UDField3Field;
            }
            set {
                this.UDField3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=23)]
        public string UDField4 {
            get {
                return this.UDField4Field;
            }
            set {
                this.UDField4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=24)]
        public string UDField5 {
            get {
                return this.UDField5Field;
            }
            set {
                this.UDField5Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=25)]
        public string UDField6 {
            get {
                return this.UDField6Field;
            }
            set {
                this.UDField6Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=26)]
        public bool IsPaid {
            get {
                return this.IsPaidField;
            }
            set {
                this.IsPaidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=27)]
        public System.DateTime PaidDate {
            get {
                return this.PaidDateField;
            }
            set {
                this.PaidDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=28)]
        public string PaidMessage {
            get {
                return this.PaidMessageField;
            }
            set {
                this.PaidMessageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=29)]
        public string PaidInvoiceNumber {
            get {
                return this.PaidInvoiceNumberField;
            }
            set {
                this.PaidInvoiceNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=30)]
        public string AccountID {
            get {
                return this.AccountIDField;
            }
            set {
                this.AccountIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=31)]
        public string PartyID {
            get {
                return this.PartyIDField;
            }
            set {
                this.PartyIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Gateway_Fee", Namespace="http://tempuri.org/")]
    public class Gateway_Fee : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int SequenceField;
        
        private string DescriptionField;
        
        private string ItemNumberField;

        private double AmountField;
        
        private string UDField1Field;
        
        private string UDField2Field;
        
        private string UDField3Field;
        
        private string UDField4Field;
        
        private string UDField5Field;
        
        private string UDField6Field;
        
        private string AccountIDField;
        
        private string PartyIDField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Sequence {
            get {
                return this.SequenceField;
            }
            set {
                this.SequenceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string ItemNumber {
            get {
                return this.ItemNumberField;
            }
            set {
                this.ItemNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public double Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string UDField1 {
            get {
                return this.UDField1Field;
            }
            set {
                this.UDField1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string UDField2 {
            get {
                return this.UDField2Field;
            }
            set {
                this.UDField2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string UDField3 {
            get {
                return this.UDField3Field;
            }
            set {
                this.UDField3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string UDField4 {
            get {
                return this.UDField4Field;
            }
            set {
                this.UDField4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string UDField5 {
            get {
                return this.UDField5Field;
            }
            set {
                this.UDField5Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string UDField6 {
            get {
                return this.UDField6Field;
            }
            set {
                this.UDField6Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string AccountID {
            get {
                return this.AccountIDField;
            }
            set {
                this.AccountIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string PartyID {
            get {
                return this.PartyIDField;
            }
            set {
                this.PartyIDField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GatewayResponse", Namespace="http://tempuri.org/")]
    public class GatewayResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string MessageField;
        
        private bool SuccessField;
        
        private string TransIdField;
        
        private string SubmissionIdField;
        
        private string TokenField;
        
        private string AuthIdField;
        
        private string TransactionURLField;
        
        private string UDField1Field;
        
        private string UDField2Field;
        
        private string UDField3Field;
        
        private string UDField4Field;
        
        private string UDField5Field;
        
        private string UDField6Field;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool Success {
            get {
                return this.SuccessField;
            }
            set {
                this.SuccessField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string TransId {
            get {
                return this.TransIdField;
            }
            set {
                this.TransIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string SubmissionId {
            get {
                return this.SubmissionIdField;
            }
            set {
                this.SubmissionIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Token {
            get {
                return this.TokenField;
            }
            set {
                this.TokenField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string AuthId {
            get {
                return this.AuthIdField;
            }
            set {
                this.AuthIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string TransactionURL {
            get {
                return this.TransactionURLField;
            }
            set {
                this.TransactionURLField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string UDField1 {
            get {
                return this.UDField1Field;
            }
            set {
                this.UDField1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string UDField2 {
            get {
                return this.UDField2Field;
            }
            set {
                this.UDField2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string UDField3 {
            get {
                return this.UDField3Field;
            }
            set {
                this.UDField3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string UDField4 {
            get {
                return this.UDField4Field;
            }
            set {
                this.UDField4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string UDField5 {
            get {
                return this.UDField5Field;
            }
            set {
                this.UDField5Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=12)]
        public string UDField6 {
            get {
                return this.UDField6Field;
            }
            set {
                this.UDField6Field = value;
            }
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class Gateway_Save_TransactionSoapClient : System.ServiceModel.ClientBase<Gateway_Save_TransactionSoap>, Gateway_Save_TransactionSoap {
    
    public Gateway_Save_TransactionSoapClient() {
    }

    public Gateway_Save_TransactionSoapClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }

    public Gateway_Save_TransactionSoapClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }

    public Gateway_Save_TransactionSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }

    public Gateway_Save_TransactionSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    SaveTransactionInfoResponse Gateway_Save_TransactionSoap.SaveTransactionInfo(SaveTransactionInfoRequest request) {
        return base.Channel.SaveTransactionInfo(request);
    }

    public tempuri.org.GatewayResponse SaveTransactionInfo(string strnCourtUserName, string strnCourtPassword, tempuri.org.Gateway_Transaction objTransaction) {
        SaveTransactionInfoRequest inValue = new SaveTransactionInfoRequest();
        inValue.Body = new SaveTransactionInfoRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.objTransaction = objTransaction;
        SaveTransactionInfoResponse retVal = ((Gateway_Save_TransactionSoap)(this)).SaveTransactionInfo(inValue);
        return retVal.Body.SaveTransactionInfoResult;
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<SaveTransactionInfoResponse> Gateway_Save_TransactionSoap.SaveTransactionInfoAsync(SaveTransactionInfoRequest request) {
        return base.Channel.SaveTransactionInfoAsync(request);
    }

    public System.Threading.Tasks.Task<SaveTransactionInfoResponse> SaveTransactionInfoAsync(string strnCourtUserName, string strnCourtPassword, tempuri.org.Gateway_Transaction objTransaction) {
        SaveTransactionInfoRequest inValue = new SaveTransactionInfoRequest();
        inValue.Body = new SaveTransactionInfoRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.objTransaction = objTransaction;
        return ((Gateway_Save_TransactionSoap)(this)).SaveTransactionInfoAsync(inValue);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetTransactionInfoByTransIDResponse Gateway_Save_TransactionSoap.GetTransactionInfoByTransID(GetTransactionInfoByTransIDRequest request) {
        return base.Channel.GetTransactionInfoByTransID(request);
    }

    public tempuri.org.Gateway_Transaction GetTransactionInfoByTransID(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strTransID) {
        GetTransactionInfoByTransIDRequest inValue = new GetTransactionInfoByTransIDRequest();
        inValue.Body = new GetTransactionInfoByTransIDRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strTransID = strTransID;
        GetTransactionInfoByTransIDResponse retVal = ((Gateway_Save_TransactionSoap)(this)).GetTransactionInfoByTransID(inValue);
        return retVal.Body.GetTransactionInfoByTransIDResult;
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetTransactionInfoByTransIDResponse> Gateway_Save_TransactionSoap.GetTransactionInfoByTransIDAsync(GetTransactionInfoByTransIDRequest request) {
        return base.Channel.GetTransactionInfoByTransIDAsync(request);
    }

    public System.Threading.Tasks.Task<GetTransactionInfoByTransIDResponse> GetTransactionInfoByTransIDAsync(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strTransID) {
        GetTransactionInfoByTransIDRequest inValue = new GetTransactionInfoByTransIDRequest();
        inValue.Body = new GetTransactionInfoByTransIDRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strTransID = strTransID;
        return ((Gateway_Save_TransactionSoap)(this)).GetTransactionInfoByTransIDAsync(inValue);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetTransactionInfoByInternalIDResponse Gateway_Save_TransactionSoap.GetTransactionInfoByInternalID(GetTransactionInfoByInternalIDRequest request) {
        return base.Channel.GetTransactionInfoByInternalID(request);
    }

    public tempuri.org.Gateway_Transaction GetTransactionInfoByInternalID(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strInternalID) {
        GetTransactionInfoByInternalIDRequest inValue = new GetTransactionInfoByInternalIDRequest();
        inValue.Body = new GetTransactionInfoByInternalIDRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strInternalID = strInternalID;
        GetTransactionInfoByInternalIDResponse retVal = ((Gateway_Save_TransactionSoap)(this)).GetTransactionInfoByInternalID(inValue);
        return retVal.Body.GetTransactionInfoByInternalIDResult;
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetTransactionInfoByInternalIDResponse> Gateway_Save_TransactionSoap.GetTransactionInfoByInternalIDAsync(GetTransactionInfoByInternalIDRequest request) {
        return base.Channel.GetTransactionInfoByInternalIDAsync(request);
    }

    public System.Threading.Tasks.Task<GetTransactionInfoByInternalIDResponse> GetTransactionInfoByInternalIDAsync(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strInternalID) {
        GetTransactionInfoByInternalIDRequest inValue = new GetTransactionInfoByInternalIDRequest();
        inValue.Body = new GetTransactionInfoByInternalIDRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strInternalID = strInternalID;
        return ((Gateway_Save_TransactionSoap)(this)).GetTransactionInfoByInternalIDAsync(inValue);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetTransactionInfoByItemNumberResponse Gateway_Save_TransactionSoap.GetTransactionInfoByItemNumber(GetTransactionInfoByItemNumberRequest request) {
        return base.Channel.GetTransactionInfoByItemNumber(request);
    }

    public tempuri.org.Gateway_Transaction GetTransactionInfoByItemNumber(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strItemNumber) {
        GetTransactionInfoByItemNumberRequest inValue = new GetTransactionInfoByItemNumberRequest();
        inValue.Body = new GetTransactionInfoByItemNumberRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strItemNumber = strItemNumber;
        GetTransactionInfoByItemNumberResponse retVal = ((Gateway_Save_TransactionSoap)(this)).GetTransactionInfoByItemNumber(inValue);
        return retVal.Body.GetTransactionInfoByItemNumberResult;
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetTransactionInfoByItemNumberResponse> Gateway_Save_TransactionSoap.GetTransactionInfoByItemNumberAsync(GetTransactionInfoByItemNumberRequest request) {
        return base.Channel.GetTransactionInfoByItemNumberAsync(request);
    }

    public System.Threading.Tasks.Task<GetTransactionInfoByItemNumberResponse> GetTransactionInfoByItemNumberAsync(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strItemNumber) {
        GetTransactionInfoByItemNumberRequest inValue = new GetTransactionInfoByItemNumberRequest();
        inValue.Body = new GetTransactionInfoByItemNumberRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strItemNumber = strItemNumber;
        return ((Gateway_Save_TransactionSoap)(this)).GetTransactionInfoByItemNumberAsync(inValue);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    UpdateUDFieldsResponse Gateway_Save_TransactionSoap.UpdateUDFields(UpdateUDFieldsRequest request) {
        return base.Channel.UpdateUDFields(request);
    }

    public bool UpdateUDFields(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strTransID, string strUDField1, string strUDField2, string strUDField3, string strUDField4, string strUDField5, string strUDField6) {
        UpdateUDFieldsRequest inValue = new UpdateUDFieldsRequest();
        inValue.Body = new UpdateUDFieldsRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strTransID = strTransID;
        inValue.Body.strUDField1 = strUDField1;
        inValue.Body.strUDField2 = strUDField2;
        inValue.Body.strUDField3 = strUDField3;
        inValue.Body.strUDField4 = strUDField4;
        inValue.Body.strUDField5 = strUDField5;
        inValue.Body.strUDField6 = strUDField6;
        UpdateUDFieldsResponse retVal = ((Gateway_Save_TransactionSoap)(this)).UpdateUDFields(inValue);
        return retVal.Body.UpdateUDFieldsResult;
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<UpdateUDFieldsResponse> Gateway_Save_TransactionSoap.UpdateUDFieldsAsync(UpdateUDFieldsRequest request) {
        return base.Channel.UpdateUDFieldsAsync(request);
    }

    public System.Threading.Tasks.Task<UpdateUDFieldsResponse> UpdateUDFieldsAsync(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strTransID, string strUDField1, string strUDField2, string strUDField3, string strUDField4, string strUDField5, string strUDField6) {
        UpdateUDFieldsRequest inValue = new UpdateUDFieldsRequest();
        inValue.Body = new UpdateUDFieldsRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.strTransID = strTransID;
        inValue.Body.strUDField1 = strUDField1;
        inValue.Body.strUDField2 = strUDField2;
        inValue.Body.strUDField3 = strUDField3;
        inValue.Body.strUDField4 = strUDField4;
        inValue.Body.strUDField5 = strUDField5;
        inValue.Body.strUDField6 = strUDField6;
        return ((Gateway_Save_TransactionSoap)(this)).UpdateUDFieldsAsync(inValue);
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetPaidTransactionByDateResponse Gateway_Save_TransactionSoap.GetPaidTransactionByDate(GetPaidTransactionByDateRequest request) {
        return base.Channel.GetPaidTransactionByDate(request);
    }

    public tempuri.org.Gateway_Transaction[] GetPaidTransactionByDate(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, System.DateTime dtStartDate, System.DateTime dtEndDate) {
        GetPaidTransactionByDateRequest inValue = new GetPaidTransactionByDateRequest();
        inValue.Body = new GetPaidTransactionByDateRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.dtStartDate = dtStartDate;
        inValue.Body.dtEndDate = dtEndDate;
        GetPaidTransactionByDateResponse retVal = ((Gateway_Save_TransactionSoap)(this)).GetPaidTransactionByDate(inValue);
        return retVal.Body.GetPaidTransactionByDateResult;
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetPaidTransactionByDateResponse> Gateway_Save_TransactionSoap.GetPaidTransactionByDateAsync(GetPaidTransactionByDateRequest request) {
        return base.Channel.GetPaidTransactionByDateAsync(request);
    }

    public System.Threading.Tasks.Task<GetPaidTransactionByDateResponse> GetPaidTransactionByDateAsync(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, System.DateTime dtStartDate, System.DateTime dtEndDate) {
        GetPaidTransactionByDateRequest inValue = new GetPaidTransactionByDateRequest();
        inValue.Body = new GetPaidTransactionByDateRequestBody();
        inValue.Body.strnCourtUserName = strnCourtUserName;
        inValue.Body.strnCourtPassword = strnCourtPassword;
        inValue.Body.strOrganizationGUID = strOrganizationGUID;
        inValue.Body.dtStartDate = dtStartDate;
        inValue.Body.dtEndDate = dtEndDate;
        return ((Gateway_Save_TransactionSoap)(this)).GetPaidTransactionByDateAsync(inValue);
    }
}
#pragma warning restore 1591
