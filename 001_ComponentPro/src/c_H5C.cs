using System;

/// <summary>
/// A byte queue: Write adds at the end, c_J5C copies bytes from a position, c_K5C drops bytes
/// from the front and c_NE empties it.
/// </summary>
internal class c_H5C
{
	private byte[] data = new byte[256];
	private int length;

	public int Length
	{
		get { return length; }
	}

	public void Write(byte[] buffer, int offset, int count)
	{
		if (length + count > data.Length)
		{
			byte[] larger = new byte[Math.Max(data.Length * 2, length + count)];
			Array.Copy(data, larger, length);
			data = larger;
		}
		Array.Copy(buffer, offset, data, length, count);
		length += count;
	}

	public byte[] c_J5C(int offset, int count)
	{
		if (offset < 0 || count < 0 || offset + count > length)
			throw new ArgumentOutOfRangeException("count");
		byte[] result = new byte[count];
		Array.Copy(data, offset, result, 0, count);
		return result;
	}

	public void c_K5C(int count)
	{
		if (count < 0 || count > length)
			throw new ArgumentOutOfRangeException("count");
		Array.Copy(data, count, data, 0, length - count);
		length -= count;
	}

	public void c_NE()
	{
		length = 0;
	}
}
