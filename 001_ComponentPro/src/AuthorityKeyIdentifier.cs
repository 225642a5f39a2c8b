/// <summary>
/// AuthorityKeyIdentifier ::= SEQUENCE { keyIdentifier [0] IMPLICIT OCTET STRING OPTIONAL, ... };
/// only the key identifier is written.
/// </summary>
internal class AuthorityKeyIdentifier : c_WGA
{
	private readonly c_DGA keyIdentifier;

	public AuthorityKeyIdentifier(byte[] keyIdentifier)
	{
		this.keyIdentifier = new c_DGA(keyIdentifier);
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		return null;
	}

	void c_WGA.c_T0()
	{
	}

	void c_WGA.c_AHA(byte[] data, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[] { new c_JTB(keyIdentifier, 0, c_XGA.c_FRB) });
	}
}
