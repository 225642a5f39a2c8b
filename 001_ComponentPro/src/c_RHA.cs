using ComponentPro.Security.Certificates;

/// <summary>
/// Certificate chains.
/// </summary>
internal class c_RHA
{
	/// <summary>
	/// The chain engine used when none is given: the current user's.
	/// </summary>
	public static CertificateChainEngine c_QOA
	{
		get { return CertificateChainEngine.CurrentUser; }
	}
}
