/*
 * Parses an SSH_FXP_NAME reply (type 104) into an array of SftpFileInfo entries. After the type
 * check it reads the request id and an item count. It then builds each entry from the same reader
 * in turn, passing along the session, the base path, the version and the link-resolution setting.
 */
using ComponentPro.Net;
using System;
using System.Collections;
using System.Globalization;
using System.Text;

internal class SftpNamePacket : c_QQC
{
	private SftpFileInfo[] _files;

	private uint _requestId;

	public SftpFileInfo[] c_DJB => _files;

	public uint RequestId => _requestId;

	public SftpNamePacket(Sftp sftp, string path, byte[] buffer, int offset, int count, Encoding encoding, int version, bool resolveLinks)
		: base(104)
	{
		c_RQC reader = new c_RQC(buffer, offset, count, encoding);
		byte b = reader.c_SQC();
		if (b != 104)
		{
			throw new InvalidOperationException("Invalid message.");
		}
		_requestId = reader.c_O8C();
		uint itemCount = reader.c_O8C();
		ArrayList arrayList = new ArrayList();
		// A count of zero yields an empty array. Each entry consumes its own bytes from the
		// reader, so entries must be read strictly in order.
		for (int i = 0; i < itemCount; i++)
		{
			SftpFileInfo item = new SftpFileInfo(sftp, path, reader, version, resolveLinks);
			arrayList.Add(item);
		}
		_files = (SftpFileInfo[])arrayList.ToArray(typeof(SftpFileInfo));
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_NAME Id: {0}, {1} item{2}", _requestId, _files.Length, (_files.Length != 1) ? "s" : "");
	}
}
