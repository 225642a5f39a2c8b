using System;
using System.ComponentModel;
using System.IO;

namespace ComponentPro.IO
{
	/// <summary>
	/// An item on the local disk. Its data is read from the disk on first use and read again by
	/// Refresh.
	/// </summary>
	public class DiskFileInfo : FileInfoBase
	{
		private string fullName;
		private bool isFile;
		private FileSystem fileSystem;
		/// <summary>
		/// No marks an item that may not be on the disk yet: while it is not there, it shows the
		/// placeholder data of a new item instead of failing.
		/// </summary>
		private OptionValue exists;
		/// <summary>
		/// The item's data; null until first use.
		/// </summary>
		private FileSystemInfo info;

		/// <summary>
		/// An item of <see cref="DiskFileSystem.Default"/>.
		/// </summary>
		public DiskFileInfo(string path)
			: this(path, DiskFileSystem.Default)
		{
		}

		/// <summary>
		/// Whether the item is a file or a directory is read from the disk.
		/// </summary>
		public DiskFileInfo(string path, DiskFileSystem fileSystem)
			: this(path, true, fileSystem, OptionValue.Auto)
		{
			isFile = !Directory.Exists(fullName);
		}

		public DiskFileInfo(string path, bool isFile, DiskFileSystem fileSystem, OptionValue exists)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			// A relative path is taken from the file system's current directory.
			fullName = fileSystem.ResolvePath(path);
			this.isFile = isFile;
			this.fileSystem = fileSystem;
			this.exists = exists;
		}

		private bool IsPlaceholder
		{
			get { return exists == OptionValue.No && !Data.Exists; }
		}

		private FileSystemInfo Data
		{
			get
			{
				if (info == null)
					info = isFile ? (FileSystemInfo)new FileInfo(fullName) : new DirectoryInfo(fullName);
				return info;
			}
		}

		public override string Name { get { return Data.Name; } }
		public override string SymlinkPath { get { return null; } }
		public override string FullName { get { return fullName; } }

		public override void UpdateFullName(string newFullName)
		{
			fullName = newFullName;
			info = null;
		}

		public override DateTime CreationTime { get { return IsPlaceholder ? DateTime.MinValue : Data.CreationTime; } }
		public override DateTime LastAccessTime { get { return IsPlaceholder ? DateTime.MinValue : Data.LastAccessTime; } }
		public override DateTime LastWriteTime { get { return IsPlaceholder ? DateTime.MinValue : Data.LastWriteTime; } }

		public override FileAttributes Attributes
		{
			get
			{
				if (IsPlaceholder)
					return isFile ? FileAttributes.Normal : FileAttributes.Directory;
				return Data.Attributes;
			}
		}

		/// <summary>
		/// -1 for a placeholder, 0 for a directory. Any other missing file throws
		/// FileNotFoundException.
		/// </summary>
		public override long Length
		{
			get
			{
				if (IsPlaceholder)
					return -1;
				return isFile ? ((FileInfo)Data).Length : 0;
			}
		}

		public override bool IsFile { get { return isFile; } }
		public override bool IsDirectory { get { return !isFile; } }
		/// <summary>
		/// System.IO follows symbolic links, so a link is seen as the item it points to.
		/// </summary>
		public override bool IsSymlink { get { return false; } }

		public override FileSystem FileSystem
		{
			get { return fileSystem; }
			protected internal set { fileSystem = value; }
		}

		/// <summary>
		/// Returns whether the item is on the disk. An item whose path now holds the other kind of
		/// item becomes that kind.
		/// </summary>
		protected internal override bool RefreshSync(AsyncOperation asyncOp)
		{
			if (isFile ? Directory.Exists(fullName) : File.Exists(fullName))
				isFile = !isFile;
			info = null;
			return Data.Exists;
		}

		public override bool IsSameAs(FileInfoBase target)
		{
			DiskFileInfo other = target as DiskFileInfo;
			// Paths are compared without case where the disk ignores it.
			return other != null && string.Equals(other.fullName, fullName,
				Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public override Stream OpenRead(FileShare share)
		{
			return fileSystem.GetStreamForReading(this, 0L, null);
		}

		/// <summary>
		/// Without overwrite, writing starts at the end of the file.
		/// </summary>
		public override Stream OpenWrite(bool overwrite, FileShare share)
		{
			Stream stream = fileSystem.GetStreamForWriting(this, overwrite ? 0L : Length, null);
			info = null;
			return stream;
		}

		/// <summary>
		/// The source's last write time is given to this item.
		/// </summary>
		protected internal override void ApplyPropertiesFromSync(FileInfoBase source, AsyncOperation asyncOp)
		{
			fileSystem.SetLastWriteTimeSync(fullName, source.LastWriteTime, asyncOp);
			info = null;
		}
	}
}
