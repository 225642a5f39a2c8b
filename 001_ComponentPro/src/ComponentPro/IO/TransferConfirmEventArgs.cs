using System;
using System.ComponentModel;

namespace ComponentPro.IO
{
    /// <summary>
    /// Asks the handlers of the TransferConfirm event how to go on when a transfer meets an
    /// existing file, a symlink, an invalid name or an error.
    /// </summary>
    public class TransferConfirmEventArgs : AsyncEventArgs
    {
        private readonly string _message;
        private readonly ProgressFileItem _item;
        private readonly FileSystem _sourceFileSystem;
        private readonly FileInfoBase _sourceFileInfo;
        private readonly FileSystem _destinationFileSystem;
        private readonly FileInfoBase _destinationFileInfo;
        private readonly TransferConfirmNextActions _possibleNextActions;
        private readonly Exception _exception;
        private readonly TransferConfirmReason _confirmReason;
        private TransferConfirmNextActions _nextAction;
        private string _newName;

        /// <summary>
        /// nextAction is the answer used when no handler sets NextAction or NewName.
        /// </summary>
        internal TransferConfirmEventArgs(AsyncOperation asyncOp, string message, ProgressFileItem item,
            FileSystem sourceFileSystem, FileInfoBase sourceFileInfo, FileSystem destinationFileSystem, FileInfoBase destinationFileInfo,
            TransferConfirmNextActions nextAction, TransferConfirmNextActions possibleNextActions, Exception exception, TransferConfirmReason confirmReason)
            : base(asyncOp)
        {
            _message = message;
            _item = item;
            _sourceFileSystem = sourceFileSystem;
            _sourceFileInfo = sourceFileInfo;
            _destinationFileSystem = destinationFileSystem;
            _destinationFileInfo = destinationFileInfo;
            _nextAction = nextAction;
            _possibleNextActions = possibleNextActions;
            _exception = exception;
            _confirmReason = confirmReason;
        }

        /// <summary>
        /// Every property except NextAction and NewName is fixed when the event is created.
        /// </summary>
        public string Message { get { return _message; } }
        public ProgressFileItem CurrentProgressFileItem { get { return _item; } }
        public FileSystem SourceFileSystem { get { return _sourceFileSystem; } }
        public FileInfoBase SourceFileInfo { get { return _sourceFileInfo; } }
        public FileSystem DestinationFileSystem { get { return _destinationFileSystem; } }
        public FileInfoBase DestinationFileInfo { get { return _destinationFileInfo; } }
        public TransferConfirmNextActions PossibleNextActions { get { return _possibleNextActions; } }
        public Exception Exception { get { return _exception; } }
        public TransferConfirmReason ConfirmReason { get { return _confirmReason; } }

        public bool IsNextActionPossible(TransferConfirmNextActions action)
        {
            // True only when every flag in action is among the possible actions. A value of
            // several allowed flags also passes, and 0 always passes.
            return (_possibleNextActions & action) == action;
        }

        /// <summary>
        /// The action to take; only one of the possible actions can be chosen.
        /// </summary>
        public TransferConfirmNextActions NextAction
        {
            get { return _nextAction; }
            set
            {
                // A refused action throws ArgumentException, and the action chosen earlier stays
                // in place.
                if (!IsNextActionPossible(value))
                    throw new ArgumentException(string.Format("Next action '{0}' is not allowed here.", value), "value");
                _nextAction = value;
            }
        }

        /// <summary>
        /// The new name of the item when NextAction is Rename.
        /// </summary>
        public string NewName
        {
            get { return _newName; }
            set
            {
                // Null and empty names both throw ArgumentNullException.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("value");
                _newName = value;
                // Setting a name selects Rename directly, without the possible-actions check that
                // the NextAction setter makes.
                _nextAction = TransferConfirmNextActions.Rename;
            }
        }

        // Raises the event on the source, then the destination file system, then the item's statistics.
        internal static void RaiseEvent(TransferConfirmEventArgs e)
        {
            if (e._sourceFileSystem != null)
                e._sourceFileSystem.OnTransferConfirm(e);
            // When source and destination are the same file system, it gets the event once, not
            // twice.
            if (e._destinationFileSystem != null && e._destinationFileSystem != e._sourceFileSystem)
                e._destinationFileSystem.OnTransferConfirm(e);
            // The statistics handler always receives the source file system as sender, even when
            // it is null.
            if (e._item != null && e._item.TransferStatistics != null)
                e._item.TransferStatistics.OnTransferConfirm(e._sourceFileSystem, e);
        }
    }
}
