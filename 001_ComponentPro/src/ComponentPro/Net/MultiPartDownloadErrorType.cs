/*
 * Failure kinds for a multipart download: connection, download or write.
 */
namespace ComponentPro.Net
{
    public enum MultiPartDownloadErrorType
    {
        Connection,
        Download,
        Write
    }
}
