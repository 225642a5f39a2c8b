/*
 * Holds the English error texts for the proxy socket layer as compile-time string constants. They
 * cover general socket state, HTTP proxy replies, SOCKS4 and SOCKS5 failures, timeouts and
 * argument checks. Two of them are composite format strings that need arguments supplied through
 * string.Format.
 */
using System.Net.Sockets;

namespace ComponentPro.Net
{
    /// <summary>
    /// Internal and made only of const members, so it is never instantiated and is visible only
    /// inside its assembly.
    /// </summary>
    internal class Messages
    // ----------------------------------------------------------------------
    {
        public const string AlreadyConnected = "Socket is already connected.";

        public const string ControlSocketNotConnected =
            "Control socket is not connected.";

        /// <summary>
        /// Placeholder {1} comes first in the text, so string.Format(HttpResponseErrorFormat, a, b)
        /// yields "Error b returned by a HTTP proxy (a)."; callers must pass the arguments in that
        /// order.
        /// </summary>
        public const string HttpResponseErrorFormat =
            "Error {1} returned by a HTTP proxy ({0}).";

        public const string InvalidHttpResponse = "Invalid HTTP response.";

        public const string HttpUnsupported =
            "This method is not supported by a HTTP proxy.";

        public const string InvalidProxyState =
            "Operation is not allowed in the current state.";

        public const string NonBlockingSocketsNotSupported =
            "Non-blocking sockets are not supported.";

        public const string ProxyInvalidSocketTypeStreamSupported =
            "Only stream sockets are supported.";

        public const string ProxyInvalidSocketTypeTcpSupported =
            "Only TCP sockets are supported.";

        public const string ResolveHostIpFailed =
            "Unable to resolve hostname.";

        public const string SendRetryTimeout =
            "An incomplete block of data was sent.";

        public const string SocketNotConnected = "Socket is not connected.";

        /// <summary>
        /// Takes one format argument, so string.Format(Socks4RequestFailedFormat, 91) yields
        /// "Socks4 request failed with code 91."
        /// </summary>
        public const string Socks4RequestFailedFormat =
            "Socks4 request failed with code {0}.";

        public const string Socks5AddressTypeNotSupported =
            "Address type not supported.";

        public const string Socks5AuthenticationFailed =
            "Authentication failed.";

        public const string Socks5CommandNotSupported =
            "Command not supported.";

        public const string Socks5ConnectionNotAllowedByRuleset =
            "Connection not allowed by ruleset.";

        public const string Socks5ConnectionRefused = "Connection refused.";

        /// <summary>
        /// This text and Socks5IPv6NotSupported both describe a reply that carries an address other
        /// than the IPv4 form the wording says was expected.
        /// </summary>
        public const string Socks5DomainNameNotSupported =
            "Server returned domain name, but IPv4 address was expected.";

        public const string Socks5GeneralFailure =
            "General server failure.";

        public const string Socks5HostUnreachable = "Host unreachable.";

        public const string Socks5InvalidResponse =
            "Invalid Socks5 response.";

        public const string Socks5NetworkUnreachable =
            "Network unreachable.";

        public const string Socks5IPv6NotSupported =
            "Server returned IPv6 address, which is not supported yet.";

        public const string Socks5NoAcceptableAuthenticationMethod =
            "No acceptable authentication method found.";

        public const string Socks5NotSupported =
            "Socks5 not supported by the Socks server.";

        public const string Socks5TtlExpired = "TTL expired.";

        public const string Socks5UnknownAddressType =
            "Unknown address type.";

        public const string Socks5UnknownError = "Unknown error.";

        /// <summary>
        /// Despite the Socks5 prefix, the wording covers both Socks4 and Socks5.
        /// </summary>
        public const string Socks5ProxyDoesNotSupportIPv6 =
            "Socks4/Socks5 does not support IPv6 protocol.";

        public const string StreamClosed = "Proxy connection closed.";

        /// <summary>
        /// ProxySocket.BeginListen throws an exception with this same wording when the control
        /// socket is not a ProxySocket of the same ProxyType.
        /// </summary>
        public const string SocketTypeMismatch =
            "A socket of a same socket type and settings must be used as a control socket.";

        public const string Timeout =
            "An operation timed out.";

        public const string UnsupportedProtocol =
            "Unsupported protocol.";
    }
}
