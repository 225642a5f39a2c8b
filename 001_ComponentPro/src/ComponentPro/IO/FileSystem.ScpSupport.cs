// A file system takes part in a transfer on the read or the write side.
global using TransferTask = ComponentPro.IO.TransferEvents;
using System.Collections;
using System.ComponentModel;
using System.IO;

namespace ComponentPro.IO
{
    /// <summary>
    /// A transfer a file system runs itself, outside the transfer engine (Scp's folder download):
    /// while it is registered, Cancel stops it like any other transfer.
    /// </summary>
    internal class TransferContext : FileSystemOperation
    {
        internal TransferContext(AsyncOperation asyncOp)
            : base(asyncOp)
        {
        }
    }

    /// <summary>
    /// The members the Scp file system calls under other names.
    /// </summary>
    public abstract partial class FileSystem
    {
        internal void BeginTransferContext(TransferContext context)
        {
            RegisterFileSystemTransferOperation(context);
        }

        internal void EndTransferContext(TransferContext context)
        {
            UnregisterFileSystemTransferOperation(context);
        }

        // Called on each file system when its part in a transfer ends; a Cancel() still counts
        // until the transfer's end releases the aborting state.
        internal virtual void EndTransfer(TransferTask task, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
        }

        internal static bool ConnectIfRequired(FileSystem fileSystem, object[] connectionParameters, object[] authenticationParameters)
        {
            return EnsureFileSystemConnection(fileSystem, connectionParameters, authenticationParameters);
        }

        internal bool NormalizeSourcePath(ref string path)
        {
            return IsBaseDirectoryNameMissing(ref path);
        }

        internal static long CopyStreamToFileSystem(Stream source, long sourceOffset, FileSystem destFileSystem, FileInfoBase destFile, string destFilePath, long destOffset, long length, AsyncOperation asyncOp)
        {
            return CopyFrom(source, sourceOffset, destFileSystem, destFile, destFilePath, destOffset, length, asyncOp);
        }

        internal static FileSystemTransferStatistics TransferFiles(FileSystem sourceFileSystem, string sourceBaseDirectoryPath, bool sourcePathIncludesBaseDirectoryName,
            IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads, AsyncOperation asyncOp)
        {
            return TransferFilesInternal(sourceFileSystem, sourceBaseDirectoryPath, sourcePathIncludesBaseDirectoryName, sourceFilesToTransfer,
                destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads, asyncOp);
        }
    }
}
