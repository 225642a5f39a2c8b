// Does what a COM host of part 002 does: creates the three UPS services, sets their properties, calls
// each job and prints the results, errors and alerts. Run with http_proxy=http://127.0.0.1:PORT to reach
// the UPS stand-in (examples/run-parcel-example.sh); the service URLs stay as written.
using System;
using System.IO;
using Brirero.Parcel.RalvaZa;

namespace ParcelExample
{
    /// <summary>
    /// Results are combined with &amp;=, which does not short-circuit, so all three jobs run even
    /// after one fails. The exit code is 1 if any of them failed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string number = args.Length > 0 ? args[0] : "1ZA1B2C30312345678";
            bool ok = Track(number);
            ok &= Rate();
            // The default name changes every second and comes round again a day later. Registering
            // a name that is already taken fails the run.
            ok &= Register(args.Length > 1 ? args[1] : "newuser" + DateTime.Now.ToString("HHmmss"));
            return ok ? 0 : 1;
        }

        private static bool Track(string number)
        {
            using (var track = new UPSTrackService())
            {
                track.IsTest = true;
                track.AccountUsername = "ssdev";
                track.AccountPassword = "Dev-Pass1";
                track.AccountAccessLicenseNumber = "3C4F1A9E2B7D6A50";
                track.CustomerContext = "example-track";
                track.TrackingNumber = number;
                bool ok = track.RequestTracking();
                Console.WriteLine("== Tracking " + number + ": " + track.ResultString);
                Show(track.HasError, track.Error, track.HasAlert, track.Alert);
                // The shipment, package and activity getters are only called after a successful
                // request.
                if (!ok) return false;
                // Details come back as one string with § between fields, and each § is turned into
                // "; " for printing.
                Console.WriteLine("Shipment: " + track.GetShipmentDetails().Replace("§", "; "));
                for (int p = 0; p < track.ResponsePackageCount; p++)
                {
                    Console.WriteLine("Package " + p + ": " + track.GetPackageDetails(p).Replace("§", "; "));
                    // No activity count is read. The loop ends at the first index whose call sets
                    // HasError, and that error stays set afterwards.
                    for (int a = 0; ; a++)
                    {
                        string activity = track.GetActivityDetails(p, a);
                        if (track.HasError) break;
                        Console.WriteLine("  Activity " + a + ": " + activity.Replace("§", "; "));
                    }
                }
                string file = Path.Combine(Path.GetTempPath(), "ups-tracking-" + number + ".html");
                // The report text and the written file both come from the last successful tracking
                // request.
                Console.WriteLine("HTML report: " + track.TrackingToHTML().Length + " characters, written to " + file + ": " + track.LastResultsToHTMLFile(file));
                return true;
            }
        }

        private static bool Rate()
        {
            using (var rate = new UPSFreightRateService())
            {
                rate.IsTest = true;
                rate.AccountUsername = "ssdev";
                rate.AccountPassword = "Dev-Pass1";
                rate.AccountAccessLicenseNumber = "3C4F1A9E2B7D6A50";
                rate.ShipFromName = "Peach Supply"; rate.ShipFromAddress1 = "100 Peachtree St NW"; rate.ShipFromCity = "Atlanta"; rate.ShipFromStateProv = "GA"; rate.ShipFromPostalCode = "30301";
                rate.ShipToName = "Music Row Goods"; rate.ShipToAddress1 = "2 Music Sq W"; rate.ShipToCity = "Nashville"; rate.ShipToStateProv = "TN"; rate.ShipToPostalCode = "37201";
                rate.PayerName = "Peach Supply"; rate.PayerAddress1 = "100 Peachtree St NW"; rate.PayerCity = "Atlanta"; rate.PayerStateProv = "GA"; rate.PayerPostalCode = "30301";
                rate.PayerShipperNumber = "A1B2C3";
                rate.BillingOptionCode = "10"; rate.BillingOptionDescription = "Prepaid";
                // Both commodities go into the same request and are rated together in each of the
                // two calls below.
                rate.AddCommodity("4", "Machine parts", "85", "IN", "48", "40", "36", "PLT", "Pallet", "LBS", "Pounds", "640");
                rate.AddCommodity("2", "Packing foam", "150", "IN", "48", "40", "20", "PLT", "Pallet", "LBS", "Pounds", "120");
                bool ok = true;
                // The same service object is used for both calls, and only UseAlternateRate
                // changes between them. ok is false if either call fails.
                foreach (bool alternate in new[] { false, true })
                {
                    rate.UseAlternateRate = alternate;
                    ok &= rate.RateGFP();
                    Console.WriteLine("== Freight rate (" + (alternate ? "alternate GFP" : "standard") + "): " + rate.ResultString + " [ResultCode " + rate.ResultCode + "]");
                    Console.WriteLine("Rate " + rate.RateValue + ", total shipment charge " + rate.TotalShipmentCharge + ", transaction " + rate.LastTransactionID);
                    Show(rate.HasError, rate.GetErrorString(-1), rate.HasAlert, rate.GetAlertString(-1));
                }
                return ok;
            }
        }

        private static bool Register(string username)
        {
            using (var reg = new UPSRegistrationService())
            {
                reg.IsTest = true;
                reg.DeveloperUsername = "ssdev";
                reg.DeveloperPassword = "Dev-Pass1";
                reg.AccountAccessLicenseNumber = "3C4F1A9E2B7D6A50";
                reg.AccountUsername = username;
                reg.AccountPassword = "New-Pass3";
                reg.AccountName = "Peach Supply";
                reg.CustomerCompanyName = "Peach Supply";
                reg.CustomerName = "Jane Smith";
                reg.CustomerPhone = "4045550100";
                reg.CustomerAddress1 = "100 Peachtree St NW";
                reg.CustomerCity = "Atlanta"; reg.CustomerStateProv = "GA"; reg.CustomerCountry = "US"; reg.CustomerPostalCode = "30301";
                reg.CustomerShipperNumber = "A1B2C3";
                bool ok = reg.Register();
                Console.WriteLine("== Registration of " + username + ": " + reg.ResultString + " [ResponseCode " + reg.ResponseCode + "]");
                Console.WriteLine("Disclaimer: " + reg.Disclaimer);
                Show(reg.HasError, reg.Error, reg.HasAlert, reg.Alert);
                return ok;
            }
        }

        /// <summary>
        /// Each message is printed only when its flag is set, and surrounding whitespace is trimmed
        /// first.
        /// </summary>
        private static void Show(bool hasError, string error, bool hasAlert, string alert)
        {
            if (hasError) Console.WriteLine("Error: " + error.Trim());
            if (hasAlert) Console.WriteLine("Alert: " + alert.Trim());
        }
    }
}
