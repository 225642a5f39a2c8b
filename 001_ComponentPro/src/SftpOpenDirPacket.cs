/*
 * Builds an SSH_FXP_OPENDIR request (type 11) that asks the server for a directory handle; c_CHA
 * writes the type byte, the request id and the path.
 */
using System.Globalization;

internal class SftpOpenDirPacket : c_QQC
{
	private string _path;

	private uint _requestId;

	public SftpOpenDirPacket(uint requestId, string path)
		: base(11)
	{
		_requestId = requestId;
		_path = path;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_OPENDIR Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)11);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
	}
}
