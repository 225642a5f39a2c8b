using System;
using System.Security.Cryptography;

/// <summary>
/// Dss-Sig-Value ::= SEQUENCE { r INTEGER, s INTEGER }; the raw form is r and s side by side,
/// each as wide as the wider of the two and at least 20 bytes.
/// </summary>
internal class DSASignatureValue : c_WGA
{
	private c_AEA r;
	private c_AEA s;

	public DSASignatureValue()
	{
	}

	public DSASignatureValue(byte[] rawSignature)
	{
		if (rawSignature == null)
			throw new ArgumentNullException("rawSignature");
		if (rawSignature.Length == 0 || rawSignature.Length % 2 != 0)
			throw new CryptographicException("Invalid DSA signature length.");

		int half = rawSignature.Length / 2;
		byte[] rBytes = new byte[half];
		byte[] sBytes = new byte[half];
		Array.Copy(rawSignature, 0, rBytes, 0, half);
		Array.Copy(rawSignature, half, sBytes, 0, half);
		r = new c_AEA(rBytes, false);
		s = new c_AEA(sBytes, false);
	}

	public byte[] ToRawSignature()
	{
		byte[] rBytes = c_AEA.TrimLeadingZeros(r.c_OMA);
		byte[] sBytes = c_AEA.TrimLeadingZeros(s.c_OMA);
		int width = Math.Max(20, Math.Max(rBytes.Length, sBytes.Length));
		byte[] raw = new byte[2 * width];
		rBytes.CopyTo(raw, width - rBytes.Length);
		sBytes.CopyTo(raw, 2 * width - sBytes.Length);
		return raw;
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
		r = null;
		s = null;
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		switch (index)
		{
			case 0:
				return r = new c_AEA();
			case 1:
				return s = new c_AEA();
			default:
				throw new CryptographicException("Invalid DSA signature.");
		}
	}

	void c_WGA.c_T0()
	{
		if (s == null)
			throw new CryptographicException("Invalid DSA signature.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[] { r, s });
	}
}

/// <summary>
/// Decodes DER into an ASN.1 element (the c_MEA decoder under the name SecuritySettings uses).
/// </summary>
internal static class Asn
{
	public static void Deserialize(c_WGA element, byte[] encoded)
	{
		c_MEA.c_LEA(element, encoded);
	}
}

/// <summary>
/// Encodes an ASN.1 element as DER (the c_BHA writer under the name SecuritySettings uses).
/// </summary>
internal static class AsnSerializer
{
	public static byte[] Serialize(c_WGA element)
	{
		return c_BHA.c_WQA(element);
	}
}
