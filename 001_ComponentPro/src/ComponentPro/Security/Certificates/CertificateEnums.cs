using System;

namespace ComponentPro.Security.Certificates
{
	/// <summary>
	/// Why a certificate chain did not verify; the flags of one validation are combined.
	/// </summary>
	[Flags]
	public enum CertificateVerificationStatus : long
	{
		TimeNotValid = 0x1,
		Revoked = 0x4,
		NotSupportedSignatureAlgorithm = 0x8,
		UntrustedRoot = 0x20,
		RevocationStatusUnknown = 0x40,
		IncompleteChain = 0x10000,
		UnknownCa = 0x100000,
		CnNotMatch = 0x200000,
		Malformed = 0x400000,
		OfflineRevocation = 0x1000000,
		UnknownError = 0x40000000,
	}

	/// <summary>
	/// Checks a chain validation may leave out.
	/// </summary>
	[Flags]
	public enum VerificationFlags
	{
		None = 0,
		IgnoreTimeNotValid = 1,
		AllowUnknownCa = 2,
	}

	/// <summary>
	/// Key usage bits in the order of the KeyUsage BIT STRING (RFC 5280): the first octet from
	/// its most significant bit, then decipherOnly as the first bit of the second octet.
	/// </summary>
	[Flags]
	internal enum KeyUsages
	{
		EncipherOnly = 0x01,
		CrlSigning = 0x02,
		KeyCertSign = 0x04,
		KeyAgreement = 0x08,
		DataEncipherment = 0x10,
		KeyEncipherment = 0x20,
		NonRepudiation = 0x40,
		DigitalSignature = 0x80,
		DecipherOnly = 0x8000,
		c_GFA = DigitalSignature,
		c_JFA = KeyEncipherment,
	}
}
