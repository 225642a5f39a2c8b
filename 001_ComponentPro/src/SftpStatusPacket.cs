/*
 * Parses an SSH_FXP_STATUS reply (type 101) into its request id, status code and message text.
 */
using System;
using System.Globalization;

internal class SftpStatusPacket : c_QQC
{
	private uint _code;

	private string _message;

	private uint _requestId;

	public uint c_DYW => _code;

	public string c_M1D => _message;

	public uint RequestId => _requestId;

	public SftpStatusPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
		: base(101)
	{
		c_RQC reader = new c_RQC(buffer, offset, count, encoding);
		byte b = reader.c_SQC();
		if (b != 101)
		{
			throw new InvalidOperationException("Invalid message.");
		}
		_requestId = reader.c_O8C();
		_code = reader.c_O8C();
		// The message is read only if the reader reports bytes left after the code; otherwise it
		// becomes an empty string rather than null, so c_M1D never returns null.
		if (reader.c_KTC > 0)
		{
			_message = reader.c_WQC();
			return;
		}
		_message = "";
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_STATUS Id: {0}, Code: {1}, Message: '{2}'", _requestId, _code, _message);
	}
}
