using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

/// <summary>
/// Symmetric cipher ids of the cipher parameters class c_QPB.
/// </summary>
internal enum c_RPB
{
	/// <summary>AES.</summary>
	c_SPB
}

/// <summary>
/// Symmetric cipher parameters; c_XWD asks it which ciphers are available under the current settings.
/// </summary>
internal partial class c_QPB
{
	/// <summary>
	/// Tells whether the cipher can be created under the current SecuritySettings (FIPS mode included).
	/// </summary>
	public static bool c_QLB(c_RPB algorithm)
	{
		return SecuritySettings.CreateAlgorithm("AES") is SymmetricAlgorithm;
	}
}
