using System.Globalization;

/// <summary>
/// Rename through the extended message 200, naming the extension before the two paths.
/// </summary>
internal class SftpPosixRenamePacket : c_QQC
{
	public const string ExtensionName = "posix-rename@openssh.com";

	private string _newPath;

	private string _oldPath;

	private uint _requestId;

	public SftpPosixRenamePacket(uint requestId, string oldPath, string newPath)
		: base(200)
	{
		_requestId = requestId;
		_oldPath = oldPath;
		_newPath = newPath;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_EXTENDED Id:{0}, '{1}', Old Path: '{2}', New Path: '{3}'", _requestId, ExtensionName, _oldPath, _newPath);
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)200);
		c_QQC.c_CHA(writer, _requestId);
		// The server dispatches on this name, so it must be sent before the paths.
		c_QQC.c_CHA(writer, ExtensionName);
		c_QQC.c_CHA(writer, _oldPath);
		c_QQC.c_CHA(writer, _newPath);
	}
}
