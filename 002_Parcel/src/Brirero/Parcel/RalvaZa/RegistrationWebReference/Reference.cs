// UPS Registration web service client, written by hand in the style of a wsdl.exe web reference
// (SoapHttpClientProtocol, not WCF); only the types and members the library uses.
//
// Wire contract (SOAP 1.1, document/literal, every element namespace-qualified, arrays are
// repeated elements without a wrapper):
//   Header  UPSSecurity{UsernameToken{Username,Password}, ServiceAccessToken{AccessLicenseNumber}}
//           in http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0
//   Body    RegisterRequest{Request, Username, Password, CompanyName, CustomerName,
//           Title, Address, PhoneNumber, PhoneExtension, EmailAddress, NotificationCode,
//           SuggestUsernameIndicator, DeviceIdentity, EndUserIPAddress, ShipperAccount} -> RegisterResponse{Response,
//           ShipperAccountStatus*, Disclaimer*}
//           in http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0, except Request{RequestOption*,
//           TransactionReference{CustomerContext}} and Response{ResponseStatus{Code,Description},
//           Alert*{Code,Description}, TransactionReference{CustomerContext}} and their children,
//           which are in http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0
//   Element names are the property names below; Disclaimer is a repeated string element.
//   Faults: soap:Fault with detail Errors/ErrorDetail{Severity, PrimaryErrorCode{Code,Description},
//           Location{XPathOfElement,OriginalValue}} in http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1
//   SOAPAction: http://onlinetools.ups.com/webservices/RegistrationBinding/v1.0
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Brirero.Parcel.RalvaZa.RegistrationWebReference
{
    [WebServiceBinding(Name = "RegisterMgrAcctBinding", Namespace = "http://www.ups.com/WSDL/XOLTWS/Registration/v1.0")]
    public partial class RegisterMgrAcctService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The SoapHeader attribute on ProcessRegister finds this field by name, so it must keep
        /// this name. The credentials go out in it, so assign it before calling ProcessRegister.
        /// </summary>
        public UPSSecurity UPSSecurityValue;

        public RegisterMgrAcctService()
        {
            // This is the default endpoint. Assign Url after construction to reach another host.
            this.Url = "https://onlinetools.ups.com/webservices/Registration";
        }

        /// <summary>
        /// The string must name the header field exactly, or creating the proxy fails at run time.
        /// With the Bare style the parameter itself is the body element, so its XmlElement
        /// namespace decides that element's namespace.
        /// </summary>
        [SoapHeader("UPSSecurityValue")]
        [SoapDocumentMethod("http://onlinetools.ups.com/webservices/RegistrationBinding/v1.0", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("RegisterResponse", Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")]
        public RegisterResponse ProcessRegister([XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")] RegisterRequest RegisterRequest)
        {
            // Invoke looks up this method's metadata by the name given here, so the string must
            // match the method name. A soap:Fault comes back as a SoapException thrown from this
            // call.
            object[] results = this.Invoke("ProcessRegister", new object[] { RegisterRequest });
            // With the Bare style there is a single response part, so the return value is always
            // at index 0.
            return ((RegisterResponse)(results[0]));
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0", IsNullable = false)]
    public partial class UPSSecurity : SoapHeader
    {
        /// <summary>
        /// XmlSerializer writes properties in declaration order. The schema sequences are ordered,
        /// so the order of properties throughout this file is the order on the wire.
        /// </summary>
        public UPSSecurityUsernameToken UsernameToken { get; set; }
        public UPSSecurityServiceAccessToken ServiceAccessToken { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0")]
    public partial class UPSSecurityUsernameToken
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0")]
    public partial class UPSSecurityServiceAccessToken
    {
        public string AccessLicenseNumber { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
    public partial class RequestType
    {
        /// <summary>
        /// Without XmlElement, XmlSerializer would wrap the array in one RequestOption element.
        /// With it, the array becomes repeated RequestOption elements and no wrapper.
        /// </summary>
        [XmlElement("RequestOption")]
        public string[] RequestOption { get; set; }
        public TransactionReferenceType TransactionReference { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
    public partial class TransactionReferenceType
    {
        public string CustomerContext { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
    public partial class ResponseType
    {
        public CodeDescriptionType ResponseStatus { get; set; }
        /// <summary>
        /// This is a repeated element with no wrapper. It stays null, not empty, when the response
        /// carries no Alert.
        /// </summary>
        [XmlElement("Alert")]
        public ResponseTypeAlert[] Alert { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
    public partial class CodeDescriptionType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
    public partial class ResponseTypeAlert
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0", IsNullable = false)]
    public partial class RegisterRequest
    {
        /// <summary>
        /// Request belongs to the Common namespace. Without this override it would inherit the
        /// Registration namespace of its parent.
        /// </summary>
        [XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
        public RequestType Request { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CompanyName { get; set; }
        public string CustomerName { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// This AddressType is in the Registration namespace. The Track client has its own class
        /// with the same name, and the two are not interchangeable.
        /// </summary>
        public AddressType Address { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneExtension { get; set; }
        public string EmailAddress { get; set; }
        public string NotificationCode { get; set; }
        public string SuggestUsernameIndicator { get; set; }
        public string DeviceIdentity { get; set; }
        public string EndUserIPAddress { get; set; }
        public ShipperAccountType ShipperAccount { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")]
    public partial class AddressType
    {
        /// <summary>
        /// This is a repeated AddressLine element, one per array entry.
        /// </summary>
        [XmlElement("AddressLine")]
        public string[] AddressLine { get; set; }
        public string City { get; set; }
        public string StateProvinceCode { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")]
    public partial class ShipperAccountType
    {
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
        public InvoiceInfoType InvoiceInfo { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")]
    public partial class InvoiceInfoType
    {
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// The invoice values are plain strings and are sent as given, with no date or number
        /// formatting. CurrencyCode comes before InvoiceAmount on the wire, so keep this order.
        /// </summary>
        public string InvoiceDate { get; set; }
        public string CurrencyCode { get; set; }
        public string InvoiceAmount { get; set; }
        public string ControlID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0", IsNullable = false)]
    public partial class RegisterResponse
    {
        /// <summary>
        /// Response is read from the Common namespace, not the Registration namespace.
        /// </summary>
        [XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
        public ResponseType Response { get; set; }
        /// <summary>
        /// This is null when the response holds no ShipperAccountStatus element.
        /// </summary>
        [XmlElement("ShipperAccountStatus")]
        public RegistrationRspStatus[] ShipperAccountStatus { get; set; }
        /// <summary>
        /// Disclaimer repeats here, unlike the Track response, where it is a single string.
        /// </summary>
        [XmlElement("Disclaimer")]
        public string[] Disclaimer { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0")]
    public partial class RegistrationRspStatus
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
