/*
 * Tracks one asynchronous operation from start to finish: who owns it, the method name, the
 * caller's callback and the caller's state. The worker records the outcome with c_UJD or c_TJD,
 * then calls c_T0. c_T0 marks the operation complete, signals the wait handle and invokes the
 * callback. The End-side caller then uses c_CRB to get the result, or to have the stored exception
 * thrown. Callers that need to block can poll completion with c_OJD.
 */
using System;
using System.Threading;

/// <summary>
/// Represents asynchronous operation result.
/// </summary>
internal class c_NJD : IAsyncResult
{
    private object _owner;
    private AsyncCallback _callback;
    private bool _completed;
    private bool _endCalled;
    private Exception _exception;
    private string _methodName;
    private object _result;
    private object _state;
    private ManualResetEvent _waitHandle = new ManualResetEvent(false);

    public c_NJD(object owner, string methodName, AsyncCallback callback, object state)
    {
        _owner = owner;
        _callback = callback;
        _state = state;
        _methodName = methodName;
    }
    /// <summary>
    /// A second call throws, whatever the outcome. A stored exception is rethrown to the caller
    /// instead of returning the result.
    /// </summary>
    public object c_CRB(string methodName)
    {
        if (_endCalled)
            throw new InvalidOperationException(string.Format("End{0} can only be called once for each asynchronous operation.", methodName));
        _endCalled = true;
        if (_exception != null)
            throw _exception;
        return _result;
    }
    /// <summary>
    /// The flag and the event are set before the callback runs, so code inside the callback sees
    /// IsCompleted as true. Call this only after c_UJD or c_TJD, or waiters see no outcome.
    /// </summary>
    public void c_T0()
    {
        _completed = true;
        _waitHandle.Set();
        if (_callback != null)
            _callback(this);
    }
    public void c_TJD(Exception exception)
    {
        _result = null;
        _exception = exception;
    }
    public void c_UJD(object result)
    {
        _result = result;
        _exception = null;
    }
    public bool c_OJD(int timeout)
    {
        return c_OJD(this, timeout);
    }
    /// <summary>
    /// Polls every millisecond rather than using the wait handle. A timeout of zero or less waits
    /// until completion. For example, with a timeout of 500 it returns false once more than 500 ms
    /// have passed.
    /// </summary>
    public static bool c_OJD(IAsyncResult asyncResult, int timeout)
    {
        int environmentTickCount = Environment.TickCount;
        while (!asyncResult.IsCompleted)
        {
            if (timeout > 0 && Environment.TickCount - environmentTickCount > timeout)
                return false;
            Thread.Sleep(1);
        }
        return true;
    }
    public object c_VJD
    {
        get
        {
            return _owner;
        }
    }
    public object AsyncState
    {
        get 
        {
            return _state;
        }
    }
    public WaitHandle AsyncWaitHandle
    {
        get 
        {
            return _waitHandle;
        }
    }
    public AsyncCallback c_BA
    {
        get
        {
            return _callback;
        }
    }
    /// <summary>
    /// Reports false even when the work finished before Begin returned.
    /// </summary>
    public bool CompletedSynchronously
    {
        get 
        {
            return false;
        }
    }
    public bool IsCompleted
    {
        get 
        {
            return _completed;
        }
    }
    public string c_WJD 
    {
        get
        {
            return _methodName;
        }
    }
}
