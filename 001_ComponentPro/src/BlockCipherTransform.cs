using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

/// <summary>
/// ICryptoTransform over a BouncyCastle block cipher in ECB or CBC mode with no, PKCS #7 or zero
/// padding (zero padding is added when encrypting and left in place when decrypting).
/// </summary>
internal class BlockCipherTransform : ICryptoTransform
{
	/// <summary>
	/// Chained cipher for the chosen mode, possibly wrapped with PKCS #7 padding; it is initialized
	/// once here and never re-keyed.
	/// </summary>
	private readonly BufferedBlockCipher cipher;
	private readonly bool encrypting;
	private readonly bool zeroPadding;
	private readonly int blockSize;

	public BlockCipherTransform(Org.BouncyCastle.Crypto.IBlockCipher engine, ICipherParameters key, bool encrypting, CipherMode mode, PaddingMode padding, byte[] iv)
	{
		Org.BouncyCastle.Crypto.IBlockCipher chained;
		ICipherParameters parameters = key;
		switch (mode)
		{
			case CipherMode.ECB:
				chained = engine;
				break;
			case CipherMode.CBC:
				chained = new CbcBlockCipher(engine);
				// Only CBC takes the IV, wrapped together with the key. ECB gets the key alone and
				// ignores iv.
				parameters = new ParametersWithIV(key, iv);
				break;
			default:
				throw new CryptographicException(string.Format("Cipher mode {0} is not supported.", mode));
		}

		switch (padding)
		{
			case PaddingMode.None:
			case PaddingMode.Zeros:
				// Zero padding uses the unpadded cipher. TransformFinalBlock adds the zeros when
				// encrypting, and decrypted output keeps them.
				cipher = new BufferedBlockCipher(chained);
				break;
			case PaddingMode.PKCS7:
				cipher = new PaddedBufferedBlockCipher(chained, new Pkcs7Padding());
				break;
			default:
				throw new CryptographicException(string.Format("Padding mode {0} is not supported.", padding));
		}

		cipher.Init(encrypting, parameters);
		this.encrypting = encrypting;
		zeroPadding = padding == PaddingMode.Zeros;
		blockSize = engine.GetBlockSize();
	}

	public int InputBlockSize { get { return blockSize; } }

	public int OutputBlockSize { get { return blockSize; } }

	public bool CanTransformMultipleBlocks { get { return true; } }

	public bool CanReuseTransform { get { return false; } }

	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		return cipher.ProcessBytes(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}

	public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		// Without padding GetOutputSize counts the buffered bytes plus the new ones.
		int remainder = cipher.GetOutputSize(inputCount) % blockSize;
		// With a 16-byte block, 5 bytes already buffered and 20 new ones, the size is 25 and the
		// remainder 9. The new input is grown to 20 + 16 - 9 = 27 bytes, so 32 bytes are encrypted
		// in all.
		if (zeroPadding && encrypting && remainder != 0)
		{
			byte[] padded = new byte[inputCount + blockSize - remainder];
			Array.Copy(inputBuffer, inputOffset, padded, 0, inputCount);
			inputBuffer = padded;
			inputOffset = 0;
			inputCount = padded.Length;
		}
		try
		{
			return cipher.DoFinal(inputBuffer, inputOffset, inputCount);
		}
		catch (CryptoException ex)
		{
			// Callers of ICryptoTransform catch the .NET exception type, so BouncyCastle failures
			// are rethrown as CryptographicException with the original kept as the inner
			// exception.
			throw new CryptographicException(ex.Message, ex);
		}
	}

	public void Dispose()
	{
		cipher.Reset();
	}
}
