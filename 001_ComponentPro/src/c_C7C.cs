/*
 * Turns the outcome of certificate validation into a single c_F7C result. c_K7C reduces a
 * CertificateVerificationStatus flag set to one result, and two shared c_E7C instances build on
 * it. Empty returns c_G7C for every certificate. Default runs certificate.c_SHA and, when that
 * fails, logs the status and maps it through c_K7C.
 */
using ComponentPro.Diagnostics;
using ComponentPro.Net;
using ComponentPro.Security.Certificates;

internal abstract class c_C7C
{
	private c_C7C()
	{
	}

	/// <summary>
	/// The checks run in a fixed order, so the first matching flag wins: a status with both Revoked
	/// and CnNotMatch set returns c_L7C, not c_Q7C. Zero means no problem and gives c_G7C. Bits
	/// that match no test fall through to c_P7C, the same result as UnknownError or Malformed.
	/// </summary>
	internal static c_F7C c_K7C(CertificateVerificationStatus status)
	{
		if (status == 0)
		{
			return c_F7C.c_G7C;
		}
		if ((status & CertificateVerificationStatus.TimeNotValid) != 0)
		{
			return c_F7C.c_M7C;
		}
		if ((status & CertificateVerificationStatus.Revoked) != 0)
		{
			return c_F7C.c_L7C;
		}
		if ((status & CertificateVerificationStatus.NotSupportedSignatureAlgorithm) != 0)
		{
			return c_F7C.c_N7C;
		}
		if ((status & (CertificateVerificationStatus.UntrustedRoot | CertificateVerificationStatus.IncompleteChain | CertificateVerificationStatus.UnknownCa)) != 0)
		{
			return c_F7C.c_O7C;
		}
		if ((status & (CertificateVerificationStatus.UnknownError | CertificateVerificationStatus.Malformed)) != 0)
		{
			return c_F7C.c_P7C;
		}
		if ((status & CertificateVerificationStatus.CnNotMatch) != 0)
		{
			return c_F7C.c_Q7C;
		}
		if ((status & (CertificateVerificationStatus.RevocationStatusUnknown | CertificateVerificationStatus.OfflineRevocation)) != 0)
		{
			return c_F7C.c_R7C;
		}
		return c_F7C.c_P7C;
	}

	public static readonly c_E7C Empty = new AcceptAllVerifier();

	public static readonly c_E7C Default = new DefaultVerifier();

	private class AcceptAllVerifier : c_E7C
	{
		public c_F7C c_S7C(c_S6C connection, string serverName, c_RHA certificate)
		{
			return c_F7C.c_G7C;
		}
	}

	private class DefaultVerifier : c_E7C
	{
		public c_F7C c_S7C(c_S6C connection, string serverName, c_RHA certificate)
		{
			if (connection.c_WGB.Entity == TlsConnectionEnd.Server)
			{
				//// For clients do not check server name in certificate
				serverName = null;
			}
			ValidationResult result = certificate.c_SHA(serverName, VerificationFlags.None);
			if (result.Valid)
			{
				return c_F7C.c_G7C;
			}
			else
			{
				// The message is formatted only when Information-level tracing is enabled for
				// connection.c_U7C.
				if (XTrace.Default.ShouldLog(connection.c_U7C, TraceEventType.Information))
				{
					connection.c_J7C(TraceEventType.Information, c_VZ.TlsSsl, string.Format("Certificate verification status: {0} ({1})", result.Status, result.ErrorCode));
				}
				return c_C7C.c_K7C(result.Status);
			}
		}
	}
}
