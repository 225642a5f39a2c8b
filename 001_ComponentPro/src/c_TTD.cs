using ComponentPro.Net;

/// <summary>
/// An SSH MAC algorithm (RFC 4253 section 6.4): an HMAC over the hash c_MMB with its key length,
/// cut to the MAC length (12 bytes for the -96 names).
/// </summary>
internal class c_TTD
{
	private readonly string name;
	private readonly c_MMB hashAlgorithm;
	private readonly SecureShellMacAlgorithm algorithm;
	private readonly int keyLength;
	private readonly int macLength;

	public c_TTD(string name, c_MMB hashAlgorithm, SecureShellMacAlgorithm algorithm, int keyLength, int macLength)
	{
		this.name = name;
		this.hashAlgorithm = hashAlgorithm;
		this.algorithm = algorithm;
		this.keyLength = keyLength;
		this.macLength = macLength;
	}

	public SecureShellMacAlgorithm c_CUD
	{
		get { return algorithm; }
	}

	public string c_EUD
	{
		get { return name; }
	}

	public int KeyLength
	{
		get { return keyLength; }
	}

	/// <summary>
	/// A keyed HMAC giving MAC-length values.
	/// </summary>
	public c_KMB CreateMac(byte[] key)
	{
		c_HMB factory = new c_HMB(hashAlgorithm);
		factory.c_WLB = c_SMB.c_WMB;
		factory.c_SLB(key);
		c_KMB mac = factory.c_UMB();
		mac.c_GLB = macLength * 8;
		return mac;
	}
}
