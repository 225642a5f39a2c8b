/// <summary>
/// Holds a content type, a content-encryption algorithm identifier and optional encrypted bytes,
/// and implements the c_WGA members that read and write them as one structure. When reading, c_YGA
/// checks the outer tag, and c_ZGA returns an empty child object for each tag number and stores it
/// in the matching field. c_T0 then rejects a result that lacks the type or the algorithm, and
/// c_FHA writes the fields back in type, algorithm, content order.
/// </summary>
internal class EncryptedContentInfo : c_WGA {
	private ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier contentEncryptionAlgorithm;
	private c_UQA contentType;

	private c_DGA encryptedContent;

	public EncryptedContentInfo() {}

	public EncryptedContentInfo(c_PYB contentInfo, ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier algorithm)
	{
		contentType = new c_UQA(contentInfo.c_WYB);

		encryptedContent = new c_DGA(contentInfo.c_VYB, false);

		contentEncryptionAlgorithm = algorithm;
	}

	/// <summary>
	/// Returns a new instance that shares the type and algorithm objects but wraps the encrypted
	/// bytes in a new c_DGA; null content stays null.
	/// </summary>
	public EncryptedContentInfo c_JQB()
	{
		return new EncryptedContentInfo() {
			contentType = this.contentType,
			contentEncryptionAlgorithm = this.contentEncryptionAlgorithm,
			encryptedContent = encryptedContent == null ? null : new c_DGA(encryptedContent.c_OMA, true)
		};
	}

	internal c_QPB c_J0B()
	{
		return contentEncryptionAlgorithm.c_RQB();
	}

	void global::c_WGA.c_YGA(c_XGA tagClass, bool isConstructed, int tagNumber)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tagClass, isConstructed);

		return;
	}

	c_WGA global::c_WGA.c_ZGA(c_XGA tagClass, bool isConstructed, int tagNumber)
	{
		switch (tagNumber) 
		{
			case 0:
				return (contentType = new c_UQA());
			case 1:
				return (contentEncryptionAlgorithm = new ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier());
			case 65536:
				return new c_JTB((encryptedContent = new c_DGA()), 0, c_XGA.c_FRB);
			// Unknown tag numbers yield null rather than an error.
			default:
				return null;
		}
	}

	void global::c_WGA.c_T0()
	{
		if (contentType == null)
			throw new System.Security.Cryptography.CryptographicException("Content info does not contain a type.");

		if (contentEncryptionAlgorithm == null)
			throw new System.Security.Cryptography.CryptographicException("Content info does not contain an encryption algorithm.");
	}

	void global::c_WGA.c_AHA(byte[] data, int offset, int length)
	{
		return;
	}

	void global::c_WGA.c_FHA(c_BHA writer)
	{
		// Without encrypted content only two elements are written, so the optional third one is
		// left out.
		if (encryptedContent == null)
		{
			writer.c_CRA(new c_WGA[2] {
				contentType,
				contentEncryptionAlgorithm
			});
			return;
		}
		writer.c_CRA(new c_WGA[3] {
			contentType,
			contentEncryptionAlgorithm,
			new c_JTB(new c_C0B(encryptedContent), 0, c_XGA.c_ZQA)
		});
	}


	public byte[] c_VYB
	{
		get
		{
			if (encryptedContent == null)
			{
				return null;
			}
			return encryptedContent.c_OMA;
		}
		set
		{
			encryptedContent = new c_DGA(value, false);
		}
	}

	public ComponentPro.Security.Cryptography.Pkcs.AlgorithmIdentifier c_ZGB
	{
		get
		{
			return contentEncryptionAlgorithm;
		}
	}

	public c_UQA c_WYB
	{
		get
		{
			return contentType;
		}
	}

}
