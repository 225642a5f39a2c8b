/*
 * Builds an outgoing SSH_FXP_CLOSE request (type 4) that releases a server handle; c_CHA writes
 * the type byte, the request id and the handle, in that order.
 */
using System.Globalization;

internal class SftpClosePacket : c_QQC
{
	private byte[] _handle;

	private uint _requestId;

	public SftpClosePacket(uint requestId, byte[] handle)
		: base(4)
	{
		_requestId = requestId;
		_handle = handle;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_CLOSE Id: {0}, Handle: 0x{1}", _requestId, c_QQC.c_ASA(_handle));
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)4);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _handle, false);
	}
}
