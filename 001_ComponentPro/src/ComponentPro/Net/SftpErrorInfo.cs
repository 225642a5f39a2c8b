using System;

namespace ComponentPro.Net
{
    /// <summary>
    /// The message and cause of an SFTP error, from which an SftpException is made.
    /// </summary>
    internal class SftpErrorInfo
    {
        public string Message;
        public Exception InnerException;
    }
}
