using System;
using System.IO;
using System.Net;
using Brirero.Parcel;
using Brirero.Parcel.RalvaZa;
using Xunit;

namespace Tests.Parcel
{
    /// <summary>Runs the UPS stand-in in-process and points the HTTP client's default proxy at it.</summary>
    public sealed class UpsStandInFixture : IDisposable
    {
        // The data file is copied beside the test assembly; xunit runs a shadow copy of the assemblies.
        private readonly UpsStandIn.Server server = new UpsStandIn.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shipments.xml"));
        /// <summary>
        /// Kept so Dispose can restore it; otherwise later tests would still send requests to a
        /// stopped server.
        /// </summary>
        private readonly IWebProxy previous = WebRequest.DefaultWebProxy;

        public UpsStandInFixture()
        {
            // Port 0 leaves the choice of a free port to the OS, and Start returns the port it
            // bound.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Start(0));
        }

        public void Dispose()
        {
            server.Stop();
            WebRequest.DefaultWebProxy = previous;
        }
    }

    public class UpsServicesTests : IClassFixture<UpsStandInFixture>
    {
        /// <summary>
        /// FreightRate("wrong") depends on any other password being refused.
        /// </summary>
        private const string User = "ssdev", Password = "Dev-Pass1", Licence = "3CE68841800AEADE";

        private static UPSTrackService Track(string number)
        {
            return new UPSTrackService { IsTest = true, AccountUsername = User, AccountPassword = Password, AccountAccessLicenseNumber = Licence, TrackingNumber = number };
        }

        [Fact]
        public void TrackingAKnownNumberGivesPackagesActivitiesAndTheHtmlReport()
        {
            string logo = Path.Combine(Path.GetTempPath(), "ups-test-logo.png");
            // The report embeds this file as a base64 data URI, which is checked further down.
            File.WriteAllBytes(logo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
            using (UPSTrackService track = Track("1ZA1B2C30312345678"))
            {
                // This comes back as LastTransactionID and as the report's Transaction Ref ID.
                track.CustomerContext = "order-4711";
                track.LogoFile = logo;

                Assert.True(track.RequestTracking(), track.Error);
                Assert.Equal("Success", track.ResultString);
                Assert.Equal(2, track.ResponsePackageCount);
                // Package indexes are zero-based, but the report numbers the same package "2 of
                // 2".
                Assert.Equal(1, track.FindPackageByTrackNum("1ZA1B2C30312345687"));
                Assert.Contains("SignedForByName=JSMITH", track.GetPackageDetails(0));
                // Details are name=value pairs separated by '§'.
                Assert.Contains("ActivityStatusCode=KB§ActivityStatusDesc=DELIVERED§ActivityLocationCity=NASHVILLE", track.GetActivityDetails(0, 0));

                // Activity 5 is the last one of package 0. Index 6 is out of range and sets
                // HasError instead of throwing.
                string manifest = track.GetActivityDetails(0, 5);
                Assert.False(track.HasError, track.Error);
                Assert.StartsWith("ActivityStatusType=M§ActivityStatusCode=MP§ActivityStatusDesc=ORDER PROCESSED: READY FOR UPS§ActivityDate=", manifest);
                track.GetActivityDetails(0, 6);
                Assert.True(track.HasError);

                Assert.Equal("order-4711", track.LastTransactionID);
                Assert.Contains("Transaction Ref ID: order-4711</div>", track.HTMLReport);
                Assert.Contains("src=\"data:image/png;base64,iVBORw0KGgo", track.HTMLReport);
                Assert.Contains("Package 2 of 2 (1ZA1B2C30312345687)", track.HTMLReport);
                string file = Path.Combine(Path.GetTempPath(), "ups-test-report.html");
                Assert.True(track.LastResultsToHTMLFile(file));
                Assert.Contains("Transaction Ref ID: order-4711</div>", File.ReadAllText(file));
            }
        }

        [Fact]
        public void TrackingAnUnknownNumberReportsTheFault()
        {
            using (UPSTrackService track = Track("1Z0000000000000000"))
            {
                Assert.False(track.RequestTracking());
                Assert.True(track.HasError);
                Assert.StartsWith("UPS Web Service Error: ", track.Error);
                Assert.Contains("No tracking information available", track.Error);
                // The XPath from the fault's location goes to the transaction log, not to Error.
                Assert.Contains("UPS Error XML Path: /TrackRequest/InquiryNumber", track.TransactionLog);
                // After a failed request the count is -1, which is not the same as zero packages,
                // and the HTML output is empty.
                Assert.Equal(-1, track.ResponsePackageCount);
                Assert.Equal("", track.TrackingToHTML());
            }
        }

        private static UPSFreightRateService FreightRate(string password)
        {
            var rate = new UPSFreightRateService { IsTest = true, AccountUsername = User, AccountPassword = password, AccountAccessLicenseNumber = Licence };
            rate.ShipFromCity = "Atlanta"; rate.ShipFromPostalCode = "30301"; rate.ShipToCity = "Nashville"; rate.ShipToPostalCode = "37201";
            rate.PayerShipperNumber = "A1B2C3"; rate.BillingOptionCode = "10";
            // 640 lb of class 85 at 37.10 and 120 lb of class 150 at 66.00 per 100 lb: 316.64 gross.
            rate.AddCommodity("4", "Machine parts", "85", "IN", "48", "40", "36", "PLT", "Pallet", "LBS", "Pounds", "640");
            rate.AddCommodity("2", "Packing foam", "150", "IN", "48", "40", "20", "PLT", "Pallet", "LBS", "Pounds", "120");
            return rate;
        }

        [Fact]
        public void FreightRateOfTwoCommoditiesGivesTheStandardAndTheAlternateRate()
        {
            using (UPSFreightRateService rate = FreightRate(Password))
            {
                Assert.True(rate.RateGFP(), rate.GetErrorString(-1));
                Assert.Equal(ExtensionLibResultCode.Success, rate.ResultCode);
                // 316.64 less 30 % is 221.648, which rounds to 221.65.
                Assert.Equal("221.65", rate.RateValue); // less the 30 % discount
                Assert.Equal("221.65", rate.TotalShipmentCharge);

                // The alternate rate only replaces RateValue, so TotalShipmentCharge keeps the
                // standard figure. For example, 316.64 × 0.78 = 246.98.
                rate.UseAlternateRate = true;
                rate.AlternateRateCode = "1";
                Assert.True(rate.RateGFP(), rate.GetErrorString(-1));
                Assert.Equal("246.98", rate.RateValue); // LTL: less 22 %
                Assert.Equal("221.65", rate.TotalShipmentCharge);
                Assert.False(rate.HasError);
            }
        }

        [Fact]
        public void AWebServiceFaultSetsErrorAndWebServiceResultFlags()
        {
            using (UPSFreightRateService rate = FreightRate("wrong"))
            {
                Assert.False(rate.RateGFP());
                // The result code is a flag set. The COM interface shows the same flags as a plain
                // uint.
                Assert.Equal(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService, rate.ResultCode);
                Assert.Equal(12u, ((Brirero.Parcel.RalvaZa.COM.IUPSFreightRateService)rate).ResultCode);
                Assert.Equal("Failed to retrieve UPS Ground Freight Pricing rate.", rate.ResultString);
                // Entry 0 is the error parsed from the fault. The CRITICAL entry for the caught
                // exception comes after it.
                Assert.Equal(2, rate.ErrorCount);
                Assert.Equal("[250002] Invalid Authentication Information.", rate.GetShortErrorString(0));
                CommonError last = rate.Errors[1];
                Assert.Equal(CommonError.CommonErrorSeverityType.CRITICAL, last.Severity);
                Assert.Equal("Exception thrown during UPS Online Tools FreightRate request.", last.Message);
                Assert.Equal("An exception has been raised as a result of client data.", last.Detail);
                Assert.Equal("", last.Element); // the fault's (empty) actor, not the exception's Source
                // A failed request leaves no rate behind.
                Assert.Equal("", rate.RateValue);
            }
        }

        /// <summary>
        /// The three cases are: plain success, success with an alert when no email is given, and
        /// refusal of a taken user name.
        /// </summary>
        [Theory]
        [InlineData("newdesk01", "jane@example.com", true, false, "")]
        [InlineData("newdesk02", "", true, true, "9570201")]
        [InlineData("takenuser", "jane@example.com", false, false, "The user name is already in use.")]
        public void RegistrationSucceedsWarnsOrIsRefused(string username, string email, bool registered, bool alert, string text)
        {
            // The Developer credentials authenticate the request, and AccountUsername is the new
            // account being registered.
            using (var reg = new UPSRegistrationService { IsTest = true, DeveloperUsername = User, DeveloperPassword = Password, AccountAccessLicenseNumber = Licence })
            {
                reg.AccountUsername = username; reg.AccountPassword = "New-Pass3"; reg.CustomerEmail = email;
                reg.CustomerCompanyName = "Peach Supply"; reg.CustomerName = "Jane Smith"; reg.CustomerPhone = "4045550100";
                reg.CustomerCity = "Atlanta"; reg.CustomerPostalCode = "30301"; reg.CustomerShipperNumber = "A1B2C3";

                Assert.Equal(registered, reg.Register());
                Assert.Equal(!registered, reg.HasError);
                Assert.Equal(alert, reg.HasAlert);
                Assert.Contains(text, registered ? reg.Alert : reg.Error);
                // On success the log holds the shipper verification note. On refusal it holds the
                // XPath of the rejected element.
                Assert.Contains(registered ? "Code=010 Description=Shipper account A1B2C3 verified" : "UPS Error XML Path: /RegisterRequest/Username", reg.TransactionLog);
            }
        }
    }
}
