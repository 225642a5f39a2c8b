using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.ComponentPro
{
    /// <summary>
    /// A loopback OpenSSH server for the tests: host keys (RSA and DSA, PEM) and a config in a
    /// temporary folder, sshd started on a free 127.0.0.1 port and stopped on Dispose. Extra
    /// sshd options ("KexAlgorithms=...") narrow what the server offers.
    /// </summary>
    public sealed class SshServerFixture : IDisposable
    {
        public const string User = "sectest";
        public const string Password = "Sec-Test-Pass1";
        public string Host { get { return "127.0.0.1"; } }
        public int Port { get; private set; }
        public string Folder { get; private set; }
        private readonly Process sshd;

        public SshServerFixture() : this(new string[0]) { }

        public SshServerFixture(params string[] options)
        {
            Folder = Path.Combine(Path.GetTempPath(), "sshd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory("/run/sshd");
            foreach (string type in new[] { "rsa", "dsa" })
                Run("ssh-keygen", string.Format("-q -t {0} -m PEM -N \"\" -f {1}", type, HostKeyPath(type)));
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string config = Path.Combine(Folder, "sshd_config");
            File.WriteAllText(config, string.Join("\n",
                "Port " + Port, "ListenAddress 127.0.0.1", "PidFile " + Path.Combine(Folder, "sshd.pid"),
                "HostKey " + HostKeyPath("rsa"), "HostKey " + HostKeyPath("dsa"),
                "HostKeyAlgorithms +ssh-rsa,ssh-dss", "PubkeyAcceptedAlgorithms +ssh-rsa,ssh-dss",
                "KexAlgorithms +diffie-hellman-group14-sha1,diffie-hellman-group1-sha1,diffie-hellman-group-exchange-sha1",
                "PasswordAuthentication yes", "KbdInteractiveAuthentication yes", "UsePAM yes", "StrictModes no",
                "Subsystem sftp internal-sftp", "Banner " + Path.Combine(Folder, "banner"),
                "AuthorizedKeysFile " + Path.Combine(Folder, "authorized_keys"), "") );
            File.WriteAllText(Path.Combine(Folder, "banner"), BannerText + "\n");
            File.WriteAllText(Path.Combine(Folder, "authorized_keys"), "");
            string arguments = "-D -e -f " + config;
            foreach (string option in options)
                arguments += " -o \"" + option + "\"";
            sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", arguments) { UseShellExecute = false, RedirectStandardError = true });
            sshd.ErrorDataReceived += (s, e) => { };
            sshd.BeginErrorReadLine();
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient(Host, Port)) break; }
                catch (SocketException) when (i < 100 && !sshd.HasExited) { Thread.Sleep(50); }
            }
        }

        public const string BannerText = "Test server banner";

        /// <summary>
        /// Makes a client key pair with ssh-keygen (PEM) and lets the test user log in with it;
        /// gives the private key's path.
        /// </summary>
        public string ClientKey(string type, string passphrase = "")
        {
            string path = Path.Combine(Folder, "id_" + type + "_" + Guid.NewGuid().ToString("N"));
            Run("ssh-keygen", string.Format("-q -t {0} -m PEM -N \"{1}\" -f {2}", type, passphrase, path));
            File.AppendAllText(Path.Combine(Folder, "authorized_keys"), File.ReadAllText(path + ".pub"));
            return path;
        }

        public string HostKeyPath(string type)
        {
            return Path.Combine(Folder, "ssh_host_" + type + "_key");
        }

        /// <summary>
        /// The SHA256 fingerprint that ssh-keygen -lf shows for the host key of the given type.
        /// </summary>
        public string Fingerprint(string type)
        {
            return Run("ssh-keygen", "-lf " + HostKeyPath(type) + ".pub").Split(' ')[1];
        }

        /// <summary>
        /// Drops every open session: kills the processes sshd forked for them and theirs (by id),
        /// each stopped first so that none tells the client anything; the server keeps listening.
        /// </summary>
        public void DropSessions(int parent = 0)
        {
            foreach (string pid in Run("pgrep", "-P " + (parent == 0 ? sshd.Id : parent)).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Run("kill", "-STOP " + pid);
                DropSessions(int.Parse(pid));
                Run("kill", "-KILL " + pid);
            }
        }

        internal static string Run(string file, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            if (!sshd.HasExited)
                sshd.Kill();
            sshd.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
