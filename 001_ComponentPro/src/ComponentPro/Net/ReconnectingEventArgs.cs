/*
 * Reports a reconnection attempt to handlers with its error, retry count, waiting flag and elapsed
 * value, all fixed at construction; Cancel is the only value a handler can change.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    public class ReconnectingEventArgs : AsyncEventArgs
    {
        private readonly Exception error;
        private readonly int numberOfRetries;
        private readonly bool waiting;
        private readonly int elapsed;
        /// <summary>
        /// Starts false, so the attempt is not cancelled unless a handler sets it.
        /// </summary>
        private bool cancel;
        internal ReconnectingEventArgs(AsyncOperation asyncOperation, Exception error, int numberOfRetries, bool waiting, int elapsed) : base(asyncOperation)
        {
            this.error = error;
            this.numberOfRetries = numberOfRetries;
            this.waiting = waiting;
            this.elapsed = elapsed;
        }
        public Exception Error { get { return error; } }
        public bool Cancel { get { return cancel; } set { cancel = value; } }
        public bool Waiting { get { return waiting; } }
        public int Elapsed { get { return elapsed; } }
        public int NumberOfRetries { get { return numberOfRetries; } }
    }
}
