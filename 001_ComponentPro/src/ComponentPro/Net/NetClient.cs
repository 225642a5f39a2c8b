using System.Threading;
using System.ComponentModel;
using System.Net.Sockets;

namespace ComponentPro.Net
{
    /// <summary>
    /// Represents the base implementation of any network client component.
    /// </summary>
    public abstract class NetClient : INetClient
    {
        private readonly int _instanceId;
        private static int _instanceCounter;
        private string _serverName;
        private int _serverPort;
        private string _userName;

        /// <summary>
        /// Creates new instance.
        /// </summary>
        protected NetClient()
        {
            // Interlocked keeps IDs distinct when clients are created on several threads at once;
            // the first instance gets 1, and the shared counter spans every derived client type.
            _instanceId = Interlocked.Increment(ref _instanceCounter);
        }

        /// <summary>
        /// Gets client instance ID.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int InstanceId
        {
            get { return _instanceId; }
        }

        /// <summary>
        /// Gets whether client is authenticated with the server or not.
        /// </summary>
        public abstract bool IsAuthenticated
        {
            get;
        }

        /// <summary>
        /// Gets whether client is connected to the server or not.
        /// </summary>
        public abstract bool IsConnected
        {
            get;
        }

        /// <summary>
        /// Gets whether client is busy or not.
        /// </summary>
        public abstract bool IsBusy
        {
            get;
        }

        /// <summary>
        /// Gets or sets (protected) server host name or its IP address.
        /// </summary>
        public virtual string ServerName
        {
            get { return _serverName; }
            // Only derived clients set the server, port and user name; outside callers can only
            // read them.
            protected set { _serverName = value; }
        }

        /// <summary>
        /// Gets or sets (protected) server port.
        /// </summary>
        public virtual int ServerPort
        {
            get { return _serverPort; }
            protected set { _serverPort = value; }
        }

        /// <summary>
        /// Gets or sets (protected) user name.
        /// </summary>
        public virtual string UserName
        {
            get { return _userName; }
            protected set { _userName = value; }
        }
    }
}
