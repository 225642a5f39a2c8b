/*
 * Builds the SSH_FXP_INIT message (type 1) that starts an SFTP session; it carries only the type
 * byte and the client's protocol version.
 */
using System;
using System.Globalization;

internal class SftpInitPacket : c_QQC
{
	private readonly uint _version;

	public SftpInitPacket(int version)
		: base(1)
	{
		_version = (uint)version;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_INIT Version: {0}", _version);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)1);
		c_QQC.c_CHA(writer, _version);
	}
}
