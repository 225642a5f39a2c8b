/// <summary>
/// Computes an Adler-32 checksum over part of a byte array, carrying on from an earlier checksum so
/// a stream can be fed in pieces. Two running sums are kept: the byte total in the low half and the
/// sum of those totals in the high half. Bytes are added in blocks of at most 5552, and each block
/// ends by reducing both sums modulo 65521.
/// </summary>
internal class Adler32
{
	public static uint Compute(uint adler, byte[] buffer, int index, int length)
	{
		// Splits the incoming checksum into its two halves. Pass 1 to start a new checksum. With
		// length 0 the loop is skipped and the input checksum comes back unchanged.
		uint sum1 = adler & 65535u;
		uint sum2 = adler >> 16 & 65535u;
		if (buffer == null)
		{
			// A null buffer returns the Adler-32 starting value, whatever checksum was passed in.
			return 1u;
		}
		uint remaining = checked((uint)length);
		while (remaining > 0u)
		{
			// 5552 is the largest count of bytes that can be added before the sums could overflow
			// a uint. That is why the reductions at the end of the block are enough.
			uint blockLength = (uint)((remaining < 5552u) ? checked((int)remaining) : 5552);
			remaining = checked(remaining - blockLength);
			// Adds 16 bytes per pass, then the loop below handles the rest. Example: starting from
			// 1 with bytes {1,2}, sum1 goes 2 then 4 and sum2 goes 2 then 6, giving 0x00060004.
			while (blockLength >= 16u)
			{
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				sum1 = checked(sum1 + (uint)buffer[index++]);
				sum2 = checked(sum2 + sum1);
				blockLength = checked(blockLength - 16u);
			}
			if (blockLength != 0u)
			{
				do
				{
					sum1 = checked(sum1 + (uint)buffer[index++]);
					sum2 = checked(sum2 + sum1);
				}
				while (checked(blockLength -= 1u) != 0u);
			}
			// 65521 is the largest prime below 65536, so each sum fits in 16 bits.
			sum1 %= 65521u;
			sum2 %= 65521u;
		}
		return sum2 << 16 | sum1;
	}
}
