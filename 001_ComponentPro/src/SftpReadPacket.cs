/*
 * Builds an SSH_FXP_READ request (type 5) for up to a given number of bytes at a 64-bit file
 * offset in an open handle.
 */
using System.Globalization;

internal class SftpReadPacket : c_QQC
{
	private byte[] _handle;

	private uint _length;

	private long _offset;

	private uint _requestId;

	public SftpReadPacket(uint requestId, byte[] handle, long offset, int length)
		: base(5)
	{
		_requestId = requestId;
		_handle = handle;
		_offset = offset;
		_length = (uint)length;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_READ Id: {0}, Handle: 0x{1}, Offset: {2}, Len: {3}", _requestId, c_QQC.c_ASA(_handle), _offset, _length);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)5);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _handle, false);
		// The offset goes out as a 64-bit value after the handle, followed by the length as a
		// 32-bit value; this order is the wire layout the server parses.
		c_QQC.c_CHA(writer, _offset);
		c_QQC.c_CHA(writer, _length);
	}
}
