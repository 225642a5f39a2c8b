/*
 * Checks how the web-service helper turns SOAP fault details and code/description arrays into
 * CommonError and CommonAlert lists. Fault details are built as detached elements holding an
 * Errors block in the error schema's namespace, then parsed with a service name and transaction
 * ID. The tests assert the resulting severity string and error fields, and the exception-only path
 * when a fault has no detail.
 */
using System.Linq;
using System.Xml;
using Brirero.Parcel;
using Brirero.Parcel.RalvaZa;
using Brirero.Parcel.RalvaZa.FreightRateWebReference;
using Xunit;

namespace Tests.Parcel
{
    public class UPSWebServiceFunctionsTests
    {
        /// <summary>
        /// The error schema namespace that ParseErrorXML is given for locating the err-prefixed
        /// elements.
        /// </summary>
        private const string ErrNs = "http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1";

        // Built as Mono's SOAP client hands a fault detail over: a <detail> element outside any document tree.
        private static XmlNode FaultDetail(string inner)
        {
            XmlElement detail = new XmlDocument().CreateElement("detail");
            detail.InnerXml = inner;
            return detail;
        }

        /// <summary>
        /// A single ErrorDetail carrying both a primary and a sub error code, so the test can show
        /// which code ends up in the error.
        /// </summary>
        private static readonly XmlNode HardFault = FaultDetail(
            "<err:Errors xmlns:err=\"" + ErrNs + "\"><err:ErrorDetail><err:Severity>Hard</err:Severity>" +
            "<err:PrimaryErrorCode><err:Code>120219</err:Code><err:Description>Context too long</err:Description></err:PrimaryErrorCode>" +
            "<err:SubErrorCode><err:Code>9</err:Code><err:Description>Sub reason</err:Description></err:SubErrorCode>" +
            "<err:Location><err:XPathOfElement>/TrackRequest/Request</err:XPathOfElement><err:OriginalValue>x</err:OriginalValue></err:Location>" +
            "</err:ErrorDetail></err:Errors>");

        [Fact]
        public void ParseErrorXMLKeepsTheLastCodeAndTheLocation()
        {
            // The expected results are a severity of "service::Severity" and one error carrying
            // the sub code 9 with its description. The detail is expected as the quoted XPath, an
            // equals sign, then the quoted original value.
            UPSWebServiceFunctions.ParseErrorXML("Track", HardFault, ErrNs, "T1", out string severity, out var errors);

            Assert.Equal("Track::Hard", severity);
            CommonError e = Assert.Single(errors);
            Assert.Equal("9", e.Code);
            Assert.Equal("Sub reason", e.Message);
            Assert.Equal("\"/TrackRequest/Request\" = \"x\"", e.Detail);
            Assert.Equal("Track::Hard", e.Source);
            Assert.Equal("T1", e.TransactionID);

            // An element in the right namespace that is not Errors yields an empty severity and no
            // errors; a null transaction ID is accepted.
            UPSWebServiceFunctions.ParseErrorXML("Track", FaultDetail("<Other xmlns=\"" + ErrNs + "\"/>"), ErrNs, null, out severity, out errors);
            Assert.Equal("", severity);
            Assert.Empty(errors);

            // A fault without a detail is recorded as the exception alone.
            var track = new ExtensionLibBase();
            UPSWebServiceFunctions.HandleWSException("Track", "failed", track, new System.Web.Services.Protocols.SoapException("no detail", System.Web.Services.Protocols.SoapException.ClientFaultCode));
            Assert.Equal("failed", Assert.Single(track.Errors).Message);
        }

        [Fact]
        public void GetErrorsAndGetAlertsReadCodeAndDescription()
        {
            var notes = new[]
            {
                new CodeDescriptionType { Code = "A1", Description = "One" },
                new CodeDescriptionType { Code = "A2", Description = "Two" }
            };

            // An empty transaction ID is expected to leave TransactionID null on every error,
            // while GetAlerts below copies "T3" onto each alert.
            var errors = UPSWebServiceFunctions.GetErrors(notes, "");
            Assert.Equal(new[] { "A1:One", "A2:Two" }, errors.Select(e => e.Code + ":" + e.Message));
            Assert.All(errors, e => Assert.Equal(CommonError.CommonErrorSeverityType.ERROR, e.Severity));
            Assert.All(errors, e => Assert.Null(e.TransactionID));

            var alerts = UPSWebServiceFunctions.GetAlerts(notes, "T3");
            Assert.Equal(new[] { "A1:One", "A2:Two" }, alerts.Select(a => a.Code + ":" + a.Message));
            Assert.All(alerts, a => Assert.Equal(CommonAlert.CommonAlertSeverityType.WARNING, a.Severity));
            Assert.All(alerts, a => Assert.Equal("T3", a.TransactionID));

            // A null array and an empty array both yield empty lists, the first through the
            // one-argument overload.
            Assert.Empty(UPSWebServiceFunctions.GetErrors<CodeDescriptionType>(null));
            Assert.Empty(UPSWebServiceFunctions.GetAlerts(new CodeDescriptionType[0]));
        }
    }
}
