/// <summary>
/// Records one SSH request, by target and kind, until it is answered. Either Complete overload sets
/// the completion flag under a private lock, the second also keeping the reply's results.
/// IsCompleted reads the flag under that same lock.
/// </summary>
internal class PendingRequest
{
    private object[] _results;
    private readonly object _syncRoot;
    private bool _isCompleted;
    private readonly SshRequestKind _kind;
    private readonly SshRequestTarget _target;
    public PendingRequest(SshRequestTarget target, SshRequestKind kind)
    {
        _syncRoot = new object();
        _target = target;
        _kind = kind;
    }

    public void Complete()
    {
        object lockObject;
        System.Threading.Monitor.Enter(lockObject = _syncRoot);

        try
        {
            _isCompleted = true;
        }
        finally
        {
            System.Threading.Monitor.Exit(lockObject);
        }
    }

    public void Complete(SshRequestReply reply)
    {
        object lockObject;
        System.Threading.Monitor.Enter(lockObject = _syncRoot);

        try
        {
            // Results are stored before the flag inside the lock, so a thread that has seen
            // IsCompleted return true also sees them.
            _results = reply.Results;
            _isCompleted = true;
        }
        finally
        {
            System.Threading.Monitor.Exit(lockObject);
        }
    }

    /// <summary>
    /// Read without the lock; this stays null until a reply is stored, and stays null for good when
    /// the parameterless Complete ends the request.
    /// </summary>
    public object[] Results
    {
        get
        {
            return _results;
        }
    }

    public bool IsCompleted
    {
        get
        {
            object lockObject;
            System.Threading.Monitor.Enter(lockObject = _syncRoot);

            try
            {
                return _isCompleted;
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
        }
    }

    public SshRequestTarget Target
    {
        get
        {
            return _target;
        }
    }

    public SshRequestKind Kind
    {
        get
        {
            return _kind;
        }
    }
}
