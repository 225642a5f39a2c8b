// FileSystem.Operations.cs keeps its registered operations as a list of AsyncOperationEntry.
global using AsyncOperationEntry = ComponentPro.IO.FileSystemOperation;
using System.ComponentModel;

namespace ComponentPro.IO
{
    internal enum FileSystemOperationStage
    {
        Running = 0,
        Aborting = 1,
    }

    /// <summary>
    /// An operation registered with a file system while it transfers; Cancel marks it Aborting and
    /// the transfer loop stops at its next check.
    /// </summary>
    internal class FileSystemOperation
    {
        private readonly AsyncOperation asyncOperation;
        internal volatile FileSystemOperationStage Stage;

        internal FileSystemOperation(AsyncOperation asyncOperation)
        {
            this.asyncOperation = asyncOperation;
        }

        /// <summary>
        /// The user state of the operation, or null when it has none.
        /// </summary>
        internal object UserState
        {
            get { return asyncOperation == null ? null : asyncOperation.UserSuppliedState; }
        }
    }

    /// <summary>
    /// Passed along the transfer loop notifications (FileSystem.RunningLoop and its kin).
    /// </summary>
    internal class ControllingAsyncOpWrapper
    {
    }
}
