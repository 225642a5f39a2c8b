/*
 * Wraps one asymmetric key (RSA, DSA or the c_GXA Diffie-Hellman type) behind a single object that
 * loads or generates the key and then decrypts, encrypts, signs, verifies and exports with it.
 * Loading goes through a CreateAlgorithm overload, which tries the platform CSP first and falls
 * back to a managed class when the CSP rejects the key or is unusable, unless FIPS-only mode
 * forbids that. Whether each CSP is usable is cached in static fields under SyncRoot, so a refused
 * probe is not repeated. Every key-loading method releases the previous key first, and CheckState
 * blocks all work after Dispose and key-needing calls before a key exists. The global alias lets
 * other files name this class SignatureProvider.
 */
global using SignatureProvider = c_KDA;

using System;
using System.Security.Cryptography;


using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member



internal class c_KDA : IDisposable
{
    /// <summary>
    /// Guards the static CSP-usability caches and machine-key-store snapshots, which any thread
    /// creating a key may read and write.
    /// </summary>
    private static readonly object SyncRoot = new object();

    private AsymmetricAlgorithm _algorithm;

    /// <summary>
    /// True when the loaded key lacks its private parts; c_CFA refuses to export in that case.
    /// </summary>
    private bool _publicOnly;

    /// <summary>
    /// Tri-state cache: null means not yet probed, true means the CSP may be tried, false means go
    /// straight to the managed class.
    /// </summary>
    private static bool? s_dhCspUsable;

    private bool _disposed;

    private static bool? s_dsaCspUsable;

    /// <summary>
    /// Last seen UseMachineKeyStore value; when it changes, the cached DSA answer is dropped
    /// because it was measured under the other key store.
    /// </summary>
    private static bool s_dsaMachineKeyStore;

    /// <summary>
    /// Decides whether ReleaseAlgorithm calls Clear on the wrapped instance; it is false for an
    /// algorithm handed to c_PDA with ownsAlgorithm false.
    /// </summary>
    private bool _ownsAlgorithm;

    private static bool? s_rsaCspUsable;

    private static bool s_rsaMachineKeyStore;

    private c_YWA _keyAlgorithm;


    /// <summary>
    /// requireKey false lets loaders and generators run on an empty wrapper; they still fail after
    /// Dispose.
    /// </summary>
    private void CheckState(bool requireKey)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }

        if (requireKey && _algorithm == null)
        {
            throw new CryptographicException("No key has been generated yet.");
        }
    }

    private static bool HasPrivateKey(DiffieHellmanParameters parameters)
    {
        return parameters.X != null && parameters.X.Length > 0;
    }

    private static bool HasPrivateKey(DSAParameters parameters)
    {
        return parameters.X != null && parameters.X.Length > 0;
    }

    /// <summary>
    /// An RSA key counts as private only when D, P and Q are all non-empty, so parameters with D
    /// but no primes are treated as public-only.
    /// </summary>
    private static bool HasPrivateKey(RSAParameters parameters)
    {
        bool hasD = parameters.D != null && parameters.D.Length > 0;
        bool hasP = parameters.P != null && parameters.P.Length > 0;
        bool hasQ = parameters.Q != null && parameters.Q.Length > 0;
        return hasP && hasQ && hasD;
    }

    private static RSA CreateAlgorithm(RSAParameters parameters)
    {
        RSA rsa = null;
        bool? cspUsable;
        lock (SyncRoot)
        {
            // The store setting is snapshotted under the lock so the cache reset and the read of
            // s_rsaCspUsable see one consistent value.
            bool machineKeyStore = RSACryptoServiceProvider.UseMachineKeyStore;
            if (s_rsaMachineKeyStore != machineKeyStore)
            {
                s_rsaCspUsable = null;
            }

            s_rsaMachineKeyStore = machineKeyStore;
            cspUsable = s_rsaCspUsable;
        }

        // The CSP is tried when the cache is null (unknown) or true; only a cached false skips it.
        if (!(cspUsable != null && !(bool)cspUsable))
        {
            bool imported = false;
            try
            {
                rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(parameters);
                cspUsable = true;
                imported = true;
            }
            catch (CryptographicException)
            {
                // A CryptographicException means the CSP ran but refused this particular key, so
                // it stays marked usable and only this key goes to the managed fallback.
                cspUsable = true;
            }
            catch (System.Security.SecurityException)
            {
                // A SecurityException means the CSP cannot be used in this environment at all;
                // caching false makes later imports skip the probe.
                cspUsable = false;
            }

            if (cspUsable != null)
            {
                lock (SyncRoot)
                {
                    s_rsaCspUsable = cspUsable;
                }
            }

            if (imported)
            {
                return rsa;
            }
        }

        // Reached when the CSP is ruled out or refused the key; the managed class is the only
        // option left.
        if (SecuritySettings.FipsAlgorithmsOnly)
        {
            throw new CryptographicException("RSA CSP not available or doesn't support this key size, and managed RSA forbidden in FIPS-only mode."); // Must not localize.
        }

        // Managed RSA used whenever the CSP path did not return a key.
        rsa = new c_ZWA();
        rsa.ImportParameters(parameters);
        return rsa;
    }

    private static DSA CreateAlgorithm(DSAParameters parameters)
    {
        DSA dsa = null;
        bool? cspUsable;
        lock (SyncRoot)
        {
            bool machineKeyStore = DSACryptoServiceProvider.UseMachineKeyStore;
            if (s_dsaMachineKeyStore != machineKeyStore)
            {
                s_dsaCspUsable = null;
            }

            s_dsaMachineKeyStore = machineKeyStore;
            cspUsable = s_dsaCspUsable;
            // With no cached answer, c_HB.c_CD forces the CSP to be treated as usable, otherwise a
            // false from c_AXA.IsCspAvailable() rules it out without probing.
            if (!(cspUsable != null))
            {
                if (c_HB.c_CD)
                {
                    cspUsable = s_dsaCspUsable = true;
                }
                else if (!c_AXA.IsCspAvailable())
                {
                    cspUsable = s_dsaCspUsable = false;
                }
            }
        }

        if (!(cspUsable != null && !(bool)cspUsable))
        {
            // The parameters are replaced by the output of c_CXA.c_DXA, and those same replaced
            // parameters reach the managed fallback if the CSP refuses them.
            parameters = c_CXA.c_DXA(parameters);
            // Key size comes from P's significant byte count; 128 significant bytes give 1024
            // bits.
            int keyBits = c_AEA.GetSignificantLength(parameters.P) * 8;
            dsa = new DSACryptoServiceProvider();
            var useCsp = true;
            // A size outside LegalKeySizes still goes to the CSP if it is above 1024, at most 2048
            // and a multiple of 64: 2048 bits qualifies, while 2000 bits (2000 % 64 = 16) goes to
            // the managed class.
            if (!SecuritySettings.IsLegalSize(dsa.LegalKeySizes, keyBits))
            {
                useCsp = false;
                if (keyBits > 1024 && keyBits <= 2048 && keyBits % 64 == 0)
                {
                    // .NET Framework 3.5 supports and verifies these keys.
                    // Curiously earlier framework versions don't.
                    useCsp = true;
                }
            }

            if (useCsp)
            {
                bool imported = false;
                try
                {
                    dsa.ImportParameters(parameters);
                    cspUsable = true;
                    imported = true;
                }
                catch (CryptographicException)
                {
                    cspUsable = true;
                }
                catch (System.Security.SecurityException)
                {
                    cspUsable = false;
                }

                if (cspUsable != null)
                {
                    lock (SyncRoot)
                    {
                        s_dsaCspUsable = cspUsable;
                    }
                }

                if (imported)
                {
                    return dsa;
                }
            }
        }

        if (SecuritySettings.FipsAlgorithmsOnly)
        {
            throw new CryptographicException("DSA CSP not available or doesn't support this key size, and managed DSA forbidden in FIPS-only mode."); // Must not localize.
        }

        dsa = new c_CXA();
        dsa.ImportParameters(parameters);
        return dsa;
    }

    private static c_GXA CreateAlgorithm(DiffieHellmanParameters parameters)
    {
        c_GXA dh = null;
        bool? cspUsable;
        lock (SyncRoot)
        {
            cspUsable = s_dhCspUsable;
            if (!(cspUsable != null))
            {
                // Unlike the DSA path, c_HB.c_CD here rules the CSP out rather than forcing it on.
                if (c_HB.c_CD || !c_AXA.IsCspAvailable())
                {
                    cspUsable = s_dhCspUsable = false;
                }
            }
        }

        // Checked after the cache read but before either path, so a missing modulus fails the same
        // way whether or not the CSP would be used.
        if (parameters.P == null)
        {
            throw new CryptographicException("Missing prime modulus.");
        }

        if (!(cspUsable != null && !(bool)cspUsable))
        {
            // Need to make some sanity checks before using Diffie-Hellman CSP due to bugs in it.
            byte[] p = c_AEA.TrimLeadingZeros(parameters.P);
            // Leading zero bytes are trimmed first, so pBits reflects the modulus' byte length,
            // not the array's.
            int pBits = p.Length * 8;
            int secretBits = 0;
            if (parameters.G != null)
            {
                // Despite its name, secretBits holds G's significant byte count, and it is
                // compared below against P's byte count.
                secretBits = c_AEA.GetSignificantLength(parameters.G);
            }

            bool useManaged = false;

            // CAPI constrains lengths to 512..4096 bits in 64-bit steps, but let's make a looser check here.
            int maxBits = c_AXA.c_HXA() ? 4096 : 1024;

            // Any one failed check sends the key to the managed class: a 1040-bit P fails 1040 %
            // 64 = 16; a 1024-bit P whose first byte is 0x7F fails the top-bit test; a G with more
            // significant bytes than P fails the last test.
            if (pBits > maxBits)
            {
                useManaged = true;

            }
            else if (pBits % 64 != 0)
            {
                useManaged = true;
            }
            else if ((p[0] & 128) == 0)
            {
                useManaged = true;

            }
            else if (secretBits > p.Length)
            {
                useManaged = true;
            }

            if (!useManaged)
            {
                bool imported = false;
                try
                {
                    // Note: Internally constructs a Diffie-Hellman CSP provider. Random parameters (and the keypair) may be generated, which takes a while.
                    dh = new c_JXA();
                    dh.c_KXA(parameters);
                    cspUsable = true;
                    imported = true;
                }
                catch (CryptographicException)
                {
                    cspUsable = true;
                }
                catch (System.Security.SecurityException)
                {
                    cspUsable = false;
                }

                if (cspUsable != null)
                {
                    lock (SyncRoot)
                    {
                        s_dhCspUsable = cspUsable;
                    }
                }

                // Reaching here means the CSP accepted the parameters; otherwise execution falls
                // through to the managed path.
                if (imported)
                {
                    return dh;
                }
            }
        }

        if (SecuritySettings.FipsAlgorithmsOnly)
        {
            throw new CryptographicException("Diffie-Hellman CSP not available or doesn't support this key size, and managed Diffie-Hellman forbidden in FIPS-only mode."); // Must not localize.
        }

        // Managed Diffie-Hellman, used for every key the CSP path did not return.
        dh = new c_MXA();
        dh.c_KXA(parameters);
        return dh;
    }


    /// <summary>
    /// Wraps an already created algorithm without importing anything; type tests run RSA, then DSA,
    /// then c_GXA. _publicOnly stays at its default false, so c_CFA will attempt a private export.
    /// </summary>
    public static c_KDA c_PDA(AsymmetricAlgorithm algorithm, bool ownsAlgorithm)
    {
        if (algorithm == null)
        {
            throw new ArgumentNullException("algorithm");
        }

        c_YWA keyAlgorithm;
        if (algorithm is RSA)
        {
            keyAlgorithm = c_YWA.c_OXA;
        }
        else if (algorithm is DSA)
        {
            keyAlgorithm = c_YWA.c_NXA;
        }
        else if (algorithm is c_GXA)
        {
            keyAlgorithm = c_YWA.c_LXA;
        }
        else
        {
            throw new CryptographicException("Unsupported key algorithm.");
        }

        return new c_KDA { _keyAlgorithm = keyAlgorithm, _algorithm = algorithm, _ownsAlgorithm = ownsAlgorithm };
    }


    /// <summary>
    /// RSA CSP keys decrypt with PKCS#1 v1.5 padding (the false argument turns OAEP off); other RSA
    /// instances go to c_ZWA.c_CEA, c_GXA keys to c_QXA, and DSA keys throw.
    /// </summary>
    public byte[] c_CEA(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException("rgb");
        }

        CheckState(true);
        RSA rsaKey = _algorithm as RSA;
        if (rsaKey != null)
        {
            RSACryptoServiceProvider rsa = rsaKey as RSACryptoServiceProvider;
            if (rsa != null)
            {
                return rsa.Decrypt(data, false);
            }
            else
            {
                return c_ZWA.c_CEA(rsaKey, data);
            }
        }

        c_GXA dh = _algorithm as c_GXA;
        if (dh == null)
        {
            throw new CryptographicException("Decryption is not supported for this algorithm.");
        }

        return dh.c_QXA(data, false);
    }


    /// <summary>
    /// Repeat calls do nothing; after the first, CheckState makes every operation throw
    /// ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            ReleaseAlgorithm();
            _disposed = true;
        }
    }


    /// <summary>
    /// Mirrors c_CEA for RSA; for a c_GXA key the input must be empty and the result is whatever
    /// its c_ZEA returns, while DSA keys throw.
    /// </summary>
    public byte[] c_GEA(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException("rgb");
        }

        CheckState(true);
        RSA rsaKey = _algorithm as RSA;
        if (rsaKey != null)
        {
            RSACryptoServiceProvider rsa = rsaKey as RSACryptoServiceProvider;
            if (rsa != null)
            {
                return rsa.Encrypt(data, false);
            }
            else
            {
                return c_ZWA.c_GEA(rsaKey, data);
            }
        }

        c_GXA dh = _algorithm as c_GXA;
        if (dh == null)
        {
            throw new CryptographicException("Encryption is not supported for this algorithm.");
        }

        if (data.Length != 0)
        {
            throw new CryptographicException("This algorithm only accepts empty data.");
        }

        return dh.c_ZEA();
    }


    /// <summary>
    /// Clears only an owned instance but always drops the reference, so a caller-owned algorithm
    /// stays usable after this wrapper lets go of it.
    /// </summary>
    private void ReleaseAlgorithm()
    {
        if (_algorithm != null && _ownsAlgorithm)
        {
            _algorithm.Clear();
        }

        _ownsAlgorithm = false;
        _algorithm = null;
    }


    /// <summary>
    /// Static; builds a c_JXA of the given size and returns its exported parameters without
    /// touching any wrapper.
    /// </summary>
    public static DiffieHellmanParameters c_DZA(int keySize)
    {
        c_GXA dh = new c_JXA(keySize);
        return dh.c_SXA(false);
    }


    /// <summary>
    /// The old key is released before generation, so a failed generation leaves the wrapper with no
    /// key.
    /// </summary>
    public void c_FZA(c_YWA keyAlgorithm, int keySize)
    {
        CheckState(false);
        ReleaseAlgorithm();
        switch (keyAlgorithm)
        {
            case c_YWA.c_OXA:
                {
                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize);
                    // The exported parameters are discarded; the call makes the provider create
                    // its key pair now rather than on first use.
                    rsa.ExportParameters(true);
                    _algorithm = rsa;
                    _ownsAlgorithm = true;
                    _keyAlgorithm = keyAlgorithm;
                }
                return;
            case c_YWA.c_NXA:
                {
                    DSACryptoServiceProvider dsa = new DSACryptoServiceProvider(keySize);
                    dsa.ExportParameters(true);
                    _algorithm = dsa;
                    _ownsAlgorithm = true;
                    _keyAlgorithm = keyAlgorithm;
                }
                return;
            case c_YWA.c_LXA:
                {
                    DiffieHellmanParameters dh = new DiffieHellmanParameters();
                    // Only 1024 and 2048 are accepted, each with generator 2 and a prime supplied
                    // by c_GXA; the parameters then go through the normal Diffie-Hellman import
                    // path.
                    switch (keySize)
                    {
                        case 1024:
                            {
                                dh.G = new byte[] { 2 };
                                dh.P = c_GXA.c_TXA();
                            }
                            break;
                        case 2048:
                            {
                                dh.G = new byte[] { 2 };
                                dh.P = c_GXA.c_UXA();
                            }
                            break;
                        default:
                            {
                                throw new CryptographicException("Unsupported key size.");
                            }
                    }

                    c_RDA(dh);
                    _keyAlgorithm = keyAlgorithm;
                }
                return;
            default:
                throw new CryptographicException("Key generation for this algorithm is not supported.");
        }
    }


    /// <summary>
    /// Returns null for CSP keys not persisted in the container; every other case, including a
    /// managed key or no key, is delegated to c_G6.c_XDA.
    /// </summary>
    public CspParameters c_GZA()
    {
        RSACryptoServiceProvider rsa = _algorithm as RSACryptoServiceProvider;
        if (rsa != null && rsa.PersistKeyInCsp == false)
        {
            return null;
        }

        DSACryptoServiceProvider dsa = _algorithm as DSACryptoServiceProvider;
        if (dsa != null && dsa.PersistKeyInCsp == false)
        {
            return null;
        }

        return c_G6.c_XDA(_algorithm);
    }


    /// <summary>
    /// Exports private RSA or DSA parameters wrapped in c_QDA; Diffie-Hellman keys throw here.
    /// </summary>
    public c_QDA c_CFA()
    {
        CheckState(true);
        if (_publicOnly)
        {
            throw new CryptographicException("Private key is not available.");
        }

        RSA rsa = _algorithm as RSA;
        if (rsa != null)
        {
            return new c_QDA(rsa.ExportParameters(true));
        }

        DSA dsa = _algorithm as DSA;
        if (dsa == null)
        {
            throw new CryptographicException("Not supported for this key algorithm.");
        }

        return new c_QDA(dsa.ExportParameters(true));
    }


    /// <summary>
    /// Public-only counterpart of c_CFA, wrapped in c_VXA; works even when _publicOnly is true.
    /// </summary>
    public c_VXA c_ZEA()
    {
        CheckState(true);
        RSA rsa = _algorithm as RSA;
        if (rsa != null)
        {
            return new c_VXA(rsa.ExportParameters(false));
        }

        DSA dsa = _algorithm as DSA;
        if (dsa == null)
        {
            throw new CryptographicException("Not supported for this key algorithm.");
        }

        return new c_VXA(dsa.ExportParameters(false));
    }


    /// <summary>
    /// Dispatches on the key's algorithm, then forces _publicOnly true regardless of what the inner
    /// overload derived from the parameters.
    /// </summary>
    public void c_RDA(c_VXA key)
    {
        CheckState(false);
        switch (key.c_XJA.c_WXA())
        {
            case KeyAlgorithm.RSA:
                {
                    c_RDA(key.c_VDA());
                }
                break;
            case KeyAlgorithm.DSA:
                {
                    c_RDA(key.c_WDA());
                }
                break;
            default:
                throw new CryptographicException("Unsupported key algorithm.");
        }

        _publicOnly = true;
    }


    /// <summary>
    /// Same dispatch as the c_VXA overload, but forces _publicOnly false afterwards.
    /// </summary>
    public void c_RDA(c_QDA key)
    {
        CheckState(false);
        switch (key.c_XJA.c_WXA())
        {
            case KeyAlgorithm.RSA:
                {
                    c_RDA(key.c_VDA());
                }
                break;
            case KeyAlgorithm.DSA:
                {
                    c_RDA(key.c_WDA());
                }
                break;
            default:
                throw new CryptographicException("Unsupported key algorithm.");
        }

        _publicOnly = false;
    }


    /// <summary>
    /// Release happens before creation, so if CreateAlgorithm throws the wrapper is left empty and
    /// later key-needing calls report that no key exists.
    /// </summary>
    public void c_RDA(RSAParameters parameters)
    {
        CheckState(false);
        ReleaseAlgorithm();
        _algorithm = CreateAlgorithm(parameters);
        _ownsAlgorithm = true;
        _keyAlgorithm = c_YWA.c_OXA;
        _publicOnly = !HasPrivateKey(parameters);
    }


    public void c_RDA(DSAParameters parameters)
    {
        CheckState(false);
        ReleaseAlgorithm();
        _algorithm = CreateAlgorithm(parameters);
        _ownsAlgorithm = true;
        _keyAlgorithm = c_YWA.c_NXA;
        _publicOnly = !HasPrivateKey(parameters);
    }


    /// <summary>
    /// _publicOnly here depends only on whether X is present, using the Diffie-Hellman
    /// HasPrivateKey overload.
    /// </summary>
    public void c_RDA(DiffieHellmanParameters parameters)
    {
        CheckState(false);
        ReleaseAlgorithm();
        _algorithm = CreateAlgorithm(parameters);
        _ownsAlgorithm = true;
        _keyAlgorithm = c_YWA.c_LXA;
        _publicOnly = !HasPrivateKey(parameters);
    }


    /// <summary>
    /// RSA keys go to SecuritySettings.RSAEncryptOaepPadded with the hash algorithm's enum name;
    /// DSA keys accept only SHA-1 and sign the given hash directly; c_GXA keys throw.
    /// </summary>
    public byte[] c_BOA(byte[] hash, SignatureHashAlgorithm hashAlgorithm)
    {
        if (hash == null)
        {
            throw new ArgumentNullException("hash");
        }

        CheckState(true);
        RSA rsa = _algorithm as RSA;
        if (rsa != null)
        {
            return ComponentPro.Security.Cryptography.SecuritySettings.RSAEncryptOaepPadded(rsa, hash, hashAlgorithm.ToString(), true, null); // Must not localize.
        }

        DSA dsa = _algorithm as DSA;
        if (dsa == null)
        {
            throw new CryptographicException("Signature creation is not supported for this algorithm.");
        }

        if (hashAlgorithm != SignatureHashAlgorithm.SHA1)
        {
            throw new CryptographicException("Only SHA-1 hash algorithm is supported by DSA certificates.");
        }

        return dsa.CreateSignature(hash);
    }


    /// <summary>
    /// Uses the same dispatch and SHA-1-only rule for DSA as c_BOA; the RSA case is delegated to
    /// SecuritySettings.VerifyHash.
    /// </summary>
    public bool c_THA(byte[] hash, SignatureHashAlgorithm hashAlgorithm, byte[] signature)
    {
        if (hash == null)
        {
            throw new ArgumentNullException("hash");
        }

        if (signature == null)
        {
            throw new ArgumentNullException("signature");
        }

        CheckState(true);
        RSA rsa = _algorithm as RSA;
        if (rsa != null)
        {
            return ComponentPro.Security.Cryptography.SecuritySettings.VerifyHash(rsa, hash, hashAlgorithm.ToString(), signature); // Must not localize.

        }

        DSA dsa = _algorithm as DSA;
        if (dsa == null)
        {
            throw new CryptographicException("Signature verification is not supported for this algorithm.");
        }

        if (hashAlgorithm != SignatureHashAlgorithm.SHA1)
        {
            throw new CryptographicException("Only SHA-1 hash algorithm is supported by DSA certificates.");
        }

        return dsa.VerifySignature(hash, signature);
    }


    /// <summary>
    /// Not reset by Dispose or ReleaseAlgorithm, so it still reports the last loaded key type
    /// afterwards.
    /// </summary>
    public c_YWA c_MZA
    {
        get
        {
            return _keyAlgorithm;
        }
    }


    /// <summary>
    /// Exposes the wrapped instance directly; the wrapper may Clear it later if it owns it.
    /// </summary>
    internal AsymmetricAlgorithm c_TJA
    {
        get
        {
            return _algorithm;
        }
    }


    /// <summary>
    /// Skips CheckState, so it returns 0 both before a key is loaded and after Dispose instead of
    /// throwing.
    /// </summary>
    public int c_LZA
    {
        get
        {
            if (_algorithm == null)
            {
                return 0;
            }

            return _algorithm.KeySize;
        }
    }


    public bool c_NZA
    {
        get
        {
            return _publicOnly;
        }
    }
}
