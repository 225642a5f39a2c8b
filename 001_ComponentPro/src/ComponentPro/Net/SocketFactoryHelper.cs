// The socket helpers under the names the code uses for them.
global using c_X5 = ComponentPro.Net.SocketFactoryHelper;
global using SocketExceptionHelper = ComponentPro.Net.SocketFactoryHelper;
using System.Net.Sockets;

namespace ComponentPro.Net
{
    internal static class SocketFactoryHelper
    {
        /// <summary>
        /// The factory to connect through; without one, a WebProxyEx that connects directly.
        /// </summary>
        public static ISocketFactory GetSocketFactory(ISocketFactory factory)
        {
            return factory ?? new WebProxyEx();
        }

        /// <summary>
        /// The message of a socket error, with its error code.
        /// </summary>
        public static string GetErrorMessage(SocketException exception)
        {
            return string.Format("{0} (socket error {1}).", exception.Message.TrimEnd('.'), exception.ErrorCode);
        }

        public static ISocketFactory c_K6(ISocketFactory factory) { return GetSocketFactory(factory); }
        public static string c_RGD(SocketException exception) { return GetErrorMessage(exception); }
        public static string GetSocketErrorMessage(SocketException exception) { return GetErrorMessage(exception); }
    }
}
