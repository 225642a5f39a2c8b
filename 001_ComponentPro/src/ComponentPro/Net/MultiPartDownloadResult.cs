using System;

namespace ComponentPro.Net
{
    /// <summary>
    /// The outcome of a multi-part download: the bytes received and the errors of the parts
    /// (null when there were none).
    /// </summary>
    public class MultiPartDownloadResult
    {
        private readonly long bytesDownloaded;
        private readonly Exception[] errors;

        public MultiPartDownloadResult(long bytesDownloaded, Exception[] errors)
        {
            this.bytesDownloaded = bytesDownloaded;
            this.errors = errors;
        }

        public long BytesDownloaded { get { return bytesDownloaded; } }
        public Exception[] Errors { get { return errors; } }
    }
}
