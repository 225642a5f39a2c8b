using System.Security.Cryptography;

/// <summary>
/// PublicKeyAndChallenge ::= SEQUENCE { spki SubjectPublicKeyInfo, challenge IA5String } of an
/// SPKAC request.
/// </summary>
internal class c_W9B : c_WGA
{
	private c_VXA publicKey;
	private c_SUA challenge;

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int index)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int index)
	{
		switch (index)
		{
			case 0:
				return publicKey = new c_VXA();
			case 1:
				return challenge = new c_SUA();
			default:
				return null;
		}
	}

	void c_WGA.c_T0()
	{
		if (publicKey == null)
			throw new CryptographicException("Public key not found in SPKAC.");
		if (challenge == null)
			throw new CryptographicException("Challenge not found in SPKAC.");
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		writer.c_CRA(new c_WGA[] { publicKey, challenge });
	}

	public c_VXA c_XTB
	{
		get { return publicKey; }
	}

	public string c_Y9B
	{
		get { return challenge.Value; }
	}
}

/// <summary>
/// The signature BIT STRING of an SPKAC request; c_OMA gives the signature octets.
/// </summary>
internal class c_FFA : DerBitString
{
	public new byte[] c_OMA
	{
		get { return Value; }
	}
}
