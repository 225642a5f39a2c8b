/// <summary>
/// Runs one 64-byte compression step of the MD4 digest on top of the chaining state kept in
/// MDHashBase. ProcessBlock reads the block as sixteen little-endian words into the shared words
/// array. It then runs three passes of sixteen steps through Round1, Round2 and Round3, and adds
/// the results back into stateA to stateD. The base class calls it from Update for each full block
/// and from Final for the padded tail.
/// </summary>
internal class MD4Hash : MDHashBase
{
	/// <summary>
	/// Bitwise select: where b has a 1 bit, take c's bit, otherwise d's; e.g. b=0xFFFF0000,
	/// c=0x12345678, d=0x9ABCDEF0 gives 0x1234DEF0 before adding a and x and rotating.
	/// </summary>
	private static uint Round1(uint a, uint b, uint c, uint d, uint x, int s)
	{
		return MDHashBase.RotateLeft(a + ((b & c) | (~b & d)) + x, s);
	}

	/// <summary>
	/// Bitwise majority: each result bit is the value held by at least two of b, c and d.
	/// </summary>
	private static uint Round2(uint a, uint b, uint c, uint d, uint x, int s)
	{
		return MDHashBase.RotateLeft(a + ((b & c) | (b & d) | (c & d)) + x + 1518500249u, s);
	}

	/// <summary>
	/// Bitwise parity: each result bit is 1 when an odd number of b, c and d have it set.
	/// </summary>
	private static uint Round3(uint a, uint b, uint c, uint d, uint x, int s)
	{
		return MDHashBase.RotateLeft(a + (b ^ c ^ d) + x + 1859775393u, s);
	}

	protected override void ProcessBlock(byte[] data, int offset)
	{
		uint num = stateA;
		uint num2 = stateB;
		uint num3 = stateC;
		uint num4 = stateD;
		// Reads words.Length (16) words, so data must hold 64 bytes from offset onward.
		for (int i = 0; i < words.Length; i++)
		{
			words[i] = MDHashBase.ReadUInt32LE(data, offset);
			offset += 4;
		}
		uint[] w = words;
		// Each step updates one register from the other three, cycling a, d, c, b; pass one takes
		// words in order, pass two in column order 0,4,8,12,1,5..., pass three in 4-bit reversed
		// order 0,8,4,12,2,10...
		num = Round1(num, num2, num3, num4, w[0], 3);
		num4 = Round1(num4, num, num2, num3, w[1], 7);
		num3 = Round1(num3, num4, num, num2, w[2], 11);
		num2 = Round1(num2, num3, num4, num, w[3], 19);
		num = Round1(num, num2, num3, num4, w[4], 3);
		num4 = Round1(num4, num, num2, num3, w[5], 7);
		num3 = Round1(num3, num4, num, num2, w[6], 11);
		num2 = Round1(num2, num3, num4, num, w[7], 19);
		num = Round1(num, num2, num3, num4, w[8], 3);
		num4 = Round1(num4, num, num2, num3, w[9], 7);
		num3 = Round1(num3, num4, num, num2, w[10], 11);
		num2 = Round1(num2, num3, num4, num, w[11], 19);
		num = Round1(num, num2, num3, num4, w[12], 3);
		num4 = Round1(num4, num, num2, num3, w[13], 7);
		num3 = Round1(num3, num4, num, num2, w[14], 11);
		num2 = Round1(num2, num3, num4, num, w[15], 19);
		num = Round2(num, num2, num3, num4, w[0], 3);
		num4 = Round2(num4, num, num2, num3, w[4], 5);
		num3 = Round2(num3, num4, num, num2, w[8], 9);
		num2 = Round2(num2, num3, num4, num, w[12], 13);
		num = Round2(num, num2, num3, num4, w[1], 3);
		num4 = Round2(num4, num, num2, num3, w[5], 5);
		num3 = Round2(num3, num4, num, num2, w[9], 9);
		num2 = Round2(num2, num3, num4, num, w[13], 13);
		num = Round2(num, num2, num3, num4, w[2], 3);
		num4 = Round2(num4, num, num2, num3, w[6], 5);
		num3 = Round2(num3, num4, num, num2, w[10], 9);
		num2 = Round2(num2, num3, num4, num, w[14], 13);
		num = Round2(num, num2, num3, num4, w[3], 3);
		num4 = Round2(num4, num, num2, num3, w[7], 5);
		num3 = Round2(num3, num4, num, num2, w[11], 9);
		num2 = Round2(num2, num3, num4, num, w[15], 13);
		num = Round3(num, num2, num3, num4, w[0], 3);
		num4 = Round3(num4, num, num2, num3, w[8], 9);
		num3 = Round3(num3, num4, num, num2, w[4], 11);
		num2 = Round3(num2, num3, num4, num, w[12], 15);
		num = Round3(num, num2, num3, num4, w[2], 3);
		num4 = Round3(num4, num, num2, num3, w[10], 9);
		num3 = Round3(num3, num4, num, num2, w[6], 11);
		num2 = Round3(num2, num3, num4, num, w[14], 15);
		num = Round3(num, num2, num3, num4, w[1], 3);
		num4 = Round3(num4, num, num2, num3, w[9], 9);
		num3 = Round3(num3, num4, num, num2, w[5], 11);
		num2 = Round3(num2, num3, num4, num, w[13], 15);
		num = Round3(num, num2, num3, num4, w[3], 3);
		num4 = Round3(num4, num, num2, num3, w[11], 9);
		num3 = Round3(num3, num4, num, num2, w[7], 11);
		num2 = Round3(num2, num3, num4, num, w[15], 15);
		// Adds rather than assigns, so each block builds on the previous state; uint addition
		// wraps modulo 2^32.
		stateA += num;
		stateB += num2;
		stateC += num3;
		stateD += num4;
	}
}
