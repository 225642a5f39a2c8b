/*
 * Wraps native handles so the runtime closes them when they are disposed or finalized:
 * FindFileHandle releases a search handle through NativeMethods.FindClose, and SafeFileHandle
 * releases a file handle through CloseHandle. Both treat zero and -1 as invalid.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;

namespace ComponentPro.IO.LongPath
{
	internal sealed class FindFileHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Passing true marks the handle as owned, so ReleaseHandle runs on dispose or
		/// finalization.
		/// </summary>
		internal FindFileHandle()
			: base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NativeMethods.FindClose(handle);
		}
	}

	/// <summary>
	/// Safe handle for a native file handle that is released with CloseHandle.
	/// </summary>
	internal class SafeFileHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/*
		 * Win32 APIs
		 */
		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		[ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, Cer.Success)]
		[SuppressUnmanagedCodeSecurity]
		static extern bool CloseHandle(IntPtr handle);

		private SafeFileHandle()
			: base(true)
		{
		}

		/// <summary>
		/// Takes ownership of the given handle, so it will be closed when this wrapper is released.
		/// </summary>
		internal SafeFileHandle(IntPtr preexistingHandle)
			: base(true)
		{
			this.SetHandle(preexistingHandle);
		}

		internal static SafeFileHandle Undefined
		{
			get
			{
				// Each call returns a new wrapper around zero, which counts as invalid, so
				// IsInvalid is true and ReleaseHandle is never called for it.
				return new SafeFileHandle(IntPtr.Zero);
			}
		}

		protected override bool ReleaseHandle()
		{
			return CloseHandle(handle);
		}
	}
}
