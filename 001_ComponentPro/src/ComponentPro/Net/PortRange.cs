using System;

namespace ComponentPro.Net
{
    /// <summary>
    /// The range of local ports a proxy socket binds to before it connects.
    /// </summary>
    [Serializable]
    public class PortRange
    {
        private readonly int _minPort;
        private readonly int _maxPort;

        /// <summary>
        /// Any port the system chooses.
        /// </summary>
        public static readonly PortRange Any = new PortRange(0, 0);

        public PortRange(int minPort, int maxPort)
        {
            if (minPort < 0 || minPort > 65535)
                throw new ArgumentOutOfRangeException("minPort");
            if (maxPort < minPort || maxPort > 65535)
                throw new ArgumentOutOfRangeException("maxPort");
            _minPort = minPort;
            _maxPort = maxPort;
        }

        public int MinPort
        {
            get { return _minPort; }
        }

        public int MaxPort
        {
            get { return _maxPort; }
        }

        public bool IsAny
        {
            get { return _minPort == 0; }
        }
    }
}
