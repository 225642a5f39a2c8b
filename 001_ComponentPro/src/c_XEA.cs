using System;
using System.Numerics;

/// <summary>
/// Big integer read from and written to big-endian bytes. With signed true the bytes are two's
/// complement (the ASN.1 INTEGER content form); otherwise they are an unsigned magnitude.
/// </summary>
internal class c_XEA
{
	private readonly BigInteger value;

	public c_XEA(int value)
	{
		this.value = value;
	}

	public c_XEA(byte[] data, bool signed)
	{
		if (data == null)
			throw new ArgumentNullException("data");

		byte[] little = new byte[data.Length + (signed ? 0 : 1)];
		for (int i = 0; i < data.Length; i++)
			little[i] = data[data.Length - 1 - i];
		value = new BigInteger(little);
	}

	/// <summary>
	/// Minimal big-endian bytes. Signed output keeps a leading zero for a positive value whose top
	/// bit is set; unsigned output drops it (and refuses a negative value).
	/// </summary>
	public byte[] c_YEA(bool signed)
	{
		if (!signed && value.Sign < 0)
			throw new OverflowException("Negative value has no unsigned form.");

		byte[] little = value.ToByteArray();
		int length = little.Length;
		if (!signed && length > 1 && little[length - 1] == 0)
			length--;

		byte[] result = new byte[length];
		for (int i = 0; i < length; i++)
			result[i] = little[length - 1 - i];
		return result;
	}

	public int c_E2A()
	{
		return (int)value;
	}
}
