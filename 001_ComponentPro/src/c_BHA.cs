using System;
using System.Collections;
using System.IO;

/// <summary>
/// DER writer. Constructed values are encoded into memory first so that every length is definite.
/// </summary>
internal class c_BHA
{
	private readonly Stream stream;

	public c_BHA(Stream stream)
	{
		if (stream == null)
			throw new ArgumentNullException("stream");
		this.stream = stream;
	}

	public void c_CHA(c_WGA element)
	{
		element.c_FHA(this);
	}

	public void c_WHB()
	{
		stream.Flush();
	}

	public void c_CRA(c_WGA[] items)
	{
		c_AJB(c_XGA.c_ZQA, items);
	}

	/// <summary>
	/// Writes a SEQUENCE or SET of the given elements; the members of a SET are sorted by their
	/// encodings as DER requires.
	/// </summary>
	public void c_AJB(c_XGA tag, IEnumerable items)
	{
		ArrayList encodings = new ArrayList();
		foreach (c_WGA item in items)
			encodings.Add(c_WQA(item));
		if (tag == c_XGA.c_QQA)
			encodings.Sort(new EncodingComparer());

		MemoryStream content = new MemoryStream();
		foreach (byte[] encoding in encodings)
			content.Write(encoding, 0, encoding.Length);
		WriteElement(0x20, (int)tag, content.ToArray());
	}

	/// <summary>
	/// IMPLICIT [n]: the inner element's own tag is replaced by the context-specific tag n, keeping
	/// its constructed bit.
	/// </summary>
	public void c_FVA(int tagNo, c_WGA inner)
	{
		byte[] encoded = c_WQA(inner);
		int pos = 1;
		if ((encoded[0] & 0x1F) == 0x1F)
		{
			while ((encoded[pos] & 0x80) != 0)
				pos++;
			pos++;
		}
		WriteTag(0x80 | (encoded[0] & 0x20), tagNo);
		stream.Write(encoded, pos, encoded.Length - pos);
	}

	/// <summary>
	/// Each element is encoded whole in memory, so a write needs no opening or closing step.
	/// </summary>
	public void BeginWrite()
	{
	}

	public void EndWrite()
	{
	}

	public void c_GTB(byte[] data)
	{
		stream.Write(data, 0, data.Length);
	}

	public void WritePrimitive(c_XGA tag, byte[] content)
	{
		int number = tag == c_XGA.c_HTB ? (int)c_XGA.c_FRB : (int)tag;
		WriteElement(0, number, content);
	}

	public void WriteElement(int classAndForm, int tagNo, byte[] content)
	{
		WriteTag(classAndForm, tagNo);
		WriteLength(content.Length);
		stream.Write(content, 0, content.Length);
	}

	private void WriteTag(int classAndForm, int tagNo)
	{
		if (tagNo < 0x1F)
		{
			stream.WriteByte((byte)(classAndForm | tagNo));
			return;
		}

		stream.WriteByte((byte)(classAndForm | 0x1F));
		for (int shift = 28; shift > 0; shift -= 7)
		{
			if (tagNo >= (1 << shift))
				stream.WriteByte((byte)(((tagNo >> shift) & 0x7F) | 0x80));
		}
		stream.WriteByte((byte)(tagNo & 0x7F));
	}

	private void WriteLength(int length)
	{
		if (length < 0x80)
		{
			stream.WriteByte((byte)length);
			return;
		}

		int count = length > 0xFFFFFF ? 4 : length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
		stream.WriteByte((byte)(0x80 | count));
		for (int i = count - 1; i >= 0; i--)
			stream.WriteByte((byte)(length >> (8 * i)));
	}

	public static byte[] c_WQA(c_WGA element)
	{
		MemoryStream output = new MemoryStream();
		c_BHA writer = new c_BHA(output);
		writer.c_CHA(element);
		writer.c_WHB();
		return output.ToArray();
	}

	internal class EncodingComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			byte[] a = (byte[])x;
			byte[] b = (byte[])y;
			for (int i = 0; i < a.Length && i < b.Length; i++)
			{
				if (a[i] != b[i])
					return a[i].CompareTo(b[i]);
			}
			return a.Length.CompareTo(b.Length);
		}
	}
}
