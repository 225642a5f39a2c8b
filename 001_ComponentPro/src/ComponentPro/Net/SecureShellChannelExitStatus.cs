using System;

namespace ComponentPro.Net
{
    /// <summary>
    /// The exit status or exit signal the server reports when the remote command ends.
    /// </summary>
    [Serializable]
    public class SecureShellChannelExitStatus
    {
        private int? exitCode;
        private string exitSignal;
        private bool coreDumped;
        private string errorMessage;

        internal SecureShellChannelExitStatus()
        {
        }

        /// <summary>
        /// Gets the exit code, or null when the command ended by a signal.
        /// </summary>
        public int? ExitCode
        {
            get { return exitCode; }
            internal set { exitCode = value; }
        }

        /// <summary>
        /// Gets the name of the signal that ended the command (without "SIG"), or null.
        /// </summary>
        public string ExitSignal
        {
            get { return exitSignal; }
            internal set { exitSignal = value; }
        }

        public bool CoreDumped
        {
            get { return coreDumped; }
            internal set { coreDumped = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            internal set { errorMessage = value; }
        }
    }
}
