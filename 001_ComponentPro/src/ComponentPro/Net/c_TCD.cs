/*
 * Frames, protects and unframes SSH binary packets. SshPlainCodec is used before keys exist. Each
 * SshPacketDecoder or SshPacketEncoder is built from the codec it replaces and carries on its
 * sequence number, which counts up once per packet, and, where both have it, its compression
 * state. Receiving is a three-step cycle per packet: DecryptFirstBlock on the first block,
 * ReadPacketLength to learn the total size, then DecodePacket on the whole packet, which resets
 * the state for the next one. Sending is a single EncodePacket call that builds the header,
 * payload, padding and MAC in the caller's buffer and then encrypts it in place.
 */
using System;
using System.Collections.Generic;
using ComponentPro.Net;
using System.Security.Cryptography;

namespace ComponentPro.Net
{
   internal abstract class SshPacketCodec
   {
      /// <summary>
      /// Reading goes DecryptFirstBlock, then ReadPacketLength on the same bytes, then DecodePacket
      /// once the full length is present; DecodePacket without a prior ReadPacketLength throws
      /// InvalidOperationException.
      /// </summary>
      public abstract int DecryptFirstBlock(byte[] block);
      public abstract int ReadPacketLength(byte[] packet);
      public abstract int DecodePacket(byte[] packet, out byte[] payload);
      public abstract int EncodePacket(byte[] payload, int count, byte[] packet);
      public abstract int MacLength { get; }
      public abstract int BlockSize { get; }
      public abstract UInt32 SequenceNumber { get; }

      public virtual void Dispose()
      {
      }

      public virtual void EnableCompression()
      {
      }
   }

   internal abstract class SshCipherCodec : SshPacketCodec
   {
      readonly c_KMB macAlgorithm;
      readonly int macLength;
      readonly int blockSize;
      UInt32 sequenceNumber;
      readonly ICryptoTransform transform;
      readonly byte[] sequenceBytes = new byte[4];

      public SshCipherCodec(SshPacketCodec previous, c_KMB mac, ICryptoTransform cipher)
      {
         // Continuing the previous codec's count keeps MAC sequence numbers unbroken when one
         // codec replaces another.
         sequenceNumber = previous.SequenceNumber;
         macAlgorithm = mac;
         // c_GLB is in bits, so it is divided by 8 for bytes. blockSize is at least 8 even when
         // InputBlockSize is smaller.
         macLength = macAlgorithm.c_GLB / 8;
         blockSize = Math.Max(8, cipher.InputBlockSize);
         transform = cipher;
      }

      public override void Dispose()
      {
         macAlgorithm.Dispose();
         transform.Dispose();
         base.Dispose();
      }

      public byte[] ComputeMac(byte[] data, int offset, int count)
      {
         // The counter goes up before use, so each call stands for one packet; a codec that took
         // over 0xFFFFFFFF from an unused SshPlainCodec wraps to 0 on its first packet. The MAC
         // covers the number as four big-endian bytes, followed by the packet data.
         sequenceNumber++;
         sequenceBytes[0] = (byte)((sequenceNumber >> 24) & 0xff);
         sequenceBytes[1] = (byte)((sequenceNumber >> 16) & 0xff);
         sequenceBytes[2] = (byte)((sequenceNumber >> 8) & 0xff);
         sequenceBytes[3] = (byte)((sequenceNumber) & 0xff);
         macAlgorithm.c_RG();
         macAlgorithm.c_SG(sequenceBytes, 0, 4);
         macAlgorithm.c_SG(data, offset, count);
         return macAlgorithm.c_VMB();
      }

      public override int MacLength
      {
         get { return macLength; }
      }

      public override int BlockSize
      {
         get { return blockSize; }
      }

      public override UInt32 SequenceNumber
      {
         get { return sequenceNumber; }
      }
   } // SshCipherCodec

   internal class SshPacketDecoder : SshCipherCodec
   {
      int blockSize;
      ICryptoTransform decryptor;
      bool compressionEnabled;
      readonly c_Z1 inflater;
      int macLength;
      /// <summary>
      /// -1 between packets. ReadPacketLength sets it and DecodePacket clears it, which is what
      /// enforces the read order.
      /// </summary>
      int payloadLength = -1;
      int paddingLength;
      /// <summary>
      /// Reused for every packet and returned as the payload, so callers must use its bytes before
      /// the next DecodePacket.
      /// </summary>
      byte[] payloadBuffer = new byte[0];
      /// <summary>
      /// Tracks whether the two leading bytes of the first compressed payload were already dropped.
      /// </summary>
      bool headerSkipped;

      public SshPacketDecoder(SshPacketCodec previous, c_KMB mac, ICryptoTransform cipher, bool compression)
         : base(previous, mac, cipher)
      {
         decryptor = cipher;
         macLength = mac.c_GLB / 8;
         blockSize = Math.Max(decryptor.InputBlockSize, 8);
         // An inflater exists only when compression was requested, but decompression starts only
         // after EnableCompression, unless a previous decoder had already enabled it.
         if (compression)
         {
            inflater = new c_Z1();
            SshPacketDecoder previousDecoder = previous as SshPacketDecoder;
            if (previousDecoder != null)
            {
               compressionEnabled = previousDecoder.compressionEnabled;
            }
         }
      }

      public override void Dispose()
      {
         decryptor.Dispose();
         base.Dispose();
      }

      public override int DecryptFirstBlock(byte[] block)
      {
         // Only the first block is decrypted here, in place, so ReadPacketLength can see the
         // length field; calling this mid-packet throws.
         if (payloadLength >= 0) throw new InvalidOperationException("Invalid decoder state.");
         try
         {
            decryptor.TransformBlock(block, 0, blockSize, block, 0);
            return blockSize;
         }
         catch (Exception exc)
         {
            throw new SecureShellException(c_TQC.c_UCD, "Error while decrypting data.", exc);
         }
      }

      public override int ReadPacketLength(byte[] packet)
      {
         // The length is big-endian in bytes 0-3, and requiring byte 0 to be zero limits it to 24
         // bits. Example: length 28 with padding 10 gives a 17-byte payload, and with a 20-byte
         // MAC the caller must read 28 + 4 + 20 = 52 bytes.
         if (packet[0] != 0) throw new SecureShellException(c_TQC.c_UQC, "Received invalid packet.");
         int packetLength = packet[1] * 65536 + packet[2] * 256 + packet[3];
         paddingLength = packet[4];
         if (paddingLength < 4) throw new SecureShellException(c_TQC.c_UQC, "Received invalid packet.");
         int length = packetLength - paddingLength - 1;
         if (length < 1) throw new SecureShellException(c_TQC.c_UQC, "Received invalid packet.");
         payloadLength = length;
         return packetLength + 4 + macLength;
      }

      public override int DecodePacket(byte[] packet, out byte[] payload)
      {
         if (payloadLength < 0) throw new InvalidOperationException("Invalid decoder state.");
         // These are the bytes still encrypted after the first block, out of a whole packet of
         // payload + padding + 5 (length field and padding byte). For a 32-byte packet and 16-byte
         // blocks, 16 remain.
         int remaining = payloadLength + paddingLength + 5 - blockSize;
         if (remaining > 0)
         {
            try
            {
               decryptor.TransformBlock(packet, blockSize, remaining, packet, blockSize);
            }
            catch (Exception exc)
            {
               throw new SecureShellException(c_TQC.c_UCD, "Error while decrypting data.", exc);
            }
         }
         bool fail = false;
         // The MAC covers the whole decrypted packet and is compared with the bytes right after
         // it.
         byte[] computedMac = ComputeMac(packet, 0, remaining + blockSize);
         for (int i = 0; i < macLength; i++)
         {
            if (computedMac[i] != packet[remaining + blockSize + i])
            {
               fail = true;
               break;
            }
         }

         if (fail)
         {
            throw new SecureShellException(c_TQC.c_UCD, "Message authentication code is invalid.");
         }

         int count = 0;
         if (!compressionEnabled)
         {
            if (payloadBuffer.Length < payloadLength)
            {
               // Grows to a multiple of 4096 with at least 4096 spare bytes: a payload of 100
               // gives 8192, and 5000 gives 12288.
               payloadBuffer = new byte[(payloadLength + 8191) & (~4095)];
            }
            Array.Copy(packet, 5, payloadBuffer, 0, payloadLength);
            count = payloadLength;
         }
         else
         {
            try
            {
               count = 0;
               // The first compressed payload drops its two leading bytes, matching the two header
               // bytes the encoder writes before its first compressed block.
               if (!headerSkipped)
               {
                  inflater.c_X0(packet, 7, payloadLength - 2, c_W0.c_B2);
                  headerSkipped = true;
               }
               else
               {
                  inflater.c_X0(packet, 5, payloadLength, c_W0.c_B2);
               }
               // Output is drained until inflater.c_W1 reports c_R0.c_S0, and payloadBuffer is
               // enlarged whenever it fills; the bytes already written are copied over on each
               // growth.
               while (true)
               {
                  count += inflater.c_SG(payloadBuffer, count, payloadBuffer.Length - count);
                  if (inflater.c_W1 == c_R0.c_S0) break;
                  if (count == payloadBuffer.Length)
                  {
                     byte[] oldBuffer = payloadBuffer;
                     payloadBuffer = new byte[(count + 8191) & (~4095)];
                     Array.Copy(oldBuffer, 0, payloadBuffer, 0, count);
                  }
               }
            }
            catch (Exception exc)
            {
               throw new SecureShellException(c_TQC.c_VCD, "Error while decompressing data.", exc);
            }
         }
         // Reset so that the next packet must start again with DecryptFirstBlock.
         payloadLength = -1;
         payload = payloadBuffer;
         return count;
      }

      /// <summary>
      /// Decoders only read; encoding goes through SshPacketEncoder.
      /// </summary>
      public override int EncodePacket(byte[] payload, int count, byte[] packet)
      {
         throw new NotSupportedException();
      }

      public override void EnableCompression()
      {
         // Has no effect when the decoder was made without compression.
         if (inflater != null)
         {
            compressionEnabled = true;
         }
      }
   } // SshPacketDecoder

   internal class SshPacketEncoder : SshCipherCodec
   {
      int blockSize;
      ICryptoTransform encryptor;
      bool compressionEnabled;
      readonly c_L0 deflater;
      int macLength;
      bool headerWritten;

      public SshPacketEncoder(SshPacketCodec previous, c_KMB mac, ICryptoTransform cipher, bool compression)
         : base(previous, mac, cipher)
      {
         encryptor = cipher;
         macLength = mac.c_GLB / 8;
         blockSize = Math.Max(encryptor.InputBlockSize, 8);
         if (compression)
         {
            deflater = new c_L0();
            SshPacketEncoder previousEncoder = previous as SshPacketEncoder;
            if (previousEncoder != null)
            {
               compressionEnabled = previousEncoder.compressionEnabled;
            }
         }
      }

      public override void Dispose()
      {
         encryptor.Dispose();
         base.Dispose();
      }

      public override int DecryptFirstBlock(byte[] block)
      {
         throw new System.NotSupportedException();
      }

      public override int ReadPacketLength(byte[] packet)
      {
         throw new System.NotSupportedException();
      }

      public override int DecodePacket(byte[] packet, out byte[] payload)
      {
         throw new System.NotSupportedException();
      }

      public override int EncodePacket(byte[] payload, int count, byte[] packet)
      {
         // Compressed output is written straight after the five-byte header and must come out of a
         // single c_SG call; otherwise the packet is refused with SecureShellException.
         if (compressionEnabled)
         {
            try
            {
               deflater.c_X0(payload, 0, count, c_W0.c_Q2);
               if (!headerWritten)
               {
                  // The first compressed packet is preceded by two fixed header bytes, which count
                  // toward the payload length.
                  packet[5] = 0x78;
                  packet[6] = 0x9c;
                  count = deflater.c_SG(packet, 7, packet.Length - 7);
                  count += 2;
                  headerWritten = true;
               }
               else
               {
                  count = deflater.c_SG(packet, 5, packet.Length - 5);
               }
               if (deflater.c_W1 != c_R0.c_S0)
               {
                  throw new SecureShellException(c_TQC.c_JDD, "Error while compressing data.", new InvalidOperationException("Compressed block size too long."));
               }
            }
            catch (Exception exc)
            {
               throw new SecureShellException(c_TQC.c_JDD, "Error while compressing data.", exc);
            }
         }
         else
         {
            Array.Copy(payload, 0, packet, 5, count);
         }

         // packetLength is the smallest multiple of blockSize that holds the 5-byte header and the
         // payload, and padding under 4 adds one block. Example: a 9-byte payload with 8-byte
         // blocks needs 14 bytes, which rounds to 16; padding 2 then becomes 10 and packetLength
         // 24, so the length field is 20.
         int packetLength = ((count + 5 - 1) / blockSize + 1) * blockSize;
         int paddingLength = packetLength - count - 5;
         if (paddingLength < 4)
         {
            packetLength += blockSize;
            paddingLength += blockSize;
         }
         int length = count + paddingLength + 1;
         // The length must fit the three low bytes because byte 0 is always written as zero.
         if (length > 16777215) throw new SecureShellException(c_TQC.c_UQC, string.Format("Attempt to send a packet that is too long - {0} bytes.", length));
         packet[0] = 0;
         packet[1] = (byte)((length >> 16) & 0xff);
         packet[2] = (byte)((length >> 8) & 0xff);
         packet[3] = (byte)((length) & 0xff);
         packet[4] = (byte)paddingLength;
         c_NTC.c_STC(packet, count + 5, paddingLength);

         // The MAC is taken over the plaintext packet and appended unencrypted. Only the first
         // packetLength bytes are encrypted, in place, so packet must hold packetLength +
         // macLength bytes.
         byte[] computedMac = ComputeMac(packet, 0, packetLength);
         computedMac.CopyTo(packet, packetLength);

         encryptor.TransformBlock(packet, 0, packetLength, packet, 0);
         return packetLength + macLength;
      }

      public override void EnableCompression()
      {
         if (deflater != null)
         {
            compressionEnabled = true;
         }
      }
   } // SshPacketEncoder
   /// <summary>
   /// The codec before the first NEWKEYS: no cipher, no MAC, 8-byte blocks. The sequence number
   /// starts at 0xFFFFFFFF because it is counted up before each packet, as the cipher codecs that
   /// take it over do.
   /// </summary>
   internal class SshPlainCodec : SshPacketCodec
   {
      UInt32 sequenceNumber = 0xFFFFFFFF;
      int payloadLength = -1;
      byte[] payloadBuffer = new byte[0];

      public override int DecryptFirstBlock(byte[] block)
      {
         // No cipher is in use, so the block is left as it is.
         return BlockSize;
      }

      public override int ReadPacketLength(byte[] packet)
      {
         if (packet[0] != 0) throw new SecureShellException(c_TQC.c_UQC, "Received invalid packet.");
         int packetLength = packet[1] * 65536 + packet[2] * 256 + packet[3];
         int paddingLength = packet[4];
         if (paddingLength < 4 || packetLength - paddingLength - 1 < 1) throw new SecureShellException(c_TQC.c_UQC, "Received invalid packet.");
         payloadLength = packetLength - paddingLength - 1;
         // No MAC follows, so the total to read is the length plus its own four bytes.
         return packetLength + 4;
      }

      public override int DecodePacket(byte[] packet, out byte[] payload)
      {
         if (payloadLength < 0) throw new InvalidOperationException("Invalid decoder state.");
         // Counted for each packet received so that a following codec starts from the right
         // number.
         sequenceNumber++;
         if (payloadBuffer.Length < payloadLength)
         {
            // Sized exactly to the payload, unlike the cipher decoder's rounded growth, and shared
            // across calls.
            payloadBuffer = new byte[payloadLength];
         }
         Array.Copy(packet, 5, payloadBuffer, 0, payloadLength);
         int count = payloadLength;
         payloadLength = -1;
         payload = payloadBuffer;
         return count;
      }

      public override int EncodePacket(byte[] payload, int count, byte[] packet)
      {
         sequenceNumber++;
         // Same rounding and minimum-padding rule as SshPacketEncoder, with fixed 8-byte blocks
         // and no length limit check.
         int packetLength = ((count + 5 - 1) / BlockSize + 1) * BlockSize;
         int paddingLength = packetLength - count - 5;
         if (paddingLength < 4)
         {
            packetLength += BlockSize;
            paddingLength += BlockSize;
         }
         int length = count + paddingLength + 1;
         packet[0] = 0;
         packet[1] = (byte)((length >> 16) & 0xff);
         packet[2] = (byte)((length >> 8) & 0xff);
         packet[3] = (byte)((length) & 0xff);
         packet[4] = (byte)paddingLength;
         Array.Copy(payload, 0, packet, 5, count);
         c_NTC.c_STC(packet, count + 5, paddingLength);
         return packetLength;
      }

      public override int MacLength
      {
         get { return 0; }
      }

      public override int BlockSize
      {
         get { return 8; }
      }

      public override UInt32 SequenceNumber
      {
         get { return sequenceNumber; }
      }
   } // SshPlainCodec
} // ComponentPro.Net
