/// <summary>
/// SignerInfos ::= SET OF SignerInfo of one signed message.
/// </summary>
internal class c_XBC : c_PQA
{
	private readonly c_CPA owner;

	public c_XBC(c_CPA owner)
		: base(c_XGA.c_QQA)
	{
		this.owner = owner;
	}

	public new c_YBC this[int index]
	{
		get { return (c_YBC)base[index]; }
	}

	public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		c_YBC signer = new c_YBC();
		signer.c_D2B(owner);
		c_DE(signer);
		return signer;
	}
}
