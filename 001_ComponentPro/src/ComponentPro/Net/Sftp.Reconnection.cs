using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using ComponentPro;
using ComponentPro.Collections;
using ComponentPro.Diagnostics;
using ComponentPro.IO;

namespace ComponentPro.Net
{
    #region Sftp

    /// <summary>
    /// Secure File Transfer Protocol (SFTP) Client
    /// Provides secure file system access over an SSH channel
    /// </summary>
    public partial class Sftp : FileSystem, IRemoteFileSystem, ISecureShellClient
    {
        private bool c_LXM(Exception error, System.ComponentModel.AsyncOperation asyncOp)
        {
            // Let ReconnectionErrorChecking handlers decide first. Yes or No from a handler is
            // final; any other value falls through to the built-in classification below.
            ReconnectionErrorCheckingEventArgs args = new ReconnectionErrorCheckingEventArgs(asyncOp, error);
            OnReconnectionErrorChecking(args);

            switch (args.ReconnectionRequired)
            {
            case OptionValue.No:
                return false;
            case OptionValue.Yes:
                return true;
            }

            // Classify by the innermost exception, so a socket or session error wrapped in other
            // exceptions still leads to a reconnect.
            while (error.InnerException != null)
            {
                error = error.InnerException;
            }

            // Connection errors
            if (error is System.Net.Sockets.SocketException || error is InvalidOperationException)
            {
                return true;
            }

            // SecureShell errors
            SecureShellException ssh = error as SecureShellException;
            if (ssh != null && ssh.c_E6C)
            {
                return true;
            }

            // Sftp errors
            SftpException sftp = error as SftpException;
            if (sftp != null)
            {
                // Reconnect when the Sftp session is closed
                if (sftp.Status == SftpExceptionStatus.Timeout || sftp.Status == SftpExceptionStatus.ConnectionClosed)
                {
                    return true;
                }
            }
            // Anything not recognized above is not a connection loss, and the caller rethrows it.
            return false;
        }

        /// <summary>
        /// Re-establishes the session after a connection loss. It raises Reconnecting before each
        /// attempt, waits when needed, reconnects and re-authenticates, then restores the working
        /// directory and raises Reconnected. Cancelling, or running out of retries, ends it with an
        /// exception.
        /// </summary>
        private void c_QXM(Exception error, System.ComponentModel.AsyncOperation asyncOp)
        {
            // Attempts start at 1, so with ReconnectionMaxRetries = 3 the connect call is tried at
            // most three times. The failures raise the counter to 2, 3 and then 4, and 4 exceeds
            // the limit.
            int attempts = 1;
            // Capture the working directory before reconnecting, so it can be restored on the new
            // session.
            string currentDirectory = this.c_VUW;
            ReconnectingEventArgs args;
            while (true)
            {
                args = new ReconnectingEventArgs(asyncOp, error, attempts, false, 0);
                OnReconnecting(args);
                if (args.Cancel)
                {
                    c_J7C(TraceEventType.Information, c_VZ.Info, "Reconnection canceled. Error: " + error.Message);
                    throw error;
                }

                c_J7C(TraceEventType.Error, c_VZ.Info, "Connection to the server has been lost");

                int sleepStart = Environment.TickCount;
                // Wait only if no more than ReconnectionFailureDelay milliseconds separate now
                // from the tick value in c_CWM. Both values come from Environment.TickCount and
                // are subtracted as ints, so the difference stays correct when the tick counter
                // wraps.
                if (sleepStart - _lastConnectionRequestTimestamp <= ReconnectionFailureDelay)
                {
                    c_J7C(TraceEventType.Information, c_VZ.Info, string.Format("Waiting for {0} seconds to reconnect...", (float)ReconnectionFailureDelay / 1000));
                    int sleepTime;
                    // Poll every 50 ms instead of one long sleep, so a cancel request or a
                    // handler's Cancel flag stops the wait within about 50 ms.
                    while ((sleepTime = Environment.TickCount - sleepStart) < ReconnectionFailureDelay && !IsCanceling())
                    {
                        Thread.Sleep(50);
                        // Repeat Reconnecting with the elapsed wait in milliseconds, so handlers
                        // can show progress or cancel during the delay.
                        args = new ReconnectingEventArgs(asyncOp, error, attempts, true, sleepTime);
                        OnReconnecting(args);
                        if (args.Cancel)
                        {
                            c_J7C(TraceEventType.Information, c_VZ.Info, "Reconnection canceled. Error: " + error.Message);
                            throw error;
                        }
                    }
                }
                // Check again after the wait, because cancellation may have been requested while
                // it ran.
                if (IsCanceling())
                {
                    c_J7C(TraceEventType.Information, c_VZ.Info, "Reconnection canceled. Error: " + error.Message);
                    throw error;
                }

                c_J7C(TraceEventType.Information, c_VZ.Info, "Trying to reconnect...");
                c_XW(asyncOp, false);
                try
                {
                    ((IRemoteFileSystem)this).Connect(((IRemoteFileSystem)this).GetConnectionParameters());
                    ((IRemoteFileSystem)this).Authenticate(((IRemoteFileSystem)this).GetAuthenticationParameters());
                }
                catch (Exception ex)
                {
                    // RecordConnectionTime runs on every failed attempt, before the retry limit is checked.
                    RecordConnectionTime();
                    attempts++;
                    // Stop retrying once the limit is passed, or when the new error is not a
                    // connection loss. In that case the new error, not the original one,
                    // propagates to the caller.
                    if (attempts > ReconnectionMaxRetries || !c_LXM(ex, asyncOp))
                    {
                        encounteredFatalError = true;
                        c_J7C(TraceEventType.Error, c_VZ.Info, "Reconnection fails. Error: " + ex.Message);
                        throw;
                    }
                    // Try again. Reconnecting is raised for the new attempt number, and the delay
                    // is checked again.
                    continue;
                }
                break;
            }
            // Failing to restore the working directory is ignored, so a directory removed on the
            // server does not undo a good reconnect.
            if (currentDirectory != null)
            {
                try
                {
                    c_OXM(currentDirectory, asyncOp);
                }
                catch
                {
                }
            }
            // Reconnected carries the original error and the number of attempts it took.
            ReconnectedEventArgs args2 = new ReconnectedEventArgs(asyncOp, error, attempts);
            OnReconnected(args2);
        }

        /// <summary>
        /// The retry pattern below is shared by all the synchronous overrides. A value of 0 for
        /// ReconnectionMaxRetries runs the call once and lets every error propagate. Otherwise a
        /// connection-loss error triggers a reconnect and a full retry, and any other error is
        /// rethrown.
        /// </summary>
        protected internal override string CreateDirectorySync(string path, ComponentPro.IO.ProgressFileItem item, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_PXM(path, item, asyncOp);
            }
            string result;
            while (true)
            {
                try
                {
                    result = c_PXM(path, item, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    // If reconnection fails it throws, which leaves this loop. The loop only
                    // repeats after a successful reconnect.
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override void SetCurrentDirectorySync(string path, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                c_OXM(path, asyncOp);
                return;
            }
            while (true)
            {
                try
                {
                    c_OXM(path, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
        }

        protected internal override bool FileExistsSync(string filePath, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_RXM(filePath, asyncOp);
            }
            bool result;
            while (true)
            {
                try
                {
                    result = c_RXM(filePath, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override bool DirectoryExistsSync(string path, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_SXM(path, asyncOp);
            }
            bool result;
            while (true)
            {
                try
                {
                    result = c_SXM(path, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override void DeleteFileSync(string path, ComponentPro.IO.ProgressFileItem item, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                c_TXM(path, item, asyncOp);
                return;
            }
            while (true)
            {
                try
                {
                    c_TXM(path, item, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    // The delete may have reached the server before the connection dropped. If the
                    // file is already gone after reconnecting, the delete counts as done instead
                    // of being retried and failing.
                    if (!c_RXM(path, asyncOp))
                    {
                        break;
                    }
                    continue;
                }
                break;
            }
        }

        protected internal override void DeleteDirectorySync(string path, ComponentPro.IO.ProgressFileItem item, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                DeleteDirectoryLowLevel(path, item, asyncOp);
                return;
            }
            while (true)
            {
                try
                {
                    DeleteDirectoryLowLevel(path, item, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    // Same as for files: a directory that no longer exists after reconnecting
                    // means the earlier delete took effect.
                    if (!c_SXM(path, asyncOp))
                    {
                        break;
                    }
                    continue;
                }
                break;
            }
        }

        protected internal override FileInfoBase GetItemInfoSync(string path, ComponentPro.IO.GetItemInfoParts parts, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_VXM(path, asyncOp);
            }
            FileInfoBase result;
            while (true)
            {
                try
                {
                    result = c_VXM(path, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override DateTime GetLastWriteTimeSync(string path, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_WXM(path, asyncOp);
            }
            DateTime result;
            while (true)
            {
                try
                {
                    result = c_WXM(path, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override void SetLastWriteTimeSync(string path, DateTime time, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                c_XXM(path, time, asyncOp);
                return;
            }
            while (true)
            {
                try
                {
                    c_XXM(path, time, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
        }

        protected internal override long GetFileLengthSync(string path, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_YXM(path, asyncOp);
            }
            long result;
            while (true)
            {
                try
                {
                    result = c_YXM(path, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override FileInfoCollection ListDirectorySync(string path, string basePath, ComponentPro.IO.SearchCondition searchCondition, ComponentPro.IO.ListDirFlags flags, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_ZXM(path, basePath, searchCondition, flags, asyncOp);
            }
            FileInfoCollection result;
            while (true)
            {
                try
                {
                    result = c_ZXM(path, basePath, searchCondition, flags, asyncOp);
                }
                catch(Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override void RenameSync(string path, string newPath, ComponentPro.IO.ProgressFileItem item, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                c_AYM(path, newPath, item, asyncOp);
                return;
            }
            while (true)
            {
                try
                {
                    c_AYM(path, newPath, item, asyncOp);
                }
                catch(Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// On a connection loss this resumes the transfer instead of restarting it. It measures how
        /// much the destination really holds and moves both offsets forward by that amount.
        /// </summary>
        protected internal override long TransferDataFromFileToStreamSync(bool forComparison, ComponentPro.IO.ProgressFileItem currentProgressFileItem, Stream outputStream, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_BYM(forComparison, currentProgressFileItem, outputStream, asyncOp);
            }
            long result;
            while (true)
            {
                try
                {
                    result = c_BYM(forComparison, currentProgressFileItem, outputStream, asyncOp);
                }
                catch(Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    // Flush what the stream has buffered, so the destination length read below
                    // includes every byte already received. A flush failure is ignored, and the
                    // length is read anyway.
                    if (outputStream != null)
                    {
                        try
                        {
                            outputStream.Flush();
                        }
                        catch
                        {

                        }
                    }
                    long destinationLength;
                    try
                    {
                        // The length is read through the destination's own file system, which may
                        // be local or remote.
                        destinationLength = currentProgressFileItem.DestinationFileInfo.FileSystem.GetFileLengthSync(currentProgressFileItem.DestinationFileInfo.FullName, asyncOp);
                    }
                    catch
                    {
                        // If the destination length cannot be read, drop this attempt's bytes from
                        // the totals and retry from the unchanged offsets.
                        currentProgressFileItem.TransferStatistics.TotalBytesTransferred -= currentProgressFileItem.BytesTransferred;
                        currentProgressFileItem.BytesTransferred = 0;
                        continue;
                    }
                    // Example: DestinationOffset 1000 and a destination now 1500 bytes long give
                    // 500 bytes that arrived. Both offsets move to 1500 and 1000 + 500 in step.
                    long transferred = destinationLength - currentProgressFileItem.DestinationOffset;
                    currentProgressFileItem.DestinationOffset += transferred;
                    currentProgressFileItem.SourceOffset += transferred;
                    // Replace what progress reported for this attempt with what really arrived. If
                    // 600 bytes were counted but only 500 landed, the total drops by 100.
                    currentProgressFileItem.TransferStatistics.TotalBytesTransferred += transferred - currentProgressFileItem.BytesTransferred;
                    currentProgressFileItem.BytesTransferred = 0;
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override long TransferDataFromStreamToFileSync(ComponentPro.IO.ProgressFileItem currentProgressFileItem, Stream sourceStream, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_CYM(currentProgressFileItem, sourceStream, asyncOp);
            }
            long streamPosition;
            long result;
            while (true)
            {
                // Record the source position before each attempt, so a resume can seek back from a
                // known point. The value -1 marks a stream that cannot seek and is never
                // repositioned.
                if (sourceStream != null && sourceStream.CanSeek)
                {
                    streamPosition = sourceStream.Position;
                }
                else
                {
                    streamPosition = -1;
                }
                try
                {
                    result = c_CYM(currentProgressFileItem, sourceStream, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    long destinationLength;
                    try
                    {
                        // This call is made directly, not through the retrying wrapper, so a
                        // failure here leads to the plain restart below instead of another
                        // reconnect loop.
                        destinationLength = c_YXM(currentProgressFileItem.DestinationFileInfo.FullName, asyncOp);
                    }
                    catch
                    {
                        if (streamPosition != -1)
                        {
                            // Rewind the source to where this attempt began, since the retry
                            // starts again from the same offsets.
                            sourceStream.Position = streamPosition;
                        }
                        currentProgressFileItem.TransferStatistics.TotalBytesTransferred -= currentProgressFileItem.BytesTransferred;
                        currentProgressFileItem.BytesTransferred = 0;
                        continue;
                    }

                    // Example: a start position of 200, DestinationOffset 1000 and a remote file
                    // now 1300 bytes long give 300 bytes written. The stream moves to 500 and both
                    // offsets advance by 300.
                    long transferred = destinationLength - currentProgressFileItem.DestinationOffset;
                    if (streamPosition != -1)
                    {
                        sourceStream.Position = streamPosition + transferred;
                    }
                    currentProgressFileItem.DestinationOffset += transferred;
                    currentProgressFileItem.SourceOffset += transferred;
                    currentProgressFileItem.TransferStatistics.TotalBytesTransferred += transferred - currentProgressFileItem.BytesTransferred;
                    currentProgressFileItem.BytesTransferred = 0;
                    continue;
                }
                break;
            }
            return result;
        }

        protected internal override string[] ListNameSync(string path, ComponentPro.IO.SearchCondition searchCondition, System.ComponentModel.AsyncOperation context)
        {
            if (ReconnectionMaxRetries == 0)
            {
                return c_TUW(path, searchCondition, context);
            }
            string[] result;
            while (true)
            {
                try
                {
                    result = c_TUW(path, searchCondition, context);
                }
                catch(Exception ex)
                {
                    if (!c_LXM(ex, context))
                    {
                        throw;
                    }
                    c_QXM(ex, context);
                    continue;
                }
                break;
            }
            return result;
        }

        private void c_WUW(string path, SftpFileAttributes attributes, System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                c_UUW(path, attributes, asyncOp);
                return;
            }
            while (true)
            {
                try
                {
                    c_UUW(path, attributes, asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Retrying wrapper around c_QUW, with the same reconnect rules as the overrides above.
        /// </summary>
        internal void c_SUW(System.ComponentModel.AsyncOperation asyncOp)
        {
            if (ReconnectionMaxRetries == 0)
            {
                c_QUW(asyncOp);
                return;
            }
            while (true)
            {
                try
                {
                    c_QUW(asyncOp);
                }
                catch (Exception ex)
                {
                    if (!c_LXM(ex, asyncOp))
                    {
                        throw;
                    }
                    c_QXM(ex, asyncOp);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Resume uploading a file from a stream and write it to the given remote destination path
        /// </summary>
        /// <param name="sourceStream">The stream to be uploaded</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long ResumeUploadFile(Stream sourceStream, string remotePath)
        {
            // Checked here because the resume path receives the stream directly.
            if (sourceStream == null)
            {
                throw new System.ArgumentNullException("sourceStream");
            }
            return CompareFrom(sourceStream, this, remotePath, null);
        }

        /// <summary>
        /// Resume uploading a file from a local file system and write it to the given remote destination path
        /// </summary>
        /// <param name="localPath">The absolute path of the file to be uploaded. The file at the path must already exist</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long ResumeUploadFile(string localPath, string remotePath)
        {
            // Only the remote path is checked here. The local path goes to the disk file system
            // unchecked.
            ValidatePath(remotePath, "remotePath");
            long remoteSize;
            return MoveFileToDifferentFileSystem(new DiskFileSystem(), null, localPath, this, remotePath, out remoteSize, null);
        }

        /// <summary>
        /// Resume downloading a file at the given remote source path and write it into a local file
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="localPath">The absolute path of the destination file. The file at the path does not need to exist and will be overwritten if already exists</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long ResumeDownloadFile(string remotePath, string localPath)
        {
            long remoteSize;
            return ResumeDownloadFile(remotePath, localPath, out remoteSize);
        }

        /// <summary>
        /// Resume downloading a file at the given remote source path and write it into a local file
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="localPath">The absolute path of the destination file. The file at the path does not need to exist and will be overwritten if already exists</param>
        /// <param name="remoteSize">The size of the source file</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long ResumeDownloadFile(string remotePath, string localPath, out long remoteSize)
        {
            // The downloaded file's size is reported through remoteSize.
            return MoveFileToDifferentFileSystem(this, null, remotePath, new DiskFileSystem(), localPath, out remoteSize, null);
        }

        [System.ComponentModel.Description("Occurs when an asynchronous ResumeUploadFileAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> ResumeUploadFileCompleted
        {
            // Synchronized accessors lock on this instance, so adding and removing handlers from
            // several threads does not lose any.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ki += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ki -= value;
            }
        }

        protected virtual void OnResumeUploadFileCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            // Copy the delegate first, so a handler removed on another thread between the check
            // and the call cannot cause a null call.
            var handler = ki;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public ExtendedAsyncResult<long> ResumeUploadFileAsync(Stream sourceStream, string remotePath, ExtendedAsyncCompletedEventHandler<long> callback, object userToken)
        {
            if (sourceStream == null)
            {
                throw new System.ArgumentNullException("sourceStream");
            }
            ValidatePath(remotePath, "remotePath");
            // The number selects the operation that runs in the background, and the argument array
            // must keep the order that operation expects for it. Arguments are checked here, so
            // bad input throws at once instead of surfacing in the completion event.
            return AsyncHelper.Start<long>(this, callback, userToken, c_AA, 2, new object[] { sourceStream, remotePath });
        }

        public ExtendedAsyncResult<long> ResumeUploadFileAsync(Stream sourceStream, string remotePath, object userToken)
        {
            return ResumeUploadFileAsync(sourceStream, remotePath, OnResumeUploadFileCompleted, userToken);
        }

        public ExtendedAsyncResult<long> ResumeUploadFileAsync(Stream sourceStream, string remotePath)
        {
            return ResumeUploadFileAsync(sourceStream, remotePath, OnResumeUploadFileCompleted, null);
        }

        public ExtendedAsyncResult<long> ResumeUploadFileAsync(string localPath, string remotePath, ExtendedAsyncCompletedEventHandler<long> callback, object userToken)
        {
            ValidatePath(remotePath, "remotePath");
            FileSystemPath.ValidateLocalPath(localPath, "localPath");
            // Both paths are checked before the operation is queued.
            return AsyncHelper.Start<long>(this, callback, userToken, c_AA, 1, new object[] { localPath, remotePath });
        }

        public ExtendedAsyncResult<long> ResumeUploadFileAsync(string localPath, string remotePath, object userToken)
        {
            return ResumeUploadFileAsync(localPath, remotePath, OnResumeUploadFileCompleted, userToken);
        }

        public ExtendedAsyncResult<long> ResumeUploadFileAsync(string localPath, string remotePath)
        {
            return ResumeUploadFileAsync(localPath, remotePath, OnResumeUploadFileCompleted, null);
        }

        [System.ComponentModel.Description("Occurs when an asynchronous ResumeDownloadFileAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> ResumeDownloadFileCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                kj += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                kj -= value;
            }
        }

        protected virtual void OnResumeDownloadFileCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            var handler = kj;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public ExtendedAsyncResult<long> ResumeDownloadFileAsync(string remotePath, string localPath, ExtendedAsyncCompletedEventHandler<long> callback, object userToken)
        {
            ValidatePath(remotePath, "remotePath");
            FileSystemPath.ValidateLocalPath(localPath, "localPath");

            // The array order, remote path first, must match what operation 3 reads.
            return AsyncHelper.Start<long>(this, callback, userToken, c_AA, 3, new object[] { remotePath, localPath });
        }

        public ExtendedAsyncResult<long> ResumeDownloadFileAsync(string localPath, string remotePath, object userToken)
        {
            return ResumeDownloadFileAsync(localPath, remotePath, OnResumeDownloadFileCompleted, userToken);
        }

        public ExtendedAsyncResult<long> ResumeDownloadFileAsync(string localPath, string remotePath)
        {
            return ResumeDownloadFileAsync(localPath, remotePath, OnResumeDownloadFileCompleted, null);
        }

        #region Helper methods
        
        /// <summary>
        /// Argument checks shared by the synchronous and asynchronous local-file uploads.
        /// remoteOffset must be 0 or more. localOffset and length are checked together by
        /// c_DY.c_JY.
        /// </summary>
        private void c_CZM(string remotePath, string localPath, long remoteOffset, long localOffset, long length)
        {
            ValidatePath(remotePath, "remotePath");
            FileSystemPath.ValidateLocalPath(localPath, "localPath");
            if (remoteOffset < 0)
            {
                throw new System.ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }
            c_DY.c_JY(localOffset, "localOffset", length, "length");
        }

        private long c_DZM(string remotePath, string localPath, long remoteOffset, long localOffset, long length)
        {
            c_CZM(remotePath, localPath, remoteOffset, localOffset, length);
            // The upload is a copy from the local disk file system into this client at the given
            // offsets.
            return new DiskFileSystem().CopyToSync(null, localPath, localOffset, this, null, remotePath, remoteOffset, length, null);
        }

        /// <summary>
        /// Argument checks for stream uploads. A null stream is rejected before any transfer
        /// starts.
        /// </summary>
        private void c_CZM(string remotePath, Stream sourceStream, long remoteOffset, long length)
        {
            ValidatePath(remotePath, "remotePath");
            if (sourceStream == null)
            {
                throw new System.ArgumentNullException("sourceStream");
            }
            c_DY.c_JY(remoteOffset, "remoteOffset", length, "length");
        }

        private long c_DZM(string remotePath, Stream sourceStream, long remoteOffset, long length)
        {
            c_CZM(remotePath, sourceStream, remoteOffset, length);
            // Reading starts at offset 0 of the given stream.
            return CopyFrom(sourceStream, 0, this, null, remotePath, remoteOffset, length, null);
        }

        /// <summary>
        /// Argument checks for downloads to a local file. These are the same rules as for uploads,
        /// with the local path checked first.
        /// </summary>
        private void c_MWM(string remotePath, string localPath, long remoteOffset, long localOffset, long length)
        {
            FileSystemPath.ValidateLocalPath(localPath, "localPath");
            ValidatePath(remotePath, "remotePath");
            if (remoteOffset < 0)
            {
                throw new System.ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }
            c_DY.c_JY(localOffset, "localOffset", length, "length");
        }

        private long c_EZM(string remotePath, string localPath, long remoteOffset, long localOffset, long length)
        {
            c_MWM(remotePath, localPath, remoteOffset, localOffset, length);
            // The download is a copy from this client into the local disk file system.
            return CopyToSync(null, remotePath, remoteOffset, new DiskFileSystem(), null, localPath, localOffset, length, null);
        }

        private void c_MWM(string remotePath, Stream outputStream, long remoteOffset, long length)
        {
            ValidatePath(remotePath, "remotePath");
            if (outputStream == null)
            {
                throw new System.ArgumentNullException("outputStream");
            }
            c_DY.c_JY(remoteOffset, "remoteOffset", length, "length");
        }

        private long c_EZM(string remotePath, Stream outputStream, long remoteOffset, long length)
        {
            c_MWM(remotePath, outputStream, remoteOffset, length);
            return CopyToSync(null, remotePath, outputStream, remoteOffset, length, null);
        }
        #endregion

        #region UploadFile
        /// <summary>
        /// Upload a file from a stream and write it to the given remote destination path
        /// </summary>
        /// <param name="sourceStream">The stream to be uploaded</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long UploadFile(Stream sourceStream, string remotePath)
        {
            // A length of -1 is passed by every overload that takes no length. The documented
            // behaviour is to transfer to the end of the source.
            return c_DZM(remotePath, sourceStream, 0, -1);
        }

        /// <summary>
        /// Upload a file from a local file system and write it to the given remote destination path
        /// </summary>
        /// <param name="localPath">The absolute path of the file to be uploaded. The file at the path must already exist</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long UploadFile(string localPath, string remotePath)
        {
            return c_DZM(remotePath, localPath, 0, 0, -1);
        }

        /// <summary>
        /// Upload a file from a stream and write it to the given remote destination beginning at a given offset
        /// </summary>
        /// <param name="sourceStream">The stream to be uploaded</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <param name="remoteOffset">The offset at which to begin writing into the destination file. If the file does not exist it will automatically be created</param>
        /// <param name="length">The number of bytes to be uploaded from the source stream beginning at its current position</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long UploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
        {
            return c_DZM(remotePath, sourceStream, remoteOffset, length);
        }

        /// <summary>
        /// Upload a file from a stream and write it to the given remote destination at the given an offset to the end of the stream
        /// </summary>
        /// <param name="sourceStream">The stream to be uploaded</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <param name="remoteOffset">The offset at which to begin writing into the destination file. If the file does not exist it will automatically be created</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long UploadFile(Stream sourceStream, string remotePath, long remoteOffset)
        {
            return c_DZM(remotePath, sourceStream, remoteOffset, -1);
        }

        /// <summary>
        /// Upload a file from a local file system at a given local and remote offsets and write it to the given remote destination for a given length
        /// </summary>
        /// <param name="localPath">The absolute path of the file to be uploaded. The file at the path must already exist</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <param name="localOffset">The offset at which to begin reading from the source file</param>
        /// <param name="remoteOffset">The offset at which to begin writing into the destination file. If the file does not exist it will automatically be created</param>
        /// <param name="length">The number of bytes to be uploaded from beginning at the local offset</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
        {
            return c_DZM(remotePath, localPath, remoteOffset, localOffset, length);
        }

        /// <summary>
        /// Upload a file from a local file system at a given local and remote offsets and write it to the given remote destination to the end of the local file
        /// </summary>
        /// <param name="localPath">The absolute path of the file to be uploaded. The file at the path must already exist</param>
        /// <param name="remotePath">The remote path of the destination file</param>
        /// <param name="localOffset">The offset at which to begin reading from the source file</param>
        /// <param name="remoteOffset">The offset at which to begin writing into the destination file. If the file does not exist it will automatically be created</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset)
        {
            return c_DZM(remotePath, localPath, remoteOffset, localOffset, -1);
        }
        #endregion

        #region DownloadFile

        /// <summary>
        /// Download a file at the given remote source path and write it into a local path in the disk file system
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="localPath">The absolute path of the destination file. The file at the path does not need to exist and will be overwritten if already exists</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long DownloadFile(string remotePath, string localPath)
        {
            return c_EZM(remotePath, localPath, 0, 0, -1);
        }

        /// <summary>
        /// Download a file at the given remote source path and write it into a local path in the disk file system
        /// downloading from the file at the given offsets
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="localPath">The absolute path of the destination file. The file at the path does not need to exist and will be overwritten if already exists</param>
        /// <param name="remoteOffset">The starting offset in the remote source file that write begin reading from</param>
        /// <param name="localOffset">The starting offset in the local destination file that write begin writing to. If the file is not exist it will automatically be created</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long DownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset)
        {
            return c_EZM(remotePath, localPath, remoteOffset, localOffset, -1);
        }

        /// <summary>
        /// Download a file at the given remote source path and write it into a local path in the disk file system
        /// downloading from the file at the given offsets, for a given length
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="localPath">The absolute path of the destination file. The file at the path does not need to exist and will be overwritten if already exists</param>
        /// <param name="remoteOffset">The starting offset in the remote source file that write begin reading from</param>
        /// <param name="localOffset">The starting offset in the local destination file that write begin writing to. If the file is not exist it will automatically be created</param>
        /// <param name="length">The number of bytes to be downloaded from the remote file beginning at the remote offset</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long DownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, long length)
        {
            return c_EZM(remotePath, localPath, remoteOffset, localOffset, length);
        }

        /// <summary>
        /// Download a file at the given remote source path and write it into the given stream
        /// downloading from the file at the remote offset to the end of the file to the stream
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="outputStream">The outputStream that download contents will be written from offset position to the end of the stream</param>
        /// <param name="remoteOffset">The starting offset in the remote source file that write begin reading from</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long DownloadFile(string remotePath, Stream outputStream, long remoteOffset)
        {
            return c_EZM(remotePath, outputStream, remoteOffset, -1);
        }

        /// <summary>
        /// Download a file at the given remote source path and write it into the given stream
        /// downloading from the file at the remote offset, for a given length to the output stream
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="outputStream">The outputStream that download contents will be written from offset position to the end of the stream</param>
        /// <param name="remoteOffset">The starting offset in the remote source file that write begin reading from</param>
        /// <param name="length">The number of bytes to be downloaded from the remote file beginning at the remote offset</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long DownloadFile(string remotePath, Stream outputStream, long remoteOffset, long length)
        {
            return c_EZM(remotePath, outputStream, remoteOffset, length);
        }

        /// <summary>
        /// Download a file at the given remote source path and write it into the given stream
        /// downloading from the beginning of the remote file to the end of the file to the stream
        /// </summary>
        /// <param name="remotePath">The remote path of the source file to download</param>
        /// <param name="outputStream">The outputStream that the remote data will be written to the end of the stream</param>
        /// <returns>A long value that is the total bytes that have been transferred during this method invocation</returns>
        public long DownloadFile(string remotePath, Stream outputStream)
        {
            return c_EZM(remotePath, outputStream, 0, -1);
        }
        #endregion

        #region UploadFileAsync
        [System.ComponentModel.Description("Occurs when an asynchronous UploadFileAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> UploadFileCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                kk += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                kk -= value;
            }
        }

        protected virtual void OnUploadFileCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            var handler = kk;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Checks the arguments at once, then queues operation 15. The array order must match what
        /// that operation reads.
        /// </summary>
        private ExtendedAsyncResult<long> c_JZM(string remotePath, string localPath, long remoteOffset, long localOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            c_CZM(remotePath, localPath, remoteOffset, localOffset, length);
            return AsyncHelper.Start<long>(this, callback, userState, c_AA, 15, new object[] { remotePath, localPath, remoteOffset, localOffset, length });
        }

        private ExtendedAsyncResult<long> c_JZM(string remotePath, Stream sourceStream, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            c_CZM(remotePath, sourceStream, remoteOffset, length);
            // Operation 16 takes the stream form of the arguments, in this order.
            return AsyncHelper.Start<long>(this, callback, userState, c_AA, 16, new object[] { remotePath, sourceStream, remoteOffset, length });
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return c_JZM(remotePath, sourceStream, 0, -1, callback, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath, object userState)
        {
            return UploadFileAsync(sourceStream, remotePath, OnUploadFileCompleted, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath)
        {
            return UploadFileAsync(sourceStream, remotePath, OnUploadFileCompleted, null);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return c_JZM(remotePath, localPath, 0, 0, -1, callback, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, object userState)
        {
            return UploadFileAsync(localPath, remotePath, OnUploadFileCompleted, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath)
        {
            return UploadFileAsync(localPath, remotePath, OnUploadFileCompleted, null);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return c_JZM(remotePath, sourceStream, remoteOffset, length, callback, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length, object userState)
        {
            return UploadFileAsync(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, userState);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(Stream sourceStream, string remotePath, long remoteOffset, long length)
        {
            return UploadFileAsync(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, null);
        }

        public ExtendedAsyncResult<long> UploadFileAsync(string localPath, string remotePath, long localOffset, long remoteOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            return c_JZM(remotePath, localPath, remoteOffset, localOffset, length, callback, userState);
        }
        #endregion
    }
    #endregion
}
