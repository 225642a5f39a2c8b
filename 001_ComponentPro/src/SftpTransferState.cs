using System.IO;

/// <summary>
/// Shared progress for one transfer over a stream.
/// </summary>
internal class SftpTransferState
{
	public readonly bool IsWriting;

	public int LastIndex;

	public readonly Stream Stream;

	public bool Completed;

	public SftpTransferState(Stream stream, bool isWriting)
	{
		Stream = stream;
		IsWriting = isWriting;
		// -1 means no request has been handled yet.
		LastIndex = -1;
	}
}
