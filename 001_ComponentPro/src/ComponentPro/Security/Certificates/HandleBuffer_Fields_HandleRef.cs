/*
 * Allocates a block of two pointers and zeroes both, since AllocHGlobal leaves memory uncleared.
 * IsEmpty reports whether both are still zero; derived classes check it before releasing the
 * handle and call Reset afterwards.
 */
using System;
using System.Security.Permissions;

namespace ComponentPro.Security.Certificates
{
    internal abstract class HandleBuffer_Fields_HandleRef : HandleBuffer_Fields
    {
        public HandleBuffer_Fields_HandleRef() : base(IntPtr.Size * 2)
        {
            Reset();
        }

        public void Reset()
        {
            WriteIntPtr(0, IntPtr.Zero);
            WriteIntPtr(IntPtr.Size, IntPtr.Zero);
        }

        public bool IsEmpty
        {
            get
            {
                IntPtr lowerPtr = ReadIntPtr(0);
                IntPtr upperPtr = ReadIntPtr(IntPtr.Size);
                return lowerPtr == IntPtr.Zero && upperPtr == IntPtr.Zero;
            }
        }
    }
}
