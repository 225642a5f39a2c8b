#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ComponentPro.ComponentModel;
using ComponentPro.Diagnostics;

// ReSharper disable RedundantUsingDirective
using System.IO;

// ReSharper restore RedundantUsingDirective

#endregion

namespace ComponentPro.IO
{
    public abstract partial class FileSystem : IFileSystem
    {
        #region - Transfer -

        #region - Transfer Files -

        #region Static Methods

        #region TransferFiles

        internal static FileSystemTransferStatistics TransferFilesInternal(FileSystem sourceFileSystem, string sourceRootDirectoryPath, string sourceBaseDirectoryPath,
            bool sourcePathIncludesBaseDirectoryName, IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath,
            TransferOptions options, int threads, bool waitForThreads, AsyncOperation asyncOp)
        {
            // A null or empty base path means the caller gave an explicit list of items, so there
            // is nothing to split or normalize. Any wildcard masks at the end of the path are
            // moved into options.searchPatterns here, before normalizing, so they are not treated
            // as part of the directory name.
            if (!String.IsNullOrEmpty(sourceBaseDirectoryPath))
            {
                FileSystemPath.SplitSearchCondition(ref sourceBaseDirectoryPath, sourceFileSystem.DirectorySeparators, ref options.searchPatterns,
                    options.SearchConditionCombinedWithMasksInSourcePath);
                if ((sourceFileSystem.FileSystemFeatures & FileSystemFeatures.RequirePathNormalization) != 0)
                    sourceBaseDirectoryPath = sourceFileSystem.NormalizePath(sourceBaseDirectoryPath, true, OptionValue.Auto, OptionValue.No);
            }

            // When the base folder itself is part of the transfer, its name is added to the
            // destination path. For example, source "data" and destination "/backup" give
            // "/backup/data".
            if (sourcePathIncludesBaseDirectoryName && sourceBaseDirectoryPath != null)
            {
                string sourceDirName = sourceBaseDirectoryPath;
                // An empty path, ".", or ".." has no usable last name to copy. For these the full
                // path is resolved first, so the real folder name is appended to the destination
                // instead of "." or "..".
                if (sourceDirName.Length == 0)
                    sourceDirName = sourceFileSystem.GetFullPathSync(sourceBaseDirectoryPath, asyncOp);
                else
                {
                    string name = sourceFileSystem.GetFileName(sourceDirName);
                    if (name.Length == 1 && name[0] == '.' || name.Length == 2 && name[0] == '.' && name[1] == '.')
                        sourceDirName = sourceFileSystem.GetFullPathSync(sourceBaseDirectoryPath, asyncOp);
                }
                // This uses GetFileName of the source file system but CombinePath of the
                // destination. The two sides may use different separators, and each part is
                // handled by the side that owns it.
                destinationDirectoryPath = destinationFileSystem.CombinePath(destinationDirectoryPath, sourceFileSystem.GetFileName(sourceDirName));
            }
            // The destination is normalized only after the source folder name is appended. This
            // way the combined path gets the same treatment as one the caller passed in directly.
            if ((destinationFileSystem.FileSystemFeatures & FileSystemFeatures.RequirePathNormalization) != 0)
                destinationDirectoryPath = destinationFileSystem.NormalizePath(destinationDirectoryPath, true, OptionValue.Auto, OptionValue.No);

            // A move is only treated as a move when source and destination are the very same
            // FileSystem instance. Between two instances the items are copied, even if MoveFiles
            // is set, and ValidateTransfer runs first.
            options.moveOperation = ReferenceEquals(sourceFileSystem, destinationFileSystem) && options.MoveFiles;
            // Every item is selected when no search condition is given, or when the condition has
            // the Default method bit set. Only then can a whole-folder rename stand in for moving
            // the items one by one.
            bool searchForAllItems = options.SearchCondition == null || (options.SearchCondition.Methods & SearchCondition.MethodsSet.Default) != 0;
            // This flag is set before the rename branch below is checked. It stays true even when
            // the rename is not taken because the base directory name is not part of the source
            // path. The later checks on it, which skip making the destination path rooted and skip
            // the root-folder create step, rely on that.
            options.wasPartialRenameAttempted = options.moveOperation && searchForAllItems;
            if (!options.moveOperation)
                ValidateTransfer(sourceFileSystem, destinationFileSystem);
            else if (options.wasPartialRenameAttempted)
            {
                if (sourcePathIncludesBaseDirectoryName)
                {
                    sourceFileSystem.RenameSync(sourceBaseDirectoryPath, destinationDirectoryPath, null, asyncOp);
                    return null;
                }
            }

            // The destination path is stripped only when empty directories are not forced, when a
            // filter limits the items, and when either empty directories are turned off or the
            // filter picks files without walking into directories. If any of these fails, the
            // destination folder itself is created as a separate item further down.
            options.stripDestinationDirectoryPath =
                options.CreateEmptyDirectories != OptionValue.Yes && !searchForAllItems
                && (options.CreateEmptyDirectories == OptionValue.No || (options.SearchCondition != null
                    && (options.SearchCondition.FileTypes & SearchConditionFileTypes.File) != 0
                    && (options.SearchCondition.Methods & SearchCondition.MethodsSet.Directories) == 0));

            // A producer built with true for threads > 0 runs its consumers on worker threads.
            // With 0 threads the loop further down uses the producer directly on the calling
            // thread.
            TransferProducer producer = new TransferProducer(sourceFileSystem, threads > 0);
            TransferInputParameters inputParams = producer.inputParams;
            inputParams.options = options;
            inputParams.operationResult.Options = options;
            inputParams.operationResult.operationType = StatisticsOperationType.Transfer;
            inputParams.asyncOp = asyncOp;
            inputParams.TransferInfo = Transferrer.Instance.GetTransferInfo(sourceFileSystem, destinationFileSystem);
            // Both sides are connected before any path lookups below, since GetFullPathSync and
            // GetCurrentDirectorySync may need a live session. When source and destination are the
            // same instance it is connected only once.
            sourceFileSystem.EnsureFileSystem(null, options.SrcConnectionParameters, options.SrcAuthenticationParameters);
            if (!ReferenceEquals(sourceFileSystem, destinationFileSystem))
                destinationFileSystem.EnsureFileSystem(null, options.DestConnectionParameters, options.DestAuthenticationParameters);
            inputParams.sourceFileSystem = sourceFileSystem;
            inputParams.sourceBaseDirectoryPath = sourceBaseDirectoryPath;
            // A relative base path is also kept in resolved form, because the current directory
            // could otherwise change while the work runs. A rooted path is used as it is.
            if (sourceBaseDirectoryPath != null && !sourceFileSystem.IsPathRooted(sourceBaseDirectoryPath))
                inputParams.sourceBaseDirectoryPathFull = sourceFileSystem.GetFullPathSync(sourceBaseDirectoryPath, asyncOp);
            inputParams.sourceCurrentDirPath = sourceFileSystem.GetCurrentDirectorySync(asyncOp);
            inputParams.removeBasePath = sourcePathIncludesBaseDirectoryName;
            // When no separate root is given, the base path serves as the root. This way relative
            // item names are worked out against the folder the caller gave.
            if (sourceRootDirectoryPath == null)
                sourceRootDirectoryPath = sourceBaseDirectoryPath;
            else if ((sourceFileSystem.FileSystemFeatures & FileSystemFeatures.RequirePathNormalization) != 0)
                sourceRootDirectoryPath = sourceFileSystem.NormalizePath(sourceRootDirectoryPath, true, OptionValue.Auto, OptionValue.No);
            inputParams.normalizedSourceBaseDirectoryPath = sourceRootDirectoryPath;
            inputParams.destinationFileSystem = destinationFileSystem;
            inputParams.destinationCurrentDirPath = destinationFileSystem.GetCurrentDirectorySync(asyncOp);
            // In an item-by-item move, a relative destination is pinned to the current directory
            // here, so each item resolves it the same way. When a whole-folder rename was tried
            // the path is left as it is.
            if (options.moveOperation && !options.wasPartialRenameAttempted && !destinationFileSystem.IsPathRooted(destinationDirectoryPath))
                destinationDirectoryPath = destinationFileSystem.CombinePath(inputParams.destinationCurrentDirPath, destinationDirectoryPath);
            inputParams.destinationBaseDirectoryPath = destinationDirectoryPath;
            inputParams.destinationIsRooted = destinationFileSystem.IsPathRooted(inputParams.destinationCurrentDirPath);
            // Read events are attached to the source and write events to the destination. When
            // both are the same instance, only the read handlers are attached, so no event fires
            // twice.
            sourceFileSystem.AssignEventHandlers(TransferEvents.Read, inputParams.operationResult, asyncOp);
            if (!ReferenceEquals(sourceFileSystem, destinationFileSystem))
                destinationFileSystem.AssignEventHandlers(TransferEvents.Write, inputParams.operationResult, asyncOp);

            // Worker threads are prepared before the item list is built, but they only start work
            // when inputParams.start is set and the executor is resumed.
            producer.PrepareThreads(threads, false);
            bool transferDownloadedFilesInSeparateThreads = false;
            try
            {
                // A true result ends the operation early with the statistics gathered so far. In
                // that case the file systems are not released here and the root-folder item is not
                // queued.
                if (inputParams.operationResult.TransferFilesSync(sourceFileSystem, destinationFileSystem, sourceBaseDirectoryPath, sourceFilesToTransfer, destinationDirectoryPath, options.RetainFileList, asyncOp))
                    return inputParams.operationResult;

                // The sessions are released before the items are processed. This is the
                // counterpart of the EnsureFileSystem calls above.
                sourceFileSystem.ReleaseFileSystem(TransferEvents.Read, inputParams.operationResult, asyncOp);
                if (!ReferenceEquals(sourceFileSystem, destinationFileSystem))
                    destinationFileSystem.ReleaseFileSystem(TransferEvents.Write, inputParams.operationResult, asyncOp);
                // Unless the destination path is stripped, or items are flattened while the base
                // folder name is included, the destination folder is queued as its own create
                // item.
                if (!options.stripDestinationDirectoryPath || options.Flatten && sourcePathIncludesBaseDirectoryName)
                {
                    // The folder is skipped for moves, for an empty path, and for "." and "..",
                    // since these name folders that already exist. Any path longer than two
                    // characters is always queued.
                    if (!options.moveOperation && destinationDirectoryPath.Length > 0 && (destinationDirectoryPath.Length > 2 || destinationDirectoryPath != "." && destinationDirectoryPath != ".."))
                    {
                        ProgressFileItem progressItem = new ProgressFileItem();
                        progressItem.DestinationFileInfo = destinationFileSystem.CreateFileInfo(destinationDirectoryPath, false);
                        progressItem.Owner = inputParams.operationResult.FileList;
                        SendNewFileToTransfer(new NewFileInfo(destinationDirectoryPath, false, asyncOp, destinationFileSystem, progressItem,
                            NewFileInfo.TransferType.CreateEmptyFileOrDirectory));
                        // This marks that the list now holds an extra item that the caller did not
                        // ask for.
                        inputParams.appendRequestedItem = true;
                    }
                }
                // With 0 threads every item is done in order on the calling thread. Both file
                // systems are checked for an abort before each item, so a cancel takes effect
                // between items.
                if (threads == 0)
                {
                    TransferThreadInfo transferThreadInfo = new TransferThreadInfo();
                    ProgressFileItem progressItem;
                    while ((progressItem = inputParams.operationResult.GetNextFileItem()) != null)
                    {
                        if (destinationFileSystem.IsAborted() || sourceFileSystem.IsAborted())
                            throw new FileSystemOperationCanceledException("The operation was canceled.", progressItem);
                        producer.ConsumeFile(progressItem, transferThreadInfo, true, false);
                    }
                }
                else
                {
                    // With threads and an empty list, no worker is resumed. The flag stays false,
                    // so the finally block releases the producer at once.
                    if (inputParams.operationResult.FileList.Count > 0)
                    {
                        transferDownloadedFilesInSeparateThreads = true;
                        inputParams.start = true;
                        inputParams.executor.ResumeAll();
                        // When waitForThreads is false, the returned statistics keep filling in
                        // while the workers run. The workers then own the producer resources,
                        // which is why finally does not close them here.
                        if (waitForThreads)
                            producer.doneEvent.WaitOne();
                    }
                }
                return inputParams.operationResult;
            }
            catch (Exception e)
            {
                // The exception is stored on the result before it is thrown again, so whoever
                // holds the statistics object can see why the operation stopped.
                inputParams.operationResult.LastException = e;
                throw;
            }
            finally
            {
                // Resources are closed here only when no worker took over the list. Otherwise
                // closing them would pull the queue out from under running threads.
                if (threads == 0 || !transferDownloadedFilesInSeparateThreads)
                    producer.CloseProducerConsumerResources();
            }
        }

        /// <summary>
        /// Transfers the specified files between local and remote or between two remote file systems.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system from where files or directory will be transfered.</param>
        /// <param name="sourceBaseDirectoryPath">The path of a directory in file system <paramref name="sourceFileSystem"/> from where files are transfered.</param>
        /// <param name="includeBaseDirectory">Whether or not to include the specified directory whose path is in <paramref name="sourceBaseDirectoryPath"/> in the transfer.</param>
        /// <param name="sourceFilesToTransfer">The list of descriptors that will be widget as source files to be transferred.</param>
        /// <param name="destinationFileSystem">The destination file system where files or directory will be transfered to.</param>
        /// <param name="destinationDirectoryPath">The path of a directory in file system <paramref name="destinationFileSystem"/> where files will be transfered.</param>
        /// <param name="options">Options that specify several transfer options.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the transfer.</returns>
        public static FileSystemTransferStatistics TransferFiles(FileSystem sourceFileSystem, string sourceBaseDirectoryPath, bool includeBaseDirectory,
            IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
        {
            return TransferFiles(sourceFileSystem, sourceBaseDirectoryPath, includeBaseDirectory, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Transfers the specified files between local local and remote or between two remote file systems.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system from where files or directory will be transfered.</param>
        /// <param name="sourceBaseDirectoryPath">The path of a directory in file system <paramref name="sourceFileSystem"/> from where files are transfered.</param>
        /// <param name="destinationFileSystem">The destination file system where files or directory will be transfered to.</param>
        /// <param name="destinationDirectoryPath">The path of a directory in file system <paramref name="destinationFileSystem"/> where files will be transfered.</param>
        /// <param name="options">Options that specify several transfer options.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the transfer.</returns>
        public static FileSystemTransferStatistics TransferFiles(FileSystem sourceFileSystem, string sourceBaseDirectoryPath,
            FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
        {
            if (sourceFileSystem == null)
                throw new ArgumentNullException("sourceFileSystem");
            // IsBaseDirectoryNameMissing may change the path. It is called before validation, and
            // its result decides whether the folder itself is moved along with its contents.
            bool sourcePathIncludesBaseDirectoryName = sourceFileSystem.IsBaseDirectoryNameMissing(ref sourceBaseDirectoryPath);
            return TransferFiles(sourceFileSystem, sourceBaseDirectoryPath, sourcePathIncludesBaseDirectoryName, null, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Transfers the specified files and directories in file system.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system from where files or directory will be transfered.</param>
        /// <param name="sourceFilesToTransfer">The list of descriptors that will be widget as source files to be transferred.</param>
        /// <param name="destinationFileSystem">The destination file system where files or directory will be transfered to.</param>
        /// <param name="destinationDirectoryPath">The path of a directory in file system <paramref name="destinationFileSystem"/> where files will be transfered.</param>
        /// <param name="options">Options that specify several transfer options.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the transfer.</returns>
        public static FileSystemTransferStatistics TransferFiles(FileSystem sourceFileSystem, IEnumerable sourceFilesToTransfer,
            FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
        {
            return TransferFiles(sourceFileSystem, null, false, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Transfers the specified files between local local and remote or between two remote file systems using multiple threads.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system from where files or directory will be transfered.</param>
        /// <param name="sourceBaseDirectoryPath">The path of a directory in file system <paramref name="sourceFileSystem"/> from where files are transfered.</param>
        /// <param name="includeBaseDirectory">Whether or not to include the specified directory whose path is in <paramref name="sourceBaseDirectoryPath"/> in the transfer.</param>
        /// <param name="sourceFilesToTransfer">The list of <b>FileInfoBase</b> objects that start transferring directory is the file's parent directory.</param>
        /// <param name="destinationFileSystem">The destination file system where files or directory will be transfered to.</param>
        /// <param name="destinationDirectoryPath">The path of a directory in file system <paramref name="destinationFileSystem"/> where files will be transfered.</param>
        /// <param name="options">Options that specify several transfer options.</param>
        /// <param name="threads">The number of threads to be used for this transfer operation.</param>
        /// <param name="waitForThreads">Whether or not to wait for all threads to complete before returnning from this call.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the transfer.</returns>
        public static FileSystemTransferStatistics TransferFiles(FileSystem sourceFileSystem, string sourceBaseDirectoryPath, bool includeBaseDirectory,
            IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem,
            string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
        {
            // Validation runs before any path work, so bad arguments fail before any connection is
            // made.
            ValidateTransferFiles(sourceFileSystem, sourceBaseDirectoryPath, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads);
            return TransferFilesInternal(sourceFileSystem, sourceBaseDirectoryPath, includeBaseDirectory, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads, null);
        }

        /// <summary>
        /// A base path or an item list must be given. Either one alone is enough. An empty base
        /// path is accepted, while a null destination path is left for ValidatePathCanBeEmpty to
        /// judge.
        /// </summary>
        private static void ValidateTransferFiles(FileSystem sourceFileSystem, string sourceBaseDirectoryPath,
            IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads)
        {
            if (sourceFileSystem == null)
                throw new ArgumentNullException("sourceFileSystem");
            if (sourceBaseDirectoryPath == null)
            {
                if (sourceFilesToTransfer == null)
                    throw new ArgumentException("No source directory path or files specified to transfer.");
            }
            else
                sourceFileSystem.ValidatePathCanBeEmpty(sourceBaseDirectoryPath, "sourceBaseDirectoryPath");
            if (destinationFileSystem == null)
                throw new ArgumentNullException("destinationFileSystem");
            destinationFileSystem.ValidatePathCanBeEmpty(destinationDirectoryPath, "destinationDirectoryPath");
            if (options == null)
                throw new ArgumentNullException("options");
            // Zero threads means the work runs on the calling thread. A negative count is
            // rejected.
            if (threads < 0)
                throw new ArgumentOutOfRangeException("threads", threads, "Argument is out of range of valid values.");
        }

        /// <summary>
        /// Begins an asynchronous request to transfer files between local, remote or two remote file system.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system from where files or directory will be transfered.</param>
        /// <param name="sourceBaseDirectoryPath">The path of a directory in file system <paramref name="sourceFileSystem"/> from where files are transfered.</param>
        /// <param name="destinationFileSystem">The destination file system where files or directory will be transfered to.</param>
        /// <param name="destinationDirectoryPath">The path of a directory in file system <paramref name="destinationFileSystem"/> where files will be transfered.</param>
        /// <param name="options">Options that specify several transfer options.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public static ExtendedAsyncResult<FileSystemTransferStatistics> TransferFilesAsync(FileSystem sourceFileSystem, string sourceBaseDirectoryPath,
            FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            if (sourceFileSystem == null)
                throw new ArgumentNullException("sourceFileSystem");
            bool sourcePathIncludesBaseDirectoryName = sourceFileSystem.IsBaseDirectoryNameMissing(ref sourceBaseDirectoryPath);
            return TransferFilesAsync(sourceFileSystem, sourceBaseDirectoryPath, sourcePathIncludesBaseDirectoryName, null, destinationFileSystem, destinationDirectoryPath, options, callback, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to transfer files between local, remote or two remote file system.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system from where files or directory will be transfered.</param>
        /// <param name="sourceFilesToTransfer">The list of descriptors that will be widget as source files to be transferred.</param>
        /// <param name="destinationFileSystem">The destination file system where files or directory will be transfered to.</param>
        /// <param name="destinationDirectoryPath">The path of a directory in file system <paramref name="destinationFileSystem"/> where files will be transfered.</param>
        /// <param name="options">Options that specify several transfer options.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public static ExtendedAsyncResult<FileSystemTransferStatistics> TransferFilesAsync(FileSystem sourceFileSystem, IEnumerable sourceFilesToTransfer,
            FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            return TransferFilesAsync(sourceFileSystem, null, false, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, callback, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to transfer files between local, remote or two remote file system.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system from where files or directory will be transfered.</param>
        /// <param name="sourceBaseDirectoryPath">The path of a directory in file system <paramref name="sourceFileSystem"/> from where files are transfered.</param>
        /// <param name="includeBaseDirectory">Whether or not to include the specified directory whose path is in <paramref name="sourceBaseDirectoryPath"/> in the transfer.</param>
        /// <param name="sourceFilesToTransfer">The list of descriptors that will be widget as source files to be transferred.</param>
        /// <param name="destinationFileSystem">The destination file system where files or directory will be transfered to.</param>
        /// <param name="destinationDirectoryPath">The path of a directory in file system <paramref name="destinationFileSystem"/> where files will be transfered.</param>
        /// <param name="options">Options that specify several transfer options.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public static ExtendedAsyncResult<FileSystemTransferStatistics> TransferFilesAsync(FileSystem sourceFileSystem, string sourceBaseDirectoryPath, bool includeBaseDirectory,
            IEnumerable sourceFilesToTransfer,
            FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // The async form always checks with 0 threads, and the argument array has no thread
            // fields. The operation code 0 picks the transfer handler inside
            // ExecuteAsyncOperation, and the array order has to match what that handler reads.
            ValidateTransferFiles(sourceFileSystem, sourceBaseDirectoryPath, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0);
            return AsyncHelper.Start<FileSystemTransferStatistics>(null, callback, userState, ExecuteAsyncOperation, 0,
                new object[] { sourceFileSystem, sourceBaseDirectoryPath, includeBaseDirectory, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options });
        }

        #endregion

        #endregion

        #region Instance Methods

        #region MoveFiles

        /// <summary>
        /// These are the same rules as ValidateTransferFiles, but for a move within this instance,
        /// so both file system arguments are left out.
        /// </summary>
        private void ValidateMoveFiles(string sourcePath, IEnumerable itemsToMove, string destinationPath,
            TransferOptions options, int threads)
        {
            if (sourcePath == null)
            {
                if (itemsToMove == null)
                    throw new ArgumentException("No directory path or files specified to move.");
            }
            else
                ValidatePathCanBeEmpty(sourcePath, "sourcePath");
            ValidatePathCanBeEmpty(destinationPath, "destinationPath");
            if (options == null)
                throw new ArgumentNullException("options");
            if (threads < 0)
                throw new ArgumentOutOfRangeException("threads", "Argument is out of range of valid values.");
        }

        /// <summary>
        /// Moves the specified files in file system using multiple threads if specified.
        /// </summary>
        /// <param name="sourcePath">The path of a directory in file system <b>FileSystem</b> from where files are moved.</param>
        /// <param name="itemsToMove">The list of descriptors that will be widget as source files to be moved.</param>
        /// <param name="destinationPath">The path of a directory in file system <b>FileSystem</b> to where files will be moved.</param>
        /// <param name="options">Options that specify several options.</param>
        /// <param name="threads">The number of threads to be used for this move operation.</param>
        /// <param name="waitForThreads">Whether or not to wait for all threads to complete before returnning from this call.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the operation.</returns>
        public FileSystemTransferStatistics Move(string sourcePath, IEnumerable itemsToMove,
            string destinationPath, TransferOptions options, int threads, bool waitForThreads)
        {
            // This runs before validation, so the path is checked as it will be used.
            bool sourcePathIncludesBaseDirectoryName = IsBaseDirectoryNameMissing(ref sourcePath);
            ValidateMoveFiles(sourcePath, itemsToMove, destinationPath, options, threads);
            // This changes the options object the caller passed in. After this call it stays
            // marked as a move, even if it is reused for another operation.
            options.MoveFiles = true;
            return TransferFilesInternal(this, sourcePath, sourcePathIncludesBaseDirectoryName, itemsToMove, this, destinationPath, options, threads, waitForThreads, null);
        }

        public FileSystemTransferStatistics Move(IEnumerable itemsToMove, string destinationPath,
            TransferOptions options, int threads, bool waitForThreads)
        {
            return Move(null, itemsToMove, destinationPath, options, threads, waitForThreads);
        }

        public FileSystemTransferStatistics Move(string sourcePath,
            string destinationPath, TransferOptions options, int threads, bool waitForThreads)
        {
            return Move(sourcePath, null, destinationPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Moves the files in the specified file system directory recursively using multiple threads.
        /// </summary>
        /// <param name="sourcePath">The path of a directory in file system <b>FileSystem</b> from where files are moved.</param>
        /// <param name="destinationPath">The path of a directory in file system <b>FileSystem</b> to where files will be moved.</param>
        /// <param name="threads">The number of threads to be used for this move operation.</param>
        /// <param name="waitForThreads">Whether or not to wait for all threads to complete before returnning from this call.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the operation.</returns>
        public FileSystemTransferStatistics Move(string sourcePath, string destinationPath, int threads, bool waitForThreads)
        {
            // This preset overwrites files that already exist and applies no filter, so every item
            // is selected and a whole-folder rename can be used.
            TransferOptions options = new TransferOptions(null, FileOverwriteMode.Overwrite);
            // ReSharper disable once ArgumentsStyleLiteral
            return Move(sourcePath, null, destinationPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Moves the files in the specified file system directory recursively based on the specified options.
        /// </summary>
        /// <param name="sourcePath">The path of a directory in file system <b>FileSystem</b> from where files are moved.</param>
        /// <param name="destinationPath">The path of a directory in file system <b>FileSystem</b> to where files will be moved.</param>
        /// <param name="recursive">Whether or not to recursively move subdirectories in the directory specified by <paramref name="sourcePath"/>.</param>
        /// <param name="fileExistsAction">The overwrite mode.</param>
        /// <param name="symlinksResolveAction">The symbolic linked accepted when moving.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the move operation.</returns>
        public FileSystemTransferStatistics Move(string sourcePath, string destinationPath, bool recursive, FileOverwriteMode fileExistsAction,
            SymlinksResolveAction symlinksResolveAction)
        {
            TransferOptions options = new TransferOptions(true, recursive, OptionValue.Auto,
                null, fileExistsAction, symlinksResolveAction);
            int threads = 0;
            bool waitForThreads = false;
            // ReSharper disable once ArgumentsStyleNamedExpression
            return Move(sourcePath, null, destinationPath, options, threads: threads, waitForThreads: waitForThreads);
        }

        /// <summary>
        /// Moves the files in the specified file system directory recursively with the specified <b>SearchCondition</b>.
        /// </summary>
        /// <param name="sourcePath">The path of a directory in file system <b>FileSystem</b> from where files are moved.</param>
        /// <param name="destinationPath">The path of a directory in file system <b>FileSystem</b> to where files will be moved.</param>
        /// <param name="searchCondition">The search condition for filtering files.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the move operation.</returns>
        public FileSystemTransferStatistics Move(string sourcePath, string destinationPath, SearchCondition searchCondition)
        {
            // ReSharper disable once ArgumentsStyleLiteral
            TransferOptions options = new TransferOptions(searchCondition, FileOverwriteMode.Overwrite);
            int threads = 0;
            bool waitForThreads = false;
            // ReSharper disable once ArgumentsStyleNamedExpression
            return Move(sourcePath, null, destinationPath, options, threads: threads, waitForThreads: waitForThreads);
        }

        /// <summary>
        /// Moves the specified files in file system.
        /// </summary>
        /// <param name="sourcePath">The path of a directory in file system <b>FileSystem</b> from where files are moved.</param>
        /// <param name="itemsToMove">The list of descriptors that will be widget as source files to be moved.</param>
        /// <param name="destinationPath">The path of a directory in file system <b>FileSystem</b> to where files will be moved.</param>
        /// <param name="options">Options that specify several move options.</param>
        /// <returns>An <b>FileSystemTransferStatistics</b> object contains the file list and other statistics for the move operation.</returns>
        public FileSystemTransferStatistics Move(string sourcePath, IEnumerable itemsToMove, string destinationPath, TransferOptions options)
        {
            int threads = 0;
            bool waitForThreads = false;
            return Move(sourcePath, itemsToMove, destinationPath, options, threads, waitForThreads);
        }

        public FileSystemTransferStatistics Move(IEnumerable itemsToMove, string destinationPath, TransferOptions options)
        {
            return Move(null, itemsToMove, destinationPath, options, 0, false);
        }

        public FileSystemTransferStatistics Move(string sourcePath, string destinationPath, TransferOptions options)
        {
            return Move(sourcePath, null, destinationPath, options, 0, false);
        }

        public FileSystemTransferStatistics Move(string sourcePath, string destinationPath)
        {
            return Move(sourcePath, destinationPath, 0, false);
        }

        /// <summary>
        /// Occurs when an asynchronous move operation completes.
        /// </summary>
        [Description("Occurs after a MoveAsync call has been completed.")]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> MoveCompleted
        {
            // Synchronized add and remove lock the instance, so handlers added from several
            // threads are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cl += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cl -= value; }
        }

        /// <summary>
        /// Raises the MoveCompleted event if one or more subscribers are registerd.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Contains an <see cref="ExtendedAsyncCompletedEventArgs{FileSystemTransferStatistics}"/>.</param>
        protected virtual void OnMoveFilesCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null call.
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> handler = cl;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Begins an asynchronous request to move files in the specified file system.
        /// </summary>
        /// <param name="sourcePath">The path of a directory in file system <b>FileSystem</b> from where files are moved.</param>
        /// <param name="itemsToMove">The list of descriptors that will be widget as source files to be moved.</param>
        /// <param name="destinationPath">The path of a directory in file system <b>FileSystem</b> to where files will be moved.</param>
        /// <param name="options">Options that specify several move options.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous move operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, IEnumerable itemsToMove, string destinationPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // This follows the same steps as the sync Move. The argument array here does include
            // the thread count and the wait flag, unlike the static async transfer.
            bool sourcePathIncludesBaseDirectoryName = IsBaseDirectoryNameMissing(ref sourcePath);
            ValidateMoveFiles(sourcePath, itemsToMove, destinationPath, options, 0);
            options.MoveFiles = true;
            return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, ExecuteAsyncOperation, 0,
                new object[] { this, sourcePath, sourcePathIncludesBaseDirectoryName, itemsToMove, this, destinationPath, options, 0, false });
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, IEnumerable itemsToMove,
            string destinationPath, TransferOptions options, object userState)
        {
            return MoveAsync(sourcePath, itemsToMove, destinationPath, options, OnMoveFilesCompleted, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, IEnumerable itemsToMove, string destinationPath, TransferOptions options)
        {
            return MoveAsync(sourcePath, itemsToMove, destinationPath, options, OnMoveFilesCompleted, null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(IEnumerable itemsToMove, string destinationPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            return MoveAsync(null, itemsToMove, destinationPath, options, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(IEnumerable itemsToMove, string destinationPath, TransferOptions options, object userState)
        {
            return MoveAsync(itemsToMove, destinationPath, options, OnMoveFilesCompleted, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(IEnumerable itemsToMove, string destinationPath, TransferOptions options)
        {
            return MoveAsync(itemsToMove, destinationPath, options, OnMoveFilesCompleted, null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            return MoveAsync(sourcePath, null, destinationPath, options, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, TransferOptions options, object userState)
        {
            return MoveAsync(sourcePath, destinationPath, options, OnMoveFilesCompleted, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationDirectoryPath, TransferOptions options)
        {
            return MoveAsync(sourcePath, destinationDirectoryPath, options, OnMoveFilesCompleted, null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // ReSharper disable once ArgumentsStyleLiteral
            TransferOptions options = new TransferOptions(null, FileOverwriteMode.Overwrite);
            return MoveAsync(sourcePath, null, destinationPath, options, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, object userState)
        {
            return MoveAsync(sourcePath, destinationPath, OnMoveFilesCompleted, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationDirectoryPath)
        {
            return MoveAsync(sourcePath, destinationDirectoryPath, OnMoveFilesCompleted, null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            TransferOptions options = new TransferOptions(true, recursive, OptionValue.Auto,
                null, fileExistsAction, symlinksResolveAction);
            return MoveAsync(sourcePath, null, destinationPath, options, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction, object userState)
        {
            return MoveAsync(sourcePath, destinationPath, recursive, fileExistsAction, symlinksResolveAction, OnMoveFilesCompleted, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction)
        {
            return MoveAsync(sourcePath, destinationPath, recursive, fileExistsAction, symlinksResolveAction, OnMoveFilesCompleted, null);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // ReSharper disable once ArgumentsStyleLiteral
            TransferOptions options = new TransferOptions(searchCondition, FileOverwriteMode.Overwrite);
            return MoveAsync(sourcePath, null, destinationPath, options, callback, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, SearchCondition searchCondition, object userState)
        {
            return MoveAsync(sourcePath, destinationPath, searchCondition, OnMoveFilesCompleted, userState);
        }

        public ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath, SearchCondition searchCondition)
        {
            return MoveAsync(sourcePath, destinationPath, searchCondition, OnMoveFilesCompleted, null);
        }

        #endregion

        #region DeleteDirectory

        /// <summary>
        /// Occurs when an asynchronous DeleteDirectory operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous DeleteDirectoryAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> DeleteDirectoryCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cm += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cm -= value; }
        }

        /// <summary>
        /// Raises the DeleteDirectoryCompleted event if one or more subscribers are registered.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Contains an <see cref="ExtendedAsyncCompletedEventArgs{FileSystemTransferStatistics}"/>.</param>
        protected virtual void OnDeleteDirectoryCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
        {
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> handler = cm;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Begins an asynchronous request to delete files in the specified file system directory.
        /// </summary>
        /// <param name="directoryPath">A string containing a path of an existing directory to be deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="directoryPath"/>.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string directoryPath, bool recursive, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            ValidatePathCanBeEmpty(directoryPath, "directoryPath");
            // A fixed argument set is passed here: the path as the base and the folder included.
            // The recursive argument of this method is passed on.
            return DeleteAsync(directoryPath, true, null, false, recursive, true, null, callback, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to delete files in the specified file system directory.
        /// </summary>
        /// <param name="directoryPath">A string containing a path of an existing directory to be deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="directoryPath"/>.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string directoryPath, bool recursive, object userState)
        {
            return DeleteDirectoryAsync(directoryPath, recursive, OnDeleteDirectoryCompleted, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to delete files in the specified file system directory.
        /// </summary>
        /// <param name="directoryPath">A string containing a path of an existing directory to be deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="directoryPath"/>.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string directoryPath, bool recursive)
        {
            return DeleteDirectoryAsync(directoryPath, recursive, OnDeleteDirectoryCompleted, null);
        }

        /// <summary>
        /// Begins an asynchronous request to delete the specified empty file system directory.
        /// </summary>
        /// <param name="path">The name of the empty directory to be deleted.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string path, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            ValidatePath(path, "path");
            // Operation code 10 picks the empty-directory delete handler inside
            // ExecuteAsyncOperation. Unlike the overloads above, this path must not be empty.
            return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, ExecuteAsyncOperation, 10, new object[] { path });
        }

        /// <summary>
        /// Begins an asynchronous request to delete the specified empty file system directory.
        /// </summary>
        /// <param name="path">The name of the empty directory to be deleted.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string path, object userState)
        {
            return DeleteDirectoryAsync(path, OnDeleteDirectoryCompleted, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to delete the specified empty file system directory.
        /// </summary>
        /// <param name="path">The name of the empty directory to be deleted.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string path)
        {
            return DeleteDirectoryAsync(path, OnDeleteDirectoryCompleted, null);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Occurs when an asynchronous delete operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous DeleteAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> DeleteCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { cn += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { cn -= value; }
        }

        /// <summary>
        /// Raises the DeleteCompleted event if one or more subscribers are registered.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Contains an <see cref="ExtendedAsyncCompletedEventArgs{FileSystemTransferStatistics}"/>.</param>
        protected virtual void OnDeleteCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
        {
            ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> handler = cn;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Begins an asynchronous request to delete the specified files in the file system.
        /// </summary>
        /// <param name="filesToDelete">The list of descriptors that will be widget as source files to be deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="filesToDelete"/>.</param>
        /// <param name="deleteEmptyDirectory">A bool value indicating whether or not to delete empty subdirectories.</param>
        /// <param name="searchCondition">The <b>SearchCondition</b> object to filter the files to be deleted.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(IEnumerable filesToDelete, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // With an item list and no base path, the base folder cannot be included.
            return DeleteAsync(null, false, filesToDelete, false, recursive, deleteEmptyDirectory, searchCondition, callback, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to delete the specified files in the file system.
        /// </summary>
        /// <param name="filesToDelete">The list of descriptors that will be widget as source files to be deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="filesToDelete"/>.</param>
        /// <param name="deleteEmptyDirectory">A bool value indicating whether or not to delete empty subdirectories.</param>
        /// <param name="searchCondition">The <b>SearchCondition</b> object to filter the files to be deleted.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(IEnumerable filesToDelete, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, object userState)
        {
            return DeleteAsync(filesToDelete, recursive, deleteEmptyDirectory, searchCondition, OnDeleteCompleted, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to delete the specified files in the file system.
        /// </summary>
        /// <param name="filesToDelete">The list of descriptors that will be widget as source files to be deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="filesToDelete"/>.</param>
        /// <param name="deleteEmptyDirectory">A bool value indicating whether or not to delete empty subdirectories.</param>
        /// <param name="searchCondition">The <b>SearchCondition</b> object to filter the files to be deleted.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(IEnumerable filesToDelete, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
        {
            return DeleteAsync(filesToDelete, recursive, deleteEmptyDirectory, searchCondition, OnDeleteCompleted, null);
        }

        /// <summary>
        /// Begins an asynchronous request to delete files in the specified file system directory recursively with the specified <b>SearchCondition</b>.
        /// </summary>
        /// <param name="baseDirectoryPath">The path of a directory in file system <b>FileSystem</b> from where files are deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="baseDirectoryPath"/>.</param>
        /// <param name="deleteEmptyDirectory">Whether or not to delete empty directories that don't farther match search condition <paramref name="searchCondition"/>.</param>
        /// <param name="searchCondition">The search condition for filtering files.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            // Each path-based delete splits off the base folder name first, so the folder itself
            // is deleted along with its contents when it was named.
            bool sourcePathIncludesBaseDirectoryName = IsBaseDirectoryNameMissing(ref baseDirectoryPath);
            return DeleteAsync(baseDirectoryPath, sourcePathIncludesBaseDirectoryName, null, false, recursive, deleteEmptyDirectory, searchCondition, callback, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to delete files in the specified file system directory recursively with the specified <b>SearchCondition</b>.
        /// </summary>
        /// <param name="baseDirectoryPath">The path of a directory in file system <b>FileSystem</b> from where files are deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="baseDirectoryPath"/>.</param>
        /// <param name="deleteEmptyDirectory">Whether or not to delete empty directories that don't farther match search condition <paramref name="searchCondition"/>.</param>
        /// <param name="searchCondition">The search condition for filtering files.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, object userState)
        {
            return DeleteAsync(baseDirectoryPath, recursive, deleteEmptyDirectory,
                searchCondition, OnDeleteCompleted, userState);
        }

        /// <summary>
        /// Begins an asynchronous request to delete files in the specified file system directory recursively with the specified <b>SearchCondition</b>.
        /// </summary>
        /// <param name="baseDirectoryPath">The path of a directory in file system <b>FileSystem</b> from where files are deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="baseDirectoryPath"/>.</param>
        /// <param name="deleteEmptyDirectory">Whether or not to delete empty directories that don't farther match search condition <paramref name="searchCondition"/>.</param>
        /// <param name="searchCondition">The search condition for filtering files.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
        {
            return DeleteAsync(baseDirectoryPath, recursive, deleteEmptyDirectory,
                searchCondition, OnDeleteCompleted, null);
        }

        /// <summary>
        /// Begins an asynchronous request to delete files in the specified file system directory.
        /// </summary>
        /// <param name="baseDirectoryPath">The path of a directory in file system <b>FileSystem</b> from where files are deleted.</param>
        /// <param name="recursive">A bool value indicating whether or not to recursively delete subdirectories in the directory specified by <paramref name="baseDirectoryPath"/>.</param>
        /// <param name="deleteEmptyDirectory">Whether or not to delete empty directories.</param>
        /// <param name="callback">An <b>ExtendedAsyncCompletedEventHandler</b> delegate that references the callback method to invoke when the asynchronous operation completes. Pass null (Nothing in <b>Visual Basic</b>) if you do not want to use a callback method.</param>
        /// <param name="userState">A user-defined object that qualifies or contains information about an asynchronous delete operation. Pass null if you don't want to use this user-defined object.</param>
        /// <returns>An <b>ExtendedAsyncResult</b> object that represents the asynchronous operation, which could still be pending.</returns>
        public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
        {
            bool sourcePathIncludesBaseDirectoryName = IsBaseDirectoryNameMissing(ref baseDirectoryPath);
            return DeleteAsync(baseDirectoryPath, sourcePathIncludesBaseDirectoryName, null, false, recursive, deleteEmptyDirectory, null, callback, userState);
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
