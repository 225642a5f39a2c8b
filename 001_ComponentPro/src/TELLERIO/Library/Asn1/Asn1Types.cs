using System;
using ComponentPro.Security.Cryptography;

namespace TELLERIO.Library.Asn1
{
	/// <summary>
	/// Name ::= SEQUENCE OF RelativeDistinguishedName, decoded by the engine.
	/// </summary>
	internal class DistinguishedName : c_PQA
	{
		public DistinguishedName()
			: base(c_XGA.c_ZQA)
		{
		}

		public new RelativeDistinguishedName this[int index]
		{
			get { return (RelativeDistinguishedName)base[index]; }
		}

		/// <summary>
		/// Every child element gets a new RelativeDistinguishedName, added in decode order. RDN
		/// order is part of the name's meaning.
		/// </summary>
		public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
		{
			RelativeDistinguishedName rdn = new RelativeDistinguishedName();
			c_DE(rdn);
			return rdn;
		}
	}

	/// <summary>
	/// RelativeDistinguishedName ::= SET OF AttributeTypeAndValue.
	/// </summary>
	internal class RelativeDistinguishedName : c_PQA
	{
		public RelativeDistinguishedName()
			: base(c_XGA.c_QQA)
		{
		}

		public new AttributeTypeAndValue this[int index]
		{
			get { return (AttributeTypeAndValue)base[index]; }
		}

		/// <summary>
		/// Every member of the SET OF gets a new AttributeTypeAndValue, kept in the order it was
		/// decoded.
		/// </summary>
		public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
		{
			AttributeTypeAndValue value = new AttributeTypeAndValue();
			c_DE(value);
			return value;
		}
	}

	/// <summary>
	/// AttributeTypeAndValue ::= SEQUENCE { type OBJECT IDENTIFIER, value ANY }; Buffer is the
	/// value's complete encoding.
	/// </summary>
	internal class AttributeTypeAndValue : c_WGA
	{
		private c_UQA type;
		private c_LDA value;

		public ObjectIdentifier Type
		{
			get { return type.c_RRA; }
		}

		public byte[] Buffer
		{
			get { return value.c_OMA; }
		}

		void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
		{
			c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
		}

		/// <summary>
		/// Position 0 is the attribute type and position 1 the value; any further element gets
		/// null.
		/// </summary>
		c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
		{
			switch (index)
			{
				case 0:
					return type = new c_UQA();
				case 1:
					return value = new c_LDA();
				default:
					return null;
			}
		}

		/// <summary>
		/// Both the type and the value must have been decoded, or the name is rejected.
		/// </summary>
		void c_WGA.c_T0()
		{
			if (type == null || value == null)
				throw new X500FormatException("Distinguished name in binary format is not correct. Missing attribute type or value.");
		}

		void c_WGA.c_AHA(byte[] buffer, int offset, int count)
		{
		}

		void c_WGA.c_FHA(c_BHA writer)
		{
			writer.c_CRA(new c_WGA[] { type, value });
		}
	}

	/// <summary>
	/// The short names of the attribute types (as .NET writes them); others are "OID." and the
	/// dotted number.
	/// </summary>
	internal class AttributeTypeName
	{
		private readonly string name;

		private AttributeTypeName(string name)
		{
			this.name = name;
		}

		public string AttributeName
		{
			get { return name; }
		}

		public static AttributeTypeName FromOid(string oid)
		{
			switch (oid)
			{
				case "2.5.4.3": return new AttributeTypeName("CN");
				case "2.5.4.4": return new AttributeTypeName("SN");
				case "2.5.4.5": return new AttributeTypeName("SERIALNUMBER");
				case "2.5.4.6": return new AttributeTypeName("C");
				case "2.5.4.7": return new AttributeTypeName("L");
				case "2.5.4.8": return new AttributeTypeName("S");
				case "2.5.4.9": return new AttributeTypeName("STREET");
				case "2.5.4.10": return new AttributeTypeName("O");
				case "2.5.4.11": return new AttributeTypeName("OU");
				case "2.5.4.12": return new AttributeTypeName("T");
				case "2.5.4.42": return new AttributeTypeName("G");
				case "2.5.4.43": return new AttributeTypeName("I");
				case "1.2.840.113549.1.9.1": return new AttributeTypeName("E");
				case "0.9.2342.19200300.100.1.25": return new AttributeTypeName("DC");
				case "0.9.2342.19200300.100.1.1": return new AttributeTypeName("UID");
				default: return new AttributeTypeName("OID." + oid);
			}
		}
	}

	/// <summary>
	/// Reads an encoded value by its tag: AsString is the text of a string type, else null.
	/// </summary>
	internal class AsnTagConverter
	{
		private readonly string text;

		private AsnTagConverter(string text)
		{
			this.text = text;
		}

		public string AsString
		{
			get { return text; }
		}

		/// <summary>
		/// Only the first byte is examined. 12, 19, 20, 22 and 30 are the primitive universal tags
		/// of UTF8String, PrintableString, T61String, IA5String and BMPString. A constructed or
		/// context-tagged string therefore yields null, as does null or empty input.
		/// </summary>
		public static AsnTagConverter Tag(byte[] encoded)
		{
			if (encoded == null || encoded.Length == 0)
				return new AsnTagConverter(null);
			switch (encoded[0])
			{
				case 12: case 19: case 20: case 22: case 30:
					return new AsnTagConverter(c_SUA.c_AFA(encoded).c_BVA);
				default:
					return new AsnTagConverter(null);
			}
		}
	}

	/// <summary>
	/// This derives from FormatException, so handlers for FormatException also catch it.
	/// </summary>
	internal class X500FormatException : FormatException
	{
		public X500FormatException(string message)
			: base(message)
		{
		}
	}
}

namespace TELLERIO.Library.Serialization
{
	internal class DataStringParsingException : System.FormatException
	{
		public DataStringParsingException(string message)
			: base(message)
		{
		}
	}
}
