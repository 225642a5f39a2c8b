using System;
using System.Security.Cryptography;
using System.Text;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography;
using Xunit;

// Reads and sets the static SecuritySettings.FipsAlgorithmsOnly, so its tests stay in this one class.
public class SecuritySettingsTests
{
    static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }
    /// <summary>
    /// Two hex digits per byte; an odd trailing digit is dropped.
    /// </summary>
    static byte[] Bytes(string hex) { var b = new byte[hex.Length / 2]; for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16); return b; }
    static byte[] Abc = Encoding.ASCII.GetBytes("abc");

    static string Encrypt(string name, string key, byte[] data)
    {
        // ECB with no padding needs whole blocks and no IV, hence the 8- and 16-byte zero inputs;
        // RC4 has no block size, so 9 bytes pass.
        var algorithm = SecuritySettings.CreateSymmetricAlgorithm(name, CipherMode.ECB, PaddingMode.None);
        return Hex(algorithm.CreateEncryptor(Bytes(key), null).TransformFinalBlock(data, 0, data.Length));
    }

    [Fact]
    public void CreateAlgorithmOffersEachName()
    {
        SecuritySettings.FipsAlgorithmsOnly = false;
        foreach (string name in new[] { "SHA", "SHA1", "HashAlgorithm", "System.Security.Cryptography.SHA1" })
            Assert.Equal("A9993E364816BF4A9CB6D39C9A78FB5CD0F6FCE8".Length, Hex(SecuritySettings.CreateHashAlgorithm(name).ComputeHash(Abc)).Length);
        Assert.Equal("A448017AAF21D8525FC10AE87AA6729D", Hex(SecuritySettings.CreateHashAlgorithm("MD4").ComputeHash(Abc)));
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hex(SecuritySettings.CreateHashAlgorithm("MD5").ComputeHash(Abc)));
        foreach (string name in new[] { "SHA-256", "SHA256", "SHA-384", "SHA384", "SHA-512", "SHA512" })
            Assert.Equal(int.Parse(name.Substring(name.Length - 3)) / 8, SecuritySettings.CreateHashAlgorithm(name).ComputeHash(Abc).Length);
        foreach (string name in new[] { "DES", "3DES", "TripleDES", "Triple DES", "SymmetricAlgorithm", "RC2", "AES", "Rijndael" })
            Assert.IsAssignableFrom<SymmetricAlgorithm>(SecuritySettings.CreateAlgorithm(name));
        Assert.Equal("4EF997456198DD78", Encrypt("Blowfish", "0000000000000000", new byte[8]));
        Assert.Equal("9F589F5CF6122C32B6BFEC2F2AE8C35A", Encrypt("Twofish", "00000000000000000000000000000000", new byte[16]));
        Assert.Equal("BBF316E8D940AF0AD3", Encrypt("RC4", "4B6579", Encoding.ASCII.GetBytes("Plaintext")));
        Assert.Equal(Encrypt("ArcFour", "4B6579", Abc), Encrypt("RC4", "4B6579", Abc));
        Assert.IsType<RSAManaged>(SecuritySettings.CreateAlgorithm("RSA#"));
        Assert.IsType<DSAManaged>(SecuritySettings.CreateAlgorithm("DSA#"));
        Assert.IsAssignableFrom<RSA>(SecuritySettings.CreateAsymmetricAlgorithm("AsymmetricAlgorithm"));
        Assert.IsType<DiffieHellmanManaged>(SecuritySettings.CreateAlgorithm("DH"));
        // An unknown name yields null unless the second argument asks for an exception.
        Assert.Null(SecuritySettings.CreateAlgorithm("NoSuchAlgorithm"));
        Assert.Throws<CryptographicException>(() => SecuritySettings.CreateAlgorithm("NoSuchAlgorithm", true));
        Assert.Throws<CryptographicException>(() => SecuritySettings.CreateHashAlgorithm("DES"));

        // With FIPS-only on, MD5 and Blowfish become unavailable by plain name, but "MD5!" still
        // yields MD5 and constructing MD5Managed directly throws.
        SecuritySettings.FipsAlgorithmsOnly = true;
        try
        {
            Assert.Null(SecuritySettings.CreateAlgorithm("MD5"));
            Assert.Null(SecuritySettings.CreateAlgorithm("Blowfish"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hex(SecuritySettings.CreateHashAlgorithm("MD5!").ComputeHash(Abc)));
            Assert.Throws<CryptographicException>(() => new MD5Managed());
        }
        finally { SecuritySettings.FipsAlgorithmsOnly = false; }
    }

    [Fact]
    public void EncodeAndDecodeSignature()
    {
        // Forty bytes split into r and s of 20 each. r = 1 encodes as 02 01 01 once leading zeros
        // are stripped. s starts with 0x80, so a 00 is prefixed to keep it positive: 02 15 plus 21
        // bytes. The sequence length is 3 + 23 = 26 (0x1A).
        byte[] raw = new byte[40];
        raw[19] = 1;
        raw[20] = 0x80;
        byte[] der = SecuritySettings.EncodeSignature(raw, KeyAlgorithm.DSA);
        Assert.Equal("301A020101021500" + "80" + new string('0', 38), Hex(der));
        Assert.Equal(Hex(raw), Hex(SecuritySettings.DecodeSignature(der, KeyAlgorithm.DSA)));
        // RSA signatures pass through as the same array.
        Assert.Same(raw, SecuritySettings.EncodeSignature(raw, KeyAlgorithm.RSA));
        Assert.Throws<CryptographicException>(() => SecuritySettings.DecodeSignature(der, KeyAlgorithm.Unsupported));
        // The sequence holds only r, with no s, so decoding fails.
        Assert.Throws<CryptographicException>(() => SecuritySettings.DecodeSignature(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }, KeyAlgorithm.DSA));
    }

    [Fact]
    public void KeysSignAndVerifyThroughKda()
    {
        SecuritySettings.FipsAlgorithmsOnly = false;
        byte[] hash = SHA1.Create().ComputeHash(Abc);

        var csp = new RSACryptoServiceProvider(1024);
        var imported = new c_KDA();
        imported.c_RDA(csp.ExportParameters(true));
        foreach (c_KDA rsa in new[] { c_KDA.c_PDA(new RSAManaged(1024), true), imported })
        {
            byte[] signature = rsa.c_BOA(hash, SignatureHashAlgorithm.SHA1);
            Assert.True(rsa.c_THA(hash, SignatureHashAlgorithm.SHA1, signature));
            // One flipped bit must make verification fail.
            signature[5] ^= 1;
            Assert.False(rsa.c_THA(hash, SignatureHashAlgorithm.SHA1, signature));
        }
        // 1.3.14.3.2.26 is the SHA-1 OID; a signature from the imported key must verify in the
        // CSP.
        Assert.True(csp.VerifyHash(hash, "1.3.14.3.2.26", imported.c_BOA(hash, SignatureHashAlgorithm.SHA1)));

        var dsaCsp = new DSACryptoServiceProvider(1024);
        var dsa = new c_KDA();
        dsa.c_RDA(dsaCsp.ExportParameters(true));
        Assert.IsType<DSACryptoServiceProvider>(dsa.c_TJA); // under Mono (c_HB.c_CD) the CSP takes DSA keys
        byte[] dsaSignature = dsa.c_BOA(hash, SignatureHashAlgorithm.SHA1);
        Assert.True(dsaCsp.VerifySignature(hash, dsaSignature));
        Assert.True(dsa.c_THA(hash, SignatureHashAlgorithm.SHA1, dsaCsp.CreateSignature(hash)));
        dsaSignature[3] ^= 1;
        Assert.False(dsa.c_THA(hash, SignatureHashAlgorithm.SHA1, dsaSignature));
        // This DSA key refuses SHA-256 signing.
        Assert.Throws<CryptographicException>(() => dsa.c_BOA(hash, SignatureHashAlgorithm.SHA256));

        var a = new c_KDA();
        var b = new c_KDA();
        a.c_FZA(c_YWA.c_LXA, 1024);
        b.c_FZA(c_YWA.c_LXA, 1024);
        // Each side combines the other's output; the two results must be equal.
        Assert.Equal(Hex(a.c_CEA(b.c_GEA(new byte[0]))), Hex(b.c_CEA(a.c_GEA(new byte[0]))));
    }

    [Fact]
    public void HashesAndHmacsThroughHmb()
    {
        SecuritySettings.FipsAlgorithmsOnly = false;
        var factory = new c_HMB(c_MMB.c_LMB) { c_WLB = c_SMB.c_WMB };
        factory.c_SLB(Encoding.ASCII.GetBytes("Jefe"));
        c_KMB mac = factory.c_UMB();
        byte[] data = Encoding.ASCII.GetBytes("what do ya want for nothing?");
        // Fed in two parts (10 bytes, then the rest), the result must match the expected
        // single-message value.
        mac.c_SG(data, 0, 10);
        mac.c_SG(data, 10, data.Length - 10);
        Assert.Equal("EFFCDF6AE5EB2FA2D27416D5F184DF9C259A7C79", Hex(mac.c_VMB()));
        // 96 bits cuts the output to 12 bytes (24 hex digits). The same prefix on the second run
        // shows that reading the result readies the mac for a new message.
        mac.c_GLB = 96;
        mac.c_SG(data, 0, data.Length);
        Assert.Equal("EFFCDF6AE5EB2FA2D27416D5", Hex(mac.c_VMB()));
        // The digest looked up by the MD5 OID must give the same "abc" hash as the MD5 check
        // above.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hex(c_HMB.c_TMB("1.2.840.113549.2.5", Abc)));
        Assert.True(c_HMB.c_QLB(c_MMB.c_NMB));
    }
}
