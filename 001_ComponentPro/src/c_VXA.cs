global using PublicKeyInfo = c_VXA;

using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;

/// <summary>
/// SubjectPublicKeyInfo ::= SEQUENCE { algorithm AlgorithmIdentifier, subjectPublicKey BIT STRING }
/// for an RSA or DSA public key.
/// </summary>
internal class c_VXA : c_WGA
{
	private AlgorithmIdentifier algorithm;
	private DerBitString key;

	public c_VXA()
	{
	}

	public c_VXA(RSAParameters parameters)
	{
		algorithm = new AlgorithmIdentifier(new ObjectIdentifier(c_UQA.c_D6B), c_BHA.c_WQA(new c_ZPB()));
		// The DER encoding of the RSA key is wrapped in a BIT STRING with 0 unused bits.
		key = new DerBitString(c_BHA.c_WQA(new c_XFA(parameters)), 0);
	}

	public c_VXA(DSAParameters parameters)
	{
		algorithm = new AlgorithmIdentifier(new ObjectIdentifier(c_UQA.c_NXA), c_QDA.EncodeDsaDomain(parameters));
		// For DSA, the domain parameters go in the algorithm parameters. The BIT STRING carries
		// only Y as an INTEGER.
		key = new DerBitString(c_BHA.c_WQA(new c_AEA(parameters.Y, false)), 0);
	}

	public AlgorithmIdentifier c_XJA
	{
		get { return algorithm; }
	}

	/// <summary>
	/// Prepares the value for encoding; the key info holds no SET whose order could change.
	/// </summary>
	public void PreEncode()
	{
	}

	public RSAParameters c_VDA()
	{
		c_XFA value = new c_XFA();
		c_MEA.c_LEA(value, key.Value);
		return value.c_YFA();
	}

	public DSAParameters c_WDA()
	{
		DSAParameters parameters = c_QDA.DecodeDsaDomain(algorithm.Parameters);
		// The INTEGER may carry a leading zero sign byte; for example, 00 8F ... becomes 8F ....
		// The domain parameters come from the algorithm field, so that field must be present.
		parameters.Y = c_AEA.TrimLeadingZeros(c_AEA.Decode(key.Value).c_OMA);
		return parameters;
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
		// The fields are cleared so that a reused object keeps nothing from an earlier decode.
		algorithm = null;
		key = null;
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		switch (index)
		{
			case 0:
				return algorithm = new AlgorithmIdentifier();
			case 1:
				return key = new DerBitString();
			default:
				return null;
		}
	}

	/// <summary>
	/// Decoding fails when no subjectPublicKey BIT STRING was read.
	/// </summary>
	void c_WGA.c_T0()
	{
		if (key == null)
			throw new CryptographicException("Invalid public key info.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[] { algorithm, key });
	}
}
