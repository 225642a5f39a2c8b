/*
 * Builds and parses the key-exchange body of a TLS ClientKeyExchange handshake message. On the
 * sending side, a constructor creates the 48-byte pre-master secret, Encrypt wraps it with a key,
 * and SetExchangeKeys stores the result, which c_FEA then writes and c_YM sizes. On the receiving
 * side, the byte-array constructor copies the body, and Decrypt strips the framing through
 * GetExchangeKeys and recovers the secret. For protocol version 768 (SSL 3.0) the keys are stored
 * bare; any other version adds a two-byte big-endian length prefix. exchangeKeys must be set
 * before c_FEA or c_YM is used.
 */
using System;
using System.Collections.Generic;
using ComponentPro.Net;

namespace ComponentPro.Net
{
   /// <summary>
   /// Represents a TLS ClientKeyExchange message.
   /// </summary>
   internal class ClientKeyExchangeMessage : c_G6C
   {
      /// <summary>
      /// Holds the keys exactly as they go on the wire, including the length prefix when the
      /// version is not 768.
      /// </summary>
      private byte[] exchangeKeys; // Exchange keys.
      private int version;
      private byte[] preMasterSecret;

      /// <summary>
      /// Construct RSA message.
      /// </summary>
      /// <param name="protocolVersion">protocol version</param>
      public ClientKeyExchangeMessage(int protocolVersion) :
         base(c_H6C.c_QBD)
      {
         version = protocolVersion;
         // The first two bytes carry the offered version, and c_NTC.c_STC fills the remaining 46
         // bytes starting at offset 2.
         preMasterSecret = new byte[48];
         c_NTC.c_STC(preMasterSecret, 2, 46);
         // The version is stored big-endian, so 769 gives the bytes 0x03 and 0x01.
         preMasterSecret[0] = (byte)((protocolVersion >> 8) & 0xff);
         preMasterSecret[1] = (byte)(protocolVersion & 0xff);
      }

      /// <summary>
      /// Construct message from a byte array.
      /// </summary>
      public ClientKeyExchangeMessage(byte[] buffer, int offset, int length) :
         base(c_H6C.c_QBD)
      {
         // Skips the four-byte handshake header, so length must be at least 4.
         exchangeKeys = new byte[length - 4];
         Array.Copy(buffer, offset + 4, exchangeKeys, 0, length - 4);
      }

      /// <summary>
      /// Constructs DH/DHE message.
      /// </summary>
      public ClientKeyExchangeMessage(int protocolVersion, byte[] keys, byte[] secret) :
         base(c_H6C.c_QBD)
      {
         // The DH public value is framed the same way as encrypted RSA data, and the secret is
         // kept as passed.
         SetExchangeKeys(protocolVersion, keys);
         preMasterSecret = secret;
      }

      /// <summary>
      /// Returns message data in a byte array.
      /// </summary>
      public override void c_FEA(byte[] buffer, int offset)
      {
         base.c_FEA(buffer, offset);
         // The keys are written right after the four-byte header.
         exchangeKeys.CopyTo(buffer, offset + 4);
      }

      /// <summary>
      /// Encrypt pre-master secret.
      /// </summary>
      public void Encrypt(int protocolVersion, c_KDA key)
      {
         byte[] data = key.c_GEA(this.preMasterSecret);
         SetExchangeKeys(protocolVersion, data);
      }

      /// <summary>
      /// Encrypt pre-master secret.
      /// </summary>
      public void Encrypt(int protocolVersion, c_G6 key)
      {
         byte[] data = key.c_CEA(this.preMasterSecret, true);
         SetExchangeKeys(protocolVersion, data);
      }

      /// <summary>
      /// Decrypt pre-master secret.
      /// </summary>
      public void Decrypt(int protocolVersion, c_KDA key)
      {
         byte[] keys = GetExchangeKeys(protocolVersion);
         // Replaces the generated secret with the value decrypted from the received keys.
         this.preMasterSecret = key.c_CEA(keys);
      }

      /// <summary>
      /// Extracts data for key exchange.
      /// </summary>
      public byte[] GetExchangeKeys(int protocolVersion)
      {
         // SSL 3.0 sends the keys without a length prefix.
         if (protocolVersion == 768) return exchangeKeys;
         // The two-byte prefix must equal the remaining length; a 130-byte array needs the prefix
         // 0x00 0x80 (128) because 128 + 2 = 130.
         if (exchangeKeys.Length < 3 || exchangeKeys[0] * 256 + exchangeKeys[1] + 2 != exchangeKeys.Length)
            throw new TlsException(AlertDescription.c_MN, string.Format("Invalid {0} message.", "ClientKeyExchange"));
         byte[] data = new byte[exchangeKeys.Length - 2];
         Array.Copy(exchangeKeys, 2, data, 0, data.Length);
         return data;
      }

      public byte[] GetTlsExchangeKeys()
      {
         // Uses 769 so the length prefix is always expected and stripped.
         return GetExchangeKeys(769);
      }

      /// <summary>
      /// Converts encryption keys to message data and stores it.
      /// </summary>
      private void SetExchangeKeys(int protocolVersion, byte[] keys)
      {
         if (protocolVersion == 768)
         {
            exchangeKeys = keys;
         }
         else
         {
            // Any keys longer than 65535 bytes would lose their high bits in the two-byte prefix.
            exchangeKeys = new byte[keys.Length + 2];
            this.exchangeKeys[0] = (byte)(keys.Length >> 8);
            this.exchangeKeys[1] = (byte)(keys.Length & 0xff);
            keys.CopyTo(exchangeKeys, 2);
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
            // Adds the four-byte header to the framed keys.
            return exchangeKeys.Length + 4;
         }
      }
      /// <summary>
      /// Returns protocol version stored in pre_master_secret.
      /// </summary>
      public int Version
      {
         get
         {
            // This reads the version back from the first two bytes. It differs from the negotiated
            // version only if the decrypted secret says so.
            return (preMasterSecret[0] << 8) + preMasterSecret[1];
         }
      }
      /// <summary>
      /// Returns pre_master_secret.
      /// </summary>
      public byte[] PreMasterSecret
      {
         get
         {
            return preMasterSecret;
         }
      }
   } // ClientKeyExchangeMessage
} // ComponentPro.Net
