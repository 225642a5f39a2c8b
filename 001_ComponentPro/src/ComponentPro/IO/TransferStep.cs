// One step of a multi-file operation goes by several names in the code.
global using FileOperationControl = ComponentPro.IO.TransferStep;
global using TransferConfirmAction = ComponentPro.IO.TransferStep.Result;
global using c_T3K = ComponentPro.IO.TransferStep;
global using c_W2K = ComponentPro.IO.DeleteItemHandler;
global using DeleteFileOperation = ComponentPro.IO.DeleteItemHandler;
global using DeleteDirectoryOperation = ComponentPro.IO.DeleteEmptyDirectoryHandler;
global using CreateDirectoryOperation = ComponentPro.IO.DirectoryOperation;
using System.ComponentModel;

namespace ComponentPro.IO
{
    /// <summary>
    /// One operation on one item (delete a file, create a directory, ...), run by
    /// FileSystem.ExecuteStep with its progress events and its confirmation on failure.
    /// </summary>
    public class TransferStep
    {
        /// <summary>
        /// Steps return Notify after doing their work, and TransferCompleted when nothing was
        /// needed, as for a directory that already exists.
        /// </summary>
        public enum Result
        {
            TransferCompleted,
            Skipped,
            Notify
        }

        internal ProgressFileItem item;
        internal AsyncOperation asyncOperation;
        internal FileSystem fileSystem;
        internal string filePath;
        // Whether filePath (or the item's path used in its place) is on the item's source side.
        internal bool isSourcePath;
        internal TransferState startState;
        internal TransferState endState;
        internal TransferState errorState;
        internal TransferConfirmReason confirmReason;
        internal FileSystemExceptionStatus errorCode;
        /// <summary>
        /// Every subclass shown here passes 0.
        /// </summary>
        internal TransferConfirmNextActions extraActions;

        internal TransferStep(string path, bool isSourcePath, AsyncOperation asyncOp, FileSystem fileSystem, ProgressFileItem item,
            TransferConfirmNextActions extraActions, TransferState startState, TransferState endState, TransferState errorState,
            TransferConfirmReason confirmReason, FileSystemExceptionStatus errorCode)
        {
            this.filePath = path;
            this.isSourcePath = isSourcePath;
            this.asyncOperation = asyncOp;
            this.fileSystem = fileSystem;
            this.item = item;
            this.extraActions = extraActions;
            this.startState = startState;
            this.endState = endState;
            this.errorState = errorState;
            this.confirmReason = confirmReason;
            this.errorCode = errorCode;
        }

        // Whether the step restores the source's file properties on the item it works on.
        internal bool restoreFileProperties;

        // A step given a file info instead of a path works on the info's path.
        internal TransferStep(string path, FileInfoBase fileInfo, bool isSourcePath, bool restoreFileProperties, AsyncOperation asyncOp,
            FileSystem fileSystem, ProgressFileItem item, TransferConfirmNextActions extraActions, TransferState startState,
            TransferState endState, TransferState errorState, TransferConfirmReason confirmReason, FileSystemExceptionStatus errorCode)
            : this(path ?? (fileInfo == null ? null : fileInfo.FullName), isSourcePath, asyncOp, fileSystem, item, extraActions,
                startState, endState, errorState, confirmReason, errorCode)
        {
            this.restoreFileProperties = restoreFileProperties;
        }

        // The item the step works on next; its path replaces any path given before.
        internal ProgressFileItem c_F4K
        {
            get { return item; }
            set
            {
                item = value;
                filePath = ItemInfo == null ? null : ItemInfo.FullName;
            }
        }

        internal AsyncOperation operation
        {
            get { return asyncOperation; }
        }

        internal FileInfoBase ItemInfo
        {
            get { return item == null ? null : (isSourcePath ? item.SourceFileInfo : item.DestinationFileInfo); }
        }

        internal string Path
        {
            get
            {
                // An explicit path always wins over the item's own path.
                if (filePath != null)
                    return filePath;
                FileInfoBase info = ItemInfo;
                return info == null ? null : info.FullName;
            }
        }

        internal Result Execute()
        {
            return DoTransfer();
        }

        public virtual Result DoTransfer()
        {
            // The base step does nothing and reports completion.
            return Result.TransferCompleted;
        }

        internal virtual string GetErrorMessage()
        {
            return string.Format("Unable to process item '{0}'.", Path);
        }

        internal FileInfoBase CreateFileInfo(bool isSource)
        {
            string path = Path;
            // Returns null when asked for the other side, or when there is no path or file system.
            if (isSource != isSourcePath || path == null || fileSystem == null)
                return null;
            FileInfoBase info = ItemInfo;
            // A step with no item info is treated as working on a file.
            return fileSystem.CreateFileInfo(path, info == null || info.IsFile);
        }

        internal void Rename(string newName)
        {
            // With an item, the rename goes through the item, so the step and the item keep the
            // same path.
            if (item != null && ItemInfo != null)
            {
                FileSystem.ChangeProgressFileItemPath(item, isSourcePath, newName);
                filePath = ItemInfo.FullName;
            }
            else if (!fileSystem.IsPathRooted(newName))
                filePath = fileSystem.CombinePath(fileSystem.GetDirectoryName(filePath), newName);
            else
                filePath = newName;
        }

        /// <summary>
        /// Only the side this step works on is taken. A path for the other side is ignored.
        /// </summary>
        internal void SetSourcePath(string path)
        {
            if (isSourcePath)
                filePath = path;
        }

        internal void SetDestinationPath(string path)
        {
            if (!isSourcePath)
                filePath = path;
        }

        /// <summary>
        /// The same exception instance is returned, filled with the item's source and destination
        /// info.
        /// </summary>
        internal System.Exception WrapException(FileSystemException exception)
        {
            if (item != null)
            {
                exception.SourceItem = item.SourceFileInfo;
                exception.DestinationItem = item.DestinationFileInfo;
            }
            return exception;
        }
    }

    /// <summary>
    /// Deletes a file.
    /// </summary>
    internal class DeleteItemHandler : TransferStep
    {
        internal DeleteItemHandler(string path, bool isSourcePath, AsyncOperation asyncOp, FileSystem fileSystem, ProgressFileItem item)
            : base(path, isSourcePath, asyncOp, fileSystem, item, 0, TransferState.DeletingFile, TransferState.FileDeleted,
                TransferState.FileDeletionFailed, TransferConfirmReason.FileDeletionFailed, FileSystemExceptionStatus.CannotDeleteFile)
        {
        }

        public override Result DoTransfer()
        {
            fileSystem.DeleteFileSync(Path, item, asyncOperation);
            return Result.Notify;
        }

        internal override string GetErrorMessage()
        {
            return string.Format("Unable to delete file '{0}'.", Path);
        }
    }

    /// <summary>
    /// Deletes a directory that is empty, or, when recursive, a whole directory.
    /// </summary>
    internal class DeleteEmptyDirectoryHandler : TransferStep
    {
        private readonly bool recursive;

        internal DeleteEmptyDirectoryHandler(string path, bool isSourcePath, AsyncOperation asyncOp, FileSystem fileSystem, ProgressFileItem item, bool recursive)
            : base(path, isSourcePath, asyncOp, fileSystem, item, 0, TransferState.DeletingDirectory, TransferState.DirectoryDeleted,
                TransferState.DirectoryDeletionFailed, TransferConfirmReason.EmptyDirectoryDeletionFailed, FileSystemExceptionStatus.CannotDeleteDirectory)
        {
            this.recursive = recursive;
        }

        public override Result DoTransfer()
        {
            if (recursive)
                fileSystem.DeleteDirectory(Path, true);
            else
                fileSystem.DeleteDirectorySync(Path, item, asyncOperation);
            return Result.Notify;
        }

        internal override string GetErrorMessage()
        {
            return string.Format("Unable to delete directory '{0}'.", Path);
        }
    }

    /// <summary>
    /// Creates a directory.
    /// </summary>
    internal class DirectoryOperation : TransferStep
    {
        internal enum OperationKind
        {
            Create
        }

        internal enum Mode
        {
            Default
        }

        internal DirectoryOperation(string path, bool isSourcePath, AsyncOperation asyncOp, FileSystem fileSystem, ProgressFileItem item, Mode mode)
            : this(path, isSourcePath, asyncOp, fileSystem, item, OperationKind.Create)
        {
        }

        internal DirectoryOperation(string path, bool isSourcePath, AsyncOperation asyncOp, FileSystem fileSystem, ProgressFileItem item, OperationKind kind)
            : base(path, isSourcePath, asyncOp, fileSystem, item, 0, TransferState.CreatingDirectory, TransferState.DirectoryCreated,
                TransferState.DirectoryCreationFailed, TransferConfirmReason.DirectoryCreationFailed, FileSystemExceptionStatus.CannotCreateDirectory)
        {
        }

        public override Result DoTransfer()
        {
            // An existing directory counts as done. It is not created again and no Notify is
            // returned.
            if (fileSystem.DirectoryExistsSync(Path, asyncOperation))
                return Result.TransferCompleted;
            fileSystem.CreateDirectorySync(Path, item, asyncOperation);
            return Result.Notify;
        }

        internal override string GetErrorMessage()
        {
            return string.Format("Unable to create directory '{0}'.", Path);
        }
    }

    /// <summary>
    /// Creates an empty file or directory on one side of a transfer.
    /// </summary>
    internal class NewFileInfo : TransferStep
    {
        internal enum TransferType
        {
            CreateEmptyFileOrDirectory
        }

        /// <summary>
        /// A file uses the directory-creation states, reason and error code as well.
        /// </summary>
        internal NewFileInfo(string path, bool isSourcePath, AsyncOperation asyncOp, FileSystem fileSystem, ProgressFileItem item, TransferType type)
            : base(path, isSourcePath, asyncOp, fileSystem, item, 0, TransferState.CreatingDirectory, TransferState.DirectoryCreated,
                TransferState.DirectoryCreationFailed, TransferConfirmReason.DirectoryCreationFailed, FileSystemExceptionStatus.CannotCreateDirectory)
        {
        }

        public override Result DoTransfer()
        {
            FileInfoBase info = ItemInfo;
            // Opening the stream at offset 0 and closing it at once leaves an empty file. A null
            // info is handled as a directory.
            if (info != null && info.IsFile)
            {
                using (fileSystem.GetStreamForWriting(info, 0, asyncOperation))
                {
                }
                return Result.Notify;
            }
            // Creates the missing parent directories along with the directory itself.
            fileSystem.EnsuresDirectoryCreatedSync(Path, null, asyncOperation);
            return Result.Notify;
        }

        internal override string GetErrorMessage()
        {
            return string.Format("Unable to create '{0}'.", Path);
        }
    }
}
