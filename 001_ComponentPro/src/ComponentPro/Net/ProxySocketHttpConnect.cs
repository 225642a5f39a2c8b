using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ComponentPro.Security.Authentication;

namespace ComponentPro.Net
{
    /// <summary>
    /// HTTP CONNECT tunnel, with Basic, Digest or NTLM proxy authentication when a user name is set.
    /// </summary>
    internal class ProxySocketHttpConnect : ProxySocketTunnel
    {
        private delegate byte[] AuthenticationStep(byte[] token, out bool completed);

        protected override IPEndPoint Bind(string host, IPAddress remoteAddress, int port)
        {
            // An HTTP CONNECT proxy cannot listen on the client's behalf, so binding through it
            // always fails with ProtocolError.
            throw new ProxySocketException(Messages.HttpUnsupported, ProxySocketExceptionStatus.ProtocolError);
        }

        protected override void ReadAcceptReply()
        {
            throw new ProxySocketException(Messages.HttpUnsupported, ProxySocketExceptionStatus.ProtocolError);
        }

        protected override void Negotiate(string host, IPAddress remoteAddress, int port)
        {
            string target;
            if (host != null)
                target = host;
            else if (remoteAddress.AddressFamily == AddressFamily.InterNetworkV6)
                target = "[" + remoteAddress + "]";
            else
                target = remoteAddress.ToString();
            target += ":" + port.ToString(CultureInfo.InvariantCulture);

            string userName = Proxy.UserName;
            bool withCredentials = !string.IsNullOrEmpty(userName);
            ProxyHttpConnectAuthMethod method = Proxy.AuthenticationMethod;
            // A null password is treated as empty.
            string password = Proxy.Password ?? string.Empty;

            string authorization = null;
            AuthenticationStep ntlm = null;
            SspiAuthentication sspi = null;
            // Basic credentials go in the first request. Digest cannot be computed before the
            // challenge arrives, so Digest starts with no authorization header.
            if (withCredentials && method == ProxyHttpConnectAuthMethod.Basic)
            {
                authorization = "Basic " + Convert.ToBase64String(Proxy.Encoding.GetBytes(userName + ":" + password));
            }
            else if (withCredentials && method == ProxyHttpConnectAuthMethod.Ntlm)
            {
                // Managed NTLM where Mono.Security is there; SSPI on Windows otherwise.
                NtlmAuth managed = NtlmAuth.Create(userName, password, Proxy.Domain);
                if (managed != null)
                    ntlm = managed.Authenticate;
                else
                    ntlm = (sspi = new SspiAuthentication("NTLM", userName, password, Proxy.Domain, Proxy.Server)).Authenticate;
                bool completed;
                // Calling the step with no token gives the first NTLM message, which is sent with
                // the first CONNECT.
                authorization = "NTLM " + Convert.ToBase64String(ntlm(null, out completed));
            }
            try
            {
                Exchange(target, userName, password, method, withCredentials, authorization, ntlm);
            }
            finally
            {
                // The SSPI context is released even when the exchange throws.
                if (sspi != null)
                    sspi.Dispose();
            }
        }

        private void Exchange(string target, string userName, string password, ProxyHttpConnectAuthMethod method,
            bool withCredentials, string authorization, AuthenticationStep ntlm)
        {
            // The first answer may be the challenge of Digest or NTLM; the second must let the
            // tunnel through.
            for (int round = 0; ; round++)
            {
                StringBuilder request = new StringBuilder();
                request.Append("CONNECT ").Append(target).Append(" HTTP/1.1\r\n");
                request.Append("Host: ").Append(target).Append("\r\n");
                request.Append("Proxy-Connection: Keep-Alive\r\n");
                if (authorization != null)
                    request.Append("Proxy-Authorization: ").Append(authorization).Append("\r\n");
                request.Append("\r\n");
                SendBytes(Encoding.ASCII.GetBytes(request.ToString()));

                string reason;
                Dictionary<string, List<string>> headers;
                int status = ReadResponse(out reason, out headers);
                // Any 2xx status opens the tunnel. Nothing after the header block is read, so the
                // following bytes belong to the tunnel.
                if (status >= 200 && status < 300)
                    return;

                string challenge = null;
                // Basic is never retried, because its credentials were already sent. A 407 without
                // the expected scheme also ends the attempt.
                if (status == 407 && withCredentials && round == 0 && method != ProxyHttpConnectAuthMethod.Basic)
                    challenge = FindChallenge(headers, method == ProxyHttpConnectAuthMethod.Ntlm ? "NTLM" : "Digest");
                if (challenge == null)
                    throw new ProxySocketException(string.Format(Messages.HttpResponseErrorFormat, reason, status),
                        ProxySocketExceptionStatus.ProtocolError, status, null);

                // The challenge is answered on the same connection unless the proxy closes it.
                SkipBody(headers);
                if (HasValue(headers, "connection", "close") || HasValue(headers, "proxy-connection", "close"))
                    ConnectToProxy();

                if (ntlm != null)
                {
                    bool completed;
                    authorization = "NTLM " + Convert.ToBase64String(ntlm(Convert.FromBase64String(challenge), out completed));
                }
                else
                {
                    authorization = GetDigestAuthorization(challenge, target, userName, password);
                }
            }
        }

        /// <summary>
        /// Reads the status line and headers; returns the status code.
        /// </summary>
        private int ReadResponse(out string reason, out Dictionary<string, List<string>> headers)
        {
            MemoryStream buffer = new MemoryStream();
            while (true)
            {
                // One byte is read at a time so nothing past the blank line is consumed. Those
                // bytes are the body or the tunnel's data.
                buffer.WriteByte(ReceiveBytes(1)[0]);
                long n = buffer.Length;
                byte[] data = buffer.GetBuffer();
                if (n >= 4 && data[n - 4] == '\r' && data[n - 3] == '\n' && data[n - 2] == '\r' && data[n - 1] == '\n')
                    break;
                // A header block over 64 KiB is rejected as an invalid response.
                if (n > 65536)
                    throw new ProxySocketException(Messages.InvalidHttpResponse, ProxySocketExceptionStatus.InvalidResponse);
            }

            // RemoveEmptyEntries drops the empty lines of the closing CRLFCRLF.
            string[] lines = Proxy.Encoding.GetString(buffer.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Match statusLine = Regex.Match(lines[0], @"^HTTP/\d+\.\d+\s+(\d{3})\s*(.*)$");
            if (!statusLine.Success)
                throw new ProxySocketException(Messages.InvalidHttpResponse, ProxySocketExceptionStatus.InvalidResponse);

            headers = new Dictionary<string, List<string>>();
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon <= 0)
                    continue;
                // Header names are lowercased. Repeated headers collect their values in arrival
                // order.
                string name = lines[i].Substring(0, colon).Trim().ToLowerInvariant();
                List<string> values;
                if (!headers.TryGetValue(name, out values))
                    headers[name] = values = new List<string>();
                values.Add(lines[i].Substring(colon + 1).Trim());
            }
            reason = statusLine.Groups[2].Value;
            return int.Parse(statusLine.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        private void SkipBody(Dictionary<string, List<string>> headers)
        {
            List<string> values;
            int length;
            // A missing, unparsable or zero Content-Length means no body is read.
            if (headers.TryGetValue("content-length", out values) && int.TryParse(values[0], out length) && length > 0)
                ReceiveBytes(length);
        }

        private static bool HasValue(Dictionary<string, List<string>> headers, string name, string value)
        {
            List<string> values;
            return headers.TryGetValue(name, out values) && values.Exists(v => v.Equals(value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The parameters of the scheme's Proxy-Authenticate header, or null when the proxy does not offer it.
        /// </summary>
        private static string FindChallenge(Dictionary<string, List<string>> headers, string scheme)
        {
            List<string> values;
            if (!headers.TryGetValue("proxy-authenticate", out values))
                return null;
            foreach (string value in values)
            {
                // A bare scheme gives an empty string, not null, so the scheme still counts as
                // offered.
                if (value.Equals(scheme, StringComparison.OrdinalIgnoreCase))
                    return string.Empty;
                if (value.StartsWith(scheme + " ", StringComparison.OrdinalIgnoreCase))
                    return value.Substring(scheme.Length + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// The Digest answer (RFC 2617) to the challenge for the CONNECT of target.
        /// </summary>
        private string GetDigestAuthorization(string challenge, string target, string userName, string password)
        {
            Dictionary<string, string> p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Parameters may be quoted or bare, and names ignore case. A repeated name keeps its
            // last value.
            foreach (Match m in Regex.Matches(challenge, @"(\w+)\s*=\s*(?:""([^""]*)""|([^,\s]*))"))
                p[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;

            string realm, nonce, qop, opaque, algorithm;
            p.TryGetValue("realm", out realm);
            p.TryGetValue("nonce", out nonce);
            p.TryGetValue("opaque", out opaque);
            p.TryGetValue("algorithm", out algorithm);
            // qop=auth is used only when "auth" is among the offered values. Otherwise the form
            // without qop is sent.
            bool qopAuth = p.TryGetValue("qop", out qop) && Array.Exists(qop.Split(','), q => q.Trim() == "auth");
            string cnonce = Guid.NewGuid().ToString("N");
            // Each challenge is answered only once, so the nonce count is always 1.
            const string nc = "00000001";

            string ha1 = Md5Hex(userName + ":" + realm + ":" + password);
            if (string.Equals(algorithm, "MD5-sess", StringComparison.OrdinalIgnoreCase))
                ha1 = Md5Hex(ha1 + ":" + nonce + ":" + cnonce);
            // For CONNECT, the digest URI is the host:port target, the same string that is sent as
            // uri.
            string ha2 = Md5Hex("CONNECT:" + target);
            string response = qopAuth
                ? Md5Hex(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + ha2)
                : Md5Hex(ha1 + ":" + nonce + ":" + ha2);

            StringBuilder header = new StringBuilder();
            header.AppendFormat("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"",
                userName, realm, nonce, target, response);
            if (qopAuth)
                header.AppendFormat(", qop=auth, nc={0}, cnonce=\"{1}\"", nc, cnonce);
            if (opaque != null)
                header.AppendFormat(", opaque=\"{0}\"", opaque);
            if (algorithm != null)
                header.AppendFormat(", algorithm={0}", algorithm);
            return header.ToString();
        }

        private string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The text is hashed in the proxy's encoding and written as 32 lowercase hex
                // digits.
                byte[] hash = md5.ComputeHash(Proxy.Encoding.GetBytes(text));
                StringBuilder hex = new StringBuilder(32);
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                return hex.ToString();
            }
        }
    }
}
