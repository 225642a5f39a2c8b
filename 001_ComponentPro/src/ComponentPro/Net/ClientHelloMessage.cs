/*
 * Builds and reads the TLS ClientHello handshake body, either parsed from a received buffer or
 * assembled from the client's settings for sending. The parsing constructor accepts both the TLS
 * handshake layout and the older SSLv2 client hello layout, handing the latter to ParseSslV2. Both
 * paths leave version, random, session ID, cipher suite bytes and compression methods in fields.
 * The settings constructor also prepares optional server name and signature algorithm extension
 * data. c_YM gives the exact byte count that c_FEA writes, so a caller sizes the buffer from c_YM
 * before calling c_FEA, and the two must change together.
 */
using System;
using System.Collections;
using System.Text;

using ComponentPro.Net;

namespace ComponentPro.Net
{
   /// <summary>
   /// Represents a TLS ClientHello message.
   /// </summary>
   /// <remarks>
   /// <para>
   /// Client initiates SSL/TLS negotiation by sending a ClientHello message.
   /// </para>
   /// <para>
   /// See also: <see href="http://www.ietf.org/rfc/rfc2246.txt">RFC 2246 Section 7.4.1.2</see>.
   /// </para>
   /// </remarks>
   internal class ClientHelloMessage : c_UAD
   {
      /// <summary>
      /// Cipher suites as a flat byte list, two bytes per suite, high byte first.
      /// </summary>
      private byte[] cipherSuites; // Cipher suites.
      private byte[] compressionMethods; // Compression methods.
      /// <summary>
      /// Both stay null for parsed messages because extensions are not read; when null, the
      /// matching extension is left out of c_FEA and c_YM.
      /// </summary>
      private byte[] signatureAlgorithms;
      private byte[] serverName;
      /// <summary>
      /// Protocol version as a 16-bit value with the major byte high, compared against values such
      /// as 0x0301.
      /// </summary>
      private int version;
      private byte[] random;
      private byte[] sessionId;

      /// <summary>
      /// Parse message from buffer.
      /// </summary>
      public ClientHelloMessage(byte[] buffer, int offset, int length) : base(c_H6C.c_VAD)
      {
         // In the handshake layout this byte is the top byte of the 24-bit length; in the SSLv2
         // layout it is the major version, so a value of 2 or more is read as SSLv2.
         if (buffer[offset + 1] >= 2)
         {
            ParseSslV2(buffer, offset, length);
            return;
         }

         if (length < 37) throw new TlsException(AlertDescription.c_MN, string.Format("Invalid {0} message.", "ClientHello"));
         // Layout from offset: 4-byte header, 2-byte version, 32-byte random at offset + 6, then
         // the session ID length at offset + 38. The 42 in the check is the size with every list
         // empty: 4 + 2 + 32 + 1 + 2 + 1.
         int sessionIdLength = buffer[offset + 38];
         if (sessionIdLength < 0 || sessionIdLength > 32 || length - sessionIdLength - 42 < 0) throw new TlsException(AlertDescription.c_MN, "Message with invalid SessionID.");
         int end = offset + length;
         version = (buffer[offset + 4] << 8) + buffer[offset + 5];
         random = new byte[32];
         Array.Copy(buffer, offset + 6, random, 0, 32);
         offset += 38;
         int count = buffer[offset];
         sessionId = new byte[count];
         offset++;
         if (count > 0)
         {
            Array.Copy(buffer, offset, sessionId, 0, count);
            offset += count;
         }
         // The cipher suite list length is two bytes, big-endian. The check uses >= because at
         // least the one-byte compression count must follow the list.
         count = (buffer[offset] << 8) + buffer[offset + 1];
         if (offset + 2 + count >= end) throw new TlsException(AlertDescription.c_MN, string.Format("Invalid {0} message.", "ClientHello"));
         cipherSuites = new byte[count];
         offset += 2;
         if (count > 0)
         {
            Array.Copy(buffer, offset, cipherSuites, 0, count);
            offset += count;
         }
         // Compression methods may end exactly at end; any bytes after them are not parsed.
         count = buffer[offset];
         if (offset + 1 + count > end) throw new TlsException(AlertDescription.c_MN, string.Format("Invalid {0} message.", "ClientHello"));
         compressionMethods = new byte[count];
         offset++;
         if (count > 0)
         {
            Array.Copy(buffer, offset, compressionMethods, 0, count);
            offset += count;
         }
      }

      /// <summary>
      /// Construct initial message from list of parameters.
      /// </summary>
      public ClientHelloMessage(TlsSslProtocol protocol, TlsCipherSuite suites, byte[] session, int preferredSuite, string hostName)
         : base(c_H6C.c_VAD)
      {
         // The enum value is written on the wire as the version, so it must hold the major byte
         // high and the minor byte low.
         version = (int)protocol;
         DateTime now = DateTime.Now;
         // Bytes 0-3 of random hold the current UTC time as seconds since 1970, big-endian and
         // truncated to 32 bits; the other 28 bytes are filled by c_NTC.c_STC.
         TimeSpan ts = now.ToUniversalTime() - new DateTime(1970, 1, 1);
         long time = (long)ts.TotalSeconds;
         random = new byte[32];
         random[0] = (byte)((time >> 24) & 0xff);
         random[1] = (byte)((time >> 16) & 0xff);
         random[2] = (byte)((time >> 8) & 0xff);
         random[3] = (byte)(time & 0xff);
         c_NTC.c_STC(random, 4, 28);
         // A null session becomes an empty ID, written as a zero length byte.
         if (session == null)
            sessionId = new byte[0];
         else
            sessionId = session;
         ArrayList list = new ArrayList();
         // c_UAD.c_CBD holds pairs: a flag at the even index tested against the suites mask, and
         // the suite code after it. Each matching suite is added high byte first, except the
         // preferred one, which is kept out here so it is not listed twice.
         for (int i = 0; i < c_UAD.c_CBD.Length; i += 2)
         {
            long suiteType = c_UAD.c_CBD[i];
            int suiteCode = (int)c_UAD.c_CBD[i + 1];
            if (suiteCode != preferredSuite && ((long)suites & suiteType) != 0L)
            {
               list.Add((byte)(suiteCode >> 8));
               list.Add((byte)(suiteCode & 0xff));
            }
         }
         // A negative preferredSuite means none. Otherwise it is put first even if suites does not
         // include it; inserting the low byte and then the high byte at 0 leaves high before low,
         // so 0x002F becomes 00 2F at the head.
         if (preferredSuite >= 0)
         {
            list.Insert(0, (byte)(preferredSuite & 0xff));
            list.Insert(0, (byte)(preferredSuite >> 8));
         }
         cipherSuites = (byte[])list.ToArray(typeof(byte));
         compressionMethods = new byte[1] { 0 };
         // Extensions are prepared only for versions 0x0301 and up; signature algorithms need
         // 0x0302 or more.
         if ((int)protocol >= 0x0301)
         {
            if (version >= 0x0302)
               signatureAlgorithms = new byte[10] { 0x06, 0x01, 0x05, 0x01, 0x04, 0x01, 0x02, 0x01, 0x02, 0x02 };
            if (!string.IsNullOrEmpty(hostName))
               serverName = c_A7.c_P7.GetBytes(hostName);
         }
      }

      /// <summary>
      /// Returns message data in a byte array.
      /// </summary>
      public override void c_FEA(byte[] buffer, int offset)
      {
         // base.c_FEA fills the first four bytes, and the body starts at offset + 4. The buffer
         // must hold c_YM bytes from offset. The session ID length is written as one byte.
         base.c_FEA(buffer, offset);
         buffer[offset + 4] = (byte)((version >> 8) & 0xff);
         buffer[offset + 5] = (byte)(version & 0xff);
         offset += 6;
         random.CopyTo(buffer, offset);
         offset += 32;
         buffer[offset] = (byte)sessionId.Length;
         sessionId.CopyTo(buffer, offset + 1);
         offset += 1 + sessionId.Length;
         buffer[offset] = (byte)(cipherSuites.Length >> 8);
         buffer[offset + 1] = (byte)(cipherSuites.Length & 0xff);
         cipherSuites.CopyTo(buffer, offset + 2);
         offset += 2 + cipherSuites.Length;
         buffer[offset] = (byte)compressionMethods.Length;
         compressionMethods.CopyTo(buffer, offset + 1);
         offset += 1 + compressionMethods.Length;
         // The two-byte extensions length is written only when an extension exists. Each extension
         // costs its data plus fixed overhead: 9 for server name (type, extension length, list
         // length, name type, name length) and 6 for signature algorithms. For host "a.b" and the
         // 10 algorithm bytes, len = 12 + 16 = 28.
         if (serverName != null || signatureAlgorithms != null)
         {
            int len = (signatureAlgorithms == null ? 0 : (signatureAlgorithms.Length + 6))
               + (serverName == null ? 0 : (serverName.Length + 9));
            buffer[offset] = (byte)(len >> 8);
            buffer[offset + 1] = (byte)(len & 0xff);
            offset += 2;
         }
         // Extension type 0 with one host_name entry: the extension length is name + 5 and the
         // list length is name + 3, so a 3-byte name gives 8 and 6.
         if (serverName != null)
         {
            int len = serverName.Length;
            buffer[offset] = (byte)0;
            buffer[offset + 1] = (byte)0;
            buffer[offset + 2] = (byte)((len + 5) >> 8);
            buffer[offset + 3] = (byte)((len + 5) & 0xff);
            buffer[offset + 4] = (byte)((len + 3) >> 8);
            buffer[offset + 5] = (byte)((len + 3) & 0xff);
            buffer[offset + 6] = (byte)0; // NameType.host_name
            buffer[offset + 7] = (byte)(len >> 8);
            buffer[offset + 8] = (byte)(len & 0xff);
            serverName.CopyTo(buffer, offset + 9);
            offset += 9 + serverName.Length;
         }
         // Extension type 13; its length is the list plus the list's own 2-byte length prefix.
         if (signatureAlgorithms != null)
         {
            int len = signatureAlgorithms.Length;
            buffer[offset] = (byte)0;
            buffer[offset + 1] = (byte)13;
            buffer[offset + 2] = (byte)((len + 2) >> 8);
            buffer[offset + 3] = (byte)((len + 2) & 0xff);
            buffer[offset + 4] = (byte)(len >> 8);
            buffer[offset + 5] = (byte)(len & 0xff);
            signatureAlgorithms.CopyTo(buffer, offset + 6);
            offset += 6 + signatureAlgorithms.Length;
         }
      }
      #region Code for parsing SSLv2 messages

      /// <summary>
      /// Parse ClientHello from SSLv2 data.
      /// </summary>
      private void ParseSslV2(byte[] buffer, int offset, int length)
      {
         // SSLv2 hello: a type byte, a 2-byte version at offset + 1, then three 2-byte lengths
         // (cipher specs, session ID, challenge) ending at offset + 9, followed by the data in
         // that order. Cipher specs are 3 bytes each, so csLen must be a multiple of 3.
         if (length < 9) throw new TlsException(AlertDescription.c_MN, string.Format("Invalid {0} message.", "ClientHello"));
         version = (buffer[offset + 1] << 8) + buffer[offset + 2];
         int csLen = (buffer[offset + 3] << 8) + buffer[offset + 4];
         int sLen = (buffer[offset + 5] << 8) + buffer[offset + 6];
         int len = (buffer[offset + 7] << 8) + buffer[offset + 8];
         if (csLen % 3 != 0 || 9 + csLen + sLen + len > length)
            throw new TlsException(AlertDescription.c_MN, string.Format("Invalid {0} message.", "ClientHello"));
         ArrayList arr = new ArrayList();
         int pos = offset + 9;
         // Only specs whose first byte is 0 are kept, as their last two bytes, giving the same
         // two-byte codes as the TLS layout; other specs are dropped.
         for (int i = 0; i < csLen; i += 3)
         {
            if (buffer[pos] == 0)
            { // We are interested only in SSLv3/TLS options for now.
               arr.Add(buffer[pos + 1]);
               arr.Add(buffer[pos + 2]);
            }
            pos += 3;
         }
         cipherSuites = (byte[])arr.ToArray(typeof(byte));
         sessionId = new byte[sLen];
         Array.Copy(buffer, pos, sessionId, 0, sLen);
         pos += sLen;
         random = new byte[32];
         // The challenge is right-aligned into the 32-byte random: a 16-byte challenge lands in
         // random[16..31] with zeros before it, and one longer than 32 keeps only its last 32
         // bytes.
         if (len > 0)
         {
            if (len <= 32)
               Array.Copy(buffer, pos, random, 32 - len, len);
            else
               Array.Copy(buffer, pos + len - 32, random, 0, 32);
         }
         pos += len;
         // No compression list is read from this layout, so it is left empty.
         compressionMethods = new byte[0];
      }
      #endregion // Code for parsing SSLv2 messages

      /// <summary>
      /// Used cipher suites.
      /// </summary>
      public byte[] CipherSuites
      {
         // Returns the stored array itself, so changes made by the caller affect the message.
         get
         {
            return cipherSuites;
         }
      }

      /// <summary>
      /// Compression methods.
      /// </summary>
      public byte[] CompressionMethods
      {
         get
         {
            return compressionMethods;
         }
      }

      /// <summary>
      /// Computes size of the data returned by <see cref="c_FEA"/>.
      /// </summary>
      /// <returns>Size of the produced data.</returns>
      public override int c_YM
      {
         get
         {
            // 42 is the fixed part: 4-byte header, version, 32-byte random and the three list
            // length fields (1 + 2 + 1). The extras mirror c_FEA: 2 for the extensions length,
            // then 6 and 9 per extension. Example: empty session, two suites, one method and no
            // extensions give 42 + 0 + 4 + 1 = 47.
            return 42
               + sessionId.Length
               + cipherSuites.Length
               + compressionMethods.Length
               + ((signatureAlgorithms != null || serverName != null) ? 2 : 0)
               + (signatureAlgorithms == null ? 0 : (signatureAlgorithms.Length + 6))
               + (serverName == null ? 0 : (serverName.Length + 9));
         }
      }
      /// <summary>
      /// Indicates most recent protocol version that the client supports.
      /// </summary>
      public int Version
      {
         get
         {
            return version;
         }
      }

      /// <summary>
      /// Gets 32 random bytes sent to server.
      /// </summary>
      public byte[] Random
      {
         get
         {
            return random;
         }
      }

      /// <summary>
      /// Empty, not null, when no session ID was given or received.
      /// </summary>
      public byte[] SessionId
      {
         get
         {
            return sessionId;
         }
      }
   } // ClientHelloMessage

} // ComponentPro.Net
