using System;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography;

namespace ComponentPro.Security.Certificates
{
	/// <summary>
	/// One X.509 certificate, kept as its DER encoding (the engine hands it over whole); the
	/// fields are read with BouncyCastle's certificate parser. It carries no private key.
	/// </summary>
	internal class Certificate : c_LDA
	{
		private Org.BouncyCastle.X509.X509Certificate parsed;

		public Certificate()
		{
		}

		public Certificate(byte[] data)
			: base(data)
		{
			Parse();
		}

		public override void c_T0()
		{
			base.c_T0();
			Parse();
		}

		private void Parse()
		{
			try
			{
				parsed = new Org.BouncyCastle.X509.X509Certificate(Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(c_OMA));
			}
			catch (Exception e)
			{
				throw new CryptographicException("Invalid certificate: " + e.Message);
			}
		}

		internal Org.BouncyCastle.X509.X509Certificate Parsed
		{
			get { return parsed; }
		}

		/// <summary>
		/// The DER encoding.
		/// </summary>
		public byte[] c_J6()
		{
			return c_OMA;
		}

		/// <summary>
		/// SHA-1 of the encoding, as certificate thumbprints are.
		/// </summary>
		public byte[] GetCertHash()
		{
			return c_HMB.c_TMB(c_UQA.c_LMB, c_OMA);
		}

		/// <summary>
		/// The serial number, most significant byte first.
		/// </summary>
		public byte[] GetSerialNumber()
		{
			return parsed.SerialNumber.ToByteArray();
		}

		/// <summary>
		/// The subjectKeyIdentifier extension's key identifier, or null without one.
		/// </summary>
		public byte[] GetSubjectKeyIdentifier()
		{
			Org.BouncyCastle.Asn1.Asn1OctetString extension = parsed.GetExtensionValue(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectKeyIdentifier);
			if (extension == null)
				return null;
			return c_DGA.c_AFA(extension.GetOctets()).c_OMA;
		}

		/// <summary>
		/// The subject name.
		/// </summary>
		public DistinguishedName c_NEA()
		{
			return new DistinguishedName(parsed.SubjectDN.GetEncoded());
		}

		/// <summary>
		/// The issuer name.
		/// </summary>
		internal DistinguishedName Issuer
		{
			get { return new DistinguishedName(parsed.IssuerDN.GetEncoded()); }
		}

		/// <summary>
		/// The subject's public key info.
		/// </summary>
		internal c_VXA PublicKey
		{
			get
			{
				c_VXA key = new c_VXA();
				c_MEA.c_LEA(key, parsed.CertificateStructure.SubjectPublicKeyInfo.GetEncoded());
				return key;
			}
		}

		/// <summary>
		/// The algorithm of the subject's public key.
		/// </summary>
		public KeyAlgorithm c_XJA
		{
			get { return PublicKey.c_XJA.c_WXA(); }
		}

		/// <summary>
		/// Tells whether the certificate comes with its private key; these never do.
		/// </summary>
		public bool c_Z5()
		{
			return false;
		}

		/// <summary>
		/// Signing needs the certificate's private key, which these certificates don't carry.
		/// </summary>
		public byte[] c_BOA(byte[] hash, SignatureHashAlgorithm hashAlgorithm, bool silent)
		{
			throw new CryptographicException("The certificate has no private key.");
		}

		/// <summary>
		/// Encrypts with the subject's RSA public key: PKCS #1 v1.5 padding when pkcs1 is true,
		/// else OAEP.
		/// </summary>
		public byte[] c_CEA(byte[] data, bool pkcs1)
		{
			if (c_XJA != KeyAlgorithm.RSA)
				throw new CryptographicException("Encryption needs an RSA key.");
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportParameters(PublicKey.c_VDA());
				return rsa.Encrypt(data, !pkcs1);
			}
		}

		/// <summary>
		/// The CSP parameters of a key kept by a cryptographic service provider.
		/// </summary>
		public static CspParameters c_XDA(AsymmetricAlgorithm algorithm)
		{
			ICspAsymmetricAlgorithm csp = algorithm as ICspAsymmetricAlgorithm;
			if (csp == null)
				return null;
			CspKeyContainerInfo info = csp.CspKeyContainerInfo;
			CspParameters parameters = new CspParameters(info.ProviderType, info.ProviderName, info.KeyContainerName);
			parameters.KeyNumber = (int)info.KeyNumber;
			if (info.MachineKeyStore)
				parameters.Flags |= CspProviderFlags.UseMachineKeyStore;
			return parameters;
		}
	}
}
