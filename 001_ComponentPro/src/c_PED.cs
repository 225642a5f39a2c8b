/*
 * Builds and parses the certificate message of a TLS handshake. After the 4-byte header written by
 * the base class come a 3-byte big-endian length for the whole list, then each certificate as a
 * 3-byte length followed by its bytes. One constructor sums these sizes from a certificate list.
 * The other decodes a received buffer and throws a DecodeError TlsException when a length runs
 * past the data.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ComponentPro.Net;

/// <summary>
/// Certificate handshake message.
/// </summary>
internal class c_PED : c_G6C
{
	c_RHA certificates;
	/// <summary>
	/// Holds the byte size of the list body, excluding the list's own 3-byte prefix.
	/// </summary>
	int certificatesLength;

	/// <summary>
	/// Creates new instance.
	/// </summary>
	public c_PED (c_RHA certs):
		base (c_H6C.c_Y4B)
	{
		this.certificates = certs;
		certificatesLength = 0;
		// Each entry costs its 3-byte length prefix plus its bytes. For certificates of 1000 and
		// 500 bytes, this gives 1003 + 503 = 1506.
		for (int i = 0; i < this.certificates.c_VE; i++)
			this.certificatesLength += 3 + this.certificates [i].c_J6 ().Length;
	}

	/// <summary>
	/// Creates new instance.
	/// </summary>
	public c_PED(byte[] buffers, int start_pos, int length):
		base(c_H6C.c_Y4B)
	{
		// Skips the 4-byte handshake header, and requires at least the 3-byte list length after
		// it.
		int i = start_pos + 4;
		if (start_pos + length < i + 3)
		{
			throw new TlsException(AlertDescription.DecodeError, String.Format("Invalid {0} message.", "Certificate"));
		}
		// Reads a 24-bit big-endian length. For example, the bytes 00 05 E2 give 1506.
		int cslen = buffers[i] * 0x10000 + buffers[i + 1] * 0x100 + buffers[i + 2];
		this.certificatesLength = cslen;
		i += 3;
		int pos = i + cslen;
		this.certificates = new c_RHA();
		while (i < pos)
		{
			// Each entry's length prefix and its body are both checked against the end of the
			// received data before copying.
			if (start_pos + length < i + 3)
			{
				throw new TlsException(AlertDescription.DecodeError, String.Format("Invalid {0} message.", "Certificate"));
			}
			int certlen = buffers[i] * 0x10000 + buffers[i + 1] * 0x100 + buffers[i + 2];
			if (start_pos + length < i + 3 + certlen)
			{
				throw new TlsException(AlertDescription.DecodeError, String.Format("Invalid {0} message.", "Certificate"));
			}
			byte[] certb = new byte[certlen];
			Array.Copy(buffers, i + 3, certb, 0, certlen);
			c_G6 cert = new c_G6(certb);
			this.certificates.c_DE(cert);
			i += 3 + certlen;
		}
	}

	/// <summary>
	/// Serializes object to byte array.
	/// </summary>
	/// <param name="buffer">Buffer to which to serialize.</param>
	/// <param name="offset">Position in buffer to start copying.</param>
	public override void c_FEA(byte[] buffer, int offset)
	{
		base.c_FEA(buffer, offset);
		offset += 4;
		// Writes the list length big-endian in three bytes, matching the parser.
		buffer[offset] = (byte)((this.certificatesLength >> 0x10) & 0xFF);
		buffer[offset + 1] = (byte)((this.certificatesLength >> 8) & 0xFF);
		buffer[offset + 2] = (byte)(this.certificatesLength & 0xFF);
		offset += 3;
		for (int i = 0; i < this.certificates.c_VE; i++)
		{
			byte[] certb = this.certificates[i].c_J6();
			buffer[offset] = (byte)((certb.Length >> 0x10) & 0xFF);
			buffer[offset + 1] = (byte)((certb.Length >> 8) & 0xFF);
			buffer[offset + 2] = (byte)(certb.Length & 0xFF);
			offset += 3;
			certb.CopyTo(buffer, offset);
			offset += certb.Length;
		}
	}

	/// <summary>
	/// Gets certificates.
	/// </summary>
	public c_RHA c_UPA
	{
		get
		{
			return this.certificates;
		}
	}

	/// <summary>
	/// Gets length of serialized data.
	/// </summary>
	public override int c_YM
	{
		get
		{
			// Header, list prefix and body give 4 + 3 + 1506 = 1513 for the two-certificate
			// example.
			return 4 + 3 + this.certificatesLength;
		}
	}
}
