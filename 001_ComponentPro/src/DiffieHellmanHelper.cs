global using c_AXA = DiffieHellmanHelper;

/// <summary>
/// Tells what the system's DSS/Diffie-Hellman provider offers. This build has no binding to a
/// native provider, so none is reported and the managed classes do the work.
/// </summary>
internal static class DiffieHellmanHelper
{
	public static bool IsCspAvailable()
	{
		return false;
	}

	/// <summary>
	/// Whether the provider takes moduli up to 4096 bits (otherwise up to 1024).
	/// </summary>
	public static bool c_HXA()
	{
		return IsCspAvailable();
	}
}
