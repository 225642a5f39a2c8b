/*
 * Wraps a byte payload under tag c_XGA.c_FRB. Constructors copy the input unless copy is false, so
 * later changes to the caller's array do not reach it. c_AFA fills an empty instance from encoded
 * bytes, and c_YGA rejects other tags before the base handling runs.
 */
using System;

internal class c_DGA : c_TSB
{
	internal c_DGA() {
	}

	public c_DGA(byte[] data) : this(data, true)
	{
	}

	public c_DGA(byte[] data, bool copy) : base(c_XGA.c_FRB, copy ? CopyBytes(data, 0, data.Length) : data)
	{
	}
	
	public c_DGA(byte[] data, int offset, int count) : this(CopyBytes(data, offset, count), true)
	{
	}

	public override void c_YGA(c_XGA tag, bool constructed, int contextTag) {
		c_MEA.c_ARA(c_XGA.c_FRB, tag, constructed);
		base.c_YGA(tag, constructed, contextTag);
	}

	public static c_DGA c_AFA(byte[] encoded) {
		c_DGA octetString = new c_DGA();
		c_MEA.c_LEA(octetString, encoded, 0, encoded.Length);
		return octetString;
	}

	private static byte[] CopyBytes(byte[] data, int offset, int count) {
		if (data == null) {
			throw new ArgumentNullException("data");
		}
		byte[] result = new byte[count];
		Array.Copy(data, offset, result, 0, count);
		return result;
	}
}
