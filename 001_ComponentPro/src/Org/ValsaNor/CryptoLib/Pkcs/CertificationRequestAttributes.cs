namespace Org.ValsaNor.CryptoLib.Pkcs
{
    using System;
    using Org.ValsaNor.CryptoLib.Asn1;
    using System.Security.Cryptography;

	/// <summary>
	/// Represents an ASN.1 SET of Attributes from a Pkcs#10 CertificationRequestInfo
	/// </summary>
    internal class CertificationRequestAttributes : Asn1Collection, IAsn1
	{
		internal CertificationRequestAttributes()
            : base(Asn1Tag.c_QQA)
        {
        }

		/// <summary>
		/// Adds the specified attribute.
		/// </summary>
		/// <param name="attribute">The attribute.</param>
		public void Add(TypeAndValue attribute)
		{
			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}

			base.Add(attribute);
		}

		/// <summary>
		/// Copies to.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <param name="destinationIndex">Index of the destination.</param>
		public void CopyTo(TypeAndValue[] destination, int destinationIndex)
		{
			base.CopyTo(destination, destinationIndex);
		}

		IAsn1 IAsn1.c_ZGA(Asn1Tag tag, bool isConstructed, int index)
		{
			// Every element of the SET is decoded as an attribute, whatever its tag.
			IAsn1 child = new TypeAndValue();
			base.Add(child);
			return child;
		}

		/// <summary>
		/// Removes the specified attribute.
		/// </summary>
		/// <param name="attribute">The attribute.</param>
		public void Remove(TypeAndValue attribute)
		{
			if (attribute == null)
			{
				throw new ArgumentNullException("attribute");
			}

			base.Remove(attribute);
		}

		internal void Remove(string oid)
		{
			if (oid == null)
			{
				throw new ArgumentNullException("oid");
			}

			// All attributes with the OID are removed. Stepping index back keeps the element that
			// shifts into the freed slot from being skipped.
			for (int index = 0; index < Count; index++)
			{
				if (this[index].Oid.Value == oid)
				{
					RemoveAt(index);
					index--;
				}
			}
		}

		/// <exclude/>
		public new TypeAndValue this[int index]
		{
			get
			{
				return (TypeAndValue)base[index];
			}

			set
			{
				base[index] = value;
			}
		}

		/// <exclude/>
		public TypeAndValue this[string oid]
		{
			get
			{
				if (oid == null)
				{
					throw new ArgumentNullException("oid");
				}

				// The first attribute with the OID is returned, or null when none matches.
				foreach (TypeAndValue attribute in this)
				{
					if (attribute.Oid.Value == oid)
					{
						return attribute;
					}
				}

				return null;
			}
		}
	}
}
