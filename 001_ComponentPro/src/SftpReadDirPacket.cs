/*
 * Builds an SSH_FXP_READDIR request (type 12) that asks for entries from a directory handle
 * obtained through OPENDIR; it writes the type byte, the id and the handle.
 */
using System.Globalization;

internal class SftpReadDirPacket : c_QQC
{
	private byte[] _handle;

	private uint _requestId;

	public SftpReadDirPacket(uint requestId, byte[] handle)
		: base(12)
	{
		_requestId = requestId;
		_handle = handle;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_READDIR Id: {0}, Handle: 0x{1}", _requestId, c_QQC.c_ASA(_handle));
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)12);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _handle, false);
	}
}
