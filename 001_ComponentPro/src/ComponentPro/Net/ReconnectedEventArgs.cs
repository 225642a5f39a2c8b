/*
 * Passes the error and retry count of a reconnection to handlers; both are readonly and set only
 * by the internal constructor.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    public class ReconnectedEventArgs : AsyncEventArgs
    {
        private readonly Exception error;
        private readonly int numberOfRetries;
        /// <summary>
        /// The error is stored unchecked and may be null.
        /// </summary>
        internal ReconnectedEventArgs(AsyncOperation asyncOperation, Exception error, int numberOfRetries) : base(asyncOperation)
        {
            this.error = error;
            this.numberOfRetries = numberOfRetries;
        }
        public Exception Error { get { return error; } }
        public int NumberOfRetries { get { return numberOfRetries; } }
    }
}
