using System;

namespace ComponentPro.IO
{
    /// <summary>
    /// Carries the queue state before and after a change.
    /// </summary>
    public class TransferQueueStateChangedEventArgs : EventArgs
    {
        private readonly TransferQueueState oldState;
        private readonly TransferQueueState state;

        internal TransferQueueStateChangedEventArgs(TransferQueueState oldState, TransferQueueState newState)
        {
            this.oldState = oldState;
            state = newState;
        }

        public TransferQueueState OldState { get { return oldState; } }
        public TransferQueueState State { get { return state; } }
    }

    /// <summary>
    /// Carries the item the queue has just finished with.
    /// </summary>
    public class TransferQueueItemProcessedEventArgs : EventArgs
    {
        private readonly ProgressFileItem item;

        internal TransferQueueItemProcessedEventArgs(ProgressFileItem item)
        {
            this.item = item;
        }

        public ProgressFileItem Item { get { return item; } }
    }

    public class RemoteFileSystemStateChangedEventArgs : AsyncEventArgs
    {
        private readonly RemoteFileSystemState oldState;
        private readonly RemoteFileSystemState state;

        /// <summary>
        /// Public form with no AsyncOperation for the handlers to run through.
        /// </summary>
        public RemoteFileSystemStateChangedEventArgs(RemoteFileSystemState oldState, RemoteFileSystemState newState)
            : this(oldState, newState, null)
        {
        }

        // The handlers run on the thread of the operation that changed the state.
        internal RemoteFileSystemStateChangedEventArgs(RemoteFileSystemState oldState, RemoteFileSystemState newState, System.ComponentModel.AsyncOperation asyncOp)
            : base(asyncOp)
        {
            this.oldState = oldState;
            state = newState;
        }

        public RemoteFileSystemState OldState { get { return oldState; } }
        public RemoteFileSystemState State { get { return state; } }
    }
}
