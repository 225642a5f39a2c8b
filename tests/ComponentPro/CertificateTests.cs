using System;
using System.Diagnostics;
using System.IO;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography.Pkcs;
using Xunit;

// Certificates, requests and signatures made with openssl in one temporary folder per class.
public class CertificateTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own empty folder, which
    /// Dispose removes with everything in it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "s14" + Guid.NewGuid().ToString("N"));

    public CertificateTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    string F(string name) { return Path.Combine(dir, name); }

    static string OpenSsl(string args)
    {
        var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        string output = p.StandardOutput.ReadToEnd();
        string error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        // The openssl error output becomes the failure message, so a failed command shows why it
        // failed.
        Assert.True(p.ExitCode == 0, error);
        return output;
    }

    // A self-signed CA and a certificate for "host.example" it issued, both DER.
    void MakeChain()
    {
        OpenSsl("req -x509 -newkey rsa:2048 -nodes -sha256 -days 30 -subj \"/C=US/O=Test Org/CN=Test CA\" -keyout " + F("ca.key") + " -outform DER -out " + F("ca.der"));
        OpenSsl("req -newkey rsa:2048 -nodes -sha256 -subj /CN=host.example -keyout " + F("leaf.key") + " -out " + F("leaf.csr"));
        // Serial 4660 is 0x1234, which the tests read back as the two bytes 0x12, 0x34.
        OpenSsl("x509 -req -in " + F("leaf.csr") + " -CA " + F("ca.der") + " -CAform DER -CAkey " + F("ca.key") + " -set_serial 4660 -days 30 -outform DER -out " + F("leaf.der"));
    }

    static CertificateCollection Chain(params byte[][] certificates)
    {
        var chain = new CertificateCollection();
        foreach (byte[] data in certificates)
            chain.Add(new Certificate(data));
        return chain;
    }

    [Fact]
    public void DistinguishedNameOfOpenSslSubjectToStringAndBack()
    {
        MakeChain();
        var ca = new Certificate(File.ReadAllBytes(F("ca.der")));
        DistinguishedName subject = ca.c_NEA();
        // The subject was given to openssl as C, O, CN; ToString lists the components in the
        // reverse order, CN first.
        Assert.Equal("CN=Test CA, O=Test Org, C=US", subject.ToString());
        // The encoding must match .NET's raw subject byte for byte, not just the text.
        Assert.Equal(new System.Security.Cryptography.X509Certificates.X509Certificate2(F("ca.der")).SubjectName.RawData, subject.ToArray());
        var copy = new DistinguishedName(subject.ToArray()).CreateCopy();
        Assert.Equal(subject.ToArray(), copy.ToArray());
        Assert.Equal(subject.ToString(), copy.ToString());
        Assert.Equal(new byte[] { 0x12, 0x34 }, new Certificate(File.ReadAllBytes(F("leaf.der"))).GetSerialNumber());
        // The outer SEQUENCE claims 5 content bytes but only one follows, so the truncated name
        // must throw.
        Assert.Throws<System.Security.Cryptography.CryptographicException>(() => new DistinguishedName(new byte[] { 0x30, 0x05, 0x31 }));
    }

    [Fact]
    public void ChainValidatorOnSelfSignedChain()
    {
        MakeChain();
        byte[] ca = File.ReadAllBytes(F("ca.der")), leaf = File.ReadAllBytes(F("leaf.der"));

        // With no trusted root given, even the self-signed CA alone is invalid and reports
        // UnknownCa.
        ValidationResult result = CertificateChainValidator.Validate(null, Chain(ca), null, VerificationFlags.None);
        Assert.False(result.Valid);
        Assert.Equal(CertificateVerificationStatus.UnknownCa, result.Status);
        // AllowUnknownCa makes the chain valid, but Status still records UnknownCa.
        result = CertificateChainValidator.Validate(null, Chain(leaf, ca), null, VerificationFlags.AllowUnknownCa);
        Assert.True(result.Valid);
        Assert.Equal(CertificateVerificationStatus.UnknownCa, result.Status);

        // The certificate passed first serves as the trusted root; "host.example" matches the
        // leaf's CN.
        Assert.True(CertificateChainValidator.Validate(new Certificate(ca), Chain(leaf), "host.example", VerificationFlags.None).Valid);
        result = CertificateChainValidator.Validate(new Certificate(ca), Chain(leaf), "other.example", VerificationFlags.None);
        Assert.Equal(CertificateVerificationStatus.CnNotMatch, result.Status);
        // A leaf without its issuer is an incomplete chain, allowed only with AllowUnknownCa.
        result = CertificateChainValidator.Validate(null, Chain(leaf), null, VerificationFlags.None);
        Assert.Equal(CertificateVerificationStatus.IncompleteChain | CertificateVerificationStatus.UnknownCa, result.Status);
        byte[] tampered = (byte[])leaf.Clone();
        // The last bytes of the DER are the signature, so flipping one bit must fail verification.
        tampered[tampered.Length - 1] ^= 1;
        Assert.False(CertificateChainValidator.Validate(new Certificate(ca), Chain(tampered), null, VerificationFlags.None).Valid);
    }

    [Fact]
    public void ChainValidatorChecksValidityPeriod()
    {
        MakeChain();
        // A minimal openssl ca configuration: an empty index database, serials starting at 01, and
        // a policy that asks only for a commonName.
        File.WriteAllText(F("ca.cnf"), "[ca]\ndefault_ca=c\n[c]\ndatabase=" + F("index") + "\nnew_certs_dir=" + dir + "\nserial=" + F("serial") + "\ndefault_md=sha256\npolicy=p\n[p]\ncommonName=supplied\n");
        File.WriteAllText(F("index"), "");
        File.WriteAllText(F("serial"), "01\n");
        // Self-signed with the leaf key over a fixed one-month window in the past, so it is
        // expired whenever the test runs.
        OpenSsl("ca -batch -config " + F("ca.cnf") + " -selfsign -keyfile " + F("leaf.key") + " -in " + F("leaf.csr") + " -startdate 20200101000000Z -enddate 20200201000000Z -out " + F("old.pem"));
        OpenSsl("x509 -in " + F("old.pem") + " -outform DER -out " + F("old.der"));
        byte[] ca = File.ReadAllBytes(F("old.der"));
        Assert.Equal(CertificateVerificationStatus.TimeNotValid, CertificateChainValidator.Validate(new Certificate(ca), Chain(ca), null, VerificationFlags.None).Status);
        Assert.True(CertificateChainValidator.Validate(new Certificate(ca), Chain(ca), null, VerificationFlags.IgnoreTimeNotValid).Valid);
    }

    [Fact]
    public void Pkcs10RequestFromOpenSslParsedAndVerified()
    {
        // The request carries an email and a DNS alternative name; only the email is expected
        // back.
        OpenSsl("req -new -newkey rsa:2048 -nodes -sha256 -subj \"/O=Test Org/CN=Requester\" -addext subjectAltName=email:me@example.com,DNS:host.example -keyout " + F("r.key") + " -out " + F("r.pem"));
        OpenSsl("req -in " + F("r.pem") + " -outform DER -out " + F("r.der"));
        byte[] der = File.ReadAllBytes(F("r.der"));

        // The decoder takes the PEM text here and plain DER below.
        var request = new Org.ValsaNor.CryptoLib.Pkcs.Pkcs10CertificationRequestDecoder(File.ReadAllBytes(F("r.pem")));
        Assert.Equal("CN=Requester, O=Test Org", request.SubjectDN.ToString());
        Assert.Equal(new[] { "me@example.com" }, request.GetSubjectAlternativeNames());
        Assert.Equal(SignatureHashAlgorithm.SHA256, request.SignatureHashAlgorithm);
        Assert.True(request.VerifySignature());
        // Re-export must reproduce openssl's DER exactly.
        Assert.Equal(der, request.ExportDER());

        der[der.Length - 1] ^= 1;
        Assert.False(new Org.ValsaNor.CryptoLib.Pkcs.Pkcs10CertificationRequestDecoder(der).VerifySignature());
        // A PEM header with no END line and a junk body must fail to decode.
        Assert.ThrowsAny<Exception>(() => new Org.ValsaNor.CryptoLib.Pkcs.Pkcs10CertificationRequestDecoder(System.Text.Encoding.ASCII.GetBytes("-----BEGIN NEW CERTIFICATE REQUEST-----\nAAAA\n")));
    }

    [Fact]
    public void CmsSignatureFromOpenSslVerifiedAndWrittenBackForOpenSsl()
    {
        OpenSsl("req -x509 -newkey rsa:2048 -nodes -sha256 -days 30 -subj /CN=Signer -keyout " + F("s.key") + " -out " + F("s.pem"));
        File.WriteAllText(F("msg.txt"), "Signed message text");
        // -nodetach embeds the content, so it can be read back from the message; -binary keeps its
        // bytes unchanged.
        OpenSsl("cms -sign -binary -nodetach -in " + F("msg.txt") + " -signer " + F("s.pem") + " -inkey " + F("s.key") + " -outform DER -out " + F("msg.p7"));
        byte[] encoded = File.ReadAllBytes(F("msg.p7"));

        var message = new c_CPA();
        message.c_LEA(encoded);
        Assert.Equal("Signed message text", System.Text.Encoding.ASCII.GetString(message.c_T2B.c_VYB));
        // The same signature is valid with true, but with false it fails on the signer's
        // self-signed certificate unless AllowUnknownCa is given.
        Assert.True(message.c_SHA(true, VerificationFlags.None).Valid);
        var result = message.c_SHA(false, VerificationFlags.None);
        Assert.Equal(SignatureCertificateVerificationStatus.CertificateNotValid, result.Status);
        Assert.Equal(CertificateVerificationStatus.UnknownCa, result.VerificationStatus);
        Assert.True(message.c_SHA(false, VerificationFlags.AllowUnknownCa).Valid);

        // c_CPA's own encoding of the message verifies with openssl.
        File.WriteAllBytes(F("out.p7"), message.c_WQA());
        // The signer is self-signed, so it is also the CA file; cms -verify prints the content on
        // standard output.
        Assert.Equal("Signed message text", OpenSsl("cms -verify -inform DER -in " + F("out.p7") + " -CAfile " + F("s.pem")));

        // The embedded content appears in plain text, so the search finds it; changing one byte of
        // it leaves the structure readable but breaks the signature.
        int at = System.Text.Encoding.ASCII.GetString(encoded).IndexOf("Signed message");
        encoded[at] ^= 1;
        message.c_LEA(encoded);
        Assert.Equal(SignatureCertificateVerificationStatus.InvalidSignature, message.c_SHA(true, VerificationFlags.None).Status);
    }

    [Fact]
    public void CrlFromOpenSslParsed()
    {
        MakeChain();
        OpenSsl("x509 -inform DER -in " + F("ca.der") + " -out " + F("ca.pem"));
        File.WriteAllText(F("ca.cnf"), "[ca]\ndefault_ca=c\n[c]\ndatabase=" + F("index") + "\ncrlnumber=" + F("crlnumber") + "\ndefault_md=sha256\n");
        // The revoked entry's serial, revocation time and reason are the values of the
        // RevokedCertificate built below.
        File.WriteAllText(F("index"), "R\t300101000000Z\t240102030405Z,keyCompromise\t1234\tunknown\t/CN=host.example\n");
        // CRL number 05 in hex, read back as 5.
        File.WriteAllText(F("crlnumber"), "05\n");
        OpenSsl("ca -gencrl -config " + F("ca.cnf") + " -keyfile " + F("ca.key") + " -cert " + F("ca.pem") + " -crldays 7 -out " + F("crl.pem"));
        OpenSsl("crl -in " + F("crl.pem") + " -outform DER -out " + F("crl.der"));
        byte[] der = File.ReadAllBytes(F("crl.der"));

        var crl = new Org.ValsaNor.CryptoLib.Pkcs.CertificateRevocationList(der);
        Assert.Equal("CN=Test CA, O=Test Org, C=US", crl.Issuer.ToString());
        Assert.Equal(5, crl.CrlNumber);
        // -crldays 7 puts NextUpdate exactly 7 days after ThisUpdate.
        Assert.Equal(7.0, (crl.NextUpdate - crl.ThisUpdate).TotalDays);
        Assert.Equal(SignatureHashAlgorithm.SHA256, crl.SignatureHashAlgorithm);
        Assert.Equal(1, crl.RevokedCertificates.Count);
        var revoked = new RevokedCertificate(new byte[] { 0x12, 0x34 }, new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), CertificateRevocationReason.KeyCompromise);
        // Compared through their encodings, so serial, time and reason must all match.
        Assert.Equal(c_BHA.c_WQA(revoked), c_BHA.c_WQA(crl.RevokedCertificates[0]));
        var key = (System.Security.Cryptography.RSACryptoServiceProvider)new System.Security.Cryptography.X509Certificates.X509Certificate2(F("ca.der")).PublicKey.Key;
        // .NET checks the CRL signature against the hash of the to-be-signed part.
        Assert.True(key.VerifyHash(crl.GetTbsHash(), System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA256"), crl.GetSignature()));
        Assert.Equal(der, crl.GetEncoded());
    }

    [Fact]
    public void CmsEnvelopeFromC_Q1BReadByOpenSsl()
    {
        var message = new c_Q1B(new SignedContent(System.Text.Encoding.ASCII.GetBytes("Enveloped message text")));
        // Encoding must throw until c_GEA has been called.
        Assert.Throws<System.Security.Cryptography.CryptographicException>(() => message.c_WQA());
        message.c_GEA();
        File.WriteAllBytes(F("env.p7"), message.c_WQA());
        Assert.Contains("des-ede3-cbc", OpenSsl("cms -cmsout -print -inform DER -in " + F("env.p7")));

        var loaded = new c_Q1B();
        loaded.c_LEA(File.ReadAllBytes(F("env.p7")));
        Assert.True(loaded.c_K3B);
        File.WriteAllBytes(F("env.bin"), loaded.c_T2B.c_VYB);
        byte[] iv = c_DGA.c_AFA(loaded.c_ZGB.Parameters).c_OMA;
        // The key comes from the sender's message and the IV from the algorithm parameters;
        // openssl enc strips the padding and yields the plain text.
        OpenSsl("enc -d -des-ede3-cbc -K " + BitConverter.ToString(message.c_C2B()).Replace("-", "") + " -iv " + BitConverter.ToString(iv).Replace("-", "") + " -in " + F("env.bin") + " -out " + F("env.txt"));
        Assert.Equal("Enveloped message text", File.ReadAllText(F("env.txt")));
        // Without a recipient the loaded message has no key; the sender's copy decrypts.
        Assert.Throws<System.Security.Cryptography.CryptographicException>(() => loaded.c_CEA());
        message.c_CEA();
        Assert.Equal("Enveloped message text", System.Text.Encoding.ASCII.GetString(message.c_T2B.c_VYB));
    }
}
