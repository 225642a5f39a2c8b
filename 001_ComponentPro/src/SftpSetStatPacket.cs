/*
 * Builds an SSH_FXP_SETSTAT request (type 9) that applies the caller's attributes to a path rather
 * than to a handle. The server version is held so that the attribute block is encoded in the
 * format that version expects, after the type, the id and the path.
 */
using ComponentPro.Net;
using System.Globalization;

internal class SftpSetStatPacket : c_QQC
{
	private SftpFileAttributes _attributes;

	private string _path;

	private uint _requestId;

	private SftpVersionPacket _serverVersion;

	public SftpSetStatPacket(uint requestId, string path, SftpFileAttributes attributes, SftpVersionPacket serverVersion)
		: base(9)
	{
		_serverVersion = serverVersion;
		_requestId = requestId;
		_path = path;
		_attributes = attributes;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_SETSTAT Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)9);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
		_attributes.c_CHA(writer, _serverVersion);
	}
}
