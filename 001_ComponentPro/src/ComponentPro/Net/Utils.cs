using System;
using System.Net;
using System.Net.Sockets;

namespace ComponentPro.Net
{
    /// <summary>
    /// Host name and endpoint helpers of the proxy sockets.
    /// </summary>
    internal static class Utils
    {
        public static bool IsValidHost(string host)
        {
            return !string.IsNullOrEmpty(host) && Uri.CheckHostName(host) != UriHostNameType.Unknown;
        }

        /// <summary>
        /// The endpoint of an IPv4 or IPv6 literal; null for a host name.
        /// </summary>
        public static IPEndPoint ToEndPoint(string host, int port)
        {
            if (string.IsNullOrEmpty(host))
                return null;
            UriHostNameType type = Uri.CheckHostName(host);
            IPAddress address;
            if ((type == UriHostNameType.IPv4 || type == UriHostNameType.IPv6) && IPAddress.TryParse(host, out address))
                return new IPEndPoint(address, port);
            return null;
        }

        /// <summary>
        /// The endpoint of the host's first IPv4 address, else of its first address; null when it has none.
        /// </summary>
        public static IPEndPoint ToEndPoint(IPHostEntry hostEntry, int port)
        {
            IPAddress[] addresses = hostEntry.AddressList;
            if (addresses == null || addresses.Length == 0)
                return null;
            foreach (IPAddress address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                    return new IPEndPoint(address, port);
            }
            return new IPEndPoint(addresses[0], port);
        }
    }

    internal static class Socks5Utils
    {
        /// <summary>
        /// Binds the socket to the address on a port the system chooses.
        /// </summary>
        public static void BindSocket(Socket socket, IPAddress address)
        {
            socket.Bind(new IPEndPoint(address, 0));
        }
    }
}
