/*
 * Values of a remote file system's State property, from Disconnected through busy phases to
 * Disposed.
 */
namespace ComponentPro.IO
{
    public enum RemoteFileSystemState
    {
        Disconnected,
        Connecting,
        Connected,
        Ready,
        Sending,
        Reading,
        Processing,
        Disposed,
        Unknown
    }
}
