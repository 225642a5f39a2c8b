using System;

namespace ComponentPro.Security.Authentication {

	// enum definitions

	/// <summary>
	/// Enumerates the SSPI context requirements.
	/// </summary>
	[Flags]
	public enum SspiContextRequirement {
		Delegation = 1,
		MutualAuth = 2,
		Confidentiality = 16,
		Connection = 2048,
		Integrity = 65536
	}

	/// <summary>
	/// Enumerates the SSPI credential targets.
	/// </summary>
	public enum SspiCredentialTarget {
		Inbound = 1,
		Outbound = 2
	}

	/// <summary>
	/// Enumerates the SSPI target data representations.
	/// </summary>
	public enum SspiTargetDataRepresentation {
		Native = 16,
		/// <summary>
		/// Network is 0, so it, not Native, is the default value of this type even though it is
		/// listed second.
		/// </summary>
		Network = 0
	}
}

namespace ComponentPro.Security.Certificates {

	// enum definitions

	/// <summary>
	/// Enumerates the certificate chain engines.
	/// </summary>
	public enum CertificateChainEngine {
		CurrentUser,
		LocalMachine
	}

	/// <summary>
	/// Enumerates the key algorithms.
	/// </summary>
	public enum KeyAlgorithm {
		/// <summary>
		/// Unsupported is -1, so the default value of this type is RSA, not Unsupported.
		/// </summary>
		Unsupported = -1,
		RSA = 0,
		DSA = 1,
		GOST_R3410_2001 = 2
	}

	/// <summary>
	/// Enumerates the signature hash algorithms.
	/// </summary>
	public enum SignatureHashAlgorithm {
		/// <summary>
		/// As with KeyAlgorithm, the default value is MD5, not Unsupported.
		/// </summary>
		Unsupported = -1,
		MD5 = 0,
		SHA1 = 1,
		MD5SHA1 = 2,
		GOST_R3411_94 = 3,
		SHA256 = 4,
		SHA384 = 5,
		SHA512 = 6
	}
}

namespace ComponentPro.Security.Cryptography {

	/// <summary>
	/// Holds the parameters of a Diffie-Hellman key exchange.
	/// </summary>
	[Serializable]
	public struct DiffieHellmanParameters {
		/// <summary>
		/// Copying this struct copies the array references, so all copies share and can alter the
		/// same bytes; a default instance holds four null arrays.
		/// </summary>
		public byte[] P;
		public byte[] G;
		public byte[] X;
		public byte[] Y;
	}
}

namespace ComponentPro.Security.Cryptography.Pkcs {

	// enum definitions

	/// <summary>
	/// Enumerates which certificates of a chain are included.
	/// </summary>
	public enum CertIncludeOption {
		/// <summary>
		/// LeaveExisting is -1, so the default value of this type is None.
		/// </summary>
		LeaveExisting = -1,
		None = 0,
		ExcludeRoot = 1,
		EndCertOnly = 2,
		WholeChain = 3
	}

	/// <summary>
	/// Enumerates the certificate revocation reasons.
	/// </summary>
	public enum CertificateRevocationReason {
		Unspecified = 0,
		KeyCompromise = 1,
		CACompromise = 2,
		AffiliationChanged = 3,
		Superseded = 4,
		CessationOfOperation = 5,
		CertificateHold = 6,
		/// <summary>
		/// No member has the value 7.
		/// </summary>
		RemoveFromCrl = 8
	}

	/// <summary>
	/// Enumerates the private key formats.
	/// </summary>
	public enum PrivateKeyFormat {
		Pkcs8Base64,
		PuTTY,
		OpenSsh,
		RawPkcs8
	}

	/// <summary>
	/// Enumerates the signature certificate verification statuses.
	/// </summary>
	[Flags]
	public enum SignatureCertificateVerificationStatus : long {
		NoError = 0L,
		CertificateNotValid = 1L,
		CertificateNotAvailable = 2L,
		UnsupportedDigestAlgorithm = 4L,
		UnsupportedSignatureAlgorithm = 8L,
		InvalidSignature = 16L,
		InvalidKeyUsage = 32L,
		ContentTypeMismatch = 64L
	}

	/// <summary>
	/// Enumerates the signing flags.
	/// </summary>
	[Flags]
	public enum SigningFlags : long {
		None = 0L,
		NoSignedAttributes = 1L,
		NoMicrosoftExtensions = 2L,
		NoSMimeCapabilities = 4L,
		IgnoreCertificateUsageCheck = 8L
	}

	/// <summary>
	/// Enumerates the subject identifier types.
	/// </summary>
	public enum SubjectIdentifierType {
		Unknown = 0,
		IssuerAndSerialNumber = 1,
		SubjectKeyIdentifier = 2,
		PublicKey = 4
	}
}
