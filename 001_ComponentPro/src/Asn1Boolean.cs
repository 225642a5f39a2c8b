/// <summary>
/// Holds a one-byte boolean under tag c_XGA.c_BRA, with true encoded as 255 and false as 0.
/// GetValue returns true only for exactly one byte of 255, so null content, other lengths or a byte
/// of 1 all read as false.
/// </summary>
internal class Asn1Boolean : c_TSB
{
	public Asn1Boolean()
	{
	}

	public Asn1Boolean(bool value)
		: base(c_XGA.c_BRA, Encode(value))
	{
	}

	public override void c_YGA(c_XGA c_GC, bool c_RNA, int c_SNA)
	{
		c_MEA.c_ARA(c_XGA.c_BRA, c_GC, c_RNA);
		base.c_YGA(c_GC, c_RNA, c_SNA);
	}

	public static Asn1Boolean Parse(byte[] data)
	{
		Asn1Boolean result = new Asn1Boolean();
		c_MEA.c_LEA(result, data, 0, data.Length);
		return result;
	}

	public bool GetValue()
	{
		byte[] content = base.c_OMA;
		if (content != null && content.Length == 1)
		{
			return content[0] == byte.MaxValue;
		}
		return false;
	}

	private static byte[] Encode(bool value)
	{
		return new byte[1] { (byte)(value ? 255 : 0) };
	}
}
