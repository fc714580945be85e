// The svcutil message contracts of the nCourt Gateway_Save_TransactionSoap proxy (beside its interface and client);
// the five request bodies other than SaveTransactionInfo's are in Landmark/Web/EFilingSVC/Reference1.cs.
using System.Runtime.Serialization;
using System.ServiceModel;
using Landmark.Web.EFilingSVC;

/// <summary>
/// With IsWrapped false, WCF adds no wrapper element of its own, so the SOAP body holds only the
/// single element named by the body member below.
/// </summary>
[MessageContract(IsWrapped = false)]
public class SaveTransactionInfoRequest
{
    /// <summary>
    /// The element name and tempuri.org namespace must match what the service expects for this
    /// operation; the body has only this one part, so Order 0 places nothing else.
    /// </summary>
    [MessageBodyMember(Name = "SaveTransactionInfo", Namespace = "http://tempuri.org/", Order = 0)]
    public SaveTransactionInfoRequestBody Body;
}

/// <summary>
/// DataContractSerializer writes these members in ascending Order, so the XML sequence is user
/// name, then password, then transaction.
/// </summary>
[DataContract(Namespace = "http://tempuri.org/")]
public class SaveTransactionInfoRequestBody
{
    /// <summary>
    /// EmitDefaultValue false leaves a null user name out of the XML altogether instead of sending
    /// an empty nil element.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 0)] public string strnCourtUserName;
    [DataMember(EmitDefaultValue = false, Order = 1)] public string strnCourtPassword;
    /// <summary>
    /// A null transaction is likewise omitted rather than sent as an empty element.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 2)] public tempuri.org.Gateway_Transaction objTransaction;
}

/// <summary>
/// The reply is unwrapped too, so its single body element is read straight into Body.
/// </summary>
[MessageContract(IsWrapped = false)]
public class SaveTransactionInfoResponse
{
    [MessageBodyMember(Name = "SaveTransactionInfoResponse", Namespace = "http://tempuri.org/", Order = 0)]
    public SaveTransactionInfoResponseBody Body;
}

[DataContract(Namespace = "http://tempuri.org/")]
public class SaveTransactionInfoResponseBody
{
    /// <summary>
    /// If the reply lacks this element, the field stays null after deserialization, so callers must
    /// check it before use.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 0)] public tempuri.org.GatewayResponse SaveTransactionInfoResult;
}

[MessageContract(IsWrapped = false)]
public class GetTransactionInfoByTransIDRequest
{
    /// <summary>
    /// Each lookup request below has the same shape and differs only in the element name the
    /// operation sends.
    /// </summary>
    [MessageBodyMember(Name = "GetTransactionInfoByTransID", Namespace = "http://tempuri.org/", Order = 0)]
    public GetTransactionInfoByTransIDRequestBody Body;
}

[MessageContract(IsWrapped = false)]
public class GetTransactionInfoByTransIDResponse
{
    [MessageBodyMember(Name = "GetTransactionInfoByTransIDResponse", Namespace = "http://tempuri.org/", Order = 0)]
    public GetTransactionInfoByTransIDResponseBody Body;
}

[DataContract(Namespace = "http://tempuri.org/")]
public class GetTransactionInfoByTransIDResponseBody
{
    /// <summary>
    /// Null when the reply carries no transaction element, as with the other lookup results.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 0)] public tempuri.org.Gateway_Transaction GetTransactionInfoByTransIDResult;
}

[MessageContract(IsWrapped = false)]
public class GetTransactionInfoByInternalIDRequest
{
    [MessageBodyMember(Name = "GetTransactionInfoByInternalID", Namespace = "http://tempuri.org/", Order = 0)]
    public GetTransactionInfoByInternalIDRequestBody Body;
}

[MessageContract(IsWrapped = false)]
public class GetTransactionInfoByInternalIDResponse
{
    [MessageBodyMember(Name = "GetTransactionInfoByInternalIDResponse", Namespace = "http://tempuri.org/", Order = 0)]
    public GetTransactionInfoByInternalIDResponseBody Body;
}

[DataContract(Namespace = "http://tempuri.org/")]
public class GetTransactionInfoByInternalIDResponseBody
{
    [DataMember(EmitDefaultValue = false, Order = 0)] public tempuri.org.Gateway_Transaction GetTransactionInfoByInternalIDResult;
}

[MessageContract(IsWrapped = false)]
public class GetTransactionInfoByItemNumberRequest
{
    [MessageBodyMember(Name = "GetTransactionInfoByItemNumber", Namespace = "http://tempuri.org/", Order = 0)]
    public GetTransactionInfoByItemNumberRequestBody Body;
}

[MessageContract(IsWrapped = false)]
public class GetTransactionInfoByItemNumberResponse
{
    [MessageBodyMember(Name = "GetTransactionInfoByItemNumberResponse", Namespace = "http://tempuri.org/", Order = 0)]
    public GetTransactionInfoByItemNumberResponseBody Body;
}

[DataContract(Namespace = "http://tempuri.org/")]
public class GetTransactionInfoByItemNumberResponseBody
{
    [DataMember(EmitDefaultValue = false, Order = 0)] public tempuri.org.Gateway_Transaction GetTransactionInfoByItemNumberResult;
}

/// <summary>
/// The UDFields update follows the same unwrapped pattern; only the element name differs.
/// </summary>
[MessageContract(IsWrapped = false)]
public class UpdateUDFieldsRequest
{
    [MessageBodyMember(Name = "UpdateUDFields", Namespace = "http://tempuri.org/", Order = 0)]
    public UpdateUDFieldsRequestBody Body;
}

[MessageContract(IsWrapped = false)]
public class UpdateUDFieldsResponse
{
    [MessageBodyMember(Name = "UpdateUDFieldsResponse", Namespace = "http://tempuri.org/", Order = 0)]
    public UpdateUDFieldsResponseBody Body;
}

[DataContract(Namespace = "http://tempuri.org/")]
public class UpdateUDFieldsResponseBody
{
    /// <summary>
    /// Without EmitDefaultValue false, the result is written even when false, and a reply missing
    /// it deserializes as false rather than failing.
    /// </summary>
    [DataMember(Order = 0)] public bool UpdateUDFieldsResult;
}

[MessageContract(IsWrapped = false)]
public class GetPaidTransactionByDateRequest
{
    [MessageBodyMember(Name = "GetPaidTransactionByDate", Namespace = "http://tempuri.org/", Order = 0)]
    public GetPaidTransactionByDateRequestBody Body;
}

[MessageContract(IsWrapped = false)]
public class GetPaidTransactionByDateResponse
{
    [MessageBodyMember(Name = "GetPaidTransactionByDateResponse", Namespace = "http://tempuri.org/", Order = 0)]
    public GetPaidTransactionByDateResponseBody Body;
}

[DataContract(Namespace = "http://tempuri.org/")]
public class GetPaidTransactionByDateResponseBody
{
    /// <summary>
    /// An array result: null when the element is absent, otherwise one entry per transaction
    /// element in the reply.
    /// </summary>
    [DataMember(EmitDefaultValue = false, Order = 0)] public tempuri.org.Gateway_Transaction[] GetPaidTransactionByDateResult;
}
