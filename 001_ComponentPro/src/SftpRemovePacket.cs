/*
 * Builds an SSH_FXP_REMOVE request (type 13) that deletes a file at a path; c_CHA writes the type
 * byte, the request id and the path, in that order.
 */
using System.Globalization;

internal class SftpRemovePacket : c_QQC
{
	private string _path;

	private uint _requestId;

	public SftpRemovePacket(uint requestId, string path)
		: base(13)
	{
		_requestId = requestId;
		_path = path;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_REMOVE Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)13);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
	}
}
