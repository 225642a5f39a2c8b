/*
 * Holds the verify data of a TLS Finished handshake message, either given directly or parsed from
 * the bytes after the four-byte header that base.c_FEA writes and c_YM counts.
 */
using System;
using System.Collections.Generic;
using ComponentPro.Net;

namespace ComponentPro.Net
{
   internal class FinishedMessage : c_G6C
   {
      private byte[] verifyData;

      public FinishedMessage(byte[] data)
         : base(c_H6C.c_ZDD)
      {
         verifyData = data;
      }

      public FinishedMessage(byte[] buffer, int offset, int length)
         : base(c_H6C.c_ZDD)
      {
         // At least one verify data byte must follow the four-byte header.
         if (length < 5)
            throw new TlsException(AlertDescription.c_MN, "Invalid Finished verify data.");
         verifyData = new byte[length - 4];
         Array.Copy(buffer, offset + 4, verifyData, 0, length - 4);
      }

      public override void c_FEA(byte[] buffer, int offset)
      {
         base.c_FEA(buffer, offset);
         verifyData.CopyTo(buffer, offset + 4);
      }

      public override int c_YM
      {
         get { return 4 + verifyData.Length; }
      }

      public byte[] VerifyData
      {
         get { return verifyData; }
      }
   } // FinishedMessage
} // ComponentPro.Net
