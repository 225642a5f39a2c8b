/*
 * Holds an RSA public key as modulus and exponent, converts it to and from RSAParameters, and
 * takes part in the c_WGA decode and write callbacks.
 */
using System.Security.Cryptography;

class c_XFA : c_WGA
{
    bool hasExponent;
    readonly c_AEA exponent = new c_AEA();
    readonly c_AEA modulus = new c_AEA();

    public c_XFA()
    {

    }

    public c_XFA(RSAParameters parameters)
    {
        //n and e
        modulus = new c_AEA(parameters.Modulus, false);
        exponent = new c_AEA(parameters.Exponent, false);
    }

    public RSAParameters c_YFA()
    {
        // Both values pass through c_AEA.TrimLeadingZeros before being returned.
        return new RSAParameters()
        {
            Modulus = c_AEA.TrimLeadingZeros(modulus.c_OMA),
            Exponent = c_AEA.TrimLeadingZeros(exponent.c_OMA)
        };
    }

    void c_WGA.c_YGA(c_XGA tag, bool isExplicit, int tagNo)
    {
        c_MEA.c_ARA(c_XGA.c_ZQA, tag, isExplicit);
    }

    c_WGA c_WGA.c_ZGA(c_XGA tag, bool isExplicit, int tagNo)
    {
        // Decoding fills the existing modulus and exponent objects; only reaching the exponent
        // sets hasExponent, which c_T0 requires, so input holding only a modulus is rejected.
        switch (tagNo)
        {
            case 0:
                return modulus;
            case 1:
                hasExponent = true;
                return exponent;
        }
        return null;
    }

    void c_WGA.c_T0()
    {
        if (!hasExponent)
            throw new CryptographicException("Invalid RsaPublicKey.");
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {

    }

    public void c_FHA(c_BHA writer)
    {
        // Modulus is written before exponent, the same order c_ZGA reads them.
        writer.c_CRA(new c_WGA[] { modulus, exponent });
    }
}
