namespace Landmark.Web.EFilingSVC
{
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetTransactionInfoByTransIDRequestBody : object
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string strnCourtUserName;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string strnCourtPassword;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string strOrganizationGUID;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string strTransID;
        
        public GetTransactionInfoByTransIDRequestBody()
        {
        }
        
        public GetTransactionInfoByTransIDRequestBody(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strTransID)
        {
            this.strnCourtUserName = strnCourtUserName;
            this.strnCourtPassword = strnCourtPassword;
            this.strOrganizationGUID = strOrganizationGUID;
            this.strTransID = strTransID;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetTransactionInfoByInternalIDRequestBody : object
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string strnCourtUserName;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string strnCourtPassword;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string strOrganizationGUID;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string strInternalID;
        
        public GetTransactionInfoByInternalIDRequestBody()
        {
        }
        
        public GetTransactionInfoByInternalIDRequestBody(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strInternalID)
        {
            this.strnCourtUserName = strnCourtUserName;
            this.strnCourtPassword = strnCourtPassword;
            this.strOrganizationGUID = strOrganizationGUID;
            this.strInternalID = strInternalID;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetTransactionInfoByItemNumberRequestBody : object
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string strnCourtUserName;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string strnCourtPassword;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string strOrganizationGUID;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string strItemNumber;
        
        public GetTransactionInfoByItemNumberRequestBody()
        {
        }
        
        public GetTransactionInfoByItemNumberRequestBody(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strItemNumber)
        {
            this.strnCourtUserName = strnCourtUserName;
            this.strnCourtPassword = strnCourtPassword;
            this.strOrganizationGUID = strOrganizationGUID;
            this.strItemNumber = strItemNumber;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class UpdateUDFieldsRequestBody : object
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string strnCourtUserName;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string strnCourtPassword;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string strOrganizationGUID;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string strTransID;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string strUDField1;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string strUDField2;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string strUDField3;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string strUDField4;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string strUDField5;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string strUDField6;
        
        public UpdateUDFieldsRequestBody()
        {
        }
        
        public UpdateUDFieldsRequestBody(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, string strTransID, string strUDField1, string strUDField2, string strUDField3, string strUDField4, string strUDField5, string strUDField6)
        {
            this.strnCourtUserName = strnCourtUserName;
            this.strnCourtPassword = strnCourtPassword;
            this.strOrganizationGUID = strOrganizationGUID;
            this.strTransID = strTransID;
            this.strUDField1 = strUDField1;
            this.strUDField2 = strUDField2;
            this.strUDField3 = strUDField3;
            this.strUDField4 = strUDField4;
            this.strUDField5 = strUDField5;
            this.strUDField6 = strUDField6;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetPaidTransactionByDateRequestBody : object
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string strnCourtUserName;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string strnCourtPassword;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string strOrganizationGUID;
        
        [DataMemberAttribute(Order=3)]
        public System.DateTime dtStartDate;
        
        [DataMemberAttribute(Order=4)]
        public System.DateTime dtEndDate;
        
        public GetPaidTransactionByDateRequestBody()
        {
        }
        
        public GetPaidTransactionByDateRequestBody(string strnCourtUserName, string strnCourtPassword, string strOrganizationGUID, System.DateTime dtStartDate, System.DateTime dtEndDate)
        {
            this.strnCourtUserName = strnCourtUserName;
            this.strnCourtPassword = strnCourtPassword;
            this.strOrganizationGUID = strOrganizationGUID;
            this.dtStartDate = dtStartDate;
            this.dtEndDate = dtEndDate;
        }
    }
}
