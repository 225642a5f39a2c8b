using System.Runtime.InteropServices;

namespace Brirero.Parcel.RalvaZa
{
    /// <summary>
    /// The COM surface of UPSTrackService (its public members).
    /// </summary>
    [ComVisible(true), Guid("8D3F6E2A-47B1-4E0C-9A5D-2C61F0B7E913")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUPSTrackService
    {
        /// <summary>
        /// The Guid and this member order are fixed for COM. Dual-interface clients bind by vtable
        /// slot, so any change to the member list needs a new Guid.
        /// </summary>
        bool IsTest { get; set; }
        bool HasError { get; }
        string Error { get; }
        bool HasAlert { get; }
        string Alert { get; }
        string ResultString { get; }
        string TransactionLog { get; }
        string CustomerContext { get; set; }
        string AdditionalProductDetails { get; set; }
        string AccountUsername { get; set; }
        string AccountPassword { get; set; }
        string AccountAccessLicenseNumber { get; set; }
        string TrackingNumber { get; set; }
        bool AutoGenerateHTML { get; set; }
        string LogoFile { get; set; }
        bool EmbedLogo { get; set; }
        string HTMLReport { get; }
        int ResponsePackageCount { get; }
        string LastTransactionID { get; }
        void Reset();
        bool RequestTracking();
        string GetShipmentDetails();
        int FindPackageByTrackNum(string TrackingNumber);
        string GetPackageDetails(int PackageIndex);
        string GetActivityDetails(int PackageIndex, int ActivityIndex);
        /// <summary>
        /// overwrite defaults to true. The type library marks it optional, so script callers may
        /// omit it.
        /// </summary>
        bool LastResultsToHTMLFile(string file, bool overwrite = true);
        string TrackingToHTML();
    }
}
