using System.ComponentModel;
using System.IO;

namespace ComponentPro.IO.LongPath
{
	/// <summary>
	/// Path helpers of the long-path classes.
	/// </summary>
	internal static class LongPath
	{
		/// <summary>
		/// Set once any long-path class has been used.
		/// </summary>
		internal static bool NativeCalled;

		internal static string GetFullPath(string path)
		{
			return Path.GetFullPath(path);
		}

		internal static string GetFileName(string path)
		{
			return Path.GetFileName(path);
		}

		internal static string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		internal static string Combine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}
	}

	/// <summary>
	/// Turns a Win32 error code into the System.IO exception for it.
	/// </summary>
	internal static class __Error
	{
		internal static void WinIOError(int errorCode, string path)
		{
			switch (errorCode)
			{
				case 2: // ERROR_FILE_NOT_FOUND
					throw new FileNotFoundException(string.Format("Could not find file '{0}'.", path), path);
				case 3: // ERROR_PATH_NOT_FOUND
					throw new DirectoryNotFoundException(string.Format("Could not find a part of the path '{0}'.", path));
				case 5: // ERROR_ACCESS_DENIED
					throw new System.UnauthorizedAccessException(string.Format("Access to the path '{0}' is denied.", path));
				case 206: // ERROR_FILENAME_EXCED_RANGE
					throw new PathTooLongException(string.Format("The path '{0}' is too long.", path));
				default:
					throw new IOException(new Win32Exception(errorCode).Message + " : '" + path + "'", unchecked((int)0x80070000) | errorCode);
			}
		}
	}
}
