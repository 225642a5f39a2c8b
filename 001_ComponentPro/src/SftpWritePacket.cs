/*
 * Builds an SSH_FXP_WRITE request (type 6) that writes a slice of a caller's buffer at a 64-bit
 * offset in an open handle.
 */
using System.Globalization;

internal class SftpWritePacket : c_QQC
{
	private byte[] _buffer;

	private int _count;

	private int _bufferOffset;

	private byte[] _handle;

	private long _offset;

	private uint _requestId;

	public SftpWritePacket(uint requestId, byte[] handle, long offset, byte[] buffer, int bufferOffset, int count)
		: base(6)
	{
		_requestId = requestId;
		_handle = handle;
		_offset = offset;
		// The array is kept by reference, not copied, so its contents must stay unchanged until
		// c_CHA has run.
		_buffer = buffer;
		_bufferOffset = bufferOffset;
		_count = count;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_WRITE Id: {0}, Handle: 0x{1}, Offset: {2}, {3} byte{4}", _requestId, c_QQC.c_ASA(_handle), _offset, _count, (_count != 1) ? "s" : "");
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)6);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _handle, false);
		c_QQC.c_CHA(writer, _offset);
		byte[] instructions = _buffer;
		int beg = _bufferOffset;
		int count = _count;
		// Only count bytes starting at beg are sent; for example, beg 10 and count 4 send buffer
		// bytes 10 to 13.
		c_QQC.c_CHA(writer, instructions, beg, count, false);
	}
}
