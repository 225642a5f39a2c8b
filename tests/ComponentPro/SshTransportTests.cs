using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using global::ComponentPro.Net;
using Xunit;

namespace Tests.ComponentPro
{
    /// <summary>
    /// Each test starts an SshServerFixture whose arguments narrow the server to one algorithm or
    /// setting, so a negotiated value can only have come from that option.
    /// </summary>
    public class SshTransportTests
    {
        /// <summary>
        /// Accepts every host key before the optional callback runs. The callback therefore sees
        /// Accept already true and can still change it. Negotiate throws if the handshake fails, so
        /// a returned connection has finished key exchange.
        /// </summary>
        private static SecureShellConnection Negotiate(SshServerFixture server, Action<HostKeyVerifyingEventArgs> onHostKey = null)
        {
            SecureShellConnection connection = new SecureShellConnection(LoopbackSocket.Open(server.Host, server.Port));
            connection.Timeout = 20000;
            // The handler must be attached before Negotiate, because host key verification is
            // raised during the handshake.
            connection.HostKeyVerifying += (s, e) => { e.Accept = true; if (onHostKey != null) onHostKey(e); };
            connection.Negotiate();
            return connection;
        }

        [Theory]
        [InlineData("diffie-hellman-group1-sha1", SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup1SHA1)]
        [InlineData("diffie-hellman-group14-sha1", SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1)]
        [InlineData("diffie-hellman-group-exchange-sha1", SecureShellKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA1)]
        [InlineData("diffie-hellman-group-exchange-sha256", SecureShellKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA256)]
        public void NegotiatesEachKeyExchange(string name, SecureShellKeyExchangeAlgorithm expected)
        {
            // Pinning the server to a single key exchange method leaves the client no other match,
            // so any other enum value means the name mapping is wrong.
            using (SshServerFixture server = new SshServerFixture("KexAlgorithms=" + name))
            using (SecureShellConnection connection = Negotiate(server))
            {
                Assert.Equal(SecureShellState.Ready, connection.State);
                Assert.StartsWith("SSH-2.0-OpenSSH", connection.ServerIdentification);
                Assert.Equal(expected, connection.Cipher.KeyExchangeAlgorithm);
            }
        }

        [Theory]
        [InlineData("aes256-ctr", "hmac-sha2-256", SecureShellEncryptionAlgorithm.AES, SecureShellMacAlgorithm.SHA256)]
        [InlineData("aes192-ctr", "hmac-sha2-512", SecureShellEncryptionAlgorithm.AES, SecureShellMacAlgorithm.SHA512)]
        [InlineData("aes128-cbc", "hmac-sha1", SecureShellEncryptionAlgorithm.AES, SecureShellMacAlgorithm.SHA1)]
        [InlineData("aes256-cbc", "hmac-sha1-96", SecureShellEncryptionAlgorithm.AES, SecureShellMacAlgorithm.SHA1)]
        [InlineData("3des-cbc", "hmac-md5", SecureShellEncryptionAlgorithm.TripleDES, SecureShellMacAlgorithm.MD5)]
        [InlineData("aes128-ctr", "hmac-md5-96", SecureShellEncryptionAlgorithm.AES, SecureShellMacAlgorithm.MD5)]
        public void NegotiatesEachCipherAndMac(string cipher, string mac, SecureShellEncryptionAlgorithm algorithm, SecureShellMacAlgorithm macAlgorithm)
        {
            // One cipher and one MAC each. Several cases map to the same enum value (ctr and cbc
            // are both AES, hmac-sha1 and hmac-sha1-96 are both SHA1), so only the ToString check
            // tells the exact cipher name apart.
            using (SshServerFixture server = new SshServerFixture("Ciphers=" + cipher, "MACs=" + mac))
            using (SecureShellConnection connection = Negotiate(server))
            {
                Assert.Equal(algorithm, connection.Cipher.OutgoingEncryptionAlgorithm);
                Assert.Equal(algorithm, connection.Cipher.IncomingEncryptionAlgorithm);
                Assert.Equal(macAlgorithm, connection.Cipher.IncomingMacAlgorithm);
                Assert.Contains(cipher, connection.Cipher.ToString());
            }
        }

        [Theory]
        [InlineData("ssh-rsa", "rsa")]
        [InlineData("ssh-dss", "dsa")]
        public void HostKeyVerifyingShowsTheServerKey(string algorithm, string type)
        {
            using (SshServerFixture server = new SshServerFixture("HostKeyAlgorithms=" + algorithm))
            {
                // Set from inside the handler during Negotiate; if the event never fired it stays
                // null and the next assert throws.
                HostKeyVerifyingEventArgs seen = null;
                using (SecureShellConnection connection = Negotiate(server, e => seen = e))
                {
                    Assert.Equal(algorithm, seen.HostKeyAlgorithm);
                    Assert.Equal(server.Fingerprint(type), seen.Fingerprint.ToString());
                    Assert.Equal(seen.HostKey, connection.Fingerprint.ToString());
                }
            }
        }

        [Fact]
        public void RefusedHostKeyEndsTheConnection()
        {
            using (SshServerFixture server = new SshServerFixture())
            {
                // No HostKeyVerifying handler is attached, so the key is left unaccepted and the
                // client itself ends the handshake.
                SecureShellConnection connection = new SecureShellConnection(LoopbackSocket.Open(server.Host, server.Port));
                connection.Timeout = 20000;
                SecureShellException error = Assert.Throws<SecureShellException>(() => connection.Negotiate());
                // Protocol code "9" with SshRemote false marks the refusal as raised on this side,
                // not sent by the server.
                Assert.Equal("9", error.ProtocolCode);
                Assert.False((bool)error.Data["SshRemote"]);
                Assert.Equal(SecureShellState.Closed, connection.State);
                Assert.False(connection.IsConnected);
            }
        }

        /// <summary>
        /// The server's UNIMPLEMENTED (for a message type it does not know) and its DISCONNECT (for
        /// a service it does not have) end the wait with a remote error; DISCONNECT also closes.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ServerRefusalIsReported(bool disconnect)
        {
            using (SshServerFixture server = new SshServerFixture())
            using (SecureShellConnection connection = Negotiate(server))
            {
                // Both requests are sent after a finished handshake, so the reply that ends the
                // wait is the server's refusal, not a timeout.
                if (disconnect)
                    connection.Send(new ServiceRequestMessage("no-such-service"), false);
                else
                    connection.Send(new KexDhInitMessage(150, new byte[1]), false);
                // The wait names ServiceAccept. Either refusal must end it with an exception
                // instead of being skipped.
                SecureShellException error = Assert.Throws<SecureShellException>(() => connection.Receive(SshMessageType.ServiceAccept));
                Assert.True((bool)error.Data["SshRemote"]);
                // Both refusals carry code "2"; only the final State tells the UNIMPLEMENTED case
                // (still Ready) from the DISCONNECT case (Closed).
                Assert.Equal("2", error.ProtocolCode);
                Assert.Equal(disconnect ? SecureShellState.Closed : SecureShellState.Ready, connection.State);
            }
        }

        /// <summary>
        /// A raw TCP peer sends a fixed answer and shuts down. A non-SSH line and an SSH-1.x
        /// identification are protocol errors, while an empty answer reads as a closed connection.
        /// </summary>
        [Theory]
        [InlineData("HTTP/1.1 400 Bad Request\r\n\r\n", SecureShellExceptionStatus.ProtocolError)]
        [InlineData("SSH-1.5-OldServer\r\n", SecureShellExceptionStatus.ProtocolError)]
        [InlineData("", SecureShellExceptionStatus.ConnectionClosed)]
        public void WrongServerAnswerFails(string answer, SecureShellExceptionStatus status)
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint below.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread peer = new Thread(() =>
            {
                using (Socket s = listener.AcceptSocket())
                {
                    s.Send(Encoding.ASCII.GetBytes(answer));
                    // Shutting down after the send makes the client see end of stream instead of
                    // waiting for more bytes.
                    s.Shutdown(SocketShutdown.Both);
                }
            });
            peer.Start();
            try
            {
                SecureShellConnection connection = new SecureShellConnection(LoopbackSocket.Open("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                SecureShellException error = Assert.Throws<SecureShellException>(() => connection.Negotiate());
                Assert.Equal(status, error.Status);
            }
            finally
            {
                // The peer thread is joined before the listener stops, so each case leaves no
                // thread or open port behind.
                peer.Join();
                listener.Stop();
            }
        }
    }
}
