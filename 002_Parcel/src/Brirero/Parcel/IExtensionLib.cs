using System.Runtime.InteropServices;

namespace Brirero.Parcel
{
    /// <summary>
    /// The COM surface of ExtensionLibBase (its public members that COM can carry).
    /// </summary>
    [ComVisible(true), Guid("5E0D4A61-3C52-4C1B-9E47-8A2F1B6D0C11")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IExtensionLib
    {
        /// <summary>
        /// In a dual interface the member order is the vtable layout. Reordering, adding or
        /// removing members breaks COM clients already bound to this GUID.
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
        ExtensionLibResultCode ResultCode { get; }
        string TransactionLog { get; }

        void Reset();
        string GetErrorString(int errorindex);
        string GetShortErrorString(int errorindex);
        string GetAlertString(int alertindex);
        string GetShortAlertString(int alertindex);
    }
}
