using System;
using System.Security.Cryptography;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography.Pkcs;

/// <summary>
/// One entry of a revocation list: SEQUENCE { userCertificate INTEGER, revocationDate Time,
/// crlEntryExtensions Extensions OPTIONAL }. A reason other than Unspecified goes into a reasonCode
/// extension (2.5.29.21, ENUMERATED).
/// </summary>
internal class RevokedCertificate : c_WGA
{
	private c_AEA serialNumber;
	private c_GAC revocationDate;
	private ExtensionCollection extensions = new ExtensionCollection();

	internal RevokedCertificate()
	{
	}

	/// <summary>
	/// The reason goes in as an ENUMERATED (universal tag 10) holding one content byte, the low
	/// byte of the enum value. Unspecified writes no extension at all.
	/// </summary>
	public RevokedCertificate(byte[] serialNumber, DateTime revocationDate, CertificateRevocationReason reason)
	{
		this.serialNumber = new c_AEA(serialNumber);
		this.revocationDate = new c_GAC(revocationDate);
		if (reason != CertificateRevocationReason.Unspecified)
			extensions.Add(new Extension("2.5.29.21", false, c_BHA.c_WQA(new c_TSB((c_XGA)10, new byte[] { (byte)reason }))));
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		// Children are matched by position: 0 is the serial number, 1 the revocation date and 2
		// the extensions. Any later element gets null.
		switch (index)
		{
			case 0:
				serialNumber = new c_AEA();
				return serialNumber;
			case 1:
				revocationDate = new c_GAC();
				return revocationDate;
			case 2:
				return extensions;
			default:
				return null;
		}
	}

	/// <summary>
	/// Extensions are OPTIONAL, so after decoding only the serial number and the date must be
	/// present.
	/// </summary>
	void c_WGA.c_T0()
	{
		if (serialNumber == null)
			throw new CryptographicException("Serial number not found in revoked certificate.");
		if (revocationDate == null)
			throw new CryptographicException("Revocation date not found in revoked certificate.");
	}

	void c_WGA.c_AHA(byte[] data, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		// An empty collection is left out entirely rather than written as an empty Extensions
		// field.
		if (extensions.Count > 0)
			writer.c_CRA(new c_WGA[] { serialNumber, revocationDate, extensions });
		else
			writer.c_CRA(new c_WGA[] { serialNumber, revocationDate });
	}
}

/// <summary>
/// revokedCertificates ::= SEQUENCE OF RevokedCertificate.
/// </summary>
internal class RevokedCertificateCollection : Asn1Collection
{
	internal RevokedCertificateCollection()
		: base(c_XGA.c_ZQA)
	{
	}

	public void Add(RevokedCertificate entry)
	{
		base.Add(entry);
	}

	public new RevokedCertificate this[int index]
	{
		get { return (RevokedCertificate)base[index]; }
	}

	/// <summary>
	/// Every child of the SEQUENCE OF becomes a new entry, appended in wire order; the index is not
	/// used.
	/// </summary>
	public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		RevokedCertificate entry = new RevokedCertificate();
		base.Add(entry);
		return entry;
	}
}
