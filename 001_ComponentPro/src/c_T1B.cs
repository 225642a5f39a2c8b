/// <summary>
/// RecipientInfos ::= SET OF RecipientInfo of an enveloped message. Key-agreement recipients
/// ([1], c_F4B) are read; the other kinds have no class here and are skipped, but a password ([3])
/// or other ([4]) recipient still asks for version 3 (RFC 5652, 6.1).
/// </summary>
internal class c_T1B : c_PQA
{
	private readonly c_Q1B owner;
	private bool version3;

	public c_T1B(c_Q1B owner)
		: base(c_XGA.c_QQA)
	{
		this.owner = owner;
	}

	/// <summary>
	/// Adds a recipient and attaches it to the message.
	/// </summary>
	public void c_DE(c_U1B recipient)
	{
		recipient.c_D2B(owner);
		base.c_DE(recipient);
	}

	public new c_U1B this[int index]
	{
		get { return (c_U1B)base[index]; }
	}

	public bool c_E3B
	{
		get { return version3; }
	}

	public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		if (index == 0x10003 || index == 0x10004)
			version3 = true;
		if (index != 0x10001)
			return null;
		c_F4B recipient = new c_F4B();
		base.c_DE(recipient);
		return recipient;
	}
}

/// <summary>
/// RecipientEncryptedKeys ::= SEQUENCE OF RecipientEncryptedKey.
/// </summary>
internal class c_J4B : c_PQA
{
	public c_J4B()
		: base(c_XGA.c_ZQA)
	{
	}

	public new c_H4B this[int index]
	{
		get { return (c_H4B)base[index]; }
	}

	public override c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
	{
		c_H4B key = new c_H4B();
		c_DE(key);
		return key;
	}
}

/// <summary>
/// RecipientEncryptedKey ::= SEQUENCE { rid KeyAgreeRecipientIdentifier, encryptedKey OCTET STRING };
/// rid is an issuerAndSerialNumber or [0] IMPLICIT RecipientKeyIdentifier
/// (SEQUENCE { subjectKeyIdentifier OCTET STRING, ... }).
/// </summary>
internal class c_H4B : c_WGA
{
	private c_E4B issuerSerial;
	private KeyIdentifier keyIdentifier;
	private c_DGA encryptedKey;

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		if (index == 0x10000)
		{
			keyIdentifier = new KeyIdentifier();
			return new c_JTB(keyIdentifier, 0, c_XGA.c_ZQA);
		}
		if (tag == c_XGA.c_ZQA)
			return issuerSerial = new c_E4B();
		if (tag == c_XGA.c_FRB)
			return encryptedKey = new c_DGA();
		return null;
	}

	void c_WGA.c_T0()
	{
		if (issuerSerial == null && keyIdentifier == null)
			throw new System.Security.Cryptography.CryptographicException("Recipient identifier not found in RecipientEncryptedKey.");
		if (encryptedKey == null)
			throw new System.Security.Cryptography.CryptographicException("Encrypted key not found in RecipientEncryptedKey.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		c_WGA rid = issuerSerial != null ? (c_WGA)issuerSerial : new c_JTB(keyIdentifier, 0, c_XGA.c_ZQA);
		writer.c_CRA(new c_WGA[] { rid, encryptedKey });
	}

	public ComponentPro.Security.Cryptography.Pkcs.SubjectIdentifier c_X4B
	{
		get
		{
			if (issuerSerial != null)
				return new ComponentPro.Security.Cryptography.Pkcs.SubjectIdentifier(issuerSerial);
			return new ComponentPro.Security.Cryptography.Pkcs.SubjectIdentifier(keyIdentifier.Value);
		}
	}

	public byte[] c_A5B
	{
		get { return encryptedKey.c_OMA; }
	}

	/// <summary>
	/// RecipientKeyIdentifier; the date and other attribute are kept as read.
	/// </summary>
	private class KeyIdentifier : c_WGA
	{
		public c_DGA Value;
		private System.Collections.ArrayList rest = new System.Collections.ArrayList();

		public void c_YGA(c_XGA tag, bool constructed, int index)
		{
			c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
		}

		public c_WGA c_ZGA(c_XGA tag, bool constructed, int index)
		{
			if (index == 0)
				return Value = new c_DGA();
			c_LDA element = new c_LDA();
			rest.Add(element);
			return element;
		}

		public void c_T0()
		{
			if (Value == null)
				throw new System.Security.Cryptography.CryptographicException("Key identifier not found in RecipientKeyIdentifier.");
		}

		public void c_AHA(byte[] buffer, int offset, int count)
		{
		}

		public void c_FHA(c_BHA writer)
		{
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			items.Add(Value);
			items.AddRange(rest);
			writer.c_AJB(c_XGA.c_ZQA, items);
		}
	}
}
