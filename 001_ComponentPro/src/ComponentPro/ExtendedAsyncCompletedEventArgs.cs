using System;
using System.ComponentModel;

namespace ComponentPro
{
    /// <summary>
    /// Provides data for the XxxCompleted events of operations that return a value.
    /// </summary>
    public class ExtendedAsyncCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        private readonly T result;

        public ExtendedAsyncCompletedEventArgs(T result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        /// <summary>
        /// Gets the result of the operation; throws when the operation failed.
        /// </summary>
        public T Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }
}
