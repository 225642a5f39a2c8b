using System;
using TELLERIO.Library.Serialization;

namespace ComponentPro.Security.Certificates
{
	/// <summary>
	/// An X.500 name (the issuer or subject of a certificate), kept as its DER encoding.
	/// </summary>
	public class DistinguishedName
	{
		private readonly byte[] data;

		public DistinguishedName(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			// Decoding checks the encoding before it is kept.
			c_MEA.c_LEA(new TELLERIO.Library.Asn1.DistinguishedName(), data);
			this.data = (byte[])data.Clone();
		}

		/// <summary>
		/// The DER encoding of the name.
		/// </summary>
		public byte[] ToArray()
		{
			return (byte[])data.Clone();
		}

		public DistinguishedName CreateCopy()
		{
			return new DistinguishedName(data);
		}

		/// <summary>
		/// The name as text, most significant part last ("CN=host, O=Org, C=US").
		/// </summary>
		public override string ToString()
		{
			return X509NameHelper.AsString(data);
		}
	}
}
