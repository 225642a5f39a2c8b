using System;
using System.ComponentModel;

namespace ComponentPro.IO
{
    /// <summary>
    /// Provides information of current file transfer status.
    /// </summary>
    [Serializable]
    public class FileSystemProgressEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Specifies which file system the <see cref="FileSystemProgressEventArgs"/> issues the event.
        /// </summary>
        /// <remarks>
        /// This variable is similar to the .sender parameter in the progress event. However, this variable is safer.
        /// </remarks>
        internal FileSystem Target;

        /// <summary>
        /// Holds only the bytes from the latest step, not a running total.
        /// </summary>
        private long _lastBytesTransferred;

        private ProgressFileItem _progressFileItem;

        private bool _skip;
        internal bool ComparisonResultInvoked;

        private FileComparisonResult _compareResult;

        private FileSystem _destinationFileSystemByDesign;

        private bool _sourceFilePathChanged;

        private bool _destinationFilePathChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemProgressEventArgs"/> class.
        /// </summary>
        /// <param name="context">An <see cref="AsyncOperation"/> object that manages the lifetime of asynchronous operation..</param>
        /// <param name="state">The current progress.</param>
        /// <param name="bytesTransferred">The bytes transferred.</param>
        /// <param name="bytesSinceLastEvent">The amount of bytes transferred since last event.</param>
        /// <param name="currentProgressFile">The current progress file.</param>
        public FileSystemProgressEventArgs(AsyncOperation context, TransferState state, long bytesTransferred, long bytesSinceLastEvent, ProgressFileItem currentProgressFile)
            : base(context)
        {
            _progressFileItem = currentProgressFile;

            // The constructor writes state, byte counts and timing into the shared
            // ProgressFileItem, so creating an instance has side effects on the file item and its
            // statistics.
            currentProgressFile.State = state;

            // Only a Copying step adds to the overall total; other states pass zero deltas, so the
            // total is not counted twice.
            if (state == TransferState.Copying)
            {
                currentProgressFile.TransferStatistics.TotalBytesTransferred += bytesSinceLastEvent;
            }
            // The absolute position is stored as given, while the running total grows by
            // bytesSinceLastEvent; the two must agree or percentages drift.
            currentProgressFile._BytesTransferred = bytesTransferred;

            _lastBytesTransferred = bytesSinceLastEvent;

            currentProgressFile.SetTransferTime();
        }
        internal FileSystemProgressEventArgs(AsyncOperation context, TransferState state, ProgressFileItem currentProgressFile, FileSystem destinationFileSystemByDesign)
            : this(context, state, 0, 0, currentProgressFile)
        {
            _destinationFileSystemByDesign = destinationFileSystemByDesign;
        }
        internal FileSystemProgressEventArgs(AsyncOperation context, TransferState state, ProgressFileItem currentProgressFile)
            : this(context, state, 0, 0, currentProgressFile)
        {
        }
        /// <summary>
        /// Used for events with no current file: a placeholder item is created only so
        /// TransferStatistics resolves through its owner list.
        /// </summary>
        internal FileSystemProgressEventArgs(AsyncOperation context, TransferState state, FileSystemTransferStatistics stats) 
            : base(context)
        {
            _progressFileItem = new ProgressFileItem();
            _progressFileItem.Owner = new ProgressFileList(stats);
            _progressFileItem.State = state;
        }

        /// <summary>
        /// Gets or sets a comparison result if the file transfer state is <see cref="ComponentPro.IO.TransferState.FileComparing"/>.
        /// </summary>
        /// <value>
        /// The file comparison state result.
        /// </value>
        public FileComparisonResult ComparisonResult
        {
            get { return _compareResult; }
            set
            {
                // Records that a handler assigned a result, even if it is the default value, so
                // callers can tell "not set" from "set to default".
                ComparisonResultInvoked = true;
                _compareResult = value;
            }
        }

        /// <summary>
        /// Gets the estimated remaining time of current file transferring operation.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get { return _progressFileItem.RemainingTime; }
        }

        /// <summary>
        /// Gets the estimated remaining time of the total file transferring operation.
        /// </summary>
        public TimeSpan TotalRemainingTime
        {
            // Overall time left uses the current file's speed applied to the bytes still due
            // across all files.
            get { return ProgressFileItem.GetRemainingTime(this.TransferStatistics.TotalBytes, this.TransferStatistics.TotalBytesTransferred, BytesPerSecond); }
        }

        /// <summary>
        /// Gets the bytes Per second.
        /// </summary>
        public long BytesPerSecond
        {
            get { return _progressFileItem.BytesPerSecond; }
        }

        /// <summary>
        /// Gets the percent value that has been completed in the current file transferring operation.
        /// </summary>
        public float Percentage
        {
            get { return _progressFileItem.Percentage; }
        }

        /// <summary>
        /// Gets the latest bytes that have been transferred to a file.
        /// </summary>
        public long LastBytesTransferred
        {
            get { return _lastBytesTransferred; }
        }

        /// <summary>
        /// Gets bytes that have been transferred to a file.
        /// </summary>
        /// <value>
        /// The bytes transferred.
        /// </value>
        /// <seealso cref="LastBytesTransferred"/>
        public long BytesTransferred
        {
            get { return _progressFileItem.BytesTransferred; }
        }

        /// <summary>
        /// Gets current file transfer state.
        /// </summary>
        /// <value>
        /// The current file transfer state.
        /// </value>
        public TransferState State
        {
            get
            {
                TransferState state = _progressFileItem.State;

                // Target is set by RaiseEvent before each handler call; events not raised through
                // it report the raw state.
                if (Target != null)
                {
                    // Reference comparison: when the source side raised the event the copy is
                    // reported as a download, otherwise as an upload. Only the four copy states
                    // are renamed; every other state passes through.
                    if (Target == this.SourceFileSystem)
                    {
                        switch (state)
                        {
                            case TransferState.StartCopyingFile:
                                return TransferState.StartDownloadingFile;
                            case TransferState.Copying:
                                return TransferState.Downloading;
                            case TransferState.FileCopied:
                                return TransferState.FileDownloaded;
                            case TransferState.FileCopyFailed:
                                return TransferState.FileDownloadFailed;
                        }
                    }
                    else
                    {
                        switch (state)
                        {
                            case TransferState.StartCopyingFile:
                                return TransferState.StartUploadingFile;
                            case TransferState.Copying:
                                return TransferState.Uploading;
                            case TransferState.FileCopied:
                                return TransferState.FileUploaded;
                            case TransferState.FileCopyFailed:
                                return TransferState.FileUploadFailed;
                        }
                    }
                }
                return state;
            }
        }

        /// <summary>
        /// Gets the source file system of the transferring.
        /// </summary>
        /// <value>
        /// The source file system.
        /// </value>
        public FileSystem SourceFileSystem
        {
            get 
            {
                if (_progressFileItem.SourceFileInfo == null)
                    return null;
                else
                    return _progressFileItem.SourceFileInfo.FileSystem; 
            }
        }
        /// <summary>
        /// Gets the destination file system of the transferring.
        /// </summary>
        /// <value>
        /// The destination file system.
        /// </value>
        public FileSystem DestinationFileSystem
        {
            get
            {
                // A destination given when the event was created takes priority over the one taken
                // from the destination file info.
                if (_destinationFileSystemByDesign != null)
                    return _destinationFileSystemByDesign;
                if (_progressFileItem.DestinationFileInfo == null)
                    return null;
                else
                    return _progressFileItem.DestinationFileInfo.FileSystem;
            }
        }

        /// <summary>
        /// Gets or sets the full path of the destination file or directory.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        /// <remarks>
        /// For example, in <see cref="TransferState.FileComparing"/> state, we 
        /// could specify the destination file name to a different file.
        /// </remarks>
        public string DestinationPath
        {
            get
            {
                string path = null;
                FileInfoBase destinationFileInfo = _progressFileItem.DestinationFileInfo;
                if (destinationFileInfo != null)
                    path = destinationFileInfo.FullName;
                return path;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }

                FileInfoBase destinationFileInfo = _progressFileItem.DestinationFileInfo;

                if (destinationFileInfo == null)
                {
                    throw new InvalidOperationException("DestinationPath is not available in this state.");
                }

                // Writes only when the path really changes, so the changed flag is not set by
                // reassigning the same value.
                if (destinationFileInfo.FullName != value)
                {
                    destinationFileInfo.UpdateFullName(value);
                    // Stays set for the life of this event once changed, even if the old path is
                    // later restored.
                    _destinationFilePathChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets the destination file information.
        /// </summary>
        /// <value>The destination file information.</value>
        public FileInfoBase DestinationFileInfo
        {
            get
            {
                return _progressFileItem.DestinationFileInfo;
            }
        }
        /// <summary>
        /// Gets or sets the full path of the source file or directory.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        /// <remarks>
        /// For example, in <see cref="TransferState.FileComparing"/> state, we 
        /// could specify the source file name to a different file.
        /// </remarks>
        public string SourcePath
        {
            get
            {
                string path = null;
                FileInfoBase sourceFileInfo = _progressFileItem.SourceFileInfo;
                if (sourceFileInfo != null)
                    path = sourceFileInfo.FullName;
                return path;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }

                FileInfoBase sourceFileInfo = _progressFileItem.SourceFileInfo;

                if (sourceFileInfo == null)
                {
                    throw new InvalidOperationException("SourcePath is not available in this state.");
                }

                if (sourceFileInfo.FullName != value)
                {
                    sourceFileInfo.UpdateFullName(value);
                    
                    _sourceFilePathChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets the source file information.
        /// </summary>
        /// <value>The source file information.</value>
        public FileInfoBase SourceFileInfo
        {
            get { return _progressFileItem.SourceFileInfo; }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="SourcePath"/> has been set with new value.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the <see cref="SourcePath"/> was changed; otherwise, <c>false</c>.
        /// </value>
        public bool SourcePathChanged
        {
            get { return _sourceFilePathChanged; }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="DestinationPath"/> has been set with new value.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the <see cref="DestinationPath"/> was changed; otherwise, <c>false</c>.
        /// </value>
        public bool DestinationPathChanged
        {
            get { return _destinationFilePathChanged; }
        }

        /// <summary>
        /// Gets the local file information in the current progress file transfer.
        /// </summary>
        /// <value>The local file information.</value>
        public FileInfoBase LocalFileInfo
        {
            get
            {
                // The source counts as local only when its file system has both feature flags;
                // otherwise the destination is treated as local.
                if (SourceFileSystem != null 
                    && (SourceFileSystem.FileSystemFeatures & (FileSystemFeatures.DiskFileSystemCompatible | FileSystemFeatures.SameSystemFileCopy)) 
                    == (FileSystemFeatures.DiskFileSystemCompatible | FileSystemFeatures.SameSystemFileCopy))
                {
                    return this.SourceFileInfo;
                }
                else
                {
                    return this.DestinationFileInfo;
                }
            }
        }

        /// <summary>
        /// Gets the remote file information in the current progress file transfer.
        /// </summary>
        /// <value>The remote file information.</value>
        public FileInfoBase RemoteFileInfo
        {
            get
            {
                // Reference equality with the local info decides the side; if both infos are null,
                // local is taken to be the source.
                if (this.LocalFileInfo == this.SourceFileInfo)
                {
                    return this.DestinationFileInfo;
                }
                else
                {
                    return this.SourceFileInfo;
                }
            }
        }

        /// <summary>
        /// Gets the local path in the current progress file transfer.
        /// </summary>
        /// <value>The local path.</value>
        public string LocalPath
        {
            get
            {
                if (this.LocalFileInfo == this.SourceFileInfo)
                {
                    return this.SourcePath;
                }
                else
                {
                    return this.DestinationPath;
                }
            }
            // Routes to SourcePath or DestinationPath, so the same null, empty and
            // missing-file-info exceptions apply.
            set
            {
                if (this.LocalFileInfo == this.SourceFileInfo)
                {
                    this.SourcePath = value;
                }
                else
                {
                    this.DestinationPath = value;
                }
            }
        }

        /// <summary>
        /// Gets the remote path in the current progress file transfer.
        /// </summary>
        /// <value>The remote path.</value>
        public string RemotePath
        {
            get
            {
                if (this.LocalFileInfo == this.SourceFileInfo)
                {
                    return this.DestinationPath;
                }
                else
                {
                    return this.SourcePath;
                }
            }
            set
            {
                if (this.LocalFileInfo == this.SourceFileInfo)
                {
                    this.DestinationPath = value;
                }
                else
                {
                    this.SourcePath = value;
                }
            }
        }
        /// <summary>
        /// Gets the source offset where to start the data transfer.
        /// </summary>
        /// <value>
        /// The source offset.
        /// </value>
        public long SourceOffset
        {
            get { return _progressFileItem.SourceOffset; }
        }

        /// <summary>
        /// Gets the destination offset where to start the data transfer.
        /// </summary>
        /// <value>
        /// The destination offset.
        /// </value>
        public long DestinationOffset
        {
            get { return _progressFileItem.DestinationOffset; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to skip current file.
        /// </summary>
        /// <value>
        /// <c>true</c> if the current file will be skipped; otherwise, <c>false</c>. The default value is <c>false</c>.
        /// </value>
        /// <remarks>
        /// If <c>true</c>, the current file will be skipped.
        /// </remarks>
        public bool Skip
        {
            get
            {
                return _skip;
            }
            set
            {
                _skip = value;
            }
        }
        /// <summary>
        /// Gets size of current file.
        /// </summary>
        public long Length
        {
            get { return _progressFileItem.Length; }
        }

        /// <summary>
        /// Gets transferring statistics for all files and directories..
        /// </summary>
        /// <value>
        /// The transfer statistics object.
        /// </value>
        public FileSystemTransferStatistics TransferStatistics
        {
            // Statistics belong to the owning file list and are shared across all events of one
            // transfer.
            get { return _progressFileItem.Owner._TransferStatistics; }
        }

        /// <summary>
        /// Gets current progress file information.
        /// </summary>
        /// <value>
        /// The current progress file item.
        /// </value>
        public ProgressFileItem CurrentProgressFileItem
        {
            get { return _progressFileItem; }
        }

        /// <summary>
        /// Gets total size of all files.
        /// </summary>
        public long TotalSize
        {
            get { return this.TransferStatistics.TotalBytes; }
        }
        /// <summary>
        /// Gets total bytes transferred in all files transferred.
        /// </summary>
        public long TotalBytesTransferred
        {
            get { return this.TransferStatistics.TotalBytesTransferred; }
        }
        /// <summary>
        /// Gets total file count.
        /// </summary>
        public int TotalFiles
        {
            get { return this.TransferStatistics.TotalFiles; }
        }

        /// <summary>
        /// Gets the number of files have been transferred.
        /// </summary>
        public int FilesTransferred
        {
            get { return this.TransferStatistics.FilesProcessed; }
        }

        /// <summary>
        /// Gets the number of files skipped.
        /// </summary>
        public int FilesSkipped
        {
            get { return this.TransferStatistics.FilesSkipped; }
        }

        /// <summary>
        /// Gets total directories count.
        /// </summary>
        public int TotalDirectories
        {
            get { return this.TransferStatistics.TotalDirectories; }
        }

        /// <summary>
        /// Gets the number of directories have been transferred.
        /// </summary>
        public int DirectoriesTransferred
        {
            get { return this.TransferStatistics.DirectoriesProcessed; }
        }

        /// <summary>
        /// Gets the number of directories skipped.
        /// </summary>
        public int DirectoriesSkipped
        {
            get { return this.TransferStatistics.DirectoriesSkipped; }
        }

        /// <summary>
        /// Gets the total bytes transfer skipped.
        /// </summary>
        public long TotalBytesSkipped
        {
            get { return this.TransferStatistics.TotalBytesSkipped; }
        }

        /// <summary>
        /// Gets percent value of all files that have been transferred.
        /// </summary>
        public float TotalPercentage
        {
            get { return this.TransferStatistics.TotalPercentage; }
        }

        /// <summary>
        /// Raise progress event to all necessary file systems.
        /// </summary>
        /// <param name="e">The event's args.</param>
        public static void RaiseEvent(FileSystemProgressEventArgs e)
        {
            RaiseEvent(e, e.SourceFileSystem, e.DestinationFileSystem);
        }
        /// <summary>
        /// Handlers run in order: source first, then destination. The same args object is given to
        /// both, so a Skip or path set by the source handler is visible to the destination handler.
        /// </summary>
        internal static void RaiseEvent(FileSystemProgressEventArgs e, FileSystem sourceFileSystem, FileSystem destinationFileSystem)
        {
            if (sourceFileSystem != null)
            {
                e.Target = sourceFileSystem;
                sourceFileSystem.OnProgress(e);
            }
            // When source and destination are the same file system it is notified once, as the
            // source.
            if (destinationFileSystem != null && destinationFileSystem != sourceFileSystem)
            {
                e.Target = destinationFileSystem;
                destinationFileSystem.OnProgress(e);
            }

            // Runs after both handlers, with Target left at the last side notified. If both file
            // systems are null, Target keeps whatever it held before.
            e.TransferStatistics.ProcessChangedPath(e.Target, e);
        }
    }
}
