using System;
using System.ComponentModel;

namespace ComponentPro
{
    /// <summary>
    /// Base class of the event data raised while an asynchronous operation runs; the operation
    /// decides on which thread the handlers are called.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        internal readonly AsyncOperation AsyncOperation;

        public AsyncEventArgs(AsyncOperation asyncOperation)
        {
            AsyncOperation = asyncOperation;
        }

        internal AsyncOperation AsyncOp
        {
            get { return AsyncOperation; }
        }
    }
}
