global using c_FH = ComponentPro.IO.LongPath.LongDirectory;

using System;
using System.IO;

namespace ComponentPro.IO.LongPath
{
	/// <summary>
	/// Static directory methods of the long-path API, done through System.IO like LongFile.
	/// </summary>
	public static class LongDirectory
	{
		public static void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Deletes an empty directory.
		/// </summary>
		public static void Delete(string path)
		{
			Directory.Delete(path);
		}

		public static bool Exists(string path)
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// The obfuscated name of Exists, used by DiskFileSystem.
		/// </summary>
		internal static bool c_GH(string path)
		{
			return Exists(path);
		}

		/// <summary>
		/// Returns the full paths of the files in the directory.
		/// </summary>
		public static string[] GetFiles(string path)
		{
			return Directory.GetFiles(path);
		}

		/// <summary>
		/// Returns the full paths of the subdirectories of the directory.
		/// </summary>
		public static string[] GetDirectories(string path)
		{
			return Directory.GetDirectories(path);
		}

		public static void Move(string sourceDirName, string destDirName)
		{
			Directory.Move(sourceDirName, destDirName);
		}

		public static DateTime GetLastWriteTime(string path)
		{
			return Directory.GetLastWriteTime(path);
		}

		public static void SetLastWriteTime(string path, DateTime lastWriteTime)
		{
			Directory.SetLastWriteTime(path, lastWriteTime);
		}
	}
}
