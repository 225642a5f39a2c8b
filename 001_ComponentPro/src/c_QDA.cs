global using PrivateKeyInfo = c_QDA;

using System.Collections.Generic;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

/// <summary>
/// PKCS #8 PrivateKeyInfo ::= SEQUENCE { version INTEGER, algorithm AlgorithmIdentifier,
/// privateKey OCTET STRING } for an RSA key (PKCS #1 RSAPrivateKey inside) or a DSA key (INTEGER x
/// inside, p, q and g in the algorithm parameters).
/// </summary>
internal class c_QDA : c_WGA
{
	/// <summary>
	/// Layouts of a private key file: c_Q3B unknown or public key info, c_R3B PKCS #8, c_S3B
	/// PKCS #1 RSA or raw DSA, c_T3B encrypted PKCS #8.
	/// </summary>
	internal enum c_P3B
	{
		c_Q3B,
		c_R3B,
		c_S3B,
		c_T3B
	}

	private c_AEA version;
	private AlgorithmIdentifier algorithm;
	private c_DGA privateKey;

	public c_QDA()
	{
	}

	public c_QDA(RSAParameters p)
	{
		version = new c_AEA(0);
		algorithm = new AlgorithmIdentifier(new ObjectIdentifier(c_UQA.c_D6B), c_BHA.c_WQA(new c_ZPB()));
		IntegerSequence key = new IntegerSequence();
		key.Add(new byte[] { 0 });
		foreach (byte[] value in new byte[][] { p.Modulus, p.Exponent, p.D, p.P, p.Q, p.DP, p.DQ, p.InverseQ })
			key.Add(value);
		privateKey = new c_DGA(c_BHA.c_WQA(key));
	}

	public c_QDA(DSAParameters p)
	{
		version = new c_AEA(0);
		algorithm = new AlgorithmIdentifier(new ObjectIdentifier(c_UQA.c_NXA), EncodeDsaDomain(p));
		privateKey = new c_DGA(c_BHA.c_WQA(new c_AEA(p.X, false)));
	}

	public AlgorithmIdentifier c_XJA
	{
		get { return algorithm; }
	}

	public RSAParameters c_VDA()
	{
		IntegerSequence key = new IntegerSequence();
		c_MEA.c_LEA(key, privateKey.c_OMA);
		if (key.Count < 9)
			throw new CryptographicException("Invalid RSA private key.");
		return new RSAParameters
		{
			Modulus = key[1], Exponent = key[2], D = key[3], P = key[4], Q = key[5],
			DP = key[6], DQ = key[7], InverseQ = key[8]
		};
	}

	/// <summary>
	/// The public value Y is computed as G^X mod P.
	/// </summary>
	public DSAParameters c_WDA()
	{
		DSAParameters p = DecodeDsaDomain(algorithm.Parameters);
		p.X = c_AEA.TrimLeadingZeros(c_AEA.Decode(privateKey.c_OMA).c_OMA);
		BigInteger y = new BigInteger(1, p.G).ModPow(new BigInteger(1, p.X), new BigInteger(1, p.P));
		p.Y = c_AEA.TrimLeadingZeros(y.ToByteArrayUnsigned());
		return p;
	}

	internal static byte[] EncodeDsaDomain(DSAParameters p)
	{
		return c_BHA.c_WQA(new c_WEA(new c_AEA(p.P, false), new c_AEA(p.Q, false), new c_AEA(p.G, false)));
	}

	internal static DSAParameters DecodeDsaDomain(byte[] encoded)
	{
		if (encoded == null)
			throw new CryptographicException("DSA key has no domain parameters.");
		c_WEA domain = new c_WEA();
		c_MEA.c_LEA(domain, encoded);
		return domain.c_WDA();
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
		version = null;
		algorithm = null;
		privateKey = null;
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		switch (index)
		{
			case 0:
				return version = new c_AEA();
			case 1:
				return algorithm = new AlgorithmIdentifier();
			case 2:
				return privateKey = new c_DGA();
			default:
				return null;
		}
	}

	void c_WGA.c_T0()
	{
		if (privateKey == null)
			throw new CryptographicException("Invalid private key info.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[] { version, algorithm, privateKey });
	}

	/// <summary>
	/// SEQUENCE OF INTEGER; the values come back without leading zeros.
	/// </summary>
	private class IntegerSequence : c_PQA, c_WGA
	{
		public IntegerSequence()
			: base(c_XGA.c_ZQA)
		{
		}

		public void Add(byte[] value)
		{
			c_DE(new c_AEA(value, false));
		}

		public new byte[] this[int index]
		{
			get { return c_AEA.TrimLeadingZeros(((c_AEA)base[index]).c_OMA); }
		}

		c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
		{
			c_AEA value = new c_AEA();
			c_DE(value);
			return value;
		}
	}
}
