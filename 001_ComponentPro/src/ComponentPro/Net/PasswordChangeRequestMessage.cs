/*
 * Parses a password-change request from a byte range. It discards one leading byte, then reads the
 * prompt and then the language as two strings, in that order.
 */
using System.Text;

namespace ComponentPro.Net
{
    internal class PasswordChangeRequestMessage
    {
        private readonly string m_prompt;
        private readonly string m_language;

        public PasswordChangeRequestMessage(byte[] source, int iOffset, int iLen, Encoding encoding)
        {
            SshReader reader = new SshReader(source, iOffset, iLen, encoding);
            // The reads are positional, so this byte must be consumed before the prompt. Swapping
            // the two string reads would swap Prompt and Language.
            reader.ReadByte();
            m_prompt = reader.ReadUTF8String();
            m_language = reader.ReadUTF8String();
        }

        public string Prompt
        {
            get { return m_prompt; }
        }

        public string Language
        {
            get { return m_language; }
        }
    }
}
