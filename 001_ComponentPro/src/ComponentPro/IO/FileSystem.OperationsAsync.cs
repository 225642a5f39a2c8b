namespace ComponentPro.IO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.CompilerServices;
    using ComponentPro;
    using ComponentPro.Diagnostics;

    /// <summary>
    /// Represents the abstract base class for all file systems.
    /// </summary>
    public abstract partial class FileSystem : Component, IAsyncInvoker, IFileSystem, ITraceSource
    {

        /// <summary>
        /// Every background request funnels through this static dispatcher. AsyncHelper.Start
        /// passes the argument list as it was supplied, and each case reads args by position. The
        /// order of arguments in a Start call must therefore match the indices cast here exactly; a
        /// swapped pair shows up only at run time as an InvalidCastException. Value-type arguments
        /// are unboxed, so a null in such a slot also throws.
        /// </summary>
        internal static object DoAsyncMethod(object source, AsyncOperation asyncOperation, int methodId, params object[] args)
        {
            FileSystem fileSystem = (FileSystem)source;
            // The integer id is cast back to the enum without a range check. An id with no
            // matching case falls through to the default branch, which throws.
            AsyncMethod method = (AsyncMethod)methodId;
            switch (method)
            {
            // None is a no-op with no result. The completion still sees a null value.
            case AsyncMethod.None:
                return null;
            case AsyncMethod.CreateDirectory:
                return fileSystem.CreateDirectorySync((string)args[0], null, asyncOperation);
            case AsyncMethod.Rename:
                fileSystem.RenameSync((string)args[0], (string)args[1], null, asyncOperation);
                return null;
            case AsyncMethod.SetLastWriteTime:
                fileSystem.SetLastWriteTimeSync((string)args[0], (DateTime)args[1], asyncOperation);
                return null;
            case AsyncMethod.GetLastWriteTime:
                return fileSystem.GetLastWriteTimeSync((string)args[0], asyncOperation);
            case AsyncMethod.SetCurrentDirectory:
                fileSystem.SetCurrentDirectorySync((string)args[0], asyncOperation);
                return null;
            case AsyncMethod.GetCurrentDirectory:
                return fileSystem.GetCurrentDirectorySync(asyncOperation);
            case AsyncMethod.DeleteFile:
                fileSystem.DeleteFileSync((string)args[0], null, asyncOperation);
                return null;
            case AsyncMethod.DeleteDirectory:
                fileSystem.DeleteDirectorySync((string)args[0], null, asyncOperation);
                return null;
            case AsyncMethod.Delete:
                // The trailing 0 and false are fixed values that every background delete passes to
                // DeleteMultipleSync. Only the first five positions come from the caller.
                return fileSystem.DeleteMultipleSync((string)args[0], (bool)args[1], (IEnumerable)args[2], (bool)args[3], (MultiFileOperationOptions)args[4], 0, false, asyncOperation);
            case AsyncMethod.DirectoryExists:
                return fileSystem.DirectoryExistsSync((string)args[0], asyncOperation);
            case AsyncMethod.FileExists:
                return fileSystem.FileExistsSync((string)args[0], asyncOperation);
            case AsyncMethod.FileExistsWithCondition:
                return fileSystem.FileExistsSync((string)args[0], (SearchCondition)args[1], asyncOperation);
            case AsyncMethod.GetFileLength:
                return fileSystem.GetFileLengthSync((string)args[0], asyncOperation);
            case AsyncMethod.GetItemInfo:
                return fileSystem.GetItemInfoSync((string)args[0], (GetItemInfoParts)args[1], asyncOperation);
            case AsyncMethod.ListDirectory:
                return fileSystem.ListDirectorySync((string)args[0], (string)args[1], (SearchCondition)args[2], (ListDirFlags)args[3], asyncOperation);
            case AsyncMethod.ListName:
                return fileSystem.ListNameSync((string)args[0], (SearchCondition)args[1], asyncOperation);
            case AsyncMethod.Search:
                return fileSystem.SearchSync((string)args[0], (bool)args[1], (SearchConditionFileTypes)args[2], (SearchCondition)args[3], (FileFoundDelegate)args[4], asyncOperation);
            case AsyncMethod.GetDirectorySize:
                return fileSystem.GetDirectorySizeSync((string)args[0], (bool)args[1], (SearchCondition)args[2], asyncOperation);
            case AsyncMethod.GetFileChecksum:
                return fileSystem.GetFileChecksumSync((FileChecksumType)args[0], (string)args[1], (long)args[2], (long)args[3], asyncOperation);
            case AsyncMethod.Transfer:
                // Transfer is static. Both the source and destination file systems come from
                // args[0] and args[4], not from the instance this request was queued on.
                return TransferSync((FileSystem)args[0], (string)args[1], (bool)args[2], (IEnumerable)args[3], (FileSystem)args[4], (string)args[5], (TransferOptions)args[6], 0, false, asyncOperation);
            case AsyncMethod.TransferStream:
                return TransferStreamSync((Stream)args[0], (long)args[1], (FileSystem)args[2], (FileInfoBase)args[3], (string)args[4], (long)args[5], (long)args[6], asyncOperation);
            case AsyncMethod.CopyInfoToInfo:
                {
                    FileInfoBase sourceInfo = (FileInfoBase)args[0];
                    FileInfoBase destinationInfo = (FileInfoBase)args[1];
                    // The source and destination file systems are both taken from the info objects
                    // themselves, not from this instance. This is the only path-less copy where
                    // the source side does not use the instance. Offsets are 0 and the length slot
                    // is -1L, the same values every non-range copy passes.
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, sourceInfo.FileSystem, sourceInfo, null, null, 0L, destinationInfo.FileSystem, destinationInfo, null, null, 0L, -1L);
                    return CopyToSync(item, asyncOperation);
                }
            case AsyncMethod.CopyInfoToPath:
                {
                    FileInfoBase sourceInfo = (FileInfoBase)args[0];
                    FileSystem destinationSystem = (FileSystem)args[1];
                    string destinationPath = (string)args[2];
                    // The source file system is this instance, and the destination is given only
                    // by path. The offsets are 0 and the length is -1L.
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, fileSystem, sourceInfo, null, null, 0L, destinationSystem, null, destinationPath, null, 0L, -1L);
                    return CopyToSync(item, asyncOperation);
                }
            case AsyncMethod.CopyPathToPath:
                {
                    string sourcePath = (string)args[0];
                    FileSystem destinationSystem = (FileSystem)args[1];
                    string destinationPath = (string)args[2];
                    // Both ends are given by path. The source resolves against this instance.
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, fileSystem, null, sourcePath, null, 0L, destinationSystem, null, destinationPath, null, 0L, -1L);
                    return CopyToSync(item, asyncOperation);
                }
            // Range variants carry the length at index 1, ahead of the destination. The source and
            // destination offsets come last, so their argument layout differs from the non-range
            // cases.
            case AsyncMethod.CopyInfoToInfoRange:
                {
                    FileInfoBase sourceInfo = (FileInfoBase)args[0];
                    long length = (long)args[1];
                    FileInfoBase destinationInfo = (FileInfoBase)args[2];
                    long sourceOffset = (long)args[3];
                    long destinationOffset = (long)args[4];
                    // The source side uses this instance, not sourceInfo.FileSystem. The
                    // destination side uses destinationInfo.FileSystem, so the two sides resolve
                    // their file system differently.
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, fileSystem, sourceInfo, null, null, sourceOffset, destinationInfo.FileSystem, destinationInfo, null, null, destinationOffset, length);
                    return CopyToSync(item, asyncOperation);
                }
            case AsyncMethod.CopyInfoToPathRange:
                {
                    FileInfoBase sourceInfo = (FileInfoBase)args[0];
                    long length = (long)args[1];
                    FileSystem destinationSystem = (FileSystem)args[2];
                    string destinationPath = (string)args[3];
                    long sourceOffset = (long)args[4];
                    long destinationOffset = (long)args[5];
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, fileSystem, sourceInfo, null, null, sourceOffset, destinationSystem, null, destinationPath, null, destinationOffset, length);
                    return CopyToSync(item, asyncOperation);
                }
            case AsyncMethod.CopyPathToPathRange:
                {
                    string sourcePath = (string)args[0];
                    long length = (long)args[1];
                    FileSystem destinationSystem = (FileSystem)args[2];
                    string destinationPath = (string)args[3];
                    long sourceOffset = (long)args[4];
                    long destinationOffset = (long)args[5];
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, fileSystem, null, sourcePath, null, sourceOffset, destinationSystem, null, destinationPath, null, destinationOffset, length);
                    return CopyToSync(item, asyncOperation);
                }
            case AsyncMethod.CopyInfoToStream:
                {
                    FileInfoBase sourceInfo = (FileInfoBase)args[0];
                    long length = (long)args[1];
                    Stream destinationStream = (Stream)args[2];
                    long sourceOffset = (long)args[3];
                    long destinationOffset = (long)args[4];
                    // A stream destination has no file system, info or path, so those three slots
                    // are null and only the stream, offset and length are set.
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, fileSystem, sourceInfo, null, null, sourceOffset, null, null, null, destinationStream, destinationOffset, length);
                    return CopyToSync(item, asyncOperation);
                }
            case AsyncMethod.CopyPathToStream:
                {
                    string sourcePath = (string)args[0];
                    long length = (long)args[1];
                    Stream destinationStream = (Stream)args[2];
                    long sourceOffset = (long)args[3];
                    long destinationOffset = (long)args[4];
                    // This is the same as the case above, but the source is identified by path on
                    // this instance.
                    ProgressFileItem item = FileSystemTransferStatistics.CreateProgressFileItem(asyncOperation, fileSystem, null, sourcePath, null, sourceOffset, null, null, null, destinationStream, destinationOffset, length);
                    return CopyToSync(item, asyncOperation);
                }
            case AsyncMethod.QuickSync:
                // Quick sync produces no value, so the completion result is null like the other
                // void operations.
                QuickSynchronizeSync((FileSystem)args[0], (FileSystem)args[1], (string)args[2], (string)args[3], (bool)args[4], (QuickSyncOptions)args[5], asyncOperation);
                return null;
            default:
                // The default branch is reached only by an id outside the handled set, for example
                // a new enum member added without a case here.
                throw new ArgumentException(string.Format("Unexpected async method id: {0} of {1}.", methodId, "FileSystem"));
            }
        }


#region CreateDirectoryAsync Members

        /// <summary>
        /// Occurs when an asynchronous CreateDirectoryAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous CreateDirectoryAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<string> CreateDirectoryCompleted
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a delegate in the combine or remove.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                createDirectoryCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                createDirectoryCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the CreateDirectoryCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnCreateDirectoryCompleted(object sender, ExtendedAsyncCompletedEventArgs<string> e)
        {
            // Copying the field to a local first means a handler removed on another thread between
            // the null test and the call cannot cause a NullReferenceException.
            ExtendedAsyncCompletedEventHandler<string> eh = createDirectoryCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.CreateDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.CreateDirectory"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String&gt;"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult<string> CreateDirectoryAsync(string path, ExtendedAsyncCompletedEventHandler<string> callback, object userState)
        {
            // Validation runs on the caller's thread before anything is queued. An invalid path
            // therefore throws from this call instead of being reported through the callback.
            ValidatePath(path, "path");
            return AsyncHelper.Start<string>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.CreateDirectory, path);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.CreateDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.CreateDirectory"/> for the description of the path parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String&gt;"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult<string> CreateDirectoryAsync(string path, object userState)
        {
            // Without an explicit callback, completion goes to OnCreateDirectoryCompleted. The
            // public event fires only for these overloads, not when the caller passes its own
            // callback.
            return CreateDirectoryAsync(path, OnCreateDirectoryCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.CreateDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.CreateDirectory"/> for the description of the path parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult CreateDirectoryAsync(string path)
        {
            return CreateDirectoryAsync(path, OnCreateDirectoryCompleted, null);
        }

#endregion

#region SetCurrentDirectoryAsync Members

        /// <summary>
        /// Occurs when an asynchronous SetCurrentDirectoryAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous SetCurrentDirectoryAsync operation completes.")]
        public event AsyncCompletedEventHandler SetCurrentDirectoryCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                setCurrentDirectoryCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                setCurrentDirectoryCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the SetCurrentDirectoryCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnSetCurrentDirectoryCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Reading through a local copy avoids a race with concurrent unsubscription.
            AsyncCompletedEventHandler eh = setCurrentDirectoryCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.SetCurrentDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.SetCurrentDirectory"/> for the description of the path parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous SetCurrentDirectoryAsync operation.</returns>
        public ExtendedAsyncResult SetCurrentDirectoryAsync(string path, AsyncCompletedEventHandler callback, object userState)
        {
            // Unlike the other path operations, an empty path is accepted here. Everything else
            // uses ValidatePath.
            ValidatePathCanBeEmpty(path, "path");
            return AsyncHelper.Start(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.SetCurrentDirectory, path);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.SetCurrentDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.SetCurrentDirectory"/> for the description of the path parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult SetCurrentDirectoryAsync(string path, object userState)
        {
            // This routes completion to the SetCurrentDirectoryCompleted event.
            return SetCurrentDirectoryAsync(path, OnSetCurrentDirectoryCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.SetCurrentDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.SetCurrentDirectory"/> for the description of the path parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult SetCurrentDirectoryAsync(string path)
        {
            return SetCurrentDirectoryAsync(path, OnSetCurrentDirectoryCompleted, null);
        }

#endregion

#region GetCurrentDirectoryAsync Members

        /// <summary>
        /// Occurs when an asynchronous GetCurrentDirectoryAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous GetCurrentDirectoryAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<string> GetCurrentDirectoryCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                getCurrentDirectoryCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                getCurrentDirectoryCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the GetCurrentDirectoryCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnGetCurrentDirectoryCompleted(object sender, ExtendedAsyncCompletedEventArgs<string> e)
        {
            ExtendedAsyncCompletedEventHandler<string> eh = getCurrentDirectoryCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetCurrentDirectory"/> method.
        /// </summary>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String&gt;.Value"/> property returns the current working directory of the file system.</returns>
        public ExtendedAsyncResult<string> GetCurrentDirectoryAsync(ExtendedAsyncCompletedEventHandler<string> callback, object userState)
        {
            // This operation takes no arguments, so the dispatcher case reads nothing from args.
            return AsyncHelper.Start<string>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.GetCurrentDirectory);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetCurrentDirectory"/> method.
        /// </summary>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String&gt;.Value"/> property returns the current working directory of the file system.</returns>
        public ExtendedAsyncResult<string> GetCurrentDirectoryAsync(object userState)
        {
            // This routes completion to the GetCurrentDirectoryCompleted event.
            return GetCurrentDirectoryAsync(OnGetCurrentDirectoryCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetCurrentDirectory"/> method.
        /// </summary>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String&gt;.Value"/> property returns the current working directory of the file system.</returns>
        public ExtendedAsyncResult<string> GetCurrentDirectoryAsync()
        {
            return GetCurrentDirectoryAsync(OnGetCurrentDirectoryCompleted, null);
        }

#endregion

#region DeleteFileAsync Members

        /// <summary>
        /// Occurs when an asynchronous DeleteFileAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous DeleteFileAsync operation completes.")]
        public event AsyncCompletedEventHandler DeleteFileCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                deleteFileCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                deleteFileCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the DeleteFileCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnDeleteFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            AsyncCompletedEventHandler eh = deleteFileCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DeleteFile"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.DeleteFile"/> for the description of the path parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult DeleteFileAsync(string path, AsyncCompletedEventHandler callback, object userState)
        {
            ValidatePath(path, "path");
            return AsyncHelper.Start(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.DeleteFile, path);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DeleteFile"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.DeleteFile"/> for the description of the path parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult DeleteFileAsync(string path, object userState)
        {
            // This routes completion to the DeleteFileCompleted event.
            return DeleteFileAsync(path, OnDeleteFileCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DeleteFile"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.DeleteFile"/> for the description of the path parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult DeleteFileAsync(string path)
        {
            return DeleteFileAsync(path, OnDeleteFileCompleted, null);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DeleteFile"/> method.
        /// </summary>
        /// <param name="fileInfo">Please see <see cref="IFileSystem.DeleteFile"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult DeleteFileAsync(FileInfoBase fileInfo, AsyncCompletedEventHandler callback, object userState)
        {
            // The null check must precede reading FullName, or the caller would get a
            // NullReferenceException instead of ArgumentNullException.
            if (fileInfo == null)
                throw new ArgumentNullException("fileInfo");
            return DeleteFileAsync(fileInfo.FullName, callback, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DeleteFile"/> method.
        /// </summary>
        /// <param name="fileInfo">Please see <see cref="IFileSystem.DeleteFile"/> for the description of this parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult DeleteFileAsync(FileInfoBase fileInfo, object userState)
        {
            // A null fileInfo still throws synchronously, because the overload called here checks
            // it first.
            return DeleteFileAsync(fileInfo, OnDeleteFileCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DeleteFile"/> method.
        /// </summary>
        /// <param name="fileInfo">Please see <see cref="IFileSystem.DeleteFile"/> for the description of this parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult"/> object that can be used to track the status of the asynchronous operation.</returns>
        public ExtendedAsyncResult DeleteFileAsync(FileInfoBase fileInfo)
        {
            return DeleteFileAsync(fileInfo, OnDeleteFileCompleted, null);
        }

#endregion

#region DirectoryExistsAsync Members

        /// <summary>
        /// Occurs when an asynchronous DirectoryExistsAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous DirectoryExistsAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<bool> DirectoryExistsCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                directoryExistsCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                directoryExistsCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the DirectoryExistsCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnDirectoryExistsCompleted(object sender, ExtendedAsyncCompletedEventArgs<bool> e)
        {
            ExtendedAsyncCompletedEventHandler<bool> eh = directoryExistsCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DirectoryExists"/> method.
        /// </summary>
        /// <param name="directoryPath">Please see <see cref="IFileSystem.DirectoryExists"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the directory exists, or false if the directory doesn't exist.</returns>
        public ExtendedAsyncResult<bool> DirectoryExistsAsync(string directoryPath, ExtendedAsyncCompletedEventHandler<bool> callback, object userState)
        {
            ValidatePath(directoryPath, "directoryPath");
            return AsyncHelper.Start<bool>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.DirectoryExists, directoryPath);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DirectoryExists"/> method.
        /// </summary>
        /// <param name="directoryPath">Please see <see cref="IFileSystem.DirectoryExists"/> for the description of the directoryPath parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the directory exists, or false if the directory doesn't exist.</returns>
        public ExtendedAsyncResult<bool> DirectoryExistsAsync(string directoryPath, object userState)
        {
            // This routes completion to the DirectoryExistsCompleted event.
            return DirectoryExistsAsync(directoryPath, OnDirectoryExistsCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.DirectoryExists"/> method.
        /// </summary>
        /// <param name="directoryPath">Please see <see cref="IFileSystem.DirectoryExists"/> for the description of the directoryPath parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the directory exists, or false if the directory doesn't exist.</returns>
        public ExtendedAsyncResult<bool> DirectoryExistsAsync(string directoryPath)
        {
            return DirectoryExistsAsync(directoryPath, OnDirectoryExistsCompleted, null);
        }

#endregion

#region FileExistsAsync Members

        /// <summary>
        /// Occurs when an asynchronous FileExistsAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous FileExistsAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<bool> FileExistsCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fileExistsCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fileExistsCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the FileExistsCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnFileExistsCompleted(object sender, ExtendedAsyncCompletedEventArgs<bool> e)
        {
            ExtendedAsyncCompletedEventHandler<bool> eh = fileExistsCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.FileExists"/> method.
        /// </summary>
        /// <param name="filePath">Please see <see cref="IFileSystem.FileExists"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the file exists, or false if the file doesn't exist.</returns>
        public ExtendedAsyncResult<bool> FileExistsAsync(string filePath, ExtendedAsyncCompletedEventHandler<bool> callback, object userState)
        {
            ValidatePath(filePath, "filePath");
            return AsyncHelper.Start<bool>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.FileExists, filePath);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.FileExists"/> method.
        /// </summary>
        /// <param name="filePath">Please see <see cref="IFileSystem.FileExists"/> for the description of the filePath parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the file exists, or false if the file doesn't exist.</returns>
        public ExtendedAsyncResult<bool> FileExistsAsync(string filePath, object userState)
        {
            // This routes completion to the FileExistsCompleted event, which is shared with the
            // search-condition overloads.
            return FileExistsAsync(filePath, OnFileExistsCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.FileExists"/> method.
        /// </summary>
        /// <param name="filePath">Please see <see cref="IFileSystem.FileExists"/> for the description of the filePath parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the file exists, or false if the file doesn't exist.</returns>
        public ExtendedAsyncResult<bool> FileExistsAsync(string filePath)
        {
            return FileExistsAsync(filePath, OnFileExistsCompleted, null);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.FileExists"/> method.
        /// </summary>
        /// <param name="directoryPath">Please see <see cref="IFileSystem.FileExists"/> for the description of the directoryPath parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.FileExists"/> for the description of the searchCondition parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the file exists, or false if the file doesn't exist.</returns>
        public ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<bool> callback, object userState)
        {
            ValidatePath(directoryPath, "directoryPath");
            // This overload uses its own method id, because FileExistsSync is overloaded and the
            // dispatcher picks the two-argument form by id.
            return AsyncHelper.Start<bool>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.FileExistsWithCondition, directoryPath, searchCondition);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.FileExists"/> method.
        /// </summary>
        /// <param name="directoryPath">Please see <see cref="IFileSystem.FileExists"/> for the description of the directoryPath parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.FileExists"/> for the description of the searchCondition parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the file exists, or false if the file doesn't exist.</returns>
        public ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath, SearchCondition searchCondition, object userState)
        {
            return FileExistsAsync(directoryPath, searchCondition, OnFileExistsCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.FileExists"/> method.
        /// </summary>
        /// <param name="directoryPath">Please see <see cref="IFileSystem.FileExists"/> for the description of the directoryPath parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.FileExists"/> for the description of the searchCondition parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Boolean&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Boolean&gt;.Value"/> property returns true if the file exists, or false if the file doesn't exist.</returns>
        public ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath, SearchCondition searchCondition)
        {
            return FileExistsAsync(directoryPath, searchCondition, OnFileExistsCompleted, null);
        }

#endregion

#region GetLastWriteTimeAsync Members

        /// <summary>
        /// Occurs when an asynchronous GetLastWriteTimeAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous GetLastWriteTimeAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<DateTime> GetLastWriteTimeCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                getLastWriteTimeCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                getLastWriteTimeCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the GetLastWriteTimeCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnGetLastWriteTimeCompleted(object sender, ExtendedAsyncCompletedEventArgs<DateTime> e)
        {
            ExtendedAsyncCompletedEventHandler<DateTime> eh = getLastWriteTimeCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetLastWriteTime"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.GetLastWriteTime"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;DateTime&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;DateTime&gt;.Value"/> property returns the <see cref="DateTime"/> of the last write time of the specified file or directory.</returns>
        public ExtendedAsyncResult<DateTime> GetLastWriteTimeAsync(string path, ExtendedAsyncCompletedEventHandler<DateTime> callback, object userState)
        {
            ValidatePath(path, "path");
            return AsyncHelper.Start<DateTime>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.GetLastWriteTime, path);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetLastWriteTime"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.GetLastWriteTime"/> for the description of this parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;DateTime&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;DateTime&gt;.Value"/> property returns the <see cref="DateTime"/> of the last write time of the specified file or directory.</returns>
        public ExtendedAsyncResult<DateTime> GetLastWriteTimeAsync(string path, object userState)
        {
            // This routes completion to the GetLastWriteTimeCompleted event.
            return GetLastWriteTimeAsync(path, OnGetLastWriteTimeCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetLastWriteTime"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.GetLastWriteTime"/> for the description of this parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;DateTime&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;DateTime&gt;.Value"/> property returns the <see cref="DateTime"/> of the last write time of the specified file or directory.</returns>
        public ExtendedAsyncResult<DateTime> GetLastWriteTimeAsync(string path)
        {
            return GetLastWriteTimeAsync(path, OnGetLastWriteTimeCompleted, null);
        }

#endregion

#region GetFileLengthAsync Members

        /// <summary>
        /// Occurs when an asynchronous GetFileLengthAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous GetFileLengthAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<long> GetFileLengthCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                getFileLengthCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                getFileLengthCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the GetFileLengthCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnGetFileLengthCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
        {
            ExtendedAsyncCompletedEventHandler<long> eh = getFileLengthCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetFileLength"/> method.
        /// </summary>
        /// <param name="filePath">Please see <see cref="IFileSystem.GetFileLength"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Int64&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Int64&gt;.Value"/> property returns the length, in bytes, of the specified file.</returns>
        public ExtendedAsyncResult<long> GetFileLengthAsync(string filePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
        {
            ValidatePath(filePath, "filePath");
            return AsyncHelper.Start<long>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.GetFileLength, filePath);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetFileLength"/> method.
        /// </summary>
        /// <param name="filePath">Please see <see cref="IFileSystem.GetFileLength"/> for the description of the filePath parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Int64&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Int64&gt;.Value"/> property returns the length, in bytes, of the specified file.</returns>
        public ExtendedAsyncResult<long> GetFileLengthAsync(string filePath, object userState)
        {
            // This routes completion to the GetFileLengthCompleted event.
            return GetFileLengthAsync(filePath, OnGetFileLengthCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetFileLength"/> method.
        /// </summary>
        /// <param name="filePath">Please see <see cref="IFileSystem.GetFileLength"/> for the description of the filePath parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;Int64&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;Int64&gt;.Value"/> property returns the length, in bytes, of the specified file.</returns>
        public ExtendedAsyncResult<long> GetFileLengthAsync(string filePath)
        {
            return GetFileLengthAsync(filePath, OnGetFileLengthCompleted, null);
        }

#endregion

#region GetItemInfoAsync Members

        /// <summary>
        /// Occurs when an asynchronous GetItemInfoAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous GetItemInfoAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<FileInfoBase> GetItemInfoCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                getItemInfoCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                getItemInfoCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the GetItemInfoCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnGetItemInfoCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileInfoBase> e)
        {
            ExtendedAsyncCompletedEventHandler<FileInfoBase> eh = getItemInfoCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetItemInfo"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.GetItemInfo"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoBase&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoBase&gt;.Value"/> property returns a <see cref="FileInfoBase"/> object that describes the specified file or directory.</returns>
        public ExtendedAsyncResult<FileInfoBase> GetItemInfoAsync(string path, ExtendedAsyncCompletedEventHandler<FileInfoBase> callback, object userState)
        {
            ValidatePath(path, "path");
            // The background version always requests GetItemInfoParts.All. There is no overload
            // that asks for fewer parts.
            return AsyncHelper.Start<FileInfoBase>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.GetItemInfo, path, GetItemInfoParts.All);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetItemInfo"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.GetItemInfo"/> for the description of this parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoBase&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoBase&gt;.Value"/> property returns a <see cref="FileInfoBase"/> object that describes the specified file or directory.</returns>
        public ExtendedAsyncResult<FileInfoBase> GetItemInfoAsync(string path, object userState)
        {
            // This routes completion to the GetItemInfoCompleted event.
            return GetItemInfoAsync(path, OnGetItemInfoCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.GetItemInfo"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.GetItemInfo"/> for the description of this parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoBase&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoBase&gt;.Value"/> property returns a <see cref="FileInfoBase"/> object that describes the specified file or directory.</returns>
        public ExtendedAsyncResult<FileInfoBase> GetItemInfoAsync(string path)
        {
            return GetItemInfoAsync(path, OnGetItemInfoCompleted, null);
        }

#endregion

#region ListDirectoryAsync Members

        /// <summary>
        /// Occurs when an asynchronous ListDirectoryAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous ListDirectoryAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<FileInfoCollection> ListDirectoryCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                listDirectoryCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                listDirectoryCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the ListDirectoryCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnListDirectoryCompleted(object sender, ExtendedAsyncCompletedEventArgs<FileInfoCollection> e)
        {
            ExtendedAsyncCompletedEventHandler<FileInfoCollection> eh = listDirectoryCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <param name="flags">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the flags parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, int flags, ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState)
        {
            // The path is passed twice because ListDirectorySync takes two string arguments and
            // this overload supplies the same value for both. The int flags are cast to
            // ListDirFlags without checking. Unlike most operations here, the path is not
            // validated, and the other overloads deliberately pass null for it.
            return AsyncHelper.Start<FileInfoCollection>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.ListDirectory, path, path, searchCondition, (ListDirFlags)flags);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <param name="flags">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the flags parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, int flags, object userState)
        {
            // This routes completion to the ListDirectoryCompleted event. All the overloads
            // without a callback raise it.
            return ListDirectoryAsync(path, searchCondition, flags, OnListDirectoryCompleted, userState);
        }
        
        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <param name="flags">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the flags parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, int flags)
        {
            return ListDirectoryAsync(path, searchCondition, flags, OnListDirectoryCompleted, null);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState)
        {
            // Flags of 0 select no ListDirFlags bits.
            return ListDirectoryAsync(path, searchCondition, 0, callback, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, object userState)
        {
            return ListDirectoryAsync(path, searchCondition, OnListDirectoryCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition)
        {
            return ListDirectoryAsync(path, searchCondition, OnListDirectoryCompleted, null);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState)
        {
            return ListDirectoryAsync(path, null, 0, callback, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, object userState)
        {
            return ListDirectoryAsync(path, null, OnListDirectoryCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListDirectory"/> for the description of this parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path)
        {
            return ListDirectoryAsync(path, null, OnListDirectoryCompleted, null);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState)
        {
            // A null path and null condition are forwarded as they are. What null means is decided
            // by ListDirectorySync.
            return ListDirectoryAsync(null, null, 0, callback, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(object userState)
        {
            return ListDirectoryAsync(null, null, OnListDirectoryCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync()
        {
            return ListDirectoryAsync(null, null, OnListDirectoryCompleted, null);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState)
        {
            return ListDirectoryAsync(null, searchCondition, 0, callback, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(SearchCondition searchCondition, object userState)
        {
            return ListDirectoryAsync(searchCondition, OnListDirectoryCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListDirectory"/> method.
        /// </summary>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListDirectory"/> for the description of the searchCondition parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;FileInfoCollection&gt;.Value"/> property returns an array of files and directories contained in the current directory.</returns>
        public ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(SearchCondition searchCondition)
        {
            return ListDirectoryAsync(searchCondition, OnListDirectoryCompleted, null);
        }

#endregion

#region ListNameAsync Members

        /// <summary>
        /// Occurs when an asynchronous ListNameAsync operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous ListNameAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<string[]> ListNameCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                listNameCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                listNameCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the ListNameCompleted event.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnListNameCompleted(object sender, ExtendedAsyncCompletedEventArgs<string[]> e)
        {
            ExtendedAsyncCompletedEventHandler<string[]> eh = listNameCompleted;
            if (eh != null)
                eh(sender, e);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListName"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListName"/> for the description of the path parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListName"/> for the description of the searchCondition parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String[]&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String[]&gt;.Value"/> property returns an array of file and directory names contained in the specified directory.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync(string path, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<string[]> callback, object userState)
        {
            // No path validation happens before queuing, so a null or bad path surfaces only in
            // the completion's error, not as an immediate throw.
            return AsyncHelper.Start<string[]>(this, callback, userState, DoAsyncMethod, (int)AsyncMethod.ListName, path, searchCondition);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListName"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListName"/> for the description of the path parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListName"/> for the description of the searchCondition parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String[]&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String[]&gt;.Value"/> property returns an array of file and directory names contained in the specified directory.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync(string path, SearchCondition searchCondition, object userState)
        {
            return ListNameAsync(path, searchCondition, OnListNameCompleted, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListName"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListName"/> for the description of the path parameter.</param>
        /// <param name="searchCondition">Please see <see cref="IFileSystem.ListName"/> for the description of the searchCondition parameter.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String[]&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String[]&gt;.Value"/> property returns an array of file and directory names contained in the specified directory.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync(string path, SearchCondition searchCondition)
        {
            return ListNameAsync(path, searchCondition, OnListNameCompleted, null);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListName"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListName"/> for the description of the path parameter.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String[]&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String[]&gt;.Value"/> property returns an array of file and directory names contained in the specified directory.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync(string path, ExtendedAsyncCompletedEventHandler<string[]> callback, object userState)
        {
            // A null search condition is forwarded as it is to ListNameSync.
            return ListNameAsync(path, null, callback, userState);
        }

        /// <summary>
        /// Asynchronous version of <see cref="IFileSystem.ListName"/> method.
        /// </summary>
        /// <param name="path">Please see <see cref="IFileSystem.ListName"/> for the description of the path parameter.</param>
        /// <param name="userState">A user-supplied object that distinguishes this particular asynchronous request from other requests.</param>
        /// <returns>Returns a <see cref="ExtendedAsyncResult&lt;String[]&gt;"/> object that can be used to track the status of the asynchronous operation. The <see cref="ExtendedAsyncResult&lt;String[]&gt;.Value"/> property returns an array of file and directory names contained in the specified directory.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync(string path, object userState)
        {
            // This routes completion to the ListNameCompleted event.
            return ListNameAsync(path, OnListNameCompleted, userState);
        }
#endregion
    }
}
