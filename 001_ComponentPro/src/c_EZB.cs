/*
 * Pairs a digest algorithm identifier with digest bytes, the pair its error messages call
 * DigestInfo. On reading, c_ZGA fills the two fields by child index and c_T0 then requires both.
 * On writing, c_FHA emits them in the same order, so the read and written layouts match.
 */
using ComponentPro;
using ComponentPro.IO;
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

internal class c_EZB : c_WGA
{
    private c_DGA digest;
    private AlgorithmIdentifier digestAlgorithm;

    public c_EZB()
    {
    }

    /// <summary>
    /// Builds the algorithm identifier from the OID, using the value from new c_ZPB().c_YQA() as
    /// its parameters, and wraps the digest bytes in a c_DGA.
    /// </summary>
    public c_EZB(ObjectIdentifier algorithmOid, byte[] digestValue)
    {
        this.digestAlgorithm = new AlgorithmIdentifier(algorithmOid, new c_ZPB().c_YQA());
        this.digest = new c_DGA(digestValue, false);
    }

    void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
    {
        c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
    }

    c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
    {
        switch (index)
        {
            // Child 0 becomes the algorithm and child 1 the digest; any other index gets null.
            case 0:
                this.digestAlgorithm = new AlgorithmIdentifier();
                return this.digestAlgorithm;

            case 1:
                this.digest = new c_DGA();
                return this.digest;
        }
        return null;
    }

    void c_WGA.c_T0()
    {
        if (this.digestAlgorithm == null)
        {
            throw new CryptographicException("Digest algorithm not found in DigestInfo.");
        }
        if (this.digest == null)
        {
            throw new CryptographicException("Digest not found in DigestInfo.");
        }
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {
    }

    public void c_FHA(c_BHA writer)
    {
        writer.c_CRA(new c_WGA[] { this.digestAlgorithm, this.digest });
    }

    public byte[] c_HZB
    {
        get
        {
            return this.digest.c_OMA;
        }
    }

    public ObjectIdentifier c_JZB
    {
        get
        {
            return this.digestAlgorithm.Oid;
        }
    }
}
