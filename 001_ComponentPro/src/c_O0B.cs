/*
 * Holds a pair of AlgorithmIdentifier values, one for key derivation and one for encryption. While
 * reading, c_ZGA creates a new AlgorithmIdentifier for tag 0 (key derivation) or tag 1
 * (encryption), returns it to be filled, and ignores any other tag. c_T0 then throws if either one
 * was never created. Writing emits them in the order key derivation, then encryption, through
 * c_CRA.
 */
using ComponentPro.Security.Cryptography.Pkcs;

internal class c_O0B : c_WGA
{
	// Public constructors

	public c_O0B() { }

	public c_O0B(AlgorithmIdentifier keyDerivation, AlgorithmIdentifier encryption)
	{
		keyDerivationAlgorithm = keyDerivation;
		encryptionAlgorithm = encryption;
	}

	// Private instance fields

	private AlgorithmIdentifier encryptionAlgorithm;
	private AlgorithmIdentifier keyDerivationAlgorithm;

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
				// A repeated tag replaces the object created earlier.
				return keyDerivationAlgorithm = new AlgorithmIdentifier();

			case 1:
				return encryptionAlgorithm = new AlgorithmIdentifier();

			default:
				return null;
		}
	}

	void c_WGA.c_T0()
	{
		// Key derivation is checked first, so its message is the one reported when both are
		// missing.
		if (keyDerivationAlgorithm == null)
			throw new System.Security.Cryptography.CryptographicException("Key derivation algorithm not found in PBES2Parameters.");

		if (encryptionAlgorithm == null)
			throw new System.Security.Cryptography.CryptographicException("Key encryption algorithm not found in PBES2Parameters.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{ }

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[] { keyDerivationAlgorithm, encryptionAlgorithm });
	}

	// Public instance properties

	public AlgorithmIdentifier c_H1B { get { return encryptionAlgorithm; } }
	public AlgorithmIdentifier c_G1B { get { return keyDerivationAlgorithm; } }
}
