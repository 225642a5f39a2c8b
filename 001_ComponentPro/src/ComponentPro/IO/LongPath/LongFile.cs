global using c_VF = ComponentPro.IO.LongPath.LongFile;

using System;
using System.IO;
using System.Security.AccessControl;
using System.Text;

namespace ComponentPro.IO.LongPath
{
	/// <summary>
	/// Static file methods of the long-path API. Under Mono, where the Windows long-path API is
	/// not there, and on Windows for the paths it accepts, they do their work through System.IO.
	/// </summary>
	public static class LongFile
	{
		public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
		{
			// Uses a 4096-byte buffer and no FileOptions, the same as Create.
			return InternalOpen(path, mode, access, share, 4096, FileOptions.None);
		}

		/// <summary>
		/// The obfuscated name of Open, used by DiskFileSystem.
		/// </summary>
		internal static FileStream c_XF(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return Open(path, mode, access, share);
		}

		internal static FileStream InternalOpen(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
		{
			// NativeCalled is set before the stream is made, so it stays set even when the
			// FileStream constructor throws.
			LongPath.NativeCalled = true;
			return new FileStream(path, mode, access, share, bufferSize, options);
		}

		public static FileStream Create(string path)
		{
			// FileMode.Create truncates an existing file. FileShare.None keeps every other handle
			// out while this stream is open.
			return InternalOpen(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.None);
		}

		internal static StreamWriter InternalAppendText(string path, bool append)
		{
			// FileMode.Append is accepted by FileStream only together with FileAccess.Write.
			// append false truncates the file. FileShare.Read lets others read while it is being
			// written.
			return new StreamWriter(InternalOpen(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.SequentialScan));
		}

		internal static StreamReader InternalOpenText(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
		{
			// There are two buffers: 4096 bytes on the FileStream and bufferSize on the
			// StreamReader.
			return new StreamReader(InternalOpen(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan), encoding, detectEncodingFromByteOrderMarks, bufferSize);
		}

		public static bool Exists(string path)
		{
			// File.Exists returns false rather than throwing for null, malformed or inaccessible
			// paths.
			return File.Exists(path);
		}

		public static void Copy(string sourceFileName, string destFileName, bool overwrite)
		{
			File.Copy(sourceFileName, destFileName, overwrite);
		}

		public static void Move(string sourceFileName, string destFileName)
		{
			File.Move(sourceFileName, destFileName);
		}

		/// <summary>
		/// Like the native DeleteFile, a missing file is an error.
		/// </summary>
		public static void Delete(string path)
		{
			// File.Delete alone does not fail for a missing file, so the check comes first and
			// reports through __Error.WinIOError.
			if (!File.Exists(path))
				__Error.WinIOError(2, path);
			File.Delete(path);
		}

		public static void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName, bool ignoreMetadataErrors)
		{
			File.Replace(sourceFileName, destinationFileName, destinationBackupFileName, ignoreMetadataErrors);
		}

		public static void SetAttributes(string path, FileAttributes fileAttributes)
		{
			File.SetAttributes(path, fileAttributes);
		}

		public static DateTime GetLastWriteTime(string path)
		{
			return File.GetLastWriteTime(path);
		}

		public static void SetLastWriteTime(string path, DateTime lastWriteTime)
		{
			File.SetLastWriteTime(path, lastWriteTime);
		}

		public static void Encrypt(string path)
		{
			File.Encrypt(path);
		}

		public static void Decrypt(string path)
		{
			File.Decrypt(path);
		}

		public static FileSecurity GetAccessControl(string path)
		{
			return File.GetAccessControl(path);
		}

		public static FileSecurity GetAccessControl(string path, AccessControlSections includeSections)
		{
			return File.GetAccessControl(path, includeSections);
		}

		public static void SetAccessControl(string path, FileSecurity fileSecurity)
		{
			File.SetAccessControl(path, fileSecurity);
		}
	}
}
