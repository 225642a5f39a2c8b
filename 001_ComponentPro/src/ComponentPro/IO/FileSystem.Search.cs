/*
 * Walks directory listings to total file sizes and to collect matching files and directories, runs
 * single transfer steps and whole multi-file operations with progress and confirmation events, and
 * starts the asynchronous forms of these calls. Each public synchronous entry point validates the
 * path and passes to an Internal method. That method lets FileSystemPath.PreprocessPath rewrite
 * the path and search condition, wraps the work in RaiseOperationStarted and RaiseOperationEnded,
 * and calls a private recursive walker built on ListDirectorySync. The asynchronous overloads fill
 * in a default callback and user state, then hand DoWork and an argument array to
 * AsyncHelper.Start; the completion events keep their handlers in the ci, cj and ck fields.
 * ExecuteMultiFileOperation builds a file list on a TransferSession and, when maxThreads is zero,
 * feeds each item to an ItemProcessor, while ExecuteStep runs one step and loops again on Retry or
 * Rename answers from the confirm event.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ComponentPro.IO
{
    public abstract partial class FileSystem: Component, IFileSystem
    {
        #region ExecuteStep...
        //Executes a transfer step, raises its progress events and asks how to proceed when it fails.
        internal static bool ExecuteStep(TransferStep step)
        {
            // Each pass raises the start event, runs the step and, on failure, may ask a handler
            // what to do next; Retry and Rename come back to the top, so the abort check and the
            // start event are repeated before every new attempt.
            while (true)
            {
                // With no item, no start or end event is raised, and on failure sourceInfo and
                // destinationInfo are both null, so the exception is always rethrown without a
                // confirm event.
                if (step.item != null)
                {
                    FileSystemProgressEventArgs startArgs = new FileSystemProgressEventArgs(step.asyncOperation, step.startState, step.item);

                    // The abort check runs before any event is raised, so an aborting operation
                    // returns false without executing the step and without the ItemSkipped event
                    // raised at the end of the method.
                    if (startArgs.SourceFileSystem != null && startArgs.SourceFileSystem.IsAborting() ||
                        startArgs.DestinationFileSystem != null && startArgs.DestinationFileSystem.IsAborting())
                    {
                        return false;
                    }

                    FileSystemProgressEventArgs.RaiseEvent(startArgs);

                    // A handler that sets Skip leaves the loop for the ItemSkipped event and a
                    // false return, and the step is never executed.
                    if (startArgs.Skip)
                        break;

                    // Handlers may redirect the step by changing the paths in the event arguments;
                    // the changes are applied before Execute runs.
                    if (startArgs.SourcePathChanged)
                        step.SetSourcePath(startArgs.SourcePath);

                    if (startArgs.DestinationPathChanged)
                        step.SetDestinationPath(startArgs.DestinationPath);
                }

                try
                {
                    TransferStep.Result result = step.Execute();

                    // A Skipped result from the step itself ends the same way as a Skip from the
                    // start event: an ItemSkipped event and a false return.
                    if (result == TransferStep.Result.Skipped)
                        break;

                    if (step.item != null)
                    {
                        // Only a Notify result raises the end-state progress event; any other
                        // result that is not Skipped just sets the item's state to endState
                        // without an event.
                        if (result == TransferStep.Result.Notify)
                        {
                            FileSystemProgressEventArgs endArgs = new FileSystemProgressEventArgs(step.asyncOperation, step.endState, step.item);
                            FileSystemProgressEventArgs.RaiseEvent(endArgs);
                        }
                        else
                        {
                            step.item.State = step.endState;
                        }
                    }

                    // True tells the caller that the step ran to completion on this attempt.
                    return true;
                }
                catch (Exception exception)
                {
                    FileInfoBase sourceInfo = step.item != null ? step.item.SourceFileInfo : null;
                    FileInfoBase destinationInfo = step.item != null ? step.item.DestinationFileInfo : null;

                    // The confirm event is raised only when at least one side with file info has a
                    // nonzero c_L4K; otherwise the item records the error, moves to errorState,
                    // and the original exception is rethrown with its stack trace intact.
                    if ((sourceInfo == null || sourceInfo.FileSystem.c_L4K == 0) &&
                        (destinationInfo == null || destinationInfo.FileSystem.c_L4K == 0))
                    {
                        if (step.item != null)
                        {
                            step.item.Error = exception;
                            step.item.State = step.errorState;
                        }

                        throw;
                    }

                    // The same message feeds both the confirm event and the FileSystemException
                    // thrown on Cancel.
                    string message = step.GetErrorMessage();

                    // The default answer is Cancel and the allowed answers are Retry, Skip and
                    // Cancel plus the step's extraActions; missing file info is filled in with
                    // CreateFileInfo(true) for the source and CreateFileInfo(false) for the
                    // destination, so handlers receive an object for both sides.
                    TransferConfirmEventArgs confirmArgs = new TransferConfirmEventArgs(step.asyncOperation, message, step.item,
                        sourceInfo != null ? sourceInfo.FileSystem : null, sourceInfo ?? step.CreateFileInfo(true),
                        destinationInfo != null ? destinationInfo.FileSystem : null, destinationInfo ?? step.CreateFileInfo(false),
                        TransferConfirmNextActions.Cancel,
                        TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel | step.extraActions,
                        exception, step.confirmReason);

                    TransferConfirmEventArgs.RaiseEvent(confirmArgs);

                    // Retry runs the same step again with nothing changed, starting with a new
                    // abort check and start event.
                    if (confirmArgs.NextAction == TransferConfirmNextActions.Retry)
                        continue;

                    // Rename passes the handler's NewName to the step and then loops to run it
                    // again under that name.
                    if (confirmArgs.NextAction == TransferConfirmNextActions.Rename)
                    {
                        step.Rename(confirmArgs.NewName);
                        continue;
                    }

                    // Cancel stores the exception on the item, raises the error-state progress
                    // event and throws the step's wrapped FileSystemException, which carries the
                    // original exception as its inner exception.
                    if (confirmArgs.NextAction == TransferConfirmNextActions.Cancel)
                    {
                        step.item.Error = exception;
                        FileSystemProgressEventArgs.RaiseEvent(new FileSystemProgressEventArgs(step.asyncOperation, step.errorState, step.item));
                        throw step.WrapException(new FileSystemException(message, exception, step.errorCode, true));
                    }

                    // Any other answer, Skip included, leaves the loop and the item is reported as
                    // skipped.
                    break;
                }
            }

            // Reached after a Skip from the start event, a Skipped result or a non-Retry,
            // non-Rename, non-Cancel confirm answer; this event is raised even when step.item is
            // null.
            FileSystemProgressEventArgs.RaiseEvent(new FileSystemProgressEventArgs(step.asyncOperation, TransferState.ItemSkipped, step.item));
            return false;
        }
        #endregion

        #region GetDirectorySize...
        //Gets the file size (in bytes) of a directory or file.
        public long GetDirectorySize(string directoryPath)
        {
            // Defaults to a recursive walk with no search condition.
            return this.GetDirectorySize(directoryPath, true, null);
        }

        //When overridden in a derived class, gets the file size (in bytes) of a directory or file.
        public virtual long GetDirectorySize(string directoryPath, bool recursive, SearchCondition searchConditions)
        {
            // Validation happens only in the public entry points; GetDirectorySizeInternal does
            // not check the path again.
            this.ValidatePathCanBeEmpty(directoryPath, "directoryPath");

            return this.GetDirectorySizeInternal(directoryPath, recursive, searchConditions, null);
        }

        //Gets the file size (in bytes) of a directory or file.
        public virtual long GetDirectorySize(string directoryPath, bool recursive)
        {
            return this.GetDirectorySize(directoryPath, recursive, null);
        }

        //When overridden in a derived class, gets the file size (in bytes) of a directory or file.
        internal virtual long GetDirectorySizeInternal(string directoryPath, bool recursive, SearchCondition searchConditions,
            AsyncOperation asyncOp)
        {
            // The path and the condition are both passed by reference, so the values used from
            // here on may differ from what the caller supplied.
            FileSystemPath.PreprocessPath(ref directoryPath, this.DirectorySeparators, ref searchConditions, true);

            // This statistics object only carries a session with the source path into the started
            // and ended events; it does not collect the size.
            FileSystemTransferStatistics transferStatistics = new FileSystemTransferStatistics();
            transferStatistics.transferrer = new Transferrer.TransferSession(this);
            transferStatistics.transferrer.sourcePath = directoryPath;

            this.RaiseOperationStarted(OperationKind.GetDirectorySize, transferStatistics, asyncOp);

            try
            {
                // The same path is passed as both the current path and the base path, and the base
                // path stays fixed through all recursive calls.
                return this.GetDirectorySize(directoryPath, directoryPath, recursive, searchConditions, asyncOp);
            }
            finally
            {
                // The finally block raises the ended event even when listing throws, so every
                // started event is paired with an ended event.
                this.RaiseOperationEnded(OperationKind.GetDirectorySize, transferStatistics, asyncOp);
            }
        }

        private long GetDirectorySize(string path, string basePath, bool recursive, SearchCondition searchConditions, 
            AsyncOperation asyncOp)
        {
            // FilesOnly is always set and Recursive is added only when requested; these flags and
            // the base path go to ListDirectorySync together with the condition.
            ListDirFlags listDirFlags = ListDirFlags.FilesOnly | (recursive? ListDirFlags.Recursive : 0);

            //Gets a list of all files in specified directory.
            FileInfoCollection items = this.ListDirectorySync(path, basePath, searchConditions, listDirFlags, asyncOp);

            // The total is a long. For example, files of 100 and 250 bytes in the root and a
            // subdirectory holding one 50-byte file give 400 when recursive is true and 350 when
            // it is false.
            long size = 0;

            for (int i = 0; i < items.Count; i++)
            {
                //Gets the item at position i in the directory entries list.
                FileInfoBase fileInfo = items[i];

                // Initialization runs before IsFile, IsDirectory or Length are read.
                this.InitFileInfoBase(fileInfo);

                // The combined path is used only when recursing into a subdirectory.
                string itemPath = this.CombinePath(path, fileInfo.Name);

                // Items that are neither files nor directories, and directories when recursive is
                // false, add nothing to the total.
                if (fileInfo.IsFile)
                {
                    size += fileInfo.Length;
                }
                else if (recursive && fileInfo.IsDirectory)
                {
                    //Call itself.
                    size += this.GetDirectorySize(itemPath, basePath, true, searchConditions, asyncOp);
                }
            }

            // An empty listing yields 0.
            return size;
        }
        #endregion

        #region GetDirectorySizeAsync...
        // Occurs when an asynchronous GetDirectorySize operation completes.
        [Description("Occurs when an asynchronous GetDirectorySizeAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> GetDirectorySizeCompleted
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscribe and
            // unsubscribe calls on ci do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.ci += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.ci -= value; }
        }

        protected virtual void OnGetDirectorySizeCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            // Copying ci to a local first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            ExtendedAsyncCompletedEventHandler<long> handler = this.ci;
            if (handler != null)
                handler(sender, e);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, 
            SearchCondition searchConditions, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            // Validation runs on the caller's thread before the operation starts, so a bad path
            // throws straight to the caller rather than arriving through the completion callback.
            this.ValidatePathCanBeEmpty(directoryPath, "directoryPath");

            // The path, recursive flag and condition are packed into the array in this order
            // together with DoWork; the synchronous path does not use this array.
            return AsyncHelper.Start<long>(this, callback, userState, 
                new AsyncMethodInvoker(DoWork), 20, 
                new object[] { directoryPath, recursive, searchConditions });
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, 
            SearchCondition searchConditions, object userState)
        {
            // Without an explicit callback, completion goes to OnGetDirectorySizeCompleted, which
            // raises GetDirectorySizeCompleted.
            return this.GetDirectorySizeAsync(directoryPath, recursive, searchConditions,
                this.OnGetDirectorySizeCompleted, userState);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, 
            SearchCondition searchConditions)
        {
            return this.GetDirectorySizeAsync(directoryPath, recursive, searchConditions, this.OnGetDirectorySizeCompleted, null);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, 
            ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            // A null search condition is passed through to the full overload.
            return this.GetDirectorySizeAsync(directoryPath, recursive, null, callback, userState);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, object userState)
        {
            return this.GetDirectorySizeAsync(directoryPath, recursive, this.OnGetDirectorySizeCompleted, userState);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive)
        {
            return this.GetDirectorySizeAsync(directoryPath, recursive, this.OnGetDirectorySizeCompleted, null);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            // This overload and the ones below it always search recursively with no condition.
            return this.GetDirectorySizeAsync(directoryPath, true, null, callback, userState);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, object userState)
        {
            return this.GetDirectorySizeAsync(directoryPath, this.OnGetDirectorySizeCompleted, userState);
        }

        //Starts an asynchronous operation that gets the size of a directory.
        public ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath)
        {
            return this.GetDirectorySizeAsync(directoryPath, this.OnGetDirectorySizeCompleted, null);
        }
        #endregion

        #region ExecuteMultiFileOperation...
        //Runs a multi-file operation on the items of a file system.
        internal static FileSystemTransferStatistics ExecuteMultiFileOperation(OperationKind operation, FileSystem fileSystem,
            string sourcePath, bool absoluteSourcePath, IEnumerable sourceFileList, MultiFileOperationOptions options,
            int maxThreads, bool allowGenericDisks, TransferStep itemStep, TransferStep directoryStep,
            TransferStep directoryEndStep, TransferHandler handler, AsyncOperation asyncOperation)
        {
            // When sourcePath is null, all path preparation is skipped and the file list is built
            // from sourceFileList alone.
            if (sourcePath != null)
            {
                // The condition is passed by reference straight from options, so this call can
                // change the options object the caller handed in.
                FileSystemPath.PreprocessPath(ref sourcePath, fileSystem.DirectorySeparators, ref options.searchCondition,
                    options.SearchConditionCombinedWithMasksInSourcePath);

                // Normalization applies only to file systems that report RequirePathNormalization.
                if ((fileSystem.FileSystemFeatures & FileSystemFeatures.RequirePathNormalization) != 0)
                    sourcePath = fileSystem.NormalizePath(sourcePath, true, OptionValue.Auto, OptionValue.No);

                // Only an absolute path with no explicit list is preprocessed; that call can split
                // the path into a directory and a one-entry list.
                if (absoluteSourcePath && sourceFileList == null)
                    PreprocessSourcePath(fileSystem, ref sourcePath, ref sourceFileList, asyncOperation);
            }

            // The file system is made ready with the source connection and authentication options
            // before the session is created.
            fileSystem.EnsureFileSystem(null, options.SrcConnectionParameters, options.SrcAuthenticationParameters);

            // The session and its statistics point to each other, and both hold the same options
            // and async operation, so later steps can reach any of them from either object.
            Transferrer.TransferSession session = new Transferrer.TransferSession(fileSystem);
            session.statistics = new FileSystemTransferStatistics();
            session.statistics.handler = handler;
            session.statistics.Options = options;
            session.statistics.transferrer = session;
            session.options = options;
            session.asyncOperation = asyncOperation;
            session.sourceFileSystem = fileSystem;
            session.sourcePath = sourcePath;
            // The base path starts equal to the source path, so relative names are computed
            // against the operation's root.
            session.basePath = sourcePath;

            fileSystem.RaiseOperationStarted(operation, session.statistics, asyncOperation);

            try
            {
                // A true result ends the method early; the finally block still raises the ended
                // event and the completion progress event.
                if (session.statistics.BuildFileList(fileSystem, null, sourcePath, sourceFileList, null, options.RetainFileList, asyncOperation))
                    return session.statistics;

                // The file-list event is raised only after BuildFileList returns false.
                fileSystem.RaiseFileListBuilt(operation, session.statistics, asyncOperation);

                // Items are processed in this method only when maxThreads is zero; for other
                // values it returns the statistics right after the file-list event.
                if (maxThreads == 0)
                {
                    ItemProcessor processor = new ItemProcessor();
                    processor.ErrorMode = -1;
                    processor.AsyncOp = asyncOperation;
                    processor.Context = session;
                    // Each item goes to FileAction, the directory start step to
                    // EmptyDirectoryAction and the directory end step to DirectoryAction.
                    processor.FileAction = itemStep;
                    processor.EmptyDirectoryAction = directoryStep;
                    processor.DirectoryAction = directoryEndStep;
                    processor.ThreadFileSystem = fileSystem;
                    processor.SourceFileSystem = fileSystem;

                    ProgressFileItem item;
                    // NextItem hands out items until it returns null, which ends the loop.
                    while ((item = session.statistics.NextItem()) != null)
                    {
                        fileSystem.InitFileInfoBase(item);

                        // The directory start event is raised only when there is a directory step,
                        // the item has children and is not already skipped; a Skip from that
                        // handler bypasses ProcessItem for this item only.
                        if (directoryStep != null && item.ChildrenCount > 0 && item.State != TransferState.ItemSkipped)
                        {
                            FileSystemProgressEventArgs directoryArgs = new FileSystemProgressEventArgs(asyncOperation, directoryStep.startState, item);
                            FileSystemProgressEventArgs.RaiseEvent(directoryArgs);

                            if (directoryArgs.Skip)
                                continue;
                        }

                        processor.ProcessItem(item);
                    }
                }

                return session.statistics;
            }
            catch (Exception exception)
            {
                // The exception is kept on the statistics before being rethrown unchanged, so it
                // is already stored when the finally block runs.
                session.statistics.LastException = exception;
                throw;
            }
            finally
            {
                // On every exit, normal, early or by exception, these run in this order: the ended
                // event, the end time, Finish with RetainFileList, and the
                // MultiFileOperationCompleted progress event.
                fileSystem.RaiseOperationEnded(operation, session.statistics, asyncOperation);
                session.statistics.Ended = DateTime.Now;
                session.statistics.Finish(session.options.RetainFileList);

                FileSystemProgressEventArgs completedArgs = new FileSystemProgressEventArgs(asyncOperation, TransferState.MultiFileOperationCompleted, session.statistics);
                fileSystem.OnProgress(completedArgs);
            }
        }
        #endregion

        #region Search...
        /// <summary>
        /// Forwards with no search condition; path validation happens in the five-argument
        /// overload.
        /// </summary>
        public FileInfoCollection Search(string directoryPath, bool recursive, SearchConditionFileTypes searchFor,
            FileFoundDelegate fileFound)
        {
            return this.Search(directoryPath, recursive, searchFor, null, fileFound);
        }

        /// <summary>
        /// Forwards with no condition and no callback, so every found item that passes the type
        /// filters is added.
        /// </summary>
        public FileInfoCollection Search(string directoryPath, bool recursive, SearchConditionFileTypes searchFor)
        {
            return this.Search(directoryPath, recursive, searchFor, null, null);
        }

        //Searches directory for files or sub-directories that fit specified search condition.
        public FileInfoCollection Search(string directoryPath, bool recursive, SearchConditionFileTypes searchFor,
            SearchCondition searchCondition, FileFoundDelegate fileFound)
        {
            // Validation happens here rather than in SearchInternal, so the internal method does
            // not check the path again.
            this.ValidatePathCanBeEmpty(directoryPath, "directoryPath");

            return this.SearchInternal(directoryPath, recursive, searchFor, searchCondition, fileFound, null);
        }

        //Searches directory for files or sub-directories that fit specified search condition.
        public FileInfoCollection Search(string directoryPath, bool recursive, SearchConditionFileTypes searchFor, 
            SearchCondition searchCondition)
        {
            this.ValidatePathCanBeEmpty(directoryPath, "directoryPath");

            return this.SearchInternal(directoryPath, recursive, searchFor, searchCondition, null, null);
        }

        //Searches directory for files or sub-directories that fit specified search condition.
        internal virtual FileInfoCollection SearchInternal(string directoryPath, bool recursive, 
            SearchConditionFileTypes searchFor, SearchCondition searchCondition, FileFoundDelegate fileFound, 
            AsyncOperation asyncOperation)
        {
            // The caller's condition is kept so the code below can tell whether PreprocessPath
            // produced a condition when the caller gave none.
            SearchCondition originalSearchCondition = searchCondition;

            FileSystemPath.PreprocessPath(ref directoryPath, this.DirectorySeparators, ref searchCondition, true);

            // When the condition came from PreprocessPath and directories are wanted, Directory is
            // added to its FileTypes so directory entries can pass it.
            if (originalSearchCondition == null && (searchFor & SearchConditionFileTypes.Directory) != 0 && 
                searchCondition != null)
            {
                searchCondition.FileTypes |= SearchConditionFileTypes.Directory;
            }

            // A directories-only search also gets Directory added to a condition that lacks it;
            // without this, directories would be tested against a condition that excludes them.
            if (searchFor == SearchConditionFileTypes.Directory && searchCondition != null && 
                (searchCondition.FileTypes & SearchConditionFileTypes.Directory) == 0)
            {
                searchCondition.FileTypes |= SearchConditionFileTypes.Directory;
            }

            FileSystemTransferStatistics transferStatistics = new FileSystemTransferStatistics();
            transferStatistics.transferrer = new Transferrer.TransferSession(this);
            transferStatistics.transferrer.sourcePath = directoryPath;

            this.RaiseOperationStarted(OperationKind.Search, transferStatistics, asyncOperation);

            // The results collection is created before the try block and filled in place by the
            // recursive walk, so it holds every item found before a cancel.
            FileInfoCollection results = this.CreateItemCollection();

            try
            {
                // The walk's return value is ignored: a Cancel from the callback only stops the
                // walk, and the items gathered so far are still returned.
                this.Search(results, directoryPath, directoryPath, recursive, searchFor,
                    searchCondition, fileFound, asyncOperation);
            }
            finally
            {
                this.RaiseOperationEnded(OperationKind.Search, transferStatistics, asyncOperation);
            }

            return results;
        }

        //Searches a directory for items that fit specified search condition.
        private bool Search(FileInfoCollection results, string path, string basePath, bool recursive,
            SearchConditionFileTypes searchFor, SearchCondition searchCondition, FileFoundDelegate fileFound, 
            AsyncOperation asyncOperation)
        {
            // Uses the same flag rule as the size walk: FilesOnly always, Recursive only when
            // requested.
            ListDirFlags listDirFlags = ListDirFlags.FilesOnly | (recursive? ListDirFlags.Recursive : 0);

            //Gets a list of all files and folders in specified directory.
            FileInfoCollection items = this.ListDirectorySync(path, basePath, searchCondition, listDirFlags, asyncOperation);

            //Loops through all items.
            for (int i = 0; i < items.Count; i++)
            {
                //Gets the item at position i in the entries list.
                FileInfoBase fileInfo = items[i];

                // Initialization runs before IsFile, IsDirectory and Name are read.
                this.InitFileInfoBase(fileInfo);

                //Gets the full name of the file or sub-directory.
                string itemPath = this.CombinePath(path, fileInfo.Name);

                //Checks whether current item is a file.
                if (fileInfo.IsFile)
                {
                    // Files are not tested against searchCondition in this method; the condition
                    // only reaches them through the ListDirectorySync call above.
                    if ((searchFor & SearchConditionFileTypes.FileOrSymlink) != 0)
                    {
                        bool add = true;

                        if (fileFound != null)
                        {
                            // Without an async operation, the callback runs on the walking thread;
                            // DontAdd leaves out just this item, and Cancel returns false, which
                            // ends every level of the recursion.
                            if (asyncOperation == null)
                            {
                                SearchAction searchAction = fileFound(fileInfo);

                                switch (searchAction)
                                {
                                    case SearchAction.DontAdd:
                                        add = false;
                                        break;
                                    case SearchAction.Cancel:
                                        return false;
                                }
                            }
                            else
                            {
                                bool cancel = false;

                                // Send runs the callback synchronously through the operation's
                                // SynchronizationContext and waits for it, so the captured add and
                                // cancel variables are set before the check below.
                                asyncOperation.SynchronizationContext.Send(
                                    delegate (object userstate)
                                    {
                                        SearchAction searchAction = fileFound(fileInfo);

                                        switch (searchAction)
                                        {
                                            case SearchAction.DontAdd:
                                                add = false;
                                                break;
                                            case SearchAction.Cancel:
                                                cancel = true;
                                                break;
                                        }
                                    }, asyncOperation.UserSuppliedState
                                );

                                // Cancel from the callback ends the whole walk, the same as in the
                                // synchronous branch.
                                if (cancel)
                                    return false;
                            }                                
                        }

                        if (add)
                            results.Add(fileInfo);
                    }
                }
                //Checks whether current item is a directory.
                else if (fileInfo.IsDirectory)
                {
                    if ((searchFor & SearchConditionFileTypes.Directory) != 0)
                    {
                        // Directories must pass searchCondition.Matches against the base path
                        // before the callback is asked, unlike files here.
                        if (searchCondition == null || searchCondition.Matches(fileInfo, basePath, false))
                        {
                            bool add = true;

                            if (fileFound != null)
                            {
                                if (asyncOperation == null)
                                {
                                    switch (fileFound(fileInfo))
                                    {
                                        case SearchAction.DontAdd:
                                            add = false;
                                            break;
                                        case SearchAction.Cancel:
                                            return false;
                                    }
                                }
                                else
                                {
                                    // The cancel flag is captured by the anonymous method, which
                                    // is how the callback's answer comes back out of Send.
                                    bool cancel = false;

                                    asyncOperation.SynchronizationContext.Send(
                                        delegate(object userstate)
                                        {
                                            switch (fileFound(fileInfo))
                                            {
                                                case SearchAction.DontAdd:
                                                    add = false;
                                                    break;
                                                case SearchAction.Cancel:
                                                    cancel = true;
                                                    break;
                                            }
                                        }, 
                                        asyncOperation.UserSuppliedState
                                    );

                                    if (cancel)
                                        return false;
                                }
                            }

                            if (add)
                                results.Add(fileInfo);
                        }
                    }

                    //Checks whether current item is directory and current directory is eligible for search, 
                    //then search in this sub-directory.
                    if (recursive && (searchCondition == null || searchCondition.FileTypes == SearchConditionFileTypes.Directory || 
                        (searchCondition.FileTypes & SearchConditionFileTypes.Directory) == 0 ||
                        (searchCondition.SearchInPolicy & SearchInPolicy.DontDescend) == 0 || 
                        fileInfo.Matches(searchCondition)))
                    {
                        //Call itself.
                        if (!this.Search(results, itemPath, basePath, true, 
                            searchFor, searchCondition, fileFound, asyncOperation))
                        {
                            // Descent above happens when recursive is true and there is no
                            // condition, or the condition is directories-only, or it excludes
                            // directories, or lacks DontDescend, or the directory matches it; so
                            // only a mixed-type DontDescend condition keeps the walk out of a
                            // directory that does not match. A false from the subdirectory means a
                            // callback cancelled, so it is passed up unchanged.
                            return false;
                        }
                    }
                }
            }

            // True means this level finished without any callback cancelling.
            return true;
        }
        #endregion

        #region QuickSynchronize...
        //Occurs after a QuickSynchronize method call completes.
        [Description("Occurs after a QuickSynchronizeAsync call completes.")]
        public event AsyncCompletedEventHandler QuickSynchronizeCompleted
        {
            // Synchronized makes add and remove lock on this instance while cj is updated.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.cj += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.cj -= value; }
        }

        //Called after the QuickSync operation completes.
        protected virtual void OnQuickSynchronizeCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            AsyncCompletedEventHandler handler = this.cj;

            if (handler != null)
                handler(sender, e);
        }

        //Executes a asynchronous QuickSynchronize method call.
        public ExtendedAsyncResult QuickSynchronizeAsync(string sourceDirectory, string localDirectory,
            bool sourceIsMaster, QuickSyncOptions options, AsyncCompletedEventHandler callback, object userToken)
        {
            // localDirectory must pass local-path validation; a new DiskFileSystem becomes the
            // destination, and this instance is the source through the instance overload.
            FileSystemPath.ValidateLocalPath(localDirectory, "localDirectory");
            return this.QuickSynchronizeAsync(new DiskFileSystem(), sourceDirectory, localDirectory, sourceIsMaster,
                options, callback, userToken);
        }

        //Executes a asynchronous QuickSynchronize method call.
        public ExtendedAsyncResult QuickSynchronizeAsync(string sourceDirectory, string localDirectory,
            bool sourceIsMaster, QuickSyncOptions options, object userToken)
        {
            // Without an explicit callback, completion goes to OnQuickSynchronizeCompleted, which
            // raises QuickSynchronizeCompleted.
            return this.QuickSynchronizeAsync(sourceDirectory, localDirectory, sourceIsMaster, options,
                this.OnQuickSynchronizeCompleted, userToken);
        }

        //Executes a asynchronous QuickSynchronize method call.
        public ExtendedAsyncResult QuickSynchronizeAsync(string sourceDirectory, string localDirectory,
            bool sourceIsMaster, QuickSyncOptions options)
        {
            // Same defaults with a null user token.
            return this.QuickSynchronizeAsync(sourceDirectory, localDirectory, sourceIsMaster, options, this.OnQuickSynchronizeCompleted, null);
        }
        
        //Executes a asynchronous QuickSynchronize method call.
        public static ExtendedAsyncResult QuickSynchronizeAsync(FileSystem source, FileSystem destination, 
            string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions options, 
            AsyncCompletedEventHandler callback, object userToken)
        {
            // The static form passes a null invoker, unlike the instance overload, which passes
            // this instance.
            return QuickSynchronizeAsyncInternal(null, source, destination, sourceDirectory, destDirectory, 
                sourceIsMaster, options, callback, userToken);
        }

        static ExtendedAsyncResult QuickSynchronizeAsyncInternal(IAsyncInvoker invoker, FileSystem source, 
            FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, 
            QuickSyncOptions options, AsyncCompletedEventHandler callback, object userToken)
        {
            // Checks run in this order: source, destination, both paths, then options, so a bad
            // path is reported before a null options argument.
            if (source == null)
                throw new ArgumentNullException("source");

            if (destination == null)
                throw new ArgumentNullException("destination");


            source.ValidatePathCanBeEmpty(sourceDirectory, "sourceDirectory");
            destination.ValidatePathCanBeEmpty(destDirectory, "destDirectory");

            if (options == null)
                throw new ArgumentNullException("options");

            // Call the BeginOperation method.
            return AsyncHelper.Start(invoker, callback, userToken, new AsyncMethodInvoker(DoWork),
                18, new object[] { source, destination, sourceDirectory, destDirectory, sourceIsMaster, options });
        }

        //Executes a asynchronous QuickSynchronize method call.
        public ExtendedAsyncResult QuickSynchronizeAsync(FileSystem destination, string sourceDirectory,
            string destDirectory, bool sourceIsMaster, QuickSyncOptions options, AsyncCompletedEventHandler callback, 
            object userToken)
        {
            // This instance is both the invoker and the source of the synchronization.
            return QuickSynchronizeAsyncInternal(this, this, destination, sourceDirectory, destDirectory,
                sourceIsMaster, options, callback, userToken);
        }

        //Executes a asynchronous QuickSynchronize method call.
        public ExtendedAsyncResult QuickSynchronizeAsync(FileSystem destination, string sourceDirectory,
            string destDirectory, bool sourceIsMaster, QuickSyncOptions options, object userToken)
        {
            // Defaults the callback to OnQuickSynchronizeCompleted.
            return this.QuickSynchronizeAsync(destination, sourceDirectory, destDirectory, sourceIsMaster, options,
                this.OnQuickSynchronizeCompleted, userToken);
        }

        //Executes a asynchronous QuickSynchronize method call.
        public ExtendedAsyncResult QuickSynchronizeAsync(FileSystem destination, string sourceDirectory,
            string destDirectory, bool sourceIsMaster, QuickSyncOptions options)
        {
            return this.QuickSynchronizeAsync(destination, sourceDirectory, destDirectory, sourceIsMaster, options,
                this.OnQuickSynchronizeCompleted, null);
        }
        #endregion

        #region SearchAsync...
        //Occurs when an asynchronous Search operation completes.
        [Description("Occurs when an asynchronous SearchAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<FileInfoCollection> SearchCompleted
        {
            // Synchronized makes add and remove lock on this instance while ck is updated.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.ck += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.ck -= value; }
        }

        protected virtual void OnSearchCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileInfoCollection> e)
        {
            // The handler is read once into a local before the null check and the call.
            ExtendedAsyncCompletedEventHandler<FileInfoCollection> handler = this.ck;
            if (handler != null)
                handler(sender, e);
        }

        public ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive, 
            SearchConditionFileTypes itemTypes, FileFoundDelegate fileFound, 
            ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState)
        {
            // The path is validated here and again by the seven-argument overload it forwards to;
            // a null condition is passed along.
            this.ValidatePathCanBeEmpty(directoryPath, "directoryPath");
            return this.SearchAsync(directoryPath, recursive, itemTypes, null, fileFound, callback, userState);
        }

        public ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive,
            SearchConditionFileTypes itemTypes, FileFoundDelegate fileFound, object userState)
        {
            // Without an explicit callback, completion goes to OnSearchCompleted, which raises
            // SearchCompleted.
            return this.SearchAsync(directoryPath, recursive, itemTypes, fileFound, this.OnSearchCompleted, userState);
        }

        public ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive, 
            SearchConditionFileTypes itemTypes, FileFoundDelegate fileFound)
        {
            return this.SearchAsync(directoryPath, recursive, itemTypes, fileFound, this.OnSearchCompleted, null);
        }

        public ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive, 
            SearchConditionFileTypes itemTypes, SearchCondition searchCondition, FileFoundDelegate fileFound, 
            ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState)
        {
            // Validation runs on the caller's thread, so a bad path throws before any asynchronous
            // work is started.
            this.ValidatePathCanBeEmpty(directoryPath, "directoryPath");

            // Call the BeginOperation method.
            return AsyncHelper.Start<FileInfoCollection>(this, callback, userState,
                new AsyncMethodInvoker(DoWork), 19, new object[] { directoryPath, 
                recursive, itemTypes, searchCondition, fileFound });
        }

        public ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive, 
            SearchConditionFileTypes itemTypes, SearchCondition searchCondition, FileFoundDelegate fileFound, object userState)
        {
            // Defaults the completion callback to OnSearchCompleted.
            return this.SearchAsync(directoryPath, recursive, itemTypes, searchCondition, fileFound, this.OnSearchCompleted, userState);
        }

        public ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive, 
            SearchConditionFileTypes itemTypes, SearchCondition searchCondition, FileFoundDelegate fileFound)
        {
            return this.SearchAsync(directoryPath, recursive, itemTypes, searchCondition, fileFound, this.OnSearchCompleted, null);
        }
        #endregion

        #region Utilities...
        /// <summary>
        /// Returns true only when this call both connected and authenticated; a null file system,
        /// or one already authenticated, is left as it is and false is returned.
        /// </summary>
        internal static bool ConnectIfNecessary(IRemoteFileSystem remoteFileSystem, object[] connectionParameters, object[] authenticationParameters)
        {
            bool newlyConnected;

            if (remoteFileSystem != null && !remoteFileSystem.IsAuthenticated)
            {
                // A null or empty parameter array falls back to the file system's own
                // GetConnectionParameters; the same rule applies to authentication below.
                if (connectionParameters != null && connectionParameters.Length > 0)
                    remoteFileSystem.Connect(connectionParameters);
                else
                    remoteFileSystem.Connect(remoteFileSystem.GetConnectionParameters());

                // An authentication failure disconnects before rethrowing, so a half-open
                // connection is not left behind; a failure in Connect itself propagates without
                // Disconnect.
                try
                {
                    if (authenticationParameters != null && authenticationParameters.Length > 0)
                        remoteFileSystem.Authenticate(authenticationParameters);
                    else
                        remoteFileSystem.Authenticate(remoteFileSystem.GetAuthenticationParameters());

                    newlyConnected = true;
                }
                catch
                {
                    remoteFileSystem.Disconnect();
                    throw;
                }
            }
            else
            {
                return false;
            }

            return newlyConnected;
        }

        //Checks whether specified local path is subdir of another path or not.
        internal virtual bool IsSubPathOf(string path, string path2)
        {
            // Delegates to FileSystemPath.IsSubPath using this file system's separators, with the
            // final flag passed as false.
            return FileSystemPath.IsSubPath(path, path2, this.DirectorySeparators, false);
        }

        //Returns a relative path by omitting path2 from path.
        internal string OmitPath(string path, string path2)
        {
            // path2 must be non-empty and a prefix of path, or the indexing and Substring calls
            // throw. Example with '/' as separator: path "/a/b/c.txt" and path2 "/a" give
            // charsSkip 2 + 1 = 3 and the result "b/c.txt"; path2 "/a/" also gives 3.
            int charsSkip = path2.Length;

            if (!FileSystemPath.IsSeparator(path2[path2.Length - 1], this.DirectorySeparators))
                charsSkip += 1;

            return path.Substring(charsSkip);
        }

        //Removes the last separator char from path if it exists.
        internal bool RemoveEndingSlashIfAny(ref string path)
        {
            // A one-character path and any root path keep their separator. For example, "/dir/"
            // becomes "/dir" and the method returns true, while "/" is left alone and it returns
            // false.
            if (path != null && path.Length > 1 && 
                FileSystemPath.IsSeparator(path[path.Length - 1], this.DirectorySeparators) && 
                !this.IsRootPath(path))
            {
                path = path.Substring(0, path.Length - 1);
                return true;
            }
            
            return false;
        }

        internal static void PreprocessSourcePath(FileSystem fileSystem, ref string sourcePath, ref IEnumerable sourceFileList, 
            AsyncOperation asyncOperation)
        {
            // An empty path is replaced by the current directory, which then goes through the
            // split below like any other path.
            if (sourcePath.Length == 0)
            {
                sourcePath = fileSystem.GetCurrentDirectory();
            }
            else if(FileSystemPath.ContainsSeparator(sourcePath, fileSystem.DirectorySeparators))
            {
                // A relative path that contains a separator is joined to the current directory,
                // fetched through the async operation, and then normalized if the file system
                // requires it; a bare name with no separator is left as given.
                if (!fileSystem.IsPathRooted(sourcePath))
                    sourcePath = fileSystem.CombinePath(fileSystem.GetCurrentDirectorySync(asyncOperation), sourcePath);

                if ((fileSystem.FileSystemFeatures & FileSystemFeatures.RequirePathNormalization) != 0)
                    sourcePath = fileSystem.NormalizePath(sourcePath, true, OptionValue.Auto, OptionValue.No);
            }

            // Split path into a directory path and a single mask.
            string directoryPath, mask;
            FileSystemPath.SplitPath(sourcePath, fileSystem.DirectorySeparators, out directoryPath, out mask);

            // When the split yields a non-empty mask, the file list becomes that single mask and
            // sourcePath becomes the directory part; otherwise both ref arguments keep their
            // values from above.
            if (!string.IsNullOrEmpty(mask))
            {
                sourceFileList = new String[] { mask };
                sourcePath = directoryPath;
            }
        }

        //Initializes common arguments for TransferStatistics.
        static internal FileSystemTransferStatistics BeginTransferInternal(FileSystem sourceFileSystem, 
            string sourcePath, bool absoluteSourcePath, IEnumerable sourceFileList, FileSystem destinationFileSystem, 
            string destinationPath, TransferOptions options, int maxThreads, bool allowGenericDisks, 
            AsyncOperation asyncOperation)
        {
            // The (string)null cast selects the wider overload, which gets a null in the extra
            // slot before sourcePath; all other arguments pass through unchanged.
            return BeginTransferInternal(sourceFileSystem, (string)null, sourcePath, absoluteSourcePath,
                sourceFileList, destinationFileSystem, destinationPath, options, maxThreads, allowGenericDisks, asyncOperation);
        }
        #endregion
    }
}
