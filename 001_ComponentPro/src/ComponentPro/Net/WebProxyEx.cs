using System;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using ComponentPro.Security.Cryptography;

namespace ComponentPro.Net
{
    /// <summary>
    /// Represents an implementation of IWebProxy.
    /// </summary>
    [Serializable]
    public class WebProxyEx : IWebProxy, ISocketFactory, IDeserializationCallback

    {
        #region Private Fields
        /// <summary>
        /// Null means no buffer size has been chosen; set values are never below 1024.
        /// </summary>
        private int? _receiveBufferSize;
        private int? _sendBufferSize;
        /// <summary>
        /// The credential is not serialized; user name, password and domain are kept in plain
        /// fields and rebuilt into a NetworkCredential after deserialization.
        /// </summary>
        [NonSerialized]
        private NetworkCredential _credentials;
        private string _domain;
        private System.Text.Encoding _encoding;
        private string _server;
        private ProxyHttpConnectAuthMethod _authenticationMethod;
        private string _password;
        private int _port;
        /// <summary>
        /// Holds the address, local bypass flag and bypass list; the address is rebuilt from type,
        /// server and port before every bypass check.
        /// </summary>
        private WebProxy _webProxy;
        private PortRange _localPortRange;
        private int _sendRetryTimeout;
        private ProxyType _proxyType;
        private string _userName;
        #endregion

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public WebProxyEx()
            : this(ProxyType.None, ProxyHttpConnectAuthMethod.Basic, null, 1080, null)
        {
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public WebProxyEx(ProxyType proxyType, string host, int port)
            : this(proxyType, ProxyHttpConnectAuthMethod.Basic, host, port, null)
        {
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public WebProxyEx(ProxyType proxyType, string host, int port, string username)
            : this(proxyType, ProxyHttpConnectAuthMethod.Basic, host, port, null)
        {
            // Outside medium trust these setters fill a new NetworkCredential; the password starts
            // empty rather than null.
            UserName = username;
            Password = "";
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public WebProxyEx(
            ProxyType proxyType,
            ProxyHttpConnectAuthMethod authenticationMethod,
            string host,
            int port,
            NetworkCredential credentials)
            : this(proxyType, authenticationMethod, host, port, false, credentials)
        {
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public WebProxyEx(
            ProxyType proxyType,
            ProxyHttpConnectAuthMethod authenticationMethod,
            string host,
            int port,
            bool bypassOnLocal,
            NetworkCredential credentials)
        {
            // Init must run first: it creates the WebProxy that the bypass setters write through,
            // and sets defaults that the assignments below may override.
            Init();
            this.ProxyType = proxyType;
            AuthenticationMethod = authenticationMethod;
            Server = host;
            Port = port;

            BypassProxyOnLocal = bypassOnLocal;
            // Credentials go last; null clears user name, password and domain.
            Credentials = credentials;
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        public WebProxyEx(
            ProxyType proxyType,
            ProxyHttpConnectAuthMethod authenticationMethod,
            string host,
            int port,
            bool bypassOnLocal,
            string[] bypassList,
            NetworkCredential credentials)
            : this(proxyType, authenticationMethod, host, port, bypassOnLocal, credentials)
        {
            // A null list throws here, after all other settings are in place.
            BypassList = bypassList;
        }

        /// <summary>
        /// Copies the IWebProxyEx object.
        /// </summary>
        /// <returns>The copy IWebProxyEx object.</returns>
        public virtual WebProxyEx Clone()
        {
            // CreateClone lets a derived type supply its own instance; its constructor has already
            // run Init, so each value below replaces a default.
            WebProxyEx webProxy = CreateClone();
            webProxy.Server = Server;
            webProxy.Port = Port;
            webProxy.BypassProxyOnLocal = BypassProxyOnLocal;
            // The same NetworkCredential object ends up in both proxies, so changing UserName,
            // Password or Domain on either one outside medium trust alters the credential both
            // hold.
            webProxy.Credentials = Credentials;
            webProxy.AuthenticationMethod = AuthenticationMethod;
            webProxy.Encoding = Encoding;
            webProxy.LocalPortRange = LocalPortRange;
            webProxy.ProxyType = ProxyType;
            webProxy.SendRetryTimeout = SendRetryTimeout;
            webProxy.BypassList = BypassList;
            webProxy.SendBufferSize = SendBufferSize;
            // Copied after Init, so the clone keeps this instance's receive size instead of any
            // size Init chose.
            webProxy.ReceiveBufferSize = ReceiveBufferSize;
            return webProxy;
        }

        /// <summary>
        /// 	<para>Prepares instance.</para>
        /// </summary>
        /// <returns>No value is returned.</returns>
        private void Init()
        {
            LocalPortRange = PortRange.Any;
            _webProxy = new WebProxy();
            Encoding = c_A7.c_Q7;

            // Larger TCP/IP receive buffer on Windows version 6.2 and later 6.x releases.
            OperatingSystem osInfo = Environment.OSVersion;
            // Major version must be exactly 6, so later major versions get no preset size.
            if (osInfo.Platform == PlatformID.Win32NT && osInfo.Version.Major == 6 && osInfo.Version.Minor >= 2)
            {
                _receiveBufferSize = 128 * 1024;
            }
        }

        /// <summary>
        /// 	<para>Creates a copy of the IWebProxyEx object.</para>
        /// </summary>
        /// <returns>
        /// 	<para>No value is returned.</para>
        /// </returns>
        protected virtual WebProxyEx CreateClone()
        {
            return new WebProxyEx();
        }
        #region IWebProxyEx Members
        /// <summary>
        /// 	<para>Returns the URI of a proxy.</para>
        /// </summary>
        /// <returns>
        /// 	<para>A Uri instance that contains the URI of the proxy used to contact destination.
        /// </para>
        /// </returns>
        /// <param name="destination">
        /// 	<para>A Uri object that specifies the requested Internet resource.</para>
        /// </param>
        public Uri GetProxy(Uri destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            // A bypassed destination is returned unchanged, which tells the caller to connect
            // directly.
            if (IsBypassed(destination))
            {
                return destination;
            }
            // IsBypassed has just rebuilt this address from the current settings.
            return _webProxy.Address;
        }

        /// <summary>
        /// 	<para>Returns the proxy URL.</para>
        /// </summary>
        /// <returns>
        /// 	<para>The proxy URL.</para>
        /// </returns>
        protected virtual Uri GetProxyAddress()
        {
            // None and any other type give null, which makes every destination bypassed.
            switch (_proxyType)
            {
                case ProxyType.Socks4:
                    return GetProxyAddress(_server, _port, "socks4");
                case ProxyType.Socks4A:
                    return GetProxyAddress(_server, _port, "socks4a");
                case ProxyType.Socks5:
                    return GetProxyAddress(_server, _port, "socks5");
                case ProxyType.HttpConnect:
                    return GetProxyAddress(_server, _port, "http");
            }
            return null;
        }

        /// <summary>
        /// Returns the proxy url of the specified hostname and port number.
        /// </summary>
        /// <param name="hostName">server ip or host name.</param>
        /// <param name="port">server port number.</param>
        /// <param name="schema">proxy schema such as socks5.</param>
        /// <returns>proxy address.</returns>
        protected Uri GetProxyAddress(string hostName, int port, string schema)
        {
            System.Net.IPEndPoint endPoint = ProxySocket.ToEndPoint(hostName, port);
            Uri addrApi;
            if (endPoint != null && endPoint.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                addrApi = new Uri(schema + "://[" + hostName + "]:" + port);
            else
                addrApi = new Uri(schema + "://" + hostName + ":" + port);
            return addrApi;
        }

        /// <summary>
        /// 	<para>Indicates whether the proxy should be used for a particular
        /// URI.</para>
        /// </summary>
        /// <returns>
        /// 	<para>false if the proxy should be used for host; otherwise, true.
        /// </para>
        /// </returns>
        /// <param name="host">
        /// 	<para>The Uri of the host to check for proxy usage.</para>
        /// </param>
        public bool IsBypassed(Uri host)
        {
            if (host == null)
                throw new ArgumentNullException("host");

            // Rebuilt on every check, so changes to ProxyType, Server or Port take effect at once.
            SetProxyAddress();
            if (_webProxy.Address == null)
            {
                // Without a proxy address everything connects directly.
                return true;
            }
            // With both the proxy and the host on loopback, BypassProxyOnLocal alone decides and
            // the bypass list is not consulted.
            if (_webProxy.Address != null && _webProxy.Address.IsLoopback && host.IsLoopback)
            {
                return _webProxy.BypassProxyOnLocal;
            }
            return _webProxy.IsBypassed(host);
        }

        /// <summary>
        /// Checks if the proxy should be used for the specified host and port.
        /// </summary>
        /// <param name="hostName">A server address.</param>
        /// <param name="port">A port number.</param>
        /// <returns>
        /// False if the proxy should be used for the specified host and port.
        /// </returns>
        public virtual bool IsBypassed(string hostName, int port)
        {
            // The scheme only serves to build a Uri for the bypass check.
            Uri addrApi = GetProxyAddress(hostName, port, "smtp");
            return IsBypassed(addrApi);
        }

        /// <summary>
        /// Creates a new socket for this datagram.
        /// </summary>
        ISocket ISocketFactory.CreateSocket()
        {
            // Each socket is built around this proxy instance itself.
            return new ProxySocket(this);
        }
        #endregion
        private void SetProxyAddress()
        {
            _webProxy.Address = GetProxyAddress();
        }
        // deserialization.
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // Rebuilds the credential dropped from serialization; this runs even when all three
            // fields are null.
            _credentials = new NetworkCredential(_userName, _password, _domain);
        }

        /// <summary>
        /// Converts this instance to the human-readable string representation.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            string schema;
            switch (_proxyType)
            {
                case ProxyType.None:
                    // None prints neither server nor port; other types print for example "SOCKS5
                    // host:1080".
                    return "none";
                case ProxyType.Socks4:
                    schema = "SOCKS4";
                    break;
                case ProxyType.Socks4A:
                    schema = "SOCKS4A";
                    break;
                case ProxyType.Socks5:
                    schema = "SOCKS5";
                    break;
                case ProxyType.HttpConnect:
                    schema = "HTTP CONNECT";
                    break;
                default:
                    schema = "UNKNOWN";
                    break;
            }
            return string.Format("{0} {1}:{2}", schema, _server, _port);
        }

        /// <summary>
        /// Gets or sets authentication method for HTTP CONNECT proxy.
        /// </summary>	
        public ProxyHttpConnectAuthMethod AuthenticationMethod
        {
            get
            {
                return _authenticationMethod;
            }
            set
            {
                // Enum.IsDefined rejects integers cast to the enum that match no declared member.
                if (!Enum.IsDefined(typeof(ProxyHttpConnectAuthMethod), value))
                    throw new ArgumentOutOfRangeException("value");
                _authenticationMethod = value;
            }
        }

        /// <summary>
        /// 	<para>Gets a queue of local addresses, server names, or domain names that should be or 
        /// should not be routed through the proxy server.</para>
        /// </summary>
        public System.Collections.ArrayList BypassArrayList
        {
            get
            {
                // The live list held by the inner WebProxy.
                return _webProxy.BypassArrayList;
            }
        }

        /// <summary>
        /// 	<para>Gets or sets a list of local addresses, server names, or domain
        /// names that should or should not be routed through the proxy
        /// server.</para>
        /// </summary>		
        public string[] BypassList
        {
            get
            {
                return _webProxy.BypassList;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _webProxy.BypassList = value;
            }
        }

        /// <summary>
        /// 	<para>Gets or sets a Boolean value that determines whether the address
        /// specified by the Address property should be used for the
        /// local intranet.</para>
        /// </summary>		
        public bool BypassProxyOnLocal
        {
            get
            {
                return _webProxy.BypassProxyOnLocal;
            }
            set
            {
                _webProxy.BypassProxyOnLocal = value;
            }
        }

        /// <summary>
        /// 	<para>Gets or sets the credentials to submit to the proxy server for
        /// authentication.</para>
        /// </summary>		
        public ICredentials Credentials
        {
            get
            {
                return _credentials;
            }
            set
            {
                if (value == null)
                {
                    // Null clears the three plain fields too, keeping them in step with the
                    // credential.
                    _credentials = null;
                    _userName = null;
                    _domain = null;
                    _password = null;
                    return;
                }
                // Only NetworkCredential is accepted because its parts are copied into the fields
                // that survive serialization.
                if (!(value is NetworkCredential))
                    throw new NotSupportedException("Unsupported credential type.");

                _credentials = (NetworkCredential)value;
                _userName = _credentials.UserName;
                _domain = _credentials.Domain;
                _password = _credentials.Password;
            }
        }

        /// <summary>
        /// Gets or sets proxy domain.
        /// </summary>		
        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                // Under medium trust only the plain field changes and the credential object is
                // left alone; otherwise the credential is created on first use and both are kept
                // in step.
                if (SecuritySettings.MediumTrust)
                {
                    _domain = value;
                }
                else
                {
                    if (_credentials == null)
                        _credentials = new NetworkCredential();
                    _credentials.Domain = value;
                    _domain = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets text encoding to be used for proxy server's response.
        /// </summary>
        public System.Text.Encoding Encoding
        {
            get
            {
                return _encoding;
            }
            set
            {
                _encoding = value;
            }
        }

        /// <summary>
        /// Gets or sets proxy server host.
        /// </summary>
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
            }
        }

        /// <summary>
        /// Gets or sets local port range to be used while connecting to remote host using proxy.
        /// </summary>
        public PortRange LocalPortRange
        {
            get
            {
                return _localPortRange;
            }
            set
            {
                // Null falls back to PortRange.Any, so the getter never returns null.
                if (value == null)
                    value = PortRange.Any;
                _localPortRange = value;
            }
        }

        /// <summary>
        /// Gets or sets proxy password.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                // Same rule as Domain: medium trust touches only the field.
                if (SecuritySettings.MediumTrust)
                {
                    _password = value;
                }
                else
                {
                    if (_credentials == null)
                        _credentials = new NetworkCredential();
                    _credentials.Password = value;
                    _password = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets proxy port.
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                // Zero is rejected along with anything outside 1 to 65535.
                if (value < 1 || value > 65535)
                    throw new ArgumentOutOfRangeException("value");
                _port = value;
            }
        }

        /// <summary>
        /// Gets or sets type of the proxy.
        /// </summary>		
        public ProxyType ProxyType
        {
            get
            {
                return _proxyType;
            }
            set
            {
                if (!Enum.IsDefined(typeof(ProxyType), value))
                    throw new ArgumentOutOfRangeException("value");

                _proxyType = value;
            }
        }

        /// <summary>
        /// Gets or sets TCP/IP receive buffer size.
        /// </summary>
        public int? ReceiveBufferSize
        {
            get
            {
                return _receiveBufferSize;
            }
            set
            {
                // Null, zero or negative clears the size; smaller positive values are raised, so
                // 512 becomes 1024.
                if (value == null || value <= 0)
                {
                    _receiveBufferSize = null;
                }
                else
                {
                    _receiveBufferSize = Math.Max(1024, value.Value);
                }
            }
        }

        /// <summary>
        /// Gets or sets TCP/IP send buffer size.
        /// </summary>
        public int? SendBufferSize
        {
            get
            {
                return _sendBufferSize;
            }
            set
            {
                // Same rule as ReceiveBufferSize: 300 becomes 1024, 0 becomes null.
                if (value == null || value <= 0)
                {
                    _sendBufferSize = null;
                }
                else
                {
                    _sendBufferSize = Math.Max(1024, value.Value);
                }
            }
        }

        /// <summary>
        /// Gets or sets timeout to send data again automatically.
        /// </summary>
        public int SendRetryTimeout
        {
            get
            {
                return _sendRetryTimeout;
            }
            set
            {
                // -1 is the only negative value allowed.
                if (value < -1)
                    throw new ArgumentOutOfRangeException("value", value, "Timeout is out of range of valid values.");

                // 0 and -1 both become Timeout.Infinite; 1 to 999 are raised to 1000, so 250
                // becomes 1000.
                if (value < 1)
                    value = Timeout.Infinite;
                else if (value < 1000)
                    value = 1000;
                _sendRetryTimeout = value;
            }
        }

        /// <summary>
        ///  Gets or sets user name.
        /// </summary>		
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                // Same rule as Domain: medium trust touches only the field.
                if (SecuritySettings.MediumTrust)
                {
                    _userName = value;
                }
                else
                {
                    if (_credentials == null)
                        _credentials = new NetworkCredential();
                    _credentials.UserName = value;
                    _userName = value;
                }
            }
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="proxyType">Type of the proxy.</param>
        /// <param name="authenticationMethod">HTTP CONNECT authentication method.</param>
        /// <param name="host">Host name.</param>
        /// <param name="port">Port.</param>
        /// <param name="userName">Proxy username.</param>
        /// <param name="password">Proxy password.</param>
        /// <param name="domain">Proxy domain.</param>		
        public WebProxyEx(
            ProxyType proxyType,
            ProxyHttpConnectAuthMethod authenticationMethod,
            string host,
            int port,
            string userName,
            string password,
            string domain)
        {
            Init();
            this.ProxyType = proxyType;
            AuthenticationMethod = authenticationMethod;
            Server = host;
            Port = port;
            // Fields are set directly, bypassing the property setters, so no NetworkCredential is
            // created; Credentials returns null until one is assigned or the object is
            // deserialized.
            _userName = userName;
            _password = password;
            _domain = domain;
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="proxyType">Type of the proxy.</param>
        /// <param name="authenticationMethod">HTTP CONNECT authentication method.</param>
        /// <param name="host">Host name.</param>
        /// <param name="port">Port.</param>
        /// <param name="bypassOnLocal">Local addresses to bypass proxy.</param>
        /// <param name="userName">Proxy username.</param>
        /// <param name="password">Proxy password.</param>
        /// <param name="domain">Proxy domain.</param>		
        public WebProxyEx(
            ProxyType proxyType,
            ProxyHttpConnectAuthMethod authenticationMethod,
            string host,
            int port,
            bool bypassOnLocal,
            string userName,
            string password,
            string domain)
        {
            Init();
            this.ProxyType = proxyType;
            AuthenticationMethod = authenticationMethod;
            Server = host;
            Port = port;
            BypassProxyOnLocal = bypassOnLocal;
            // Fields only, as above; no credential object is created.
            _userName = userName;
            _password = password;
            _domain = domain;
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="proxyType">Type of the proxy.</param>
        /// <param name="authenticationMethod">HTTP CONNECT authentication method.</param>
        /// <param name="host">Host name.</param>
        /// <param name="port">Port.</param>
        /// <param name="bypassOnLocal">Local addresses to bypass proxy.</param>
        /// <param name="bypassList">List of addresses to bypass proxy.</param>
        /// <param name="userName">Proxy username.</param>
        /// <param name="password">Proxy password.</param>
        /// <param name="domain">Proxy domain.</param>		
        public WebProxyEx(
            ProxyType proxyType,
            ProxyHttpConnectAuthMethod authenticationMethod,
            string host,
            int port,
            bool bypassOnLocal,
            string[] bypassList,
            string userName,
            string password,
            string domain)
        {
            Init();
            this.ProxyType = proxyType;
            AuthenticationMethod = authenticationMethod;
            Server = host;
            Port = port;
            BypassProxyOnLocal = bypassOnLocal;
            // A null bypass list throws before the credential fields are set.
            BypassList = bypassList;
            // Fields only, as above; no credential object is created.
            _userName = userName;
            _password = password;
            _domain = domain;
        }
    }
}
