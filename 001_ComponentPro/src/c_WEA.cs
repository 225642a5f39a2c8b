/*
 * Holds the three DSA domain values p, q and g. They are read as children 0, 1 and 2 and written
 * in that same order. c_WDA turns them into DSAParameters after passing each through
 * c_AEA.TrimLeadingZeros.
 */
using ComponentPro;
using ComponentPro.IO;
using ComponentPro.Security.Cryptography;
using System.Security.Cryptography;

internal class c_WEA : c_WGA
{
    private bool complete;
    private readonly c_AEA g = new c_AEA();
    private readonly c_AEA p = new c_AEA();
    private readonly c_AEA q = new c_AEA();

    internal c_WEA()
    {
    }

    internal c_WEA(c_AEA p, c_AEA q, c_AEA g)
    {
        this.p = p;
        this.q = q;
        this.g = g;
    }

    public DSAParameters c_WDA()
    {
        return new DSAParameters { P = c_AEA.TrimLeadingZeros(this.p.c_OMA), Q = c_AEA.TrimLeadingZeros(this.q.c_OMA), G = c_AEA.TrimLeadingZeros(this.g.c_OMA) };
    }

    void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
    {
        c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
    }

    c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
    {
        switch (index)
        {
            case 0:
                return this.p;

            case 1:
                return this.q;

            // Only reaching the third child marks the set complete. c_T0 throws if g was never
            // requested, so input with fewer than three children is rejected.
            case 2:
                this.complete = true;
                return this.g;
        }
        return null;
    }

    void c_WGA.c_T0()
    {
        if (!this.complete)
        {
            throw new CryptographicException("Invalid DssParms.");
        }
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {
    }

    public void c_FHA(c_BHA writer)
    {
        writer.c_CRA(new c_WGA[] { this.p, this.q, this.g });
    }
}
