global using c_ZWA = RSAManaged;

using System;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

/// <summary>
/// RSA in managed code (the arithmetic is BouncyCastle's). Signatures are PKCS #1 v1.5; a key pair
/// is generated on first use when none was imported.
/// </summary>
internal class RSAManaged : RSA
{
	private RSAParameters parameters;
	private bool hasKey;

	public RSAManaged()
		: this(1024)
	{
	}

	public RSAManaged(int keySize)
	{
		// The sizes are set before KeySize, whose setter checks against them. The range is 384 to
		// 16384 bits in steps of 8.
		LegalKeySizesValue = new KeySizes[] { new KeySizes(384, 16384, 8) };
		KeySize = keySize;
	}

	public override RSAParameters ExportParameters(bool includePrivateParameters)
	{
		EnsureKey();
		if (includePrivateParameters && parameters.D == null)
			throw new CryptographicException("Private key is not available.");

		// Only the public pair is copied unless private values were requested.
		RSAParameters result = new RSAParameters { Modulus = parameters.Modulus, Exponent = parameters.Exponent };
		if (includePrivateParameters)
		{
			result.D = parameters.D;
			result.P = parameters.P;
			result.Q = parameters.Q;
			result.DP = parameters.DP;
			result.DQ = parameters.DQ;
			result.InverseQ = parameters.InverseQ;
		}
		return result;
	}

	public override void ImportParameters(RSAParameters parameters)
	{
		if (parameters.Modulus == null || parameters.Exponent == null)
			throw new CryptographicException("Missing RSA modulus or exponent.");
		// Stored as given; a public-only key is accepted, and private operations fail later in
		// ExportParameters.
		this.parameters = parameters;
		// Leading zero bytes do not count: a 129-byte modulus starting with a zero byte reports
		// 1024 bits.
		KeySizeValue = c_AEA.TrimLeadingZeros(parameters.Modulus).Length * 8;
		hasKey = true;
	}

	public override byte[] DecryptValue(byte[] rgb)
	{
		// A raw private-key operation with no padding, done on the blinded engine.
		return Process(this, rgb, false, false);
	}

	public override byte[] EncryptValue(byte[] rgb)
	{
		return Process(this, rgb, true, false);
	}

	public override string SignatureAlgorithm
	{
		get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
	}

	public override string KeyExchangeAlgorithm
	{
		get { return "RSA-PKCS1-KeyEx"; }
	}

	private void EnsureKey()
	{
		if (hasKey)
			return;
		RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
		// Public exponent 65537, with a prime certainty of 80.
		generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), KeySizeValue, 80));
		RsaPrivateCrtKeyParameters key = (RsaPrivateCrtKeyParameters)generator.GenerateKeyPair().Private;
		ImportParameters(DotNetUtilities.ToRSAParameters(key));
	}

	/// <summary>
	/// PKCS #1 v1.5 encryption (c_GEA) with the public key.
	/// </summary>
	public static byte[] c_GEA(RSA key, byte[] data)
	{
		return Process(key, data, true, true);
	}

	/// <summary>
	/// PKCS #1 v1.5 decryption (c_CEA) with the private key.
	/// </summary>
	public static byte[] c_CEA(RSA key, byte[] data)
	{
		return Process(key, data, false, true);
	}

	/// <summary>
	/// Signs a hash: the DigestInfo of the hash (or, for MD5SHA1, the bare 36 bytes) padded with
	/// block type 1 and raised to the private exponent.
	/// </summary>
	public static byte[] SignHash(RSA key, byte[] hash, string hashAlgorithm)
	{
		byte[] block = DigestInfo(hash, hashAlgorithm);
		// The private-key operation uses the blinded engine.
		IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaBlindedEngine());
		cipher.Init(true, PrivateKey(key));
		return cipher.ProcessBlock(block, 0, block.Length);
	}

	public static bool VerifyHash(RSA key, byte[] hash, string hashAlgorithm, byte[] signature)
	{
		byte[] expected = DigestInfo(hash, hashAlgorithm);
		IAsymmetricBlockCipher cipher = new Pkcs1Encoding(new RsaEngine());
		cipher.Init(false, PublicKey(key));
		byte[] block;
		try
		{
			// Bad padding gives false instead of an exception.
			block = cipher.ProcessBlock(signature, 0, signature.Length);
		}
		catch (InvalidCipherTextException)
		{
			return false;
		}
		// The whole recovered block must equal the expected DigestInfo, not just the hash inside
		// it.
		return c_AEA.AreEqual(block, expected);
	}

	/// <summary>
	/// The OID of a hash given by name ("SHA1", "SHA256", ...) or by OID; null for any other name,
	/// such as "MD5SHA1".
	/// </summary>
	public static ObjectIdentifier LookupHash(string hashAlgorithm)
	{
		// Names are upper-cased and stripped of hyphens, so "sha-256" matches "SHA256". OID
		// strings contain neither letters nor hyphens and pass through unchanged.
		switch (hashAlgorithm == null ? null : hashAlgorithm.ToUpperInvariant().Replace("-", ""))
		{
			case "MD5":
			case c_UQA.c_RMB:
				return new ObjectIdentifier(c_UQA.c_RMB);
			case "SHA1":
			case "SHA":
			case c_UQA.c_LMB:
				return new ObjectIdentifier(c_UQA.c_LMB);
			case "SHA256":
			case c_UQA.c_NMB:
				return new ObjectIdentifier(c_UQA.c_NMB);
			case "SHA384":
			case c_UQA.c_OMB:
				return new ObjectIdentifier(c_UQA.c_OMB);
			case "SHA512":
			case c_UQA.c_PMB:
				return new ObjectIdentifier(c_UQA.c_PMB);
			default:
				return null;
		}
	}

	private static byte[] DigestInfo(byte[] hash, string hashAlgorithm)
	{
		if (hash == null)
			throw new ArgumentNullException("hash");
		// The match is case-sensitive: "md5sha1" falls through to LookupHash, gets null and
		// throws.
		if (hashAlgorithm == "MD5SHA1")
			return hash;

		ObjectIdentifier oid = LookupHash(hashAlgorithm);
		if (oid == null)
			throw new CryptographicException(string.Format("Unsupported hash algorithm '{0}'.", hashAlgorithm));
		return c_BHA.c_WQA(new c_EZB(oid, hash));
	}

	private static byte[] Process(RSA key, byte[] data, bool forEncryption, bool pkcs1)
	{
		if (data == null)
			throw new ArgumentNullException("data");
		// Only the private-key direction (decryption) is blinded; the public one uses the plain
		// engine.
		IAsymmetricBlockCipher cipher = forEncryption ? new RsaEngine() : (IAsymmetricBlockCipher)new RsaBlindedEngine();
		if (pkcs1)
			cipher = new Pkcs1Encoding(cipher);
		cipher.Init(forEncryption, forEncryption ? PublicKey(key) : PrivateKey(key));
		try
		{
			return cipher.ProcessBlock(data, 0, data.Length);
		}
		catch (InvalidCipherTextException ex)
		{
			// BouncyCastle padding errors surface as CryptographicException.
			throw new CryptographicException(ex.Message, ex);
		}
	}

	private static ICipherParameters PublicKey(RSA key)
	{
		RSAParameters p = key.ExportParameters(false);
		return new RsaKeyParameters(false, Positive(p.Modulus), Positive(p.Exponent));
	}

	private static ICipherParameters PrivateKey(RSA key)
	{
		RSAParameters p = key.ExportParameters(true);
		// Without every CRT value, the key falls back to the modulus and D alone.
		if (p.P == null || p.Q == null || p.DP == null || p.DQ == null || p.InverseQ == null)
			return new RsaKeyParameters(true, Positive(p.Modulus), Positive(p.D));
		return new RsaPrivateCrtKeyParameters(Positive(p.Modulus), Positive(p.Exponent), Positive(p.D),
			Positive(p.P), Positive(p.Q), Positive(p.DP), Positive(p.DQ), Positive(p.InverseQ));
	}

	private static BigInteger Positive(byte[] value)
	{
		return new BigInteger(1, value);
	}
}
