/// <summary>
/// Wraps an octet string under the c_XGA.c_HTB tag; its c_YGA first checks the tag against
/// c_XGA.c_FRB, and Decode fills a new instance from a whole byte array.
/// </summary>
internal class TaggedOctetString : c_TSB {
	internal TaggedOctetString() {}

	public TaggedOctetString(byte[] data) : this(data, true) {}

	/// <summary>
	/// Copying is the default; a null array throws only when copying, and otherwise it is passed to
	/// the base as is.
	/// </summary>
	public TaggedOctetString(byte[] data, bool copy) : base(c_XGA.c_HTB, copy ? CopyData(data) : data) {}

	public override void c_YGA(c_XGA c_GC, bool c_RNA, int c_SNA)
	{
		c_MEA.c_ARA(c_XGA.c_FRB, c_GC, c_RNA);
		base.c_YGA(c_GC, c_RNA, c_SNA);
	}

	public static TaggedOctetString Decode(byte[] encoded)
	{
		TaggedOctetString result = new TaggedOctetString();
		c_MEA.c_LEA((c_WGA)result, encoded, 0, encoded.Length);
		return result;
	}

	private static byte[] CopyData(byte[] data)
	{
		if (data == null)
		{
			throw new System.ArgumentNullException("data");
		}
		return (byte[])data.Clone();
	}

}
