/*
 * Produces signatures over byte arrays for one fixed pairing of signature hash algorithm and key
 * algorithm, stored as an AlgorithmIdentifier. A signer is built from an existing c_KDA key, from
 * a c_G6 certificate, or from a key algorithm and size; the last case creates a new c_KDA and
 * calls c_FZA on it with that size. CreateSignature runs the data through c_HMB.c_TMB. It then
 * passes that result to c_BOA, on the certificate if one was given and otherwise on the key.
 */
using System;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography.Pkcs;

internal class MessageSigner
{
    private readonly AlgorithmIdentifier algorithm;

    /// <summary>
    /// Each public constructor sets exactly one of key and certificate, and the other stays null.
    /// </summary>
    private readonly c_KDA key;

    private readonly c_G6 certificate;


    private MessageSigner(SignatureHashAlgorithm signatureHashAlgorithm, KeyAlgorithm keyAlgorithm)
    {
        algorithm = AlgorithmIdentifier.c_LQB(signatureHashAlgorithm, keyAlgorithm);
    }

    /// <summary>
    /// GetKeyAlgorithm runs in the constructor chain before the private constructor. A null key, or
    /// one that is neither RSA nor DSA, is rejected before the identifier is built.
    /// </summary>
    public MessageSigner(SignatureHashAlgorithm signatureHashAlgorithm, c_KDA signingKey)
        : this(signatureHashAlgorithm, GetKeyAlgorithm(signingKey))
    {
        key = signingKey;
    }

    public MessageSigner(SignatureHashAlgorithm signatureHashAlgorithm, c_G6 signingCertificate)
        : this(signatureHashAlgorithm, signingCertificate.c_XJA)
    {
        certificate = signingCertificate;
    }

    public MessageSigner(SignatureHashAlgorithm signatureHashAlgorithm, KeyAlgorithm keyAlgorithm, int keySize)
        : this(signatureHashAlgorithm, keyAlgorithm)
    {
        key = new c_KDA();
        switch (keyAlgorithm)
        {
            case KeyAlgorithm.RSA:
                key.c_FZA(c_YWA.c_OXA, keySize);
                break;
            case KeyAlgorithm.DSA:
                key.c_FZA(c_YWA.c_NXA, keySize);
                break;
            default:
                throw new ArgumentOutOfRangeException("keyAlgorithm", keyAlgorithm, "Unsupported key algorithm.");
        }
    }

    private static KeyAlgorithm GetKeyAlgorithm(c_KDA signingKey)
    {
        if (signingKey == null)
        {
            throw new ArgumentNullException("key");
        }
        switch (signingKey.c_MZA)
        {
            case c_YWA.c_OXA:
                return KeyAlgorithm.RSA;
            case c_YWA.c_NXA:
                return KeyAlgorithm.DSA;
            default:
                throw new ArgumentOutOfRangeException("keyAlgorithm", signingKey.c_MZA, "Unsupported key algorithm.");
        }
    }

    public byte[] CreateSignature(byte[] data)
    {
        byte[] digitalSignature = c_HMB.c_TMB(algorithm.c_AQB(), data);
        SignatureHashAlgorithm signatureHashAlgorithm = algorithm.c_PVA();
        if (certificate != null)
        {
            return certificate.c_BOA(digitalSignature, signatureHashAlgorithm, true);
        }
        return key.c_BOA(digitalSignature, signatureHashAlgorithm);
    }

    /// <summary>
    /// Reads key, which is null when the signer was built from a certificate.
    /// </summary>
    public c_QDA GetPublicKeyInfo()
    {
        return key.c_CFA();
    }

    public c_VXA GetKeyParameters()
    {
        return key.c_ZEA();
    }


    public AlgorithmIdentifier AlgorithmIdentifier
    {
        get
        {
            return algorithm;
        }
    }
}
