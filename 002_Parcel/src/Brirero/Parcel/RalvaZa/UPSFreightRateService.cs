/*
 * Builds a freight rating request for the UPS FreightRate SOAP service, sends it, and exposes the
 * result to COM clients. Callers first set trimmed string properties for credentials, ship-from,
 * ship-to, payer and billing, and add commodities with AddCommodity. They then call RateGFP.
 * RateGFP clears the previous results, has InitializeRequest pick the endpoint and build the
 * security header, sends the request, checks its status through ParseResponse, and picks a base
 * rate. The results are read back through ResponseCode, RateValue, TotalShipmentCharge,
 * LastTransactionID and the inherited result code. Reset does not clear the commodity list, so
 * commodities carry over to later RateGFP calls until ClearCommodities is called.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Web.Services.Protocols;

namespace Brirero.Parcel.RalvaZa
{
    /// <summary>
    /// The fixed GUID and ProgId let COM clients create the class by name. ClassInterfaceType.None
    /// means COM callers reach its members only through the COM.IUPSFreightRateService interface.
    /// </summary>
    [Guid("CB88E05E-FBF5-418B-B516-5CA385D97BA2"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("RalvaZa.UPSFreightRateService")]
    public sealed class UPSFreightRateService : ExtensionLibBase, COM.IUPSFreightRateService
    {
        #region Private/Protected Variables

        // Web Service URLs

        private const string TEST_URL = "https://wwwcie.ups.com/webservices/FreightRate"; // CIE
        /// <summary>
        /// InitializeRequest picks this URL or the test URL on every request by reading _TestFlag
        /// at that moment. The flag's value at rating time therefore decides the endpoint, not its
        /// value at construction.
        /// </summary>
        private const string PRODUCTION_URL = "https://onlinetools.ups.com/webservices/FreightRate";

        // Web Service Objects

        private FreightRateWebReference.FreightRateService rateService = null;

        // UPSL Global Objects

        private FreightRateWebReference.FreightRateRequest RateRequest = null;
        /// <summary>
        /// Hold the last request and response. Reset sets both to null, and RateResponse is
        /// assigned only when ProcessFreightRate returns without throwing.
        /// </summary>
        private FreightRateWebReference.FreightRateResponse RateResponse = null;

        /// <summary>
        /// Stays null until AddCommodity or ClearCommodities creates it. RateGFP refuses a null
        /// list but accepts an empty one, and an empty list is sent with zero commodities and a
        /// handling quantity of "0".
        /// </summary>
        private List<FreightRateWebReference.CommodityType> Commodities = null;

        // UPSL Value Holders

        private string _LastTransactionID = String.Empty;
        /// <summary>
        /// When this is non-empty, InitializeRequest uses it in place of the random transaction ID,
        /// both in the request's customer context and in LastTransactionID.
        /// </summary>
        private string _CustomerContext = String.Empty;

        private string _AccountUsername = String.Empty;
        private string _AccountPassword = String.Empty;
        private string _CustomerAccountNumber = String.Empty;
        private string _AccountAccessLicenseNumber = String.Empty;
        /// <summary>
        /// The constructor sets these and the product ID to "0000". They appear only in the log
        /// line and in the assembled customer context string.
        /// </summary>
        private string _CertProductID = String.Empty;
        private string _CertProductVersion = String.Empty;

        private string _ShipFromName = String.Empty;
        private string _ShipFromAttention = String.Empty;
        private string _ShipFromAddress1 = String.Empty;
        private string _ShipFromAddress2 = String.Empty;
        private string _ShipFromAddress3 = String.Empty;
        private string _ShipFromCity = String.Empty;
        private string _ShipFromStateProv = String.Empty;
        /// <summary>
        /// Ship-from, ship-to and payer countries each start as "US" and are sent unchanged as
        /// CountryCode unless a caller overrides them.
        /// </summary>
        private string _ShipFromCountry = "US";
        private string _ShipFromPostalCode = String.Empty;
        private string _ShipFromPhone = String.Empty;
        private string _ShipFromEmail = String.Empty;

        private string _ShipToName = String.Empty;
        private string _ShipToAttention = String.Empty;
        private string _ShipToAddress1 = String.Empty;
        private string _ShipToAddress2 = String.Empty;
        private string _ShipToAddress3 = String.Empty;
        private string _ShipToCity = String.Empty;
        private string _ShipToStateProv = String.Empty;
        private string _ShipToCountry = "US";
        private string _ShipToPostalCode = String.Empty;
        private string _ShipToPhone = String.Empty;
        private string _ShipToEmail = String.Empty;

        /// <summary>
        /// The billing option code and description are copied into ShipmentBillingOption without
        /// any check, so an empty code is sent as an empty code.
        /// </summary>
        private string _BillingOptionCode = String.Empty;
        private string _BillingOptionDescription = String.Empty;

        private string _PayerName = String.Empty;
        private string _PayerAttention = String.Empty;
        private string _PayerAddress1 = String.Empty;
        private string _PayerAddress2 = String.Empty;
        private string _PayerAddress3 = String.Empty;
        private string _PayerCity = String.Empty;
        private string _PayerStateProv = String.Empty;
        private string _PayerCountry = "US";
        private string _PayerPostalCode = String.Empty;
        /// <summary>
        /// Sent as Payer.ShipperNumber, next to the payer's name and address.
        /// </summary>
        private string _PayerShipperNumber = String.Empty;

        private bool _UseAlternateRate = false;
        /// <summary>
        /// RateGFP falls back to this same "2" when UseAlternateRate is true and the code has been
        /// set to an empty string.
        /// </summary>
        private string _AlternateRateCode = "2"; // Default is GFP ONLY

        /// <summary>
        /// Reset clears these response values at the start of every RateGFP call. _RateValue stays
        /// empty unless an AFTR_DSCNT rate is found, and _TotalShipmentCharge becomes "0" when the
        /// response carries no total.
        /// </summary>
        private string _ResponseCode = String.Empty;
        private string _RateValue = String.Empty;
        private string _TotalShipmentCharge = String.Empty;

        #endregion

        #region Public Properties

        // Standard ExtensionLibBase Properties

        uint COM.IUPSFreightRateService.ResultCode
        {
            // This explicit interface implementation casts the inherited _ResultCode to uint for
            // COM callers, so it is visible only through COM.IUPSFreightRateService.
            get { return (uint)_ResultCode; }
        }

        // Class Specific Properties

        public string LastTransactionID
        {
            // InitializeRequest sets this before the service call, so it holds the customer
            // context or the random hex ID even when the call itself fails.
            get { return _LastTransactionID; }
        }
        public string CustomerContext
        {
            get { return _CustomerContext; }
            set
            {
                // Every string setter in this class trims surrounding whitespace. Because Trim is
                // called on the incoming value, assigning null throws NullReferenceException
                // instead of clearing the field.
                _CustomerContext = value.Trim();
            }
        }

        // Account Properties

        public string AccountUsername
        {
            get { return _AccountUsername; }
            set
            {
                _AccountUsername = value.Trim();
            }
        }
        public string AccountPassword
        {
            get { return _AccountPassword; }
            set
            {
                // The password is trimmed like every other setter, so leading or trailing spaces
                // in it are never sent.
                _AccountPassword = value.Trim();
            }
        }
        public string CustomerAccountNumber
        {
            get { return _CustomerAccountNumber; }
            set
            {
                _CustomerAccountNumber = value.Trim();
            }
        }
        public string AccountAccessLicenseNumber
        {
            get { return _AccountAccessLicenseNumber; }
            set
            {
                // If the value starts with "TEST", InitializeRequest logs a warning and raises a
                // warning alert, but it still sends the request.
                _AccountAccessLicenseNumber = value.Trim();
            }
        }
        public string CertProductID
        {
            get { return _CertProductID; }
            set
            {
                _CertProductID = value.Trim();
            }
        }
        public string CertProductVersion
        {
            get { return _CertProductVersion; }
            set
            {
                _CertProductVersion = value.Trim();
            }
        }

        // ShipFrom Properties

        public string ShipFromName
        {
            get { return _ShipFromName; }
            set
            {
                _ShipFromName = value.Trim();
            }
        }
        public string ShipFromAttention
        {
            get { return _ShipFromAttention; }
            set
            {
                _ShipFromAttention = value.Trim();
            }
        }
        public string ShipFromAddress1
        {
            get { return _ShipFromAddress1; }
            set
            {
                _ShipFromAddress1 = value.Trim();
            }
        }
        public string ShipFromAddress2
        {
            get { return _ShipFromAddress2; }
            set
            {
                _ShipFromAddress2 = value.Trim();
            }
        }
        public string ShipFromAddress3
        {
            get { return _ShipFromAddress3; }
            set
            {
                _ShipFromAddress3 = value.Trim();
            }
        }
        public string ShipFromCity
        {
            get { return _ShipFromCity; }
            set
            {
                _ShipFromCity = value.Trim();
            }
        }
        public string ShipFromStateProv
        {
            get { return _ShipFromStateProv; }
            set
            {
                _ShipFromStateProv = value.Trim();
            }
        }
        public string ShipFromCountry
        {
            get { return _ShipFromCountry; }
            set
            {
                // Copied verbatim into the ship-from address CountryCode. Setting it to an empty
                // string sends an empty code and does not restore the "US" default.
                _ShipFromCountry = value.Trim();
            }
        }
        public string ShipFromPostalCode
        {
            get { return _ShipFromPostalCode; }
            set
            {
                _ShipFromPostalCode = value.Trim();
            }
        }
        public string ShipFromPhone
        {
            get { return _ShipFromPhone; }
            set
            {
                _ShipFromPhone = value.Trim();
            }
        }
        public string ShipFromEmail
        {
            get { return _ShipFromEmail; }
            set
            {
                _ShipFromEmail = value.Trim();
            }
        }

        // ShipTo Properties

        public string ShipToName
        {
            get { return _ShipToName; }
            set
            {
                _ShipToName = value.Trim();
            }
        }
        public string ShipToAttention
        {
            get { return _ShipToAttention; }
            set
            {
                _ShipToAttention = value.Trim();
            }
        }
        public string ShipToAddress1
        {
            get { return _ShipToAddress1; }
            set
            {
                _ShipToAddress1 = value.Trim();
            }
        }
        public string ShipToAddress2
        {
            get { return _ShipToAddress2; }
            set
            {
                _ShipToAddress2 = value.Trim();
            }
        }
        public string ShipToAddress3
        {
            get { return _ShipToAddress3; }
            set
            {
                _ShipToAddress3 = value.Trim();
            }
        }
        public string ShipToCity
        {
            get { return _ShipToCity; }
            set
            {
                _ShipToCity = value.Trim();
            }
        }
        public string ShipToStateProv
        {
            get { return _ShipToStateProv; }
            set
            {
                _ShipToStateProv = value.Trim();
            }
        }
        public string ShipToCountry
        {
            get { return _ShipToCountry; }
            set
            {
                _ShipToCountry = value.Trim();
            }
        }
        public string ShipToPostalCode
        {
            get { return _ShipToPostalCode; }
            set
            {
                _ShipToPostalCode = value.Trim();
            }
        }
        public string ShipToPhone
        {
            get { return _ShipToPhone; }
            set
            {
                _ShipToPhone = value.Trim();
            }
        }
        public string ShipToEmail
        {
            get { return _ShipToEmail; }
            set
            {
                _ShipToEmail = value.Trim();
            }
        }

        // Billing Properties

        public string BillingOptionCode
        {
            get { return _BillingOptionCode; }
            set
            {
                _BillingOptionCode = value.Trim();
            }
        }
        public string BillingOptionDescription
        {
            get { return _BillingOptionDescription; }
            set
            {
                _BillingOptionDescription = value.Trim();
            }
        }

        public string PayerName
        {
            get { return _PayerName; }
            set
            {
                _PayerName = value.Trim();
            }
        }
        public string PayerAttention
        {
            get { return _PayerAttention; }
            set
            {
                _PayerAttention = value.Trim();
            }
        }
        public string PayerAddress1
        {
            get { return _PayerAddress1; }
            set
            {
                _PayerAddress1 = value.Trim();
            }
        }
        public string PayerAddress2
        {
            get { return _PayerAddress2; }
            set
            {
                _PayerAddress2 = value.Trim();
            }
        }
        public string PayerAddress3
        {
            get { return _PayerAddress3; }
            set
            {
                _PayerAddress3 = value.Trim();
            }
        }
        public string PayerCity
        {
            get { return _PayerCity; }
            set
            {
                _PayerCity = value.Trim();
            }
        }
        public string PayerStateProv
        {
            get { return _PayerStateProv; }
            set
            {
                _PayerStateProv = value.Trim();
            }
        }
        public string PayerCountry
        {
            get { return _PayerCountry; }
            set
            {
                _PayerCountry = value.Trim();
            }
        }
        public string PayerPostalCode
        {
            get { return _PayerPostalCode; }
            set
            {
                _PayerPostalCode = value.Trim();
            }
        }
        public string PayerShipperNumber
        {
            get { return _PayerShipperNumber; }
            set
            {
                _PayerShipperNumber = value.Trim();
            }
        }

        // Commodity Properties

        public int CommodityCount
        {
            get
            {
                // Returns -1 when no list has been created yet. That separates "never added" from
                // 0, which is what ClearCommodities or an emptied list gives.
                if (Commodities != null)
                {
                    return Commodities.Count;
                }
                else
                {
                    return -1;
                }
            }
        }

        // Alternate Rate Options

        public bool UseAlternateRate
        {
            get { return _UseAlternateRate; }
            set
            {
                // Read only inside RateGFP, so it may be set before or after AlternateRateCode
                // with the same effect.
                _UseAlternateRate = value;
            }
        }
        public string AlternateRateCode
        {
            get { return _AlternateRateCode; }
            set
            {
                // Codes "1", "2" and "3" get fixed descriptions in RateGFP. Any other non-empty
                // value is sent verbatim with the description "Other", and an empty value falls
                // back to "2".
                _AlternateRateCode = value.Trim();
            }
        }

        // Response Properties

        public string ResponseCode
        {
            // Holds the status code of the last parsed response. ParseResponse treats "1" as
            // success, and the code is kept on failure so callers can inspect it.
            get { return _ResponseCode; }
        }
        public string RateValue
        {
            get { return _RateValue; }
        }
        /// <summary>
        /// The monetary value string as the service returned it, without parsing or currency
        /// conversion. The currency code is only logged.
        /// </summary>
        public string TotalShipmentCharge
        {
            get { return _TotalShipmentCharge; }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// The constructor never throws. A failure while creating the service client is recorded
        /// only in the result code, so COM callers must check ResultCode after creation.
        /// </summary>
        public UPSFreightRateService()
        {
            // Starting with _TestFlag false makes the production endpoint the default.
            _TestFlag = false;

            _CertProductID = "0000";
            _CertProductVersion = "0000";

            // Reset runs before the client is created so that a Failure result set in the catch
            // below is not wiped afterward.
            Reset();

            try
            {
                // ServicePointManager settings apply to the whole process. Assigning Tls12 here
                // replaces any other enabled protocols for every connection made afterward, not
                // just this service's.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                rateService = new FreightRateWebReference.FreightRateService();
                // Lets the generated SOAP client follow HTTP redirects from the endpoint.
                rateService.AllowAutoRedirect = true;
            }
            catch (Exception Ex)
            {
                // HandleWSException reports the exception. SetResult then records Failure, and
                // rateService keeps whatever value it had before the failing step.
                UPSWebServiceFunctions.HandleWSException("FreightRate",
                                                            "Failed to create UPSFreightRateService: FreightRateService creation failed.",
                                                            this, Ex);

                SetResult(ExtensionLibResultCode.Failure, "Failed to create UPSFreightRateService.");
            }
        }

        /// <summary>
        /// Clears only per-request state: the request, the response, the response values and the
        /// inherited result. Credentials, addresses, flags and the commodity list remain for the
        /// next call.
        /// </summary>
        public override void Reset()
        {
            RateRequest = null;

            RateResponse = null;

            _ResponseCode = String.Empty;
            _LastTransactionID = String.Empty;

            _ResultString = String.Empty;
            _RateValue = String.Empty;
            _TotalShipmentCharge = String.Empty;

            // The base Reset runs after this class's own fields are cleared.
            base.Reset();
        }

        /// <summary>
        /// Builds one CommodityType from string arguments, all trimmed and stored as strings
        /// without any numeric check. Any null argument throws inside the try block and makes the
        /// method return false.
        /// </summary>
        public bool AddCommodity(string NumberOfPieces, string Description, string FreightClass,
                                    string DimUOM, string DimLength, string DimWidth, string DimHeight,
                                    string PackagingTypeCode, string PackagingTypeDesc,
                                    string WeightCode, string WeightCodeDesc, string WeightValue)
        {
            try
            {
                // The list is created lazily on the first add, which is also what moves
                // CommodityCount from -1 to a real count.
                if (Commodities == null)
                {
                    Commodities = new List<FreightRateWebReference.CommodityType>();
                }

                FreightRateWebReference.CommodityType Commodity = new FreightRateWebReference.CommodityType();

                Commodity.NumberOfPieces = NumberOfPieces.Trim();
                Commodity.Description = Description.Trim();
                Commodity.FreightClass = FreightClass.Trim();

                FreightRateWebReference.RateCodeDescriptionType PackagingType = new FreightRateWebReference.RateCodeDescriptionType();

                PackagingType.Code = PackagingTypeCode.Trim();
                PackagingType.Description = PackagingTypeDesc.Trim();

                // The packaging code and description are wrapped in a RateCodeDescriptionType
                // before being attached, matching the shape the service types expect.
                Commodity.PackagingType = PackagingType;

                FreightRateWebReference.WeightType Weight = new FreightRateWebReference.WeightType();
                FreightRateWebReference.UnitOfMeasurementType WeightCodes = new FreightRateWebReference.UnitOfMeasurementType();

                WeightCodes.Code = WeightCode.Trim();
                WeightCodes.Description = WeightCodeDesc.Trim();

                Weight.UnitOfMeasurement = WeightCodes;
                // The weight stays a string; its unit code and description travel alongside it in
                // UnitOfMeasurement.
                Weight.Value = WeightValue.Trim();

                Commodity.Weight = Weight;

                // Adding is the last step, so an exception from any earlier Trim leaves the list
                // unchanged.
                Commodities.Add(Commodity);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always leaves a non-null empty list. After this call CommodityCount reports 0, and
        /// RateGFP's null check passes with nothing to rate.
        /// </summary>
        public void ClearCommodities()
        {
            if (Commodities != null)
            {
                Commodities.Clear();
            }
            else
            {
                Commodities = new List<FreightRateWebReference.CommodityType>();
            }
        }

        /// <summary>
        /// Returns true only when the service reports status "1" and an AFTR_DSCNT rate is found.
        /// On every other path it sets an error result and returns false, so callers read RateValue
        /// only after a true result.
        /// </summary>
        public bool RateGFP()
        {
            _TransLog.Info("RalvaZa.UPSFreightRateService.RateGFP");

            // This check runs before Reset, so a refused call leaves the previous call's
            // RateValue, TotalShipmentCharge and ResponseCode in place.
            if (Commodities == null)
            {
                SetError("An internal error has occured in RalvaZa.UPSFreightRateService.RateGFP: Commodities is null. You must add at least one commodity before rating.");
                SetResult(ExtensionLibResultCode.Error, "Failed to retrieve UPS Ground Freight Pricing rate.");

                return false;
            }

            // Clears the previous results so that a failure later in this call cannot be mistaken
            // for the rate from an earlier call.
            Reset();

            FreightRateWebReference.UPSSecurity webAuthentication;
            FreightRateWebReference.RequestType requestType;
            string TransactionID;

            // Must run before ProcessFreightRate because it also sets rateService.Url and
            // _LastTransactionID.
            InitializeRequest(out webAuthentication, out requestType, out TransactionID);

            RateRequest = new FreightRateWebReference.FreightRateRequest();

            RateRequest.Request = requestType;

            // The security header is set on the shared client object, so each call replaces the
            // previous call's credentials.
            rateService.UPSSecurityValue = webAuthentication;

            FreightRateWebReference.ShipFromType ShipFromBlock = new FreightRateWebReference.ShipFromType();

            ShipFromBlock.Name = _ShipFromName;
            ShipFromBlock.AttentionName = _ShipFromAttention;

            FreightRateWebReference.AddressType ShipFromAdd = new FreightRateWebReference.AddressType();

            // Always sends three address lines, including empty strings for any line that was
            // never set. The ship-to and payer addresses below follow the same pattern.
            ShipFromAdd.AddressLine = new string[3] { _ShipFromAddress1, _ShipFromAddress2, _ShipFromAddress3 };
            ShipFromAdd.City = _ShipFromCity;
            ShipFromAdd.StateProvinceCode = _ShipFromStateProv;
            ShipFromAdd.PostalCode = _ShipFromPostalCode;
            ShipFromAdd.CountryCode = _ShipFromCountry;

            ShipFromBlock.Address = ShipFromAdd;

            RateRequest.ShipFrom = ShipFromBlock;

            FreightRateWebReference.ShipToType ShipToBlock = new FreightRateWebReference.ShipToType();

            ShipToBlock.Name = _ShipToName;
            ShipToBlock.AttentionName = _ShipToAttention;

            FreightRateWebReference.AddressType ShipToAdd = new FreightRateWebReference.AddressType();

            ShipToAdd.AddressLine = new string[3] { _ShipToAddress1, _ShipToAddress2, _ShipToAddress3 };
            ShipToAdd.City = _ShipToCity;
            ShipToAdd.StateProvinceCode = _ShipToStateProv;
            ShipToAdd.PostalCode = _ShipToPostalCode;
            ShipToAdd.CountryCode = _ShipToCountry;

            ShipToBlock.Address = ShipToAdd;

            RateRequest.ShipTo = ShipToBlock;

            // The payer block is built from the Payer* fields alone; nothing is copied from the
            // ship-from or ship-to data.
            FreightRateWebReference.PaymentInformationType PaymentInfo = new FreightRateWebReference.PaymentInformationType();

            FreightRateWebReference.PayerType Payer = new FreightRateWebReference.PayerType();

            Payer.AttentionName = _PayerAttention;
            Payer.Name = _PayerName;
            Payer.ShipperNumber = _PayerShipperNumber;

            FreightRateWebReference.AddressType PayerAdd = new FreightRateWebReference.AddressType();

            PayerAdd.AddressLine = new string[3] { _PayerAddress1, _PayerAddress2, _PayerAddress3 };
            PayerAdd.City = _PayerCity;
            PayerAdd.StateProvinceCode = _PayerStateProv;
            PayerAdd.PostalCode = _PayerPostalCode;
            PayerAdd.CountryCode = _PayerCountry;

            Payer.Address = PayerAdd;

            PaymentInfo.Payer = Payer;

            FreightRateWebReference.RateCodeDescriptionType BillDetails = new FreightRateWebReference.RateCodeDescriptionType();

            BillDetails.Code = _BillingOptionCode;
            BillDetails.Description = _BillingOptionDescription;

            PaymentInfo.ShipmentBillingOption = BillDetails;
            _TransLog.Info("Requesting Billing Option: Code=" + BillDetails.Code + " Description=" + BillDetails.Description);

            RateRequest.PaymentInformation = PaymentInfo;

            FreightRateWebReference.RateCodeDescriptionType ServiceOption = new FreightRateWebReference.RateCodeDescriptionType();

            ServiceOption.Code = "308";                 // Only UPS Ground Freight Pricing is currently supported.
            ServiceOption.Description = "UPS Ground Freight";

            // The service code is fixed at "308" for every request, whatever the billing or
            // alternate-rate settings are.
            RateRequest.Service = ServiceOption;
            _TransLog.Info("Requesting Carrier Service: Code=" + ServiceOption.Code + " Description=" + ServiceOption.Description);

            // When the flag is false, AlternateRateOptions is left unset and the response is read
            // for the standard rate only.
            if (_UseAlternateRate)
            {
                if (_AlternateRateCode.Length > 0)
                {
                    // This allows a user to set AlternateRateCode before setting UseAlternateRate = true
                    FreightRateWebReference.RateCodeDescriptionType AlternateRateOptions = new FreightRateWebReference.RateCodeDescriptionType();
                    // Known codes get a fixed description. For example, "3" sends code "3" with
                    // "GFP and LTL", while "7" sends code "7" with "Other".
                    switch (_AlternateRateCode)
                    {
                        case "1":
                            AlternateRateOptions.Code = "1";
                            AlternateRateOptions.Description = "LTL only";
                            break;
                        case "2":
                            AlternateRateOptions.Code = "2";
                            AlternateRateOptions.Description = "GFP Only";
                            break;
                        case "3":
                            AlternateRateOptions.Code = "3";
                            AlternateRateOptions.Description = "GFP and LTL";
                            break;
                        default:
                            AlternateRateOptions.Code = _AlternateRateCode;
                            AlternateRateOptions.Description = "Other";
                            break;
                    }
                    RateRequest.AlternateRateOptions = AlternateRateOptions;
                    _TransLog.Info("Enabled Alternate Rate: Code=" + AlternateRateOptions.Code + " Description=" + AlternateRateOptions.Description);
                }
                else
                {
                    // Use Default (GFP ONLY) when UseAlternateRate is enabled but _AlternateRateCode has not been set or is empty string.
                    FreightRateWebReference.RateCodeDescriptionType AlternateRateOptions = new FreightRateWebReference.RateCodeDescriptionType();
                    AlternateRateOptions.Code = "2";
                    AlternateRateOptions.Description = "GFP Only";
                    RateRequest.AlternateRateOptions = AlternateRateOptions;
                    _TransLog.Info("Enabled Alternate Rate (Default): Code=" + AlternateRateOptions.Code + " Description=" + AlternateRateOptions.Description);
                }
            }

            // ToArray takes a copy of the list, so commodities added after this point do not
            // change the request being sent.
            RateRequest.Commodity = Commodities.ToArray();

            FreightRateWebReference.HandlingUnitType HandlingPallet = new FreightRateWebReference.HandlingUnitType();

            // The quantity is the number of commodity entries, not the sum of their
            // NumberOfPieces. Two commodities of 5 pieces each give "2".
            HandlingPallet.Quantity = Commodities.Count.ToString();

            FreightRateWebReference.RateCodeDescriptionType HandlingPalletType = new FreightRateWebReference.RateCodeDescriptionType();

            // Every handling unit is sent as loose, and it is placed in HandlingUnitTwo.
            HandlingPalletType.Code = "LOO";            // ENUM: LOOSE
            HandlingPalletType.Description = "LOOSE";

            HandlingPallet.Type = HandlingPalletType;

            RateRequest.HandlingUnitTwo = HandlingPallet;

            _TransLog.InfoFormat("Connecting to UPS Online Tools Web Services ({0})...", rateService.Url);

            try
            {
                RateResponse = rateService.ProcessFreightRate(RateRequest);
            }
            catch (Exception Ex)
            {
                UPSWebServiceFunctions.HandleWSException("FreightRate",
                                                           "Exception thrown during UPS Online Tools FreightRate request.",
                                                           this, Ex);

                // The checks compare exact types. Only an exception whose runtime type is exactly
                // SoapException or CommunicationException gets the WebService or Network flag
                // OR-ed into Error; derived types fall through to plain Error.
                if (Ex.GetType() == typeof(SoapException))
                {
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService, "Failed to retrieve UPS Ground Freight Pricing rate.");
                }
                else if (Ex.GetType() == typeof(CommunicationException))
                {
                    SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.Network, "Failed to retrieve UPS Ground Freight Pricing rate.");
                }
                else
                {
                    SetResult(ExtensionLibResultCode.Error, "Failed to retrieve UPS Ground Freight Pricing rate.");
                }

                return false;
            }

            // ParseResponse has already set Success or Error and stored ResponseCode. A false
            // return is passed on without adding anything.
            if (ParseResponse("RateResponse", RateResponse))
            {
                bool _FoundPreferredRate = false;

                if (RateResponse.TotalShipmentCharge != null)
                {
                    _TransLog.InfoFormat("Rate Total Shipment Charge = {0} ({1})", RateResponse.TotalShipmentCharge.MonetaryValue, RateResponse.TotalShipmentCharge.CurrencyCode);
                    // The charge is stored before any rate is located, so it can hold a value even
                    // when RateGFP goes on to return false.
                    _TotalShipmentCharge = RateResponse.TotalShipmentCharge.MonetaryValue;
                }
                else
                {
                    _TransLog.Info("Rate Total Shipment Charge is not available for this transaction.");
                    _TotalShipmentCharge = "0";
                }

                // First obtain the Standard Rate (AFTR_DSCNT)

                // If Client wants an Alternate Rate then we will SHOULD also have a default Standard Rate in the response, so don't exit if we don't find Alternate Rate.
                // It will simply change what rate we use as preferred -- defaulting to the Standard Rate in-case Alternate Rate was not found.

                if (RateResponse.Rate != null)
                {
                    // GetUpperBound(0) on an empty array is -1, so the loop then runs zero times.
                    // When several entries have the AFTR_DSCNT code, the last one wins.
                    for (int i = 0; i <= RateResponse.Rate.GetUpperBound(0); i++)
                    {
                        FreightRateWebReference.RateType CurrentRate = RateResponse.Rate[i];

                        string UOM_Code = string.Empty;

                        if (CurrentRate.Factor.UnitOfMeasurement != null)
                        {
                            UOM_Code = CurrentRate.Factor.UnitOfMeasurement.Code;
                        }
                        else
                        {
                            UOM_Code = "NO_UOM";    // We don't anticipate that we will ever not get UOM in the response, but just in-case.
                        }

                        _TransLog.InfoFormat("Standard Freight Rate Item {0}: Code={1} Description={2} Value={3} ({4})", (i + 1).ToString(), CurrentRate.Type.Code, CurrentRate.Type.Description, CurrentRate.Factor.Value, UOM_Code);

                        // The standard after-discount rate fills _RateValue first, so it stays the
                        // result when no alternate rate replaces it.
                        if (CurrentRate.Type.Code == "AFTR_DSCNT")
                        {
                            _TransLog.InfoFormat("Standard Freight Base Rate = {0} ({1})", CurrentRate.Factor.Value, UOM_Code);
                            _RateValue = CurrentRate.Factor.Value;
                            _FoundPreferredRate = true;                 // Start with Standard Rate.
                        }
                    }
                }

                // An alternate AFTR_DSCNT value overwrites the standard one. For example, a
                // standard 120.50 followed by an alternate 98.00 leaves RateValue "98.00". With
                // several alternate rate types, the last one processed wins.
                if (_UseAlternateRate)
                {
                    if (RateResponse.AlternateRatesResponse != null)
                    {
                        // Now check if we got any Alt Rates, _RateValue will be loaded with the Standard Rate first.
                        for (int i = 0; i <= RateResponse.AlternateRatesResponse.GetUpperBound(0); i++)
                        {
                            FreightRateWebReference.AlternateRatesResponseType AlternateRatesResponse = RateResponse.AlternateRatesResponse[i];

                            _TransLog.InfoFormat("Alternate Rate Type {0}: Code={1} Description={2}", (i + 1).ToString(), AlternateRatesResponse.AlternateRateType.Code, AlternateRatesResponse.AlternateRateType.Description);

                            for (int j = 0; j <= AlternateRatesResponse.Rate.GetUpperBound(0); j++)
                            {
                                FreightRateWebReference.RateType CurrentAltRate = AlternateRatesResponse.Rate[j];

                                string UOM_Code = string.Empty;

                                if (CurrentAltRate.Factor.UnitOfMeasurement != null)
                                {
                                    UOM_Code = CurrentAltRate.Factor.UnitOfMeasurement.Code;
                                }
                                else
                                {
                                    UOM_Code = "NO_UOM";    // We don't anticipate that we will ever not get UOM in the response, but just in-case.
                                }

                                _TransLog.InfoFormat("    + Alternate Rate Item {0}: Code={1} Description={2} Value={3} ({4})", (j + 1).ToString(), CurrentAltRate.Type.Code, CurrentAltRate.Type.Description, CurrentAltRate.Factor.Value, UOM_Code);

                                if (CurrentAltRate.Type.Code == "AFTR_DSCNT")
                                {
                                    _TransLog.InfoFormat("    ! Selected {0} Base Rate = {1} ({2})", AlternateRatesResponse.AlternateRateType.Description, CurrentAltRate.Factor.Value, UOM_Code);

                                    _RateValue = CurrentAltRate.Factor.Value;
                                    _FoundPreferredRate = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing alternate block is only a warning. The standard rate found
                        // above still counts, and the call can still return true.
                        SetWarningAlert("Alternate Rate was requested for this transaction but was not provided by the Web Service.", "RalvaZa");
                    }
                }

                // Fails only when neither the standard rates nor the alternate rates contained
                // AFTR_DSCNT. The Error result here replaces the Success that ParseResponse set.
                if (!_FoundPreferredRate)
                {
                    SetError("Unable to locate GFP Base Rate (AFTR_DSCNT) in rate response.");
                    SetResult(ExtensionLibResultCode.Error, "Failed to retrieve UPS Ground Freight Pricing rate.");

                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion


        #region Internal Functions

        /// <summary>
        /// Prepares the parts that every request shares. It selects the endpoint, builds the
        /// transaction reference and records LastTransactionID, and creates the security header
        /// from the license number, username and password.
        /// </summary>
        private void InitializeRequest(out FreightRateWebReference.UPSSecurity webAuthentication, out FreightRateWebReference.RequestType requestType, out string TransactionID)
        {
            string ProductStamp = ReqExtDefines.GetProductStamp();
            string ProductSuite = ReqExtDefines.GetProductSuite(RalvaZa.Properties.Resources.DefaultProductSuite);

            // A fresh 10-digit hex ID is generated on every call, but it is used only when no
            // customer context is set.
            TransactionID = Utils.GetRandomHexNumber(10);

            _TransLog.InfoFormat("{0} ({1}) [CID: {2} CV: {3}]", ProductSuite, ProductStamp, _CertProductID, _CertProductVersion);

            if (_TestFlag)
            {
                rateService.Url = TEST_URL;
                _TransLog.Info("TEST MODE ENABLED. Using Customer Integration Environment server.");
            }
            else
            {
                rateService.Url = PRODUCTION_URL;
                _TransLog.Info("PRODUCTION MODE ENABLED.");
            }

            string _AssembledContext;

            // A customer context overrides the random ID. With CustomerContext "PO-17", the
            // context ends in "[CID: 0000 CV: 0000] PO-17" (using the constructor defaults) and
            // LastTransactionID becomes "PO-17".
            if (_CustomerContext.Length > 0)
            {
                _AssembledContext = String.Format("{0} ({1}) [CID: {2} CV: {3}] {4}", ProductSuite, ProductStamp, _CertProductID, _CertProductVersion, _CustomerContext);
                _LastTransactionID = _CustomerContext;
            }
            else
            {
                _AssembledContext = String.Format("{0} ({1}) [CID: {2} CV: {3}] {4}", ProductSuite, ProductStamp, _CertProductID, _CertProductVersion, TransactionID);
                _LastTransactionID = TransactionID;
            }

            requestType = new FreightRateWebReference.RequestType();

            String[] requestOption = { " " };
            // RequestOption is sent as a one-element array that holds a single space.
            requestType.RequestOption = requestOption;
            FreightRateWebReference.TransactionReferenceType transRef = new FreightRateWebReference.TransactionReferenceType();
            transRef.CustomerContext = _AssembledContext;
            requestType.TransactionReference = transRef;
            _TransLog.InfoFormat("Transaction ID: {0}", _LastTransactionID);

            webAuthentication = new FreightRateWebReference.UPSSecurity();
            FreightRateWebReference.UPSSecurityServiceAccessToken upsSvcAccessToken = new FreightRateWebReference.UPSSecurityServiceAccessToken();
            upsSvcAccessToken.AccessLicenseNumber = _AccountAccessLicenseNumber;
            webAuthentication.ServiceAccessToken = upsSvcAccessToken;

            // The check is a plain prefix match on the stored, already trimmed value, and it only
            // warns; the request is still sent.
            if (_AccountAccessLicenseNumber.StartsWith("TEST"))
            {
                _TransLog.InfoFormat("It appears you are using a test Access License Number. This will likely cause an authentication failure.");
                SetWarningAlert("It appears you are using a test Access License Number. This will likely cause an authentication failure.", "RalvaZa");
            }

            FreightRateWebReference.UPSSecurityUsernameToken upsSecUsrNameToken = new FreightRateWebReference.UPSSecurityUsernameToken();
            upsSecUsrNameToken.Username = _AccountUsername;
            upsSecUsrNameToken.Password = _AccountPassword;
            webAuthentication.UsernameToken = upsSecUsrNameToken;
        }

        /// <summary>
        /// Reads the status and alerts from a FreightRateResponse and forwards any alerts with the
        /// transaction ID. It sets Success and returns true for status "1", and sets Error combined
        /// with WebService and returns false for any other status.
        /// </summary>
        private bool ParseResponse(string operation, object response)
        {
            string transactionID = this._LastTransactionID;
            FreightRateWebReference.CodeDescriptionType responseStatus = null;
            FreightRateWebReference.CodeDescriptionType[] alert = null;

            // The check compares the exact runtime type; the status and alert fields are filled
            // only inside this block.
            if (response.GetType() == typeof(FreightRateWebReference.FreightRateResponse))
            {
                FreightRateWebReference.FreightRateResponse RateResponse = (FreightRateWebReference.FreightRateResponse)response;

                responseStatus = RateResponse.Response.ResponseStatus;
                alert = RateResponse.Response.Alert;

                _TransLog.InfoFormat("Freight Rate Response: Status Code={0} Result={1}", responseStatus.Code, responseStatus.Description);
                // The alert count is the upper bound plus one, or 0 when the alert array is null.
                _TransLog.InfoFormat("Freight Rate Response: Response Alert Count={0}", (alert != null ? alert.GetUpperBound(0) + 1 : 0).ToString());
            }

            // Get alerts reported in the Web Service Response XML. They are NOT reported in SOAP Faults.
            if (RateResponse.Response.Alert != null)
            {
                // Alerts come back inside the response body rather than as SOAP faults, so they
                // are passed on even when the status is a success.
                UPSWebServiceFunctions.SetUPSAlerts(this, alert, transactionID);
            }

            // The code is stored before the success check, so ResponseCode is available to callers
            // on both outcomes.
            this._ResponseCode = responseStatus.Code;
            //If we receive a success response, return boolean true, else return boolean false
            if (_ResponseCode == "1")
            {
                SetResult(ExtensionLibResultCode.Success, "UPS Online Tools response for " + operation + " transaction " + transactionID + " was successful.");

                return true;
            }
            else
            {
                SetResult(ExtensionLibResultCode.Error | ExtensionLibResultCode.WebService, "UPS Online Tools response for " + operation + " transaction " + transactionID + " indicates one or more errors.");

                return false;
            }
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// The disposedValue guard makes repeated calls do nothing. The service client is disposed
        /// only when disposing is true, while Reset and the base Dispose run on both paths before
        /// the flag is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (rateService != null) { rateService.Dispose(); }
                }

                Reset();

                base.Dispose(disposing);

                disposedValue = true;
            }
        }

        #endregion
    }
}
