/*
 * Builds an SSH_FXP_FSETSTAT request (type 10) that sets attributes on an open handle. The server
 * version packet is kept so that c_CHA can have the attributes serialize themselves in the format
 * that version expects, after the type byte, the id and the handle.
 */
using ComponentPro.Net;
using System.Globalization;

internal class SftpFSetStatPacket : c_QQC
{
	private SftpFileAttributes _attributes;

	private byte[] _handle;

	private uint _requestId;

	private SftpVersionPacket _serverVersion;

	public SftpFSetStatPacket(uint requestId, byte[] handle, SftpFileAttributes attributes, SftpVersionPacket serverVersion)
		: base(10)
	{
		_serverVersion = serverVersion;
		_requestId = requestId;
		_handle = handle;
		_attributes = attributes;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_FSETSTAT Id: {0}, Handle: 0x{1}", _requestId, c_QQC.c_ASA(_handle));
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)10);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _handle, false);
		_attributes.c_CHA(writer, _serverVersion);
	}
}
