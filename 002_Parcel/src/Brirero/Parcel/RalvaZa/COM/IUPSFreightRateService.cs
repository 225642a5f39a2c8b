using System.Runtime.InteropServices;

namespace Brirero.Parcel.RalvaZa.COM
{
    /// <summary>
    /// The COM surface of UPSFreightRateService: its own public members and those of ExtensionLibBase, with ResultCode as an unsigned number.
    /// </summary>
    [ComVisible(true), Guid("E14C7B92-6A0D-4B3F-8C51-9F2D0E6A4B78")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUPSFreightRateService
    {
        /// <summary>
        /// This has its own layout, not an extension of IExtensionLib. Reset comes later here, so
        /// the two vtables cannot stand in for one another. Member order must stay fixed for
        /// clients bound to this GUID.
        /// </summary>
        string ExtLibVer { get; }
        int ExtLibIRev { get; }
        bool LoggingEnabled { get; set; }
        bool IsTest { get; set; }
        bool HasError { get; }
        int ErrorCount { get; }
        bool HasAlert { get; }
        int AlertCount { get; }
        string ResultString { get; }
        /// <summary>
        /// ResultCode is exposed as uint, not as ExtensionLibResultCode, so COM callers see a plain
        /// number.
        /// </summary>
        uint ResultCode { get; }
        string TransactionLog { get; }
        string GetErrorString(int errorindex);
        string GetShortErrorString(int errorindex);
        string GetAlertString(int alertindex);
        string GetShortAlertString(int alertindex);

        string LastTransactionID { get; }
        string CustomerContext { get; set; }
        string AccountUsername { get; set; }
        string AccountPassword { get; set; }
        string CustomerAccountNumber { get; set; }
        string AccountAccessLicenseNumber { get; set; }
        string CertProductID { get; set; }
        string CertProductVersion { get; set; }
        string ShipFromName { get; set; }
        string ShipFromAttention { get; set; }
        string ShipFromAddress1 { get; set; }
        string ShipFromAddress2 { get; set; }
        string ShipFromAddress3 { get; set; }
        string ShipFromCity { get; set; }
        string ShipFromStateProv { get; set; }
        string ShipFromCountry { get; set; }
        string ShipFromPostalCode { get; set; }
        string ShipFromPhone { get; set; }
        string ShipFromEmail { get; set; }
        string ShipToName { get; set; }
        string ShipToAttention { get; set; }
        string ShipToAddress1 { get; set; }
        string ShipToAddress2 { get; set; }
        string ShipToAddress3 { get; set; }
        string ShipToCity { get; set; }
        string ShipToStateProv { get; set; }
        string ShipToCountry { get; set; }
        string ShipToPostalCode { get; set; }
        string ShipToPhone { get; set; }
        string ShipToEmail { get; set; }
        string BillingOptionCode { get; set; }
        string BillingOptionDescription { get; set; }
        string PayerName { get; set; }
        string PayerAttention { get; set; }
        string PayerAddress1 { get; set; }
        string PayerAddress2 { get; set; }
        string PayerAddress3 { get; set; }
        string PayerCity { get; set; }
        string PayerStateProv { get; set; }
        string PayerCountry { get; set; }
        string PayerPostalCode { get; set; }
        string PayerShipperNumber { get; set; }
        /// <summary>
        /// The count is read-only; it changes only through AddCommodity and ClearCommodities.
        /// </summary>
        int CommodityCount { get; }
        bool UseAlternateRate { get; set; }
        string AlternateRateCode { get; set; }
        string ResponseCode { get; }
        string RateValue { get; }
        string TotalShipmentCharge { get; }
        void Reset();
        /// <summary>
        /// Every commodity value crosses COM as text, matching the string fields of the request
        /// types.
        /// </summary>
        bool AddCommodity(string NumberOfPieces, string Description, string FreightClass, string DimUOM, string DimLength, string DimWidth, string DimHeight, string PackagingTypeCode, string PackagingTypeDesc, string WeightCode, string WeightCodeDesc, string WeightValue);
        void ClearCommodities();
        bool RateGFP();
    }
}
