using System;
using System.ComponentModel;

namespace ComponentPro.Net {

	// enum definitions

	/// <summary>
	/// Enumerates the exception statuses of a proxy socket.
	/// </summary>
	public enum ProxySocketExceptionStatus {
		ConnectionFailed,
		ConnectionClosed,
		SocketError,
		UnknownHost,
		ProtocolError,
		UnknownProxyHost,
		ReceiveFailure,
		UnknownError,
		InvalidResponse,
		AsyncError,
		NotConnected,
		SendRetryTimeout,
		Timeout
	}

	/// <summary>
	/// Enumerates the supported proxy types.
	/// </summary>
	public enum ProxyType {
		None,
		Socks4,
		Socks4A,
		Socks5,
		HttpConnect
	}

	/// <summary>
	/// Enumerates the secure shell authentication methods.
	/// </summary>
	[Flags]
	public enum SecureShellAuthenticationMethod {
		None = 0,
		Password = 1,
		KeyboardInteractive = 2,
		PublicKey = 4,
		GssapiWithMic = 8,
		/// <summary>
		/// Any is 15, exactly Password | KeyboardInteractive | PublicKey | GssapiWithMic (1 + 2 + 4
		/// + 8).
		/// </summary>
		Any = 15
	}

	/// <summary>
	/// Enumerates the results of a password change.
	/// </summary>
	public enum SecureShellChangePasswordResult {
		Success,
		ChangedButNotAuthenticated,
		Failure
	}

	/// <summary>
	/// Enumerates how extended channel data is handled.
	/// </summary>
	public enum SecureShellChannelExtendedDataMode {
		Discard,
		TreatAsNormalData,
		IgnoreData
	}

	/// <summary>
	/// Enumerates the states of a secure shell channel.
	/// </summary>
	public enum SecureShellChannelState {
		None,
		Connected,
		Closed
	}

	/// <summary>
	/// Enumerates the types of a secure shell channel.
	/// </summary>
	public enum SecureShellChannelType {
		Session,
		DirectTcpIp,
		ForwardedTcpIp
	}

	/// <summary>
	/// Enumerates the secure shell encryption algorithms.
	/// </summary>
	[Flags]
	public enum SecureShellEncryptionAlgorithm : long {
		None = 0L,
		RC4 = 1L,
		TripleDES = 2L,
		AES = 4L,
		Blowfish = 8L,
		Twofish = 16L,
		/// <summary>
		/// Any is 255 while the named members only add up to 31, so Any also sets three bits that
		/// have no member.
		/// </summary>
		Any = 255L
	}

	/// <summary>
	/// Enumerates the secure shell encryption modes.
	/// </summary>
	[Flags]
	public enum SecureShellEncryptionMode {
		None = 0,
		CBC = 1,
		CTR = 2,
		Any = 3
	}

	/// <summary>
	/// Enumerates the exception statuses of the secure shell.
	/// </summary>
	public enum SecureShellExceptionStatus {
		UnknownError,
		ConnectionFailed,
		ConnectionClosed,
		ProtocolError,
		UnexpectedMessage,
		Timeout,
		OperationFailed,
		PasswordChangeRequired,
		SocketError
	}

	/// <summary>
	/// Enumerates the GSSAPI mechanisms.
	/// </summary>
	public enum SecureShellGssApiMechanisms {
		/// <summary>
		/// No member has the value 0, so a default-initialised field of this type holds no named
		/// mechanism.
		/// </summary>
		Ntlm = 1,
		KerberosV5 = 2
	}

	/// <summary>
	/// Enumerates the secure shell host key algorithms.
	/// </summary>
	[Flags]
	public enum SecureShellHostKeyAlgorithm {
		None = 0,
		RSA = 1,
		DSS = 2,
		Certificate = 4,
		/// <summary>
		/// Any is 255, not RSA | DSS | Certificate (7), so it also carries bits with no member.
		/// </summary>
		Any = 255
	}

	/// <summary>
	/// Enumerates the secure shell key exchange algorithms.
	/// </summary>
	[Flags]
	public enum SecureShellKeyExchangeAlgorithm {
		None = 0,
		DiffieHellmanGroup1SHA1 = 1,
		DiffieHellmanGroup14SHA1 = 2,
		DiffieHellmanGroupExchangeSHA1 = 4,
		DiffieHellmanGroupExchangeSHA256 = 8,
		/// <summary>
		/// Any is 255 although the named members add up to 15.
		/// </summary>
		Any = 255
	}

	/// <summary>
	/// Enumerates the secure shell MAC algorithms.
	/// </summary>
	[Flags]
	public enum SecureShellMacAlgorithm : long {
		None = 0L,
		MD5 = 1L,
		SHA1 = 2L,
		SHA256 = 4L,
		SHA512 = 8L,
		Any = 255L
	}

	/// <summary>
	/// Enumerates the secure shell private key formats.
	/// </summary>
	public enum SecureShellPrivateKeyFormat {
		Pkcs8,
		Putty,
		OpenSsh
	}

	/// <summary>
	/// Enumerates the secure shell public key formats.
	/// </summary>
	public enum SecureShellPublicKeyFormat {
		Ssh2Base64,
		Ssh2Raw
	}

	/// <summary>
	/// Enumerates the states of the secure shell.
	/// </summary>
	public enum SecureShellState {
		None = 0,
		Connecting = 1,
		KeyExchange = 2,
		/// <summary>
		/// No member has the value 3, so the states are not a dense range and an integer cast can
		/// yield an unnamed value.
		/// </summary>
		Ready = 4,
		Closed = 5
	}

	/// <summary>
	/// Enumerates the SFTP error codes.
	/// </summary>
	public enum SftpErrorCode {
		UnknownError,
		EndOfFile,
		NoSuchFile,
		PermissionDenied,
		Failure,
		BadMessage,
		NoConnection,
		ConnectionLost,
		UnsupportedOperation
	}

	/// <summary>
	/// Enumerates the exception statuses of the SFTP client.
	/// </summary>
	public enum SftpExceptionStatus {
		ConnectionFailed,
		ConnectionClosed,
		SocketError,
		UnknownHost,
		ProtocolError,
		UnknownProxyHost,
		UnknownError,
		InvalidResponse,
		Timeout,
		OperationFailed,
		Unsupported
	}

	/// <summary>
	/// Enumerates the SFTP file permissions.
	/// </summary>
	[Flags]
	public enum SftpFilePermissions {
		/// <summary>
		/// The values match POSIX permission bits, so octal 0644 is 420, which is OwnerRead,
		/// OwnerWrite, GroupRead and OthersRead (256 + 128 + 32 + 4).
		/// </summary>
		OthersExecute = 1,
		OthersWrite = 2,
		OthersRead = 4,
		GroupExecute = 8,
		GroupWrite = 16,
		GroupRead = 32,
		OwnerExecute = 64,
		OwnerWrite = 128,
		OwnerRead = 256,
		Sticky = 512,
		SetGid = 1024,
		SetUid = 2048
	}

	/// <summary>
	/// Enumerates the SFTP file types.
	/// </summary>
	public enum SftpFileType {
		Unknown = 0,
		/// <summary>
		/// The values match the POSIX file type field of a mode word, in steps of 8192; for example
		/// Directory is 16384, octal 040000.
		/// </summary>
		CharacterDevice = 8192,
		Directory = 16384,
		BlockDevice = 24576,
		RegularFile = 32768,
		/// <summary>
		/// These values are not flags: Symlink (40960) equals RegularFile plus CharacterDevice, so
		/// compare a masked value for equality rather than testing single bits.
		/// </summary>
		Symlink = 40960,
		Socket = 49152
	}

	/// <summary>
	/// Enumerates the known SFTP server brands.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public enum SftpServerBrand {
		Unknown,
		OpenSsh,
		GlobalScapeOld,
		WeOnlyDo1,
		WeOnlyDo2,
		ShellFtp,
		BitVise34,
		WsFtp,
		CoreFTP,
		JScape,
		ModSftp,
		GlobalScapeNew,
		BitVise5,
		VShell,
		AxwaySecureTransport,
		PSFTPd,
		Titan,
		Tectica
	}

	/// <summary>
	/// Enumerates the socket select modes.
	/// </summary>
	public enum SocketSelectMode {
		SelectRead
	}

	/// <summary>
	/// Enumerates the socket states.
	/// </summary>
	public enum SocketState {
		NotConnected,
		Connected
	}

	/// <summary>
	/// Enumerates the secure shell options.
	/// </summary>
	[Flags]
	public enum SshOptions {
		None = 0,
		DoNotSplitChannelPackets = 1,
		/// <summary>
		/// Only bit 0 is used below bit 16; the remaining options start at 65536.
		/// </summary>
		WaitForServerWelcomeMessage = 65536,
		TryPasswordFirst = 131072,
		PostponeChannelClose = 262144,
		EnableSignaturePadding = 524288
	}

	/// <summary>
	/// Enumerates the SSL security modes.
	/// </summary>
	public enum SslSecurityMode {
		None,
		Implicit,
		Explicit
	}

	/// <summary>
	/// Enumerates the SSPI authentication methods.
	/// </summary>
	public enum SspiAuthenticationMethod {
		NTLM,
		Kerberos,
		Negotiate
	}

	/// <summary>
	/// Enumerates the TLS bulk cipher algorithms.
	/// </summary>
	public enum TlsBulkCipherAlgorithm {
		None,
		RC4,
		RC2,
		DES,
		TripleDES,
		AES,
		Twofish
	}

	/// <summary>
	/// Enumerates the TLS client certificate policies.
	/// </summary>
	public enum TlsCertificatePolicy {
		NoClientCertificate,
		AllowClientCertificate,
		RequireClientCertificate
	}

	/// <summary>
	/// Enumerates the TLS cipher suites.
	/// </summary>
	[Flags]
	public enum TlsCipherSuite : long {
		None = 0L,
		RSA_EXPORT_WITH_RC4_40_MD5 = 1L << 0,
		RSA_WITH_RC4_128_MD5 = 1L << 1,
		RSA_WITH_RC4_128_SHA = 1L << 2,
		RSA_EXPORT_WITH_RC2_CBC_40_MD5 = 1L << 3,
		RSA_EXPORT_WITH_DES40_CBC_SHA = 1L << 4,
		RSA_WITH_DES_CBC_SHA = 1L << 5,
		RSA_WITH_3DES_EDE_CBC_SHA = 1L << 6,
		RSA_EXPORT1024_WITH_DES_CBC_SHA = 1L << 7,
		RSA_EXPORT1024_WITH_RC4_56_SHA = 1L << 8,
		RSA_WITH_AES_128_CBC_SHA = 1L << 9,
		RSA_WITH_AES_256_CBC_SHA = 1L << 10,
		DHE_DSS_EXPORT_WITH_DES40_CBC_SHA = 1L << 11,
		DHE_DSS_WITH_DES_CBC_SHA = 1L << 12,
		DHE_DSS_WITH_3DES_EDE_CBC_SHA = 1L << 13,
		DHE_DSS_WITH_AES_128_CBC_SHA = 1L << 14,
		DHE_DSS_WITH_AES_256_CBC_SHA = 1L << 15,
		DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA = 1L << 16,
		DHE_DSS_EXPORT1024_WITH_RC4_56_SHA = 1L << 17,
		DHE_DSS_WITH_RC4_128_SHA = 1L << 18,
		DHE_RSA_EXPORT_WITH_DES40_CBC_SHA = 1L << 19,
		DHE_RSA_WITH_DES_CBC_SHA = 1L << 20,
		DHE_RSA_WITH_3DES_EDE_CBC_SHA = 1L << 21,
		DHE_RSA_WITH_AES_128_CBC_SHA = 1L << 22,
		DHE_RSA_WITH_AES_256_CBC_SHA = 1L << 23,
		RSA_WITH_AES_128_CBC_SHA256 = 1L << 24,
		RSA_WITH_AES_256_CBC_SHA256 = 1L << 25,
		DHE_DSS_WITH_AES_128_CBC_SHA256 = 1L << 26,
		DHE_RSA_WITH_AES_128_CBC_SHA256 = 1L << 27,
		DHE_DSS_WITH_AES_256_CBC_SHA256 = 1L << 28,
		DHE_RSA_WITH_AES_256_CBC_SHA256 = 1L << 29,
		DH_anon_WITH_RC4_128_MD5 = 1L << 62,
		DH_anon_WITH_3DES_EDE_CBC_SHA = 1L << 61,
		DH_anon_WITH_DES_CBC_SHA = 1L << 60,
		DH_anon_EXPORT_WITH_RC4_40_MD5 = 1L << 59,
		DH_anon_EXPORT_WITH_DES40_CBC_SHA = 1L << 58,
		DH_anon_WITH_AES_256_CBC_SHA256 = 1L << 57,
		/// <summary>
		/// No member uses bit 56, so the anonymous suites run from bit 53 to bit 62 with that one
		/// gap.
		/// </summary>
		DH_anon_WITH_AES_128_CBC_SHA256 = 1L << 55,
		DH_anon_WITH_AES_128_CBC_SHA = 1L << 54,
		DH_anon_WITH_AES_256_CBC_SHA = 1L << 53,
		Secure = 1071703616L,
		Anonymous = DH_anon_WITH_RC4_128_MD5 | DH_anon_WITH_3DES_EDE_CBC_SHA | DH_anon_WITH_DES_CBC_SHA
			| DH_anon_EXPORT_WITH_RC4_40_MD5 | DH_anon_EXPORT_WITH_DES40_CBC_SHA | DH_anon_WITH_AES_256_CBC_SHA256
			| DH_anon_WITH_AES_128_CBC_SHA256 | DH_anon_WITH_AES_128_CBC_SHA | DH_anon_WITH_AES_256_CBC_SHA,
		/// <summary>
		/// All is 2^31 - 1, so it covers bits 0 to 30 only; the anonymous suites at bits 53 to 62
		/// are never part of All and have to be added through Anonymous.
		/// </summary>
		All = 2147483647L
	}

	/// <summary>
	/// Enumerates the TLS compression methods.
	/// </summary>
	public enum TlsCompressionMethod {
		None
	}

	/// <summary>
	/// Enumerates the ends of a TLS connection.
	/// </summary>
	public enum TlsConnectionEnd {
		None,
		Server,
		Client
	}

	/// <summary>
	/// Enumerates the TLS key exchange algorithms.
	/// </summary>
	public enum TlsKeyExchangeAlgorithm {
		None,
		RSA,
		DHE_RSA,
		DHE_DSS,
		DH_anon
	}

	/// <summary>
	/// Enumerates the TLS MAC algorithms.
	/// </summary>
	public enum TlsMacAlgorithm {
		None,
		MD5,
		SHA1,
		SHA256
	}

	/// <summary>
	/// Enumerates the TLS/SSL protocol versions by their wire values.
	/// </summary>
	public enum TlsSslProtocol {
		None = 0,
		/// <summary>
		/// Each value is the major version times 256 plus the minor; TLS12 is 3 * 256 + 3 = 771.
		/// </summary>
		SSL30 = 768,
		TLS10 = 769,
		TLS11 = 770,
		TLS12 = 771
	}

	/// <summary>
	/// Enumerates the allowed TLS/SSL versions.
	/// </summary>
	[Flags]
	public enum TlsSslVersion {
		None = 0,
		SSL30 = 1,
		TLS10 = 2,
		TLS11 = 4,
		TLS12 = 8,
		/// <summary>
		/// These are bit flags, unlike the wire values of TlsSslProtocol; Any is 65535, well beyond
		/// the 15 the named versions add up to.
		/// </summary>
		Any = 65535
	}

	/// <summary>
	/// Enumerates the data transfer types.
	/// </summary>
	public enum TransferType {
		Ascii,
		Binary
	}
}
