/*
 * Models an X.509 CRL that can be read from DER bytes or built and signed from an issuer, a signer
 * and a set of revoked entries. When the list is built, the constructor encodes the TBSCertList,
 * signs those exact bytes and keeps them, so GetEncoded and GetTbsHash work on what was signed.
 * When the list is read, the IAsn1 callbacks collect the three top-level fields. c_T0 then parses
 * the kept TBS bytes into m_CertList and checks that both signature algorithm fields agree. The
 * properties read m_CertList or m_SignatureAlgorithm, so one of these two paths must have run
 * first.
 */
namespace Org.ValsaNor.CryptoLib.Pkcs
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using Org.ValsaNor.CryptoLib.Asn1;
    using Org.ValsaNor.CryptoLib.Certificates;
    using ComponentPro.Security.Certificates;
    using ComponentPro.Security.Cryptography;
    using ComponentPro.Security.Cryptography.Pkcs;

	// CertificateList ::= SEQUENCE {
	//    tbsCertList TBSCertList,
	//    signatureAlgorithm AlgorithmIdentifier,
	//    signatureValue BIT STRING }

	/// <summary>
	/// Represents an X.509 certificate revocation list.
	/// </summary>
	[Serializable]
    internal class CertificateRevocationList : PkcsCore, IAsn1
	{
		/// <summary>
		/// These fields are not serialized; the list's state is kept only as the "data" bytes that
		/// c_E8 writes and c_D8 decodes again.
		/// </summary>
		[NonSerialized]
		private int? m_CrlNumber;
		/// <summary>
		/// Separates "not yet looked up" from "looked up and absent", so a list without a CRL
		/// number is searched only once.
		/// </summary>
		[NonSerialized]
		private bool m_CrlNumberLoaded;
		[NonSerialized]
		private DerBitString m_Signature;
		[NonSerialized]
		private AlgorithmIdentifier m_SignatureAlgorithm;
		/// <summary>
		/// Raw TBSCertList bytes exactly as signed or as read; hashing and re-encoding use these
		/// bytes, not a fresh encoding of m_CertList.
		/// </summary>
		[NonSerialized]
		private EncodedElement m_TbsCertList;
		[NonSerialized]
		private TbsCertList m_CertList;

		private CertificateRevocationList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal CertificateRevocationList()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CertificateRevocationList"/> class.
		/// </summary>
		/// <param name="data">The DER encoded list.</param>
		public CertificateRevocationList(byte[] data)
		{
			Asn1Helper.c_LEA(this, data);
		}

		internal CertificateRevocationList(CertificateSigner signer, CertificateData issuer,
			DateTime thisUpdate, DateTime nextUpdate, IEnumerable revokedCertificates)
		{
			// The same identifier goes into the TBSCertList and into the outer signatureAlgorithm,
			// which is the agreement c_T0 checks when reading.
			m_SignatureAlgorithm = signer.AlgorithmIdentifier;
			m_CertList = new TbsCertList(issuer, m_SignatureAlgorithm, thisUpdate, nextUpdate);

			// The authority key identifier is added only when the issuer has a non-empty subject
			// key identifier; otherwise the list carries no such extension.
			byte[] keyIdentifier = issuer.GetSubjectKeyIdentifier();
			if (keyIdentifier != null && keyIdentifier.Length > 0)
			{
				// authorityKeyIdentifier
				m_CertList.Extensions.Add(new CertificateExtension(new ObjectIdentifier("2.5.29.35"), false,
					Asn1Writer.c_WQA(new AuthorityKeyIdentifier(keyIdentifier))));
			}

			// Entries made from bare certificates share one revocation time: local now with
			// seconds and fractions dropped, e.g. 14:37:52.3 becomes 14:37:00.
			DateTime revocationDate = DateTime.Now;
			revocationDate = new DateTime(revocationDate.Year, revocationDate.Month, revocationDate.Day,
				revocationDate.Hour, revocationDate.Minute, 0);

			foreach (object item in revokedCertificates)
			{
				// RevokedCertificate items are added as given, and CertificateData items become
				// entries with their serial number and reason Unspecified. Any other item, null
				// included, throws.
				RevokedCertificate entry = item as RevokedCertificate;
				if (entry != null)
				{
					m_CertList.RevokedCertificates.Add(entry);
				}
				else
				{
					CertificateData certificate = item as CertificateData;
					if (certificate == null)
					{
						throw new CryptographicException("Invalid object in revoked certificates collection.");
					}

					entry = new RevokedCertificate(certificate.GetSerialNumber(), revocationDate,
						CertificateRevocationReason.Unspecified);
					m_CertList.RevokedCertificates.Add(entry);
				}
			}

			// The entries are pre-encoded before the TBS encoding below is produced.
			m_CertList.RevokedCertificates.PreEncode();

			MemoryStream stream = new MemoryStream();
			Asn1Writer writer = new Asn1Writer(stream);
			writer.BeginWrite();
			writer.c_CHA(m_CertList);
			writer.EndWrite();
			writer.c_WHB();

			// These bytes are what gets signed. The raw signature is then passed through
			// SecuritySettings.EncodeSignature for the signer's key algorithm.
			byte[] tbsData = stream.ToArray();
			byte[] signature = signer.CreateSignature(tbsData);
			signature = SecuritySettings.EncodeSignature(signature, signer.AlgorithmIdentifier.c_WXA());

			m_TbsCertList = new EncodedElement(tbsData);
			m_Signature = new DerBitString(signature, 0);
		}

		internal override void c_D8(PkcsDataStore store)
		{
			// Reverses c_E8: reads back the encoding stored under "data" and decodes it into this
			// object.
			byte[] data = (byte[])store.c_U8("data", typeof(byte[]));
			Asn1Helper.c_LEA(this, data);
		}

		/// <summary>
		/// Computes the hash of the signed part of the list.
		/// </summary>
		/// <returns>The hash.</returns>
		public byte[] GetTbsHash()
		{
			// The hash function comes from the list's own signature algorithm; when no hash
			// function is found, this throws instead of returning null.
			HashFunction hashAlgorithm = m_SignatureAlgorithm.c_QQB();
			if (hashAlgorithm == null)
			{
				throw new CryptographicException("Unsupported hash algorithm.");
			}

			return hashAlgorithm.c_TMB(m_TbsCertList.c_OMA);
		}

		/// <summary>
		/// Gets the signature.
		/// </summary>
		/// <returns>A copy of the signature.</returns>
		public byte[] GetSignature()
		{
			// A clone is returned, so callers cannot change the stored signature.
			return (byte[])m_Signature.Value.Clone();
		}

		void IAsn1.c_YGA(Asn1Tag tag, bool isConstructed, int index)
		{
			Asn1Helper.c_ARA(Asn1Tag.c_ZQA, tag, isConstructed);
		}

		IAsn1 IAsn1.c_ZGA(Asn1Tag tag, bool isConstructed, int index)
		{
			// Each index selects the receiver for one top-level field in order; a fourth or later
			// element gets null.
			switch (index)
			{
				case 0: // tbsCertList
					m_TbsCertList = new EncodedElement();
					return m_TbsCertList;
				case 1: // signatureAlgorithm
					m_SignatureAlgorithm = new AlgorithmIdentifier();
					return m_SignatureAlgorithm;
				case 2: // signatureValue
					m_Signature = new DerBitString();
					return m_Signature;
				default:
					return null;
			}
		}

		void IAsn1.c_T0()
		{
			if (m_TbsCertList == null)
			{
				throw new CryptographicException("TBSCertList not found in certificate.");
			}

			if (m_SignatureAlgorithm == null)
			{
				throw new CryptographicException("Signature algorithm not found in certificate.");
			}

			if (m_Signature == null)
			{
				throw new CryptographicException("Signature not found in certificate.");
			}

			// All three fields are present at this point. The kept TBS bytes are parsed so that
			// the properties have data to read.
			m_CertList = new TbsCertList();
			Asn1Helper.c_LEA(m_CertList, m_TbsCertList.c_OMA);
			m_CertList.Extensions.PreEncode();
			m_CertList.RevokedCertificates.PreEncode();

			// Both identifiers are compared by their encodings, and any byte difference between
			// the outer and inner signatureAlgorithm rejects the list.
			byte[] outerAlgorithm = Asn1Writer.c_WQA(m_SignatureAlgorithm);
			byte[] innerAlgorithm = Asn1Writer.c_WQA(m_CertList.SignatureAlgorithm);
			if (!DerInteger.AreEqual(outerAlgorithm, innerAlgorithm))
			{
				throw new CryptographicException("Signature algorithms do not match.");
			}
		}

		void IAsn1.c_AHA(byte[] data, int offset, int length)
		{
		}

		void IAsn1.c_FHA(Asn1Writer writer)
		{
			writer.c_CRA(new IAsn1[] { m_TbsCertList, m_SignatureAlgorithm, m_Signature });
		}

		internal override void c_E8(PkcsDataStore store)
		{
			byte[] data = Asn1Writer.c_WQA(this);
			store.c_R8("data", data);
		}

		internal void PreEncode()
		{
			m_CertList.Extensions.PreEncode();
			m_CertList.RevokedCertificates.PreEncode();
		}

		/// <summary>
		/// Returns the DER encoded list.
		/// </summary>
		/// <returns></returns>
		public byte[] GetEncoded()
		{
			return Asn1Writer.c_WQA(this);
		}

		/// <summary>
		/// Gets the CRL number, or null when the list has none.
		/// </summary>
		public int? CrlNumber
		{
			get
			{
				// The value is computed on first access and cached, so later changes to Extensions
				// do not alter what is returned.
				if (!m_CrlNumberLoaded)
				{
					CertificateExtension extension = m_CertList.Extensions["2.5.29.20"];
					if (extension == null)
					{
						m_CrlNumber = null;
					}
					else
					{
						// The extension value is decoded as a DER INTEGER and narrowed with
						// ToInt32.
						m_CrlNumber = DerInteger.Decode(extension.ExtnValue).ToInt32();
					}

					m_CrlNumberLoaded = true;
				}

				return m_CrlNumber;
			}
		}

		/// <summary>
		/// Gets the extensions.
		/// </summary>
		public ExtensionCollection Extensions
		{
			get
			{
				return m_CertList.Extensions;
			}
		}

		/// <summary>
		/// Gets the issuer.
		/// </summary>
		public DistinguishedName Issuer
		{
			get
			{
				return m_CertList.Issuer;
			}
		}

		/// <summary>
		/// Gets the key algorithm of the signature.
		/// </summary>
		public KeyAlgorithm KeyAlgorithm
		{
			get
			{
				return m_SignatureAlgorithm.c_WXA();
			}
		}

		/// <summary>
		/// Gets the date of the next update.
		/// </summary>
		public DateTime NextUpdate
		{
			get
			{
				return m_CertList.NextUpdate;
			}
		}

		/// <summary>
		/// Gets the revoked certificates.
		/// </summary>
		public RevokedCertificateCollection RevokedCertificates
		{
			get
			{
				return m_CertList.RevokedCertificates;
			}
		}

		/// <summary>
		/// Gets the signature hash algorithm.
		/// </summary>
		public SignatureHashAlgorithm SignatureHashAlgorithm
		{
			get
			{
				return m_SignatureAlgorithm.c_PVA();
			}
		}

		/// <summary>
		/// Gets the date of this update.
		/// </summary>
		public DateTime ThisUpdate
		{
			get
			{
				return m_CertList.ThisUpdate;
			}
		}
	}
}
