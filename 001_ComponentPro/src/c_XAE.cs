/// <summary>
/// Diffie-Hellman group exchange (RFC 4419): the client asks for a group size, the server sends
/// a prime and generator, and the exchange hash uses the hash agreed with the method name
/// (SHA-1 or SHA-256).
/// </summary>
internal class c_XAE : KeyExchange
{
	private const int PreferredGroupSize = 2048;
	private const int MaximumGroupSize = 8192;
	private readonly c_KMB _hash;

	public c_XAE(string hostKeyAlgorithm, c_KMB hash) : base(hostKeyAlgorithm)
	{
		_hash = hash;
	}

	public override void Negotiate(ComponentPro.Net.SecureShellConnection connection, byte[] clientVersion, byte[] serverVersion, byte[] clientKexInit, byte[] serverKexInit, out byte[] sharedSecret, out byte[] exchangeHash, out ComponentPro.Net.SecureShellPublicKey hostKey)
	{
		int minimum = connection.Parameters.MinimumDiffieHellmanKeySize;
		// The preferred size is 2048 unless the configured minimum is larger. For example, a
		// minimum of 1024 gives 2048, and a minimum of 3072 gives 3072.
		int preferred = System.Math.Max(minimum, PreferredGroupSize);
		connection.Trace(ComponentPro.Diagnostics.TraceEventType.Debug, TraceCategory.Ssh, "Requesting Diffie-Hellman group of {0} bits.", new object[] { preferred });
		connection.Send(new KexDhGexRequestMessage((uint)minimum, (uint)preferred, MaximumGroupSize), true);
		byte[] groupData = connection.Receive(SshMessageType.KexDhGexGroup);
		KexDhGexGroupMessage group = new KexDhGexGroupMessage(groupData, 0, groupData.Length);
		// The normalised prime and generator are used for the size check, the key pair and the
		// exchange hash alike, so all three agree.
		byte[] prime = EnsurePositive(group.Prime);
		byte[] generator = EnsurePositive(group.Generator);
		// Sign 1 reads the bytes as an unsigned big-endian magnitude.
		int primeBits = new Org.BouncyCastle.Math.BigInteger(1, prime).BitLength;
		// The group is rejected before any key is generated when the prime falls outside
		// minimum..8192 bits.
		if (primeBits > MaximumGroupSize || primeBits < minimum)
		{
			throw new ComponentPro.Net.SecureShellException(SecureShellErrorKind.KeyExchangeFailed, string.Format("Unsupported Diffie-Hellman group size ({0} bits).", primeBits));
		}

		byte[] clientValue;
		byte[] reply;
		byte[] serverValue;
		byte[] signature;
		byte[] hostKeyData;
		using (var keyAgreement = new DiffieHellmanKeyAgreement())
		{
			keyAgreement.GenerateKeyPair(prime, generator);
			clientValue = EnsurePositive(keyAgreement.CreateKeyExchange(new byte[0]));
			// The message number is KexDhGexInit, not the plain group-exchange init number; only
			// the message layout is shared.
			connection.Send(new KexDhInitMessage((byte)SshMessageType.KexDhGexInit, clientValue), true);
			reply = connection.Receive(SshMessageType.KexDhGexReply);
			KexDhReplyMessage replyMessage = new KexDhReplyMessage(reply, 0, reply.Length, SshMessageFormat.Default);
			signature = replyMessage.GetSignature();
			hostKeyData = replyMessage.GetHostKey();
			serverValue = replyMessage.GetServerValue();
			sharedSecret = EnsurePositive(keyAgreement.ComputeSharedSecret(serverValue));
		}

		// RFC 4419 section 3 fixes the order of the hashed fields.
		var hashWriter = new SshHashWriter(_hash);
		WriteString(hashWriter, clientVersion);
		WriteString(hashWriter, serverVersion);
		WriteString(hashWriter, clientKexInit);
		WriteString(hashWriter, serverKexInit);
		WriteString(hashWriter, hostKeyData);
		// The hash takes the three sizes as sent in the request, not the bit length of the prime
		// that was received.
		WriteInt32(hashWriter, minimum);
		WriteInt32(hashWriter, preferred);
		WriteInt32(hashWriter, MaximumGroupSize);
		WriteString(hashWriter, prime);
		WriteString(hashWriter, generator);
		WriteString(hashWriter, clientValue);
		WriteString(hashWriter, serverValue);
		WriteString(hashWriter, sharedSecret);
		exchangeHash = hashWriter.ComputeHash();
		hashWriter.Close();
		// The exchange hash must be complete before the host key signature over it can be checked.
		VerifyHostKey(hostKeyData, exchangeHash, signature, out hostKey);
	}

}
