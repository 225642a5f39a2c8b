/*
 * Hands handlers a type code and a slice of a byte buffer, described by offset and length. The
 * bytes are copied out only when GetData is called.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    [Serializable]
    public class SshExtendedDataReceivedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// The constructor stores the caller's array itself, so later writes to that array show up
        /// in GetData.
        /// </summary>
        private readonly byte[] m_data;
        private readonly int m_offset;
        private readonly int m_length;
        private readonly int m_typeCode;

        public byte[] GetData()
        {
            // Returns a new array on each call. For example, offset 4 and length 3 copy source
            // bytes 4 to 6, and length 0 gives an empty array.
            byte[] data = new byte[m_length];
            Array.Copy(m_data, m_offset, data, 0, m_length);
            return data;
        }

        public int Length
        {
            get { return m_length; }
        }

        public int TypeCode
        {
            get { return m_typeCode; }
        }

        internal SshExtendedDataReceivedEventArgs(AsyncOperation operation, int typeCode, byte[] data, int offset, int length)
            : base(operation)
        {
            m_typeCode = typeCode;
            m_data = data;
            m_offset = offset;
            m_length = length;
        }
    }
}
