using System;
using System.IO;
using System.Net;

namespace ComponentPro.Net
{
    /// <summary>
    /// SOCKS4, and SOCKS4A, which lets the proxy resolve the host name.
    /// </summary>
    internal class ProxySocketSocks4 : ProxySocketTunnel
    {
        private const byte Version = 4;
        private const byte CommandConnect = 1;
        private const byte CommandBind = 2;
        private const byte RequestGranted = 90;

        private readonly bool _remoteResolve;

        public ProxySocketSocks4(bool remoteResolve)
        {
            _remoteResolve = remoteResolve;
        }

        protected override void Negotiate(string host, IPAddress remoteAddress, int port)
        {
            Request(CommandConnect, host, remoteAddress, port);
        }

        protected override IPEndPoint Bind(string host, IPAddress remoteAddress, int port)
        {
            return Request(CommandBind, host, remoteAddress, port);
        }

        protected override void ReadAcceptReply()
        {
            // After a bind, the proxy sends a second reply once the incoming connection arrives.
            ReadReply();
        }

        private IPEndPoint Request(byte command, string host, IPAddress remoteAddress, int port)
        {
            byte[] hostName = null;
            if (host != null && _remoteResolve)
            {
                // 0.0.0.1 tells a SOCKS4A server that the host name follows the user id.
                remoteAddress = new IPAddress(new byte[] { 0, 0, 0, 1 });
                hostName = Proxy.Encoding.GetBytes(host);
            }
            else if (host != null)
            {
                try
                {
                    // Plain SOCKS4 resolves the name locally. Any failure other than
                    // ProxySocketException becomes UnknownHost.
                    remoteAddress = GetResolvedEndPoint(Resolve(host), port).Address;
                }
                catch (ProxySocketException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ProxySocketException(Messages.ResolveHostIpFailed, ProxySocketExceptionStatus.UnknownHost, ex);
                }
            }
            // The request has room only for a four-byte address.
            CheckIPv4(remoteAddress);

            MemoryStream request = new MemoryStream();
            request.WriteByte(Version);
            request.WriteByte(command);
            // The port is sent big-endian; for example, 1080 becomes 0x04 0x38.
            request.WriteByte((byte)(port >> 8));
            request.WriteByte((byte)port);
            byte[] address = remoteAddress.GetAddressBytes();
            request.Write(address, 0, address.Length);
            byte[] user = Proxy.Encoding.GetBytes(Proxy.UserName ?? string.Empty);
            request.Write(user, 0, user.Length);
            // The user id is zero-terminated, so an empty user still sends the terminating byte.
            request.WriteByte(0);
            if (hostName != null)
            {
                request.Write(hostName, 0, hostName.Length);
                request.WriteByte(0);
            }
            SendBytes(request.ToArray());
            return ReadReply();
        }

        /// <summary>
        /// Reads the reply (VN, CD, DSTPORT, DSTIP) and returns the address it names.
        /// </summary>
        private IPEndPoint ReadReply()
        {
            // The reply is always 8 bytes. Byte 1 holds the result code, and only 90 means
            // granted. A refused code becomes the exception's ErrorCode.
            byte[] reply = ReceiveBytes(8);
            if (reply[1] != RequestGranted)
                throw new ProxySocketException(string.Format(Messages.Socks4RequestFailedFormat, reply[1]),
                    ProxySocketExceptionStatus.ProtocolError, reply[1], null);
            // For a bind, these are the address and port the proxy listens on; for example, bytes
            // 0x1F 0x90 give port 8080.
            return new IPEndPoint(new IPAddress(new byte[] { reply[4], reply[5], reply[6], reply[7] }), (reply[2] << 8) | reply[3]);
        }
    }
}
