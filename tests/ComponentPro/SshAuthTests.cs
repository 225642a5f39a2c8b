using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using global::ComponentPro.Net;
using Xunit;

namespace Tests.ComponentPro
{
    /// <summary>
    /// User authentication and the connection protocol of SecureShellConnection against the
    /// loopback sshd and its test user.
    /// </summary>
    public class SshAuthTests
    {
        private const string User = SshServerFixture.User;
        private const string Password = SshServerFixture.Password;

        private static SecureShellConnection Connect(SshServerFixture server, bool compression = false)
        {
            SecureShellConnection connection = new SecureShellConnection(LoopbackSocket.Open(server.Host, server.Port));
            connection.Timeout = 20000;
            connection.Parameters = new SecureShellConfig { EnableCompression = compression };
            connection.HostKeyVerifying += (s, e) => e.Accept = true;
            connection.Negotiate();
            return connection;
        }

        private static SecureShellConnection LogIn(SshServerFixture server, bool compression = false)
        {
            SecureShellConnection connection = Connect(server, compression);
            connection.AuthenticateCore(User, Password, null, null, false, null, null);
            return connection;
        }

        private static string ReadAll(SecureShellChannel channel)
        {
            MemoryStream output = new MemoryStream();
            byte[] buffer = new byte[4096];
            int count;
            while ((count = channel.Receive(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, count);
            return Encoding.ASCII.GetString(output.ToArray());
        }

        /// <summary>
        /// A wrong password fails locally with code 13 and leaves the connection up, so the right
        /// one logs in on it; the banner comes before the first answer.
        /// </summary>
        [Fact]
        public void PasswordLogin()
        {
            using (SshServerFixture server = new SshServerFixture())
            using (SecureShellConnection connection = Connect(server))
            {
                string banner = null;
                connection.Banner += (s, e) => banner = e.Banner;
                SecureShellException error = Assert.Throws<SecureShellException>(() => connection.AuthenticateCore(User, "wrong", null, null, false, null, null));
                Assert.Equal("13", error.ProtocolCode);
                Assert.False((bool)error.Data["SshRemote"]);
                Assert.False(connection.IsAuthenticated);
                Assert.Equal(SshServerFixture.BannerText + "\n", banner);

                connection.AuthenticateCore(User, Password, null, null, false, null, null);
                Assert.True(connection.IsAuthenticated);
                Assert.Equal(User, connection.UserName);
                Assert.Throws<InvalidOperationException>(() => connection.AuthenticateCore(User, Password, null, null, false, null, null));
            }
        }

        /// <summary>
        /// ssh-keygen's PEM keys, read from a file and from a stream; converted by openssl to
        /// PKCS #8 (plain and encrypted) and by puttygen to PuTTY files (versions 2 and 3).
        /// </summary>
        [Theory]
        [InlineData("rsa", "pem", false)]
        [InlineData("dsa", "pem", true)]
        [InlineData("rsa", "pem-encrypted", true)]
        [InlineData("dsa", "pkcs8", false)]
        [InlineData("rsa", "pkcs8-encrypted", false)]
        [InlineData("rsa", "ppk2", false)]
        [InlineData("dsa", "ppk3", true)]
        public void PublicKeyLogin(string type, string format, bool fromStream)
        {
            using (SshServerFixture server = new SshServerFixture())
            {
                string passphrase = format.EndsWith("encrypted") || format.StartsWith("ppk") ? "key-pass" : null;
                string path = server.ClientKey(type, format == "pem-encrypted" ? passphrase : "");
                switch (format)
                {
                    case "pkcs8":
                        SshServerFixture.Run("openssl", "pkcs8 -topk8 -nocrypt -in " + path + " -out " + path + ".p8");
                        path += ".p8";
                        break;
                    case "pkcs8-encrypted":
                        SshServerFixture.Run("openssl", "pkcs8 -topk8 -v2 aes-256-cbc -passout pass:" + passphrase + " -in " + path + " -out " + path + ".p8");
                        path += ".p8";
                        break;
                    case "ppk2":
                    case "ppk3":
                        File.WriteAllText(path + ".pass", passphrase + "\n");
                        SshServerFixture.Run("puttygen", path + " -O private --new-passphrase " + path + ".pass --ppk-param version=" + format.Substring(3) + " -o " + path + ".ppk");
                        path += ".ppk";
                        break;
                }
                SecureShellPrivateKey key;
                if (fromStream)
                {
                    using (Stream stream = File.OpenRead(path))
                        key = new SecureShellPrivateKey(stream, passphrase);
                }
                else
                {
                    key = new SecureShellPrivateKey(path, passphrase);
                }
                Assert.Equal(type == "rsa" ? "ssh-rsa" : "ssh-dss", key.KeyAlgorithmId);
                if (passphrase != null)
                    Assert.Throws<CryptographicException>(() => new SecureShellPrivateKey(path, "wrong-pass"));

                using (SecureShellConnection connection = Connect(server))
                {
                    connection.AuthenticateCore(User, null, key, null, false, null, null);
                    Assert.True(connection.IsAuthenticated);
                }
            }
        }

        /// <summary>
        /// A key the server does not know and GSSAPI (off in sshd) are refused with code 13.
        /// </summary>
        [Fact]
        public void RefusedCredentials()
        {
            using (SshServerFixture server = new SshServerFixture())
            using (SecureShellConnection connection = Connect(server))
            {
                string path = server.ClientKey("rsa");
                File.WriteAllText(Path.Combine(server.Folder, "authorized_keys"), "");
                SecureShellException error = Assert.Throws<SecureShellException>(() => connection.AuthenticateCore(User, null, new SecureShellPrivateKey(path, null), null, false, null, null));
                Assert.Equal("13", error.ProtocolCode);
                error = Assert.Throws<SecureShellException>(() => connection.AuthenticateCore("", null, null, new SecureShellGssApiCredentials(User, server.Host), false, null, null));
                Assert.Equal("13", error.ProtocolCode);
                Assert.Equal(SecureShellState.Ready, connection.State);
            }
        }

        /// <summary>
        /// When sshd wants a key and then a password, the key's partial success goes on with the
        /// password; with the key alone the login stops after it.
        /// </summary>
        [Fact]
        public void PartialSuccessGoesOn()
        {
            using (SshServerFixture server = new SshServerFixture("AuthenticationMethods=publickey,password"))
            {
                SecureShellPrivateKey key = new SecureShellPrivateKey(server.ClientKey("rsa"), null);
                using (SecureShellConnection connection = Connect(server))
                {
                    SecureShellException error = Assert.Throws<SecureShellException>(() => connection.AuthenticateCore(User, null, key, null, false, null, null));
                    Assert.Contains("'password'", error.Message);
                }
                using (SecureShellConnection connection = Connect(server))
                {
                    connection.AuthenticateCore(User, Password, key, null, false, null, null);
                    Assert.True(connection.IsAuthenticated);
                }
            }
        }

        /// <summary>
        /// With password logins off, PAM's password prompt comes by keyboard-interactive: once to
        /// the handler, once answered with the password when no handler is given.
        /// </summary>
        [Fact]
        public void KeyboardInteractiveLogin()
        {
            using (SshServerFixture server = new SshServerFixture("PasswordAuthentication=no"))
            {
                KeyboardInteractiveRequest seen = null;
                using (SecureShellConnection connection = Connect(server))
                {
                    connection.AuthenticateCore(User, null, null, null, false, (s, e) =>
                    {
                        seen = e.Requests[0];
                        seen.Response = Password;
                    }, null);
                    Assert.True(connection.IsAuthenticated);
                }
                Assert.True(seen.IsSecret);
                Assert.Contains("assword", seen.Prompt);
                using (SecureShellConnection connection = Connect(server))
                {
                    connection.AuthenticateCore(User, Password, null, null, false, null, null);
                    Assert.True(connection.IsAuthenticated);
                }
            }
        }

        /// <summary>
        /// sshd does not change passwords: the answer is a failure without partial success, so
        /// the result is Failure and the old password still works.
        /// </summary>
        [Fact]
        public void ChangePasswordIsRefusedBySshd()
        {
            using (SshServerFixture server = new SshServerFixture())
            using (SecureShellConnection connection = Connect(server))
            {
                Assert.Equal(SecureShellChangePasswordResult.Failure, connection.ChangePassword(User, Password, "Other-Pass-2"));
                Assert.False(connection.IsAuthenticated);
                connection.AuthenticateCore(User, Password, null, null, false, null, null);
                Assert.True(connection.IsAuthenticated);
            }
        }

        /// <summary>
        /// A command's output, and its exit status once the channel is closed; the sftp subsystem answers SSH_FXP_INIT with its
        /// version (through a throttled channel, as Sftp reads it); a keep-alive on the idle connection comes back. With compression sshd picks
        /// zlib@openssh.com, which starts after the login.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExecSubsystemAndKeepAlive(bool compression)
        {
            using (SshServerFixture server = new SshServerFixture())
            using (SecureShellConnection connection = LogIn(server, compression))
            {
                Assert.Equal(compression, connection.Cipher.OutgoingCompressionEnabled);
                SecureShellChannel channel = connection.OpenSession();
                channel.RequestExec("echo hello; exit 3");
                Assert.Equal("hello\n", ReadAll(channel));
                channel.Close();
                Assert.Equal(3, channel.ExitStatus.ExitCode);

                SecureShellChannel sftp = connection.OpenChannel(SecureShellChannelType.Session, 128 * 1024);
                sftp.RequestSubsystem("sftp");
                ThrottledChannel throttled = new ThrottledChannel(sftp) { MaxReadSpeed = 1, MaxWriteSpeed = 1 };
                throttled.c_WPD(new byte[] { 0, 0, 0, 5, 1, 0, 0, 0, 3 }, 0, 9);
                byte[] reply = new byte[9];
                int received = 0;
                while (received < reply.Length)
                    received += throttled.c_PJE(reply, received, reply.Length - received);
                Assert.Equal(2, reply[4]);
                sftp.Close();

                Thread.Sleep(1500);
                connection.KeepAlive();
                Assert.Equal(SecureShellState.Ready, connection.State);
            }
        }

        /// <summary>
        /// A socket of ToSocketFactory, connected asynchronously, reaches a loopback echo listener through direct-tcpip; a
        /// refused port gives the server's reason.
        /// </summary>
        [Fact]
        public void TunnelToEchoListener()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread echo = new Thread(() =>
            {
                using (Socket s = listener.AcceptSocket())
                {
                    byte[] buffer = new byte[100];
                    int count;
                    while ((count = s.Receive(buffer)) > 0)
                        s.Send(buffer, count, SocketFlags.None);
                }
            });
            echo.Start();
            try
            {
                using (SshServerFixture server = new SshServerFixture())
                using (SecureShellConnection connection = LogIn(server))
                {
                    ISocket socket = connection.ToSocketFactory().CreateSocket();
                    socket.EndConnect(socket.BeginConnect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, null, null));
                    byte[] data = Encoding.ASCII.GetBytes("ping");
                    socket.Send(data, 0, data.Length, SocketFlags.None);
                    byte[] answer = new byte[4];
                    int received = 0;
                    while (received < 4)
                        received += socket.Receive(answer, received, 4 - received, SocketFlags.None);
                    Assert.Equal("ping", Encoding.ASCII.GetString(answer));
                    socket.Close();

                    SecureShellException error = Assert.Throws<SecureShellException>(() => connection.OpenTcpIpTunnel("127.0.0.1", 1));
                    Assert.StartsWith("Cannot open channel; connect failed.", error.Message);
                }
            }
            finally
            {
                echo.Join(5000);
                listener.Stop();
            }
        }
    }
}
