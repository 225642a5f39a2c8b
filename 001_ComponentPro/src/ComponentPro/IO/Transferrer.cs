// What a transfer does when the destination file exists.
global using FileExistsAction = ComponentPro.IO.FileOverwriteMode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ComponentPro.Diagnostics;

namespace ComponentPro.IO
{
    /// <summary>
    /// Runs the items of a file list on a set of worker threads; base of TransferQueue and of
    /// FileSystem's multi-file transferrer.
    /// </summary>
    public class Transferrer : IDisposable
    {
        /// <summary>
        /// The state of one multi-file operation: its statistics, options, file systems and paths.
        /// </summary>
        internal class c_L6K
        {
            /// <summary>
            /// The statistics whose FileList every worker draws its items from; a new session
            /// starts with its own empty statistics.
            /// </summary>
            internal FileSystemTransferStatistics c_U9K;
            /// <summary>
            /// Options of the running operation; ProcessItem takes the overwrite mode from them
            /// when they are TransferOptions.
            /// </summary>
            internal MultiFileOperationOptions c_AGE;
            /// <summary>
            /// Handed to TransferProducer.TransferItem with each item.
            /// </summary>
            internal AsyncOperation c_GA;
            internal FileSystem c_O9K;
            /// <summary>
            /// Destination file system; when it is null, paths are built with the source file
            /// system's separators.
            /// </summary>
            internal FileSystem c_QCM;
            internal string c_F1K;
            internal string c_B0K;
            internal string c_B2K;
            internal string c_RCM;
            internal bool c_S0K;
            internal string c_T0K;
            internal string c_WCM;
            /// <summary>
            /// The worker threads of the operation; every thread method of Transferrer acts on this
            /// one collection.
            /// </summary>
            internal ThreadInfoCollection c_VPK = new ThreadInfoCollection();
            internal bool c_UQM;
            internal bool c_QDM;

            internal c_L6K(FileSystem sourceFileSystem)
            {
                c_O9K = sourceFileSystem;
                c_U9K = new FileSystemTransferStatistics();
            }

            /// <summary>
            /// Readable aliases over the fields above, so a write through either name is seen
            /// through both.
            /// </summary>
            internal FileSystemTransferStatistics statistics { get { return c_U9K; } set { c_U9K = value; } }
            internal MultiFileOperationOptions options { get { return c_AGE; } set { c_AGE = value; } }
            internal AsyncOperation asyncOperation { get { return c_GA; } set { c_GA = value; } }
            internal FileSystem sourceFileSystem { get { return c_O9K; } set { c_O9K = value; } }
            internal string sourcePath { get { return c_F1K; } set { c_F1K = value; } }
            internal string basePath { get { return c_B0K; } set { c_B0K = value; } }

            // Separators of the destination paths built from source names.
            internal char[] c_OCM
            {
                get { return c_DCM(c_O9K, c_QCM); }
            }

            /// <summary>
            /// Destination separators win; the source's are used only when destination is null, and
            /// then sourceFileSystem must not be null.
            /// </summary>
            internal static char[] c_DCM(FileSystem sourceFileSystem, FileSystem destinationFileSystem)
            {
                return destinationFileSystem != null ? destinationFileSystem.DirectorySeparators : sourceFileSystem.DirectorySeparators;
            }
        }

        // The session under its readable name.
        internal sealed class TransferSession : c_L6K
        {
            internal TransferSession(FileSystem sourceFileSystem)
                : base(sourceFileSystem)
            {
            }
        }

        // Ties the statistics of a synchronization run to the synchronizer that started it.
        internal sealed class SynchronizerEventSink
        {
            internal readonly ComponentPro.IO.Synchronization.Synchronizer Owner;

            internal SynchronizerEventSink(ComponentPro.IO.Synchronization.Synchronizer owner)
            {
                Owner = owner;
            }
        }

        internal sealed class ThreadInfoCollection : ITransferThreadInfoCollection
        {
            /// <summary>
            /// Every access locks this list, so threads can be added or removed while others read
            /// it.
            /// </summary>
            private readonly List<TransferThreadInfo> threads = new List<TransferThreadInfo>();

            public TransferThreadInfo this[int index] { get { lock (threads) return threads[index]; } }
            public int Count { get { lock (threads) return threads.Count; } }

            internal void Add(TransferThreadInfo threadInfo) { lock (threads) threads.Add(threadInfo); }
            internal void RemoveAt(int index) { lock (threads) threads.RemoveAt(index); }

            /// <summary>
            /// A copy, so the loops below call into each thread without holding the list lock and
            /// are not disturbed by adds or removals meanwhile.
            /// </summary>
            private TransferThreadInfo[] Snapshot() { lock (threads) return threads.ToArray(); }

            /// <summary>
            /// Work sees Pausing and calls c_FQM, which parks the thread until it is signalled.
            /// </summary>
            public void PauseAll() { PauseAll(TransferThreadState.Pausing); }

            internal void PauseAll(TransferThreadState state)
            {
                foreach (TransferThreadInfo threadInfo in Snapshot())
                    threadInfo.c_NRM(state);
            }

            public void ResumeAll()
            {
                foreach (TransferThreadInfo threadInfo in Snapshot())
                {
                    // A thread that ended while a resume marked it running is started again. Under the
                    // lock Resume holds, so a thread another resume is just starting is left alone.
                    lock (threadInfo)
                        if (threadInfo.Thread != null && !threadInfo.Thread.IsAlive && threadInfo.State != TransferThreadState.Stopped)
                            threadInfo.State = TransferThreadState.Stopped;
                    threadInfo.Resume();
                }
            }

            public void StopAll()
            {
                foreach (TransferThreadInfo threadInfo in Snapshot())
                    threadInfo.Stop();
            }

            public void WaitAll(bool waitForCompletion)
            {
                // With waitForCompletion true, a thread counts as done only when Stopped or Idle;
                // false adds Paused, so a paused thread also ends the wait.
                TransferThreadState done = TransferThreadState.Stopped | TransferThreadState.Idle | (waitForCompletion ? 0 : TransferThreadState.Paused);
                // Polls each thread every 20 ms with no time limit, so this blocks until every
                // thread from the snapshot reaches a done state.
                foreach (TransferThreadInfo threadInfo in Snapshot())
                    while ((threadInfo.State & done) == 0)
                        Thread.Sleep(20);
            }

            public IEnumerator<TransferThreadInfo> GetEnumerator() { return ((IEnumerable<TransferThreadInfo>)Snapshot()).GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        /// <summary>
        /// The shared instance behind Instance, built with no trace source and no worker threads.
        /// </summary>
        private static readonly Transferrer instance = new Transferrer(null, 0, false);
        /// <summary>
        /// The session this transferrer runs; it starts with no source file system until a caller
        /// fills it in.
        /// </summary>
        internal c_L6K c_LCM;
        internal ITraceSource c_NHE;
        /// <summary>
        /// Grows by the count passed to each c_ECM call.
        /// </summary>
        internal int c_KRM;
        /// <summary>
        /// Overwrite mode used when neither the item nor TransferOptions gives one.
        /// </summary>
        internal FileOverwriteMode fileExistsAction = FileOverwriteMode.Overwrite;
        private readonly bool waitForCompletion;

        public event EventHandler<TransferQueueItemProcessedEventArgs> ItemProcessed;

        internal Transferrer(ITraceSource traceSource, int threads, bool waitForCompletion)
        {
            c_NHE = traceSource;
            this.waitForCompletion = waitForCompletion;
            c_LCM = new c_L6K(null);
        }

        internal static Transferrer Instance
        {
            get { return instance; }
        }

        internal char[] GetTransferInfo(FileSystem sourceFileSystem, FileSystem destinationFileSystem)
        {
            return c_L6K.c_DCM(sourceFileSystem, destinationFileSystem);
        }

        protected virtual void OnItemProcessed(TransferQueueItemProcessedEventArgs e)
        {
            // Copied to a local so an unsubscribe between the null test and the call cannot leave
            // a null handler.
            EventHandler<TransferQueueItemProcessedEventArgs> handler = ItemProcessed;
            if (handler != null)
                handler(this, e);
        }

        internal void c_J7C(TraceEventType type, string message)
        {
            // Uses the runtime type's name, so a subclass's messages carry its own name.
            XTrace.WriteLine(c_NHE, type, GetType().Name, message);
        }

        // Adds worker threads, started at once when start is true.
        internal void c_ECM(int count, bool start)
        {
            for (int i = 0; i < count; i++)
            {
                TransferThreadInfo threadInfo = new TransferThreadInfo(Work);
                // Ids follow the current count, so they start at 1 and 0 is never handed out here;
                // with two threads present the next gets 3.
                threadInfo.c_BLK = c_LCM.c_VPK.Count + 1;
                c_LCM.c_VPK.Add(threadInfo);
                // Unstarted threads stay put until ResumeAll or another Resume.
                if (start)
                    threadInfo.Resume();
            }
            c_KRM += count;
        }

        // Stops the worker threads past the given count.
        internal void c_HQM(int count)
        {
            // Removes from the end, so the lowest-numbered threads stay; a count of 0 stops them
            // all.
            while (c_LCM.c_VPK.Count > count)
            {
                int last = c_LCM.c_VPK.Count - 1;
                // Stopped before removal; once removed, StopAll and WaitAll no longer see it.
                c_LCM.c_VPK[last].Stop();
                c_LCM.c_VPK.RemoveAt(last);
            }
        }

        // True when every worker thread but the given one is in one of the given states.
        internal bool c_WBM(TransferThreadState states, TransferThreadInfo except)
        {
            // Passing null for except checks every thread; an empty collection gives true.
            for (int i = 0; i < c_LCM.c_VPK.Count; i++)
            {
                TransferThreadInfo threadInfo = c_LCM.c_VPK[i];
                if (threadInfo != except && (threadInfo.State & states) == 0)
                    return false;
            }
            return true;
        }

        public virtual void Dispose()
        {
            Stop();
        }

        public virtual void Stop()
        {
            c_LCM.c_VPK.StopAll();
        }

        public virtual void Wait(bool waitForCompletion)
        {
            c_LCM.c_VPK.WaitAll(waitForCompletion);
        }

        // A thread that found no work goes idle; the workers stop once nothing is left to do. Only
        // the browser (thread id 0), which adds the items of listed directories, can tell that: a
        // worker's stop could land after the browser's resume for a new item and lose it.
        internal virtual void c_EQM(TransferThreadInfo threadInfo)
        {
            threadInfo.State = TransferThreadState.Idle;
            // Unfinished items with some still in state None mean work remains, so all threads are
            // woken.
            if (c_LCM.c_U9K.FileList.c_CGM() == false && HasPendingItems())
                c_LCM.c_VPK.ResumeAll();
            else if (threadInfo.c_BLK == 0 && c_WBM(TransferThreadState.Stopped | TransferThreadState.Idle, null))
                c_LCM.c_VPK.StopAll();
            // Waits at most 100 ms, so an idle thread polls again soon instead of spinning; a
            // signal on c_CUM wakes it earlier.
            threadInfo.c_CUM.WaitOne(100);
        }

        // A pausing thread is paused until it is resumed or stopped.
        internal virtual void c_FQM(TransferThreadInfo threadInfo)
        {
            // No timeout: the thread stays here until c_CUM is signalled by a resume or stop.
            threadInfo.State = TransferThreadState.Paused;
            threadInfo.c_CUM.WaitOne();
        }

        // A stopping thread is stopped.
        internal virtual void c_UBM(TransferThreadInfo threadInfo)
        {
            threadInfo.State = TransferThreadState.Stopped;
        }

        // The file system the thread uses for one side of its items.
        internal virtual FileSystem c_TCM(FileSystem fileSystem, TransferThreadInfo threadInfo, bool isSource)
        {
            // The base returns the item's own file system; the threadInfo parameter lets an
            // override pick one per thread.
            return fileSystem;
        }

        // Fills in the destination of an item that has none yet.
        internal virtual void c_MCM(ProgressFileItem item, TransferThreadInfo threadInfo)
        {
        }

        private bool HasPendingItems()
        {
            ProgressFileList list = c_LCM.c_U9K.FileList;
            for (int i = 0; i < list.Count; i++)
            {
                ProgressFileItem item = list[i];
                // State None marks an item no thread has started.
                if (item.State == TransferState.None)
                    return true;
            }
            return false;
        }

        private void Work(object state)
        {
            TransferThreadInfo threadInfo = (TransferThreadInfo)state;
            while (true)
            {
                TransferThreadState threadState = threadInfo.State;
                if (threadState == TransferThreadState.Stopping || threadState == TransferThreadState.Stopped)
                {
                    // If a resume set the thread back to Processing meanwhile, the loop goes on
                    // instead of returning and ending the thread.
                    c_UBM(threadInfo);
                    if (threadInfo.State != TransferThreadState.Processing)
                        return;
                    continue;
                }
                if (threadState == TransferThreadState.Pausing)
                {
                    c_FQM(threadInfo);
                    continue;
                }
                // Marked Processing before asking for an item, so c_WBM does not count this thread
                // as idle while it works.
                threadInfo.State = TransferThreadState.Processing;
                ProgressFileItem item = c_LCM.c_U9K.FileList.c_A7K();
                if (item == null)
                {
                    c_EQM(threadInfo);
                    continue;
                }
                // An item whose state already changed, such as one skipped, is passed over.
                if (item.State != TransferState.None)
                    continue;
                ProcessItem(item, threadInfo);
            }
        }

        private void ProcessItem(ProgressFileItem item, TransferThreadInfo threadInfo)
        {
            // The thread's current item, cleared in finally on success or failure.
            threadInfo.c_JTM = item;
            try
            {
                c_MCM(item, threadInfo);
                threadInfo.c_OY = c_TCM(item.SourceFileInfo.FileSystem, threadInfo, true);
                threadInfo.c_TUG = c_TCM(item.DestinationFileInfo.FileSystem, threadInfo, false);
                MultiFileOperationOptions options = c_LCM.c_AGE;
                TransferOptions transferOptions = options as TransferOptions;
                // The item's own mode wins, then TransferOptions.FileOverwriteMode, then
                // fileExistsAction.
                FileOverwriteMode mode = item.FileOverwriteMode ?? (transferOptions != null ? transferOptions.FileOverwriteMode : fileExistsAction);
                TransferProducer.TransferItem(item, mode, transferOptions, c_LCM.c_GA);
            }
            catch (Exception ex)
            {
                // The error is kept on the item and the thread and not rethrown, so the worker
                // goes on with the next item.
                item.Error = ex;
                threadInfo.Exceptions.Add(ex);
                // A canceled item keeps Canceled; any other becomes DirectoryCreationFailed or
                // FileCopyFailed by its kind.
                if (item.State != TransferState.Canceled)
                    item.State = item.SourceFileInfo.IsDirectory ? TransferState.DirectoryCreationFailed : TransferState.FileCopyFailed;
            }
            finally
            {
                threadInfo.c_JTM = null;
            }
            // Raised after success and failure alike; it sits outside the try, so an exception
            // from a handler is not caught here.
            OnItemProcessed(new TransferQueueItemProcessedEventArgs(item));
        }

        /// <summary>
        /// Runs a step for a directory once all of its children are processed, then counts the
        /// directory as processed in its own parent.
        /// </summary>
        internal static void c_X8K(ProgressFileItem directory, TransferStep step, bool notifyParent, bool force, bool skipped)
        {
            // The walk ends at a null directory or at one whose c_V1K is -2L.
            while (directory != null && directory.c_V1K != -2L)
            {
                // Waits until every child is counted: with ChildrenCount 3 and c_V9K 2 it returns,
                // and the third child's call moves on.
                if (!force && directory.c_V9K < directory.ChildrenCount)
                    return;
                // A skipped directory, or one already at the step's end state, gets the step only
                // once.
                if (directory.State == TransferState.ItemSkipped || directory.State == step.endState)
                    return;
                step.c_F4K = directory;
                // Going up stops when the step fails, the caller asked not to notify, or the
                // directory has no parent.
                if (!FileSystem.ExecuteStep(step) || !notifyParent || directory.Parent == null)
                    return;
                directory.TransferStatistics.AddProcessedDirectory();
                // Locked on the parent, because sibling directories finishing on other threads
                // would otherwise lose increments.
                lock (directory.Parent)
                    directory.Parent.c_V9K++;
                directory = directory.Parent;
                // force covers only the first directory; each parent must have all its children
                // counted.
                force = false;
            }
        }
    }
}
