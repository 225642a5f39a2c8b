/*
 * Builds, parses and serializes the TLS CertificateRequest handshake body. It holds a list of
 * certificate types with a one-byte length, then a list of two-byte signature algorithm codes with
 * a two-byte length (present only for TLS 1.2 and later), then a list of distinguished names with
 * a two-byte total length, each name carrying its own two-byte length. All multi-byte lengths are
 * big-endian. One constructor makes an outbound message and the other decodes received bytes.
 * c_FEA writes the layout, and c_YM must report exactly the size c_FEA writes.
 */
using System;
using System.Collections;
using ComponentPro.Net;
using ComponentPro.Security.Certificates;

internal class c_F6C : c_G6C
{
	/// <summary>
	/// For the outbound form the certificate types are fixed to 1 and 2. Below TLS12,
	/// signatureAlgorithms stays null, so neither c_FEA nor c_YM emits that list.
	/// </summary>
	public c_F6C(DistinguishedName[] names, TlsSslProtocol protocol)
		: base(c_H6C.c_J6C)
	{
		distinguishedNames = names;
		certificateTypes = new byte[] { 1, 2 };
		if (protocol >= TlsSslProtocol.TLS12)
		{
			signatureAlgorithms = new UInt16[]
			{
				0x101, 
				0x201, 
				0x401, 
				0x501, 
				0x601, 
				0x202, 
			};
		}
	}

	/// <summary>
	/// Every read is checked against start + count, and any overrun throws a DecodeError
	/// TlsException. The four header bytes at start are skipped without being examined.
	/// </summary>
	public c_F6C(byte[] buffer, int start, int count, TlsSslProtocol protocol)
		: base(c_H6C.c_J6C)
	{
		int position = start + 4; //// Skip header
		if (start + count < position + 1)
		{
			throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "CertificateRequest"));
		}
		int length = buffer[position];
		position++;
		if (start + count < position + length)
		{
			throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "CertificateRequest"));
		}
		certificateTypes = new byte[length];
		Array.Copy(buffer, position, certificateTypes, 0, length);
		position += length;
		if (protocol >= TlsSslProtocol.TLS12)
		{
			if (start + count < position + 2)
			{
				throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "CertificateRequest"));
			}
			length = buffer[position] * 0x100 + buffer[position + 1];
			position += 2;
			// The list length is in bytes and each code takes two, so an odd length is rejected.
			// For example, bytes 0x00 0x0C give 12 bytes, which is six codes.
			if (start + count < position + length || (length & 1) != 0)
			{
				throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "CertificateRequest"));
			}
			length /= 2;
			signatureAlgorithms = new UInt16[length];
			for (int i = 0; i < length; i++)
			{
				signatureAlgorithms[i] = (UInt16)(buffer[position] * 0x100 + buffer[position + 1]);
				position += 2;
			}
		}
		if (start + count < position + 2)
		{
			throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "CertificateRequest"));
		}
		length = buffer[position] * 0x100 + buffer[position + 1];
		position += 2;
		// A total length of zero never enters the loop and yields an empty name array.
		int end = position + length;
		ArrayList names = new ArrayList();
		while (position < end)
		{
			if (start + count < position + 2)
			{
				throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "CertificateRequest"));
			}
			length = buffer[position] * 0x100 + buffer[position + 1];
			if (start + count < position + 2 + length)
			{
				throw new TlsException(AlertDescription.DecodeError, string.Format("Invalid {0} message.", "CertificateRequest"));
			}
			byte[] data = new byte[length];
			Array.Copy(buffer, position + 2, data, 0, length);
			DistinguishedName name = new DistinguishedName(data);
			names.Add(name);
			position += 2 + length;
		}
		distinguishedNames = (DistinguishedName[])names.ToArray(typeof(DistinguishedName));
	}

	public override void c_FEA(byte[] buffer, int offset)
	{
		// The base call runs first at the original offset, and then field writing starts past the
		// four header bytes.
		base.c_FEA(buffer, offset);
		offset += 4; //// Hanshake header
		buffer[offset] = (byte)certificateTypes.Length;
		offset++;
		certificateTypes.CopyTo(buffer, offset);
		offset += certificateTypes.Length;
		if (null != signatureAlgorithms)
		{
			int algorithmsLength = signatureAlgorithms.Length * 2;
			buffer[offset] = (byte)((algorithmsLength >> 8) & 0xFF);
			buffer[offset + 1] = (byte)(algorithmsLength & 0xFF);
			offset += 2;
			for (int i = 0; i < signatureAlgorithms.Length; i++)
			{
				buffer[offset] = (byte)(signatureAlgorithms[i] >> 8);
				buffer[offset + 1] = (byte)(signatureAlgorithms[i] & 0xFF);
				offset += 2;
			}
		}
		// The names' total length is unknown until each name is encoded, so two bytes are reserved
		// here and filled in after the loop.
		offset += 2; //// To write length
		int namesStart = offset;
		for (int i = 0; i < distinguishedNames.Length; i++)
		{
			byte[] nameData = distinguishedNames[i].ToArray();
			buffer[offset] = (byte)((nameData.Length >> 8) & 0xFF);
			buffer[offset + 1] = (byte)(nameData.Length & 0xFF);
			offset += 2;
			nameData.CopyTo(buffer, offset);
			offset += nameData.Length;
		}
		// Example: two names of 10 and 20 bytes take 2+10+2+20 = 34 bytes, written as 0x00 0x22 in
		// the reserved slot.
		offset -= namesStart;
		buffer[namesStart - 2] = (byte)((offset >> 8) & 0xFF);
		buffer[namesStart - 1] = (byte)(offset & 0xFF);
	}

	public DistinguishedName[] c_O6C
	{
		get { return distinguishedNames; }
	}

	public override int c_YM
	{
		get
		{
			// Mirrors c_FEA byte for byte, encoding each name again to measure it. The default TLS
			// 1.2 message with no names is 4 + 1 + 2 + 2 + 12 + 2 = 23 bytes.
			int size = 4;
			size += (1 + certificateTypes.Length);
			if (null != signatureAlgorithms)
			{
				size += 2 + (signatureAlgorithms.Length * 2);
			}
			size += 2;
			for (int i = 0; i < distinguishedNames.Length; i++)
			{
				size += distinguishedNames[i].ToArray().Length + 2;
			}
			return size;
		}
	}

	private UInt16[] signatureAlgorithms;
	private DistinguishedName[] distinguishedNames;
	private byte[] certificateTypes;
}
