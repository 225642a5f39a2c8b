using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ComponentPro.IO.LongPath
{
	internal static class NativeMethods
	{
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool FindClose(IntPtr handle);

		/// <summary>
		/// Fields must keep this order and these sizes, since Sequential layout places them as
		/// declared. SizeConst counts UTF-16 characters because CharSet is Unicode.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct WIN32_FIND_DATA_FILE
		{
			internal FileAttributes dwFileAttributes;
			internal System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			/// <summary>
			/// The size is split into 32-bit halves: size = ((long)high &lt;&lt; 32) | low. For
			/// example, high 1 and low 0 give 4294967296.
			/// </summary>
			internal uint nFileSizeHigh;
			internal uint nFileSizeLow;
			internal int dwReserved0;
			internal int dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			internal string cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
			internal string cAlternateFileName;
		}

		/// <summary>
		/// The part of an item's data that LongFileSystemInfo keeps.
		/// </summary>
		internal struct WIN32_FILE_ATTRIBUTE_DATA
		{
			internal FileAttributes dwFileAttributes;
			internal uint nFileSizeHigh;
			internal uint nFileSizeLow;

			/// <summary>
			/// Only the attributes and the size are copied. The times and both names are dropped.
			/// </summary>
			internal void PopulateFrom(WIN32_FIND_DATA_FILE findData)
			{
				dwFileAttributes = findData.dwFileAttributes;
				nFileSizeHigh = findData.nFileSizeHigh;
				nFileSizeLow = findData.nFileSizeLow;
			}
		}
	}
}
