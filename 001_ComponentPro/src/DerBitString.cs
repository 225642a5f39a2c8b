/*
 * Encode puts the unused-bit count ahead of the bits when one is built; on decoding, c_YGA checks
 * the tag, c_T0 rejects bad content, and Value returns the bits without the count octet.
 */
using System;

/// <summary>
/// BIT STRING: the content is the count of unused bits in the last octet, then the bits.
/// </summary>
internal class DerBitString : c_TSB
{
	public DerBitString()
	{
	}

	public DerBitString(byte[] value, int unusedBits)
		: base(c_XGA.c_ERB, Encode(value, unusedBits))
	{
	}

	public override void c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ERB, tag, constructed);
		base.c_YGA(tag, constructed, index);
	}

	public override void c_T0()
	{
		base.c_T0();
		// Empty content lacks the count octet, and more than 7 unused bits can't fit one octet.
		if (c_OMA.Length == 0 || c_OMA[0] > 7)
			throw new System.Security.Cryptography.CryptographicException("Invalid BIT STRING.");
	}

	public byte[] Value
	{
		get
		{
			byte[] value = new byte[c_OMA.Length - 1];
			Array.Copy(c_OMA, 1, value, 0, value.Length);
			return value;
		}
	}

	private static byte[] Encode(byte[] value, int unusedBits)
	{
		if (value == null)
			throw new ArgumentNullException("value");
		byte[] content = new byte[value.Length + 1];
		// For example, value {0xA0} with 5 unused bits gives content {0x05, 0xA0}; the count isn't
		// range-checked here.
		content[0] = (byte)unusedBits;
		value.CopyTo(content, 1);
		return content;
	}
}
