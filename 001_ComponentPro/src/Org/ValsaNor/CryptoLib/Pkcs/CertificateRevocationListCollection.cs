/*
 * Holds a SET of CRLs. During decoding, each child element gets a new CertificateRevocationList
 * that is appended before it is returned to be filled, and c_T0 then calls PreEncode on every
 * list. CreateCopy fills a new collection by adding this collection's entries in order.
 */
namespace Org.ValsaNor.CryptoLib.Pkcs
{
    using Org.ValsaNor.CryptoLib.Asn1;

	/// <summary>
	/// Represents an ASN.1 SET of certificate revocation lists.
	/// </summary>
    internal class CertificateRevocationListCollection : Asn1Collection, IAsn1
	{
		internal CertificateRevocationListCollection()
			: base(Asn1Tag.c_QQA)
		{
		}

		internal CertificateRevocationListCollection CreateCopy()
		{
			CertificateRevocationListCollection copy = new CertificateRevocationListCollection();
			for (int index = 0; index < Count; index++)
			{
				CertificateRevocationList list = this[index];
				copy.Add(list);
			}

			return copy;
		}

		IAsn1 IAsn1.c_ZGA(Asn1Tag tag, bool isConstructed, int index)
		{
			IAsn1 child = new CertificateRevocationList();
			Add(child);
			return child;
		}

		void IAsn1.c_T0()
		{
			for (int index = 0; index < Count; index++)
			{
				CertificateRevocationList list = this[index];
				list.PreEncode();
			}
		}

		/// <exclude/>
		public new CertificateRevocationList this[int index]
		{
			get
			{
				return (CertificateRevocationList)base[index];
			}
		}
	}
}
