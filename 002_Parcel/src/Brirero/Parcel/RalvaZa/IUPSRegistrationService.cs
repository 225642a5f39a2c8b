using System.Runtime.InteropServices;

namespace Brirero.Parcel.RalvaZa
{
    /// <summary>
    /// The COM surface of UPSRegistrationService (its public members).
    /// </summary>
    [ComVisible(true), Guid("3B9A0C47-D215-4F86-8E2B-71C4A5D9F026")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUPSRegistrationService
    {
        /// <summary>
        /// The Guid names this exact member list to COM. Because the interface is dual, early-bound
        /// clients call members by vtable slot, so adding, removing or reordering members changes
        /// the layout and needs a new Guid.
        /// </summary>
        bool IsTest { get; set; }
        bool HasError { get; }
        string Error { get; }
        bool HasAlert { get; }
        string Alert { get; }
        string ResultString { get; }
        string TransactionLog { get; }
        string DeviceIDLibraryPath { get; set; }
        bool RequireDeviceID { get; set; }
        string DeveloperUsername { get; set; }
        string DeveloperPassword { get; set; }
        string AccountAccessLicenseNumber { get; set; }
        string CustomerCompanyName { get; set; }
        string CustomerName { get; set; }
        string CustomerEmail { get; set; }
        string CustomerTitle { get; set; }
        string CustomerPhone { get; set; }
        string CustomerPhoneExt { get; set; }
        string CustomerAddress1 { get; set; }
        string CustomerCity { get; set; }
        string CustomerStateProv { get; set; }
        string CustomerCountry { get; set; }
        string CustomerPostalCode { get; set; }
        string CustomerShipperNumber { get; set; }
        string CustomerContext { get; set; }
        string AccountName { get; set; }
        string AccountUsername { get; set; }
        string AccountPassword { get; set; }
        string InvoiceNumber { get; set; }
        string InvoiceDate { get; set; }
        string InvoiceAmount { get; set; }
        string InvoiceCurrencyCode { get; set; }
        string InvoiceControlID { get; set; }
        string DeviceID { get; set; }
        string Disclaimer { get; }
        string ResponseCode { get; }
        void Reset();
        /// <summary>
        /// Register returns a bool and also exposes state through HasError, Error, HasAlert, Alert
        /// and ResponseCode, so COM clients can read the outcome without catching exceptions.
        /// </summary>
        bool Register();
    }
}
