/// <summary>
///   Holds the opaque handle an SFTP server returns for an open file.
/// </summary>
internal class SftpHandle
{
    /// <summary>
    /// An opaque byte sequence returned by the server. It is passed back unchanged.
    /// </summary>
    private byte[] _data;

    public SftpHandle(byte[] data)
    {
        _data = data;
    }

    public byte[] c_OMA
    {
        get { return _data; }
    }
}
