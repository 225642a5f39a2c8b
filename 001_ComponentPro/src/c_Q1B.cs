/*
 * Holds an enveloped message: its content, a symmetric key, a recipient collection, originator
 * certificates and revocation lists, and unprotected attributes. Building from content makes a new
 * key and keeps the plaintext in the encrypted-content object; c_GEA and c_CEA then transform
 * those bytes in place with the cipher from c_X1B. Loading resets all state through c_HD and
 * writes bytes into a c_MEA stream over the envelope. The c_WGA members supply children by tag
 * number, finish the load, and build the encoded sequence. Serialization keeps only the silent
 * flag and the encoded envelope bytes.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using ComponentPro.Security.Certificates;
using ComponentPro.Security.Cryptography.Pkcs;
using ObjectIdentifier = ComponentPro.Security.Cryptography.ObjectIdentifier;

#pragma warning disable 1591

// ReSharper disable once CheckNamespace
// ReSharper disable once InconsistentNaming
[Serializable]
internal class c_Q1B : PkcsCore, c_WGA
{
	/// <summary>
	/// Cached plaintext view; set to null after each encrypt or decrypt so that c_T2B rebuilds it
	/// from the current bytes.
	/// </summary>
	[NonSerialized]
	private c_PYB content;
	[NonSerialized]
	private bool encrypted;
	[NonSerialized]
	private c_D0B encryptedContent;
	[NonSerialized]
	private AlgorithmIdentifier encryptionAlgorithm;
	[NonSerialized]
	private c_RUB keyLookup;
	[NonSerialized]
	private c_S1B originator;
	[NonSerialized]
	private c_R1B envelope;
	/// <summary>
	/// Cached key; c_C2B fills it from the first recipient that yields one.
	/// </summary>
	[NonSerialized]
	private Byte[] symmetricKey;
	[NonSerialized]
	private c_T1B recipients;
	[NonSerialized]
	private Boolean silent;
	[NonSerialized]
	private c_WXB unprotectedAttributes;
	[NonSerialized]
	private c_AEA version;

	public c_Q1B() : this(null, null) {}

	/// <summary>
	/// Deep-copies recipients, encrypted content, attributes and the key, but adds the same
	/// certificate and revocation-list elements to new collections and shares keyLookup. Content is
	/// left null, so c_T2B rebuilds it from the copied bytes.
	/// </summary>
	private c_Q1B(c_Q1B source)
	{
		version = new c_AEA(0);
		envelope = new c_R1B(this, new ObjectIdentifier("1.2.840.113549.1.7.3"));
		originator = new c_S1B();
		foreach( c_G6 certificate in source.originator.c_UPA ) {
			originator.c_UPA.c_DE(certificate);
		}
		foreach( c_GWB revocationList in source.originator.c_K2B ) {
			originator.c_K2B.c_DE(revocationList);
		}
		recipients = new c_T1B(this);
		foreach( c_U1B recipient in source.recipients ) {
			recipients.c_DE(recipient.c_JQB());
		}
		if( source.encryptedContent != null ) {
			encryptedContent = source.encryptedContent.c_JQB();
		}
		unprotectedAttributes = new c_WXB();
		foreach( c_TXB attribute in source.unprotectedAttributes ) {
			unprotectedAttributes.c_DE(attribute.Copy());
		}
		if( source.symmetricKey != null ) {
			symmetricKey = (Byte[]) source.symmetricKey.Clone();
		}
		encrypted = source.encrypted;
		keyLookup = source.keyLookup;
		silent = source.silent;
	}

	public c_Q1B(c_PYB contentInfo) : this(contentInfo, new ObjectIdentifier("1.2.840.113549.3.7")) {}

	public c_Q1B(c_PYB contentInfo, ObjectIdentifier algorithm) : this(contentInfo, algorithm, 0) {}

	public c_Q1B(c_PYB contentInfo, ObjectIdentifier algorithm, int keyLength)
	{
		// Set before c_HD, which does not reset silent or keyLookup, so both values survive the
		// reset.
		silent = true;
		keyLookup = c_PUB.c_Q7;
		// Must run before key generation, because c_HD sets symmetricKey and encryptedContent to
		// null.
		c_HD(null);
		if( contentInfo == null ) {
			contentInfo = new c_PYB(new Byte[0]);
		}
		if( algorithm == null ) {
			algorithm = new ObjectIdentifier("1.2.840.113549.3.7");
		}
		string text = algorithm.Value;
		using ( c_QPB cipher = new c_QPB(text) ) {
			// RC2
			if( text == "1.2.840.113549.3.2" && keyLength > 0 ) {
				cipher.c_FQB = keyLength;
			}
			cipher.c_L0B();
			cipher.c_FZA();
			var algorithmId = new AlgorithmIdentifier(cipher);
			// The key is read here, before the using block disposes the cipher.
			symmetricKey = cipher.c_PLB();
			content = contentInfo;
			// Until c_GEA runs, the encrypted-content object holds plaintext and encrypted stays
			// false.
			encryptedContent = new c_D0B(content, algorithmId);
		}
	}

	/// <summary>
	/// Returns true at the first recipient whose c_V1B(silent) is true; with no recipients it
	/// returns false.
	/// </summary>
	public Boolean c_X2B()
	{
		foreach( c_U1B recipient in recipients ) {
			if( recipient.c_V1B(silent) ) {
				return true;
			}
		}
		return false;
	}

	public c_Q1B c_JQB()
	{
		return new c_Q1B(this);
	}

	/// <summary>
	/// Resetting first keeps a load from mixing recipients or attributes with the previous message.
	/// </summary>
	private Stream CreateLoadStream()
	{
		c_HD(null);
		return new c_MEA(envelope);
	}

	public void c_LEA(Byte[] encodedMessage)
	{
		if( encodedMessage == null ) {
			throw new ArgumentNullException("encodedMessage");
		}
		Stream stream = CreateLoadStream();
		stream.Write(encodedMessage, 0, encodedMessage.Length);
		stream.Close();
	}

	public void c_CEA()
	{
		// Only a loaded-and-encrypted or c_GEA-processed message can be decrypted.
		if( !encrypted ) {
			throw new CryptographicException("The message is already decrypted.");
		}
		Byte[] data;
		using ( c_QPB cipher = c_X1B() ) {
			if( cipher == null ) {
				throw new CryptographicException("Cannot retrieve the symmetric key.");
			}
			using ( ICryptoTransform transform = cipher.c_Y1B() ) {
				data = encryptedContent.c_VYB;
				// The whole ciphertext goes through one TransformFinalBlock call.
				data = transform.TransformFinalBlock(data, 0, data.Length);
			}
		}
		encryptedContent.c_VYB = data;
		content = null;
		encrypted = false;
	}

	// ReSharper disable once InconsistentNaming
	internal override void c_D8(c_C8 info)
	{
		// keyLookup is restored before c_LEA because c_T0 hands it to each recipient during the
		// load.
		keyLookup = c_PUB.c_Q7;
		// ReSharper disable once PossiblyMistakenUseOfParamsMethod
		silent = (Boolean) info.c_U8("silent", typeof(Boolean));
		// ReSharper disable once PossiblyMistakenUseOfParamsMethod
		var data = (Byte[]) info.c_U8("data", typeof(Byte[]));
		c_LEA(data);
	}

	/// <summary>
	/// Goes through c_FHA, so it throws unless the message is encrypted.
	/// </summary>
	public Byte[] c_WQA()
	{
		var stream = new c_Z1B();
		c_FHA(stream);
		return stream.c_A2B();
	}

	public void c_GEA()
	{
		if( encrypted ) {
			throw new CryptographicException("The message is already encrypted.");
		}
		using ( c_QPB cipher = c_X1B() ) {
			if( cipher == null ) {
				throw new CryptographicException("Cannot retrieve the symmetric key.");
			}
			using ( ICryptoTransform transform = cipher.c_P0B() ) {
				var data = encryptedContent.c_VYB;
				data = transform.TransformFinalBlock(data, 0, data.Length);
				// Ciphertext replaces the plaintext in place; the algorithm identifier stays the
				// same.
				encryptedContent.c_VYB = data;
				content = null;
				encrypted = true;
			}
		}
	}

	public SymmetricAlgorithm c_J0B()
	{
		c_QPB cipher = c_X1B();
		return cipher == null ? null : cipher.c_B2B();
	}

	/// <summary>
	/// The cached key wins. Otherwise recipients are asked in order and the first non-null key is
	/// cached. With no key and no recipients the result is null.
	/// </summary>
	public Byte[] c_C2B()
	{
		if( symmetricKey != null ) {
			return symmetricKey;
		}
		foreach( c_U1B recipient in recipients ) {
			Byte[] key = recipient.c_CFA(silent);
			if( key != null ) {
				symmetricKey = key;
				return key;
			}
		}
		return null;
	}

	private c_Q1B(SerializationInfo info, StreamingContext context) : base(info, context) {}

	// ReSharper disable once InconsistentNaming
	internal c_QPB c_X1B()
	{
		// The key is resolved before the content check, so a missing key yields null even when
		// nothing is loaded.
		Byte[] key = c_C2B();
		if( key == null ) {
			return null;
		}
		if( encryptedContent == null ) {
			throw new CryptographicException("No message has been loaded yet.");
		}
		c_QPB cipher = encryptedContent.c_J0B();
		cipher.c_SLB(key);
		return cipher;
	}

	// ReSharper disable once InconsistentNaming
	internal void c_HD(c_R1B newEnvelope)
	{
		if( newEnvelope == null ) {
			newEnvelope = new c_R1B(this, new ObjectIdentifier("1.2.840.113549.1.7.3"));
		}
		if( recipients != null ) {
			// Old recipients get c_D2B(null), the counterpart of the c_D2B(this) call in c_T0,
			// before the collection is replaced.
			for( Int32 i = 0; i < recipients.Count; i++ ) {
				recipients[i].c_D2B(null);
			}
		}
		version = new c_AEA(0);
		originator = new c_S1B();
		recipients = new c_T1B(this);
		encryptedContent = null;
		encryptionAlgorithm = null;
		unprotectedAttributes = new c_WXB();
		symmetricKey = null;
		encrypted = false;
		content = null;
		envelope = newEnvelope;
	}

	/// <summary>
	/// After c_MEA.c_OSB accepts the range, the bytes are parsed into a probe envelope. The result
	/// is true only when its type identifier equals the one this class builds envelopes with.
	/// </summary>
	public static Boolean c_D3B(Byte[] buffer, Int32 offset, Int32 count)
	{
		if( !c_MEA.c_OSB(buffer, offset, count) ) {
			return false;
		}
		var probe = new c_R1B(true);
		c_MEA.c_LEA(probe, buffer, offset, count);
		return probe.c_WYB.Value == "1.2.840.113549.1.7.3";
	}

	public void c_LGA(Stream input)
	{
		if( input == null ) {
			throw new ArgumentNullException("input");
		}
		Stream stream = CreateLoadStream();
		PkcsCore.c_E2B(input, stream);
		stream.Close();
		// The caller's input stream is closed as well.
		input.Close();
	}

	void c_WGA.c_YGA(c_XGA tag, Boolean constructed, Int32 tagNumber)
	{
		c_MEA.c_ARA(c_XGA.c_ZQA, tag, constructed);
	}

	c_WGA c_WGA.c_ZGA(c_XGA tag, Boolean constructed, Int32 tagNumber)
	{
		// Tag 2 creates a fresh c_D0B for the parser to fill; the others return existing objects.
		// An unknown tag returns null.
		switch( tagNumber ) {
			case 0:
				return version;
			case 1:
				return recipients;
			case 2:
				encryptedContent = new c_D0B();
				return encryptedContent;
			case 65536:
				return originator;
			case 65537:
				return new c_JTB(unprotectedAttributes, 1, c_XGA.c_QQA);
			default:
				return null;
		}
	}

	void c_WGA.c_T0()
	{
		if( encryptedContent == null ) {
			throw new CryptographicException("Enveloped data does not contain an encrypted content info.");
		}
		// A negative version marks a message saved unencrypted: a stored -3 becomes -1-(-3) = 2
		// with encrypted false, while a stored 2 stays 2 with encrypted true.
		Int32 value = version.c_E2A();
		if( value < 0 ) {
			value = -1 - value;
			version = new c_AEA(value);
			encrypted = false;
		}
		else {
			encrypted = true;
		}
		// One store built from the originator certificates serves every recipient. Each recipient
		// is bound to this message and then given the store and keyLookup.
		using ( var store = new c_D6(originator.c_UPA) ) {
			foreach( c_U1B recipient in recipients ) {
				recipient.c_D2B(this);
				recipient.c_F2B(store, keyLookup);
			}
		}
	}

	/// <summary>
	/// Primitive content bytes at this level are ignored.
	/// </summary>
	void c_WGA.c_AHA(Byte[] buffer, Int32 offset, Int32 count) {}

	void c_WGA.c_FHA(c_BHA encoder)
	{
		Int32 value;
		// Version is 3 whenever recipients require it. It is 0 only with no unprotected attributes,
		// c_F3B true and every recipient's c_AB 0. Otherwise it is 2.
		if( recipients.c_E3B ) {
			value = 3;
		}
		else if( originator.c_F3B && unprotectedAttributes.Count == 0 ) {
			value = 0;
			foreach( c_U1B recipient in recipients ) {
				if( recipient.c_AB != 0 ) {
					value = 2;
					break;
				}
			}
		}
		else {
			value = 2;
		}
		// Mirrors c_T0: for example, version 2 on an unencrypted message is written as -3.
		if( !encrypted ) {
			value = -1 - value;
		}
		version = new c_AEA(value);
		var arrayList = new ArrayList();
		arrayList.Add(version);
		// The originator goes in under tag 0 only when c_F3B is false, and attributes go in under
		// tag 1 only when there are any.
		if( !originator.c_F3B ) {
			arrayList.Add(new c_JTB(originator, 0, c_XGA.c_ZQA));
		}
		arrayList.Add(recipients);
		arrayList.Add(encryptedContent);
		if( unprotectedAttributes.Count > 0 ) {
			arrayList.Add(new c_JTB(unprotectedAttributes, 1, c_XGA.c_QQA));
		}
		encoder.c_AJB(c_XGA.c_ZQA, arrayList);
	}

	public void c_FHA(Stream output)
	{
		if( output == null ) {
			throw new ArgumentNullException("output");
		}
		// Saving to a stream requires encryption, unlike c_E8, which encodes the envelope in
		// either state.
		if( !encrypted ) {
			throw new CryptographicException("The message is not encrypted. Call the Encrypt method first.");
		}
		var encoder = new c_BHA(output);
		encoder.c_CHA(envelope);
		encoder.c_WHB();
	}

	// ReSharper disable once InconsistentNaming
	internal override void c_E8(c_C8 info)
	{
		info.c_R8("silent", silent);
		var stream = new MemoryStream();
		var encoder = new c_BHA(stream);
		encoder.c_CHA(envelope);
		encoder.c_WHB();
		var data = stream.ToArray();
		info.c_R8("data", data);
	}

	public c_RUB c_J3B {
		get {
			return keyLookup;
		}
		set {
			// An unchanged value skips the rebinding; any other value re-applies a fresh
			// certificate store and the new lookup to every recipient.
			if( keyLookup == value ) {
				return;
			}
			keyLookup = value;
			using ( var store = new c_D6((ICollection) originator.c_UPA) ) {
				foreach( c_U1B recipient in recipients ) {
					recipient.c_F2B(store, keyLookup);
				}
			}
		}
	}

	public c_LXB c_K2B {
		get {
			return originator.c_K2B;
		}
	}

	public c_OQA c_UPA {
		get {
			return originator.c_UPA;
		}
	}

	public AlgorithmIdentifier c_ZGB {
		get {
			// Each read stores a fresh c_JQB copy in encryptionAlgorithm and returns it.
			if( encryptedContent == null || encryptedContent.c_ZGB == null ) {
				return null;
			}
			encryptionAlgorithm = encryptedContent.c_ZGB.c_JQB();
			return encryptionAlgorithm;
		}
	}

	public c_PYB c_T2B {
		get {
			if( encryptedContent == null ) {
				return null;
			}
			// Built from the current bytes, so after c_GEA this view holds ciphertext.
			if( content == null ) {
				content = new c_PYB(encryptedContent.c_WYB.c_RRA, encryptedContent.c_VYB);
			}
			return content;
		}
		set {
			// Replacing content requires the decrypted state; the new object keeps the previous
			// algorithm identifier.
			if( encrypted ) {
				throw new CryptographicException("Cannot change content of an encrypted message, derypt it first.");
			}
			content = value;
			AlgorithmIdentifier algorithm = encryptedContent.c_ZGB;
			encryptedContent = new c_D0B(content, algorithm);
		}
	}

	public Boolean c_Z5 {
		get {
			foreach( c_U1B recipient in recipients ) {
				// True as soon as any recipient reports c_Z5.
				if( recipient.c_Z5 ) {
					return true;
				}
			}
			return false;
		}
	}

	public Boolean c_K3B {
		get {
			return encrypted;
		}
	}

	public c_T1B c_M3B {
		get {
			return recipients;
		}
	}

	public Boolean c_L3B {
		get {
			return silent;
		}
		set {
			silent = value;
		}
	}

	public c_WXB c_N3B {
		get {
			return unprotectedAttributes;
		}
	}
}
