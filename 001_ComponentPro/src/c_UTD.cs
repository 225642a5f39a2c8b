using System;
using System.Security.Cryptography;
using ComponentPro.Net;
using ComponentPro.Security.Cryptography;

/// <summary>
/// An SSH cipher by its name (RFC 4253 section 6.3, RFC 4344 for the -ctr names, RFC 4345 for
/// arcfour128/256). c_JUD is null when the name is unknown or its algorithm is not available;
/// the transform encrypts for the client-to-server direction and decrypts for the other.
/// </summary>
internal class c_UTD
{
	private readonly string name;
	private readonly bool clientToServer;
	private readonly SecureShellEncryptionAlgorithm algorithm;
	private readonly string algorithmName;
	private readonly int keyLength;
	private readonly int blockSize;
	private readonly bool counterMode;

	/// <summary>
	/// For an unknown name, or one whose algorithm cannot be created as a SymmetricAlgorithm, the
	/// name stays null. For an unknown name the other fields keep their defaults, with keyLength 0
	/// and a block size of 16.
	/// </summary>
	public c_UTD(string name, bool clientToServer)
	{
		this.clientToServer = clientToServer;
		// 16 is the block size of AES and Twofish. 3DES and Blowfish set 8, and the arcfour names
		// set 0 to mark a stream cipher.
		blockSize = 16;
		switch (name)
		{
			case "aes128-cbc": case "aes128-ctr": Set(SecureShellEncryptionAlgorithm.AES, "AES", 16, out algorithm, out algorithmName, out keyLength); break;
			case "aes192-cbc": case "aes192-ctr": Set(SecureShellEncryptionAlgorithm.AES, "AES", 24, out algorithm, out algorithmName, out keyLength); break;
			case "aes256-cbc": case "aes256-ctr": Set(SecureShellEncryptionAlgorithm.AES, "AES", 32, out algorithm, out algorithmName, out keyLength); break;
			case "twofish128-cbc": case "twofish128-ctr": Set(SecureShellEncryptionAlgorithm.Twofish, "Twofish", 16, out algorithm, out algorithmName, out keyLength); break;
			case "twofish192-cbc": case "twofish192-ctr": Set(SecureShellEncryptionAlgorithm.Twofish, "Twofish", 24, out algorithm, out algorithmName, out keyLength); break;
			// "twofish-cbc" is the 256-bit key variant.
			case "twofish256-cbc": case "twofish256-ctr": case "twofish-cbc": Set(SecureShellEncryptionAlgorithm.Twofish, "Twofish", 32, out algorithm, out algorithmName, out keyLength); break;
			case "3des-cbc": case "3des-ctr": Set(SecureShellEncryptionAlgorithm.TripleDES, "TripleDES", 24, out algorithm, out algorithmName, out keyLength); blockSize = 8; break;
			case "blowfish-cbc": Set(SecureShellEncryptionAlgorithm.Blowfish, "Blowfish", 16, out algorithm, out algorithmName, out keyLength); blockSize = 8; break;
			// blowfish-ctr takes a 32-byte key, while blowfish-cbc takes 16.
			case "blowfish-ctr": Set(SecureShellEncryptionAlgorithm.Blowfish, "Blowfish", 32, out algorithm, out algorithmName, out keyLength); blockSize = 8; break;
			case "arcfour128": Set(SecureShellEncryptionAlgorithm.RC4, "RC4", 16, out algorithm, out algorithmName, out keyLength); blockSize = 0; break;
			case "arcfour256": Set(SecureShellEncryptionAlgorithm.RC4, "RC4", 32, out algorithm, out algorithmName, out keyLength); blockSize = 0; break;
			default: return;
		}
		// The -ctr names run the block cipher in ECB and build counter mode on top of it in
		// CreateTransform.
		counterMode = name.EndsWith("-ctr", StringComparison.Ordinal);
		if (SecuritySettings.CreateAlgorithm(algorithmName) is SymmetricAlgorithm)
			this.name = name;
	}

	private static void Set(SecureShellEncryptionAlgorithm value, string valueName, int length, out SecureShellEncryptionAlgorithm algorithm, out string algorithmName, out int keyLength)
	{
		algorithm = value;
		algorithmName = valueName;
		keyLength = length;
	}

	public SecureShellEncryptionAlgorithm c_GUD
	{
		get { return algorithm; }
	}

	public string c_JUD
	{
		get { return name; }
	}

	public int KeyLength
	{
		get { return keyLength; }
	}

	/// <summary>
	/// The IV length; 0 for the stream ciphers.
	/// </summary>
	public int IVLength
	{
		get { return blockSize; }
	}

	public ICryptoTransform CreateTransform(byte[] key, byte[] iv)
	{
		// RC4 takes no IV, and encrypting and decrypting are the same XOR, so an encryptor serves
		// both directions.
		if (blockSize == 0)
		{
			SymmetricAlgorithm rc4 = SecuritySettings.CreateSymmetricAlgorithm(algorithmName, 0, 0);
			rc4.KeySize = keyLength * 8;
			ICryptoTransform stream = rc4.CreateEncryptor(key, null);
			// RFC 4345: the first 1536 bytes of the key stream are thrown away.
			byte[] discard = new byte[1536];
			stream.TransformBlock(discard, 0, discard.Length, discard, 0);
			return stream;
		}
		// No padding is used, so every block handed to the transform must already be a whole
		// multiple of the block size.
		SymmetricAlgorithm cipher = SecuritySettings.CreateSymmetricAlgorithm(algorithmName, counterMode ? CipherMode.ECB : CipherMode.CBC, PaddingMode.None);
		cipher.KeySize = keyLength * 8;
		// Counter mode only ever encrypts the counter, so the same encryptor serves both
		// directions. The zero IV matters nothing in ECB, and the IV is cloned so the transform
		// does not share the caller's array.
		if (counterMode)
			return new CounterModeCryptoTransform(cipher.CreateEncryptor(key, new byte[blockSize]), (byte[])iv.Clone());
		// In CBC the direction decides between the encryptor and the decryptor.
		return clientToServer ? cipher.CreateEncryptor(key, iv) : cipher.CreateDecryptor(key, iv);
	}
}
