/*
 * Parses an SSH_FXP_HANDLE reply (type 102). After checking the type byte it reads the request id
 * and the opaque handle bytes, which c_OKA exposes for later handle-based requests such as close,
 * read or write.
 */
using System;
using System.Globalization;

internal class SftpHandlePacket : c_QQC
{
	private byte[] _handle;

	private uint _requestId;

	public byte[] c_OKA => _handle;

	public uint RequestId => _requestId;

	public SftpHandlePacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
		: base(102)
	{
		c_RQC reader = new c_RQC(buffer, offset, count, encoding);
		byte b = reader.c_SQC();
		if (b != 102)
		{
			throw new InvalidOperationException("Invalid message.");
		}
		_requestId = reader.c_O8C();
		_handle = reader.c_DHD();
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_HANDLE Id: {0}, Handle: 0x{1}", _requestId, c_QQC.c_ASA(_handle));
	}
}
