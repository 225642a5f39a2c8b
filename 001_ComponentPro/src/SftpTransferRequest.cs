using System;

/// <summary>
/// One pending chunk of a transfer, its offset, size and any error.
/// </summary>
internal class SftpTransferRequest
{
	public readonly int Size;

	public Exception Error;

	public readonly SftpTransferState State;

	public readonly long Offset;

	public uint RequestId;

	public SftpTransferRequest(SftpTransferState state, long offset, int size)
	{
		State = state;
		Offset = offset;
		Size = size;
	}
}
