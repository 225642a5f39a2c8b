/*
 * Holds a two-pointer security context handle. On disposal it passes the handle to
 * SspiAuthentication.DeleteSecurityContext unless the block is already freed or all zero, then
 * zeroes it before the base frees the memory.
 */
using System;
using System.Security.Permissions;
using ComponentPro.Security.Authentication;

namespace ComponentPro.Security.Certificates
{
    internal class SecurityContextBuffer : HandleBuffer_Fields_HandleRef
    {
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
       protected override void Dispose(bool disposing)
        {
            if (GetHandle() != IntPtr.Zero && !IsEmpty)
            {
                SspiAuthentication.DeleteSecurityContext(GetHandle());
                Reset();
            }

            base.Dispose(disposing);
        }
    }
}
