/*
 * Holds an algorithm and public key pair. c_ZGA creates the AlgorithmIdentifier for tag 0 and the
 * c_LDA for tag 1, c_T0 requires both, and c_FHA writes them in that order.
 */
using ComponentPro.Security.Cryptography.Pkcs;

internal class c_X6B : c_WGA
{
	// Private instance fields

	private AlgorithmIdentifier algorithm;
	private c_LDA publicKey;

	// Explicit interface implementations

	void c_WGA.c_YGA(c_XGA type, bool constructed, int tag)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, type, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
	{
		switch (tag)
		{
			case 0:
				return algorithm = new AlgorithmIdentifier();

			case 1:
				return publicKey = new c_LDA();

			default:
				return null;
		}
	}

	void c_WGA.c_T0()
	{
		if (algorithm == null)
			throw new System.Security.Cryptography.CryptographicException("Originator identifier does not contain an algorithm.");

		if (publicKey == null)
			throw new System.Security.Cryptography.CryptographicException("Originator identifier does not contain a public key.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{ }

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_AJB(c_XGA.c_ZQA, new c_WGA[] { algorithm, publicKey });
	}

	// Public instance properties

	public AlgorithmIdentifier c_MZA { get { return algorithm; } }
	/// <summary>
	/// A key has to be read or set first, because otherwise publicKey is null.
	/// </summary>
	public byte[] c_Q3B { get { return publicKey.c_OMA; } }
}
