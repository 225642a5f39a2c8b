/*
 * Carries byte counts for a remote listing to event handlers; the values are fixed by the internal
 * constructor and exposed read-only.
 */
using System.ComponentModel;

namespace ComponentPro.IO
{
    public class RemoteFileSystemListProgressEventArgs : AsyncEventArgs
    {
        private long bytesTransferred;
        private long total;
        private long bytesSinceLastEvent;
        /// <summary>
        /// Stores each count as given, with no range checks, so nothing ensures that
        /// BytesTransferred stays within Total.
        /// </summary>
        internal RemoteFileSystemListProgressEventArgs(AsyncOperation asyncOperation, long bytesTransferred, long total, long bytesSinceLastEvent) : base(asyncOperation)
        {
            this.total = total;
            this.bytesTransferred = bytesTransferred;
            this.bytesSinceLastEvent = bytesSinceLastEvent;
        }
        public long BytesTransferred { get { return bytesTransferred; } }
        public long Total { get { return total; } }
        public long BytesSinceLastEvent { get { return bytesSinceLastEvent; } }
    }
}
