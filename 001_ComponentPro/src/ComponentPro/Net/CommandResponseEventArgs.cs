using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    /// <summary>
    /// Provides data for the NewResponse event.
    /// </summary>
    /// <seealso cref="AsyncEventArgs"/>
    [Serializable]
    public class CommandResponseEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Set once by the constructor and never changed, so every handler sees the same command
        /// and response.
        /// </summary>
        private readonly string command;
        private readonly string response;

        /// <summary>
        /// Internal: instances are created only within this assembly; asyncOperation goes to
        /// AsyncEventArgs.
        /// </summary>
        internal CommandResponseEventArgs(string command, string response, AsyncOperation asyncOperation)
            : base(asyncOperation)
        {
            this.command = command;
            this.response = response;
        }
        /// <summary>
        /// Gets the command to be sent to the FTP server.
        /// </summary>
        public string Command
        {
            get { return command; }
        }
        /// <summary>
        /// Gets the response string returned by the FTP server.
        /// </summary>
        public string Response
        {
            get { return response; }
        }
    }
}
