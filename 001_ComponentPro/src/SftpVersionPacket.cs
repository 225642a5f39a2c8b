/*
 * Parses the server's SSH_FXP_VERSION reply (type 2): first the protocol version, then name/value
 * extension pairs until the reader runs out of bytes. Extensions are kept in a hashtable for
 * lookup by name. Request packets receive this object so they can encode attributes for the
 * negotiated version.
 */
using ComponentPro.Net;
using System;
using System.Collections;
using System.Globalization;

internal class SftpVersionPacket : c_QQC
{
	private SftpServerBrand _serverBrand;

	private readonly int _version;

	private readonly Hashtable _extensions = new Hashtable();

	public int c_AB => _version;

	public SftpServerBrand c_PYW
	{
		get
		{
			return _serverBrand;
		}
		set
		{
			_serverBrand = value;
		}
	}

	public SftpVersionPacket(byte[] buffer, int offset, int count, System.Text.Encoding encoding)
		: base(2)
	{
		c_RQC reader = new c_RQC(buffer, offset, count, encoding);
		byte b = reader.c_SQC();
		if (b != 2)
		{
			throw new InvalidOperationException("Invalid message.");
		}
		_version = (int)reader.c_O8C();
		while (reader.c_KTC > 0)
		{
			string key = reader.c_WQC();
			string value = reader.c_WQC();
			// Only the first value for a repeated extension name is kept; skipping the duplicate
			// avoids the exception Hashtable.Add throws on an existing key.
			if (!_extensions.ContainsKey(key))
			{
				_extensions.Add(key, value);
			}
		}
	}

	public string c_NYW(string name)
	{
		// Returns null for an unknown name, because the Hashtable indexer yields null and the as
		// cast passes it through.
		return _extensions[name] as string;
	}

	public string[] GetExtensionNames()
	{
		string[] array = new string[_extensions.Keys.Count];
		_extensions.Keys.CopyTo(array, 0);
		return array;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_VERSION v{0} - {1} extension{2})", _version, _extensions.Count, (_extensions.Count != 1) ? "s" : "");
	}
}
