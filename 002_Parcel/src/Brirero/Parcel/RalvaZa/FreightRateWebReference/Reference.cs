// UPS FreightRate web service client, written by hand in the style of a wsdl.exe web reference
// (SoapHttpClientProtocol, not WCF); only the types and members the library uses.
//
// Wire contract (SOAP 1.1, document/literal, every element namespace-qualified, arrays are
// repeated elements without a wrapper):
//   Header  UPSSecurity{UsernameToken{Username,Password}, ServiceAccessToken{AccessLicenseNumber}}
//           in http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0
//   Body    FreightRateRequest{Request, ShipFrom, ShipTo, PaymentInformation, Service,
//           AlternateRateOptions, Commodity*, HandlingUnitTwo} -> FreightRateResponse{Response,
//           TotalShipmentCharge, Rate*, AlternateRatesResponse*}
//           in http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0, except Request{RequestOption*,
//           TransactionReference{CustomerContext}} and Response{ResponseStatus{Code,Description},
//           Alert*{Code,Description}, TransactionReference{CustomerContext}} and their children,
//           which are in http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0
//   Element names are the property names below.
//   Faults: soap:Fault with detail Errors/ErrorDetail{Severity, PrimaryErrorCode{Code,Description},
//           Location{XPathOfElement,OriginalValue}} in http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1
//   SOAPAction: http://onlinetools.ups.com/webservices/FreightRateBinding/v1.0
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Brirero.Parcel.RalvaZa.FreightRateWebReference
{
    [WebServiceBinding(Name = "FreightRateBinding", Namespace = "http://www.ups.com/WSDL/XOLTWS/FreightRate/v1.0")]
    public partial class FreightRateService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The field name must match the string in the SoapHeader attribute on ProcessFreightRate.
        /// Renaming only one of them breaks the header binding.
        /// </summary>
        public UPSSecurity UPSSecurityValue;

        public FreightRateService()
        {
            // This is the default endpoint; setting Url afterwards replaces it.
            this.Url = "https://onlinetools.ups.com/webservices/FreightRate";
        }

        /// <summary>
        /// With Bare style the request object itself is the SOAP body element, without a method
        /// wrapper. The parameter and return attributes fix its name and namespace.
        /// </summary>
        [SoapHeader("UPSSecurityValue")]
        [SoapDocumentMethod("http://onlinetools.ups.com/webservices/FreightRateBinding/v1.0", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FreightRateResponse", Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
        public FreightRateResponse ProcessFreightRate([XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")] FreightRateRequest FreightRateRequest)
        {
            // Invoke finds the method by this name, so the string must match the method;
            // results[0] is the deserialized return value.
            object[] results = this.Invoke("ProcessFreightRate", new object[] { FreightRateRequest });
            return ((FreightRateResponse)(results[0]));
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0", IsNullable = false)]
    public partial class UPSSecurity : SoapHeader
    {
        /// <summary>
        /// The element names inside the header are the property names, in the UPSS namespace.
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
        /// XmlElement on an array writes one RequestOption element per item without a wrapping
        /// element. Without it the serializer would add a wrapper.
        /// </summary>
        [XmlElement("RequestOption")]
        public string[] RequestOption { get; set; }
        /// <summary>
        /// Child elements take the namespace of the owning type, here Common.
        /// </summary>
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
        /// <summary>
        /// ResponseStatus and every Alert are read in the Common namespace set on this type.
        /// </summary>
        public CodeDescriptionType ResponseStatus { get; set; }
        [XmlElement("Alert")]
        public CodeDescriptionType[] Alert { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
    public partial class CodeDescriptionType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0", IsNullable = false)]
    public partial class FreightRateRequest
    {
        /// <summary>
        /// Request must name the Common namespace itself; otherwise its element would take the
        /// FreightRate namespace of the parent type.
        /// </summary>
        [XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
        public RequestType Request { get; set; }
        public ShipFromType ShipFrom { get; set; }
        public ShipToType ShipTo { get; set; }
        public PaymentInformationType PaymentInformation { get; set; }
        public RateCodeDescriptionType Service { get; set; }
        public RateCodeDescriptionType AlternateRateOptions { get; set; }
        /// <summary>
        /// Commodity items are repeated elements without a wrapper, in array order.
        /// </summary>
        [XmlElement("Commodity")]
        public CommodityType[] Commodity { get; set; }
        /// <summary>
        /// The element name on the wire is "HandlingUnitTwo", the property name.
        /// </summary>
        public HandlingUnitType HandlingUnitTwo { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class ShipFromType
    {
        public string Name { get; set; }
        public string AttentionName { get; set; }
        public AddressType Address { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class ShipToType
    {
        public string Name { get; set; }
        public string AttentionName { get; set; }
        public AddressType Address { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class AddressType
    {
        /// <summary>
        /// Each address line is its own AddressLine element.
        /// </summary>
        [XmlElement("AddressLine")]
        public string[] AddressLine { get; set; }
        public string City { get; set; }
        public string StateProvinceCode { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class PaymentInformationType
    {
        public PayerType Payer { get; set; }
        public RateCodeDescriptionType ShipmentBillingOption { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class PayerType
    {
        public string Name { get; set; }
        public string AttentionName { get; set; }
        public string ShipperNumber { get; set; }
        public AddressType Address { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class RateCodeDescriptionType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class CommodityType
    {
        /// <summary>
        /// Counts, classes and weights are text and are sent exactly as given.
        /// </summary>
        public string NumberOfPieces { get; set; }
        public string Description { get; set; }
        public string FreightClass { get; set; }
        public RateCodeDescriptionType PackagingType { get; set; }
        public WeightType Weight { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class WeightType
    {
        public UnitOfMeasurementType UnitOfMeasurement { get; set; }
        public string Value { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class UnitOfMeasurementType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class HandlingUnitType
    {
        public string Quantity { get; set; }
        public RateCodeDescriptionType Type { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    [XmlRoot(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0", IsNullable = false)]
    public partial class FreightRateResponse
    {
        /// <summary>
        /// Response is read from the Common namespace, not from that of FreightRateResponse.
        /// </summary>
        [XmlElement(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0")]
        public ResponseType Response { get; set; }
        public ChargesType TotalShipmentCharge { get; set; }
        /// <summary>
        /// Rate items are repeated elements; when the response has none, the array stays null
        /// rather than empty.
        /// </summary>
        [XmlElement("Rate")]
        public RateType[] Rate { get; set; }
        [XmlElement("AlternateRatesResponse")]
        public AlternateRatesResponseType[] AlternateRatesResponse { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class ChargesType
    {
        /// <summary>
        /// The amount is kept as text, so any parsing is up to the caller.
        /// </summary>
        public string CurrencyCode { get; set; }
        public string MonetaryValue { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class RateType
    {
        public RateCodeDescriptionType Type { get; set; }
        public FactorType Factor { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class FactorType
    {
        public string Value { get; set; }
        public UnitOfMeasurementType UnitOfMeasurement { get; set; }
    }

    [XmlType(Namespace = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0")]
    public partial class AlternateRatesResponseType
    {
        public RateCodeDescriptionType AlternateRateType { get; set; }
        /// <summary>
        /// Alternate rates use the same unwrapped repeated Rate elements as the main response.
        /// </summary>
        [XmlElement("Rate")]
        public RateType[] Rate { get; set; }
    }
}
