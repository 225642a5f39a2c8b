using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ComponentPro.Net;
using Xunit;

/// <summary>
/// Starts on free loopback ports, with configs written under a temp folder: an echo listener, dante
/// (SOCKS4/5, user name method against the system users), `ssh -D` through a loopback sshd (SOCKS4A)
/// and squid (HTTP CONNECT with Basic, Digest and NTLM through ntlm_fake_auth, behind stubs/ntlm_fake_auth_fixed.py).
/// </summary>
public class ProxyFixture : IDisposable
{
    public const string User = "sectest", Password = "Sec-Test-Pass1";
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "s13proxy" + Guid.NewGuid().ToString("N"));
    public readonly int EchoPort, DantePort, SshSocksPort, SquidPort;
    readonly TcpListener _echo;
    readonly List<Process> _processes = new List<Process>();

    public ProxyFixture()
    {
        Directory.CreateDirectory(Dir);
        Run("chmod", "777 " + Dir);
        _echo = new TcpListener(IPAddress.Loopback, 0);
        _echo.Start();
        EchoPort = ((IPEndPoint)_echo.LocalEndpoint).Port;
        new Thread(EchoLoop) { IsBackground = true }.Start();

        DantePort = FreePort();
        Write("danted.conf", "logoutput: {0}/danted.log\ninternal: 127.0.0.1 port = " + DantePort + "\nexternal: 127.0.0.1\n" +
            "clientmethod: none\nsocksmethod: username none\nuser.privileged: root\nuser.unprivileged: nobody\n" +
            "client pass { from: 127.0.0.0/8 to: 0.0.0.0/0 }\nsocks pass { from: 127.0.0.0/8 to: 0.0.0.0/0 }\n");
        Start("/usr/sbin/danted", "-N 1 -f {0}/danted.conf -p {0}/danted.pid");

        int sshdPort = FreePort();
        SshSocksPort = FreePort();
        Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + Dir + "/hostkey");
        Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + Dir + "/userkey");
        File.Copy(Dir + "/userkey.pub", Dir + "/authorized_keys");
        Directory.CreateDirectory("/run/sshd");
        Write("sshd_config", "ListenAddress 127.0.0.1\nPort " + sshdPort + "\nHostKey {0}/hostkey\nAuthorizedKeysFile {0}/authorized_keys\n" +
            "StrictModes no\nUsePAM no\nPidFile {0}/sshd.pid\nAllowTcpForwarding yes\n");
        Start("/usr/sbin/sshd", "-D -e -f {0}/sshd_config");
        WaitForPort(sshdPort);
        Start("ssh", "-N -D 127.0.0.1:" + SshSocksPort + " -i {0}/userkey -o BatchMode=yes -o StrictHostKeyChecking=no " +
            "-o UserKnownHostsFile=/dev/null -p " + sshdPort + " " + User + "@127.0.0.1");

        SquidPort = FreePort();
        Write("basic_passwd", User + ":" + Run("openssl", "passwd -apr1 " + Password).Trim() + "\n");
        Write("digest_passwd", User + ":" + Password + "\n");
        string stubs = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs/ntlm_fake_auth_fixed.py")))
            stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
        File.Copy(Path.Combine(stubs, "stubs/ntlm_fake_auth_fixed.py"), Dir + "/ntlm_fake_auth_fixed.py");
        Write("squid.conf", "http_port 127.0.0.1:" + SquidPort + "\npid_filename {0}/squid.pid\ncache_log {0}/cache.log\n" +
            "access_log {0}/access.log\ncoredump_dir {0}\ncache deny all\npinger_enable off\n" +
            "auth_param basic program /usr/lib/squid/basic_ncsa_auth {0}/basic_passwd\n" +
            "auth_param digest program /usr/lib/squid/digest_file_auth {0}/digest_passwd\nauth_param digest realm proxytest\n" +
            "auth_param ntlm program /usr/bin/python3 {0}/ntlm_fake_auth_fixed.py\n" +
            "acl authenticated proxy_auth REQUIRED\nhttp_access allow authenticated\nhttp_access deny all\n");
        Start("/usr/sbin/squid", "-N -f {0}/squid.conf");
        WaitForPort(DantePort);
        WaitForPort(SshSocksPort);
        WaitForPort(SquidPort);
    }

    void EchoLoop()
    {
        while (true)
        {
            Socket client;
            try { client = _echo.AcceptSocket(); }
            catch (Exception) { return; }
            new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                int n;
                try { while ((n = client.Receive(buffer)) > 0) client.Send(buffer, n, SocketFlags.None); }
                catch (SocketException) { }
                client.Close();
            }) { IsBackground = true }.Start();
        }
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static void WaitForPort(int port)
    {
        for (int i = 0; ; i++)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return; } }
            catch (SocketException) { if (i > 100) throw; Thread.Sleep(200); }
        }
    }

    void Write(string name, string text)
    {
        File.WriteAllText(Path.Combine(Dir, name), text.Replace("{0}", Dir));
    }

    string Run(string file, string args)
    {
        var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    void Start(string file, string args)
    {
        var info = new ProcessStartInfo(file, args.Replace("{0}", Dir)) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
        var p = Process.Start(info);
        p.ErrorDataReceived += delegate { };
        p.OutputDataReceived += delegate { };
        p.BeginErrorReadLine();
        p.BeginOutputReadLine();
        _processes.Add(p);
    }

    public string AccessLog
    {
        get { return File.ReadAllText(Path.Combine(Dir, "access.log")); }
    }

    public void Dispose()
    {
        _processes.Reverse();
        foreach (var p in _processes)
        {
            try { if (!p.HasExited) { p.Kill(); p.WaitForExit(5000); } } catch (InvalidOperationException) { }
        }
        _echo.Stop();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

public class ProxyTests : IClassFixture<ProxyFixture>
{
    readonly ProxyFixture _f;

    public ProxyTests(ProxyFixture f)
    {
        _f = f;
    }

    static void AssertEchoes(ProxyClient client)
    {
        NetworkStream stream = client.GetStream();
        byte[] sent = Encoding.ASCII.GetBytes("through the proxy");
        stream.Write(sent, 0, sent.Length);
        byte[] received = new byte[sent.Length];
        for (int n = 0; n < received.Length; )
            n += stream.Read(received, n, received.Length - n);
        Assert.Equal(sent, received);
    }

    int PortOf(ProxyType type, bool ssh)
    {
        return type == ProxyType.HttpConnect ? _f.SquidPort : ssh ? _f.SshSocksPort : _f.DantePort;
    }

    [Theory]
    [InlineData(ProxyType.None, ProxyHttpConnectAuthMethod.Basic, false, false, "127.0.0.1")]
    [InlineData(ProxyType.Socks4, ProxyHttpConnectAuthMethod.Basic, false, false, "localhost")]
    [InlineData(ProxyType.Socks4A, ProxyHttpConnectAuthMethod.Basic, true, false, "localhost")]
    [InlineData(ProxyType.Socks5, ProxyHttpConnectAuthMethod.Basic, false, false, "localhost")]
    [InlineData(ProxyType.Socks5, ProxyHttpConnectAuthMethod.Basic, false, true, "127.0.0.1")]
    [InlineData(ProxyType.Socks5, ProxyHttpConnectAuthMethod.Basic, true, false, "127.0.0.1")]
    [InlineData(ProxyType.HttpConnect, ProxyHttpConnectAuthMethod.Basic, false, true, "127.0.0.1")]
    [InlineData(ProxyType.HttpConnect, ProxyHttpConnectAuthMethod.Digest, false, true, "localhost")]
    public void ConnectsThroughEachProxyType(ProxyType type, ProxyHttpConnectAuthMethod method, bool ssh, bool credentials, string host)
    {
        using (var client = new ProxyClient(type, method, "127.0.0.1", PortOf(type, ssh),
            credentials ? ProxyFixture.User : null, credentials ? ProxyFixture.Password : null, null))
        {
            client.Connect(host, _f.EchoPort);
            AssertEchoes(client);
        }
    }

    [Theory]
    [InlineData(ProxyType.Socks4)]
    [InlineData(ProxyType.Socks5)]
    public void ListensAndAcceptsThroughSocksProxy(ProxyType type)
    {
        var proxy = new WebProxyEx(type, "127.0.0.1", _f.DantePort);
        var control = new ProxySocket(proxy);
        control.Connect("127.0.0.1", _f.EchoPort);
        var listener = new ProxySocket(proxy);
        var bound = (IPEndPoint)listener.Listen(control);
        using (var peer = new TcpClient())
        {
            peer.Connect(bound);
            ISocket accepted = listener.Accept();
            // The accepted connection outlives the listener.
            listener.Close();
            // The accepted data comes through the proxy's connection.
            Assert.Equal(_f.DantePort, ((IPEndPoint)accepted.RemoteEndPoint).Port);
            peer.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
            byte[] received = new byte[3];
            for (int n = 0; n < 3; )
                n += accepted.Receive(received, n, 3 - n, SocketFlags.None);
            Assert.Equal(new byte[] { 1, 2, 3 }, received);
            accepted.Close();
        }
        control.Close();
    }

    [Fact]
    public void NtlmHandshakeThroughSquid()
    {
        // ntlm_fake_auth takes any password but runs the whole Type 1/2/3 exchange; squid logs the
        // user the Type 3 message names.
        using (var client = new ProxyClient(ProxyType.HttpConnect, ProxyHttpConnectAuthMethod.Ntlm, "127.0.0.1", _f.SquidPort,
            "ntlmuser", "any", "TESTDOM"))
        {
            client.Connect("127.0.0.1", _f.EchoPort);
            AssertEchoes(client);
        }
        Thread.Sleep(500);
        Assert.Contains("ntlmuser", _f.AccessLog, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public void WrongProxyPasswordIsRefused()
    {
        var socks = new ProxyClient(ProxyType.Socks5, ProxyHttpConnectAuthMethod.Basic, "127.0.0.1", _f.DantePort,
            ProxyFixture.User, "wrong", null);
        var e = Assert.Throws<ProxySocketException>(() => socks.Connect("127.0.0.1", _f.EchoPort));
        Assert.Equal(ProxySocketExceptionStatus.ProtocolError, e.Status);
        Assert.Equal("Authentication failed.", e.Message);

        // The asynchronous call reports the same refusal through its completion callback.
        var http = new ProxyClient(ProxyType.HttpConnect, ProxyHttpConnectAuthMethod.Basic, "127.0.0.1", _f.SquidPort,
            ProxyFixture.User, "wrong", null);
        AsyncCompletedEventArgs completed = null;
        var done = new ManualResetEvent(false);
        http.ConnectAsync("127.0.0.1", _f.EchoPort, (s, args) => { completed = args; done.Set(); }, null);
        Assert.True(done.WaitOne(20000));
        var httpError = Assert.IsType<ProxySocketException>(completed.Error);
        Assert.Equal(ProxySocketExceptionStatus.ProtocolError, httpError.Status);
        Assert.Equal(407, httpError.ErrorCode);
        Assert.False(http.Connected);
    }
}
