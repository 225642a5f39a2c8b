/*
 * Sequential layout of one entry as HandleBuffer writes it: a 32-bit length, a 32-bit type number
 * and a data pointer. The constructor leaves the length at zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ComponentPro.Security.Certificates
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct HandleBufferElement
    {
        private int _cbBuffer;
        private int _BufferType;
        private IntPtr _pvBuffer;

        public HandleBufferElement(IntPtr buffer, int bufferType)
        {
            _cbBuffer = 0;
            _BufferType = bufferType;
            _pvBuffer = buffer;
        }
    }
}
