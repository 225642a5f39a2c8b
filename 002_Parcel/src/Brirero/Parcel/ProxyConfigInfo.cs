namespace Brirero.Parcel
{
    /// <source>
    /// @(Demand classes="Back_Connection")
    /// </source>
    public class ProxyConfigInfo
    {
        /// <summary>
        /// The ProxyType enumeration
        /// </summary>
        public enum enumProxyType
        {
            /// <summary>
            /// Represents an HTTP Proxy type. This is the default.
            /// </summary>
            HTTP,

            /// <summary>
            /// Represents an SOCKS Proxy type.
            /// </summary>
            SOCKS5
        }// ProxyConfigInfo.enumProxyType

        /// <summary>
        /// Defaults are set in the constructor, and Load then overrides each one that is found in
        /// the registry.
        /// </summary>
        private bool _UseProxy;
        private string _ProxyAddress;
        private uint _ProxyPort;
        private enumProxyType _ProxyType;
        private string _ProxyUser;
        private string _ProxyPass;

        /// <summary>
        /// Gets or sets a value indicating whether [use proxy].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use proxy]; otherwise, <c>false</c>.
        /// </value>
        public bool UseProxy
        {
            get { return _UseProxy; }
            set { _UseProxy = value; }
        }// UseProxy

        /// <summary>
        /// Gets or sets the proxy address.
        /// </summary>
        /// <value>
        /// The proxy address.
        /// </value>
        public string ProxyAddress
        {
            get { return _ProxyAddress; }
            set { _ProxyAddress = value; }
        }// ProxyAddress

        /// <summary>
        /// Gets or sets the proxy port.
        /// </summary>
        /// <value>
        /// The proxy port.
        /// </value>
        public uint ProxyPort
        {
            get { return _ProxyPort; }
            set { _ProxyPort = value; }
        }// ProxyPort


        /// <summary>
        /// Gets or sets the type of the proxy.
        /// </summary>
        /// <value>
        /// The type of the proxy.
        /// </value>
        public enumProxyType ProxyType
        {
            get { return _ProxyType; }
            set { _ProxyType = value; }
        }// ProxyType

        /// <summary>
        /// Gets or sets the name of the proxy user.
        /// </summary>
        /// <value>
        /// The name of the proxy user.
        /// </value>
        public string ProxyUser
        {
            get { return _ProxyUser; }
            set { _ProxyUser = value; }
        }// ProxyUser

        /// <summary>
        /// Gets or sets the proxy password.
        /// </summary>
        /// <value>
        /// The proxy password.
        /// </value>
        public string ProxyPass
        {
            get { return _ProxyPass; }
            set { _ProxyPass = value; }
        }// ProxyPass

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyConfigInfo" /> class.
        /// </summary>
        public ProxyConfigInfo()
        {
            _UseProxy = false;
            // Used only when the registry has no ProxyAddress value, because Load passes the
            // current field as the fallback.
            _ProxyAddress = "127.0.0.1";
            _ProxyPort = 8080;
            _ProxyUser = string.Empty;
            _ProxyPass = string.Empty;
            _ProxyType = enumProxyType.HTTP;

            // Loading from the registry is part of construction, so a new instance already
            // reflects the stored settings. The result of Load is ignored here.
            Load();
        }// ProxyConfigInfo

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // A failed read leaves that field at its previous value and makes Load return false.
            // The other fields still load.
            bool retVal = true;
            // The key is created before reading, so a missing key yields the defaults rather than
            // failing.
            RegistryUtils.CreateRegistryKey("Network");

            try
            {
                _UseProxy = RegistryUtils.GetRegBoolValue("Network", "UseProxy", _UseProxy);
            }
            catch { retVal = false; }

            try
            {
                _ProxyAddress = RegistryUtils.GetRegStringValue("Network", "ProxyAddress", _ProxyAddress);
            }
            catch { retVal = false; }

            try
            {
                _ProxyPort = RegistryUtils.GetRegDWordValue("Network", "ProxyPort", _ProxyPort);
            }
            catch { retVal = false; }

            try
            {
                uint _enumtype = RegistryUtils.GetRegDWordValue("Network", "ProxyType", (uint)_ProxyType);
                // The stored number is cast directly: 0 is HTTP and 1 is SOCKS5. Other numbers are
                // kept as values that are not defined in the enum.
                _ProxyType = (enumProxyType)_enumtype;
            }
            catch { retVal = false; }

            try
            {
                _ProxyUser = RegistryUtils.GetRegStringValue("Network", "ProxyUser", _ProxyUser);
            }
            catch { retVal = false; }

            try
            {
                _ProxyPass = RegistryUtils.GetRegStringValue("Network", "ProxyPass", _ProxyPass);
            }
            catch { retVal = false; }

            // Returns true only when every value was read without an exception.
            return (retVal);
        }// Load
    }// ProxyConfigInfo
}
