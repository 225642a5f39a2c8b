/*
 * Wraps a SOAP tracking web service in a COM-visible class. A caller sets credentials, a tracking
 * number and options through properties, calls RequestTracking, and then reads the outcome from
 * the error, alert, result and log properties. RequestTracking keeps the response in a shared
 * field, so every later getter and HTML method sees only the data from the most recent call, which
 * may be a response whose status marks a failure. The getters flatten parts of that response into
 * name=value pairs joined by '§', and the private TrackingToHTML renders the whole shipment as a
 * self-contained page. Reset and RequestTracking clear error and alert state, and Dispose releases
 * the service proxy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Brirero.Parcel.RalvaZa.TrackWebReference;

namespace Brirero.Parcel.RalvaZa
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C6C2EB5F-F2B8-4BC0-8654-A4ED9DA1F94D")]
    [ComVisible(true)]
    [ProgId("RalvaZa.UPSTrackService")]
    public class UPSTrackService : IUPSTrackService, IDisposable
    {
        /// <summary>
        /// Service proxy created once in the constructor and reused by every RequestTracking call.
        /// Its Url and security header are overwritten on each request, and it stays null if the
        /// constructor caught an exception before assigning it.
        /// </summary>
        private TrackService trackService;
        /// <summary>
        /// The last request built by RequestTracking; cleared by Reset and Dispose.
        /// </summary>
        private TrackRequest TrackingRequest; //ProcessTrack 
        /// <summary>
        /// Response from the last ProcessTrack call that returned, read by every getter, by the
        /// package count and by the HTML methods. It is null after Reset, after Dispose and when
        /// ProcessTrack throws, but a response whose status code is not "1" is still kept here.
        /// </summary>
        private TrackResponse TrackingResponse; //ProcessTrack 

        /// <summary>
        /// Read only inside RequestTracking when choosing the endpoint, so a change takes effect on
        /// the next request.
        /// </summary>
        private bool _TestFlag = false;
        /// <summary>
        /// Error state shared by all methods. It is set by the constructor's catch blocks, by
        /// RequestTracking failures and by the getters' validation, and cleared by Reset and at the
        /// start of each detail getter.
        /// </summary>
        private bool _HasError = false;
        public bool IsTest { get { return _TestFlag; } set { _TestFlag = value; } }
        public bool HasError { get { return _HasError; } }
        public string Error { get { return _ErrorString; } }
        private string _ErrorString = string.Empty;
        /// <summary>
        /// Set only when the response carried alerts; alerts alone never turn a successful status
        /// into a failure.
        /// </summary>
        private bool _HasAlert = false;
        public bool HasAlert { get { return _HasAlert; } }
        /// <summary>
        /// Holds one line per alert from the last response, each ending in a newline.
        /// </summary>
        public string Alert { get { return _AlertString; } }
        private string _AlertString = string.Empty;
        /// <summary>
        /// Short outcome text: "Success" or one of the "Failed to ..." messages, and empty after
        /// Reset.
        /// </summary>
        public string ResultString { get { return _ResultString; } }
        private string _ResultString = string.Empty;
        /// <summary>
        /// Tagged, line-per-step log of the last RequestTracking call. It is rebuilt at the start
        /// of each call and is not cleared by Reset.
        /// </summary>
        public string TransactionLog { get { return _TransactionLog; } }
        private string _TransactionLog = string.Empty;
        /// <summary>
        /// The setter trims, so assigning null throws instead of storing null. A non-empty value is
        /// sent as the request's customer context and becomes LastTransactionID; an empty one makes
        /// RequestTracking use a generated hex string instead.
        /// </summary>
        public string CustomerContext { get { return _CustomerContext; } set { _CustomerContext = value.Trim(); } }
        private string _CustomerContext = string.Empty;
        /// <summary>
        /// Free text stored as given, not trimmed. It is appended to the first log line and
        /// written, HTML-encoded, into the generated page's header comment and footer.
        /// </summary>
        public string AdditionalProductDetails { get { return _AdditionalProductDetails; } set { _AdditionalProductDetails = value; } }
        private string _AdditionalProductDetails = string.Empty;
        /// <summary>
        /// Trimmed on set and sent as the username token of the security header.
        /// </summary>
        public string AccountUsername { get { return _AccountUsername; } set { _AccountUsername = value.Trim(); } }
        private string _AccountUsername = string.Empty;
        /// <summary>
        /// Unlike the other credentials, the password is stored untrimmed and trimmed each time it
        /// is read, so the value placed in the request has no surrounding whitespace.
        /// </summary>
        public string AccountPassword { get { return _AccountPassword.Trim(); } set { _AccountPassword = value; } }
        private string _AccountPassword = string.Empty;
        /// <summary>
        /// Trimmed on set. A value beginning with "TEST" only adds a warning line to the log; the
        /// request is still sent with it.
        /// </summary>
        public string AccountAccessLicenseNumber { get { return _AccountAccessLicenseNumber; } set { _AccountAccessLicenseNumber = value.Trim(); } }
        private string _AccountAccessLicenseNumber = string.Empty;
        /// <summary>
        /// Trimmed on set and sent as the inquiry number of the request.
        /// </summary>
        public string TrackingNumber { get { return _TrackingNumber; } set { _TrackingNumber = value.Trim(); } }
        private string _TrackingNumber = string.Empty;
        /// <summary>
        /// When true, which is the default, a successful RequestTracking also stores the rendered
        /// page in HTMLReport.
        /// </summary>
        public bool AutoGenerateHTML { get { return _AutoGenerateHTML; } set { _AutoGenerateHTML = value; } }
        private bool _AutoGenerateHTML = true;
        /// <summary>
        /// Path of a header logo for the HTML page; an empty value gives a text-only header.
        /// </summary>
        public string LogoFile { get { return _LogoFile; } set { _LogoFile = value; } }
        private string _LogoFile = string.Empty;
        public bool EmbedLogo { get { return _EmbedLogo; } set { _EmbedLogo = value; } }
        private bool _EmbedLogo = true;
        /// <summary>
        /// Status code string of the last response, cleared by Reset.
        /// </summary>
        private string _ResponseCode = string.Empty;        
        /// <summary>
        /// Set only when AutoGenerateHTML is on and a request succeeds. Reset does not clear it, so
        /// after a later failure it can still hold the page from an earlier success.
        /// </summary>
        public string HTMLReport { get { return _HTMLReport; } }
        private string _HTMLReport = string.Empty;
        /// <summary>
        /// Number of packages in the first shipment of the last response. It returns -1 both when
        /// there is no response and when that shipment lists no packages, so -1 does not
        /// distinguish the two cases. Only Shipment[0] is inspected, as in every other method here.
        /// </summary>
        public int ResponsePackageCount
        {
            get
            {
                if (TrackingResponse != null)
                {
                    if (TrackingResponse.Shipment[0].Package != null)
                    {
                        return TrackingResponse.Shipment[0].Package.Count();
                    }
                    return -1;
                }
                return -1;
            }
        }
        /// <summary>
        /// The ID sent as the customer context of the last request: the caller's CustomerContext,
        /// or the generated hex string. It is logged and shown in the HTML footer, and cleared by
        /// Reset.
        /// </summary>
        public string LastTransactionID { get { return _LastTransactionID; } }
        private string _LastTransactionID = string.Empty;

        /// <summary>
        /// Sets defaults, clears state and creates the service proxy. Failures are not thrown to
        /// the caller; they are printed to the console and recorded in HasError, Error and
        /// ResultString, which a caller should check right after construction.
        /// </summary>
        public UPSTrackService()
        {
            this._TestFlag = false;
            this._AutoGenerateHTML = true; //TRUE on Contruction
            this._LogoFile = string.Empty;
            this._EmbedLogo = true;

            // Reset runs before the try, so an error recorded by the catch blocks below survives
            // construction. The next Reset or RequestTracking clears it again.
            Reset(); //Clear the Error Object
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this assignment
                // restricts every connection made through it in the process to TLS 1.2, not just
                // this proxy.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                trackService = new TrackService();
                // Lets the proxy follow HTTP redirects returned by the endpoint.
                trackService.AllowAutoRedirect = true;
            }
            catch (SoapException e)
            {
                //  Fault Node Values - The SOAP faults for version 1 of
                //your application were originally returned to your application
                //with a SOAP:Fault that did not fill the three main sub-elements
                //of SOAP:Fault (<faultcode>, <faultstring>, or <detail>).  To
                //allow integration of version 2 with minimal changes in your version 1 code,
                //the SOAP fault messages are now transported in the same manner, but with valid
                //SOAP fault elements.  The detailed error code, severity and description
                //are now found in the following nested <detail> sub-elements.
                //  <detail>
                //    <Errors xmlns="http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1">
                //        <ErrorDetail>
                //            <Severity>Hard</Severity>
                //            <PrimaryErrorCode>
                //                <Code>120219</Code>
                //                <Description>Transaction Reference Customer Context exceeds 512 characters</Description>
                //            </PrimaryErrorCode>
                //        </ErrorDetail>
                //  </Errors>
                //  Application specific elements (if any)
                Console.WriteLine("");
                // The last child of the fault's detail node is printed twice below: once as inner
                // text for the category, code and message, and once as raw XML.
                Console.WriteLine("---------Tracking Web Service returns error----------------");
                Console.WriteLine("---------\"Hard\" is user error \"Transient\" is system error----------------");
                Console.WriteLine("SoapException Message= " + e.Message);
                Console.WriteLine("");
                Console.WriteLine("SoapException Category:Code:Message= " + e.Detail.LastChild.InnerText);
                Console.WriteLine("");
                Console.WriteLine("SoapException XML String for all= " + e.Detail.LastChild.OuterXml);
                Console.WriteLine("");
                Console.WriteLine("SoapException StackTrace= " + e.StackTrace);
                Console.WriteLine("-------------------------");
                Console.WriteLine("");
                // Records the failure in the properties, since COM callers do not see the console
                // output.
                _ErrorString = "The UPS Web Service has returned the following error: " + e.Message;
                _HasError = true;
                _ResultString = "Failed to create UPSTrackService.";
            }
            catch (CommunicationException e)
            {
                // Channel or communication failures while creating the proxy are handled here.
                Console.WriteLine("");
                Console.WriteLine("--------------------");
                Console.WriteLine("CommunicationException= " + e.Message);
                Console.WriteLine("CommunicationException-StackTrace= " + e.StackTrace);
                Console.WriteLine("-------------------------");
                Console.WriteLine("");
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService: " + e.Message;
                _HasError = true;
                _ResultString = "Failed to create UPSTrackService.";
            }
            catch (Exception e)
            {
                // Any other exception, including one from setting the security protocol, is caught
                // here, so the constructor itself does not throw.
                Console.WriteLine("");
                Console.WriteLine("-------------------------");
                Console.WriteLine(" General Exception= " + e.Message);
                Console.WriteLine(" General Exception-StackTrace= " + e.StackTrace);
                Console.WriteLine("-------------------------");
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService: " + e.Message;
                _HasError = true;
                _ResultString = "Failed to create UPSTrackService.";
            }
        }

        /// <summary>
        /// Clears the request, response, error, alert, result, response code and transaction ID.
        /// TransactionLog, HTMLReport and the caller's settings are left as they were.
        /// </summary>
        public void Reset()
        {
            TrackingRequest = null;
            TrackingResponse = null;
            _ErrorString = string.Empty;
            _HasError = false;
            _HasAlert = false;
            _AlertString = string.Empty;
            _ResultString = string.Empty;
            _ResponseCode = string.Empty;
            _LastTransactionID = string.Empty;
        }

        /// <summary>
        /// Sends one tracking request for TrackingNumber and returns true only when the response
        /// status code is "1". The steps run in order: generate a fallback ID, reset state, start
        /// the log, choose the endpoint, build the request and security header, call ProcessTrack,
        /// collect alerts, then judge the status code. Exceptions from the service call are caught
        /// and turned into false with HasError set, Error and ResultString filled and details
        /// appended to TransactionLog.
        /// </summary>
        public bool RequestTracking()
        {
            // The product stamp and suite strings label both the first log line and the customer
            // context sent with the request.
            string ProductStamp = ReqExtDefines.GetProductStamp();
            string ProductSuite = ReqExtDefines.GetProductSuite("Clippership");
            // Computed before Reset and used only when CustomerContext is empty, as the fallback
            // transaction ID.
            string defaultContextString = Utils.GetRandomHexNumber(10);            

            // Clears the previous response, so the getters cannot read stale data once this call
            // starts.
            Reset(); //Clear the Error Object
            // The assignment replaces any earlier log text; the lines that follow append to it.
            _TransactionLog = "CLIENT -->    " + ProductSuite + " (" + ProductStamp + ") " + _AdditionalProductDetails + Environment.NewLine;
            _TransactionLog += "SERVICE-->    RalvaZa.UPSTrackService.RequestTracking" + Environment.NewLine;
            // No request is sent without a tracking number.
            if (_TrackingNumber == null)//exception for test
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.RequestTracking: Tracking Number is required.";
                _HasError = true;
                _ResultString = "Failed to retrieve UPS Tracking results.";
                // Replaces the whole log with this single error line.
                _TransactionLog = "ERROR -->     " + _ErrorString + Environment.NewLine;
                return false;
            }

            //SET TEST OR REALTIME SERVICE END POINT URI
            if (_TestFlag)
            {
                //INSERT THE URL OF THE TEST CONTROL(ENVIRONMENT)-Test the triple redundant data center failover infrastructure 
                //This url is the gateway url for the triple redundant data centers.
                trackService.Url = "https://wwwcie.ups.com/webservices/Track";

                // The endpoint is chosen on every call from IsTest, so the same instance can
                // switch between test and production between requests.
                _TransactionLog += "INFO   -->    TEST MODE ENABLED. Using Customer Integration Environment server." + Environment.NewLine;
            }
            else
            {
                //INSERT THE URL OF THE PRODUCTION CONTROL(ENVIRONMENT)-Triple redundant data centers with permanent failover between data centers
                trackService.Url = "https://onlinetools.ups.com/webservices/Track";

                _TransactionLog += "INFO   -->    PRODUCTION MODE ENABLED." + Environment.NewLine;
            }

            /*******************************************************/
            /* Start - Code for constructing a Request object      */
            /*******************************************************/
            TrackingRequest = new TrackRequest();

            //Construct the Request object
            RequestType reqType = new RequestType();
            // RequestOption is an array; only this single option is sent.
            string[] requestOption = { "15" };
            reqType.RequestOption = requestOption;

            //CustomerContext is a value you define that can be returned to you in a response. You can use
            // this for keeping track of your requests and responses (it’s optional).
            TransactionReferenceType tranRef = new TransactionReferenceType();
            // Both branches prefix the context with the product suite and stamp. With suite S,
            // stamp P and context ABC, the service receives "S (P) ABC" while LastTransactionID
            // keeps only "ABC".
            if (_CustomerContext.Length > 0)
            {
                tranRef.CustomerContext = ProductSuite + " (" + ProductStamp + ") " + _CustomerContext;
                _LastTransactionID = _CustomerContext;
            }
            else
            {
                tranRef.CustomerContext = ProductSuite + " (" + ProductStamp + ") " + defaultContextString;
                _LastTransactionID = defaultContextString;
            }
            reqType.TransactionReference = tranRef;
            // Logged so the request can be matched with the transaction reference printed in the
            // HTML footer.
            _TransactionLog += "INFO   -->    Transaction ID: " + _LastTransactionID + Environment.NewLine;
            TrackingRequest.Request = reqType;

            //InquiryNumber contains the tracking number for which information is requested. 
            TrackingRequest.InquiryNumber = _TrackingNumber;
            // The trimmed tracking number is logged as sent.
            _TransactionLog += "INFO   -->    Tracking Number: " + _TrackingNumber + Environment.NewLine;

            /********************************************************/
            /* End - Code for constructing a Request object         */
            /********************************************************/

            //UPSSecurity-It is used to pass the username and password to the server.
            UPSSecurity upss = new UPSSecurity();
            // The security header carries the access license number plus the username and password
            // pair. It is rebuilt and reassigned to the proxy on every call, so credential changes
            // take effect on the next request.
            UPSSecurityServiceAccessToken upssSvcAccessToken = new UPSSecurityServiceAccessToken();
            upssSvcAccessToken.AccessLicenseNumber = _AccountAccessLicenseNumber;
            upss.ServiceAccessToken = upssSvcAccessToken;
            if (_AccountAccessLicenseNumber.StartsWith("TEST"))
            {
                _TransactionLog += "WARN   -->    It appears you are using a test Access License Number. This will likely cause an authentication failure." + Environment.NewLine;
            }
            UPSSecurityUsernameToken upssUsrNameToken = new UPSSecurityUsernameToken();
            upssUsrNameToken.Username = _AccountUsername;
            upssUsrNameToken.Password = _AccountPassword;
            upss.UsernameToken = upssUsrNameToken;

            trackService.UPSSecurityValue = upss;

            // Stays null unless the response carries alerts. It is filled inside the try but
            // processed only after the call is known not to have thrown.
            CodeDescriptionType[] Alerts = null;

            try
            {
                // Logged before the call, so the log shows which endpoint was tried even when
                // ProcessTrack throws.
                _TransactionLog += "CONNECT->     Connecting to UPS Web Services (" + trackService.Url + ")..." + Environment.NewLine;
                //This method is where the Service is called actually                
                TrackingResponse = trackService.ProcessTrack(TrackingRequest);
                //If only alerts are found, this isn't treated as an error, but the error information is stored in _AlertString.
                //UPS seems to have reversed the direction their response codes work in that they seem to send a 0 if the request fails
                _TransactionLog += "INFO -->      Tracking Response: Status Code=" + TrackingResponse.Response.ResponseStatus.Code + " Result=" + TrackingResponse.Response.ResponseStatus.Description + Environment.NewLine;
                // Stored before the alerts are read; the same code decides success further down.
                _ResponseCode = TrackingResponse.Response.ResponseStatus.Code;

                //Check for alerts
                if (TrackingResponse.Response.Alert != null)
                {
                    // GetUpperBound(0) + 1 is the element count: an array of three alerts has
                    // upper bound 2 and logs a count of 3.
                    Alerts = TrackingResponse.Response.Alert;
                    _TransactionLog += "INFO -->      Response Alert Count: " + (Alerts.GetUpperBound(0) + 1).ToString() + Environment.NewLine;
                }
            }
            catch (SoapException e)
            {
                // The fault detail is parsed into an error type, a list of error strings, the XML
                // path and the data value that the service rejected.
                XmlNode exceptionDetails = e.Detail;
                string combinedErrors = string.Empty;
                string error_type; string[] error_strings; string error_path; string error_value;
                // All four values are out parameters filled by Utils.ParseErrorXML. The checks
                // below call Length on error_type, error_path and error_value, so they require
                // non-null strings from it.
                Utils.ParseErrorXML(exceptionDetails, out error_type, out error_strings, out error_path, out error_value);

                _TransactionLog += "ERROR -->     EXCEPTION CAUGHT (System.Web.Services.Protocols.SoapException)" + Environment.NewLine;
                _TransactionLog += "ERROR -->     Exception Message= " + e.Message + Environment.NewLine;
                // Inner exception messages are logged and also appended to Error below.
                if (e.InnerException != null) { _TransactionLog += "ERROR -->     InnerException Message= " + e.InnerException.Message + Environment.NewLine; }
                if (error_type.Length > 0) { _TransactionLog += "ERROR -->     UPS Error Type: " + error_type + Environment.NewLine; }
                // Blank entries are skipped but keep their position in the numbering. For ["a",
                // "", "b"] the log gets "UPS Error 1: a" and "UPS Error 3: b", and combinedErrors
                // becomes "a" and "b" on separate lines.
                if (error_strings != null)
                {
                    for (int i = 0; i <= (error_strings.GetUpperBound(0)); i++)
                    {
                        if (!string.IsNullOrWhiteSpace(error_strings[i]))
                        {
                            _TransactionLog += "ERROR -->     UPS Error " + (i + 1).ToString() + ": " + error_strings[i] + Environment.NewLine;
                            combinedErrors = combinedErrors + error_strings[i] + Environment.NewLine;
                        }
                    }
                }
                else if (e.Detail != null)
                {
                    // When no error strings were parsed, the raw text of the detail's last child
                    // is logged instead; this text does not reach Error.
                    _TransactionLog += "ERROR -->     Cat:Code Message= " + e.Detail.LastChild.InnerText + Environment.NewLine;
                }
                // Path and value lines are logged only when non-empty.
                if (error_path.Length > 0) { _TransactionLog += "ERROR -->     UPS Error XML Path: " + error_path + Environment.NewLine; }
                if (error_value.Length > 0) { _TransactionLog += "ERROR -->     UPS Error Data Value: " + error_value + Environment.NewLine; }
                _TransactionLog += "ERROR -->     StackTrace= " + e.StackTrace + Environment.NewLine;

                // Error is built as the fault message, then any inner exception message, then a
                // blank line and the parsed errors, one per line.
                _ErrorString = "UPS Web Service Error: " + e.Message;
                if (e.InnerException != null) { _ErrorString += " " + e.InnerException.Message; }
                if (combinedErrors.Length > 0) { _ErrorString += Environment.NewLine + Environment.NewLine + combinedErrors; }

                // The method returns here, so the alert and status handling below never runs after
                // a fault.
                _HasError = true;
                _ResultString = "Failed to retrieve UPS Tracking results.";
                return false;
            }
            catch (Exception e)
            {
                // Any other exception is logged with its runtime type and recorded as an internal
                // error. This includes a NullReferenceException from a response that lacks
                // Response or ResponseStatus.
                _TransactionLog += "ERROR -->     EXCEPTION CAUGHT (" + e.GetType().ToString() + ")" + Environment.NewLine;
                _TransactionLog += "ERROR -->     Exception Message= " + e.Message + Environment.NewLine;
                if (e.InnerException != null) { _TransactionLog += "ERROR -->     InnerException Message= " + e.InnerException.Message + Environment.NewLine; }
                _TransactionLog += "ERROR -->     StackTrace= " + e.StackTrace + Environment.NewLine;
                // The inner message, when present, follows the outer message after a space.
                if (e.InnerException != null)
                {
                    _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.RequestTracking: " + e.Message + " " + e.InnerException.Message;
                }
                else
                {
                    _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.RequestTracking: " + e.Message;
                }
                _HasError = true;
                _ResultString = "Failed to retrieve UPS Tracking results.";
                return false;
            }

            /////////////////////////////////////////////////////
            //Get values from TRACKING Response object
            /////////////////////////////////////////////////////
            if (Alerts != null)
            {
                //Check each alert and append to _AlertString
                for (int i = 0; i <= Alerts.GetUpperBound(0); i++)
                {
                    // Each alert goes into both the log and Alert, numbered from 1, for example
                    // "Alert 1: CODE (Description)".
                    _TransactionLog += "INFO -->      Alert " + (i + 1).ToString() + ": Code=" + Alerts[i].Code + " Description=" + Alerts[i].Description + Environment.NewLine;
                    _AlertString += "Alert " + (i + 1).ToString() + ": " + Alerts[i].Code + " (" + Alerts[i].Description + ")" + Environment.NewLine;
                }
                // HasAlert is set even when the status code below then counts as a failure.
                _HasAlert = true;
            }

            // Only the exact string "1" counts as success; alerts were already collected either
            // way.
            if (TrackingResponse.Response.ResponseStatus.Code == "1")
            {
                // ResultString reads "Success" only on this path.
                _ResultString = "Success";
                if (_AutoGenerateHTML)
                {
                    // Rendered with the current LogoFile and the ID just sent, so later property
                    // changes do not alter HTMLReport.
                    _HTMLReport = TrackingToHTML(TrackingResponse,_LogoFile,_LastTransactionID);
                }
                return true;
            }
            else if (TrackingResponse.Response.ResponseStatus.Code != "1")
            {
                // A response with any other code still stays in TrackingResponse, so the getters
                // can read it after this call returns false.
                _ErrorString = "Request Response Code indicates a failure. ";
                _TransactionLog += "ERROR -->      Request Response Code indicates a failure.";
            }
            // Reached only for a non-success status code.
            _HasError = true;
            _ResultString = "Failed to retrieve UPS Tracking results.";
            return false;
        }

        /// <summary>
        /// Gets all package special info as a 'name=value' § delimited string.  Each Index within the Package array provides unique info about an individual container within the shipment.
        /// Gets Address, Accessorial, and PickupDate information valid for all packages
        /// Access a particular package via the PackageIndex parameter.
        /// ONLY DATA AVAILABLE FROM THE LAST TRACKING REQUEST IS ACCESSIBLE.  NO HISTORICAL DATA IS RETAINED BETWEEN REQUESTS.
        /// </summary>
        /// <returns></returns>
        public string GetShipmentDetails()
        {
            // Flattens the shipper and recipient addresses and the shipment-level fields of
            // Shipment[0] into name=value pairs joined by '§'. Address lines are numbered from 1
            // after a count key; for example, two shipper lines give
            // "ShipFromAddressLineCount=2§ShipFromAddress1=...§ShipFromAddress2=...§ShipFromCity=...".
            // Each key is built to be unique, which Dictionary.Add requires.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            AddressType Shipper = null;
            AddressType Recipient = null;

            // Clears only the error fields, so an earlier getter's failure does not linger; alerts
            // and ResultString are untouched.
            _HasError = false;
            _ErrorString = string.Empty;
            // Without a response there is nothing to read; the message names GetPackageDetails,
            // but the check is the same.
            if (TrackingResponse == null)
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetPackageDetails: TrackingResponse is null. ";
                _HasError = true;
                return string.Empty;
            }
            try
            {
                // The address with type code "01" is taken as the shipper and "02" as the
                // recipient. First throws when nothing matches, and Where throws on a null
                // ShipmentAddress; both cases land in the catch and leave the party null, so its
                // keys are omitted.
                Shipper = TrackingResponse.Shipment[0].ShipmentAddress.Where(addr => addr.Type.Code == "01").First().Address;
            }
            catch { Shipper = null; }
            try
            {
                Recipient = TrackingResponse.Shipment[0].ShipmentAddress.Where(addr => addr.Type.Code == "02").First().Address;
            }
            catch { Recipient = null; }

            if (Shipper != null)
            {
                // The city, state, postal and country keys of a party are added only when it has
                // address lines; null values become empty strings.
                if (Shipper.AddressLine != null)
                {
                    // The count key precedes the numbered lines, so a reader can loop from 1 to
                    // that count.
                    dict.Add("ShipFromAddressLineCount", Shipper.AddressLine.Count().ToString());
                    for (int strNum = 0; strNum <= ((Shipper.AddressLine.Count()) - 1); strNum++)
                    {
                        dict.Add("ShipFromAddress" + (strNum + 1).ToString(), Shipper.AddressLine[strNum]??string.Empty);
                    }
                    dict.Add("ShipFromCity", Shipper.City??string.Empty);
                    dict.Add("ShipFromStateProvinceCode", Shipper.StateProvinceCode??string.Empty);
                    dict.Add("ShipFromPostalCode", Shipper.PostalCode??string.Empty);
                    dict.Add("ShipFromCountryCode", Shipper.CountryCode??string.Empty);
                }
            }

            if (Recipient != null)
            {
                if (Recipient.AddressLine != null)
                {
                    dict.Add("ShipToAddressLineCount", Recipient.AddressLine.Count().ToString());
                    for (int strNum = 0; strNum <= ((Recipient.AddressLine.Count()) - 1); strNum++)
                    {
                        dict.Add("ShipToAddress" + (strNum + 1).ToString(), Recipient.AddressLine[strNum]??string.Empty);
                    }
                    dict.Add("ShipToCity", Recipient.City??string.Empty);
                    dict.Add("ShipToStateProvinceCode", Recipient.StateProvinceCode??string.Empty);
                    dict.Add("ShipToPostalCode", Recipient.PostalCode??string.Empty);
                    dict.Add("ShipToCountryCode", Recipient.CountryCode??string.Empty);
                }
            }

            // These shipment-level keys are always added on the way to the return, so the
            // dictionary is never empty and Aggregate, which throws on an empty sequence, always
            // has a first element.
            dict.Add("ShipperNumber", TrackingResponse.Shipment[0].ShipperNumber??string.Empty);
            dict.Add("ShipmentID", TrackingResponse.Shipment[0].InquiryNumber.Value??string.Empty);
            if (TrackingResponse.Shipment[0].ShipmentWeight != null)
            {
                // Weight and its unit code are added together, and only when the shipment carries
                // a weight.
                dict.Add("ShipmentWeight", TrackingResponse.Shipment[0].ShipmentWeight.Weight??string.Empty);
                dict.Add("ShipmentWeightUOM", TrackingResponse.Shipment[0].ShipmentWeight.UnitOfMeasurement.Code??string.Empty);
            }
            // Only the first reference number is reported.
            if (TrackingResponse.Shipment[0].ReferenceNumber != null)
            {
                dict.Add("Reference", TrackingResponse.Shipment[0].ReferenceNumber[0].Value);
            }
            dict.Add("Service", TrackingResponse.Shipment[0].Service.Description??string.Empty);

            // With pairs A=1 and B=2 the result is "A=1§B=2"; a single pair is returned without a
            // separator.
            var combined = from d in dict select d.Key + "=" + d.Value;
            return combined.Aggregate((s1, s2) => s1 + "§" + s2);
        }

        /// <summary>
        /// Searches the current tracking response and returns the package index associated with the given tracking number (0-Index)
        /// </summary>
        /// <param name="TrackingNumber">The tracking number.</param>
        /// <returns></returns>
        public int FindPackageByTrackNum(string TrackingNumber)
        {
            // Returns the zero-based index of the first package in Shipment[0] whose tracking
            // number equals the trimmed argument, ignoring case, or -1. A missing response returns
            // -1 and sets HasError. A response without packages, or with no match, returns -1 and
            // leaves the error state alone; unlike the detail getters, this method does not clear
            // earlier errors first.
            if (TrackingResponse == null)
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.FindPackageByTrackNum: TrackingResponse is null. ";
                _HasError = true;
                return -1;
            }

            if (TrackingResponse.Shipment[0].Package != null)
            {
                // A null argument is treated as an empty string rather than throwing.
                string _TrackNumToFind = (TrackingNumber??string.Empty).Trim();
                for (int i = 0; i <= (TrackingResponse.Shipment[0].Package.Count() - 1); i++)
                {
                    // string.Compare with ignoreCase true compares by the current culture. The
                    // loop returns on the first match, so a duplicated tracking number always
                    // yields the lower index.
                    if (string.Compare(TrackingResponse.Shipment[0].Package[i].TrackingNumber, _TrackNumToFind, true) == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets all package special info as a 'name=value' § delimited string.  Each Index within the Package array provides 
        /// unique info about an individual container within the shipment.
        /// 
        /// Access a particular package via the PackageIndex parameter.
        /// ONLY DATA AVAILABLE FROM THE LAST TRACKING REQUEST IS ACCESSIBLE.  
        /// NO HISTORICAL DATA IS RETAINED BETWEEN REQUESTS.
        /// </summary>
        /// <returns></returns>
        public string GetPackageDetails(int PackageIndex)
        {
            // Checks that a response with packages exists and that PackageIndex lies in
            // 0..count-1; with three packages, indexes 0, 1 and 2 pass and 3 fails. It then
            // reports the package weight, service and pickup date, and the status of the first
            // activity. If any activity has status type "D", it also reports the delivery date and
            // time, the first recipient address line, and any signer or location description.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // pickupDate is reused below to hold the parsed delivery date, and tempDeliveryDate
            // holds the parsed delivery time.
            DateTime pickupDate = DateTime.MinValue;
            DateTime tempDeliveryDate = DateTime.MinValue;
            AddressType Recipient = null;

            _HasError = false;
            _ErrorString = string.Empty;
            if (TrackingResponse == null)
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetPackageDetails: TrackingResponse is null. ";
                _HasError = true;
                return string.Empty;
            }
            // Each failed check returns an empty string with HasError set and a message naming the
            // problem.
            if (TrackingResponse.Shipment[0].Package == null)
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetPackageDetails: TrackingResponse contains no packages. ";
                _HasError = true;
                return string.Empty;
            }
            if (PackageIndex < 0 || PackageIndex > (TrackingResponse.Shipment[0].Package.Count() - 1))
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetPackageDetails: Requested PackageIndex is out of bounds. ";
                _HasError = true;
                return string.Empty;
            }

            try
            {
                // Same recipient lookup as in GetShipmentDetails; when no recipient is found, only
                // DeliveredTo is omitted.
                Recipient = TrackingResponse.Shipment[0].ShipmentAddress.Where(addr => addr.Type.Code == "02").First().Address;
            }
            catch { Recipient = null; }

            // These four keys are always added, so the dictionary is non-empty for Aggregate.
            // PickupDate is the raw string from the response, unlike DeliveryDate, which is parsed
            // and reformatted.
            dict.Add("PackageWeightValue", TrackingResponse.Shipment[0].Package[PackageIndex].PackageWeight.Weight);
            dict.Add("PackageWeightUOM", TrackingResponse.Shipment[0].Package[PackageIndex].PackageWeight.UnitOfMeasurement.Code);
            dict.Add("ServiceDescription", TrackingResponse.Shipment[0].Service.Description);
            dict.Add("PickupDate", TrackingResponse.Shipment[0].PickupDate);

            if (TrackingResponse.Shipment[0].Package[PackageIndex].Activity != null)
            {
                // The activity keys and the delivery check depend on a non-null Activity array.
                dict.Add("ActivityCount", TrackingResponse.Shipment[0].Package[PackageIndex].Activity.Count().ToString());
                // Activity[0] is reported as the last activity, so activities are read as listed
                // newest first; the HTML report treats Activity[0] the same way.
                dict.Add("LastActivityStatusCode", TrackingResponse.Shipment[0].Package[PackageIndex].Activity[0].Status.Code);
                dict.Add("LastActivityStatusDesc", TrackingResponse.Shipment[0].Package[PackageIndex].Activity[0].Status.Description);
                dict.Add("LastActivityStatusType", TrackingResponse.Shipment[0].Package[PackageIndex].Activity[0].Status.Type);

                ActivityType DeliveryEvent;
                // Delivery keys are added only when IsPackageDelivered finds an activity with
                // status type "D".
                if (IsPackageDelivered(TrackingResponse.Shipment[0].Package[PackageIndex], out DeliveryEvent))
                {
                    pickupDate = DateTime.MinValue;
                    tempDeliveryDate = DateTime.MinValue;
                    // With a null provider, TryParseExact uses the current culture. A Date not in
                    // yyyyMMdd form leaves DateTime.MinValue, whose short date is printed instead
                    // of an error. A Time of "093000" parses as 9:30:00 on the minimum date and
                    // prints in the culture's short time format.
                    DateTime.TryParseExact(DeliveryEvent.Date, @"yyyyMMdd", null, DateTimeStyles.None, out pickupDate);
                    DateTime.TryParseExact(DeliveryEvent.Time, @"HHmmss", null, DateTimeStyles.None, out tempDeliveryDate);
                    dict.Add("DeliveryDate", pickupDate.ToShortDateString());
                    dict.Add("DeliveryTime", tempDeliveryDate.ToShortTimeString());

                    if (Recipient != null)
                    {
                        if (Recipient.AddressLine != null)
                        {
                            // Only the first address line of the recipient is reported.
                            dict.Add("DeliveredTo", Recipient.AddressLine[0]);
                        }
                    }

                    // Signer and location description are added only when the delivery event has a
                    // location and the field is non-null.
                    if (DeliveryEvent.ActivityLocation != null)
                    {
                        //NOT supported for most (all?) cases
                        if (DeliveryEvent.ActivityLocation.SignedForByName != null)
                        {
                            dict.Add("SignedForByName", DeliveryEvent.ActivityLocation.SignedForByName);
                        }
                        //NOT supported for most (all?) cases
                        if (DeliveryEvent.ActivityLocation.Description != null)
                        {
                            dict.Add("LocationDescription", DeliveryEvent.ActivityLocation.Description);
                        }
                    }
                }
            }

            var combined = from d in dict select d.Key + "=" + d.Value;
            // Produces the same '§'-joined name=value format as the other getters.
            return combined.Aggregate((s1, s2) => s1 + "§" + s2);
        }

        /// <summary>
        /// Gets all package activity info as a 'name=value' § delimited string.  
        /// Each Activity within the Activity array within a particular package provides unique info about that packages delivery history within the shipment.
        /// 
        /// Access a particular package via the PackageIndex parameter.
        /// Access the history of a particular package via the ActivityIndex parameter.
        /// ONLY DATA AVAILABLE FROM THE LAST TRACKING REQUEST IS ACCESSIBLE.  
        /// NO HISTORICAL DATA IS RETAINED BETWEEN REQUESTS.
        /// </summary>
        /// <returns></returns>
        public string GetActivityDetails(int PackageIndex, int ActivityIndex)
        {
            // Checks the response, then the package index, then the activity index. Each failure
            // returns an empty string with HasError set; with two activities, ActivityIndex 0 and
            // 1 pass and 2 fails. It then reports the status type, code and description, the
            // location address unless the status code is "MP" or no location is present, and the
            // parsed date and time.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            DateTime questDate = DateTime.MinValue;
            DateTime questTime = DateTime.MinValue;            
            ActivityType activity = null;

            _HasError = false;
            _ErrorString = string.Empty;
            if (TrackingResponse == null)
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetActivityDetails: TrackingResponse is null. ";
                _HasError = true;
                return string.Empty;
            }
            if (TrackingResponse.Shipment[0].Package == null)
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetActivityDetails: TrackingResponse contains no packages. ";
                _HasError = true;
                return string.Empty;
            }
            if (PackageIndex < 0 || PackageIndex > (TrackingResponse.Shipment[0].Package.Count() - 1))
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetActivityDetails: Requested PackageIndex is out of bounds. ";
                _HasError = true;
                return string.Empty;
            }
            // A null Activity array is reported as an out-of-bounds ActivityIndex rather than as a
            // separate error.
            if (TrackingResponse.Shipment[0].Package[PackageIndex].Activity == null || ActivityIndex < 0 || ActivityIndex > (TrackingResponse.Shipment[0].Package[PackageIndex].Activity.Count() - 1))
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetActivityDetails: Requested ActivityIndex is out of bounds. ";
                _HasError = true;
                return string.Empty;
            }

            try
            {
                // Indexing is guarded anyway; any exception here becomes an error message naming
                // both indexes.
                activity = TrackingResponse.Shipment[0].Package[PackageIndex].Activity[ActivityIndex];
            }
            catch (Exception e)
            {
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetActivityDetails: No activity information found for package " + PackageIndex + ", activity " + ActivityIndex + ". " + e.Message;
                _HasError = true;
                return string.Empty;
            }

            // A null entry inside the Activity array reaches the else branch below.
            if (activity != null)
            {
                questDate = DateTime.MinValue;
                questTime = DateTime.MinValue;
                // Parse failures leave DateTime.MinValue, which prints as that minimum date and as
                // midnight.
                DateTime.TryParseExact(activity.Date, @"yyyyMMdd", null, DateTimeStyles.None, out questDate);
                DateTime.TryParseExact(activity.Time, @"HHmmss", null, DateTimeStyles.None, out questTime);

                dict.Add("ActivityStatusType", activity.Status.Type);
                dict.Add("ActivityStatusCode", activity.Status.Code);
                dict.Add("ActivityStatusDesc", activity.Status.Description);
                // Activities with status code "MP" never report a location; the HTML report also
                // prints a blank location for them.
                if (activity.Status.Code != "MP" && activity.ActivityLocation != null)
                {
                    if (activity.ActivityLocation.Address != null)
                    {
                        if (activity.ActivityLocation.Address.AddressLine != null)
                        {
                            dict.Add("ActivityAddressLineCount", activity.ActivityLocation.Address.AddressLine.Count().ToString());
                            // Address lines get the keys ActivityAddressLine1,
                            // ActivityAddressLine2 and so on after the count. The city, state,
                            // postal and country keys are added whenever an Address exists, even
                            // when it has no lines.
                            for (int strNum = 0; strNum <= (activity.ActivityLocation.Address.AddressLine.Count() - 1); strNum++)
                            {
                                dict.Add("ActivityAddressLine" + (strNum + 1).ToString(), activity.ActivityLocation.Address.AddressLine[strNum]);
                            }
                        }
                        dict.Add("ActivityLocationCity", activity.ActivityLocation.Address.City??string.Empty);
                        dict.Add("ActivityLocationStateProvinceCode", activity.ActivityLocation.Address.StateProvinceCode??string.Empty);
                        dict.Add("ActivityLocationPostalCode", activity.ActivityLocation.Address.PostalCode??string.Empty);
                        dict.Add("ActivityLocationCountryCode", activity.ActivityLocation.Address.CountryCode??string.Empty);
                    }
                }
                // Date and time are always added, so at least five entries reach Aggregate.
                dict.Add("ActivityDate", questDate.ToShortDateString());
                dict.Add("ActivityTime", questTime.ToShortTimeString());
                var combined = from d in dict select d.Key + "=" + d.Value;
                return combined.Aggregate((s1, s2) => s1 + "§" + s2);

            }
            else
            {
                // Reached only for a null activity entry.
                _ErrorString = "An internal error has occured in RalvaZa.UPSTrackService.GetActivityDetails: No activity information found for package " + PackageIndex + ", activity " + ActivityIndex + ". ";
                _HasError = true;
                return string.Empty;
            }
        }

        /// <summary>
        /// Scans the package's activities in array order and returns the first whose status type is
        /// "D" through DeliveryEvent; otherwise DeliveryEvent is null and the result is false.
        /// foreach over a null array throws, so callers must pass a package with a non-null
        /// Activity, as GetPackageDetails does.
        /// </summary>
        private static bool IsPackageDelivered(PackageType pkg, out ActivityType DeliveryEvent)
        {
            foreach (ActivityType act in pkg.Activity)
            {
                if (act.Status.Type == "D")
                {
                    DeliveryEvent = act;
                    return true;
                }
            }
            DeliveryEvent = null;
            return false;
        }

        /// <summary>
        /// Outputs the last tracking results to a UTF8-encoded HTML File
        /// </summary>
        /// <param name="file">The output file - must be an UTF8 HTML file</param>
        /// <param name="overwrite">(optional) overwrite already existing file-default true</param>
        /// <returns>success</returns>
        public bool LastResultsToHTMLFile(string file, bool overwrite = true)
        {
            // Renders the current response and writes it through Utils.WriteStringToFile. It
            // returns false both when there is no response (the HTML is empty) and when the write
            // reports failure, and sets HasError in neither case.
            string html = string.Empty;
            html = TrackingToHTML();
            if (html.Length > 0)
            {
                if (Utils.WriteStringToFile(html, file, overwrite)) { return true; }
                return false; //error writing file
            }
            return false; //no html data
        }

        /// <summary>
        /// Returns an UTF8-encoded HTML representation of the last tracking results
        /// </summary>
        /// <returns></returns>
        public string TrackingToHTML()
        {
            // Renders the last response with the current LogoFile and LastTransactionID, or
            // returns an empty string when there is none; LastResultsToHTMLFile uses that empty
            // result to detect the case.
            if (TrackingResponse != null)
            {
                return TrackingToHTML(TrackingResponse,_LogoFile,_LastTransactionID);
            }
            return string.Empty;
        }

        /// <summary>
        /// Retrieve the UPS Tracking results in HTML format (UTF8).
        /// </summary>
        /// <param name="trackingData">The tracking response to render</param>
        /// <param name="logoFile">(optional) logo image file for the header</param>
        /// <param name="TransactionID">(optional) transaction reference shown in the footer</param>
        /// <returns>string</returns>
        private string TrackingToHTML(TrackResponse trackingData, string logoFile = "", string TransactionID="")
        {
            // Builds the whole page in a fixed order: a head with the embedded stylesheet and
            // script, a header with a logo or text, a three-column shipment table, an optional
            // notice, a package summary, one section per package with its events and document
            // images, and a footer. Response text is HTML-encoded before insertion. Element IDs
            // and handler arguments are numbered per package from 1, so each summary row, toggle
            // checkbox and details table refer to the same package.
            string ProductStamp = ReqExtDefines.GetProductStamp();
            string ProductSuite = ReqExtDefines.GetProductSuite("BrireRo Parcel CS");
            StringBuilder result = new StringBuilder();
            int PkgCount = 0;
            AddressType Shipper = null;
            AddressType Recipient = null;
            DateTime pickupDate = DateTime.MinValue;
            DateTime questDate = DateTime.MinValue;
            DateTime tempDeliveryTime = DateTime.MinValue;

            //get parties addresses
            try
            {
                // Same type-code lookups as the getters; a failed lookup prints UNAVAILABLE in
                // that column.
                Shipper = trackingData.Shipment[0].ShipmentAddress.Where(addr => addr.Type.Code == "01").First().Address;
            }
            catch { Shipper = null; }
            try
            {
                Recipient = trackingData.Shipment[0].ShipmentAddress.Where(addr => addr.Type.Code == "02").First().Address;
            }
            catch { Recipient = null; }
            try
            {
                // Count() throws on a null Package array, so a shipment without packages shows a
                // count of 1 in the header; the results section below handles that case on its
                // own.
                PkgCount = trackingData.Shipment[0].Package.Count();
            }
            catch
            {
                PkgCount = 1;
            }

            result.AppendLine(@"<!DOCTYPE html>");
            // Only the additional product details are encoded here; the suite and stamp come from
            // ReqExtDefines.
            result.AppendFormat("<!-- THIS FILE WAS GENERATED BY {0} {1} ({2}). USE SUBJECT TO END USER AGREEMENT. -->\n", ProductSuite, ProductStamp, WebUtility.HtmlEncode(_AdditionalProductDetails));
            result.AppendLine(@"<html lang=""en-US""><head>");
            result.AppendLine(@"<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"" >");
            result.AppendLine(@"<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">");
            result.AppendLine(@"<meta charset=""UTF-8"">");
            result.AppendLine(@"<style>");
            // The stylesheet and script are inlined from embedded resources, so the page needs no
            // companion files.
            result.Append(Utils.GetEmbeddedStringResource("tracking_style.css"));
            result.AppendLine(@"</style>");
            result.AppendLine(@"<script type=""application/javascript"">");
            result.Append(Utils.GetEmbeddedStringResource("tracking_scripts.js"));
            result.AppendLine(@"</script></head>");

            result.AppendLine("<body>");
            result.AppendLine("<!-- HEADER SECTION ---------------->");
            // Header choice: no logo gives a text header; an embedded logo becomes a data URI; a
            // failed embedding falls back to the text header; otherwise the page refers to the
            // file by path.
            if (string.IsNullOrEmpty(logoFile))
            {
                result.AppendFormat("<div id=\"header\" class=\"logoHeaderTextOnly\"><div class=\"logoHeaderCaption1\">{0}<div class=\"logoHeaderCaptionTrademark\">TM</div></div><div class=\"logoHeaderCaption2\">TRACKING RESULTS</div></div><br>\n", ProductSuite);
            }
            else
            {
                if (_EmbedLogo)
                {
                    string img; //determine image type and convert to base 64 using extension
                    // An empty result from Utils.Base64EncodeImage is treated as a failure to read
                    // the logo.
                    img = Utils.Base64EncodeImage(logoFile);
                    if (img.Length > 0)
                    {
                        // The extension becomes the image subtype: "logo.PNG" gives "png" and
                        // src="data:image/png;base64,...", while a file without an extension
                        // yields "data:image/;base64,".
                        string ext = Path.GetExtension(logoFile).TrimStart('.').ToLowerInvariant();
                        result.AppendFormat(@"<img id=""header"" class=""logoHeader"" alt=""Embedded Image"" src=""data:image/{0};base64,{1}"" />",ext,img);
                    }
                    else
                    {
                        result.AppendFormat("<div id=\"header\" class=\"logoHeaderTextOnly\"><div class=\"logoHeaderCaption1\">{0}<div class=\"logoHeaderCaptionTrademark\">TM</div></div><div class=\"logoHeaderCaption2\">TRACKING RESULTS</div></div><br>\n", ProductSuite);
                    }
                }
                else
                {
                    //append as local file reference
                    result.AppendLine("<img id=\"header\" class=\"logoHeader\" src=\"file:///" + WebUtility.HtmlEncode(logoFile) + "\"><br>");
                }
            }

            result.AppendLine("<table class=\"shipmentInfo\">");
            result.AppendLine("<thead><tr><th>Shipper</th><th>Recipient</th><th>Shipment Information</th></tr></thead>");
            result.AppendLine("<tbody><tr>");
            if (Shipper != null)
            {
                // &nbsp is the placeholder when the party has no address lines; otherwise each
                // line is encoded and the lines are joined with <br>.
                string shipperAddr = "&nbsp";
                if (Shipper.AddressLine != null)
                {
                    shipperAddr = string.Join(@"<br>", Shipper.AddressLine.Select(a => WebUtility.HtmlEncode(a)));
                }
                // City and state are joined as "City, ST" before encoding, so a missing city still
                // prints a leading comma.
                result.AppendFormat(@"<td width=""33 % "">{0}<br>{1}<br>{2}<br>{3}</td>" + "\n", shipperAddr, WebUtility.HtmlEncode(Shipper.City + ", " + Shipper.StateProvinceCode), WebUtility.HtmlEncode(Shipper.PostalCode), WebUtility.HtmlEncode(Shipper.CountryCode));
            }
            else
            {
                result.AppendLine(@"<td width=""33 % "">UNAVAILABLE</td>");
            }
            if (Recipient != null)
            {
                string recipientAddr = "&nbsp";
                if (Recipient.AddressLine != null)
                {
                    recipientAddr = string.Join(@"<br>", Recipient.AddressLine.Select(a => WebUtility.HtmlEncode(a)));
                }
                result.AppendFormat(@"<td width=""33 % "">{0}<br>{1}<br>{2}<br>{3}</td>" + "\n", recipientAddr, WebUtility.HtmlEncode(Recipient.City + ", " + Recipient.StateProvinceCode), WebUtility.HtmlEncode(Recipient.PostalCode), WebUtility.HtmlEncode(Recipient.CountryCode));
            }
            else
            {
                result.AppendLine(@"<td width=""33 % "">UNAVAILABLE</td>");
            }
            result.Append("<td width=\"34 % \">");
            // The third column repeats the shipment-level fields that GetShipmentDetails returns,
            // plus the pickup date and package count.
            result.AppendFormat("Shipper Number: {0}<br>", WebUtility.HtmlEncode(trackingData.Shipment[0].ShipperNumber));
            result.AppendFormat("Shipment ID: {0}<br>", WebUtility.HtmlEncode(trackingData.Shipment[0].InquiryNumber.Value));
            if (trackingData.Shipment[0].ReferenceNumber != null)
            {
                result.AppendFormat("Reference: {0}<br>", WebUtility.HtmlEncode(trackingData.Shipment[0].ReferenceNumber[0].Value));
            }
            if (trackingData.Shipment[0].ShipmentWeight != null)
            {
                result.AppendFormat("Weight: {0} {1}<br>", WebUtility.HtmlEncode(trackingData.Shipment[0].ShipmentWeight.Weight), WebUtility.HtmlEncode(trackingData.Shipment[0].ShipmentWeight.UnitOfMeasurement.Code));
            }
            result.AppendFormat("Service: {0}<br>", WebUtility.HtmlEncode(trackingData.Shipment[0].Service.Description));
            pickupDate = DateTime.MinValue;
            // The pickup date is parsed as yyyyMMdd; an unparsable or missing value prints as the
            // short form of DateTime.MinValue.
            DateTime.TryParseExact(trackingData.Shipment[0].PickupDate, @"yyyyMMdd", null, DateTimeStyles.None, out pickupDate);
            result.AppendFormat("Pickup Date: {0}<br>", pickupDate.ToShortDateString());
            result.AppendFormat("Package Count: {0}<br>", PkgCount);
            result.AppendLine("</td></tr></tbody></table><br>");

            result.AppendLine("<!-- RESULTS SECTION ---------------->");
            // The notice table appears only when the response carries a disclaimer.
            if (trackingData.Disclaimer != null)
            {
                result.AppendLine("<table class=\"resultsHeader\"><thead><tr><th>Notice From UPS</th></tr></thead>");
                result.AppendFormat("<tbody><tr><td><div style=\"font-style:italic;\">{0}</div><br>", WebUtility.HtmlEncode(Convert.ToString(trackingData.Disclaimer)));
                result.AppendLine("</tbody></table><br>");
            }

            // A shipment without packages gets a single message row instead of the summary and
            // per-package sections.
            if (trackingData.Shipment[0].Package == null)
            {
                result.AppendLine("<table class=\"resultsHeader\"><thead><tr><th>Package Activity Summary</th></tr></thead>");
                result.AppendLine("<tbody><tr><td class=\"TOC\"><div style=\"margin:auto;vertical-align:middle;\">No packages are associated with this shipment.</div></td></tr></tbody></table><br>");
            }
            else
            {
                result.AppendLine("<table class=\"resultsHeader\"><thead><tr><th>Package Activity Summary</th></tr></thead>");
                result.AppendLine("<tbody>");
                result.AppendLine("<tr><td class=\"TOC\">");
                result.AppendLine("<table class=\"packageSummary\"><thead><tr><th>Package ID</th><th>Tracking Number</th><th>Transit Status</th><th>Latest Activity</th></tr></thead>");
                result.AppendLine("<tfoot><tr><td colspan=\"4\"><div class=\"links\"><a href='javascript:;' onclick='expandAll();'>Expand All</a> <a href='javascript:;' onclick='collapseAll();'>Collapse All</a></div></td></tr></tfoot>");
                result.AppendLine("<tbody>");
                // i numbers packages from 1 and feeds the anchor package{i} that each summary row
                // links to.
                int i = 1;
                foreach (PackageType package in trackingData.Shipment[0].Package)
                {
                    // The status column uses the first message description and the latest activity
                    // column uses Activity[0]; each shows "None" when its array is null.
                    result.AppendFormat("<tr onClick=\"javascript:gotoPackageDetails({0})\"><td><a href=\"#package{0}\">Package {0}</a></td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                        i, WebUtility.HtmlEncode(package.TrackingNumber), package.Message == null ? "None" : WebUtility.HtmlEncode(package.Message[0].Description), package.Activity == null ? "None" : WebUtility.HtmlEncode(package.Activity[0].Status.Description));
                    i++;
                }
                result.AppendLine("</tbody></table>");
                result.AppendLine("</td></tr>");
                result.AppendLine("</tbody></table><br>");

                // Restarting at 1 keeps the IDs package{i}, pkgToggle{i}, packagedetails{i} and
                // trackingevents{i} aligned with the summary rows; the checkbox passes the same
                // number to toggleDetails.
                i = 1;
                foreach (PackageType package in trackingData.Shipment[0].Package)
                {
                    result.AppendFormat("<!-- PACKAGE {0} SECTION ---------------->\n", i);
                    result.AppendFormat("<table class=\"packageHeader\" id=\"package{0}\"><thead><tr><th><span style=\"float:left;\"><input id=\"pkgToggle{0}\" type=\"checkbox\" class=\"expander\" onChange=\"toggleDetails({0})\" checked><label class=\"checkbox\" for=\"pkgToggle{0}\">Package {0} of {1} ({2})</label></span><span style=\"float:right;\">Latest Activity: <span style=\"font-weight:normal;\">{3}</span></span></th></tr></thead>\n", 
                        i, PkgCount, WebUtility.HtmlEncode(package.TrackingNumber), package.Activity == null ? "None" : WebUtility.HtmlEncode(package.Activity[0].Status.Description));
                    // Only the first package reference number is shown.
                    if (package.ReferenceNumber == null)
                    {
                        result.AppendFormat("<tbody id=\"packagedetails{0}\"><td>Tracking #: {1}<br>Weight: {2} {3}</td></tr></tbody></tr></table>\n", 
                            i, WebUtility.HtmlEncode(package.TrackingNumber), WebUtility.HtmlEncode(package.PackageWeight.Weight), WebUtility.HtmlEncode(package.PackageWeight.UnitOfMeasurement.Code));
                    }
                    else
                    {
                        result.AppendFormat("<tbody id=\"packagedetails{0}\"><td>Tracking #: {1}<br>Weight: {2} {3}<br>Reference: {4}</td></tr></tbody></tr></table>\n", 
                            i, WebUtility.HtmlEncode(package.TrackingNumber), WebUtility.HtmlEncode(package.PackageWeight.Weight), WebUtility.HtmlEncode(package.PackageWeight.UnitOfMeasurement.Code), WebUtility.HtmlEncode(package.ReferenceNumber[0].Value));
                    }

                    result.AppendFormat("<table class=\"trackingEvents\" id=\"trackingevents{0}\"><thead><tr><th style=\"width:200px\">Date/Time</th><th style=\"width:350px\">Activity</th><th style=\"width:350px\">Location</th></tr></thead>", i);
                    // Event rows start inside a tbody with class "hide", so whether they are
                    // visible depends on the embedded stylesheet and script.
                    result.AppendLine("<tbody class=\"hide\">");
                    // A null Activity array renders an empty event table instead of throwing.
                    foreach (ActivityType Activity in package.Activity ?? new ActivityType[0])
                    {
                        tempDeliveryTime = DateTime.MinValue;
                        questDate = DateTime.MinValue;
                        // Date and time are parsed separately and printed as "short date short
                        // time"; each falls back to DateTime.MinValue on failure.
                        DateTime.TryParseExact(Activity.Date, @"yyyyMMdd", null, DateTimeStyles.None, out questDate);
                        DateTime.TryParseExact(Activity.Time, @"HHmmss", null, DateTimeStyles.None, out tempDeliveryTime);
                        // Status code "MP" and a missing location both render a blank location
                        // cell. Other events print the location description and "City, State,
                        // Country" taken from its Address.
                        if (Activity.Status.Code == "MP")
                        {
                            result.AppendFormat("<tr><td style=\"width:200px\">{0}</td><td style=\"width:350px\">{1}</td><td style=\"width:350px\">&nbsp<br>&nbsp</td></tr>\n",
                                questDate.ToShortDateString() + " " + tempDeliveryTime.ToShortTimeString(), WebUtility.HtmlEncode(Activity.Status.Description));
                        }
                        else
                        {
                            if (Activity.ActivityLocation == null)
                            {
                                result.AppendFormat("<tr><td style=\"width:200px\">{0}</td><td style=\"width:350px\">{1}</td><td style=\"width:350px\">&nbsp<br>&nbsp</td></tr>\n",
                                    questDate.ToShortDateString() + " " + tempDeliveryTime.ToShortTimeString(), WebUtility.HtmlEncode(Activity.Status.Description));
                            }
                            else
                            {
                                result.AppendFormat("<tr><td style=\"width:200px\">{0}</td><td style=\"width:350px\">{1}</td><td style=\"width:350px\">{2}<br>{3}, {4}, {5}</td></tr>\n",
                                    questDate.ToShortDateString() + " " + tempDeliveryTime.ToShortTimeString(),
                                    WebUtility.HtmlEncode(Activity.Status.Description),
                                    WebUtility.HtmlEncode(Activity.ActivityLocation.Description),
                                    WebUtility.HtmlEncode(Activity.ActivityLocation.Address.City),
                                    WebUtility.HtmlEncode(Activity.ActivityLocation.Address.StateProvinceCode),
                                    WebUtility.HtmlEncode(Activity.ActivityLocation.Address.CountryCode));
                            }
                        }
                        if (Activity.Document != null)
                        {
                            foreach (DocumentType document in Activity.Document)
                            {
                                // Only documents whose type code and format code are both "01" are
                                // rendered, as inline images whose base64 text is the encoded
                                // string form of the content.
                                if (document.Type.Code == "01" && document.Format.Code == "01") //device-independent document (.PNG file) - http://pics.ups.com/ibpmweb/UPSDOCCAPIService/DocumentCaptureInternalDetails.html
                                {
                                    result.AppendFormat(@"<tr><td colspan=""2"" style=""width:550px"">Document Type: {0}</td><td style=""width:350px""><img alt=""Embedded Image"" src=""data:image/gif;base64,{1}"" /></td></tr>", WebUtility.HtmlEncode(document.Type.Description), WebUtility.HtmlEncode(Convert.ToString(document.Content)));
                                }
                            }
                        }
                    }
                    // Each package's event table ends with a link back to the top of the page.
                    result.AppendLine(@"</tbody><tfoot><tr><td colspan =""3""><div class=""links""><a href='javascript:;' onclick='gotoTop();'>Back to top</a></div></td></tr></tfoot></table>");
                    i++;
                    result.AppendLine("<br>");
                }
            }
            // The footer stamps the local time with DateTime.Now, so two renders of the same
            // response differ here.
            result.AppendFormat("<div class=\"footer\">This document was generated by {0} ({1}{2}) on {3}.</div>\n", ProductSuite, ProductStamp, _AdditionalProductDetails.Length > 0 ? ", " + WebUtility.HtmlEncode(_AdditionalProductDetails) : "", DateTime.Now.ToString());
            // TransactionID comes from the caller; both RequestTracking and the public overload
            // pass LastTransactionID.
            result.AppendFormat("<div class=\"footer\">Transaction Ref ID: {0}</div>\n",WebUtility.HtmlEncode(TransactionID));
            result.AppendLine("<div class=\"disclaimer\">Tracking information provided by UPS OnLine Tools. Tracking data is valid only for eighteen (18) months after the delivery of the shipment. See the UPS website for details.</div>");
            result.AppendLine("<div class=\"disclaimer\">This document is best viewed on a modern browser that supports CSS3 and Javascript.</div>");
            result.AppendLine("<div class=\"close\"><a href='javascript:;' onclick='closeDoc();'>Close</a></div>");
            result.AppendLine("</body></html>");

            // Returns the page as one string; callers either store it in HTMLReport or write it to
            // a file.
            return result.ToString();
        }

        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// disposing is true when called from Dispose(); the proxy is disposed only then, while the
        /// request and response references are dropped in either case.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing) 
                {
                    if (trackService != null) //dispose if disposable (COM object type)
                    {
                        trackService.Dispose();
                    }
                }
                TrackingRequest = null;
                TrackingResponse = null;
                disposedValue = true;
            }
        }
        /// <inheritdoc />
        public void Dispose()
        {
            //Do not change
            Dispose(true);
            // Dispose(true) has already released everything, so finalization is suppressed for
            // this object.
            GC.SuppressFinalize(this);
        }
    }
}
