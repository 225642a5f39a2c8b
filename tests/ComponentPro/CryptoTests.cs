using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;
using Xunit;

public class CryptoTests
{
    static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }

    static string OpenSsl(string args)
    {
        var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output;
    }

    [Fact]
    public void ObjectIdentifierEncodesParsesAndRefusesMalformed()
    {
        var oid = new ObjectIdentifier("1.2.840.113549.1.1.11");
        byte[] der = oid.ToArray(true);
        // Tag 06, length 9; 2A is 42 = 40 × 1 + 2, and 86 48 encodes 840 in base 128 (6 × 128 +
        // 72).
        Assert.Equal("06092A864886F70D01010B", Hex(der));
        Assert.Equal("1.2.840.113549.1.1.11", ObjectIdentifier.Parse(der).Value);
        Assert.Throws<CryptographicException>(() => new ObjectIdentifier("1.x.3"));
        // 0x86 has its high bit set, so the last arc never ends.
        Assert.Throws<CryptographicException>(() => ObjectIdentifier.Parse(new byte[] { 0x06, 0x02, 0x2A, 0x86 }));
        // Tag 04 is an OCTET STRING, not an object identifier.
        Assert.Throws<CryptographicException>(() => ObjectIdentifier.Parse(new byte[] { 0x04, 0x01, 0x2A }));
    }

    [Fact]
    public void EngineDecodesOpenSslRsaPublicKey()
    {
        string dir = Path.Combine(Path.GetTempPath(), "s4der" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string key = Path.Combine(dir, "k.pem"), pub = Path.Combine(dir, "pub.der");
        OpenSsl("genrsa -out " + key + " 1024");
        OpenSsl("rsa -in " + key + " -RSAPublicKey_out -outform DER -out " + pub);
        // openssl prints the modulus in upper-case hex, the same form as Hex.
        string modulus = OpenSsl("rsa -in " + key + " -noout -modulus").Trim().Substring("Modulus=".Length);

        byte[] der = File.ReadAllBytes(pub);
        var value = new c_XFA();
        c_MEA.c_LEA(value, der);
        RSAParameters parameters = value.c_YFA();
        Assert.Equal(modulus, Hex(parameters.Modulus));
        Assert.Equal("010001", Hex(parameters.Exponent));
        Assert.Equal(Hex(der), Hex(c_BHA.c_WQA(new c_XFA(parameters))));
        Assert.True(c_MEA.c_OSB(der, 0, der.Length));
        // One byte short of the full DER must be rejected.
        Assert.False(c_MEA.c_OSB(der, 0, der.Length - 1));
        Directory.Delete(dir, true);
    }
}
