/*
 * One-byte alert description codes as used in TLS alert messages, from CloseNotify at 0 to
 * NoRenegotiation at 100.
 */
namespace ComponentPro.Net {
    internal enum AlertDescription : byte {
        CloseNotify = 0,
        UnexpectedMessage = 10,
        BadRecordMac = 20,
        DecryptionFailed = 21,
        RecordOverflow = 22,
        DecompressionFailure = 30,
        HandshakeFailure = 40,
        NoCertificate = 41,
        BadCertificate = 42,
        UnsupportedCertificate = 43,
        CertificateRevoked = 44,
        CertificateExpired = 45,
        CertificateUnknown = 46,
        IllegalParameter = 47,
        UnknownCa = 48,
        AccessDenied = 49,
        DecodeError = 50,
        /// <summary>
        /// c_MN is an alias sharing DecodeError's value 50, so both names map to one code and
        /// converting 50 back to text yields only one of them.
        /// </summary>
        c_MN = DecodeError,
        DecryptError = 51,
        ExportRestriction = 60,
        ProtocolVersion = 70,
        InsufficientSecurity = 71,
        InternalError = 80,
        UserCanceled = 90,
        NoRenegotiation = 100
    }
}
