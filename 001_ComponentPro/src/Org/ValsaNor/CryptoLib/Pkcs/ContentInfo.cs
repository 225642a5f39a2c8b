/*
 * Pairs a content object with its content type OID. A reading instance built with ignoreContent
 * either skips the [0] content or takes its receiver from CreateContent. An instance built with a
 * content object and a type writes both; if it is read into, the decoded type must equal the given
 * one. c_T0 fails when no content element was seen.
 */
namespace Org.ValsaNor.CryptoLib.Pkcs
{
    using System.Security.Cryptography;
    using Org.ValsaNor.CryptoLib.Asn1;
    using ComponentPro.Security.Cryptography;

	// ContentInfo ::= SEQUENCE {
	//    contentType ContentType,
	//    content [0] EXPLICIT ANY DEFINED BY contentType }

	/// <summary>
	/// Represents a Pkcs#7 ContentInfo.
	/// </summary>
    internal class ContentInfo : IAsn1
	{
		private IAsn1 m_Content;
		private bool m_ContentFound;
		private readonly DerObjectIdentifier m_ContentType;
		private readonly bool m_IgnoreContent;
		private readonly ObjectIdentifier m_ExpectedContentType;

		internal ContentInfo(bool ignoreContent)
		{
			m_IgnoreContent = ignoreContent;
			m_ContentType = new DerObjectIdentifier();
		}

		internal ContentInfo(IAsn1 content, ObjectIdentifier contentType)
		{
			m_ContentType = new DerObjectIdentifier(contentType);
			m_ExpectedContentType = contentType;
			m_Content = content;
		}

		/// <summary>
		/// Creates the object that receives the decoded content.
		/// </summary>
		protected virtual IAsn1 CreateContent()
		{
			// The base returns null; a subclass supplies the object that receives the content.
			return null;
		}

		void IAsn1.c_YGA(Asn1Tag tag, bool isConstructed, int index)
		{
			Asn1Helper.c_ARA(Asn1Tag.c_ZQA, tag, isConstructed);
		}

		IAsn1 IAsn1.c_ZGA(Asn1Tag tag, bool isConstructed, int index)
		{
			// contentType is handled at index 0, before the content, so the type is already
			// decoded when the check below compares it.
			if (index == 0) // contentType
			{
				return m_ContentType;
			}

			if (index != 65536) // content [0]
			{
				return null;
			}

			m_ContentFound = true;

			if (m_ExpectedContentType == null)
			{
				// Skipped content still counts as found, because m_ContentFound is set above.
				if (m_IgnoreContent)
				{
					return null;
				}

				m_Content = CreateContent();
			}
			else if (m_ExpectedContentType.Value != m_ContentType.c_RRA.Value)
			{
				throw new CryptographicException("Unexpected content type.");
			}

			return new ExplicitTaggedElement(m_Content, 0);
		}

		void IAsn1.c_T0()
		{
			if (!m_ContentFound)
			{
				throw new CryptographicException("Content was not found.");
			}
		}

		void IAsn1.c_AHA(byte[] data, int offset, int length)
		{
		}

		void IAsn1.c_FHA(Asn1Writer writer)
		{
			writer.c_CRA(new IAsn1[] { m_ContentType, new ExplicitTaggedElement(m_Content, 0) });
		}

		/// <summary>
		/// Gets the content type.
		/// </summary>
		/// <value>The content type.</value>
		public ObjectIdentifier c_WYB
		{
			get
			{
				return m_ContentType.c_RRA;
			}
		}
	}
}
