using System;
using System.IO;
using System.Text;
using System.Threading;
using global::ComponentPro;
using global::ComponentPro.IO;
using global::ComponentPro.Net;
using Xunit;

namespace Tests.ComponentPro
{
    /// <summary>
    /// The loopback sshd, a fresh folder in the test user's home (where the remote scp writes) and
    /// a local one; both folders go on Dispose.
    /// </summary>
    public sealed class ScpFixture : IDisposable
    {
        public readonly SshServerFixture Server = new SshServerFixture();
        public readonly string Remote = "/home/" + SshServerFixture.User + "/scp-" + Guid.NewGuid().ToString("N");
        public readonly string Local = Path.Combine(Path.GetTempPath(), "scp-" + Guid.NewGuid().ToString("N"));

        public ScpFixture()
        {
            Directory.CreateDirectory(Remote);
            Directory.CreateDirectory(Local);
            SshServerFixture.Run("chown", SshServerFixture.User + " " + Remote);
        }

        public void Dispose()
        {
            Directory.Delete(Remote, true);
            Directory.Delete(Local, true);
            Server.Dispose();
        }
    }

    public class ScpTests : IClassFixture<ScpFixture>
    {
        private readonly ScpFixture f;

        public ScpTests(ScpFixture fixture)
        {
            f = fixture;
        }

        internal static Scp LogIn(string host, int port, Action<Scp> before = null)
        {
            Scp scp = new Scp();
            scp.Timeout = 20000;
            scp.HostKeyVerifying += (s, e) => e.Accept = true;
            if (before != null)
                before(scp);
            scp.Connect(host, port);
            scp.Authenticate(SshServerFixture.User, SshServerFixture.Password);
            return scp;
        }

        private Scp LogIn()
        {
            return LogIn(f.Server.Host, f.Server.Port);
        }

        private string Local(string name, string text = null)
        {
            string path = Path.Combine(f.Local, name);
            if (text != null)
                File.WriteAllText(path, text);
            return path;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AuthenticatesByPasswordAndByKey(bool byKey)
        {
            using (Scp scp = new Scp())
            {
                scp.HostKeyVerifying += (s, e) => e.Accept = true;
                scp.Connect(f.Server.Host, f.Server.Port);
                Assert.Equal(RemoteFileSystemState.Connected, scp.State);
                Assert.Equal(SftpServerBrand.OpenSsh, scp.ServerBrand);
                if (byKey)
                    scp.Authenticate(SshServerFixture.User, new SecureShellPrivateKey(f.Server.ClientKey("rsa"), ""));
                else
                    scp.Authenticate(SshServerFixture.User, SshServerFixture.Password);
                Assert.True(scp.IsAuthenticated);
                Assert.Equal(RemoteFileSystemState.Ready, scp.State);
            }
        }

        /// <summary>
        /// A path and a stream each way; the second upload replaces a longer file of the same
        /// name (which has a space in it) as a whole.
        /// </summary>
        [Fact]
        public void CopiesFilesAndStreams()
        {
            string remote = f.Remote + "/a file.txt";
            using (Scp scp = LogIn())
            {
                Assert.Equal(17, scp.UploadFile(Local("up.txt", "from a local file"), remote));
                Assert.Equal("from a local file", File.ReadAllText(remote));

                Assert.Equal(6, scp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes("stream")), remote));
                Assert.Equal("stream", File.ReadAllText(remote));

                File.WriteAllText(f.Remote + "/down.txt", "written on the server");
                Assert.Equal(21, scp.DownloadFile(f.Remote + "/down.txt", Local("down.txt")));
                Assert.Equal("written on the server", File.ReadAllText(Local("down.txt")));
                MemoryStream output = new MemoryStream();
                scp.DownloadFile(remote, output);
                Assert.Equal("stream", Encoding.ASCII.GetString(output.ToArray()));
            }
        }

        /// <summary>
        /// A tree up (once through a search condition, which leaves the .log file behind) and the
        /// uploaded tree back down.
        /// </summary>
        [Fact]
        public void CopiesFolderTrees()
        {
            string tree = Local("tree");
            Directory.CreateDirectory(Path.Combine(tree, "sub dir"));
            File.WriteAllText(Path.Combine(tree, "top.txt"), "top");
            File.WriteAllText(Path.Combine(tree, "sub dir", "inner.txt"), "inner");
            File.WriteAllText(Path.Combine(tree, "sub dir", "skip.log"), "log");
            using (Scp scp = LogIn())
            {
                scp.Upload(tree, f.Remote + "/up");
                Assert.Equal("inner", File.ReadAllText(f.Remote + "/up/tree/sub dir/inner.txt"));
                Assert.Equal("log", File.ReadAllText(f.Remote + "/up/tree/sub dir/skip.log"));

                scp.Upload(tree + "/", f.Remote + "/txt", new NameSearchCondition("*.txt"));
                Assert.Equal("top", File.ReadAllText(f.Remote + "/txt/top.txt"));
                Assert.Equal("inner", File.ReadAllText(f.Remote + "/txt/sub dir/inner.txt"));
                Assert.False(File.Exists(f.Remote + "/txt/sub dir/skip.log"));

                FileSystemTransferStatistics statistics = scp.Download(f.Remote + "/up/tree", Local("down"));
                Assert.Equal("top", File.ReadAllText(Local("down/tree/top.txt")));
                Assert.Equal("inner", File.ReadAllText(Local("down/tree/sub dir/inner.txt")));
                Assert.Equal(5, statistics.FileList.Count);
                Assert.Equal(3, statistics.FilesProcessed);

                // A file skipped by the progress handler is passed over, and the rest still arrive.
                scp.Progress += (s, e) => e.Skip = e.State == TransferState.StartDownloadingFile && e.CurrentProgressFileItem.SourceFileInfo.Name == "top.txt";
                scp.Download(f.Remote + "/up/tree", Local("skipped"));
                Assert.False(File.Exists(Local("skipped/tree/top.txt")));
                Assert.Equal("inner", File.ReadAllText(Local("skipped/tree/sub dir/inner.txt")));
            }
        }

        /// <summary>
        /// The remote scp's refusal comes back with its text; KeepAlive, Disconnect and a new
        /// Connect on the same object follow, as they do after a connect whose host key nobody accepted.
        /// </summary>
        [Fact]
        public void MissingFileKeepAliveAndReconnect()
        {
            using (Scp scp = new Scp())
            {
                Assert.ThrowsAny<Exception>(() => scp.Connect(f.Server.Host, f.Server.Port));
                Assert.Equal(RemoteFileSystemState.Disconnected, scp.State);
                scp.HostKeyVerifying += (s, e) => e.Accept = true;
                scp.Connect(f.Server.Host, f.Server.Port);
                Assert.Equal(RemoteFileSystemState.Connected, scp.State);
            }
            using (Scp scp = LogIn())
            {
                ScpException error = Assert.Throws<ScpException>(() => scp.DownloadFile(f.Remote + "/missing.txt", new MemoryStream()));
                Assert.Equal(ScpExceptionStatus.ProtocolError, error.Status);
                Assert.Contains("No such file or directory", error.Message);

                scp.KeepAlive();
                scp.Disconnect();
                Assert.Equal(RemoteFileSystemState.Disconnected, scp.State);
                Assert.Throws<InvalidOperationException>(() => scp.KeepAlive());

                scp.Connect(f.Server.Host, f.Server.Port);
                scp.Authenticate(SshServerFixture.User, SshServerFixture.Password);
                scp.KeepAlive();
                Assert.Equal(3, scp.UploadFile(new MemoryStream(new byte[3]), f.Remote + "/again.bin"));
            }
        }

        [Fact]
        public void UploadFileAsyncCompletes()
        {
            using (Scp scp = LogIn())
            {
                ExtendedAsyncCompletedEventArgs<long> completed = null;
                ManualResetEvent done = new ManualResetEvent(false);
                scp.UploadFileCompleted += (s, e) => { completed = e; done.Set(); };
                scp.UploadFileAsync(Local("async.txt", "async"), f.Remote + "/async.txt");
                Assert.True(done.WaitOne(20000));
                Assert.Null(completed.Error);
                Assert.Equal(5, completed.Result);
                Assert.Equal("async", File.ReadAllText(f.Remote + "/async.txt"));
            }
        }

        [Fact]
        public void UnsupportedOperationsThrow()
        {
            using (Scp scp = LogIn())
            {
                string path = f.Remote + "/x";
                Assert.Throws<FileSystemNotSupportedException>(() => scp.ListDirectory());
                Assert.Throws<FileSystemNotSupportedException>(() => scp.DeleteFile(path));
                Assert.Throws<FileSystemNotSupportedException>(() => scp.Rename(path, path + "y"));
                Assert.Throws<FileSystemNotSupportedException>(() => scp.GetFileLength(path));
                Assert.Throws<FileSystemNotSupportedException>(() => scp.GetItemInfo(path));
                Assert.Throws<FileSystemNotSupportedException>(() => scp.SetLastWriteTime(path, DateTime.Now));
                Assert.False(scp.FileExists(f.Remote + "/async.txt"));
                Assert.False(scp.DirectoryExists(f.Remote));
            }
        }
    }

    /// <summary>
    /// Scp reaching the loopback sshd through dante's SOCKS5 and squid's HTTP CONNECT (both with
    /// the test user's credentials).
    /// </summary>
    public class ScpProxyTests : IClassFixture<ProxyFixture>, IClassFixture<ScpFixture>
    {
        private readonly ProxyFixture proxies;
        private readonly ScpFixture f;

        public ScpProxyTests(ProxyFixture proxies, ScpFixture fixture)
        {
            this.proxies = proxies;
            f = fixture;
        }

        [Theory]
        [InlineData(ProxyType.Socks5)]
        [InlineData(ProxyType.HttpConnect)]
        public void CopiesThroughProxy(ProxyType type)
        {
            int port = type == ProxyType.Socks5 ? proxies.DantePort : proxies.SquidPort;
            using (Scp scp = ScpTests.LogIn(f.Server.Host, f.Server.Port, s =>
                {
                    s.Proxy.ProxyType = type;
                    s.Proxy.Server = "127.0.0.1";
                    s.Proxy.Port = port;
                    s.Proxy.UserName = ProxyFixture.User;
                    s.Proxy.Password = ProxyFixture.Password;
                }))
            {
                string remote = f.Remote + "/" + type + ".txt";
                scp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes("proxied")), remote);
                Assert.Equal("proxied", File.ReadAllText(remote));
            }
        }
    }
}
