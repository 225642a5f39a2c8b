/*
 * Describes one chunk of a transfer: its shared SftpTransferState, file offset and size, plus
 * writable c_LB and c_AWW fields.
 */
using System;

internal class SftpTransferRequest
{
	public readonly int c_VE;

	public Exception c_LB;

	public readonly SftpTransferState c_WZ;

	public readonly long c_EZW;

	public uint c_AWW;

	public SftpTransferRequest(SftpTransferState state, long offset, int size)
	{
		c_WZ = state;
		c_EZW = offset;
		c_VE = size;
	}
}
