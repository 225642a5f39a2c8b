/*
 * Builds the standard SSH_FXP_RENAME request (type 18); c_CHA writes the type byte and the request
 * id, then the old path before the new path. SftpPosixRenamePacket sends the same two paths
 * through an extension request instead.
 */
using System.Globalization;

internal class SftpRenamePacket : c_QQC
{
	private string _newPath;

	private string _oldPath;

	private uint _requestId;

	public SftpRenamePacket(uint requestId, string oldPath, string newPath)
		: base(18)
	{
		_requestId = requestId;
		_oldPath = oldPath;
		_newPath = newPath;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_RENAME Id: {0}, Old Path: '{1}', New Path: '{2}'", _requestId, _oldPath, _newPath);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)18);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _oldPath);
		c_QQC.c_CHA(writer, _newPath);
	}
}
