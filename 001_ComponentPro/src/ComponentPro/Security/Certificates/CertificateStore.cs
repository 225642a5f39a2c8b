using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ComponentPro.Security.Certificates
{
	/// <summary>
	/// Data of the event that asks for a client certificate: the issuers the server accepts (null
	/// or empty for any) and the certificates chosen by the handler (null leaves it unhandled).
	/// </summary>
	public class CertificateRequiredEventArgs : EventArgs
	{
		private readonly DistinguishedName[] issuers;

		public CertificateRequiredEventArgs(DistinguishedName[] issuers)
		{
			this.issuers = issuers;
		}

		public DistinguishedName[] Issuers
		{
			get { return issuers; }
		}

		public X509Certificate2Collection Certificates { get; set; }
	}

	/// <summary>
	/// What a found certificate must offer; the flags combine.
	/// </summary>
	[Flags]
	internal enum CertificateKeyRequirement
	{
		None = 0,
		/// <summary>Has a private key.</summary>
		HasPrivate = 1,
		/// <summary>The private key is an exchange key (not a signature-only key).</summary>
		ExchangeOnly = 2,
		/// <summary>The key usage, if given, allows key encipherment or key agreement.</summary>
		NeedsKeyExchange = 4,
		/// <summary>The extended key usage, if given, allows SSL/TLS server authentication.</summary>
		SslServer = 8
	}

	internal enum CertificateStoreType
	{
		/// <summary>The current user's personal store.</summary>
		CU_My
	}

	/// <summary>
	/// A certificate found by CertificateStore.Search.
	/// </summary>
	internal class CertificateFilter
	{
		private readonly byte[] data;

		internal CertificateFilter(X509Certificate2 certificate)
		{
			data = certificate.RawData;
		}

		public byte[] GetBytes()
		{
			return (byte[])data.Clone();
		}
	}

	/// <summary>
	/// A system certificate store searched for certificates meeting a key requirement.
	/// </summary>
	internal class CertificateStore
	{
		private readonly StoreName name;
		private readonly StoreLocation location;

		public CertificateStore(CertificateStoreType type)
		{
			name = StoreName.My;
			location = StoreLocation.CurrentUser;
		}

		public CertificateFilter[] Search(CertificateKeyRequirement requirement)
		{
			return Search(null, requirement);
		}

		/// <summary>
		/// The certificates issued by one of issuers (any issuer when null) that meet requirement.
		/// </summary>
		public CertificateFilter[] Search(DistinguishedName[] issuers, CertificateKeyRequirement requirement)
		{
			List<CertificateFilter> found = new List<CertificateFilter>();
			X509Store store = new X509Store(name, location);
			try
			{
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				foreach (X509Certificate2 certificate in store.Certificates)
				{
					if (IssuedByOneOf(certificate, issuers) && Meets(certificate, requirement))
						found.Add(new CertificateFilter(certificate));
				}
			}
			catch (CryptographicException)
			{
			}
			finally
			{
				store.Close();
			}
			return found.ToArray();
		}

		private static bool IssuedByOneOf(X509Certificate2 certificate, DistinguishedName[] issuers)
		{
			if (issuers == null)
				return true;
			foreach (DistinguishedName issuer in issuers)
			{
				if (ByteArray.Equals(certificate.IssuerName.RawData, issuer.ToArray()))
					return true;
			}
			return false;
		}

		private static bool Meets(X509Certificate2 certificate, CertificateKeyRequirement requirement)
		{
			if ((requirement & CertificateKeyRequirement.HasPrivate) != 0 && !certificate.HasPrivateKey)
				return false;
			if ((requirement & CertificateKeyRequirement.ExchangeOnly) != 0 && certificate.HasPrivateKey)
			{
				ICspAsymmetricAlgorithm key = certificate.PrivateKey as ICspAsymmetricAlgorithm;
				if (key != null && key.CspKeyContainerInfo.KeyNumber != KeyNumber.Exchange)
					return false;
			}
			foreach (X509Extension extension in certificate.Extensions)
			{
				X509KeyUsageExtension usage = extension as X509KeyUsageExtension;
				if (usage != null && (requirement & CertificateKeyRequirement.NeedsKeyExchange) != 0
					&& (usage.KeyUsages & (X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyAgreement)) == 0)
					return false;
				X509EnhancedKeyUsageExtension enhanced = extension as X509EnhancedKeyUsageExtension;
				if (enhanced != null && (requirement & CertificateKeyRequirement.SslServer) != 0
					&& enhanced.EnhancedKeyUsages["1.3.6.1.5.5.7.3.1"] == null)
					return false;
			}
			return true;
		}
	}
}
