using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Brirero.Parcel.RalvaZa
{
    /// <summary>
    /// Loads a native library and hands out the addresses of its exported functions; the library is
    /// released on Dispose. Uses kernel32 on Windows and libdl elsewhere.
    /// </summary>
    internal sealed class UnmanagedLibrary : IDisposable
    {
        /// <summary>
        /// Only Win32NT takes the kernel32 path. Every other platform uses libdl, so libdl.so.2
        /// must resolve there.
        /// </summary>
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        /// <summary>
        /// RTLD_NOW binds every symbol at load time. A missing dependency therefore fails in the
        /// constructor rather than on the first call.
        /// </summary>
        private const int RTLD_NOW = 2;

        private IntPtr _Handle;

        public UnmanagedLibrary(string fileName)
        {
            _Handle = IsWindows ? LoadLibrary(fileName) : dlopen(fileName, RTLD_NOW);
            if (_Handle == IntPtr.Zero)
            {
                if (IsWindows)
                {
                    // GetLastWin32Error is valid only because LoadLibrary sets SetLastError =
                    // true. Read it before any other P/Invoke call.
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not load " + fileName);
                }
                // dlerror reports the latest dlopen failure and clears it, so call it once,
                // straight after the failure.
                throw new DllNotFoundException("Could not load " + fileName + ": " + Marshal.PtrToStringAnsi(dlerror()));
            }
        }

        /// <summary>
        /// Returns the address of the named export, or IntPtr.Zero when the library has none.
        /// </summary>
        public IntPtr GetUnmanagedFunctionAddress(string functionName)
        {
            // The constructor never leaves a zero handle behind, so a zero handle here means
            // Dispose has already run.
            if (_Handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(UnmanagedLibrary));
            }
            return IsWindows ? GetProcAddress(_Handle, functionName) : dlsym(_Handle, functionName);
        }

        public void Dispose()
        {
            if (_Handle != IntPtr.Zero)
            {
                if (IsWindows)
                {
                    FreeLibrary(_Handle);
                }
                else
                {
                    dlclose(_Handle);
                }
                // Clearing the handle makes a second Dispose do nothing, and later lookups throw
                // ObjectDisposedException.
                _Handle = IntPtr.Zero;
            }
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// GetProcAddress takes only ANSI names. ExactSpelling stops a search for A or W variants,
        /// which kernel32 does not export.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();
    }
}
