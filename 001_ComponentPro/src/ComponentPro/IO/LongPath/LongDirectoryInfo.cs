using System.IO;

namespace ComponentPro.IO.LongPath
{
	/// <summary>
	/// Wraps a directory path for the long-path API.
	/// </summary>
	public class LongDirectoryInfo : LongFileSystemInfo
	{
		public LongDirectoryInfo(string path)
		{
			m_OriginalPath = path;
			m_FullPath = LongPath.GetFullPath(path);
			_displayName = path;
		}

		public override string Name
		{
			get { return LongPath.GetFileName(m_FullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)); }
		}

		/// <summary>
		/// False when the lookup failed or the path names a file.
		/// </summary>
		public override bool Exists
		{
			get
			{
				if (m_DataInitialised == InitializationState._Uninitialised)
					Refresh();
				return m_DataInitialised == InitializationState._Initialised
					&& (m_FindData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
			}
		}

		public override void Delete()
		{
			LongDirectory.Delete(m_FullPath);
		}

		public override string ToString()
		{
			return _displayName;
		}
	}
}
