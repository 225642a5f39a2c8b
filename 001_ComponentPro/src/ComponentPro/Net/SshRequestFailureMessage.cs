/*
 * An SSH message with no body beyond its type byte 82. Parsing checks only that first byte and
 * throws SecureShellException on any other value, and c_CHA writes just that byte.
 */
using System.Text;
using System.Globalization;

namespace ComponentPro.Net
{
   internal class SshRequestFailureMessage : c_QQC
   {
      public SshRequestFailureMessage()
      {
      }

      public SshRequestFailureMessage(byte[] buffer, int offset, int count, Encoding encoding)
      {
         c_RQC reader = new c_RQC(buffer, offset, count, encoding);
         byte messageType = reader.c_SQC();
         if (messageType != 82)
            throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", messageType));
      }

      public override void c_CHA(SshDataStream writer)
      {
         c_QQC.c_CHA(writer, (byte)82);
      }
   }
} // ComponentPro.Net
