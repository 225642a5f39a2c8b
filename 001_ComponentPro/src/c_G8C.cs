/*
 * Fixed one-byte packet: c_FEA writes 0x01, and c_YM reports that one byte.
 */
using ComponentPro.Net;

internal class c_G8C : c_S5C
{
	public c_G8C()
		: base(c_U5C.c_H8C)
	{
	}

	public override void c_FEA(byte[] buffer, int offset)
	{
		buffer[offset] = 0x01;
	}

	public override int c_YM
	{
		get
		{
			return 1; // Size of this packet.
		}
	}
}
