/*
 * Holds the TLS/SSL settings for a socket: allowed cipher suites and protocol versions,
 * certificate callbacks and validators, Diffie-Hellman and RSA parameters, a resumable session,
 * and a set of behaviour flags packed into one TlsOptions value. The socket code is meant to work
 * from a copy made by CreateUsedCopy, which is marked as used. After that, every setter that calls
 * ValidateSetter refuses changes on the copy, while the original instance stays editable. The
 * internal GetAllowedCipherSuites and GetAllowedTlsVersions methods produce the effective sets by
 * filtering the configured values through the vulnerable-suite switch and the process-wide FIPS
 * setting.
 */
using System;
using ComponentPro.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security.Cryptography;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography;
namespace ComponentPro.Net
{
    public class SslConfigBase
    {
        /// <summary>
        /// Null means no list of acceptable certificate authorities has been set.
        /// </summary>
        private DistinguishedName[] m_AcceptableAuthorities = null;
        private TlsCipherSuite m_AllowedCipherSuites = TlsCipherSuite.Secure;
        private int minimumDiffieHellmanKeySize = 1024;
        private TlsConnectionEnd m_Entity = TlsConnectionEnd.Client;
        private TlsSslVersion tlsVersions = TlsSslVersion.TLS10 | TlsSslVersion.TLS11 | TlsSslVersion.TLS12;

        private TlsCertificatePolicy m_CertificatePolicy;

        private TlsClientCertificateCallback m_ClientCertificateCallback;

        private TlsServerCertificateCallback m_ServerCertificateCallback
                   = TlsServerCertificateCallbacks.Default;

        private TlsCertificateValidator m_CertificateValidator
                   = TlsCertificateValidators.Default;

        /// <summary>
        /// Stored as an int rather than a bool: 0 blocks the export-grade suites in
        /// GetAllowedCipherSuites, and 1 allows them.
        /// </summary>
        private int allowVulnerableSuites = 0; // not allowed
        private string commonName = null;
        private DiffieHellmanParameters dhParams = default(DiffieHellmanParameters);
        private TlsSession m_Session = null;
        /// <summary>
        /// When m_Session is null, the Session getter uses this subkey to load a saved session.
        /// </summary>
        private string sessionTlsStateBlobRegistrySubkey = null;
        private RSAParameters m_tempRSAParams = default(RSAParameters);

        /// <summary>
        /// Backing bits for CacheSessions, StayConnected, InsertEmptyFragment,
        /// SkipRollbackDetection, SilentUnprotect, AllowCloseWhileNegotiating and SilentClose. Each
        /// of these properties reads and writes a single flag here.
        /// </summary>
        private TlsOptions tlsOptions;

        /// <summary>
        /// Guard called first by the setters that use it, so a configuration already handed to a
        /// socket is not changed underneath it.
        /// </summary>
        private void ValidateSetter()
        {
            if(isUsed)
                throw new InvalidOperationException("Cannot change parameters that are being used for a socket at the moment.");
        }

        /// <summary>
        /// Creates a copy of the parameters.
        /// </summary>
        public SslConfigBase Clone()
        {
            // MemberwiseClone makes a shallow copy, so the AcceptableAuthorities array and the
            // TlsSession object are shared with the source rather than duplicated.
            return ((SslConfigBase)this.MemberwiseClone());
        }

        /// <summary>
        /// The used flag is set only on the clone, so the caller's own instance can still be edited
        /// and reused for later sockets.
        /// </summary>
        internal SslConfigBase CreateUsedCopy()
        {
            SslConfigBase copy = Clone();
            copy.isUsed = true;
            return copy;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DistinguishedName[] AcceptableAuthorities
        {
            get { return m_AcceptableAuthorities; }
            set { ValidateSetter(); m_AcceptableAuthorities = value; }
        }

        [DefaultValue(TlsCipherSuite.Secure)]
        [Description("Specifies the group of allowed cipher suites.")]
        public TlsCipherSuite AllowedCipherSuites
        {
            get { return m_AllowedCipherSuites; }
            set { ValidateSetter(); m_AllowedCipherSuites = value; }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to allow vulnerable cipher suites.")]
        public bool AllowVulnerableSuites
        {
            get {
                return allowVulnerableSuites != 0;
            }

            set {
                ValidateSetter();
                // Maps the bool onto the 0/1 int field that GetAllowedCipherSuites tests.
                allowVulnerableSuites = (value ? 1 : 0);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal TlsClientCertificateCallback ClientCertificateCallback
        {
            get {
                    return m_ClientCertificateCallback;
            }

            set {
                // Null is stored as is, unlike the server callback and validator, which fall back
                // to their defaults.
                ValidateSetter();
                m_ClientCertificateCallback = value;
            }
        }

        [DefaultValue(TlsCertificatePolicy.NoClientCertificate)]
        [Description("Specifies the certificate policy for server sockets.")]
        public TlsCertificatePolicy CertificatePolicy
        {
            get { return m_CertificatePolicy; }
            set { ValidateSetter(); m_CertificatePolicy = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal TlsServerCertificateCallback ServerCertificateCallback
        {
            get {

                    return m_ServerCertificateCallback;
            }

            set
            {
                ValidateSetter();
                // Assigning null restores the Default callback, so the getter never returns null.
                if(value == null)
                    value = TlsServerCertificateCallbacks.Default;

                m_ServerCertificateCallback = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal TlsCertificateValidator CertificateValidator
        {
            get { return m_CertificateValidator; }

            set
            {
                ValidateSetter();
                // A null validator falls back to the Default validator that the field starts
                // with.
                if(value == null)
                    value = TlsCertificateValidators.Default;

                m_CertificateValidator = value;
            }
        }

        [DefaultValue(null)]
        [Description("Specifies the common name of the server.")]
        public string CommonName
        {
            get { return commonName; }
            set { ValidateSetter(); commonName = value; }
        }

        [DefaultValue(TlsConnectionEnd.Client)]
        [Description("Specifies the entity of a socket.")]
        public TlsConnectionEnd Entity
        {
            get { return m_Entity; }
            set { ValidateSetter(); m_Entity = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DiffieHellmanParameters EphemeralDiffieHellmanParameters
        {
            get { return dhParams; }
            set { ValidateSetter(); dhParams = value; }
        }

        [DefaultValue(1024)]
        [Description("Specifies the minimum diffie-hellman key size.")]
        public Int32 MinimumDiffieHellmanKeySize
        {
            get { return minimumDiffieHellmanKeySize; }

            set
            {
                // Both bounds are inclusive: 512 and 16384 are accepted, while 511 or 16385 throw.
                // This setter does not call ValidateSetter.
                if(value < 512 || value > 16384)
                    throw new ArgumentOutOfRangeException("value", value, "Unsupported key size.");

                minimumDiffieHellmanKeySize = value;
            }
        }

        internal TlsOptions TlsOptions
        {
            get { return tlsOptions; }
            set { tlsOptions = value; }
        }

        /// <summary>
        /// Read-only from outside; it becomes true only through CreateUsedCopy.
        /// </summary>
        internal bool IsUsed { get { return isUsed; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TlsSession Session
        {
            get {
                // An explicitly assigned session takes precedence over the registry subkey.
                if(m_Session != null)
                    return m_Session;

                if(sessionTlsStateBlobRegistrySubkey != null)
                    return TlsSession.LoadSession(sessionTlsStateBlobRegistrySubkey);

                return null;
            }

            set {
                ValidateSetter();
                if(value == null){
                    m_Session = null;
                }else{
                    m_Session = value;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RSAParameters TemporaryRSAParameters
        {
            get { return m_tempRSAParams; }
            set { ValidateSetter(); m_tempRSAParams = value; }
        }

        /// <summary>
        /// Gets or sets the Tls versions to try to negotiate.
        /// </summary>
        [DefaultValue(TlsSslVersion.TLS10 | TlsSslVersion.TLS11 | TlsSslVersion.TLS12)]
        [Description("Specifies the allowed protocol versions.")]
        public TlsSslVersion AllowedTlsVersions
        {
            get { return tlsVersions; }
            set { ValidateSetter(); tlsVersions = value; }
        }

        [DefaultValue(true)]
        [Description("Indicates whether to cache sessions.")]
        public bool CacheSessions
        {

            // The stored flag is the negative DoNotCacheSessions, so caching reads as on whenever
            // that bit is clear.
            get { return ((tlsOptions & TlsOptions.DoNotCacheSessions) == TlsOptions.None); }

            set
            {
                // False sets the DoNot bit. True clears it by masking through Int32, because the
                // complement is taken on the integer value. Other bits in tlsOptions are left as
                // they are.
                if(value == false)
                    tlsOptions |= TlsOptions.DoNotCacheSessions;
                else
                    tlsOptions = (TlsOptions)((Int32)tlsOptions & ~(Int32)TlsOptions.DoNotCacheSessions);
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether or not shutdown and close the underlying socket after sending or receiving fatal alert or close notify. The default value is true - stay connected.")]
        public bool StayConnected
        {
            // A positive flag: StayConnected is on only when its bit is set.
            get{ return ((tlsOptions & TlsOptions.StayConnected) != TlsOptions.None); }
            set{
                if(value)
                    tlsOptions |= TlsOptions.StayConnected;
                else
                    tlsOptions = (TlsOptions)((Int32)tlsOptions & ~(Int32)TlsOptions.StayConnected);
            }
        }

        [DefaultValue(true)]
        [Description("Indicates whether to send empty record after sucessful handshake with CBC ciphers.")]
        public bool InsertEmptyFragment
        {

            // Like CacheSessions, this is inverted: empty fragments are inserted unless
            // DoNotInsertEmptyFragment is set.
            get { return ((tlsOptions & TlsOptions.DoNotInsertEmptyFragment) == TlsOptions.None); }

            set
            {
                if(value == false)
                    tlsOptions |= TlsOptions.DoNotInsertEmptyFragment;
                else
                    tlsOptions = (TlsOptions)((Int32)tlsOptions & ~(Int32)TlsOptions.DoNotInsertEmptyFragment);
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to ignore the client version in premaster secret. This only affects server sockets.")]
        public bool SkipRollbackDetection
        {

            // Set bit means the client version in the premaster secret is ignored. The description
            // says only server sockets are affected.
            get { return ((tlsOptions & TlsOptions.SkipRollbackDetection) != TlsOptions.None); }

            set
            {
                if(value == true)
                    tlsOptions |= TlsOptions.SkipRollbackDetection;
                else
                    tlsOptions = (TlsOptions)((Int32)tlsOptions & ~(Int32)TlsOptions.SkipRollbackDetection);
            }
        }

        [DefaultValue(false)]
        [Description("Forces the TlsSocket's Unprotect method to do immediate unprotect without exchange of CloseNotify alert messages. This is in violation of the RFC, but some broken servers need it.")]
        public bool SilentUnprotect
        {

            get { return ((tlsOptions & TlsOptions.SilentUnprotect) != TlsOptions.None); }

            set
            {
                if(value == true)
                    tlsOptions |= TlsOptions.SilentUnprotect;
                else
                    tlsOptions = (TlsOptions)((Int32)tlsOptions & ~(Int32)TlsOptions.SilentUnprotect);
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to allow socket closure while negotiating. This is needed by Serv-U FTP server that behaves like this when downloading an empty file or directory listing.")]
        public bool AllowCloseWhileNegotiating
        {

            get { return ((tlsOptions & TlsOptions.AllowCloseWhileNegotiating) != TlsOptions.None); }

            set
            {
                if(value == true)
                    tlsOptions |= TlsOptions.AllowCloseWhileNegotiating;
                else
                    tlsOptions = (TlsOptions)((Int32)tlsOptions & ~(Int32)TlsOptions.AllowCloseWhileNegotiating);
            }
        }

        [DefaultValue(false)]
        [Description("Forces the TLS socket to immediately close without exchange of CloseNotify alert messages. This is in violation of the RFC, but some broken servers (IIS with TLS 1.1)")]
        public bool SilentClose
        {

            get { return ((tlsOptions & TlsOptions.SilentClose) != TlsOptions.None); }

            set
            {
                if(value == true)
                    tlsOptions |= TlsOptions.SilentClose;
                else
                    tlsOptions = (TlsOptions)((Int32)tlsOptions & ~(Int32)TlsOptions.SilentClose);
            }
        }

        /// <summary>
        /// Computes the suites actually offered. It starts from the configured set, removes
        /// export-grade suites unless AllowVulnerableSuites is on, and in FIPS mode narrows the
        /// result further. For example, take a configured set of RSA_EXPORT_WITH_RC4_40_MD5 |
        /// RSA_WITH_3DES_EDE_CBC_SHA | RSA_WITH_AES_128_CBC_SHA with vulnerable suites off. That
        /// first becomes RSA_WITH_3DES_EDE_CBC_SHA | RSA_WITH_AES_128_CBC_SHA.
        /// </summary>
        internal TlsCipherSuite GetAllowedCipherSuites()
        {
            TlsCipherSuite retVal = m_AllowedCipherSuites;

            const TlsCipherSuite vulnerable = TlsCipherSuite.RSA_EXPORT_WITH_RC4_40_MD5 | TlsCipherSuite.RSA_EXPORT_WITH_RC2_CBC_40_MD5 | TlsCipherSuite.RSA_EXPORT_WITH_DES40_CBC_SHA | TlsCipherSuite.DHE_DSS_EXPORT_WITH_DES40_CBC_SHA | TlsCipherSuite.DHE_RSA_EXPORT_WITH_DES40_CBC_SHA | TlsCipherSuite.DH_anon_EXPORT_WITH_RC4_40_MD5 | TlsCipherSuite.DH_anon_EXPORT_WITH_DES40_CBC_SHA;

            // The mask clears the export bits and leaves every other configured bit intact.
            if(allowVulnerableSuites == 0)
                retVal &= ~vulnerable;

            // In FIPS mode, any configured suite outside the two constant groups below is dropped
            // from the result.
            if(SecuritySettings.FipsAlgorithmsOnly)
            {
                const TlsCipherSuite fipsSuites = (
                                           TlsCipherSuite.RSA_WITH_AES_128_CBC_SHA |
                                            TlsCipherSuite.RSA_WITH_AES_256_CBC_SHA |
                                          TlsCipherSuite.DHE_DSS_WITH_AES_128_CBC_SHA |
                                          TlsCipherSuite.DHE_DSS_WITH_AES_256_CBC_SHA |
                                          TlsCipherSuite.DHE_RSA_WITH_AES_128_CBC_SHA |
                                          TlsCipherSuite.DHE_RSA_WITH_AES_256_CBC_SHA|
                                                   TlsCipherSuite.RSA_WITH_AES_128_CBC_SHA256 |
                                                   TlsCipherSuite.RSA_WITH_AES_256_CBC_SHA256 |
                                               TlsCipherSuite.DHE_DSS_WITH_AES_128_CBC_SHA256 |
                                              TlsCipherSuite.DHE_RSA_WITH_AES_128_CBC_SHA256 |
                                               TlsCipherSuite.DHE_DSS_WITH_AES_256_CBC_SHA256 |
                                              TlsCipherSuite.DHE_RSA_WITH_AES_256_CBC_SHA256 |
                                             TlsCipherSuite.DH_anon_WITH_AES_256_CBC_SHA256 |
                                             TlsCipherSuite.DH_anon_WITH_AES_128_CBC_SHA256 |
                                               TlsCipherSuite.DH_anon_WITH_AES_128_CBC_SHA |
                                              TlsCipherSuite.DH_anon_WITH_AES_256_CBC_SHA);

                // These 3DES suites are kept in FIPS mode whenever configured, independent of the
                // provider check that follows.
                const TlsCipherSuite nonFipsCiphers = TlsCipherSuite.RSA_WITH_3DES_EDE_CBC_SHA | TlsCipherSuite.DHE_DSS_WITH_3DES_EDE_CBC_SHA | TlsCipherSuite.DHE_RSA_WITH_3DES_EDE_CBC_SHA | TlsCipherSuite.DH_anon_WITH_3DES_EDE_CBC_SHA;

                // The AES group survives only if a strong-encryption provider is installed.
                // Continuing the example with no such provider, the result is
                // RSA_WITH_3DES_EDE_CBC_SHA alone. With a provider, RSA_WITH_AES_128_CBC_SHA stays
                // as well.
                return (retVal & nonFipsCiphers) | (CryptographicProviders.IsInstalled(CryptographicProviderCategory.StrongEncryption) ? (retVal & fipsSuites) :TlsCipherSuite.None );
            }

            return retVal;
        }

        /// <summary>
        /// In FIPS mode, any configured version bits other than TLS10, TLS11 and TLS12 are removed.
        /// Otherwise the configured versions are returned unchanged. An empty result is possible if
        /// only other versions were configured.
        /// </summary>
        internal TlsSslVersion GetAllowedTlsVersions()
        {
            if(SecuritySettings.FipsAlgorithmsOnly)
                return tlsVersions & (TlsSslVersion.TLS10|TlsSslVersion.TLS11|TlsSslVersion.TLS12);

            return tlsVersions;
        }

        /// <summary>
        /// Declared last but initialised to false for every new instance. Clone copies it, so a
        /// clone of a used copy is itself used.
        /// </summary>
        private bool isUsed = false;
    }
}
