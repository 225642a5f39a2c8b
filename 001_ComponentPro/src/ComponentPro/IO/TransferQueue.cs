using ComponentPro.Diagnostics;
using ComponentPro.IO.Properties;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Permissions;
namespace ComponentPro.IO
{
    /// <summary>
    /// Provides support for advanced transfer queue.
    /// </summary>
    /// <seealso cref="Transferrer"/>
    public class TransferQueue : Transferrer, ITraceSource
    {
        /// <summary>
        /// Directories waiting to be listed. Push and Pop happen under a lock on the stack; the
        /// last one added is browsed first.
        /// </summary>
        private readonly Stack<ProgressFileItem> pendingDirectories = new Stack<ProgressFileItem>();
        private FileSystemPool fileSystemPool;
        private TransferQueueState state;
        private TransferThreadInfo browsingThread;
        private ProgressFileItem currentBrowsingItem;
        private bool reuseRemoteConnection;
        private object traceSource;
        private XTrace traceListenerManager;
        private bool isDisposed;
        /// <summary>
        /// Guards state changes in SetState; StateChanged handlers run while it is held.
        /// </summary>
        private object stateLock = new object();
        /// <summary>
        /// Gets or sets the trace source.
        /// </summary>
        public object TraceSource
        {
            get { return traceSource; }
            set { traceSource = value; }
        }
        /// <summary>
        /// Gets or sets the trace listener manager, which computes trace 
        /// events, and invoked any necessary trace Listener objects.
        /// </summary>
        public XTrace TraceListenerManager
        {
            get { return traceListenerManager; }
            set { traceListenerManager = value; }
        }
        /// <summary>
        /// Setting the current state again does nothing: no event, no timestamp change. Entering
        /// Processing resets Ended to DateTime.MinValue, so a restarted run shows no end time until
        /// it stops or completes.
        /// </summary>
        private void SetState(TransferQueueState newState)
        {
            lock (stateLock)
            {
                if (state == newState)
                    return;
                switch (newState)
                {
                    case TransferQueueState.Stopped:
                    case TransferQueueState.Completed:
                        c_LCM.c_U9K.Ended = DateTime.Now;
                        break;
                    case TransferQueueState.Processing:
                        c_LCM.c_U9K.Started = DateTime.Now;
                        c_LCM.c_U9K.Ended = DateTime.MinValue;
                        break;
                }
                TransferQueueState oldState = state;
                state = newState;
                if (StateChanged != null)
                {
                    TransferQueueStateChangedEventArgs args =
                        new TransferQueueStateChangedEventArgs(oldState, newState);
                    StateChanged(this, args);
                }
            }
        }
        /// <summary>
        /// Returns the file system the thread already holds for that side; otherwise acquires one
        /// from the pool under the thread's c_BLK with reuseOriginal false, so a remote side gets a
        /// pooled clone, not the caller's instance. The acquired one is not stored on threadInfo
        /// here.
        /// </summary>
        internal override FileSystem c_TCM(FileSystem fileSystem, TransferThreadInfo threadInfo,
            bool isSource)
        {
            return (isSource && threadInfo.c_OY == null) || (!isSource && threadInfo.c_TUG == null) ?
                fileSystemPool.Acquire(fileSystem, threadInfo.c_BLK, false) : (isSource ? threadInfo.c_OY : threadInfo.c_TUG);
        }
        /// <summary>
        /// Gives an item a destination by walking up to the nearest ancestor that has one, stopping
        /// at an ancestor whose c_V1K is -2 or at the root; if none is found the item keeps no
        /// destination. Example: a.txt under sub, whose parent's destination is /out, gives /out, a
        /// separator, then sub, source separator, a.txt, before FileSystemPath.NormalizePath is applied.
        /// </summary>
        internal override void c_MCM(ProgressFileItem item, TransferThreadInfo threadInfo)
        {
            if (item.DestinationFileInfo != null)
                return;
            System.Text.StringBuilder relativePath = new System.Text.StringBuilder(item.SourceFileInfo.Name);
            FileSystem sourceFileSystem = item.SourceFileInfo.FileSystem;
            for (ProgressFileItem parent = item.Parent; parent != null && parent.c_V1K != -2; parent = parent.Parent)
            {
                if (parent.DestinationFileInfo != null)
                {
                    FileSystem destFileSystem = parent.DestinationFileInfo.FileSystem;
                    // The separator placed after the ancestor's destination path comes from
                    // c_L6K.c_DCM for this source and destination pair.
                    char[] separators = c_L6K.c_DCM(sourceFileSystem, destFileSystem);
                    relativePath.Insert(0, parent.DestinationFileInfo.FullName + separators[0]);
                    string destPath = FileSystemPath.NormalizePath(relativePath.ToString(), separators, false, OptionValue.Auto, OptionValue.Auto);
                    FileInfoBase destFileInfo = destFileSystem.CreateFileInfo(destPath, item.SourceFileInfo.IsFile);
                    item.DestinationFileInfo = destFileInfo;
                    break;
                }
                else
                    relativePath.Insert(0, parent.SourceFileInfo.Name + sourceFileSystem.DirectorySeparators[0]);
            }
        }
        /// <summary>
        /// Occurs when the queue's state is changed.
        /// </summary>
        public event EventHandler<TransferQueueStateChangedEventArgs> StateChanged;
        /// <summary>
        /// Raises the <see cref="StateChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="TransferQueueStateChangedEventArgs"/> object that provides the event data.</param>
        protected virtual void OnStateChanged(TransferQueueStateChangedEventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }
        /// <summary>
        /// Occurs when the browsing thread's state has changed.
        /// </summary>
        /// <seealso cref="TransferThreadInfo.State"/>
        public event EventHandler<TransferThreadStateChangedEventArgs> BrowsingThreadStateChanged
        {
            // Subscribes to the browsing thread, which exists from construction onward.
            add { browsingThread.StateChanged += value; }
            remove { browsingThread.StateChanged -= value; }
        }

        /// <summary>
        /// Initializes a new instance of the TransferQueue class.
        /// </summary>
        public TransferQueue()
            : this(3)
        {
        }
        /// <summary>
        /// Initializes a new instance of the TransferQueue class given number of threads.
        /// </summary>
        /// <param name="threads">The maximum number of threads to use. 
        /// Both the upload and the download task will use up to this number of threads. 
        /// The actual number of threads to use is min(threads, files.Length).</param>
        public TransferQueue(int threads)
            : base(null, 1, true)
        {
            c_NHE = this;
            // Zero or negative thread counts are rejected.
            if (threads <= 0)
                throw new ArgumentOutOfRangeException("threads");
            fileSystemPool = new FileSystemPool(null);
            c_LCM.c_UQM = true;
            c_LCM.c_QDM = true;
            c_LCM.c_AGE = new TransferOptions();
            c_LCM.c_U9K.c_A0K = c_LCM;
            c_LCM.c_U9K.FileList.c_YZK = true;
            c_ECM(threads, false);
            // Created but not started; Start resumes it, which starts its thread.
            browsingThread = new TransferThreadInfo(BrowseDirectories);
            // With c_XQM set, pausing the browsing thread leaves its file systems uncanceled; see
            // c_NRM.
            browsingThread.c_XQM = true;
        }
        /// <summary>
        /// Gets a value indicating whether this instance object has 
        /// been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return isDisposed; }
        }
        /// <summary>
        /// Releases all resources used by the TransferQueue object.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            browsingThread.Stop();
            fileSystemPool.Dispose();
            for (int i = 0; i < c_LCM.c_VPK.Count; i++)
            {
                TransferThreadInfo threadInfo = c_LCM.c_VPK[i];
                if (threadInfo.Thread.IsAlive)
                    threadInfo.Thread.Abort();
            }
            if (browsingThread.Thread.IsAlive)
                browsingThread.Thread.Abort();
            SetState(TransferQueueState.Completed);
            isDisposed = true;
        }
        /// <summary>
        /// Adds a new file item to inner file list.
        /// </summary>
        /// <param name="sourceFileInfo">The source FileInfo object to add.</param>
        /// <param name="destFileInfo">The destination FileInfo object to add. Must not be null.</param>
        /// <param name="resume">Whether to resume transfering from the length of the destination file.</param>
        /// <param name="fileExistsAction">Determine the action if the file already exists in the target directory.</param>
        /// <param name="priority">The transferring priority of file or folder. The larger number means higher priority.</param>
        /// <returns>The transferring item representing the new added source file.</returns>
        public ProgressFileItem Add(FileInfoBase sourceFileInfo, FileInfoBase destFileInfo,
            bool resume, FileOverwriteMode? fileExistsAction, int priority)
        {
            if (sourceFileInfo == null)
                throw new ArgumentNullException("sourceFileInfo");
            if (destFileInfo == null)
                throw new ArgumentNullException("destFileInfo");
            bool isSymlink = sourceFileInfo.IsSymlink;
            ProgressFileItem item = new ProgressFileItem(sourceFileInfo, null, true);
            item.SourceStream = null;
            // With resume, both offsets start at the destination's current length: a 4,096-byte
            // partial file continues from byte 4,096. Otherwise both are 0.
            item.SourceOffset = resume ? destFileInfo.Length : 0L;
            item.DestinationStream = null;
            item.DestinationFileInfo = destFileInfo;
            item.DestinationOffset = item.SourceOffset;
            item.c_V1K = -1;
            item.FileOverwriteMode = fileExistsAction;
            item.Priority = priority;
            item.Owner = c_LCM.c_U9K.FileList;
            // Directories also go on the browse stack. If the queue is running, the browser is set
            // to Processing, which sets its c_CUM event. Every item is added to the file list
            // either way.
            if (sourceFileInfo.IsDirectory)
            {
                lock (pendingDirectories)
                {
                    pendingDirectories.Push(item);
                    if (State == TransferQueueState.Processing)
                        browsingThread.State = TransferThreadState.Processing;
                }
            }
            Statistics.FileList.Add(item);
            return item;
        }
        private void EnableRetainFileList()
        {
            c_LCM.c_AGE.RetainFileList = true;
        }
        /// <summary>
        /// Starts processing the queued files.
        /// </summary>
        /// <param name="resumeTransfer">Determine whether tries to resume all file transfers 
        /// regardless of the <see cref="ProgressFileItem.FileOverwriteMode"/> properties of 
        /// the source files.</param>
        public void Start(bool resumeTransfer)
        {
            // Already running: nothing to do. While stopping, polls every 50 ms until the queue is
            // stopped or completed, and returns without starting if it is disposed meanwhile.
            switch (state)
            {
                case TransferQueueState.Processing:
                    return;
                case TransferQueueState.Stopping:
                    while (state != TransferQueueState.Stopped &&
                        state != TransferQueueState.Completed)
                    {
                        if (isDisposed)
                            return;
                        Thread.Sleep(50);
                    }
                    break;
            }
            // Forced on every start, whatever Options object was assigned.
            EnableRetainFileList();
            // Overrides each item's own FileOverwriteMode across the whole list.
            if (resumeTransfer)
            {
                for (int i = 0; i < c_LCM.c_U9K.FileList.Count; i++)
                {
                    c_LCM.c_U9K.FileList[i].FileOverwriteMode = FileOverwriteMode.ResumeFileTransfer;
                }
            }
            c_LCM.c_U9K.FileList.c_BGM();
            c_LCM.c_U9K.Started = DateTime.Now;
            // StateChanged is raised before the browser and workers are resumed.
            SetState(TransferQueueState.Processing);
            browsingThread.Resume();
            c_LCM.c_VPK.ResumeAll();
        }
        /// <summary>
        /// Blocks the calling thread until the file queue reaches the status specified 
        /// by the waitForCompletion parameter.
        /// </summary>
        /// <param name="waitForCompletion">Whether to wait until the file queue transfer 
        /// completes successfully.</param>
        public override void Wait(bool waitForCompletion)
        {
            if (state == TransferQueueState.Stopped && !waitForCompletion ||
               state == TransferQueueState.Completed)
                return;
            base.Wait(waitForCompletion);
            while (true)
            {
                TransferThreadState browsingState = browsingThread.State;
                if (browsingState == TransferThreadState.Stopped ||
                    browsingState == TransferThreadState.Idle ||
                    browsingState == TransferThreadState.Paused)
                    return;
                Thread.Sleep(40);
            }
        }
        internal override void c_EQM(TransferThreadInfo threadInfo)
        {
            ReleaseThreadFileSystems(threadInfo);
            base.c_EQM(threadInfo);
        }
        internal override void c_FQM(TransferThreadInfo threadInfo)
        {
            ReleaseThreadFileSystems(threadInfo);
            base.c_FQM(threadInfo);
        }
        /// <summary>
        /// The worker's connections are released first. Only when c_WBM(Stopped | Idle, null)
        /// returns true does the browser's state decide the queue's: an Idle browser is told to
        /// stop, a Stopped browser ends the queue as Completed when c_CGM is true and Stopped
        /// otherwise, and a Paused browser means Stopped. A processing, pausing or stopping browser
        /// leaves the state as is.
        /// </summary>
        internal override void c_UBM(TransferThreadInfo threadInfo)
        {
            ReleaseThreadFileSystems(threadInfo);
            base.c_UBM(threadInfo);
            if (c_WBM(TransferThreadState.Stopped | TransferThreadState.Idle, null))
            {
                switch (browsingThread.State)
                {
                    case TransferThreadState.Idle:
                        browsingThread.Stop();
                        break;
                    case TransferThreadState.Stopped:
                        SetState(c_LCM.c_U9K.FileList.c_CGM() ? TransferQueueState.Completed :
                            TransferQueueState.Stopped);
                        break;
                    case TransferThreadState.Paused:
                        SetState(TransferQueueState.Stopped);
                        break;
                }
            }
        }
        /// <summary>
        /// Frees the thread's pooled connections for other threads and clears its references, so
        /// the next c_TCM acquires again.
        /// </summary>
        private void ReleaseThreadFileSystems(TransferThreadInfo threadInfo)
        {
            fileSystemPool.Release(true, threadInfo.c_OY, threadInfo.c_TUG);
            threadInfo.c_OY = null;
            threadInfo.c_TUG = null;
        }
        /// <summary>
        /// Body of the browsing thread. A stop request ends the thread after c_UBM; a pause request
        /// goes through c_FQM and re-checks. Otherwise it drains the stack, checking for stop or
        /// pause before each directory.
        /// </summary>
        private void BrowseDirectories(object threadInfo)
        {
            while (true)
            {
                if (browsingThread.State == TransferThreadState.Stopping || browsingThread.State == TransferThreadState.Stopped)
                {
                    c_UBM(browsingThread);
                    return;
                }
                if (browsingThread.State == TransferThreadState.Pausing)
                {
                    c_FQM(browsingThread);
                    continue;
                }
                browsingThread.State = TransferThreadState.Processing;
                bool interrupted = false;
                while (pendingDirectories.Count > 0)
                {
                    if (browsingThread.State == TransferThreadState.Stopping)
                    {
                        interrupted = true;
                        break;
                    }
                    if (browsingThread.State == TransferThreadState.Pausing)
                    {
                        interrupted = true;
                        break;
                    }
                    ProgressFileItem item;
                    lock (pendingDirectories)
                        item = pendingDirectories.Pop();
                    // Held while the directory is listed; CheckBrowsingPaused lets go of it only
                    // for the length of a pause.
                    Monitor.Enter(item.c_KFM);
                    currentBrowsingItem = item;
                    FileSystem source = null;
                    FileSystem destination = null;
                    try
                    {
                        // The browser uses thread id 0. With ReuseRemoteConnection, an original
                        // that is not busy is used directly instead of a pooled clone.
                        source = fileSystemPool.Acquire(item.SourceFileInfo.FileSystem, 0, reuseRemoteConnection);
                        destination = fileSystemPool.Acquire(item.DestinationFileInfo.FileSystem, 0, reuseRemoteConnection);
                        c_LCM.c_U9K.c_FZK(-1, source, destination, item, item.SourceFileInfo.FullName, true, CheckBrowsingPaused, null);
                    }
                    catch (Exception ex)
                    {
                        // A cancellation leaves the drain loop without recording an error; the
                        // state checks below decide what follows.
                        if (ex is FileSystemOperationCanceledException)
                            break;
                        // Any other failure is recorded on that directory only and reported;
                        // browsing continues with the next one.
                        item.Error = ex;
                        OnItemProcessed(new TransferQueueItemProcessedEventArgs(item));
                    }
                    finally
                    {
                        Monitor.Exit(item.c_KFM);
                        currentBrowsingItem = null;
                        // Returns pooled clones; originals used directly are not in the pool and
                        // are unaffected.
                        fileSystemPool.Release(true, source, destination);
                    }
                }
                // A stop or pause seen in the drain loop goes back to the top, where it is
                // handled.
                if (interrupted)
                    continue;
                // Stack empty and no request pending: the browser goes to c_EQM, which first
                // releases its connections.
                if (browsingThread.State != TransferThreadState.Stopping)
                {
                    if (browsingThread.State != TransferThreadState.Pausing)
                        c_EQM(browsingThread);
                }
            }
        }
        /// <summary>
        /// Callback handed to c_U9K.c_FZK. During a pause the item's c_KFM lock is released so
        /// other threads can take it, and it is taken back on resume; if a stop is pending once the
        /// pause ends, browsing is ended with FileSystemOperationCanceledException.
        /// </summary>
        private void CheckBrowsingPaused(ProgressFileItem item)
        {
            if (browsingThread.State == TransferThreadState.Pausing)
            {
                if (currentBrowsingItem != null)
                    Monitor.Exit(currentBrowsingItem.c_KFM);
                c_FQM(browsingThread);
                if (currentBrowsingItem != null)
                    Monitor.Enter(currentBrowsingItem.c_KFM);
                if (browsingThread.State == TransferThreadState.Stopping)
                    throw new FileSystemOperationCanceledException("The operation was canceled.", item);
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of threads to use.
        /// </summary>
        public int Threads
        {
            get { return c_KRM; }
            set
            {
                // Example: going from 3 to 5 threads adds 2 through c_ECM, passing true only while
                // processing; going down stores the new count and calls c_HQM with it.
                int difference = value - c_KRM;
                if (difference > 0)
                    c_ECM(difference, state == TransferQueueState.Processing);
                else
                {
                    c_KRM = value;
                    c_HQM(value);
                }
            }
        }
        /// <summary>
        /// Stops the transfering task.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method can be called from a different thread and will not block. 
        /// The file queue will stop after finishing file processing that is
        /// currently underway.
        /// </para>
        /// <para>
        /// To restart the file queue, call the <see cref="Start(bool)"/> method.
        /// </para>
        /// </remarks>
        public override void Stop()
        {
            if (state == TransferQueueState.Stopping || state == TransferQueueState.Stopped ||
                state == TransferQueueState.Completed)
                return;
            SetState(TransferQueueState.Stopping);
            base.Stop();
            browsingThread.Pause();
            for (int i = 0; i < c_LCM.c_U9K.FileList.Count; i++)
            {
                c_LCM.c_U9K.FileList[i].c_K1K.Set();
            }
        }
        /// <summary>
        /// Gets a value indicating the current state.
        /// </summary>
        public TransferQueueState State
        {
            get { return state; }
        }
        /// <summary>
        /// Gets or sets options which controls transfer behavior of <see cref="TransferQueue"/> object.
        /// </summary>
        public TransferOptions Options
        {
            get { return (TransferOptions)c_LCM.c_AGE; }
            set
            {
                // Null is rejected; the getter casts the stored value to TransferOptions.
                if (value == null)
                    throw new ArgumentNullException("value");
                c_LCM.c_AGE = value;
            }
        }
        /// <summary>
        /// Gets or sets whether to reuse the remote file system connection used by browser.
        /// </summary>
        public bool ReuseRemoteConnection
        {
            // Applies only to browsing connections; worker threads go through c_TCM, which never
            // reuses originals.
            get { return reuseRemoteConnection; }
            set { reuseRemoteConnection = value; }
        }

        /// <summary>
        /// Gets the transfer statistics of current transfer task.
        /// </summary>
        public FileSystemTransferStatistics Statistics
        {
            get { return c_LCM.c_U9K; }
        }
        /// <summary>
        /// Gets or sets the idle closing time of each thread to its file system in milliseconds. 
        /// If this value is greater than 0. A thread of a remote file system
        /// will automatically close the file system connection if this thread
        /// is idle for longer than this idle closing time.
        /// </summary>
        public int IdleConnectionClosingTime
        {
            // Milliseconds, 60,000 by default; checked by the pool's cleanup pass about once a
            // second.
            get { return fileSystemPool.IdleTimeout; }
            set { fileSystemPool.IdleTimeout = value; }
        }
        /// <summary>
        /// Hands out per-thread clones of remote file systems, keyed by the original instance, and
        /// closes clones left unused longer than IdleTimeout.
        /// </summary>
        private sealed class FileSystemPool : IDisposable
        {
            private bool disposed;
            private bool cleanupStarted;
            private ITraceSource traceSource;
            internal FileSystemPool(ITraceSource traceSource)
            {
                this.traceSource = traceSource;
            }
            public int IdleTimeout = 60000;/* 1 minute*/
            private List<FileSystemCache> caches = new List<FileSystemCache>();
            /// <summary>
            /// Non-remote file systems are returned as they are and never pooled. With
            /// reuseOriginal, an original that is not busy is handed out directly and is not
            /// tracked, so releasing it later matches nothing. Otherwise a free, not busy clone of
            /// the same original is reused, or a new clone is made.
            /// </summary>
            public FileSystem Acquire(FileSystem fileSystem, int threadId, bool reuseOriginal)
            {
                IRemoteFileSystem remoteFileSystem = fileSystem as IRemoteFileSystem;
                if (remoteFileSystem == null || (reuseOriginal && !remoteFileSystem.IsBusy))
                    return fileSystem;
                FileSystemCache cache;
                lock (caches)
                {
                    for (int i = 0; i < caches.Count; i++)
                    {
                        cache = caches[i];
                        if (cache.Original == fileSystem && !((IRemoteFileSystem)cache.Instance).IsBusy && cache.IsAvailable)
                        {
                            // Claimed inside the lock, so two threads never receive the same
                            // clone.
                            cache.IsAvailable = false;
                            cache.Instance.ThreadId = threadId;
                            return cache.Instance;
                        }
                    }
                    // A new entry starts with IsAvailable false, so it counts as in use from the
                    // moment it is listed.
                    cache = new FileSystemCache();
                    cache.Original = fileSystem;
                    FileSystem clone = fileSystem.Clone();
                    cache.Instance = clone;
                    clone.ThreadId = threadId;
                    caches.Add(cache);
                }
                // Connecting happens outside the lock, so a slow connect does not block other
                // threads; the entry is already claimed and cannot be handed out meanwhile. The
                // clone starts in the original's current directory.
                cache.Instance.EnsureFileSystem(null, null, null);
                cache.Instance.SetCurrentDirectory(fileSystem.GetCurrentDirectory());
                cache.LastUsed = Environment.TickCount;
                // The cleanup thread is started with the first clone; before that there is nothing
                // to close.
                if (!cleanupStarted)
                {
                    Thread cleanupThread = new Thread(
                        new ThreadStart(CloseIdleConnections));
                    cleanupThread.IsBackground = true;
                    cleanupThread.Start();
                    cleanupStarted = true;
                }
                return cache.Instance;
            }
            /// <summary>
            /// Sets IsAvailable on every entry whose instance is among fileSystems, and when
            /// freeing refreshes LastUsed so the idle timer restarts. Nulls and file systems not
            /// made by this pool match nothing. Returns true if any entry matched.
            /// </summary>
            public bool Release(bool available, params FileSystem[] fileSystems)
            {
                bool released = false;
                lock (caches)
                {
                    for (int i = 0; i < caches.Count; i++)
                    {
                        FileSystemCache cache = caches[i];
                        for (int j = 0; j < fileSystems.Length; j++)
                        {
                            FileSystem fileSystem = fileSystems[j];
                            if (cache.Instance == fileSystem)
                            {
                                cache.IsAvailable = available;
                                if (available)
                                    cache.LastUsed = Environment.TickCount;
                                released = true;
                                break;
                            }
                        }
                    }
                }
                return released;
            }
            private void CloseIdleConnections()
            {
                while (!disposed)
                {
                    lock (caches)
                    {
                        for (int i = 0; i < caches.Count; i++)
                        {
                            FileSystemCache cache = caches[i];
                            // Runs about once a second. Only entries marked available are closed,
                            // so a clone held by a thread is never disconnected under it.
                            // Environment.TickCount wraps, but the int subtraction still gives
                            // elapsed time: LastUsed 1,000 and now 62,001 give 61,001 ms, above
                            // the 60,000 default, so the entry is closed. A timeout of 0 or less
                            // closes every available entry at the next pass.
                            if (cache.IsAvailable && Environment.TickCount - cache.LastUsed > IdleTimeout)
                            {
                                ((IRemoteFileSystem)cache.Instance).Disconnect();
                                lock (caches)
                                {
                                    // The entry is dropped after disconnecting; stepping i back
                                    // keeps the loop on the entry that slid into this slot.
                                    caches.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                    }
                    Thread.Sleep(1000);
                }
            }
            public void Dispose()
            {
                // Set first so the cleanup loop ends after its current pass. Every cached
                // connection is canceled and disposed; dispose errors are swallowed so one failing
                // connection does not stop the rest.
                disposed = true;
                lock (caches)
                {
                    for (int i = 0; i < caches.Count; i++)
                    {
                        FileSystemCache cache = caches[i];
                        cache.Instance.Cancel();
                        try
                        {
                            ((IRemoteFileSystem)cache.Instance).Dispose();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            private sealed class FileSystemCache
            {
                /// <summary>
                /// False while a thread holds the instance; only true entries are reused or closed
                /// for idleness.
                /// </summary>
                public bool IsAvailable;
                /// <summary>
                /// Environment.TickCount at creation or last release.
                /// </summary>
                public int LastUsed;
                public FileSystem Instance;
                public FileSystem Original;
            }
        }
    }
    /// <summary>
    /// Represents the state of a transfering thread.
    /// </summary>
    public sealed class TransferThreadInfo
    {
        private object stateLock = new object();
        private TransferThreadState state = TransferThreadState.Stopped;
        internal Thread c_KSM;
        internal int c_BLK;
        internal ParameterizedThreadStart c_FUM;
        internal FileSystem c_OY;
        internal string c_GUM;
        internal FileSystem c_TUG;
        internal string c_HUM;
        internal ProgressFileItem c_JTM;
        internal bool c_XQM;
        internal ManualResetEvent c_CUM = new ManualResetEvent(false);
        private readonly IList<Exception> exceptions = new List<Exception>();
        /// <summary>
        /// Occurs when <see cref="State"/> is changed.
        /// </summary>
        /// <seealso cref="State"/>
        public event EventHandler<TransferThreadStateChangedEventArgs> StateChanged;
        private void RaiseStateChanged(TransferThreadState oldState)
        {
            TransferThreadStateChangedEventArgs args =
                new TransferThreadStateChangedEventArgs(oldState, state);
            if (StateChanged != null)
                StateChanged(this, args);
            // Also forwarded to the thread's file systems; the destination is skipped when it is
            // the same instance as the source, so it is not notified twice.
            if (c_OY != null)
                c_OY.OnThreadStateChanged(args);
            if (c_TUG != null && c_OY != c_TUG)
                c_TUG.OnThreadStateChanged(args);
        }
        internal TransferThreadInfo()
        {
        }
        internal TransferThreadInfo(ParameterizedThreadStart start)
        {
            c_FUM = start;
            // The thread is created but not started; Resume starts it.
            c_KSM = new Thread(start);
        }
        /// <summary>
        /// Gets the current state of the thread.
        /// </summary>
        /// <seealso cref="StateChanged"/>
        public TransferThreadState State
        {
            get { lock (stateLock) return state; }
            internal set
            {
                lock (stateLock)
                {
                    if (state == value)
                        return;
                    // Ignored: pausing or stopping a Stopped thread, pausing a Paused one, and
                    // reporting Idle or Processing while a pause or stop is pending, so a worker
                    // cannot overwrite a request made from another thread.
                    if ((value == TransferThreadState.Stopping ||
                        value == TransferThreadState.Pausing) && state == TransferThreadState.Stopped ||
                        (value == TransferThreadState.Pausing && state == TransferThreadState.Paused))
                        return;
                    if (value == TransferThreadState.Idle || value == TransferThreadState.Processing)
                    {
                        if (state == TransferThreadState.Pausing || state == TransferThreadState.Stopping)
                            return;
                    }
                    TransferThreadState oldState = state;
                    // c_CUM is set for Processing, Stopping and a pause requested while Idle; it
                    // is reset for Idle, Paused and any other pause request.
                    switch (value)
                    {
                        case TransferThreadState.Processing:
                            c_CUM.Set();
                            break;
                        case TransferThreadState.Pausing:
                            if (oldState == TransferThreadState.Idle)
                                c_CUM.Set();
                            else c_CUM.Reset();
                            break;
                        case TransferThreadState.Idle:
                            c_CUM.Reset();
                            break;
                        case TransferThreadState.Stopping:
                            c_CUM.Set();
                            break;
                        case TransferThreadState.Paused:
                            // Entering Paused calls c_CKM on both file systems when the thread
                            // holds a source.
                            if (Source != null)
                            {
                                Source.c_CKM();
                                Destination.c_CKM();
                            }
                            c_CUM.Reset();
                            break;
                    }
                    // The new state is stored before the event is raised, and handlers run while
                    // stateLock is held.
                    state = value;
                    RaiseStateChanged(oldState);
                }
            }
        }
        /// <summary>
        /// Gets the <see cref="System.Threading.Thread"/> object for current transfer thread.
        /// </summary>
        public Thread Thread
        {
            get { return c_KSM; }
        }

        /// <summary>
        /// Gets the thread ID of current transfer thread.
        /// </summary>
        public int ThreadId
        {
            get { return c_BLK; }
        }
        /// <summary>
        /// Gets the FileSystem for the source file.
        /// </summary>
        public FileSystem Source
        {
            get { return c_OY; }
        }
        /// <summary>
        /// Gets the FileSystem for the destination file.
        /// </summary>
        public FileSystem Destination
        {
            get { return c_TUG; }
        }

        /// <summary>
        /// Gets the execeptions thrown during the file transferring.
        /// </summary>
        public IList<Exception> Exceptions
        {
            get { return exceptions; }
        }
        /// <summary>
        /// Gets the current transfering item of current thread.
        /// </summary>
        public ProgressFileItem CurrentItem
        {
            get { return c_JTM; }
        }
        /// <summary>
        /// Pauses the current transfer thread.
        /// </summary>
        public void Pause()
        {
            c_NRM(TransferThreadState.Pausing);
        }
        /// <summary>
        /// Stops the current transfer thread.
        /// </summary>
        public void Stop()
        {
            c_NRM(TransferThreadState.Stopping);
        }
        /// <summary>
        /// Resumes the current transfer thread.
        /// </summary>
        public void Resume()
        {
            TransferThreadState currentState = State;
            switch (currentState)
            {
                case TransferThreadState.Idle:
                case TransferThreadState.Paused:
                    State = TransferThreadState.Processing;
                    break;
                case TransferThreadState.Stopped:
                    // Serialises concurrent Resume calls, so the thread is started only once.
                    lock (this)
                    {
                        State = TransferThreadState.Processing;
                        // A Thread cannot be restarted, so a finished one is replaced by a new
                        // thread on the same delegate; a never-started one is started as is. This
                        // TransferThreadInfo is the thread argument.
                        if (c_KSM.ThreadState == ThreadState.Stopped)
                        {
                            c_KSM = new Thread(c_FUM);
                            c_KSM.Start(this);
                        }
                        else if (!c_KSM.IsAlive)
                            c_KSM.Start(this);
                    }
                    break;
                // Processing, Pausing and Stopping are left unchanged.
                default:
                    break;
            }
        }
        internal void c_NRM(TransferThreadState newState)
        {
            lock (stateLock)
            {
                // A pause is refused, and only traced, when the thread is Paused, Stopped or
                // Stopping.
                if (newState == TransferThreadState.Pausing)
                {
                    if (state == TransferThreadState.Paused || state == TransferThreadState.Stopped ||
                        state == TransferThreadState.Stopping)
                    {
                        XTrace.WriteLine(c_OY, TraceEventType.Verbose, GetType().Name,
                            string.Format("Thread {0} is {1}. Cant pause this thread.", c_BLK, state));
                        return;
                    }
                }
                XTrace.WriteLine(c_OY, TraceEventType.Verbose, GetType().Name,
                    string.Format("{1} thread {0}. Current state: {2}", c_BLK, newState, State));
                // The setter may still ignore this request under its own rules.
                State = newState;
                // Stopping cancels both file systems; pausing does so only when c_XQM is false.
                // The queue sets c_XQM on its browsing thread, so pausing the browser does not
                // cancel its file systems.
                if (c_TUG != null)
                    if (newState == TransferThreadState.Pausing && !c_XQM || 
                        newState == TransferThreadState.Stopping)
                    {
                        c_TUG.Cancel();
                        c_OY.Cancel();
                    }
            }
        }
    }
    /// <summary>
    /// Provides data for the TransferThreadStateChanged event.
    /// </summary>
    /// <seealso cref="TransferThreadInfo.StateChanged"/>
    public class TransferThreadStateChangedEventArgs : EventArgs
    {
        private readonly TransferThreadState oldState;
        private readonly TransferThreadState state;
        internal TransferThreadStateChangedEventArgs(TransferThreadState oldState,
            TransferThreadState newState)
        {
            this.oldState = oldState;
            state = newState;
        }
        /// <summary>
        /// Gets the old state of the thread.
        /// </summary>
        public TransferThreadState OldState
        {
            get { return oldState; }
        }
        /// <summary>
        /// Gets the new state of the thread.
        /// </summary>
        public TransferThreadState State
        {
            get { return state; }
        }
    }
}
