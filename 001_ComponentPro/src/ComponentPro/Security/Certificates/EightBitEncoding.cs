namespace ComponentPro.Security.Certificates
{
	using System;
	using System.Text;

	/// <summary>
	/// Build switches of CharsetUtils.
	/// </summary>
	internal static class Defines
	{
		/// <summary>
		/// The single-byte charsets of CharsetUtils are served by EightBitEncoding.
		/// </summary>
		internal static readonly bool UseEightBitEncodings = true;
	}

	/// <summary>
	/// A single-byte charset as a 256-entry table, read once from the system's code page; a
	/// character outside the table encodes as '?'.
	/// </summary>
	internal class EightBitEncoding : ByteCharEncoding
	{
		private readonly int codePage;

		public EightBitEncoding(int index, string name, int codePage)
			: base(name, Table(codePage))
		{
			this.codePage = codePage;
		}

		private static char[] Table(int codePage)
		{
			byte[] bytes = new byte[256];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte)i;
			return Encoding.GetEncoding(codePage, EncoderFallback.ReplacementFallback, new DecoderReplacementFallback("\uFFFD")).GetChars(bytes);
		}

		public override int CodePage
		{
			get { return codePage; }
		}
	}

	/// <summary>
	/// One byte per character: byte b is table[b] (by default the character b itself, up to
	/// maxChar); other characters encode as '?'.
	/// </summary>
	internal class ByteCharEncoding : Encoding
	{
		private readonly string name;
		private readonly char[] toChar;
		private readonly System.Collections.Generic.Dictionary<char, byte> toByte = new System.Collections.Generic.Dictionary<char, byte>();

		public ByteCharEncoding(string name, int maxChar)
			: this(name, Identity(maxChar))
		{
		}

		protected ByteCharEncoding(string name, char[] table)
		{
			this.name = name;
			toChar = table;
			for (int i = table.Length - 1; i >= 0; i--)
			{
				if (table[i] != '\uFFFD')
					toByte[table[i]] = (byte)i;
			}
		}

		private static char[] Identity(int maxChar)
		{
			char[] table = new char[maxChar + 1];
			for (int i = 0; i < table.Length; i++)
				table[i] = (char)i;
			return table;
		}

		public override string WebName
		{
			get { return name; }
		}

		public override int GetByteCount(char[] chars, int index, int count)
		{
			return count;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			for (int i = 0; i < charCount; i++)
			{
				byte b;
				bytes[byteIndex + i] = toByte.TryGetValue(chars[charIndex + i], out b) ? b : (byte)'?';
			}
			return charCount;
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return count;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			for (int i = 0; i < byteCount; i++)
			{
				int b = bytes[byteIndex + i];
				chars[charIndex + i] = b < toChar.Length ? toChar[b] : '\uFFFD';
			}
			return byteCount;
		}

		public override int GetMaxByteCount(int charCount)
		{
			return charCount;
		}

		public override int GetMaxCharCount(int byteCount)
		{
			return byteCount;
		}
	}
}
