/*
 * Builds an SSH_FXP_READLINK request (type 19) that asks the server for the target of a symbolic
 * link; only the type byte, the request id and the path are written.
 */
using System.Globalization;

internal class SftpReadLinkPacket : c_QQC
{
	private string _path;

	private uint _requestId;

	public SftpReadLinkPacket(uint requestId, string path)
		: base(19)
	{
		_requestId = requestId;
		_path = path;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_READLINK Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)19);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
	}
}
