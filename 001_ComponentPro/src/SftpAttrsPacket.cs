/*
 * Parses an incoming SSH_FXP_ATTRS reply (type 105) from a byte range. The constructor checks the
 * type byte and reads the request id. It then passes the same reader to SftpFileAttributes, whose
 * layout depends on the negotiated protocol version.
 */
using ComponentPro.Net;
using System;
using System.Globalization;
using System.Text;

internal class SftpAttrsPacket : c_QQC
{
	private SftpFileAttributes _attributes;

	private uint _requestId;

	public SftpFileAttributes c_YU => _attributes;

	public uint RequestId => _requestId;

	public SftpAttrsPacket(byte[] buffer, int offset, int count, Encoding encoding, int version)
		: base(105)
	{
		c_RQC reader = new c_RQC(buffer, offset, count, encoding);
		byte b = reader.c_SQC();
		if (b != 105)
		{
			throw new InvalidOperationException("Invalid message.");
		}
		_requestId = reader.c_O8C();
		_attributes = new SftpFileAttributes(reader, version);
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_ATTRS Id: {0}", _requestId);
	}
}
