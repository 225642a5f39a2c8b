/*
 * Holds one PKCS#10 attribute: an OID and a set of values. The public constructors parse each
 * given byte array through Asn1Helper.c_LEA into an EncodedElement, so each array is taken as one
 * encoded element. During reading, index 0 fills a new OID and index 1 fills the value set already
 * held. c_T0 only requires that a type was read.
 */
namespace Org.ValsaNor.CryptoLib.Pkcs
{
    using Org.ValsaNor.CryptoLib.Asn1;
    using ComponentPro.Security.Cryptography;
    using System;
    using System.Security.Cryptography;

	// Attribute { ATTRIBUTE:IOSet } ::= SEQUENCE {
	// 	type    ATTRIBUTE.&id({IOSet}),
	// 	values SET SIZE(1..MAX) OF ATTRIBUTE.&Type({IOSet}{@type})}

	/// <summary>
	/// Represents Pkcs#10 Attribute
	/// </summary>
    internal class TypeAndValue : IAsn1
	{
		private DerObjectIdentifier m_Oid;
		/// <summary>
		/// Readonly and filled in place, whether by the constructors, Copy or decoding.
		/// </summary>
		private readonly AttributeValueSet m_AttributeValues = new AttributeValueSet();

        internal TypeAndValue()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeAndValue"/> class.
		/// </summary>
		/// <param name="oid">The OID.</param>
		/// <param name="values">The values.</param>
		public TypeAndValue(ObjectIdentifier oid,
			System.Collections.ICollection values)
			: this(oid, GetByteArrays(values))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeAndValue"/> class.
		/// </summary>
		/// <param name="oid">The OID.</param>
		/// <param name="values">The values.</param>
		public TypeAndValue(ObjectIdentifier oid, params byte[][] values)
		{
			if (oid == null)
			{
				throw new ArgumentNullException("oid");
			}
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			m_Oid = new DerObjectIdentifier(oid);

			// Values keep the order given; an empty array leaves the set empty.
			for (int index = 0; index < values.Length; ++index)
			{
                EncodedElement el = new EncodedElement();
				Asn1Helper.c_LEA(el, values[index]);

				m_AttributeValues.c_DE(el);
			}
		}

        internal TypeAndValue Copy()
        {
            TypeAndValue retval = new TypeAndValue();
            // The copy shares this DerObjectIdentifier instance but gets new EncodedElement
            // objects built from each value's bytes.
            retval.m_Oid = m_Oid;
            for (int i = 0; i < m_AttributeValues.Count; i++)
            {
                byte[] data = m_AttributeValues[i];
                retval.m_AttributeValues.c_DE(new EncodedElement(data));
            }

            return retval;
        }

		void IAsn1.c_YGA(Asn1Tag tag, bool isConstructed, int index)
		{
			Asn1Helper.c_ARA(Asn1Tag.c_ZQA, tag, isConstructed);
		}

		IAsn1 IAsn1.c_ZGA(Asn1Tag tag, bool isConstructed, int index)
		{
			switch (index)
			{
				case 0: // type
					m_Oid = new DerObjectIdentifier();
					return m_Oid;
				case 1: // values
					// Values read here are added to the set already held, not to a new set.
					return m_AttributeValues;
				default:
					return null;
			}
		}

		void IAsn1.c_T0()
		{
			if (m_Oid == null)
			{
				throw new CryptographicException("Cryptographic attribute does not contain a type.");
			}
		}

		void IAsn1.c_AHA(byte[] data, int offset, int length)
		{
		}

		void IAsn1.c_FHA(Asn1Writer writer)
		{
			writer.c_CRA(new IAsn1[]
			{
				m_Oid,
				m_AttributeValues
			});
		}

		private static byte[][] GetByteArrays(System.Collections.ICollection values)
		{
			byte[][] byteArrays = new byte[values.Count][];
            // Every item is checked before any copying, so a null or non-byte[] item throws
            // ArgumentException with nothing copied.
            foreach (object x in values)
            {
                if (!(x is byte[]))
                {
                    throw new ArgumentException("The collection contains a value that is not an array of bytes.", "values");
                }
            }

			values.CopyTo(byteArrays, 0);
			return byteArrays;
		}

		internal byte[] Value
		{
			get
			{
				// With no values an empty array is returned; otherwise only the first value is
				// returned, e.g. two values give the first.
				if (m_AttributeValues.Count == 0)
				{
					return new byte[0];
				}

				return m_AttributeValues[0];
			}
		}

		/// <summary>
		/// Gets the OID.
		/// </summary>
		/// <value>The OID.</value>
		public ObjectIdentifier Oid
		{
			get
			{
				// Null until a type has been set or read.
				if (m_Oid == null)
				{
					return null;
				}

				return m_Oid.c_RRA;
			}
		}

		/// <summary>
		/// Gets the values.
		/// </summary>
		/// <value>The values.</value>
		public AttributeValueSet Values
		{
			get
			{
				return m_AttributeValues;
			}
		}
	}
}
