using ComponentPro.Security.Certificates;

/// <summary>
/// CertificateSet ::= SET OF CertificateChoices; X.509 certificates are kept, the other choices
/// (context-tagged) are skipped.
/// </summary>
internal class c_OQA : c_PQA
{
	public c_OQA()
		: base(c_XGA.c_QQA)
	{
	}

	public new c_G6 this[int index]
	{
		get { return (c_G6)base[index]; }
	}

	public void c_NE()
	{
		c_RQA();
	}

	public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		if (tag != c_XGA.c_ZQA)
			return null;
		c_G6 certificate = new c_G6();
		c_DE(certificate);
		return certificate;
	}
}
