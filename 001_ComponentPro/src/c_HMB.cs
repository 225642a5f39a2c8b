global using HashFunction = c_HMB;

using System;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

/// <summary>
/// Hash and HMAC factory. The hash algorithms come from SecuritySettings, so its FIPS setting
/// applies.
/// </summary>
internal class c_HMB
{
	private readonly c_MMB algorithm;
	private byte[] key;

	public c_HMB(c_MMB algorithm)
	{
		this.algorithm = algorithm;
		Name(algorithm);
	}

	public c_SMB c_WLB { get; set; }

	public void c_SLB(byte[] key)
	{
		this.key = key;
	}

	/// <summary>
	/// A fresh incremental hash, or HMAC in c_WMB mode.
	/// </summary>
	public c_KMB c_UMB()
	{
		HashAlgorithm hash = c_YMB(algorithm, algorithm == c_MMB.c_XMB);
		if (c_WLB == c_SMB.c_WMB)
			return new c_KMB(hash, key ?? new byte[0], BlockSize(algorithm));
		return new c_KMB(hash, null, 0);
	}

	public byte[] c_TMB(byte[] data)
	{
		return c_TMB(data, 0, data.Length);
	}

	public byte[] c_TMB(byte[] data, int offset, int count)
	{
		c_KMB hash = c_UMB();
		hash.c_SG(data, offset, count);
		return hash.c_VMB();
	}

	/// <summary>
	/// Whether the algorithm can be had here.
	/// </summary>
	public static bool c_QLB(c_MMB algorithm)
	{
		return SecuritySettings.CreateAlgorithm(Name(algorithm)) is HashAlgorithm;
	}

	/// <summary>
	/// Hashes data with the hash named by its OID.
	/// </summary>
	public static byte[] c_TMB(string oid, byte[] data)
	{
		return new c_HMB(FromOid(oid)).c_TMB(data);
	}

	/// <summary>
	/// The hash algorithm object; with ignoreFipsPolicy the library's own implementation is allowed
	/// where only FIPS algorithms are otherwise permitted.
	/// </summary>
	public static HashAlgorithm c_YMB(c_MMB algorithm, bool ignoreFipsPolicy)
	{
		return SecuritySettings.CreateHashAlgorithm(Name(algorithm) + (ignoreFipsPolicy ? "!" : ""));
	}

	public static c_KMB c_ELB(HashAlgorithm hash)
	{
		if (hash == null)
			throw new ArgumentNullException("hash");
		return new c_KMB(hash, null, 0);
	}

	private static c_MMB FromOid(string oid)
	{
		switch (oid)
		{
			case c_UQA.c_RMB: return c_MMB.c_RMB;
			case c_UQA.c_LMB: return c_MMB.c_LMB;
			case c_UQA.c_NMB: return c_MMB.c_NMB;
			case c_UQA.c_OMB: return c_MMB.c_OMB;
			case c_UQA.c_PMB: return c_MMB.c_PMB;
			default: throw new CryptographicException(string.Format("Unsupported hash algorithm '{0}'.", oid));
		}
	}

	private static string Name(c_MMB algorithm)
	{
		switch (algorithm)
		{
			case c_MMB.c_RMB:
			case c_MMB.c_XMB:
				return "MD5";
			case c_MMB.c_LMB: return "SHA1";
			case c_MMB.c_NMB: return "SHA256";
			case c_MMB.c_OMB: return "SHA384";
			case c_MMB.c_PMB: return "SHA512";
			default: throw new CryptographicException("Unsupported hash algorithm.");
		}
	}

	private static int BlockSize(c_MMB algorithm)
	{
		return algorithm == c_MMB.c_OMB || algorithm == c_MMB.c_PMB ? 128 : 64;
	}
}
