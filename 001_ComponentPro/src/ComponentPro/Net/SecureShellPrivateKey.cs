using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ComponentPro.Security.Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace ComponentPro.Net
{
    /// <summary>
    /// An RSA or DSA private key for public key authentication, read from an OpenSSH/OpenSSL PEM
    /// file (PKCS #1 RSA or DSA, plain or encrypted with a passphrase), a PKCS #8 file (plain or
    /// encrypted, PEM or DER) or a PuTTY key file (versions 2 and 3).
    /// </summary>
    public class SecureShellPrivateKey
    {
        private readonly c_KDA key = new c_KDA();
        private string keyAlgorithmId;
        private byte[] publicKey;
        private SecureShellPrivateKeyFormat format;

        public SecureShellPrivateKey(string path, string passphrase)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            // The whole file is read into memory; Load picks the format from the content, not the
            // file name.
            Load(File.ReadAllBytes(path), passphrase);
        }

        public SecureShellPrivateKey(Stream stream, string passphrase)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            // The stream is read to its end and left open, so disposing it stays with the caller.
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            Load(data.ToArray(), passphrase);
        }

        /// <summary>
        /// Gets "ssh-rsa" or "ssh-dss".
        /// </summary>
        public string KeyAlgorithmId
        {
            get { return keyAlgorithmId; }
        }

        public SecureShellPrivateKeyFormat Format
        {
            get { return format; }
        }

        /// <summary>
        /// Gets the public key blob in the SSH wire format (RFC 4253 section 6.6).
        /// </summary>
        public byte[] GetPublicKey()
        {
            // A copy, so callers cannot alter the stored blob.
            return (byte[])publicKey.Clone();
        }

        /// <summary>
        /// Signs the SHA-1 hash of the data: PKCS #1 v1.5 for RSA, r and s for DSA.
        /// </summary>
        internal byte[] Sign(byte[] data)
        {
            byte[] hash;
            using (SHA1 sha = SHA1.Create())
                hash = sha.ComputeHash(data);
            return key.c_BOA(hash, SignatureHashAlgorithm.SHA1);
        }

        private void Load(byte[] data, string passphrase)
        {
            // ASCII decoding is used only to find the markers; DER input still reaches LoadDer as
            // the original bytes.
            string text = Encoding.ASCII.GetString(data);
            if (text.StartsWith("PuTTY-User-Key-File-", StringComparison.Ordinal))
            {
                format = SecureShellPrivateKeyFormat.Putty;
                LoadPutty(text, passphrase);
                return;
            }
            // Without a PEM begin line the input is taken as raw DER.
            int begin = text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
            if (begin < 0)
            {
                LoadDer(data, passphrase);
                return;
            }

            // PEM (RFC 1421): headers such as Proc-Type and DEK-Info, an empty line, then base64.
            string[] lines = text.Substring(begin).Replace("\r", "").Split('\n');
            StringBuilder body = new StringBuilder();
            string dekInfo = null;
            for (int i = 1; i < lines.Length && !lines[i].StartsWith("-----END ", StringComparison.Ordinal); i++)
            {
                if (lines[i].StartsWith("DEK-Info:", StringComparison.Ordinal))
                    dekInfo = lines[i].Substring(9).Trim();
                else if (lines[i].IndexOf(':') < 0)
                    body.Append(lines[i].Trim());
            }
            // An OPENSSH PRIVATE KEY body is not DER, so it is refused before decoding.
            if (lines[0].IndexOf("OPENSSH PRIVATE KEY", StringComparison.Ordinal) >= 0)
                throw new CryptographicException("Unsupported private key format.");
            byte[] der = Convert.FromBase64String(body.ToString());
            // Only traditional OpenSSL encryption has DEK-Info. An encrypted PKCS #8 PEM has none
            // and is decrypted in LoadDer instead.
            if (dekInfo != null)
                der = DecryptPem(der, dekInfo, passphrase);
            LoadDer(der, passphrase);
        }

        /// <summary>
        /// OpenSSL's traditional encryption: the key is MD5(passphrase || salt) and so on
        /// (EVP_BytesToKey), the salt being the first 8 bytes of the IV.
        /// </summary>
        private static byte[] DecryptPem(byte[] data, string dekInfo, string passphrase)
        {
            if (passphrase == null)
                throw new CryptographicException("The private key is encrypted; a passphrase is needed.");
            // DEK-Info is the cipher name, a comma, then the IV in hex. Without the IV part,
            // parts[1] throws IndexOutOfRangeException.
            string[] parts = dekInfo.Split(',');
            SymmetricAlgorithm cipher;
            int keyLength;
            switch (parts[0].ToUpperInvariant())
            {
                case "DES-EDE3-CBC":
                    cipher = TripleDES.Create();
                    keyLength = 24;
                    break;
                case "AES-128-CBC":
                    cipher = Aes.Create();
                    keyLength = 16;
                    break;
                case "AES-192-CBC":
                    cipher = Aes.Create();
                    keyLength = 24;
                    break;
                case "AES-256-CBC":
                    cipher = Aes.Create();
                    keyLength = 32;
                    break;
                default:
                    throw new CryptographicException(string.Format(CultureInfo.InvariantCulture, "Unsupported private key encryption '{0}'.", parts[0]));
            }
            byte[] iv = FromHex(parts[1]);
            byte[] password = Encoding.UTF8.GetBytes(passphrase);
            byte[] keyBytes = new byte[keyLength];
            byte[] block = new byte[0];
            using (MD5 md5 = MD5.Create())
            {
                // Each round is MD5(previous block || passphrase || salt), the first round with an
                // empty previous block, until keyLength bytes are filled. For AES-256 (32 bytes)
                // two 16-byte blocks fill it; for DES-EDE3 (24 bytes) the second block adds only
                // 8.
                for (int done = 0; done < keyLength; done += block.Length)
                {
                    md5.Initialize();
                    md5.TransformBlock(block, 0, block.Length, null, 0);
                    md5.TransformBlock(password, 0, password.Length, null, 0);
                    // Only the first 8 IV bytes are the salt.
                    md5.TransformFinalBlock(iv, 0, 8);
                    block = md5.Hash;
                    Array.Copy(block, 0, keyBytes, done, Math.Min(block.Length, keyLength - done));
                }
            }
            using (cipher)
            {
                cipher.Mode = CipherMode.CBC;
                // With a wrong passphrase the PKCS7 padding check usually fails here. It can pass
                // by chance, though, and leave garbage for LoadDer.
                cipher.Padding = PaddingMode.PKCS7;
                try
                {
                    using (ICryptoTransform decryptor = cipher.CreateDecryptor(keyBytes, iv))
                        return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
                catch (CryptographicException e)
                {
                    throw new CryptographicException("The private key could not be decrypted; the passphrase may be wrong.", e);
                }
            }
        }

        /// <summary>
        /// AlgorithmTagInspector tells the DER layouts apart: PKCS #8, encrypted PKCS #8, and the
        /// PKCS #1 RSA or OpenSSL DSA integer sequences.
        /// </summary>
        private void LoadDer(byte[] der, string passphrase)
        {
            c_QDA.c_P3B kind;
            ComponentPro.Security.Certificates.KeyAlgorithm algorithm;
            string name;
            bool known;
            try
            {
                // Any parse failure is reported as a possible wrong passphrase, because a wrongly
                // decrypted PEM can survive the padding check and only fail here.
                known = AlgorithmTagInspector.TryIdentify(der, der.Length, out kind, out algorithm, out name);
            }
            catch (Exception e)
            {
                throw new CryptographicException("The private key could not be read; the passphrase may be wrong.", e);
            }
            if (!known)
                throw new CryptographicException("Unsupported private key format.");
            switch (kind)
            {
                case c_QDA.c_P3B.c_T3B:
                    // This branch decrypts with BouncyCastle, then parses the resulting plain PKCS
                    // #8 again with no passphrase.
                    if (passphrase == null)
                        throw new CryptographicException("The private key is encrypted; a passphrase is needed.");
                    byte[] plain;
                    try
                    {
                        plain = PrivateKeyInfoFactory.CreatePrivateKeyInfo(PrivateKeyFactory.DecryptKey(passphrase.ToCharArray(), der)).GetDerEncoded();
                    }
                    catch (Exception e)
                    {
                        throw new CryptographicException("The private key could not be decrypted; the passphrase may be wrong.", e);
                    }
                    LoadDer(plain, null);
                    // Set after the recursive call, so this value replaces whatever the inner call
                    // set.
                    format = SecureShellPrivateKeyFormat.Pkcs8;
                    return;
                case c_QDA.c_P3B.c_R3B:
                    c_QDA info = new c_QDA();
                    c_MEA.c_LEA(info, der);
                    if (info.c_XJA.c_WXA() == ComponentPro.Security.Certificates.KeyAlgorithm.RSA)
                        SetKey(info.c_VDA());
                    else
                        SetKey(info.c_WDA());
                    format = SecureShellPrivateKeyFormat.Pkcs8;
                    return;
                case c_QDA.c_P3B.c_S3B:
                    // Field 0 is the version, so the key numbers start at index 1: n, e, d, p, q,
                    // dP, dQ, qInv for RSA and p, q, g, y, x for DSA. ToByteArrayUnsigned drops
                    // the sign byte that DER adds.
                    Asn1Sequence sequence = Asn1Sequence.GetInstance(der);
                    byte[][] values = new byte[sequence.Count][];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = Org.BouncyCastle.Asn1.DerInteger.GetInstance(sequence[i]).Value.ToByteArrayUnsigned();
                    if (algorithm == ComponentPro.Security.Certificates.KeyAlgorithm.RSA)
                        SetKey(new RSAParameters { Modulus = values[1], Exponent = values[2], D = values[3], P = values[4], Q = values[5], DP = values[6], DQ = values[7], InverseQ = values[8] });
                    else
                        SetKey(new DSAParameters { P = values[1], Q = values[2], G = values[3], Y = values[4], X = values[5] });
                    format = SecureShellPrivateKeyFormat.OpenSsh;
                    return;
            }
            throw new CryptographicException("Unsupported private key format.");
        }

        private void SetKey(RSAParameters parameters)
        {
            // The CSP wants D, DP, DQ and InverseQ as long as the modulus and its halves.
            int length = parameters.Modulus.Length;
            parameters.D = Pad(parameters.D, length);
            // Pad only adds leading zeros and keeps a value that is already long enough. For a
            // 2048-bit key the length is 256, so D becomes 256 bytes and the half-size values 128;
            // an odd length of 129 gives 65.
            parameters.P = Pad(parameters.P, (length + 1) / 2);
            parameters.Q = Pad(parameters.Q, (length + 1) / 2);
            parameters.DP = Pad(parameters.DP, (length + 1) / 2);
            parameters.DQ = Pad(parameters.DQ, (length + 1) / 2);
            parameters.InverseQ = Pad(parameters.InverseQ, (length + 1) / 2);
            key.c_RDA(parameters);
            keyAlgorithmId = "ssh-rsa";
            // Exponent comes before modulus in the ssh-rsa blob.
            publicKey = Blob(keyAlgorithmId, parameters.Exponent, parameters.Modulus);
        }

        private void SetKey(DSAParameters parameters)
        {
            // X is padded to 20 bytes, the length of a 160-bit Q; a longer X is left unchanged.
            parameters.X = Pad(parameters.X, 20);
            key.c_RDA(parameters);
            keyAlgorithmId = "ssh-dss";
            publicKey = Blob(keyAlgorithmId, parameters.P, parameters.Q, parameters.G, parameters.Y);
        }

        /// <summary>
        /// Left-pads a big-endian value with zero bytes up to length.
        /// </summary>
        private static byte[] Pad(byte[] value, int length)
        {
            if (value.Length >= length)
                return value;
            byte[] result = new byte[length];
            Array.Copy(value, 0, result, length - value.Length, value.Length);
            return result;
        }

        /// <summary>
        /// The algorithm name, then each value as an mpint (a zero byte before a set top bit).
        /// </summary>
        private static byte[] Blob(string algorithm, params byte[][] values)
        {
            c_K8C writer = new c_K8C(Encoding.ASCII);
            c_QQC.c_CHA(writer, algorithm);
            foreach (byte[] value in values)
            {
                int skip = 0;
                // Leading zeros are dropped, but at least one byte is kept. A set top bit then
                // gets one zero byte so the value stays positive. For 00 00 81 the written mpint
                // has length 2 and bytes 00 81.
                while (skip < value.Length - 1 && value[skip] == 0)
                    skip++;
                bool sign = (value[skip] & 0x80) != 0;
                c_QQC.c_CHA(writer, (uint)(value.Length - skip + (sign ? 1 : 0)));
                if (sign)
                    writer.WriteByte(0);
                writer.Write(value, skip, value.Length - skip);
            }
            return writer.ToArray();
        }

        /// <summary>
        /// A PuTTY key file: headers, the public blob, the private blob (aes256-cbc when encrypted)
        /// and a MAC over both, HMAC-SHA1 keyed from SHA-1 in version 2, HMAC-SHA256 keyed from
        /// Argon2 in version 3.
        /// </summary>
        private void LoadPutty(string text, string passphrase)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            StringBuilder publicLines = new StringBuilder();
            StringBuilder privateLines = new StringBuilder();
            string[] lines = text.Replace("\r", "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // Headers are "Name: value" lines, and the last duplicate wins. Public-Lines and
                // Private-Lines give the number of base64 lines that follow; those lines are
                // consumed here so they are never parsed as headers.
                int colon = lines[i].IndexOf(": ", StringComparison.Ordinal);
                if (colon < 0)
                    continue;
                string header = lines[i].Substring(0, colon);
                string value = lines[i].Substring(colon + 2).Trim();
                headers[header] = value;
                if (header == "Public-Lines" || header == "Private-Lines")
                {
                    StringBuilder target = header == "Public-Lines" ? publicLines : privateLines;
                    int count = int.Parse(value, CultureInfo.InvariantCulture);
                    for (int j = 0; j < count; j++)
                        target.Append(lines[++i].Trim());
                }
            }
            bool version3 = text.StartsWith("PuTTY-User-Key-File-3:", StringComparison.Ordinal);
            // A missing algorithm, Encryption or Private-MAC header makes the dictionary lookup
            // throw KeyNotFoundException.
            string algorithm = headers.ContainsKey("PuTTY-User-Key-File-3") ? headers["PuTTY-User-Key-File-3"] : headers["PuTTY-User-Key-File-2"];
            string encryption = headers["Encryption"];
            byte[] publicBlob = Convert.FromBase64String(publicLines.ToString());
            byte[] privateBlob = Convert.FromBase64String(privateLines.ToString());
            bool encrypted = encryption != "none";
            if (encrypted && passphrase == null)
                throw new CryptographicException("The private key is encrypted; a passphrase is needed.");
            if (encrypted && encryption != "aes256-cbc")
                throw new CryptographicException(string.Format(CultureInfo.InvariantCulture, "Unsupported private key encryption '{0}'.", encryption));
            // An absent passphrase becomes empty bytes so the derivation below needs no null
            // checks; the derived cipher key is used only when the file is encrypted.
            byte[] password = Encoding.UTF8.GetBytes(passphrase ?? "");

            byte[] cipherKey = new byte[32];
            byte[] iv = new byte[16];
            byte[] macKey;
            if (version3)
            {
                macKey = new byte[32];
                if (encrypted)
                {
                    // Argon2 yields 80 bytes: 32 for the AES key, 16 for the IV and 32 for the MAC
                    // key. An unrecognised Key-Derivation name falls back to Argon2id.
                    byte[] derived = new byte[80];
                    Argon2BytesGenerator argon2 = new Argon2BytesGenerator();
                    string flavour = headers["Key-Derivation"];
                    argon2.Init(new Argon2Parameters.Builder(flavour == "Argon2d" ? Argon2Parameters.Argon2d : flavour == "Argon2i" ? Argon2Parameters.Argon2i : Argon2Parameters.Argon2id)
                        .WithVersion(Argon2Parameters.Version13)
                        .WithMemoryAsKB(int.Parse(headers["Argon2-Memory"], CultureInfo.InvariantCulture))
                        .WithIterations(int.Parse(headers["Argon2-Passes"], CultureInfo.InvariantCulture))
                        .WithParallelism(int.Parse(headers["Argon2-Parallelism"], CultureInfo.InvariantCulture))
                        .WithSalt(FromHex(headers["Argon2-Salt"])).Build());
                    argon2.GenerateBytes(password, derived);
                    Array.Copy(derived, 0, cipherKey, 0, 32);
                    Array.Copy(derived, 32, iv, 0, 16);
                    Array.Copy(derived, 48, macKey, 0, 32);
                }
                else
                {
                    // Unencrypted version 3 files are MACed with an empty key.
                    macKey = new byte[0];
                }
            }
            else
            {
                using (SHA1 sha = SHA1.Create())
                {
                    // The version 2 key is SHA-1 of a 4-byte big-endian counter followed by the
                    // passphrase, for counters 0 and 1. The first hash gives 20 bytes and the
                    // second 12, making 32. The IV stays zero.
                    for (int i = 0; i < 2; i++)
                    {
                        byte[] input = new byte[4 + password.Length];
                        input[3] = (byte)i;
                        password.CopyTo(input, 4);
                        Array.Copy(sha.ComputeHash(input), 0, cipherKey, i * 20, Math.Min(20, 32 - i * 20));
                    }
                    // The MAC key includes the passphrase only when the file is encrypted.
                    macKey = sha.ComputeHash(Encoding.ASCII.GetBytes("putty-private-key-file-mac-key" + (encrypted ? passphrase : "")));
                }
            }
            if (encrypted)
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    // No padding is removed: the private blob is a whole number of 16-byte blocks,
                    // and bytes after the last field are never read.
                    aes.Padding = PaddingMode.None;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(cipherKey, iv))
                        privateBlob = decryptor.TransformFinalBlock(privateBlob, 0, privateBlob.Length);
                }
            }

            // The MAC covers the decrypted private blob, so it is checked after decryption. A
            // wrong passphrase therefore shows up as a mismatch here, not during AES.
            c_K8C macData = new c_K8C(Encoding.UTF8);
            c_QQC.c_CHA(macData, algorithm);
            c_QQC.c_CHA(macData, encryption);
            c_QQC.c_CHA(macData, headers.ContainsKey("Comment") ? headers["Comment"] : "");
            c_QQC.c_CHA(macData, publicBlob, false);
            c_QQC.c_CHA(macData, privateBlob, false);
            byte[] mac;
            using (HMAC hmac = version3 ? (HMAC)new HMACSHA256(macKey) : new HMACSHA1(macKey))
                mac = hmac.ComputeHash(macData.ToArray());
            if (c_QQC.c_ASA(mac) != headers["Private-MAC"].ToLowerInvariant())
                throw new CryptographicException(encrypted ? "The private key could not be decrypted; the passphrase may be wrong." : "The private key file is corrupt.");

            c_RQC publicReader = new c_RQC(publicBlob, 0, publicBlob.Length, Encoding.ASCII);
            c_RQC privateReader = new c_RQC(privateBlob, 0, privateBlob.Length, Encoding.ASCII);
            // The public blob starts with the algorithm name; it is read and dropped so the next
            // reads return the numbers.
            publicReader.c_WQC();
            if (algorithm == "ssh-rsa")
            {
                RSAParameters rsa = new RSAParameters();
                rsa.Exponent = publicReader.c_JHD(true);
                rsa.Modulus = publicReader.c_JHD(true);
                rsa.D = privateReader.c_JHD(true);
                rsa.P = privateReader.c_JHD(true);
                rsa.Q = privateReader.c_JHD(true);
                rsa.InverseQ = privateReader.c_JHD(true);
                // The private blob holds only d, p, q and qInv, so dP and dQ are derived. With p =
                // 61, q = 53 and d = 2753: dP = 2753 mod 60 = 53 and dQ = 2753 mod 52 = 49.
                BigInteger d = new BigInteger(1, rsa.D);
                rsa.DP = d.Mod(new BigInteger(1, rsa.P).Subtract(BigInteger.One)).ToByteArrayUnsigned();
                rsa.DQ = d.Mod(new BigInteger(1, rsa.Q).Subtract(BigInteger.One)).ToByteArrayUnsigned();
                SetKey(rsa);
            }
            else if (algorithm == "ssh-dss")
            {
                DSAParameters dsa = new DSAParameters();
                dsa.P = publicReader.c_JHD(true);
                dsa.Q = publicReader.c_JHD(true);
                dsa.G = publicReader.c_JHD(true);
                dsa.Y = publicReader.c_JHD(true);
                dsa.X = privateReader.c_JHD(true);
                SetKey(dsa);
            }
            else
            {
                throw new CryptographicException(string.Format(CultureInfo.InvariantCulture, "Unsupported key algorithm '{0}'.", algorithm));
            }
        }

        private static byte[] FromHex(string hex)
        {
            // Two hex digits make one byte; a trailing odd digit is ignored.
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return result;
        }
    }
}
