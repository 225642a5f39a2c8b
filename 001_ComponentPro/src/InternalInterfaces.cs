/*
 * Internal contracts the networking code depends on: a byte channel whose Write takes WriteFlags
 * to control sending, certificate verification, provision and lookup, and an incremental digest
 * whose Finish writes into a caller-supplied DigestResult.
 */
using ComponentPro.Net;
internal interface IDataChannel {
    int ReadByte();
    int Read(byte[] buffer, int offset, int count);
    void Write(byte[] buffer, int offset, int count, WriteFlags flags);
    ChannelState State { get; }
}

internal interface ICertificateVerifier {
    CertificateVerificationResult VerifyCertificate(CertificateChain chain, string serverName, VerificationContext context);
}

internal interface ICertificateProvider {
    CertificateChain GetCertificate(TlsSession session, ComponentPro.Security.Certificates.DistinguishedName[] issuers);
}

internal interface ICertificateLookup {
    CertificateChain FindCertificate(ComponentPro.Security.Cryptography.Pkcs.SubjectIdentifier subject, LookupOptions options);
}

internal interface IDigest {
    void Initialize(DigestAlgorithm algorithm, bool keyed, int size);
    IDigest Clone(DigestAlgorithm algorithm, bool keyed, int size);
    void Reset();
    void Update(byte[] data, int offset, int count);
    void Finish(DigestResult result);
}

internal delegate void StateCallback(object state);
