/// <summary>
/// An ASN.1 element: the decoder pushes the tag, the children and the content octets into it, and
/// the writer asks it to encode itself. Children of a context-specific [n] arrive with index
/// 0x10000 + n; universal children are numbered by position.
/// </summary>
internal interface c_WGA
{
	void c_YGA(c_XGA tag, bool constructed, int index);

	/// <summary>
	/// Returns the receiver of a child, or null to skip the child.
	/// </summary>
	c_WGA c_ZGA(c_XGA tag, bool constructed, int index);

	void c_T0();

	void c_AHA(byte[] buffer, int offset, int count);

	void c_FHA(c_BHA writer);
}

internal interface c_JDA : c_WGA
{
}
