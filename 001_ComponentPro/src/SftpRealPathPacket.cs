/*
 * Builds an SSH_FXP_REALPATH request (type 16) that asks the server to canonicalize a path; c_CHA
 * writes the type byte, the request id and the path.
 */
using System.Globalization;

internal class SftpRealPathPacket : c_QQC
{
	private string _path;

	private uint _requestId;

	public SftpRealPathPacket(uint requestId, string path)
		: base(16)
	{
		_requestId = requestId;
		_path = path;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_REALPATH Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)16);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
	}
}
