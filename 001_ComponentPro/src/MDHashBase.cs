/// <summary>
/// Supplies the buffering, padding and output for an MD-style digest whose block step comes from a
/// subclass's ProcessBlock. Update collects input in a 64-byte buffer, passes each full block to
/// ProcessBlock and counts total bits. Final pads the tail, appends the bit length and writes the
/// four state words little-endian into a 16-byte result. Reset restores the starting state and is
/// called by the constructor and Dispose; Final does not reset, so hashing a new message needs
/// Reset first.
/// </summary>
internal abstract class MDHashBase : IHashAlgorithm, System.IDisposable
{
	protected uint stateA;

	protected uint stateB;

	protected uint stateC;

	protected uint stateD;

	/// <summary>
	/// Total message length in bits; Final writes its low and high halves.
	/// </summary>
	protected long bitCount;

	protected byte[] buffer;

	/// <summary>
	/// Bytes held in buffer, between 0 and 63 after each Update.
	/// </summary>
	protected int bufferOffset;

	protected uint[] words;

	protected abstract void ProcessBlock(byte[] data, int offset);

	/// <summary>
	/// Size in bits, matching the 16 bytes Final returns.
	/// </summary>
	public int HashSize
	{
		get
		{
			return 128;
		}
	}

	public MDHashBase()
	{
		words = new uint[16];
		buffer = new byte[64];
		Reset();
	}

	/// <summary>
	/// On big-endian hosts the bytes are combined by hand, so the word value is the same on any
	/// platform.
	/// </summary>
	protected static uint ReadUInt32LE(byte[] bytes, int offset)
	{
		if (System.BitConverter.IsLittleEndian)
		{
			return System.BitConverter.ToUInt32(bytes, offset);
		}
		return bytes[offset] | (uint)bytes[offset + 1] << 8 | (uint)bytes[offset + 2] << 16 | (uint)bytes[offset + 3] << 24;
	}

	public static uint RotateLeft(uint value, int shift)
	{
		// Expects shift between 1 and 31; the callers pass 3 to 19.
		return value << shift | value >> 32 - shift;
	}

	public void Dispose()
	{
		Reset();
	}

	public byte[] GetHash()
	{
		return Final();
	}

	public byte[] Final()
	{
		byte[] buf = buffer;
		int index;
		// Appends the 0x80 marker byte right after the data; e.g. 55 buffered bytes put it at
		// index 55 and leave bufferOffset at 56, with no clearing needed.
		bufferOffset = (index = bufferOffset) + 1;
		buf[index] = 128;
		// Past 56 there is no room for the 8-byte length, e.g. 60 buffered bytes give offset 61,
		// so this block is zero-filled and hashed, and a second block holds only zeros and the
		// length.
		if (bufferOffset > 56)
		{
			System.Array.Clear(buffer, bufferOffset, buffer.Length - bufferOffset);
			ProcessBlock(buffer, 0);
			System.Array.Clear(buffer, 0, 56);
		}
		else if (bufferOffset < 56)
		{
			System.Array.Clear(buffer, bufferOffset, 56 - bufferOffset);
		}
		// Appends the message length in bits as a 64-bit little-endian value, low word first, in
		// the last 8 bytes of the block.
		WriteUInt32LE(buffer, 56, (uint)bitCount);
		WriteUInt32LE(buffer, 60, (uint)(bitCount >> 32));
		ProcessBlock(buffer, 0);
		byte[] array = new byte[16];
		WriteUInt32LE(array, 0, stateA);
		WriteUInt32LE(array, 4, stateB);
		WriteUInt32LE(array, 8, stateC);
		WriteUInt32LE(array, 12, stateD);
		return array;
	}

	public void Update(byte[] data, int offset, int count)
	{
		if (count == 0)
		{
			return;
		}
		// Bits are counted before buffering, so the total covers every byte given.
		bitCount += (long)count << 3;
		if (bufferOffset > 0)
		{
			int num = buffer.Length - bufferOffset;
			// When count equals num the block becomes exactly full and falls through to be hashed.
			if (count < num)
			{
				System.Array.Copy(data, offset, buffer, bufferOffset, count);
				bufferOffset += count;
				return;
			}
			System.Array.Copy(data, offset, buffer, bufferOffset, num);
			offset += num;
			count -= num;
			ProcessBlock(buffer, 0);
			bufferOffset = 0;
		}
		// Full blocks are hashed straight from the caller's array without copying.
		while (count >= buffer.Length)
		{
			ProcessBlock(data, offset);
			offset += buffer.Length;
			count -= buffer.Length;
		}
		if (count > 0)
		{
			System.Array.Copy(data, offset, buffer, 0, count);
			// bufferOffset is 0 here, so this sets it to count.
			bufferOffset += count;
		}
	}

	public void Reset()
	{
		stateA = 1732584193u;
		stateB = 4023233417u;
		stateC = 2562383102u;
		stateD = 271733878u;
		bufferOffset = 0;
		bitCount = 0L;
	}

	protected static void WriteUInt32LE(byte[] bytes, int offset, uint value)
	{
		bytes[offset] = (byte)value;
		bytes[offset + 1] = (byte)(value >> 8);
		bytes[offset + 2] = (byte)(value >> 16);
		bytes[offset + 3] = (byte)(value >> 24);
	}
}
