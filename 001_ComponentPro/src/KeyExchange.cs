/*
 * Holds the state and helpers shared by SSH key-exchange implementations. The constructor splits
 * the negotiated host key algorithm name into a base name and a signature hash. Subclasses
 * implement Negotiate, feed exchange data into a hash writer through WriteString and WriteInt32,
 * and end with VerifyHostKey. VerifyHostKey builds the server's public key and checks its
 * signature over the exchange hash.
 */
global using c_JXD = KeyExchange;

internal abstract class KeyExchange
{
    private readonly ComponentPro.Security.Certificates.SignatureHashAlgorithm _hashAlgorithm;
    private readonly string _hostKeyAlgorithm;
    public KeyExchange(string hostKeyAlgorithm)
    {
        string hashAlgorithmSuffix = "-sha256@ssh.com";
        // Example: ssh-rsa with the suffix is trimmed to ssh-rsa and verified with SHA-256, while
        // plain ssh-rsa is kept as is with SHA-1.
        if (!hostKeyAlgorithm.EndsWith(hashAlgorithmSuffix))
        {
            _hostKeyAlgorithm = hostKeyAlgorithm;
            _hashAlgorithm = ComponentPro.Security.Certificates.SignatureHashAlgorithm.SHA1;
        }
        else
        {
            _hostKeyAlgorithm = hostKeyAlgorithm.Substring(0, hostKeyAlgorithm.Length - hashAlgorithmSuffix.Length);
            _hashAlgorithm = ComponentPro.Security.Certificates.SignatureHashAlgorithm.SHA256;
        }
    }

    /// <summary>
    /// Prepends a zero byte when the first byte has its top bit set. For example, {0x80, 0x01}
    /// becomes {0x00, 0x80, 0x01}, while {0x7F} returns the same array; an empty array throws
    /// IndexOutOfRangeException.
    /// </summary>
    internal static byte[] EnsurePositive(byte[] value)
    {
        if (value[0] < 128)
        {
            return value;
        }

        byte[] result = new byte[value.Length + 1];
        value.CopyTo(result, 1);
        return result;
    }

    protected static void WriteString(SshHashWriter writer, byte[] data)
    {
        // The length becomes a 4-byte big-endian prefix, reversed from BitConverter's order on
        // little-endian machines; length 5 is written as 00 00 00 05 before the data.
        byte[] lengthBytes = System.BitConverter.GetBytes(data.Length);
        if (System.BitConverter.IsLittleEndian)
        {
            System.Array.Reverse(lengthBytes, 0, lengthBytes.Length);
        }

        writer.Write(lengthBytes, 0, lengthBytes.Length);
        writer.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Uses the same 4-byte big-endian encoding as the WriteString prefix, with no data after it.
    /// </summary>
    protected static void WriteInt32(SshHashWriter writer, int value)
    {
        byte[] encoded = System.BitConverter.GetBytes(value);
        if (System.BitConverter.IsLittleEndian)
        {
            System.Array.Reverse(encoded, 0, encoded.Length);
        }

        writer.Write(encoded, 0, encoded.Length);
    }

    protected void VerifyHostKey(byte[] hostKeyData, byte[] exchangeHash, byte[] signature, out ComponentPro.Net.SecureShellPublicKey hostKey)
    {
        // Certificate algorithms parse the blob as an X.509 certificate and skip the name check;
        // every other key must report exactly the suffix-stripped algorithm name.
        switch (_hostKeyAlgorithm)
        {
            case "x509v3-sign-rsa":
            case "x509v3-sign-dss":
                X509HostCertificate asn1Value = new X509HostCertificate(hostKeyData);
                hostKey = new ComponentPro.Net.SecureShellPublicKey(asn1Value);
                break;
            default:
                hostKey = new ComponentPro.Net.SecureShellPublicKey(hostKeyData);
                if (hostKey.KeyAlgorithmId != _hostKeyAlgorithm)
                {
                    throw new ComponentPro.Net.SecureShellException(SecureShellErrorKind.ProtocolError, "Host key algorithm mismatch.");
                }

                break;
        }

        // The hash chosen in the constructor applies here whatever the key type.
        if (!hostKey.VerifySignature(exchangeHash, signature, _hashAlgorithm))
        {
            throw new ComponentPro.Net.SecureShellException(SecureShellErrorKind.ProtocolError, "Server signature is not valid.");
        }
    }

    public ComponentPro.Security.Certificates.SignatureHashAlgorithm HashAlgorithm
    {
        get
        {
            return _hashAlgorithm;
        }
    }

    public abstract void Negotiate(ComponentPro.Net.SecureShellConnection connection, byte[] clientVersion, byte[] serverVersion, byte[] clientKexInit, byte[] serverKexInit, out byte[] sharedSecret, out byte[] exchangeHash, out ComponentPro.Net.SecureShellPublicKey hostKey);
}
