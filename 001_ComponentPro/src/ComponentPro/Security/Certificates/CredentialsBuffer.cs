/*
 * Holds a two-pointer credentials handle. On disposal it frees the handle through
 * SspiAuthentication.FreeCredentialsHandle unless the block is already freed or all zero, then
 * zeroes it before the base frees the memory.
 */
using System;
using System.Security.Permissions;
using ComponentPro.Security.Authentication;

namespace ComponentPro.Security.Certificates
{
    internal class CredentialsBuffer : HandleBuffer_Fields_HandleRef
    {
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        protected override void Dispose(bool disposing)
        {
            if (GetHandle() != IntPtr.Zero && !IsEmpty)
            {
                SspiAuthentication.FreeCredentialsHandle(GetHandle());
                Reset();
            }

            base.Dispose(disposing);
        }
    }
}
