using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

/// <summary>
/// HashAlgorithm over one of the library's own MD-family digests. Unless told to ignore the FIPS
/// policy, it refuses to exist where only FIPS algorithms are allowed.
/// </summary>
internal abstract class ManagedHashAlgorithm : HashAlgorithm
{
	private readonly MDHashBase digest;

	protected ManagedHashAlgorithm(MDHashBase digest, bool ignoreFipsPolicy)
	{
		if (!ignoreFipsPolicy && SecuritySettings.FipsAlgorithmsOnly)
			throw new CryptographicException("Algorithm not supported in FIPS-compliant mode.");
		this.digest = digest;
		HashSizeValue = digest.HashSize;
	}

	public override void Initialize()
	{
		digest.Reset();
	}

	protected override void HashCore(byte[] array, int ibStart, int cbSize)
	{
		digest.Update(array, ibStart, cbSize);
	}

	protected override byte[] HashFinal()
	{
		byte[] value = digest.GetHash();
		digest.Reset();
		return value;
	}
}

internal class MD4Managed : ManagedHashAlgorithm
{
	public MD4Managed()
		: this(false)
	{
	}

	public MD4Managed(bool ignoreFipsPolicy)
		: base(new MD4Hash(), ignoreFipsPolicy)
	{
	}
}

internal class MD5Managed : ManagedHashAlgorithm
{
	public MD5Managed()
		: this(false)
	{
	}

	public MD5Managed(bool ignoreFipsPolicy)
		: base(new c_VNB(), ignoreFipsPolicy)
	{
	}
}
