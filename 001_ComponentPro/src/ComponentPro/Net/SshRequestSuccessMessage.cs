/*
 * An SSH message with type byte 81 whose body depends on the request it answers. Parsing reads no
 * values for c_ODD or c_PDD, reads one value through c_O8C for c_QDD, and throws
 * NotSupportedException for any other type.
 */
using System;
using System.Text;
using System.Globalization;

namespace ComponentPro.Net
{
   internal class SshRequestSuccessMessage : c_QQC
   {
      /// <summary>
      /// Values and Results both return this same array; it stays null after the parameterless
      /// constructor.
      /// </summary>
      object[] values;

      public SshRequestSuccessMessage()
      {
      }

      public SshRequestSuccessMessage(byte[] buffer, int offset, int count, Encoding encoding, c_NDD requestType)
      {
         c_RQC reader = new c_RQC(buffer, offset, count, encoding);
         byte messageType = reader.c_SQC();
         if (messageType != 81)
            throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", messageType));

         switch (requestType)
         {
            case c_NDD.c_ODD:
            case c_NDD.c_PDD:
               values = new object[0];
               break;
            case c_NDD.c_QDD:
               values = new object[1];
               values[0] = reader.c_O8C();
               break;
            default:
               throw new NotSupportedException();
         }
      }

      public override void c_CHA(SshDataStream writer)
      {
         c_QQC.c_CHA(writer, (byte)81);
         c_QQC.c_CHA(writer, values);
      }

      public object[] Values
      {
         get { return values; }
      }

      public object[] Results
      {
         get { return values; }
      }
   }
} // ComponentPro.Net
