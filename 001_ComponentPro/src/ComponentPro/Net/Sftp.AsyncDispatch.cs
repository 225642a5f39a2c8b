using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ComponentPro.Diagnostics;
using ComponentPro.IO;

namespace ComponentPro.Net
{
    public partial class Sftp
    {
        // Maximum download and upload speeds (KB/s, 0 = unlimited) and the throttled channel they apply to.
        int c_L6M;
        int c_N6M;
        c_YUW c_Z2W;

        // The current remote directory.
        string c_VUW;

        // Id of the pending keep-alive probe (0 = none).
        uint c_A3W;

        // Set while connecting; set when this instance opened the connection itself; set when
        // EnsureFileSystem opened the connection for a transfer.
        bool c_ZZW;
        bool c_B0W;
        bool c_C6M;

        ExtendedAsyncCompletedEventHandler<string> ko;
        AsyncCompletedEventHandler la;

        /// <summary>
        /// The ids of the operations DispatchAsyncMethod runs in the background.
        /// </summary>
        private enum AsyncMethodID
        {
            CopyFromFile = 1,
            CopyFromStream = 2,
            CopyToFile = 3,
            ChangePassword = 5,
            LogonPassword = 6,
            LogonGssApi = 7,
            DoConnect = 8,
            DoDisconnect = 9,
            AttachConnection = 10,
            Copy = 15,
            CopyToStream = 16,
            CopyPartialToFile = 17,
            CopyPartialToStream = 18,
            SetFileAttributes = 19,
            ListNames = 20,
            CreateSymlink = 21,
            GetSymlinkPath = 22,
            ListItems = 23,
            GetServerInfo = 24,
            GetStream = 25,
            GetUploadStream = 26,
            GetDownloadStream = 27,
            GetRemoteWorkingDirectory = 28,
        }

        static readonly AsyncMethodInvoker m_DISPATCHER = new AsyncMethodInvoker(DispatchAsyncMethod);

        // Sftp's own ids go to DispatchAsyncMethod under these names too.
        new static object ExecuteAsyncMethod(object target, AsyncOperation asyncOp, int methodId, params object[] args)
        {
            return DispatchAsyncMethod(target, asyncOp, methodId, args);
        }

        new static object c_AA(object target, AsyncOperation asyncOp, int methodId, params object[] args)
        {
            return DispatchAsyncMethod(target, asyncOp, methodId, args);
        }

        /// <summary>
        /// Runs the operations started with a CommandType id.
        /// </summary>
        static object OnAsyncComplete(object target, AsyncOperation asyncOp, int methodId, params object[] args)
        {
            Sftp sftp = (Sftp)target;
            switch ((CommandType)methodId)
            {
                case CommandType.SystemCommand:
                    sftp.KeepAlive(asyncOp);
                    return null;
                case CommandType.SpecialCommand:
                    return sftp.GetServerTimeDifference(asyncOp);
                case CommandType.Download:
                    return sftp.OpenReadStream((string)args[0], (SeekOrigin)args[1], (long)args[2], asyncOp);
                case CommandType.Upload:
                    return sftp.OpenUploadStream((string)args[0], (SeekOrigin)args[1], (long)args[2], asyncOp);
                case CommandType.List:
                    return sftp.GetRawListCore((string)args[0], (SearchCondition)args[1], asyncOp);
                default:
                    throw new ArgumentException(string.Format("Unexpected async method id: {0} of {1}.", methodId, c_YTA));
            }
        }

        // A listing's state: its operation and whether a cancel was asked for.
        c_EWK c_HWK(AsyncOperation asyncOp)
        {
            return new c_EWK(this, asyncOp);
        }

        // The listing state holds nothing to give back; it is dropped with the listing.
        void c_KWK(c_EWK state)
        {
        }

        // After a fatal error left no SFTP session, the operation fails as a lost connection, which
        // c_SUW answers by reconnecting when reconnection is on.
        void c_QUW(AsyncOperation asyncOp)
        {
            if (encounteredFatalError && c_JFL == null)
                throw new SftpException("The connection to the server was lost.", SftpExceptionStatus.ConnectionClosed);
        }

        // Like the other c_QQD forms, a proxy failure also shuts the session down.
        Exception c_QQD(ProxySocketException ex)
        {
            Exception result = ConvertSftpProxyException(ex);
            c_XW(null, false);
            return result;
        }

        void CreateSymlinkSync(string newLinkPath, string existingPath, AsyncOperation asyncOp)
        {
            try
            {
                c_V1W client;
                lock (c_Q)
                {
                    EnsureAuthenticated();
                    client = c_JFL;
                    newLinkPath = GetAbsolutePath(newLinkPath);
                }
                client.CreateSymlink(newLinkPath, existingPath, asyncOp);
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        string GetSymlinkPathSync(string remotePath, AsyncOperation asyncOp)
        {
            try
            {
                c_V1W client;
                lock (c_Q)
                {
                    EnsureAuthenticated();
                    client = c_JFL;
                    remotePath = GetAbsolutePath(remotePath);
                }
                return client.c_W2W(remotePath, asyncOp);
            }
            catch (SocketException ex) { throw c_QQD(ex, asyncOp); }
            catch (SecureShellException ex) { throw c_QQD(ex, asyncOp); }
            catch (Exception ex)
            {
                ProcessException(ex);
                throw;
            }
        }

        SftpFileInfoCollection ListItemsSync(string path, SearchCondition condition, AsyncOperation asyncOp)
        {
            return c_ZXM(path, null, condition, ListDirFlags.None, asyncOp);
        }

        // The server's identification string.
        string GetServerInfoSync(AsyncOperation asyncOp)
        {
            lock (c_Q)
            {
                EnsureConnected();
                return c_HRD.ServerIdentification;
            }
        }
    }
}
