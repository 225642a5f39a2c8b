/// <summary>
/// Fixed empty-payload element; decoding checks tag c_XGA.c_CAA, and ToString gives NULL.
/// </summary>
internal class c_ZPB : c_TSB
{
	public c_ZPB() : base(c_XGA.c_CAA, new byte[0])
	{
	}

	public override void c_YGA(c_XGA tag, bool constructed, int contextTag) {
		c_MEA.c_ARA(c_XGA.c_CAA, tag, constructed);
		base.c_YGA(tag, constructed, contextTag);
	}

	public override string ToString() {
		return "NULL";
	}
}
