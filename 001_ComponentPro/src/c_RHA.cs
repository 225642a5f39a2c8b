using ComponentPro.Security.Certificates;

/// <summary>
/// Certificate chains: the end certificate first, then the certificates that may issue it.
/// </summary>
internal class c_RHA : CertificateCollection
{
	/// <summary>
	/// The chain engine used when none is given: the current user's.
	/// </summary>
	public static CertificateChainEngine c_QOA
	{
		get { return CertificateChainEngine.CurrentUser; }
	}

	public int c_VE
	{
		get { return Count; }
	}

	/// <summary>
	/// Checks the chain (validity, signatures, a trusted root, and a server name unless null).
	/// </summary>
	public ValidationResult c_SHA(string serverName, VerificationFlags flags)
	{
		return CertificateChainValidator.Validate(null, this, serverName, flags);
	}
}
