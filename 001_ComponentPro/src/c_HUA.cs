using System;

/// <summary>
/// EXPLICIT [n]: a constructed context-specific element wrapping one complete inner element.
/// </summary>
internal class c_HUA : c_WGA
{
	private readonly c_WGA inner;
	private readonly int tagNo;

	public c_HUA(c_WGA inner, int tagNo)
	{
		if (inner == null)
			throw new ArgumentNullException("inner");
		this.inner = inner;
		this.tagNo = tagNo;
	}

	public void c_YGA(c_XGA tag, bool constructed, int index)
	{
		// The element must be context-specific and constructed; a primitive [n] is rejected.
		c_MEA.c_ARA(c_XGA.c_EVA, tag, constructed);
		if (!constructed)
			throw new System.Security.Cryptography.CryptographicException("Explicit tag must be constructed.");
	}

	public c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		// Every child goes to the one inner element, whatever its tag or index.
		return inner;
	}

	public void c_T0()
	{
	}

	public void c_AHA(byte[] buffer, int offset, int count)
	{
	}

	public void c_FHA(c_BHA writer)
	{
		// The inner element is encoded in full and then wrapped, so its own tag is kept
		// (EXPLICIT). 0xA0 marks context-specific constructed.
		writer.WriteElement(0xA0, tagNo, c_BHA.c_WQA(inner));
	}
}
