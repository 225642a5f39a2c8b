using System;
using System.IO;
using System.Threading;

namespace ComponentPro.IO
{
    /// <summary>
    /// A node of the transfer tree: one file or directory of a multi-file operation, with its
    /// source and destination, its progress and its place among its parent's children.
    /// </summary>
    public class ProgressFileItem
    {
        private FileInfoBase _sourceFileInfo;
        private FileInfoBase _destinationFileInfo;
        internal ProgressFileList Owner;
        private ProgressFileItem _parent;
        internal ProgressFileItem FirstChild;
        internal ProgressFileItem NextSibling;
        internal int ChildrenCount;
        private volatile TransferState _state;
        internal Stream SourceStream;
        internal Stream DestinationStream;
        internal long SourceOffset;
        internal long DestinationOffset;
        internal long _BytesTransferred;
        private Exception _error;
        internal FileSystemOperation FileSystemOperation;
        internal DateTime Started;
        internal DateTime Ended;
        internal int tickCountMark;
        internal int secondDiff;
        private long _bytesPerSecond;
        private long _bytesAtMark;
        internal bool IsTopLevel;
        internal FileOverwriteMode? FileOverwriteMode;
        internal int Priority;

        // Explicit length to copy; -1 copies to the end of the source, -2 marks the root item.
        internal long c_V1K = -1;
        // Children found when the directory was listed (before filtering).
        internal int c_H1K = -1;
        // Children processed and children skipped so far.
        internal int c_V9K;
        internal int c_H8K;
        // Children a synchronization deleted; the directory itself goes once all are gone.
        internal int deletedChildCount;
        // Set once the directory's structure is built (or its building gave up).
        internal ManualResetEvent c_K1K = new ManualResetEvent(false);
        // Lock held while the item is browsed.
        internal readonly object c_KFM = new object();

        internal ProgressFileItem()
        {
        }

        internal ProgressFileItem(FileInfoBase sourceFileInfo, ProgressFileItem parent, bool isTopLevel)
        {
            _sourceFileInfo = sourceFileInfo;
            _parent = parent;
            IsTopLevel = isTopLevel;
            if (parent != null)
            {
                Owner = parent.Owner;
                if (parent.FirstChild == null)
                    parent.FirstChild = this;
            }
        }

        public FileInfoBase SourceFileInfo
        {
            get { return _sourceFileInfo; }
            internal set { _sourceFileInfo = value; }
        }

        public FileInfoBase DestinationFileInfo
        {
            get { return _destinationFileInfo; }
            internal set { _destinationFileInfo = value; }
        }

        public ProgressFileItem Parent
        {
            get { return _parent; }
        }

        public TransferState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public Exception Error
        {
            get { return _error; }
            internal set { _error = value; }
        }

        public FileSystemTransferStatistics TransferStatistics
        {
            get { return Owner == null ? null : Owner._TransferStatistics; }
        }

        /// <summary>
        /// Bytes to copy: the explicit length, else what the source has past the source offset
        /// (-1 when the source length is unknown).
        /// </summary>
        public long Length
        {
            get
            {
                if (c_V1K >= 0)
                    return c_V1K;
                if (_sourceFileInfo == null)
                    return -1;
                long length = _sourceFileInfo.Length;
                if (length < 0)
                    return -1;
                return SourceOffset > 0 ? Math.Max(0, length - SourceOffset) : length;
            }
        }

        public long BytesTransferred
        {
            get { return _BytesTransferred; }
            internal set { _BytesTransferred = value; }
        }

        public long BytesPerSecond
        {
            get { return _bytesPerSecond; }
        }

        public float Percentage
        {
            get
            {
                long length = Length;
                if (length <= 0)
                    return _state == TransferState.FileCopied ? 100 : 0;
                float percentage = _BytesTransferred * 100f / length;
                return percentage > 100 ? 100 : percentage;
            }
        }

        public TimeSpan RemainingTime
        {
            get { return GetRemainingTime(Length, _BytesTransferred, _bytesPerSecond); }
        }

        internal static TimeSpan GetRemainingTime(long total, long done, long bytesPerSecond)
        {
            if (bytesPerSecond <= 0 || total < 0 || done >= total)
                return TimeSpan.Zero;
            return TimeSpan.FromSeconds((double)(total - done) / bytesPerSecond);
        }

        // Updates the speed once per FileSystem.BytesPerSecondUpdateInterval.
        internal void SetTransferTime()
        {
            int now = Environment.TickCount;
            if (tickCountMark == 0)
            {
                tickCountMark = now;
                _bytesAtMark = _BytesTransferred;
                return;
            }
            int elapsed = now - tickCountMark;
            if (elapsed >= FileSystem.BytesPerSecondUpdateInterval)
            {
                _bytesPerSecond = (_BytesTransferred - _bytesAtMark) * 1000 / elapsed;
                tickCountMark = now;
                _bytesAtMark = _BytesTransferred;
                secondDiff += elapsed;
            }
        }

        /// <summary>
        /// Throws when the operation of this item, or either file system, is being canceled.
        /// </summary>
        internal bool CheckForCancellation()
        {
            if (FileSystemOperation != null && FileSystemOperation.Stage != FileSystemOperationStage.Running)
                throw new FileSystemOperationCanceledException("The operation was canceled.", this);
            FileSystem src = _sourceFileInfo == null ? null : _sourceFileInfo.FileSystem;
            FileSystem dest = _destinationFileInfo == null ? null : _destinationFileInfo.FileSystem;
            if (src != null && src.IsAborted() || dest != null && dest.IsAborted())
                throw new FileSystemOperationCanceledException("The operation was canceled.", this);
            return false;
        }

        // The operation of a transfer a file system runs itself; Cancel stops the item through it.
        internal TransferContext Context
        {
            get { return FileSystemOperation as TransferContext; }
            set { FileSystemOperation = value; }
        }

        internal int childCount
        {
            get { return ChildrenCount; }
        }

        // Position of the item in its list.
        internal int c_ZZK
        {
            get { return Owner == null ? -1 : Owner.IndexOf(this); }
        }

        public override string ToString()
        {
            return _sourceFileInfo != null ? _sourceFileInfo.FullName : (_destinationFileInfo != null ? _destinationFileInfo.FullName : base.ToString());
        }
    }
}
