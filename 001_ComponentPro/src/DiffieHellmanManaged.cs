global using c_MXA = DiffieHellmanManaged;

using System;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;
using Org.BouncyCastle.Security;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

/// <summary>
/// Diffie-Hellman in managed code. Without imported parameters it uses the group of its key size
/// (c_GXA.c_TXA for 1024 bits, c_UXA for 2048) with generator 2; a private value is drawn when
/// none was imported.
/// </summary>
internal class DiffieHellmanManaged : c_GXA
{
	private BigInteger p;
	private BigInteger g;
	private BigInteger x;
	private BigInteger y;

	public DiffieHellmanManaged()
		: this(1024)
	{
	}

	public DiffieHellmanManaged(int keySize)
	{
		LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 8192, 64) };
		KeySizeValue = keySize;
	}

	public override void c_KXA(DiffieHellmanParameters parameters)
	{
		if (parameters.P == null)
			throw new CryptographicException("Missing prime modulus.");
		if (parameters.G == null)
			throw new CryptographicException("Missing generator.");

		p = new BigInteger(1, parameters.P);
		g = new BigInteger(1, parameters.G);
		// An empty X or Y is treated as absent, the same as null.
		x = parameters.X != null && parameters.X.Length > 0 ? new BigInteger(1, parameters.X) : null;
		y = parameters.Y != null && parameters.Y.Length > 0 ? new BigInteger(1, parameters.Y) : null;
		// From here on the key size follows the imported P, not the constructor value.
		KeySizeValue = p.BitLength;
		// Fills in whatever is missing. If Y was given without X, no private value is drawn and
		// c_QXA throws.
		EnsureKey();
	}

	public override DiffieHellmanParameters c_SXA(bool includePrivateParameters)
	{
		EnsureKey();
		DiffieHellmanParameters result = new DiffieHellmanParameters();
		result.P = p.ToByteArrayUnsigned();
		result.G = g.ToByteArrayUnsigned();
		result.Y = y.ToByteArrayUnsigned();
		if (includePrivateParameters)
		{
			if (x == null)
				throw new CryptographicException("Private key is not available.");
			result.X = x.ToByteArrayUnsigned();
		}
		return result;
	}

	public override byte[] c_ZEA()
	{
		EnsureKey();
		return y.ToByteArrayUnsigned();
	}

	public override byte[] c_QXA(byte[] otherPublicValue, bool keepLeadingZeros)
	{
		if (otherPublicValue == null)
			throw new ArgumentNullException("otherPublicValue");
		EnsureKey();
		if (x == null)
			throw new CryptographicException("Private key is not available.");

		BigInteger other = new BigInteger(1, otherPublicValue);
		// Rejects 0, 1, P - 1 and any value of P or above, since P has no inverse-free degenerate
		// cases below this range.
		if (other.CompareTo(BigInteger.One) <= 0 || other.CompareTo(p.Subtract(BigInteger.One)) >= 0)
			throw new CryptographicException("Invalid Diffie-Hellman public value.");

		byte[] secret = other.ModPow(x, p).ToByteArrayUnsigned();
		if (!keepLeadingZeros)
			return secret;
		// The width of P in bytes, rounded up: a 1023-bit P gives 128, so the secret is
		// left-padded to 128 bytes.
		int width = (p.BitLength + 7) / 8;
		return c_AEA.TrimLeadingZeros(secret, width, width);
	}

	public override string SignatureAlgorithm
	{
		get { return null; }
	}

	public override string KeyExchangeAlgorithm
	{
		get { return "DH"; }
	}

	protected virtual void CreateGroup()
	{
		// Runs only when no P was imported. A key size other than 1024 or 2048 then throws on
		// first use.
		switch (KeySizeValue)
		{
			case 1024:
				p = new BigInteger(1, c_TXA());
				break;
			case 2048:
				p = new BigInteger(1, c_UXA());
				break;
			default:
				throw new CryptographicException("Unsupported key size.");
		}
		g = BigInteger.Two;
	}

	protected void SetGroup(BigInteger p, BigInteger g)
	{
		// x and y are left as they are; only the group changes.
		this.p = p;
		this.g = g;
	}

	private void EnsureKey()
	{
		if (p == null)
			CreateGroup();
		if (x == null && y == null)
		{
			// A private value of twice the strength of the group (at least 256 bits) below P - 1.
			int bits = Math.Min(p.BitLength - 1, Math.Max(256, p.BitLength / 4));
			SecureRandom random = new SecureRandom();
			do
			{
				x = new BigInteger(bits, random);
			} while (x.SignValue == 0);
		}
		if (y == null)
			y = g.ModPow(x, p);
	}
}
