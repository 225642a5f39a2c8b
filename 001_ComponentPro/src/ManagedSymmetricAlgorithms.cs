using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

/// <summary>
/// RC2 in managed code (BouncyCastle's engine), honouring EffectiveKeySize.
/// </summary>
internal class RC2Managed : RC2
{
	public RC2Managed()
		: this(false)
	{
	}

	public RC2Managed(bool ignoreFipsPolicy)
	{
		// RC2 keeps the RC2 base class sizes and mode, so only the FIPS check is shared with
		// BlockCipherAlgorithm.
		BlockCipherAlgorithm.CheckFipsPolicy(ignoreFipsPolicy);
	}

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
	{
		// EffectiveKeySize is passed to the engine separately, so the effective key bits may
		// differ from the key length.
		return new BlockCipherTransform(new RC2Engine(), new RC2Parameters(rgbKey, EffectiveKeySize), true, Mode, Padding, rgbIV);
	}

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
	{
		return new BlockCipherTransform(new RC2Engine(), new RC2Parameters(rgbKey, EffectiveKeySize), false, Mode, Padding, rgbIV);
	}

	public override void GenerateKey()
	{
		// KeySizeValue is in bits; a 128-bit key gives 16 random bytes.
		KeyValue = SecuritySettings.GetRandomBytes(KeySizeValue / 8);
	}

	public override void GenerateIV()
	{
		IVValue = SecuritySettings.GetRandomBytes(BlockSizeValue / 8);
	}
}

/// <summary>
/// Base of the block ciphers done by a BouncyCastle engine: CBC with PKCS #7 padding by default.
/// </summary>
internal abstract class BlockCipherAlgorithm : SymmetricAlgorithm
{
	protected BlockCipherAlgorithm(bool ignoreFipsPolicy, int blockSize, KeySizes keySizes, int keySize)
	{
		CheckFipsPolicy(ignoreFipsPolicy);
		BlockSizeValue = blockSize;
		// The feedback size equals the block size, and the only legal block size is that one
		// value.
		FeedbackSizeValue = blockSize;
		LegalBlockSizesValue = new KeySizes[] { new KeySizes(blockSize, blockSize, 0) };
		LegalKeySizesValue = new KeySizes[] { keySizes };
		KeySizeValue = keySize;
		// CBC with PKCS #7 padding is the default; Mode and Padding are passed to each transform
		// as they stand when it is created.
		ModeValue = CipherMode.CBC;
		PaddingValue = PaddingMode.PKCS7;
	}

	internal static void CheckFipsPolicy(bool ignoreFipsPolicy)
	{
		if (!ignoreFipsPolicy && SecuritySettings.FipsAlgorithmsOnly)
			throw new CryptographicException("Algorithm not supported in FIPS-compliant mode.");
	}

	protected abstract Org.BouncyCastle.Crypto.IBlockCipher CreateEngine();

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
	{
		return new BlockCipherTransform(CreateEngine(), new KeyParameter(rgbKey), true, Mode, Padding, rgbIV);
	}

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
	{
		return new BlockCipherTransform(CreateEngine(), new KeyParameter(rgbKey), false, Mode, Padding, rgbIV);
	}

	public override void GenerateKey()
	{
		KeyValue = SecuritySettings.GetRandomBytes(KeySizeValue / 8);
	}

	public override void GenerateIV()
	{
		IVValue = SecuritySettings.GetRandomBytes(BlockSizeValue / 8);
	}
}

internal class BlowfishManaged : BlockCipherAlgorithm
{
	public BlowfishManaged()
		: this(false)
	{
	}

	public BlowfishManaged(bool ignoreFipsPolicy)
		: base(ignoreFipsPolicy, 64, new KeySizes(32, 448, 8), 128)
	{
	}

	protected override Org.BouncyCastle.Crypto.IBlockCipher CreateEngine()
	{
		return new BlowfishEngine();
	}
}

internal class TwofishManaged : BlockCipherAlgorithm
{
	public TwofishManaged()
		: this(false)
	{
	}

	public TwofishManaged(bool ignoreFipsPolicy)
		: base(ignoreFipsPolicy, 128, new KeySizes(128, 256, 64), 256)
	{
	}

	protected override Org.BouncyCastle.Crypto.IBlockCipher CreateEngine()
	{
		return new TwofishEngine();
	}
}

/// <summary>
/// Base of the stream ciphers (ArcfourAlgorithm): no blocks, no IV.
/// </summary>
internal abstract class c_RVA : SymmetricAlgorithm
{
	protected c_RVA()
	{
		// A one-byte block with ECB and no padding lets data of any length pass through the base
		// class checks unchanged.
		BlockSizeValue = 8;
		FeedbackSizeValue = 8;
		LegalBlockSizesValue = new KeySizes[] { new KeySizes(8, 8, 0) };
		LegalKeySizesValue = new KeySizes[] { new KeySizes(40, 2048, 8) };
		KeySizeValue = 128;
		ModeValue = CipherMode.ECB;
		PaddingValue = PaddingMode.None;
	}

	public override void GenerateKey()
	{
		KeyValue = SecuritySettings.GetRandomBytes(KeySizeValue / 8);
	}

	public override void GenerateIV()
	{
		// Stream ciphers take no IV, so an empty array is used.
		IVValue = new byte[0];
	}
}

/// <summary>
/// RC4 key stream XOR-ed with the data (BouncyCastle's engine); one transform serves both ways.
/// </summary>
internal class c_UVA : ICryptoTransform
{
	private readonly RC4Engine engine = new RC4Engine();

	public c_UVA(byte[] key)
	{
		// RC4 XORs the same key stream for both directions, so the engine is always set up for
		// encryption.
		engine.Init(true, new KeyParameter(key));
	}

	public int InputBlockSize { get { return 1; } }

	public int OutputBlockSize { get { return 1; } }

	public bool CanTransformMultipleBlocks { get { return true; } }

	/// <summary>
	/// The key stream advances with every byte and TransformFinalBlock does not reset it, so the
	/// transform cannot be reused.
	/// </summary>
	public bool CanReuseTransform { get { return false; } }

	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		engine.ProcessBytes(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		return inputCount;
	}

	public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		// An input count of zero returns an empty array.
		byte[] output = new byte[inputCount];
		engine.ProcessBytes(inputBuffer, inputOffset, inputCount, output, 0);
		return output;
	}

	public void Dispose()
	{
		engine.Reset();
	}
}
