// UPS Track web service client, written by hand in the style of a wsdl.exe web reference
// (SoapHttpClientProtocol, not WCF); only the types and members the library uses.
//
// Wire contract (SOAP 1.1, document/literal, every element namespace-qualified, arrays are
// repeated elements without a wrapper):
//   Header  UPSSecurity{UsernameToken{Username,Password}, ServiceAccessToken{AccessLicenseNumber}}
//           in http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0
//   Body    TrackRequest{Request, InquiryNumber} -> TrackResponse{Response, Shipment*, Disclaimer}
//           in http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0, except Request{RequestOption*,
//           TransactionReference{CustomerContext}} and Response{ResponseStatus{Code,Description},
//           Alert*{Code,Description}, TransactionReference{CustomerContext}} and their children,
//           which are in http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0
//   Element names are the property names below; Disclaimer is one string, Document/Content is
//   base64 text.
//   Faults: soap:Fault with detail Errors/ErrorDetail{Severity, PrimaryErrorCode{Code,Description},
//           Location{XPathOfElement,OriginalValue}} in http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1
//   SOAPAction: http://onlinetools.ups.com/webservices/TrackBinding/v2.0
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Brirero.Parcel.RalvaZa.TrackWebReference
{
    [WebServiceBinding(Name = "TrackBinding", Namespace = "http://www.ups.com/WSDL/XOLTWS/Track/v2.0")]
    public partial class TrackService : SoapHttpClientProtocol
    {
        /// <summary>
        /// SoapHeader("UPSSecurityValue") finds this field by name. Set the credentials here before
        /// calling ProcessTrack.
        /// </summary>
        public UPSSecurity UPSSecurityValue;

        public TrackService()
        {
            // This is the default endpoint. Assign Url after construction to reach another host.
            this.Url = "https://onlinetools.ups.com/webservices/Track";
        }

        /// <summary>
        /// The header name must match the field above. With the Bare style, the XmlElement
        /// namespace on the parameter decides the namespace of the body element.
        /// </summary>
        [SoapHeader("UPSSecurityValue")]
        [SoapDocumentMethod("http://onlinetools.ups.com/webservices/TrackBinding/v2.0", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("TrackResponse", Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
        public TrackResponse ProcessTrack([XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")] TrackRequest TrackRequest)
        {
            // Invoke finds its metadata by this method name. A soap:Fault is thrown as a
            // SoapException.
            object[] results = this.Invoke("ProcessTrack", new object[] { TrackRequest });
            // With the Bare style there is one response part, so the result is always at index 0.
            return ((TrackResponse)(results[0]));
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0", IsNullable = false)]
    public partial class UPSSecurity : SoapHeader
    {
        /// <summary>
        /// This is a separate copy of the Registration header type. It has the same wire shape, but
        /// because it is a distinct C# type it cannot be shared with the other client.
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
        /// RequestOption is written as repeated elements with no wrapper.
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
        /// Here the alerts use CodeDescriptionType, unlike the anonymous ResponseTypeAlert type in
        /// the Registration client.
        /// </summary>
        [XmlElement("Alert")]
        public CodeDescriptionType[] Alert { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
    public partial class CodeDescriptionType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0", IsNullable = false)]
    public partial class TrackRequest
    {
        /// <summary>
        /// Request goes out in the Common namespace, not the Track namespace.
        /// </summary>
        [XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
        public RequestType Request { get; set; }
        public string InquiryNumber { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0", IsNullable = false)]
    public partial class TrackResponse
    {
        /// <summary>
        /// Response is read from the Common namespace.
        /// </summary>
        [XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
        public ResponseType Response { get; set; }
        [XmlElement("Shipment")]
        public ShipmentType[] Shipment { get; set; }
        /// <summary>
        /// Disclaimer is a single string here, not an array.
        /// </summary>
        public string Disclaimer { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class ShipmentType
    {
        /// <summary>
        /// In the response InquiryNumber is an element with a Value child, not the plain string
        /// sent in the request.
        /// </summary>
        public ReferenceNumberType InquiryNumber { get; set; }
        public string ShipperNumber { get; set; }
        [XmlElement("ShipmentAddress")]
        public ShipmentAddressType[] ShipmentAddress { get; set; }
        public WeightType ShipmentWeight { get; set; }
        public TrackCodeDescriptionType Service { get; set; }
        [XmlElement("ReferenceNumber")]
        public ReferenceNumberType[] ReferenceNumber { get; set; }
        public string PickupDate { get; set; }
        /// <summary>
        /// Package is a repeated element and stays null when none is returned.
        /// </summary>
        [XmlElement("Package")]
        public PackageType[] Package { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class ShipmentAddressType
    {
        public TrackCodeDescriptionType Type { get; set; }
        public AddressType Address { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class AddressType
    {
        [XmlElement("AddressLine")]
        public string[] AddressLine { get; set; }
        public string City { get; set; }
        public string StateProvinceCode { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class WeightType
    {
        public TrackCodeDescriptionType UnitOfMeasurement { get; set; }
        /// <summary>
        /// Weight is kept as text exactly as received, with no numeric parsing.
        /// </summary>
        public string Weight { get; set; }
    }

    /// <summary>The Track schema's own CodeDescriptionType (the Common one above keeps that name).</summary>
    [XmlType(TypeName = "CodeDescriptionType", Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class TrackCodeDescriptionType
    {
        /// <summary>
        /// Both this class and the Common one carry the XML type name CodeDescriptionType. Only
        /// their namespaces tell them apart, so the C# class name can change without touching the
        /// wire.
        /// </summary>
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class ReferenceNumberType
    {
        /// <summary>
        /// Only Value is mapped. XmlSerializer skips other child elements instead of failing.
        /// </summary>
        public string Value { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class PackageType
    {
        public string TrackingNumber { get; set; }
        /// <summary>
        /// Activity entries keep the order of the response.
        /// </summary>
        [XmlElement("Activity")]
        public ActivityType[] Activity { get; set; }
        public WeightType PackageWeight { get; set; }
        [XmlElement("ReferenceNumber")]
        public ReferenceNumberType[] ReferenceNumber { get; set; }
        [XmlElement("Message")]
        public TrackCodeDescriptionType[] Message { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class ActivityType
    {
        public ActivityLocationType ActivityLocation { get; set; }
        public StatusType Status { get; set; }
        /// <summary>
        /// Date and Time stay as the strings the server sent and are never parsed.
        /// </summary>
        public string Date { get; set; }
        public string Time { get; set; }
        [XmlElement("Document")]
        public DocumentType[] Document { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class ActivityLocationType
    {
        public AddressType Address { get; set; }
        public string Description { get; set; }
        public string SignedForByName { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class StatusType
    {
        /// <summary>
        /// The element order here is Type, Description, Code, and it must stay in that sequence.
        /// </summary>
        public string Type { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0")]
    public partial class DocumentType
    {
        public TrackCodeDescriptionType Type { get; set; }
        /// <summary>
        /// Content holds base64 text, which is not decoded here. Convert.FromBase64String yields
        /// the bytes, and Format describes them.
        /// </summary>
        public string Content { get; set; }
        public TrackCodeDescriptionType Format { get; set; }
    }
}
