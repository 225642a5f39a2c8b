using System;
using ComponentPro.IO;

namespace ComponentPro.Net
{
    /// <summary>
    /// An error of one part of a multi-part download; the handler sets Retry to try the part again.
    /// </summary>
    public class MultiPartDownloadErrorEventArgs : EventArgs
    {
        private readonly MultiPartDownloadErrorType errorType;
        private readonly Exception exception;
        private readonly FileSystem client;
        private readonly int threadId;

        public MultiPartDownloadErrorEventArgs(MultiPartDownloadErrorType errorType, Exception exception, FileSystem client, int threadId)
        {
            this.errorType = errorType;
            this.exception = exception;
            this.client = client;
            this.threadId = threadId;
        }

        public MultiPartDownloadErrorType ErrorType { get { return errorType; } }
        public Exception Exception { get { return exception; } }
        public FileSystem Client { get { return client; } }
        public int ThreadId { get { return threadId; } }
        public bool Retry { get; set; }
    }
}
