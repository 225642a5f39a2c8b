using System;
using System.IO;

/// <summary>
/// Base of the primitive values. Content octets collect while decoding (a constructed, segmented
/// encoding is joined); c_OMA holds them afterwards.
/// </summary>
internal class c_TSB : c_WGA
{
	private c_XGA tag;
	private byte[] content;
	private MemoryStream stream;

	public c_TSB()
	{
	}

	public c_TSB(c_XGA tag, byte[] content)
	{
		this.tag = tag;
		this.content = content;
	}

	public virtual void c_YGA(c_XGA tag, bool constructed, int index)
	{
		if (this.stream == null)
		{
			this.tag = tag;
			this.stream = new MemoryStream();
		}
	}

	public c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		// Segments of a constructed string feed their octets back into this value.
		return new Segment(this);
	}

	public virtual void c_T0()
	{
		content = stream.ToArray();
		stream = null;
	}

	public void c_AHA(byte[] buffer, int offset, int count)
	{
		stream.Write(buffer, offset, count);
	}

	public void c_FHA(c_BHA writer)
	{
		writer.WritePrimitive(tag, content);
	}

	/// <summary>
	/// Gives the value a new tag and content.
	/// </summary>
	protected void SetValue(c_XGA tag, byte[] content)
	{
		this.tag = tag;
		this.content = content;
	}

	/// <summary>
	/// The DER encoding of this value.
	/// </summary>
	public byte[] c_YQA()
	{
		return c_BHA.c_WQA(this);
	}

	public byte[] c_OMA
	{
		get { return content; }
	}

	private class Segment : c_WGA
	{
		private readonly c_TSB owner;

		public Segment(c_TSB owner)
		{
			this.owner = owner;
		}

		public void c_YGA(c_XGA tag, bool constructed, int index)
		{
		}

		public c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
		{
			return this;
		}

		public void c_T0()
		{
		}

		public void c_AHA(byte[] buffer, int offset, int count)
		{
			owner.c_AHA(buffer, offset, count);
		}

		public void c_FHA(c_BHA writer)
		{
		}
	}
}
