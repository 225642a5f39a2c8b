/*
 * Reads and writes a sequence made of an optional leading c_AEA, an AlgorithmIdentifier, a c_LYB
 * issuer, a c_GAC for thisUpdate, an optional c_GAC for nextUpdate and a c_AXB collection, plus a
 * c_MDA collection wrapped in c_HUA under child index 65536. The two optional members shift the
 * positions after them, so c_ZGA maps child indexes through indexOffset, which c_YGA resets to 0
 * at the start of each read. c_T0 requires the algorithm, issuer and thisUpdate. c_FHA writes the
 * members back in the same order and leaves out absent or empty ones.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

internal class c_YWB : c_WGA {
    private c_MDA extensions = new c_MDA();
    private c_LYB issuer;
    private c_AXB revokedCertificates = new c_AXB();
    private c_GAC nextUpdate;
    private c_GAC thisUpdate;
    private c_AEA version;
    /// <summary>
    /// Counts the optional children seen so far (version, nextUpdate); c_ZGA subtracts it from the
    /// raw index.
    /// </summary>
    private int indexOffset;
    private ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier signatureAlgorithm;

    internal c_YWB() {
    }

    /// <summary>
    /// Always sets version to c_AEA(1), so c_FHA writes it; the revoked collection and extensions
    /// start empty.
    /// </summary>
    internal c_YWB(c_G6 issuerName, ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier algorithm, DateTime thisUpdateTime, DateTime nextUpdateTime) {
        this.version = new c_AEA(1);
        this.signatureAlgorithm = algorithm;
        this.issuer = new c_LYB(issuerName.c_NEA());
        this.thisUpdate = new c_GAC(thisUpdateTime);
        this.nextUpdate = new c_GAC(nextUpdateTime);
    }

    void c_WGA.c_YGA(c_XGA tag, bool constructed, int index) {
        c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
        this.indexOffset = 0;
    }

    c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index) {
        if (index >= 65536 && index == 65536)
            return new c_HUA(this.extensions, 0);
        // Example with version present: indexes 0 to 3 give version, algorithm, issuer and
        // thisUpdate. Index 4 with tag c_RRB or c_SRB becomes nextUpdate and raises the offset to
        // 2, so index 5 with tag c_ZQA reaches case 3 again and becomes the c_AXB.
        switch (index - this.indexOffset) {
            case 0:
                // Version is accepted only as the very first child and only with tag c_TRB;
                // otherwise position 0 is the algorithm.
                if (this.indexOffset == 0 && tag == c_XGA.c_TRB) {
                    this.version = new c_AEA();
                    this.indexOffset = 1;
                    return this.version;
                }
                this.signatureAlgorithm = new ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier();
                return this.signatureAlgorithm;
            case 1:
                this.issuer = new c_LYB();
                return this.issuer;
            case 2:
                this.thisUpdate = new c_GAC();
                return this.thisUpdate;
            case 3:
                if (tag == c_XGA.c_RRB || tag == c_XGA.c_SRB) {
                    // A second time value is not taken, so once nextUpdate is set only a c_ZQA tag
                    // is accepted at this position.
                    if (this.nextUpdate == null) {
                        this.nextUpdate = new c_GAC();
                        this.indexOffset++;
                        return this.nextUpdate;
                    }
                }
                if (tag == c_XGA.c_ZQA) {
                    this.revokedCertificates = new c_AXB();
                    return this.revokedCertificates;
                }
                return null;
            default:
                return null;
        }
    }

    void c_WGA.c_T0() {
        if (this.signatureAlgorithm == null)
            throw new CryptographicException("Signature not found in certificate.");
        if (this.issuer == null)
            throw new CryptographicException("Issuer algorithm not found in certificate.");
        if (this.thisUpdate == null)
            throw new CryptographicException("Update time not found in certificate.");
    }

    void c_WGA.c_AHA(byte[] data, int offset, int count) {
    }

    void c_WGA.c_FHA(c_BHA writer) {
        ArrayList arrayList = new ArrayList();
        if (this.version != null)
            arrayList.Add(this.version);
        arrayList.Add(this.signatureAlgorithm);
        arrayList.Add(this.issuer);
        arrayList.Add(this.thisUpdate);
        if (this.nextUpdate != null)
            arrayList.Add(this.nextUpdate);
        // Field initializers and c_ZGA keep revokedCertificates and extensions non-null, so Count
        // is read without a null check.
        if (this.revokedCertificates.Count > 0)
            arrayList.Add(this.revokedCertificates);
        if (this.extensions.Count > 0)
            arrayList.Add(new c_HUA(this.extensions, 0));
        writer.c_AJB(c_XGA.c_ZQA, arrayList);
    }

    public c_MDA Extensions {
        get {
            return this.extensions;
        }
    }

    public ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier SignatureAlgorithm {
        get {
            return this.signatureAlgorithm;
        }
    }

    public ComponentPro.Security.Certificates.DistinguishedName Issuer {
        get {
            return this.issuer.c_OMA;
        }
    }

    public DateTime ThisUpdate {
        get {
            return this.thisUpdate.c_SAC();
        }
    }

    public DateTime NextUpdate {
        get {
            // Without nextUpdate, the result is exactly one day (24 hours) after thisUpdate.
            if (this.nextUpdate == null)
                return this.thisUpdate.c_SAC().AddDays(1.0);
            else
                return this.nextUpdate.c_SAC();
        }
    }

    public c_AXB RevokedCertificates {
        get {
            return this.revokedCertificates;
        }
    }
}
