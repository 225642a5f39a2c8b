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

		/// <summary>
		/// The certificate this identifier names, looked up in the store and then with the finder,
		/// as a chain of one; null when neither has it.
		/// </summary>
		public c_RHA c_F2B(c_D6 store, c_RUB finder)
		{
			c_E4B issuerSerial = value as c_E4B;
			c_DGA keyIdentifier = value as c_DGA;
			byte[] keyId = keyIdentifier == null ? null : keyIdentifier.c_OMA;
			c_G6 certificate = store.Find(issuerSerial, keyId);
			if (certificate == null && finder != null)
				certificate = finder.Find(issuerSerial, keyId);
			if (certificate == null)
				return null;
			c_RHA chain = new c_RHA();
			chain.Add(certificate);
			return chain;
		}
	}
}
