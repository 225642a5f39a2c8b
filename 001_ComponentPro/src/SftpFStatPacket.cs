/*
 * Builds an SSH_FXP_FSTAT request (type 8) that asks for the attributes of an open handle.
 */
using System.Globalization;

internal class SftpFStatPacket : c_QQC
{
	private c_JVW _flags;

	private byte[] _handle;

	private uint _requestId;

	private int _version;

	public SftpFStatPacket(uint requestId, byte[] handle, c_JVW flags, int version)
		: base(8)
	{
		_version = version;
		_requestId = requestId;
		_handle = handle;
		_flags = flags;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_FSTAT Id: {0}, Handle: 0x{1}", _requestId, c_QQC.c_ASA(_handle));
	}

	public override void c_CHA(c_K8C writer)
	{
		c_QQC.c_CHA(writer, (byte)8);
		c_QQC.c_CHA(writer, _requestId);
		c_QQC.c_CHA(writer, _handle, false);
		// The flags word is sent only for protocol versions above 3; for version 3 or lower the
		// request ends after the handle.
		if (_version > 3)
		{
			c_QQC.c_CHA(writer, (uint)_flags);
		}
	}
}
