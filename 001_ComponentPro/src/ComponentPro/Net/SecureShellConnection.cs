using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ComponentPro.Diagnostics;

namespace ComponentPro.Net
{
    /// <summary>
    /// An SSH-2 connection over a connected socket: the transport layer (RFC 4253), with version
    /// exchange, key exchange, host key check, encryption, MAC and compression, re-keying and the
    /// transport messages.
    /// </summary>
    public partial class SecureShellConnection : IDisposable
    {
        private const string ClientIdentification = "SSH-2.0-" + BuildInfo.ProductName + "_" + BuildInfo.Version;
        private const int MaxIdentificationLines = 50;
        private const int MaxLineLength = 1024;
        private const int MaxPacketLength = 262144;

        private readonly ISocket socket;
        private readonly object sendLock = new object();
        /// <summary>
        /// A locked copy, so later changes to the caller's config object do not reach a running
        /// connection.
        /// </summary>
        private SecureShellConfig parameters = new SecureShellConfig().CreateLockedCopy();
        private SshOptions options;
        private Encoding encoding = Encoding.UTF8;
        private int timeout = 60000;
        private bool invokeFromCurrentThreads;
        private SecureShellState state;
        private string serverIdentification;
        private byte[] clientIdentificationBytes;
        private byte[] serverIdentificationBytes;
        private SshPacketCodec encoder = new SshPlainCodec();
        private SshPacketCodec decoder = new SshPlainCodec();
        private byte[] receiveBuffer = new byte[16384];
        private byte[] sessionId;
        private SecureShellPublicKey hostKey;
        private SecureShellCipher cipher = SecureShellCipher.Empty;
        private bool keyExchangeRunning;
        private AsyncOperation currentAsyncOperation;
        private object traceSource;
        private XTrace traceManager;
        private string userName;
        private bool authenticated;

        /// <summary>
        /// The socket is expected to be connected already; this class never connects it.
        /// </summary>
        public SecureShellConnection(ISocket socket)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");
            this.socket = socket;
        }

        /// <summary>
        /// Raised once the server has proved it holds the host key; the connection ends unless a
        /// handler sets Accept.
        /// </summary>
        public event EventHandler<HostKeyVerifyingEventArgs> HostKeyVerifying;

        #region Properties

        public ISocket Socket
        {
            get { return socket; }
        }

        /// <summary>
        /// The algorithms to offer; the connection keeps a locked copy.
        /// </summary>
        public SecureShellConfig Parameters
        {
            get { return parameters; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // The caller's object is copied and locked; changing it afterwards has no effect
                // here.
                parameters = value.CreateLockedCopy();
            }
        }

        public SshOptions Options
        {
            get { return options; }
            set { options = value; }
        }

        public Encoding Encoding
        {
            get { return encoding; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                encoding = value;
            }
        }

        /// <summary>
        /// The socket timeout in milliseconds.
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set
            {
                timeout = value;
                // Applied to the socket at once; Negotiate applies it again before the first read.
                socket.Timeout = value;
            }
        }

        public bool InvokeFromCurrentThreads
        {
            get { return invokeFromCurrentThreads; }
            set { invokeFromCurrentThreads = value; }
        }

        /// <summary>
        /// The server's identification line, such as "SSH-2.0-OpenSSH_9.2p1 Debian-2".
        /// </summary>
        public string ServerIdentification
        {
            get { return serverIdentification; }
        }

        public SecureShellFingerprint Fingerprint
        {
            // Null until the first key exchange has produced a host key.
            get { return hostKey == null ? null : hostKey.Fingerprint; }
        }

        public SecureShellPublicKey ServerKey
        {
            get { return hostKey; }
        }

        public SecureShellCipher Cipher
        {
            get { return cipher; }
        }

        public string ServerName
        {
            get
            {
                IPEndPoint endPoint = socket.RemoteEndPoint as IPEndPoint;
                return endPoint == null ? null : endPoint.Address.ToString();
            }
        }

        public int ServerPort
        {
            get
            {
                IPEndPoint endPoint = socket.RemoteEndPoint as IPEndPoint;
                return endPoint == null ? 0 : endPoint.Port;
            }
        }

        public string UserName
        {
            get { return userName; }
        }

        public bool IsAuthenticated
        {
            get { return authenticated; }
        }

        public bool IsConnected
        {
            // During the first key exchange there is no session id yet, so the connection counts
            // as connected only once that exchange has ended; during a re-keying it stays
            // connected.
            get { return state == SecureShellState.Ready || state == SecureShellState.KeyExchange && sessionId != null; }
        }

        public SecureShellState State
        {
            get { return state; }
        }

        internal AsyncOperation CurrentAsyncOperation
        {
            get { return currentAsyncOperation; }
            set { currentAsyncOperation = value; }
        }

        internal AsyncOperation c_YSD
        {
            get { return currentAsyncOperation; }
            set { currentAsyncOperation = value; }
        }

        /// <summary>
        /// The operation that events of the session are raised for.
        /// </summary>
        internal AsyncOperation SessionID
        {
            get { return currentAsyncOperation; }
        }

        internal object TraceSourceObject
        {
            get { return traceSource; }
            set { traceSource = value; }
        }

        internal object CoreTraceSource
        {
            get { return traceSource; }
            set { traceSource = value; }
        }

        internal object c_U7C
        {
            get { return traceSource; }
            set { traceSource = value; }
        }

        internal XTrace TraceManager
        {
            get { return traceManager; }
            set { traceManager = value; }
        }

        internal XTrace CoreTraceListeners
        {
            get { return traceManager; }
            set { traceManager = value; }
        }

        internal XTrace c_GKD
        {
            get { return traceManager; }
            set { traceManager = value; }
        }

        #endregion

        #region Negotiation

        /// <summary>
        /// Exchanges versions, runs the key exchange, checks the host key and asks for the
        /// ssh-userauth service, which user authentication goes on with.
        /// </summary>
        public void Negotiate()
        {
            // Negotiation runs only once, from the None state.
            if (state != SecureShellState.None)
                throw new InvalidOperationException("The connection has already been negotiated.");
            try
            {
                state = SecureShellState.Connecting;
                socket.Timeout = timeout;
                ExchangeIdentification();
                KeyExchange(null);
                // Requested after the first NEWKEYS, so the service request already travels
                // encrypted.
                Send(new ServiceRequestMessage("ssh-userauth"), false);
                byte[] reply = Receive(SshMessageType.ServiceAccept);
                // Parsed only so that a malformed reply throws; the result is not kept.
                new ServiceAcceptMessage(reply, 0, reply.Length, encoding);
                state = SecureShellState.Ready;
            }
            catch (Exception)
            {
                // Any failure closes the socket and sets state to Closed, so this instance cannot
                // be negotiated again.
                Close();
                throw;
            }
        }

        private void ExchangeIdentification()
        {
            // The identification enters the exchange hash without CR LF, while it goes out on the
            // wire with them.
            clientIdentificationBytes = Encoding.ASCII.GetBytes(ClientIdentification);
            byte[] line = Encoding.ASCII.GetBytes(ClientIdentification + "\r\n");
            SocketSend(line, 0, line.Length);

            // RFC 4253 section 4.2: the server may send other lines before its identification.
            string firstLine = null;
            // At most 50 lines are read. Lines not starting with "SSH-" are skipped, and only the
            // first is kept for the error message.
            for (int i = 0; i < MaxIdentificationLines; i++)
            {
                string text = ReadLine(firstLine);
                if (text.StartsWith("SSH-", StringComparison.Ordinal))
                {
                    serverIdentification = text;
                    serverIdentificationBytes = Encoding.ASCII.GetBytes(text);
                    Trace(TraceEventType.Information, TraceCategory.Ssh, "Server identification: {0}", text);
                    string[] parts = text.Split('-');
                    // "SSH-2.0-x" splits into "SSH", "2.0", "x". Fewer than three parts means no
                    // software version. "1.99" is taken as a server that also speaks 2.0.
                    if (parts.Length < 3 || parts[1] != "2.0" && parts[1] != "1.99")
                    {
                        throw new SecureShellException(c_TQC.ProtocolVersionNotSupported, string.Format(CultureInfo.InvariantCulture, "Unsupported protocol version '{0}'.", text));
                    }
                    return;
                }
                if (firstLine == null)
                    firstLine = text;
            }
            throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Invalid server identification '{0}'.", firstLine));
        }

        /// <summary>
        /// Reads a line ended by LF, without the line end. When the server closes before an
        /// identification, the error names the first line it sent.
        /// </summary>
        private string ReadLine(string firstLine)
        {
            byte[] buffer = new byte[MaxLineLength];
            int length = 0;
            while (true)
            {
                // Reads one byte at a time so that nothing after the LF is taken off the socket;
                // the first binary packet may follow the identification line straight away.
                int count = SocketReceive(buffer, length, 1);
                if (count == 0)
                {
                    // A close after some data names that data as an invalid identification; a
                    // close before any byte is a lost connection.
                    if (firstLine != null || length > 0)
                    {
                        throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Invalid server identification '{0}'.", firstLine ?? Encoding.ASCII.GetString(buffer, 0, length)));
                    }
                    throw new SecureShellException(c_TQC.ConnectionLost, "The connection was closed by the server.");
                }
                if (buffer[length] == (byte)'\n')
                    break;
                // A line that fills all 1024 bytes without an LF fails.
                if (++length == buffer.Length)
                    throw new SecureShellException(c_TQC.c_UQC, "Invalid server identification.");
            }
            // The CR is optional; only a trailing CR is removed.
            if (length > 0 && buffer[length - 1] == (byte)'\r')
                length--;
            return Encoding.ASCII.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Runs a key exchange (RFC 4253 sections 7 and 8); serverKexInit is the server's KEXINIT
        /// when the server started a re-keying.
        /// </summary>
        private void KeyExchange(byte[] serverKexInit)
        {
            // Set under sendLock so that no other message is sent from here on until the exchange
            // ends.
            lock (sendLock)
            {
                keyExchangeRunning = true;
            }
            // Kept so that a re-keying started from Ready returns to Ready.
            SecureShellState previousState = state;
            state = SecureShellState.KeyExchange;
            try
            {
                c_XWD clientOffer = new c_XWD(parameters, serverIdentification);
                byte[] clientKexInit = Encode(clientOffer);
                // The client's KEXINIT always goes out first; when the server started the
                // re-keying, its KEXINIT is already in hand and is not read again.
                SendPayload(clientKexInit, clientKexInit.Length);
                if (serverKexInit == null)
                    serverKexInit = Receive(SshMessageType.KexInit);
                c_XWD serverOffer = new c_XWD(serverKexInit, 0, serverKexInit.Length, encoding);
                // When the server sent a guessed first key exchange packet and its guess differs
                // from the negotiated choice, that one packet is read and dropped.
                if (serverOffer.c_C5D && !serverOffer.c_MXD(clientOffer))
                {
                    // A wrongly guessed first key exchange packet is ignored (RFC 4253 section 7).
                    byte[] ignored;
                    ReadPacket(out ignored);
                }

                // The server's offer is asked with the client's as the preferred list, so the
                // first algorithm of the client's list that the server also has is chosen.
                SecureShellKeyExchangeAlgorithm keyExchangeAlgorithm;
                SecureShellHostKeyAlgorithm hostKeyAlgorithm;
                c_KMB hash;
                c_JXD keyExchange = serverOffer.c_HXD(clientOffer, out keyExchangeAlgorithm, out hostKeyAlgorithm, out hash);
                if (keyExchange == null)
                    throw new SecureShellException(c_TQC.KeyExchangeFailed, "No common key exchange or host key algorithm.");
                c_UTD cipherOut = serverOffer.c_BXD(clientOffer);
                c_UTD cipherIn = serverOffer.c_CXD(clientOffer);
                if (cipherOut == null || cipherIn == null)
                    throw new SecureShellException(c_TQC.KeyExchangeFailed, "No common encryption algorithm.");
                c_TTD macOut = serverOffer.c_DXD(clientOffer);
                c_TTD macIn = serverOffer.c_EXD(clientOffer);
                if (macOut == null || macIn == null)
                    throw new SecureShellException(c_TQC.KeyExchangeFailed, "No common MAC algorithm.");
                string compressionOut = serverOffer.c_FXD(clientOffer);
                string compressionIn = serverOffer.c_GXD(clientOffer);
                Trace(TraceEventType.Verbose, TraceCategory.Ssh, "Key exchange: {0}, host key: {1}, ciphers: {2}/{3}, MACs: {4}/{5}.", keyExchangeAlgorithm, hostKeyAlgorithm, cipherOut.c_JUD, cipherIn.c_JUD, macOut.c_EUD, macIn.c_EUD);

                byte[] sharedSecret;
                byte[] exchangeHash;
                SecureShellPublicKey key;
                keyExchange.Negotiate(this, clientIdentificationBytes, serverIdentificationBytes, clientKexInit, serverKexInit, out sharedSecret, out exchangeHash, out key);
                // On the first exchange the host key goes through HostKeyVerifying and H becomes
                // the session id. Later exchanges keep that session id and only compare
                // fingerprints, so a re-keying never raises the event again.
                if (sessionId == null)
                {
                    VerifyHostKey(key);
                    sessionId = exchangeHash;
                }
                else if (key.Fingerprint.ToString() != hostKey.Fingerprint.ToString())
                {
                    throw new SecureShellException(c_TQC.HostKeyNotVerifiable, "The server's host key changed during re-keying.");
                }
                hostKey = key;

                // NEWKEYS goes out under the old codec. The new encoder and decoder replace the
                // old ones only after the server's NEWKEYS has been read, also under the old
                // codec.
                Send(new NewKeysMessage(), true);
                Receive(SshMessageType.NewKeys);

                // RFC 4253 section 7.2: IVs, keys and MAC keys by the letters A to F.
                SshPacketCodec newEncoder = new SshPacketEncoder(encoder,
                    macOut.CreateMac(DeriveKey(hash, sharedSecret, exchangeHash, 'E', macOut.KeyLength)),
                    cipherOut.CreateTransform(DeriveKey(hash, sharedSecret, exchangeHash, 'C', cipherOut.KeyLength), DeriveKey(hash, sharedSecret, exchangeHash, 'A', cipherOut.IVLength)),
                    compressionOut != null);
                SshPacketCodec newDecoder = new SshPacketDecoder(decoder,
                    macIn.CreateMac(DeriveKey(hash, sharedSecret, exchangeHash, 'F', macIn.KeyLength)),
                    cipherIn.CreateTransform(DeriveKey(hash, sharedSecret, exchangeHash, 'D', cipherIn.KeyLength), DeriveKey(hash, sharedSecret, exchangeHash, 'B', cipherIn.IVLength)),
                    compressionIn != null);
                // zlib starts at once; zlib@openssh.com waits for the user authentication, so
                // after it (a re-keying) it starts at once too.
                if (compressionOut == "zlib" || compressionOut != null && authenticated)
                    newEncoder.EnableCompression();
                if (compressionIn == "zlib" || compressionIn != null && authenticated)
                    newDecoder.EnableCompression();
                delayedCompressionOut = compressionOut;
                delayedCompressionIn = compressionIn;
                encoder.Dispose();
                decoder.Dispose();
                encoder = newEncoder;
                decoder = newDecoder;
                cipher = new SecureShellCipher(macOut, macIn, cipherOut, cipherIn, keyExchangeAlgorithm, hostKeyAlgorithm, keyExchange.HashAlgorithm, compressionOut != null, compressionIn != null);
                // A re-keying returns to Ready; the first exchange stays in KeyExchange until
                // Negotiate gets the service accept.
                state = previousState == SecureShellState.Ready ? SecureShellState.Ready : SecureShellState.KeyExchange;
            }
            finally
            {
                // In finally, so that a failed key exchange still wakes the senders waiting in
                // Send; without it they would wait forever.
                lock (sendLock)
                {
                    keyExchangeRunning = false;
                    Monitor.PulseAll(sendLock);
                }
            }
        }

        private void VerifyHostKey(SecureShellPublicKey key)
        {
            Trace(TraceEventType.Information, TraceCategory.Ssh, "Host key fingerprint: {0}", key.Fingerprint);
            HostKeyVerifyingEventArgs e = new HostKeyVerifyingEventArgs(currentAsyncOperation, key, null, key.KeyAlgorithmId);
            EventHandler<HostKeyVerifyingEventArgs> handler = HostKeyVerifying;
            if (handler != null)
                handler(this, e);
            if (!e.Accept)
            {
                SendDisconnect(c_TQC.HostKeyNotVerifiable, "Host key was not accepted.");
                throw new SecureShellException(c_TQC.HostKeyNotVerifiable, "The server's host key was not accepted.");
            }
        }

        /// <summary>
        /// HASH(K || H || letter || session_id), extended by HASH(K || H || key so far) to the
        /// length asked for.
        /// </summary>
        private byte[] DeriveKey(c_KMB hash, byte[] sharedSecret, byte[] exchangeHash, char letter, int length)
        {
            // K is hashed in the writer's encoding, not as its raw bytes.
            byte[] secret = Encode(sharedSecret);
            // The session id stays the H of the first exchange; a re-keying hashes its new H but
            // the old session id.
            byte[] session = sessionId ?? exchangeHash;
            hash.c_RG();
            hash.c_SG(secret, 0, secret.Length);
            hash.c_SG(exchangeHash, 0, exchangeHash.Length);
            hash.c_SG(new byte[] { (byte)letter }, 0, 1);
            hash.c_SG(session, 0, session.Length);
            byte[] key = hash.c_VMB();
            // Grows in whole hash outputs and is then cut to length. Asking 48 bytes of a 32-byte
            // hash gives 32, then 64 bytes, and the first 48 are kept.
            while (key.Length < length)
            {
                hash.c_SG(secret, 0, secret.Length);
                hash.c_SG(exchangeHash, 0, exchangeHash.Length);
                hash.c_SG(key, 0, key.Length);
                byte[] more = hash.c_VMB();
                byte[] longer = new byte[key.Length + more.Length];
                key.CopyTo(longer, 0);
                more.CopyTo(longer, key.Length);
                key = longer;
            }
            byte[] result = new byte[length];
            Array.Copy(key, result, length);
            return result;
        }

        #endregion

        #region Packets

        internal void SendPacket(c_QQC packet)
        {
            Send(packet, false);
        }

        /// <summary>
        /// Sends a message; while a key exchange runs only its own messages (keyExchange true) go
        /// out, and the others wait for it to end (RFC 4253 section 7.1).
        /// </summary>
        internal void Send(c_QQC packet, bool keyExchange)
        {
            byte[] payload = Encode(packet);
            lock (sendLock)
            {
                // Only key exchange messages pass while an exchange runs; the rest wait to be
                // pulsed from KeyExchange.
                while (keyExchangeRunning && !keyExchange)
                    Monitor.Wait(sendLock);
                SendPayload(payload, payload.Length);
            }
        }

        /// <summary>
        /// Send already holds sendLock here, which Monitor allows to be taken again. KeyExchange
        /// calls this directly, so KEXINIT does not wait for keyExchangeRunning.
        /// </summary>
        private void SendPayload(byte[] payload, int count)
        {
            lock (sendLock)
            {
                // Room for packet header, padding, MAC and compression growth, such as 1000 + 15 +
                // 256 = 1271 bytes for a 1000-byte payload.
                byte[] packet = new byte[count + count / 64 + 256];
                int length = encoder.EncodePacket(payload, count, packet);
                SocketSend(packet, 0, length);
            }
        }

        private byte[] Encode(c_QQC packet)
        {
            c_K8C writer = new c_K8C(encoding);
            packet.c_CHA(writer);
            return writer.ToArray();
        }

        private byte[] Encode(byte[] value)
        {
            c_K8C writer = new c_K8C(encoding);
            c_QQC.c_CHA(writer, value, false);
            return writer.ToArray();
        }

        /// <summary>
        /// Reads packets until one of the expected type comes and returns its payload. The
        /// transport messages on the way are handled: IGNORE and DEBUG are skipped, a KEXINIT
        /// starts a re-keying, DISCONNECT and UNIMPLEMENTED end in an error.
        /// </summary>
        internal byte[] Receive(SshMessageType expected)
        {
            while (true)
            {
                byte[] payload;
                int count = ReadPacket(out payload);
                // The message is cut to count bytes, so its length is exactly the payload length
                // the message parsers are given.
                byte[] message = new byte[count];
                Array.Copy(payload, message, count);
                if (message[0] == (byte)expected)
                    return message;
                if (!HandleTransportMessage(message))
                    throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", message[0]));
            }
        }

        private bool HandleTransportMessage(byte[] message)
        {
            switch ((SshMessageType)message[0])
            {
                case SshMessageType.Disconnect:
                    DisconnectMessage disconnect = new DisconnectMessage(message, 0, message.Length, encoding);
                    // The socket is closed before the throw, and no DISCONNECT is sent back.
                    Close();
                    throw new SecureShellException(disconnect.ReasonCode, true, string.Format(CultureInfo.InvariantCulture, "The server has closed the connection: {0}", disconnect.Description), null);
                case SshMessageType.Ignore:
                    return true;
                case SshMessageType.Debug:
                    DebugMessage debug = new DebugMessage(message, 0, message.Length, encoding);
                    Trace(debug.AlwaysDisplay ? TraceEventType.Information : TraceEventType.Verbose, TraceCategory.Ssh, "Server debug message: {0}", debug.Message);
                    return true;
                case SshMessageType.Unimplemented:
                    c_RQC reader = new c_RQC(message, 1, message.Length - 1, encoding);
                    throw new SecureShellException(c_TQC.c_UQC, true, string.Format(CultureInfo.InvariantCulture, "The server did not understand packet #{0}.", reader.c_O8C()), null);
                case SshMessageType.KexInit:
                    // A KEXINIT during a running exchange is not handled, so Receive ends in an
                    // unexpected packet error.
                    if (keyExchangeRunning)
                        return false;
                    // A server-started re-keying runs inside Receive; the loop then goes on
                    // waiting for the expected message.
                    KeyExchange(message);
                    return true;
            }
            return false;
        }

        private int ReadPacket(out byte[] payload)
        {
            int blockSize = decoder.BlockSize;
            // Only the first block is read and decrypted at first, because the packet length sits
            // inside it; the rest of the packet is read once that length is known.
            ReadExact(receiveBuffer, 0, blockSize);
            decoder.DecryptFirstBlock(receiveBuffer);
            int length = decoder.ReadPacketLength(receiveBuffer);
            // The length is checked before any buffer grows, so a length field from the wire can
            // ask for at most 262144 bytes.
            if (length > MaxPacketLength)
                throw new SecureShellException(c_TQC.c_UQC, "Received packet is too long.");
            // The buffer only grows and is kept for later packets.
            if (length > receiveBuffer.Length)
            {
                byte[] larger = new byte[length];
                Array.Copy(receiveBuffer, larger, blockSize);
                receiveBuffer = larger;
            }
            ReadExact(receiveBuffer, blockSize, length - blockSize);
            return decoder.DecodePacket(receiveBuffer, out payload);
        }

        private void ReadExact(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int received = SocketReceive(buffer, offset, count);
                if (received == 0)
                    throw new SecureShellException(c_TQC.ConnectionLost, "The connection was closed by the server.");
                offset += received;
                count -= received;
            }
        }

        private int SocketReceive(byte[] buffer, int offset, int count)
        {
            try
            {
                // May return fewer bytes than asked; ReadExact loops until all have come.
                return socket.Receive(buffer, offset, count, SocketFlags.None);
            }
            catch (SocketException e)
            {
                throw ToSecureShellError(e);
            }
        }

        private void SocketSend(byte[] buffer, int offset, int count)
        {
            try
            {
                // Send may take only part of the buffer, so the rest is sent again until none is
                // left.
                while (count > 0)
                {
                    int sent = socket.Send(buffer, offset, count, SocketFlags.None);
                    offset += sent;
                    count -= sent;
                }
            }
            catch (SocketException e)
            {
                throw ToSecureShellError(e);
            }
        }

        private static SecureShellException ToSecureShellError(SocketException e)
        {
            // WouldBlock is reported as a timeout as well.
            if (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
                return new SecureShellException(SecureShellExceptionStatus.Timeout, "The operation was not completed within the specified time limit.", e);
            return new SecureShellException(SecureShellExceptionStatus.SocketError, e.Message, e);
        }

        #endregion

        internal void Trace(TraceEventType type, TraceCategory category, string format, params object[] args)
        {
            // Nothing is traced without a trace manager; the source falls back to this connection.
            if (traceManager != null)
                traceManager.WriteLine(traceSource ?? this, type, category.ToString(), format, args);
        }

        /// <summary>
        /// Tells the server the connection ends (SSH_MSG_DISCONNECT, by application) and closes
        /// the socket.
        /// </summary>
        public void Disconnect()
        {
            if (state == SecureShellState.Closed)
                return;
            // A DISCONNECT is sent only once a session id exists, that is after the first key
            // exchange.
            if (sessionId != null)
                SendDisconnect(c_TQC.ByApplication, "Connection closed by user.");
            Close();
        }

        private void SendDisconnect(c_TQC reason, string description)
        {
            // A failed DISCONNECT is ignored so that closing always goes on.
            try
            {
                // Sent as a key exchange message, so it never waits for a running exchange to end.
                Send(new DisconnectMessage(reason, description), true);
            }
            catch (SecureShellException)
            {
            }
        }

        private void Close()
        {
            // Set first, so a later Disconnect or Dispose returns early.
            state = SecureShellState.Closed;
            try
            {
                socket.Close();
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            // The DISCONNECT goes out before the codecs are disposed.
            Disconnect();
            encoder.Dispose();
            decoder.Dispose();
        }
    }
}
