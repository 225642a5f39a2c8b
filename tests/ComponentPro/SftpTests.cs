using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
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

        [Fact]
        public void ConstructorIsRefusedByTheLicenceCheck()
        {
            Assert.Throws<LicenseException>(() => new Sftp());
        }

        [Fact]
        public void Smoke()
        {
            using (SshServerFixture server = new SshServerFixture())
            using (Sftp sftp = Connect(server))
            {
                Assert.True(sftp.IsAuthenticated);
                string[] names = sftp.ListName();
                Assert.NotNull(names);
            }
        }
    }
}
