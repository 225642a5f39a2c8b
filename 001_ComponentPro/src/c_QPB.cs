using System;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

/// <summary>
/// Symmetric cipher ids of the cipher parameters class c_QPB.
/// </summary>
internal enum c_RPB
{
	/// <summary>AES.</summary>
	c_SPB
}

/// <summary>
/// Symmetric cipher parameters of a CMS content-encryption algorithm (RFC 3370, RFC 3565): the
/// cipher named by its OID in CBC mode with PKCS#7 padding, its key and IV; c_XWD asks it which
/// ciphers are available under the current settings.
/// </summary>
internal partial class c_QPB : IDisposable
{
	private readonly string oid;
	private readonly SymmetricAlgorithm algorithm;

	/// <summary>
	/// Tells whether the cipher can be created under the current SecuritySettings (FIPS mode included).
	/// </summary>
	public static bool c_QLB(c_RPB algorithm)
	{
		return SecuritySettings.CreateAlgorithm("AES") is SymmetricAlgorithm;
	}

	public c_QPB(string oid)
	{
		this.oid = oid;
		switch (oid)
		{
			case "1.2.840.113549.3.7":
				algorithm = (SymmetricAlgorithm)SecuritySettings.CreateAlgorithm("TripleDES", true);
				break;
			case "1.3.14.3.2.7":
				algorithm = (SymmetricAlgorithm)SecuritySettings.CreateAlgorithm("DES", true);
				break;
			case "1.2.840.113549.3.2":
				algorithm = (SymmetricAlgorithm)SecuritySettings.CreateAlgorithm("RC2", true);
				algorithm.KeySize = 128;
				break;
			case "2.16.840.1.101.3.4.1.2":
			case "2.16.840.1.101.3.4.1.22":
			case "2.16.840.1.101.3.4.1.42":
				algorithm = (SymmetricAlgorithm)SecuritySettings.CreateAlgorithm("AES", true);
				algorithm.KeySize = oid.EndsWith(".2") ? 128 : oid.EndsWith(".22") ? 192 : 256;
				break;
			default:
				throw new CryptographicException(string.Format("Unsupported content encryption algorithm '{0}'.", oid));
		}
		algorithm.Mode = CipherMode.CBC;
		algorithm.Padding = PaddingMode.PKCS7;
	}

	/// <summary>
	/// The cipher for an AlgorithmIdentifier's OID and parameters: the IV, for RC2 in a SEQUENCE
	/// with the version that gives the effective key bits.
	/// </summary>
	public c_QPB(string oid, byte[] parameters)
		: this(oid)
	{
		if (parameters == null)
			throw new CryptographicException("Content encryption parameters are missing.");
		if (oid == "1.2.840.113549.3.2" && parameters[0] == 0x30)
		{
			RC2Parameters rc2 = new RC2Parameters();
			c_MEA.c_LEA(rc2, parameters);
			int version = rc2.Version.ToInt32();
			algorithm.KeySize = version == 160 ? 40 : version == 120 ? 64 : version == 58 ? 128 : version;
			algorithm.IV = rc2.IV.c_OMA;
		}
		else
		{
			algorithm.IV = c_DGA.c_AFA(parameters).c_OMA;
		}
	}

	public string Oid
	{
		get { return oid; }
	}

	/// <summary>
	/// Encoded parameters for the AlgorithmIdentifier.
	/// </summary>
	public byte[] Parameters
	{
		get
		{
			c_DGA iv = new c_DGA(algorithm.IV);
			if (oid != "1.2.840.113549.3.2")
				return c_BHA.c_WQA(iv);
			int bits = algorithm.KeySize;
			int version = bits == 40 ? 160 : bits == 64 ? 120 : bits == 128 ? 58 : bits;
			RC2Parameters rc2 = new RC2Parameters { Version = new c_AEA(version), IV = iv };
			return c_BHA.c_WQA(rc2);
		}
	}

	/// <summary>
	/// Key length in bits.
	/// </summary>
	public int c_FQB
	{
		get { return algorithm.KeySize; }
		set { algorithm.KeySize = value; }
	}

	/// <summary>
	/// A new random IV.
	/// </summary>
	public void c_L0B()
	{
		algorithm.GenerateIV();
	}

	/// <summary>
	/// A new random key.
	/// </summary>
	public void c_FZA()
	{
		algorithm.GenerateKey();
	}

	public byte[] c_PLB()
	{
		return (byte[])algorithm.Key.Clone();
	}

	public void c_SLB(byte[] key)
	{
		algorithm.Key = key;
	}

	public ICryptoTransform c_P0B()
	{
		return algorithm.CreateEncryptor();
	}

	public ICryptoTransform c_Y1B()
	{
		return algorithm.CreateDecryptor();
	}

	public SymmetricAlgorithm c_B2B()
	{
		return algorithm;
	}

	public void Dispose()
	{
		algorithm.Clear();
	}

	/// <summary>
	/// RC2-CBCParameter ::= SEQUENCE { rc2ParameterVersion INTEGER, iv OCTET STRING }.
	/// </summary>
	private class RC2Parameters : c_WGA
	{
		public c_AEA Version;
		public c_DGA IV;

		void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
		{
			c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
		}

		c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
		{
			if (index == 0)
				return Version = new c_AEA();
			if (index == 1)
				return IV = new c_DGA();
			return null;
		}

		void c_WGA.c_T0()
		{
			if (Version == null || IV == null)
				throw new CryptographicException("Invalid RC2 parameters.");
		}

		void c_WGA.c_AHA(byte[] buffer, int offset, int count)
		{
		}

		void c_WGA.c_FHA(c_BHA writer)
		{
			writer.c_CRA(new c_WGA[] { Version, IV });
		}
	}
}
