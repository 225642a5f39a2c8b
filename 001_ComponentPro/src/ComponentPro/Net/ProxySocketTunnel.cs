using System;
using System.Net;
using System.Net.Sockets;

namespace ComponentPro.Net
{
    /// <summary>
    /// Base of the proxy protocols: connects to the proxy server, then lets the protocol ask it
    /// for a tunnel to the remote host.
    /// </summary>
    internal abstract class ProxySocketTunnel : ProxySocketTcp
    {
        public override IAsyncResult BeginConnect(IPEndPoint remoteEndPoint, AsyncCallback callback, object state)
        {
            return BeginOperation(callback, state, "Connect", new ConnectDelegate(DoProxyConnect),
                null, remoteEndPoint.Address, remoteEndPoint.Port);
        }

        public override IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state)
        {
            return BeginOperation(callback, state, "Connect", new ConnectDelegate(DoProxyConnect),
                host, IPAddress.None, port);
        }

        /// <summary>
        /// Listening asks the proxy to accept one connection from the host the control connection
        /// goes to.
        /// </summary>
        public override IAsyncResult BeginListen(InternalProxySocket acceptedConnection, AsyncCallback callback, object state)
        {
            return BeginOperation(callback, state, "Listen", new Func<InternalProxySocket, IPEndPoint>(DoProxyListen), acceptedConnection);
        }

        public override IAsyncResult BeginAccept(AsyncCallback callback, object state)
        {
            return BeginOperation(callback, state, "Accept", new Action(DoProxyAccept));
        }

        // The target of the last connect, which a listen through this control connection names.
        private string _targetHost;
        private IPAddress _targetAddress;
        private int _targetPort;

        /// <summary>
        /// A null host means the address is the target.
        /// </summary>
        private void DoProxyConnect(string host, IPAddress remoteAddress, int port)
        {
            _targetHost = host;
            _targetAddress = remoteAddress;
            _targetPort = port;
            ConnectToProxy();
            try
            {
                Negotiate(host, remoteAddress, port);
            }
            catch
            {
                Finish();
                throw;
            }
        }

        /// <summary>
        /// Returns the address the proxy listens on; an unspecified address stands for the proxy's own.
        /// </summary>
        private IPEndPoint DoProxyListen(InternalProxySocket controlSocket)
        {
            ProxySocketTunnel control = controlSocket as ProxySocketTunnel;
            string host = control != null ? control._targetHost : null;
            IPEndPoint target = control != null
                ? new IPEndPoint(control._targetAddress, control._targetPort)
                : (IPEndPoint)controlSocket.InternalSocket.RemoteEndPoint;
            ConnectToProxy();
            try
            {
                IPEndPoint bound = Bind(host, target.Address, target.Port);
                if (bound.Address.Equals(IPAddress.Any))
                    bound = new IPEndPoint(((IPEndPoint)socket.RemoteEndPoint).Address, bound.Port);
                return bound;
            }
            catch
            {
                Finish();
                throw;
            }
        }

        private void DoProxyAccept()
        {
            try
            {
                ReadAcceptReply();
            }
            catch
            {
                Finish();
                throw;
            }
        }

        protected abstract void Negotiate(string host, IPAddress remoteAddress, int port);

        /// <summary>
        /// Asks the proxy to listen for the host; returns the address it listens on.
        /// </summary>
        protected abstract IPEndPoint Bind(string host, IPAddress remoteAddress, int port);

        /// <summary>
        /// Reads the proxy's reply that the host has connected.
        /// </summary>
        protected abstract void ReadAcceptReply();

        /// <summary>
        /// Opens a new connection to the proxy server; a name that does not resolve is an unknown
        /// proxy host.
        /// </summary>
        protected void ConnectToProxy()
        {
            try
            {
                DoConnect(Proxy.Server, IPAddress.None, Proxy.Port);
            }
            catch (ProxySocketException ex)
            {
                if (ex.Status != ProxySocketExceptionStatus.UnknownHost)
                    throw;
                throw new ProxySocketException(ex.Message, ProxySocketExceptionStatus.UnknownProxyHost, ex.InnerException);
            }
        }

        protected void SendBytes(byte[] data)
        {
            try
            {
                int sent = 0;
                while (sent < data.Length)
                    sent += socket.Send(data, sent, data.Length - sent, SocketFlags.None);
            }
            catch (SocketException ex)
            {
                throw ToProxyException(ex);
            }
        }

        /// <summary>
        /// Reads exactly count bytes; a connection the proxy closes first is an error.
        /// </summary>
        protected byte[] ReceiveBytes(int count)
        {
            byte[] data = new byte[count];
            int received = 0;
            try
            {
                while (received < count)
                {
                    int n = socket.Receive(data, received, count - received, SocketFlags.None);
                    if (n == 0)
                        throw new ProxySocketException(Messages.StreamClosed, ProxySocketExceptionStatus.ConnectionClosed);
                    received += n;
                }
            }
            catch (SocketException ex)
            {
                throw ToProxyException(ex);
            }
            return data;
        }

        private static ProxySocketException ToProxyException(SocketException ex)
        {
            if (ex.SocketErrorCode == SocketError.TimedOut)
                return new ProxySocketException(ex, ProxySocketExceptionStatus.Timeout);
            return new ProxySocketException(ex);
        }

        protected static void CheckIPv4(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
                throw new ProxySocketException(Messages.Socks5ProxyDoesNotSupportIPv6, ProxySocketExceptionStatus.ProtocolError);
        }
    }
}
