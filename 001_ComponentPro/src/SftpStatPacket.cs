/*
 * Builds either SSH_FXP_STAT (type 17), which follows symbolic links, or SSH_FXP_LSTAT (type 7),
 * which reports on the link itself; followLinks chooses which.
 */
using System.Globalization;

internal class SftpStatPacket : c_QQC
{
	private c_JVW _flags;

	private bool _followLinks;

	private string _path;

	private uint _requestId;

	private int _version;

	public SftpStatPacket(uint requestId, string path, bool followLinks, c_JVW flags, int version)
		: base(followLinks ? (byte)17 : (byte)7)
	{
		_version = version;
		_requestId = requestId;
		_path = path;
		_followLinks = followLinks;
		_flags = flags;
	}

	public override string ToString()
	{
		if (_followLinks)
		{
			return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_STAT Id: {0}, Path: '{1}'", _requestId, _path);
		}
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_LSTAT Id: {0}, Path: '{1}'", _requestId, _path);
	}

	public override void c_CHA(c_K8C writer)
	{
		if (_followLinks)
		{
			c_QQC.c_CHA(writer, (byte)17);
		}
		else
		{
			c_QQC.c_CHA(writer, (byte)7);
		}
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _path);
		// The attribute flags word is appended only above version 3; for example, version 3 sends
		// just the type, the id and the path.
		if (_version > 3)
		{
			c_QQC.c_CHA(writer, (uint)_flags);
		}
	}
}
