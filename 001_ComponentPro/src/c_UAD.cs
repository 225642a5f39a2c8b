/// <summary>
/// Abstract handshake message type derived from c_G6C, passing its message type straight to the
/// base constructor. It adds only protected constants for subclasses: seven long values and c_CBD.
/// c_CBD is a static table laid out as alternating pairs, each a single-bit flag value followed by
/// a second number. The class itself never reads any of these.
/// </summary>
internal abstract class c_UAD : c_G6C
{
	public c_UAD(c_H6C type) : base(type)
	{
	}

	protected const long c_CFD = 864691128455661593L;
	protected const long c_DFD = 196992L;
	protected const long c_OVA = 336066560L;
	protected const long c_EFD = 737675263L;
	protected const long c_FFD = 9214364838623442944L;
	protected const long c_GFD = 9214364837600034816L;
	protected const long c_HFD = 6341068275338711083L;

	protected static readonly long[] c_CBD = new long[] {
			0x20000000L, 0x6BL,
			0x8000000L, 0x67L,
			0x2000000L, 0x3DL,
			0x1000000L, 0x3CL,
			0x10000000L, 0x6AL,
			0x4000000L, 0x40L,
			0x400000L, 0x33L,
			0x800000L, 0x39L,
			0x200L, 0x2FL,
			0x400L, 0x35L,
			0x4000L, 0x32L,
			0x8000L, 0x38L,
			0x200000L, 0x16L,
			0x40L, 0x0AL,
			0x2000L, 0x13L,
			0x4L, 0x05L,
			0x2L, 0x04L,
			0x40000L, 0x66L,
			0x100000L, 0x15L,
			0x20L, 0x09L,
			0x1000L, 0x12L,
			0x80L, 0x62L,
			0x100L, 0x64L,
			0x10000L, 0x63L,
			0x20000L, 0x65L,
			0x80000L, 0x14L,
			0x1L, 0x01L,
			0x8L, 0x06L,
			0x10L, 0x08L,
			0x800L, 0x11L,
			0x200000000000000L, 0x6DL,
			0x80000000000000L, 0x6CL,
			0x100000000000000L, 0xF372L,
			0x20000000000000L, 0x3AL,
			0x40000000000000L, 0x34L,
			0x4000000000000000L, 0x18L,
			0x2000000000000000L, 0x1BL,
			0x1000000000000000L, 0x1AL,
			0x800000000000000L, 0x17L,
			0x400000000000000L, 0x19L,
	};
}
