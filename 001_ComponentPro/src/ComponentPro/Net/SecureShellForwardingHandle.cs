using System;

namespace ComponentPro.Net
{
    /// <summary>
    /// Identifies a remote port forwarding: the address and port the server listens on.
    /// </summary>
    public class SecureShellForwardingHandle
    {
        private readonly string address;
        private readonly int port;

        internal SecureShellForwardingHandle(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        public string Address
        {
            get { return address; }
        }

        public int Port
        {
            get { return port; }
        }
    }
}
