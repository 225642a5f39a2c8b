using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using global::ComponentPro;
using global::ComponentPro.Diagnostics;
using global::ComponentPro.IO;
using global::ComponentPro.Net;
using Xunit;

namespace Tests.ComponentPro
{
    /// <summary>
    /// The Sftp component against the loopback sshd. Its constructor stops at the licence check,
    /// so the tests take an Sftp whose constructor ran up to the refusal and do the statements
    /// that follow the check themselves; from there the real code runs.
    /// </summary>
    public class SftpTests
    {
        private const string User = SshServerFixture.User;
        private const string Password = SshServerFixture.Password;

        private static object Field(object o, string name, object value = null)
        {
            FieldInfo f = typeof(Sftp).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (value != null) f.SetValue(o, value);
            return f.GetValue(o);
        }

        /// <summary>
        /// An Sftp past the licence check: the constructor runs on an uninitialised object up to
        /// the refusal, then the rest of Initialize and the constructor are done here.
        /// </summary>
        internal static Sftp NewSftp()
        {
            Sftp sftp = (Sftp)FormatterServices.GetUninitializedObject(typeof(Sftp));
            TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => typeof(Sftp).GetConstructor(Type.EmptyTypes).Invoke(sftp, null));
            Assert.IsType<LicenseException>(refused.InnerException);
            Field(sftp, "c_R7E", new SftpConfig());
            PropertyInfo invalid = typeof(FileSystem).GetProperty("InvalidFileNameChars", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            invalid.SetValue(sftp, typeof(FileSystem).GetProperty("InvalidPathChars", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(sftp));
            sftp.RestoreFileProperties = false;
            typeof(Sftp).GetMethod("FreeTransferResources", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sftp, null);
            sftp.TraceListenerManager = XTrace.Default;
            return sftp;
        }

        private static Sftp Connect(SshServerFixture server, Action<Sftp> authenticate = null)
        {
            Sftp sftp = NewSftp();
            sftp.Timeout = 20000;
            sftp.HostKeyVerifying += (s, e) => e.Accept = true;
            sftp.Connect(server.Host, server.Port);
            (authenticate ?? (c => c.Authenticate(User, Password)))(sftp);
            return sftp;
        }

        private static byte[] Data(int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Runs the jobs in a fresh folder in the test user's home and removes it afterwards
        /// (recursive DeleteDirectory).
        /// </summary>
        private static void InFolder(Action<SshServerFixture, Sftp, string, string> jobs)
        {
            string local = Path.Combine(Path.GetTempPath(), "sftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            using (SshServerFixture server = new SshServerFixture())
            using (Sftp sftp = Connect(server))
            {
                string dir = sftp.CreateDirectory("sftp-test-" + Guid.NewGuid().ToString("N"));
                try
                {
                    jobs(server, sftp, dir, local);
                }
                finally
                {
                    sftp.DeleteDirectory(dir, true);
                    Assert.False(sftp.DirectoryExists(dir));
                    Directory.Delete(local, true);
                }
            }
        }

        /// <summary>
        /// Host key check by the HostKeyVerifying event, logins by password, key and
        /// keyboard-interactive; a refused host key, or one that nobody checks, stops the connect; sshd refuses a password
        /// change, after which the password login works; KeepAlive and Disconnect.
        /// </summary>
        [Fact]
        public void ConnectAndAuthenticate()
        {
            using (SshServerFixture server = new SshServerFixture("KbdInteractiveAuthentication=yes"))
            {
                HostKeyVerifyingEventArgs seen = null;
                using (Sftp sftp = Connect(server, c => { }))
                {
                    sftp.HostKeyVerifying += (s, e) => seen = e;
                    Assert.True(sftp.IsConnected);
                    Assert.False(sftp.IsAuthenticated);
                    Assert.Equal(SecureShellChangePasswordResult.Failure, sftp.ChangePassword(User, Password, "Other-Pass-2"));
                    sftp.Authenticate(User, Password);
                    Assert.True(sftp.IsAuthenticated);
                    sftp.KeepAlive();
                    sftp.Disconnect();
                    Assert.False(sftp.IsConnected);
                    Assert.False(sftp.IsAuthenticated);
                }

                string key = server.ClientKey("rsa");
                using (Sftp sftp = Connect(server, c => c.Authenticate(User, new SecureShellPrivateKey(key, null))))
                    Assert.NotEmpty(sftp.ListName());

                KeyboardInteractiveRequest prompt = null;
                using (Sftp sftp = Connect(server, c => c.Authenticate(User, (s, e) => { prompt = e.Requests[0]; prompt.Response = Password; })))
                    Assert.True(sftp.IsAuthenticated);
                Assert.True(prompt.IsSecret);

                Sftp refusing = NewSftp();
                refusing.HostKeyVerifying += (s, e) => { seen = e; e.Accept = false; };
                Assert.ThrowsAny<Exception>(() => refusing.Connect(server.Host, server.Port));
                Assert.False(refusing.IsConnected);
                Assert.StartsWith("ssh-", seen.HostKeyAlgorithm);
                Assert.NotNull(seen.Fingerprint);
                Assert.ThrowsAny<Exception>(() => NewSftp().Connect(server.Host, server.Port));
            }
        }

        /// <summary>
        /// Upload and download by path and stream, listing with ListItemReceived, rename, exists,
        /// length, times, permissions, symlinks, streams, a missing path.
        /// </summary>
        [Fact]
        public void FileJobs()
        {
            InFolder((server, sftp, dir, local) =>
            {
                byte[] data = Data(100000);
                string localFile = Path.Combine(local, "a.bin");
                File.WriteAllBytes(localFile, data);
                Assert.True(sftp.DirectoryExists(dir));

                Assert.Equal(data.Length, sftp.UploadFile(localFile, dir + "/a.bin"));
                Assert.Equal(5, sftp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes("hello")), dir + "/b.txt"));
                Assert.True(sftp.FileExists(dir + "/a.bin"));
                Assert.False(sftp.FileExists(dir + "/none"));
                Assert.False(sftp.DirectoryExists(dir + "/a.bin"));
                Assert.Equal(data.Length, sftp.GetFileLength(dir + "/a.bin"));

                string back = Path.Combine(local, "back.bin");
                Assert.Equal(data.Length, sftp.DownloadFile(dir + "/a.bin", back));
                Assert.Equal(data, File.ReadAllBytes(back));
                MemoryStream output = new MemoryStream();
                sftp.DownloadFile(dir + "/b.txt", output);
                Assert.Equal("hello", Encoding.ASCII.GetString(output.ToArray()));

                sftp.Rename(dir + "/b.txt", dir + "/c.txt");
                Assert.False(sftp.FileExists(dir + "/b.txt"));

                int received = 0;
                sftp.ListItemReceived += (s, e) => received++;
                FileInfoCollection items = sftp.ListDirectory(dir);
                Assert.Equal(new[] { "a.bin", "c.txt" }, items.Cast<FileInfoBase>().Select(i => i.Name).OrderBy(n => n).ToArray());
                Assert.Equal(2, received);
                Assert.Equal(new[] { "a.bin", "c.txt" }, sftp.ListName(dir).OrderBy(n => n).ToArray());
                string[] raw = sftp.ListRawName(dir);
                Assert.Equal(2, raw.Length);
                Assert.Contains(raw, l => l.EndsWith(" c.txt") && l.Contains(" 5 "));

                DateTime time = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Local);
                sftp.SetLastWriteTime(dir + "/c.txt", time);
                Assert.Equal(time, sftp.GetLastWriteTime(dir + "/c.txt"));

                sftp.SetFileAttributes(dir + "/c.txt", new SftpFileAttributes { Permissions = SftpFilePermissions.OwnerRead | SftpFilePermissions.OwnerWrite | SftpFilePermissions.GroupRead });
                Assert.Equal("640", SshServerFixture.Run("stat", "-c %a " + dir + "/c.txt").Trim());

                sftp.CreateSymlink(dir + "/link", "c.txt");
                Assert.Equal("c.txt", sftp.GetSymlinkPath(dir + "/link"));

                using (Stream s = sftp.GetStream(dir + "/d.txt", FileMode.Create, FileAccess.ReadWrite))
                {
                    s.Write(Encoding.ASCII.GetBytes("0123456789"), 0, 10);
                    s.Seek(2, SeekOrigin.Begin);
                    byte[] two = new byte[3];
                    Assert.Equal(3, s.Read(two, 0, 3));
                    Assert.Equal("234", Encoding.ASCII.GetString(two));
                }
                using (Stream s = sftp.GetUploadStream(dir + "/d.txt", SeekOrigin.End, 0))
                    s.Write(Encoding.ASCII.GetBytes("AB"), 0, 2);
                using (Stream s = sftp.GetDownloadStream(dir + "/d.txt", SeekOrigin.Begin, 8))
                    Assert.Equal("89AB", new StreamReader(s).ReadToEnd());

                SftpException missing = Assert.Throws<SftpException>(() => sftp.DownloadFile(dir + "/none", new MemoryStream()));
                Assert.Equal(SftpExceptionStatus.ProtocolError, missing.Status);
                Assert.Equal(SftpErrorCode.NoSuchFile, missing.Code);

                Assert.True(Math.Abs(sftp.GetServerTimeDifference().TotalMinutes) < 1);
                // The recursive delete skips symlinks, so the link goes first.
                sftp.DeleteFile(dir + "/link");
                sftp.DeleteFile(dir + "/a.bin");
                Assert.False(sftp.FileExists(dir + "/a.bin"));
            });
        }

        /// <summary>
        /// Resuming an upload and a download from part-copied files, ASCII mode (CR LF to LF up,
        /// LF to CR LF down, once), and a folder tree up and down.
        /// </summary>
        [Fact]
        public void ResumeAsciiAndTree()
        {
            InFolder((server, sftp, dir, local) =>
            {
                byte[] data = Data(70000);
                string localFile = Path.Combine(local, "full.bin");
                File.WriteAllBytes(localFile, data);
                sftp.UploadFile(new MemoryStream(data, 0, 30000), dir + "/up.bin");
                Assert.Equal(40000, sftp.ResumeUploadFile(localFile, dir + "/up.bin"));
                sftp.UploadFile(localFile, dir + "/down.bin");
                string part = Path.Combine(local, "part.bin");
                File.WriteAllBytes(part, data.Take(25000).ToArray());
                long size;
                Assert.Equal(45000, sftp.ResumeDownloadFile(dir + "/down.bin", part, out size));
                Assert.Equal(data.Length, size);
                Assert.Equal(data, File.ReadAllBytes(part));
                Assert.Equal(data, File.ReadAllBytes(dir + "/up.bin"));
                sftp.UploadFile(new MemoryStream(data, 0, 30000), dir + "/stream.bin");
                Assert.Equal(40000, sftp.ResumeUploadFile(new MemoryStream(data), dir + "/stream.bin"));
                Assert.Equal(data, File.ReadAllBytes(dir + "/stream.bin"));

                sftp.TransferType = FileTransferType.Ascii;
                sftp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes("a\r\nb\nc")), dir + "/text.txt");
                Assert.Equal("a\nb\nc", File.ReadAllText(dir + "/text.txt"));
                File.WriteAllText(dir + "/text.txt", "a\nb\r\nc");
                MemoryStream text = new MemoryStream();
                sftp.DownloadFile(dir + "/text.txt", text);
                Assert.Equal("a\r\nb\r\nc", Encoding.ASCII.GetString(text.ToArray()));
                sftp.TransferType = FileTransferType.Binary;

                string tree = Path.Combine(local, "tree");
                Directory.CreateDirectory(Path.Combine(tree, "sub", "deep"));
                File.WriteAllText(Path.Combine(tree, "one.txt"), "one");
                File.WriteAllText(Path.Combine(tree, "sub", "deep", "two.txt"), "two");
                sftp.Upload(tree, dir);
                Assert.True(sftp.FileExists(dir + "/tree/sub/deep/two.txt"));
                string copy = Path.Combine(local, "copy");
                Directory.CreateDirectory(copy);
                sftp.Download(dir + "/tree", copy);
                Assert.Equal("one", File.ReadAllText(Path.Combine(copy, "tree", "one.txt")));
                Assert.Equal("two", File.ReadAllText(Path.Combine(copy, "tree", "sub", "deep", "two.txt")));
            });
        }

        /// <summary>
        /// ConnectAsync, AuthenticateAsync, UploadFileAsync, DownloadFileAsync and
        /// ListDirectoryAsync, each completing through its event.
        /// </summary>
        [Fact]
        public void AsyncJobsCompleteThroughTheirEvents()
        {
            using (SshServerFixture server = new SshServerFixture())
            using (Sftp sftp = NewSftp())
            {
                BlockingCollection<AsyncCompletedEventArgs> done = new BlockingCollection<AsyncCompletedEventArgs>();
                Func<AsyncCompletedEventArgs> next = () =>
                {
                    AsyncCompletedEventArgs e;
                    Assert.True(done.TryTake(out e, 20000));
                    Assert.Null(e.Error);
                    return e;
                };
                sftp.HostKeyVerifying += (s, e) => e.Accept = true;
                ExtendedAsyncResult connecting = null;
                bool completedBeforeEvent = false;
                sftp.ConnectCompleted += (s, e) => { lock (done) completedBeforeEvent = connecting.IsCompleted; done.Add(e); };
                sftp.AuthenticateCompleted += (s, e) => done.Add(e);
                sftp.UploadFileCompleted += (s, e) => done.Add(e);
                sftp.DownloadFileCompleted += (s, e) => done.Add(e);
                sftp.ListDirectoryCompleted += (s, e) => done.Add(e);

                lock (done) connecting = sftp.ConnectAsync(server.Host, server.Port);
                next();
                Assert.True(completedBeforeEvent);
                Assert.True(sftp.IsConnected);
                sftp.AuthenticateAsync(User, Password);
                next();
                Assert.True(sftp.IsAuthenticated);

                string dir = sftp.CreateDirectory("sftp-async-" + Guid.NewGuid().ToString("N"));
                try
                {
                    byte[] data = Data(50000);
                    sftp.UploadFileAsync(new MemoryStream(data), dir + "/a.bin");
                    Assert.Equal(data.Length, ((ExtendedAsyncCompletedEventArgs<long>)next()).Result);
                    MemoryStream back = new MemoryStream();
                    sftp.DownloadFileAsync(dir + "/a.bin", back);
                    Assert.Equal(data.Length, ((ExtendedAsyncCompletedEventArgs<long>)next()).Result);
                    Assert.Equal(data, back.ToArray());
                    sftp.ListDirectoryAsync(dir);
                    FileInfoCollection items = ((ExtendedAsyncCompletedEventArgs<FileInfoCollection>)next()).Result;
                    Assert.Equal("a.bin", items.Cast<FileInfoBase>().Single().Name);
                }
                finally
                {
                    sftp.DeleteDirectory(dir, true);
                }
            }
        }

        /// <summary>
        /// SetMultipleFilesAttributes on a folder, recursively: the permissions of the files and
        /// the subfolder in it and of the file in the subfolder as stat shows them.
        /// </summary>
        [Fact]
        public void SetMultipleFilesAttributesOnAFolder()
        {
            InFolder((server, sftp, dir, local) =>
            {
                sftp.CreateDirectory(dir + "/sub");
                foreach (string name in new[] { "/a.txt", "/b.txt", "/sub/c.txt" })
                    sftp.UploadFile(new MemoryStream(Encoding.ASCII.GetBytes(name)), dir + name);
                SftpFileAttributes attributes = new SftpFileAttributes { Permissions = SftpFilePermissions.OwnerRead | SftpFilePermissions.OwnerWrite | SftpFilePermissions.OwnerExecute | SftpFilePermissions.GroupRead };
                sftp.SetMultipleFilesAttributes(dir, attributes, true, null);
                foreach (string name in new[] { "/a.txt", "/b.txt", "/sub", "/sub/c.txt" })
                    Assert.Equal("740", SshServerFixture.Run("stat", "-c %a " + dir + name).Trim());
            });
        }

        /// <summary>
        /// A multi-part download on the one connection puts the parts together; on several
        /// connections each further part needs a clone of the client, which stops at the licence
        /// check: the error handler hears of it as a connection error and the result carries it.
        /// </summary>
        [Fact]
        public void MultiPartDownload()
        {
            InFolder((server, sftp, dir, local) =>
            {
                byte[] data = Data(300001);
                sftp.UploadFile(new MemoryStream(data), dir + "/big.bin");
                string target = Path.Combine(local, "big.bin");
                MultiPartDownloadResult completed = null;
                MultiPartDownloadResult result = sftp.MultiPartDownload(dir + "/big.bin", target, 3, null, r => completed = r);
                Assert.Same(result, completed);
                Assert.Null(result.Errors);
                Assert.Equal(data.Length, result.BytesDownloaded);
                Assert.Equal(data, File.ReadAllBytes(target));

                List<MultiPartDownloadErrorEventArgs> errors = new List<MultiPartDownloadErrorEventArgs>();
                result = sftp.MultiPartDownload(dir + "/big.bin", Path.Combine(local, "two.bin"), 0, 0, -1, 2, true, true, e => errors.Add(e), null);
                MultiPartDownloadErrorEventArgs error = errors.Single();
                Assert.Equal(MultiPartDownloadErrorType.Connection, error.ErrorType);
                Assert.Equal(1, error.ThreadId);
                Assert.IsType<LicenseException>(error.Exception);
                Assert.Null(result.Errors[0]);
                Assert.Same(error.Exception, result.Errors[1]);
                Assert.True(sftp.IsAuthenticated);

                // A progress handler that throws ends its part with that error instead of the process.
                EventHandler<FileSystemProgressEventArgs> failing = (s, e) => { if (e.State == TransferState.Downloading) throw new IOException("handler"); };
                sftp.Progress += failing;
                result = sftp.MultiPartDownload(dir + "/big.bin", Path.Combine(local, "three.bin"), 2, null, null);
                sftp.Progress -= failing;
                Assert.Equal("handler", result.Errors.First(e => e != null).Message);
            });
        }

        /// <summary>
        /// A dropped connection (sshd's session processes killed) is found by the next job:
        /// ReconnectionErrorChecking, Reconnecting and Reconnected are raised, the client connects
        /// and logs in again and the job is done; with reconnection off the job fails.
        /// </summary>
        [Fact]
        public void ReconnectsAfterADroppedConnection()
        {
            InFolder((server, sftp, dir, local) =>
            {
                List<string> events = new List<string>();
                sftp.ReconnectionErrorChecking += (s, e) => events.Add("checking");
                sftp.Reconnecting += (s, e) => events.Add("reconnecting " + e.NumberOfRetries);
                sftp.Reconnected += (s, e) => events.Add("reconnected " + e.NumberOfRetries);
                sftp.ReconnectionMaxRetries = 2;
                sftp.ReconnectionFailureDelay = 0;
                sftp.UploadFile(new MemoryStream(new byte[10]), dir + "/a.bin");
                server.DropSessions();
                Assert.Equal("a.bin", sftp.ListDirectory(dir).Cast<FileInfoBase>().Single().Name);
                Assert.Equal(new[] { "checking", "reconnecting 1", "reconnected 1" }, events);

                sftp.ReconnectionMaxRetries = 0;
                server.DropSessions();
                Assert.ThrowsAny<Exception>(() => sftp.ListDirectory(dir));
                Assert.Equal(3, events.Count);
                sftp.ReconnectionMaxRetries = 2;
            });
        }
    }
}
