using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// BER/DER decoder. Used as a stream, it collects what is written and decodes it into the root
/// element on Close; the static c_LEA decodes a buffer at once.
/// </summary>
internal class c_MEA : Stream
{
	private readonly c_WGA root;
	private MemoryStream buffer = new MemoryStream();

	public c_MEA(c_WGA root)
	{
		if (root == null)
			throw new ArgumentNullException("root");
		this.root = root;
	}

	public override void Write(byte[] data, int offset, int count)
	{
		if (buffer == null)
			throw new ObjectDisposedException(GetType().Name);
		buffer.Write(data, offset, count);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && buffer != null)
		{
			byte[] data = buffer.ToArray();
			buffer = null;
			c_LEA(root, data, 0, data.Length);
		}
		base.Dispose(disposing);
	}

	public override bool CanRead { get { return false; } }

	public override bool CanSeek { get { return false; } }

	public override bool CanWrite { get { return buffer != null; } }

	public override long Length { get { throw new NotSupportedException(); } }

	public override long Position
	{
		get { throw new NotSupportedException(); }
		set { throw new NotSupportedException(); }
	}

	public override void Flush()
	{
	}

	public override int Read(byte[] data, int offset, int count)
	{
		throw new NotSupportedException();
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}

	public static void c_LEA(c_WGA element, byte[] data)
	{
		c_LEA(element, data, 0, data.Length);
	}

	/// <summary>
	/// Decodes exactly one element filling data[offset..offset+count).
	/// </summary>
	public static void c_LEA(c_WGA element, byte[] data, int offset, int count)
	{
		if (element == null)
			throw new ArgumentNullException("element");
		if (data == null)
			throw new ArgumentNullException("data");
		if (offset < 0 || count < 0 || offset + count > data.Length)
			throw new ArgumentOutOfRangeException("count");

		int end = offset + count;
		if (Decode(element, data, offset, end, 0, true) != end)
			throw new CryptographicException("Unexpected data after the end of the ASN.1 element.");
	}

	/// <summary>
	/// Tells whether the bytes hold exactly one well-formed element.
	/// </summary>
	public static bool c_OSB(byte[] data, int offset, int count)
	{
		try
		{
			int end = offset + count;
			return Decode(null, data, offset, end, 0, true) == end;
		}
		catch (CryptographicException)
		{
			return false;
		}
	}

	public static void c_ARA(c_XGA expected, c_XGA actual, bool constructed)
	{
		bool matches = expected == c_XGA.c_DRB ? IsString(actual) : expected == actual;
		if (!matches)
			throw new CryptographicException(string.Format("Unexpected ASN.1 tag {0}, expected {1}.", (int)actual, (int)expected));
		if ((expected == c_XGA.c_ZQA || expected == c_XGA.c_QQA) && !constructed)
			throw new CryptographicException("A SEQUENCE or SET must be constructed.");
	}

	private static bool IsString(c_XGA tag)
	{
		switch ((int)tag)
		{
			case 12: case 18: case 19: case 20: case 21: case 22:
			case 25: case 26: case 27: case 28: case 30:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Reads one element at pos (position is its index among its universal siblings) and pushes it into
	/// element, or into the receiver the parent hands out; a null receiver skips the element.
	/// Returns the position after it.
	/// </summary>
	private static int Decode(c_WGA receiver, byte[] data, int pos, int end, int position, bool isRoot)
	{
		int start = pos;
		if (pos >= end)
			throw Truncated();
		int first = data[pos++];
		bool constructed = (first & 0x20) != 0;
		int number = first & 0x1F;
		if (number == 0x1F)
		{
			number = 0;
			int octet;
			do
			{
				if (pos >= end || number > 0xFFFFFF)
					throw Truncated();
				octet = data[pos++];
				number = (number << 7) | (octet & 0x7F);
			} while ((octet & 0x80) != 0);
		}

		if (pos >= end)
			throw Truncated();
		int length = data[pos++];
		bool indefinite = false;
		if (length == 0x80)
		{
			if (!constructed)
				throw new CryptographicException("Indefinite length on a primitive ASN.1 element.");
			indefinite = true;
		}
		else if (length > 0x80)
		{
			int count = length & 0x7F;
			if (count > 4)
				throw new CryptographicException("ASN.1 length is too long.");
			length = 0;
			for (int i = 0; i < count; i++)
			{
				if (pos >= end)
					throw Truncated();
				length = (length << 8) | data[pos++];
			}
			if (length < 0)
				throw new CryptographicException("ASN.1 length is too long.");
		}
		if (!indefinite && length > end - pos)
			throw Truncated();

		int tagClass = first & 0xC0;
		c_XGA tag = tagClass == 0 ? (c_XGA)number : (c_XGA)tagClass;
		int index = tagClass == 0 ? position : 0x10000 + number;

		c_WGA element = isRoot ? receiver : (receiver == null ? null : receiver.c_ZGA(tag, constructed, index));
		if (element != null)
			element.c_YGA(tag, constructed, index);
		// A c_JDA element takes its whole encoding (tag, length and content) as its bytes.
		bool whole = element is c_JDA;

		if (constructed)
		{
			int contentEnd = indefinite ? end : pos + length;
			// Only universal children are numbered; tagged ones go by their tag number.
			for (int child = 0; ; )
			{
				if (indefinite)
				{
					if (pos + 1 < end && data[pos] == 0 && data[pos + 1] == 0)
					{
						pos += 2;
						break;
					}
				}
				else if (pos >= contentEnd)
				{
					break;
				}
				bool universal = pos < contentEnd && (data[pos] & 0xC0) == 0;
				pos = Decode(whole ? null : element, data, pos, contentEnd, child, false);
				if (universal)
					child++;
			}
		}
		else
		{
			if (element != null && !whole)
				element.c_AHA(data, pos, length);
			pos += length;
		}
		if (whole)
			element.c_AHA(data, start, pos - start);

		if (element != null)
			element.c_T0();
		return pos;
	}

	private static CryptographicException Truncated()
	{
		return new CryptographicException("ASN.1 data is truncated.");
	}
}
