/*
 * Hands an error to handlers so they can say, through the settable ReconnectionRequired value,
 * whether a reconnection is needed.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    public class ReconnectionErrorCheckingEventArgs : AsyncEventArgs
    {
        private readonly Exception error;
        /// <summary>
        /// Not set by the constructor, so it holds the enum's default until a handler assigns it.
        /// </summary>
        private OptionValue reconnectionRequired;
        internal ReconnectionErrorCheckingEventArgs(AsyncOperation asyncOperation, Exception error) : base(asyncOperation)
        {
            this.error = error;
        }

        public Exception Error { get { return error; } }
        public OptionValue ReconnectionRequired { get { return reconnectionRequired; } set { reconnectionRequired = value; } }
    }
}
