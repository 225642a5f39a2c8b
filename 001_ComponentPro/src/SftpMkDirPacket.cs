/*
 * Builds an SSH_FXP_MKDIR request (type 14) for a single path.
 */
using ComponentPro.Net;
using System.Globalization;

internal class SftpMkDirPacket : c_QQC
{
	private SftpFileAttributes _attributes;

	private string _path;

	private uint _requestId;

	private SftpVersionPacket _serverVersion;

	public SftpMkDirPacket(uint requestId, string path, SftpVersionPacket serverVersion)
		: base(14)
	{
		_serverVersion = serverVersion;
		_requestId = requestId;
		_path = path;
		// Callers cannot pass attributes here, because the constructor always creates a fresh
		// SftpFileAttributes; c_CHA writes it in the format of the saved server version.
		_attributes = new SftpFileAttributes();
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_MKDIR Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)14);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
		_attributes.c_CHA(writer, _serverVersion);
	}
}
