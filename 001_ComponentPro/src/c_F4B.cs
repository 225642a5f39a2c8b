/*
 * Holds one recipient record's parsed fields. During decoding, c_ZGA creates a child object for
 * each field. Afterwards c_T0 checks the required fields and derives the originator identifier,
 * and c_FHA writes the fields back in a fixed order. c_F2B picks one encrypted key entry and its
 * certificates; c_A5B and c_X4B read that choice, so c_F2B must run before them.
 */
using System.Collections;
using System.Security.Cryptography;
using ComponentPro.Security.Cryptography.Pkcs;

internal class c_F4B : c_U1B, c_WGA
{
	private c_RHA _recipientCertificates;
	private byte[] _encryptedKey;
	private AlgorithmIdentifier _keyEncryptionAlgorithm;
	private AlgorithmIdentifier _keyEncryptionAlgorithmCopy;
	private SubjectIdentifier _originatorIdentifier;
	private c_G4B _originator;
	private c_H4B _selectedKey;
	private c_J4B _recipientEncryptedKeys;
	private c_DGA _userKeyingMaterial;
	private c_AEA _version;
	internal c_F4B()
	{
	}

	/// <summary>
	/// Shallow copy: it shares the field objects but leaves the _encryptedKey and algorithm caches
	/// empty, so the copy rebuilds them.
	/// </summary>
	internal override c_U1B c_JQB()
	{
		return new c_F4B
		{
			_version = _version, 
			_originator = _originator, 
			_originatorIdentifier = _originatorIdentifier, 
			_userKeyingMaterial = _userKeyingMaterial, 
			_recipientEncryptedKeys = _recipientEncryptedKeys, 
			_selectedKey = _selectedKey, 
			_keyEncryptionAlgorithm = _keyEncryptionAlgorithm, 
			_recipientCertificates = _recipientCertificates
		};
	}

	internal override bool c_V1B(bool value) {
		return false;
	}

	/// <summary>
	/// Prefers the first entry whose first resolved certificate passes c_Z5() and stops there.
	/// Failing that, it takes the first entry with any certificates, and failing that, the first
	/// entry. For example, with entries A (no certificates), B (fails c_Z5) and C (passes), it
	/// holds A, then B, and ends at C.
	/// </summary>
	internal override void c_F2B(c_D6 certificateStore, c_RUB context) {
		c_H4B selectedKey = null;
		c_RHA selectedCertificates = null;
		for (int i = 0; i < _recipientEncryptedKeys.Count; i++)
		{
			c_H4B encryptedKey = _recipientEncryptedKeys[i];
			c_RHA certificates = encryptedKey.c_X4B.c_F2B(certificateStore, context);
			if (certificates != null && certificates.c_VE > 0)
			{
				c_G6 certificate = certificates[0];
				if (!certificate.c_Z5()) {
					if (selectedCertificates != null)
					{
						continue;
					}
					selectedKey = encryptedKey;
					selectedCertificates = certificates;
					continue;
				}
				selectedKey = encryptedKey;
				selectedCertificates = certificates;
				break;
			}
			if (selectedKey == null)
			{
				selectedKey = encryptedKey;
			}
		}
		// Only reached with a null choice when the entry list is empty.
		if (selectedKey == null) {
			throw new CryptographicException("No recipients found in RecipientInfo.");
		}
		_selectedKey = selectedKey;
		_recipientCertificates = selectedCertificates;
	}

	internal override byte[] c_CFA(bool flag) {
		return null;
	}

	void c_WGA.c_YGA(c_XGA tag, bool constructed, int contextTag) {
		c_MEA.c_ARA(c_XGA.c_EVA, tag, constructed);
	}

	/// <summary>
	/// Unknown tags give null. Tags 65536 and 65537 are wrapped with 0 and 1, matching the wrapping
	/// in c_FHA.
	/// </summary>
	c_WGA c_WGA.c_ZGA(c_XGA tag, bool constructed, int contextTag) {
		switch (contextTag) {
		case 0:
			_version = new c_AEA();
			return _version;
		case 1:
			_keyEncryptionAlgorithm = new AlgorithmIdentifier();
			return _keyEncryptionAlgorithm;
		case 2:
			_recipientEncryptedKeys = new c_J4B();
			return _recipientEncryptedKeys;
		default:
			switch (contextTag) {
			case 65536:
				_originator = new c_G4B();
				return new c_HUA(_originator, 0);
			case 65537:
				_userKeyingMaterial = new c_DGA();
				return new c_HUA(_userKeyingMaterial, 1);
			default:
				return null;
			}
		}
	}

	void c_WGA.c_T0() {
		// c_K4B needs _originator, so the null checks come first.
		if (_originator == null) {
			throw new CryptographicException("Originator not found in RecipientInfo.");
		}
		if (_keyEncryptionAlgorithm == null) {
			throw new CryptographicException("Key encryption algorithm not found in RecipientInfo.");
		}
		if (_recipientEncryptedKeys == null) {
			throw new CryptographicException("Encrypted keys not found in RecipientInfo.");
		}
		_originatorIdentifier = _originator.c_K4B();
	}

	void c_WGA.c_AHA(byte[] data, int offset, int count) {
	}

	void c_WGA.c_FHA(c_BHA writer) {
		ArrayList arrayList = new ArrayList();
		arrayList.Add(_version);
		arrayList.Add(new c_HUA(_originator, 0));
		// Optional field: it is omitted when absent from the decoded input.
		if (_userKeyingMaterial != null)
		{
			arrayList.Add(new c_HUA(_userKeyingMaterial, 1));
		}
		arrayList.Add(_keyEncryptionAlgorithm);
		arrayList.Add(_recipientEncryptedKeys);
		writer.c_AJB(c_XGA.c_ZQA, arrayList);
	}

	public override c_G6 c_Y4B {
		get {
			// Returns null rather than an empty collection when c_F2B found no certificates.
			if (_recipientCertificates != null && _recipientCertificates.c_VE != 0)
			{
				return _recipientCertificates[0];
			}
			return null;
		}
	}

	public override c_RHA c_L4B {
		get {
			if (_recipientCertificates != null && _recipientCertificates.c_VE != 0)
			{
				return _recipientCertificates;
			}
			return null;
		}
	}

	/// <summary>
	/// Clones the selected entry's key once and returns that same cached array afterwards. It needs
	/// c_F2B to have set _selectedKey.
	/// </summary>
	public override byte[] c_A5B {
		get	{
			if (_encryptedKey == null)
			{    
				_encryptedKey = (byte[])_selectedKey.c_A5B.Clone();
			}
			return _encryptedKey;
		}
	}

	internal override bool c_Z5 {
		get	{
			return false;
		}
	}

	/// <summary>
	/// Null when no algorithm was decoded; otherwise a copy made once and reused.
	/// </summary>
	public override AlgorithmIdentifier c_B5B {
		get	{
			if (_keyEncryptionAlgorithm == null)
			{
				return null;
			}
			if (_keyEncryptionAlgorithmCopy == null)
			{
				_keyEncryptionAlgorithmCopy = _keyEncryptionAlgorithm.c_JQB();
			}
			return _keyEncryptionAlgorithmCopy;
		}
	}

	public SubjectIdentifier c_C5B {
		get	{
			return _originatorIdentifier;
		}
	}

	public override SubjectIdentifier c_X4B {
		get	{
			return _selectedKey.c_X4B;
		}
	}

	internal override int c_AB {
		get	{
			return _version.c_E2A();
		}
	}
}
