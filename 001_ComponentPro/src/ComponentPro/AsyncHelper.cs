using System;
using System.ComponentModel;
using System.Threading;
using ComponentPro.Diagnostics;

namespace ComponentPro
{
    /// <summary>
    /// Starts an asynchronous operation: creates its AsyncOperation, runs the dispatch method
    /// (target, AsyncOperation, methodId, args) on the thread pool, then reports the result through
    /// the callback and the returned ExtendedAsyncResult. When the owner's InvokeFromCurrentThreads
    /// is true, the callback and the events of the operation are raised on the calling thread's
    /// synchronization context; otherwise on the worker thread.
    /// </summary>
    internal static class AsyncHelper
    {
        public static ExtendedAsyncResult Start(object owner, AsyncCompletedEventHandler callback, object userState, AsyncMethodInvoker method, int methodId, params object[] args)
        {
            ExtendedAsyncResult result = new ExtendedAsyncResult(userState);
            Run(owner, result, method, methodId, args, delegate(object value, Exception error)
            {
                if (callback != null)
                    callback(owner, new AsyncCompletedEventArgs(error, false, userState));
            });
            return result;
        }

        public static ExtendedAsyncResult<T> Start<T>(object owner, ExtendedAsyncCompletedEventHandler<T> callback, object userState, AsyncMethodInvoker method, int methodId, params object[] args)
        {
            ExtendedAsyncResult<T> result = new ExtendedAsyncResult<T>(userState);
            Run(owner, result, method, methodId, args, delegate(object value, Exception error)
            {
                if (callback != null)
                    callback(owner, new ExtendedAsyncCompletedEventArgs<T>(value == null ? default(T) : (T)value, error, false, userState));
            });
            return result;
        }

        private static void Run(object owner, ExtendedAsyncResult result, AsyncMethodInvoker method, int methodId, object[] args, Action<object, Exception> completed)
        {
            IAsyncInvoker host = owner as IAsyncInvoker;
            bool marshal = host != null && host.InvokeFromCurrentThreads;
            AsyncOperation asyncOp = CreateOperation(result.UserState, marshal);
            ThreadPool.QueueUserWorkItem(delegate
            {
                object value = null;
                Exception error = null;
                try
                {
                    value = method(owner, asyncOp, methodId, args);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                result.SetResult(value, error);
                result.Complete();
                if (marshal)
                {
                    asyncOp.PostOperationCompleted(delegate { completed(value, error); }, null);
                    return;
                }
                try
                {
                    completed(value, error);
                }
                finally
                {
                    asyncOp.OperationCompleted();
                }
            });
        }

        // An operation whose events stay on the worker thread gets a plain context, whose Send
        // calls the handler at once.
        private static AsyncOperation CreateOperation(object userState, bool marshal)
        {
            if (marshal)
                return System.ComponentModel.AsyncOperationManager.CreateOperation(userState);
            SynchronizationContext saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                return System.ComponentModel.AsyncOperationManager.CreateOperation(userState);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(saved);
            }
        }

        /// <summary>
        /// Calls the handler; event data of a running operation goes through that operation's
        /// context, so the handler runs on the thread the owner asked for.
        /// </summary>
        public static void RaiseEvent<T>(EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler == null)
                return;
            AsyncEventArgs ae = e as AsyncEventArgs;
            if (ae != null && ae.AsyncOperation != null)
                ae.AsyncOperation.SynchronizationContext.Send(delegate { handler(sender, e); }, null);
            else
                handler(sender, e);
        }

        public static ExtendedAsyncResult BeginExecute(object owner, AsyncCompletedEventHandler callback, object userState, AsyncMethodInvoker method, CommandType command, params object[] args) { return Start(owner, callback, userState, method, (int)command, args); }
        public static ExtendedAsyncResult<T> BeginExecute<T>(object owner, ExtendedAsyncCompletedEventHandler<T> callback, object userState, AsyncMethodInvoker method, CommandType command, params object[] args) { return Start<T>(owner, callback, userState, method, (int)command, args); }
    }
}
