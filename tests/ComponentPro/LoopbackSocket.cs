using System;
using System.Net;
using System.Net.Sockets;
using global::ComponentPro.Net;

namespace Tests.ComponentPro
{
    /// <summary>
    /// A plain TCP ISocket for driving SecureShellConnection in the tests; only the synchronous
    /// connect, send and receive members are served.
    /// </summary>
    internal sealed class LoopbackSocket : ISocket
    {
        /// <summary>
        /// IPv4 only, so a host name passed to Connect must resolve to an IPv4 address.
        /// </summary>
        private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        /// <summary>
        /// Connects before returning, so callers never get an unconnected instance from here.
        /// </summary>
        public static LoopbackSocket Open(string host, int port)
        {
            LoopbackSocket s = new LoopbackSocket();
            s.Connect(host, port);
            return s;
        }

        public void Close() { socket.Close(); }
        public void Connect(EndPoint remoteEP) { socket.Connect(remoteEP); }
        public void Connect(string serverName, int serverPort) { socket.Connect(serverName, serverPort); }
        public int Receive(byte[] buffer, int offset, int count, SocketFlags socketFlags) { return socket.Receive(buffer, offset, count, socketFlags); }
        public int Send(byte[] buffer, int offset, int count, SocketFlags socketFlags) { return socket.Send(buffer, offset, count, socketFlags); }
        public void Shutdown(SocketShutdown how) { socket.Shutdown(how); }
        /// <summary>
        /// Always polls for readability; the mode argument is not consulted.
        /// </summary>
        public bool Poll(int microSeconds, SocketSelectMode mode) { return socket.Poll(microSeconds, SelectMode.SelectRead); }
        /// <summary>
        /// Listening, accepting and every Begin/End pair throw, so only the synchronous paths of
        /// SecureShellConnection can run over this socket.
        /// </summary>
        public EndPoint Listen(ISocket controlSocket) { throw new NotSupportedException(); }
        public ISocket Accept() { throw new NotSupportedException(); }
        public SocketState GetSessionStatus() { throw new NotSupportedException(); }
        public IAsyncResult BeginAccept(AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginListen(ISocket controlSocket, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginReceive(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public IAsyncResult BeginSend(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public ISocket EndAccept(IAsyncResult asyncResult) { throw new NotSupportedException(); }
        public void EndConnect(IAsyncResult asyncResult) { throw new NotSupportedException(); }
        public EndPoint EndListen(IAsyncResult asyncResult) { throw new NotSupportedException(); }
        public int EndReceive(IAsyncResult asyncResult) { throw new NotSupportedException(); }
        public int EndSend(IAsyncResult asyncResult) { throw new NotSupportedException(); }
        public int Available { get { return socket.Available; } }
        public bool Connected { get { return socket.Connected; } }
        /// <summary>
        /// No factory is offered; callers get null.
        /// </summary>
        public ISocketFactory Factory { get { return null; } }
        public global::ComponentPro.Net.SocketInformation Information { get { throw new NotSupportedException(); } }
        public EndPoint LocalEndPoint { get { return socket.LocalEndPoint; } }
        public EndPoint RemoteEndPoint { get { return socket.RemoteEndPoint; } }
        /// <summary>
        /// The setter applies one value, in milliseconds, to both directions, while the getter
        /// reports only the receive timeout.
        /// </summary>
        public int Timeout { get { return socket.ReceiveTimeout; } set { socket.ReceiveTimeout = value; socket.SendTimeout = value; } }
    }
}
