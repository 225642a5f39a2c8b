/*
 * Gives FileSystemTransferStatistics the extra names that the transfer engine and QuickSync call,
 * each passing straight to the one method that does the work, and adds c_GD, a Dictionary whose
 * members carry those names. The transfer session can be set as transferrer or as c_A0K. Both
 * setters store it in TransferSession and, when the statistics have no Options yet, take the
 * session's Options. TransferFilesSync writes the source and destination into the current session
 * and then builds the file list from it.
 */
global using c_UVK = ComponentPro.IO.ProgressMode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentPro.IO
{
    // What TotalPercentage counts: bytes, items or files.
    internal enum ProgressMode
    {
        c_XVK,
        c_VVK,
        c_B7K
    }

    /// <summary>
    /// A dictionary under the names the statistics and QuickSync call.
    /// </summary>
    internal class c_GD<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// c_DE stores through the indexer, so a key already present is overwritten rather than
        /// rejected as Add would reject it; c_UE returns false for a missing key, and c_OE then
        /// gives the value type's default.
        /// </summary>
        internal void c_DE(TKey key, TValue value) { this[key] = value; }
        internal bool c_GE(TKey key) { return ContainsKey(key); }
        internal bool c_UE(TKey key) { return Remove(key); }
        internal bool c_OE(TKey key, out TValue value) { return TryGetValue(key, out value); }
        internal void c_NE() { Clear(); }
    }

    /// <summary>
    /// The factories of single-file items and the members the engine calls under other names.
    /// </summary>
    public sealed partial class FileSystemTransferStatistics
    {
        internal TransferHandler handler;
        internal StatisticsOperationType operationType;

        internal Transferrer.c_L6K transferrer
        {
            get { return TransferSession; }
            // Setting through this name goes via c_A0K, so the Options rule below holds for both
            // names.
            set { c_A0K = value; }
        }

        internal Transferrer.c_L6K c_A0K
        {
            get { return TransferSession; }
            set
            {
                TransferSession = value;
                // Options come from the session only when none are set and the session is not
                // null; a later session does not replace them, and setting null clears the session
                // but keeps Options.
                if (Options == null && value != null)
                    Options = value.c_AGE;
            }
        }

        /// <summary>
        /// These five factories are one call to CreateSingleFileItem with the same twelve arguments
        /// in the same order, so each builds an item the same way.
        /// </summary>
        internal static ProgressFileItem CreateProgressFileItem(AsyncOperation asyncOp, FileSystem sourceFileSystem, FileInfoBase sourceInfo, string sourcePath, System.IO.Stream sourceStream, long sourceOffset, FileSystem destinationFileSystem, FileInfoBase destinationInfo, string destinationPath, System.IO.Stream destinationStream, long destinationOffset, long length)
        {
            return CreateSingleFileItem(asyncOp, sourceFileSystem, sourceInfo, sourcePath, sourceStream, sourceOffset, destinationFileSystem, destinationInfo, destinationPath, destinationStream, destinationOffset, length);
        }

        internal static ProgressFileItem CreateProgressItem(AsyncOperation asyncOp, FileSystem sourceFileSystem, FileInfoBase sourceInfo, string sourcePath, System.IO.Stream sourceStream, long sourceOffset, FileSystem destinationFileSystem, FileInfoBase destinationInfo, string destinationPath, System.IO.Stream destinationStream, long destinationOffset, long length)
        {
            return CreateSingleFileItem(asyncOp, sourceFileSystem, sourceInfo, sourcePath, sourceStream, sourceOffset, destinationFileSystem, destinationInfo, destinationPath, destinationStream, destinationOffset, length);
        }

        internal static ProgressFileItem CreateProgressFileItemWithStreams(AsyncOperation asyncOp, FileSystem sourceFileSystem, FileInfoBase sourceInfo, string sourcePath, System.IO.Stream sourceStream, long sourceOffset, FileSystem destinationFileSystem, FileInfoBase destinationInfo, string destinationPath, System.IO.Stream destinationStream, long destinationOffset, long length)
        {
            return CreateSingleFileItem(asyncOp, sourceFileSystem, sourceInfo, sourcePath, sourceStream, sourceOffset, destinationFileSystem, destinationInfo, destinationPath, destinationStream, destinationOffset, length);
        }

        internal static ProgressFileItem CreateTransferItem(AsyncOperation asyncOp, FileSystem sourceFileSystem, FileInfoBase sourceInfo, string sourcePath, System.IO.Stream sourceStream, long sourceOffset, FileSystem destinationFileSystem, FileInfoBase destinationInfo, string destinationPath, System.IO.Stream destinationStream, long destinationOffset, long length)
        {
            return CreateSingleFileItem(asyncOp, sourceFileSystem, sourceInfo, sourcePath, sourceStream, sourceOffset, destinationFileSystem, destinationInfo, destinationPath, destinationStream, destinationOffset, length);
        }

        internal static ProgressFileItem c_JWK(AsyncOperation asyncOp, FileSystem sourceFileSystem, FileInfoBase sourceInfo, string sourcePath, System.IO.Stream sourceStream, long sourceOffset, FileSystem destinationFileSystem, FileInfoBase destinationInfo, string destinationPath, System.IO.Stream destinationStream, long destinationOffset, long length)
        {
            return CreateSingleFileItem(asyncOp, sourceFileSystem, sourceInfo, sourcePath, sourceStream, sourceOffset, destinationFileSystem, destinationInfo, destinationPath, destinationStream, destinationOffset, length);
        }

        /// <summary>
        /// The int result is ConfirmDirectoryStructureFailure's, returned unchanged.
        /// </summary>
        internal static int c_GZK(FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem directoryItem, string directoryPath, Exception error, AsyncOperation asyncOp)
        {
            return ConfirmDirectoryStructureFailure(sourceFileSystem, destinationFileSystem, directoryItem, directoryPath, error, asyncOp);
        }

        internal void c_FZK(int index, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem directoryItem, string directoryPath, bool hasDestination, ItemCallback callback, AsyncOperation asyncOp)
        {
            BuildDirectoryStructure(index, sourceFileSystem, destinationFileSystem, directoryItem, directoryPath, hasDestination, callback, asyncOp);
        }

        internal bool c_UZK(AsyncOperation asyncOp, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem parentItem, FileInfoCollection items, bool hasDestination)
        {
            return AddItems(asyncOp, sourceFileSystem, destinationFileSystem, parentItem, items, hasDestination);
        }

        /// <summary>
        /// These forward one to one: c_K8K and c_Z6K count a processed and a skipped directory,
        /// c_J8K and c_Y6K a transferred and a skipped file of the given length, and c_KZK skips an
        /// item.
        /// </summary>
        internal void c_K8K() { AddProcessedDirectory(); }
        internal void c_Z6K() { AddSkippedDirectory(); }
        internal void c_J8K(long length) { AddTransferredFile(length); }
        internal void c_Y6K(long length) { AddSkippedFile(length); }
        internal void c_KZK(ProgressFileItem item, long length) { SkipItem(item, length); }
        /// <summary>
        /// c_NE and Finish are the same Release, and NextItem and GetNextFileItem are the same
        /// GetNextItem.
        /// </summary>
        internal void c_NE(bool keepFileList) { Release(keepFileList); }
        internal void Finish(bool keepFileList) { Release(keepFileList); }
        internal ProgressFileItem NextItem() { return GetNextItem(); }
        internal ProgressFileItem GetNextFileItem() { return GetNextItem(); }

        /// <summary>
        /// Passes the old and new lengths on to AdjustTotalBytes in that order.
        /// </summary>
        internal void AdjustFileSizeDifference(long oldLength, long newLength)
        {
            AdjustTotalBytes(oldLength, newLength);
        }

        // Progress events of the operation also reach the handlers of these statistics.
        internal void ProcessChangedPath(FileSystem target, FileSystemProgressEventArgs e)
        {
            OnProgress(target, e);
        }

        /// <summary>
        /// Builds the list of a transfer from the source directory (or the given items) to the
        /// destination directory.
        /// </summary>
        internal bool TransferFilesSync(FileSystem sourceFileSystem, FileSystem destinationFileSystem, string sourceBasePath, IEnumerable sourceItems, string destinationPath, bool retainFileList, AsyncOperation asyncOp)
        {
            // The current TransferSession is used as it is, so one must have been set, for example
            // through c_A0K, before this call; with none the next line throws
            // NullReferenceException.
            Transferrer.c_L6K session = TransferSession;
            // sourceBasePath is stored as both c_F1K and c_B0K, and the destination path and file
            // system are stored as well, all before BuildFileList runs.
            session.c_F1K = sourceBasePath;
            session.c_B0K = sourceBasePath;
            session.c_RCM = destinationPath;
            session.c_QCM = destinationFileSystem;
            return BuildFileList(sourceFileSystem, destinationFileSystem, sourceBasePath, sourceItems, destinationPath, true, asyncOp);
        }
    }
}
