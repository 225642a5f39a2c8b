/// <summary>
/// Keeps an extension's value bytes in a c_DGA, wrapped in a c_JTB with tag c_XGA.c_FRB. Only child
/// index 65536 yields a holder, and it replaces _content with a fresh c_DGA. c_FHA wraps _content
/// the same way, and Value stays null until content exists.
/// </summary>
internal class X509ExtensionValue : c_WGA
{
	private c_DGA _content;

	internal X509ExtensionValue()
	{
	}

	public X509ExtensionValue(byte[] value)
	{
		_content = new c_DGA(value);
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		if (index == 65536)
		{
			_content = new c_DGA();
			return new c_JTB(_content, 0, c_XGA.c_FRB);
		}
		return null;
	}

	void c_WGA.c_T0()
	{
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[1]
		{
			new c_JTB(_content, 0, c_XGA.c_FRB)
		});
	}

	public byte[] Value
	{
		get
		{
			if (_content != null)
			{
				return _content.c_OMA;
			}
			return null;
		}
	}
}
