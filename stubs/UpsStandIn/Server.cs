// Stand-in for the UPS web services (Track, FreightRate, Registration at onlinetools.ups.com and
// wwwcie.ups.com), which can't be had here. Clients reach it through the ordinary proxy setting
// http_proxy=http://127.0.0.1:PORT: it answers CONNECT, speaks TLS 1.2 with a certificate for the UPS
// hosts signed by the test CA that .ci/setup makes, and answers the SOAP requests from their content
// and from shipments.xml (see Operations.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace UpsStandIn
{
    /// <summary>The stand-in server: HTTP/1.1 (plain or after CONNECT over TLS) on 127.0.0.1.</summary>
    public partial class Server
    {
        private readonly XmlDocument data = new XmlDocument();
        private readonly HashSet<string> registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private TcpListener listener;
        private X509Certificate2 certificate;

        /// <summary>Where the messages of each exchange are written; null writes nothing.</summary>
        public TextWriter Log { get; set; }

        /// <summary>Loads the data file (default: shipments.xml beside this assembly).</summary>
        public Server(string dataFile = null)
        {
            data.Load(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "shipments.xml"));
            foreach (XmlElement user in data.DocumentElement.SelectNodes("RegisteredUsername")) registered.Add(user.InnerText.Trim());
        }

        /// <summary>The folder with the CA and server.pfx: $UPS_STANDIN_CA_DIR or /var/lib/security-ups-ca.</summary>
        public static string CaFolder
        {
            get { return Environment.GetEnvironmentVariable("UPS_STANDIN_CA_DIR") ?? "/var/lib/security-ups-ca"; }
        }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener?.Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                try
                {
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        if (line.Length == 0) continue;
                        string[] parts = line.Split(' ');
                        Dictionary<string, string> headers = ReadHeaders(stream);
                        if (parts[0] == "CONNECT")
                        {
                            Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                            SslStream tls = new SslStream(stream, false);
                            tls.AuthenticateAsServer(Certificate(), false, SslProtocols.Tls12, false);
                            stream = tls;
                            continue;
                        }
                        string value;
                        if (headers.TryGetValue("expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        {
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        }
                        byte[] body = ReadBody(stream, headers);
                        string path = parts.Length > 1 ? parts[1] : "/";
                        if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).AbsolutePath;
                        int status;
                        string reply = parts[0] == "POST" ? Handle(path, Encoding.UTF8.GetString(body), out status) : Text("Only POST is served.", 405, out status);
                        bool close = headers.TryGetValue("connection", out value) && value.Equals("close", StringComparison.OrdinalIgnoreCase);
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        Write(stream, "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 500 ? " Internal Server Error" : " Error")
                            + "\r\nContent-Type: " + (status == 200 || status == 500 ? "text/xml" : "text/plain") + "; charset=utf-8\r\nContent-Length: "
                            + bytes.Length + "\r\nConnection: " + (close ? "close" : "keep-alive") + "\r\n\r\n");
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                        if (close) break;
                    }
                }
                catch (IOException) { }
                catch (AuthenticationException) { }
                catch (ObjectDisposedException) { }
            }
        }

        private X509Certificate2 Certificate()
        {
            lock (registered)
            {
                return certificate ?? (certificate = new X509Certificate2(Path.Combine(CaFolder, "server.pfx"), ""));
            }
        }

        private static string Text(string message, int code, out int status)
        {
            status = code;
            return message;
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>Reads one CRLF-ended line; null at the end of the stream.</summary>
        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0) return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
                if (b != '\r') bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static Dictionary<string, string> ReadHeaders(Stream stream)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        /// <summary>Reads a Content-Length or chunked body.</summary>
        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            string value;
            var body = new MemoryStream();
            if (headers.TryGetValue("transfer-encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                {
                    ReadExactly(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream))) { }
            }
            else if (headers.TryGetValue("content-length", out value))
            {
                ReadExactly(stream, body, int.Parse(value));
            }
            return body.ToArray();
        }

        private static void ReadExactly(Stream stream, MemoryStream into, int count)
        {
            byte[] buffer = new byte[8192];
            while (count > 0)
            {
                int read = stream.Read(buffer, 0, Math.Min(count, buffer.Length));
                if (read <= 0) throw new IOException("The connection closed inside a request body.");
                into.Write(buffer, 0, read);
                count -= read;
            }
        }
    }
}
