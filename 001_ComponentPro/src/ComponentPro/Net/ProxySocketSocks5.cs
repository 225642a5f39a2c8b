using System;
using System.IO;
using System.Net;

namespace ComponentPro.Net
{
    /// <summary>
    /// SOCKS5 (RFC 1928), with user name and password authentication (RFC 1929) when a user name
    /// is set.
    /// </summary>
    internal class ProxySocketSocks5 : ProxySocketTunnel
    {
        /// <summary>
        /// Protocol constants of RFC 1928 and RFC 1929. 0 and 2 are the method codes for no
        /// authentication and user name with password. 1 and 2 are the CONNECT and BIND commands.
        /// </summary>
        private const byte Version = 5;
        private const byte MethodNone = 0;
        private const byte MethodUserPassword = 2;
        private const byte CommandConnect = 1;
        private const byte CommandBind = 2;

        /// <summary>
        /// CONNECT: the proxy opens the connection to the target. The bound address in the reply is
        /// not needed here.
        /// </summary>
        protected override void Negotiate(string host, IPAddress remoteAddress, int port)
        {
            Request(CommandConnect, host, remoteAddress, port);
        }

        /// <summary>
        /// BIND: the reply gives the address and port the proxy listens on for the incoming
        /// connection.
        /// </summary>
        protected override IPEndPoint Bind(string host, IPAddress remoteAddress, int port)
        {
            return Request(CommandBind, host, remoteAddress, port);
        }

        /// <summary>
        /// RFC 1928 sends BIND two replies. This reads the second one, which comes when the remote
        /// side connects.
        /// </summary>
        protected override void ReadAcceptReply()
        {
            ReadReply();
        }

        private IPEndPoint Request(byte command, string host, IPAddress remoteAddress, int port)
        {
            // Method negotiation has to finish before the request may be sent.
            Authenticate();

            MemoryStream request = new MemoryStream();
            request.WriteByte(Version);
            request.WriteByte(command);
            // Reserved byte. It is always zero.
            request.WriteByte(0);
            if (host != null)
            {
                byte[] hostName = Proxy.Encoding.GetBytes(host);
                // Address type 3 is a domain name behind a one-byte length, so the proxy does the
                // name lookup.
                request.WriteByte(3);
                request.WriteByte((byte)hostName.Length);
                request.Write(hostName, 0, hostName.Length);
            }
            else
            {
                CheckIPv4(remoteAddress);
                // Address type 1 carries exactly four address bytes.
                request.WriteByte(1);
                request.Write(remoteAddress.GetAddressBytes(), 0, 4);
            }
            // The port goes high byte first. For example, 1080 (0x0438) is sent as 0x04, 0x38.
            request.WriteByte((byte)(port >> 8));
            request.WriteByte((byte)port);
            SendBytes(request.ToArray());

            return ReadReply();
        }

        private void Authenticate()
        {
            string userName = Proxy.UserName;
            bool withPassword = !string.IsNullOrEmpty(userName);
            // Greeting: version, number of methods, then the methods. No authentication is always
            // offered. User name and password is offered only when a user name is set.
            SendBytes(withPassword
                ? new byte[] { Version, 2, MethodNone, MethodUserPassword }
                : new byte[] { Version, 1, MethodNone });

            byte[] reply = ReceiveBytes(2);
            if (reply[0] != Version)
                throw new ProxySocketException(Messages.Socks5NotSupported, ProxySocketExceptionStatus.InvalidResponse);
            if (reply[1] == MethodNone)
                return;
            // A server that picks user name and password when it was not offered breaks the
            // negotiation.
            if (reply[1] != MethodUserPassword || !withPassword)
                throw new ProxySocketException(Messages.Socks5NoAcceptableAuthenticationMethod, ProxySocketExceptionStatus.ProtocolError);

            byte[] user = Proxy.Encoding.GetBytes(userName);
            // A null password is sent as an empty field.
            byte[] password = Proxy.Encoding.GetBytes(Proxy.Password ?? string.Empty);
            MemoryStream request = new MemoryStream();
            // The sub-negotiation has its own version number, 1. It is not the SOCKS version.
            request.WriteByte(1);
            request.WriteByte((byte)user.Length);
            request.Write(user, 0, user.Length);
            request.WriteByte((byte)password.Length);
            request.Write(password, 0, password.Length);
            SendBytes(request.ToArray());

            reply = ReceiveBytes(2);
            // A status byte of zero means the proxy accepted the credentials. Any other value is
            // passed on in the exception.
            if (reply[1] != 0)
                throw new ProxySocketException(Messages.Socks5AuthenticationFailed, ProxySocketExceptionStatus.ProtocolError, reply[1], null);
        }

        /// <summary>
        /// Reads the server's reply and returns the address it names.
        /// </summary>
        private IPEndPoint ReadReply()
        {
            // The fixed part of the reply is version, reply code, reserved byte and address type.
            byte[] reply = ReceiveBytes(4);
            if (reply[0] != Version)
                throw new ProxySocketException(Messages.Socks5InvalidResponse, ProxySocketExceptionStatus.InvalidResponse);
            if (reply[1] != 0)
                throw new ProxySocketException(GetReplyMessage(reply[1]), ProxySocketExceptionStatus.ProtocolError, reply[1], null);

            switch (reply[3])
            {
                case 1:
                    // An IPv4 reply has four address bytes followed by a two-byte port, high byte
                    // first.
                    byte[] address = ReceiveBytes(6);
                    int port = (address[4] << 8) | address[5];
                    return new IPEndPoint(new IPAddress(new byte[] { address[0], address[1], address[2], address[3] }), port);
                case 3:
                    throw new ProxySocketException(Messages.Socks5DomainNameNotSupported, ProxySocketExceptionStatus.InvalidResponse);
                case 4:
                    throw new ProxySocketException(Messages.Socks5IPv6NotSupported, ProxySocketExceptionStatus.InvalidResponse);
                default:
                    throw new ProxySocketException(Messages.Socks5UnknownAddressType, ProxySocketExceptionStatus.InvalidResponse);
            }
        }

        private static string GetReplyMessage(byte code)
        {
            switch (code)
            {
                case 1: return Messages.Socks5GeneralFailure;
                case 2: return Messages.Socks5ConnectionNotAllowedByRuleset;
                case 3: return Messages.Socks5NetworkUnreachable;
                case 4: return Messages.Socks5HostUnreachable;
                case 5: return Messages.Socks5ConnectionRefused;
                case 6: return Messages.Socks5TtlExpired;
                case 7: return Messages.Socks5CommandNotSupported;
                case 8: return Messages.Socks5AddressTypeNotSupported;
                default: return Messages.Socks5UnknownError;
            }
        }
    }
}
