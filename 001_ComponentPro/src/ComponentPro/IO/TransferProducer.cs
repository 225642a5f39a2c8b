using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace ComponentPro.IO
{
    internal enum StatisticsOperationType
    {
        None,
        Transfer,
        Delete
    }

    /// <summary>
    /// The inputs of one TransferFiles call, shared by the producer and its worker threads.
    /// </summary>
    internal sealed class TransferInputParameters
    {
        internal TransferOptions options;
        /// <summary>
        /// The transfer session is attached to this result in the TransferProducer constructor, so
        /// every worker shares one result and one session.
        /// </summary>
        internal FileSystemTransferStatistics operationResult = new FileSystemTransferStatistics();
        internal AsyncOperation asyncOp;
        internal char[] TransferInfo;
        internal FileSystem sourceFileSystem;
        internal string sourceBaseDirectoryPath;
        internal string sourceBaseDirectoryPathFull;
        internal string sourceCurrentDirPath;
        internal bool removeBasePath;
        internal string normalizedSourceBaseDirectoryPath;
        internal FileSystem destinationFileSystem;
        internal string destinationCurrentDirPath;
        internal string destinationBaseDirectoryPath;
        internal bool destinationIsRooted;
        internal bool appendRequestedItem;
        /// <summary>
        /// Workers read this before each item, so clearing it stops them all before their next
        /// item. The item in progress still finishes.
        /// </summary>
        internal volatile bool start;
        internal TransferExecutor executor = new TransferExecutor();
    }

    /// <summary>
    /// Lets the worker threads of a transfer start once its file list is built.
    /// </summary>
    internal sealed class TransferExecutor
    {
        /// <summary>
        /// Starts unset, so workers block until ResumeAll. Once set it stays set, so every worker
        /// passes, including one that arrives later.
        /// </summary>
        internal readonly ManualResetEvent resumed = new ManualResetEvent(false);

        internal void ResumeAll()
        {
            resumed.Set();
        }
    }

    /// <summary>
    /// Transfers the items of a TransferFiles call, on the calling thread or on worker threads.
    /// </summary>
    internal sealed class TransferProducer
    {
        internal readonly TransferInputParameters inputParams = new TransferInputParameters();
        internal readonly ManualResetEvent doneEvent = new ManualResetEvent(false);
        private readonly List<Thread> threads = new List<Thread>();
        private readonly List<ProgressFileItem> movedDirectories = new List<ProgressFileItem>();
        private int running;
        private bool closed;

        internal TransferProducer(FileSystem sourceFileSystem, bool multiThreaded)
        {
            // The session and the statistics refer to each other, and both are reachable through
            // inputParams.operationResult.
            Transferrer.c_L6K session = new Transferrer.c_L6K(sourceFileSystem);
            session.c_U9K = inputParams.operationResult;
            inputParams.operationResult.TransferSession = session;
        }

        /// <summary>
        /// Copies the inputs into the session before any worker starts, so no worker sees a
        /// half-filled session.
        /// </summary>
        internal void PrepareThreads(int count, bool start)
        {
            Transferrer.c_L6K session = inputParams.operationResult.TransferSession;
            session.c_AGE = inputParams.options;
            session.c_GA = inputParams.asyncOp;
            session.c_QCM = inputParams.destinationFileSystem;
            session.c_WCM = inputParams.sourceCurrentDirPath;
            session.c_T0K = inputParams.destinationCurrentDirPath;
            inputParams.operationResult.Options = inputParams.options;
            // Set to the full count before the first thread starts. Otherwise a worker that finds
            // an empty queue could bring the counter to 0 while others are still starting.
            running = count;
            for (int i = 0; i < count; i++)
            {
                Thread thread = new Thread(Work);
                // Background threads do not keep the process alive if the host exits during a
                // transfer.
                thread.IsBackground = true;
                threads.Add(thread);
                thread.Start(new TransferThreadInfo());
            }
            // With start false the workers stay blocked on resumed until ResumeAll is called, for
            // example once the file list is built.
            if (start)
                inputParams.executor.ResumeAll();
        }

        private void Work(object state)
        {
            TransferThreadInfo threadInfo = (TransferThreadInfo)state;
            inputParams.executor.resumed.WaitOne();
            try
            {
                ProgressFileItem item;
                // A worker stops when start is cleared, the queue returns null, either file system
                // is aborted, or the item was cancelled.
                while (inputParams.start && (item = inputParams.operationResult.GetNextFileItem()) != null)
                {
                    if (inputParams.destinationFileSystem.IsAborted() || inputParams.sourceFileSystem.IsAborted())
                        break;
                    try
                    {
                        ConsumeFile(item, threadInfo, true, false);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is recorded on the item, the thread and the result,
                        // and the worker moves on to the next item. LastException keeps only the
                        // most recent one.
                        item.Error = ex;
                        threadInfo.Exceptions.Add(ex);
                        inputParams.operationResult.LastException = ex;
                        // A cancel stops this worker only. The others stop through the abort check
                        // or the start flag.
                        if (ex is FileSystemOperationCanceledException)
                            break;
                    }
                }
            }
            finally
            {
                // Only the last worker to leave closes the transfer and sets doneEvent, whether
                // the others ended normally or by exception.
                if (Interlocked.Decrement(ref running) == 0)
                {
                    CloseProducerConsumerResources();
                    doneEvent.Set();
                }
            }
        }

        /// <summary>
        /// Processes one item: creates a directory, or copies (or moves) a file with the
        /// overwrite rule of the options.
        /// </summary>
        internal void ConsumeFile(ProgressFileItem item, TransferThreadInfo threadInfo, bool notify, bool retry)
        {
            TransferOptions options = inputParams.options;
            threadInfo.c_JTM = item;
            try
            {
                // Skipped items and items with no destination return without touching the
                // statistics.
                if (item.State == TransferState.ItemSkipped || item.DestinationFileInfo == null)
                    return;
                if (item.SourceFileInfo.IsDirectory)
                {
                    // A directory is recorded before the checks below, so its source directory can
                    // still be removed at close even when no destination directory was made. The
                    // lock is needed because several workers add to the list.
                    if (options.MoveFiles)
                        lock (movedDirectories)
                            movedDirectories.Add(item);
                    // Reads as strip || (No && no children). A directory with children is still
                    // created when CreateEmptyDirectories is No.
                    if (options.stripDestinationDirectoryPath || options.CreateEmptyDirectories == OptionValue.No && item.ChildrenCount == 0)
                        return;
                }
                TransferItem(item, options.FileOverwriteMode, options, inputParams.asyncOp);
            }
            finally
            {
                threadInfo.c_JTM = null;
            }
        }

        /// <summary>
        /// With no options there is no in-place move and no source deletion.
        /// </summary>
        internal static bool TransferItem(ProgressFileItem item, FileOverwriteMode mode, AsyncOperation asyncOp)
        {
            return TransferItem(item, mode, null, asyncOp);
        }

        internal static bool TransferItem(ProgressFileItem item, FileOverwriteMode mode, TransferOptions options, AsyncOperation asyncOp)
        {
            FileSystemTransferStatistics statistics = item.TransferStatistics;
            FileSystem source = item.SourceFileInfo.FileSystem;
            FileSystem destination = item.DestinationFileInfo.FileSystem;
            bool moveInPlace = options != null && options.moveOperation;
            if (item.SourceFileInfo.IsDirectory)
            {
                // A directory step that ExecuteStep reports as not done is counted as skipped, not
                // failed.
                if (FileSystem.ExecuteStep(new DirectoryOperation(item.DestinationFileInfo.FullName, false, asyncOp, destination, item, DirectoryOperation.OperationKind.Create)))
                {
                    statistics.AddProcessedDirectory();
                    return true;
                }
                statistics.AddSkippedDirectory();
                return false;
            }

            string destinationDirectory = destination.GetDirectoryName(item.DestinationFileInfo.FullName);
            // The parent directory is made before the existence check. A path whose parent name is
            // empty skips this.
            if (!string.IsNullOrEmpty(destinationDirectory))
                statistics.EnsureDirectoryCreated(destination, null, destinationDirectory, asyncOp);

            // Rename and a handler's choice loop back, so the new name or mode is checked again
            // against the destination.
            while (true)
            {
                // A destination that cannot list (Scp) cannot tell an existing file: it is written over.
                FileInfoBase existing = (destination.FileSystemFeatures & FileSystemFeatures.ListDirectory) == 0 ? null :
                    destination.GetItemInfoSync(item.DestinationFileInfo.FullName, GetItemInfoParts.All, asyncOp);
                // Only an existing file triggers the overwrite rules. A missing item or a
                // directory at that path is written without a check.
                if (existing == null || !existing.IsFile)
                    break;
                // This check runs before any mode, so Overwrite never truncates the source it
                // reads from.
                if (item.SourceFileInfo.IsSameAs(existing))
                    throw new InvalidOperationException("Cannot copy to the same file.");
                switch (mode)
                {
                    case FileOverwriteMode.Overwrite:
                        break;
                    case FileOverwriteMode.Skip:
                        return Skip(item);
                    case FileOverwriteMode.OverwriteOlderFiles:
                        // Overwrites only a strictly older destination. With equal times, say both
                        // 10:00, the file is skipped.
                        if (existing.LastWriteTime >= item.SourceFileInfo.LastWriteTime)
                            return Skip(item);
                        break;
                    case FileOverwriteMode.OverwriteNewerFiles:
                        // Overwrites only a strictly newer destination. Equal times skip.
                        if (existing.LastWriteTime <= item.SourceFileInfo.LastWriteTime)
                            return Skip(item);
                        break;
                    case FileOverwriteMode.OverwriteFilesWithDifferentLastModifiedTime:
                        if (existing.LastWriteTime == item.SourceFileInfo.LastWriteTime)
                            return Skip(item);
                        break;
                    case FileOverwriteMode.OverwriteFilesWithDifferentSizes:
                        if (existing.Length == item.SourceFileInfo.Length)
                            return Skip(item);
                        break;
                    case FileOverwriteMode.OverwriteFilesWithDifferentChecksums:
                        if (SameChecksum(item.SourceFileInfo, existing, asyncOp))
                            return Skip(item);
                        break;
                    case FileOverwriteMode.ResumeFileTransfer:
                        // With a 1000-byte source and 400 existing bytes, both offsets become 400,
                        // 400 bytes count as skipped and 600 are sent. An existing file of 1000
                        // bytes or more is skipped.
                        if (existing.Length >= item.SourceFileInfo.Length)
                            return Skip(item);
                        item.SourceOffset = item.DestinationOffset = existing.Length;
                        statistics.AddSkippedBytes(existing.Length);
                        break;
                    case FileOverwriteMode.Rename:
                        // FreeName already picked an unused name, but the loop checks it again in
                        // case it was taken meanwhile.
                        FileSystem.ChangeProgressFileItemPath(item, false, FreeName(destination, item.DestinationFileInfo.FullName, asyncOp));
                        continue;
                    default:
                        // Any other mode asks the handlers. If none answers, NextAction stays
                        // Skip. OverwriteNewerFiles and different-time overwrite are not offered
                        // here.
                        TransferConfirmEventArgs e = new TransferConfirmEventArgs(asyncOp, string.Format("File '{0}' already exists.", existing.FullName), item,
                            source, item.SourceFileInfo, destination, existing, TransferConfirmNextActions.Skip,
                            TransferConfirmNextActions.Overwrite | TransferConfirmNextActions.OverwriteOlderFiles | TransferConfirmNextActions.OverwriteFilesWithDifferentSizes |
                            TransferConfirmNextActions.OverwriteFilesWithDifferentChecksums | TransferConfirmNextActions.ResumeFileTransfer |
                            TransferConfirmNextActions.Rename | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel,
                            null, TransferConfirmReason.FileAlreadyExists);
                        TransferConfirmEventArgs.RaiseEvent(e);
                        switch (e.NextAction)
                        {
                            case TransferConfirmNextActions.Overwrite: mode = FileOverwriteMode.Overwrite; break;
                            case TransferConfirmNextActions.OverwriteOlderFiles: mode = FileOverwriteMode.OverwriteOlderFiles; break;
                            case TransferConfirmNextActions.OverwriteFilesWithDifferentSizes: mode = FileOverwriteMode.OverwriteFilesWithDifferentSizes; break;
                            case TransferConfirmNextActions.OverwriteFilesWithDifferentChecksums: mode = FileOverwriteMode.OverwriteFilesWithDifferentChecksums; break;
                            case TransferConfirmNextActions.ResumeFileTransfer: mode = FileOverwriteMode.ResumeFileTransfer; break;
                            case TransferConfirmNextActions.Rename:
                                // The mode is left as it was, so if the handler's name also exists
                                // the event is raised again for it.
                                FileSystem.ChangeProgressFileItemPath(item, false, e.NewName);
                                break;
                            case TransferConfirmNextActions.Cancel:
                                throw new FileSystemOperationCanceledException("The operation was canceled.", item);
                            // Skip, and any allowed action without a case above, skips the file.
                            default:
                                return Skip(item);
                        }
                        continue;
                }
                // Only an in-place move deletes the existing file first, so the rename targets a
                // free name. A copy writes over it instead.
                if (moveInPlace)
                    destination.DeleteFileSync(existing.FullName, item, asyncOp);
                break;
            }

            // Moves by renaming on the source file system. No bytes are copied and the source path
            // is gone afterwards.
            if (moveInPlace)
            {
                FileSystemProgressEventArgs.RaiseEvent(new FileSystemProgressEventArgs(asyncOp, TransferState.MovingItem, item));
                source.RenameSync(item.SourceFileInfo.FullName, item.DestinationFileInfo.FullName, item, asyncOp);
                FileSystemProgressEventArgs.RaiseEvent(new FileSystemProgressEventArgs(asyncOp, TransferState.ItemMoved, item));
                statistics.AddProcessedFile();
                return true;
            }

            // A negative result means the copy was skipped, and the whole item length is counted
            // as skipped.
            if (FileSystem.CopyToSync(item, asyncOp) < 0)
            {
                statistics.AddSkippedFile(item.Length);
                return false;
            }
            statistics.AddProcessedFile();
            // The source file is deleted only after a copy that did not report a skip.
            if (options != null && options.MoveFiles)
                source.DeleteFileSync(item.SourceFileInfo.FullName, item, asyncOp);
            return true;
        }

        private static bool Skip(ProgressFileItem item)
        {
            // Always returns false, so callers can return its result directly.
            item.TransferStatistics.SkipItem(item, item.Length);
            return false;
        }

        private static bool SameChecksum(FileInfoBase source, FileInfoBase destination, AsyncOperation asyncOp)
        {
            // Different lengths count as different without computing checksums.
            if (source.Length != destination.Length)
                return false;
            List<FileChecksumType> types = FileSystem.GetCommonChecksumAlgorithms(source.FileSystem, destination.FileSystem);
            // With no common algorithm the files count as different, so the destination is
            // overwritten.
            if (types == null)
                return false;
            // The first common algorithm is used on both sides. Letter case is ignored, so hex
            // digests in different cases still match.
            return string.Equals(source.FileSystem.GetFileChecksumSync(types[0], source.FullName, 0, -1, asyncOp),
                destination.FileSystem.GetFileChecksumSync(types[0], destination.FullName, 0, -1, asyncOp), StringComparison.OrdinalIgnoreCase);
        }

        // "name.ext" becomes "name (1).ext", "name (2).ext", ... until the name is free.
        private static string FreeName(FileSystem fileSystem, string path, AsyncOperation asyncOp)
        {
            string directory = fileSystem.GetDirectoryName(path);
            string name = fileSystem.GetFileName(path);
            // "archive.tar.gz" gives stem "archive.tar" and extension ".gz", so the first
            // candidate is "archive.tar (1).gz". A name whose only dot comes first, like
            // ".profile", gets no extension and becomes ".profile (1)".
            int dot = name.LastIndexOf('.');
            string stem = dot > 0 ? name.Substring(0, dot) : name;
            string extension = dot > 0 ? name.Substring(dot) : string.Empty;
            // No upper bound: each number costs one FileExistsSync call until a free name is
            // found.
            for (int i = 1; ; i++)
            {
                string candidate = fileSystem.CombinePath(directory, string.Format("{0} ({1}){2}", stem, i, extension));
                if (!fileSystem.FileExistsSync(candidate, asyncOp))
                    return candidate;
            }
        }

        /// <summary>
        /// Ends the transfer: removes the source directories a move emptied and lets the file
        /// systems go.
        /// </summary>
        internal void CloseProducerConsumerResources()
        {
            // The lock and the closed flag make this run once, even when called both by the last
            // worker and from elsewhere.
            lock (movedDirectories)
            {
                if (closed)
                    return;
                closed = true;
                FileSystemTransferStatistics statistics = inputParams.operationResult;
                // Source directories are removed only when no exception was recorded for the
                // transfer.
                if (inputParams.options != null && inputParams.options.MoveFiles && statistics.LastException == null)
                {
                    // Walking from the last added back lets a directory added after its parent go
                    // first, so the parent can then be found empty.
                    for (int i = movedDirectories.Count - 1; i >= 0; i--)
                    {
                        ProgressFileItem item = movedDirectories[i];
                        if (item.State == TransferState.ItemSkipped)
                            continue;
                        FileSystem fileSystem = item.SourceFileInfo.FileSystem;
                        // Only a directory that still exists and is empty is deleted. One holding
                        // skipped or failed files stays.
                        if (fileSystem.DirectoryExistsSync(item.SourceFileInfo.FullName, inputParams.asyncOp)
                            && fileSystem.ListDirectorySync(item.SourceFileInfo.FullName, item.SourceFileInfo.FullName, null, ListDirFlags.None, inputParams.asyncOp).Count == 0)
                            fileSystem.DeleteDirectorySync(item.SourceFileInfo.FullName, item, inputParams.asyncOp);
                    }
                }
                // Ended is set on every close, including one after errors.
                statistics.Ended = DateTime.Now;
                if (inputParams.sourceFileSystem != null)
                    inputParams.sourceFileSystem.ReleaseAborting();
                if (inputParams.destinationFileSystem != null)
                    inputParams.destinationFileSystem.ReleaseAborting();
            }
        }
    }
}
