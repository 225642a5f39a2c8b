/*
 * Reads or builds a PKCS#10 certification request. The byte-array constructor accepts DER or PEM
 * text and lets the IAsn1 callbacks collect the three outer fields. c_T0 then parses the kept
 * request-info bytes, copies the subject and takes extensions from an extensionRequest attribute.
 * The subject-and-key constructor makes an unsigned request; a public CreateSignature overload
 * then sets the algorithm identifier and calls the private one, which encodes, hashes and signs
 * the request info. ExportDER and VerifySignature need m_Signature, which either path sets, and a
 * second signing is refused.
 */
namespace Org.ValsaNor.CryptoLib.Pkcs
{
    using System;
    using System.IO;
    using System.Text;
    using Org.ValsaNor.CryptoLib.Asn1;
    using Org.ValsaNor.CryptoLib.Certificates;
    using ComponentPro.Security.Certificates;
    using ComponentPro.Security.Cryptography;
    using ComponentPro.Security.Cryptography.Pkcs;
    
    using System.Security.Cryptography;

    /// <summary>
    /// Represents a Pkcs#10 Certificate Signing Request (CSR) decoder
    /// </summary>
    internal class Pkcs10CertificationRequestDecoder : IAsn1
	{
		/// <summary>
		/// Exact encoded request-info bytes; the signature is made and checked over these, not over
		/// a fresh encoding of m_CrInfo.
		/// </summary>
		private EncodedElement m_CertificationRequestInfo;
		private AlgorithmIdentifier m_AlgorithmIdentifier;
		private DerBitString m_Signature;

		private DistinguishedName m_SubjectDN;
		/// <summary>
		/// Stays null for a read request that has no extensionRequest attribute; a built request
		/// starts with an empty collection.
		/// </summary>
		private ExtensionCollection m_Extensions;
		private DesiredCertificationRequestInfo m_CrInfo;

		/// <summary>
		/// Initializes a new instance of the <see cref="Pkcs10CertificationRequestDecoder"/> class.
		/// </summary>
		/// <param name="request">The DER encoded CSR</param>
		public Pkcs10CertificationRequestDecoder(byte[] request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			if (request.Length == 0)
			{
				throw new ArgumentException("No data.", "request");
			}

			// A first byte of 0x30 (DER SEQUENCE) marks binary input; anything else is tried as
			// PEM text.
			if (request[0] != 0x30) // SEQUENCE
			{
				request = DecodePemKey(request);
			}

			Asn1Helper.c_LEA(this, request);
		}

		/// <summary>
		/// Initializes a new, unsigned certification request.
		/// </summary>
		/// <param name="subject">The subject.</param>
		/// <param name="publicKey">The public key.</param>
		public Pkcs10CertificationRequestDecoder(DistinguishedName subject, PublicKeyInfo publicKey)
		{
			if (subject == null)
			{
				throw new ArgumentNullException("subject");
			}

			if (publicKey == null)
			{
				throw new ArgumentNullException("publicKey");
			}

			m_CrInfo = new DesiredCertificationRequestInfo();
			m_CrInfo.Name = subject;
			m_CrInfo.PublicKey = publicKey;
			// SubjectDN returns the same object that was passed in here.
			m_SubjectDN = subject;
			m_Extensions = new ExtensionCollection();
		}

		/// <summary>
		/// Decodes Pem formatted key.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		private static byte[] DecodePemKey(byte[] data)
		{
			int index = 0;
			while (index < data.Length)
			{
				// Any byte of 127 or more rejects the input before it is turned into text.
				if (data[index] >= 127)
				{
					throw new CryptographicException("Invalid certification request format.");
				}
				++index;
			}

			string pemString = c_A7.c_P7.GetString(data, 0, data.Length);

			pemString = pemString.TrimEnd('\0').Trim();
			// The "NEW CERTIFICATE REQUEST" label variant is rewritten, so one header and footer
			// pair covers both forms.
			pemString = pemString.Replace("NEW CERTIFICATE REQUEST", "CERTIFICATE REQUEST");

			string header = "-----BEGIN CERTIFICATE REQUEST-----";
			string footer = "-----END CERTIFICATE REQUEST-----";

			if (!pemString.StartsWith(header, StringComparison.Ordinal))
			{
				throw new CryptographicException("Invalid certification request format.");
			}

			if (!pemString.EndsWith(footer, StringComparison.Ordinal))
			{
				throw new CryptographicException("Invalid certification request format.");
			}

			// Keeps only the text between the header and the footer; Convert.FromBase64String
			// skips the line breaks and spaces left in it.
			pemString = pemString.Substring(header.Length,
				pemString.Length - header.Length - footer.Length);

			try
			{
				return Convert.FromBase64String(pemString);
			}
			catch (FormatException exception)
			{
				throw new CryptographicException(
					"Invalid Base-64 encoding of a certification request.", exception);
			}
		}

		/// <summary>
		/// Gets the DER encoded form of the certification request.
		/// </summary>
		/// <returns></returns>
		public byte[] ExportDER()
		{
			// An unsigned request has no complete encoding. Otherwise the output is the three kept
			// outer fields.
			if (m_Signature == null)
			{
				throw new InvalidOperationException("The request has not been signed yet.");
			}

			byte[] data = Asn1Writer.c_WQA(this);
			return data;
		}

		/// <summary>
		/// Gets the subject alternative names extension subject alternative names.
		/// </summary>
		/// <returns></returns>
		public string[] GetSubjectAlternativeNames()
		{
			CertificateExtension extension = null;

			int index = 0;
			while (m_Extensions != null && index < m_Extensions.Count)
			{
				// Only the first subjectAltName extension found is used.
				if (m_Extensions[index].ExtnID != "2.5.29.17") // subjectAltName
				{
					++index;
					continue;
				}

				extension = m_Extensions[index];
				break;
			}

			if (extension == null)
			{
				return null;
			}

			DecodedName decodedName = new DecodedName();
			Asn1Helper.c_LEA(decodedName, extension.ExtnValue);

			System.Collections.ArrayList names = new System.Collections.ArrayList();
			
			// Only RFC822Name entries are collected and other name kinds are left out; if none
			// remain, the result is null.
			foreach (string name in decodedName.GetNames(NameChoice.RFC822Name))
			{
				names.Add(name);
			}

			return (names.Count == 0) ? null : (string[])names.ToArray(typeof(string));
		}

		private HashFunction GetHashAlgorithm(out SignatureHashAlgorithm signatureHashAlgorithm)
		{
			// The SignatureHashAlgorithm of the signature algorithm is turned into a hash-only
			// identifier by c_KQB and resolved with c_QQB; no match throws.
			signatureHashAlgorithm = m_AlgorithmIdentifier.c_PVA();

			AlgorithmIdentifier hashId =
				AlgorithmIdentifier.c_KQB(signatureHashAlgorithm);

			HashFunction hashAlgorithm = hashId.c_QQB();
			if (hashAlgorithm == null)
			{
				throw new CryptographicException("Unsupported hash algorithm.");
			}

			return hashAlgorithm;
		}



		void IAsn1.c_YGA(Asn1Tag tag, bool isConstructed, int index)
		{
			Asn1Helper.c_ARA(Asn1Tag.c_ZQA, tag, isConstructed);
		}

		IAsn1 IAsn1.c_ZGA(Asn1Tag tag, bool isConstructed, int index)
		{
			// Each index selects the receiver for one outer field; extra elements get null.
			if (index == 0) // certificationRequestInfo
			{
				m_CertificationRequestInfo = new EncodedElement();
				return m_CertificationRequestInfo;
			}
			else if (index == 1) // signatureAlgorithm
			{
				m_AlgorithmIdentifier = new AlgorithmIdentifier();
				return m_AlgorithmIdentifier;
			}
			else if (index == 2) // signature
			{
				m_Signature = new DerBitString();
				return m_Signature;
			}

			return null;
		}

		void IAsn1.c_T0()
		{
			if (m_CertificationRequestInfo == null)
			{
				throw new CryptographicException("Certificate request info not found in certification request.");
			}

			if (m_AlgorithmIdentifier == null)
			{
				throw new CryptographicException("Signature algorithm not found in certification request.");
			}

			if (m_Signature == null)
			{
				throw new CryptographicException("Signature not found in certification request.");
			}

			m_CrInfo = new DesiredCertificationRequestInfo();
			Asn1Helper.c_LEA(m_CrInfo, m_CertificationRequestInfo.c_OMA);

			// SubjectDN is taken from CreateCopy of the decoded name.
			m_SubjectDN = m_CrInfo.Name.CreateCopy();

			foreach (TypeAndValue attribute in m_CrInfo.Attributes)
			{
				// Attributes other than extensionRequest, and ones with no values, are skipped.
				// From a match only the first value is parsed, and a later match replaces an
				// earlier one.
				if (attribute.Oid.Value != "1.2.840.113549.1.9.14" /* extensionRequest */ ||
					attribute.Values.Count == 0)
				{
					continue;
				}

				byte[] extensionsData = attribute.Values[0];
				m_Extensions = new ExtensionCollection(extensionsData);
				m_Extensions.PreEncode();
			}
		}

		void IAsn1.c_AHA(byte[] data, int offset, int length)
		{
		}

		void IAsn1.c_FHA(Asn1Writer writer)
		{
			writer.c_CRA(new IAsn1[]
			{
				m_CertificationRequestInfo,
				m_AlgorithmIdentifier,
				m_Signature
			});
		}

		/// <summary>
		/// Creates the signature.
		/// </summary>
		/// <param name="algorithm">The private key.</param>
		/// <param name="signatureHashAlgorithm">Type of the signature hash algorithm.</param>
		/// <exception cref="InvalidOperationException">The request has already been signed.</exception>
		public void CreateSignature(AsymmetricAlgorithm algorithm,
			SignatureHashAlgorithm signatureHashAlgorithm)
		{
			if (algorithm == null)
			{
				throw new ArgumentNullException("algorithm");
			}

			// One signature per instance; a read request already has one, so it cannot be signed
			// again.
			if (m_Signature != null)
			{
				throw new InvalidOperationException("The request has already been signed.");
			}

			// The identifier combines the chosen hash with the key algorithm of the request's own
			// public key.
			m_AlgorithmIdentifier = AlgorithmIdentifier.c_LQB(signatureHashAlgorithm,
				m_CrInfo.PublicKey.c_XJA.c_WXA());

			using (SignatureProvider signatureProvider = SignatureProvider.c_PDA(algorithm, false))
			{
				// The provider is disposed when signing ends, whether signing succeeds or throws.
				CreateSignature(signatureProvider);
			}
		}

		/// <summary>
		/// Creates the signature.
		/// </summary>
		/// <param name="privateKey">The private key.</param>
		/// <param name="signatureHashAlgorithm">Type of the signature hash algorithm.</param>
		public void CreateSignature(PrivateKeyInfo privateKey,
			SignatureHashAlgorithm signatureHashAlgorithm)
		{
			if (privateKey == null)
			{
				throw new ArgumentNullException("privateKey");
			}

			if (m_Signature != null)
			{
				throw new InvalidOperationException("The request has already been signed.");
			}

			m_AlgorithmIdentifier = AlgorithmIdentifier.c_LQB(signatureHashAlgorithm,
				m_CrInfo.PublicKey.c_XJA.c_WXA());

			using (SignatureProvider signatureProvider = new SignatureProvider())
			{
				signatureProvider.c_RDA(privateKey);
				CreateSignature(signatureProvider);
			}
		}

		private void CreateSignature(SignatureProvider signatureProvider)
		{
			SignatureHashAlgorithm signatureHashAlgorithm;
			HashFunction hashAlgorithm = GetHashAlgorithm(out signatureHashAlgorithm);

			// A non-empty extension collection is wrapped as one extensionRequest attribute and
			// added before encoding; an empty one adds nothing.
			if (m_Extensions.Count > 0)
			{
				byte[] extensionsData = Asn1Writer.c_WQA(m_Extensions);
				TypeAndValue attribute = new TypeAndValue(
					new ObjectIdentifier("1.2.840.113549.1.9.14"), new byte[][] { extensionsData });
				m_CrInfo.Attributes.Add(attribute);
			}

			m_Extensions.PreEncode();
			m_CrInfo.Attributes.PreEncode();

			// This encoding is both stored as m_CertificationRequestInfo and hashed, so ExportDER
			// and VerifySignature later use the same bytes.
			byte[] bytes = Asn1Writer.c_WQA(m_CrInfo);
			m_CertificationRequestInfo = new EncodedElement(bytes);

			byte[] xdata = hashAlgorithm.c_TMB(bytes);

			// The provider receives the hash and the hash algorithm, and its output is kept as the
			// signature bit string.
			byte[] signature = signatureProvider.c_BOA(xdata, signatureHashAlgorithm);

			m_Signature = new DerBitString(signature, 0);
		}

		/// <summary>
		/// Creates the signature.
		/// </summary>
		/// <param name="algorithm">The signature provider holding the private key.</param>
		/// <param name="signatureHashAlgorithm">Type of the signature hash algorithm.</param>
		public void CreateSignature(SignatureProvider algorithm,
			SignatureHashAlgorithm signatureHashAlgorithm)
		{
			if (algorithm == null)
			{
				throw new ArgumentNullException("algorithm");
			}

			if (m_Signature != null)
			{
				throw new InvalidOperationException("The request has already been signed.");
			}

			m_AlgorithmIdentifier = AlgorithmIdentifier.c_LQB(signatureHashAlgorithm,
				m_CrInfo.PublicKey.c_XJA.c_WXA());

			CreateSignature(algorithm);
		}


        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">The request has not been signed yet.</exception>
		public bool VerifySignature()
		{
			// Checks the signature only, with no subject comparison.
			return VerifySignature(null);
		}

		/// <summary>
		/// Verifies the signature.
		/// </summary>
		/// <param name="principalName">Name of the principal.</param>
		/// <exception cref="InvalidOperationException">The request has not been signed yet.</exception>
		public bool VerifySignature(DistinguishedName principalName)
		{
			if (m_Signature == null)
			{
				throw new InvalidOperationException("The request has not been signed yet.");
			}

			SignatureHashAlgorithm signatureHashAlgorithm;
			HashFunction hashAlgorithm = GetHashAlgorithm(out signatureHashAlgorithm);
			// The stored request-info bytes are hashed with the algorithm named in the request and
			// checked against the public key carried in the request itself.
			byte[] hashBytes = hashAlgorithm.c_TMB(m_CertificationRequestInfo.c_OMA);

			using (SignatureProvider signatureProvider = new SignatureProvider())
			{
				signatureProvider.c_RDA(m_CrInfo.PublicKey);

				bool valudSignature = signatureProvider.c_THA(hashBytes,
					signatureHashAlgorithm, m_Signature.Value);

				if (!valudSignature)
				{
					return false;
				}
			}

			// When a name is given, the subject must also match by an exact, case-sensitive
			// comparison of the two ToString results.
			if (principalName == null)
			{
				return true;
			}

			string principalAsString = m_CrInfo.Name.ToString();
			if (principalAsString != principalName.ToString())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the attributes.
		/// </summary>
		/// <value>The attributes.</value>
		public CertificationRequestAttributes Attributes
		{
			get
			{
				return m_CrInfo.Attributes;
			}
		}

		/// <summary>
		/// Gets the extensions.
		/// </summary>
		/// <value>The extensions.</value>
		public ExtensionCollection Extensions
		{
			get
			{
				return m_Extensions;
			}
		}

		internal SignatureHashAlgorithm SignatureHashAlgorithm
		{
			get
			{
				return m_AlgorithmIdentifier.c_PVA();
			}
		}

		/// <summary>
		///  Gets the subject DN.
		/// </summary>
		/// <value>The subject DN.</value>
        public DistinguishedName SubjectDN
		{
			get
			{
				return m_SubjectDN;
			}
		}
	}
}
