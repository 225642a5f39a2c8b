/*
 * Exposes SCP file copying over an SSH connection through the generic FileSystem and
 * IRemoteFileSystem model: a caller connects, authenticates, then uploads or downloads single
 * files or downloads a whole remote directory tree. Each transfer opens its own SSH session
 * channel running a remote scp command built by OpenScpChannel, and ScpChannel drives the SCP
 * message exchange on it. The connection, socket, state and connection flags are shared fields
 * guarded by _syncRoot. On connection-type errors the retry wrappers call Reconnect, which
 * rebuilds the session from the stored connection and authentication parameters and repeats the
 * operation. Asynchronous variants pack their arguments into AsyncHelper.Start, and
 * ExecuteAsyncMethod unpacks them by method id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using ComponentPro;
using ComponentPro.Diagnostics;
using ComponentPro.IO;
using ComponentPro.IO.LongPath;

namespace ComponentPro.Net
{
    /// <summary>
    /// Derives from FileSystem so the shared copy and transfer engine can drive it; the protected
    /// internal overrides below supply the SCP side of directory creation and of the stream-to-file
    /// and file-to-stream transfers. Implementing ISecureShellClient lets another client adopt this
    /// object's live SSH connection through ReuseConnection, which reads its IsAuthenticated and
    /// Connection members.
    /// </summary>
    [ToolboxItem(true),
    ToolboxBitmap(typeof(Scp), "Scp.bmp"),
    Description("Scp provides secure file copy capability over an SSH channel.")]
    public class Scp : FileSystem, IRemoteFileSystem, ISecureShellClient
    {
        #region Private members
        /// <summary>
        /// Used as the object name in ObjectDisposedException and in the trace line ConnectCore
        /// writes when it starts connecting.
        /// </summary>
        internal const string ComponentName = "Scp";
        /// <summary>
        /// Port used when Connect is given only a host name, and the port assumed when the
        /// IRemoteFileSystem Connect parameters hold a single entry.
        /// </summary>
        public const int DefaultPort = 22;
        /// <summary>
        /// Permission string placed in the Directory message that CreateDirectoryCore sends, so
        /// each new remote directory is requested with this mode.
        /// </summary>
        internal const string DefaultDirectoryMode = "0755";
        internal const string DefaultFileMode = "0644";

        /// <summary>
        /// Lifecycle state read by IsBusy, IsConnected and IsAuthenticated. SetState changes it and
        /// raises StateChanged. Dispose writes Disposed directly under _syncRoot without raising
        /// the event, and from then on EnsureNotDisposed rejects further use.
        /// </summary>
        private RemoteFileSystemState _state;
        /// <summary>
        /// Lock guarding the connection fields (_connection, _socket, _connecting, _authenticated,
        /// _ownsConnection). It is also held while a channel is opened, so two operations cannot
        /// open sessions or swap the connection at the same moment.
        /// </summary>
        private readonly object _syncRoot = new object();
        private AsyncCompletedEventHandler _keepAliveCompleted = null;
        private int _serverPort = 0;
        private string _userName;
        private string _serverName;
        /// <summary>
        /// Milliseconds applied to both the socket and the SSH connection. int.MaxValue is the
        /// internal form of no timeout, which the Timeout property reports as -1.
        /// </summary>
        private int _timeout = 60000;
        /// <summary>
        /// Zero turns every retry wrapper into a single direct call. A positive value bounds how
        /// many connect-and-authenticate attempts one Reconnect call makes.
        /// </summary>
        private int _reconnectionMaxRetries = 0;
        private int _reconnectionFailureDelay = 5000;
        /// <summary>
        /// Environment.TickCount of the last failed reconnection attempt. Reconnect compares the
        /// current tick count with it to decide whether to wait ReconnectionFailureDelay before the
        /// next try.
        /// </summary>
        private int _lastReconnectionFailureTick = 0;
        /// <summary>
        /// Set when Reconnect gives up. It is cleared again through c_DWM.
        /// </summary>
        private bool _encounteredFatalError;
        private EventHandler<ReconnectionErrorCheckingEventArgs> _reconnectionErrorChecking = null;
        private EventHandler<ReconnectingEventArgs> _reconnecting = null;
        private EventHandler<ReconnectedEventArgs> _reconnected = null;
        private ExtendedAsyncCompletedEventHandler<long> _uploadFileCompleted;
        private ExtendedAsyncCompletedEventHandler<long> _downloadFileCompleted;
        private ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> _uploadCompleted;
        private ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> _downloadCompleted;

        /// <summary>
        /// True once authentication succeeded or an authenticated connection was adopted.
        /// OpenScpChannel refuses to run until it is set, and ResetConnectionState clears it
        /// together with the other connection fields.
        /// </summary>
        private bool _authenticated = false;
        /// <summary>
        /// Set under _syncRoot for the whole of ConnectCore, so a second concurrent connect fails
        /// instead of building a second connection.
        /// </summary>
        private bool _connecting = false;

        /// <summary>
        /// Socket source for the next connect. It is handed to SocketFactoryHelper.GetSocketFactory
        /// in ConnectCore and shared with the Proxy property, which creates a WebProxyEx here on
        /// first read.
        /// </summary>
        private ISocketFactory _socketFactory = null;
        /// <summary>
        /// True only for a connection negotiated by ConnectCore. A connection adopted through
        /// ReuseConnection or the Connection setter leaves it false, so CloseConnection and Dispose
        /// leave that connection open for its owner.
        /// </summary>
        private bool _ownsConnection = false;
        private Encoding _encoding = Encodings.Utf8;
        /// <summary>
        /// Detected from the server identification after negotiation. When it is BitVise34,
        /// OpenScpChannel quotes remote paths that contain spaces.
        /// </summary>
        internal SftpServerBrand _serverBrand;
        private SecureShellConnection _connection = null;
        /// <summary>
        /// Socket created by ConnectCore. CloseConnection closes it even when the SSH connection is
        /// not owned; it stays null for adopted connections.
        /// </summary>
        private ISocket _socket = null;
        private ScpConfig _config;
        /// <summary>
        /// Arguments of the last connect, stored as server name, port and config. Reconnect replays
        /// them through the IRemoteFileSystem Connect entry.
        /// </summary>
        private object[] _connectionParameters;
        /// <summary>
        /// Arguments of the last authentication: one entry for GSSAPI credentials, or four entries
        /// of user name, password, private key and keyboard-interactive handler. Reconnect replays
        /// them through the IRemoteFileSystem Authenticate entry, whose parsing accepts both
        /// layouts.
        /// </summary>
        private object[] _authenticationParameters;
        /// <summary>
        /// Set by EnsureFileSystem when a transfer had to open the connection itself, so
        /// EndTransfer knows to disconnect when the last loop finishes.
        /// </summary>
        private bool _autoDisconnect;
        /// <summary>
        /// Kept only on the client. SetCurrentDirectory stores it without contacting the server,
        /// and Reconnect writes it back after a successful reconnect.
        /// </summary>
        private string _currentDirectory = "";
        /// <summary>
        /// Starts with copying to and from another file system enabled and with path normalization
        /// on. PathNormalization toggles only the last flag.
        /// </summary>
        private FileSystemFeatures _features = FileSystemFeatures.CopyFileFromAnotherFileSystem |
            FileSystemFeatures.CopyFileToAnotherFileSystem | FileSystemFeatures.RequirePathNormalization;

        private ExtendedAsyncCompletedEventHandler<FileInfoCollection> _listDirectoryCompleted;
        private ExtendedAsyncCompletedEventHandler<string[]> _listNameCompleted;
        private ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> _deleteDirectoryCompleted;
        private AsyncCompletedEventHandler _renameCompleted;
        private AsyncCompletedEventHandler _deleteFileCompleted;
        private ExtendedAsyncCompletedEventHandler<FileInfoBase> _getItemInfoCompleted;
        private AsyncCompletedEventHandler _setLastWriteTimeCompleted;
        private ExtendedAsyncCompletedEventHandler<DateTime> _getLastWriteTimeCompleted;
        private ExtendedAsyncCompletedEventHandler<string> _getFileChecksumCompleted;
        private ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult> _changePasswordCompleted;
        private AsyncCompletedEventHandler _authenticateCompleted;
        private AsyncCompletedEventHandler _connectCompleted;
        private AsyncCompletedEventHandler _disconnectCompleted;
        private AsyncCompletedEventHandler _reuseConnectionCompleted;
        /// <summary>
        /// The next four fields back events that ConnectCore wires to the SSH connection. Clone
        /// copies the host-key and password-change handlers to the new instance.
        /// </summary>
        private EventHandler<BannerEventArgs> _banner;
        private EventHandler<HostKeyVerifyingEventArgs> _hostKeyVerifying;
        private KeyboardInteractiveAuthenticationEventHandler _keyboardInteractiveAuthentication;
        private EventHandler<PasswordChangeRequestEventArgs> _passwordChangeRequest;
        private EventHandler<CommandResponseEventArgs> _commandResponse;
        private EventHandler<RemoteFileSystemStateChangedEventArgs> _stateChanged;

        /// <summary>
        /// Control characters 0 through 31 plus the backslash. OpenScpChannel rejects remote paths
        /// that contain any of them, and DownloadDirectoryCore rejects names sent by the server
        /// that contain them.
        /// </summary>
        private static readonly char[] InvalidRemoteNameChars = new char[] { (char)0, (char)1, (char)2, (char)3,
            (char)4, (char)5, (char)6, (char)7, (char)8, (char)9, (char)10, (char)11, (char)12,
            (char)13, (char)14, (char)15, (char)16, (char)17, (char)18, (char)19, (char)20,
            (char)21, (char)22, (char)23, (char)24, (char)25, (char)26, (char)27, (char)28,
            (char)29, (char)30, (char)31, '\\' };
        /// <summary>
        /// Characters that make OpenScpChannel put the remote path in double quotes. The same array
        /// is returned by InvalidPathChars, becomes InvalidFileNameChars in Init, and is passed to
        /// FileSystemPath by ValidatePath. Because of this, a downloaded entry whose name contains,
        /// for example, '(' or '#' is refused by DownloadDirectoryCore.
        /// </summary>
        private static readonly char[] ScpInvalidPathChars = new char[] {
                 (char)8 /* BackSpace */,
                '<',
                '>',
                '(',
                 ')',
                 '|',
                 '[',
                 ']',
                 '^',
                 '#',
                 '%',
                 '&',
                 '!',
                 '@',
                 ':',
                 '+',
                 '=',
                 '{',
                 '}',
                 '\'',
                 '~'
             };
        #endregion

        #region Constructor
        /// <summary>
        /// Init must run first, since it creates the default ScpConfig and resets the connection
        /// fields. The shared XTrace.Default then serves as the trace manager until a caller
        /// assigns another one.
        /// </summary>
        public Scp()
        {
            Init();
            TraceListenerManager = XTrace.Default;
        }

        /// <summary>
        /// Rejects a null container before any setup, then performs the same setup as the
        /// parameterless constructor and registers this component with the container.
        /// </summary>
        public Scp(System.ComponentModel.IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            Init();
            TraceListenerManager = XTrace.Default;
            container.Add(this);
        }

        /// <summary>
        /// The finalizer passes false, so Dispose marks the object Disposed and clears its
        /// connection fields but does not dispose the SSH connection.
        /// </summary>
        ~Scp()
        {
            Dispose(false);
        }
        #endregion

        #region SetSocketFactory
        /// <summary>
        /// Takes effect only on the next connect; an existing connection keeps the socket it was
        /// built with. The assignment is made under the lock so it does not race the Proxy getter.
        /// </summary>
        public void SetSocketFactory(ISocketFactory factory)
        {
            lock (_syncRoot)
            {
                _socketFactory = factory;
            }
        }
        #endregion

        #region ToString
        /// <summary>
        /// Provides the unique id and the thread id of this object in a human-readable form.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Scp: {0}, Thread Id: {1}", UniqueId, ThreadId);
        }
        #endregion

        #region Keep-alive member functions
        [Description("Occurs when an asynchronous KeepAliveAsync operation completes.")]
        public event AsyncCompletedEventHandler KeepAliveCompleted
        {
            add { _keepAliveCompleted += value; }
            remove { _keepAliveCompleted -= value; }
        }

        /// <summary>
        /// Default callback used by the KeepAliveAsync overloads that take no callback; it forwards
        /// the completion to KeepAliveCompleted subscribers.
        /// </summary>
        protected virtual void OnKeepAliveCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_keepAliveCompleted != null)
            {
                _keepAliveCompleted(sender, e);
            }
        }

        /// <summary>
        /// Queues ExecuteAsyncMethod with the KeepAlive id, which runs KeepAliveWithRetry with the
        /// async operation. A queued keep-alive can therefore trigger reconnection when retries are
        /// enabled.
        /// </summary>
        public ExtendedAsyncResult KeepAliveAsync(AsyncCompletedEventHandler callback, object userState)
        {
            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod,
                (int)AsyncMethod.KeepAlive);
        }
        public ExtendedAsyncResult KeepAliveAsync(object userState)
        {
            return KeepAliveAsync(new AsyncCompletedEventHandler(OnKeepAliveCompleted), userState);
        }
        public ExtendedAsyncResult KeepAliveAsync()
        {
            return KeepAliveAsync(new AsyncCompletedEventHandler(OnKeepAliveCompleted), null);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Reports true for every state other than Ready, Connected and Disposed, for example while
        /// Connecting.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsBusy
        {
            get
            {
                return (_state != RemoteFileSystemState.Ready && _state != RemoteFileSystemState.Connected
                    && _state != RemoteFileSystemState.Disposed);
            }
        }

        /// <summary>
        /// Needs both a connection object and a state outside Disposed, Connecting and
        /// Disconnected. An adopted connection counts once UseConnection has set Ready.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsConnected
        {
            get
            {
                return (_connection != null && _state != RemoteFileSystemState.Disposed &&
                    _state != RemoteFileSystemState.Connecting && _state != RemoteFileSystemState.Disconnected);
            }
        }

        /// <summary>
        /// Judged from the state: a connection exists and the state is neither Connected nor
        /// Disposed. AuthenticateCore and UseConnection both move the state to Ready.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsAuthenticated
        {
            get { return (_connection != null && _state != RemoteFileSystemState.Connected && _state != RemoteFileSystemState.Disposed); }
        }

        /// <summary>
        /// Set by ConnectCore after negotiation succeeds. It reads 0 until then and is not updated
        /// when a connection is adopted.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ServerPort
        {
            get { return _serverPort; }
        }

        /// <summary>
        /// Copied from the SSH connection after authentication, so it holds the name the connection
        /// reports rather than the argument given. GSSAPI logins pass an empty user name and still
        /// get a value here.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UserName
        {
            get { return _userName; }
        }

        /// <summary>
        /// Trimmed host name stored by ConnectCore. GSSAPI authentication uses it as the target
        /// name when the credentials carry none.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ServerName
        {
            get { return _serverName; }
        }
        #endregion

        /// <summary>
        /// Returns null and ignores assignments; TransferType on this class is always Binary.
        /// </summary>
        SearchCondition[] IRemoteFileSystem.AsciiFileSearchConditions
        {
            get { return null; }
            set { }
        }

        #region Reconnection
        /// <summary>
        /// Gets or sets maximum retries for reconnection.
        /// </summary>
        /// <value>Maximum retries for reconnection.</value>
        [Description("Specifies the maximum number of retries for reconnection. Set to 0 to disable this feature.")]
        [Category("Reconnection")]
        [DefaultValue(0)]
        public int ReconnectionMaxRetries
        {
            get { return _reconnectionMaxRetries; }
            set
            {
                // Accepts 0 to 100. At 0 every retry wrapper calls its core method once, with no
                // reconnection.
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value", "Argument is out of range of valid values.");
                }

                _reconnectionMaxRetries = value;
            }
        }

        /// <summary>
        /// Gets or sets the delay in milliseconds between failed login attempts for reconnection.
        /// </summary>
        /// <value>Delay in milliseconds between failed reconnection login attempts.</value>
        [Description("Specifies the delay in milliseconds between failed login attempts for reconnection.")]
        [Category("Reconnection")]
        [DefaultValue(5000)]
        public int ReconnectionFailureDelay
        {
            get { return _reconnectionFailureDelay; }
            set
            {
                // Negative delays are rejected. Reconnect uses the value in milliseconds both to
                // decide whether to wait and as the length of the wait.
                if (value < 0 || value > int.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("value", "Argument is out of range of valid values.");
                }

                _reconnectionFailureDelay = value;
            }
        }


        /// <summary>
        /// Records the failure time, so the next Reconnect loop pass waits ReconnectionFailureDelay
        /// before trying again.
        /// </summary>
        internal void MarkReconnectionFailure()
        {
            _lastReconnectionFailureTick = Environment.TickCount;
        }
        #endregion

        #region PathNormalization Property

        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("Indicates whether to normalize path before any file or directory operation.")]
        public bool PathNormalization
        {
            // True while RequirePathNormalization is set in _features, which FileSystemFeatures
            // reports to the base class.
            get
            {
                return ((_features & FileSystemFeatures.RequirePathNormalization) != 0);
            }
            set
            {
                if (value)
                {
                    _features |= FileSystemFeatures.RequirePathNormalization;
                }
                else
                {
                    _features &= ~FileSystemFeatures.RequirePathNormalization;
                }
            }
        }
        #endregion

        #region TraceSource
        /// <summary>
        /// Gets or sets the source that is passed to the TraceListenerManager when a trace event occurs. 
        /// If this is null, "this" is the source passed to the TraceListenerManager.
        /// </summary>
        /// 
        /// <returns>
        /// An object derived from <see cref="ComponentPro.Diagnostics.TraceListenerManager"/> specified by the user.
        /// </returns>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override object TraceSource
        {
            // The setter also pushes the value to a live connection, and ConnectCore copies it
            // into each new connection, so assigning before or after connecting both reach the SSH
            // trace output.
            get { return base.TraceSource; }
            set
            {
                base.TraceSource = value;
                if (_connection != null)
                {
                    _connection.TraceSourceObject = value;
                }
            }
        }
        #endregion

        #region TraceListenerManager
        /// <summary>
        /// Gets or sets the object that acts as the trace listener manager.
        /// </summary>
        /// <value>A <see cref="ComponentPro.Diagnostics.TraceListenerManager"/>.</value>
        /// <remarks>
        /// There is a singleton static instance <see cref="ComponentPro.Diagnostics.XTrace.Default"/> of
        /// XTrace. This instance is used by default to enable convenient custom tracing feature without any code.
        /// If specific tracing (i.e., per client) is needed, simply create an instance of XTrace and assign to this property. 
        /// </remarks>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new XTrace TraceListenerManager
        {
            get { return base.TraceListenerManager; }
            set
            {
                // Same forwarding as TraceSource: the live connection is updated now, and
                // ConnectCore copies the manager into later connections.
                base.TraceListenerManager = value;
                if (_connection != null)
                {
                    _connection.TraceManager = value;
                }
            }
        }

        /// <summary>
        /// The three WriteTrace overloads do nothing when no manager is set. They report
        /// TraceSource as the source, or this object when TraceSource is null, and pass the
        /// category by name.
        /// </summary>
        internal void WriteTrace(TraceEventType eventType, TraceCategory category, string message)
        { if (TraceListenerManager != null) TraceListenerManager.WriteLine(this.TraceSource ?? this, eventType, category.ToString(), message); }
        internal void WriteTrace(TraceEventType eventType, TraceCategory category, string format, params object[] args)
        { if (TraceListenerManager != null) TraceListenerManager.WriteLine(this.TraceSource ?? this, eventType, category.ToString(), format, args); }
        internal void WriteTrace(TraceEventType eventType, TraceCategory category, string message, byte[] data, int offset, int count)
        { if (TraceListenerManager != null) TraceListenerManager.WriteLine(this.TraceSource ?? this, eventType, category.ToString(), message, data, offset, count); }

        // The names ScpChannel calls: its trace, the check before each read or send, and the
        // note that the server has answered (a working connection is no longer a fatal error).
        internal void c_J7C(TraceEventType eventType, c_VZ category, string format, params object[] args) { WriteTrace(eventType, category, format, args); }
        internal void c_FZW() { EnsureNotDisposed(); }
        internal void c_DWM() { _encounteredFatalError = false; }

        #endregion

        #region Protected member methods
        /// <summary>
        /// When the failed transfer's exception would trigger reconnection, the confirm event is
        /// not raised. The retry wrappers then reconnect and repeat the transfer instead of asking
        /// the caller what to do.
        /// </summary>
        protected internal override void OnTransferConfirm(TransferConfirmEventArgs e)
        {
            if (e.Exception != null && IsReconnectionRequired(e.Exception, e.AsyncOp))
            {
                // ignore transfer confirm
                return;
            }
            base.OnTransferConfirm(e);
        }
        #endregion

        #region Event handling
        [Description("Occurs when the file system has encountered an error and needs to determine whether it should reconnect to the server.")]
        public event EventHandler<ReconnectionErrorCheckingEventArgs> ReconnectionErrorChecking
        {
            add { _reconnectionErrorChecking += value; }
            remove { _reconnectionErrorChecking -= value; }
        }

        [Description("Occurs when the file system has encountered an error and trying to reconnect to the server.")]
        public event EventHandler<ReconnectingEventArgs> Reconnecting
        {
            add { _reconnecting += value; }
            remove { _reconnecting -= value; }
        }

        [Description("Occurs when the file system encountered an error and reconnected to the server successfully.")]
        public event EventHandler<ReconnectedEventArgs> Reconnected
        {
            add { _reconnected += value; }
            remove { _reconnected -= value; }
        }

        #region Raise events
        /// <summary>
        /// Handlers of ReconnectionErrorChecking can set ReconnectionRequired on the event args to
        /// Yes or No, which overrides the built-in classification in IsReconnectionRequired.
        /// </summary>
        protected internal virtual void OnReconnectionErrorChecking(ReconnectionErrorCheckingEventArgs e)
        {
            AsyncHelper.RaiseEvent<ReconnectionErrorCheckingEventArgs>(_reconnectionErrorChecking, this, e);
        }

        /// <summary>
        /// Raised by Reconnect before each attempt and every 50 ms while it waits. Setting Cancel
        /// on the args ends reconnection by rethrowing the original error.
        /// </summary>
        protected internal virtual void OnReconnecting(ReconnectingEventArgs e)
        {
            AsyncHelper.RaiseEvent<ReconnectingEventArgs>(_reconnecting, this, e);
        }

        /// <summary>
        /// Raised once after a successful Reconnect, carrying the original error and the attempt
        /// number that succeeded.
        /// </summary>
        protected internal virtual void OnReconnected(ReconnectedEventArgs e)
        {
            AsyncHelper.RaiseEvent<ReconnectedEventArgs>(_reconnected, this, e);
        }
        #endregion
        #endregion

        #region Reconnection functions
        /// <summary>
        /// Returns the same classification the retry wrappers use, with no async operation; true
        /// means the error would trigger a reconnection.
        /// </summary>
        public bool IsFatalError(Exception ex)
        {
            return IsReconnectionRequired(ex, null);
        }

        /// <summary>
        /// Gets whether reconnecting to the server has failed after an error had been encountered.
        /// </summary>
        /// <value>True if reconnection has failed; otherwise, false.</value>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool EncounteredFatalError
        {
            get { return _encounteredFatalError; }
        }

        /// <summary>
        /// Decides whether an error calls for reconnecting. A ReconnectionErrorChecking handler
        /// answer of Yes or No wins outright. Otherwise the exception chain is unwrapped to its
        /// innermost exception and classified: sockets, invalid operations, proxy errors and SCP
        /// timeouts or closed connections return true. For example, an exception whose innermost
        /// inner exception is a SocketException returns true, and an innermost ArgumentException
        /// returns false.
        /// </summary>
        private bool IsReconnectionRequired(Exception exception, AsyncOperation asyncOp)
        {
            ReconnectionErrorCheckingEventArgs e = new ReconnectionErrorCheckingEventArgs(asyncOp, exception);
            OnReconnectionErrorChecking(e);
            switch (e.ReconnectionRequired)
            {
                case OptionValue.No:
                    // if user force no, return false
                    return false;
                case OptionValue.Yes:
                    // if user force yes, return true
                    return true;
            }

            // unwrap
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            // Only the innermost exception is examined, so an outer ScpException that has a
            // Timeout status and also an inner exception is classified by that inner exception,
            // not by its own status.
            SocketException c = exception as SocketException;
            if (c != null)
            {
                // need to take connection error into consideration, including network error
               return true;
            }

            InvalidOperationException e1 = exception as InvalidOperationException;
            if (e1 != null)
            {
                // in order to reconnect, we need to take invalid operation into consideration when connection is lost
                return true;
            }

            SecureShellException e2 = exception as SecureShellException;
            if (e2 != null && e2.IsProxyError)
            {
                // proxy error
                return true;
            }

            // ScpException statuses other than Timeout and ConnectionClosed fall through to false.
            ScpException e3 = exception as ScpException;
            if (e3 != null)
            {
                if (e3.Status == ScpExceptionStatus.Timeout
                    || e3.Status == ScpExceptionStatus.ConnectionClosed)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the session after an error: raise Reconnecting, wait if the last failure was
        /// recent, close the old connection, then connect and authenticate again with the stored
        /// parameters, repeating on failure. Cancellation by a handler or by IsCanceling rethrows
        /// the original error. Running out of retries, or a new failure that is not reconnectable,
        /// marks a fatal error and rethrows that last failure.
        /// </summary>
        private void Reconnect(Exception error, AsyncOperation asyncOp)
        {
            // Counts connect-and-authenticate attempts from 1. With ReconnectionMaxRetries at 3,
            // failures raise it to 2, 3 and then 4, and because 4 > 3 the loop stops after three
            // tries.
            int attempts = 1;
            // Saved before reconnecting so the client-side working directory survives the rebuild;
            // it is written back only after success.
            string currentDirectory = _currentDirectory;

            // retry
            ReconnectingEventArgs e;
            while (true)
            {
                // Raised with waiting false and 0 elapsed before any wait, so handlers see every
                // attempt even when no delay applies.
                e = new ReconnectingEventArgs(asyncOp, error, attempts, false, 0);
                OnReconnecting(e);
                if (e.Cancel)
                {
                    WriteTrace(TraceEventType.Information, TraceCategory.Info, "Reconnection canceled. Error: " + error.Message);
                    throw error;
                }

                WriteTrace(TraceEventType.Error, TraceCategory.Info, "Connection to the server has been lost");
                // Waits only if the last failed attempt was at most ReconnectionFailureDelay ms
                // ago. Before any failure the saved tick is 0, so a first pass waits only when the
                // system tick count itself is still within the delay.
                int tick1 = Environment.TickCount;
                if (tick1 - _lastReconnectionFailureTick <= ReconnectionFailureDelay)
                {
                    WriteTrace(TraceEventType.Information, TraceCategory.Info, string.Format("Waiting for {0} seconds to reconnect...", ReconnectionFailureDelay / 1000f));
                    int tick2;
                    // Polls every 50 ms until the delay has passed or cancellation is requested.
                    // Each poll raises Reconnecting with waiting true and the elapsed
                    // milliseconds, so a handler can show progress or cancel; with the default
                    // 5000 ms that is about 100 polls.
                    while ((tick2 = Environment.TickCount - tick1) < ReconnectionFailureDelay && !IsCanceling())
                    {
                        Thread.Sleep(50);
                        e = new ReconnectingEventArgs(asyncOp, error, attempts, true, tick2);
                        OnReconnecting(e);
                        if (e.Cancel)
                        {
                            WriteTrace(TraceEventType.Information, TraceCategory.Info, "Reconnection canceled. Error: " + error.Message);
                            throw error;
                        }
                    }
                }

                // Checked again after waiting, so a cancellation that ended the wait loop does not
                // go on to reconnect.
                if (IsCanceling())
                {
                    WriteTrace(TraceEventType.Information, TraceCategory.Info, "Reconnection canceled. Error: " + error.Message);
                    throw error;
                }

                // The old connection is closed without a graceful disconnect before reconnecting,
                // because ConnectCore refuses to run while a connection is still set.
                WriteTrace(TraceEventType.Information, TraceCategory.Info, "Trying to reconnect...");
                // clean up first
                CloseConnection(false, asyncOp);
                // reconnect and re-authenticate
                try
                {
                    ((IRemoteFileSystem)this).Connect(((IRemoteFileSystem)this).GetConnectionParameters());
                    ((IRemoteFileSystem)this).Authenticate(((IRemoteFileSystem)this).GetAuthenticationParameters());
                    // success
                    break;
                }
                catch (Exception ex)
                {
                    // A failed attempt records its time, so the next loop pass waits again before
                    // retrying.
                    MarkReconnectionFailure();
                    attempts++;
                    // Stops when the attempt count exceeds ReconnectionMaxRetries, or when the new
                    // failure is not itself reconnectable, such as an ArgumentException raised
                    // while parsing the stored parameters.
                    if(attempts > ReconnectionMaxRetries || !IsReconnectionRequired(ex, asyncOp))
                    {
                        _encounteredFatalError = true;
                        WriteTrace(TraceEventType.Error, TraceCategory.Info, "Reconnection fails. Error: " + ex.Message);
                        throw;
                    }
                }
            }

            _currentDirectory = currentDirectory;
            // raise event
            ReconnectedEventArgs args = new ReconnectedEventArgs(asyncOp, error, attempts);
            OnReconnected(args);
        }

        /// <summary>
        /// Retry wrapper around CreateDirectoryCore. A reconnectable failure triggers Reconnect and
        /// then another full attempt. The loop ends only when the core call succeeds, the error is
        /// not reconnectable, or Reconnect itself throws.
        /// </summary>
        protected internal override string CreateDirectorySync(string path, ProgressFileItem item, AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                // error handling is disabled
                return CreateDirectoryCore(path, item, asyncOp);
            }

            string returnValue;
            while (true)
            {
                try
                {
                    // try
                    returnValue = CreateDirectoryCore(path, item, asyncOp);
                    break;
                }
                catch (Exception ex)
                {
                    // fatal error?
                    if (!IsReconnectionRequired(ex, asyncOp))
                    {
                        throw;
                    }

                    // yes
                    // retry
                    Reconnect(ex, asyncOp);
                }
            }

            return returnValue;
        }


        /// <summary>
        /// Retry wrapper that downloads the progress item's source file into outputStream. Before
        /// each attempt it notes the stream position; after a reconnect it rewinds there and
        /// removes the attempt's bytes from the statistics, so a retried download starts the file
        /// again instead of appending after partial data.
        /// </summary>
        protected internal override long TransferDataFromFileToStreamSync(bool forComparison,
            ProgressFileItem currentProgressFileItem, Stream outputStream, AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                // error handling is disabled
                return DownloadDataCore(forComparison, currentProgressFileItem, outputStream, asyncOp);
            }

            long position;
            long count;
            while (true)
            {
                // The output position is recorded before each attempt so that a retry writes
                // from the same point again.
                if (outputStream != null && outputStream.CanSeek)
                {
                    position = outputStream.Position;
                }
                else
                {
                    // -1 marks a stream that cannot seek. A retry then writes from wherever the
                    // failed attempt left the stream.
                    position = -1;
                }

                try
                {
                    // try
                    count = DownloadDataCore(forComparison, currentProgressFileItem, outputStream, asyncOp);
                    break;
                }
                catch (Exception ex)
                {
                    // fatal error?
                    if (!IsReconnectionRequired(ex, asyncOp))
                    {
                        throw;
                    }

                    // yes
                    // retry
                    Reconnect(ex, asyncOp);
                    // start from the last chunk
                    if (position != -1)
                    {
                        outputStream.Position = position;
                    }
                    // Undoes the failed attempt's progress. If 4096 bytes of this file had arrived
                    // and the overall total stood at 10000, the total drops to 5904 and the item
                    // restarts at 0.
                    currentProgressFileItem.TransferStatistics.TotalBytesTransferred -= currentProgressFileItem.BytesTransferred;
                    currentProgressFileItem.BytesTransferred = 0;
                }
            }

            return count;
        }

        /// <summary>
        /// Upload counterpart of the download retry wrapper. After each reconnect it rewinds a
        /// seekable source stream and undoes the item's counted bytes before UploadDataCore sends
        /// the file again.
        /// </summary>
        protected internal override long TransferDataFromStreamToFileSync(ProgressFileItem currentProgressFileItem,
            Stream sourceStream, AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                // error handling is disabled
                return UploadDataCore(currentProgressFileItem, sourceStream, asyncOp);
            }

            long position;
            long count;
            while (true)
            {
                if (sourceStream != null && sourceStream.CanSeek)
                {
                    position = sourceStream.Position;
                }
                else
                {
                    // A non-seekable source cannot be rewound, so a retry continues reading from
                    // where the failed attempt stopped.
                    position = -1;
                }

                try
                {
                    // try
                    count = UploadDataCore(currentProgressFileItem, sourceStream, asyncOp);
                    break;
                }
                catch (Exception ex)
                {
                    // fatal error?
                    if (!IsReconnectionRequired(ex, asyncOp))
                    {
                        throw;
                    }

                    // yes
                    // retry
                    Reconnect(ex, asyncOp);
                    // start from the last chunk
                    if (position != -1)
                    {
                        sourceStream.Position = position;
                    }

                    currentProgressFileItem.TransferStatistics.TotalBytesTransferred -= currentProgressFileItem.BytesTransferred;
                    currentProgressFileItem.BytesTransferred = 0;
                }
            }

            return count;
        }


        /// <summary>
        /// Runs KeepAliveCore directly when retries are disabled. Otherwise it reconnects on
        /// reconnectable errors and repeats the keep-alive until it succeeds or a failure cannot be
        /// recovered.
        /// </summary>
        internal void KeepAliveWithRetry(AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                // error handling is disabled
                KeepAliveCore(asyncOp);
                return;
            }

            while (true)
            {
                try
                {
                    // try
                    KeepAliveCore(asyncOp);
                    break;
                }
                catch (Exception ex)
                {
                    // fatal error?
                    if (!IsReconnectionRequired(ex, asyncOp))
                    {
                        throw;
                    }

                    // yes
                    // retry
                    Reconnect(ex, asyncOp);
                }
            }
        }
        #endregion

        #region File manipulation
        #region Upload file
        /// <summary>
        /// Checks the remote path against the SCP character set, the local path with the local
        /// rules, that the remote offset is not negative, and the local offset and length pair
        /// through ArgumentValidator.
        /// </summary>
        private void ValidateUploadArguments(string remotePath,
            string localPath, long remoteOffset, long localOffset, long length)
        {
            ValidatePath(remotePath, "remotePath");
            FileSystemPath.ValidateLocalPath(localPath, "localPath");
            if (remoteOffset < 0)
            {
                throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }
            ArgumentValidator.ValidateOffsetAndLength(localOffset, "localOffset", length, "length");
        }

        /// <summary>
        /// Uploads by asking a new DiskFileSystem to copy the local file into this Scp through the
        /// base CopyToSync, with no async operation.
        /// </summary>
        private long UploadFileCore(string remotePath,
            string localPath, long remoteOffset, long localOffset, long length)
        {
            ValidateUploadArguments(remotePath, localPath, remoteOffset, localOffset, length);
            return new DiskFileSystem().CopyToSync(null, localPath, localOffset, this, null, remotePath, remoteOffset, length, null);
        }

        /// <summary>
        /// Stream uploads check the remote path, that the stream is not null, and the remote offset
        /// together with the length.
        /// </summary>
        private void ValidateUploadArguments(string remotePath, Stream sourceStream, long remoteOffset, long length)
        {
            ValidatePath(remotePath, "remotePath");
            if (sourceStream == null)
            {
                throw new ArgumentNullException("sourceStream");
            }
            ArgumentValidator.ValidateOffsetAndLength(remoteOffset, "remoteOffset", length, "length");
        }

        /// <summary>
        /// Copies from stream offset 0 into the remote file through CopyStreamToFileSystem, with
        /// this Scp as destination.
        /// </summary>
        private long UploadFileCore(string remotePath, Stream sourceStream, long remoteOffset, long length)
        {
            ValidateUploadArguments(remotePath, sourceStream, remoteOffset, length);
            return CopyStreamToFileSystem(sourceStream, 0, this, null, remotePath, remoteOffset, length, null);
        }

        /// <summary>
        /// Public uploads always pass offset 0 and length -1; the IRemoteFileSystem overloads that
        /// take offsets throw.
        /// </summary>
        public long UploadFile(Stream sourceStream, string remotePath)
        {
            return UploadFileCore(remotePath, sourceStream, 0, -1);
        }

        public long UploadFile(string localPath, string remotePath)
        {
            return UploadFileCore(remotePath, localPath, 0, 0, -1);
        }

        [Description("Occurs when an asynchronous UploadFileAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> UploadFileCompleted
        {
            add { _uploadFileCompleted += value; }
            remove { _uploadFileCompleted -= value; }
        }

        /// <summary>
        /// Default completion callback for the UploadFileAsync overloads without a callback
        /// argument.
        /// </summary>
        protected virtual void OnUploadFileCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            if (_uploadFileCompleted != null)
            {
                _uploadFileCompleted(sender, e);
            }
        }

        /// <summary>
        /// Validates on the calling thread so bad arguments throw at once, then queues the upload.
        /// The order here (remote path, local path, remote offset, local offset, length) is the
        /// order ExecuteAsyncMethod reads for UploadFile.
        /// </summary>
        private ExtendedAsyncResult<long> UploadFileAsyncCore(string remotePath,
            string localPath, long remoteOffset, long localOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback,
            object userState)
        {
            ValidateUploadArguments(remotePath, localPath, remoteOffset, localOffset, length);
            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod,
                (int)AsyncMethod.UploadFile, remotePath, localPath, remoteOffset, localOffset, length);
        }

        /// <summary>
        /// Queues a stream upload; ExecuteAsyncMethod reads remote path, stream, remote offset and
        /// length in this order for UploadStream.
        /// </summary>
        private ExtendedAsyncResult<long> UploadFileAsyncCore(string remotePath, Stream sourceStream,
            long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            ValidateUploadArguments(remotePath, sourceStream, remoteOffset, length);
            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod,
                (int)AsyncMethod.UploadStream, remotePath, sourceStream, remoteOffset, length);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return UploadFileAsyncCore(remotePath, sourceStream, 0, -1, callback, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath, object userState)
        {
            return UploadFileAsync(sourceStream, remotePath, new ExtendedAsyncCompletedEventHandler<long>(OnUploadFileCompleted), userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath)
        {
            return UploadFileAsync(sourceStream, remotePath, new ExtendedAsyncCompletedEventHandler<long>(OnUploadFileCompleted), null);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return UploadFileAsyncCore(remotePath, localPath, 0, 0, -1, callback, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, object userState)
        {
            return UploadFileAsync(localPath, remotePath, new ExtendedAsyncCompletedEventHandler<long>(OnUploadFileCompleted), userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath)
        {
            return UploadFileAsync(localPath, remotePath, new ExtendedAsyncCompletedEventHandler<long>(OnUploadFileCompleted), null);
        }

        /// <summary>
        /// The IRemoteFileSystem UploadFileAsync overloads with explicit offsets and lengths all
        /// throw FileSystemNotSupportedException; SCP uploads go through the public overloads
        /// instead.
        /// </summary>
        ExtendedAsyncResult<long> IRemoteFileSystem.UploadFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            throw new FileSystemNotSupportedException("UploadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.UploadFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length, object userState)
        {
            throw new FileSystemNotSupportedException("UploadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.UploadFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length)
        {
            throw new FileSystemNotSupportedException("UploadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            throw new FileSystemNotSupportedException("UploadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object userState)
        {
            throw new FileSystemNotSupportedException("UploadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
        {
            throw new FileSystemNotSupportedException("UploadFile");
        }

        #endregion
        #region Download file
        /// <summary>
        /// Same checks as the upload validator, run in the order local path, then remote path.
        /// </summary>
        private void ValidateDownloadArguments(string remotePath, string localPath,
            long remoteOffset, long localOffset, long length)
        {
            FileSystemPath.ValidateLocalPath(localPath, "localPath");
            ValidatePath(remotePath, "remotePath");
            if (remoteOffset < 0)
            {
                throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }
            ArgumentValidator.ValidateOffsetAndLength(localOffset, "localOffset", length, "length");
        }

        /// <summary>
        /// Downloads through the base CopyToSync with this Scp as source and a new DiskFileSystem
        /// as destination.
        /// </summary>
        private long DownloadFileCore(string remotePath, string localPath,
            long remoteOffset, long localOffset, long length)
        {
            ValidateDownloadArguments(remotePath, localPath, remoteOffset, localOffset, length);
            return this.CopyToSync(null, remotePath, remoteOffset, new DiskFileSystem(), null, localPath, localOffset, length, null);
        }

        private void ValidateDownloadArguments(string remotePath, Stream outputStream, long remoteOffset, long length)
        {
            ValidatePath(remotePath, "remotePath");
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            ArgumentValidator.ValidateOffsetAndLength(remoteOffset, "remoteOffset", length, "length");
        }

        /// <summary>
        /// Stream downloads use the CopyToSync overload that writes into a caller stream; this
        /// method does not close that stream.
        /// </summary>
        private long DownloadFileCore(string remotePath, Stream outputStream, long remoteOffset, long length)
        {
            ValidateDownloadArguments(remotePath, outputStream, remoteOffset, length);
            return this.CopyToSync(null, remotePath, outputStream, remoteOffset, length, null);
        }

        public long DownloadFile(string remotePath, string localPath)
        {
            return DownloadFileCore(remotePath, localPath, 0, 0, -1);
        }

        public long DownloadFile(string remotePath, Stream outputStream)
        {
            return DownloadFileCore(remotePath, outputStream, 0, -1);
        }

        [Description("Occurs when an asynchronous DownloadFileAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> DownloadFileCompleted
        {
            add { _downloadFileCompleted += value; }
            remove { _downloadFileCompleted -= value; }
        }

        protected virtual void OnDownloadFileCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            if (_downloadFileCompleted != null)
            {
                _downloadFileCompleted(sender, e);
            }
        }

        /// <summary>
        /// Validates on the calling thread and queues a file download; ExecuteAsyncMethod reads
        /// remote path, local path, remote offset, local offset and length in this order for
        /// DownloadFile.
        /// </summary>
        private ExtendedAsyncResult<long> DownloadFileAsyncCore(string remotePath, string localPath,
            long remoteOffset, long localOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback,
            object userState)
        {
            ValidateDownloadArguments(remotePath, localPath, remoteOffset, localOffset, length);
            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod,
                (int)AsyncMethod.DownloadFile, remotePath, localPath, remoteOffset, localOffset, length);
        }
        /// <summary>
        /// Queues a stream download; ExecuteAsyncMethod reads remote path, stream, remote offset
        /// and length for DownloadStream.
        /// </summary>
        private ExtendedAsyncResult<long> DownloadFileAsyncCore(string remotePath, Stream outputStream,
            long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback,
            object userState)
        {
            ValidateDownloadArguments(remotePath, outputStream, remoteOffset, length);
            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod,
                (int)AsyncMethod.DownloadStream, remotePath, outputStream, remoteOffset, length);
        }

        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return DownloadFileAsyncCore(remotePath, outputStream, 0, -1, callback, userState);
        }

        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream, object userState)
        {
            return DownloadFileAsync(remotePath, outputStream, OnDownloadFileCompleted, userState);
        }

        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream)
        {
            return DownloadFileAsync(remotePath, outputStream, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), null);
        }

        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return DownloadFileAsyncCore(remotePath, localPath, 0, 0, -1, callback, userState);
        }

        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, object userState)
        {
            return DownloadFileAsync(remotePath, localPath, OnDownloadFileCompleted, userState);
        }

        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath)
        {
            return DownloadFileAsync(remotePath, localPath, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), null);
        }

        /// <summary>
        /// The offset-taking IRemoteFileSystem DownloadFileAsync overloads all throw
        /// FileSystemNotSupportedException.
        /// </summary>
        ExtendedAsyncResult<long> IRemoteFileSystem.DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            throw new FileSystemNotSupportedException("DownloadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length, object userState)
        {
            throw new FileSystemNotSupportedException("DownloadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length)
        {
            throw new FileSystemNotSupportedException("DownloadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.DownloadFileAsync(string remotePath, Stream outputStream, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            throw new FileSystemNotSupportedException("DownloadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.DownloadFileAsync(string remotePath, Stream outputStream, long remoteOffset, long length, object userState)
        {
            throw new FileSystemNotSupportedException("DownloadFile");
        }

        ExtendedAsyncResult<long> IRemoteFileSystem.DownloadFileAsync(string remotePath, Stream outputStream, long remoteOffset, long length)
        {
            throw new FileSystemNotSupportedException("DownloadFile");
        }

        #endregion

        #region Transfer
        /// <summary>
        /// Every IRemoteFileSystem Download overload in this region throws NotSupportedException.
        /// The directory download this class does provide is the public
        /// Download(remoteDirectoryPath, destinationDirectoryPath) and its async form.
        /// </summary>
        FileSystemTransferStatistics IRemoteFileSystem.Download(string remoteDirectoryPath,
            bool includeBaseDirectory, IEnumerable remoteFilesToTransfer,
            FileSystem destinationFileSystem, string destinationDirectoryPath,
            TransferOptions options, int threads, bool waitForThreads)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            string remoteDirectoryPath, string localDirectoryPath,
            int threads, bool waitForThreads)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            string remoteDirectoryPath, bool includeBaseDirectory,
            IEnumerable remoteFilesToTransfer, string localDirectoryPath, TransferOptions options,
            int threads, bool waitForThreads)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            string remoteDirectoryPath, string localDirectoryPath,
            TransferOptions options, int threads, bool waitForThreads)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            IEnumerable remoteFilesToTransfer,
            string localDirectoryPath, TransferOptions options,
            int threads, bool waitForThreads)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(string remoteDirectoryPath,
            string localDirectoryPath, TransferOptions options)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(string remoteDirectoryPath,
            string localDirectoryPath, SearchCondition searchCondition)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            string remoteDirectoryPath, string localDirectoryPath, bool recursive,
            FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            string remoteDirectoryPath, string localDirectoryPath)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            IEnumerable remoteFilesToTransfer, string localDirectoryPath,
            TransferOptions options)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(string remoteDirectoryPath,
            bool includeBaseDirectory, IEnumerable remoteFilesToTransfer,
            FileSystem destinationFileSystem, string destinationDirectoryPath,
            TransferOptions options)
        {
            throw new NotSupportedException();
        }

        FileSystemTransferStatistics IRemoteFileSystem.Download(
            string remoteDirectoryPath, bool includeBaseDirectory, IEnumerable remoteFilesToTransfer,
            string localDirectoryPath, TransferOptions options)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Requires a source file system and options. Either a source path (validated with the
        /// source system's rules, possibly empty) or an explicit file list must be given. The
        /// remote path may be empty but must pass the SCP character check, and a negative thread
        /// count is rejected.
        /// </summary>
        private void ValidateUploadTransferArguments(FileSystem sourceFileSystem, string sourcePath, string sourcePathParamName, IEnumerable sourceFiles, string remotePath, TransferOptions options, int threads)
        {
            if (sourceFileSystem == null)
            {
                throw new ArgumentNullException("sourceFileSystem");
            }

            if (sourcePath == null)
            {
                if (sourceFiles == null)
                {
                    throw new ArgumentException("No directory path or files specified to upload.");
                }
            }
            else
            {
                sourceFileSystem.ValidatePathCanBeEmpty(sourcePath, sourcePathParamName);
            }
            ValidatePathCanBeEmpty(remotePath, "remotePath");
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (threads < 0)
            {
                throw new ArgumentOutOfRangeException("threads", "Argument is out of range of valid values.");
            }
        }

        #region Upload
        /// <summary>
        /// General upload: validates, then hands everything to the base TransferFiles with this Scp
        /// as destination.
        /// </summary>
        public FileSystemTransferStatistics Upload(FileSystem sourceFileSystem, string sourcePath,
            bool includeBaseDirectory, IEnumerable sourceFilesToTransfer,
            string remotePath, TransferOptions options,
            int threads, bool waitForThreads)
        {
            ValidateUploadTransferArguments(sourceFileSystem, sourcePath, "sourcePath", sourceFilesToTransfer, remotePath, options, threads);
            return TransferFiles(sourceFileSystem, sourcePath, includeBaseDirectory, sourceFilesToTransfer, this,
                remotePath, options,
                threads, waitForThreads, null);
        }


        /// <summary>
        /// Same as the general overload, with a new DiskFileSystem as the source.
        /// </summary>
        public FileSystemTransferStatistics Upload(string localPath,
            bool includeBaseDirectory, IEnumerable localFilesToTransfer, 
            string remotePath, TransferOptions options,
            int threads, bool waitForThreads)
        {
            FileSystem sys = new DiskFileSystem();
            ValidateUploadTransferArguments(sys, localPath, "localPath", localFilesToTransfer, remotePath, options, threads);
            return TransferFiles(sys, localPath, includeBaseDirectory, localFilesToTransfer, this,
                remotePath, options,
                threads, waitForThreads, null);
        }

        /// <summary>
        /// List-only upload: the null local path makes the validator require the file list.
        /// </summary>
        public FileSystemTransferStatistics Upload(IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options,
            int threads, bool waitForThreads)
        {
            return Upload(null, false, localFilesToTransfer, remotePath, options,
                threads, waitForThreads);
        }

        /// <summary>
        /// NormalizeSourcePath may rewrite localPath and returns the includeBaseDirectory value, so
        /// the caller does not choose whether the base directory itself is transferred.
        /// </summary>
        public FileSystemTransferStatistics Upload(string localPath, string remotePath,
            TransferOptions options, int threads, bool waitForThreads)
        {
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options,
                threads, waitForThreads);
        }

        /// <summary>
        /// Uses default options: no search condition and overwriting of existing files.
        /// </summary>
        public FileSystemTransferStatistics Upload(string localPath, string remotePath,
            int threads, bool waitForThreads)
        {
            TransferOptions transferOptions = new TransferOptions((SearchCondition)null,
                FileOverwriteMode.Overwrite);
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, transferOptions,
                threads, waitForThreads);
        }


        /// <summary>
        /// Filters by searchCondition and overwrites existing files, passing 0 threads and false
        /// for waiting.
        /// </summary>
        public FileSystemTransferStatistics Upload(string localPath, string remotePath,
            SearchCondition searchCondition)
        {
            TransferOptions transferOptions = new TransferOptions(searchCondition,
                FileOverwriteMode.Overwrite);
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, transferOptions, 0, false);
        }

        public FileSystemTransferStatistics Upload(string localPath, string remotePath,
            bool recursive, FileOverwriteMode fileExistsAction)
        {
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return Upload(localPath, includeBaseDirectory, remotePath, recursive, fileExistsAction);
        }

        /// <summary>
        /// Builds options from the recursion flag and overwrite mode with symlinks skipped, then
        /// runs with 0 threads and no waiting.
        /// </summary>
        public FileSystemTransferStatistics Upload(string localPath, bool includeBaseDirectory, string remotePath,
            bool recursive, FileOverwriteMode fileExistsAction)
        {
            TransferOptions options = new TransferOptions(true,
                recursive, OptionValue.Auto, null, fileExistsAction,
                SymlinksResolveAction.Skip);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options, 0, false);
        }

        /// <summary>
        /// Recursive upload that overwrites existing remote files.
        /// </summary>
        public FileSystemTransferStatistics Upload(string localPath, string remotePath)
        {
            return Upload(localPath, remotePath, true, FileOverwriteMode.Overwrite);
        }

        public FileSystemTransferStatistics Upload(FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory,
            IEnumerable sourceFilesToTransfer,
            string remotePath, TransferOptions options)
        {
            return Upload(sourceFileSystem, sourcePath, includeBaseDirectory, sourceFilesToTransfer, remotePath, options,
                0, false);
        }


        public FileSystemTransferStatistics Upload(string localPath, bool includeBaseDirectory,
            IEnumerable localFilesToTransfer, 
            string remotePath, TransferOptions options)
        {
           return Upload(localPath, includeBaseDirectory, localFilesToTransfer, remotePath, options,
                   0, false);
        }

        public FileSystemTransferStatistics Upload(IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options)
        {
            return Upload(null, false, localFilesToTransfer, remotePath, options);
        }

        public FileSystemTransferStatistics Upload(string localPath, string remotePath,
            TransferOptions options)
        {
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options);
        }
        #region UploadAsync
        #region UploadCompleted
        [Description("Occurs after a UploadAsync call has been completed.")]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> UploadCompleted
        {
            add { _uploadCompleted += value; }
            remove { _uploadCompleted -= value; }
        }

        protected virtual void OnUploadCompleted(object sender,
            ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
        {
            if (_uploadCompleted != null)
            {
                _uploadCompleted(sender, e);
            }
        }
        #endregion

        #region UploadAsync methods

        /// <summary>
        /// The async overloads resolve the same defaults as the synchronous ones and funnel into
        /// the UploadAsync overload that takes a local path, a base-directory flag and a file list.
        /// </summary>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>
            callback, object userState)
        {
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return UploadAsync(localPath, includeBaseDirectory, 
                null,
                remotePath, options, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            TransferOptions options, object userState)
        {
            return UploadAsync(localPath, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            TransferOptions options)
        {
            return UploadAsync(localPath, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            bool recursive, FileOverwriteMode fileExistsAction, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>
            callback, object userState)
        {
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return UploadAsync(localPath, 
                includeBaseDirectory, remotePath,
                recursive, fileExistsAction, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            bool recursive, FileOverwriteMode fileExistsAction, object userState)
        {
            return UploadAsync(localPath, remotePath, recursive, fileExistsAction,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            bool recursive, FileOverwriteMode fileExistsAction)
        {
            return UploadAsync(localPath, remotePath, recursive, fileExistsAction,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), null);
        }



        /// <summary>
        /// Queues the base FileSystem.ExecuteAsyncMethod, not this class's dispatcher, with method
        /// id 0. That id is read by the base dispatcher and has no link to the AsyncMethod values
        /// below. The thread count is validated as 0.
        /// </summary>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath,
            bool includeBaseDirectory, IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>
            callback, object userState)
        {
            FileSystem sys = new DiskFileSystem();
            ValidateUploadTransferArguments(sys, localPath, "localPath", localFilesToTransfer, remotePath, options, 0);
            return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback,
                userState, FileSystem.ExecuteAsyncMethod, 0,
                sys, localPath, includeBaseDirectory, localFilesToTransfer, this,
                remotePath, options);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath,
            bool includeBaseDirectory, IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options, object userState)
        {
            return UploadAsync(localPath, includeBaseDirectory, 
                localFilesToTransfer,
                remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath,
            bool includeBaseDirectory, IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options)
        {
            return UploadAsync(localPath, includeBaseDirectory,
                localFilesToTransfer, 
                remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), null);
        }


        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>
            callback, object userState)
        {
            TransferOptions transferOptions = new TransferOptions(searchCondition,
                FileOverwriteMode.Overwrite);
            bool includeBaseDirectory = DiskFileSystem.Default.NormalizeSourcePath(ref localPath);
            return UploadAsync(localPath, includeBaseDirectory, 
                null,
                remotePath, transferOptions, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            SearchCondition searchCondition, object userState)
        {
            return UploadAsync(localPath, remotePath, searchCondition,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            SearchCondition searchCondition)
        {
            return UploadAsync(localPath, remotePath, searchCondition,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>
            callback, object userState)
        {
            return UploadAsync(localPath, remotePath, (SearchCondition)null, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath,
            object userState)
        {
            return UploadAsync(localPath, remotePath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath)
        {
            return UploadAsync(localPath, remotePath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath,
            bool includeBaseDirectory, string remotePath, bool recursive,
            FileOverwriteMode fileExistsAction, ExtendedAsyncCompletedEventHandler<
            FileSystemTransferStatistics> callback, object userState)
        {
            TransferOptions options = new TransferOptions(true,
                recursive, OptionValue.Auto,
                null, fileExistsAction,
                SymlinksResolveAction.Skip);

            return UploadAsync(localPath, includeBaseDirectory, 
                null,
                remotePath, options, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath,
            bool includeBaseDirectory, string remotePath, bool recursive,
            FileOverwriteMode fileExistsAction, object userState)
        {
            return UploadAsync(localPath, includeBaseDirectory, remotePath, recursive,
                fileExistsAction, new ExtendedAsyncCompletedEventHandler<
                FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath,
            bool includeBaseDirectory, string remotePath, bool recursive,
            FileOverwriteMode fileExistsAction)
        {
            return UploadAsync(localPath, includeBaseDirectory, remotePath, recursive,
                fileExistsAction, new ExtendedAsyncCompletedEventHandler<
                FileSystemTransferStatistics>(OnUploadCompleted), null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>
            callback, object userState)
        {
            return UploadAsync(null, false, localFilesToTransfer, remotePath, options,
                callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options, object userState)
        {
            return UploadAsync(localFilesToTransfer, remotePath, options,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(IEnumerable localFilesToTransfer,
            string remotePath, TransferOptions options)
        {
            return UploadAsync(localFilesToTransfer, remotePath, options,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), null);
        }



        /// <summary>
        /// Same as the local-path version, but with a caller-chosen source file system.
        /// </summary>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(FileSystem sourceFileSystem, string sourcePath,
            bool includeBaseDirectory,
            IEnumerable sourceFilesToTransfer,
            string remotePath, TransferOptions options,
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>
            callback, object userState)
        {
            ValidateUploadTransferArguments(sourceFileSystem, sourcePath, "sourcePath", sourceFilesToTransfer, remotePath, options, 0);
            return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback,
                userState, FileSystem.ExecuteAsyncMethod, 0,
                sourceFileSystem, sourcePath, includeBaseDirectory, sourceFilesToTransfer, this,
                remotePath, options);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(FileSystem sourceFileSystem, string sourcePath,
            bool includeBaseDirectory,
            IEnumerable sourceFilesToTransfer,
            string remotePath, TransferOptions options,
           object userState)
        {
            return UploadAsync(sourceFileSystem, sourcePath, includeBaseDirectory, sourceFilesToTransfer, remotePath, options,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(FileSystem sourceFileSystem, string sourceDirectoryPath,
            bool includeBaseDirectory,
            IEnumerable sourceFilesToTransfer,
            string remotePath, TransferOptions options)
        {
            return UploadAsync(sourceFileSystem, sourceDirectoryPath, includeBaseDirectory, sourceFilesToTransfer, remotePath, options,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnUploadCompleted), null);
        }
        #endregion
        #endregion
        #endregion

        #region Download
        #region DownloadCompleted
        [Description("Occurs after a DownloadAsync call has been completed.")]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> DownloadCompleted
        {
            add { _downloadCompleted += value; }
            remove { _downloadCompleted -= value; }
        }

        protected virtual void OnDownloadCompleted(object sender,
            ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
        {
            if (_downloadCompleted != null)
            {
                _downloadCompleted(sender, e);
            }
        }
        #endregion

        #region DownloadAsync

        /// <summary>
        /// Rejects '*' and '?' in the local destination so it names a single directory; this runs
        /// after the remote and local paths pass their usual checks.
        /// </summary>
        private void ValidateDownloadDirectoryArguments(string remoteDirectoryPath, string destinationDirectoryPath)
        {
            ValidatePath(remoteDirectoryPath, "remoteDirectoryPath");
            FileSystemPath.ValidateLocalPathCanBeEmpty(destinationDirectoryPath, "destinationDirectoryPath");
            if (destinationDirectoryPath.IndexOf('*') >= 0 || destinationDirectoryPath.IndexOf('?') >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", "destinationDirectoryPath");
            }
        }

        /// <summary>
        /// Synchronous directory download; it runs DownloadDirectoryCore with no async operation.
        /// </summary>
        public FileSystemTransferStatistics Download(string remoteDirectoryPath, string destinationDirectoryPath)
        {
            ValidateDownloadDirectoryArguments(remoteDirectoryPath, destinationDirectoryPath);
            return DownloadDirectoryCore(remoteDirectoryPath, destinationDirectoryPath, null);
        }

        /// <summary>
        /// Validates at once, then queues DownloadDirectory, which ExecuteAsyncMethod maps to
        /// DownloadDirectoryCore.
        /// </summary>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, string localDirectoryPath,
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback,
            object userState)
        {
            ValidateDownloadDirectoryArguments(remoteDirectoryPath, localDirectoryPath);
            return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback,
                userState, ExecuteAsyncMethod, (int)AsyncMethod.DownloadDirectory, remoteDirectoryPath, localDirectoryPath);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, string localDirectoryPath,
            object userState)
        {
            return DownloadAsync(remoteDirectoryPath, localDirectoryPath,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnDownloadCompleted), userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, string localDirectoryPath)
        {
            return DownloadAsync(remoteDirectoryPath, localDirectoryPath,
                new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(
                OnDownloadCompleted), null);
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath, bool includeBaseDir, string localDirectoryPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinkAction)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Downloads a remote directory tree in one recursive SCP session. The server streams
        /// Directory, File and EndDirectory messages, and a stack of relative paths mirrors the
        /// nesting while local directories are created and files written beneath localPath. Each
        /// entry is added to the returned statistics. Socket and SSH errors close the connection
        /// and come back as ScpException.
        /// </summary>
        private FileSystemTransferStatistics DownloadDirectoryCore(string remotePath, string localPath, AsyncOperation asyncOp)
        {
            // Normalizes the local root by removing trailing separators and then trailing '.'
            // segments. For example, 'C:\data\.\' becomes 'C:\data\.' and then 'C:\data'. An empty
            // result becomes the root separator.
            localPath = localPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            while (localPath.EndsWith(Path.DirectorySeparatorChar + ".", StringComparison.Ordinal) ||
                localPath.EndsWith(Path.AltDirectorySeparatorChar + ".", StringComparison.Ordinal))
            {
                localPath = localPath.Substring(0, localPath.Length - 2);
            }
            if (localPath.Length == 0)
            {
                localPath = Path.DirectorySeparatorChar.ToString();
            }
            // Trailing slashes are removed from the remote path, and a path made only of slashes
            // becomes '/'.
            remotePath = remotePath.TrimEnd('/');
            if (remotePath.Length == 0)
            {
                remotePath = "/";
            }

            // Collects one ProgressFileItem for each directory and file received, in server order;
            // it is the return value.
            FileSystemTransferStatistics statistics = new FileSystemTransferStatistics();
            FileSystem localFileSystem = new DiskFileSystem();
            // for use in progress items
            TransferContext context = new TransferContext(asyncOp);
            // Paired with EndTransferContext in the outer finally, so the context is ended on
            // every exit path.
            BeginTransferContext(context);

            try
            {
                try
                {
                    ScpChannel channel;
                    // The lock is held only while the channel is opened; the rest of the exchange
                    // runs without it.
                    lock (_syncRoot)
                    {
                        channel = OpenScpChannel(ScpDirection.From, remotePath, true, false, asyncOp);
                    }
                    // In SCP source mode the remote side waits for this first acknowledgement
                    // before it sends its first message.
                    channel.SendResponse(new ScpMessage(ScpMessageType.Ok), false);

                    try
                    {
                        // Holds the relative path of each enclosing directory so EndDirectory can
                        // return to it.
                        Stack<string> directories = new Stack<string>();
                        string relativePath = "";

                        // the server reports the tree starting with the last part of the given remote path
                        if (!remotePath.Equals("/", StringComparison.Ordinal))
                        {
                            // For example '/home/u/docs' becomes '/home/u'. The first Directory
                            // message, named docs, then gives the relative path docs, and
                            // combining the two rebuilds '/home/u/docs'.
                            remotePath = GetDirectoryName(remotePath);
                        }

                        // Stops early when this object or the local disk file system is being
                        // canceled; the channel is then closed by the finally below.
                        while (!IsCanceling() && !localFileSystem.IsCanceling())
                        {
                            // A null message ends the loop, and the download returns the
                            // statistics gathered so far.
                            ScpMessage message = channel.ReadResponse(true);
                            if (message == null)
                            {
                                break;
                            }
                            // confirm that we are waiting
                            channel.SendResponse(new ScpMessage(ScpMessageType.Ok), false);

                            string name = message.FileName;
                            if (name != null)
                            {
                                // Names that contain control characters or a backslash are refused
                                // before anything is created locally.
                                if (name.IndexOfAny(InvalidRemoteNameChars) >= 0)
                                {
                                    throw new ScpException(string.Format("File name '{0}' cannot be used in the remote filesystem.", name), ScpExceptionStatus.OperationFailed);
                                }
                                // Names with an SCP-reserved character or a slash are refused, so
                                // each message adds exactly one path segment under localPath.
                                if (name.IndexOfAny(InvalidFileNameChars) >= 0 || name.IndexOf('/') >= 0)
                                {
                                    throw new ScpException(string.Format("File name '{0}' cannot be used in the local filesystem.", name), ScpExceptionStatus.OperationFailed);
                                }

                                // if file name is "." or "..", skip over
                                if (name.Equals(".", StringComparison.Ordinal) ||
                                    name.Equals("..", StringComparison.Ordinal))
                                {
                                    // '.' and '..' become an empty name. A File message with it
                                    // then fails below, while a Directory message combines the
                                    // current path with an empty segment.
                                    name = "";
                                }
                            }

                            switch (message.Command)
                            {
                                case ScpMessageType.Directory:
                                    // Only a null name is refused here; an empty name is allowed
                                    // for directories.
                                    if (name == null)
                                    {
                                        throw new ScpException("Missing file or directory name.", ScpExceptionStatus.ProtocolError);
                                    }

                                    // Pushes the parent before descending so the matching
                                    // EndDirectory can restore it.
                                    directories.Push(relativePath);
                                    relativePath = LongPath.Combine(relativePath, name);
                                    string localDirectoryPath = localFileSystem.CombinePath(localPath, relativePath);
                                    // Remote paths are built with LongPath.Combine and then
                                    // converted to forward slashes, because the remote side uses
                                    // '/' whatever the local separator is.
                                    string remoteDirectoryPath = LongPath.Combine(remotePath, relativePath).Replace(
                                        Path.DirectorySeparatorChar, '/').Replace(
                                        Path.AltDirectorySeparatorChar, '/');
                                    FileInfoBase directoryInfo = CreateFileInfo(remoteDirectoryPath, false);
                                    ProgressFileItem directoryItem = new ProgressFileItem(directoryInfo, null, false);
                                    statistics.FileList.Add(directoryItem);
                                    // Creates the local directory through the shared
                                    // directory-operation helper on the local file system, tied to
                                    // this directory's progress item.
                                    FileSystem.ExecuteDirectoryOperation(new DirectoryOperation
                                        (localDirectoryPath, true, asyncOp, localFileSystem, directoryItem, DirectoryOperation.OperationKind.Create));
                                    break;

                                case ScpMessageType.EndDirectory:
                                    // Returns to the parent. An EndDirectory with no open
                                    // Directory pops an empty stack, which throws
                                    // InvalidOperationException and ends the download through the
                                    // generic catch.
                                    relativePath = directories.Pop();
                                    break;

                                case ScpMessageType.File:
                                    // Files need a non-empty name, so '.' or '..' sent as a file
                                    // name is treated as a protocol error.
                                    if (string.IsNullOrEmpty(name))
                                    {
                                        throw new ScpException("Missing file or directory name.", ScpExceptionStatus.ProtocolError);
                                    }

                                    string relativeFilePath = LongPath.Combine(relativePath, name);
                                    string localFilePath = LongPath.Combine(localPath, relativeFilePath);
                                    string remoteFilePath = LongPath.Combine(remotePath, relativeFilePath).Replace(
                                        Path.DirectorySeparatorChar, '/').Replace(
                                        Path.AltDirectorySeparatorChar, '/');

                                    // CreateFileInfoSync does not contact the server; the
                                    // resulting info carries length -1 and DateTime.MinValue.
                                    FileInfoBase remoteFileInfo = CreateFileInfoSync(remoteFilePath, GetItemInfoParts.All, asyncOp);
                                    ProgressFileItem fileItem = new ProgressFileItem(remoteFileInfo, null, false);
                                    // The destination info points at the local file, so progress
                                    // handlers see both ends of the copy.
                                    fileItem.DestinationFileInfo = localFileSystem.CreateFileInfo(localFilePath);
                                    fileItem.Context = context;
                                    statistics.FileList.Add(fileItem);

                                    // Raises StartCopyingFile; a handler may set Skip on the args.
                                    FileSystemProgressEventArgs startArgs = new FileSystemProgressEventArgs(asyncOp, TransferState.StartCopyingFile, fileItem);
                                    FileSystemProgressEventArgs.RaiseEvent(startArgs);
                                    // A skipped file has already been acknowledged. Its data is
                                    // read and discarded, so the next ReadResponse starts where
                                    // the server is.
                                    if (startArgs.Skip)
                                    {
                                        channel.ReceiveFile(asyncOp, ref remoteFilePath, message, Stream.Null, fileItem);
                                        // Bytes received for the skipped file are removed from the
                                        // overall total, so discarded data is not reported as
                                        // transferred.
                                        fileItem.TransferStatistics.TotalBytesTransferred -= fileItem.BytesTransferred;
                                        FileSystemProgressEventArgs.RaiseEvent(new FileSystemProgressEventArgs(asyncOp, TransferState.ItemSkipped, 0, 0, fileItem));
                                        break;
                                    }

                                    // The local file is created only for files that are not
                                    // skipped, and the using block closes it even if receiving
                                    // fails.
                                    using (Stream stream = FileUtils.CreateFile(localFilePath))
                                    {
                                        WriteTrace(TraceEventType.Information, TraceCategory.Info,
                                            "Downloading {0} bytes of data.",
                                                    message.Length);

                                        // Reads the file's data from the channel into the local
                                        // stream, updating the progress item as it goes;
                                        // remoteFilePath is passed by reference.
                                        channel.ReceiveFile(asyncOp, ref remoteFilePath, message, stream, fileItem);
                                        // the file counts as processed; its bytes were counted as they arrived
                                        statistics.c_J8K(0);

                                        // inform a file copy completion
                                        FileSystemProgressEventArgs.RaiseEvent(
                                            new FileSystemProgressEventArgs(
                                            asyncOp, TransferState.FileCopied,
                                                    message.Length, 0,
                                          fileItem));
                                    }
                                    break;

                                // Stray acknowledgements between entries are ignored.
                                case ScpMessageType.Ok:
                                    break;

                                // Any other message type ends the download with a protocol error.
                                default:
                                    throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
                            }
                        }
                    }
                    finally
                    {
                        // The channel is closed on every exit path, including cancellation and
                        // errors.
                        if (channel != null)
                            channel.Close();
                    }
                }
                catch (SocketException ex1)
                {
                    // Socket and SSH failures close the whole connection through WrapException and
                    // surface as ScpException; other exceptions are logged and rethrown unchanged.
                    throw WrapException(ex1, asyncOp);
                }
                catch (SecureShellException ex2)
                {
                    throw WrapException(ex2, asyncOp);
                }
                catch (Exception ex)
                {
                    ProcessException(ex);
                    throw;
                }
            }
            finally
            {
                EndTransferContext(context);
            }

            return statistics;
        }
        #endregion

        #region DownloadAsync (interface)
        /// <summary>
        /// All IRemoteFileSystem DownloadAsync overloads throw NotSupportedException; only the
        /// public two-path form is supported.
        /// </summary>
        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            string localDirectoryPath, TransferOptions transferOptions,
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object state)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remotePath,
   string localDirectoryPath, TransferOptions transferOptions, object state)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remotePath,
            string localDirectoryPath, TransferOptions transferOptions)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            bool includeBaseDirectory, IEnumerable remoteFiles, string localDirectoryPath,
            TransferOptions transferOptions,
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object state)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            bool includeBaseDirectory, IEnumerable remoteFiles, string localDirectoryPath,
            TransferOptions transferOptions, object state)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            bool includeBaseDirectory, IEnumerable remoteFiles, string localDirectoryPath,
            TransferOptions transferOptions)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            string localDirectoryPath, SearchCondition searchCondition,
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            string localDirectoryPath, SearchCondition searchCondition, object userState)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            string localDirectoryPath, SearchCondition searchCondition)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            bool includeBaseDirectory, IEnumerable remoteFiles, FileSystem sys,
            string localDirectoryPath, TransferOptions transferOptions,
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object state)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath,
            bool includeBaseDirectory, IEnumerable remoteFiles,
            FileSystem sys, string localDirectoryPath, TransferOptions transferOptions, object state)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(string remoteDirectoryPath, bool includeBaseDirectory, IEnumerable remoteFiles,
              FileSystem sys, string localDirectoryPath, TransferOptions transferOptions)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(IEnumerable remoteFilesToTransfer,
              string localDirectoryPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(IEnumerable remoteFilesToTransfer,
               string localDirectoryPath, TransferOptions options, object userState)
        {
            throw new NotSupportedException();
        }

        ExtendedAsyncResult<FileSystemTransferStatistics> IRemoteFileSystem.DownloadAsync(IEnumerable remoteFilesToTransfer,
               string localDirectoryPath, TransferOptions options)
        {
            throw new NotSupportedException();
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region IRemoteFileSystem unsupported members
        /// <summary>
        /// Subscriptions made through the IRemoteFileSystem event are discarded; the public
        /// DownloadCompleted event keeps its own handlers.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> IRemoteFileSystem.DownloadCompleted
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The following IRemoteFileSystem members are fixed: speed limits read 0 and ignore
        /// assignments, the transfer type is Binary, and the stream and offset-based transfer
        /// entries throw NotSupportedException.
        /// </summary>
        TimeSpan IRemoteFileSystem.GetServerTimeDifference()
        {
            throw new NotSupportedException();
        }

        int IRemoteFileSystem.MaxDownloadSpeed
        {
            get { return 0; }
            set { }
        }

        int IRemoteFileSystem.MaxUploadSpeed
        {
            get { return 0; }
            set { }
        }

        FileTransferType IRemoteFileSystem.TransferType
        {
            get { return FileTransferType.Binary; }
            set { }
        }

        /// <summary>
        /// Calls made through an IRemoteFileSystem reference land on these explicit implementations
        /// and throw, even where the class offers a public method with the same parameters.
        /// </summary>
        long IRemoteFileSystem.UploadFile(Stream sourceStream, string remotePath)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.UploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.DownloadFile(string remotePath, Stream outputStream)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.DownloadFile(string remotePath, Stream outputStream, long remoteOffset)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.DownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.DownloadFile(string remotePath, string localPath)
        {
            throw new NotSupportedException();
        }

        Stream IRemoteFileSystem.GetDownloadStream(string remotePath)
        {
            throw new NotSupportedException();
        }

        Stream IRemoteFileSystem.GetUploadStream(string remotePath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both methods return the stored arrays, or null before the first connect or
        /// authentication. Reconnect passes them straight back into Connect and Authenticate.
        /// </summary>
        object[] IRemoteFileSystem.GetConnectionParameters()
        {
            return _connectionParameters;
        }

        object[] IRemoteFileSystem.GetAuthenticationParameters()
        {
            return _authenticationParameters;
        }
        #endregion

        #region Information

        /// <summary>
        /// Returns the client-side directory string with no server round trip.
        /// </summary>
        public override string GetCurrentDirectory()
        {
            return GetCurrentDirectorySync(null);
        }

        protected internal override string GetCurrentDirectorySync(AsyncOperation asyncOp)
        {
            return _currentDirectory;
        }

        /// <summary>
        /// Listing is not available over SCP, so the listing members throw
        /// FileSystemNotSupportedException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override FileInfoCollection ListDirectory()
        {
            throw new FileSystemNotSupportedException("ListDirectory");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event ExtendedAsyncCompletedEventHandler<FileInfoCollection> ListDirectoryCompleted
        {
            add { _listDirectoryCompleted += value; }
            remove { _listDirectoryCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync()
        {
            throw new FileSystemNotSupportedException("ListDirectory");
        }

        protected internal override FileInfoCollection ListDirectorySync(string path,
            string basePath, SearchCondition searchCondition, ListDirFlags flags, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("ListDirectory");
        }

        #region Search and listing
        /// <summary>
        /// The bulk delete, size, move and search members are hidden from the editor and throw
        /// NotSupportedException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void DeleteFiles(string source, bool recursive)
        {
            throw new System.NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void DeleteFilesAsync(string source, bool recursive)
        {
            throw new System.NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public long GetDirectorySize(string dir)
        {
            throw new System.NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string dir)
        {
            throw new System.NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void MoveFiles(string source, string dest)
        {
            throw new System.NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void MoveFilesAsync(string source, string dest)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Search(string directoryPath, bool recursive, bool includesFiles,
            bool includesDirectories, SearchCondition searchCondition, FileFoundDelegate fileFound)
        {
            throw new System.NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SearchAsync(string directoryPath, bool recursive, bool includesFiles,
            bool includesDirectories, SearchCondition searchCondition, FileFoundDelegate fileFound)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string[] ListName()
        {
            return base.ListName();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event ExtendedAsyncCompletedEventHandler<string[]> ListNameCompleted
        {
            add { _listNameCompleted += value; }
            remove { _listNameCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ListNameAsync()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IO
        /// <summary>
        /// Stores any path that passes the SCP character check, including an empty one, without
        /// checking that it exists on the server.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetCurrentDirectory(string path)
        {
            ValidatePathCanBeEmpty(path, "path");
            SetCurrentDirectorySync(path, null);
        }

        protected internal override void SetCurrentDirectorySync(string path, AsyncOperation asyncOp)
        {
            _currentDirectory = path;
        }

        /// <summary>
        /// Validates first, so an invalid path reports an argument error before the
        /// unsupported-operation exception from DeleteDirectorySync.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void DeleteDirectory(string path)
        {
            ValidatePath(path, "path");
            DeleteDirectorySync(path, null, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> DeleteDirectoryCompleted
        {
            add { _deleteDirectoryCompleted += value; }
            remove { _deleteDirectoryCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void DeleteDirectoryAsync(string s)
        {
            throw new FileSystemNotSupportedException("DeleteDirectory");
        }

        protected internal override void DeleteDirectorySync(string path, ProgressFileItem item, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("DeleteDirectory");
        }

        /// <summary>
        /// Validates the path, then returns the result of DirectoryExistsSync, which is always
        /// false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool DirectoryExists(string directoryPath)
        {
            ValidatePath(directoryPath, "directoryPath");
            return DirectoryExistsSync(directoryPath, null);
        }

        protected internal override bool DirectoryExistsSync(string path, AsyncOperation asyncOp)
        {
            // SCP cannot tell whether a directory exists
            return false;
        }

        /// <summary>
        /// Uses the generic remote path check rather than ValidatePath, then fails with
        /// FileSystemNotSupportedException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Rename(string path, string newPath)
        {
            FileSystemPath.ValidateRemotePath(path, "path");
            FileSystemPath.ValidateRemotePath(newPath, "newPath");
            RenameSync(path, newPath, null, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event AsyncCompletedEventHandler RenameCompleted
        {
            add { _renameCompleted += value; }
            remove { _renameCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RenameAsync()
        {
            throw new FileSystemNotSupportedException("Rename");
        }

        protected internal override void RenameSync(string path, string newPath, ProgressFileItem item, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("Rename");
        }

        /// <summary>
        /// Deleting is not supported: after validation, DeleteFileSync throws.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void DeleteFile(string path)
        {
            ValidatePath(path, "path");
            DeleteFileSync(path, null, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event AsyncCompletedEventHandler DeleteFileCompleted
        {
            add { _deleteFileCompleted += value; }
            remove { _deleteFileCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void DeleteFileAsync(string s)
        {
            throw new FileSystemNotSupportedException("DeleteFile");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override void DeleteFileSync(string path, ProgressFileItem item, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("DeleteFile");
        }

        /// <summary>
        /// Validates with the SCP rules, then uses the base FileExists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool FileExists(string filePath)
        {
            ValidatePath(filePath, "filePath");
            return base.FileExists(filePath);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool FileExists(string directoryPath, SearchCondition searchCondition)
        {
            ValidatePath(directoryPath, "directoryPath");
            return base.FileExists(directoryPath, searchCondition);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<bool> FileExistsAsync(string filePath,
            ExtendedAsyncCompletedEventHandler<bool> callback, object userState)
        {
            return base.FileExistsAsync(filePath, callback, userState);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<bool> FileExistsAsync(string filePath, object userState)
        {
            return base.FileExistsAsync(filePath, userState);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<bool> FileExistsAsync(string filePath)
        {
            return base.FileExistsAsync(filePath);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath,
            SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<bool> callback,
            object userState)
        {
            return base.FileExistsAsync(directoryPath, searchCondition, callback, userState);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath,
            SearchCondition searchCondition, object userState)
        {
            return base.FileExistsAsync(directoryPath, searchCondition, userState);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath,
            SearchCondition searchCondition)
        {
            return base.FileExistsAsync(directoryPath, searchCondition);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override bool FileExistsSync(string filePath, AsyncOperation asyncOp)
        {
            // SCP cannot tell whether a file exists
            return false;
        }

        /// <summary>
        /// Item information cannot be retrieved over SCP; GetItemInfoSync throws after validation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override FileInfoBase GetItemInfo(string path)
        {
            ValidatePath(path, "path");
            return GetItemInfoSync(path, GetItemInfoParts.All, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event ExtendedAsyncCompletedEventHandler<FileInfoBase> GetItemInfoCompleted
        {
            add { _getItemInfoCompleted += value; }
            remove { _getItemInfoCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetItemInfoAsync()
        {
            throw new FileSystemNotSupportedException("GetItemInfo");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override FileInfoBase GetItemInfoSync(string path, GetItemInfoParts parts, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("GetItemInfo");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetLastWriteTime(string path, DateTime lastWriteTime)
        {
            ValidatePath(path, "path");
            SetLastWriteTimeSync(path, lastWriteTime, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event AsyncCompletedEventHandler SetLastWriteTimeCompleted
        {
            add { _setLastWriteTimeCompleted += value; }
            remove { _setLastWriteTimeCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetLastWriteTimeAsync()
        {
            throw new FileSystemNotSupportedException("SetLastWriteTime");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override void SetLastWriteTimeSync(string path, DateTime lastWriteTime, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("SetLastWriteTime");
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Both validators pass ScpInvalidPathChars to FileSystemPath, so the public methods and
        /// base-class callers check remote paths against the SCP set.
        /// </summary>
        protected internal override void ValidatePath(string path, string paramName)
        {
            FileSystemPath.ValidatePath(path, paramName, ScpInvalidPathChars);
        }

        protected internal override void ValidatePathCanBeEmpty(string path, string paramName)
        {
            FileSystemPath.ValidatePathCanBeEmpty(path, paramName, ScpInvalidPathChars);
        }

        /// <summary>
        /// File length is not available; GetFileLengthSync throws after validation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override long GetFileLength(string filePath)
        {
            ValidatePath(filePath, "filePath");
            return GetFileLengthSync(filePath, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override long GetFileLengthSync(string filePath, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("GetFileLength");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<long> GetFileLengthAsync(string filePath)
        {
            throw new NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override DateTime GetLastWriteTime(string path)
        {
            ValidatePath(path, "path");
            return GetLastWriteTimeSync(path, null);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event ExtendedAsyncCompletedEventHandler<DateTime> GetLastWriteTimeCompleted
        {
            add { _getLastWriteTimeCompleted += value; }
            remove { _getLastWriteTimeCompleted -= value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetLastWriteTimeAsync()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override DateTime GetLastWriteTimeSync(string path, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("GetLastWriteTime");
        }

        /// <summary>
        /// Remote paths use the remote separator set from FileSystemPath.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override char[] DirectorySeparators
        {
            get { return FileSystemPath.RemoteDirectorySeparators; }
        }

        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override char[] InvalidPathChars
        {
            get { return ScpInvalidPathChars; }
        }

        /// <summary>
        /// Both stream capabilities report No, and the matching stream getters throw.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal override CanGetStreamResult CanGetStreamForWriting
        {
            get { return CanGetStreamResult.No; }
        }

        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal override CanGetStreamResult CanGetStreamForReading
        {
            get { return CanGetStreamResult.No; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override Stream GetStreamForWriting(FileInfoBase file, long offset, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("GetStreamForWriting");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override Stream GetStreamForReading(FileInfoBase file, long offset, AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("GetStreamForReading");
        }
        #endregion
        #endregion

        #region IFileSystem
        #region CreateFileObject
        /// <summary>
        /// Builds an ScpFileInfo with no known size (-1) and DateTime.MinValue as its time; isFile
        /// alone decides between Normal and Directory attributes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never),
        Browsable(false)]
        public override FileInfoBase CreateFileInfo(string path, string originalPath, bool isFile)
        {
            FileInfoBase returnValue = new ScpFileInfo(this, path,
                (isFile ? FileAttributes.Normal : FileAttributes.Directory), -1, DateTime.MinValue);
            return returnValue;

        }

        protected internal override FileInfoBase CreateFileInfoSync(string path, GetItemInfoParts infoParts, AsyncOperation asyncOp)
        {
            // cannot determine if this is a file or directory 
            return CreateFileInfo(path, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected internal override FileInfoCollection CreateItemCollection()
        {
            return new FileInfoCollection<ScpFileInfo>();
        }
        #endregion

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override FileSystemFeatures FileSystemFeatures
        {
            get { return _features; }
        }

        /// <summary>
        /// Produces a new, unconnected Scp carrying the same connection and authentication
        /// parameters, user and server identity, encoding, socket factory, timeout, configuration
        /// and selected event handlers, so it can open its own connection from those parameters. No
        /// SSH connection or socket is carried over.
        /// </summary>
        protected internal override FileSystem Clone()
        {
            Scp clone = new Scp();
            CopyMembersToAnotherSystem(clone);
            clone._authenticationParameters = this._authenticationParameters;
            clone._userName = this._userName;
            clone._serverName = this._serverName;
            clone._serverPort = this._serverPort;
            clone._connectionParameters = this._connectionParameters;
            clone._encoding = this._encoding;
            clone._socketFactory = this._socketFactory;
            clone._timeout = this._timeout;
            clone._commandResponse = _commandResponse;
            clone._hostKeyVerifying = _hostKeyVerifying;
            clone._passwordChangeRequest = _passwordChangeRequest;
            clone._config = this._config; 
            return clone;
        }

        protected internal override string GetFileChecksumSync(FileChecksumType type, string path, long offset, long length,
            AsyncOperation asyncOp)
        {
            throw new FileSystemNotSupportedException("GetFileChecksum");
        }
        #endregion

        #region Remote File Methods
        long IRemoteFileSystem.ResumeUploadFile(Stream sourceStream, string remotePath)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.ResumeUploadFile(string localPath, string remotePath)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.ResumeDownloadFile(string remotePath, string localPath)
        {
            throw new NotSupportedException();
        }

        long IRemoteFileSystem.ResumeDownloadFile(string remotePath, string localPath, out long remoteSize)
        {
            throw new NotSupportedException();
        }

        MultiPartDownloadResult IRemoteFileSystem.MultiPartDownload(string remotePath, string localPath, int parts, MultiPartDownloadErrorEventHandler errorHandler, MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler)
        {
            throw new NotSupportedException();
        }

        MultiPartDownloadResult IRemoteFileSystem.MultiPartDownload(string remotePath, string localPath, long remoteOffset, long localOffset, long length, int parts, MultiPartDownloadErrorEventHandler errorHandler, MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler)
        {
            throw new NotSupportedException();
        }
        MultiPartDownloadResult IRemoteFileSystem.MultiPartDownload(string remotePath, string localPath, long remoteOffset, long localOffset, long length, int parts, bool waitForCompletion, MultiPartDownloadErrorEventHandler errorHandler, MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Scp members
        #region Encoding
        /// <summary>
        /// Rejects null, then applies the encoding to a live connection as well; ConnectCore copies
        /// it into new connections.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Encoding Encoding
        {
            get { return _encoding; }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _encoding = value;
                // Reads the field once, so the null check and the assignment act on the same
                // connection.
                SecureShellConnection connection = this._connection;
                if (connection != null)
                {
                    connection.Encoding = value;
                }
            }
        }
        #endregion

        #region Timeout
        /// <summary>
        /// The length of time in milliseconds before an operation times out.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(60000)]
        [Description("Specifies the length of time, in milliseconds,  before the operation times out (specify -1 or 0 to indicate that the request does not time out).")]
        public int Timeout
        {
            // Reports -1 when the stored value is int.MaxValue, the internal form of no timeout.
            get
            {
                if (_timeout == int.MaxValue)
                {
                    return -1;
                }

                return _timeout;
            }
            // Normalizes the input. Values below -1 throw; -1 and 0 become int.MaxValue, which
            // reads back as -1; values from 1 to 999 are raised to 1000. For example, 250 stores
            // 1000 and 30000 stores 30000.
            set
            {
                if (value < -1)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
                }
                if (value < 1)
                {
                    value = int.MaxValue;
                }
                else if (value < 1000)
                {
                    value = 1000;
                }

                // A new value reaches an existing connection at once; ConnectCore reads the field
                // for later connections.
                lock (_syncRoot)
                {
                    _timeout = value;
                    if (_connection != null)
                    {
                        _connection.Timeout = value;
                    }
                }
            }
        }
        #endregion

        #region State
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RemoteFileSystemState State
        {
            get { return _state; }
        }

        /// <summary>
        /// Both endpoint properties lock, require a connection, and read the endpoint from the SSH
        /// connection's socket. Before connecting they throw InvalidOperationException, and after
        /// disposal ObjectDisposedException.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EndPoint LocalEndPoint
        {
            get
            {
                lock (_syncRoot)
                {
                    EnsureConnected();
                    return _connection.Socket.LocalEndPoint;
                }
            }
        }


        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EndPoint RemoteEndPoint
        {
            get
            {
                lock (_syncRoot)
                {
                    EnsureConnected();
                    return _connection.Socket.RemoteEndPoint;
                }
            }
        }
        #endregion

        #region Config
        /// <summary>
        /// Must not be null. ConnectCore, authentication and every channel open call CreateOptions
        /// on it, so later changes apply to the next connect, login or channel.
        /// </summary>
        [Category("Behavior"),
        Description("Specifies the SCP configuration.")]
        public ScpConfig Config
        {
            get
            {
                return _config;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _config = value;
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Creates the default configuration, makes the SCP-reserved characters the invalid file
        /// name set that directory downloads check, turns off restoring file properties, and clears
        /// the connection fields.
        /// </summary>
        private void Init()
        {
            ProductInfo.Initialize();
            _config = new ScpConfig();

            InvalidFileNameChars = InvalidPathChars;
            RestoreFileProperties = false;

            ResetConnectionState();
        }
        #endregion

        #region GetFileChecksumAsync
        /// <summary>
        /// Checksums are not available: these members throw NotSupportedException and
        /// GetSupportedChecksumTypes returns null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string GetFileChecksum(FileChecksumType type, string path)
        {
            throw new NotSupportedException();
        }

        #region GetFileChecksumCompleted

        [EditorBrowsable(EditorBrowsableState.Never)]
        public event ExtendedAsyncCompletedEventHandler<string> GetFileChecksumCompleted
        {
            add { _getFileChecksumCompleted += value; }
            remove { _getFileChecksumCompleted -= value; }
        }
        #endregion

        #region GetFileChecksumAsync Methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type,
            string path, long offset, long length, ExtendedAsyncCompletedEventHandler<string> callback, object userState)
        {
            throw new NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type,
            string path, long offset, long length, object userState)
        {
            throw new NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type,
            string path, long offset, long length)
        {
            throw new NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type,
            string path, ExtendedAsyncCompletedEventHandler<string> callback, object userState)
        {
            throw new NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type,
            string path, object userState)
        {
            throw new NotSupportedException();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type,
            string path)
        {
            throw new NotSupportedException();
        }
        #endregion
        #endregion

        [Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)]
        public override FileChecksumType[] GetSupportedChecksumTypes()
        {
            return null;
        }

        #region Dispose
        /// <summary>
        /// Marks the object Disposed under the lock before any cleanup, so operations that call
        /// EnsureNotDisposed fail from then on. The owned connection is disposed only when called
        /// with disposing true; the connection fields are then reset and the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            RemoteFileSystemState state;

            lock (_syncRoot)
            {
                state = _state;
                if (state != RemoteFileSystemState.Disposed)
                {
                    _state = RemoteFileSystemState.Disposed;
                }
            }

            // An adopted connection, with _ownsConnection false, is left open for its owner.
            if (disposing && _ownsConnection)
            {
                SecureShellConnection connection = _connection;
                if (connection != null)
                {
                    connection.Dispose();
                }
            }

            ResetConnectionState();

            base.Dispose(disposing);
        }
        #endregion
        #endregion

        #region Connect
        /// <summary>
        /// Trims the host name through the ref parameter, so '  host  ' is validated and used as
        /// 'host'. Empty or invalid host names are rejected, and the port must be from 1 to 65535.
        /// </summary>
        private void ValidateServerArguments(ref string serverName, int serverPort)
        {
            if (serverName == null)
            {
                throw new ArgumentNullException("serverName");
            }
            serverName = serverName.Trim();
            if (serverName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "serverName");
            }
            if (!ProxySocket.IsValidHost(serverName))
            {
                throw new ArgumentException("Hostname is invalid.", "serverName");
            }
            if (serverPort < 1 || serverPort > 65535)
            {
                throw new ArgumentOutOfRangeException("serverPort", serverPort, "Argument is out of range of valid values.");
            }
        }

        /// <summary>
        /// Shared entry of the synchronous connects: validate, then connect with no async
        /// operation.
        /// </summary>
        internal void ConnectWithValidation(string serverName, int serverPort, SecureShellConfig config)
        {
            ValidateServerArguments(ref serverName, serverPort);
            ConnectCore(serverName, serverPort, config, null);
        }

        /// <summary>
        /// Parses the stored parameter layout: server name, then an optional port (default 22),
        /// then an optional config. Any cast or index failure, or more than three entries, becomes
        /// an ArgumentException, and a null array throws SftpException.
        /// </summary>
        void IRemoteFileSystem.Connect(params object[] parameters)
        {
            if (parameters == null)
            {
                throw new SftpException("Not connected to the server.");
            }
            string serverName = null;
            int serverPort = DefaultPort;
            SecureShellConfig config = null;
            try
            {
                serverName = (string)parameters[0];
                if (parameters.Length >= 2)
                {
                    serverPort = (int)parameters[1];
                }

                if (parameters.Length == 3)
                {
                    config = (SecureShellConfig)parameters[2];
                }
                else if (parameters.Length > 3)
                {
                    throw new ArgumentException("Wrong connection parameters. Please see parameters of other Connect methods.", "parameters");
                }
            }
            catch
            {
                throw new ArgumentException("Wrong connection parameters. Please see parameters of other Connect methods.", "parameters");
            }
            ConnectWithValidation(serverName, serverPort, config);
        }


        public void Connect(string serverName)
        {
            // Uses the default port with the component's configuration.
            ConnectWithValidation(serverName, DefaultPort, _config);
        }


        public void Connect(string serverName, int serverPort)
        {
            ConnectWithValidation(serverName, serverPort, _config);
        }

        /// <summary>
        /// Opens the socket, builds and negotiates the SSH connection, and records the server
        /// details. The parameters are stored first, so Reconnect can replay even a connect that
        /// failed. Every failure closes whatever was built, and _connecting is cleared on all
        /// paths.
        /// </summary>
        private void ConnectCore(string serverName, int serverPort, SecureShellConfig config, AsyncOperation asyncOp)
        {
            _connectionParameters = new object[] { serverName, serverPort, config };

            // Only one connect may run at a time: the flag is tested and set under the lock and
            // cleared in the finally below.
            lock (_syncRoot)
            {
                if (_connecting)
                {
                    throw new InvalidOperationException("Already connecting to the server.");
                }
                _connecting = true;
            }

            // A connect on an existing connection is refused, which is why Reconnect calls
            // CloseConnection first.
            if (_connection != null)
            {
                throw new InvalidOperationException("Already connected to the server.");
            }

            try
            {
                try
                {
                    SetState(RemoteFileSystemState.Connecting, asyncOp);
                    ISocketFactory factory = SocketFactoryHelper.GetSocketFactory(_socketFactory);
                    // A null config falls back to the component's ScpConfig.
                    if (config == null)
                    {
                        config = _config;
                    }

                    WriteTrace(TraceEventType.Information, TraceCategory.Info,
                        "Connecting to {0}:{1} - {2} v{3} (Production version).",
                        serverName, serverPort, ComponentName, ProductInfo.GetVersion(this.GetType()));
                    if (_socketFactory != null)
                    {
                        WriteTrace(TraceEventType.Information, TraceCategory.Info, "Proxy: {0}.", _socketFactory);
                    }

                    // The socket is stored in _socket at once, so a failure or a Cancel during the
                    // connect can close it; its timeout is set before Connect is called.
                    ISocket socket = factory.CreateSocket();
                    _socket = socket;
                    socket.Timeout = _timeout;
                    socket.Connect(serverName, serverPort);

                    // The connection takes over the socket. Trace settings, threading mode, event
                    // forwarding, timeout, parameters, encoding and options are all set before
                    // Negotiate runs.
                    _connection = new SecureShellConnection(socket);
                    _connection.CurrentAsyncOperation = asyncOp;
                    _connection.TraceSourceObject = TraceSource;
                    _connection.TraceManager = TraceListenerManager;
                    _connection.InvokeFromCurrentThreads = InvokeFromCurrentThreads;
                    _connection.Banner += new EventHandler<BannerEventArgs>(OnBanner);
                    _connection.HostKeyVerifying += new EventHandler<HostKeyVerifyingEventArgs>(OnHostKeyVerifying);
                    _connection.KeyboardInteractiveAuthentication += new KeyboardInteractiveAuthenticationEventHandler(OnKeyboardInteractiveAuthentication);
                    _connection.PasswordChangeRequest += new EventHandler<PasswordChangeRequestEventArgs>(OnPasswordChangeRequest);
                    _connection.Timeout = _timeout;
                    _connection.Parameters = config;
                    _connection.Encoding = _encoding;
                    _connection.Options = _config.CreateOptions();
                    _connection.Negotiate();

                    // Ownership and server details are recorded only after negotiation succeeds.
                    _ownsConnection = true;
                    // Brand detection reuses the SFTP detector on the identification string.
                    _serverBrand = Sftp.DetectServerBrand(_connection.ServerIdentification);
                    _serverName = serverName;
                    _serverPort = serverPort;

                    WriteTrace(TraceEventType.Information, TraceCategory.Info, "Server: {0}", _connection.ServerIdentification);
                    WriteTrace(TraceEventType.Information, TraceCategory.Info, "Fingerprint: {0}", _connection.Fingerprint);
                    WriteTrace(TraceEventType.Information, TraceCategory.Info, "Cipher info: {0}", _connection.Cipher);

                    SetState(RemoteFileSystemState.Connected, asyncOp);
                }
                catch (ProxySocketException ex)
                {
                    // Proxy failures are mapped to the matching ScpExceptionStatus, with
                    // SocketError for any other status, and wrapped with the original exception as
                    // inner exception.
                    CloseConnection(false, asyncOp);
                    ScpExceptionStatus status;
                    switch (ex.Status)
                    {
                        case ProxySocketExceptionStatus.ConnectionFailed:
                            status = ScpExceptionStatus.ConnectionFailed;
                            break;
                        case ProxySocketExceptionStatus.ConnectionClosed:
                            status = ScpExceptionStatus.ConnectionClosed;
                            break;
                        case ProxySocketExceptionStatus.UnknownHost:
                            status = ScpExceptionStatus.UnknownHost;
                            break;
                        case ProxySocketExceptionStatus.UnknownProxyHost:
                            status = ScpExceptionStatus.UnknownProxyHost;
                            break;
                        default:
                            status = ScpExceptionStatus.SocketError;
                            break;
                    }
                    throw new ScpException(ex.Message, ex, status);
                }
                catch (SocketException ex)
                {
                    // Socket and SSH exceptions here close the partially set up connection
                    // before they are logged and rethrown.
                    CloseConnection(false, asyncOp);
                    throw ProcessException(ex);
                }
                catch (SecureShellException ex)
                {
                    CloseConnection(false, asyncOp);
                    throw ProcessException(ex);
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and rethrown unchanged after the same cleanup.
                    CloseConnection(false, asyncOp);
                    ProcessException(ex);
                    throw;
                }
            }
            finally
            {
                // Cleared on every path, including success, so a later connect is possible.
                lock (_syncRoot)
                {
                    _connecting = false;
                }
            }
        }
        #endregion Connect

        #region Disconnect
        public void Disconnect()
        {
            DisconnectCore(null);
        }

        /// <summary>
        /// Graceful close under the lock: an owned connection gets Disconnect before Dispose, while
        /// an adopted one is only detached.
        /// </summary>
        private void DisconnectCore(AsyncOperation asyncOp)
        {
            lock (_syncRoot)
            {
                CloseConnection(true, asyncOp);
            }
        }
        #endregion

        #region Keep-alive extension methods
        /// <summary>
        /// Runs on the calling thread with the reconnection retry policy.
        /// </summary>
        public void KeepAlive()
        {
            KeepAliveWithRetry(null);
        }

        /// <summary>
        /// Takes the connection under the lock but calls KeepAlive outside it, so other operations
        /// are not blocked during the network round trip.
        /// </summary>
        private void KeepAliveCore(AsyncOperation asyncOp)
        {
            SecureShellConnection connection;

            lock (_syncRoot)
            {
                EnsureConnected();
                connection = this._connection;
            }

            if (connection != null)
            {
                connection.KeepAlive();
            }
        }
        #endregion

        #region Change password extension methods
        /// <summary>
        /// Requires a connection but not authentication, and runs without taking the lock.
        /// </summary>
        public SecureShellChangePasswordResult ChangePassword(string userName, string oldPassword, string newPassword)
        {
            EnsureConnected();
            return _connection.ChangePassword(userName, oldPassword, newPassword);
        }
        #endregion

        #region Authenticate extension methods
        /// <summary>
        /// Unpacks the parameter arrays that Reconnect replays and that callers may pass. One entry
        /// must be GSSAPI credentials. Two entries are a user name plus a password, a
        /// keyboard-interactive handler or a private key. Three and four entries are resolved by
        /// which slots hold a key, a handler or a stream, in that order of preference; any other
        /// count throws ArgumentException.
        /// </summary>
        void IRemoteFileSystem.Authenticate(params object[] parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (parameters.Length == 1)
            {
                SecureShellGssApiCredentials credentials = parameters[0] as SecureShellGssApiCredentials;
                if (credentials == null)
                {
                    throw new ArgumentException("There is one parameter. First parameter should be an instance of the SecureShellGssApiCredentials class", "parameters");
                }

                AuthenticateCore(credentials, null);
                return;
            }


            string userName = parameters[0] as string;
            string str1;
            KeyboardInteractiveAuthenticationEventHandler kheader;
            SecureShellPrivateKey key;
            // With two entries the second slot is tried as each kind and the ones that do not
            // match are null; for example ('user', 'secret') gives a password with no key or
            // handler.
            if (parameters.Length == 2)
            {
                str1 = parameters[1] as string;
                kheader = parameters[1] as KeyboardInteractiveAuthenticationEventHandler;
                key = parameters[1] as SecureShellPrivateKey;
                AuthenticateCore(userName, str1, key, kheader, null);
                return;
            }

            string password;
            Stream stream;
            string passphrase;
            // With three entries, a key or handler in the third slot goes straight to
            // AuthenticateCore with the second slot as password. Otherwise a stream in the second
            // slot is a private key stream, and anything else is taken as a key file path with
            // passphrase.
            if (parameters.Length == 3)
            {
                password = parameters[1] as string;
                stream = parameters[1] as Stream;
                str1 = parameters[1] as string;
                passphrase = parameters[2] as string;
                key = parameters[2] as SecureShellPrivateKey;
                kheader = parameters[2] as KeyboardInteractiveAuthenticationEventHandler;

                if (key != null || kheader != null)
                {
                    AuthenticateCore(userName, str1, key, kheader, null);
                    return;
                }

                if (stream != null)
                {
                    Authenticate(userName, stream, passphrase);
                    return;
                }

                // Here the second slot is passed on as a private key file path, not as a password.
                Authenticate(userName, password, passphrase);
                return;
            }

            if (parameters.Length == 4)
            {
                str1 = parameters[1] as string;
                password = parameters[2] as string;
                stream = parameters[2] as Stream;
                key = parameters[2] as SecureShellPrivateKey;
                passphrase = parameters[3] as string;
                kheader = parameters[3] as KeyboardInteractiveAuthenticationEventHandler;

                // For 4 entries with a key in the third slot or a handler in the fourth, this is
                // the stored layout of user, password, key, handler.
                if (key != null || kheader != null)
                {
                    AuthenticateCore(userName, str1, key, kheader, null);
                    return;
                }

                // A stream in the third slot is a private key stream, with the second slot as
                // password and the fourth as passphrase.
                if (stream != null)
                {
                    Authenticate(userName, str1, stream, passphrase);
                    return;
                }

                // Otherwise the third slot is a key file path. The stored layout of user,
                // password, null, null resolves here to a password-only login, because a null key
                // path is accepted when a password is present.
                Authenticate(userName, str1, password, passphrase);
                return;
            }
            throw new ArgumentException("Wrong authentication parameters. Please see parameters of other Authenticate methods.", "parameters");
        }

        /// <summary>
        /// Password-only login; a null password is rejected here, and the user name is not checked
        /// in this overload.
        /// </summary>
        public void Authenticate(string userName, string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            AuthenticateCore(userName, password, null, null, null);
        }

        /// <summary>
        /// Keyboard-interactive login with no password.
        /// </summary>
        public void Authenticate(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
        {
            Authenticate(userName, (string)null, keyboardInteractiveAuthenticationHandler);
        }

        /// <summary>
        /// The user name must be non-empty and a handler must be given; the password may be null.
        /// </summary>
        public void Authenticate(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }

            if (keyboardInteractiveAuthenticationHandler == null)
            {
                throw new ArgumentNullException("keyboardInteractiveAuthenticationHandler");
            }

            AuthenticateCore(userName, password, null, keyboardInteractiveAuthenticationHandler, null);
        }

        /// <summary>
        /// Key file login without a password.
        /// </summary>
        public void Authenticate(string userName, string privateKeyFilePath, string passphrase)
        {
            if (privateKeyFilePath == null)
            {
                throw new ArgumentNullException("privateKeyFilePath");
            }

            Authenticate(userName, (string)null, privateKeyFilePath, passphrase);
        }

        public void Authenticate(string userName, Stream privateKeyStream, string passphrase)
        {
            if (privateKeyStream == null)
            {
                throw new ArgumentNullException("privateKeyStream");
            }

            Authenticate(userName, (string)null, privateKeyStream, passphrase);
        }

        /// <summary>
        /// Needs a non-empty user name and at least one of password or key file. The key object is
        /// built only when a path is given, so a password-only call passes no key.
        /// </summary>
        public void Authenticate(string userName, string password, string privateKeyFilePath, string passphrase)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }

            if (password == null && privateKeyFilePath == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            AuthenticateCore(userName, password, privateKeyFilePath != null ? new SecureShellPrivateKey(privateKeyFilePath, passphrase) : null, null, null);
        }

        /// <summary>
        /// Stream counterpart of the key file overload, with the same rules.
        /// </summary>
        public void Authenticate(string userName, string password, Stream privateKeyStream, string passphrase)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKeyStream == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            AuthenticateCore(userName, password, privateKeyStream != null ? new SecureShellPrivateKey(privateKeyStream, passphrase) : null, null, null);
        }

        /// <summary>
        /// Key-only login with a ready key object.
        /// </summary>
        public void Authenticate(string userName, SecureShellPrivateKey privateKey)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }

            AuthenticateCore(userName, null, privateKey, null, null);
        }

        public void Authenticate(string userName, string password, SecureShellPrivateKey privateKey)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKey == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            AuthenticateCore(userName, password, privateKey, null, null);
        }

        public void Authenticate(SecureShellGssApiCredentials credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }

            AuthenticateCore(credentials, null);
        }

        /// <summary>
        /// GSSAPI login. It stores the credentials for Reconnect, then under the lock checks the
        /// connection and authentication state, fills in the target host from ServerName when
        /// missing, and authenticates with an empty user name; the user name the connection reports
        /// becomes UserName.
        /// </summary>
        private void AuthenticateCore(SecureShellGssApiCredentials credentials, AsyncOperation asyncOp)
        {
            _authenticationParameters = new object[] { credentials };

            lock (_syncRoot)
            {
                try
                {
                    EnsureConnected();
                    if (_connection == null)
                    {
                        throw new InvalidOperationException("Not connected to the server.");
                    }
                    if (_authenticated)
                    {
                        throw new InvalidOperationException("Already authenticated to the server.");
                    }

                    // The target name default is written to the object returned by Clone, not to
                    // the caller's argument.
                    credentials = credentials.Clone();
                    if (credentials.TargetName == null)
                    {
                        if (ServerName == null)
                        {
                            throw new InvalidOperationException("Target host name needs to be specified for GSSAPI authentication.");
                        }
                        credentials.TargetName = ServerName;
                    }

                    _connection.Options = _config.CreateOptions();
                    _connection.AuthenticateCore("", null, null, credentials, false, null, asyncOp);
                    _userName = _connection.UserName;
                    _authenticated = true;
                }
                catch (SocketException ex)
                {
                    throw ProcessException(ex);
                }
                catch (SecureShellException ex)
                {
                    // A SecureShellException whose Data entry SshRemote is false and whose
                    // ProtocolCode is "13" becomes an ScpException with OperationFailed status;
                    // other SSH errors are logged and rethrown.
                    if (!(bool)ex.Data["SshRemote"] && ex.ProtocolCode == "13")
                    {
                        throw new ScpException(ex.Message, ex, ScpExceptionStatus.OperationFailed);
                    }
                    throw ProcessException(ex);
                }
                catch (Exception ex)
                {
                    // Unexpected failures close the connection, so a later attempt must connect
                    // again; the socket and SSH catches above leave it open.
                    CloseConnection(false, asyncOp);
                    ProcessException(ex);
                    throw;
                }
            }

            // Ready is set after the lock is released, so StateChanged handlers do not run while
            // holding it.
            SetState(RemoteFileSystemState.Ready, asyncOp);
        }

        /// <summary>
        /// User-name login. It stores the four-slot parameter array first, then authenticates under
        /// the lock with fresh options from the configuration and records the user name the
        /// connection reports.
        /// </summary>
        private void AuthenticateCore(string userName, string password, SecureShellPrivateKey privateKey,
            KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveHandler, AsyncOperation asyncOp)
        {
            // Stored even when authentication then fails, so Reconnect always replays the latest
            // attempt.
            _authenticationParameters = new object[] { userName, password, privateKey, keyboardInteractiveHandler };

            lock (_syncRoot)
            {
                try
                {
                    EnsureConnected();
                    // An authentication that arrives while a connect is still running is refused.
                    if (_connecting)
                    {
                        throw new InvalidOperationException("Not connected to the server.");
                    }
                    if (_authenticated)
                    {
                        throw new InvalidOperationException("Already authenticated to the server.");
                    }

                    _connection.Options = _config.CreateOptions();
                    _connection.AuthenticateCore(userName, password, privateKey, null, false, keyboardInteractiveHandler, asyncOp);
                    _userName = _connection.UserName;
                    _authenticated = true;
                }
                catch (SocketException ex)
                {
                    throw ProcessException(ex);
                }
                catch (SecureShellException ex)
                {
                    if (!(bool)ex.Data["SshRemote"] && ex.ProtocolCode == "13")
                    {
                        throw new ScpException(ex.Message, ex, ScpExceptionStatus.OperationFailed);
                    }
                    throw ProcessException(ex);
                }
                catch (Exception ex)
                {
                    CloseConnection(false, asyncOp);
                    ProcessException(ex);
                    throw;
                }
            }

            SetState(RemoteFileSystemState.Ready, asyncOp);
        }
        #endregion

        #region Connection
        #region Reuse connection
        /// <summary>
        /// Adopts a connection that is already authenticated. It is not owned, so Disconnect and
        /// Dispose leave it open.
        /// </summary>
        public void ReuseConnection(SecureShellConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (!connection.IsAuthenticated)
            {
                throw new InvalidOperationException("Not authenticated to the server.");
            }

            UseConnection(connection, null);
        }

        /// <summary>
        /// Cancelling during a connect disconnects first, which closes the socket if one has been
        /// created, and then defers to the base Cancel.
        /// </summary>
        public override bool Cancel(object userState)
        {
            if (State == RemoteFileSystemState.Connecting)
            {
                Disconnect();
            }
            return base.Cancel(userState);
        }

        /// <summary>
        /// Adopts another SSH client's connection, for example another Scp's, after checking that
        /// the client is authenticated.
        /// </summary>
        public void ReuseConnection(ISecureShellClient sshClient)
        {
            if (sshClient == null)
            {
                throw new ArgumentNullException("sshClient");
            }

            if (!sshClient.IsAuthenticated)
            {
                throw new InvalidOperationException("Not authenticated to the server.");
            }

            UseConnection(sshClient.Connection, null);
        }

        /// <summary>
        /// Installs a connection under the lock when none exists and no connect is running; the
        /// object then counts as authenticated and moves to Ready. No socket is recorded, so
        /// CloseConnection only detaches it.
        /// </summary>
        private void UseConnection(SecureShellConnection connection, AsyncOperation asyncOp)
        {
            lock (_syncRoot)
            {
                EnsureNotDisposed();
                if (_connecting || _connection != null)
                {
                    throw new InvalidOperationException("Already connected to the server.");
                }

                _connection = connection;
                _ownsConnection = false;
                _authenticated = true;
            }

            SetState(RemoteFileSystemState.Ready, asyncOp);
        }
        #endregion

        #region Connection state helpers
        /// <summary>
        /// Throws ObjectDisposedException after disposal, otherwise InvalidOperationException until
        /// authenticated.
        /// </summary>
        private void EnsureAuthenticated()
        {
            EnsureNotDisposed();
            if (!_authenticated)
            {
                throw new InvalidOperationException("Not authenticated to the server.");
            }
        }

        /// <summary>
        /// Checks only for a connection object, which may not be authenticated yet.
        /// </summary>
        private void EnsureConnected()
        {
            EnsureNotDisposed();
            if (_connection == null)
            {
                throw new InvalidOperationException("Not connected to the server.");
            }
        }

        internal void EnsureNotDisposed()
        {
            if (_state == RemoteFileSystemState.Disposed)
            {
                throw new ObjectDisposedException(ComponentName);
            }
        }

        /// <summary>
        /// Raises StateChanged only on a real change, passing the old and new states.
        /// </summary>
        private void SetState(RemoteFileSystemState newState, AsyncOperation asyncOp)
        {
            if (_state == newState)
            {
                return;
            }

            RemoteFileSystemState oldState = _state;
            _state = newState;
            OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, newState, asyncOp));
        }

        /// <summary>
        /// Tears down the session. An owned connection is optionally disconnected and then
        /// disposed, with errors only traced; the socket is closed in all cases; the state becomes
        /// Disconnected unless already Disposed; and the connection fields are cleared. Only the
        /// final reset takes the lock here.
        /// </summary>
        private void CloseConnection(bool graceful, AsyncOperation asyncOp)
        {
            if (_ownsConnection)
            {
                try
                {
                    SecureShellConnection connection = _connection;
                    if (connection != null)
                    {
                        if (graceful)
                        {
                            connection.Disconnect();
                        }
                        connection.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    WriteTrace(TraceEventType.Error, TraceCategory.Info, "Error while shutting down the SSH session: {0}", ex);
                }
            }

            ISocket socket = _socket;
            if (socket != null)
            {
                socket.Close();
            }

            if (_state != RemoteFileSystemState.Disposed)
            {
                SetState(RemoteFileSystemState.Disconnected, asyncOp);
            }

            ResetConnectionState();
        }

        /// <summary>
        /// Clears the socket, connection, ownership and the connecting and authenticated flags
        /// together under the lock.
        /// </summary>
        private void ResetConnectionState()
        {
            lock (_syncRoot)
            {
                _socket = null;
                _connection = null;
                _ownsConnection = false;
                _connecting = false;
                _authenticated = false;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads the identification straight from the current connection.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ServerId
        {
            get { return _connection.ServerIdentification; }
        }

        [EditorBrowsable(EditorBrowsableState.Never),
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SftpServerBrand ServerBrand
        {
            get { return _serverBrand; }
        }

        /// <summary>
        /// Returns the server key fingerprint as text; throws when not connected.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string HostKey
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_connection == null)
                    {
                        throw new InvalidOperationException("Not connected to the server.");
                    }
                    return _connection.Fingerprint.ToString();
                }
            }
        }

        /// <summary>
        /// Exposes the live connection so other clients can reuse it; the setter adopts a
        /// connection the same way ReuseConnection does.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SecureShellConnection Connection
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_connection == null)
                    {
                        throw new InvalidOperationException("Not connected to the server.");
                    }
                    return _connection;
                }
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (!value.IsAuthenticated)
                {
                    throw new InvalidOperationException("Not authenticated to the server.");
                }

                UseConnection(value, null);
            }
        }
        #endregion
        #endregion

        #region SCP channel operations
        /// <summary>
        /// Rejects a null path, an empty path and any path containing one of the given characters.
        /// </summary>
        private static void ValidateRemotePathChars(string path, string paramName, char[] invalidChars)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            if (path.Length == 0)
            {
                throw new ArgumentException("Path cannot be empty.", paramName);
            }
            if (path.IndexOfAny(invalidChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
        }

        private static void ValidateRemotePath(string remotePath)
        {
            ValidateRemotePathChars(remotePath, "remotePath", InvalidRemoteNameChars);
        }

        /// <summary>
        /// Starts a remote scp process on a new session channel and wraps it in ScpChannel. Every
        /// caller holds _syncRoot here, since it reads _connection. The command is 'scp' with -t to
        /// receive or -f to send, -r for recursion and -p to keep times, followed by the quoted or
        /// escaped path.
        /// </summary>
        private ScpChannel OpenScpChannel(ScpDirection direction, string remotePath, bool recursive, bool preserveTimes, AsyncOperation asyncOp)
        {
            ValidateRemotePath(remotePath);
            EnsureAuthenticated();

            string command = "scp";
            switch (direction)
            {
                case ScpDirection.To:
                    command += " -t";
                    break;
                case ScpDirection.From:
                    command += " -f";
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (recursive)
            {
                command += " -r";
            }
            if (preserveTimes)
            {
                command += " -p";
            }

            // Paths with any SCP-reserved character, or with a space on a BitVise34 server, are
            // sent in double quotes with double quote, '$' and '`' escaped, so /tmp/a(1) gives scp
            // -t "/tmp/a(1)". Other paths are sent unquoted with those characters, ';' and spaces
            // backslash-escaped, so /tmp/my file gives scp -t /tmp/my\ file.
            if (remotePath.IndexOfAny(ScpInvalidPathChars) >= 0 ||
                (_serverBrand == SftpServerBrand.BitVise34 && remotePath.IndexOf(' ') != -1))
            {
                remotePath = remotePath.Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");
                command = command + " \"" + remotePath + "\"";
            }
            else
            {
                remotePath = remotePath.Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`").Replace(";", "\\;");
                remotePath = remotePath.Replace(" ", "\\ ");
                command = command + " " + remotePath;
            }

            // Fresh options from the configuration are applied before each session is opened.
            _connection.Options = _config.CreateOptions();
            SecureShellChannel channel = _connection.OpenSession();
            WriteTrace(TraceEventType.Information, TraceCategory.Info, "Executing '{0}'", command);
            channel.RequestExec(command);
            return new ScpChannel(this, channel, asyncOp);
        }

        /// <summary>
        /// Creates one remote directory by opening a recursive receive session on its parent and
        /// sending a Directory message and then EndDirectory, each acknowledged with Ok. It returns
        /// the final path segment, or '/' unchanged for the root, which needs no server call.
        /// </summary>
        internal string CreateDirectoryCore(string remotePath, ProgressFileItem item, AsyncOperation asyncOp)
        {
            if (remotePath.Length != 1 || remotePath[0] != '/')
            {
                remotePath = remotePath.TrimEnd('/');
                if (remotePath.Length == 0)
                {
                    throw new ArgumentException("Illegal characters in path.", "remotePath");
                }

                // Relative paths get a './' prefix so the split below always finds a '/'. For
                // example 'a/b/' becomes 'a/b', then './a/b', which gives parent './a' and name
                // 'b'.
                if (!remotePath.StartsWith("/", StringComparison.Ordinal))
                {
                    remotePath = "./" + remotePath;
                }

                int index = remotePath.LastIndexOf('/');
                string parentPath = remotePath.Substring(0, index);
                remotePath = remotePath.Substring(index + 1);
                // A top-level absolute path such as '/x' splits at index 0 into an empty parent,
                // which becomes '/'.
                if (parentPath.Length == 0)
                {
                    parentPath = "/";
                }
                if (remotePath.Length == 0)
                {
                    throw new ArgumentException("Illegal characters in path.", "remotePath");
                }

                try
                {
                    ScpChannel channel;
                    lock (_syncRoot)
                    {
                        channel = OpenScpChannel(ScpDirection.To, parentPath, true, false, asyncOp);
                    }

                    try
                    {
                        // The receiving scp first sends Ok to show it is ready.
                        ScpMessage response = channel.ReadResponse();
                        if (response.Command != ScpMessageType.Ok)
                        {
                            throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
                        }

                        // Directory message with mode 0755 and size 0 for the new name; the server
                        // creates the directory under the parent and acknowledges.
                        channel.SendCommand(new ScpMessage(ScpMessageType.Directory, DefaultDirectoryMode, 0, remotePath));
                        response = channel.ReadResponse();
                        if (response.Command != ScpMessageType.Ok)
                        {
                            throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
                        }

                        // EndDirectory closes the entry again, so nothing is written inside it.
                        channel.SendCommand(new ScpMessage(ScpMessageType.EndDirectory));
                        response = channel.ReadResponse();
                        if (response.Command != ScpMessageType.Ok)
                        {
                            throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
                        }
                    }
                    finally
                    {
                        if (channel != null)
                        {
                            channel.Close();
                        }
                    }
                }
                catch (SocketException ex)
                {
                    // Socket and SSH errors are logged and rethrown as they are, without closing
                    // the connection; reconnection is left to CreateDirectorySync.
                    throw ProcessException(ex);
                }
                catch (SecureShellException ex)
                {
                    throw ProcessException(ex);
                }
                catch (Exception ex)
                {
                    ProcessException(ex);
                    throw;
                }
            }

            return remotePath;
        }

        /// <summary>
        /// Downloads one file in source mode without recursion. After the opening acknowledgement
        /// it reads messages, acknowledging each one, until something other than Ok arrives; that
        /// must be a File message, whose data ScpChannel writes to outputStream. The returned count
        /// comes from ReceiveFile.
        /// </summary>
        internal long DownloadDataCore(bool forComparison, ProgressFileItem item, Stream outputStream, AsyncOperation asyncOp)
        {
            // The remote path comes from the progress item's source file info.
            string remotePath = item.SourceFileInfo.FullName;
            try
            {
                ScpChannel channel;
                lock (_syncRoot)
                {
                    channel = OpenScpChannel(ScpDirection.From, remotePath, false, false, asyncOp);
                }

                try
                {
                    channel.SendResponse(new ScpMessage(ScpMessageType.Ok), true);
                    ScpMessage message;
                    do
                    {
                        message = channel.ReadResponse();
                        channel.SendCommand(new ScpMessage(ScpMessageType.Ok));
                    } while (message.Command == ScpMessageType.Ok);

                    if (message.Command != ScpMessageType.File)
                    {
                        throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
                    }

                    return channel.ReceiveFile(asyncOp, ref remotePath, message, outputStream, item);
                }
                finally
                {
                    if (channel != null)
                    {
                        channel.Close();
                    }
                }
            }
            catch (SocketException ex)
            {
                throw ProcessException(ex);
            }
            catch (SecureShellException ex)
            {
                throw ProcessException(ex);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        /// <summary>
        /// Uploads one file in sink mode. The destination is split into a directory to run scp
        /// against and a file name to announce: '/home/u/f.txt' gives '/home/u/.' and 'f.txt', and
        /// 'f.txt' alone gives '.'. A trailing slash leaves an empty name and is rejected.
        /// </summary>
        internal long UploadDataCore(ProgressFileItem item, Stream sourceStream, AsyncOperation asyncOp)
        {
            string remotePath = item.DestinationFileInfo.FullName;
            string fullPath = remotePath;
            int index = remotePath.LastIndexOf('/');
            string fileName;
            if (index >= 0)
            {
                fileName = remotePath.Substring(index + 1);
                remotePath = remotePath.Substring(0, index) + "/.";
                if (fileName.Length == 0)
                {
                    throw new ArgumentException("File path was expected, but directory path was specified.", "remotePath");
                }
            }
            else
            {
                fileName = remotePath;
                remotePath = ".";
            }

            try
            {
                bool isWinSshd;
                ScpChannel channel;
                lock (_syncRoot)
                {
                    EnsureAuthenticated();
                    // On WinSSHD servers, detected from the identification string, the full file
                    // path becomes the scp target, and no EndDirectory is sent after the file.
                    isWinSshd = _connection.ServerIdentification.IndexOf("WinSSHD", StringComparison.Ordinal) >= 0;
                    if (isWinSshd)
                    {
                        remotePath = remotePath + "/" + fileName;
                    }
                    channel = OpenScpChannel(ScpDirection.To, remotePath, false, false, asyncOp);
                }

                try
                {
                    // The receiver's initial Ok must arrive before the file header and data are
                    // sent.
                    ScpMessage response = channel.ReadResponse();
                    if (response.Command != ScpMessageType.Ok)
                    {
                        throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
                    }

                    // SendFile sends the file under fileName, with fullPath passed alongside, and
                    // returns the byte count that becomes the result.
                    long length = channel.SendFile(asyncOp, fileName, fullPath, sourceStream, item);
                    if (!isWinSshd)
                    {
                        // Other servers receive an EndDirectory after the file, which must be
                        // acknowledged before the channel closes.
                        channel.SendCommand(new ScpMessage(ScpMessageType.EndDirectory));
                        response = channel.ReadResponse();
                        if (response.Command != ScpMessageType.Ok)
                        {
                            throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
                        }
                    }

                    return length;
                }
                finally
                {
                    if (channel != null)
                    {
                        channel.Close();
                    }
                }
            }
            catch (SocketException ex)
            {
                throw ProcessException(ex);
            }
            catch (SecureShellException ex)
            {
                throw ProcessException(ex);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }
        #endregion

        #region Exceptions
        /// <summary>
        /// Logs the error, closes the connection without a graceful disconnect, and returns an
        /// ScpException for the caller to throw.
        /// </summary>
        private Exception WrapException(SecureShellException exception, AsyncOperation asyncOp)
        {
            ProcessException(exception);
            CloseConnection(false, asyncOp);
            return new ScpException(exception);
        }

        /// <summary>
        /// Socket errors get a message from SocketFactoryHelper and the SocketError status.
        /// </summary>
        private Exception WrapException(SocketException exception, AsyncOperation asyncOp)
        {
            ProcessException(exception);
            CloseConnection(false, asyncOp);
            return new ScpException(SocketFactoryHelper.GetErrorMessage(exception), exception, ScpExceptionStatus.SocketError);
        }

        /// <summary>
        /// Central error hook. It logs the full exception when error tracing is enabled. If the
        /// object was disposed during the operation, any exception other than
        /// ObjectDisposedException is replaced by throwing an ScpException; otherwise the same
        /// exception is returned, so callers can write throw ProcessException(ex).
        /// </summary>
        protected internal override Exception ProcessException(Exception x)
        {
            if (XTrace.ShouldLog(TraceListenerManager, TraceEventType.Error))
            {
                WriteTrace(TraceEventType.Error, TraceCategory.Info, x.ToString(), new object[0]);
            }

            if (_state == RemoteFileSystemState.Disposed && !(x is ObjectDisposedException))
            {
                throw new ScpException("Scp object was disposed while an operation was in progress.", x, ScpExceptionStatus.OperationFailed);
            }

            return x;
        }
        #endregion

        #region Async Methods

        #region ChangePassword
        #region ChangePasswordCompleted
        [Description("Occurs after a ChangePasswordAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult> ChangePasswordCompleted
        {
            add { _changePasswordCompleted += value; }
            remove { _changePasswordCompleted -= value; }
        }

        protected virtual void OnChangePasswordCompleted(object sender,
            ExtendedAsyncCompletedEventArgs<SecureShellChangePasswordResult> e)
        {
            if (_changePasswordCompleted != null)
            {
                _changePasswordCompleted(sender, e);
            }
        }
        #endregion

        #region ChangePasswordAsync
        /// <summary>
        /// Queues ChangePassword, whose arguments ExecuteAsyncMethod reads as user name, old
        /// password and new password.
        /// </summary>
        public ExtendedAsyncResult<SecureShellChangePasswordResult> ChangePasswordAsync(string userName, string oldPassword,
            string newPassword, ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult> callback, object userState)
        {
            return AsyncHelper.Start<SecureShellChangePasswordResult>(this, callback, userState,
                ExecuteAsyncMethod, (int)AsyncMethod.ChangePassword, userName, oldPassword, newPassword);
        }

        public ExtendedAsyncResult<SecureShellChangePasswordResult> ChangePasswordAsync(string userName, string oldPassword,
            string newPassword, object userState)
        {
            return ChangePasswordAsync(userName, oldPassword, newPassword,
                new ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult>(
                OnChangePasswordCompleted), userState);
        }

        public ExtendedAsyncResult<SecureShellChangePasswordResult> ChangePasswordAsync(string userName, string oldPassword,
            string newPassword)
        {
            return ChangePasswordAsync(userName, oldPassword, newPassword,
                new ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult>(
                OnChangePasswordCompleted), null);
        }
        #endregion
        #endregion

        #region Authenticate
        #region AuthenticateCompleted
        [Description("Occurs after a AuthenticateAsync operation completes.")]
        public event AsyncCompletedEventHandler AuthenticateCompleted
        {
            add { _authenticateCompleted += value; }
            remove { _authenticateCompleted -= value; }
        }

        protected virtual void OnAuthenticateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_authenticateCompleted != null)
            {
                _authenticateCompleted(sender, e);
            }
        }
        #endregion

        #region AuthenticateAsync
        /// <summary>
        /// Validates the credentials at once, then queues AuthenticateGssApi.
        /// </summary>
        public ExtendedAsyncResult AuthenticateAsync(SecureShellGssApiCredentials credentials, AsyncCompletedEventHandler callback, object userState)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }

            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod, (int)AsyncMethod.AuthenticateGssApi, credentials);
        }

        public ExtendedAsyncResult AuthenticateAsync(SecureShellGssApiCredentials credentials, object userState)
        {
            return AuthenticateAsync(credentials, new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(SecureShellGssApiCredentials credentials)
        {
            return AuthenticateAsync(credentials, new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        /// <summary>
        /// Validates like the synchronous form and queues Authenticate with the four-slot order of
        /// user, password, key and handler that ExecuteAsyncMethod casts.
        /// </summary>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler,
            AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }

            if (keyboardInteractiveAuthenticationHandler == null)
            {
                throw new ArgumentNullException("keyboardInteractiveAuthenticationHandler");
            }

            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod, (int)AsyncMethod.Authenticate, userName, password, null, keyboardInteractiveAuthenticationHandler);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler,
            object userState)
        {
            return AuthenticateAsync(userName, password, keyboardInteractiveAuthenticationHandler,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
        {
            return AuthenticateAsync(userName, password, keyboardInteractiveAuthenticationHandler,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler,
            AsyncCompletedEventHandler callback, object userState)
        {
            return AuthenticateAsync(userName, (string)null, keyboardInteractiveAuthenticationHandler, callback, userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler,
            object userState)
        {
            return AuthenticateAsync(userName, keyboardInteractiveAuthenticationHandler,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveAuthenticationHandler)
        {
            return AuthenticateAsync(userName, keyboardInteractiveAuthenticationHandler,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        /// <summary>
        /// Key object variant: at least one of password and key is required before the call is
        /// queued.
        /// </summary>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, SecureShellPrivateKey privateKey,
            AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKey == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod, (int)AsyncMethod.Authenticate, userName, password, privateKey, null);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, SecureShellPrivateKey privateKey,
            object userState)
        {
            return AuthenticateAsync(userName, password, privateKey,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, SecureShellPrivateKey privateKey)
        {
            return AuthenticateAsync(userName, password, privateKey,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        /// <summary>
        /// Requires a key object and queues a key-only login in the same four-slot order.
        /// </summary>
        public ExtendedAsyncResult AuthenticateAsync(string userName, SecureShellPrivateKey privateKey,
            AsyncCompletedEventHandler callback, object userState)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }

            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod, (int)AsyncMethod.Authenticate, userName, null, privateKey, null);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, SecureShellPrivateKey privateKey, object userState)
        {
            return AuthenticateAsync(userName, privateKey,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, SecureShellPrivateKey privateKey)
        {
            return AuthenticateAsync(userName, privateKey,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        /// <summary>
        /// Checks the arguments, wraps the key file path and passphrase in a SecureShellPrivateKey,
        /// and defers to the key-object overload.
        /// </summary>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, string privateKeyFilePath,
            string passphrase, AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKeyFilePath == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            return AuthenticateAsync(userName, password, new SecureShellPrivateKey(privateKeyFilePath, passphrase),
                callback, userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, string privateKeyFilePath,
            string passphrase, object userState)
        {
            return AuthenticateAsync(userName, password, privateKeyFilePath, passphrase,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, string privateKeyFilePath,
            string passphrase)
        {
            return AuthenticateAsync(userName, password, privateKeyFilePath, passphrase,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }

        /// <summary>
        /// Stream counterpart: checks the arguments, wraps the stream and passphrase in a
        /// SecureShellPrivateKey, and defers to the key-object overload.
        /// </summary>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, Stream privateKeyStream,
            string passphrase, AsyncCompletedEventHandler callback, object userState)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("Argument cannot be empty.", "userName");
            }
            if (password == null && privateKeyStream == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }

            return AuthenticateAsync(userName, password, new SecureShellPrivateKey(privateKeyStream, passphrase),
                callback, userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, Stream privateKeyStream,
            string passphrase, object userState)
        {
            return AuthenticateAsync(userName, password, privateKeyStream, passphrase,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, Stream privateKeyStream,
            string passphrase)
        {
            return AuthenticateAsync(userName, password, privateKeyStream, passphrase,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }



        /// <summary>
        /// Password-only async login; a null password throws before anything is queued.
        /// </summary>
        public ExtendedAsyncResult AuthenticateAsync(string userName, string password,
            AsyncCompletedEventHandler callback, object userState)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod, (int)AsyncMethod.Authenticate, userName, password, null, null);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password, object userState)
        {
            return AuthenticateAsync(userName, password,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), userState);
        }

        public ExtendedAsyncResult AuthenticateAsync(string userName, string password)
        {
            return AuthenticateAsync(userName, password,
                new AsyncCompletedEventHandler(OnAuthenticateCompleted), null);
        }
        #endregion
        #endregion

        #region Connect
        #region ConnectCompleted
        [Description("Occurs after a ConnectAsync operation completes.")]
        public event AsyncCompletedEventHandler ConnectCompleted
        {
            add { _connectCompleted += value; }
            remove { _connectCompleted -= value; }
        }

        protected virtual void OnConnectCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_connectCompleted != null)
            {
                _connectCompleted(sender, e);
            }
        }
        #endregion

        #region ConnectAsync
        /// <summary>
        /// Validates and trims the host on the calling thread; the queued Connect always uses the
        /// component's ScpConfig.
        /// </summary>
        public ExtendedAsyncResult ConnectAsync(string serverName, int serverPort, AsyncCompletedEventHandler
            callback, object userState)
        {
            ValidateServerArguments(ref serverName, serverPort);
            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod, (int)AsyncMethod.Connect, serverName, serverPort);
        }

        public ExtendedAsyncResult ConnectAsync(string serverName, int serverPort, object userState)
        {
            return ConnectAsync(serverName, serverPort, new AsyncCompletedEventHandler(OnConnectCompleted), userState);
        }

        public ExtendedAsyncResult ConnectAsync(string serverName, int serverPort)
        {
            return ConnectAsync(serverName, serverPort, new AsyncCompletedEventHandler(OnConnectCompleted), null);
        }
        #endregion
        #endregion

        #region Disconnect
        #region DisconnectCompleted
        [Description("Occurs after a DisconnectAsync operation completes.")]
        public event AsyncCompletedEventHandler DisconnectCompleted
        {
            add { _disconnectCompleted += value; }
            remove { _disconnectCompleted -= value; }
        }

        protected virtual void OnDisconnectCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_disconnectCompleted != null)
            {
                _disconnectCompleted(sender, e);
            }
        }
        #endregion

        #region DisconnectAsync
        /// <summary>
        /// Queues DisconnectCore, which takes the lock and closes gracefully.
        /// </summary>
        public ExtendedAsyncResult DisconnectAsync(AsyncCompletedEventHandler callback,
            object userState)
        {
            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod, (int)AsyncMethod.Disconnect);
        }

        public ExtendedAsyncResult DisconnectAsync(object userState)
        {
            return DisconnectAsync(new AsyncCompletedEventHandler(OnDisconnectCompleted), userState);
        }

        public ExtendedAsyncResult DisconnectAsync()
        {
            return DisconnectAsync(new AsyncCompletedEventHandler(OnDisconnectCompleted), null);
        }
        #endregion
        #endregion

        #region ReuseConnectionAsync
        #region ReuseConnectionCompleted
        [Description("Occurs after a ReuseConnectionAsync operation completes.")]
        public event AsyncCompletedEventHandler ReuseConnectionCompleted
        {
            add { _reuseConnectionCompleted += value; }
            remove { _reuseConnectionCompleted -= value; }
        }

        protected virtual void OnReuseConnectionCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (_reuseConnectionCompleted != null)
            {
                _reuseConnectionCompleted(sender, e);
            }
        }
        #endregion

        #region ReuseConnectionAsync methods
        /// <summary>
        /// Queues UseConnection for the given connection.
        /// </summary>
        public ExtendedAsyncResult ReuseConnectionAsync(SecureShellConnection connection,
        AsyncCompletedEventHandler callback, object userState)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            return AsyncHelper.Start(this, callback, userState, ExecuteAsyncMethod,
                (int)AsyncMethod.ReuseConnection, connection);
        }

        public ExtendedAsyncResult ReuseConnectionAsync(SecureShellConnection connection,
            object userState)
        {
            return ReuseConnectionAsync(connection, new AsyncCompletedEventHandler(
                OnReuseConnectionCompleted), userState);
        }

        public ExtendedAsyncResult ReuseConnectionAsync(SecureShellConnection connection)
        {
            return ReuseConnectionAsync(connection, new AsyncCompletedEventHandler(
                OnReuseConnectionCompleted), null);
        }

        /// <summary>
        /// Checks that the other client is authenticated, then queues adoption of its connection.
        /// </summary>
        public ExtendedAsyncResult ReuseConnectionAsync(ISecureShellClient sshClient, AsyncCompletedEventHandler
            callback, object userState)
        {
            if (sshClient == null)
            {
                throw new ArgumentNullException("sshClient");
            }

            if (!sshClient.IsAuthenticated)
            {
                throw new InvalidOperationException("Not authenticated to the server.");
            }

            return ReuseConnectionAsync(sshClient.Connection, callback, userState);
        }

        public ExtendedAsyncResult ReuseConnectionAsync(ISecureShellClient sshClient, object userState)
        {
            return ReuseConnectionAsync(sshClient, new AsyncCompletedEventHandler(
                OnReuseConnectionCompleted), userState);
        }

        public ExtendedAsyncResult ReuseConnectionAsync(ISecureShellClient sshClient)
        {
            return ReuseConnectionAsync(sshClient, new AsyncCompletedEventHandler(
                OnReuseConnectionCompleted), null);
        }
        #endregion
        #endregion
        #endregion

        #region Scp Events members
        #region Banner
        [Description("Occurs when a banner message is received from the server.")]
        public event EventHandler<BannerEventArgs> Banner
        {
            add { _banner += value; }
            remove { _banner -= value; }
        }

        /// <summary>
        /// Re-raises the connection's banner with this object as sender.
        /// </summary>
        protected virtual void OnBanner(object sender, BannerEventArgs e)
        {
            if (_banner != null)
            {
                _banner(this, e);
            }
        }
        #endregion

        #region HostKeyVerifying
        [Description("Occurs when a fingerprint is received from the server and needs to be validated.")]
        public event EventHandler<HostKeyVerifyingEventArgs> HostKeyVerifying
        {
            add { _hostKeyVerifying += value; }
            remove { _hostKeyVerifying -= value; }
        }

        /// <summary>
        /// Copies the delegate to a local first, so the check and the call use the same handler
        /// list.
        /// </summary>
        protected virtual void OnHostKeyVerifying(object sender, HostKeyVerifyingEventArgs e)
        {
            EventHandler<HostKeyVerifyingEventArgs> handler = _hostKeyVerifying;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region KeyboardInteractiveAuthentication
        [Description("Occurs when an authentication request is received from the server that cannot be answered programatically.")]
        public event KeyboardInteractiveAuthenticationEventHandler KeyboardInteractiveAuthentication
        {
            add { _keyboardInteractiveAuthentication += value; }
            remove { _keyboardInteractiveAuthentication -= value; }
        }

        /// <summary>
        /// With no handler subscribed, the prompt is answered by calling Ignore on the args.
        /// </summary>
        protected virtual void OnKeyboardInteractiveAuthentication(object sender, KeyboardInteractiveAuthenticationEventArgs e)
        {
            KeyboardInteractiveAuthenticationEventHandler handler = _keyboardInteractiveAuthentication;
            if (handler != null)
            {
                handler(this, e);
                return;
            }
            e.Ignore();
        }
        #endregion

        #region PasswordChangeRequest
        [Description("Occurs when user's password need to be changed.")]
        public event EventHandler<PasswordChangeRequestEventArgs> PasswordChangeRequest
        {
            add { _passwordChangeRequest += value; }
            remove { _passwordChangeRequest -= value; }
        }

        protected virtual void OnPasswordChangeRequest(object sender, PasswordChangeRequestEventArgs e)
        {
            if (_passwordChangeRequest != null)
            {
                _passwordChangeRequest(this, e);
            }
        }
        #endregion

        #region CommandResponse

        [Description("Occurs when a command has been sent to or a response has been received from the server.")]
        public event EventHandler<CommandResponseEventArgs> CommandResponse
        {
            add { _commandResponse += value; }
            remove { _commandResponse -= value; }
        }

        /// <summary>
        /// Raised through AsyncHelper.RaiseEvent, like the reconnection events.
        /// </summary>
        protected internal virtual void OnCommandResponse(CommandResponseEventArgs e)
        {
            AsyncHelper.RaiseEvent<CommandResponseEventArgs>(_commandResponse, this, e);
        }
        #endregion

        #region StateChanged
        [Description("Occurs when the state of the Sftp object is changed.")]
        public event EventHandler<RemoteFileSystemStateChangedEventArgs> StateChanged
        {
            add { _stateChanged += value; }
            remove { _stateChanged -= value; }
        }

        /// <summary>
        /// Called from SetState with the old and new states.
        /// </summary>
        protected virtual void OnStateChanged(RemoteFileSystemStateChangedEventArgs e)
        {
            AsyncHelper.RaiseEvent<RemoteFileSystemStateChangedEventArgs>(_stateChanged, this, e);
        }
        #endregion
        #endregion

        #region Proxy
        /// <summary>
        /// Reading creates a WebProxyEx as the socket factory on first use, so settings can be
        /// filled in place. If a factory of another type was set through SetSocketFactory, the
        /// getter returns null; the setter refuses null.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public WebProxyEx Proxy
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_socketFactory == null)
                    {
                        _socketFactory = new WebProxyEx();
                    }

                    return _socketFactory as WebProxyEx;
                }
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                lock (_syncRoot)
                {
                    _socketFactory = value;
                }
            }
        }
        #endregion Proxy

        #region FileSystem
        /// <summary>
        /// Connects through ConnectIfRequired with the given parameter arrays when a transfer needs
        /// it, and remembers whether it did.
        /// </summary>
        protected internal override void EnsureFileSystem(FileSystem fileSystem, object[] conn, object[] authn)
        {
            // remember whether the connection was opened here so that it can be closed after the transfer
            _autoDisconnect = ConnectIfRequired(this, conn, authn);
        }

        /// <summary>
        /// After the base bookkeeping, once LoopsTotal reaches 0 a connection opened by
        /// EnsureFileSystem is closed with any errors ignored, and the flag is cleared so a later
        /// transfer decides again.
        /// </summary>
        internal override void EndTransfer(TransferTask task, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            base.EndTransfer(task, statistics, asyncOp);
            // all data has been transferred, it's the last call
            if (LoopsTotal == 0)
            {
                // disconnect automatically
                if (_autoDisconnect && IsConnected)
                {
                    try { Disconnect(); }
                    catch { }
                }

                _autoDisconnect = false;
            }
        }
        #endregion

        #region Delegations
        /// <summary>
        /// Ids passed through AsyncHelper.Start to ExecuteAsyncMethod; each Start call's argument
        /// order must match the casts in the matching case.
        /// </summary>
        private enum AsyncMethod
        {
            ChangePassword = 0x00,
            Authenticate = 0x01,
            AuthenticateGssApi = 0x02,
            Connect = 0x03,
            Disconnect = 0x04,
            ReuseConnection = 0x05,
            KeepAlive = 0x06,
            UploadFile = 0x07,
            UploadStream = 0x08,
            DownloadFile = 0x09,
            DownloadStream = 0x0a,
            DownloadDirectory = 0x0b
        };

        /// <summary>
        /// Runs a queued operation on the target Scp. Cases for methods without a result break out
        /// and return null, the others return their result, and an unknown id throws
        /// ArgumentException.
        /// </summary>
        private static object ExecuteAsyncMethod(object target, AsyncOperation asyncOp, int methodId, params object[] args)
        {
            Scp scp = (Scp)target;
            switch ((AsyncMethod)methodId)
            {
                case AsyncMethod.ChangePassword:
                    return scp.ChangePassword((string)args[0], (string)args[1], (string)args[2]);
                case AsyncMethod.Authenticate:
                    scp.AuthenticateCore((string)args[0], (string)args[1],
                        (SecureShellPrivateKey)args[2], (KeyboardInteractiveAuthenticationEventHandler)args[3], asyncOp);
                    break;
                case AsyncMethod.AuthenticateGssApi:
                    scp.AuthenticateCore((SecureShellGssApiCredentials)args[0], asyncOp);
                    break;
                case AsyncMethod.Connect:
                    scp.ConnectCore((string)args[0], (int)args[1], scp._config, asyncOp);
                    break;
                case AsyncMethod.Disconnect:
                    scp.DisconnectCore(asyncOp);
                    break;
                case AsyncMethod.ReuseConnection:
                    scp.UseConnection((SecureShellConnection)args[0], asyncOp);
                    break;
                case AsyncMethod.KeepAlive:
                    scp.KeepAliveWithRetry(asyncOp);
                    break;
                case AsyncMethod.UploadFile:
                    // Upload arguments arrive as remote path, local path, remote offset, local
                    // offset and length, and are reordered into a disk-to-Scp copy with the local
                    // file as source.
                    return new DiskFileSystem().CopyToSync(null, (string)args[1], (long)args[3],
                        scp, null, (string)args[0], (long)args[2], (long)args[4], asyncOp);
                case AsyncMethod.UploadStream:
                    return CopyStreamToFileSystem((Stream)args[1], 0, scp, null, (string)args[0], (long)args[2], (long)args[3], asyncOp);
                case AsyncMethod.DownloadFile:
                    return scp.CopyToSync(null, (string)args[0], (long)args[2],
                        new DiskFileSystem(), null, (string)args[1], (long)args[3], (long)args[4], asyncOp);
                case AsyncMethod.DownloadStream:
                    return scp.CopyToSync(null, (string)args[0], (Stream)args[1],
                        (long)args[2], (long)args[3], asyncOp);
                case AsyncMethod.DownloadDirectory:
                    return scp.DownloadDirectoryCore((string)args[0], (string)args[1], asyncOp);
                default:
                    throw new ArgumentException(
                        string.Format("Unexpected async method id: {0} of {1}.",
                        methodId, ComponentName));
            }
            return null;
        }
        #endregion
    }
}
