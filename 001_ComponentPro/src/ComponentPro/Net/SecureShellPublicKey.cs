using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ComponentPro.Security.Certificates;

namespace ComponentPro.Net
{
    /// <summary>
    /// A server's public key: an ssh-rsa or ssh-dss key blob (RFC 4253 section 6.6), or the key of
    /// an X.509 host certificate.
    /// </summary>
    public class SecureShellPublicKey
    {
        private readonly byte[] blob;
        private readonly string keyAlgorithmId;
        private readonly AsymmetricAlgorithm key;

        public SecureShellPublicKey(byte[] blob)
        {
            if (blob == null)
                throw new ArgumentNullException("blob");
            // The stored copy keeps the fingerprint and GetPublicKey independent of later changes
            // to the caller's array.
            this.blob = (byte[])blob.Clone();
            try
            {
                c_RQC reader = new c_RQC(blob, 0, blob.Length, Encoding.ASCII);
                keyAlgorithmId = reader.c_WQC();
                switch (keyAlgorithmId)
                {
                    case "ssh-rsa":
                        RSAParameters rsa = new RSAParameters();
                        rsa.Exponent = reader.c_JHD(true);
                        rsa.Modulus = reader.c_JHD(true);
                        // The key size in bits comes from the modulus byte length.
                        RSAManaged rsaKey = new RSAManaged(rsa.Modulus.Length * 8);
                        rsaKey.ImportParameters(rsa);
                        key = rsaKey;
                        break;
                    case "ssh-dss":
                        DSAParameters dsa = new DSAParameters();
                        dsa.P = reader.c_JHD(true);
                        dsa.Q = reader.c_JHD(true);
                        dsa.G = reader.c_JHD(true);
                        dsa.Y = reader.c_JHD(true);
                        DSAManaged dsaKey = new DSAManaged(dsa.P.Length * 8);
                        dsaKey.ImportParameters(DSAManaged.c_DXA(dsa));
                        key = dsaKey;
                        break;
                    default:
                        // An unknown algorithm throws SecureShellException directly; only
                        // InvalidOperationException from reading is wrapped below as invalid data.
                        throw new SecureShellException(c_TQC.KeyExchangeFailed, string.Format("Unsupported host key algorithm '{0}'.", keyAlgorithmId));
                }
            }
            catch (InvalidOperationException e)
            {
                throw new SecureShellException(c_TQC.c_UQC, "Invalid public key data.", e);
            }
        }

        internal SecureShellPublicKey(X509HostCertificate certificate)
        {
            // Here the blob is the DER certificate, stored without a copy, so the fingerprint is
            // taken over the certificate.
            blob = certificate.RawData;
            key = certificate.Key;
            // Any key that is not DSA is named as RSA.
            keyAlgorithmId = key is DSA ? "x509v3-sign-dss" : "x509v3-sign-rsa";
        }

        /// <summary>
        /// The key's algorithm name, such as "ssh-rsa".
        /// </summary>
        public string KeyAlgorithmId
        {
            get { return keyAlgorithmId; }
        }

        public SecureShellFingerprint Fingerprint
        {
            get { return new SecureShellFingerprint(blob); }
        }

        public byte[] GetPublicKey()
        {
            return (byte[])blob.Clone();
        }

        /// <summary>
        /// Checks an SSH signature blob (the algorithm name, then the signature) over data hashed with
        /// the given hash algorithm.
        /// </summary>
        internal bool VerifySignature(byte[] data, byte[] signature, SignatureHashAlgorithm hashAlgorithm)
        {
            byte[] value;
            try
            {
                c_RQC reader = new c_RQC(signature, 0, signature.Length, Encoding.ASCII);
                reader.c_WQC();
                value = reader.c_DHD();
            }
            catch (InvalidOperationException)
            {
                // A malformed signature blob counts as a failed check rather than an error. The
                // algorithm name is read only to skip past it.
                return false;
            }

            // Any value other than SHA256 means SHA-1.
            string hashName = hashAlgorithm == SignatureHashAlgorithm.SHA256 ? "SHA256" : "SHA1";
            byte[] hash;
            using (HashAlgorithm hasher = ComponentPro.Security.Cryptography.SecuritySettings.CreateHashAlgorithm(hashName))
            {
                hash = hasher.ComputeHash(data);
            }

            RSA rsa = key as RSA;
            if (rsa != null)
                return RSAManaged.VerifyHash(rsa, hash, hashName, value);
            // Any key that is not RSA is treated as DSA here.
            return ((DSA)key).VerifySignature(hash, value);
        }
    }

    /// <summary>
    /// The fingerprint of a public key blob; ToString gives the SHA-256 form "SHA256:" followed
    /// by the unpadded base64 digest, as OpenSSH shows it.
    /// </summary>
    public class SecureShellFingerprint
    {
        private readonly byte[] digest;

        internal SecureShellFingerprint(byte[] blob)
        {
            using (SHA256 sha = SHA256.Create())
            {
                digest = sha.ComputeHash(blob);
            }
        }

        public byte[] GetHash()
        {
            return (byte[])digest.Clone();
        }

        public override string ToString()
        {
            // A 32-byte digest is 44 base64 characters ending in one '=', so the result is
            // "SHA256:" plus 43 characters.
            return "SHA256:" + Convert.ToBase64String(digest).TrimEnd('=');
        }
    }
}

/// <summary>
/// An X.509 host certificate (the x509v3-sign-rsa and x509v3-sign-dss host keys): the DER
/// certificate and its public key.
/// </summary>
internal class X509HostCertificate
{
    private readonly byte[] rawData;
    private readonly AsymmetricAlgorithm key;

    public X509HostCertificate(byte[] data)
    {
        rawData = data;
        try
        {
            // Only a CryptographicException from parsing is wrapped.
            key = new X509Certificate2(data).PublicKey.Key;
        }
        catch (CryptographicException e)
        {
            throw new ComponentPro.Net.SecureShellException(c_TQC.c_UQC, "Invalid host certificate.", e);
        }
    }

    public byte[] RawData
    {
        get { return rawData; }
    }

    public AsymmetricAlgorithm Key
    {
        get { return key; }
    }
}
