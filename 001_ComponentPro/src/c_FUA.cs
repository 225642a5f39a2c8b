/// <summary>
/// DistributionPoint ::= SEQUENCE { distributionPoint [0] DistributionPointName OPTIONAL,
/// reasons [1] ReasonFlags OPTIONAL, cRLIssuer [2] GeneralNames OPTIONAL }; the name is kept,
/// the other two fields are skipped.
/// </summary>
internal class c_FUA : c_WGA
{
	private DistributionPointName name;

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
		name = null;
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		if (index != 0x10000)
			return null;
		name = new DistributionPointName();
		return new c_HUA(name, 0);
	}

	void c_WGA.c_T0()
	{
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		if (name == null)
			writer.c_CRA(new c_WGA[0]);
		else
			writer.c_CRA(new c_WGA[] { new c_HUA(name, 0) });
	}
}
