/*
 * Contract for a file system reached over a network connection. It adds connection, login,
 * single-file and multi-file transfer members on top of the general file system contract. Most
 * operations come three ways: a blocking call, an Async variant returning an ExtendedAsyncResult,
 * and a matching Completed event. Single-file transfers produce a long, and multi-file transfers
 * produce a FileSystemTransferStatistics. Connection status is exposed both as separate flags and
 * as a single RemoteFileSystemState, with StateChanged and the reconnection events for observing
 * changes.
 */
namespace ComponentPro.IO
{
    /// <summary>
    /// Implementers also carry the general file system members, Dispose and tracing, so callers can
    /// wrap an instance in a using block; RemoteFileSystemState includes a Disposed value.
    /// </summary>
    public interface IRemoteFileSystem : ComponentPro.IO.IFileSystem, System.IDisposable, ComponentPro.Diagnostics.ITraceSource
    {
        /// <summary>
        /// Completion event for KeepAliveAsync, typed with the System.ComponentModel handler, whose
        /// arguments carry Error, Cancelled and UserState but no result value, matching the void
        /// blocking KeepAlive.
        /// </summary>
        event System.ComponentModel.AsyncCompletedEventHandler KeepAliveCompleted;
        /// <summary>
        /// The fullest overload takes a callback of the same handler type as KeepAliveCompleted
        /// plus a userState object; the two shorter overloads drop the callback, then the
        /// userState. This three-step shape repeats for most Async families here, but UploadAsync
        /// with a SearchCondition or a recursive flag, and the two-path and symlink DownloadAsync,
        /// come only in the bare form.
        /// </summary>
        ComponentPro.ExtendedAsyncResult KeepAliveAsync(System.ComponentModel.AsyncCompletedEventHandler callback, object userState);
        ComponentPro.ExtendedAsyncResult KeepAliveAsync(object userState);
        ComponentPro.ExtendedAsyncResult KeepAliveAsync();
        event System.ComponentModel.AsyncCompletedEventHandler ConnectCompleted;
        /// <summary>
        /// Connecting asynchronously always needs an explicit port, while the blocking Connect also
        /// accepts a server name alone.
        /// </summary>
        ComponentPro.ExtendedAsyncResult ConnectAsync(string serverName, int serverPort, System.ComponentModel.AsyncCompletedEventHandler callback, object userState);
        ComponentPro.ExtendedAsyncResult ConnectAsync(string serverName, int serverPort, object userState);
        ComponentPro.ExtendedAsyncResult ConnectAsync(string serverName, int serverPort);
        event System.ComponentModel.AsyncCompletedEventHandler DisconnectCompleted;
        ComponentPro.ExtendedAsyncResult DisconnectAsync(System.ComponentModel.AsyncCompletedEventHandler callback, object userState);
        ComponentPro.ExtendedAsyncResult DisconnectAsync(object userState);
        ComponentPro.ExtendedAsyncResult DisconnectAsync();
        event System.ComponentModel.AsyncCompletedEventHandler AuthenticateCompleted;
        /// <summary>
        /// Authentication is a separate call from connecting, and its status has its own flag,
        /// IsAuthenticated, apart from IsConnected. Credentials here are a plain user name and
        /// password; the params object[] Authenticate takes anything else.
        /// </summary>
        ComponentPro.ExtendedAsyncResult AuthenticateAsync(string userName, string password, System.ComponentModel.AsyncCompletedEventHandler callback, object userState);
        ComponentPro.ExtendedAsyncResult AuthenticateAsync(string userName, string password, object userState);
        ComponentPro.ExtendedAsyncResult AuthenticateAsync(string userName, string password);
        /// <summary>
        /// Single-file download and upload completions use
        /// ExtendedAsyncCompletedEventHandler&lt;long&gt;, so the handler and the
        /// ExtendedAsyncResult&lt;long&gt; are typed for the same long that the blocking
        /// DownloadFile and UploadFile return.
        /// </summary>
        event ComponentPro.ExtendedAsyncCompletedEventHandler<long> DownloadFileCompleted;
        /// <summary>
        /// In the stream targets, data goes into an outputStream the caller supplies; the
        /// local-path overloads below name a file instead.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, System.IO.Stream outputStream, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, System.IO.Stream outputStream, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, System.IO.Stream outputStream);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath);
        /// <summary>
        /// In this ranged download to a local file, the three long arguments come as remoteOffset,
        /// localOffset, length. Because all three share one type, swapped arguments still compile,
        /// and the upload counterpart orders localOffset before remoteOffset.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length);
        /// <summary>
        /// The stream ranged form has no localOffset, only remoteOffset and length, so this call
        /// does not set where data lands in outputStream.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, System.IO.Stream outputStream, long remoteOffset, long length, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, System.IO.Stream outputStream, long remoteOffset, long length, object userState);
        ComponentPro.ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, System.IO.Stream outputStream, long remoteOffset, long length);
        event ComponentPro.ExtendedAsyncCompletedEventHandler<long> UploadFileCompleted;
        /// <summary>
        /// Uploads put the source first and the remote path second, the reverse of downloads, where
        /// remotePath leads.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(System.IO.Stream sourceStream, string remotePath, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(System.IO.Stream sourceStream, string remotePath, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(System.IO.Stream sourceStream, string remotePath);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath);
        /// <summary>
        /// This stream upload with a range takes remoteOffset and length but no local offset,
        /// mirroring the stream download form.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(System.IO.Stream sourceStream, string remotePath, long remoteOffset, long length, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(System.IO.Stream sourceStream, string remotePath, long remoteOffset, long length, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(System.IO.Stream sourceStream, string remotePath, long remoteOffset, long length);
        /// <summary>
        /// Here the order is localOffset, remoteOffset, length, the opposite of the ranged download
        /// overloads. The blocking UploadFile keeps this order too, while both DownloadFile forms
        /// use the other.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length, ComponentPro.ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object userState);
        ComponentPro.ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length);
        /// <summary>
        /// Multi-file uploads finish with FileSystemTransferStatistics instead of a long, the same
        /// type the blocking Upload and Download methods return.
        /// </summary>
        event ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> UploadCompleted;
        /// <summary>
        /// Directory-to-directory form driven by a TransferOptions object; later overloads take a
        /// SearchCondition, or recursive and FileOverwriteMode arguments, in its place.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options);
        /// <summary>
        /// localFilesToTransfer is a non-generic IEnumerable, so the element type is not checked at
        /// compile time.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options);
        /// <summary>
        /// Takes any FileSystem as the source, so uploads need not start from the local disk. The
        /// bare overload names the path sourceDirectoryPath while these two say sourcePath, which
        /// matters to callers using named arguments.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(ComponentPro.IO.FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, System.Collections.IEnumerable sourceFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(ComponentPro.IO.FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, System.Collections.IEnumerable sourceFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(ComponentPro.IO.FileSystem sourceFileSystem, string sourceDirectoryPath, bool includeBaseDirectory, System.Collections.IEnumerable sourceFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options);
        /// <summary>
        /// Takes only a list of files plus the remote directory, with no base path or
        /// includeBaseDirectory flag.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(System.Collections.IEnumerable localFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(System.Collections.IEnumerable localFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(System.Collections.IEnumerable localFilesToTransfer, string remoteDirectoryPath, ComponentPro.IO.TransferOptions options);
        /// <summary>
        /// These two convenience forms exist only without callback or userState. A caller wanting a
        /// completion callback must use a TransferOptions overload or UploadCompleted.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, string remoteDirectoryPath, ComponentPro.IO.SearchCondition searchCondition);
        /// <summary>
        /// Unlike the matching DownloadAsync, this takes no SymlinksResolveAction parameter.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> UploadAsync(string localDirectoryPath, bool includeBaseDirectory, string remoteDirectoryPath, bool recursive, ComponentPro.IO.FileOverwriteMode fileExistsAction);
        /// <summary>
        /// Multi-file download completion, typed like UploadCompleted.
        /// </summary>
        event ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> DownloadCompleted;
        /// <summary>
        /// The destination can be any FileSystem. Parameter names drift across the Download
        /// families: remotePath and localPath in the fuller overloads become remoteDirectoryPath
        /// and localDirectoryPath in the bare ones, which breaks named-argument calls moved between
        /// them.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath,bool includeBaseDirectory,  System.Collections.IEnumerable remoteFilesToTransfer, ComponentPro.IO.FileSystem destinationFileSystem, string destinationDirectoryPath, ComponentPro.IO.TransferOptions options, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath,bool includeBaseDirectory,  System.Collections.IEnumerable remoteFilesToTransfer, ComponentPro.IO.FileSystem destinationFileSystem, string destinationDirectoryPath, ComponentPro.IO.TransferOptions options, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, bool includeBaseDirectory, System.Collections.IEnumerable remoteFilesToTransfer, ComponentPro.IO.FileSystem destinationFileSystem, string destinationDirectoryPath, ComponentPro.IO.TransferOptions options);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, ComponentPro.IO.TransferOptions transferOptions, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, ComponentPro.IO.TransferOptions transferOptions, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath, string localDirectoryPath, ComponentPro.IO.TransferOptions transferOptions);
        /// <summary>
        /// Same as the FileSystem-destination family but writing to a local path; the file list is
        /// called remoteFiles here and remoteFilesToTransfer elsewhere.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath,bool includeBaseDirectory,  System.Collections.IEnumerable remoteFiles, string localPath, ComponentPro.IO.TransferOptions transferOptions, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath,bool includeBaseDirectory,  System.Collections.IEnumerable remoteFiles, string localPath, ComponentPro.IO.TransferOptions transferOptions, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, bool includeBaseDirectory, System.Collections.IEnumerable remoteFiles, string localDirectoryPath, ComponentPro.IO.TransferOptions transferOptions);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(System.Collections.IEnumerable remoteFilesToTransfer, string localPath, ComponentPro.IO.TransferOptions options, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(System.Collections.IEnumerable remoteFilesToTransfer, string localPath, ComponentPro.IO.TransferOptions options, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(System.Collections.IEnumerable remoteFilesToTransfer, string localDirectoryPath, ComponentPro.IO.TransferOptions options);
        /// <summary>
        /// Unlike its UploadAsync counterpart, the SearchCondition family keeps its callback and
        /// userState overloads.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, ComponentPro.IO.SearchCondition searchCondition, ComponentPro.ExtendedAsyncCompletedEventHandler<ComponentPro.IO.FileSystemTransferStatistics> callback, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, ComponentPro.IO.SearchCondition searchCondition, object userState);
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, string localDirectoryPath, ComponentPro.IO.SearchCondition searchCondition);
        /// <summary>
        /// Shortest download form, taking only the two directory paths.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, string localDirectoryPath);
        /// <summary>
        /// Adds a SymlinksResolveAction, whose values cover following, skipping, confirming or
        /// raising an error on symbolic links.
        /// </summary>
        ComponentPro.ExtendedAsyncResult<ComponentPro.IO.FileSystemTransferStatistics> DownloadAsync(string remoteDirectoryPath, bool includeBaseDirectory, string localDirectoryPath, bool recursive, ComponentPro.IO.FileOverwriteMode fileExistsAction, ComponentPro.IO.SymlinksResolveAction symlinksResolveAction);
        /// <summary>
        /// Connection, busy and login status are separate booleans, and State below gives a single
        /// RemoteFileSystemState value.
        /// </summary>
        bool IsConnected { get; }
        bool IsBusy { get; }
        bool IsAuthenticated { get; }
        /// <summary>
        /// Server name, port and user name have no setters, so Connect and Authenticate are the
        /// members that take them as arguments.
        /// </summary>
        string ServerName { get; }
        int ServerPort { get; }
        string UserName { get; }
        /// <summary>
        /// Speed limits are plain ints, one per direction, read and written separately.
        /// </summary>
        int MaxDownloadSpeed { get; set; }
        int MaxUploadSpeed { get; set; }
        ComponentPro.IO.FileTransferType TransferType { get; set; }
        ComponentPro.IO.RemoteFileSystemState State { get; }
        int Timeout { get; set; }
        System.Text.Encoding Encoding { get; set; }
        bool PathNormalization { get; set; }
        /// <summary>
        /// The SearchCondition values are read and assigned as one array.
        /// </summary>
        ComponentPro.IO.SearchCondition[] AsciiFileSearchConditions { get; set; }
        /// <summary>
        /// Reconnection settings sit alongside the ReconnectionErrorChecking, Reconnecting and
        /// Reconnected events and IsFatalError below.
        /// </summary>
        int ReconnectionMaxRetries { get; set; }
        int ReconnectionFailureDelay { get; set; }
        /// <summary>
        /// Blocking counterparts of the keep-alive, connect, disconnect and authenticate Async
        /// calls; they return nothing, matching their non-generic completion events.
        /// </summary>
        void KeepAlive();
        void Connect(string serverName);
        void Connect(string server, int port);
        /// <summary>
        /// Connect and Authenticate each have a params object[] form, and GetConnectionParameters
        /// and GetAuthenticationParameters return object[], the same type those forms take.
        /// </summary>
        void Connect(params object[] parameters);
        void Disconnect();
        void Authenticate(string userName, string password);
        void Authenticate(params object[] parameters);
        object[] GetConnectionParameters();
        object[] GetAuthenticationParameters();
        System.TimeSpan GetServerTimeDifference();
        /// <summary>
        /// StateChanged carries RemoteFileSystemStateChangedEventArgs, alongside the State property
        /// above.
        /// </summary>
        event System.EventHandler<ComponentPro.IO.RemoteFileSystemStateChangedEventArgs> StateChanged;
        /// <summary>
        /// Blocking uploads return a long like the async form, and their ranged overloads keep the
        /// source-first, localOffset-before-remoteOffset order.
        /// </summary>
        long UploadFile(System.IO.Stream sourceStream, string remotePath);
        long UploadFile(string localPath, string remotePath);
        long UploadFile(System.IO.Stream sourceStream, string remotePath, long remoteOffset, long length);
        long UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length);
        /// <summary>
        /// Instead of passing a stream in, these return a Stream for the given remote path, which
        /// the caller writes to or reads from.
        /// </summary>
        System.IO.Stream GetUploadStream(string remotePath);
        /// <summary>
        /// Blocking downloads take a start offset but no length, unlike the ranged
        /// DownloadFileAsync overloads.
        /// </summary>
        long DownloadFile(string remotePath, System.IO.Stream outputStream, long remoteOffset);
        long DownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset);
        long DownloadFile(string remotePath, System.IO.Stream outputStream);
        long DownloadFile(string remotePath, string localPath);
        System.IO.Stream GetDownloadStream(string remotePath);
        /// <summary>
        /// Overloads ending in threads and waitForThreads are the only synchronous multi-file calls
        /// that take a thread count; ITransferThreadInfoCollection offers PauseAll, ResumeAll,
        /// StopAll and WaitAll over a set of transfer threads. This overload names its flag
        /// includeBasePath, while the matching overload without threads says includeBaseDirectory.
        /// </summary>
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath,bool includeBasePath,  System.Collections.IEnumerable remoteFilesToTransfer, ComponentPro.IO.FileSystem destinationFileSystem, string destinationDirectoryPath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Download(System.Collections.IEnumerable remoteFilesToTransfer, string localPath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath, string localPath, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath,bool includeBasePath,  System.Collections.IEnumerable remoteFilesToTransfer, string localPath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath, string localPath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath,bool includeBaseDirectory,  System.Collections.IEnumerable remoteFilesToTransfer, ComponentPro.IO.FileSystem destinationFileSystem, string destinationDirectoryPath, ComponentPro.IO.TransferOptions options);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath, bool includeBaseDirectory, System.Collections.IEnumerable remoteFilesToTransfer, string localPath, ComponentPro.IO.TransferOptions options);
        ComponentPro.IO.FileSystemTransferStatistics Download(System.Collections.IEnumerable remoteFilesToTransfer, string localPath, ComponentPro.IO.TransferOptions options);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath, string localPath, ComponentPro.IO.TransferOptions options);
        /// <summary>
        /// The SearchCondition form and the recursive form with symlink handling mirror the
        /// DownloadAsync conveniences.
        /// </summary>
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath, string localPath, ComponentPro.IO.SearchCondition searchCondition);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath, string localPath, bool recursive, ComponentPro.IO.FileOverwriteMode fileExistsAction, ComponentPro.IO.SymlinksResolveAction symlinksResolveAction);
        ComponentPro.IO.FileSystemTransferStatistics Download(string remotePath, string localPath);
        /// <summary>
        /// Blocking uploads follow the UploadAsync shapes, with threaded variants repeated further
        /// down.
        /// </summary>
        ComponentPro.IO.FileSystemTransferStatistics Upload(ComponentPro.IO.FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, System.Collections.IEnumerable sourceFilesToTransfer, string remotePath, ComponentPro.IO.TransferOptions options);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remotePath, ComponentPro.IO.TransferOptions options);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, string remotePath, ComponentPro.IO.TransferOptions options);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, string remotePath, ComponentPro.IO.SearchCondition searchCondition);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, string remotePath, bool recursive, ComponentPro.IO.FileOverwriteMode fileExistsAction);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, string remotePath);
        ComponentPro.IO.FileSystemTransferStatistics Upload(System.Collections.IEnumerable localFilesToTransfer, string remotePath, ComponentPro.IO.TransferOptions options);
        ComponentPro.IO.FileSystemTransferStatistics Upload(ComponentPro.IO.FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, System.Collections.IEnumerable sourceFilesToTransfer, string remotePath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remotePath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, string remotePath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Upload(string localPath, string remotePath, int threads, bool waitForThreads);
        ComponentPro.IO.FileSystemTransferStatistics Upload(System.Collections.IEnumerable localFilesToTransfer, string remotePath, ComponentPro.IO.TransferOptions options, int threads, bool waitForThreads);
        /// <summary>
        /// Resume variants take no offsets, so the starting point is not an argument. The second
        /// ResumeDownloadFile also returns remoteSize through an out parameter.
        /// </summary>
        long ResumeUploadFile(System.IO.Stream sourceStream, string remotePath);
        long ResumeUploadFile(string localPath, string remotePath);
        long ResumeDownloadFile(string remotePath, string localPath);
        long ResumeDownloadFile(string remotePath, string localPath, out long remoteSize);
        /// <summary>
        /// Reconnection events use argument types from the Net namespace and sit beside the
        /// ReconnectionMaxRetries and ReconnectionFailureDelay settings.
        /// </summary>
        event System.EventHandler<ComponentPro.Net.ReconnectionErrorCheckingEventArgs> ReconnectionErrorChecking;
        event System.EventHandler<ComponentPro.Net.ReconnectingEventArgs> Reconnecting;
        event System.EventHandler<ComponentPro.Net.ReconnectedEventArgs> Reconnected;
        /// <summary>
        /// IsFatalError classifies an exception passed in, while EncounteredFatalError is a
        /// read-only flag on the instance itself.
        /// </summary>
        bool IsFatalError(System.Exception ex);
        bool EncounteredFatalError { get; }
        /// <summary>
        /// Takes a part count and two delegates: errorHandler receives
        /// MultiPartDownloadErrorEventArgs, and the completed handler receives the same
        /// MultiPartDownloadResult type the method returns.
        /// </summary>
        ComponentPro.Net.MultiPartDownloadResult MultiPartDownload(string remotePath, string localPath, int parts, ComponentPro.Net.MultiPartDownloadErrorEventHandler errorHandler, ComponentPro.Net.MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler);
        /// <summary>
        /// This ranged form orders its longs remoteOffset, localOffset, length, as the downloads
        /// do.
        /// </summary>
        ComponentPro.Net.MultiPartDownloadResult MultiPartDownload(string remotePath, string localPath, long remoteOffset, long localOffset, long length, int parts, ComponentPro.Net.MultiPartDownloadErrorEventHandler errorHandler, ComponentPro.Net.MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler);
        /// <summary>
        /// Only this overload takes waitForCompletion; the other two give no such choice.
        /// </summary>
        ComponentPro.Net.MultiPartDownloadResult MultiPartDownload(string remotePath, string localPath, long remoteOffset, long localOffset, long length, int parts, bool waitForCompletion, ComponentPro.Net.MultiPartDownloadErrorEventHandler errorHandler, ComponentPro.Net.MultiPartDownloadCompletedEventHandler downloadCompletedEventHandler);
    }
}
