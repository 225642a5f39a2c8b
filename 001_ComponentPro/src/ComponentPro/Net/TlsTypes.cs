// Other names the TLS code uses for existing types.
global using c_T5C = AlertLevel;
global using c_H6C = TlsMessageKind;
global using c_U5C = TlsMessageKind;
global using c_S5C = c_G6C;
global using c_F7C = CertificateVerificationResult;
global using CertificateChain = c_RHA;
global using TlsCertificateValidator = c_E7C;
global using TlsCertificateValidators = c_C7C;
global using TlsClientCertificateCallback = ICertificateProvider;
global using VerificationContext = ComponentPro.Security.Certificates.VerificationFlags;
global using LookupOptions = ComponentPro.Security.Certificates.CertificateKeyRequirement;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ComponentPro.Diagnostics;
using ComponentPro.Net;
using ComponentPro.Security.Cryptography;

/// <summary>
/// A handshake message: a 4-byte header (type, 24-bit body length) and the body the subclass
/// writes after it; c_YM is the whole size.
/// </summary>
internal abstract class c_G6C
{
	private readonly c_H6C type;

	protected c_G6C(c_H6C type)
	{
		this.type = type;
	}

	public virtual void c_FEA(byte[] buffer, int offset)
	{
		int length = c_YM - 4;
		buffer[offset] = (byte)((int)type & 0xFF);
		buffer[offset + 1] = (byte)(length >> 16);
		buffer[offset + 2] = (byte)(length >> 8);
		buffer[offset + 3] = (byte)length;
	}

	public abstract int c_YM { get; }
}

/// <summary>
/// A TLS alert: its level and description.
/// </summary>
[Serializable]
internal class c_R5C
{
	private readonly c_T5C level;
	private readonly AlertDescription description;

	public c_R5C(c_T5C level, AlertDescription description)
	{
		this.level = level;
		this.description = description;
	}

	public bool c_B6C
	{
		get { return level == c_T5C.Fatal; }
	}

	public int c_Z5C
	{
		get { return (int)description; }
	}
}

/// <summary>
/// Base of the record protection in one direction (c_QLE protects, c_LLE unprotects): the MAC over
/// the 64-bit sequence number and the record (for SSL 3.0 without the version bytes), and the
/// sequence number, which counts the records.
/// </summary>
internal abstract class c_NLE
{
	private readonly c_KMB mac;
	private readonly TlsSslProtocol protocol;
	private ulong sequence;

	protected c_NLE(c_KMB mac, TlsSslProtocol protocol)
	{
		this.mac = mac;
		this.protocol = protocol;
	}

	public TlsSslProtocol c_AB
	{
		get { return protocol; }
	}

	/// <summary>
	/// MAC of the record in buffer (5-byte header, then the data) under the current sequence number.
	/// </summary>
	protected byte[] c_TMB(byte[] buffer, int offset, int length)
	{
		byte[] number = new byte[8];
		for (int i = 0; i < 8; i++)
			number[i] = (byte)(sequence >> (56 - 8 * i));
		mac.c_SG(number, 0, number.Length);
		if (protocol == TlsSslProtocol.SSL30)
		{
			mac.c_SG(buffer, offset, 1);
			mac.c_SG(buffer, offset + 3, length - 3);
		}
		else
		{
			mac.c_SG(buffer, offset, length);
		}
		return mac.c_VMB();
	}

	protected void c_OLE()
	{
		sequence++;
	}

	public virtual void c_NE()
	{
		mac.Dispose();
	}

	/// <summary>
	/// Protects or unprotects the record of the given length in place; returns the new length.
	/// </summary>
	public abstract int c_F2A(byte[] buffer, int length);

	public abstract ICryptoTransform c_GUD { get; }

	/// <summary>
	/// True for a stream cipher.
	/// </summary>
	public abstract bool c_WAE { get; }
}

/// <summary>
/// A TLS connection end as its certificate checks see it: its settings and its trace output.
/// </summary>
internal class c_S6C
{
	private readonly SslConfigBase settings;

	public c_S6C(SslConfigBase settings)
	{
		this.settings = settings;
	}

	public SslConfigBase c_WGB
	{
		get { return settings; }
	}

	/// <summary>
	/// The source named in this connection's trace lines.
	/// </summary>
	public object c_U7C
	{
		get { return this; }
	}

	public void c_J7C(TraceEventType type, c_VZ category, string message)
	{
		XTrace.Default.WriteLine(c_U7C, type, category.ToString(), message);
	}
}

/// <summary>
/// Checks the peer's certificate chain (TlsCertificateValidator); c_C7C holds the default ones.
/// </summary>
internal interface c_E7C
{
	c_F7C c_S7C(c_S6C connection, string serverName, c_RHA certificate);
}

namespace ComponentPro.Net
{
	/// <summary>
	/// Behaviour switches of a TLS socket; SslConfigBase sets and clears them one at a time.
	/// </summary>
	[Flags]
	internal enum TlsOptions
	{
		None = 0,
		DoNotCacheSessions = 1,
		StayConnected = 2,
		DoNotInsertEmptyFragment = 4,
		SkipRollbackDetection = 8,
		SilentUnprotect = 0x10,
		AllowCloseWhileNegotiating = 0x20,
		SilentClose = 0x40
	}

	/// <summary>
	/// Gives a server socket its certificate chain.
	/// </summary>
	internal delegate c_RHA TlsServerCertificateCallback(c_S6C socket);

	internal static class TlsServerCertificateCallbacks
	{
		/// <summary>
		/// The certificate with a private key in the current user's personal store whose subject
		/// name is the socket's CommonName; null when there is none.
		/// </summary>
		public static readonly TlsServerCertificateCallback Default = FromStore;

		private static c_RHA FromStore(c_S6C socket)
		{
			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			try
			{
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				foreach (X509Certificate2 certificate in store.Certificates)
				{
					if (certificate.HasPrivateKey && string.Equals(certificate.GetNameInfo(X509NameType.SimpleName, false), socket.c_WGB.CommonName, StringComparison.OrdinalIgnoreCase))
					{
						c_RHA chain = new c_RHA();
						chain.Add(new c_G6(certificate.RawData));
						return chain;
					}
				}
			}
			catch (CryptographicException)
			{
			}
			finally
			{
				store.Close();
			}
			return null;
		}
	}

	internal enum CryptographicProviderCategory
	{
		/// <summary>AES.</summary>
		StrongEncryption
	}

	/// <summary>
	/// Tells whether the algorithms of a category can be created under the current SecuritySettings.
	/// </summary>
	internal static class CryptographicProviders
	{
		public static bool IsInstalled(CryptographicProviderCategory category)
		{
			return SecuritySettings.CreateAlgorithm("AES") is SymmetricAlgorithm;
		}
	}
}
