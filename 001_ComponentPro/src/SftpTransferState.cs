/*
 * Transfer context shared across chunks: a stream and a writing flag, with c_AZW starting at -1.
 */
using System.IO;

internal class SftpTransferState
{
	public readonly bool c_ZYW;

	public int c_AZW;

	public readonly Stream c_YYW;

	public bool c_BZW;

	public SftpTransferState(Stream stream, bool isWriting)
	{
		c_YYW = stream;
		c_ZYW = isWriting;
		c_AZW = -1;
	}
}
