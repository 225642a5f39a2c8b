using System;
using System.Security.Cryptography.X509Certificates;

namespace ComponentPro.Security.Certificates
{
	/// <summary>
	/// Checks a certificate chain: each certificate must be in its validity period and signed by
	/// the next one up, and the chain must end at the trusted root (or, without one, at a root of
	/// the machine's trust store); a server name must match the end certificate.
	/// </summary>
	internal static class CertificateChainValidator
	{
		/// <summary>
		/// The root the validator trusts of its own. The maker's root certificate is not part of
		/// the sources, so there is none.
		/// </summary>
		internal static Certificate RootCertificate
		{
			get { return null; }
		}

		/// <summary>
		/// Validates chain (end certificate first, then the certificates that may issue it in any
		/// order) against trustedRoot.
		/// </summary>
		public static ValidationResult Validate(Certificate trustedRoot, CertificateCollection chain, string serverName, VerificationFlags flags)
		{
			if (chain == null || chain.Count == 0)
				return new ValidationResult(false, (long)CertificateVerificationStatus.IncompleteChain, 0);

			long status = 0;
			bool trusted = false;
			Certificate current = chain[0];
			for (int depth = 0; depth <= chain.Count; depth++)
			{
				if (!flags.HasFlag(VerificationFlags.IgnoreTimeNotValid) && !current.Parsed.IsValidNow)
					status |= (long)CertificateVerificationStatus.TimeNotValid;

				if (trustedRoot != null && IssuedBy(current, trustedRoot))
				{
					trusted = true;
					break;
				}
				if (IssuedBy(current, current))
				{
					trusted = trustedRoot == null ? InMachineRoots(current) : SameCertificate(current, trustedRoot);
					break;
				}

				Certificate issuer = null;
				for (int i = 0; i < chain.Count && issuer == null; i++)
				{
					if (chain[i] != current && IssuedBy(current, chain[i]))
						issuer = chain[i];
				}
				if (issuer == null)
				{
					status |= (long)CertificateVerificationStatus.IncompleteChain;
					break;
				}
				current = issuer;
			}

			if (!trusted)
				status |= (long)CertificateVerificationStatus.UnknownCa;
			if (serverName != null && !NameMatches(chain[0], serverName))
				status |= (long)CertificateVerificationStatus.CnNotMatch;

			long failures = status;
			if (flags.HasFlag(VerificationFlags.AllowUnknownCa))
				failures &= ~(long)(CertificateVerificationStatus.UnknownCa | CertificateVerificationStatus.IncompleteChain);
			return new ValidationResult(failures == 0, status, 0);
		}

		private static bool SameCertificate(Certificate a, Certificate b)
		{
			return ByteArray.Equals(a.GetCertHash(), b.GetCertHash());
		}

		/// <summary>
		/// Whether issuer's subject is certificate's issuer and issuer's key verifies its signature.
		/// </summary>
		private static bool IssuedBy(Certificate certificate, Certificate issuer)
		{
			if (!certificate.Parsed.IssuerDN.Equivalent(issuer.Parsed.SubjectDN))
				return false;
			try
			{
				certificate.Parsed.Verify(issuer.Parsed.GetPublicKey());
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static bool InMachineRoots(Certificate root)
		{
			foreach (StoreLocation location in new StoreLocation[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
			{
				X509Store store = new X509Store(StoreName.Root, location);
				try
				{
					store.Open(OpenFlags.ReadOnly);
					X509Certificate2 wanted = new X509Certificate2(root.c_OMA);
					if (store.Certificates.Find(X509FindType.FindByThumbprint, wanted.Thumbprint, false).Count > 0)
						return true;
				}
				catch (System.Security.Cryptography.CryptographicException)
				{
				}
				finally
				{
					store.Close();
				}
			}
			return false;
		}

		/// <summary>
		/// Matches the server name against the DNS names of the subjectAltName extension, or the
		/// common name without them; "*." matches one leftmost label.
		/// </summary>
		private static bool NameMatches(Certificate certificate, string serverName)
		{
			System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
			System.Collections.Generic.IList<System.Collections.Generic.IList<object>> alternatives = certificate.Parsed.GetSubjectAlternativeNames();
			if (alternatives != null)
			{
				foreach (System.Collections.Generic.IList<object> entry in alternatives)
				{
					if (Convert.ToInt32(entry[0]) == (int)c_OEA.DnsName)
						names.Add((string)entry[1]);
				}
			}
			if (names.Count == 0)
				names.AddRange(certificate.Parsed.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN));

			foreach (string name in names)
			{
				if (string.Equals(name, serverName, StringComparison.OrdinalIgnoreCase))
					return true;
				int dot = serverName.IndexOf('.');
				if (name.StartsWith("*.") && dot > 0 && string.Equals(name.Substring(1), serverName.Substring(dot), StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}
	}

	internal static class ByteArray
	{
		public static bool Equals(byte[] first, byte[] second)
		{
			return Asn1Integer.AreEqual(first, second);
		}
	}
}
