using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace ComponentPro.Net
{
    /// <summary>
    /// The engine behind ProxySocket: connects, listens and accepts directly or through a proxy
    /// server, and holds the plain Socket that carries the data afterwards.
    /// </summary>
    internal abstract class InternalProxySocket
    {
        protected internal Socket socket;
        private WebProxyEx _proxy;
        private int _timeout = int.MaxValue;
        private int? _receiveBufferSize;
        private int? _sendBufferSize;

        /// <summary>
        /// None, or a bypassed host, connects directly; each other type gets its protocol.
        /// </summary>
        public static InternalProxySocket CreateProxySocket(WebProxyEx proxy, int timeout, bool bypass)
        {
            InternalProxySocket result;
            // With bypass set, a direct connection is made whatever the proxy type is. The proxy
            // must still be non-null, because its buffer sizes are read below.
            switch (bypass ? ProxyType.None : proxy.ProxyType)
            {
                case ProxyType.Socks4:
                    result = new ProxySocketSocks4(false);
                    break;
                case ProxyType.Socks4A:
                    result = new ProxySocketSocks4(true);
                    break;
                case ProxyType.Socks5:
                    result = new ProxySocketSocks5();
                    break;
                case ProxyType.HttpConnect:
                    result = new ProxySocketHttpConnect();
                    break;
                default:
                    result = new ProxySocketTcp();
                    break;
            }
            // These settings are only stored here, since no socket exists yet. InitSocket applies
            // them to each socket this engine creates.
            result._proxy = proxy;
            result._timeout = timeout;
            result._receiveBufferSize = proxy.ReceiveBufferSize;
            result._sendBufferSize = proxy.SendBufferSize;
            return result;
        }

        protected WebProxyEx Proxy
        {
            get { return _proxy; }
        }

        public Socket InternalSocket
        {
            get { return socket; }
        }

        public int Timeout
        {
            set
            {
                // The value is kept for sockets created later and also applied at once to the
                // current socket.
                _timeout = value;
                if (socket != null)
                    ApplyTimeout(socket);
            }
        }

        public int ReceiveBufferSize
        {
            set
            {
                _receiveBufferSize = value;
                if (socket != null)
                    socket.ReceiveBufferSize = value;
            }
        }

        public int SendBufferSize
        {
            set
            {
                _sendBufferSize = value;
                if (socket != null)
                    socket.SendBufferSize = value;
            }
        }

        /// <summary>
        /// An attached socket keeps its own timeout and buffer sizes. Only sockets this engine
        /// creates get the stored settings.
        /// </summary>
        public void AttachInternalSocket(Socket socket)
        {
            InitSocket(socket, false);
        }

        public void CloseInternalSocket()
        {
            Close();
        }

        public virtual void Close()
        {
            Finish();
        }

        public abstract IAsyncResult BeginAccept(AsyncCallback callback, object state);
        public abstract void EndAccept(IAsyncResult asyncResult);
        public abstract IAsyncResult BeginConnect(IPEndPoint remoteEndPoint, AsyncCallback callback, object state);
        public abstract IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state);
        public abstract void EndConnect(IAsyncResult asyncResult);
        public abstract IAsyncResult BeginListen(InternalProxySocket acceptedConnection, AsyncCallback callback, object state);
        public abstract IPEndPoint EndListen(IAsyncResult asyncResult);

        public IAsyncResult BeginConnectIPEndPoint(IPEndPoint remoteEndPoint, AsyncCallback callback, object state)
        {
            return BeginConnect(remoteEndPoint, callback, state);
        }

        public IAsyncResult BeginConnectHostName(string host, int port, AsyncCallback callback, object state)
        {
            return BeginConnect(host, port, callback, state);
        }

        /// <summary>
        /// Takes the socket as this engine's data socket; a socket this engine made also gets the
        /// timeout and buffer sizes.
        /// </summary>
        protected void InitSocket(Socket socket, bool applySettings)
        {
            this.socket = socket;
            if (!applySettings)
                return;
            ApplyTimeout(socket);
            if (_receiveBufferSize != null)
                socket.ReceiveBufferSize = _receiveBufferSize.Value;
            if (_sendBufferSize != null)
                socket.SendBufferSize = _sendBufferSize.Value;
        }

        private void ApplyTimeout(Socket socket)
        {
            // int.MaxValue and -1 mean no timeout, which the socket calls 0.
            int timeout = _timeout == int.MaxValue || _timeout < 0 ? 0 : _timeout;
            socket.SendTimeout = timeout;
            socket.ReceiveTimeout = timeout;
        }

        /// <summary>
        /// A new TCP socket, bound to a port of the local port range unless the range is Any.
        /// </summary>
        protected Socket NewSocket(AddressFamily addressFamily)
        {
            Socket result = new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
            // Without a proxy there is no local port range, so the socket is left unbound.
            PortRange range = _proxy != null ? _proxy.LocalPortRange : PortRange.Any;
            if (range == null || range.IsAny)
                return result;

            // Bind to the wildcard address of the socket's family, so that only the local port is
            // fixed.
            IPAddress any = addressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
            // Try each port from MinPort up to and including MaxPort, and keep the first one that
            // binds. For example, with a range of 5000-5002 where 5000 and 5001 are busy, the
            // socket gets 5002. If 5002 also fails, the socket is closed and the last
            // SocketException is wrapped as ConnectionFailed.
            for (int port = range.MinPort; ; port++)
            {
                try
                {
                    result.Bind(new IPEndPoint(any, port));
                    return result;
                }
                catch (SocketException ex)
                {
                    if (port >= range.MaxPort)
                    {
                        result.Close();
                        throw new ProxySocketException(ex, ProxySocketExceptionStatus.ConnectionFailed);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the current socket, if any.
        /// </summary>
        protected void Finish()
        {
            // The field is cleared before Close. A second Finish, or a later setter, then finds
            // null and does not touch the closed socket.
            Socket s = socket;
            socket = null;
            if (s != null)
                s.Close();
        }

        protected IPHostEntry Resolve(string host)
        {
            IPHostEntry entry = new IPHostEntry();
            entry.HostName = host;
            // Errors from Dns.GetHostAddresses are not caught here. They reach the caller
            // unchanged.
            entry.AddressList = Dns.GetHostAddresses(host);
            return entry;
        }

        protected IPEndPoint GetResolvedEndPoint(IPHostEntry hostEntry, int port)
        {
            IPEndPoint endPoint = Utils.ToEndPoint(hostEntry, port);
            // If no endpoint can be made from the resolved addresses, this is reported as
            // UnknownHost.
            if (endPoint == null)
                throw new ProxySocketException(Messages.ResolveHostIpFailed, ProxySocketExceptionStatus.UnknownHost);
            return endPoint;
        }

        /// <summary>
        /// Waits until the operation has ended.
        /// </summary>
        protected void FinishSar(CommonAsyncResult sar)
        {
            if (!sar.IsCompleted)
                sar.AsyncWaitHandle.WaitOne();
            // The wait handle is closed here, so the result must not be waited on after this call.
            sar.AsyncWaitHandle.Close();
        }

        /// <summary>
        /// Runs one method with its arguments on the thread pool. ReturnValue is the method's
        /// result, or the exception it threw.
        /// </summary>
        internal class CommonAsyncResult : IAsyncResult
        {
            private readonly string _methodName;
            private readonly Delegate _method;
            private readonly AsyncCallback _callback;
            private readonly object _state;
            private readonly object[] _arguments;
            private readonly ManualResetEvent _event = new ManualResetEvent(false);
            private volatile bool _completed;
            private object _returnValue;

            public CommonAsyncResult(string methodName, Delegate method, AsyncCallback callback, object state, object[] arguments)
            {
                _methodName = methodName;
                _method = method;
                _callback = callback;
                _state = state;
                _arguments = arguments;
            }

            public string MethodName
            {
                get { return _methodName; }
            }

            public object ReturnValue
            {
                get { return _returnValue; }
            }

            public void StartProcess()
            {
                // Exceptions never escape the pool thread; they become ReturnValue instead.
                // TargetInvocationException is unwrapped so the caller sees the method's own
                // exception.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        _returnValue = _method.DynamicInvoke(_arguments);
                    }
                    catch (TargetInvocationException ex)
                    {
                        _returnValue = ex.InnerException;
                    }
                    catch (Exception ex)
                    {
                        _returnValue = ex;
                    }
                    // The flag and the event are set before the callback runs. A callback that
                    // ends the operation therefore does not block.
                    _completed = true;
                    _event.Set();
                    if (_callback != null)
                        _callback(this);
                });
            }

            public object AsyncState
            {
                get { return _state; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return _event; }
            }

            public bool CompletedSynchronously
            {
                // Always false, because the work always runs on a pool thread.
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return _completed; }
            }
        }
    }
}
