/// <summary>
/// GeneralName choices: the context-specific tag numbers of a GeneralName (RFC 5280).
/// </summary>
internal enum c_OEA
{
	RFC822Name = 1,		// rfc822Name
	DnsName = 2,		// dNSName
	c_GVA = 6,			// uniformResourceIdentifier
}
