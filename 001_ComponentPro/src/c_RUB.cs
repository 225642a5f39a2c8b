using System.Security.Cryptography.X509Certificates;
using ComponentPro.Security.Certificates;

/// <summary>
/// Finds a signer's or recipient's certificate the message does not carry.
/// </summary>
internal abstract class c_RUB
{
	public abstract c_G6 Find(c_E4B issuerSerial, byte[] keyIdentifier);

	internal static bool Matches(c_G6 certificate, c_E4B issuerSerial, byte[] keyIdentifier)
	{
		// When issuerSerial is given, only issuer and serial decide the match and keyIdentifier is
		// ignored. When both are null, nothing matches.
		if (issuerSerial != null)
			return ByteArray.Equals(certificate.GetSerialNumber(), issuerSerial.SerialNumber)
				&& ByteArray.Equals(certificate.Issuer.ToArray(), issuerSerial.Issuer.ToArray());
		return keyIdentifier != null && ByteArray.Equals(certificate.GetSubjectKeyIdentifier(), keyIdentifier);
	}
}

/// <summary>
/// The default finder: the current user's personal and other-people certificate stores.
/// </summary>
internal class c_PUB : c_RUB
{
	public static readonly c_RUB c_Q7 = new c_PUB();

	public override c_G6 Find(c_E4B issuerSerial, byte[] keyIdentifier)
	{
		// The personal store is searched before AddressBook, and the first match is returned.
		foreach (StoreName name in new StoreName[] { StoreName.My, StoreName.AddressBook })
		{
			X509Store store = new X509Store(name, StoreLocation.CurrentUser);
			try
			{
				// A CryptographicException, from a missing store or while reading a certificate,
				// abandons the rest of that store; the search moves on to the next store.
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				foreach (X509Certificate2 candidate in store.Certificates)
				{
					c_G6 certificate = new c_G6(candidate.RawData);
					if (Matches(certificate, issuerSerial, keyIdentifier))
						return certificate;
				}
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
			}
			finally
			{
				store.Close();
			}
		}
		// Null means neither store held a matching certificate.
		return null;
	}
}
