/*
 * Wraps a socket supplied by internal code and reports its local and remote endpoints, reading
 * them from that socket anew on each property access.
 */
using System.Net.Sockets;
using System.Net;
namespace ComponentPro.Net
{
    public class SocketInformation
    {
        private readonly Socket _objSocket;
        internal SocketInformation(Socket objSocket)
        {
            _objSocket = objSocket;
        }
        public EndPoint LocalEndPoint
        {
            get { return _objSocket.LocalEndPoint; }
        }
        public EndPoint RemoteEndPoint
        {
            get { return _objSocket.RemoteEndPoint; }
        }
    }
}
