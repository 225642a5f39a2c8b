using System;
using System.IO;
using ComponentPro.Security.Cryptography;

/// <summary>
/// Object identifier element. The content octets hold the encoded arcs, and c_RRA holds the dotted
/// value.
/// </summary>
internal class c_UQA : c_TSB
{
	// Internal constants
	internal const string c_R5B = "2.5.4.3";				// szOID_COMMON_NAME. X509v3 common name
	internal const string c_WYB = "1.2.840.113549.1.9.3";		// szOID_RSA_contentType. S/MIME content type
	internal const string c_P0 = "1.2.840.113549.1.7.1";	// szOID_RSA_data. PKCS #7 content type data
	internal const string c_VPB = "1.3.14.3.2.7";			// szOID_OIWSEC_desCBC. Data Encryption Standard (DES) algorithm in CBC mode.
	internal const string c_NXA = "1.2.840.10040.4.1";		// szOID_X957_DSA. Value used to create an object identifier for the Digital Signature Algorithm (DSA) algorithm.
	internal const string c_S5B = "1.2.840.10040.4.3";		// szOID_X957_SHA1DSA. Value that allows generation of an object identifier for an SHA1-DSA signature.
	internal const string c_T5B = "1.2.840.113549.1.9.1";	// szOID_RSA_emailAddr. S/MIME email address
	internal const string c_U5B = "1.2.840.113549.1.7.3";	// szOID_RSA_envelopedData. PKCS #7 content type enveloped data
	internal const string c_RMB = "1.2.840.113549.2.5";		// szOID_RSA_MD5. RSA MD5 message digest algorithm
	internal const string c_V5B = "1.2.840.113549.1.1.4";	// szOID_RSA_MD5RSA. RSA 3.0 MD5 with RSA encryption algorithm
	internal const string c_W5B = "1.2.840.113549.1.9.4";	// szOID_RSA_messageDigest. PKCS #9 message digest.
	internal const string c_X5B = "1.3.6.1.4.1.311.16.4";	// szOID_MICROSOFT_Encryption_Key_Preference. Microsoft encryption key preference
	internal const string c_Y5B = "1.2.840.113549.1.5.3";	// szOID_RSA_PBEWithMD5AndDES_CBC. PKCS #5 encryptionAlgorithm (RFC 2898)
	internal const string c_Z5B = "1.2.840.113549.1.5.6";	// szOID_RSA_PBEWithMD5AndRC2_CBC. PKCS #5 encryptionAlgorithm (RFC 2898)
	internal const string c_A6B = "1.2.840.113549.1.5.10";	// szOID_RSA_PBEWithSHA1AndDES_CBC. PKCS #5 encryptionAlgorithm (RFC 2898)
	internal const string c_B6B = "1.2.840.113549.1.5.11";	// szOID_RSA_PBEWithSHA1AndRC2_CBC. PKCS #5 encryptionAlgorithm (RFC 2898)
	internal const string c_C6B = "1.2.840.113549.3.2";		// szOID_RSA_RC2CBC. RSA 3.0 rc2CBC encryption algorithm (RFC 2040)
	internal const string c_D6B = "1.2.840.113549.1.1.1";	// szOID_RSA_RSA. RSA public key; also known as RSA_P_PUBLIC OID
	internal const string c_LMB = "1.3.14.3.2.26";			// szOID_OIWSEC_sha1. Secure Hash Algorithm (SHA-1)
	internal const string c_E6B = "1.2.840.113549.1.1.5";	// szOID_RSA_SHA1RSA. RSA 3.0 SHA1 with RSA encryption algorithm
	internal const string c_NMB = "2.16.840.1.101.3.4.2.1";	// szOID_NIST_sha256. Secure Hash Algorithm (SHA-256)
	internal const string c_F6B = "1.2.840.113549.1.1.11";	// szOID_RSA_SHA256RSA. SHA256 with RSA encryption algorithm  (RFC 3447), "sha-256WithRSAEncryption"
	internal const string c_OMB = "2.16.840.1.101.3.4.2.2";	// szOID_NIST_sha384. Secure Hash Algorithm (SHA-384)
	internal const string c_G6B = "1.2.840.113549.1.1.12";	// szOID_RSA_SHA384RSA. SHA384 with RSA encryption algorithm  (RFC 3447), "sha-384WithRSAEncryption"
	internal const string c_PMB = "2.16.840.1.101.3.4.2.3";	// szOID_NIST_sha512. Secure Hash Algorithm (SHA-512)
	internal const string c_H6B = "1.2.840.113549.1.1.13";	// szOID_RSA_SHA512RSA. SHA512 with RSA encryption algorithm  (RFC 3447), "sha-512WithRSAEncryption"
	internal const string c_J6B = "1.2.840.113549.1.7.2";	// szOID_RSA_signedData. PKCS #7 content type signed data
	internal const string c_K6B = "1.2.840.113549.1.9.5";	// szOID_RSA_signingTime. PKCS #9 signing time.
	internal const string c_M6B = "1.2.840.113549.1.9.15";	// szOID_RSA_SMIMECapabilities. PKCS #9 SMIME capabilities
	internal const string c_L6B = "1.2.840.113549.1.9.16.2.11";// szOID_RSA_SMIMEencryptionKeyPreference. PKCS #9 SMIME encryption key preference
	internal const string c_N6B = "1.2.840.113549.1.1.2";	// szOID_RSA_MD2RSA. RSA MD2 with RSA encryption algorithm
	internal const string c_O6B = "1.2.840.113549.1.1.3";	// szOID_RSA_MD4RSA. RSA MD4 with RSA encryption algorithm
	internal const string c_UPB = "1.2.840.113549.3.7";		// szOID_RSA_DES_EDE3_CBC. RSA 3.0 Des3 encryption algorithm (RFC 2040)
	internal const string c_P6B = "1.2.840.113549.1.9.2";	// szOID_RSA_unstructName. S/MIME unstructured name

	// Private instance fields

	private ObjectIdentifier identifier;

	// Constructors

	public c_UQA() { }
	public c_UQA(string oid) : this(new ObjectIdentifier(oid)) { }
	/// <summary>
	/// EncodeOid runs in the base initializer, so a null or empty OID throws ArgumentException
	/// before the body runs.
	/// </summary>
	public c_UQA(ObjectIdentifier oid)
		: base(c_XGA.c_RRA, EncodeOid(oid))
	{
		identifier = new ComponentPro.Security.Cryptography.ObjectIdentifier(oid);
	}

	// Public instance methods

	public override void c_YGA(c_XGA type, bool constructed, int tag)
	{
		c_MEA.c_ARA(c_XGA.c_RRA, type, constructed);
		base.c_YGA(type, constructed, tag);
	}

	// Private static methods

	private static long[] DecodeArcs(byte[] data)
	{
		// Empty data throws "incomplete" on the first read, so a successful decode always yields
		// at least two arcs.
		Stream stream = new MemoryStream(data);
		int length = data.Length; System.Collections.ArrayList arcs = new System.Collections.ArrayList();
		long value = ReadSubIdentifier(stream);
		// The first subidentifier packs two arcs as first*40+second. For example, 42 gives 1.2 and
		// 85 gives 2.5. Anything from 80 up becomes 2.(v-80), so a large second arc under 2 still
		// decodes.
		if (value < 40)
			{ arcs.Add(0L); arcs.Add(value); }
		else if (value < 80)
			{ arcs.Add(1L); arcs.Add(value - 40); }
		else
			{ arcs.Add(2L); arcs.Add(value - 80); }
		// Each remaining subidentifier becomes one arc, in order.
		while (stream.Position < length)
		{
			value = ReadSubIdentifier(stream); arcs.Add(value);
		}

		return (long[]) arcs.ToArray(typeof(long));
	}

	/// <summary>
	/// Base-128, most significant group first, where bit 0x80 means another octet follows. Example:
	/// 0x86 0x48 gives 6*128+72 = 840.
	/// </summary>
	private static long ReadSubIdentifier(Stream stream)
	{
		long value = 0; int current; 
		int bits = 0;
		byte octet;
		do
		{
			current = stream.ReadByte();
			if (current < 0)
			{
				throw new System.Security.Cryptography.CryptographicException("OID subID is incomplete.");
			}
			// At most nine octets (63 bits) are accepted, so the value always fits a non-negative
			// long. A tenth octet throws.
			bits += 7;
			if (bits > 63)
			{
				throw new System.Security.Cryptography.CryptographicException("OID subID is too long.");
			}

			octet = (byte) current; value = value << 7;
			value = value | ((long) (octet & 0x7f));
		} while ((octet & 0x80) == 0x80);

		return value;
	}

	// Public instance methods

	public override void c_T0()
	{
		// Decodes the content just read, replacing any identifier set by the constructor.
		base.c_T0(); long[] arcs = DecodeArcs(c_OMA);
		identifier = new ObjectIdentifier(FormatArcs(arcs));
	}

	// Static methods

	private static string FormatArcs(long[] arcs)
	{
		// Null gives null, and an empty array gives an empty string. Example: {1,2,840} gives
		// "1.2.840".
		if (arcs == null)
			return null;

		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		for (int i = 0; i < arcs.Length; i++)
		{
			if (i > 0)
				builder.Append('.');

			builder.Append(arcs[i]);
		}

		return builder.ToString();
	}

	public static c_UQA c_AFA(byte[] data)
	{
		c_UQA result = new c_UQA();
		// data must not be null, because data.Length is read before parsing.
		c_MEA.c_LEA(result, data, 0, data.Length); 
		return result;
	}

	private static byte[] EncodeOid(ObjectIdentifier oid)
	{
		if (oid == null || oid.Value == null || oid.Value.Length == 0)
			throw new ArgumentException("Invalid OID.", "oid");

		return c_YQA(oid.Value);
	}

	internal static byte[] c_YQA(string oid)
	{
		// A non-numeric part, a part outside int range, or fewer than two parts (parts[1] missing)
		// all surface as CryptographicException "Invalid OID."
		string[] parts = oid.Split(new char[] { '.' });
		MemoryStream output = new MemoryStream();
		try
		{
			int first = int.Parse(parts[0]); int second = int.Parse(parts[1]);
			// The first two arcs share one subidentifier, so "1.2" writes 42 (0x2A).
			WriteSubIdentifier(output, first * 40 + second);
			for (int i = 2; i < parts.Length; i++)
				WriteSubIdentifier(output, int.Parse(parts[i]));
		}
		catch (Exception)
		{
			throw new System.Security.Cryptography.CryptographicException("Invalid OID.");
		}

		return output.ToArray();
	}

	private static void WriteSubIdentifier(Stream output, long value)
	{
		// Writes only the 7-bit groups above the lowest one, starting from the highest non-zero
		// group, each with 0x80 set. The byte cast keeps the low 8 bits, and bit 0x80 is forced
		// on. Example: 840 writes 0x86, then 0x48.
		for (int shift = 56; shift >= 7; shift -= 7)
		{
			if (value >= (1L << shift))
				output.WriteByte((byte) ((value >> shift) | 0x80));
		}

		// The last group has bit 0x80 clear, which ends the subidentifier. A value of 0 writes a
		// single 0x00.
		output.WriteByte((byte) (value & 0x7f));
	}

	// Public instance properties

	public ObjectIdentifier c_RRA { get { return identifier; } }
}
