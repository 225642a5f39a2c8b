/*
 * Runs the SFTP session work of the Sftp class: it turns proxy, socket and SSH failures into
 * SftpException, uploads a stream through a queued write loop, wraps single remote calls such as
 * delete, rename, realpath and set attributes, opens and tears down the SSH channel, and checks
 * connect arguments. Most remote calls follow one pattern. Under the c_Q lock they call
 * EnsureAuthenticated, copy c_JFL and resolve an absolute path, then call c_JFL outside the lock
 * and pass SocketException and SecureShellException to c_QQD, which tears the session down through
 * c_XW before wrapping the error. Dispose sets the state to Disposed, and from then on
 * ProcessException turns later failures into OperationFailed errors. c_W1W needs the SSH
 * connection c_HRD to exist already, because it builds the channel and the c_JFL object that the
 * other calls use.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using ComponentPro.Diagnostics;
using ComponentPro.IO;

namespace ComponentPro.Net
{
    public partial class Sftp : FileSystem, IRemoteFileSystem, ISecureShellClient
    {
        #region Internal Methods

        #region Process Exception

        /// <summary>
        /// Converts a proxy failure into an SftpException and keeps the original as the inner
        /// exception. Four known proxy statuses map one to one to Sftp statuses, and every other
        /// status becomes SocketError.
        /// </summary>
        Exception ConvertSftpProxyException(ProxySocketException ex)
        {
            // This is called for logging and for the disposed check; its return value is ignored.
            // If the object was disposed, this call throws the OperationFailed exception itself
            // and the mapping below never runs.
            ProcessException(ex);
            SftpExceptionStatus status;
            switch (ex.Status)
            {
                case ProxySocketExceptionStatus.ConnectionFailed:
                    status = SftpExceptionStatus.ConnectionFailed;
                    break;
                case ProxySocketExceptionStatus.ConnectionClosed:
                    status = SftpExceptionStatus.ConnectionClosed;
                    break;
                case ProxySocketExceptionStatus.UnknownHost:
                    status = SftpExceptionStatus.UnknownHost;
                    break;
                case ProxySocketExceptionStatus.UnknownProxyHost:
                    status = SftpExceptionStatus.UnknownProxyHost;
                    break;
                default:
                    status = SftpExceptionStatus.SocketError;
                    break;
            }
            return new SftpException(ex.Message, ex, status);
        }

        /// <summary>
        /// Processes exceptions and checks they are thrown for
        /// some specific case.
        /// </summary>
        /// <param name="x">Occurred exception</param>
        /// <returns>The exception itself if there is no specific case.</returns>
        protected internal override Exception ProcessException(Exception x)
        {
            // Logs the full ToString text, including the stack trace, only when Error tracing is
            // enabled for the listeners.
            if (XTrace.ShouldLog(TraceListenerManager, TraceEventType.Error))
                c_J7C(TraceEventType.Error, verbosity.Info, x.ToString());

            // An error that arrives after Dispose set the state to Disposed is thrown again as
            // OperationFailed. The method throws instead of returning here, so callers that do
            // "ProcessException(ex); throw;" never reach their own rethrow.
            // ObjectDisposedException is let through unchanged.
            if (c_J == RemoteFileSystemState.Disposed &&
                !(x is ObjectDisposedException))
            {
                throw new SftpException(
                    "Sftp object was disposed while an operation was in progress.", x,
                    SftpExceptionStatus.OperationFailed);
            }

            return x;
        }

        /// <summary>
        /// Logs the SSH failure, tears the session down and returns the wrapped error for the
        /// caller to throw.
        /// </summary>
        Exception c_QQD(SecureShellException ex, AsyncOperation asyncOp)
        {
            ProcessException(ex);
            // With false, c_XW does not call Disconnect on the SSH connection. It still disposes
            // that connection when c_B0W is set and moves the state to Disconnected unless the
            // object is Disposed.
            c_XW(asyncOp, false);
            return new SftpException(ex);
        }

        Exception c_QQD(SocketException ex, AsyncOperation asyncOp)
        {
            ProcessException(ex);
            c_XW(asyncOp, false);
            // The message comes from SocketExceptionHelper instead of the raw socket text, and the
            // status is always SocketError.
            return new SftpException(SocketExceptionHelper.GetSocketErrorMessage(ex), ex, SftpExceptionStatus.SocketError);
        }

        #endregion

        /// <summary>
        /// Handles one item received during a listing. It returns false to stop the listing and
        /// true to go on. skipSubdir tells the caller not to descend into the item. An item that
        /// fails the search condition returns true with skipSubdir set, so it is neither reported
        /// nor descended into, but the listing continues.
        /// </summary>
        bool c_N2W(out bool skipSubdir, SftpFileInfo fi, string folder, c_EWK asyncOp,
                             SearchCondition cond, bool recursive, string listLine)
        {
            if (asyncOp != null)
            {
                // The cancel flag is read under c_Q. A nonzero CancelTokenSource throws, which
                // ends the whole operation instead of just returning false.
                lock (c_Q)
                {
                    if (asyncOp.CancelTokenSource != 0)
                    {
                        c_J7C(TraceEventType.Debug, verbosity.Info, "Cancelling operation.");
                        throw new FileSystemOperationCanceledException("The operation was canceled.", fi);
                    }
                }
            }

            // Attributes are adjusted for the server brand c_D0W before filtering, so the
            // condition sees the corrected directory flag.
            fi.FixAttributesForServer(c_D0W, c_R7E.TreatUnknownItemsAsFiles);

            // In a recursive listing, directories skip the filter so that files inside them can
            // still match. For example, with a condition on "*.txt", the directory "logs" is still
            // reported and descended into, while the file "a.doc" is skipped.
            if (!recursive || !fi.IsDirectory)
            {
                if (cond != null && !cond.Matches(fi, listLine, false))
                {
                    skipSubdir = true;
                    return true;
                }
            }

            // Handlers can set Skip, which becomes skipSubdir, and Cancel, which becomes a false
            // return.
            SftpListItemReceivedEventArgs e = new SftpListItemReceivedEventArgs(folder, fi,
                                             asyncOp != null ? asyncOp.Arguments : null);
            OnListItemReceived(e);

            skipSubdir = e.Skip;
            return !e.Cancel;
        }

        /// <summary>
        /// Uploads a stream to the remote file in asyncItem, starting at DestinationOffset, with
        /// several write requests kept in flight. It returns acc, the number of bytes sent to the
        /// server. When ASCII conversion removes CR bytes, acc can be smaller than the number of
        /// bytes read.
        /// </summary>
        internal long c_CYM(ProgressFileItem asyncItem,
            Stream stream, AsyncOperation asyncOp)
        {
            // A negative length means the length is unknown, so the loop reads until the stream
            // returns 0.
            long acc = 0, length = asyncItem.Length;
            long offset;
            offset = asyncItem.DestinationOffset;

            // c_P2W is added only when the upload starts at offset zero or below and
            // UseSeekableInStream is off.
            c_WWW openFlags = offset <= 0 && !c_R7E.UseSeekableInStream ?
                               c_WWW.c_P2W : 0;
            // -1 is a sentinel meaning the transfer type was not overridden; the outer finally
            // checks it before restoring.
            FileTransferType _prevTransferType = (FileTransferType)(-1);

            // A destination that matches one of the c_ZVM conditions is sent as Ascii. The
            // previous type is saved and restored in the outer finally, even when the upload
            // fails.
            if (c_ZVM != null &&
                SearchCondition.MatchesOneCondition(asyncItem.DestinationFileInfo, c_ZVM))
            {
                _prevTransferType = this.c_B3W;
                this.c_B3W = FileTransferType.Ascii;
            }

            try
            {
                c_V1W _SFTP; string destPath;

                // The lock covers only the authentication check, taking a copy of c_JFL and
                // resolving the path. Network calls use the local _SFTP, so a later reassignment
                // of c_JFL does not change the object this upload writes through.
                lock (c_Q)
                {
                    EnsureAuthenticated();
                    _SFTP = c_JFL;
                    destPath = GetAbsolutePath(asyncItem.DestinationFileInfo.FullName);
                }

                openFlags |= c_WWW.c_CHA;

                c_A2W handle = null;
                // A resumed upload (offset above zero without c_P2W), or any upload to a
                // GlobalScapeOld server, first calls c_EQ with false as its third argument.
                if ((openFlags & c_WWW.c_P2W) == 0 && offset > 0 ||
                    c_D0W == SftpServerBrand.GlobalScapeOld)
                {
                    handle = _SFTP.c_EQ(destPath, openFlags, false, asyncOp);
                }

                // If the first attempt was skipped or returned null, c_AG is added and c_EQ is
                // called with true.
                if (handle == null)
                {
                    openFlags |= c_WWW.c_AG;

                    handle = _SFTP.c_EQ(destPath, openFlags, true, asyncOp);
                }

                // This is how many write request ids may sit in the queue before the oldest is
                // passed to c_T2W. With 0, every write is passed to c_T2W right after it is sent,
                // because a count of 1 already exceeds 0.
                int _MaxSendQueue;
                if (c_R7E.EnableSimultaneousTransferBlocks)
                    _MaxSendQueue = c_R7E.UploadBlocks;
                else
                {
                    _MaxSendQueue = 0;
                    c_J7C(TraceEventType.Debug, verbosity.Info, "Request queuing is disabled in config.");
                }

                Queue _requestIDs = new Queue();
                int blockSize;
                // With compression disabled, blocks are fixed at 4096 bytes; otherwise
                // UploadBlockSize from the config is used.
                if (c_R7E.DisableCompression)
                    blockSize = 4096;
                else
                    blockSize = c_R7E.UploadBlockSize;

                try
                {
                    // old_writeAcc adds up the bytes written since the last progress event.
                    // reportedAcc is acc as of the last event and decides whether a final event is
                    // needed at the end.
                    long old_writeAcc = 0, reportedAcc = 0;

                    FileSystemProgressEventArgs e;
                    // An initial progress event reports zero bytes before any data is read.
                    e = new FileSystemProgressEventArgs(asyncOp,
                              TransferState.Copying, 0, 0, asyncItem);
                    FileSystemProgressEventArgs.RaiseEvent(e);
                    int tick = Environment.TickCount, tick2 = 0;

                    // When LogChecksums is on, the SHA-1 covers the bytes as sent, after
                    // line-ending conversion. It is only logged, never compared.
                    SHA1 chkSum;
                    if (c_R7E.LogChecksums)
                        chkSum = new SHA1CryptoServiceProvider();
                    else
                        chkSum = null;

                    byte[] buf = new byte[blockSize + 1];

                    // This is set when the previous block ended in CR. That CR is held back so
                    // that a CRLF split across two reads can still be collapsed.
                    bool firstByteInNewBlock = false;

                    while (!asyncItem.CheckForCancellation())
                    {
                        int _blockSize = blockSize;
                        // c_N6M is also given to c_Z2W as linkMaxWriteLength in c_W1W. When it is
                        // between 1 and 1023, a block is capped at c_N6M*256 bytes; for example,
                        // 16 gives a 4096-byte cap.
                        if (c_N6M > 0 && c_N6M < 1024)
                            // If we send more requests at once, it is possible we exceed
                            // maximum limit and server disconnects us.
                            _blockSize = Math.Min(_blockSize, c_N6M * 256);

                        int count = _blockSize;
                        if (!firstByteInNewBlock)
                        {
                            // With a known length, the read never goes past it. For example,
                            // length 10000, acc 8192 and a block of 8192 give count 1808. When
                            // count is 0, nothing is read and the loop ends below.
                            if (length >= 0)
                                count = (int)Math.Min(length - acc, count);
                            if (count > 0)
                                count = stream.Read(buf, 0, count);
                        }
                        else
                        {
                            // The held-back CR is placed at buf[0], and up to count-1 new bytes
                            // are read after it.
                            firstByteInNewBlock = false;

                            if (length >= 0)
                                count = (int)Math.Min(length - acc, count);

                            buf[0] = 13;
                            if (count > 1)
                                count = 1 + stream.Read(buf, 1, count - 1);

                            // No new bytes followed the held-back CR, so the CR is written alone
                            // as one byte at the current offset. count is then zeroed so that the
                            // loop ends.
                            if (count <= 1)
                            {
                                uint _reqID =
                                    _SFTP.c_S2W(handle, offset, buf, 0, 1, asyncOp);
                                _requestIDs.Enqueue(_reqID);
                                if (chkSum != null)
                                    chkSum.TransformBlock(buf, 0, count, buf, 0);
                                acc++;
                                offset++;
                                count = 0;
                            }
                        }

                        // A count of zero means the data is finished. A last progress event is
                        // raised only if bytes were sent after the previous event.
                        if (count == 0)
                        {
                            if (acc > reportedAcc)
                            {
                                e = new FileSystemProgressEventArgs(asyncOp, TransferState.Copying, acc, old_writeAcc, asyncItem);
                                FileSystemProgressEventArgs.RaiseEvent(e);
                            }
                            break;
                        }

                        // For ASCII uploads to a Unix server, each CRLF is collapsed to LF in
                        // place. For example, "a\r\nb" with count 4 is shifted at i=2 to "a\nb"
                        // with count 3.
                        if (c_B3W == FileTransferType.Ascii && c_X0M == RemoteServerOs.Unix)
                        {
                            for (int i = 1; i < count; i++)
                                if (buf[i] == '\n' && buf[i - 1] == '\r')
                                {
                                    Array.Copy(buf, i, buf, i - 1, count - i);
                                    count--;
                                }

                            // A trailing CR is held back in case the next read starts with LF. If
                            // the block was only that CR, count becomes 0 and the loop reads again
                            // without sending.
                            if (buf[count - 1] == '\r')
                            {
                                firstByteInNewBlock = true;
                                count--;
                                if (count == 0)
                                    continue;
                            }
                        }

                        // The write is sent without waiting, and its request id is queued for
                        // c_T2W later.
                        uint reqID = _SFTP.c_S2W(handle, offset,
                                        buf, 0, count, asyncOp);

                        _requestIDs.Enqueue(reqID);
                        if (chkSum != null)
                            chkSum.TransformBlock(buf, 0, count, buf, 0);

                        // Once more than _MaxSendQueue ids are queued, the oldest goes to c_T2W.
                        // For example, with UploadBlocks 4, the first id is passed after the fifth
                        // send.
                        if (_requestIDs.Count > _MaxSendQueue)
                        {
                            reqID = (uint)_requestIDs.Dequeue();
                            _SFTP.c_T2W(reqID, asyncOp);
                        }

                        acc += count;
                        offset += count;

                        // With ProgressInterval 0, every block raises an event. Otherwise an event
                        // is raised only once ProgressInterval milliseconds of TickCount have
                        // passed since the last one; tick2 is sampled only in that case, because
                        // of the short-circuit.
                        if (count > 0 && (ProgressInterval == 0 ||
                            (tick2 = Environment.TickCount) - tick >= ProgressInterval))
                        {
                            // The fourth argument is the bytes since the previous event, including
                            // this block, and is reset afterwards.
                            e = new FileSystemProgressEventArgs(asyncOp,
                                    TransferState.Copying, acc, old_writeAcc + count, asyncItem);
                            FileSystemProgressEventArgs.RaiseEvent(e);
                            tick = tick2;
                            old_writeAcc = 0;
                            reportedAcc = acc;
                        }
                        else
                            old_writeAcc += count;
                    }

                    // The final hash is logged as lowercase hex with the dashes removed.
                    if (chkSum != null)
                    {
                        chkSum.TransformFinalBlock(new byte[0], 0, 0);
                        byte[] result = chkSum.Hash;

                        c_J7C(TraceEventType.Debug, verbosity.Info, "Calculated SHA-1 checksum of data uploaded to '{0}' is '{1}'",
                                destPath, BitConverter.ToString(result).Replace("-", "").ToLower(CultureInfo.InvariantCulture));
                    }
                }
                finally
                {
                    // Every queued request id still goes to c_T2W, even after cancellation or an
                    // error, before c_WHB is called on the handle.
                    while (_requestIDs.Count > 0)
                    {
                        uint reqID = (uint)_requestIDs.Dequeue();
                        _SFTP.c_T2W(reqID, asyncOp);
                    }

                    _SFTP.c_WHB(handle, true, asyncOp);
                }
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
            finally
            {
                // Restores the transfer type only if the Ascii override above changed it.
                if (_prevTransferType != (FileTransferType)(-1))
                    this.c_B3W = _prevTransferType;
            }

            return acc;
        }

        // For internal use only.
        /// <summary>
        /// Deletes a remote directory and all its subdirectories and files.
        /// </summary>
        /// <param name="remotePath">Path of remote directory to delete.</param>
        /// <param name="item">Current async operation being processed. Can be null.</param>
        /// <param name="asyncOp">Current async operation asynchronous operation. Can be null.</param>
        protected internal void DeleteDirectoryLowLevel(string remotePath,
            ProgressFileItem item, AsyncOperation asyncOp)
        {
            // Resolves the path under c_Q after the authentication check and then issues c_U2W
            // outside the lock. Socket and SSH errors tear the session down through c_QQD.
            try
            {
                c_V1W _SFTP;
                lock (c_Q)
                {
                    EnsureAuthenticated();
                    _SFTP = c_JFL;
                    remotePath = GetAbsolutePath(remotePath);
                }
                _SFTP.c_U2W(remotePath, asyncOp);
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        // For internal use only.
        /// <summary>
        /// Changes the name of a remote item.
        /// </summary>
        /// <param name="oldRemotePath">Path of remote item to rename.</param>
        /// <param name="newRemotePath">New name for remote item.</param>
        /// <param name="asyncOp">Current async operation investigating.</param>
        void RenameLowLevel(string oldRemotePath, string newRemotePath, AsyncOperation asyncOp)
        {
            try
            {
                c_V1W _SFTP;
                lock (c_Q)
                {
                    // Both paths are resolved under the same lock, so they are made absolute
                    // against the same current state.
                    EnsureAuthenticated();
                    _SFTP = c_JFL;
                    oldRemotePath = GetAbsolutePath(oldRemotePath);
                    newRemotePath = GetAbsolutePath(newRemotePath);
                }
                _SFTP.c_V2W(oldRemotePath,
                       newRemotePath, asyncOp);
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        /// <summary>
        /// Asks the server through c_W2W to resolve a path. A null result becomes a NO_SUCH_FILE
        /// error. Trailing slashes are trimmed, but the root stays "/": "/home/u/" becomes
        /// "/home/u", and "///" trims to "" and then becomes "/".
        /// </summary>
        string RealPathLowLevel(string serverPath, AsyncOperation asyncOp)
        {
            try
            {
                c_V1W _SFTP;
                lock (c_Q)
                {
                    EnsureAuthenticated();
                    _SFTP = c_JFL;
                    serverPath = GetAbsolutePath(serverPath);
                }

                serverPath = _SFTP.c_W2W(serverPath, asyncOp);

                if (serverPath == null)
                    throw new SftpException((uint)SftpException.StatusCode.NO_SUCH_FILE, "No such directory.");

                // serverPath cannot end with / unless it is the root.
                serverPath = serverPath.TrimEnd(new char[] { '/' });
                if (serverPath.Length == 0) serverPath = "/";
                return serverPath;
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        // For internal use only.
        /// <summary>
        /// Sets attributes of remote items (unstable, for internal use only).
        /// </summary>
        /// <param name="path">Path that attribute will set on that.</param>
        /// <param name="attributes">Attributes to set.</param>
        /// <param name="asyncOp">Current async operation investigating.</param>
        private void c_UUW(string path, SftpFileAttributes attributes,
            AsyncOperation asyncOp)
        {
            // Sends a full SftpFileAttributes set for one path through c_X2W, with the same
            // locking and error-handling pattern as the other low-level calls.
            try
            {
                c_V1W _SFTP;
                lock (c_Q)
                {
                    EnsureAuthenticated();
                    _SFTP = c_JFL;
                    path = GetAbsolutePath(path);
                }
                _SFTP.c_X2W(path, attributes, asyncOp);
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a fresh SftpFileAttributes with only LastWriteTime assigned and sends it through
        /// c_X2W.
        /// </summary>
        internal void c_XXM(string path, DateTime lastWriteTime,
            AsyncOperation asyncOp)
        {
            try
            {
                c_V1W _SFTP;
                lock (c_Q)
                {
                    EnsureAuthenticated();
                    _SFTP = c_JFL;
                    path = GetAbsolutePath(path);
                }
                SftpFileAttributes attrs = new SftpFileAttributes();
                attrs.LastWriteTime = lastWriteTime;
                _SFTP.c_X2W(path, attrs, asyncOp);
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        // Changes the state and raises the StateChanged event.
        void c_FDF(RemoteFileSystemState s, AsyncOperation asyncOp)
        {
            // No event is raised when the state does not change. The field is set before the
            // event, so handlers already see the new state.
            if (c_J != s)
            {
                RemoteFileSystemState old = c_J;
                c_J = s;

                OnStateChanged(new RemoteFileSystemStateChangedEventArgs
                (old, s));
            }
        }

        /// <summary>
        /// Tears down the SFTP session. It shuts the channel, disposes the SSH connection when
        /// c_B0W is set (disconnecting it first if releaseSSH is true), closes c_EKD and c_C0W,
        /// clears c_Y7E, moves the state to Disconnected and frees transfer resources. Errors from
        /// the SSH part are logged and never thrown.
        /// </summary>
        void c_XW(AsyncOperation asyncOp, bool releaseSSH)
        {
            try
            {
                bool useExec = false;
                // For the WeOnlyDo and ShellFtp brands, the channel Shutdown call is skipped.
                switch (c_D0W)
                {
                    case SftpServerBrand.WeOnlyDo1:
                    case SftpServerBrand.WeOnlyDo2:
                    case SftpServerBrand.ShellFtp:
                        useExec = true;
                        break;
                }

                if (!useExec)
                {
                    try
                    {
                        var ch = this.c_PTD;
                        if (ch != null)
                            ch.Shutdown();
                    }
                    catch (SecureShellException ex)
                    {
                        c_J7C(TraceEventType.Error, verbosity.Info, "Error while closing the SSH channel: {0}", ex);
                    }
                }

                if (c_B0W)
                {
                    var cn = this.c_HRD;
                    if (cn != null)
                    {
                        if (releaseSSH)
                            cn.Disconnect();
                        cn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // SSH errors other than ConnectionClosed are logged by message only;
                // ConnectionClosed and non-SSH errors are logged in full.
                SecureShellException sex = ex as SecureShellException;
                if (sex != null &&
                    sex.Status != SecureShellExceptionStatus.ConnectionClosed)
                    c_J7C(TraceEventType.Error, verbosity.Info, ex.Message);
                else
                    c_J7C(TraceEventType.Error, verbosity.Info, "Error while shutting down the SSH session: {0}", ex);
            }

            // These steps sit outside the try, so they run even when the SSH shutdown failed.
            var ds = this.c_EKD;
            if (ds != null)
                ds.Close();

            c_Y7E = false;
            var cs = this.c_C0W;

            if (cs != null)
            {
                cs.Close();
            }

            // A Disposed state is kept, so a teardown that happens during disposal does not set it
            // back to Disconnected.
            if (c_J != RemoteFileSystemState.Disposed)
                c_FDF(RemoteFileSystemState.Disconnected, asyncOp);
            FreeTransferResources();
        }

        /// <summary>
        /// Opens the SFTP channel on c_HRD, then sets up the protocol objects in order: it requests
        /// the "sftp" subsystem, wraps the channel in c_YUW with the read and write length limits,
        /// creates c_JFL, runs c_HND with an OS guess based on the brand, and finally calls c_X1W.
        /// </summary>
        void c_W1W(AsyncOperation asyncOp)
        {
            // The buffer size passed to OpenChannel is 128 KB, or 2 MB when
            // HighSpeedNetworkOptimization is set.
            int bufSize = 128 * 1024;

            if (c_R7E.HighSpeedNetworkOptimization)
                bufSize = 2 * 1024 * 1024;

            c_PTD = this.c_HRD.OpenChannel(
                SecureShellChannelType.Session, bufSize);

            c_PTD.RequestSubsystem("sftp");
            c_Z2W = new c_YUW(this.c_PTD);
            c_Z2W.linkMaxReadLength = this.c_L6M;
            c_Z2W.linkMaxWriteLength = this.c_N6M;

            c_JFL = new c_V1W(this, c_VEC, c_D0W);

            c_JFL.c_RMD = c_RKD;

            RemoteServerOs detectedOs;
            // The listed brands start with Windows as the OS guess; every other brand starts with
            // Unknown. c_HND returns the OS that is finally used.
            switch (c_D0W)
            {
                case SftpServerBrand.GlobalScapeOld:
                case SftpServerBrand.WeOnlyDo1:
                case SftpServerBrand.WeOnlyDo2:
                case SftpServerBrand.BitVise34:
                case SftpServerBrand.CoreFTP:
                case SftpServerBrand.GlobalScapeNew:
                case SftpServerBrand.BitVise5:
                case SftpServerBrand.PSFTPd:
                    detectedOs = RemoteServerOs.Windows;
                    break;
                default:
                    detectedOs = RemoteServerOs.Unknown;
                    break;
            }

            detectedOs = c_JFL.c_HND(c_Z2W, detectedOs, asyncOp);

            // A nonzero c_X0M is left as it is; the detected OS fills it only while it is still 0.
            if (c_X0M == 0)
            {
                c_X0M = detectedOs;
            }

            c_X1W(asyncOp);
        }

        /// <summary>
        /// Resolves a server path to an absolute one. Unless FixBrokenRealPath is set, it first
        /// asks the server through c_C2W. If that returns null, the listed brands fall back to
        /// local resolution through c_RAM, and any other brand gets a NO_SUCH_FILE error. With
        /// FixBrokenRealPath set, resolution is always local.
        /// </summary>
        string c_Y1W(string serverPath, AsyncOperation asyncOp)
        {
            string newPath = null;

            if (!c_R7E.FixBrokenRealPath)
            {
                newPath = c_JFL.c_C2W(serverPath, false, asyncOp);
                if (newPath == null)
                {
                    // These servers report an error here, the path is resolved manually.
                    switch (c_D0W)
                    {
                        case SftpServerBrand.WsFtp:
                        case SftpServerBrand.CoreFTP:
                        case SftpServerBrand.ModSftp:
                        case SftpServerBrand.AxwaySecureTransport:
                            newPath = null;
                            break;
                        default:
                            throw new SftpException((uint)SftpException.StatusCode.NO_SUCH_FILE,
                                                    "No such directory.");
                    }
                }
            }

            if (newPath == null)
                newPath = c_RAM(null, serverPath, true);

            // serverPath cannot end with / unless it is the root.
            newPath = newPath.TrimEnd(new char[] { '/' });
            // A path of only slashes trims to empty and becomes "/" again.
            if (newPath.Length == 0) newPath = "/";
            return newPath;
        }

        /// <summary>
        /// Combines relative with path through GetFullPathSync. A path that is not rooted,
        /// including null, is first replaced by c_VUW.
        /// </summary>
        internal string c_RAM(string path, string relative, bool fixSlashes)
        {
            if (!FileSystemPath.IsPathRooted(path, this.DirectorySeparators))
                path = c_VUW;
            return this.GetFullPathSync(path, relative, fixSlashes);
        }

        #region SetAttributes

        internal void c_M9W(string destPath, FileInfoBase sourceFile, AsyncOperation asyncOp)
        {
            // Copies the source file's times to the destination only when RestoreFileProperties is
            // on. Each time is shifted by CalculateTimeDiff; for example, a source time of 10:00
            // with a +2h difference is set as 12:00 on the server.
            if (RestoreFileProperties)
            {
                SftpFileAttributes filePropertiesSettings = new SftpFileAttributes();
                TimeSpan timeDiff = CalculateTimeDiff(sourceFile.FileSystem, this);

                // DateTime.MinValue counts as an unknown time and is not sent.
                if (sourceFile.LastWriteTime != DateTime.MinValue)
                {
                    filePropertiesSettings.LastWriteTime = sourceFile.LastWriteTime + timeDiff;
                }

                if (sourceFile.CreationTime != DateTime.MinValue)
                {
                    filePropertiesSettings.Created = sourceFile.CreationTime + timeDiff;
                }

                // With Flags at zero there is nothing to set, so no request is made.
                if (filePropertiesSettings.Flags != 0)
                {
                    try
                    {
                        c_UUW(destPath, filePropertiesSettings, asyncOp);
                    }
                    catch (Exception x)
                    {
                        // A failure here is only logged at Debug, so the transfer that called this
                        // still succeeds.
                        c_J7C(TraceEventType.Debug, verbosity.Info, "The '{0}' operation is not supported.. Error: " + x.Message, "SetAttributes - Set File Time");
                    }
                }
            }
        }
        #endregion


        internal void c_L6E(c_QQC packet, AsyncOperation asyncOp)
        {
            if (XTrace.ShouldLog(TraceListenerManager, TraceEventType.Information))
            { 
                // Logs an outgoing packet. Packets whose c_AVA is 5 or 6 go to Debug instead of
                // Information. The CommandResponse event is raised whether or not tracing is on.
                TraceEventType traceType = (packet.c_AVA == 5 || packet.c_AVA == 6) ? TraceEventType.Debug : TraceEventType.Information;
                c_J7C(traceType, verbosity.Command, packet.ToString());
            }
            OnCommandResponse(new CommandResponseEventArgs(packet.ToString(), null, asyncOp));
        }

        internal void c_M6E(byte type, c_QQC packet, AsyncOperation asyncOp)
        {
            if (XTrace.ShouldLog(TraceListenerManager, TraceEventType.Information))
            {
                TraceEventType traceType = TraceEventType.Information;
                // For type 6, a packet with c_AVA 101 and c_DYW 0 is logged at Debug. For type 5,
                // c_AVA 103 is logged at Debug. Everything else goes to Information.
                if (type == 6)
                {
                    if (packet.c_AVA == 101 && ((c_BYW)packet).c_DYW == 0)
                        traceType = TraceEventType.Debug;
                }
                else if (type == 5)
                {
                    if (packet.c_AVA == 103) // From server
                        traceType = TraceEventType.Debug;
                }

                c_J7C(traceType, verbosity.Response, packet.ToString());
            }
            OnCommandResponse(new CommandResponseEventArgs(null, packet.ToString(), asyncOp));
        }

        internal long c_YXM(string pathname, AsyncOperation asyncOp)
        {
            // Returns only the Length from GetFileInfoCore, using the same flag arguments as
            // c_WXM.
            return GetFileInfoCore(pathname, true, true, false, asyncOp).Length;
        }

        internal DateTime c_WXM(string pathname, AsyncOperation asyncOp)
        {
            // Returns only the LastWriteTime, using the same GetFileInfoCore flags as c_YXM.
            return GetFileInfoCore(pathname, true, true, false, asyncOp).LastWriteTime;
        }

        internal FileInfoBase c_VXM(string pathname, AsyncOperation asyncOp)
        {
            // Returns the whole file info and uses a different combination of GetFileInfoCore
            // flags from the two methods above.
            return GetFileInfoCore(pathname, false, false, true, asyncOp);
        }
        #endregion
        #region Constructors

        void Initialize()
        {
            // The license check runs first, so an unlicensed use fails before any config is
            // created.
            LicFileProSFTP.CheckLicense();

            // Sets the defaults: a new SftpConfig, invalid file-name characters taken from
            // InvalidPathChars, RestoreFileProperties off and transfer resources reset.
            c_R7E = new SftpConfig();
            InvalidFileNameChars = InvalidPathChars;
            RestoreFileProperties = false;
            FreeTransferResources();
        }

        #endregion

        /// <overloads>
        /// <summary>This method is not supported by this FTP client.
        /// Calling or subscribing to this class member will throw a NotSupportedException.
        /// </summary >
        /// </overloads>
        /// <param name="type"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string GetFileChecksum(FileChecksumType type, string path)
        {
            // Checksums are not offered by this client; every overload throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        ///<summary>
        ///If you use this callback method you cannot use the <see cref="GetFileChecksumCompleted"/> event and <see cref="GetFileChecksumAsync(FileChecksumType, string)"/> methods.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        new public event ExtendedAsyncCompletedEventHandler<string> GetFileChecksumCompleted
        {
            // Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
            // calls cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ko += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ko -= value; }
        }

        ///<summary>
        /// This method is not supported by this FTP client.
        /// Calling or subscribing to this class member will throw a NotSupportedException.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path,
            long offset, long length,
            ExtendedAsyncCompletedEventHandler<string> callback, object userState)
        {
            throw new NotSupportedException();
        }

        ///<summary>
        /// This method is not supported by this FTP client.
        /// Calling or subscribing to this class member will throw a NotSupportedException.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path,
            long offset, long length, object userState)
        {
            throw new NotSupportedException();
        }

        ///<summary>
        /// This method is not supported by this FTP client.
        /// Calling or subscribing to this class member will throw a NotSupportedException.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path,
            long offset, long length)
        {
            throw new NotSupportedException();
        }

        ///<summary>
        /// This method is not supported by this FTP client.
        /// Calling or subscribing to this class member will throw a NotSupportedException.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path,
            ExtendedAsyncCompletedEventHandler<string> callback, object userState)
        {
            throw new NotSupportedException();
        }

        ///<summary>
        /// This method is not supported by this FTP client.
        /// Calling or subscribing to this class member will throw a NotSupportedException.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path,
            object userState)
        {
            throw new NotSupportedException();
        }

        ///<summary>
        /// This method is not supported by this FTP client.
        /// Calling or subscribing to this class member will throw a NotSupportedException.
        ///</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path)
        {
            throw new NotSupportedException();
        }

        ///<summary>
        /// This method is not supported by this FTP client.
        ///</summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override FileChecksumType[] GetSupportedChecksumTypes()
        {
            // Returns null rather than an empty array, so callers must check for null before
            // enumerating.
            return null;
        }

        /// <summary>
        /// Releases the unmanaged resources used by this object and optionally releases
        /// the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only
        /// unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The state is set under c_Q, so operations in progress see Disposed and
            // ProcessException turns their later errors into OperationFailed.
            lock (c_Q)
            {
                if (c_J != RemoteFileSystemState.Disposed)
                    c_J = RemoteFileSystemState.Disposed;
            }

            if (disposing)
            {
                // The SSH connection is disposed only on an explicit Dispose, and only when c_B0W
                // is set. FreeTransferResources and the base Dispose run in both cases.
                if (c_B0W)
                {
                    var cn = this.c_HRD;
                    if (cn != null)
                        cn.Dispose();
                }
            }

            FreeTransferResources();

            base.Dispose(disposing);
        }

        #region Connection

        /// <summary>
        /// serverName is trimmed through ref, so the caller goes on with the trimmed name. An empty
        /// or whitespace-only name, a host rejected by ProxySocket.IsValidHost, and a port outside
        /// 1 to 65535 (for example 0 or 70000) each throw.
        /// </summary>
        void ValidateServerArgument(ref string serverName, int serverPort)
        {
            if (serverName == null)
                throw new ArgumentNullException("serverName");
            serverName = serverName.Trim();
            if (serverName.Length == 0)
                throw new ArgumentException("Argument cannot be empty.", "serverName");

            if (!ProxySocket.IsValidHost(serverName))
                throw new ArgumentException("Hostname is invalid.", "serverName");

            if (serverPort < 1 || serverPort > 65535)
                throw new ArgumentOutOfRangeException("serverPort", serverPort,
                    "Argument is out of range of valid values.");
        }

        internal void Connect(string serverName, int serverPort, SecureShellConfig ssh)
        {
            ValidateServerArgument(ref serverName, serverPort);
            // Validation runs before ConnectCore, which gets a null async operation.
            ConnectCore(serverName, serverPort, ssh, null);
        }

        /// <summary>
        /// Reads positional parameters: index 0 is the host, index 1 an optional port defaulting to
        /// DefaultPort, and index 2 an optional SecureShellConfig. With fewer than three entries,
        /// ssh stays null instead of c_R7E. A null array throws SftpException.
        /// </summary>
        void IRemoteFileSystem.Connect(params object[] parameters)
        {
            if (parameters == null)
                throw new SftpException("Not connected to the server.");

            string serverName = null;
            int serverPort = Sftp.DefaultPort;
            SecureShellConfig ssh = null;

            try
            {
                serverName = (string)parameters[0];

                if (parameters.Length >= 2)
                    serverPort = (int)parameters[1];

                if (parameters.Length == 3)
                    ssh = (SecureShellConfig)parameters[2];
                else if (parameters.Length > 3)
                    throw new ArgumentException("Wrong connection parameters. Please see parameters of other Connect methods.", "parameters");
            }
            catch
            {
                throw new ArgumentException("Wrong connection parameters. Please see parameters of other Connect methods.", "parameters");
            }
            Connect(serverName, serverPort, ssh);
        }
        #endregion
        #region Public Methods

        ///<overloads>
        /// <summary>
        /// Connect overloads used for establishing connection to SSH/SFTP server.
        /// </summary>
        /// <param name="serverName">
        /// Name or IP address of the server to connect. Servers identified by
        /// hostnames instead of IP addresses are also supported.
        /// </param>
        /// <param name="serverPort">
        /// The 16-bit port number on the server which is to be connected. Usually 'DefaultPort' = 22.
        /// </param>
        ///	</overloads>
        public void Connect(string serverName)
        {
            // Uses DefaultPort and the instance config c_R7E as the SSH settings.
            Connect(serverName, DefaultPort, c_R7E);
        }

        ///<summary> <include file='_common.xml' path='//Connect_Codde'/></summary>
        public void Connect(string serverName, int serverPort)
        {
            Connect(serverName, serverPort, c_R7E);
        }

        ///<summary>
        /// Reset the state of the Sftp object and disconnects from the server.
        ///</summary>
        /// <remarks>
        /// <include file='_common.xml' path='//RethrowException'/>
        /// </remarks>
        public void Disconnect()
        {
            // Closes the connection synchronously with no async operation to report to.
            CloseConnectionSync(null);
        }

        /// <summary>
        /// Sends a NO-OP command to the server to keep the connection alive.
        /// </summary>
        public void KeepAlive()
        {
            KeepAlive((AsyncOperation)null);
        }

        void KeepAlive(AsyncOperation asyncOp)
        {
            SecureShellConnection conn;
            // The connection check and the copy of c_HRD happen under c_Q; the keep-alive itself
            // is sent outside the lock.
            lock (c_Q)
            {
                EnsureConnected();
                conn = c_HRD;
            }
            if (conn != null)
                conn.KeepAlive();
        }

        /// <summary>
        /// Changes a user's password on the server.
        /// </summary>
        /// <param name="userName">The user name to change the password.</param>
        /// <param name="oldPassword">The user's old password.</param>
        /// <param name="newPassword">The user's new password.</param>
        /// <returns>A <see cref="Net.SecureShellChangePasswordResult"/> value
        /// indicating the result of the operation.</returns>
        public SecureShellChangePasswordResult ChangePassword(string userName, string oldPassword,
            string newPassword)
        {
            // Unlike KeepAlive, this reads c_HRD without taking c_Q after the connected check.
            EnsureConnected();
            return c_HRD.ChangePassword(userName, oldPassword, newPassword);
        }
        #endregion
    }
}
