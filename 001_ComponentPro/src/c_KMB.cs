using System;
using System.Security.Cryptography;

/// <summary>
/// Incremental hash, or HMAC (RFC 2104) when a key is given: c_SG adds data, c_VMB returns the
/// value (its first c_GLB bits) and c_RG starts over.
/// </summary>
internal class c_KMB
{
	private readonly HashAlgorithm hash;
	private readonly byte[] innerPad;
	private readonly byte[] outerPad;
	private int bits;

	public c_KMB(HashAlgorithm hash, byte[] key, int blockSize)
	{
		this.hash = hash;
		bits = hash.HashSize;
		if (key != null)
		{
			if (key.Length > blockSize)
				key = hash.ComputeHash(key);
			innerPad = new byte[blockSize];
			outerPad = new byte[blockSize];
			for (int i = 0; i < blockSize; i++)
			{
				byte k = i < key.Length ? key[i] : (byte)0;
				innerPad[i] = (byte)(k ^ 0x36);
				outerPad[i] = (byte)(k ^ 0x5C);
			}
		}
		c_RG();
	}

	/// <summary>
	/// Size of the value in bits; a MAC may be cut shorter (96 for the -96 MACs).
	/// </summary>
	public int c_GLB
	{
		get { return bits; }
		set
		{
			if (value <= 0 || value > hash.HashSize || value % 8 != 0)
				throw new ArgumentOutOfRangeException("value");
			bits = value;
		}
	}

	public void c_RG()
	{
		hash.Initialize();
		if (innerPad != null)
			hash.TransformBlock(innerPad, 0, innerPad.Length, null, 0);
	}

	public void c_SG(byte[] data, int offset, int count)
	{
		hash.TransformBlock(data, offset, count, null, 0);
	}

	public byte[] c_VMB()
	{
		hash.TransformFinalBlock(new byte[0], 0, 0);
		byte[] value = hash.Hash;
		if (outerPad != null)
		{
			hash.Initialize();
			hash.TransformBlock(outerPad, 0, outerPad.Length, null, 0);
			hash.TransformFinalBlock(value, 0, value.Length);
			value = hash.Hash;
		}
		c_RG();
		if (bits == value.Length * 8)
			return value;
		byte[] truncated = new byte[bits / 8];
		Array.Copy(value, truncated, truncated.Length);
		return truncated;
	}

	public void Dispose()
	{
		hash.Dispose();
	}
}
