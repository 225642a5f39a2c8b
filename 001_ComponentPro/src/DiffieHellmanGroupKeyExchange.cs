/*
 * Runs one Diffie-Hellman key exchange over an SSH connection, with the group number fixed at
 * construction. Negotiate picks a key size from that group, generates a key pair and sends the
 * client's public value. It then waits for the server's reply and derives the shared secret.
 * Finally it hashes the handshake inputs with SHA-1 and has the base class check the server's
 * signature over that hash.
 */
global using c_TBE = DiffieHellmanGroupKeyExchange;

internal class DiffieHellmanGroupKeyExchange : KeyExchange
{
    private readonly int _group;
    public DiffieHellmanGroupKeyExchange(int group, string hostKeyAlgorithm) : base(hostKeyAlgorithm)
    {
        _group = group;
    }

    public override void Negotiate(ComponentPro.Net.SecureShellConnection connection, byte[] clientVersion, byte[] serverVersion, byte[] clientKexInit, byte[] serverKexInit, out byte[] sharedSecret, out byte[] exchangeHash, out ComponentPro.Net.SecureShellPublicKey hostKey)
    {
        int keySize;

        // Group 2 selects a 1024-bit key; any other value, for example 14 or 1, falls through to
        // 2048 bits.
        switch (_group)
        {
            case 2:
                keySize = 1024;
                break;
            default:
                keySize = 2048;
                break;
        }

        connection.Trace(ComponentPro.Diagnostics.TraceEventType.Debug, TraceCategory.Ssh, "Negotiating key.", new object[0]);
        byte[] clientValue;
        KexDhInitMessage initMessage;
        byte[] reply;
        KexDhReplyMessage replyMessage;
        byte[] signature;
        byte[] hostKeyData;
        byte[] serverValue;

        using (var keyAgreement = new DiffieHellmanKeyAgreement())
        {
            keyAgreement.GenerateKeyPair(DiffieHellmanGroup.Default, keySize);
            // The public value is sign-padded so it reads as a non-negative big-endian integer,
            // and these same padded bytes are hashed below.
            clientValue = EnsurePositive(keyAgreement.CreateKeyExchange(new byte[0]));
            initMessage = new KexDhInitMessage(clientValue);
            connection.Send(initMessage, true);
            reply = connection.Receive(SshMessageType.KexDhReply);
            replyMessage = new KexDhReplyMessage(reply, 0, reply.Length, SshMessageFormat.Default);
            signature = replyMessage.GetSignature();
            hostKeyData = replyMessage.GetHostKey();
            serverValue = replyMessage.GetServerValue();
            sharedSecret = EnsurePositive(keyAgreement.ComputeSharedSecret(serverValue));
        }

        connection.Trace(ComponentPro.Diagnostics.TraceEventType.Debug, TraceCategory.Ssh, "Validating signature.", new object[0]);
        // Each input is written length-prefixed in a fixed order; the signature was made over this
        // exact sequence, so reordering makes VerifyHostKey throw.
        var hashWriter = new SshHash(SshHashType.Sha1).CreateWriter();
        WriteString(hashWriter, clientVersion);
        WriteString(hashWriter, serverVersion);
        WriteString(hashWriter, clientKexInit);
        WriteString(hashWriter, serverKexInit);
        WriteString(hashWriter, hostKeyData);
        WriteString(hashWriter, clientValue);
        WriteString(hashWriter, serverValue);
        WriteString(hashWriter, sharedSecret);
        exchangeHash = hashWriter.ComputeHash();
        hashWriter.Close();
        // Throws SecureShellException on a key-type mismatch or a bad signature, so the outputs
        // are usable only if Negotiate returns normally.
        VerifyHostKey(hostKeyData, exchangeHash, signature, out hostKey);
    }
}
