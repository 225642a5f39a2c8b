/*
 * Holds an SSH_FXP_DATA message (type 103). It is either created locally with only a request id
 * and an expected length, or parsed from a received byte range, in which case the length comes
 * from the data actually read.
 */
using System;
using System.Globalization;

internal class SftpDataPacket : c_QQC
{
	private byte[] _data;

	private int _length;

	private uint _requestId;

	public byte[] c_P0 => _data;

	public int c_YM => _length;

	public uint RequestId => _requestId;

	/// <summary>
	/// Only the id and the length are set here, so c_P0 stays null for packets built this way.
	/// </summary>
	public SftpDataPacket(uint requestId, int length)
		: base(103)
	{
		_requestId = requestId;
		_length = length;
	}

	public SftpDataPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
	{
		c_RQC reader = new c_RQC(buffer, offset, count, encoding);
		byte b = reader.c_SQC();
		if (b != 103)
		{
			throw new InvalidOperationException("Invalid message.");
		}
		_requestId = reader.c_O8C();
		_data = reader.c_DHD();
		// For parsed packets c_YM always equals c_P0.Length, because it is taken from the bytes
		// read.
		_length = _data.Length;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_DATA Id:{0}, Len: {1} byte{2})", _requestId, _length, (_length != 1) ? "s" : "");
	}
}
