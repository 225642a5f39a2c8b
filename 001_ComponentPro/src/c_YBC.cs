using System.Security.Cryptography;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;
using Org.ValsaNor.CryptoLib.Pkcs;

/// <summary>
/// SignerInfo ::= SEQUENCE { version INTEGER, sid SignerIdentifier, digestAlgorithm
/// AlgorithmIdentifier, signedAttrs [0] IMPLICIT SET OF Attribute OPTIONAL, signatureAlgorithm
/// AlgorithmIdentifier, signature OCTET STRING, unsignedAttrs [1] IMPLICIT SET OF Attribute
/// OPTIONAL } of a signed message (c_CPA). The signed and unsigned attributes are kept as their
/// encodings. Signers hold certificates without private keys, so they verify but don't sign.
/// </summary>
internal class c_YBC : c_WGA
{
	private const string MessageDigestOid = "1.2.840.113549.1.9.4";
	private const string ContentTypeOid = "1.2.840.113549.1.9.3";

	private c_CPA owner;
	private c_G6 certificate;
	private c_AEA version;
	private c_E4B issuerSerial;
	private c_DGA keyIdentifier;
	private AlgorithmIdentifier digestAlgorithm;
	private c_LDA signedAttributes;
	private AlgorithmIdentifier signatureAlgorithm;
	private c_DGA signature;
	private c_LDA unsignedAttributes;

	public int c_AB
	{
		get { return version.ToInt32(); }
	}

	/// <summary>
	/// Whether the signer holds a signature.
	/// </summary>
	public bool c_KCC
	{
		get { return signature != null; }
	}

	public void c_D2B(c_CPA message)
	{
		owner = message;
	}

	public c_YBC c_JQB(c_CPA message)
	{
		c_YBC copy = new c_YBC();
		c_MEA.c_LEA(copy, c_BHA.c_WQA(this));
		copy.owner = message;
		copy.certificate = certificate;
		return copy;
	}

	/// <summary>
	/// Looks the signer's certificate up among the message's certificates, then with the finder.
	/// </summary>
	public void c_F2B(c_D6 store, c_RUB finder)
	{
		byte[] keyId = keyIdentifier == null ? null : keyIdentifier.c_OMA;
		certificate = store.Find(issuerSerial, keyId);
		if (certificate == null && finder != null)
			certificate = finder.Find(issuerSerial, keyId);
	}

	public bool c_ACC(AlgorithmIdentifier algorithm)
	{
		return digestAlgorithm.Oid.Value == algorithm.Oid.Value;
	}

	/// <summary>
	/// Adds the signer's certificate to the message's certificates.
	/// </summary>
	public void c_ZBC(c_OQA certificates, CertIncludeOption option)
	{
		if (certificate == null || option == CertIncludeOption.None)
			return;
		foreach (c_G6 present in certificates)
		{
			if (ByteArray.Equals(present.GetCertHash(), certificate.GetCertHash()))
				return;
		}
		certificates.c_DE(certificate);
	}

	public void c_TTB(SigningFlags flags)
	{
		throw new CryptographicException("The signer's certificate has no private key.");
	}

	/// <summary>
	/// Checks the message digest and content type attributes against the content, the signature
	/// with the certificate's key, and unless signatureOnly, the certificate's chain.
	/// </summary>
	public SignatureValidationResult c_SHA(bool signatureOnly, VerificationFlags flags, CertificateChainEngine engine)
	{
		SignatureValidationResult result = new SignatureValidationResult();
		if (certificate == null)
		{
			result.c_TBC(SignatureCertificateVerificationStatus.CertificateNotAvailable);
			return result;
		}
		byte[] digest = owner.c_HCC(digestAlgorithm);
		if (digest == null)
		{
			result.c_TBC(SignatureCertificateVerificationStatus.UnsupportedDigestAlgorithm);
			return result;
		}

		byte[] signed = digest;
		if (signedAttributes != null)
		{
			// The attributes are signed as a SET, not with their [0] tag.
			byte[] attributes = (byte[])signedAttributes.c_OMA.Clone();
			attributes[0] = 0x31;
			CertificationRequestAttributes set = new CertificationRequestAttributes();
			c_MEA.c_LEA(set, attributes);
			bool digestMatches = false;
			foreach (TypeAndValue attribute in set)
			{
				if (attribute.Oid.Value == MessageDigestOid)
					digestMatches = ByteArray.Equals(c_DGA.c_AFA(attribute.Value).c_OMA, digest);
				else if (attribute.Oid.Value == ContentTypeOid && ObjectIdentifier.Parse(attribute.Value).Value != owner.c_WYB.Value)
					result.c_TBC(SignatureCertificateVerificationStatus.ContentTypeMismatch);
			}
			if (!digestMatches)
			{
				result.c_TBC(SignatureCertificateVerificationStatus.InvalidSignature);
				return result;
			}
			signed = digestAlgorithm.c_QQB().c_TMB(attributes);
		}

		using (c_KDA key = new c_KDA())
		{
			key.c_RDA(certificate.PublicKey);
			byte[] value = signature.c_OMA;
			if (certificate.c_XJA == KeyAlgorithm.DSA)
				value = SecuritySettings.DecodeSignature(value, KeyAlgorithm.DSA);
			if (!key.c_THA(signed, digestAlgorithm.c_PVA(), value))
				result.c_TBC(SignatureCertificateVerificationStatus.InvalidSignature);
		}

		if (!signatureOnly)
		{
			CertificateCollection chain = new CertificateCollection();
			chain.Add(certificate);
			foreach (c_G6 other in owner.c_UPA)
			{
				if (!ByteArray.Equals(other.GetCertHash(), certificate.GetCertHash()))
					chain.Add(other);
			}
			result.c_WBC(CertificateChainValidator.Validate(null, chain, null, flags));
		}
		return result;
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		if (index == 0)
			return version = new c_AEA();
		if (issuerSerial == null && keyIdentifier == null)
		{
			if (index == 0x10000)
				return new c_JTB(keyIdentifier = new c_DGA(), 0, c_XGA.c_FRB);
			return issuerSerial = new c_E4B();
		}
		if (index == 0x10000)
			return signedAttributes = new c_LDA();
		if (index == 0x10001)
			return unsignedAttributes = new c_LDA();
		if (tag == c_XGA.c_FRB)
			return signature = new c_DGA();
		if (digestAlgorithm == null)
			return digestAlgorithm = new AlgorithmIdentifier();
		return signatureAlgorithm = new AlgorithmIdentifier();
	}

	void c_WGA.c_T0()
	{
		if (version == null || digestAlgorithm == null || signatureAlgorithm == null || signature == null)
			throw new CryptographicException("Invalid signer info.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		System.Collections.ArrayList items = new System.Collections.ArrayList();
		items.Add(version);
		items.Add(issuerSerial != null ? (c_WGA)issuerSerial : new c_JTB(keyIdentifier, 0, c_XGA.c_FRB));
		items.Add(digestAlgorithm);
		if (signedAttributes != null)
			items.Add(signedAttributes);
		items.Add(signatureAlgorithm);
		items.Add(signature);
		if (unsignedAttributes != null)
			items.Add(unsignedAttributes);
		writer.c_AJB(c_XGA.c_ZQA, items);
	}
}
