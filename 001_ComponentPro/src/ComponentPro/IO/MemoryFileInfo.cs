using System;
using System.ComponentModel;
using System.IO;

namespace ComponentPro.IO
{
	/// <summary>
	/// An item of a <see cref="MemoryFileSystem"/>. A clone shares the item's data with the
	/// original, so data written through one is seen through the other.
	/// </summary>
	public class MemoryFileInfo : FileInfoBase
	{
		/// <summary>
		/// The data of one item, shared by its clones.
		/// </summary>
		private sealed class ItemData
		{
			internal FileAttributes Attributes;
			/// <summary>
			/// The length while Content is null: -1 for an item not stored yet.
			/// </summary>
			internal long Length;
			internal byte[] Content;
			internal DateTime CreationTime;
			internal DateTime LastAccessTime;
			internal DateTime LastWriteTime;
		}

		/// <summary>
		/// Hands its data to the item when it is closed.
		/// </summary>
		private sealed class WriteStream : MemoryStream
		{
			private readonly ItemData data;

			internal WriteStream(ItemData data, bool overwrite)
			{
				this.data = data;
				if (!overwrite && data.Content != null)
					Write(data.Content, 0, data.Content.Length);
				Position = 0;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && CanWrite)
				{
					lock (data)
					{
						data.Content = ToArray();
						data.LastWriteTime = DateTime.Now;
					}
				}
				base.Dispose(disposing);
			}
		}

		private MemoryFileSystem fileSystem;
		private string fullName;
		private ItemData data;

		public MemoryFileInfo(MemoryFileSystem fileSystem, string path, FileAttributes attributes, long length,
			DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
		{
			this.fileSystem = fileSystem;
			fullName = path;
			data = new ItemData();
			data.Attributes = attributes;
			data.Length = length;
			data.CreationTime = creationTime;
			data.LastAccessTime = lastAccessTime;
			data.LastWriteTime = lastWriteTime;
		}

		private MemoryFileInfo(MemoryFileInfo source)
		{
			fileSystem = source.fileSystem;
			fullName = source.fullName;
			data = source.data;
		}

		internal MemoryFileInfo Clone()
		{
			return new MemoryFileInfo(this);
		}

		/// <summary>
		/// Frees the data of a deleted item; the item and its clones then count as not stored.
		/// </summary>
		internal void Close()
		{
			lock (data)
			{
				data.Content = null;
				data.Length = -1;
			}
		}

		internal DateTime InternalLastWriteTime
		{
			get { return data.LastWriteTime; }
			set { data.LastWriteTime = value; }
		}

		public override string Name { get { return fileSystem.GetFileName(fullName); } }
		public override string SymlinkPath { get { return null; } }
		public override string FullName { get { return fullName; } }

		public override void UpdateFullName(string newFullName)
		{
			fullName = newFullName;
		}

		public override DateTime CreationTime { get { return data.CreationTime; } }
		public override DateTime LastAccessTime { get { return data.LastAccessTime; } }
		public override DateTime LastWriteTime { get { return data.LastWriteTime; } }
		public override FileAttributes Attributes { get { return data.Attributes; } }

		public override long Length
		{
			get
			{
				ResolvePlaceholder();
				lock (data)
					return data.Content != null ? data.Content.Length : data.Length;
			}
		}

		public override bool IsDirectory { get { return (data.Attributes & FileAttributes.Directory) != 0; } }
		public override bool IsFile { get { return !IsDirectory; } }
		public override bool IsSymlink { get { return false; } }

		public override FileSystem FileSystem
		{
			get { return fileSystem; }
			protected internal set { fileSystem = (MemoryFileSystem)value; }
		}

		/// <summary>
		/// Takes the data of the item stored at this path; returns false when none is stored.
		/// </summary>
		protected internal override bool RefreshSync(AsyncOperation asyncOp)
		{
			MemoryFileInfo stored = (MemoryFileInfo)fileSystem.GetItemInfoSync(fullName, GetItemInfoParts.All, asyncOp);
			if (stored == null)
				return false;
			data = stored.data;
			return true;
		}

		// An item made for a path (not stored yet) takes the data stored at that path, if any.
		private void ResolvePlaceholder()
		{
			if (data.Content == null && data.Length < 0)
				RefreshSync(null);
		}

		public override bool IsSameAs(FileInfoBase target)
		{
			MemoryFileInfo other = target as MemoryFileInfo;
			return other != null && (object)other.fileSystem == (object)fileSystem && other.fullName == fullName;
		}

		public override Stream OpenRead(FileShare share)
		{
			ResolvePlaceholder();
			lock (data)
			{
				if (data.Content == null && data.Length < 0)
					throw new FileSystemItemNotFoundException(fileSystem, fullName, true);
				return new MemoryStream(data.Content ?? new byte[0], false);
			}
		}

		/// <summary>
		/// An item not stored yet is stored now, or takes the data of the item already stored at
		/// its path. Without overwrite the stream starts with the existing data.
		/// </summary>
		public override Stream OpenWrite(bool overwrite, FileShare share)
		{
			if (data.Length < 0 && data.Content == null && !RefreshSync(null))
			{
				data.Length = 0;
				data.Attributes = FileAttributes.Normal;
				data.CreationTime = data.LastAccessTime = data.LastWriteTime = DateTime.Now;
				fileSystem.AddFile(this);
			}
			return new WriteStream(data, overwrite);
		}

		/// <summary>
		/// The source's last write time is given to this item.
		/// </summary>
		protected internal override void ApplyPropertiesFromSync(FileInfoBase source, AsyncOperation asyncOp)
		{
			data.LastWriteTime = source.LastWriteTime;
		}
	}
}
