using System;
using System.IO;
using FenvaTra;
using Xunit;

namespace Tests.ComponentPro
{
    /// <summary>
    /// The UploadManifests control against the loopback sshd in test mode (TestHost "host:port"),
    /// with an Sftp made past the licence check; the files go to the test user's home.
    /// </summary>
    public class UploadManifestsTests
    {
        /// <summary>
        /// The loopback server shares this machine, so remote files are checked and removed through
        /// the local path of the user's home.
        /// </summary>
        private static readonly string Home = "/home/" + SshServerFixture.User + "/";

        /// <summary>
        /// Each run gets a fresh local folder. The server is disposed before the folder is deleted,
        /// and the folder goes even when the job throws.
        /// </summary>
        private static void Run(Action<SshServerFixture, UploadManifests, string> job)
        {
            string local = Path.Combine(Path.GetTempPath(), "um-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            try
            {
                // NewSftp supplies the Sftp the control uses; without it the control builds its
                // own, which the last test shows failing.
                using (SshServerFixture server = new SshServerFixture())
                    job(server, new UploadManifests { NewSftp = SftpTests.NewSftp, IsTest = true, TestHost = server.Host + ":" + server.Port,
                        Username = SshServerFixture.User, Password = SshServerFixture.Password, LocalDirectory = local }, local);
            }
            finally
            {
                Directory.Delete(local, true);
            }
        }

        [Fact]
        public void UploadsOneFile()
        {
            Run((server, control, local) =>
            {
                // A random remote name keeps runs from colliding in the shared home folder.
                string remote = "um-" + Guid.NewGuid().ToString("N") + ".txt";
                File.WriteAllText(Path.Combine(local, "manifest.txt"), "manifest");
                control.LocalFilename = "manifest.txt";
                control.RemoteFilename = remote;
                try
                {
                    Assert.True(control.UploadFile(), control.Error);
                    Assert.False(control.HasError);
                    Assert.Equal("manifest", File.ReadAllText(Home + remote));
                    // Each list entry ends with Environment.NewLine.
                    Assert.Equal("manifest.txt" + Environment.NewLine, control.UploadedFileList);
                    Assert.Equal("Success: 1 of 1 file(s) uploaded.", control.UploadResult);
                    Assert.Contains("TEST MODE ENABLED.", control.TransactionLog);
                }
                finally
                {
                    File.Delete(Home + remote);
                }
            });
        }

        /// <summary>
        /// Of the user's three files (the name holds the Username) the middle one fails, since a
        /// folder of its name stands on the server; the other file is left alone. FailOnAnyError
        /// stops at the failure, else the third goes up too.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UploadsTheUsersFiles(bool failOnAnyError)
        {
            Run((server, control, local) =>
            {
                string id = Guid.NewGuid().ToString("N");
                string[] names = { "a-SECTEST-" + id, "b-sectest-" + id, "c-sectest-" + id };
                foreach (string name in names)
                    File.WriteAllText(Path.Combine(local, name), name);
                // This name lacks the user's name, so it is never uploaded.
                File.WriteAllText(Path.Combine(local, "other-" + id), "other");
                // A folder of this name on the server makes that file's upload fail.
                Directory.CreateDirectory(Home + names[1]);
                control.FailOnAnyError = failOnAnyError;
                try
                {
                    // The return value counts uploaded files: 1 when stopping at the failure, 2
                    // otherwise.
                    Assert.Equal(failOnAnyError ? 1 : 2, control.UploadAllFiles());
                    Assert.True(control.HasError);
                    Assert.Equal(names[0] + Environment.NewLine + (failOnAnyError ? "" : names[2] + Environment.NewLine), control.UploadedFileList);
                    Assert.Equal(names[1] + Environment.NewLine, control.ErrorFileList);
                    Assert.StartsWith("An error has occured in FenvaTra.UploadManifests.UploadAllFiles: " + names[1] + ": ", control.Error);
                    Assert.Equal(names[0], File.ReadAllText(Home + names[0]));
                    Assert.Equal(!failOnAnyError, File.Exists(Home + names[2]));
                    Assert.False(File.Exists(Home + "other-" + id));
                    Assert.Equal("Failed: " + (failOnAnyError ? 1 : 2) + " of 3 file(s) uploaded.", control.UploadResult);
                }
                finally
                {
                    File.Delete(Home + names[0]);
                    Directory.Delete(Home + names[1]);
                    // File.Delete does not throw when the file is absent, which covers the stopped
                    // case.
                    File.Delete(Home + names[2]);
                }
            });
        }

        [Fact]
        public void WrongPasswordIsReported()
        {
            Run((server, control, local) =>
            {
                File.WriteAllText(Path.Combine(local, "manifest.txt"), "manifest");
                control.LocalFilename = control.RemoteFilename = "manifest.txt";
                control.Password = "Wrong-Pass-9";
                // A failed login uploads nothing and leaves UploadedFileList as an empty string.
                Assert.False(control.UploadFile());
                Assert.True(control.HasError);
                Assert.False(control.HasPasswordChanged);
                Assert.StartsWith("An error has occured in FenvaTra.UploadManifests.UploadFile: ", control.Error);
                Assert.Equal("", control.UploadedFileList);
                Assert.False(File.Exists(Home + "manifest.txt"));
            });
        }

        /// <summary>
        /// The control's own Sftp stops at the licence check before it connects.
        /// </summary>
        [Fact]
        public void OwnSftpIsRefusedByTheLicenceCheck()
        {
            // No NewSftp is set, so the failure comes before any connect and port 1 is never
            // tried; the result still counts the 1 requested file.
            UploadManifests control = new UploadManifests { IsTest = true, TestHost = "127.0.0.1:1", Username = "u", Password = "p", LocalFilename = "f" };
            Assert.False(control.UploadFile());
            Assert.True(control.HasError);
            Assert.Equal("An error has occured in FenvaTra.UploadManifests.UploadFile: The Sftp component is not licensed: the maker's licensing is not available.", control.Error);
            Assert.Equal("Failed: 0 of 1 file(s) uploaded.", control.UploadResult);
        }
    }
}
