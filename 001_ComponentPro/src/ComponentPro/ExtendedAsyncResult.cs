using System;
using System.Reflection;
using System.Threading;

namespace ComponentPro
{
    /// <summary>
    /// Represents the status of an asynchronous operation started by one of the XxxAsync methods.
    /// The wait handle is set once the operation has finished and its completion callback was run
    /// (or posted, when events are raised on the calling thread).
    /// </summary>
    public class ExtendedAsyncResult : IAsyncResult
    {
        private readonly object userState;
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
        private volatile bool completed;
        internal Exception error;

        internal ExtendedAsyncResult(object userState)
        {
            this.userState = userState;
        }

        /// <summary>
        /// Gets the user-supplied object that distinguishes this operation from other operations.
        /// </summary>
        public object UserState
        {
            get { return userState; }
        }

        object IAsyncResult.AsyncState
        {
            get { return userState; }
        }

        /// <summary>
        /// Gets a handle that is signalled when the operation has completed.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get { return waitHandle; }
        }

        /// <summary>
        /// Always false: the operation runs on a thread-pool thread.
        /// </summary>
        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        internal virtual void SetResult(object value, Exception error)
        {
            this.error = error;
        }

        internal void Complete()
        {
            completed = true;
            waitHandle.Set();
        }
    }

    /// <summary>
    /// An <see cref="ExtendedAsyncResult"/> that also carries the typed result of the operation.
    /// </summary>
    public class ExtendedAsyncResult<T> : ExtendedAsyncResult
    {
        private T result;

        internal ExtendedAsyncResult(object userState) : base(userState)
        {
        }

        /// <summary>
        /// Gets the result; throws when the operation failed.
        /// </summary>
        public T Result
        {
            get
            {
                if (error != null)
                    throw new TargetInvocationException(error);
                return result;
            }
        }

        internal override void SetResult(object value, Exception error)
        {
            base.SetResult(value, error);
            if (value != null)
                result = (T)value;
        }
    }
}
