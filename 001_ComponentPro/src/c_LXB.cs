/// <summary>
/// RevocationInfoChoices ::= SET OF RevocationInfoChoice, each kept as its encoding.
/// </summary>
internal class c_LXB : c_PQA
{
	public c_LXB()
		: base(c_XGA.c_QQA)
	{
	}

	public c_LXB c_JQB()
	{
		c_LXB copy = new c_LXB();
		foreach (c_LDA crl in this)
			copy.c_DE(crl.c_JQB());
		return copy;
	}

	public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		c_LDA crl = new c_LDA();
		c_DE(crl);
		return crl;
	}
}
