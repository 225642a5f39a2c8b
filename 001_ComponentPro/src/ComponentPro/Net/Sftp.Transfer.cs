using System;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using ComponentPro;
using ComponentPro.IO;
using ComponentPro.Net;
using ComponentPro.Diagnostics;




using System.ComponentModel;
namespace ComponentPro.Net
{
    public partial class Sftp : ComponentPro.IO.FileSystem, IRemoteFileSystem, ISecureShellClient
    {
        #region Members

        /// <summary>
        /// Uploads the file asynchronously from the local path to the remote path specified.
        /// </summary>
        /// <param name="localPath">Local path of the file to be uploaded.</param>
        /// <param name="remotePath">The remote path to which the file shall be uploaded.</param>
        /// <param name="localOffset">The number of bytes to skip before uploading from the local file.</param>
        /// <param name="remoteOffset">The number of bytes to skip before writing begins in the remote file.</param>
        /// <param name="length">Maximum number of bytes to upload.  Specify '-1' to upload the entire file.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object userState)
        {
            // Without a callback, completion is reported through OnUploadFileCompleted, which
            // raises the upload-file event.
            return UploadFileAsync(localPath, remotePath, localOffset, remoteOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnUploadFileCompleted), userState);
        }

        /// <summary>
        /// Uploads the file asynchronously from the local path to the remote path specified.
        /// </summary>
        /// <param name="localPath">Local path of the file to be uploaded.</param>
        /// <param name="remotePath">The remote path to which the file shall be uploaded.</param>
        /// <param name="localOffset">The number of bytes to skip before uploading from the local file.</param>
        /// <param name="remoteOffset">The number of bytes to skip before writing begins in the remote file.</param>
        /// <param name="length">Maximum number of bytes to upload.  Specify '-1' to upload the entire file.</param>
        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
        {
            // Null user state is forwarded; handlers will see null in the event arguments.
            return UploadFileAsync(localPath, remotePath, localOffset, remoteOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnUploadFileCompleted), null);
        }


        #endregion

        #region DownloadFileCompleted Event
        /// <summary>
        /// Occurs when an asynchronous file download operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous DownloadFileAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> DownloadFileCompleted
        {
            // Synchronized makes add and remove lock on the instance, so concurrent subscribe and
            // unsubscribe do not lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                kl += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                kl -= value;
            }
        }

        /// <summary>
        /// Called on the client thread to raise the DownloadFileCompleted event.
        /// </summary>
        protected virtual void OnDownloadFileCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            // The delegate is copied to a local first so an unsubscribe on another thread between
            // the check and the call cannot leave it null.
            ExtendedAsyncCompletedEventHandler<long> eventHandler = kl;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        #endregion
        #region Members

        /// <summary>
        /// Both download cores validate first and then queue the work through AsyncHelper;
        /// the returned result is the only handle the caller gets before completion.
        /// </summary>
        private ExtendedAsyncResult<long> DownloadFileAsyncCore(string remotePath, string localPath, long remoteOffset, long localOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            c_MWM(remotePath, localPath, remoteOffset, localOffset, length);
            // Parameters are checked synchronously first, so an invalid path or offset throws here
            // and nothing is queued. The argument array order (remote path, local path, remote
            // offset, local offset, length) differs from the public signature only in naming, not
            // in position.
            return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(ExecuteAsyncMethod), 17, new object[] { remotePath, localPath, remoteOffset, localOffset, length });
        }

        /// <summary>
        /// Writing goes to the caller's stream; this method does not open, rewind or close it.
        /// </summary>
        private ExtendedAsyncResult<long> DownloadFileAsyncCore(string remotePath, Stream outputStream, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            c_MWM(remotePath, outputStream, remoteOffset, length);
            // The stream variant carries no local offset, so its array holds four values; keep it
            // in step with the code passed alongside it, which differs from the file-path variant.
            return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(ExecuteAsyncMethod), 18, new object[] { remotePath, outputStream, remoteOffset, length });
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the output stream specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="outputStream">The output stream to which to write data.</param>
        /// <param name="callback">The delegate to be called when the download completes.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            // Offset 0 and length -1 download the whole file from its start.
            return DownloadFileAsync(remotePath, outputStream, 0, -1, callback, userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the output stream specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="outputStream">The output stream to which to write data.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream, object userState)
        {
            // Without a callback, completion goes to OnDownloadFileCompleted and so to
            // DownloadFileCompleted subscribers.
            return DownloadFileAsync(remotePath, outputStream, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the output stream specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="outputStream">The output stream to which to write data.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream)
        {
            return DownloadFileAsync(remotePath, outputStream, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), null);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the local path specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="localPath">Local path where to save the downloaded file.</param>
        /// <param name="callback">The delegate to be called when the download completes.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            // Both offsets 0 and length -1: the whole remote file is written from the start of the
            // local file.
            return DownloadFileAsync(remotePath, localPath, 0L, 0L, -1L, callback, userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the local path specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="localPath">Local path where to save the downloaded file.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, object userState)
        {
            return DownloadFileAsync(remotePath, localPath, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the local path specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="localPath">Local path where to save the downloaded file.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath)
        {
            return DownloadFileAsync(remotePath, localPath, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), null);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the local path specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="localPath">Local path where to save the downloaded file.</param>
        /// <param name="remoteOffset">The number of bytes to skip in the remote file before reading.</param>
        /// <param name="localOffset">Start writing in the local file from the specified offset.</param>
        /// <param name="length">The number of bytes to download.  Specify '-1' to read the entire file.</param>
        /// <param name="callback">The delegate to be called when the download completes.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return DownloadFileAsyncCore(remotePath, localPath, remoteOffset, localOffset, length, callback, userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the local path specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="localPath">Local path where to save the downloaded file.</param>
        /// <param name="remoteOffset">The number of bytes to skip in the remote file before reading.</param>
        /// <param name="localOffset">Start writing in the local file from the specified offset.</param>
        /// <param name="length">The number of bytes to download.  Specify '-1' to read the entire file.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length, object userState)
        {
            return DownloadFileAsync(remotePath, localPath, remoteOffset, localOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the local path specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="localPath">Local path where to save the downloaded file.</param>
        /// <param name="remoteOffset">The number of bytes to skip in the remote file before reading.</param>
        /// <param name="localOffset">Start writing in the local file from the specified offset.</param>
        /// <param name="length">The number of bytes to download.  Specify '-1' to read the entire file.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, string localPath, long remoteOffset, long localOffset, long length)
        {
            return DownloadFileAsync(remotePath, localPath, remoteOffset, localOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), null);
        }


        /// <summary>
        /// Downloads the file asynchronously from the remote path to the output stream specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="outputStream">The output stream to which to write data.</param>
        /// <param name="remoteOffset">The number of bytes to skip in the remote file before reading.</param>
        /// <param name="length">The number of bytes to download.  Specify '-1' to read the entire file.</param>
        /// <param name="callback">The delegate to be called when the download completes.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return DownloadFileAsyncCore(remotePath, outputStream, remoteOffset, length, callback, userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the output stream specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="outputStream">The output stream to which to write data.</param>
        /// <param name="remoteOffset">The number of bytes to skip in the remote file before reading.</param>
        /// <param name="length">The number of bytes to download.  Specify '-1' to read the entire file.</param>
        /// <param name="userState">A user-defined object that is passed on to the callback method.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream, long remoteOffset, long length, object userState)
        {
            return DownloadFileAsync(remotePath, outputStream, remoteOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), userState);
        }

        /// <summary>
        /// Downloads the file asynchronously from the remote path to the output stream specified.
        /// </summary>
        /// <param name="remotePath">The remote path of the file to be downloaded.</param>
        /// <param name="outputStream">The output stream to which to write data.</param>
        /// <param name="remoteOffset">The number of bytes to skip in the remote file before reading.</param>
        /// <param name="length">The number of bytes to download.  Specify '-1' to read the entire file.</param>
        public ExtendedAsyncResult<long> DownloadFileAsync(string remotePath, Stream outputStream, long remoteOffset, long length)
        {
            return DownloadFileAsync(remotePath, outputStream, remoteOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnDownloadFileCompleted), null);
        }
        #endregion

        #region Download / Upload variants
        /// <summary>
        /// Shared checks for the download family. A null remotePath is accepted only when a file
        /// set is given; an empty one passes to ValidatePathCanBeEmpty, so the root can be named by
        /// an empty string.
        /// </summary>
        private void ValidateTransferParameters(string remotePath, System.Collections.IEnumerable remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, string destinationPathArgumentName, TransferOptions options, int threads)
        {
            if (remotePath == null)
            {
                // With neither a directory nor a file set there is nothing to transfer, so this
                // throws ArgumentException rather than ArgumentNullException.
                if (remoteFilesToTransfer == null)
                {
                    throw new ArgumentException("No directory path or files specified to download.");
                }
            }
            else ValidatePathCanBeEmpty(remotePath, "remotePath");

            if (destinationFileSystem == null)
            {
                throw new ArgumentNullException("destinationFileSystem");
            }
            // The destination path is checked by the destination file system itself, since path
            // rules differ between the local disk and the server. This call needs the null check
            // just above to have run first.
            destinationFileSystem.ValidatePathCanBeEmpty(destinationDirectoryPath, destinationPathArgumentName);
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            // Zero is allowed and is the value every blocking overload passes; only negative
            // counts are rejected.
            if (threads < 0)
            {
                throw new ArgumentOutOfRangeException("threads", "Argument is out of range of valid values.");
            }

        }
        /// <summary>
        /// <hl>Downloads the given directory and/or files from the remote path to the given destination file system in a blocking manner.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Download(Sftp,String,Boolean,IEnumerable,FileSystem,String,TransferOptions,Int32,Boolean)"/>.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.  Specify null to see if remoteFilesToTransfer is not empty.  If the directory path is specified, all files and subdirectories in that directory are downloaded to the given destination.</param>
        /// <param name="includeBaseDirectory">If true, then the remote directory's name is used as the first directory element to be created under the destination path.  Otherwise, the download contents are copied directly under the destination path.</param>
        /// <param name="remoteFilesToTransfer">Specifies a set of remote files to download. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see> .  Specify a subdirectory directly under the directory path to download just that subdirectory; or specify null to just download what's in the given directory.</param>
        /// <param name="destinationFileSystem">Destinaton <see cref="ComponentPro.IO.FileSystem">FileSystem</see> object.</param>
        /// <param name="destinationDirectoryPath">The destinaton file system's directory path to upload the given remote directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="threads">
        /// Number of parallel threads to run for the transfer.
        /// </param>
        /// <param name="waitForThreads">If true, then when this method returns, all created threads have already terminated.  If false, then this method returns after having scheduled all directory/file transfers, which takes place across parallel threads.  Specify false for the best performance in the common case.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, bool includeBaseDirectory, System.Collections.IEnumerable remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
        {
            ValidateTransferParameters(remotePath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, "destinationDirectoryPath", options, threads);
            // Null as the last argument means no extra per-call state is given to
            // TransferToDirectory.
            return ComponentPro.IO.FileSystem.TransferToDirectory(this, remotePath, includeBaseDirectory, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads, null);
        }

        /// <summary>
        /// <hl>Downloads the given directory and/or files from the remote path to the given local path in a blocking manner.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Download(String,Boolean,IEnumerable,String,TransferOptions,Int32,Boolean)"/>.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to upload.  Possibly empty string (refers to the root dir), null to upload the given <em>remoteFilesToTransfer</em> .  If the directory path is specified, all files and subdirectories in that directory are downloaded to the given destination.</param>
        /// <param name="includeBaseDirectory">If true, then the remote directory's name is used as the first directory element to be created under the destination path <em>localPath</em> .  Otherwise, the download contents are copied directly under the destination path <em>localPath</em> .</param>
        /// <param name="remoteFilesToTransfer">Specifies a set of remote files to download. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>.  Specify a subdirectory or file directly under the directory path to download just that subdirectory or file; or specify null to just download what's in the given directory.</param>
        /// <param name="localPath">Local path where the files are downloaded to.</param>
        /// <param name="options"><see cref="ComponentPro.IO.TransferOptions">TransferOptions</see> object which holds all parameters for the transfer.</param>
        /// <param name="threads">Number of threads to run downloads on.</param>
        /// <param name="waitForThreads">If true - wait for all threads end all downloading jobs.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and number of files that have been transferred to the given local path.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, bool includeBaseDirectory, System.Collections.IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options, int threads, bool waitForThreads)
        {
            // Each call creates its own DiskFileSystem as the destination; it is both validated
            // against and written to.
            DiskFileSystem destinationFileSystem = new DiskFileSystem();
            // The argument name passed is "localPath" so exceptions name the parameter the caller
            // actually used.
            ValidateTransferParameters(remotePath, remoteFilesToTransfer, destinationFileSystem, localPath, "localPath", options, threads);
            // This instance is the source and the disk is the destination; with threads greater
            // than 0 and waitForThreads false the statistics may be returned while transfers still
            // run.
            return ComponentPro.IO.FileSystem.TransferToDirectory(this, remotePath, includeBaseDirectory, remoteFilesToTransfer, destinationFileSystem, localPath, options, threads, waitForThreads, null);
        }

        /// <summary>
        /// <hl>Downloads all files in the given <em>remoteFilesToTransfer</em> enumerable to the given local path.
        /// Any directories specified in <em>remoteFilesToTransfer</em>  are not included as the first level of directories when the transfer is performed.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Download(IEnumerable,String,TransferOptions,Int32,Boolean)"/>.
        /// </hl>
        /// </summary>
        /// <param name="remoteFilesToTransfer">Specifies a set of remote files to download. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see> .  Specify a subdirectory directly under the directory path to download just that subdirectory; or specify null to just download what's in the given directory.</param>
        /// <param name="localPath">Local path where the remote files are downloaded to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="threads">Number of threads to run downloads on.</param>
        /// <param name="waitForThreads">If true - wait for all threads end all downloading jobs.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and number of files that have been transferred to the given local path.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Download(System.Collections.IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options, int threads, bool waitForThreads)
        {
            // A null path with false for the base directory means only the listed items are
            // downloaded, each placed directly under localPath.
            return Download(null, false, remoteFilesToTransfer, localPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Download(Sftp,String,Boolean,IEnumerable,FileSystem,String,TransferOptions,Int32,Boolean)"/>.
        /// </hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to upload.</param>
        /// <param name="localPath">Local path where to download the given remote directory.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="threads">Number of threads to run downloads on.</param>
        /// <param name="waitForThreads">If true - wait for all threads (which run some transfer jobs) to terminate before returning.  If false, return from this method while the files/directories transfer continues in parallel threads.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Download(String remotePath, String localPath, TransferOptions options, int threads, bool waitForThreads)
        {
            // IsBaseDirectoryNameMissing may rewrite remotePath through the ref argument, and its
            // return value decides whether the directory's own name becomes the first level under
            // the destination.
            bool includeBaseDirectory = IsBaseDirectoryNameMissing(ref remotePath);
            return Download(remotePath, includeBaseDirectory, null, localPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination.
        /// Existing files at the destination are overwritten.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.</param>
        /// <param name="localPath">Local destination path where to download the given remote directory.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories have been tranferred to the given local path.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Download(String remotePath, String localPath, int threads, bool waitForThreads)
        {
            // This overload always overwrites existing files and uses no search condition.
            TransferOptions options = new TransferOptions(null, FileOverwriteMode.Overwrite);
            // The path is rewritten by ref before it is used, so the downstream call sees the
            // adjusted path, not the caller's.
            bool includeBaseDirectory = IsBaseDirectoryNameMissing(ref remotePath);
            return Download(remotePath, includeBaseDirectory, null, localPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// <hl>Downloads the given directory and/or files from the remote path to the given destination file system.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Download(Sftp,String,Boolean,IEnumerable,FileSystem,String,TransferOptions,Int32,Boolean)"/>.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.  Specify null to see if remoteFilesToTransfer is not empty.  If the directory path is specified, all files and subdirectories in that directory are downloaded to the given destination.</param>
        /// <param name="includeBaseDirectory">If true, then the remote directory's name is used as the first directory element to be created under the destination path.  Otherwise, the download contents are copied directly under the destination path.</param>
        /// <param name="remoteFilesToTransfer">Specifies a set of remote files to download. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see> .  Specify a subdirectory directly under the directory path to download just that subdirectory; or specify null to just download what's in the given directory.</param>
        /// <param name="destinationFileSystem">Destinaton <see cref="ComponentPro.IO.FileSystem">FileSystem</see> object.</param>
        /// <param name="destinationDirectoryPath">The destinaton file system's directory path to upload the given remote directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, bool includeBaseDirectory, System.Collections.IEnumerable remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
        {
            // 0 threads and false make this a blocking call on the calling thread.
            return Download(remotePath, includeBaseDirectory, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// <hl>Downloads the given directory and/or files from the remote path to the given local path.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Download(String,Boolean,IEnumerable,String,TransferOptions,Int32,Boolean)"/>.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to upload.  Possibly empty string (refers to the root dir), null to upload the given <em>remoteFilesToTransfer</em> .  If the directory path is specified, all files and subdirectories in that directory are downloaded to the given destination.</param>
        /// <param name="includeBaseDirectory">If true, then the remote directory's name is used as the first directory element to be created under the destination path <em>localPath</em> .  Otherwise, the download contents are copied directly under the destination path <em>localPath</em> .</param>
        /// <param name="remoteFilesToTransfer">Specifies a set of remote files to download. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>.  Specify a subdirectory or file directly under the directory path to download just that subdirectory or file; or specify null to just download what's in the given directory.</param>
        /// <param name="localPath">Local path where the files are downloaded to.</param>
        /// <param name="options"><see cref="ComponentPro.IO.TransferOptions">TransferOptions</see> object which holds all parameters for the transfer.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and number of files that have been transferred to the given local path.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, bool includeBaseDirectory, System.Collections.IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options)
        {
            // Blocking form: no worker threads and nothing left running on return.
            return Download(remotePath, includeBaseDirectory, remoteFilesToTransfer, localPath, options, 0, false);
        }

        /// <summary>
        /// <hl>Downloads all files in the given <em>remoteFilesToTransfer</em> enumerable to the given local path.
        /// Any directories specified in <em>remoteFilesToTransfer</em>  are not included as the first level of directories when the transfer is performed. This method performs a blocking transfer.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Download(IEnumerable,String,TransferOptions,Int32,Boolean)"/>.
        /// </hl>
        /// </summary>
        /// <param name="remoteFilesToTransfer">Specifies a set of remote files to download. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see> .  Specify a subdirectory directly under the directory path to download just that subdirectory; or specify null to just download what's in the given directory.</param>
        /// <param name="localPath">Local path where the remote files are downloaded to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and number of files that have been transferred to the given local path.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Download(System.Collections.IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options)
        {
            // Null path and 0 threads: a blocking download of the given items only.
            return Download(null, false, remoteFilesToTransfer, localPath, options, 0, false);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination. This method performs a blocking transfer (i.e. 0 threads are spawned).
        /// The download works according to the given <see cref="T:ComponentPro.IO.TransferOptions">TransferOptions</see> object, i.e. the TransferOption properties define transfer behaviour.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.</param>
        /// <param name="localPath">Local path where to download the given remote directory.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Download(String remotePath, String localPath, TransferOptions options)
        {
            // The path adjustment must happen before the call below, which receives the modified
            // remotePath and the flag it produced.
            bool includeBaseDirectory = IsBaseDirectoryNameMissing(ref remotePath);
            return Download(remotePath, includeBaseDirectory, null, localPath, options, 0, false);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination. This method performs a blocking transfer (i.e. 0 threads are spawned).
        /// The download mode is defined by the recursive and fileExistsAction parameters.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.</param>
        /// <param name="localPath">Local path where to download files and directories.</param>
        /// <param name="recursive">If set - download all subdirectories of the specified remote directory, otherwise - download files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, string localPath, bool recursive, FileOverwriteMode fileExistsAction)
        {
            // Symlinks are skipped unless the caller uses the overload that takes a
            // SymlinksResolveAction.
            return Download(remotePath, localPath, recursive, fileExistsAction, SymlinksResolveAction.Skip);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination. This method performs a blocking transfer (i.e. 0 threads are spawned).
        /// The download mode is defined by the recursive, fileExistsAction and symlinksResolveAction parameters.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.</param>
        /// <param name="localPath">Local path where to download files and directories.</param>
        /// <param name="recursive">If set - download all subdirectories of the specified remote directory, otherwise - download files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <param name="symlinksResolveAction">Specifies how to handle symlinks which are encountered during the download.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction)
        {
            // The base-directory flag comes from the path itself rather than from the caller; use
            // the overload below to choose it explicitly.
            bool includeBaseDirectory = IsBaseDirectoryNameMissing(ref remotePath);
            return Download(remotePath, includeBaseDirectory, localPath, recursive, fileExistsAction, symlinksResolveAction);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination. This method performs a blocking transfer (i.e. 0 threads are spawned).
        /// The download mode is defined by the recursive, fileExistsAction and symlinksResolveAction parameters.</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.</param>
        /// <param name="includeBaseDirectory">If true, then the remote directory's name is used as the first directory element to be created under the destination path <em>localPath</em> .  Otherwise, the download contents are copied directly under the destination path <em>localPath</em> .</param>
        /// <param name="localPath">Local path where to download files and directories.</param>
        /// <param name="recursive">If set - download all subdirectories of the specified remote directory, otherwise - download files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <param name="symlinksResolveAction">Specifies how to handle symlinks which are encountered during the download.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, bool includeBaseDirectory, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction)
        {
            // The first argument is true and the value used for the third is OptionValue.Auto;
            // recursion, overwrite mode and symlink handling come from the caller.
            TransferOptions options = new TransferOptions(true, recursive, OptionValue.Auto, null, fileExistsAction, symlinksResolveAction);
            return Download(remotePath, includeBaseDirectory, null, localPath, options, 0, false);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.</param>
        /// <param name="localPath">Local path where to download files and directories.</param>
        /// <param name="searchCondition">SearchCondition object which to be used for the current download.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, string localPath, SearchCondition searchCondition)
        {
            // Overwrite is fixed here; only the search condition is caller-controlled, and null
            // applies no filter.
            TransferOptions options = new TransferOptions(searchCondition, FileOverwriteMode.Overwrite);
            // Options are built before the path is adjusted; the order does not matter as the two
            // do not depend on each other.
            bool includeBaseDirectory = IsBaseDirectoryNameMissing(ref remotePath);
            return Download(remotePath, includeBaseDirectory, null, localPath, options, 0, false);
        }

        /// <summary>
        /// <hl>Downloads the given directory to the given local path.  All files and subdirectories in that directory are downloaded to the destination.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="remotePath">Remote directory path to download.</param>
        /// <param name="localPath">Local path where to download files and directories.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Download(string remotePath, string localPath)
        {
            // The cast picks the SearchCondition overload; a bare null would be ambiguous between
            // overloads.
            return Download(remotePath, localPath, (SearchCondition)null);
        }
        #endregion
        #region TransferToDirectory / UploadAsync variants

        /// <summary>
        /// Mirror of the download checks for uploads, with source and destination swapped: the
        /// source side may be null when a file set is given, while the remote destination is always
        /// checked.
        /// </summary>
        private void ValidateTransferParameters(FileSystem sourceFileSystem, string sourcePath, string sourcePathArgumentName, System.Collections.IEnumerable sourceFilesToTransfer, string remotePath, TransferOptions options, int threads)
        {
            if (sourceFileSystem == null)
            {
                throw new ArgumentNullException("sourceFileSystem");
            }
            // A null source path is valid only when sourceFilesToTransfer supplies the items;
            // otherwise nothing would be uploaded.
            if (sourcePath == null)
            {
                if (sourceFilesToTransfer == null)
                {
                    throw new ArgumentException("No directory path or files specified to upload.");
                }
            }
            else sourceFileSystem.ValidatePathCanBeEmpty(sourcePath, sourcePathArgumentName);

            // The remote path is never allowed to be null here, unlike the source path, though it
            // may be empty.
            ValidatePathCanBeEmpty(remotePath, "remotePath");
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            // Zero threads means a blocking transfer on the calling thread; negative values throw.
            if (threads < 0)
            {
                throw new ArgumentOutOfRangeException("threads", "Argument is out of range of valid values.");
            }

        }



        /// <summary>
        /// <hl>Uploads the given directory and/or files from the source file system to the given remote path in a blocking manner.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Upload(FileSystem,String,Boolean,IEnumerable,String,TransferOptions,Int32,Boolean)"/>.</hl>
        /// </summary>
        /// <param name="sourceFileSystem">FileSystem object to upload files from.</param>
        /// <param name="sourcePath">Local directory path to upload.  Specify null to see if sourceFilesToTransfer is not empty.  If the directory path is specified, all files and subdirectories in that directory are uploaded to the given remote destination.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path.  Otherwise, the upload contents are copied directly under the remote path.</param>
        /// <param name="sourceFilesToTransfer">Specifies a set of local files to upload. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see> .  Specify a subdirectory directly under the directory path to upload just that subdirectory; or specify null to just upload what's in the given directory.</param>
        /// <param name="remotePath">The remote path to upload the given local directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="threads">
        /// Number of parallel threads to run for the transfer.
        /// </param>
        /// <param name="waitForThreads">If true, then when this method returns, all created threads have already terminated.  If false, then this method returns after having scheduled all directory/file transfers, which takes place across parallel threads.  Specify false for the best performance in the common case.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Upload(FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, System.Collections.IEnumerable sourceFilesToTransfer, string remotePath, TransferOptions options, int threads, bool waitForThreads)
        {
            ValidateTransferParameters(sourceFileSystem, sourcePath, "sourcePath", sourceFilesToTransfer, remotePath, options, threads);
            // Upload reverses the roles of the download: the given file system is the source and
            // this instance is the destination.
            return ComponentPro.IO.FileSystem.TransferToDirectory(sourceFileSystem, sourcePath, includeBaseDirectory, sourceFilesToTransfer, this, remotePath, options, threads, waitForThreads, null);
        }

        /// <summary>
        /// <hl>Uploads the given directory and/or files from the given local path to the given remote path in a blocking manner.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Upload(String,Boolean,IEnumerable,String,TransferOptions,Int32,Boolean)"/>.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.  Possibly empty string (refers to the root dir), null to upload the given <em>sourceFilesToTransfer</em> .  If the directory path is specified, all files and subdirectories in that directory are uploaded to the given remote destination.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em> .  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em> .</param>
        /// <param name="localFilesToTransfer">Specifies a set of local files to upload. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>.  Specify a subdirectory or file directly under the directory path to upload just that subdirectory or file; or specify null to just upload what's in the given directory.</param>
        /// <param name="remotePath">The remote path to upload the given local directory and/or files to.</param>
        /// <param name="options"><see cref="ComponentPro.IO.TransferOptions">TransferOptions</see> object which holds all parameters for the transfer.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and number of files that have been transferred to the remote file system.
        /// </returns>
        public FileSystemTransferStatistics Upload(string localPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options, int threads, bool waitForThreads)
        {
            // A fresh DiskFileSystem is the source for this call; validation uses it so local path
            // rules apply to localPath.
            DiskFileSystem sourceFileSystem = new DiskFileSystem();
            // "localPath" is passed as the argument name so errors point to this method's
            // parameter, not to sourcePath.
            ValidateTransferParameters(sourceFileSystem, localPath, "localPath", localFilesToTransfer, remotePath, options, threads);
            // With threads set and waitForThreads false this returns after scheduling, so the
            // statistics may not yet be final.
            return ComponentPro.IO.FileSystem.TransferToDirectory(sourceFileSystem, localPath, includeBaseDirectory, localFilesToTransfer, this, remotePath, options, threads, waitForThreads, null);
        }

        /// <summary>
        /// <hl>Uploads all files in the given <em>localFilesToTransfer</em> enumerable to the given remote path.
        /// Any directories specified in <em>localFilesToTransfer</em>  are not included as the first level of directories when the transfer is performed.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Upload(IEnumerable,String,TransferOptions,Int32,Boolean)"/>.
        /// </hl>
        /// </summary>
        /// <param name="localFilesToTransfer">Specifies a set of local files to upload. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see> , <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see> .  Specify a subdirectory directly under the directory path to upload just that subdirectory; or specify null to just upload what's in the given directory.</param>
        /// <param name="remotePath">The remote path to upload the given local directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and number of files that have been transferred to the remote file system.
        /// </returns>
        public FileSystemTransferStatistics Upload(System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options, int threads, bool waitForThreads)
        {
            // A null local path forces the file set to be used; it must then be non-null or
            // validation throws.
            return Upload(null, false, localFilesToTransfer, remotePath, options, threads, waitForThreads);
        }

        /// <summary>
        /// <hl>Uploads the given local directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// This method is a session-wide equivalent to <see cref="M:Sftp.Upload(FileSystem,String,Boolean,IEnumerable,String,TransferOptions,Int32,Boolean)"/>.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="threads">
        /// Number of parallel threads to run for the transfer.
        /// </param>
        /// <param name="waitForThreads">If true - wait for all threads (which run some transfer jobs) to terminate before returning.  If false, return from this method while the files/directories transfer continues in parallel threads.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Upload(String localPath, String remotePath, TransferOptions options, int threads, bool waitForThreads)
        {
            // Local paths are checked through DiskFileSystem.Default rather than this instance, so
            // the local rules for absolute paths apply; localPath may be rewritten by ref.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options, threads, waitForThreads);
        }

        /// <summary>
        /// <hl>Uploads the given directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// No <see cref="T:ComponentPro.IO.SearchCondition">SearchCondition</see> is used for the transfer (all files and dirs in the given local path are transferred.
        /// To use conditions, use the <see cref="Upload(String, String, TransferOptions)">Upload(String, String, TransferOptions)</see> overload.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Upload(String localPath, String remotePath, int threads, bool waitForThreads)
        {
            // Uploads through this overload always overwrite and apply no search condition.
            TransferOptions options = new TransferOptions(null, FileOverwriteMode.Overwrite);
            // Same local path adjustment as the other upload overloads; the returned flag controls
            // whether the local directory's name is created under remotePath.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options, threads, waitForThreads);
        }

        /// <summary>
        /// <hl>Uploads the given directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination. This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="searchCondition">SearchCondition object which to be used for the given upload.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Upload(String localPath, String remotePath, SearchCondition searchCondition)
        {
            TransferOptions options = new TransferOptions(searchCondition, FileOverwriteMode.Overwrite);
            // localPath is rewritten before the upload call; the blocking path passes 0 threads
            // and false for waitForThreads.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options, 0, false);
        }

        /// <summary>
        /// <hl>Uploads the given directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination. This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Upload(String localPath, String remotePath, bool recursive, FileOverwriteMode fileExistsAction)
        {
            // The flag from the path check is forwarded to the overload that builds options from
            // recursive and fileExistsAction.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return Upload(localPath, includeBaseDirectory, remotePath, recursive, fileExistsAction);
        }

        /// <summary>
        /// <hl>Uploads the given directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).
        /// The upload mode is defined by the recursive and fileExistsAction parameters.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em> .  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em> .</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Upload(String localPath, bool includeBaseDirectory, String remotePath, bool recursive, FileOverwriteMode fileExistsAction)
        {
            // Symlinks are always skipped on this upload path; there is no parameter to change it.
            TransferOptions options = new TransferOptions(true, recursive, OptionValue.Auto, null, fileExistsAction, SymlinksResolveAction.Skip);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options, 0, false);
        }

        /// <summary>
        /// <hl>Uploads the given directory from the local path to the given remote path, overwriting existing files.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        /// 
        public FileSystemTransferStatistics Upload(String localPath, String remotePath)
        {
            // Recursive upload with overwrite is the default for the two-path form.
            return Upload(localPath, remotePath, true, FileOverwriteMode.Overwrite);
        }

        /// <summary>
        /// <hl>Uploads the given directory and/or files from the source file system to the given remote path.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="sourceFileSystem">FileSystem object to upload files from.</param>
        /// <param name="sourcePath">Source directory path to upload, or null to upload the given <em>sourceFilesToTransfer</em> .</param>
        /// <param name="includeBaseDirectory">If true, then the source directory's name is used as the first directory element to be created under the remote destination path.  Otherwise, the upload contents are copied directly under the remote path.</param>
        /// <param name="sourceFilesToTransfer">Specifies a set of source files to upload.</param>
        /// <param name="remotePath">The remote path to upload the given directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Upload(FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, System.Collections.IEnumerable sourceFilesToTransfer, string remotePath, TransferOptions options)
        {
            // Blocking form of the general upload with no worker threads.
            return Upload(sourceFileSystem, sourcePath, includeBaseDirectory, sourceFilesToTransfer, remotePath, options, 0, false);
        }

        /// <summary>
        /// <hl>Uploads the given directory and/or files from the given local path to the given remote path.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload, or null to upload the given <em>localFilesToTransfer</em> .</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em> .  Otherwise, the upload contents are copied directly under <em>remotePath</em> .</param>
        /// <param name="localFilesToTransfer">Specifies a set of local files to upload.</param>
        /// <param name="remotePath">The remote path to upload the given local directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Upload(string localPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options)
        {
            // Blocking form with a disk source and no worker threads.
            return Upload(localPath, includeBaseDirectory, localFilesToTransfer, remotePath, options, 0, false);
        }

        /// <summary>
        /// <hl>Uploads all files in the given <em>localFilesToTransfer</em> enumerable to the given remote path.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="localFilesToTransfer">Specifies a set of local files to upload.</param>
        /// <param name="remotePath">The remote path to upload the given files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object which holds the number of directories and files transferred.
        /// </returns>
        public FileSystemTransferStatistics Upload(System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options)
        {
            // Null path and 0 threads: a blocking upload of the given items only.
            return Upload(null, false, localFilesToTransfer, remotePath, options, 0, false);
        }

        /// <summary>
        /// <hl>Uploads the given local directory to the given remote path with the given transfer options.
        /// This method performs a blocking transfer (i.e. 0 threads are spawned).</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <returns>
        /// <see cref="T:ComponentPro.IO.FileSystemTransferStatistics">FileSystemTransferStatistics</see> object with information about how many files and directories are tranferred.
        /// </returns>
        public FileSystemTransferStatistics Upload(string localPath, string remotePath, TransferOptions options)
        {
            // The adjusted localPath and its base-directory flag replace the caller's values
            // before uploading.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return Upload(localPath, includeBaseDirectory, null, remotePath, options, 0, false);
        }

        #endregion

        #region UploadCompleted Event
        /// <summary>
        /// Occurs after a UploadAsync call has been completed.
        /// </summary>
        [Description("Occurs after a UploadAsync call has been completed.")]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> UploadCompleted
        {
            // Add and remove lock on this instance, keeping concurrent changes to the handler list
            // consistent.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                km += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                km -= value;
            }
        }

        /// <summary>
        /// Called on the client thread to raise the UploadCompleted event.
        /// </summary>
        protected virtual void OnUploadCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
        {
            // Reading the field once guards against it becoming null after the check.
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> eventHandler = km;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        #endregion
        #region Members

        /// <summary>
        /// Occurs after a DownloadAsync call has been completed.
        /// </summary>
        [Description("Occurs after a DownloadAsync call has been completed.")]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> DownloadCompleted
        {
            // Same instance-level lock as the other completion events.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                kn += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                kn -= value;
            }
        }

        /// <summary>
        /// Called on the client thread to raise the DownloadCompleted event.
        /// </summary>
        protected virtual void OnDownloadCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
        {
            // A local copy keeps the null check and the call consistent if a handler is removed
            // meanwhile.
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> eventHandler = kn;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        #endregion
        #region Upload/Download variants

        /// <summary>
        /// Asynchronously uploads the specified local file/directory to the given remote path with specified upload options.
        /// </summary>
        /// <param name="localPath">Local file path or a local directory path to be uploaded.</param>
        /// <param name="remotePath">Remote path where to upload the given local item.</param>
        /// <param name="options">
        /// TransferOptions object.
        /// </param>
        /// <param name="callback"> <em>A ExtendedAsyncCompletedEventHandler</em>
        /// delegate to which to send the result of the operation, or null.
        /// </param>
        /// <param name="userState">A user-defined object that is passed to the callback method.
        /// </param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // The local path check happens before any validation in the core overload, so a
            // rewritten localPath is what gets validated and scheduled.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return UploadAsync(localPath, includeBaseDirectory, null, remotePath, options, callback, userState);
        }


        /// <summary>
        /// Asynchronously uploads the specified local file/directory to the given remote path with specified upload options.
        /// </summary>
        /// <param name="localPath">Local file path or a local directory path to be uploaded.</param>
        /// <param name="remotePath">Remote path where to upload the given local item.</param>
        /// <param name="options">
        /// TransferOptions object.
        /// </param>
        /// <param name="userState">A user-defined object that is passed to the callback method.
        /// </param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, TransferOptions options, object userState)
        {
            // The default callback routes completion to the UploadCompleted event.
            return UploadAsync(localPath, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }


        /// <summary>
        /// Asynchronously uploads the specified local file/directory to the given remote path with specified upload options.
        /// </summary>
        /// <param name="localPath">Local file path or a local directory path to be uploaded.</param>
        /// <param name="remotePath">Remote path where to upload the given local item.</param>
        /// <param name="options">
        /// TransferOptions object.
        /// </param>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, TransferOptions options)
        {
            return UploadAsync(localPath, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), null);
        }


        /// <summary>
        /// Asynchronously uploads the specified local file/directory to the given remote path with specified upload mode.
        /// </summary>
        /// <param name="localPath">Local file path or a local directory path to be uploaded.</param>
        /// <param name="remotePath">Remote path where to upload the given local item.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <param name="callback"> <em>A ExtendedAsyncCompletedEventHandler</em>
        /// delegate to which to send the result of the operation, or null.
        /// </param>
        /// <param name="userState">A user-defined object that is passed to the callback method.
        /// </param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, bool recursive, FileOverwriteMode fileExistsAction, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // localPath is adjusted by ref, then passed with its flag into the overload that
            // builds TransferOptions.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return UploadAsync(localPath, includeBaseDirectory, remotePath, recursive, fileExistsAction, callback, userState);
        }


        /// <summary>
        /// Asynchronously uploads the specified local file/directory to the given remote path with specified upload mode.
        /// </summary>
        /// <param name="localPath">Local file path or a local directory path to be uploaded.</param>
        /// <param name="remotePath">Remote path where to upload the given local item.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <param name="userState">A user-defined object that is passed to the callback method.
        /// </param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, bool recursive, FileOverwriteMode fileExistsAction, object userState)
        {
            return UploadAsync(localPath, remotePath, recursive, fileExistsAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }


        /// <summary>
        /// Asynchronously uploads the specified local file/directory to the given remote path with specified upload mode.
        /// </summary>
        /// <param name="localPath">Local file path or a local directory path to be uploaded.</param>
        /// <param name="remotePath">Remote path where to upload the given local item.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, bool recursive, FileOverwriteMode fileExistsAction)
        {
            return UploadAsync(localPath, remotePath, recursive, fileExistsAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), null);
        }


        /// <summary>
        /// <hl>Asynchronously uploads the given directory and/or files from the source file system to the given remote path.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.  Possibly empty string (refers to the root dir), null to upload the given <em>localFilesToTransfer</em> .  If the directory path is specified, all files and subdirectories in that directory are uploaded to the given remote destination.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em> .  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em> .</param>
        /// <param name="localFilesToTransfer">
        /// Specifies a set of local files to upload. Possible types are
        /// <see cref="ProgressTransferItem">ProgressTransferItem</see> ,
        /// <see cref="T:System.String">string</see>
        /// and
        /// <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>
        /// .  Specify a subdirectory or file directly under the directory path to upload just that subdirectory or file.
        /// </param>
        /// <param name="remotePath">The remote path to upload the given local direcotry and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="callback"> <em>A ExtendedAsyncCompletedEventHandler</em>
        /// delegate to which to send the result of the operation, or null.
        /// </param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // A new DiskFileSystem is made per call and both validates the local path and is
            // handed to the background work as the source.
            FileSystem sourceFileSystem = new DiskFileSystem();
            // Validation runs before scheduling so bad arguments throw on the caller's thread
            // instead of reaching the callback as a failed result.
            ValidateTransferParameters(sourceFileSystem, localPath, "localPath", localFilesToTransfer, remotePath, options, 0);
            // The local file system goes to the shared FileSystem.ExecuteAsyncMethod, not this
            // class's own, and this instance rides in the argument array as the destination, after
            // the source system, source path, base-directory flag and file set. Threads are always
            // validated as 0 here, so this path takes no thread count.
            return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, new AsyncMethodInvoker(ComponentPro.IO.FileSystem.ExecuteAsyncMethod), 0, new object[] { sourceFileSystem, localPath, includeBaseDirectory, localFilesToTransfer, this, remotePath, options });
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given directory and/or files from the source file system to the given remote path.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.  Possibly empty string (refers to the root dir), null to upload the given <em>localFilesToTransfer</em> . If the directory path is specified, all files and subdirectories in that directory are uploaded to the given remote destination.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em>.  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em>.</param>
        /// <param name="localFilesToTransfer">Specifies a set of local files to upload. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see>, <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>. Specify a subdirectory or file directly under the directory path to upload just that subdirectory or file.</param>
        /// <param name="remotePath">The remote path to upload the given local directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="userState">A user-defined object that is passed to the callback method.</param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options, object userState)
        {
            return UploadAsync(localPath, includeBaseDirectory, localFilesToTransfer, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given directory and/or files from the source file system to the given remote path.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.  Possibly empty string (refers to the root dir), null to upload the given <em>localFilesToTransfer</em> . If the directory path is specified, all files and subdirectories in that directory are uploaded to the given remote destination.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em>.  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em>.</param>
        /// <param name="localFilesToTransfer">Specifies a set of local files to upload. Possible types are <see cref="ProgressTransferItem">ProgressTransferItem</see>, <see cref="T:System.String">string</see> and <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>. Specify a subdirectory or file directly under the directory path to upload just that subdirectory or file.</param>
        /// <param name="remotePath">The remote path to upload the given local directory and/or files to.</param>
        /// <param name="options">TransferOptions object.</param>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, bool includeBaseDirectory, System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options)
        {
            return UploadAsync(localPath, includeBaseDirectory, localFilesToTransfer, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), null);
        }


        /// <summary>
        /// <hl>Asynchronously Uploads the given local directory to the given remote path, overwriting existing files.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="searchCondition">Specifies a local file system subset to upload.</param>
        /// <param name="callback"> <em>A ExtendedAsyncCompletedEventHandler</em>
        /// delegate to which to send the result of the operation, or null.
        /// </param>
        /// <param name="userState">A user-defined object that is passed to the callback method.</param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // Existing remote files are always overwritten by this overload; only the filter
            // varies.
            TransferOptions options = new TransferOptions(searchCondition, FileOverwriteMode.Overwrite);
            // The path is adjusted after the options are made; the search condition may be null,
            // which means no filtering.
            bool includeBaseDirectory = DiskFileSystem.Default.IsBaseDirectoryNameMissing(ref localPath);
            return UploadAsync(localPath, includeBaseDirectory, null, remotePath, options, callback, userState);
        }

        /// <summary>
        /// <hl>Asynchronously Uploads the given local directory to the given remote path, overwriting existing files.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="searchCondition">Specifies a local file system subset to upload.</param>
        /// <param name="userState">A user-defined object that is passed to the callback method.</param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, SearchCondition searchCondition, object userState)
        {
            return UploadAsync(localPath, remotePath, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }

        /// <summary>
        /// <hl>Asynchronously Uploads the given local directory to the given remote path, overwriting existing files.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="searchCondition">Specifies a local file system subset to upload.</param>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, SearchCondition searchCondition)
        {
            return UploadAsync(localPath, remotePath, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), null);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given local directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// Existing files at the destination are overwritten.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="callback"> <em>A ExtendedAsyncCompletedEventHandler</em>
        /// delegate to which to send the result of the operation, or null.
        /// </param>
        /// <param name="userState">A user-defined object that is passed to the callback method.</param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // The cast selects the SearchCondition overload; null means every file and directory
            // is uploaded.
            return UploadAsync(localPath, remotePath, (SearchCondition)null, callback, userState);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given local directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// Existing files at the destination are overwritten.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="userState">A user-defined object that is passed to the callback method.</param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath, object userState)
        {
            return UploadAsync(localPath, remotePath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given local directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// Existing files at the destination are overwritten.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, string remotePath)
        {
            return UploadAsync(localPath, remotePath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), null);
        }

        /// <summary>
        /// <hl>
        /// Asynchronously uploads the given local directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// The upload mode is defined by the recursive and fileExistsAction parameters.
        /// </hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em> .  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em> .</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <param name="callback"> <em>A ExtendedAsyncCompletedEventHandler</em>
        /// delegate to which to send the result of the operation, or null.
        /// </param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, bool includeBaseDirectory, string remotePath, bool recursive, FileOverwriteMode fileExistsAction, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // Same fixed option set as the blocking upload: symlinks skipped, OptionValue.Auto,
            // recursion and overwrite from the caller.
            TransferOptions options = new TransferOptions(true, recursive, OptionValue.Auto, null, fileExistsAction, SymlinksResolveAction.Skip);
            return UploadAsync(localPath, includeBaseDirectory, null, remotePath, options, callback, userState);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given local directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// The upload mode is defined by the recursive and fileExistsAction parameters.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em>.  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em>.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        /// <param name="userState">A user-defined object that is passed to the callback method.</param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, bool includeBaseDirectory, string remotePath, bool recursive, FileOverwriteMode fileExistsAction, object userState)
        {
            return UploadAsync(localPath, includeBaseDirectory, remotePath, recursive, fileExistsAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given local directory to the given remote path.  All files and subdirectories in that directory are uploaded to the destination.
        /// The upload mode is defined by the recursive and fileExistsAction parameters.</hl>
        /// </summary>
        /// <param name="localPath">Local directory path to upload.</param>
        /// <param name="includeBaseDirectory">If true, then the local directory's name is used as the first directory element to be created under the remote destination path <em>remotePath</em>.  Otherwise, the upload contents are copied directly under the remote destination path <em>remotePath</em>.</param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="recursive">If set - upload all subdirectories of the specified remote directory, otherwise - upload files only (not the subdirectories).</param>
        /// <param name="fileExistsAction">FileOverwriteMode mode applies when the file at the given destination
        /// path already exists as a file.</param>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(string localPath, bool includeBaseDirectory, string remotePath, bool recursive, FileOverwriteMode fileExistsAction)
        {
            return UploadAsync(localPath, includeBaseDirectory, remotePath, recursive, fileExistsAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), null);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given file enumerable to the given remote path.
        /// No directories are included as the first level of directories when the transfer is performed.
        /// </hl>
        /// </summary>
        /// <param name="localFilesToTransfer">
        /// Specifies a set of local files to upload. Possible types are
        /// <see cref="ProgressTransferItem">ProgressTransferItem</see> ,
        /// <see cref="T:System.String">string</see>
        /// and
        /// <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>
        /// .  Specify a subdirectory directly under the directory path to upload just that subdirectory.
        /// </param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="callback"> <em>A ExtendedAsyncCompletedEventHandler</em>
        /// delegate to which to send the result of the operation, or null.
        /// </param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // Passing a null path means localFilesToTransfer must be non-null, otherwise
            // validation throws ArgumentException.
            return UploadAsync(null, false, localFilesToTransfer, remotePath, options, callback, userState);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given file enumerable to the given remote path.
        /// No directories are included as the first level of directories when the transfer is performed.
        /// </hl>
        /// </summary>
        /// <param name="localFilesToTransfer">
        /// Specifies a set of local files to upload. Possible types are
        /// <see cref="ProgressTransferItem">ProgressTransferItem</see> ,
        /// <see cref="T:System.String">string</see>
        /// and
        /// <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>
        /// .  Specify a subdirectory directly under the directory path to upload just that subdirectory.
        /// </param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="options">TransferOptions object.</param>
        /// <param name="userState">A user-defined object that is passed to the callback method.</param>
        /// <returns>ExtendedAsyncResult object that represents the asynchronous upload.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options, object userState)
        {
            return UploadAsync(localFilesToTransfer, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), userState);
        }

        /// <summary>
        /// <hl>Asynchronously uploads the given file enumerable to the given remote path.
        /// No directories are included as the first level of directories when the transfer is performed.
        /// </hl>
        /// </summary>
        /// <param name="localFilesToTransfer">
        /// Specifies a set of local files to upload. Possible types are
        /// <see cref="ProgressTransferItem">ProgressTransferItem</see> ,
        /// <see cref="T:System.String">string</see>
        /// and
        /// <see cref="T:ComponentPro.IO.FileSystemItem">FileSystemItem</see>
        /// .  Specify a subdirectory directly under the directory path to upload just that subdirectory.
        /// </param>
        /// <param name="remotePath">Remote path where to upload the given local directory.</param>
        /// <param name="options">TransferOptions object.</param>
        public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(System.Collections.IEnumerable localFilesToTransfer, string remotePath, TransferOptions options)
        {
            return UploadAsync(localFilesToTransfer, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnUploadCompleted), null);
        }

        #endregion
    }
}
