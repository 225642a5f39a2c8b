/// <summary>
/// ASN.1 tags. Universal tags carry their tag number; c_EVA stands for the context-specific class.
/// </summary>
internal enum c_XGA
{
	c_BRA = 1,		// BOOLEAN
	c_TRB = 2,		// INTEGER
	c_ERB = 3,		// BIT STRING
	c_FRB = 4,		// OCTET STRING
	c_CAA = 5,		// NULL
	c_RRA = 6,		// OBJECT IDENTIFIER
	c_GRB = 12,		// UTF8String
	c_ZQA = 16,		// SEQUENCE
	c_QQA = 17,		// SET
	c_HRB = 19,		// PrintableString
	c_JRB = 20,		// T61String (latin-1)
	c_KRB = 22,		// IA5String
	c_RRB = 23,		// UTCTime
	c_SRB = 24,		// GeneralizedTime
	c_PRB = 30,		// BMPString
	c_HTB = 0x24,	// OCTET STRING written by TaggedOctetString; encodes as tag 4
	c_EVA = 0x80,	// context-specific class
	c_DRB = -1,		// any string type (used only as an expected tag)
}
