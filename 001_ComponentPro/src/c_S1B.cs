/*
 * Keeps two collections, certificates and crls, which both exist from construction. c_ZGA hands
 * them out wrapped in c_JTB for tags 0x10000 and 0x10001, so nested items go straight into them.
 * c_FHA writes only the collections that are not empty, and c_F3B reports when both are empty.
 */
using System.Collections;

internal class c_S1B : c_WGA
{
	// Private instance fields

	private c_OQA certificates = new c_OQA();
	private c_LXB crls = new c_LXB();

	// Explicit interface implementations

	void c_WGA.c_YGA(c_XGA type, bool constructed, int tag)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, type, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
	{
		switch (tag)
		{
			case 0x10000:
				return new c_JTB(certificates, 0, c_XGA.c_QQA);

			case 0x10001:
				return new c_JTB(crls, 1, c_XGA.c_QQA);

			default:
				return null;
		}
	}

	void c_WGA.c_T0()
	{ }

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{ }

	void c_WGA.c_FHA(c_BHA writer)
	{
		ArrayList items = new ArrayList();

		// An empty collection is left out of the written sequence entirely instead of being
		// written empty.
		if (certificates != null && certificates.Count > 0)
			items.Add(new c_JTB(certificates, 0, c_XGA.c_QQA));

		if (crls != null && crls.Count > 0)
			items.Add(new c_JTB(crls, 1, c_XGA.c_QQA));

		writer.c_AJB(c_XGA.c_ZQA, items); 
	}

	// Public instance properties

	public c_LXB c_K2B { get { return crls; } }
	public c_OQA c_UPA { get { return certificates; } }
	public bool c_F3B { get { return (certificates.Count <= 0 && (crls == null || crls.Count == 0)); } }
}
