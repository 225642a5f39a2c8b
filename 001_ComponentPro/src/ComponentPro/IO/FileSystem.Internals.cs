// The multi-file operation kinds go by two names.
global using MultiFileOperationKind = ComponentPro.IO.FileSystem.OperationKind;
global using c_EYK = ComponentPro.IO.TransferEvents;
global using c_U2K = ComponentPro.IO.QuickOptimizations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ComponentPro.Diagnostics;

namespace ComponentPro.IO
{
    /// <summary>
    /// The values c_AKM takes: RaiseOperationStarted and AssignEventHandlers set Aborting,
    /// ReleaseAborting goes back to None, and IsAborting tests for Aborted.
    /// </summary>
    internal enum AbortingValue
    {
        None,
        Aborting,
        Aborted
    }

    internal enum MultiFileProcessMode
    {
        None
    }

    // The sides of a transfer a file system takes part in.
    [Flags]
    internal enum TransferEvents
    {
        /// <summary>
        /// Read and Write are separate bits, so one value can name both sides as Read | Write,
        /// which is 3.
        /// </summary>
        Read = 1,
        Write = 2,
        /// <summary>
        /// c_GYK and c_E2B are further names for Read, and c_WOA for Write; a flag set under either
        /// name tests the same bit.
        /// </summary>
        c_GYK = Read,
        c_E2B = Read,
        c_WOA = Write
    }

    internal enum PathOperationKind
    {
        None
    }

    /// <summary>
    /// A callback taking one ProgressFileItem; FileSystemTransferStatistics stores one in its
    /// handler field.
    /// </summary>
    internal delegate void TransferHandler(ProgressFileItem item);

    /// <summary>
    /// The fields of FileSystem and the members its pieces call under other names.
    /// </summary>
    public abstract partial class FileSystem
    {
        #region Fields
        /// <summary>
        /// Each field keeps the subscribers of one completion, typed by the result that completion
        /// carries, for example long, FileInfoCollection or the transfer statistics.
        /// </summary>
        private ExtendedAsyncCompletedEventHandler<long> ci;
        private AsyncCompletedEventHandler cj;
        private ExtendedAsyncCompletedEventHandler<FileInfoCollection> ck;
        private ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> cl;
        private ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> cm;
        private ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> cn;
        /// <summary>
        /// The subscribers in co are the ones c_L4K counts.
        /// </summary>
        private EventHandler<TransferConfirmEventArgs> co;
        private EventHandler<FileSystemProgressEventArgs> cp;
        private EventHandler<TransferThreadStateChangedEventArgs> cq;
        private AsyncCompletedEventHandler dc;
        private AsyncCompletedEventHandler dd;
        private ExtendedAsyncCompletedEventHandler<string> de;
        private ExtendedAsyncCompletedEventHandler<string> createDirectoryCompleted;
        private AsyncCompletedEventHandler setCurrentDirectoryCompleted;
        private ExtendedAsyncCompletedEventHandler<string> getCurrentDirectoryCompleted;
        private AsyncCompletedEventHandler deleteFileCompleted;
        private ExtendedAsyncCompletedEventHandler<bool> directoryExistsCompleted;
        private ExtendedAsyncCompletedEventHandler<bool> fileExistsCompleted;
        private ExtendedAsyncCompletedEventHandler<DateTime> getLastWriteTimeCompleted;
        private ExtendedAsyncCompletedEventHandler<long> getFileLengthCompleted;
        private ExtendedAsyncCompletedEventHandler<FileInfoBase> getItemInfoCompleted;
        private ExtendedAsyncCompletedEventHandler<FileInfoCollection> listDirectoryCompleted;
        private ExtendedAsyncCompletedEventHandler<string[]> listNameCompleted;

        /// <summary>
        /// instanceCounter is static, so one count serves every FileSystem object; instanceId
        /// belongs to each object and is read as c_CLJ.
        /// </summary>
        private static int instanceCounter;
        private int instanceId;
        private LoopState loopState;
        private int loopsTotal;
        /// <summary>
        /// volatile because it is written and read without any lock, as in ReleaseAborting and
        /// IsAborting, so a change made on one thread is seen by the others.
        /// </summary>
        internal volatile AbortingValue c_AKM;
        private int c_BLK;
        private bool c_L2E;
        private bool c_LLM;
        private TimeSpan c_MLM;
        private object c_O7E;
        private XTrace c_P7E;

        protected internal enum LoopState
        {
            ExecutingFirstLoop,
            FirstLoopComplete,
            Canceled,
            CollectingDataInFirstLoop
        }

        // The registered operations.
        internal List<AsyncOperationEntry> c_BKM { get { return asyncOperations; } }
        internal int c_CLJ { get { return instanceId; } }
        /// <summary>
        /// These properties give other pieces field access under other names; c_D2K hands out and
        /// stores the array reference itself, so changing its elements changes invalidPathChars.
        /// </summary>
        internal char[] c_D2K { get { return invalidPathChars; } set { invalidPathChars = value; } }
        internal int c_LMM { get { return progressInterval; } set { progressInterval = value; } }
        internal GetItemInfoParts c_MMM { get { return itemInfoParts; } set { itemInfoParts = value; } }

        // Failures are offered to TransferConfirm only when it has handlers.
        internal int c_L4K
        {
            // co is copied to a local first, so a subscriber removed on another thread between the
            // null test and GetInvocationList cannot leave a null to call on; with no subscribers
            // the count is 0.
            get { EventHandler<TransferConfirmEventArgs> handler = co; return handler == null ? 0 : handler.GetInvocationList().Length; }
            set { }
        }
        #endregion

        #region Async dispatch under its other names
        /// <summary>
        /// All five methods here pass their arguments unchanged to DoAsyncMethod, the same args
        /// array included, so a change to DoAsyncMethod reaches every name.
        /// </summary>
        internal static object InvokeAsyncMethod(object source, AsyncOperation asyncOperation, int methodId, params object[] args)
        {
            return DoAsyncMethod(source, asyncOperation, methodId, args);
        }

        internal static object DoWork(object source, AsyncOperation asyncOperation, int methodId, params object[] args)
        {
            return DoAsyncMethod(source, asyncOperation, methodId, args);
        }

        internal static object ExecuteAsyncOperation(object source, AsyncOperation asyncOperation, int methodId, params object[] args)
        {
            return DoAsyncMethod(source, asyncOperation, methodId, args);
        }

        internal static object ExecuteAsyncMethod(object source, AsyncOperation asyncOperation, int methodId, params object[] args)
        {
            return DoAsyncMethod(source, asyncOperation, methodId, args);
        }

        internal static object c_AA(object source, AsyncOperation asyncOperation, int methodId, params object[] args)
        {
            return DoAsyncMethod(source, asyncOperation, methodId, args);
        }
        #endregion

        #region Methods called under other names
        /// <summary>
        /// Parameters pass to Delete in the same order, so both names run one deletion path.
        /// </summary>
        internal FileSystemTransferStatistics DeleteMultipleSync(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool deleteEmptyDirectory, MultiFileOperationOptions options, int currentIterationFlowLevel, bool dontThrowException, AsyncOperation asyncOp)
        {
            return Delete(baseDirectoryPath, includeBaseDirectory, filesToDelete, deleteEmptyDirectory, options, currentIterationFlowLevel, dontThrowException, asyncOp);
        }

        /// <summary>
        /// SearchSync and GetDirectoryItemsSync below are the same call to SearchInternal, so both
        /// treat recursive, the type filter, the condition and fileFound alike.
        /// </summary>
        internal FileInfoCollection SearchSync(string directoryPath, bool recursive, SearchConditionFileTypes searchFor, SearchCondition searchCondition, FileFoundDelegate fileFound, AsyncOperation asyncOperation)
        {
            return SearchInternal(directoryPath, recursive, searchFor, searchCondition, fileFound, asyncOperation);
        }

        internal FileInfoCollection GetDirectoryItemsSync(string directoryPath, bool recursive, SearchConditionFileTypes searchFor, SearchCondition searchCondition, FileFoundDelegate fileFound, AsyncOperation asyncOperation)
        {
            return SearchInternal(directoryPath, recursive, searchFor, searchCondition, fileFound, asyncOperation);
        }

        internal long GetDirectorySizeSync(string directoryPath, bool recursive, SearchCondition searchConditions, AsyncOperation asyncOp)
        {
            return GetDirectorySizeInternal(directoryPath, recursive, searchConditions, asyncOp);
        }

        /// <summary>
        /// This ten-argument overload supplies null as the source root directory and calls the
        /// eleven-argument TransferFilesInternal; TransferSync and TransferToDirectory go through
        /// it, so they never pass a root.
        /// </summary>
        internal static FileSystemTransferStatistics TransferFilesInternal(FileSystem sourceFileSystem, string sourceBaseDirectoryPath, bool sourcePathIncludesBaseDirectoryName,
            IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads, AsyncOperation asyncOp)
        {
            return TransferFilesInternal(sourceFileSystem, null, sourceBaseDirectoryPath, sourcePathIncludesBaseDirectoryName, sourceFilesToTransfer,
                destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads, asyncOp);
        }

        internal static FileSystemTransferStatistics TransferSync(FileSystem sourceFileSystem, string sourceBaseDirectoryPath, bool sourcePathIncludesBaseDirectoryName,
            IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads, AsyncOperation asyncOp)
        {
            return TransferFilesInternal(sourceFileSystem, sourceBaseDirectoryPath, sourcePathIncludesBaseDirectoryName, sourceFilesToTransfer,
                destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads, asyncOp);
        }

        internal static FileSystemTransferStatistics TransferToDirectory(FileSystem sourceFileSystem, string sourceBaseDirectoryPath, bool sourcePathIncludesBaseDirectoryName,
            IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads, AsyncOperation asyncOp)
        {
            return TransferFilesInternal(sourceFileSystem, sourceBaseDirectoryPath, sourcePathIncludesBaseDirectoryName, sourceFilesToTransfer,
                destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads, asyncOp);
        }

        /// <summary>
        /// c_ZBM and BeginTransferInternal pass a root directory through. BeginTransferInternal's
        /// sourcePath and absoluteSourcePath fill the positions where c_ZBM passes
        /// sourceBaseDirectoryPath and sourcePathIncludesBaseDirectoryName.
        /// </summary>
        internal static FileSystemTransferStatistics c_ZBM(FileSystem sourceFileSystem, string sourceRootDirectoryPath, string sourceBaseDirectoryPath,
            bool sourcePathIncludesBaseDirectoryName, IEnumerable sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath,
            TransferOptions options, int threads, bool waitForThreads, AsyncOperation asyncOp)
        {
            return TransferFilesInternal(sourceFileSystem, sourceRootDirectoryPath, sourceBaseDirectoryPath, sourcePathIncludesBaseDirectoryName, sourceFilesToTransfer,
                destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads, asyncOp);
        }

        static internal FileSystemTransferStatistics BeginTransferInternal(FileSystem sourceFileSystem, string sourceRootDirectoryPath,
            string sourcePath, bool absoluteSourcePath, IEnumerable sourceFileList, FileSystem destinationFileSystem,
            string destinationPath, TransferOptions options, int maxThreads, bool waitForThreads, AsyncOperation asyncOperation)
        {
            return TransferFilesInternal(sourceFileSystem, sourceRootDirectoryPath, sourcePath, absoluteSourcePath, sourceFileList,
                destinationFileSystem, destinationPath, options, maxThreads, waitForThreads, asyncOperation);
        }

        /// <summary>
        /// TransferStreamSync and CopyFromStreamSync are one call to CopyFrom, returning its
        /// result.
        /// </summary>
        internal static long TransferStreamSync(Stream source, long sourceOffset, FileSystem destFileSystem, FileInfoBase destFile, string destFilePath, long destOffset, long length, AsyncOperation asyncOp)
        {
            return CopyFrom(source, sourceOffset, destFileSystem, destFile, destFilePath, destOffset, length, asyncOp);
        }

        internal static long CopyFromStreamSync(Stream source, long sourceOffset, FileSystem destFileSystem, FileInfoBase destFile, string destFilePath, long destOffset, long length, AsyncOperation asyncOp)
        {
            return CopyFrom(source, sourceOffset, destFileSystem, destFile, destFilePath, destOffset, length, asyncOp);
        }

        internal static void QuickSynchronizeSync(FileSystem source, FileSystem destination, string sourceDirectory, string destDirectory,
            bool sourceIsMaster, QuickSyncOptions options, AsyncOperation asyncOp)
        {
            QuickSynchronizeCore(source, destination, sourceDirectory, destDirectory, sourceIsMaster, options, asyncOp);
        }

        /// <summary>
        /// c_D4K and the three names below all run ExecuteStep on the given step and return its
        /// answer.
        /// </summary>
        internal static bool c_D4K(TransferStep step) { return ExecuteStep(step); }
        internal static bool SendNewFileToTransfer(TransferStep step) { return ExecuteStep(step); }
        internal static bool ExecuteOperation(TransferStep step) { return ExecuteStep(step); }
        internal static bool ExecuteDirectoryOperation(TransferStep step) { return ExecuteStep(step); }

        /// <summary>
        /// Start of a transfer on this file system, paired with c_P6K at its end.
        /// </summary>
        internal void c_N6K(TransferEvents events, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            AssignEventHandlers(events, statistics, asyncOp);
        }

        /// <summary>
        /// The file system is released before c_AKM returns to None, so EndTransfer still runs with
        /// the abort state the transfer left.
        /// </summary>
        internal void c_P6K(TransferEvents events, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            ReleaseFileSystem(events, statistics, asyncOp);
            ReleaseAborting();
        }

        /// <summary>
        /// Via IsAborted this asks IsCanceling alone; unlike IsAborting, it ignores c_AKM.
        /// </summary>
        internal bool c_EZK()
        {
            return IsAborted();
        }

        internal bool c_LZK(string path, string basePath)
        {
            return IsBasePath(path, basePath);
        }

        /// <summary>
        /// Checks a multi-file operation's arguments with Delete_VerifyArgs, whichever operation
        /// calls it.
        /// </summary>
        internal void ValidateMultiFileOperationArguments(string baseDirectoryPath, IEnumerable filesToDelete, MultiFileOperationOptions options)
        {
            Delete_VerifyArgs(baseDirectoryPath, filesToDelete, options);
        }

        internal static string ReplaceInvalidChars(string name, char[] invalidChars, char substitution)
        {
            return Replace(name, invalidChars, substitution);
        }

        internal static string GetFileTransferFailedMessage(ProgressFileItem item)
        {
            return GetFilesNames(item);
        }

        internal static void UpdateSubQueueFilePath(ProgressFileItem firstChild, bool isSourcePath, FileSystem fileSystem, string oldPath, FileInfoBase fileInfo)
        {
            ReplacePaths(firstChild, isSourcePath, fileSystem, oldPath, fileInfo);
        }

        // Bit 2 marks the source path and bit 4 the destination path as changed by a handler.
        internal static void ChangeProgressFileItemPath(int changed, ProgressFileItem item)
        {
            // The bits are tested one by one, source first: a value of 6 updates both paths, 2
            // only the source, and other bits such as 1 are ignored.
            if ((changed & 2) != 0)
                ChangeProgressFileItemPath(item, true, item.SourceFileInfo.FullName);
            if ((changed & 4) != 0)
                ChangeProgressFileItemPath(item, false, item.DestinationFileInfo.FullName);
        }

        /// <summary>
        /// Forwards to ExecuteMultiFileOperation with the operation, paths, options, thread count
        /// and the three steps in the same order.
        /// </summary>
        internal static FileSystemTransferStatistics ProcessMultipleFiles(OperationKind operation, FileSystem fileSystem, string sourcePath, bool absoluteSourcePath,
            IEnumerable sourceFileList, MultiFileOperationOptions options, int maxThreads, bool allowGenericDisks, TransferStep itemStep, TransferStep directoryStep,
            TransferStep directoryEndStep, MultiFileProcessMode mode, AsyncOperation asyncOperation)
        {
            return ExecuteMultiFileOperation(operation, fileSystem, sourcePath, absoluteSourcePath, sourceFileList, options, maxThreads, allowGenericDisks,
                itemStep, directoryStep, directoryEndStep, null, asyncOperation);
        }
        #endregion

        #region Members no piece declares
        /// <summary>
        /// A file info already tied to a file system keeps it; only an unbound one is claimed by
        /// this instance, and a null fileInfo throws NullReferenceException.
        /// </summary>
        internal void InitFileInfoBase(FileInfoBase fileInfo)
        {
            if (fileInfo.FileSystem == null)
                fileInfo.FileSystem = this;
        }

        /// <summary>
        /// Only the source info is bound; the destination info is left as it is, and an item
        /// without source info is passed over.
        /// </summary>
        internal void InitFileInfoBase(ProgressFileItem item)
        {
            if (item.SourceFileInfo != null)
                InitFileInfoBase(item.SourceFileInfo);
        }

        // A multi-file operation runs: Cancel() now aborts all of it.
        internal void RaiseOperationStarted(OperationKind operation, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            c_AKM = AbortingValue.Aborting;
            XTrace.WriteLine(this, TraceEventType.Verbose, "Operation", operation + " started.");
        }

        internal void RaiseOperationEnded(OperationKind operation, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            // The abort state is cleared first and then the end is traced; it is cleared even when
            // the operation was aborted.
            ReleaseAborting();
            XTrace.WriteLine(this, TraceEventType.Verbose, "Operation", operation + " ended.");
        }

        internal void RaiseFileListBuilt(OperationKind operation, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            // The counts are read from statistics at this moment; for example, 3 files and 1
            // directory give ": 3 file(s) and 1 directory(ies) listed." after the operation name.
            XTrace.WriteLine(this, TraceEventType.Verbose, "Operation", string.Format("{0}: {1} file(s) and {2} directory(ies) listed.", operation, statistics.TotalFiles, statistics.TotalDirectories));
        }

        /// <summary>
        /// Sets the same Aborting state that RaiseOperationStarted sets, without a trace; events,
        /// statistics and asyncOp are not read.
        /// </summary>
        internal void AssignEventHandlers(TransferEvents events, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            c_AKM = AbortingValue.Aborting;
        }

        internal void ReleaseFileSystem(TransferEvents events, FileSystemTransferStatistics statistics, AsyncOperation asyncOp)
        {
            // c_AKM is untouched here; c_P6K adds the ReleaseAborting step.
            EndTransfer(events, statistics, asyncOp);
        }

        internal void ReleaseAborting()
        {
            // Resets whatever state is held, Aborted included.
            c_AKM = AbortingValue.None;
        }

        // Puts the operations aborted by a pause back to running.
        internal void c_CKM()
        {
            // c_AKM is cleared first. Then, under the lock on the list that c_BKM returns, every
            // registered entry is set to Running whatever its current stage.
            ReleaseAborting();
            lock (c_BKM)
            {
                for (int i = 0; i < c_BKM.Count; i++)
                    c_BKM[i].Stage = FileSystemOperationStage.Running;
            }
        }

        internal bool IsAborted()
        {
            return IsCanceling();
        }

        internal bool IsAborting()
        {
            // True on Aborted or while IsCanceling holds; the Aborting value that
            // RaiseOperationStarted sets does not count by itself.
            return c_AKM == AbortingValue.Aborted || IsCanceling();
        }

        /// <summary>
        /// A path without an ending separator names the base directory itself, e.g. "/a/b" takes
        /// "b" with its contents while "/a/b/" takes only the contents; a wildcard name is a mask.
        /// </summary>
        internal bool IsBaseDirectoryNameMissing(ref string path)
        {
            // Null, empty and root paths never name a base directory, so they give false.
            if (string.IsNullOrEmpty(path) || IsRootPath(path))
                return false;
            // A trailing separator means contents only, so the result is false; because path is
            // passed by ref, any separator removed here is also gone for the caller.
            if (RemoveEndingSlashIfAny(ref path))
                return false;
            string name = GetFileName(path);
            return name.Length > 0 && name.IndexOfAny(new char[] { '*', '?' }) < 0;
        }

        /// <summary>
        /// NormalizeBaseDirectoryPath and IncludeBaseDirectoryWhenDeleting below are the same test,
        /// trimming path by ref in the same way.
        /// </summary>
        internal bool NormalizeBaseDirectoryPath(ref string path)
        {
            return IsBaseDirectoryNameMissing(ref path);
        }

        internal bool IncludeBaseDirectoryWhenDeleting(ref string path)
        {
            return IsBaseDirectoryNameMissing(ref path);
        }

        internal bool IsBasePath(string path, string basePath)
        {
            // A null on either side is never a base path.
            if (basePath == null || path == null)
                return false;
            string trimmed = basePath;
            RemoveEndingSlashIfAny(ref trimmed);
            string trimmedPath = path;
            RemoveEndingSlashIfAny(ref trimmedPath);
            // Both sides are compared with any ending separator removed and ordinally, so case
            // counts: "/a/b/" matches "/a/b" but "/A/b" does not; otherwise IsSubPathOf decides
            // with the untrimmed path.
            return string.Compare(trimmedPath, trimmed, StringComparison.Ordinal) == 0 || IsSubPathOf(path, trimmed);
        }

        internal string GetRelativePath(string path, string basePath)
        {
            string trimmed = basePath;
            RemoveEndingSlashIfAny(ref trimmed);
            string trimmedPath = path;
            RemoveEndingSlashIfAny(ref trimmedPath);
            // A path equal to the base, ending separators aside, has the empty relative path:
            // "/a/b/" on base "/a/b" gives "". Other paths go to OmitPath with the trimmed base.
            if (string.Compare(trimmedPath, trimmed, StringComparison.Ordinal) == 0)
                return string.Empty;
            return OmitPath(path, trimmed);
        }

        internal static void ValidateTransfer(FileSystem sourceFileSystem, FileSystem destinationFileSystem)
        {
            // The source must be able to copy to another file system and the destination to copy
            // from one. The source is checked first, so lacking both reports the source's feature
            // name, and the pair check runs last.
            if ((sourceFileSystem.FileSystemFeatures & FileSystemFeatures.CopyFileToAnotherFileSystem) == 0)
                throw new FileSystemNotSupportedException(FileSystemFeatures.CopyFileToAnotherFileSystem.ToString());
            if ((destinationFileSystem.FileSystemFeatures & FileSystemFeatures.CopyFileFromAnotherFileSystem) == 0)
                throw new FileSystemNotSupportedException(FileSystemFeatures.CopyFileFromAnotherFileSystem.ToString());
            ValidateFileSystemPairForSameSystemCopy(sourceFileSystem, destinationFileSystem);
        }

        internal static bool EnsureFileSystemConnection(FileSystem fileSystem, object[] connectionParameters, object[] authenticationParameters)
        {
            // The as cast gives null for a file system that does not implement IRemoteFileSystem,
            // and that null is what ConnectIfNecessary receives.
            return ConnectIfNecessary(fileSystem as IRemoteFileSystem, connectionParameters, authenticationParameters);
        }
        #endregion
    }
}
