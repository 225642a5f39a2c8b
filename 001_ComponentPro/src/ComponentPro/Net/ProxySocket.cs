/*
 * Wraps a TCP connection that may reach its destination through a proxy described by WebProxyEx
 * settings, and exposes it through ISocket. Two layers share the work: an InternalProxySocket
 * performs connect, listen and accept, and a plain Socket taken from its InternalSocket carries
 * the data once a connection exists. The synchronous Connect, Listen and Accept call their Begin
 * counterparts and then end them, and every End path refreshes the data socket from the internal
 * one. Close nulls both layers, and that null state is what the disposed and not-connected checks
 * test. Buffer sizes and the timeout are stored here and pushed into the internal socket before
 * connecting or listening.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace ComponentPro.Net
{

    public class ProxySocket : ISocket
    // ----------------------------------------------------------------------
    {
        /// <summary>
        /// Handshake layer. Null after Close, which ThrowIfDisposed treats as disposed. Accept,
        /// EndAccept and a bypassed connect replace it with a new instance.
        /// </summary>
        private InternalProxySocket m_pSocket;
        /// <summary>
        /// Null means no explicit size, and ApplySendReceiveBufferSize then leaves the internal
        /// socket's size untouched. The same applies to m_iRecvBufSize.
        /// </summary>
        private int? m_iSendBufSize;
        private int? m_iRecvBufSize;
        /// <summary>
        /// Milliseconds. The default int.MaxValue is reported as -1 by the Timeout getter, and
        /// WaitForAR then waits about 24.8 days. The setter stores -1 for no limit instead.
        /// </summary>
        private int m_iTimeout = int.MaxValue;
        /// <summary>
        /// Private copy of the proxy settings. It is also returned as ISocket.Factory, and
        /// CheckProxyBypassed replaces it for the rest of this instance's life.
        /// </summary>
        private WebProxyEx m_pSocketProxy;
        /// <summary>
        /// Data socket used by Send, Receive and the status properties. Null until a connect or
        /// listen completes, after Close, and after a SOCKS accept.
        /// </summary>
        private Socket m_pSock;


        #region "Constructor logic"


        // --------------------------------------------------
        public ProxySocket()
            : this(new WebProxyEx())
        // --------------------------------------------------
        {
        }


        // --------------------------------------------------
        public ProxySocket(Socket socket)
            : this(new WebProxyEx())
        // --------------------------------------------------
        {
            // The chained constructor has already built an internal socket from default settings.
            // These checks then run in the order null, socket type, blocking, protocol, so the
            // first that fails decides the exception.
            if (socket == null)
            {
                throw new ArgumentNullException("socket");
            }

            if (socket.SocketType != SocketType.Stream)
            {
                throw new ArgumentException(
                    "Only stream sockets are supported.", "socket");
            }

            if (socket.Blocking == false)
            {
                throw new ArgumentException(
                    "Non-blocking sockets are not supported.", "socket");
            }

            if (socket.ProtocolType != ProtocolType.Tcp)
            {
                throw new ArgumentException(
                    "Only TCP sockets are supported.", "socket");
            }

            // The caller's socket becomes the internal connection. Storing it in m_pSock makes
            // Connected, Send and Receive usable at once, without calling Connect.
            m_pSocket.AttachInternalSocket(socket);
            m_pSock = socket;
        }


        // --------------------------------------------------
        public ProxySocket(WebProxyEx proxy)
            : base()
        // --------------------------------------------------
        {
            // Settings are copied field by field into a new object, so later changes to the
            // caller's proxy object do not alter what this instance reports.
            m_pSocketProxy = new WebProxyEx();
            m_pSocketProxy.ProxyType = proxy.ProxyType;
            m_pSocketProxy.AuthenticationMethod = proxy.AuthenticationMethod;
            m_pSocketProxy.Server = proxy.Server;
            m_pSocketProxy.Port = proxy.Port;
            m_pSocketProxy.UserName = proxy.UserName;
            m_pSocketProxy.Password = proxy.Password;
            m_pSocketProxy.Domain = proxy.Domain;

            m_pSocketProxy.Encoding = proxy.Encoding;

            m_pSocketProxy.SendRetryTimeout = proxy.SendRetryTimeout;
            m_pSocketProxy.LocalPortRange = proxy.LocalPortRange;
            m_pSocketProxy.BypassList = proxy.BypassList;

            m_pSocketProxy.SendBufferSize = proxy.SendBufferSize;
            m_pSocketProxy.ReceiveBufferSize = proxy.ReceiveBufferSize;
            // Assigned directly, skipping the property setters, so the setters' rules (values of 0
            // or less become null, others have a floor of 1024) are not applied here.
            m_iSendBufSize = proxy.SendBufferSize;
            m_iRecvBufSize = proxy.ReceiveBufferSize;

            // m_pSock stays null until a connect or listen completes. The internal socket gets the
            // current timeout and false, whereas the bypass path in CheckProxyBypassed passes
            // true.
            m_pSocket = InternalProxySocket.CreateProxySocket(
                proxy,
                m_iTimeout,
                false);
        }


        // --------------------------------------------------
        private ProxySocket(
            WebProxyEx proxy,
            InternalProxySocket innserSocket)
        // --------------------------------------------------
        {
            // Used only by Accept and EndAccept to wrap the internal socket that now carries an
            // accepted connection, with the same settings as the listening instance.
            m_pSocketProxy = new WebProxyEx();
            m_pSocketProxy.ProxyType = proxy.ProxyType;
            m_pSocketProxy.AuthenticationMethod = proxy.AuthenticationMethod;
            m_pSocketProxy.Server = proxy.Server;
            m_pSocketProxy.Port = proxy.Port;
            m_pSocketProxy.UserName = proxy.UserName;
            m_pSocketProxy.Password = proxy.Password;
            m_pSocketProxy.Domain = proxy.Domain;

            m_pSocketProxy.Encoding = proxy.Encoding;

            m_pSocketProxy.SendRetryTimeout = proxy.SendRetryTimeout;
            m_pSocketProxy.BypassList = proxy.BypassList;

            m_pSocketProxy.SendBufferSize = proxy.SendBufferSize;
            m_pSocketProxy.ReceiveBufferSize = proxy.ReceiveBufferSize;
            m_iSendBufSize = proxy.SendBufferSize;
            m_iRecvBufSize = proxy.ReceiveBufferSize;

            m_pSocket = innserSocket;
            // The new instance takes the accepted connection's socket at once, so it counts as
            // connected without a Connect call.
            m_pSock = m_pSocket.InternalSocket;
        }


        // --------------------------------------------------
        public ProxySocket(
            ProxyType proxyType,
            ProxyHttpConnectAuthMethod authenticationMethod,
            string host,
            int port,
            string userName,
            string password,
            string domain)
            : this()
        // --------------------------------------------------
        {
            // Runs after this(), which has already built an internal socket from default settings.
            // That socket is replaced below, so both that work and those settings are superseded
            // here.
            m_pSocketProxy = new WebProxyEx();
            m_pSocketProxy.ProxyType = proxyType;
            m_pSocketProxy.Server = host;
            m_pSocketProxy.Port = port;

            // Null credentials are stored as empty strings. Domain is stored as given and may stay
            // null.
            if (userName == null)
            {
                userName = string.Empty;
            }

            m_pSocketProxy.UserName = userName;

            if (password == null)
            {
                password = string.Empty;
            }

            m_pSocketProxy.Password = password;
            m_pSocketProxy.Domain = domain;
            m_pSocketProxy.AuthenticationMethod = authenticationMethod;

            m_pSocket = InternalProxySocket.CreateProxySocket(
                m_pSocketProxy,
                m_iTimeout,
                false);
            // m_pSock takes whatever InternalSocket the new proxy socket exposes before any
            // connect, so Connected reflects that socket from here on.
            m_pSock = m_pSocket.InternalSocket;

            // Pushes any buffer sizes that this() took from a default WebProxyEx into the new
            // internal socket.
            ApplySendReceiveBufferSize();
        }


        #endregion


        #region "Implementation logic"


        // -----------------------------------------
        public ISocket Accept()
        // -----------------------------------------
        {
            // Synchronous accept: it starts through BeginAccept, which checks disposal, then ends
            // on the same result through the internal socket.
            IAsyncResult pAR = BeginAccept(null, null);
            m_pSocket.EndAccept(pAR);

            // The new instance wraps the internal socket that holds the accepted connection. This
            // instance must stop using that socket, which is why it is replaced below.
            ProxySocket pSocket = new ProxySocket(m_pSocketProxy,
                m_pSocket);

            // For the three SOCKS types this instance drops its data socket, so Connected reports
            // false and data calls throw until it connects or listens again. Other proxy types
            // keep it.
            switch (m_pSocketProxy.ProxyType)
            {
                case ProxyType.Socks4:
                case ProxyType.Socks4A:
                case ProxyType.Socks5:
                    {
                        m_pSock = null;
                        break;
                    }
            }

            // A fresh internal socket with the same settings and timeout, so the returned instance
            // and this one no longer share handshake state.
            m_pSocket = InternalProxySocket.CreateProxySocket(
                m_pSocketProxy,
                m_iTimeout,
                false);


            return pSocket;
        }

        // -----------------------------------------
        public IAsyncResult BeginAccept(AsyncCallback callback, object state)
        // -----------------------------------------
        {
            // Only disposal is checked. Buffer sizes are not pushed here, unlike the connect and
            // listen paths.
            ThrowIfDisposed();
            return m_pSocket.BeginAccept(callback, state);
        }

        // -----------------------------------------
        public IAsyncResult BeginConnect(
          EndPoint remoteEP,
          AsyncCallback callback,
          object state)
        // -----------------------------------------
        {
            if (remoteEP == null)
            {
                throw new ArgumentNullException("remoteEP");
            }

            // Only IP endpoints are accepted. Any other EndPoint subtype is rejected with the
            // UnsupportedProtocol wording.
            IPEndPoint pEP = remoteEP as IPEndPoint;
            if (pEP == null)
            {
                throw new ProxySocketException("Unsupported protocol.",
                    ProxySocketExceptionStatus.UnknownError);
            }

            ThrowIfDisposed();

            CheckProxyBypassed(pEP.Address.ToString(), pEP.Port);
            ApplySendReceiveBufferSize();

            // Connect to the proxy server.
            return m_pSocket.BeginConnectIPEndPoint(
                pEP,
                callback,
                state);
        }

        // -----------------------------------------
        public IAsyncResult BeginConnect(
            string serverName,
            int serverPort,
            AsyncCallback callback,
            object state)
        // -----------------------------------------
        {
            if (serverName == null)
            {
                throw new ArgumentNullException("serverName");
            }

            // Port 0 and values above 65535 are rejected before any state changes.
            if (serverPort < 1 || serverPort > 65535)
            {
                throw new ArgumentOutOfRangeException("serverPort");
            }

            ThrowIfDisposed();

            // A bypassed host switches this instance to direct settings before the endpoint is
            // resolved.
            CheckProxyBypassed(serverName, serverPort);
            ApplySendReceiveBufferSize();

            // When ToEndPoint yields an endpoint for the name, the connection is made by address.
            // Otherwise the unresolved name is handed to the internal socket to connect by host
            // name.
            IPEndPoint pEP = ToEndPoint(serverName, serverPort);
            if (pEP != null)
            {
                return m_pSocket.BeginConnectIPEndPoint(
                    pEP,
                    callback,
                    state);
            }

            return m_pSocket.BeginConnectHostName(
                serverName,
                serverPort,
                callback,
                state);
        }

        // -----------------------------------------
        public IAsyncResult BeginListen(
            ISocket controlSocket,
            AsyncCallback callback,
            object state)
        // -----------------------------------------
        {
            if (controlSocket == null)
            {
                throw new ArgumentNullException("controlSocket");
            }

            ThrowIfDisposed();

            // The control socket must be a ProxySocket with the same ProxyType. After a bypassed
            // connect the control socket's ProxyType comes from a default WebProxyEx, which can
            // make this check fail.
            ProxySocket pControlSocket = controlSocket as ProxySocket;
            if (pControlSocket == null ||
                pControlSocket.ProxyType != ProxyType)
            {
                throw
                    new ProxySocketException(
                    "A socket of a same socket type and settings must be used as a control socket.",
                        ProxySocketExceptionStatus.UnknownError
                        );
            }

            ApplySendReceiveBufferSize();

            // The listen goes through the control socket's internal proxy socket. No bypass check
            // is made on this path.
            return m_pSocket.BeginListen(
                pControlSocket.m_pSocket,
                callback,
                state);
        }


        // -----------------------------------------
        public IAsyncResult BeginReceive(
          byte[] buffer,
          int offset,
          int size,
          SocketFlags socketFlags,
          AsyncCallback callback,
          object state)
        // -----------------------------------------
        {
            // Data calls skip the proxy layer and go straight to the plain socket. The handshake
            // already happened during connect or listen.
            ThrowIfNotConnected();

            return m_pSock.BeginReceive(
                    buffer,
                    offset,
                    size,
                    socketFlags,
                    callback,
                    state);
        }

        // -----------------------------------------
        public IAsyncResult BeginSend(
              byte[] buffer,
              int offset,
              int size,
              SocketFlags socketFlags,
              AsyncCallback callback,
              object state)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            return m_pSock.BeginSend(
                    buffer,
                    offset,
                    size,
                    socketFlags,
                    callback,
                    state);
        }

        #endregion


        // -----------------------------------------
        private void CheckProxyBypassed(string host, int port)
        // -----------------------------------------
        {
            // When the settings exclude this host and port, everything proxy-specific is dropped
            // and only the retry timeout, port range and buffer sizes are kept. ProxyHost,
            // ProxyType and the credentials properties then report default values for the rest of
            // this instance's life.
            if (m_pSocketProxy.IsBypassed(host, port))
            {
                // no proxy, just connect
                WebProxyEx pOldProxy = m_pSocketProxy;
                m_pSocketProxy = new WebProxyEx();
                m_pSocketProxy.SendRetryTimeout =
                    pOldProxy.SendRetryTimeout;
                m_pSocketProxy.LocalPortRange =
                    pOldProxy.LocalPortRange;

                m_pSocketProxy.SendBufferSize =
                    pOldProxy.SendBufferSize;
                m_pSocketProxy.ReceiveBufferSize =
                    pOldProxy.ReceiveBufferSize;


                // The new direct internal socket replaces the current one, and later calls use it.
                // It receives the current timeout.
                m_pSocket = InternalProxySocket.CreateProxySocket(
                    m_pSocketProxy,
                    m_iTimeout,
                    true
                    );
            }
        }

        // -----------------------------------------
        private void ThrowIfDisposed()
        // -----------------------------------------
        {
            // Only Close nulls m_pSocket, so a null value here means the instance was closed.
            if (m_pSocket == null)
            {
                throw new ObjectDisposedException("ProxySocket");
            }
        }

        // -----------------------------------------
        private void ThrowIfNotConnected()
        // -----------------------------------------
        {
            // m_pSock is null before any connect or listen, after Close, and after a SOCKS accept.
            // Each of these states lands here.
            if (m_pSock == null)
            {
                throw new InvalidOperationException("Socket is not connected.");
            }
        }

        // -----------------------------------------
        public void Close()
        // -----------------------------------------
        {
            // Both fields are read into locals before the null check and nulled after closing. A
            // second Close finds both null and does nothing.
            InternalProxySocket pSocket = m_pSocket;
            if (pSocket != null)
            {
                pSocket.CloseInternalSocket();
                m_pSocket = null;
            }

            Socket pInnerSock = m_pSock;
            if (pInnerSock != null)
            {
                pInnerSock.Close();
                m_pSock = null;
            }
        }

        // -----------------------------------------
        public void Connect(
            EndPoint remoteEP)
        // -----------------------------------------
        {
            // Waits on the begin result for the stored timeout, not on the socket's own timeouts.
            IAsyncResult pAR = BeginConnect(remoteEP, null, null);
            WaitForAR(pAR);
        }

        // -----------------------------------------
        public void Connect(string serverName, int serverPort)
        // -----------------------------------------
        {
            IAsyncResult pAR = BeginConnect(
                serverName,
                serverPort,
                null,
                null);

            WaitForAR(pAR);
        }

        // -----------------------------------------
        private void WaitForAR(
            IAsyncResult pAR)
        // -----------------------------------------
        {
            // On timeout the internal socket is closed before throwing. This instance stays
            // non-disposed, though its handshake layer has been closed.
            if (pAR.AsyncWaitHandle.WaitOne(m_iTimeout, false) == false)
            {
                m_pSocket.CloseInternalSocket();
                throw
                    new ProxySocketException(
                    "An operation timed out.",
                        ProxySocketExceptionStatus.Timeout
                        );
            }

            // m_pSocket can only be null here if Close ran while the wait was in progress. That
            // case is reported as a cancelled connection, not a timeout.
            if (m_pSocket == null)
            {
                throw
                    new ProxySocketException(
                    "Operation was canceled.",
                        ProxySocketExceptionStatus.ConnectionFailed);
            }

            // EndConnect surfaces any handshake error. Only on success is the data socket taken
            // from the internal socket.
            m_pSocket.EndConnect(pAR);
            m_pSock = m_pSocket.InternalSocket;
        }

        // -----------------------------------------
        public ISocket EndAccept(IAsyncResult asyncResult)
        // -----------------------------------------
        {
            // Same flow as Accept but ends a caller-supplied result. It must be paired with a
            // BeginAccept made on this instance's current internal socket.
            m_pSocket.EndAccept(asyncResult);

            ProxySocket pSocket = new ProxySocket(m_pSocketProxy,
                m_pSocket);

            switch (m_pSocketProxy.ProxyType)
            {
                case ProxyType.Socks4:
                case ProxyType.Socks4A:
                case ProxyType.Socks5:
                    {
                        m_pSock = null;
                        break;
                    }
            }

            m_pSocket = InternalProxySocket.CreateProxySocket(
                m_pSocketProxy,
                m_iTimeout,
                false);

            return pSocket;
        }

        // -----------------------------------------
        public void EndConnect(IAsyncResult asyncResult)
        // -----------------------------------------
        {
            // A Close made between begin and end is reported as a cancelled connection.
            if (m_pSocket == null)
            {
                throw
                    new ProxySocketException(
                    "Operation was canceled.",
                        ProxySocketExceptionStatus.ConnectionFailed);
            }

            m_pSocket.EndConnect(asyncResult);
            m_pSock = m_pSocket.InternalSocket;
        }

        // -----------------------------------------
        public EndPoint EndListen(IAsyncResult asyncResult)
        // -----------------------------------------
        {
            // Listening can replace the internal socket's connection, so the data socket is read
            // again after the listen ends.
            EndPoint pEP = m_pSocket.EndListen(asyncResult);
            // pSock may be changed
            m_pSock = m_pSocket.InternalSocket;

            return pEP;
        }

        // -----------------------------------------
        public int EndReceive(IAsyncResult asyncResult)
        // -----------------------------------------
        {
            // Must pair with BeginReceive on the same data socket. A Close or SOCKS accept in
            // between makes this throw.
            ThrowIfNotConnected();

            return m_pSock.EndReceive(asyncResult);
        }

        // -----------------------------------------
        public int EndSend(IAsyncResult asyncResult)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            return m_pSock.EndSend(asyncResult);
        }


        // -----------------------------------------
        public static byte[] GetAddressBytes(
            IPAddress address)
        // -----------------------------------------
        {
            // Returns 4 bytes for IPv4 and 16 for IPv6, in network order.
            return address.GetAddressBytes();
        }

        // -----------------------------------------
        internal static long GetAddressHashCode(
          IPAddress address)
        // -----------------------------------------
        {
            // Only IPv4 is accepted. Any other length throws.
            byte[] addressBytes = address.GetAddressBytes();
            if (addressBytes.Length != 4)
            {
                throw new ArgumentOutOfRangeException("address");
            }

            return
                addressBytes[0] +
                (addressBytes[1] << 8) +
                (addressBytes[2] << 16) +
                (addressBytes[3] << 24);
        }

        // -----------------------------------------
        public SocketState GetSessionStatus()
        // -----------------------------------------
        {
            if (m_pSock == null)
            {
                return SocketState.NotConnected;
            }

            // Unread data counts as connected even if the peer has already closed.
            if (m_pSock.Available > 0)
            {
                return SocketState.Connected;
            }

            // Socket.Connected reflects only the last operation, so a true value still has to be
            // confirmed by the poll below.
            if (!m_pSock.Connected)
            {
                return SocketState.NotConnected;
            }

            // Poll on reads
            if (m_pSock.Poll(100, SelectMode.SelectRead) == false)
            {
                return SocketState.Connected;
            }

            // Per Socket.Poll, readable with nothing available means the peer closed. Waiting data
            // means the connection is still open.
            if (m_pSock.Available > 0)
            {
                return SocketState.Connected;
            }

            return SocketState.NotConnected;
        }


        // -----------------------------------------
        public static bool IsValidHost(
            string host)
        // -----------------------------------------
        {
            return Utils.IsValidHost(host);
        }


        // -----------------------------------------
        public EndPoint Listen(ISocket controlSocket)
        // -----------------------------------------
        {
            if (controlSocket == null)
            {
                throw new ArgumentNullException("controlSocket");
            }

            // Unlike Connect, this does not wait with m_iTimeout. It relies on EndListen on the
            // internal socket to return when the listen completes.
            IAsyncResult pAR =
                BeginListen(controlSocket, null, null);

            IPEndPoint pEP = m_pSocket.EndListen(pAR);

            m_pSock = m_pSocket.InternalSocket;

            return pEP;
        }


        // -----------------------------------------
        public bool Poll(
            int microSeconds,
            SocketSelectMode mode)
        // -----------------------------------------
        {
            // With no data socket this reports ready, so a caller then reading or writing gets the
            // not-connected exception.
            if (m_pSock == null)
            {
                return true;
            }

            try
            {
                // The cast requires SocketSelectMode to keep the same numeric values as
                // SelectMode.
                return m_pSock.Poll(microSeconds, (SelectMode)mode);
            }
            catch (SocketException e)
            {
                // On this one error code the instance is closed and reported as ready. All other
                // socket errors are rethrown unchanged.
                if (e.ErrorCode == 10038)
                {
                    Close();
                    return true;
                }

                throw;
            }
        }

        // -----------------------------------------
        public int Receive(byte[] buffer)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            // Reads into the start of the buffer, filling at most its full length.
            return m_pSock.Receive(
                    buffer,
                    0,
                    buffer.Length,
                    SocketFlags.None);
        }

        // -----------------------------------------
        public int Receive(byte[] buffer, SocketFlags socketFlags)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            return m_pSock.Receive(
                    buffer,
                    0,
                    buffer.Length,
                    socketFlags);
        }

        // -----------------------------------------
        public int Receive(byte[] buffer, int size, SocketFlags socketFlags)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            // Fills from index 0, so size must not exceed buffer.Length.
            return m_pSock.Receive(
                    buffer,
                    0,
                    size,
                    socketFlags);
        }


        // -----------------------------------------
        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            return m_pSock.Receive(
                    buffer,
                    offset,
                    size,
                    socketFlags);
        }

        // -----------------------------------------
        public int Send(byte[] buffer)
        // -----------------------------------------
        {
            // All Send overloads funnel into the four-argument one, so each gets the retry
            // behaviour.
            return Send(
                buffer,
                0,
                buffer.Length,
                SocketFlags.None);
        }

        // -----------------------------------------
        public int Send(byte[] buffer, SocketFlags socketFlags)
        // -----------------------------------------
        {
            return Send(
                    buffer,
                    0,
                    buffer.Length,
                    socketFlags);
        }

        // -----------------------------------------
        public int Send(byte[] buffer, int size, SocketFlags socketFlags)
        // -----------------------------------------
        {
            return Send(
                    buffer,
                    0,
                    size,
                    socketFlags);
        }

        // -----------------------------------------
        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            int iBytesSent = m_pSock.Send(
                    buffer,
                    offset,
                    size,
                    socketFlags);

            // On success the full size is returned, never a partial count. A partial send ends in
            // the exception below instead.
            if (iBytesSent == size)
            {
                return size;
            }

            // The proxy's SendRetryTimeout takes precedence. A value of 0 or less falls back to
            // the socket timeout, and when that is -1 the loop below has no time limit.
            int iRetryTimeout = m_pSocketProxy.SendRetryTimeout;
            if (iRetryTimeout <= 0)
            {
                iRetryTimeout = m_iTimeout;
            }

            // Example: size 1000 with 600 sent first moves offset forward by 600 and leaves 400. A
            // following send of 400 brings bytesLeft to 0 and returns 1000.
            offset += iBytesSent;
            int bytesLeft = size - iBytesSent;
            int dwStart = Environment.TickCount;

            // size is positive whenever this loop is reached, because a 0-byte request returns
            // above, so only the return or the break ends the loop.
            while (size > 0)
            {
                iBytesSent = m_pSock.Send(
                        buffer,
                        offset,
                        bytesLeft,
                        socketFlags);

                offset += iBytesSent;
                bytesLeft -= iBytesSent;
                if (bytesLeft == 0)
                {
                    return size;
                }

                // The elapsed time uses int subtraction of TickCount values, which stays correct
                // across TickCount wraparound. The clock starts after the first partial send.
                if (iRetryTimeout > 0)
                {
                    int dwTimeout = Environment.TickCount - dwStart;
                    if (dwTimeout >= iRetryTimeout)
                    {
                        break;
                    }
                }
            }

            // Reached only by the timeout break, with some bytes already sent, so the stream may
            // hold a partial block.
            throw
                new ProxySocketException(
                "An incomplete block of data was sent.",
                    ProxySocketExceptionStatus.SendRetryTimeout
                    );
        }


        // -----------------------------------------
        private void ApplySendReceiveBufferSize()
        // -----------------------------------------
        {
            // Sizes go only to the internal socket. A size set after connecting takes effect on
            // the next connect or listen, not on the current m_pSock.
            if (m_iRecvBufSize != null)
            {
                m_pSocket.ReceiveBufferSize = m_iRecvBufSize.Value;
            }

            if (m_iSendBufSize != null)
            {
                m_pSocket.SendBufferSize = m_iSendBufSize.Value;
            }
        }

        // -----------------------------------------
        public void Shutdown(SocketShutdown how)
        // -----------------------------------------
        {
            ThrowIfNotConnected();

            // Requires a data socket. Close is still needed afterwards to release both layers.
            m_pSock.Shutdown(how);
        }


        // -----------------------------------------
        public static IPEndPoint ToEndPoint(string host, int port)
        // -----------------------------------------
        {
            // Resolution is delegated to Utils. BeginConnect treats a null result as a name to
            // pass to the proxy unresolved.
            return Utils.ToEndPoint(host, port);
        }

        // -----------------------------------------
        public static IPEndPoint ToEndPoint(
            IPHostEntry hostEntry,
            int port)
        // -----------------------------------------
        {
            return Utils.ToEndPoint(hostEntry, port);
        }


        #region Properties


        // --------------------------------------
        public ProxyHttpConnectAuthMethod AuthenticationMethod
        // --------------------------------------
        {
            get
            {
                // Reads the current settings copy, so after a bypassed connect this reports the
                // default WebProxyEx value.
                return m_pSocketProxy.AuthenticationMethod;
            }
        }

        // --------------------------------------
        public int Available
        // --------------------------------------
        {
            get
            {
                // Returns 0 instead of throwing when there is no data socket. Handle and
                // Information likewise return empty values then.
                if (m_pSock == null)
                {
                    return 0;
                }

                return m_pSock.Available;
            }
        }

        // --------------------------------------
        public bool Connected
        // --------------------------------------
        {
            get
            {
                if (m_pSock == null)
                {
                    return false;
                }

                return m_pSock.Connected;
            }
        }

        // --------------------------------------
        public string Domain
        // --------------------------------------
        {
            get
            {
                return m_pSocketProxy.Domain;
            }
        }

        // --------------------------------------
        public IntPtr Handle
        // --------------------------------------
        {
            get
            {
                if (m_pSock == null)
                {
                    return IntPtr.Zero;
                }

                return m_pSock.Handle;
            }
        }

        // --------------------------------------
        public SocketInformation Information
        // --------------------------------------
        {
            get
            {
                if (m_pSock == null)
                {
                    return null;
                }

                return new SocketInformation(m_pSock);
            }
        }

        // --------------------------------------
        public EndPoint LocalEndPoint
        // --------------------------------------
        {
            get
            {
                if (m_pSock == null)
                {
                    return null;
                }

                // The as-cast returns null for an endpoint that is not an IPEndPoint, as well as
                // when there is no data socket.
                return m_pSock.LocalEndPoint as IPEndPoint;
            }
        }

        // --------------------------------------
        public PortRange LocalPortRange
        // --------------------------------------
        {
            get
            {
                // Read from the settings copy. The private accept constructor does not copy this
                // value into the accepted instance.
                return m_pSocketProxy.LocalPortRange;
            }
        }

        // --------------------------------------
        public string Password
        // --------------------------------------
        {
            get
            {
                return m_pSocketProxy.Password;
            }
        }

        // --------------------------------------
        public string ProxyHost
        // --------------------------------------
        {
            get
            {
                // Reflects the settings copy. After a bypass this is the default server, not the
                // one the instance was built with.
                return m_pSocketProxy.Server;
            }
        }

        // --------------------------------------
        public int ProxyPort
        // --------------------------------------
        {
            get
            {
                return m_pSocketProxy.Port;
            }
        }

        // --------------------------------------
        public ProxyType ProxyType
        // --------------------------------------
        {
            get
            {
                return m_pSocketProxy.ProxyType;
            }
        }


        // -----------------------------------------
        ISocketFactory ISocket.Factory
        // -----------------------------------------
        {
            get
            {
                // The settings copy doubles as the factory, so sockets made from it use whatever
                // settings a bypass left in place.
                return m_pSocketProxy;
            }
        }


        // --------------------------------------
        public int ReceiveBufferSize
        // --------------------------------------
        {
            get
            {
                return m_iRecvBufSize.GetValueOrDefault();
            }
            set
            {
                // Zero or negative clears the size, and the getter then returns 0. Positive values
                // have a floor of 1024: setting 512 stores 1024, setting 8192 stores 8192.
                if (value <= 0)
                {
                    m_iRecvBufSize = null;
                    return;
                }

                m_iRecvBufSize = Math.Max(1024, value);
            }
        }

        // --------------------------------------
        public EndPoint RemoteEndPoint
        // --------------------------------------
        {
            get
            {
                if (m_pSock == null)
                {
                    return null;
                }

                return m_pSock.RemoteEndPoint as IPEndPoint;
            }
        }

        // --------------------------------------
        public int SendBufferSize
        // --------------------------------------
        {
            get
            {
                // Returns 0 when no size is set, which is also what setting 0 or less produces.
                return m_iSendBufSize.GetValueOrDefault();
            }
            set
            {
                if (value <= 0)
                {
                    m_iSendBufSize = null;
                    return;
                }

                m_iSendBufSize = Math.Max(1024, value);
            }
        }

        // --------------------------------------
        public Socket Socket
        // --------------------------------------
        {
            // Exposes the data socket directly, or null in the not-connected states. Direct use
            // bypasses this class's checks.
            get { return m_pSock; }
        }

        // --------------------------------------
        public int Timeout
        // --------------------------------------
        {
            get
            {
                // The unset default int.MaxValue and a stored -1 both report as -1, meaning no
                // limit.
                if (m_iTimeout == Int32.MaxValue)
                {
                    return -1;
                }

                return m_iTimeout;
            }
            set
            {
                // Mapping: below -1 throws; -1 and 0 become -1 (no limit); 1 to 499 become 500, so
                // setting 200 stores 500; 500 and above are kept.
                if (value < -1)
                {
                    throw
                      new ArgumentOutOfRangeException(
                      "value",
                      value,
                      "Timeout is out of range of valid values.");
                }
                else if (value < 1)
                {
                    m_iTimeout = -1;
                }
                else if (value < 500)
                {
                    m_iTimeout = 500;
                }
                else
                {
                    m_iTimeout = value;
                }

                // The new value is pushed to an existing data socket's send and receive timeouts
                // at once. Sockets created later get it through CreateProxySocket.
                Socket pSock = m_pSock;
                if (pSock != null)
                {
                    pSock.SendTimeout = m_iTimeout;
                    pSock.ReceiveTimeout = m_iTimeout;
                }

                // The field is read into a local so that a concurrent Close nulling m_pSocket
                // cannot cause a null dereference here.
                InternalProxySocket pProxySock = m_pSocket;

                if (pProxySock != null)
                {
                    pProxySock.Timeout = m_iTimeout;
                }
            }
        }

        // --------------------------------------
        public string UserName
        // --------------------------------------
        {
            get
            {
                return m_pSocketProxy.UserName;
            }
        }


        #endregion
    }
}
