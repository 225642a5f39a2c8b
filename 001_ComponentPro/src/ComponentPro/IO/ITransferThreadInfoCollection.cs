/*
 * An indexed, enumerable set of transfer thread records, with members to pause, resume, stop or
 * wait on them as a group.
 */
namespace ComponentPro.IO
{
    public interface ITransferThreadInfoCollection : System.Collections.Generic.IEnumerable<TransferThreadInfo>, System.Collections.IEnumerable
    {
        TransferThreadInfo this[int index] { get; }
        int Count { get; }
        void PauseAll();
        void ResumeAll();
        void StopAll();
        void WaitAll(bool waitForCompletion);
    }
}
