using System;
using System.IO;

namespace ComponentPro.IO.LongPath
{
	/// <summary>
	/// Shared base of LongFileInfo and LongDirectoryInfo. The item's data is read once, on first
	/// use, and kept until Refresh is called again.
	/// </summary>
	public abstract class LongFileSystemInfo
	{
		internal enum InitializationState
		{
			_Uninitialised,
			_Initialised,
			_Error
		}

		internal string m_FullPath;
		internal string m_OriginalPath;
		internal string _displayName;
		internal InitializationState m_DataInitialised;
		internal NativeMethods.WIN32_FILE_ATTRIBUTE_DATA m_FindData;
		/// <summary>
		/// The Win32 error code of the last failed Refresh.
		/// </summary>
		internal int m_ErrorCode;

		public abstract string Name { get; }
		public abstract bool Exists { get; }
		public abstract void Delete();

		/// <summary>
		/// Gets or sets the attributes of the item.
		/// </summary>
		public FileAttributes Attributes
		{
			get
			{
				if (m_DataInitialised == InitializationState._Uninitialised)
					Refresh();
				if (m_DataInitialised == InitializationState._Error)
					__Error.WinIOError(m_ErrorCode, m_FullPath);
				return m_FindData.dwFileAttributes;
			}
			set
			{
				LongFile.SetAttributes(m_FullPath, value);
				// The cached data no longer holds; it is read again on next use.
				m_DataInitialised = InitializationState._Uninitialised;
			}
		}

		/// <summary>
		/// Reads the item's data again. A failure is stored as an error state and raised only by
		/// the members that need the data.
		/// </summary>
		public void Refresh()
		{
			try
			{
				// Under Mono, and on Windows for paths System.IO accepts, the data comes from
				// System.IO.
				FileAttributes attributes = File.GetAttributes(m_FullPath);
				long length = (attributes & FileAttributes.Directory) != 0 ? 0 : new FileInfo(m_FullPath).Length;
				m_FindData.dwFileAttributes = attributes;
				m_FindData.nFileSizeHigh = (uint)(length >> 32);
				m_FindData.nFileSizeLow = (uint)length;
				m_DataInitialised = InitializationState._Initialised;
			}
			catch (Exception x)
			{
				if (!(x is IOException || x is UnauthorizedAccessException))
					throw;
				// The low word of the HRESULT of a System.IO error is its Win32 error code.
				m_ErrorCode = x.HResult & 0xFFFF;
				m_DataInitialised = InitializationState._Error;
			}
		}
	}
}
