/// <summary>
/// Pairs an object identifier with parameters encoded at construction by c_BHA.c_WQA. c_YGA passes
/// the expected tag c_XGA.c_ZQA and the given tag to c_MEA.c_ARA. c_ZGA returns the identifier
/// holder for index 0 and the parameters holder for index 1, and null for any other index. c_FHA
/// hands both to the writer's c_CRA in that same order.
/// </summary>
internal class SignatureAlgorithm : c_WGA
{
	private readonly c_UQA _algorithm;

	private readonly c_LDA _parameters;

	public SignatureAlgorithm()
	{
		_algorithm = new c_UQA();
		_parameters = new c_LDA();
	}

	public SignatureAlgorithm(ComponentPro.Security.Cryptography.ObjectIdentifier algorithm, c_WGA parameters)
	{
		_algorithm = new c_UQA(algorithm);
		_parameters = new c_LDA(c_BHA.c_WQA(parameters));
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		switch (index)
		{
		case 0:
			return _algorithm;
		case 1:
			return _parameters;
		default:
			return null;
		}
	}

	void c_WGA.c_T0()
	{
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[2]
		{
			(c_WGA)_algorithm,
			(c_WGA)_parameters
		});
	}

	public ComponentPro.Security.Cryptography.ObjectIdentifier Algorithm => _algorithm.c_RRA;

	public byte[] Parameters => _parameters.c_OMA;
}
