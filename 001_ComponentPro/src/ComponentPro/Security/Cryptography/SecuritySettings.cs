/*
 * Central factory and helper set for cryptography: it turns algorithm names into algorithm
 * objects, choosing between system CSP classes, types loaded by reflection from System.Core, and
 * managed classes. The choice depends on lazily computed, cached process-wide flags (FIPS policy,
 * machine key store, managed AES, CSP loader state), mostly guarded by one lock object. Name-based
 * factories all funnel into CreateAlgorithm, which calls _CreateInstance, which depends on
 * EnsureCspLoader. RSA signing and verifying use CSP internals through reflection when a special
 * hash id is needed, and otherwise fall back to RSAManaged. Also covers random bytes, byte-order
 * conversion, PEM decoding and bounded stream reading.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ComponentPro.Security.Cryptography
{
    /// <summary>
    /// Defines implementation of cryptographic services.
    /// </summary>
    public static class SecuritySettings
    {
        /// <summary>
        /// Full names passed to CreateAlgorithm may carry this namespace prefix, which is stripped;
        /// _CreateInstance puts it back to build CSP type names.
        /// </summary>
        private const string SystemCryptographyPrefix = "System.Security.Cryptography.";

        // CALG_RSA_SIGN
        private const int CalgRsaSign = 0x2400;

        /// <summary>
        /// Read by ForceManagedAes only the first time its cached value is computed, so changing it
        /// afterwards does not reset an already cached result.
        /// </summary>
        private static bool _mediumTrust;

        /// <summary>
        /// Assembly searched for "&lt;name&gt;CryptoServiceProvider" types: System.Core when it
        /// loads, otherwise the assembly of HashAlgorithm; once set it is never cleared, so the
        /// loading logic runs once.
        /// </summary>
        private static Assembly _cspLoader;
        /// <summary>
        /// True only when System.Core loaded; cleared permanently if creating an instance from it
        /// throws, which also makes _InitForceManagedAes treat the CSP as missing.
        /// </summary>
        private static bool _cspInitialized;
        /// <summary>
        /// Null until _certificatesOk first runs; then caches the validation result.
        /// </summary>
        private static bool? _certificatesInitialized;
        /// <summary>
        /// Null until _SHA256Available first probes; then caches whether the SHA256 CSP could be
        /// created.
        /// </summary>
        private static bool? _sha256Available;
        /// <summary>
        /// Null means not yet decided; set either by the public setter or by the lazy check in
        /// ForceManagedAes.
        /// </summary>
        private static bool? _forceManagedAes;
        /// <summary>
        /// Null until _isFipsPolicyEnforced probes MD5; then caches the result of that probe.
        /// </summary>
        private static bool? _isRestrictedMachine;
        /// <summary>
        /// Optional shared generator installed by SetRandomNumberGenerator; when null each caller
        /// gets a fresh system generator.
        /// </summary>
        private static RandomNumberGenerator _randomNumberGenerator;
        /// <summary>
        /// Null means follow the detected machine policy; the setter overrides it for the whole
        /// process.
        /// </summary>
        private static bool? _fipsAlgorithmsOnly;
        /// <summary>
        /// Cached outcome of the machine key store probe in UseMachineKeyStore.
        /// </summary>
        private static bool? _useMachineKeyStore;
        /// <summary>
        /// Value of RSACryptoServiceProvider.UseMachineKeyStore recorded when the probe ran; a
        /// differing current value makes the getter take the lock again.
        /// </summary>
        private static bool _wasUseMachineKeyStore;

        /// <summary>
        /// Gets or sets a value indicating whether medium trust mode is used.
        /// </summary>
        /// <value><c>true</c> if medium trust mode is used; otherwise, <c>false</c>.</value>
        public static bool MediumTrust
        {
            get { return _mediumTrust; }
            set { _mediumTrust = value; }
        }

        /// <summary>
        /// Loads System.Core for runtime major version 2 (the 3.5 build) or 4 under the shared
        /// lock. A failed load, or any other runtime version, leaves _cspInitialized false.
        /// _cspLoader falls back to the assembly that holds HashAlgorithm, so callers can rely on
        /// it being non-null after this call.
        /// </summary>
        private static void EnsureCspLoader()
        {
            lock (_lockObject)
            {
                if (_cspLoader == null)
                {
                    if (Environment.Version.Major == 2)
                    {
                        try
                        {
                            _cspLoader = Assembly.Load("System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                            _cspInitialized = true;
                        }
                        catch
                        {
                            _cspInitialized = false;
                        }
                    }
                    else if (Environment.Version.Major == 4)
                    {
                        try
                        {
                            _cspLoader = Assembly.Load("System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                            _cspInitialized = true;
                        }
                        catch
                        {
                            _cspInitialized = false;
                        }
                    }
                    else
                    {
                        _cspInitialized = false;
                    }

                    // Reached for failed loads and unknown runtimes alike; the null check also
                    // keeps later calls from entering the load block again.
                    if (_cspLoader == null)
                    {
                        _cspLoader = typeof(HashAlgorithm).Assembly;
                    }
                }
            }
        }

        /// <summary>
        /// Fills in or validates key and IV for a symmetric cipher, working in bits. A null key
        /// becomes blockSize/8 random bytes; a supplied key must match legalKeySizes, e.g. a
        /// 16-byte key is checked as 128 bits. An IV is needed only outside ECB: a null IV becomes
        /// ivSize/8 random bytes and a supplied one must be exactly ivSize bits. ECB always
        /// discards the IV by setting it to null.
        /// </summary>
        internal static void EnsureKeyAndIV(ref byte[] key, ref byte[] iv, int blockSize, int ivSize, CipherMode cipherMode, KeySizes[] legalKeySizes)
        {
            if (key == null)
            {
                key = CreateRandomBytes(blockSize / 8);
            }
            else if (!IsLegalSize(legalKeySizes, key.Length * 8))
            {
                throw new CryptographicException("Invalid key size.");
            }

            if (cipherMode != CipherMode.ECB)
            {
                if (iv == null)
                {
                    iv = CreateRandomBytes(ivSize / 8);
                }
                else if (iv.Length * 8 != ivSize)
                {
                    throw new CryptographicException("Invalid IV size.");
                }
            }
            else
            {
                iv = null;
            }
        }

        /// <summary>
        /// Creates an instance of the cryptographic algorithm with the specified name.
        /// </summary>
        /// <param name="name">The name of the algorithm.</param>
        /// <returns>An instance of cryptographic algorithm with the specified name.</returns>
        /// <remarks>
        /// This method does not perform validation of <paramref name="name"/> and if it contains
        /// an unexpected value, this method may return <c>null</c>.
        /// </remarks>
        public static object CreateAlgorithm(string name)
        {
            // The prefix is removed before the suffix checks, so
            // "System.Security.Cryptography.SHA1" resolves like "SHA1".
            if (name.StartsWith(SystemCryptographyPrefix, StringComparison.Ordinal))
            {
                name = name.Substring(SystemCryptographyPrefix.Length);
            }

            // A trailing "!" sets onlyApproved, which decides whether the FIPS-only branches below
            // still return an object.
            bool onlyApproved = name.EndsWith("!", StringComparison.OrdinalIgnoreCase);
            if (onlyApproved)
            {
                // TrimEnd drops every trailing '!', so "MD5!!" and "MD5!" are the same request.
                name = name.TrimEnd('!');
            }

            // A trailing "#" is checked after "!" is removed, so "RSA#!" sets both flags, while
            // "RSA!#" leaves "RSA!" and ends up at the default case, returning null.
            bool netFramework = name.EndsWith("#", StringComparison.OrdinalIgnoreCase);
            if (netFramework)
            {
                name = name.TrimEnd('#');
            }

            // Read once so the later RSA, DSA, DH, AES and fallback decisions all see one value.
            bool fipsAlgorithmsOnly = FipsAlgorithmsOnly;

            switch (name)
            {
                case "SHA":
                case "SHA1":
                case "HashAlgorithm":
                    return SHA1.Create();
                case "MD4":
                    if (FipsAlgorithmsOnly && !onlyApproved)
                    {
                        return null;
                    }

                    return new MD4Managed(true);
                case "MD5":
                    // Under FIPS-only, MD5 is returned only when requested with "!", as
                    // MD5Managed; otherwise the platform MD5 is returned.
                    return fipsAlgorithmsOnly ? (onlyApproved ? (object)new MD5Managed(true) : null) : MD5.Create();
                case "DES":
                    return DES.Create();
                case "3DES":
                case "TripleDES":
                case "Triple DES":
                case "SymmetricAlgorithm":
                    return TripleDES.Create();
                case "RC2":
                    if (FipsAlgorithmsOnly)
                    {
                        return onlyApproved ? (object)new RC2Managed(true) : null;
                    }

                    return RC2.Create();
                case "RC4":
                case "ArcFour":
                    if (FipsAlgorithmsOnly)
                    {
                        return onlyApproved ? new ArcFourManaged(true) : null;
                    }

                    return new ArcFourManaged(true);
                case "Blowfish":
                    if (FipsAlgorithmsOnly)
                    {
                        return onlyApproved ? new BlowfishManaged(true) : null;
                    }

                    return new BlowfishManaged(true);
                case "Twofish":
                    if (FipsAlgorithmsOnly)
                    {
                        return onlyApproved ? new TwofishManaged(true) : null;
                    }

                    return new TwofishManaged(true);
                case "AsymmetricAlgorithm":
                case "RSA":
                    // Because && binds tighter than ||, this reads (no "#" and machine key store)
                    // or FIPS-only: either case gives the CSP class, otherwise RSAManaged.
                    return (!netFramework && UseMachineKeyStore || fipsAlgorithmsOnly) ? new RSACryptoServiceProvider() : (AsymmetricAlgorithm)new RSAManaged();
                case "DSA":
                    // Same rule as RSA: the CSP when the machine key store is in use without "#",
                    // or under FIPS-only; otherwise DSAManaged.
                    return (!netFramework && UseMachineKeyStore || fipsAlgorithmsOnly) ? new DSACryptoServiceProvider() : (AsymmetricAlgorithm)new DSAManaged();
                case "DH":
                    // On Mono the CSP check is skipped and the managed Diffie-Hellman is always
                    // returned.
                    if (!RuntimeInfo.IsMono)
                    {
                        if (!netFramework && DiffieHellmanHelper.IsCspAvailable() || fipsAlgorithmsOnly)
                        {
                            return new DiffieHellmanCryptoServiceProvider();
                        }
                    }

                    return new DiffieHellmanManaged();
            }

            // AES and Rijndael return the managed class here only when FIPS-only is off and
            // ForceManagedAes is set; every other case goes on to the CSP lookup.
            if (!fipsAlgorithmsOnly)
            {
                if (name == "AES" || name == "Rijndael")
                {
                    if (ForceManagedAes)
                    {
                        return new RijndaelManaged();
                    }
                }
            }

            // Converts the remaining accepted names into the stem used for
            // "<stem>CryptoServiceProvider"; every other name returns null here, before any
            // reflection.
            switch (name)
            {
                case "SHA-256":
                case "SHA-384":
                case "SHA-512":
                    // e.g. "SHA-256" becomes "SHA256", which forms SHA256CryptoServiceProvider.
                    name = name.Replace("-", "");
                    break;
                case "Rijndael":
                case "AES":
                    name = "Aes";
                    // Reachable with ForceManagedAes set only when FIPS-only is on, because the
                    // non-FIPS case already returned above; that combination yields null.
                    if (ForceManagedAes)
                    {
                        return null;
                    }

                    break;
                case "SHA256":
                case "SHA384":
                case "SHA512":
                    break;
                default:
                    return null;
            }

            // Tries System.Core first, e.g. "Aes" becomes
            // System.Security.Cryptography.AesCryptoServiceProvider.
            object algorithm = _CreateInstance(name);
            if (algorithm != null)
            {
                return algorithm;
            }

            // With no CSP available under FIPS-only, the managed fallbacks below are not offered.
            if (fipsAlgorithmsOnly)
            {
                return null;
            }

            // Managed fallbacks used when the CSP type could not be created; "Aes" maps to
            // RijndaelManaged.
            switch (name)
            {
                case "SHA256":
                    return new SHA256Managed();
                case "SHA384":
                    return new SHA384Managed();
                case "SHA512":
                    return new SHA512Managed();
                case "Aes":
                    return new RijndaelManaged();
            }

            return null;
        }

        /// <summary>
        /// Creates an instance of the cryptographic algorithm with the specified name.
        /// </summary>
        /// <param name="name">The name of the algorithm.</param>
        /// <param name="failIfNotAvailable">if set to <c>true</c> and algorithm
        /// is not available, throws an exception.</param>
        /// <returns>An instance of cryptographic algorithm with the specified name.</returns>
        /// <remarks>
        /// This method does not perform validation of <paramref name="name"/>. If it contains
        /// an unexpected value, this method behavior depends on the <paramref name="failIfNotAvailable"/>
        /// parameter.
        /// </remarks>
        public static object CreateAlgorithm(string name, bool failIfNotAvailable)
        {
            // Wraps the null-returning overload, turning a null result into an exception that
            // names the algorithm.
            object algorithm = CreateAlgorithm(name);
            if ((algorithm == null) && failIfNotAvailable)
            {
                throw new CryptographicException(string.Format("Algorithm '{0}' is not available.", name));
            }

            return algorithm;
        }

        /// <summary>
        /// Creates an instance of the asymmetric cryptographic algorithm with the specified name.
        /// </summary>
        /// <param name="name">The name of the algorithm.</param>
        /// <returns>An instance of cryptographic algorithm with the specified name.</returns>
        /// <remarks>
        /// This method does not perform validation of <paramref name="name"/>. If it contains
        /// an unexpected value, this method throws an exception.
        /// </remarks>
        public static AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
        {
            // Passes true, so an unknown name throws "not available", while a known name that is
            // not asymmetric (e.g. "SHA1") throws "not asymmetric cipher".
            AsymmetricAlgorithm asymmetricAlgorithm = CreateAlgorithm(name, true) as AsymmetricAlgorithm;
            if (asymmetricAlgorithm == null)
            {
                throw new CryptographicException(string.Format("Algorithm '{0}' is not asymmetric cipher.", name));
            }

            return asymmetricAlgorithm;
        }

        /// <summary>
        /// Creates an instance of the hash algorithm with the specified name.
        /// </summary>
        /// <param name="name">The name of the algorithm.</param>
        /// <returns>An instance of cryptographic algorithm with the specified name.</returns>
        /// <remarks>
        /// This method does not perform validation of <paramref name="name"/>. If it contains
        /// an unexpected value, this method throws an exception.
        /// </remarks>
        public static HashAlgorithm CreateHashAlgorithm(string name)
        {
            return CreateHashAlgorithm(name, true);
        }

        /// <summary>
        /// Creates an instance of the hash algorithm with the specified name.
        /// </summary>
        /// <param name="name">The name of the algorithm.</param>
        /// <param name="failIfNotAvailable">if set to <c>true</c> and the created algorithm
        /// is not a hash algorithm, throws an exception.</param>
        /// <returns>An instance of cryptographic algorithm with the specified name.</returns>
        /// <remarks>
        /// This method does not perform validation of <paramref name="name"/>. If no algorithm
        /// with that name is available, this method throws an exception.
        /// </remarks>
        public static HashAlgorithm CreateHashAlgorithm(string name, bool failIfNotAvailable)
        {
            // The inner call always passes true, so an unavailable name throws even when
            // failIfNotAvailable is false; the flag only decides whether a non-hash result (e.g.
            // "DES") throws or comes back as null.
            HashAlgorithm hashAlgorithm = CreateAlgorithm(name, true) as HashAlgorithm;
            if ((hashAlgorithm == null) && failIfNotAvailable)
            {
                throw new CryptographicException(string.Format("Algorithm '{0}' is not hash algorithm.", name));
            }

            return hashAlgorithm;
        }

        /// <summary>
        /// Creates an instance of the random number generator.
        /// </summary>
        /// <returns>An instance of the random number generator.</returns>
        public static RandomNumberGenerator CreateRandomNumberGenerator()
        {
            // Copying the field to a local means the null check and the returned object are the
            // same reference even if SetRandomNumberGenerator runs concurrently.
            RandomNumberGenerator rng = _randomNumberGenerator;
            if (rng != null)
            {
                return rng;
            }

            return System.Security.Cryptography.RandomNumberGenerator.Create();
        }

        /// <summary>
        /// Creates an instance of the symmetric cryptographic algorithm.
        /// </summary>
        /// <param name="name">Name of the algorithm.</param>
        /// <param name="cipherMode">Cipher mode to use.</param>
        /// <param name="paddingMode">Padding mode to use.</param>
        /// <returns>An instance of the symmetric algorithm if available; otherwise, throws an exception.</returns>
        public static SymmetricAlgorithm CreateSymmetricAlgorithm(string name, CipherMode cipherMode, PaddingMode paddingMode)
        {
            return CreateSymmetricAlgorithm(name, cipherMode, paddingMode, true);
        }

        /// <summary>
        /// Creates an instance of the symmetric cryptographic algorithm.
        /// </summary>
        /// <param name="name">Name of the algorithm.</param>
        /// <param name="cipherMode">Cipher mode to use.</param>
        /// <param name="paddingMode">Padding mode to use.</param>
        /// <param name="failIfNotAvailable">Controls behavior of the method in case the created algorithm is not a symmetric cipher.</param>
        /// <returns>An instance of the symmetric algorithm if available; otherwise, returns <c>null</c> if
        /// <paramref name="failIfNotAvailable"/> parameter is <c>false</c>; otherwise,
        /// throws an exception.</returns>
        public static SymmetricAlgorithm CreateSymmetricAlgorithm(string name, CipherMode cipherMode, PaddingMode paddingMode, bool failIfNotAvailable)
        {
            // An unavailable name throws here whatever failIfNotAvailable says; the flag applies
            // only when the created object is not a SymmetricAlgorithm.
            SymmetricAlgorithm symmAlgorithm = CreateAlgorithm(name, true) as SymmetricAlgorithm;

            if (symmAlgorithm != null)
            {
                // Neither CipherMode nor PaddingMode has a member with value 0, so 0 serves as
                // "keep the algorithm's default".
                if (cipherMode != 0)
                {
                    symmAlgorithm.Mode = cipherMode;
                }

                if (paddingMode != 0)
                {
                    symmAlgorithm.Padding = paddingMode;
                }

                return symmAlgorithm;
            }

            if (failIfNotAvailable)
            {
                throw new CryptographicException(string.Format("Algorithm '{0}' is not symmetric cipher.", name));
            }

            return null;
        }

        /// <summary>
        /// Decodes an encoded signature into its raw form.
        /// </summary>
        /// <param name="encodedSignature">The encoded signature.</param>
        /// <param name="keyAlgorithm">The key algorithm.</param>
        /// <returns>The raw signature.</returns>
        /// <exception cref="CryptographicException"><paramref name="keyAlgorithm"/> is not valid.</exception>
        public static byte[] DecodeSignature(byte[] encodedSignature, KeyAlgorithm keyAlgorithm)
        {
            // RSA signatures pass through unchanged; DSA signatures are parsed from ASN.1 into a
            // DSASignatureValue and converted to their raw form.
            switch (keyAlgorithm)
            {
                case KeyAlgorithm.RSA:
                    return encodedSignature;
                case KeyAlgorithm.DSA:
                    var signatureValue = new DSASignatureValue();

                    Asn.Deserialize(signatureValue, encodedSignature);

                    return signatureValue.ToRawSignature();
                default:
                    throw new CryptographicException("Unsupported signature algorithm.");
            }
        }

        /// <summary>
        /// Encodes the signature using a given algorithm.
        /// </summary>
        /// <param name="signature">The raw signature.</param>
        /// <param name="keyAlgorithm">The key algorithm.</param>
        /// <returns>The encoded signature.</returns>
        /// <exception cref="CryptographicException"><paramref name="keyAlgorithm"/> is not valid.</exception>
        public static byte[] EncodeSignature(byte[] signature, KeyAlgorithm keyAlgorithm)
        {
            // Inverse of DecodeSignature: RSA passes through, and a raw DSA signature is wrapped
            // in a DSASignatureValue and serialized to ASN.1.
            switch (keyAlgorithm)
            {
                case KeyAlgorithm.RSA:
                    return signature;
                case KeyAlgorithm.DSA:
                    var signatureValue = new DSASignatureValue(signature);
                    return AsnSerializer.Serialize(signatureValue);
                default:
                    throw new CryptographicException("Unsupported signature algorithm.");
            }
        }

        internal static uint ReadInt32BigEndian(byte[] data, int offset)
        {
            // Bytes 01 02 03 04 at offset give 0x01020304. The caller must supply at least four
            // bytes from offset, or indexing throws.
            return ((uint)data[offset + 0] << 24) + ((uint)data[offset + 1] << 16) + ((uint)data[offset + 2] << 8) + data[offset + 3];
        }

        internal static uint ReadInt32LittleEndian(byte[] data, int offset)
        {
            // Bytes 01 02 03 04 at offset give 0x04030201.
            return (uint)(data[offset] + ((uint)data[offset + 1] << 8) + ((uint)data[offset + 2] << 16) + ((uint)data[offset + 3] << 24));
        }

        internal static byte[] CreateRandomBytes(int length)
        {
            // Uses the injected generator when present, so tests or callers can control the bytes
            // produced for keys and IVs.
            RandomNumberGenerator random = CreateRandomNumberGenerator();

            byte[] bytes = new byte[length];
            random.GetBytes(bytes);

            return bytes;
        }

        /// <summary>
        /// Returns a hash id for the reflected CSP signing path, or 0 to mean "use the public
        /// SignHash/VerifyHash". "MD5SHA1" always gets its id. The SHA-2 ids are chosen only on
        /// runtime major version 2 with FIPS-only on, outside Mono, and with a known OID. Any other
        /// case, including SHA-2 on runtime 4, returns 0.
        /// </summary>
        private static int _RSAGetHashId(string hashAlgorithm, ObjectIdentifier hashOid)
        {
            int hashId = 0;

            if (hashAlgorithm == "MD5SHA1")
            {
                // CALG_SSL3_SHAMD5
                hashId = 32776;
            }
            else if (hashOid != null && Environment.Version.Major == 2 && FipsAlgorithmsOnly && !RuntimeInfo.IsMono)
            {
                switch (new AlgorithmIdentifier(hashOid).GetHashAlgorithm())
                {
                    case HashAlgorithmId.SHA256:
                        // CALG_SHA_256
                        hashId = 32780;
                        break;
                    case HashAlgorithmId.SHA384:
                        // CALG_SHA_384
                        hashId = 32781;
                        break;
                    case HashAlgorithmId.SHA512:
                        // CALG_SHA_512
                        hashId = 32782;
                        break;
                }
            }

            return hashId;
        }

        /// <summary>
        /// Returns an array of random bytes.
        /// </summary>
        /// <param name="count">Number of bytes.</param>
        /// <returns>An array filled with random bytes.</returns>
        public static byte[] GetRandomBytes(int count)
        {
            // A count of 0 gives an empty array; a negative count throws when the array is
            // allocated.
            byte[] buffer = new byte[count];
            CreateRandomNumberGenerator().GetBytes(buffer);
            return buffer;
        }

        internal static byte[] GetNonZeroRandomBytes(int count)
        {
            byte[] buffer = new byte[count];
            // Every returned byte is non-zero, as GetNonZeroBytes guarantees.
            CreateRandomNumberGenerator().GetNonZeroBytes(buffer);
            return buffer;
        }

        /// <summary>
        /// Signs through RSAEncryptOaep and insists on a result as long as the modulus: a 2048-bit
        /// key needs 256 bytes. The do/while makes at most 16 attempts, and any that reaches the
        /// length is returned at once. After that the last short result is left-padded with zero
        /// bytes, e.g. 255 bytes become 256 with one leading zero.
        /// </summary>
        internal static byte[] RSAEncryptOaepPadded(RSA key, byte[] data, string hashAlgorithm, bool useOaep, RSAParametersCallback rsaParametersCallback)
        {
            int modulusLength = key.KeySize / 8;

            // Retry while the signature is shorter than the modulus; pad the last result otherwise.
            int retries = 16;
            byte[] signature;

            do
            {
                signature = RSAEncryptOaep(key, data, hashAlgorithm, useOaep, rsaParametersCallback);
                if (signature.Length >= modulusLength)
                {
                    return signature;
                }
            }
            while (--retries > 0);

            return RSAPadShortBlock(key, signature);
        }

        /// <summary>
        /// Uses reflection on RSACryptoServiceProvider internals. It first calls the private
        /// GetKeyPair so the key exists, then reads the private _safeKeyHandle field. It then looks
        /// up a static method on the internal Utils type whose first parameter type is the handle's
        /// type. It writes that type into argumentTypes[0], which is why callers leave slot 0 null.
        /// A null result, with handle possibly null, tells the caller to use the managed path.
        /// </summary>
        private static MethodInfo _RSAGetKeyPairMethod(RSACryptoServiceProvider rsa, string methodName, Type[] argumentTypes, out object handle)
        {
            Type type = rsa.GetType();

            // A runtime without this private method returns null here without touching the handle.
            MethodInfo getKeyPairMethod = type.GetMethod("GetKeyPair", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
            if (getKeyPairMethod == null)
            {
                handle = null;
                return null;
            }

            getKeyPairMethod.Invoke(rsa, new object[0]);
            handle = type.InvokeMember("_safeKeyHandle", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, rsa, null);
            if (handle == null)
            {
                return null;
            }

            argumentTypes[0] = handle.GetType();

            Type utilsType = type.Assembly.GetType("System.Security.Cryptography.Utils", true);
            return utilsType.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod, null, argumentTypes, null);
        }

        /// <summary>
        /// A size is legal when it lies in [MinSize, MaxSize] and is a whole number of SkipSize
        /// steps above MinSize. With min 128, max 256 and skip 64, 192 passes (64 % 64 = 0) and 160
        /// fails (32 % 64 != 0). A SkipSize of 0 admits only MinSize itself.
        /// </summary>
        private static bool IsLegalSize(KeySizes size, int bitLength)
        {
            if ((bitLength < size.MinSize) || (bitLength > size.MaxSize))
            {
                return false;
            }

            int bitDifference = bitLength - size.MinSize;
            if (size.SkipSize == 0)
            {
                return bitDifference == 0;
            }

            int remainder = bitDifference % size.SkipSize;
            return remainder == 0;
        }

        /// <summary>
        /// True if any one range accepts the length; an empty array accepts nothing.
        /// </summary>
        internal static bool IsLegalSize(KeySizes[] sizes, int bitLength)
        {
            for (int i = 0; i < sizes.Length; i++)
            {
                if (IsLegalSize(sizes[i], bitLength))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the two CSP classes expose PublicOnly; any other key type, including the managed
        /// ones, reports false.
        /// </summary>
        internal static bool IsPublicOnly(AsymmetricAlgorithm key)
        {
            RSACryptoServiceProvider rsa = key as RSACryptoServiceProvider;
            if (rsa != null)
            {
                return rsa.PublicOnly;
            }

            DSACryptoServiceProvider dsa = key as DSACryptoServiceProvider;
            if (dsa != null)
            {
                return dsa.PublicOnly;
            }

            return false;
        }

        /// <summary>
        /// Reads a whole stream into memory, throwing once more than maxLength bytes are present.
        /// </summary>
        internal static byte[] ReadStreamData(Stream stream, int maxLength)
        {
            byte[] returnValue;

            // For a seekable stream the length is checked before allocating, and the data are read
            // from the current position with one Read call.
            if (stream.CanSeek)
            {
                if (stream.Length > maxLength)
                {
                    throw new CryptographicException("File or stream is too long.");
                }

                returnValue = new byte[(int)stream.Length];
                stream.Read(returnValue, 0, returnValue.Length);
            }
            else
            {
                // A stream that cannot seek is copied in 1024-byte chunks, and the limit is
                // checked after each chunk, so reading stops as soon as the total exceeds
                // maxLength.
                using (MemoryStream copy = new MemoryStream())
                {
                    byte[] tmpBuffer = new byte[1024];

                    int bytesRead = stream.Read(tmpBuffer, 0, tmpBuffer.Length);
                    while (bytesRead > 0)
                    {
                        copy.Write(tmpBuffer, 0, bytesRead);

                        if (copy.Length > maxLength)
                        {
                            throw new CryptographicException("File or stream is too long.");
                        }

                        bytesRead = stream.Read(tmpBuffer, 0, tmpBuffer.Length);
                    }

                    returnValue = new byte[(int)copy.Length];
                    // The copy must be rewound before reading it back, since the writes left its
                    // position at the end.
                    copy.Position = 0;
                    copy.Read(returnValue, 0, returnValue.Length);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Parses PEM text: it checks the "-----BEGIN X-----" header and the matching "-----END
        /// X-----" footer, returns X in type, and returns an optional block of header lines before
        /// a blank line in algorithm. The base-64 body is decoded to bytes. Carriage returns and
        /// trailing NULs are removed first, so only '\n' separates lines below.
        /// </summary>
        internal static byte[] DecodeBase64(byte[] data, int length, out string type, out string algorithm)
        {
            string pem = EncodingHelper.Default.GetString(data, 0, length);

            pem = pem.Replace("\r", "");
            pem = pem.TrimEnd('\0').Trim();

            if (!pem.StartsWith("-----BEGIN ", StringComparison.Ordinal))
            {
                throw new FormatException("Invalid header.");
            }

            // Searches for the end of the header line from index 11, just past "-----BEGIN ",
            // within 64 characters; a miss gives -1, which the < 8 check rejects.
            int typeEnd = pem.IndexOf('\n', 11, 64);
            if (typeEnd < 8)
            {
                throw new FormatException("Invalid header length.");
            }

            string headerTypeName = pem.Substring(11, typeEnd - 11);
            headerTypeName = headerTypeName.TrimEnd();
            if (!headerTypeName.EndsWith("-----", StringComparison.Ordinal))
            {
                throw new FormatException("Invalid header length.");
            }

            // Removes the trailing "-----", so "RSA PRIVATE KEY-----" gives type "RSA PRIVATE
            // KEY".
            type = headerTypeName.Substring(0, headerTypeName.Length - 5);

            string footer = "-----END " + type + "-----";
            if (!pem.EndsWith(footer, StringComparison.Ordinal))
            {
                throw new FormatException("Invalid footer.");
            }

            // Checks the raw input bytes rather than the trimmed text: tab, CR and LF are allowed,
            // and any other control byte or any byte above 127 throws with its value and index.
            for (int i = 0; i < length; i++)
            {
                int ch = data[i];

                if (ch == '\n')
                {
                    continue;
                }

                if (ch == '\r')
                {
                    continue;
                }

                if (ch == '\t')
                {
                    continue;
                }

                if (ch < 32)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid character {0} at position {1}.", ch, i));
                }

                if (ch > 127)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid character {0} at position {1}.", ch, i));
                }
            }

            // The header "-----BEGIN X-----" is two characters longer than the footer, so
            // footer.Length + 2 skips it exactly and leaves the body starting at its '\n'. The
            // length subtracts the header and the footer. For type "RSA PRIVATE KEY" the footer is
            // 29 characters and the header 31.
            pem = pem.Substring(footer.Length + 2, pem.Length - 2 - 2 * footer.Length);

            // Text before the first blank line is taken as the algorithm headers; index 0 means
            // the body began with a blank line, so algorithm stays null.
            int algorithmIdEnd = pem.IndexOf("\n\n", StringComparison.Ordinal);
            if (algorithmIdEnd > 0)
            {
                algorithm = pem.Substring(0, algorithmIdEnd).Trim();
                pem = pem.Substring(algorithmIdEnd + 2);
            }
            else
            {
                algorithm = null;
            }

            try
            {
                // Convert.FromBase64String ignores the remaining newlines and whitespace inside
                // the body.
                return Convert.FromBase64String(pem);
            }
            catch (FormatException ex)
            {
                throw new FormatException("Invalid Base-64 encoding.", ex);
            }
        }

        /// <summary>
        /// Left-pads with zero bytes up to the modulus length in bytes; data already that long or
        /// longer come back unchanged.
        /// </summary>
        private static byte[] RSAPadShortBlock(RSA key, byte[] data)
        {
            int modulusLength = key.KeySize / 8;
            if (data.Length < modulusLength)
            {
                byte[] tmp = new byte[modulusLength];
                data.CopyTo(tmp, modulusLength - data.Length);
                data = tmp;
            }

            return data;
        }

        /// <summary>
        /// Installs a process-wide generator used by CreateRandomNumberGenerator and all the
        /// random-byte helpers; null restores the per-call system generator.
        /// </summary>
        internal static void SetRandomNumberGenerator(RandomNumberGenerator rng)
        {
            _randomNumberGenerator = rng;
        }

        /// <summary>
        /// Signs the hash in data. Known hash names are replaced by their OID value first. For an
        /// RSACryptoServiceProvider with hash id 0 it uses the public SignHash. With a non-zero id
        /// it calls the CSP's internal sign routine through reflection, and falls back to the
        /// managed path if that method cannot be found. Keys that are not CSP keys go straight to
        /// RSAManaged.SignHash.
        /// </summary>
        internal static byte[] RSAEncryptOaep(RSA key, byte[] data, string hashAlgorithm, bool useOaep, RSAParametersCallback rsaParametersCallback)
        {
            ObjectIdentifier hash = RSAManaged.LookupHash(hashAlgorithm);
            if (hash != null)
            {
                hashAlgorithm = hash.Value;
            }

            bool useSlowPath = false;

            RSACryptoServiceProvider csp = key as RSACryptoServiceProvider;
            if (csp != null)
            {
                int padding = _RSAGetHashId(hashAlgorithm, hash);
                if (padding == 0)
                {
                    return csp.SignHash(data, hashAlgorithm);
                }

                string sign;
                Type[] types;

                // Runtimes before major version 4 name the internal routine _SignValue and take an
                // extra trailing int, so both the name and the argument list depend on the
                // version.
                if (Environment.Version.Major < 4)
                {
                    sign = "_SignValue";
                    types = new Type[] { null, typeof(int), typeof(int), typeof(int), typeof(byte[]), typeof(int) };
                }
                else
                {
                    sign = "SignValue";
                    types = new Type[] { null, typeof(int), typeof(int), typeof(int), typeof(byte[]) };
                }

                object handle;
                MethodInfo method = _RSAGetKeyPairMethod(csp, sign, types, out handle);
                if (method != null)
                {
                    try
                    {
                        // The key number tells the internal routine which key in the CSP container
                        // signs.
                        int keyNumber = (int)csp.CspKeyContainerInfo.KeyNumber;

                        object[] arguments;

                        if (Environment.Version.Major < 4)
                        {
                            arguments = new object[] { handle, keyNumber, CalgRsaSign, padding, data, 0 };
                        }
                        else
                        {
                            arguments = new object[] { handle, keyNumber, CalgRsaSign, padding, data };
                        }

                        return (byte[])method.Invoke(null, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
                            null, arguments, CultureInfo.InvariantCulture);
                    }
                    catch (TargetInvocationException ex)
                    {
                        // Reflection wraps exceptions from the invoked method, so the inner
                        // exception is the real cause.
                        throw new CryptographicException("Unable to sign hash using RSACryptoServiceProvider.", ex.InnerException);
                    }
                }

                useSlowPath = true;
            }

            if (useSlowPath)
            {
                RSAParameters rsaParameters;

                if (rsaParametersCallback != null)
                {
                    // The callback, when given, supplies the private parameters instead of
                    // exporting them from the key.
                    rsaParameters = rsaParametersCallback(true, true);
                }
                else
                {
                    rsaParameters = key.ExportParameters(true);
                }

                // Copies the key material into RSAManaged so the managed signer can run the hash
                // algorithm the CSP path could not.
                key = new RSAManaged();
                key.ImportParameters(rsaParameters);
            }

            return RSAManaged.SignHash(key, data, hashAlgorithm);
        }

        /// <summary>
        /// Fills from the last byte backwards, so 0x01020304 is written as 01 02 03 04 starting at
        /// offset.
        /// </summary>
        internal static void UintToBigEndian(uint x, byte[] data, int offset)
        {
            for (int i = 3; i >= 0; i--)
            {
                data[offset + i] = (byte)(x & 0xFFu);
                x >>= 8;
            }
        }

        /// <summary>
        /// Fills from the first byte forwards, so 0x01020304 is written as 04 03 02 01.
        /// </summary>
        internal static void UintToLittleEndian(uint x, byte[] data, int offset)
        {
            for (int i = 0; i < 4; i++)
            {
                data[offset + i] = (byte)(x & 0xFFu);
                x >>= 8;
            }
        }

        /// <summary>
        /// Builds the full CSP type name from a stem (e.g. "SHA256") and creates it from the loaded
        /// assembly with a case-sensitive lookup. A missing type gives null. Any exception also
        /// gives null and disables all later CSP lookups in the process.
        /// </summary>
        internal static object _CreateInstance(string algorithm)
        {
            EnsureCspLoader();

            if (_cspInitialized)
            {
                try
                {
                    string typeName = SystemCryptographyPrefix + algorithm + "CryptoServiceProvider";
                    object csp = _cspLoader.CreateInstance(typeName, false);
                    if (csp != null)
                    {
                        return csp;
                    }
                }
                catch
                {
                    _cspInitialized = false;
                }
            }

            return null;
        }

        /// <summary>
        /// Verifies an RSA signature with the same routing as RSAEncryptOaep: public VerifyHash
        /// when the hash id is 0, the reflected internal routine otherwise, and RSAManaged when
        /// reflection fails or the key is not a CSP key.
        /// </summary>
        internal static bool VerifyHash(RSA key, byte[] hash, string hashAlgorithm, byte[] signature)
        {
            if (key == null)
            {
                throw new ArgumentNullException("rsa");
            }

            if (hash == null)
            {
                throw new ArgumentNullException("hash");
            }

            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }

            ObjectIdentifier hash2 = RSAManaged.LookupHash(hashAlgorithm);
            if (hash2 != null)
            {
                hashAlgorithm = hash2.Value;
            }

            bool useSlowPath = false;

            RSACryptoServiceProvider rsa = key as RSACryptoServiceProvider;
            if (rsa != null)
            {
                // A signature shorter than the modulus is left-padded with zeros before the CSP
                // checks it.
                signature = RSAPadShortBlock(key, signature);

                int padding = _RSAGetHashId(hashAlgorithm, hash2);
                if (padding == 0)
                {
                    return rsa.VerifyHash(hash, hashAlgorithm, signature);
                }

                string verify;
                Type[] types;
                // As with signing, runtimes before major version 4 use _VerifySign with an extra
                // trailing int argument.
                if (Environment.Version.Major < 4)
                {
                    verify = "_VerifySign";
                    types = new Type[] { null, typeof(int), typeof(int), typeof(byte[]), typeof(byte[]), typeof(int) };
                }
                else
                {
                    verify = "VerifySign";
                    types = new Type[] { null, typeof(int), typeof(int), typeof(byte[]), typeof(byte[]) };
                }

                object handle;
                MethodInfo method = _RSAGetKeyPairMethod(rsa, verify, types, out handle);
                if (method != null)
                {
                    try
                    {
                        object[] arguments;
                        if (Environment.Version.Major < 4)
                        {
                            arguments = new object[] { handle, CalgRsaSign, padding, hash, signature, 0 };
                        }
                        else
                        {
                            arguments = new object[] { handle, CalgRsaSign, padding, hash, signature };
                        }

                        return (bool)method.Invoke(null, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
                            null, arguments, CultureInfo.InvariantCulture);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw new CryptographicException("Unable to verify hash using RSACryptoServiceProvider.", ex.InnerException);
                    }
                }

                useSlowPath = true;
            }

            if (useSlowPath)
            {
                // Verifying needs only the public parameters, so no private export or callback is
                // involved.
                RSAParameters rsaParameters = key.ExportParameters(false);

                key = new RSAManaged();
                key.ImportParameters(rsaParameters);
            }

            return RSAManaged.VerifyHash(key, hash, hashAlgorithm, signature);
        }

        /// <summary>
        /// Validates _betaCertificate against the validator's root, ignoring validity periods and
        /// allowing an unknown CA, once per process. The result is cached, and the check is not
        /// locked.
        /// </summary>
        internal static bool _certificatesOk
        {
            get
            {
                if (_certificatesInitialized == null)
                {
                    CertificateCollection cc = new CertificateCollection(_betaCertificate);
                    ValidationResult rv = CertificateChainValidator.Validate(CertificateChainValidator.RootCertificate, cc, null,
                        VerificationFlags.IgnoreTimeNotValid | VerificationFlags.AllowUnknownCa);

                    _certificatesInitialized = rv.Valid;
                }

                return _certificatesInitialized.Value;
            }
        }

        /// <summary>
        /// Probes once whether SHA256CryptoServiceProvider can be created from the CSP loader.
        /// </summary>
        internal static bool _SHA256Available
        {
            get
            {
                if (_sha256Available == null)
                {
                    _sha256Available = (_CreateInstance("SHA256") != null);
                }

                return _sha256Available.Value;
            }
        }

        /// <summary>
        /// Detects the machine FIPS policy by hashing one byte with MD5CryptoServiceProvider; under
        /// that policy .NET throws InvalidOperationException. Other exception types are not caught.
        /// </summary>
        internal static bool _isFipsPolicyEnforced
        {
            get
            {
                if (_isRestrictedMachine == null)
                {
                    try
                    {
                        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                        md5.ComputeHash(new byte[1], 0, 1);

                        _isRestrictedMachine = false;
                    }
                    catch (InvalidOperationException)
                    {
                        _isRestrictedMachine = true;
                    }
                }

                return _isRestrictedMachine.Value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether managed implementation of AES algorithm is used.
        /// </summary>
        /// <remarks>
        /// By default, the managed implementation is forced on Windows versions up to 6.x when the
        /// installed native implementation is older than a known build. In medium trust mode the
        /// managed implementation is not forced.
        /// </remarks>
        public static bool ForceManagedAes
        {
            // The first read decides the value: false in medium trust, otherwise the OS and
            // System.Core version check. Later reads return the cached value until the setter
            // changes it.
            get
            {
                if (_forceManagedAes == null)
                {
                    if (MediumTrust)
                    {
                        _forceManagedAes = false;
                    }
                    else
                    {
                        _InitForceManagedAes();
                    }
                }

                return _forceManagedAes.Value;
            }

            set
            {
                _forceManagedAes = value;
            }
        }

        /// <summary>
        /// Forces managed AES only on Windows NT with major version 6 or lower. There it compares
        /// the private build part of System.Core's file version with a threshold that differs for
        /// 6.1 and later versus earlier versions. The managed class is forced when the file is
        /// below that threshold or System.Core could not be loaded. Other platforms and newer
        /// Windows get false.
        /// </summary>
        private static void _InitForceManagedAes()
        {
            lock (_lockObject)
            {
                OperatingSystem os = Environment.OSVersion;

                if ((os.Platform == PlatformID.Win32NT) && (os.Version.Major <= 6))
                {
                    EnsureCspLoader();

                    if (_cspInitialized)
                    {
                        int version = FileVersionInfo.GetVersionInfo(_cspLoader.Location).ProductPrivatePart;

                        int minVersion;
                        if ((os.Version.Major == 6) && (os.Version.Minor >= 1))
                        {
                            minVersion = 5025;
                        }
                        else
                        {
                            minVersion = 4530;
                        }

                        if (version >= minVersion)
                        {
                            _forceManagedAes = false;
                        }
                        else
                        {
                            _forceManagedAes = true;
                        }
                    }
                    else
                    {
                        _forceManagedAes = true;
                    }
                }
                else
                {
                    _forceManagedAes = false;
                }
            }
        }

        /// <summary>
        /// Decides whether RSA and DSA names map to the CSP classes. KeyStoreInfo can force true.
        /// Otherwise the method builds an RSACryptoServiceProvider and imports parameters with only
        /// P set: a CryptographicException records true and a SecurityException records false. The
        /// probe runs only while the cached value is null, under the shared lock.
        /// </summary>
        internal static bool UseMachineKeyStore
        {
            get
            {
                bool useMachineKeyStore = RSACryptoServiceProvider.UseMachineKeyStore;

                if ((_useMachineKeyStore == null) || (_wasUseMachineKeyStore != useMachineKeyStore))
                {
                    lock (_lockObject)
                    {
                        if (_useMachineKeyStore == null)
                        {
                            // Records the global flag so later reads can tell whether it has
                            // changed since the probe.
                            _wasUseMachineKeyStore = RSACryptoServiceProvider.UseMachineKeyStore;

                            if (KeyStoreInfo.RequiresMachineKeyStore)
                            {
                                _useMachineKeyStore = true;
                            }
                            else
                            {
                                try
                                {
                                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                                    rsa.ImportParameters(new RSAParameters { P = new byte[0] });
                                }
                                catch (CryptographicException)
                                {
                                    _useMachineKeyStore = true;
                                }
                                catch (SecurityException)
                                {
                                    _useMachineKeyStore = false;
                                }
                            }
                        }
                    }
                }

                return _useMachineKeyStore.Value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this assembly must use only FIPS
        /// algorithms.
        /// </summary>
        /// <value><c>true</c> if FIPS algorithms only; otherwise, <c>false</c>.</value>
        public static bool FipsAlgorithmsOnly
        {
            // Defaults to the detected machine policy the first time it is read; after that, the
            // cached or assigned value is used by every factory method.
            get
            {
                if (_fipsAlgorithmsOnly == null)
                {
                    _fipsAlgorithmsOnly = _isFipsPolicyEnforced;
                }

                return _fipsAlgorithmsOnly.Value;
            }

            set
            {
                _fipsAlgorithmsOnly = value;
            }
        }

        /// <summary>
        /// Certificate bytes checked by _certificatesOk.
        /// </summary>
        private static readonly byte[] _betaCertificate = new byte[]
        {
            // placeholder certificate data
            0x00
        };

        /// <summary>
        /// Guards the one-time CSP load and the AES and key store initializers.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Lets RSAEncryptOaep obtain RSA parameters from the caller; it is invoked with (true,
        /// true) when the managed signing path needs private parameters.
        /// </summary>
        internal delegate RSAParameters RSAParametersCallback(bool includePrivateParameters, bool useOaep);
    }
}
