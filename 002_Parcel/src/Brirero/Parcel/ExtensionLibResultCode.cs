using System;
using System.Runtime.InteropServices;

namespace Brirero.Parcel
{
    /// <summary>
    /// Result flags of an extension library call. Error is combined with WebService or Network to
    /// say where a failure came from; COM callers get the value as an unsigned number.
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum ExtensionLibResultCode : uint
    {
        Unknown = 0,
        Pass = 1,
        Success = Pass,
        Failure = 2,
        Error = 4,
        WebService = 8,
        Network = 16
    }
}
