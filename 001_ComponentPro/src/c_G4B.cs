/*
 * Reads one of three alternative identifier forms, chosen by the tag passed to c_YGA: tag 0
 * selects c_E4B, tag 0x10000 a c_DGA and tag 0x10001 a c_X6B, the last two wrapped in c_JTB with
 * numbers 0 and 1. The chosen object becomes content, and every later c_WGA call is forwarded to
 * it. c_K4B then turns whichever field was set into a SubjectIdentifier.
 */
using ComponentPro.Security.Cryptography.Pkcs;

internal class c_G4B : c_WGA
{
	// Private instance fields

	private c_WGA content;
	private c_E4B issuerAndSerialNumber;
	private c_X6B originatorKey;
	private c_DGA subjectKeyIdentifier;

	// Explicit interface implementations

	void c_WGA.c_YGA(c_XGA type, bool constructed, int tag)
	{
		c_MEA.c_ARA(c_XGA.c_EVA, type, constructed);
		if (tag != 0)
		{
			switch (tag)
			{
				case 0x00010000:
					subjectKeyIdentifier = new c_DGA();
					content = new c_JTB(subjectKeyIdentifier, 0, c_XGA.c_FRB);
					break;

				case 0x10001:
					originatorKey = new c_X6B();
					content = new c_JTB(originatorKey, 1, c_XGA.c_ZQA);
					break;

				// Any other nonzero tag routes to c_XRB.c_OMA and sets none of the three fields,
				// so c_K4B returns null.
				default:
					content = c_XRB.c_OMA;
					break;
			}
		}
		else
			content = issuerAndSerialNumber = new c_E4B();

		content.c_YGA(type, constructed, tag);
	}

	c_WGA c_WGA.c_ZGA(c_XGA type, bool constructed, int tag)
	{
		if (content != null)
			return content.c_ZGA(type, constructed, tag);
		else
			return null;
	}

	void c_WGA.c_T0()
	{
		if (content != null)
			content.c_T0();
	}

	void c_WGA.c_AHA(byte[] buffer, int offset, int count)
	{
		if (content != null)
			content.c_AHA(buffer, offset, count);
	}

	void c_WGA.c_FHA(c_BHA writer)
	{
		content.c_FHA(writer);
	}

	// Public instance methods

	public SubjectIdentifier c_K4B()
	{
		if (issuerAndSerialNumber != null)
			return new SubjectIdentifier(issuerAndSerialNumber);

		if (subjectKeyIdentifier != null)
			return new SubjectIdentifier(subjectKeyIdentifier);

		if (originatorKey != null)
			return new SubjectIdentifier(originatorKey);

		return null;
	}
}
