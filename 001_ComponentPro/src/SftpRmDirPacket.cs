/*
 * Builds an SSH_FXP_RMDIR request (type 15) that removes a directory at a path; c_CHA writes the
 * type byte, the request id and the path, in order.
 */
using System.Globalization;

internal class SftpRmDirPacket : c_QQC
{
	private string _path;

	private uint _requestId;

	public SftpRmDirPacket(uint requestId, string path)
		: base(15)
	{
		_requestId = requestId;
		_path = path;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_RMDIR Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)15);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
	}
}
