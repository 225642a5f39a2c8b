// Stand-in for the UPS web services: the SOAP 1.1 operations Track, FreightRate and Registration.
// Each answer is built from the request and from shipments.xml; errors are SOAP faults whose detail
// carries err:Errors/err:ErrorDetail as UPS sends them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace UpsStandIn
{
    public partial class Server
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Upss = "http://www.ups.com/XMLSchema/XOLTWS/UPSS/v1.0";
        private const string Common = "http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0";
        private const string ErrorNs = "http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1";
        private const string TrackNs = "http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0";
        private const string FreightNs = "http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0";
        private const string RegisterNs = "http://www.ups.com/XMLSchema/XOLTWS/Registration/v1.0";

        private class Fault : Exception
        {
            public readonly string Code, XPath, Value;

            public Fault(string code, string description, string xpath, string value) : base(description)
            {
                Code = code; XPath = xpath; Value = value ?? "";
            }
        }

        /// <summary>Answers one POST: the reply text, status 200 or 500 (fault), or 404 for another path.</summary>
        private string Handle(string path, string text, out int status)
        {
            string ns, name;
            Func<XmlElement, Reply, string> operation;
            switch (path.ToLowerInvariant())
            {
                case "/webservices/track": ns = TrackNs; name = "TrackRequest"; operation = Track; break;
                case "/webservices/freightrate": ns = FreightNs; name = "FreightRateRequest"; operation = FreightRate; break;
                case "/webservices/registration": ns = RegisterNs; name = "RegisterRequest"; operation = Register; break;
                default: return Text("No UPS service at " + path, 404, out status);
            }
            Log?.WriteLine("--> " + path + "\n" + text);
            string reply;
            try
            {
                var doc = new XmlDocument();
                try { doc.LoadXml(text); }
                catch (XmlException e) { throw new Fault("10001", "The XML document is not well formed: " + e.Message, "/", ""); }
                XmlElement envelope = doc.DocumentElement;
                if (envelope.LocalName != "Envelope" || envelope.NamespaceURI != Soap)
                    throw new Fault("10001", "The request is not a SOAP 1.1 envelope.", "/" + envelope.Name, "");
                XmlElement request = Child(Child(envelope, Soap, "Body"), ns, name);
                if (request == null) throw Missing("/" + name, "");
                Authenticate(Child(Child(envelope, Soap, "Header"), Upss, "UPSSecurity"));
                reply = operation(request, new Reply(ns, request));
                status = 200;
            }
            catch (Fault f)
            {
                reply = FaultReply(f);
                status = 500;
            }
            Log?.WriteLine("<-- " + status + "\n" + reply);
            return reply;
        }

        private void Authenticate(XmlElement security)
        {
            XmlElement token = Child(security, Upss, "UsernameToken");
            string user = Value(token, Upss, "Username"), licence = Value(Child(security, Upss, "ServiceAccessToken"), Upss, "AccessLicenseNumber");
            XmlElement account = Data("Account").FirstOrDefault(a => a.GetAttribute("Username") == user);
            if (account == null || account.GetAttribute("Password") != Value(token, Upss, "Password"))
                throw new Fault("250002", "Invalid Authentication Information.", "/Envelope/Header/UPSSecurity/UsernameToken/Username", user);
            if (account.GetAttribute("AccessLicenseNumber") != licence)
                throw new Fault("250003", "Invalid Access License number", "/Envelope/Header/UPSSecurity/ServiceAccessToken/AccessLicenseNumber", licence);
        }

        private string Track(XmlElement request, Reply r)
        {
            string number = Required(request, TrackNs, "InquiryNumber", "/TrackRequest").Replace(" ", "");
            string option = Value(Child(request, Common, "Request"), Common, "RequestOption");
            XmlElement shipment = Data("Shipment").FirstOrDefault(s => s.SelectNodes("Package").Cast<XmlElement>()
                .Any(p => string.Equals(p.GetAttribute("TrackingNumber"), number, StringComparison.OrdinalIgnoreCase)));
            if (shipment == null) throw new Fault("151044", "No tracking information available", "/TrackRequest/InquiryNumber", number);
            List<XmlElement> packages = shipment.SelectNodes("Package").Cast<XmlElement>().ToList();

            XmlElement root = r.Begin("TrackResponse");
            XmlElement sh = r.Add(root, "Shipment");
            foreach (XmlElement address in shipment.SelectNodes("Address"))
            {
                XmlElement sa = r.Add(sh, "ShipmentAddress");
                r.CodeDesc(sa, "Type", address.GetAttribute("Type"), address.GetAttribute("Description"));
                r.Address(sa, "Address", address);
            }
            r.Add(sh, "ShipperNumber", shipment.GetAttribute("ShipperNumber"));
            r.Add(r.CodeDesc(sh, "InquiryNumber", "01", "ShipmentIdentificationNumber"), "Value", packages[0].GetAttribute("TrackingNumber"));
            r.Weight(sh, "ShipmentWeight", shipment);
            r.Add(r.Add(sh, "ReferenceNumber"), "Value", shipment.GetAttribute("Reference"));
            r.CodeDesc(sh, "Service", shipment.GetAttribute("ServiceCode"), shipment.GetAttribute("Service"));
            r.Add(sh, "PickupDate", shipment.GetAttribute("PickupDate"));
            foreach (XmlElement package in packages)
            {
                XmlElement pk = r.Add(sh, "Package");
                r.Add(pk, "TrackingNumber", package.GetAttribute("TrackingNumber"));
                r.Weight(pk, "PackageWeight", package);
                // RequestOption "0" asks for the last activity only; "15" adds the proof-of-delivery documents.
                foreach (XmlElement activity in package.SelectNodes("Activity").Cast<XmlElement>().Take(option == "0" ? 1 : int.MaxValue))
                {
                    XmlElement ac = r.Add(pk, "Activity");
                    if (activity.HasAttribute("City"))
                    {
                        XmlElement location = r.Add(ac, "ActivityLocation");
                        r.Address(location, "Address", activity);
                        if (activity.HasAttribute("Location")) r.Add(location, "Description", activity.GetAttribute("Location"));
                        if (activity.HasAttribute("SignedBy")) r.Add(location, "SignedForByName", activity.GetAttribute("SignedBy"));
                    }
                    XmlElement st = r.Add(ac, "Status");
                    r.Add(st, "Type", activity.GetAttribute("Type"));
                    r.Add(st, "Description", activity.GetAttribute("Description"));
                    r.Add(st, "Code", activity.GetAttribute("Code"));
                    r.Add(ac, "Date", activity.GetAttribute("Date"));
                    r.Add(ac, "Time", activity.GetAttribute("Time"));
                    foreach (XmlElement document in activity.SelectNodes("Document").Cast<XmlElement>().Where(d => option == "15"))
                    {
                        XmlElement dc = r.Add(ac, "Document");
                        r.CodeDesc(dc, "Type", document.GetAttribute("Code"), document.GetAttribute("Description"));
                        r.Add(dc, "Content", document.InnerText.Trim());
                        r.Add(r.Add(dc, "Format"), "Code", document.GetAttribute("Format"));
                    }
                }
                foreach (XmlElement message in package.SelectNodes("Message")) r.CodeDesc(pk, "Message", message.GetAttribute("Code"), message.GetAttribute("Description"));
                r.Add(r.Add(pk, "ReferenceNumber"), "Value", package.GetAttribute("Reference"));
            }
            r.Add(root, "Disclaimer", data.DocumentElement["TrackDisclaimer"].InnerText);
            return r.ToString();
        }

        private string FreightRate(XmlElement request, Reply r)
        {
            foreach (string part in new[] { "ShipFrom", "ShipTo", "PaymentInformation", "Service" })
                if (Child(request, FreightNs, part) == null) throw Missing("/FreightRateRequest/" + part, "");
            Required(Child(request, FreightNs, "Service"), FreightNs, "Code", "/FreightRateRequest/Service");
            List<XmlElement> commodities = Children(request, FreightNs, "Commodity").ToList();
            if (commodities.Count == 0) throw Missing("/FreightRateRequest/Commodity", "");
            XmlElement table = data.DocumentElement["FreightRates"];
            decimal gross = 0;
            for (int i = 0; i < commodities.Count; i++)
            {
                string at = "/FreightRateRequest/Commodity[" + (i + 1) + "]";
                string freightClass = Required(commodities[i], FreightNs, "FreightClass", at);
                XmlElement rate = table.SelectNodes("Class").Cast<XmlElement>().FirstOrDefault(c => c.GetAttribute("Code") == freightClass);
                if (rate == null) throw new Fault("9360529", "Invalid freight class " + freightClass, at + "/FreightClass", freightClass);
                XmlElement weight = Child(commodities[i], FreightNs, "Weight");
                string text = Required(weight, FreightNs, "Value", at + "/Weight"), unit = Value(Child(weight, FreightNs, "UnitOfMeasurement"), FreightNs, "Code");
                decimal pounds;
                if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out pounds) || pounds <= 0)
                    throw new Fault("9360540", "Invalid commodity weight", at + "/Weight/Value", text);
                if (unit == "KGS") pounds *= 2.20462m;
                else if (unit != "LBS") throw new Fault("9360541", "Invalid weight unit of measurement", at + "/Weight/UnitOfMeasurement/Code", unit);
                gross += pounds / 100 * Number(rate, "PerCwt");
            }
            gross = Math.Max(Math.Round(gross, 2), Number(table, "MinimumCharge"));
            string currency = table.GetAttribute("Currency");

            XmlElement root = r.Begin("FreightRateResponse");
            decimal charge = Rates(r, root, gross, Number(table, "Discount"), currency);
            XmlElement total = r.Add(root, "TotalShipmentCharge");
            r.Add(total, "CurrencyCode", currency);
            r.Add(total, "MonetaryValue", charge.ToString("0.00", CultureInfo.InvariantCulture));
            XmlElement options = Child(request, FreightNs, "AlternateRateOptions");
            if (options != null)
            {
                string code = Required(options, FreightNs, "Code", "/FreightRateRequest/AlternateRateOptions");
                foreach (string one in code == "3" ? new[] { "1", "2" } : new[] { code })
                {
                    XmlElement alternate = table.SelectNodes("Alternate").Cast<XmlElement>().FirstOrDefault(a => a.GetAttribute("Code") == one);
                    if (alternate == null) throw new Fault("9360550", "Invalid alternate rate option", "/FreightRateRequest/AlternateRateOptions/Code", code);
                    XmlElement ar = r.Add(root, "AlternateRatesResponse");
                    r.CodeDesc(ar, "AlternateRateType", one, alternate.GetAttribute("Description"));
                    Rates(r, ar, gross, Number(alternate, "Discount"), currency);
                }
            }
            return r.ToString();
        }

        /// <summary>Writes the gross charge, the discount and the charge after it; returns the latter.</summary>
        private static decimal Rates(Reply r, XmlElement parent, decimal gross, decimal discount, string currency)
        {
            decimal off = Math.Round(gross * discount, 2);
            var rates = new[] { Tuple.Create("LND_GROSS", "Gross Charge", gross), Tuple.Create("DSCNT", "Discount", off), Tuple.Create("AFTR_DSCNT", "Charge After Discount", gross - off) };
            foreach (var rate in rates)
            {
                XmlElement rt = r.Add(parent, "Rate");
                r.CodeDesc(rt, "Type", rate.Item1, rate.Item2);
                XmlElement factor = r.Add(rt, "Factor");
                r.Add(factor, "Value", rate.Item3.ToString("0.00", CultureInfo.InvariantCulture));
                r.Add(r.Add(factor, "UnitOfMeasurement"), "Code", currency);
            }
            return gross - off;
        }

        private string Register(XmlElement request, Reply r)
        {
            string user = Required(request, RegisterNs, "Username", "/RegisterRequest");
            foreach (string field in new[] { "Password", "CompanyName", "CustomerName", "PhoneNumber" }) Required(request, RegisterNs, field, "/RegisterRequest");
            XmlElement address = Child(request, RegisterNs, "Address");
            Required(address, RegisterNs, "City", "/RegisterRequest/Address");
            Required(address, RegisterNs, "CountryCode", "/RegisterRequest/Address");
            lock (registered)
            {
                if (!registered.Add(user)) throw new Fault("9570102", "The user name is already in use.", "/RegisterRequest/Username", user);
            }
            var alerts = new List<Tuple<string, string>>();
            if (Value(request, RegisterNs, "EmailAddress").Length == 0)
                alerts.Add(Tuple.Create("9570201", "No e-mail address was given; UPS sends no notifications for this user."));

            XmlElement root = r.Begin("RegisterResponse", alerts);
            XmlElement account = Child(request, RegisterNs, "ShipperAccount");
            string number = Value(account, RegisterNs, "AccountNumber");
            if (number.Length > 0)
            {
                XmlElement known = Data("ShipperAccount").FirstOrDefault(a => string.Equals(a.GetAttribute("Number"), number, StringComparison.OrdinalIgnoreCase));
                if (known == null) r.CodeDesc(root, "ShipperAccountStatus", "020", "Shipper account " + number + " was not found.");
                else if (known.GetAttribute("PostalCode") != Value(account, RegisterNs, "PostalCode") || known.GetAttribute("CountryCode") != Value(account, RegisterNs, "CountryCode"))
                    r.CodeDesc(root, "ShipperAccountStatus", "030", "The postal or country code does not match shipper account " + number + ".");
                else r.CodeDesc(root, "ShipperAccountStatus", "010", "Shipper account " + number + " verified and linked to " + user + ".");
            }
            foreach (XmlElement disclaimer in Data("RegisterDisclaimer")) r.Add(root, "Disclaimer", disclaimer.InnerText);
            return r.ToString();
        }

        private static string FaultReply(Fault f)
        {
            var r = new Reply(ErrorNs, null);
            XmlElement fault = r.Add(r.Body, "Fault", null, Soap);
            r.Add(fault, "faultcode", "soapenv:Client", "");
            r.Add(fault, "faultstring", "An exception has been raised as a result of client data.", "");
            XmlElement detail = r.Add(r.Add(r.Add(fault, "detail", null, ""), "Errors"), "ErrorDetail");
            r.Add(detail, "Severity", "Hard");
            r.CodeDesc(detail, "PrimaryErrorCode", f.Code, f.Message);
            XmlElement location = r.Add(detail, "Location");
            r.Add(location, "XPathOfElement", f.XPath);
            r.Add(location, "OriginalValue", f.Value);
            return r.ToString();
        }

        private IEnumerable<XmlElement> Data(string name)
        {
            return data.DocumentElement.SelectNodes(name).Cast<XmlElement>();
        }

        private static decimal Number(XmlElement element, string attribute)
        {
            return decimal.Parse(element.GetAttribute(attribute), CultureInfo.InvariantCulture);
        }

        private static IEnumerable<XmlElement> Children(XmlNode parent, string ns, string name)
        {
            return parent == null ? Enumerable.Empty<XmlElement>()
                : parent.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name && e.NamespaceURI == ns);
        }

        private static XmlElement Child(XmlNode parent, string ns, string name)
        {
            return Children(parent, ns, name).FirstOrDefault();
        }

        private static string Value(XmlNode parent, string ns, string name)
        {
            XmlElement child = Child(parent, ns, name);
            return child == null ? "" : child.InnerText.Trim();
        }

        private static string Required(XmlNode parent, string ns, string name, string at)
        {
            string value = Value(parent, ns, name);
            if (value.Length == 0) throw Missing(at + "/" + name, value);
            return value;
        }

        private static Fault Missing(string xpath, string value)
        {
            return new Fault("10002", "Missing or invalid required element: " + xpath.Substring(xpath.LastIndexOf('/') + 1), xpath, value);
        }

        /// <summary>Builds one reply envelope; elements go in the service namespace unless told otherwise.</summary>
        private class Reply
        {
            private readonly XmlDocument doc = new XmlDocument();
            private readonly string ns;
            private readonly XmlElement request;
            public readonly XmlElement Body;

            public Reply(string ns, XmlElement request)
            {
                this.ns = ns;
                this.request = request;
                XmlElement envelope = doc.CreateElement("soapenv", "Envelope", Soap);
                envelope.SetAttribute("xmlns:common", Common);
                envelope.SetAttribute("xmlns:" + Prefix(ns), ns);
                doc.AppendChild(envelope);
                Add(envelope, "Header", null, Soap);
                Body = Add(envelope, "Body", null, Soap);
            }

            private static string Prefix(string ns)
            {
                return ns == Soap ? "soapenv" : ns == Common ? "common" : ns == ErrorNs ? "err" : ns == "" ? "" : "ups";
            }

            public XmlElement Add(XmlElement parent, string name, string text = null, string inNs = null)
            {
                inNs = inNs ?? ns;
                XmlElement element = doc.CreateElement(Prefix(inNs), name, inNs);
                if (text != null) element.InnerText = text;
                parent.AppendChild(element);
                return element;
            }

            /// <summary>The response element with its Response block: status, alerts, the echoed CustomerContext.</summary>
            public XmlElement Begin(string name, IEnumerable<Tuple<string, string>> alerts = null)
            {
                XmlElement root = Add(Body, name);
                XmlElement response = Add(root, "Response", null, Common);
                XmlElement status = Add(response, "ResponseStatus", null, Common);
                Add(status, "Code", "1", Common);
                Add(status, "Description", "Success", Common);
                foreach (var alert in alerts ?? Enumerable.Empty<Tuple<string, string>>())
                {
                    XmlElement a = Add(response, "Alert", null, Common);
                    Add(a, "Code", alert.Item1, Common);
                    Add(a, "Description", alert.Item2, Common);
                }
                XmlElement context = Child(Child(Child(request, Common, "Request"), Common, "TransactionReference"), Common, "CustomerContext");
                if (context != null) Add(Add(response, "TransactionReference", null, Common), "CustomerContext", context.InnerText, Common);
                return root;
            }

            public XmlElement CodeDesc(XmlElement parent, string name, string code, string description)
            {
                XmlElement element = Add(parent, name);
                Add(element, "Code", code);
                Add(element, "Description", description);
                return element;
            }

            /// <summary>An address from a data element: Line children and City/State/Postal/Country attributes.</summary>
            public void Address(XmlElement parent, string name, XmlElement from)
            {
                XmlElement address = Add(parent, name);
                foreach (XmlElement line in from.SelectNodes("Line")) Add(address, "AddressLine", line.InnerText);
                string[][] parts = { new[] { "City", "City" }, new[] { "State", "StateProvinceCode" }, new[] { "Postal", "PostalCode" }, new[] { "Country", "CountryCode" } };
                foreach (string[] part in parts.Where(p => from.HasAttribute(p[0]))) Add(address, part[1], from.GetAttribute(part[0]));
            }

            public void Weight(XmlElement parent, string name, XmlElement from)
            {
                XmlElement weight = Add(parent, name);
                Add(Add(weight, "UnitOfMeasurement"), "Code", from.GetAttribute("Unit"));
                Add(weight, "Weight", from.GetAttribute("Weight"));
            }

            public override string ToString()
            {
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + doc.OuterXml;
            }
        }
    }
}
