/*
 * Collects the choices a caller allows for an SSH session. These are the authentication methods,
 * encryption algorithms and modes, and the host key, key exchange and MAC algorithm sets. They
 * also include a preferred host key algorithm, an optional list of encryption algorithm ids,
 * compression, and a minimum Diffie-Hellman key size. Each set-valued setter rejects that set's
 * None value. CreateLockedCopy clones the settings and marks the copy locked; after that, setters
 * on the copy that call EnsureNotLocked throw, while the caller's original stays editable.
 * GetAllowedKeyExchangeAlgorithms derives the effective key exchange set from two of these
 * settings.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net {
    public class SecureShellConfig {
        private SecureShellAuthenticationMethod authenticationMethods = SecureShellAuthenticationMethod.Any;

        /// <summary>
        /// Null means no explicit id list was given. SetEncryptionAlgorithms also stores null for
        /// an empty list, and GetEncryptionAlgorithms then returns null rather than an empty array.
        /// </summary>
        private string[] encryptionAlgorithmIds;

        private SecureShellEncryptionAlgorithm encryptionAlgorithms = SecureShellEncryptionAlgorithm.Any;

        private SecureShellEncryptionMode encryptionModes = SecureShellEncryptionMode.Any;

        /// <summary>
        /// Its setter keeps it within 512 to 16384, and GetAllowedKeyExchangeAlgorithms compares it
        /// with the 1024 and 2048 thresholds.
        /// </summary>
        private int minimumDiffieHellmanKeySize = 1024;

        private SecureShellHostKeyAlgorithm hostKeyAlgorithms = SecureShellHostKeyAlgorithm.Any;

        private SecureShellKeyExchangeAlgorithm keyExchangeAlgorithms = SecureShellKeyExchangeAlgorithm.Any;

        private SecureShellMacAlgorithm macAlgorithms = SecureShellMacAlgorithm.Any;

        private bool enableCompression;

        /// <summary>
        /// Set only on copies made by CreateLockedCopy; nothing here clears it, and Clone leaves it
        /// false on the new object.
        /// </summary>
        private bool isLocked;

        /// <summary>
        /// Defaults to DSS, while the algorithm sets above default to their Any value.
        /// </summary>
        private SecureShellHostKeyAlgorithm preferredHostKeyAlgorithm = SecureShellHostKeyAlgorithm.DSS;

        [DefaultValue(SecureShellAuthenticationMethod.Any)]
        [Description("Specifies the group of allowed authentication methods.")]
        public SecureShellAuthenticationMethod AuthenticationMethods {
            get {
                return authenticationMethods;
            }
            set {
                EnsureNotLocked();
                // The same None check is repeated in each algorithm-set setter below, each with
                // the same message.
                if (value == SecureShellAuthenticationMethod.None) {
                    throw new ArgumentException("Missing algorithm.", "value");
                }
                authenticationMethods = value;
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to use transfer compression if supported by the server.")]
        public bool EnableCompression {
            get {
                return enableCompression;
            }
            set {
                enableCompression = value;
            }
        }

        [Description("Specifies the group of allowed encryption algorithms.")]
        [DefaultValue(SecureShellEncryptionAlgorithm.Any)]
        public SecureShellEncryptionAlgorithm EncryptionAlgorithms {
            get {
                return encryptionAlgorithms;
            }
            set {
                EnsureNotLocked();
                if (value == SecureShellEncryptionAlgorithm.None) {
                    throw new ArgumentException("Missing algorithm.", "value");
                }
                encryptionAlgorithms = value;
            }
        }

        [Description("Specifies the group of allowed encryption modes.")]
        [DefaultValue(SecureShellEncryptionMode.Any)]
        public SecureShellEncryptionMode EncryptionModes {
            get {
                return encryptionModes;
            }
            set {
                EnsureNotLocked();
                if (value == SecureShellEncryptionMode.None) {
                    throw new ArgumentException("Missing algorithm.", "value");
                }
                encryptionModes = value;
            }
        }

        [DefaultValue(SecureShellHostKeyAlgorithm.Any)]
        [Description("Specifies the group of allowed host key (server key) algorithms.")]
        public SecureShellHostKeyAlgorithm HostKeyAlgorithms {
            get {
                return hostKeyAlgorithms;
            }
            set {
                EnsureNotLocked();
                if (value == SecureShellHostKeyAlgorithm.None) {
                    throw new ArgumentException("Missing algorithm.", "value");
                }
                hostKeyAlgorithms = value;
            }
        }

        [Description("Specifies the group of allowed key exchange algorithms.")]
        [DefaultValue(SecureShellKeyExchangeAlgorithm.Any)]
        public SecureShellKeyExchangeAlgorithm KeyExchangeAlgorithms {
            get {
                return keyExchangeAlgorithms;
            }
            set {
                EnsureNotLocked();
                if (value == SecureShellKeyExchangeAlgorithm.None) {
                    throw new ArgumentException("Missing algorithm.", "value");
                }
                keyExchangeAlgorithms = value;
            }
        }

        [Description("Specifies the allowed message authentication code algorithms.")]
        [DefaultValue(SecureShellMacAlgorithm.Any)]
        public SecureShellMacAlgorithm MacAlgorithms {
            get {
                return macAlgorithms;
            }
            set {
                EnsureNotLocked();
                if (value == SecureShellMacAlgorithm.None) {
                    throw new ArgumentException("Missing algorithm.", "value");
                }
                macAlgorithms = value;
            }
        }

        [Description("Specifies the minimum Diffie-Hellman key size.")]
        [DefaultValue(1024)]
        public int MinimumDiffieHellmanKeySize {
            get {
                return minimumDiffieHellmanKeySize;
            }
            set {
                // Both bounds are inclusive: 512 and 16384 are accepted, and 511 or 16385 throw.
                if (value < 512 || value > 16384) {
                    throw new ArgumentOutOfRangeException("value", value, "Unsupported key size.");
                }
                minimumDiffieHellmanKeySize = value;
            }
        }

        [Description("Specifies the preferred host key (server key) algorithm.")]
        [DefaultValue(SecureShellHostKeyAlgorithm.DSS)]
        public SecureShellHostKeyAlgorithm PreferredHostKeyAlgorithm {
            get {
                return preferredHostKeyAlgorithm;
            }
            set {
                EnsureNotLocked();
                // Only the single values RSA, DSS and Certificate are stored; None throws "Missing
                // algorithm", and any other value reaches the default branch and throws.
                SecureShellHostKeyAlgorithm secureShellHostKeyAlgorithm = value;
                switch (secureShellHostKeyAlgorithm) {
                    case SecureShellHostKeyAlgorithm.None:
                        throw new ArgumentException("Missing algorithm.", "value");
                    case SecureShellHostKeyAlgorithm.RSA:
                    case SecureShellHostKeyAlgorithm.DSS:
                    case SecureShellHostKeyAlgorithm.Certificate:
                        preferredHostKeyAlgorithm = value;
                        return;
                    default:
                        throw new ArgumentException("Either RSA or DSS has to be specified.", "value");
                }
            }
        }

        internal bool IsLocked => isLocked;

        /// <summary>
        /// Called first by the setters that change negotiation choices, so a locked copy refuses
        /// them before any value check runs.
        /// </summary>
        private void EnsureNotLocked() {
            if (isLocked) {
                throw new InvalidOperationException("Cannot change parameters that are being used for a session.");
            }
        }

        /// <summary>
        /// Copies every setting into a new, unlocked instance. The id array is shared by reference,
        /// not copied. This class only replaces that array (in SetEncryptionAlgorithms) and hands
        /// out clones of it (in GetEncryptionAlgorithms), so neither config sees the other's later
        /// changes.
        /// </summary>
        public SecureShellConfig Clone() {
            return new SecureShellConfig {
                macAlgorithms = macAlgorithms,
                encryptionAlgorithms = encryptionAlgorithms,
                encryptionAlgorithmIds = encryptionAlgorithmIds,
                keyExchangeAlgorithms = keyExchangeAlgorithms,
                hostKeyAlgorithms = hostKeyAlgorithms,
                preferredHostKeyAlgorithm = preferredHostKeyAlgorithm,
                enableCompression = enableCompression,
                encryptionModes = encryptionModes,
                authenticationMethods = authenticationMethods,
                minimumDiffieHellmanKeySize = minimumDiffieHellmanKeySize
            };
        }

        /// <summary>
        /// The clone is locked, not this instance, so the caller keeps an editable config while the
        /// session holds a fixed one.
        /// </summary>
        internal SecureShellConfig CreateLockedCopy() {
            SecureShellConfig secureShellConfig = Clone();
            secureShellConfig.isLocked = true;
            return secureShellConfig;
        }

        /// <summary>
        /// Masks bits out of the configured key exchange set: -2 has every bit set except the
        /// lowest, and -3 every bit except the second. A minimum of 1024 leaves the set unchanged,
        /// 2048 clears only the lowest bit, and 4096 clears both. Bits that were not in the
        /// configured set stay cleared either way.
        /// </summary>
        internal SecureShellKeyExchangeAlgorithm GetAllowedKeyExchangeAlgorithms() {
            SecureShellKeyExchangeAlgorithm secureShellKeyExchangeAlgorithm = keyExchangeAlgorithms;
            if (minimumDiffieHellmanKeySize > 1024) {
                secureShellKeyExchangeAlgorithm &= (SecureShellKeyExchangeAlgorithm)(-2);
            }
            if (minimumDiffieHellmanKeySize > 2048) {
                secureShellKeyExchangeAlgorithm &= (SecureShellKeyExchangeAlgorithm)(-3);
            }
            return secureShellKeyExchangeAlgorithm;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored list through the returned array.
        /// </summary>
        public string[] GetEncryptionAlgorithms() {
            if (encryptionAlgorithmIds == null) {
                return null;
            }
            return (string[])encryptionAlgorithmIds.Clone();
        }

        /// <summary>
        /// Copies the argument so that later changes to the caller's array do not reach the config;
        /// null and an empty array both reset to no explicit list.
        /// </summary>
        public void SetEncryptionAlgorithms(params string[] algorithmIds) {
            EnsureNotLocked();
            if (algorithmIds == null || algorithmIds.Length == 0) {
                encryptionAlgorithmIds = null;
            } else {
                encryptionAlgorithmIds = (string[])algorithmIds.Clone();
            }
        }
    }
}
