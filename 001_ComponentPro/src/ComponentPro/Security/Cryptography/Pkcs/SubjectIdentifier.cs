namespace ComponentPro.Security.Cryptography.Pkcs
{
	/// <summary>
	/// Who a signer or recipient is: an issuer and serial number, a subject key identifier or an
	/// originator's public key.
	/// </summary>
	internal class SubjectIdentifier
	{
		private readonly object value;

		public SubjectIdentifier(c_E4B issuerAndSerialNumber)
		{
			value = issuerAndSerialNumber;
		}

		public SubjectIdentifier(c_DGA subjectKeyIdentifier)
		{
			value = subjectKeyIdentifier;
		}

		public SubjectIdentifier(c_X6B originatorKey)
		{
			value = originatorKey;
		}
	}
}
