using ComponentPro.Security.Cryptography.Pkcs;

/// <summary>
/// DigestAlgorithmIdentifiers ::= SET OF AlgorithmIdentifier.
/// </summary>
internal class c_WQB : c_PQA
{
	public c_WQB()
		: base(c_XGA.c_QQA)
	{
	}

	public new AlgorithmIdentifier this[int index]
	{
		get { return (AlgorithmIdentifier)base[index]; }
	}

	/// <summary>
	/// Removal is by position, and every later entry moves down by one index.
	/// </summary>
	public void c_XQB(int index)
	{
		c_DJB.RemoveAt(index);
	}

	public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		AlgorithmIdentifier algorithm = new AlgorithmIdentifier();
		c_DE(algorithm);
		return algorithm;
	}
}
