/*
 * A MemoryStream that also carries the text Encoding used with it; Encoding and c_TDD read and
 * write the same field.
 */
using System.Text;
using System.IO;

namespace ComponentPro.Net
{
   internal class SshDataStream : MemoryStream
   {
      Encoding encoding;

      public SshDataStream(Encoding textEncoding)
      {
         encoding = textEncoding;
      }

      public Encoding Encoding
      {
         get { return encoding; }
         set { encoding = value; }
      }

      public Encoding c_TDD
      {
         get { return encoding; }
         set { encoding = value; }
      }
   }
} // ComponentPro.Net
