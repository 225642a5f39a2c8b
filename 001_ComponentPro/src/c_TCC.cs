/*
 * Parses the signed public key and challenge structure that its error messages call SPKAC, and
 * checks it against an expected challenge. The constructor hands itself to c_MEA.c_LEA, which
 * drives the c_WGA callbacks: c_ZGA supplies a fresh holder for each child, and c_T0 requires all
 * three children before decoding the inner bytes into publicKeyAndChallenge. c_SHA relies on every
 * field those callbacks fill, so it needs a completed parse.
 */
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;
using ComponentPro.Security.Certificates;

class c_TCC : c_WGA
{
    c_LDA encodedPublicKeyAndChallenge;
    c_W9B publicKeyAndChallenge;

    c_FFA signature;
    AlgorithmIdentifier signatureAlgorithm;

    public c_TCC(byte[] data)
    {
        c_MEA.c_LEA(this, data);
    }

    void c_WGA.c_YGA(c_XGA tag, bool isExplicit, int tagNo)
    {
        c_MEA.c_ARA(c_XGA.c_ZQA, tag, isExplicit);
    }

    c_WGA c_WGA.c_ZGA(c_XGA tag, bool isExplicit, int tagNo)
    {
        // tagNo 0 is the encoded inner block, 1 the signature algorithm and 2 the signature; any
        // other tagNo gets null.
        switch (tagNo)
        {
            case 0:
                encodedPublicKeyAndChallenge = new c_LDA();
                return encodedPublicKeyAndChallenge;
            case 1:
                signatureAlgorithm = new AlgorithmIdentifier();
                return signatureAlgorithm;
            case 2:
                signature = new c_FFA();
                return signature;
        }
        return null;
    }

    void c_WGA.c_T0()
    {
        if (encodedPublicKeyAndChallenge == null)
            throw new CryptographicException("Public key and challenge not found in SPKAC.");

        if (signatureAlgorithm == null)
            throw new CryptographicException("Signature algorithm not found in SPKAC.");

        if (signature == null)
            throw new CryptographicException("Signature not found in SPKAC.");

        publicKeyAndChallenge = new c_W9B();
        // The raw bytes are kept in encodedPublicKeyAndChallenge and decoded into a separate
        // object, so the exact bytes stay available for hashing in c_SHA.
        c_MEA.c_LEA(publicKeyAndChallenge, encodedPublicKeyAndChallenge.c_OMA);
    }

    void c_WGA.c_AHA(byte[] buffer, int offset, int count)
    {

    }

    void c_WGA.c_FHA(c_BHA writer)
    {
        writer.c_CRA(new c_WGA[]{
            encodedPublicKeyAndChallenge, signatureAlgorithm, signature
        });
    }

    public bool c_SHA(string challenge)
    {
        SignatureHashAlgorithm hashAlg = signatureAlgorithm.c_PVA();
        AlgorithmIdentifier hashAlgorithm = AlgorithmIdentifier.c_KQB(hashAlg);
        c_HMB hasher =  hashAlgorithm.c_QQB();
        if (hasher == null)
            throw new CryptographicException("Unsupported hash algorithm.");

        // The hash covers the inner block exactly as it was received, not a re-encoding of
        // publicKeyAndChallenge.
        byte[] hash = hasher.c_TMB(encodedPublicKeyAndChallenge.c_OMA);
        using (c_KDA signer = new c_KDA())
        {
            signer.c_RDA(publicKeyAndChallenge.c_XTB);            
            // A failed signature check returns false before the challenge is compared.
            if (!signer.c_THA(hash, hashAlg, signature.c_OMA))
                return false;
        }
        // String == is ordinal and case-sensitive, so the challenge must match c_Y9B exactly.
        return (publicKeyAndChallenge.c_Y9B == challenge);

    }
}
