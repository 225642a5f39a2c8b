using System;
using System.Collections;
using ComponentPro.Security.Certificates;

/// <summary>
/// The certificates a message carries, searched by issuer and serial number or by subject key
/// identifier.
/// </summary>
internal class c_D6 : IDisposable
{
	private ArrayList certificates;

	public c_D6(IEnumerable certificates)
	{
		this.certificates = new ArrayList();
		foreach (c_G6 certificate in certificates)
			this.certificates.Add(certificate);
	}

	public c_G6 Find(c_E4B issuerSerial, byte[] keyIdentifier)
	{
		foreach (c_G6 certificate in certificates)
		{
			if (c_RUB.Matches(certificate, issuerSerial, keyIdentifier))
				return certificate;
		}
		return null;
	}

	public void Dispose()
	{
		certificates = null;
	}
}
