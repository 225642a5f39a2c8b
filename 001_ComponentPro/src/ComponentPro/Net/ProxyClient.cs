using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ComponentPro.Net
{
    /// <summary>
    /// Provides client connections for TCP network services through HTTP, SOCKS v4, SOCKS v4A 
    /// and SOCKS v5 proxy servers.
    /// </summary>
    [Description("Provides client connections for TCP network services through HTTP, SOCKS v4, SOCKS v4A and SOCKS v5 proxy servers.")]
    [DefaultEvent("ConnectCompleted")]
    public class ProxyClient : Component, IAsyncInvoker
    {
        /// <summary>
        /// Joins the designer container and uses IPv4 with no proxy; a null container throws before
        /// the add.
        /// </summary>
        public ProxyClient(IContainer container)
            : this(AddressFamily.InterNetwork)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            container.Add(this);
        }

        public ProxyClient() : this(AddressFamily.InterNetwork)
        {
        }

        /// <summary>
        /// Takes every setting from the proxy object and passes a null domain; a null proxy throws
        /// on the first property read.
        /// </summary>
        public ProxyClient(WebProxyEx proxy)
            : this(proxy.ProxyType, proxy.AuthenticationMethod, proxy.Server, proxy.Port, proxy.UserName, proxy.Password, null)
        {
        }

        /// <summary>
        /// These values are the method ids passed through the async manager, and OperationExecute
        /// maps each id back to one Connect overload; keep both in step.
        /// </summary>
        private enum OperationId : int
        {
            Connect1 = 0,
            Connect2 = 1,
            Connect3 = 2,
        }

        private bool m_active;
        private ProxySocket m_socket;
        private NetworkStream m_netStream;

        /// <summary>
        /// Int32.MaxValue stands for no timeout, and the Timeout getter shows it as -1.
        /// </summary>
        private int m_timeout = Int32.MaxValue;
        private AddressFamily m_addressFamily;
        private ProxyType m_proxyType;
        private ProxyHttpConnectAuthMethod m_authenticationMethod;
        private string m_proxyHost;
        private int m_proxyPort;
        private string m_userName;
        private string m_password;
        private string m_domainName;

        private bool m_invokeFromCurrentThread;

        /// <summary>
        /// Initializes a new instance of the ProxyClient class.
        /// </summary>
        /// <param name="family">One of the AddressFamily values.</param>
        public ProxyClient(AddressFamily family)
        {
            // Only IPv4 and IPv6 are accepted; this form sets no proxy, Basic auth and proxy port
            // 80, which match the DefaultValue attributes on the properties.
            switch (family)
            {
                case AddressFamily.InterNetwork:
                case AddressFamily.InterNetworkV6:
                    m_addressFamily = family;
                    m_proxyType = ProxyType.None;
                    m_authenticationMethod = ProxyHttpConnectAuthMethod.Basic;
                    m_proxyPort = 80;
                    break;

                default:
                    throw new ArgumentException("Invalid TCP Address Family.", "family");
            }
        }

        /// <summary>
        /// Initializes and opens a new instance of the ProxyClient class using 
        /// the specified proxy authentication information.
        /// </summary>
        /// <param name="proxyType">One of the ProxyType values.</param>
        /// <param name="authenticationMethod">Authentication method.</param>
        /// <param name="proxyHost">Proxy server host name to connect to.</param>
        /// <param name="proxyPort">Proxy server port to connect to.</param>
        /// <param name="userName">Username for authentication.</param>
        /// <param name="password">Password for authentication.</param>
        /// <param name="domain">Domain for authentication.</param>
        public ProxyClient(ProxyType proxyType, ProxyHttpConnectAuthMethod authenticationMethod, string proxyHost, int proxyPort, 
            string userName, string password, string domain)
            : this(AddressFamily.InterNetwork, proxyType, authenticationMethod, proxyHost, proxyPort, userName, password, domain)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProxyClient class.
        /// </summary>
        public ProxyClient(AddressFamily family, ProxyType proxyType, ProxyHttpConnectAuthMethod authenticationMethod, string proxyHost, 
            int proxyPort, string userName, string password, string domain)
        {
            // Unlike the shorter form, this stores the proxy settings exactly as given and checks
            // none of them, except the family.
            switch (family)
            {
                case AddressFamily.InterNetwork:
                case AddressFamily.InterNetworkV6:
                    m_addressFamily = family;
                    m_proxyType = proxyType;
                    m_authenticationMethod = authenticationMethod;
                    m_proxyHost = proxyHost;
                    m_proxyPort = proxyPort;
                    m_userName = userName;
                    m_password = password;
                    m_domainName = domain;
                    break;

                default:
                    throw new ArgumentException("Invalid TCP Address Family.", "family");
            }
        }

        /// <summary>
        /// Initializes and opens a new instance of the ProxyClient class and connects to the specified host.
        /// </summary>
        /// <param name="hostname">The name of the remote host.</param>
        /// <param name="port">The port number of the remote host.</param>
        /// <param name="proxyType">ProxyType.</param>
        /// <param name="authenticationMethod">Authentication method.</param>
        /// <param name="proxyHost">Proxy server host name to connect to.</param>
        /// <param name="proxyPort">Proxy server port to connect to.</param>
        /// <param name="userName">Username for authentication.</param>
        /// <param name="password">Password for authentication.</param>
        /// <param name="domain">Domain for authentication.</param>
        public ProxyClient(string hostname, int port, ProxyType proxyType, ProxyHttpConnectAuthMethod authenticationMethod,
            string proxyHost, int proxyPort, string userName, string password, string domain)
        {
            // Fields are set before the argument checks, so the Connect call below already sees
            // the proxy settings.
            m_addressFamily = AddressFamily.InterNetwork;
            m_proxyType = proxyType;
            m_authenticationMethod = authenticationMethod;
            m_proxyHost = proxyHost;
            m_proxyPort = proxyPort;
            m_userName = userName;
            m_password = password;
            m_domainName = domain;

            if (hostname == null)
                throw new ArgumentNullException("hostname");
            // 0 and 65535 are both accepted; only values outside that range throw.
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException("port");


            try
            {
                Connect(hostname, port);
            }
            catch (Exception ex)
            {
                // These fatal exceptions are rethrown at once, with no socket cleanup attempted.
                if (ex is ThreadAbortException || ex is StackOverflowException || ex is OutOfMemoryException)
                    throw;

                // Any other failure closes a half-made socket before rethrowing, since the caller
                // receives no object it could close.
                if (m_socket != null)
                {
                    m_socket.Close();
                    m_socket = null;
                }
                throw;
            }

        }

        /// <summary>
        /// Closes the ProxyClient connection.
        /// <para>This method closes the ProxyClient connection and releases 
        /// all resources used by the current instance of the ProxyClient class.</para>
        /// </summary>
        public void Close()
        {
            Dispose(true);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified remote network endpoint.
        /// </summary>
        /// <param name="remoteEndPoint">A IPEndPoint that represents the remote host to which you intend to connect.</param>
        public void Connect(IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint == null)
                throw new ArgumentNullException("remoteEndPoint");
            // Unlike the host name overload, this drops any current connection first rather than
            // throwing when already active.
            Disconnect();

            // creates the new proxy socket.
            CreateProxyClient();

            // Because m_active is set only after this call, a failed connect leaves the client
            // inactive, with the new socket left for the next Disconnect.
            m_socket.Connect(remoteEndPoint);

            m_active = true;
        }

        /// <summary>
        /// Connects the client to the specified port on the specified host.
        /// </summary>
        /// <param name="address">The IP address of the host to which you 
        /// intend to connect. </param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        public void Connect(IPAddress address, int port)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException("port");

            IPEndPoint remoteEndPoint = new IPEndPoint(address, port);
            Connect(remoteEndPoint);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified host name and port number.
        /// </summary>
        /// <param name="hostname">The name of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        public void Connect(string hostname, int port)
        {

            if (hostname == null)
                throw new ArgumentNullException("hostname");
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException("port");

            //
            // If we're already active...
            // 
            if (m_active)
                throw new SocketException(10056);

            // The exception is saved so the finally block can decide what is thrown, and a fatal
            // one is rethrown without being saved.
            Exception exception = null;
            try
            {
                // reset the states
                Disconnect();

                // creates the new proxy socket.
                CreateProxyClient();

                m_socket.Connect(hostname, port);

                m_active = true;
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException || ex is StackOverflowException || ex is OutOfMemoryException)
                    throw;
                exception = ex;
            }
            finally
            {
                // A finished attempt must leave the client active; if it does not and nothing was
                // thrown, 10057 (WSAENOTCONN) is thrown instead.
                if (!m_active)
                {
                    if (exception != null)
                        throw exception;
                    throw new SocketException(10057);
                }
            }
        }

        /// <summary>
        /// Disconnects the connection.
        /// </summary>
        public void Disconnect()
        {
            //
            // If we're active...close the socket and set our states
            // 
            if (m_netStream != null)
            {
                m_netStream.Close();
                m_netStream = null;
            }
            if (m_socket != null)
            {
                m_socket.Close();
                m_socket = null;
            }
            // Leaves the client ready for a new Connect, and this is safe to call more than once.
            m_active = false;
        }

        protected override void Dispose(bool disposing)
        {
            // The finalizer passes false and so never touches the socket or stream, which may
            // already be finalized.
            if (disposing)
                this.Disconnect();
            base.Dispose(disposing);
        }
        ~ProxyClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the stream used to send and receive data.
        /// <para>After calling GetStream, use the returned NetworkStream to send and receive data.</para>
        /// </summary>
        /// <returns>NetworkStream object.</returns>
        public NetworkStream GetStream()
        {
            // throw an exception if not connect to a remote host.
            if (m_socket == null)
            {
                throw new InvalidOperationException("ProxyClient is not connected to a remote host.");
            }
            else if (!m_socket.Connected)
            {
                throw new InvalidOperationException("ProxyClient is not connected to a remote host.");
            }
            else if (m_netStream == null)
            {
                // The stream is created only once and then reused; it owns the socket, so closing
                // it also closes the connection.
                m_netStream = new NetworkStream(m_socket.Socket, true);
            }
            return m_netStream;
        }

        /// <summary>
        /// Each connect builds a new ProxySocket from the current settings, so property changes
        /// apply only from the next connect.
        /// </summary>
        private void CreateProxyClient()
        {
            // 
            // Create the new socket
            //
            m_socket = new ProxySocket(m_proxyType, m_authenticationMethod, m_proxyHost, m_proxyPort, m_userName, m_password, m_domainName);
            // The stored value is passed on, so when the timeout is disabled the socket sees
            // Int32.MaxValue and not -1.
            m_socket.Timeout = m_timeout;
        }


        /// <summary>
        /// Gets or sets value indicates whether all events are raised on thread which creates ProxyClient object.
        /// Default value is false.
        /// </summary>
        public bool InvokeFromCurrentThreads
        {
            get { return m_invokeFromCurrentThread; }
            set { m_invokeFromCurrentThread = value; }
        }

        #region Inner workings
        /// <summary>
        /// Called by the async manager on the worker side; the methodId picks the overload and the
        /// args must match its parameter types in order.
        /// </summary>
        static object OperationExecute(object uot, AsyncOperation operation, int methodId, params object[] args)
        {
            ProxyClient o = (ProxyClient)uot;
            OperationId id = (OperationId)methodId;
            switch (id)
            {
                case OperationId.Connect1:
                    o.Connect((string)args[0], (int)args[1]);
                    return null;

                case OperationId.Connect2:
                    o.Connect((System.Net.IPAddress)args[0], (int)args[1]);
                    return null;

                case OperationId.Connect3:
                    o.Connect((System.Net.IPEndPoint)args[0]);
                    return null;
                default:
                    // Ids outside the enum can only come from a mismatch between OperationId and
                    // the StartOperation calls.
                    throw new ArgumentException(string.Format("Unexpected async method id: {0} of {1}.", methodId, "ProxyClient"));

            }
        }

        #endregion

        #region Async Events

        /// <summary>
        /// Occurs when an asynchronous ConnectAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous ConnectAsync operation completes.")]
        public event AsyncCompletedEventHandler ConnectCompleted;

        /// <summary>
        /// Raises the ConnectCompleted event.
        /// </summary>
        protected virtual void OnConnectCompleted(object sender, AsyncCompletedEventArgs e)
        {
            AsyncCompletedEventHandler handler = ConnectCompleted;
            if (handler != null)
                handler(sender, e);
        }

        #endregion

        #region Operation Functions

        /// <summary>
        /// Connects the client to the specified port on the specified host.
        /// </summary>
        /// <param name="address">The IP address of the host to which you 
        /// intend to connect.</param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="callback">An AsyncCompletedEventHandler that references
        /// the method to invoke when the operation is complete.</param>
        /// <param name="userState">A user-defined object that is passed to the method 
        /// invoked when the asynchronous operation completes.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(IPAddress address, int port, AsyncCompletedEventHandler callback, object userState)
        {
            // The arguments are not checked here; bad values surface as errors from Connect
            // through the completion callback.
            return AsyncHelper.Start(this, callback, userState, OperationExecute, (int)OperationId.Connect2, address, port);
        }

        /// <summary>
        /// Connects the client to the specified port on the specified host.
        /// </summary>
        /// <param name="address">The IP address of the host to which you 
        /// intend to connect.</param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="userState">A user-defined object that is passed to the method 
        /// invoked when the asynchronous operation completes.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(IPAddress address, int port, object userState)
        {
            // The overloads without a callback send completion to OnConnectCompleted, which raises
            // ConnectCompleted.
            return ConnectAsync(address, port, OnConnectCompleted, userState);
        }

        /// <summary>
        /// Connects the client to the specified port on the specified host.
        /// </summary>
        /// <param name="address">The IP address of the host to which you 
        /// intend to connect.</param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(IPAddress address, int port)
        {
            return ConnectAsync(address, port, OnConnectCompleted, null);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified host name and port number.
        /// </summary>
        /// <param name="host">The name of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="callback">An AsyncCompletedEventHandler that references
        /// the method to invoke when the operation is complete.</param>
        /// <param name="userState">A user-defined object that is passed to the method 
        /// invoked when the asynchronous operation completes.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(string host, int port, AsyncCompletedEventHandler callback, object userState)
        {
            return AsyncHelper.Start(this, callback, userState, OperationExecute, (int)OperationId.Connect1, host, port);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified host name and port number.
        /// </summary>
        /// <param name="host">The name of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="userState">A user-defined object that is passed to the method 
        /// invoked when the asynchronous operation completes.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(string host, int port, object userState)
        {
            return ConnectAsync(host, port, OnConnectCompleted, userState);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified host name and port number.
        /// </summary>
        /// <param name="host">The name of the remote host to which you 
        /// intend to connect.</param>
        /// <param name="port">The port number of the remote host to which you 
        /// intend to connect.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(string host, int port)
        {
            return ConnectAsync(host, port, OnConnectCompleted, null);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified remote network endpoint.
        /// </summary>
        /// <param name="remoteEndPoint">A IPEndPoint that represents the remote 
        /// host to which you intend to connect.</param>
        /// <param name="callback">An AsyncCompletedEventHandler that references
        /// the method to invoke when the operation is complete.</param>
        /// <param name="userState">A user-defined object that is passed to the method 
        /// invoked when the asynchronous operation completes.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(IPEndPoint remoteEndPoint, AsyncCompletedEventHandler callback, object userState)
        {
            return AsyncHelper.Start(this, callback, userState, OperationExecute, (int)OperationId.Connect3, remoteEndPoint);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified remote network endpoint.
        /// </summary>
        /// <param name="remoteEndPoint">A IPEndPoint that represents the remote 
        /// host to which you intend to connect.</param>
        /// <param name="userState">A user-defined object that is passed to the method 
        /// invoked when the asynchronous operation completes.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(IPEndPoint remoteEndPoint, object userState)
        {
            return ConnectAsync(remoteEndPoint, OnConnectCompleted, userState);
        }

        /// <summary>
        /// Connects the client to a remote TCP host using the specified remote network endpoint.
        /// </summary>
        /// <param name="remoteEndPoint">A IPEndPoint that represents the remote 
        /// host to which you intend to connect.</param>
        /// <returns>An ExtendedAsyncResult that references the asynchronous request.</returns>
        public ExtendedAsyncResult ConnectAsync(IPEndPoint remoteEndPoint)
        {
            return ConnectAsync(remoteEndPoint, OnConnectCompleted, null);
        }

        #endregion

        /// <summary>
        /// Gets or sets the value indicates whether connection is active.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected bool Active
        {
            get { return m_active; }
            set { m_active = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Available { get { return m_socket != null ? m_socket.Available : 0; } }

        /// <summary>
        /// Gets the underlying Socket.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Socket ClientSocket { get { return m_socket != null ? m_socket.Socket : null; } }


        /// <summary>
        /// Setting this replaces the socket without closing the old one, and it leaves the active
        /// flag and stream as they are.
        /// </summary>
        internal ProxySocket ProxySocket
        {
            get { return m_socket; }
            set { m_socket = value; }
        }

        /// <summary>
        /// Gets a value that indicates whether a connection to a remote host has been made.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool Connected { get { return m_socket != null ? m_socket.Connected : false; } }

        /// <summary>
        /// Gets or sets the time-out (in milliseconds) for outgoing connection attempts.
        /// </summary>
        [Description("Specifies the length of time before the operation times out (specify -1 or 0 to indicate that the request does not time out which is default).")]
        [Category("Proxy"), DefaultValue(Int32.MaxValue)]
        public int Timeout
        {
            // Both the no-timeout marker and -1 read back as -1.
            get { return m_timeout == Int32.MaxValue ? -1 : m_timeout; }
            set
            {
                // Values from -1 to 0 disable the timeout, and 1 to 499 are raised to 500; for
                // example 200 is stored as 500 and 0 is stored as -1.
                if (value < -1)
                    throw new ArgumentOutOfRangeException("value", value,"Timeout is out of range of valid values.");

                if (value < 1)
                    m_timeout = -1;
                else if (value < 500)
                    m_timeout = 500;
                else
                    m_timeout = value;
                // The live socket gets the raw value, not the clamped one, so an open socket given
                // 200 uses 200 while the next socket gets 500.
                if (m_socket != null)
                    m_socket.Timeout = value;
            }
        }

        /// <summary>
        /// Gets or sets address family of the client.
        /// </summary>
        [Description("Specifies the addressing scheme that an instance of the ProxySocket class can use.")]
        [Category("Proxy"), DefaultValue(AddressFamily.InterNetwork)]
        public AddressFamily Family
        {
            get { return m_addressFamily; }
            set
            {
                // This and the other proxy settings are locked while a socket exists, since they
                // only take effect when a socket is created.
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");
                m_addressFamily = value;
            }
        }

        /// <summary>
        /// Gets or sets type of proxies.
        /// </summary>
        [Category("Proxy"),Description("Specifies the proxy type.")]
        [DefaultValue(ProxyType.None)]
        public ProxyType ProxyType
        {
            get { return m_proxyType; }
            set
            {
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");
                m_proxyType = value;
            }
        }

        /// <summary>
        /// Gets or sets authentication method for the http proxy connection.
        /// </summary>
        [Description("Specifies the authentication method.")]
        [Category("Proxy"), DefaultValue(ProxyHttpConnectAuthMethod.Basic)]
        public ProxyHttpConnectAuthMethod AuthenticationMethod
        {
            get { return m_authenticationMethod; }
            set
            {
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");
                m_authenticationMethod = value;
            }
        }
        /// <summary>
        /// Gets or sets the hostname for the proxy server.
        /// </summary>
        [Category("Proxy"), Description("Specifies the hostname of the proxy server.")]
        [DefaultValue(null)]
        public string ProxyHost
        {
            get { return m_proxyHost; }
            set
            {
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");

                m_proxyHost = value;
            }
        }
        /// <summary>
        /// Gets or sets the port number for the proxy server.
        /// </summary>
        [Description("Specifies the port of the proxy server.")]
        [Category("Proxy"), DefaultValue(80)]
        public int ProxyPort
        {
            get { return m_proxyPort; }
            set
            {
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");
                m_proxyPort = value;
            }
        }
        /// <summary>
        /// Get or sets the username for the proxy server.
        /// </summary>
        [Category("Proxy"), Description("Specifies the user name to submit to the proxy server for authentication.")]
        [DefaultValue(null)]
        public string UserName
        {
            get { return m_userName; }
            set
            {
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");
                m_userName = value;
            }
        }
        /// <summary>
        /// Get or sets the password for the proxy server.
        /// </summary>
        [Description("Specifies the password to submit to the proxy server for authentication.")]
        [Category("Proxy"), DefaultValue(null)]
        public string Password
        {
            get { return m_password; }
            set
            {
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");
                m_password = value;
            }
        }
        /// <summary>
        /// Get or sets the domain name for the proxy server.
        /// </summary>
        [Category("Proxy"),Description("Specifies the domain to submit to the proxy server for authentication.")]
        [DefaultValue(null)]
        public string Domain
        {
            get { return m_domainName; }
            set
            {
                if (m_socket != null)
                    throw new InvalidOperationException("ProxyClient is already connected to a remote host. You should close the connection before setting the property.");

                m_domainName = value;
            }
        }
    }
}
