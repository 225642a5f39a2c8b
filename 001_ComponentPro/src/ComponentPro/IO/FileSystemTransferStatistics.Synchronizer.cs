/*
 * Lets the synchronizer update these statistics under its own names and gives each listed tree a
 * fresh transfer session. BuildFileList creates a session on first use, sets its source file
 * system to the one being listed, then builds the directory structure; the other members forward
 * to the counting and item methods.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.IO
{
    /// <summary>
    /// The members the synchronizer calls on the statistics of its run.
    /// </summary>
    public sealed partial class FileSystemTransferStatistics
    {
        /// <summary>
        /// Until the synchronizer changes it, an existing destination file is overwritten.
        /// </summary>
        internal FileOverwriteMode fileExistsAction = FileOverwriteMode.Overwrite;
        internal Transferrer.SynchronizerEventSink eventSink;

        internal void AddToTransferredSize(long length)
        {
            // Zero and negative lengths are ignored, so this byte count never goes down here.
            if (length > 0)
                _bytesTransferred += length;
        }

        internal void AddToExcludedSize(long length)
        {
            AddSkippedBytes(length);
        }

        // A deleted file counts as processed, its bytes as done.
        internal void AddToDeletedSize(long length)
        {
            // A negative length counts as 0 bytes, while the file still counts once.
            AddTransferredFile(length > 0 ? length : 0);
        }

        internal void AddToExcludedCount()
        {
            AddSkippedDirectory();
        }

        internal void AddToProcessedCount()
        {
            AddProcessedDirectory();
        }

        // The master file of a synchronization counts once as processed.
        internal void FinishProgress()
        {
            AddProcessedFile();
        }

        // A new session for listing the next tree of a synchronization.
        internal void PrepareLocalBufferPath()
        {
            // The session is built with null, pointed back at these statistics, given their
            // Options, and then replaces any session already set.
            Transferrer.c_L6K session = new Transferrer.TransferSession(null);
            session.c_U9K = this;
            session.c_AGE = Options;
            TransferSession = session;
        }

        internal void BuildFileList(int index, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem directoryItem, string directoryPath, bool hasDestination, ItemCallback callback, AsyncOperation asyncOp)
        {
            // A session is made only when none exists; later calls reuse it and only swap its
            // source file system.
            if (TransferSession == null)
                PrepareLocalBufferPath();
            TransferSession.c_O9K = sourceFileSystem;
            BuildDirectoryStructure(index, sourceFileSystem, destinationFileSystem, directoryItem, directoryPath, hasDestination, callback, asyncOp);
        }

        internal ProgressFileItem CreateProgressItem(AsyncOperation asyncOp, int index, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ref FileInfoBase itemInfo, ProgressFileItem parentItem, string destinationDirectory, bool hasDestination, bool isTopLevel)
        {
            return AddItem(asyncOp, index, sourceFileSystem, destinationFileSystem, ref itemInfo, parentItem, destinationDirectory, hasDestination, isTopLevel);
        }
    }
}
