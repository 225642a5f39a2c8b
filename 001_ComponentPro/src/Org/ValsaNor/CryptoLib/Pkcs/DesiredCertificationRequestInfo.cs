namespace Org.ValsaNor.CryptoLib.Pkcs
{
    using System;
    using Org.ValsaNor.CryptoLib.Asn1;
    using Org.ValsaNor.CryptoLib.Certificates;
    using ComponentPro.Security.Certificates;
    using System.Security.Cryptography;

	/// <summary>
	/// Represents Pkcs#10 CertificationRequestInfo
	/// </summary>
	// CertificationRequestInfo ::= SEQUENCE {
	//    version INTEGER { v1(0) } (v1,...),
	//    subject Name,
	//    subjectPKInfo SubjectPublicKeyInfo{{ PKInfoAlgorithms }},
	//    attributes [0] Attributes{{ CRIAttributes }} }

	// Attributes { ATTRIBUTE:IOSet } ::= SET OF Attribute{{ IOSet }}

	// Attribute { ATTRIBUTE:IOSet } ::= SEQUENCE {
	//  type    ATTRIBUTE.&id({IOSet}),
	//  values SET SIZE(1..MAX) OF ATTRIBUTE.&Type({IOSet}{@type})}
    internal class DesiredCertificationRequestInfo : IAsn1
	{
		private DerInteger m_Version;
		private NameElement m_Name;
		private PublicKeyInfo m_SubjectPkInfo;
		private CertificationRequestAttributes m_Attributes = new CertificationRequestAttributes();

		internal DesiredCertificationRequestInfo()
		{
			// A decoded version replaces this default.
			m_Version = new DerInteger(0);
		}

		void IAsn1.c_YGA(Asn1Tag tag, bool isConstructed, int index)
		{
			Asn1Helper.c_ARA(Asn1Tag.c_ZQA, tag, isConstructed);
		}

		IAsn1 IAsn1.c_ZGA(Asn1Tag tag, bool isConstructed, int index)
		{
			if (index == 0) // version
			{
				m_Version = new DerInteger();
				return m_Version;
			}

			if (index == 1) // subjectDN
			{
				m_Name = new NameElement();
				return m_Name;
			}

			if (index == 2) // subjectPKInfo
			{
                m_SubjectPkInfo = new PublicKeyInfo();
				return m_SubjectPkInfo;
			}

			// The decoder reports [0] under index 65536. Other unknown elements are skipped.
			if (index != 65536) // attributes [0]
			{
				return null;
			}

			// The implicit [0] replaces the SET tag. Decoding fills the existing collection, so
			// when [0] is absent the attributes stay empty.
			return new ImplicitTaggedElement(m_Attributes, 0, Asn1Tag.c_QQA);
		}

		void IAsn1.c_T0()
		{
			// Version, subject and key are required, and attributes may be missing.
			if (m_Version == null)
			{
				throw new CryptographicException("Version not found in public key and challenge.");
			}

			if (m_Name == null)
			{
				throw new CryptographicException("Subject not found in public key and challenge.");
			}

			if (m_SubjectPkInfo == null)
			{
				throw new CryptographicException("Public key info not found in public key and challenge.");
			}

			m_SubjectPkInfo.PreEncode();
			m_Attributes.PreEncode();
		}

		void IAsn1.c_AHA(byte[] data, int offset, int length)
		{
		}

		void IAsn1.c_FHA(Asn1Writer writer)
		{
			writer.c_CRA(new IAsn1[]
			{
				m_Version,
				m_Name,
				m_SubjectPkInfo,
				new ImplicitTaggedElement(m_Attributes, 0, Asn1Tag.c_QQA)
			});
		}


		/// <exclude/>
        internal CertificationRequestAttributes Attributes
		{
			get
			{
				return m_Attributes;
			}
		}

		/// <summary>
		/// Gets/sets the name (DN).
		/// </summary>
		/// <value>The name.</value>
        internal DistinguishedName Name
		{
			get
			{
				return m_Name.c_OMA;
			}

			set
			{
                // A null value clears the name element.
                if (value == null)
                {
                    m_Name = null;
                    return;
                }

                m_Name = new NameElement(value);
			}
		}

		/// <summary>
		/// Gets or sets the public key.
		/// </summary>
		/// <value>The public key.</value>
        internal PublicKeyInfo PublicKey
		{
			get
			{
				return m_SubjectPkInfo;
			}

			set
			{
				m_SubjectPkInfo = value;
			}
		}
	}
}
