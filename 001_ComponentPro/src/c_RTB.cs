/*
 * Holds two c_GAC values, which are built from DateTime in the constructor and turned back into
 * DateTime through c_SAC in c_JUB and c_KUB. When it is read, c_YGA checks the outer tag against
 * c_XGA.c_ZQA and c_ZGA supplies a fresh c_GAC for child index 0 or 1. c_T0 then throws if either
 * value is still missing, and c_FHA writes both in that order.
 */
using System;
using System.Security.Cryptography;

internal class c_RTB : c_WGA {
    private c_GAC notBefore;
    private c_GAC notAfter;

    internal c_RTB() {
    }

    internal c_RTB(DateTime notBeforeTime, DateTime notAfterTime) {
        this.notBefore = new c_GAC(notBeforeTime);
        this.notAfter = new c_GAC(notAfterTime);
    }

    void c_WGA.c_YGA(c_XGA tag, bool constructed, int index) {
        c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
    }

    /// <summary>
    /// Index 0 fills notBefore and index 1 fills notAfter; any later child gets null.
    /// </summary>
    c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index) {
        switch (index) {
            case 0:
                this.notBefore = new c_GAC();
                return this.notBefore;
            case 1:
                this.notAfter = new c_GAC();
                return this.notAfter;
            default:
                return null;
        }
    }

    void c_WGA.c_T0() {
        if (this.notBefore == null)
            throw new CryptographicException("Effective date not found in certificate.");
        if (this.notAfter == null)
            throw new CryptographicException("Expiration date not found in certificate.");
    }

    void c_WGA.c_AHA(byte[] data, int offset, int count) {
    }

    void c_WGA.c_FHA(c_BHA writer) {
        writer.c_CRA(new c_WGA[2] {
            this.notBefore,
            this.notAfter
        });
    }

    /// <summary>
    /// On an instance made by the parameterless constructor and never filled, this throws
    /// NullReferenceException.
    /// </summary>
    public DateTime c_JUB {
        get {
            return this.notBefore.c_SAC();
        }
    }

    public DateTime c_KUB {
        get {
            return this.notAfter.c_SAC();
        }
    }
}
