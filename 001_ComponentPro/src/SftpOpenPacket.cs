/*
 * Builds an SSH_FXP_OPEN request (type 3) for a file path.
 */
using ComponentPro.Net;
using System.Globalization;

internal class SftpOpenPacket : c_QQC
{
	private SftpFileAttributes _attributes;

	private string _path;

	private uint _flags;

	private uint _requestId;

	private SftpVersionPacket _serverVersion;

	public SftpOpenPacket(uint requestId, string path, c_WWW openMode, SftpVersionPacket serverVersion)
		: base(3)
	{
		_serverVersion = serverVersion;
		_requestId = requestId;
		_path = path;
		// The c_WWW open mode is cast straight to the 32-bit flag word sent on the wire, so its
		// numeric values must match the protocol's flag bits.
		_flags = (uint)openMode;
		_attributes = new SftpFileAttributes();
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_OPEN Id: {0}, Path: '{1}', Flag: {2}", _requestId, _path, _flags);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)3);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
		c_QQC.c_CHA(writer, _flags);
		// A default-constructed attribute block is always sent after the flags, encoded in the
		// server version's format.
		_attributes.c_CHA(writer, _serverVersion);
	}
}
