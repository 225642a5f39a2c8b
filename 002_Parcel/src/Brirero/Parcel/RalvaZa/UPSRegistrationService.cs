/*
 * Registers a shipping online account through a SOAP registration web service, and reports the
 * outcome to COM and .NET callers. A caller fills the customer, account, invoice and developer
 * credential properties, and can set the test flag and the device-ID options. It then calls
 * Register. Register first clears earlier results and tries to read a device identifier from a
 * native library through GetDeviceID. It then builds the request and security header from the
 * stored fields, sends them, and turns the reply or any exception into the error, alert, result,
 * disclaimer and response-code properties plus a line-by-line TransactionLog. Dispose releases the
 * web service proxy and drops the request and response objects.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web.Services.Protocols;
using System.Xml;
using System.ServiceModel;

using Brirero.Parcel.RalvaZa.RegistrationWebReference;

namespace Brirero.Parcel.RalvaZa
{
    /// <summary>
    /// With ClassInterfaceType.None no automatic class interface is generated, so COM clients that
    /// create the object by this ProgId reach its members only through IUPSRegistrationService.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0807C128-32AD-4320-A6C4-D02BD7BDA3AB")]
    [ComVisible(true)]
    [ProgId("RalvaZa.UPSRegistrationService")]
    public class UPSRegistrationService : IUPSRegistrationService, IDisposable
    {


        #region declarations

        //service references
        private RegisterMgrAcctService regService;
        /// <summary>
        /// Register builds a new request object on every call, and Reset sets both request and
        /// response back to null, so neither carries over between calls.
        /// </summary>
        private RegisterRequest RegistrationRequest;
        private RegisterResponse RegistrationResponse;

        /// <summary>
        /// The error, alert and result strings are the outcome a caller reads after Register. Reset
        /// empties them, and with them the two flags below, at the start of every Register call.
        /// </summary>
        private string _ErrorString = string.Empty;
        private string _AlertString = string.Empty;
        private string _ResultString = string.Empty;
        /// <summary>
        /// Register starts this log over with an assignment instead of clearing it in Reset, so
        /// after each call it holds only that call's lines.
        /// </summary>
        private string _TransactionLog = string.Empty;
        private string _DeviceIDLibraryPath = string.Empty;
        private string _DeviceID = string.Empty;

        /// <summary>
        /// This flag is read only when Register runs, where it picks the test or the production
        /// endpoint, so changing IsTest between calls takes effect on the next call.
        /// </summary>
        private bool _TestFlag;

        private bool _HasError;
        private bool _HasAlert;

        /// <summary>
        /// When this is true, a device ID that cannot be obtained makes Register fail. When it is
        /// false, the same failure is only logged as a warning and registration goes on with an
        /// empty device identity.
        /// </summary>
        private bool _RequireDeviceID;
        private string _CustomerContext = string.Empty; //Allows customers to include any additional data as supplementary information.

        //Major Required Fields -------
        //Access
        private string _CustomerName = string.Empty;
        private string _CustomerEmail = string.Empty;
        private string _CustomerTitle = string.Empty;
        private string _CustomerPhone = string.Empty;
        private string _CustomerPhoneExt = string.Empty;
        private string _CustomerAddress1 = string.Empty;
        private string _CustomerCity = string.Empty;
        private string _CustomerStateProv = string.Empty;
        /// <summary>
        /// This default is used in two places: the request address and the shipper account country
        /// code.
        /// </summary>
        private string _CustomerCountry = "US";
        private string _CustomerPostalCode = string.Empty;
        private string _CustomerCompanyName = string.Empty;
        private string _CustomerShipperNumber = string.Empty;


        private string _AccountName = string.Empty;
        private string _AccountUsername = string.Empty;
        /// <summary>
        /// The account username and password go in the request body. They are separate from the
        /// developer credentials, which go in the security header.
        /// </summary>
        private string _AccountPassword = string.Empty;
        private string _AccountAccessLicenseNumber = string.Empty;

        private string _InvoiceNumber = string.Empty;
        private string _InvoiceDate = string.Empty;
        private string _InvoiceAmount = string.Empty;
        private string _InvoiceCurrencyCode = string.Empty;
        private string _InvoiceControlID = string.Empty;

        /// <summary>
        /// These credentials fill the UsernameToken of the SOAP security header that is attached to
        /// the proxy before the call.
        /// </summary>
        private string _DeveloperUsername = string.Empty;
        private string _DeveloperPassword = string.Empty;

        private string _Disclaimer = string.Empty;
        /// <summary>
        /// Holds the response status code from the last reply. Register treats only the value "1"
        /// as a successful response.
        /// </summary>
        private string _ResponseCode = string.Empty;

        /// <summary>
        /// Set once by Dispose(bool), so that later Dispose calls do nothing.
        /// </summary>
        private bool disposedValue;

        #endregion

        #region constructor

        /// <summary>
        /// Sets up the proxy and the transport settings. Failures are not thrown. They are stored
        /// in the error fields, so a caller has to check HasError right after construction, because
        /// Register begins by calling Reset, which clears them.
        /// </summary>
        public UPSRegistrationService()
        {
            _TestFlag = false;
            Reset();
            try
            {
                // This assignment is process-wide. It forces TLS 1.2 for every later
                // ServicePointManager-based connection in the process, not just for this proxy.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                regService = new RegisterMgrAcctService();
                // Lets the proxy follow HTTP redirects from the service instead of treating them
                // as errors.
                regService.AllowAutoRedirect = true;
            }
            catch (SoapException e)
            {
                Console.WriteLine("");
                Console.WriteLine("---------Registration Web Service returns error----------------");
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
                // The SOAP details are written to the console only. The caller sees this summary
                // through Error and ResultString.
                _ErrorString = "The UPS Web Service has returned the following error: " + e.Message;
                _HasError = true;
                _ResultString = "Failed to create UPSRegistrationService.";
            }
            catch (CommunicationException x)
            {
                Console.WriteLine("");
                Console.WriteLine("--------------------");
                Console.WriteLine("CommunicationException= " + x.Message);
                Console.WriteLine("CommunicationException-StackTrace= " + x.StackTrace);
                Console.WriteLine("-------------------------");
                Console.WriteLine("");
                _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService: " + x.Message;
                _HasError = true;
                _ResultString = "Failed to create UPSRegistrationService.";
            }
            catch (Exception ex)
            {
                Console.WriteLine("");
                Console.WriteLine("-------------------------");
                Console.WriteLine(" General Exception= " + ex.Message);
                Console.WriteLine(" General Exception-StackTrace= " + ex.StackTrace);      
                Console.WriteLine("-------------------------");
                _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService: " + ex.Message;
                _HasError = true;
                _ResultString = "Failed to create UPSRegistrationService.";
            }
        }

        #endregion

        #region properties

        //Controls
        public bool IsTest
        {
            // The value is read when Register runs, not when it is set.
            get { return _TestFlag; }
            set { _TestFlag = value; }
        }

        //Response
        public bool HasError { get { return _HasError; } }
        /// <summary>
        /// Empty unless the constructor or the last Register call failed. A service error may carry
        /// several lines of service messages after a blank line.
        /// </summary>
        public string Error { get { return _ErrorString; } }
        public bool HasAlert { get { return _HasAlert; } }
        public string Alert { get { return _AlertString; } }
        public string ResultString { get { return _ResultString; } }
        /// <summary>
        /// Read this after Register. It holds the client stamp, the endpoint, device-ID results,
        /// the counts and codes of the response, or exception details.
        /// </summary>
        public string TransactionLog { get { return _TransactionLog; } }

        //Device ID
        public string DeviceIDLibraryPath
        {
            // When this is empty, GetDeviceID looks for the native library in the folder of the
            // executing assembly.
            get { return _DeviceIDLibraryPath; }
            set { _DeviceIDLibraryPath = value; }
        }
        public bool RequireDeviceID
        {
            // Chooses between failing and only warning when the device ID cannot be obtained. See
            // Register.
            get { return _RequireDeviceID; }
            set { _RequireDeviceID = value; }
        }

        //Developer Account
        public string DeveloperUsername
        {
            get { return _DeveloperUsername; }
            set { _DeveloperUsername = value; }
        }
        public string DeveloperPassword
        {
            get { return _DeveloperPassword; }
            set { _DeveloperPassword = value; }
        }

        // Major Required Fields -------
        //Access
        public string AccountAccessLicenseNumber
        {
            // Sent as the service access token in the security header. A value that starts with
            // "TEST" only adds a warning to the log.
            get { return _AccountAccessLicenseNumber; }
            set { _AccountAccessLicenseNumber = value; }
        }

        public string CustomerCompanyName
        {
            get { return _CustomerCompanyName; }
            set { _CustomerCompanyName = value; }
        }
        public string CustomerName
        {
            get { return _CustomerName; }
            set { _CustomerName = value; }
        }
        public string CustomerEmail
        {
            get { return _CustomerEmail; }
            set { _CustomerEmail = value; }
        }
        public string CustomerTitle
        {
            get { return _CustomerTitle; }
            set { _CustomerTitle = value; }
        }
        public string CustomerPhone
        {
            get { return _CustomerPhone; }
            set { _CustomerPhone = value; }
        }
        public string CustomerPhoneExt
        {
            get { return _CustomerPhoneExt; }
            set { _CustomerPhoneExt = value; }
        }
        public string CustomerAddress1
        {
            get { return _CustomerAddress1; }
            set { _CustomerAddress1 = value; }
        }
        public string CustomerCity
        {
            get { return _CustomerCity; }
            set { _CustomerCity = value; }
        }
        public string CustomerStateProv
        {
            get { return _CustomerStateProv; }
            set { _CustomerStateProv = value; }
        }
        public string CustomerCountry
        {
            get { return _CustomerCountry; }
            // Copied into both the address and the shipper account of the request.
            set { _CustomerCountry = value; }
        }           // Default='US'
        public string CustomerPostalCode
        {
            get { return _CustomerPostalCode; }
            set { _CustomerPostalCode = value; }
        }
        public string CustomerShipperNumber
        {
            get { return _CustomerShipperNumber; }
            set { _CustomerShipperNumber = value; }
        }
        /// <summary>
        /// Sent after the product suite and stamp in the transaction reference, separated from them
        /// by a space.
        /// </summary>
        public string CustomerContext
        {
            get { return _CustomerContext; }
            set { _CustomerContext = value; }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set { _AccountName = value; }
        }
        public string AccountUsername
        {
            get { return _AccountUsername; }
            set { _AccountUsername = value; }
        }
        public string AccountPassword
        {
            get { return _AccountPassword; }
            set { _AccountPassword = value; }
        }

        public string InvoiceNumber
        {
            get { return _InvoiceNumber; }
            set { _InvoiceNumber = value; }
        }
        public string InvoiceDate
        {
            get { return _InvoiceDate; }
            set { _InvoiceDate = value; }
        }
        public string InvoiceAmount
        {
            get { return _InvoiceAmount; }
            set { _InvoiceAmount = value; }
        }
        public string InvoiceCurrencyCode
        {
            get { return _InvoiceCurrencyCode; }
            set { _InvoiceCurrencyCode = value; }
        }
        public string InvoiceControlID
        {
            get { return _InvoiceControlID;}
            set { _InvoiceControlID = value;}
        }

        /// <summary>
        /// Register overwrites this with the ID it obtains, or with an empty string, so a value set
        /// before calling Register is not what gets sent.
        /// </summary>
        public string DeviceID
        {
            get { return _DeviceID; }
            set { _DeviceID = value; }
        }

        /// <summary>
        /// Filled from the first disclaimer entry of a reply, and only when that entry is
        /// non-empty.
        /// </summary>
        public string Disclaimer { get { return _Disclaimer; } }
        public string ResponseCode { get { return _ResponseCode; } }

        #endregion


        #region methods

        /// <summary>
        /// Clears the per-call outcome so that results from an earlier call cannot mix into the
        /// next one. It leaves the input properties, the log and the proxy unchanged.
        /// </summary>
        public void Reset()
        {
            RegistrationRequest = null;
            RegistrationResponse = null;
            _ErrorString = string.Empty;
            _HasError = false;
            _HasAlert = false;
            _AlertString = string.Empty;
            _ResultString = string.Empty;
            _Disclaimer = string.Empty;
            _ResponseCode = string.Empty;
        }

        /// <summary>
        /// Runs one registration call and returns true only when the response status code is "1"
        /// and every shipper account status code is "010" or "040". Every failure path sets
        /// HasError and ResultString and returns false instead of throwing. The steps run in order:
        /// reset and log, pick the endpoint, get the device ID, build the request and security
        /// header, call the service, then check the status codes.
        /// </summary>
        public bool Register()
        {

            //Product Code	
            string strStamp = ReqExtDefines.GetProductStamp();
            string strProduct = ReqExtDefines.GetProductSuite("Clippership");
            Reset();

            // The first log lines record the product suite and stamp. The same text is later sent
            // as the start of the transaction reference.
            _TransactionLog = "CLIENT -->    " + strProduct + " (" + strStamp + ")" + Environment.NewLine;
            _TransactionLog += "SERVICE-->    RalvaZa.UPSRegistrationService.Register" + Environment.NewLine;

            // The proxy URL is set on every call from the test flag, so the same instance can
            // switch between the test and production servers.
            if (_TestFlag)
            {
                regService.Url = "https://wwwcie.ups.com/webservices/Registration";
                _TransactionLog += "INFO   -->    TEST MODE ENABLED. Using Customer Integration Environment server." + Environment.NewLine;
            }
            else
            {
                regService.Url = "https://onlinetools.ups.com/webservices/Registration";
                _TransactionLog += "INFO   -->    PRODUCTION MODE ENABLED." + Environment.NewLine;
            }

            RegistrationRequest = new RegisterRequest();

            string strDeviceID = string.Empty;
            string strTmpVersion = string.Empty;

            try
            {

                //-------------------- Get the DeviceID ---------------------
                int ol = GetDeviceID(_DeviceIDLibraryPath, ref strDeviceID, ref strTmpVersion);

                // The version string is set only if the library's version call succeeded, so an
                // empty value means there is nothing to log.
                if (strTmpVersion.Length > 0)
                {
                    _TransactionLog += "INFO   -->    Windows ReputationShield Client = StmOCX.dll " + strTmpVersion + Environment.NewLine;
                }

                // An ID of any non-zero length is accepted and becomes the DeviceID property.
                if (ol > 0)
                {
                    _DeviceID = strDeviceID;
                    _TransactionLog += "INFO   -->    Device ID: " + strDeviceID + Environment.NewLine;
                }
                else
                {
                    // This is the required case: the ID is cleared, the failure code is mapped to
                    // a specific message, and the method stops before any request is sent.
                    if (_RequireDeviceID)
                    {
                        _DeviceID = string.Empty;
                        // For example, a library path that fails validation gives -100. That
                        // produces the "file was not found" text, which includes the configured
                        // path, empty or not.
                        if (ol == -100)
                        {
                            _TransactionLog += "ERROR  -->    Failed to obtain Device ID. The StmOCX.dll file was not found at " + _DeviceIDLibraryPath + Environment.NewLine;
                            _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: Failed to obtain Device ID. The StmOCX.dll file was not found.";
                        }
                        else if (ol == -101)
                        {
                            _TransactionLog += "ERROR  -->    Failed to obtain Device ID. Unable to locate function ioVersion." + Environment.NewLine;
                            _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: Failed to obtain Device ID. Unable to locate function ioVersion.";
                        }
                        else if (ol == -102)
                        {
                            _TransactionLog += "ERROR  -->    Failed to obtain Device ID. Unable to locate function ioBegin." + Environment.NewLine;
                            _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: Failed to obtain Device ID. Unable to locate function ioBegin.";
                        }
                        else if (ol == -103)
                        {
                            _TransactionLog += "ERROR  -->    Failed to obtain Device ID. Unable to locate function ioFreeData." + Environment.NewLine;
                            _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: Failed to obtain Device ID. Unable to locate function ioFreeData.";
                        }
                        else
                        {
                            _TransactionLog += "ERROR  -->    Failed to obtain Device ID." + Environment.NewLine;
                            _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: Failed to obtain Device ID.";
                        }
                        // All the failure codes above end here with the same result text, so
                        // callers tell them apart only through Error and TransactionLog.
                        _HasError = true;
                        _ResultString = "Failed to register UPS Online account.";
                        return false;
                    }
                    else
                    {
                        // This is the optional case: the same messages are logged as warnings and
                        // execution falls through to build the request with an empty device
                        // identity.
                        _DeviceID = string.Empty;
                        if (ol == -100)
                        {
                            _TransactionLog += "WARN   -->    Failed to obtain Device ID. The StmOCX.dll file was not found at " + _DeviceIDLibraryPath + Environment.NewLine;
                        }
                        else if (ol == -101)
                        {
                            _TransactionLog += "WARN   -->    Failed to obtain Device ID. Unable to locate function ioVersion." + Environment.NewLine;
                        }
                        else if (ol == -102)
                        {
                            _TransactionLog += "WARN   -->    Failed to obtain Device ID. Unable to locate function ioBegin." + Environment.NewLine;
                        }
                        else if (ol == -103)
                        {
                            _TransactionLog += "WARN   -->    Failed to obtain Device ID.  Unable to locate function ioFreeData." + Environment.NewLine;
                        }
                        else
                        {
                            _TransactionLog += "WARN   -->    Failed to obtain Device ID." + Environment.NewLine;
                        }
                    }
                }
            }
            catch (Exception getIDErr)
            {
                // Exceptions thrown while the device ID is being fetched follow the same
                // required-versus-optional rule as the negative return codes.
                if(_RequireDeviceID)
                {
                    _DeviceID = string.Empty;
                    _TransactionLog += "ERROR  -->    EXCEPTION CAUGHT (" + getIDErr.GetType().ToString() + ")" + Environment.NewLine;
                    _TransactionLog += "ERROR  -->    Exception Message= " + getIDErr.Message + Environment.NewLine;
                    _TransactionLog += "ERROR  -->    Failed to obtain Device ID." + Environment.NewLine;

                    _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: " + getIDErr.Message;
                    // The inner exception message is added after a space so that wrapped native or
                    // loader errors are not lost.
                    if (getIDErr.InnerException != null)
                    {
                        _ErrorString += " " + getIDErr.InnerException.Message;
                    }
                    _ErrorString += Environment.NewLine + Environment.NewLine + "Failed to obtain Device ID.";

                    _HasError = true;
                    _ResultString = "Failed to register UPS Online account.";
                    return false;
                }
                else
                {
                    _DeviceID = string.Empty;
                    _TransactionLog += "WARN   -->    EXCEPTION CAUGHT (" + getIDErr.GetType().ToString() + ")" + Environment.NewLine;
                    _TransactionLog += "WARN   -->    Exception Message= " + getIDErr.Message + Environment.NewLine;
                    _TransactionLog += "WARN   -->    Failed to obtain Device ID. Error during retrieval." + Environment.NewLine;
                }
            }

            //Request
            RequestType req = new RequestType();
            // A single-space request option is always sent, whatever the caller sets.
            string[] additionalElements = { " " };
            req.RequestOption = additionalElements;
            RegistrationRequest.Request = req;
            // This is empty whenever the device ID could not be obtained and RequireDeviceID is
            // false.
            RegistrationRequest.DeviceIdentity = _DeviceID;
            // Username suggestions are always turned off, and the end-user IP is always the
            // loopback address, not the caller's real address.
            RegistrationRequest.SuggestUsernameIndicator = "N";
            RegistrationRequest.EndUserIPAddress = "127.0.0.1";

            //User / Sold To
            RegistrationRequest.Username = _AccountUsername;
            RegistrationRequest.Password = _AccountPassword;
            RegistrationRequest.CompanyName = _CustomerCompanyName;
            RegistrationRequest.CustomerName = _CustomerName;
            RegistrationRequest.Title = _CustomerTitle;
            AddressType addrType = new AddressType();
            // Only one address line is sent, built from CustomerAddress1.
            addrType.AddressLine = new string[] { _CustomerAddress1 };
            addrType.City = _CustomerCity;
            addrType.PostalCode = _CustomerPostalCode;
            addrType.StateProvinceCode = _CustomerStateProv;
            addrType.CountryCode = _CustomerCountry;
            RegistrationRequest.Address = addrType;
            RegistrationRequest.PhoneNumber = _CustomerPhone;
            RegistrationRequest.PhoneExtension = _CustomerPhoneExt;

            // Don't fail the entire UPS registration just because the user didn't enter an email address
            if ( Utils.IsValidEmailAddress( _CustomerEmail ) )
            {
                RegistrationRequest.EmailAddress = _CustomerEmail;
                RegistrationRequest.NotificationCode = "01";
            }
            else
            {
                // An invalid or empty address sends an empty email with notification code "00". A
                // valid one sends the address with code "01", so a bad email does not stop
                // registration.
                RegistrationRequest.EmailAddress = string.Empty;
                RegistrationRequest.NotificationCode = "00";
            }

            //Shipping Account
            ShipperAccountType shipperAcctType = new ShipperAccountType();
            // The shipper account reuses the customer postal code and country, so they must match
            // the shipper number's records.
            shipperAcctType.AccountName = _AccountName;
            shipperAcctType.AccountNumber = _CustomerShipperNumber;
            shipperAcctType.PostalCode = _CustomerPostalCode;
            shipperAcctType.CountryCode = _CustomerCountry;

            //Transaction Reference
            TransactionReferenceType transRef = new TransactionReferenceType();
            // For example, a CustomerContext of "abc" gives the product suite, then the stamp in
            // parentheses, then a space and "abc". An empty context leaves a trailing space.
            transRef.CustomerContext = strProduct + " (" + strStamp + ") " + _CustomerContext;
            req.TransactionReference = transRef;

            //Invoice Info
            InvoiceInfoType inv = new InvoiceInfoType();
            // The invoice values are passed through as strings, with no parsing of the date, the
            // amount or the currency code.
            inv.InvoiceNumber = _InvoiceNumber;
            inv.InvoiceDate = _InvoiceDate;
            inv.CurrencyCode = _InvoiceCurrencyCode;
            inv.InvoiceAmount = _InvoiceAmount;
            inv.ControlID = _InvoiceControlID;
            // The invoice info is attached to the shipper account, not to the top-level request.
            shipperAcctType.InvoiceInfo = inv;

            RegistrationRequest.ShipperAccount = shipperAcctType;

            //Security
            UPSSecurity upss = new UPSSecurity();

            // The access license number becomes the service access token of the SOAP security
            // header.
            UPSSecurityServiceAccessToken upsSvcAccessToken = new UPSSecurityServiceAccessToken();
            upsSvcAccessToken.AccessLicenseNumber = _AccountAccessLicenseNumber;
            upss.ServiceAccessToken = upsSvcAccessToken;

            // This check only adds a warning to the log and never stops the call.
            if (_AccountAccessLicenseNumber.StartsWith("TEST"))
            {
                _TransactionLog += "WARN   -->    It appears you are using a test Access License Number. This will likely cause an authentication failure." + Environment.NewLine;
            }

            UPSSecurityUsernameToken upsSecUsrNameToken = new UPSSecurityUsernameToken();
            // The developer credentials form the username token. The header is attached to the
            // proxy just before the call, so each call sends the current property values.
            upsSecUsrNameToken.Username = _DeveloperUsername;
            upsSecUsrNameToken.Password = _DeveloperPassword;
            upss.UsernameToken = upsSecUsrNameToken;

            regService.UPSSecurityValue = upss;

            // These are filled inside the try block so that the status checks after it can use
            // them once the call has succeeded.
            RegistrationRspStatus[] accountStatus = null;
            ResponseTypeAlert[] alert = null;

            try
            {
                _TransactionLog += "CONNECT->     Connecting to UPS Web Services (" + regService.Url + ")..." + Environment.NewLine;
                // This is the single network call. Everything before it only builds objects, and
                // everything after it depends on its response.
                RegistrationResponse = regService.ProcessRegister(RegistrationRequest);
                _TransactionLog += "INFO -->      Registration Response: Status Code=" + RegistrationResponse.Response.ResponseStatus.Code + " Result=" + RegistrationResponse.Response.ResponseStatus.Description + Environment.NewLine;
                // The status code is stored before the account status is checked, so ResponseCode
                // is filled even when Register later returns false.
                _ResponseCode = RegistrationResponse.Response.ResponseStatus.Code;
                accountStatus = RegistrationResponse.ShipperAccountStatus;
                // GetUpperBound(0) + 1 is the array length. For example, two status entries give
                // an upper bound of 1 and a logged count of 2.
                _TransactionLog += "INFO -->      Response Account Status Code Count: " + (accountStatus.GetUpperBound(0) + 1).ToString() + Environment.NewLine;
                // Alerts are optional in the reply. When they are missing, alert stays null and no
                // alert text is built.
                if (RegistrationResponse.Response.Alert != null)
                {
                    alert = RegistrationResponse.Response.Alert;
                    _TransactionLog += "INFO -->      Response Alert Count: " + (alert.GetUpperBound(0) + 1).ToString() + Environment.NewLine;
                }
            }
            catch (SoapException err)
            {
                // A SOAP fault carries its details in the Detail XML. These details are split into
                // an error type, messages, a path and a value, and logged field by field.
                XmlNode xErrMsg = err.Detail;
                string strUPSErrMsgs = string.Empty;
                string strTmpUPSErrType = string.Empty;
                string[] arrTmpUPSErrMsgs;
                string strTmpUPSErrorPath;
                string strTmpUPSErrorVal;
                // The out values come from Utils.ParseErrorXML. The lines below check the type,
                // path and value by length and the messages for null.
                Utils.ParseErrorXML(xErrMsg, out strTmpUPSErrType, out arrTmpUPSErrMsgs, out strTmpUPSErrorPath, out strTmpUPSErrorVal);
                _TransactionLog += "ERROR -->     EXCEPTION CAUGHT (System.Web.Services.Protocols.SoapException)" + Environment.NewLine;
                _TransactionLog += "ERROR -->     Exception Message= " + err.Message + Environment.NewLine;
                if (err.InnerException != null)
                {
                    _TransactionLog += "ERROR -->     InnerException Message= " + err.InnerException.Message + Environment.NewLine;
                }
                if (strTmpUPSErrType.Length > 0)
                {
                    _TransactionLog += "ERROR -->     UPS Error Type: " + strTmpUPSErrType + Environment.NewLine;
                }
                if (arrTmpUPSErrMsgs != null)
                {
                    // Blank messages are skipped, but numbering follows the array index. For
                    // example, messages at indexes 0 and 2 are logged as "UPS Error 1" and "UPS
                    // Error 3".
                    for (int j = 0; j <= arrTmpUPSErrMsgs.GetUpperBound(0); j++)
                    {
                        if (!string.IsNullOrWhiteSpace(arrTmpUPSErrMsgs[j]))
                        {
                            _TransactionLog += "ERROR -->     UPS Error " + (j + 1).ToString() + ": " + arrTmpUPSErrMsgs[j] + Environment.NewLine;
                            strUPSErrMsgs += arrTmpUPSErrMsgs[j] + Environment.NewLine;
                        }
                    }
                }
                else if (err.Detail != null)
                {
                    // When no message array was parsed, the text of the last child of the fault
                    // detail is logged instead.
                    _TransactionLog += "ERROR -->     Cat:Code Message= " + err.Detail.LastChild.InnerText + Environment.NewLine;
                }
                if (strTmpUPSErrorPath.Length > 0)
                {
                    _TransactionLog += "ERROR -->     UPS Error XML Path: " + strTmpUPSErrorPath + Environment.NewLine;
                }
                if (strTmpUPSErrorVal.Length > 0)
                {
                    _TransactionLog += "ERROR -->     UPS Error Data Value: " + strTmpUPSErrorVal + Environment.NewLine;
                }
                _TransactionLog += "ERROR -->     StackTrace= " + err.StackTrace + Environment.NewLine;

                // The caller-facing error starts with the fault message, then the inner message,
                // and then, after a blank line, one line for each non-blank service message.
                _ErrorString = "UPS Web Service Error: " + err.Message;
                if (err.InnerException != null)
                {
                    _ErrorString += " " + err.InnerException.Message;
                }
                // This is empty when no service messages were parsed, and then nothing is added.
                if (strUPSErrMsgs.Length > 0)
                {
                    _ErrorString += Environment.NewLine + Environment.NewLine + strUPSErrMsgs;
                }
                _HasError = true;
                _ResultString = "Failed to register UPS Online account.";
                // Returns before the status checks, so Disclaimer, ResponseCode and Alert stay
                // empty after a fault.
                return false;
            }
            catch (Exception ex)
            {
                // Any non-SOAP failure during the call or while reading the reply is logged with
                // its type, its inner message and its stack trace.
                _TransactionLog += "ERROR -->     EXCEPTION CAUGHT (" + ex.GetType().ToString() + ")" + Environment.NewLine;
                _TransactionLog += "ERROR -->     Exception Message= " + ex.Message + Environment.NewLine;
                if (ex.InnerException != null)
                {
                    _TransactionLog += "ERROR -->     InnerException Message= " + ex.InnerException.Message + Environment.NewLine;
                }
                _TransactionLog += "ERROR -->     StackTrace= " + ex.StackTrace + Environment.NewLine;
                // The inner message is added to the error only when one exists, after a single
                // space.
                if (ex.InnerException != null)
                {
                    _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: " + ex.Message + " " + ex.InnerException.Message;
                }
                else
                {
                    _ErrorString = "An internal error has occured in RalvaZa.UPSRegistrationService.Register: " + ex.Message;
                }
                _HasError = true;
                _ResultString = "Failed to register UPS Online account.";
                return false;
            }

            //Check status, if anything happens besides accountStatus codes of 010 or 040, report a failure.
            bool acctStatusCheck = true;
            // Collects one fragment for each rejected account status, to be added to Error if the
            // check fails.
            string strErrMsg = string.Empty;
            // Alerts do not affect success. They only fill Alert and set HasAlert, even when
            // Register returns true.
            if (alert != null)
            {
                for (int k = 0; k <= alert.GetUpperBound(0); k++)
                {
                    _TransactionLog += "INFO -->      Alert " + (k + 1).ToString() + ": Code=" + alert[k].Code + " Description=" + alert[k].Description + Environment.NewLine;
                    _AlertString += "Alert " + (k + 1).ToString() + ": " + alert[k].Code + " (" + alert[k].Description + ")" + Environment.NewLine;
                }
                _HasAlert = true;
            }

            // Only the first disclaimer entry is kept, and only when it is non-empty.
            if ((RegistrationResponse.Disclaimer != null) && (RegistrationResponse.Disclaimer[0].Length > 0))
            {
                _Disclaimer = RegistrationResponse.Disclaimer[0];
            }

            // Each account status is logged, and any status outside the two accepted codes marks
            // the check as failed while being recorded in the message.
            for (int i = 0; i <= accountStatus.GetUpperBound(0); i++)
            {
                _TransactionLog += "INFO -->      Account Status " + (i + 1).ToString() + ": Code=" + accountStatus[i].Code + " Description=" + accountStatus[i].Description + Environment.NewLine;
                // For example, codes "010" and "045" fail the check and add " Account Status 2:
                // Code 045 (description)" to the message.
                if ((accountStatus[i].Code != "010") && (accountStatus[i].Code != "040"))
                {
                    acctStatusCheck = false;
                    strErrMsg = strErrMsg + " Account Status " + (i + 1).ToString() + ": Code " + accountStatus[i].Code + " (" + accountStatus[i].Description + ")";
                }
            }

            // Success needs both conditions. A status code of "1" with a rejected account status
            // still falls through to the failure path below.
            if (RegistrationResponse.Response.ResponseStatus.Code =="1")
            {
                if (acctStatusCheck)
                {
                    _ResultString = "Success";
                    return true;
                }
            }
            // Error was emptied by Reset at the start, so the two parts below can be added in
            // turn. Either part or both can be present.
            if (RegistrationResponse.Response.ResponseStatus.Code != "1")
            {
                _ErrorString = "Request Response Code indicates a failure. ";
            }
            // In the "1" example with a rejected "045", Error holds only this sentence followed by
            // the collected status fragments.
            if (!acctStatusCheck)
            {
                _ErrorString += "One or more Account Status codes indicated an account creation failure." + strErrMsg;
            }
            // This is reached whenever either condition failed.
            _HasError = true;
            _ResultString = "Failed to register UPS Online account.";
            return false;
        }



        /// <summary>
        /// Loads the native device-ID library, resolves three functions, calls the version function
        /// and then the ID function, and frees each returned string. The result is the ID length on
        /// success, 0 when no ID came back, -100 to -103 for a missing file or function, and -1 for
        /// any exception. A positive result fills ReturnDeviceID, and ReturnVersion is filled only
        /// when the version call succeeds.
        /// </summary>
        private unsafe static int GetDeviceID(string LibraryLocation, ref string ReturnDeviceID, ref string ReturnVersion)
        {
            if (string.IsNullOrEmpty(LibraryLocation))
            {
                // An empty or null location falls back to the folder of the running assembly.
                LibraryLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            string strDLLPath = Path.Combine(LibraryLocation, "StmOCX.dll");
            // A path that fails Utils.ValidateDllPath returns -100 before anything is loaded.
            // Register reports this as the file not being found.
            if (!Utils.ValidateDllPath(strDLLPath, null, ".dll"))
            {
                return -100;
            }

            try
            {
                // The using block releases the library when the method returns by any path,
                // including the early error returns below.
                using (UnmanagedLibrary unmanLib = new UnmanagedLibrary(strDLLPath))
                {
                    IntPtr ioVersionPtr = IntPtr.Zero;
                    IntPtr ioBeginPtr = IntPtr.Zero;
                    IntPtr ioFreeDataPtr = IntPtr.Zero;
                    try
                    {
                        ioVersionPtr = unmanLib.GetUnmanagedFunctionAddress("io_Version");
                    }
                    catch (Exception)
                    {
                    }
                    // Each function is looked up first by one export name and, if that lookup
                    // threw or returned zero, by a second name. A throw from the second lookup
                    // reaches the outer catch and gives -1.
                    if (ioVersionPtr == IntPtr.Zero)
                    {
                        // If both names fail for the version function, the method returns -101
                        // without looking up the other two.
                        ioVersionPtr = unmanLib.GetUnmanagedFunctionAddress("ioVerFn");
                        if (ioVersionPtr == IntPtr.Zero)
                        {
                            return -101;
                        }
                    }
                    try
                    {
                        ioBeginPtr = unmanLib.GetUnmanagedFunctionAddress("io_Begin");
                    }
                    catch (Exception)
                    {
                    }
                    if (ioBeginPtr == IntPtr.Zero)
                    {
                        ioBeginPtr = unmanLib.GetUnmanagedFunctionAddress("ioBeginFn");
                        if (ioBeginPtr == IntPtr.Zero)
                        {
                            return -102;
                        }
                    }

                    try
                    {
                        ioFreeDataPtr = unmanLib.GetUnmanagedFunctionAddress("io_FreeData");
                    }
                    catch (Exception)
                    {
                    }
                    if (ioFreeDataPtr == IntPtr.Zero)
                    {
                        ioFreeDataPtr = unmanLib.GetUnmanagedFunctionAddress("ioFreeFn");
                        if (ioFreeDataPtr == IntPtr.Zero)
                        {
                            return -103;
                        }
                    }

                    // The delegates use the Cdecl convention declared below. Each native call
                    // writes a pointer to a string into the char** argument.
                    UPSRegistrationService.del_ioBegin ioBegin = (del_ioBegin)Marshal.GetDelegateForFunctionPointer(ioBeginPtr, typeof(del_ioBegin));
                    UPSRegistrationService.del_ioVersion ioVersion = (del_ioVersion)Marshal.GetDelegateForFunctionPointer(ioVersionPtr, typeof(del_ioVersion));
                    UPSRegistrationService.del_ioFreeData ioFreeData = (del_ioFreeData)Marshal.GetDelegateForFunctionPointer(ioFreeDataPtr, typeof(del_ioFreeData));

                    // The returned pointer is read as an ANSI byte string, then handed back to the
                    // library's own free function, since the library allocated that memory.
                    char* cvers = null;
                    int myret;
                    myret = ioVersion(&cvers);
                    // A non-zero return code leaves ReturnVersion unchanged, so the caller's empty
                    // default stays and no version is logged.
                    if (myret == 0)
                    {
                        string version = Marshal.PtrToStringAnsi((IntPtr)cvers);
                        ReturnVersion = version;
                        // The pointer's address is passed so the free function receives the same
                        // char** shape. The local is set to null afterwards so it is not used
                        // again.
                        ioFreeData(&cvers);
                        cvers = null;
                    }

                    char* pDeviceId = null;
                    // If this call returns non-zero, ReturnDeviceID keeps its incoming value,
                    // empty from Register, and the method returns 0.
                    myret = ioBegin(&pDeviceId);
                    if (myret == 0)
                    {
                        string deviceId = Marshal.PtrToStringAnsi((IntPtr)pDeviceId);
                        ReturnDeviceID = deviceId;
                        ioFreeData(&pDeviceId);
                        pDeviceId = null;
                    }
                    // The length of the ID is the success signal. For example, an ID of 32
                    // characters returns 32, and an empty ID returns 0, which Register treats as a
                    // failure.
                    return ReturnDeviceID.Length;
                }
            }
            catch(Exception)
            {
                // Any load or call failure inside the try, such as a library that cannot be
                // loaded, maps to -1. Register reports this with its general "Failed to obtain
                // Device ID" message.
                return -1;
            }
        }

        #endregion
        #region IDisposable implementation
        /// <summary>
        /// The standard dispose pattern: the managed proxy is released only when disposing is true,
        /// and the request and response are always dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (regService != null)
                    {
                        // Releases the web service proxy. After this call Register cannot be used
                        // on this instance.
                        regService.Dispose();
                    }
                }
                //Explicitly set root references to null to expressly tell the GarbageCollector that the resources have been disposed of and its ok to release the memory allocated for them.
                RegistrationRequest = null;
                RegistrationResponse = null;

                // Marks the instance as disposed so that a second Dispose call does nothing.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes the managed resources and tells the garbage collector that finalization is not
        /// needed for this instance.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region dllImports

        /// <summary>
        /// Receives the device ID through a char** out pointer. A return value of 0 means success,
        /// as GetDeviceID expects.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int del_ioBegin(char** blackbox);

        /// <summary>
        /// Frees a string returned by the other two functions. It is passed the address of the
        /// pointer that holds it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void del_ioFreeData(char** version);

        /// <summary>
        /// Receives the library version string through a char** out pointer. A return value of 0
        /// means success, and any other value is ignored by GetDeviceID.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int del_ioVersion(char** version);

        #endregion
    }
}
