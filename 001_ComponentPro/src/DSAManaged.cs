global using c_CXA = DSAManaged;

using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

/// <summary>
/// DSA in managed code (the arithmetic is BouncyCastle's). Signatures are raw r and s, each as
/// wide as Q; a key pair is generated on first use when none was imported.
/// </summary>
internal class DSAManaged : DSA
{
	private DSAParameters parameters;
	/// <summary>
	/// False until ImportParameters runs, either directly or from EnsureKey.
	/// </summary>
	private bool hasKey;

	public DSAManaged()
		: this(1024)
	{
	}

	public DSAManaged(int keySize)
	{
		// The KeySize setter checks against LegalKeySizes, so the sizes must be set first. The
		// range is 512 to 3072 bits in steps of 64.
		LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 3072, 64) };
		KeySize = keySize;
	}

	/// <summary>
	/// Normalises imported parameters: leading zeros of P, Q and G are dropped, and Y and X are
	/// left-padded to the width of P and Q.
	/// </summary>
	public static DSAParameters c_DXA(DSAParameters p)
	{
		if (p.P == null || p.Q == null || p.G == null)
			throw new CryptographicException("Missing DSA domain parameters.");
		DSAParameters result = p;
		// P and Q are trimmed first because their trimmed lengths set the widths of G, Y and X
		// below.
		result.P = c_AEA.TrimLeadingZeros(p.P);
		result.Q = c_AEA.TrimLeadingZeros(p.Q);
		result.G = c_AEA.TrimLeadingZeros(p.G, result.P.Length, result.P.Length);
		if (p.Y != null)
			result.Y = c_AEA.TrimLeadingZeros(p.Y, result.P.Length, result.P.Length);
		if (p.X != null)
			result.X = c_AEA.TrimLeadingZeros(p.X, result.Q.Length, result.Q.Length);
		return result;
	}

	public override DSAParameters ExportParameters(bool includePrivateParameters)
	{
		// On an instance with no key, this generates domain parameters and a key pair, which can
		// be slow.
		EnsureKey();
		if (includePrivateParameters && parameters.X == null)
			throw new CryptographicException("Private key is not available.");
		DSAParameters result = parameters;
		if (!includePrivateParameters)
			result.X = null;
		return result;
	}

	public override void ImportParameters(DSAParameters parameters)
	{
		parameters = c_DXA(parameters);
		if (parameters.Y == null)
		{
			if (parameters.X == null)
				throw new CryptographicException("Missing DSA key.");
			// Given only X, the public value is computed as Y = G^X mod P and fitted to the width
			// of P.
			BigInteger y = Positive(parameters.G).ModPow(Positive(parameters.X), Positive(parameters.P));
			parameters.Y = c_AEA.TrimLeadingZeros(y.ToByteArrayUnsigned(), parameters.P.Length, parameters.P.Length);
		}
		this.parameters = parameters;
		// Measured in whole bytes of P: a 128-byte P reports 1024 bits even when its top bit is
		// clear.
		KeySizeValue = parameters.P.Length * 8;
		hasKey = true;
	}

	public override byte[] CreateSignature(byte[] rgbHash)
	{
		if (rgbHash == null)
			throw new ArgumentNullException("rgbHash");
		EnsureKey();
		if (parameters.X == null)
			throw new CryptographicException("Private key is not available.");

		DsaSigner signer = new DsaSigner();
		// A new SecureRandom supplies a fresh per-signature k on every call.
		signer.Init(true, new ParametersWithRandom(new DsaPrivateKeyParameters(Positive(parameters.X), Domain()), new SecureRandom()));
		BigInteger[] rs = signer.GenerateSignature(rgbHash);
		// r and s are each fitted to the width of Q. A 20-byte Q gives a 40-byte signature.
		int width = parameters.Q.Length;
		byte[] signature = new byte[2 * width];
		c_AEA.TrimLeadingZeros(rs[0].ToByteArrayUnsigned(), width, width).CopyTo(signature, 0);
		c_AEA.TrimLeadingZeros(rs[1].ToByteArrayUnsigned(), width, width).CopyTo(signature, width);
		return signature;
	}

	public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
	{
		if (rgbHash == null)
			throw new ArgumentNullException("rgbHash");
		if (rgbSignature == null)
			throw new ArgumentNullException("rgbSignature");
		EnsureKey();
		// An empty or odd-length signature gives false rather than an exception. The halves are
		// not checked against the width of Q.
		if (rgbSignature.Length == 0 || rgbSignature.Length % 2 != 0)
			return false;

		int half = rgbSignature.Length / 2;
		byte[] r = new byte[half];
		byte[] s = new byte[half];
		Array.Copy(rgbSignature, 0, r, 0, half);
		Array.Copy(rgbSignature, half, s, 0, half);
		DsaSigner signer = new DsaSigner();
		// Uses only Y, so a key imported without X can still verify.
		signer.Init(false, new DsaPublicKeyParameters(Positive(parameters.Y), Domain()));
		return signer.VerifySignature(rgbHash, Positive(r), Positive(s));
	}

	public override string SignatureAlgorithm
	{
		get { return "http://www.w3.org/2000/09/xmldsig#dsa-sha1"; }
	}

	public override string KeyExchangeAlgorithm
	{
		get { return null; }
	}

	private DsaParameters Domain()
	{
		return new DsaParameters(Positive(parameters.P), Positive(parameters.Q), Positive(parameters.G));
	}

	private void EnsureKey()
	{
		if (hasKey)
			return;
		DsaParametersGenerator domainGenerator = new DsaParametersGenerator();
		// 80 is the prime certainty passed to BouncyCastle.
		domainGenerator.Init(KeySizeValue, 80, new SecureRandom());
		DsaKeyPairGenerator generator = new DsaKeyPairGenerator();
		generator.Init(new DsaKeyGenerationParameters(new SecureRandom(), domainGenerator.GenerateParameters()));
		DsaPrivateKeyParameters key = (DsaPrivateKeyParameters)generator.GenerateKeyPair().Private;
		// X is given without Y, so ImportParameters derives Y from it.
		ImportParameters(new DSAParameters
		{
			P = key.Parameters.P.ToByteArrayUnsigned(),
			Q = key.Parameters.Q.ToByteArrayUnsigned(),
			G = key.Parameters.G.ToByteArrayUnsigned(),
			X = key.X.ToByteArrayUnsigned()
		});
	}

	private static BigInteger Positive(byte[] value)
	{
		return new BigInteger(1, value);
	}
}
