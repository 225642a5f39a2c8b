/*
 * Implements a designer-friendly SFTP client component whose public operations queue work through
 * AsyncHelper.BeginExecute with a CommandType and its arguments, then report back through
 * OnAsyncComplete and a caller callback or an On...Completed raiser that fires the matching event.
 * The field c_J holds the remote file-system state that IsBusy and GetConnectionState read, while
 * c_Y7E and c_JFL back IsConnected and IsAuthenticated. Reconnection limits, path normalization
 * and trace routing are plain settings, and trace changes are forwarded to the connection object
 * c_HRD when one exists. MultiPartDownload splits one remote file into byte ranges, opens a local
 * write stream per range and runs each range on its own thread, sharing one
 * MultiPartDownloadState.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ComponentPro.Diagnostics;
using ComponentPro.IO;
using ComponentPro.Net;

namespace ComponentPro.Net
{
    [ToolboxItem(true)]
    [Description("Sftp provides secure file system access over an SSH channel.")]
    [ToolboxBitmap(typeof(Sftp), "Sftp.bmp")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public partial class Sftp : FileSystem, IRemoteFileSystem, IDisposable, ITraceSource, ISecureShellClient
    {
        /// <summary>
        /// Used as the object name of the ObjectDisposedException that GetConnectionState returns
        /// once the state is Disposed.
        /// </summary>
        internal const string c_YTA = "Sftp";

        /// <summary>
        /// Port 22 is the well-known SSH port that SFTP runs over.
        /// </summary>
        public const int DefaultPort = 22;

        /// <summary>
        /// Read by IsBusy and GetConnectionState: Ready, Disconnected and Disposed count as idle,
        /// and any other value counts as busy.
        /// </summary>
        RemoteFileSystemState c_J;
        
        /// <summary>
        /// Backing delegates for the public completion events; the explicit add and remove
        /// accessors combine handlers into these fields, and the On... methods read them.
        /// </summary>
        AsyncCompletedEventHandler keepAliveCompleted;
        ExtendedAsyncCompletedEventHandler<TimeSpan> getServerTimeDifferenceCompleted;
        ExtendedAsyncCompletedEventHandler<Stream> getDownloadStreamCompleted;
        ExtendedAsyncCompletedEventHandler<Stream> getUploadStreamCompleted;

        /// <summary>
        /// Returned unchanged by ServerPort, UserName and ServerName respectively.
        /// </summary>
        int c_SFD;
        string c_TFD;
        string c_RFD;
        ExtendedAsyncCompletedEventHandler<string[]> listRawNameCompleted;
        /// <summary>
        /// Backing store for AsciiFileSearchConditions; the array is kept as given, without copying
        /// or validation.
        /// </summary>
        SearchCondition[] c_ZVM;
        /// <summary>
        /// Backing store for ReconnectionMaxRetries; the setter keeps it within 0 to 100, and 0 is
        /// described as disabling reconnection.
        /// </summary>
        int c_AWM;
        /// <summary>
        /// Backing store for ReconnectionFailureDelay, in milliseconds; it starts at 5000 to match
        /// the DefaultValue attribute on the property.
        /// </summary>
        int c_BWM = 5000; //5 seconds

        /// <summary>
        /// Holds Environment.TickCount from RecordConnectionTime; TickCount wraps after about 24.9
        /// days, so elapsed time should be taken by subtraction rather than by ordering two values.
        /// </summary>
        int _lastConnectionRequestTimestamp;

        //No hashtable here for performance
        EventHandler<ReconnectionErrorCheckingEventArgs> reconnectionErrorChecking;
        EventHandler<ReconnectingEventArgs> reconnecting;
        EventHandler<ReconnectedEventArgs> reconnected;

        ExtendedAsyncCompletedEventHandler<long> ki;
        ExtendedAsyncCompletedEventHandler<long> kk;
        ExtendedAsyncCompletedEventHandler<long> kj;
        ExtendedAsyncCompletedEventHandler<long> kl;
        ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> kn;
        ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> km;

        SecureShellChannel c_PTD;
        SftpSubsystem c_JFL;
        /// <summary>
        /// Returned as is by IsConnected; that property reports this flag without probing the
        /// socket.
        /// </summary>
        bool c_Y7E;
        bool authenticated;
        /// <summary>
        /// Set only through SetSocketFactory, under the c_Q lock.
        /// </summary>
        ISocketFactory c_K0D;
        uint messageSendingSequenceNumber;
        /// <summary>
        /// Starts with no value, the same as an uninitialized int? such as c_GBL.
        /// </summary>
        int? c_JBL = new int?();
        int? c_GBL;
        int messageReceiveSequenceNumber;
        int messageCount;
        bool resumedConnection;
        string _serverVersion;
        SftpServerBrand c_D0W;
        RemoteServerOs c_X0M;
        /// <summary>
        /// When not null, receives the trace source and trace listeners whenever those properties
        /// are set.
        /// </summary>
        SecureShellConnection c_HRD;
        ISocket c_EKD;
        ISocket c_C0W;
        FileTransferType c_B3W;

        /// <summary>
        /// Lock object taken by SetSocketFactory while it swaps the socket factory.
        /// </summary>
        object c_Q = new object();

        /// <summary>
        /// Integer millisecond value with an initial 60 seconds.
        /// </summary>
        int c_RKD = 60000; //60 seconds
        SftpConfig c_R7E;
        
        ExtendedAsyncCompletedEventHandler<string> getUniqueIdCompleted;
        ExtendedAsyncCompletedEventHandler<SecureShellChangePasswordResult> kp;
        AsyncCompletedEventHandler kr;
        AsyncCompletedEventHandler ks;
        AsyncCompletedEventHandler kq;
        AsyncCompletedEventHandler kt;

        EventHandler<BannerEventArgs> ku;
        EventHandler<HostKeyVerifyingEventArgs> kv;
        KeyboardInteractiveAuthenticationEventHandler kw;
        EventHandler<PasswordChangeRequestEventArgs> kx;
        EventHandler<CommandResponseEventArgs> ky;

        EventHandler<RemoteFileSystemStateChangedEventArgs> kz;

        bool _changePasswordRequested;
        AsyncCompletedEventHandler readyForOperation;

        ExtendedAsyncCompletedEventHandler<Stream> lb;
        AsyncCompletedEventHandler lc;
        ExtendedAsyncCompletedEventHandler<string> ld;
        EventHandler<SftpListItemReceivedEventArgs> le;

        object[] c_BXM;

        object[] c_CXM;

        ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> lf;

        /// <summary>
        /// Initial feature mask; PathNormalization sets and clears only the
        /// RequirePathNormalization bit, so the other flags stay as listed here.
        /// </summary>
        FileSystemFeatures _permittedFeaturesMask = FileSystemFeatures.ReconnectAfterCancel |
                                   FileSystemFeatures.ListDirectory |
                                   FileSystemFeatures.CopyFileFromAnotherFileSystem |
                                   FileSystemFeatures.CopyFileToAnotherFileSystem |
                                   FileSystemFeatures.ResolveSymlink |
                                   FileSystemFeatures.ResumeCopyFrom |
                                   FileSystemFeatures.ResumeCopyTo |
                                   FileSystemFeatures.RequirePathNormalization |
                                   FileSystemFeatures.MultipleOperationOnSingleInstance;

        /// <summary>
        /// Calls Initialize before assigning the default trace manager, so the TraceListenerManager
        /// setter runs on an initialized instance.
        /// </summary>
        public Sftp()
        {
            Initialize();
            TraceListenerManager = Diagnostics.XTrace.Default;
        }

        /// <summary>
        /// The null check comes first, so a bad argument throws before Initialize runs; the
        /// instance adds itself to the container last, once it is fully set up.
        /// </summary>
        public Sftp(IContainer container)
        {
            if (container == null) throw new ArgumentNullException("container");

            Initialize();
            TraceListenerManager = Diagnostics.XTrace.Default;
            container.Add(this);
        }

        /// <summary>
        /// A field initializer, so it is assigned before either constructor body runs.
        /// </summary>
        Encoding c_VEC = EncodingUtil.DefaultEncoding;

        /// <summary>
        /// The lock serializes swaps of the factory with any other code locking c_Q; a null factory
        /// is stored as given.
        /// </summary>
        public void SetSocketFactory(ISocketFactory factory)
        {
            lock (c_Q)
            {
                c_K0D = factory;
            }
        }

        public override string ToString()
        {
            // Text combines UniqueId and ThreadId, for example to tell instances apart in trace
            // output.
            return string.Format("Sftp: {0}, Thread Id: {1}", UniqueId, ThreadId);
        }

        [Description("Occurs when an asynchronous KeepAliveAsync operation completes.")]
        public event AsyncCompletedEventHandler KeepAliveCompleted
        { add { keepAliveCompleted += value; } remove { keepAliveCompleted -= value; } }

        /// <summary>
        /// The handler is copied to a local first, so a handler removed on another thread between
        /// the null check and the call cannot cause a NullReferenceException; the other
        /// On...Completed raisers follow the same pattern.
        /// </summary>
        protected virtual void OnKeepAliveCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            AsyncCompletedEventHandler h = keepAliveCompleted;
            if (h != null)
                h(sender, e);
        }

        /// <summary>
        /// Queues a SystemCommand with no arguments; the returned ExtendedAsyncResult tracks it,
        /// and the callback receives the completion once OnAsyncComplete runs.
        /// </summary>
        public ExtendedAsyncResult KeepAliveAsync(AsyncCompletedEventHandler callback, object userState)
        {
            return AsyncHelper.BeginExecute(this, callback, userState, OnAsyncComplete, 
                    CommandType.SystemCommand);

        }

        /// <summary>
        /// Overloads without a callback pass OnKeepAliveCompleted, so completion reaches
        /// subscribers of KeepAliveCompleted instead of a private callback.
        /// </summary>
        public ExtendedAsyncResult KeepAliveAsync(object userState)
        {
            return KeepAliveAsync(OnKeepAliveCompleted, userState);
        }

        public ExtendedAsyncResult KeepAliveAsync()
        {
            return KeepAliveAsync(OnKeepAliveCompleted, null);
        }

        [Description("Occurs when an asynchronous GetServerTimeDifference operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<TimeSpan> GetServerTimeDifferenceCompleted
        { add { getServerTimeDifferenceCompleted += value; } remove { getServerTimeDifferenceCompleted -= value; } }

        protected virtual void OnGetServerTimeDifferenceCompleted(Object sender, ExtendedAsyncCompletedEventArgs<TimeSpan> e)
        {
            ExtendedAsyncCompletedEventHandler<TimeSpan> h = getServerTimeDifferenceCompleted;
            if (h != null)
                h(sender, e);
        }

        /// <summary>
        /// Queued as a SpecialCommand; the TimeSpan result arrives through
        /// ExtendedAsyncCompletedEventArgs&lt;TimeSpan&gt;.
        /// </summary>
        public ExtendedAsyncResult<TimeSpan> GetServerTimeDifferenceAsync(ExtendedAsyncCompletedEventHandler<TimeSpan> callback, object userToken)
        {
            return AsyncHelper.BeginExecute<TimeSpan>(this, callback, userToken, OnAsyncComplete, 
                CommandType.SpecialCommand);
        }

        public ExtendedAsyncResult<TimeSpan> GetServerTimeDifferenceAsync(object userToken)
        {
            return GetServerTimeDifferenceAsync(OnGetServerTimeDifferenceCompleted, userToken);
        }

        public ExtendedAsyncResult<TimeSpan> GetServerTimeDifferenceAsync()
        {
            return GetServerTimeDifferenceAsync(OnGetServerTimeDifferenceCompleted, null);
        }

        [Description("Occurs when an asynchronous GetDownloadStreamAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<Stream> GetDownloadStreamCompleted
        { add { getDownloadStreamCompleted += value; } remove { getDownloadStreamCompleted -= value; } }

        protected virtual void OnGetDownloadStreamCompleted(Object sender, ExtendedAsyncCompletedEventArgs<Stream> e)
        {
            ExtendedAsyncCompletedEventHandler<Stream> h = getDownloadStreamCompleted;
            if (h != null)
                h(sender, e);
        }

        /// <summary>
        /// Path and seek arguments are checked on the calling thread before queuing, so invalid
        /// input throws to the caller instead of showing up as an error in the completion event.
        /// </summary>
        public ExtendedAsyncResult<Stream> GetDownloadStreamAsync(string remotePath, SeekOrigin origin, long offset, ExtendedAsyncCompletedEventHandler<Stream> callback, object userState)
        {//validate parameter
            ValidatePath(remotePath, "remotePath");
            StreamUtil.CheckArguments(origin, offset, "offset");

            return AsyncHelper.BeginExecute<Stream>(this, callback, userState, OnAsyncComplete, 
                CommandType.Download, remotePath, origin, offset);
        }

        public ExtendedAsyncResult<Stream> GetDownloadStreamAsync(string remotePath, SeekOrigin origin, long offset, object userState)
        {
            return GetDownloadStreamAsync(remotePath, origin, offset, OnGetDownloadStreamCompleted, userState);
        }

        public ExtendedAsyncResult<Stream> GetDownloadStreamAsync(string remotePath, SeekOrigin origin, long offset)
        {
            return GetDownloadStreamAsync(remotePath, origin, offset, OnGetDownloadStreamCompleted, null);
        }

        /// <summary>
        /// Overloads without origin or offset read from the start of the file, SeekOrigin.Begin
        /// with offset 0.
        /// </summary>
        public ExtendedAsyncResult<Stream> GetDownloadStreamAsync(string remotePath, ExtendedAsyncCompletedEventHandler<Stream> callback, object userState)
        {
            return GetDownloadStreamAsync(remotePath, SeekOrigin.Begin, 0, callback, userState);
        }

        public ExtendedAsyncResult<Stream> GetDownloadStreamAsync(string remotePath, object userState)
        {
            return GetDownloadStreamAsync(remotePath, OnGetDownloadStreamCompleted, userState);
        }

        public ExtendedAsyncResult<Stream> GetDownloadStreamAsync(string remotePath)
        {
            return GetDownloadStreamAsync(remotePath, OnGetDownloadStreamCompleted, null);
        }

        [Description("Occurs when an asynchronous GetUploadStreamAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<Stream> GetUploadStreamCompleted
        { add { getUploadStreamCompleted += value; } remove { getUploadStreamCompleted -= value; } }

        protected virtual void OnGetUploadStreamCompleted(Object sender, ExtendedAsyncCompletedEventArgs<Stream> e)
        {
            ExtendedAsyncCompletedEventHandler<Stream> h = getUploadStreamCompleted;
            if (h != null)
                h(sender, e);
        }

        /// <summary>
        /// Here only the path is validated before queuing; origin and offset go straight into the
        /// Upload command arguments.
        /// </summary>
        public ExtendedAsyncResult<Stream> GetUploadStreamAsync(string remotePath, SeekOrigin origin, long offset, ExtendedAsyncCompletedEventHandler<Stream> callback, object userState)
        {//validate parameter
            ValidatePath(remotePath, "remotePath");

            return AsyncHelper.BeginExecute<Stream>(this, callback, userState, OnAsyncComplete,
                CommandType.Upload, remotePath, origin, offset);
        }

        public ExtendedAsyncResult<Stream> GetUploadStreamAsync(string remotePath, SeekOrigin origin, long offset, object userState)
        {
            return GetUploadStreamAsync(remotePath, origin, offset, OnGetUploadStreamCompleted, userState);
        }

        public ExtendedAsyncResult<Stream> GetUploadStreamAsync(string remotePath, SeekOrigin origin, long offset)
        {
            return GetUploadStreamAsync(remotePath, origin, offset, OnGetUploadStreamCompleted, null);
        }

        public ExtendedAsyncResult<Stream> GetUploadStreamAsync(string remotePath, ExtendedAsyncCompletedEventHandler<Stream> callback, object userState)
        {

            // Defaults to SeekOrigin.Begin with offset 0, the same default the download overloads
            // use.
            return GetUploadStreamAsync(remotePath, SeekOrigin.Begin, 0, callback, userState);
        }

        public ExtendedAsyncResult<Stream> GetUploadStreamAsync(string remotePath, object userState)
        {
            return GetUploadStreamAsync(remotePath, OnGetUploadStreamCompleted, userState);
        }

        public ExtendedAsyncResult<Stream> GetUploadStreamAsync(string remotePath)
        {
            return GetUploadStreamAsync(remotePath, OnGetUploadStreamCompleted, null);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsBusy
        {
            // True for any state other than Ready, Disconnected or Disposed, for example while a
            // command is running or a connection is being set up.
            get { return c_J != RemoteFileSystemState.Ready && c_J != RemoteFileSystemState.Disconnected && c_J != RemoteFileSystemState.Disposed; }
        }

        /// <summary>
        /// Returns an exception object instead of throwing; out values start as false and 0, so
        /// every early return reports not connected with no native code.
        /// </summary>
        public Exception GetConnectionState(out bool connected, out int nativeErrorCode)
        {
            connected = false;
            nativeErrorCode = 0;
            // A disposed instance returns ObjectDisposedException and does not touch the socket.
            if (c_J == RemoteFileSystemState.Disposed) return new ObjectDisposedException(c_YTA);

            // If the flag says not connected, the result is null with connected still false, so
            // null alone does not mean the connection is alive.
            if (!IsConnected) return null;

            // A live probe of the connection; a null result means the socket looks healthy and
            // connected becomes true.
            SocketException socketException = CheckConnection(null);
            if (socketException == null)
            {
                connected = true;
                return null;
            }

            int nativeCode = socketException.NativeErrorCode;
            SftpExceptionStatus code;

            // 10054 is the Winsock code for a connection reset by the peer, mapped to
            // ConnectionClosed; any other code, such as 10060 for a timeout, maps to SocketError.
            if (nativeCode == 10054 /*remote disconnect*/)
                code = SftpExceptionStatus.ConnectionClosed;
            else
                code = SftpExceptionStatus.SocketError;

            // The native code is reported only on this failure path, together with an
            // SftpException that wraps the socket error.
            nativeErrorCode = socketException.NativeErrorCode;
            return new SftpException(socketException, code);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsConnected
        {
            get { return c_Y7E; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsAuthenticated
        {
            // Authentication is judged by the SFTP session being set, not by the authenticated field.
            get { return c_JFL != null; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ServerPort
        {
            get { return c_SFD; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UserName
        {
            get { return c_TFD; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ServerName
        {
            get { return c_RFD; }
        }

        [Description("Occurs when an asynchronous ListRawNameAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<string[]> ListRawNameCompleted
        { add { listRawNameCompleted += value; } remove { listRawNameCompleted -= value; } }

        protected virtual void OnListRawNameCompleted(Object sender, ExtendedAsyncCompletedEventArgs<string[]> e)
        {
            var h = listRawNameCompleted;
            if (h != null)
                h(sender, e);
        }

        /// <summary>
        /// Queues a List command with path and condition as given; the overloads without them pass
        /// null for both.
        /// </summary>
        public ExtendedAsyncResult<string[]> ListRawNameAsync(string path, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<string[]> callback, object userState)
        {
            return AsyncHelper.BeginExecute<string[]>(this, callback, userState, OnAsyncComplete, 
                CommandType.List, path, searchCondition);
        }

        public ExtendedAsyncResult<string[]> ListRawNameAsync(string path, SearchCondition searchCondition, object userState)
        {
            return ListRawNameAsync(path, searchCondition, OnListRawNameCompleted, userState);
        }

        public ExtendedAsyncResult<string[]> ListRawNameAsync(string path, SearchCondition searchCondition)
        {
            return ListRawNameAsync(path, searchCondition, OnListRawNameCompleted, null);
        }

        public ExtendedAsyncResult<string[]> ListRawNameAsync(ExtendedAsyncCompletedEventHandler<string[]> callback, object userState)
        {
            return ListRawNameAsync(null, null, callback, userState);
        }

        public ExtendedAsyncResult<string[]> ListRawNameAsync(object userState)
        {
            return ListRawNameAsync(OnListRawNameCompleted, userState);
        }

        public ExtendedAsyncResult<string[]> ListRawNameAsync()
        {
            return ListRawNameAsync(OnListRawNameCompleted, null);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SearchCondition[] AsciiFileSearchConditions
        {
            // The property hands out the stored array itself, so changes to its elements affect
            // the instance.
            get { return c_ZVM; }
            set { c_ZVM = value; }
        }

        [Category("Reconnection")]
        [Description("Specifies the maximum number of retries for reconnection. Set to 0 to disable this feature.")]
        [DefaultValue(0)]
        public int ReconnectionMaxRetries
        {
            get { return c_AWM; }
            set
            {
                // Accepts 0 to 100 inclusive; for example 101 or -1 throws
                // ArgumentOutOfRangeException and leaves the stored value unchanged.
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException("value", "Argument is out of range of valid values.");

                c_AWM = value;
            }
        }

        [DefaultValue(5000)]
        [Description("Specifies the delay in milliseconds between failed login attempts for reconnection.")]
        [Category("Reconnection")]
        public int ReconnectionFailureDelay
        {
            get { return c_BWM; }
            set
            {
                // An int can never exceed int.MaxValue, so in effect only negative delays are
                // rejected.
                if (value < 0 || value > int.MaxValue)
                    throw new ArgumentOutOfRangeException("value", "Argument is out of range of valid values.");

                c_BWM  = value;
            }
        }

        internal void RecordConnectionTime()
        {
            // Records the tick count at the moment of the call, with no locking.
            _lastConnectionRequestTimestamp = Environment.TickCount;
        }

        [Category("Behavior")]
        [Description("Indicates whether to normalize path before any file or directory operation.")]
        [DefaultValue(true)]
        public bool PathNormalization
        {
            // Reads the RequirePathNormalization bit of the feature mask, which is set initially,
            // so the default is true.
            get { return (_permittedFeaturesMask & FileSystemFeatures.RequirePathNormalization) != 0; }
            set
            {
                // Setting or clearing uses bitwise OR and AND-NOT, leaving every other feature
                // flag untouched.
                if (value)
                    _permittedFeaturesMask |= FileSystemFeatures.RequirePathNormalization;
                else
                    _permittedFeaturesMask &= ~FileSystemFeatures.RequirePathNormalization;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override object TraceSource
        {
            get
            {
                return base.TraceSource;
            }
            set
            {
                // The base always stores the value; the connection gets it only if c_HRD already
                // exists at the time of the call.
                base.TraceSource = value;
                if (c_HRD != null)
                    c_HRD.CoreTraceSource = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new XTrace TraceListenerManager
        {
            get
            {
                return base.TraceListenerManager;
            }
            set
            {
                // Same forwarding rule as TraceSource: the connection gets the new listeners only
                // if it exists now.
                base.TraceListenerManager = value;
                if (c_HRD != null)
                    c_HRD.CoreTraceListeners = value;
            }
        }

        /// <summary>
        /// The trace overloads do nothing when no TraceListenerManager is set; otherwise the source
        /// is TraceSource, or this instance when that is null, and the id is written as its
        /// ToString text.
        /// </summary>
        internal void c_J7C(TraceEventType eventType, c_VZ id, string message)
        {
            if (TraceListenerManager != null)
                TraceListenerManager.WriteLine(TraceSource ?? this, eventType, id.ToString(), message);
        }

        /// <summary>
        /// Format-string variant; format and args are passed to WriteLine rather than formatted
        /// here.
        /// </summary>
        internal void c_J7C(TraceEventType eventType, c_VZ id, string format, params object[] args)
        {
            if (TraceListenerManager != null)
                TraceListenerManager.WriteLine(TraceSource ?? this, eventType, id.ToString(), format, args);
        }

        /// <summary>
        /// Buffer variant; passes the byte range from offset for count bytes along with the
        /// message.
        /// </summary>
        internal void c_J7C(TraceEventType eventType, c_VZ id, string message, byte[] dataBuffer, int offset, int count)
        {
            if (TraceListenerManager != null)
                TraceListenerManager.WriteLine(TraceSource ?? this, eventType, id.ToString(), message, dataBuffer, offset, count);
        }
        /// <summary>
        /// Convenience overloads fill in remote and local offsets of 0, length -1 for the rest of
        /// the file, one connection, and waiting for completion unless told otherwise.
        /// </summary>
        public MultiPartDownloadResult MultiPartDownload(string remotePath, string localPath, int parts, MultiPartDownloadErrorEventHandler errorHandler, MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler)
        {
            return MultiPartDownload(remotePath, localPath, 0L, 0L, -1L, parts, false, true, errorHandler, downloadCompletedEventHandler);
        }

        public MultiPartDownloadResult MultiPartDownload(string remotePath, string localPath, long remoteOffset, long localOffset, long length, int parts, MultiPartDownloadErrorEventHandler errorHandler, MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler)
        {
            return MultiPartDownload(remotePath, localPath, remoteOffset, localOffset, length, parts, false, true, errorHandler, downloadCompletedEventHandler);
        }

        public MultiPartDownloadResult MultiPartDownload(string remotePath, string localPath, long remoteOffset, long localOffset, long length, int parts, bool waitForCompletion, MultiPartDownloadErrorEventHandler errorHandler, MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler)
        {
            return MultiPartDownload(remotePath, localPath, remoteOffset, localOffset, length, parts, false, waitForCompletion, errorHandler, downloadCompletedEventHandler);
        }

        /// <summary>
        /// Rejects zero or negative parts before any other work, then checks the paths and range
        /// through c_MWM before any stream or thread is created.
        /// </summary>
        public MultiPartDownloadResult MultiPartDownload(string remotePath, string localPath, long remoteOffset, long localOffset, long length, int parts, bool useMultipleConnections, bool waitForCompletion, MultiPartDownloadErrorEventHandler errorHandler, MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler)
        {
            if (parts <= 0)
                throw new ArgumentOutOfRangeException("parts");

            c_MWM(remotePath, localPath, remoteOffset, localOffset, length);

            c_SUW(null);

            // Starts unsignaled; this thread waits on it only when waitForCompletion is true and a
            // worker thread was started.
            ManualResetEvent ar = new ManualResetEvent(false);

            // One state object shared by every worker: completion event, client, handlers, totals
            // and the worker array.
            MultiPartDownloadState context = new MultiPartDownloadState();
            context.completedEvent = ar;
            context.client = this;
            // The current directory is read once here and stored in the shared context.
            context.currentDirectory = this.GetCurrentDirectorySync(null);
            context.useMultipleConnections = useMultipleConnections;
            context.completedHandler = downloadCompletedEventHandler;

            context.errorHandler = errorHandler;

            // One progress item describes the whole remote-to-local transfer, from remoteOffset to
            // localOffset, for the requested length.
            context.fileItem = FileSystemTransferStatistics.CreateProgressItem(
                null, this, null,
                remotePath, null,
                remoteOffset,
                DiskFileSystem.Default, null,
                localPath, null,
                localOffset,
                length);

            // Bytes to fetch are the remote length minus remoteOffset, capped by length unless
            // length is -1; for example a 1000-byte file with remoteOffset 100 gives 900, and
            // length 500 then caps it at 500.
            context.totalBytes = GetFileLengthSync(remotePath, null) - remoteOffset;
            if (length != -1 && length < context.totalBytes) context.totalBytes = length;
            // Integer division, so any remainder goes to the last part; for example 1000 bytes in
            // 3 parts gives 333, 333 and 334.
            long partLength = context.totalBytes / parts;
            context.workers = new MultiPartDownloadWorker[parts];

            bool threadStarted = false;
            for (int i = 0; i < parts; i++)
            {
                Stream stream = null;

                // Each worker is stored at its index even if its output later fails to open, so
                // the error loop below can read every slot.
                MultiPartDownloadWorker item = new MultiPartDownloadWorker(context, i, remotePath);
                context.workers[i] = item;

                // Part i starts partLength times i bytes after remoteOffset; with 900 bytes in 4
                // parts the starts are remoteOffset plus 0, 225, 450 and 675.
                item.offset = remoteOffset + partLength*i;

                bool writeFailed = false;
                // Opens the local file for writing at the matching local offset; on failure the
                // error handler may set Retry to try again, otherwise the part is marked failed
                // and counted as finished.
                while (true)
                {
                    try
                    {
                        stream = DiskFileSystem.Default.GetStreamForWriting(DiskFileSystem.Default.CreateFileInfo(localPath, true),
                            localOffset + partLength * i, null);
                    }
                    catch (Exception ex)
                    {
                        if (stream != null)
                            stream.Close();

                        if (errorHandler != null)
                        {
                            MultiPartDownloadErrorEventArgs mpdee = new MultiPartDownloadErrorEventArgs(MultiPartDownloadErrorType.Write, ex, this, i);
                            errorHandler(mpdee);
                            if (mpdee.Retry)
                                continue;
                        }

                        // A failed part records its exception, marks the whole download failed and
                        // counts as finished, so the finished count still covers every part.
                        item.error = ex;
                        context.failed = true;
                        context.finishedCount++;
                        writeFailed = true;
                        break;
                    }
                    break;
                }

                // A part whose output never opened gets no length and no thread.
                if (writeFailed)
                    continue;

                item.output = stream;

                // The last part takes everything left after the earlier equal parts, so the parts
                // together cover totalBytes exactly.
                if (i == (parts -1))
                    item.length = (context.totalBytes) - (partLength * (parts - 1));
                else
                    item.length = partLength;

                // Each part runs on its own new thread, started at once, and threadStarted notes
                // that at least one part is running.
                Thread t = new Thread(item.Run);
                t.Start();
                threadStarted = true;
            }

            // If any thread started, the call either blocks until the completion event is set and
            // returns the shared result, or returns null at once without waiting.
            if (threadStarted)
            {
                if (waitForCompletion)
                {
                    ar.WaitOne();
                    return context.result;
                }
                return null;
            }

            // Reached only when no thread started, that is when every part failed to open its
            // output; the result carries each worker's error and 0 as its first argument.
            Exception[] exceptions = new Exception[parts];
            for (int i = 0; i < parts; i++)
            {
                MultiPartDownloadWorker mpdt = context.workers[i];
                exceptions[i] = mpdt.error;
            }

            MultiPartDownloadResult ret = new MultiPartDownloadResult(0, exceptions);

            // In this path the completion handler is called synchronously on the calling thread
            // before the result is returned.
            if (downloadCompletedEventHandler != null)
                downloadCompletedEventHandler(ret);

            return ret;
        }

        /// <summary>
        /// When the confirmation carries an exception and c_LXM returns true for it and its
        /// operation, the base handler is skipped and TransferConfirm is not raised; otherwise the
        /// base handles it.
        /// </summary>
        protected internal override void OnTransferConfirm(TransferConfirmEventArgs e)
        {
            if (e.Exception != null && c_LXM(e.Exception, e.AsyncOperation))
                return;

            base.OnTransferConfirm(e);
        }

        [Description("Occurs when the file system has encountered an error and needs to determine whether it should reconnect to the server.")]
        public event EventHandler<ReconnectionErrorCheckingEventArgs> ReconnectionErrorChecking
        { add { reconnectionErrorChecking += value; } remove { reconnectionErrorChecking -= value; } }

        /// <summary>
        /// Each of the three reconnection raisers passes its handler field through
        /// AsyncHelper.RaiseEvent with this instance as sender.
        /// </summary>
        protected internal virtual void OnReconnectionErrorChecking(ReconnectionErrorCheckingEventArgs e)
        {
            AsyncHelper.RaiseEvent(reconnectionErrorChecking, this, e);
        }

        [Description("Occurs when the file system has encountered an error and trying to reconnect to the server.")]
        public event EventHandler<ReconnectingEventArgs> Reconnecting
        { add { reconnecting += value; } remove { reconnecting -= value; } }

        protected internal virtual void OnReconnecting(ReconnectingEventArgs e)
        {
            AsyncHelper.RaiseEvent(reconnecting, this, e);
        }

        [Description("Occurs when the file system encountered an error and reconnected to the server successfully.")]
        public event EventHandler<ReconnectedEventArgs> Reconnected
        { add { reconnected += value; } remove { reconnected -= value; } }

        protected internal virtual void OnReconnected(ReconnectedEventArgs e)
        {
            AsyncHelper.RaiseEvent(reconnected, this, e);
        }

        /// <summary>
        /// Uses the same c_LXM test as OnTransferConfirm, with no async operation attached.
        /// </summary>
        public bool IsFatalError(Exception ex)
        {
            return c_LXM(ex, null);
        }

        /// <summary>
        /// Exposed read-only through EncounteredFatalError; it has no public setter.
        /// </summary>
        bool encounteredFatalError;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool EncounteredFatalError
        {
            get { return encounteredFatalError; }
        }
    }
}
