using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;

namespace ComponentPro.IO.LongPath
{
	/// <summary>
	/// Provides properties and instance methods for the creation, and manipulation of files.Use LongFileInfo object for instance methods and LongFile object for static methods.
	/// 
	/// The methods of the LongFileInfo class are more general than those of the LongFileClass. LongFileInfo contains only instance, non-static methods.Meaning you must instantiate a LongFileInfo object to access these methods.If you will be using only one method in an object, consider calling the corresponding static method of the LongFile class instead.
	/// </summary>
	public class LongFileInfo : LongFileSystemInfo
	{
		private readonly string _name;
		/// <summary>
		/// Builds the object from data already returned by a directory search, so Exists and Length
		/// use it without another lookup.
		/// </summary>
		internal static LongFileInfo InternalFromDirectory(string name, NativeMethods.WIN32_FIND_DATA_FILE findData, object fileNameHandling)
		{
			LongFileInfo _new_info = new LongFileInfo(name);
			// Marking the data initialised means the lazy Refresh in Exists and Length is skipped
			// for this object.
			_new_info.m_FindData.PopulateFrom(findData);
			_new_info.m_DataInitialised = LongFileSystemInfo.InitializationState._Initialised;
			return _new_info;
		}

		/// <summary>
		/// Gets an LongDirectoryInfo instance representing the parent directory of this LongFileInfo instance.
		/// </summary>
		/// <returns>If the value of the ComponentPro.IO.LongFileInfo.DirectoryName property is a null reference, an instance of ComponentPro.IO.LongDirectoryInfo is returned.If the file was in the root directory, the root directory is returned. Otherwise an ComponentPro.IO.LongDirectoryInfo instance is returned that represents the directory that the file was in.</returns>
		public LongDirectoryInfo Directory
		{
			get
			{
				// Returns null rather than a directory object when DirectoryName is null.
				var directory_name = this.DirectoryName;
				if ((directory_name != null))
				{
					return new LongDirectoryInfo(directory_name);
				}
				return null;
			}
		}
		/// <summary>
		/// Gets a string that represents the full directory of this LongFileInfo.
		/// </summary>
		public string DirectoryName
		{
			get
			{
				return LongPath.GetDirectoryName(this.m_FullPath);
			}
		}

		/// <summary>
		/// Gets a value indicating whether a file exists.
		/// </summary>
		/// <returns>true if ComponentPro.IO.LongFileInfo refers to an existing file; false if the file does not exist or if the ComponentPro.IO.LongFileInfo is referring to a directory.</returns>
		public override bool Exists
		{
			get
			{
				// Refresh runs only while uninitialised, so later reads use cached data until
				// Refresh is called again.
				if (((this.m_DataInitialised == LongFileSystemInfo.InitializationState._Uninitialised)))
				{
					this.Refresh();
				}
				// False both when the lookup failed (error state) and when the path names a
				// directory.
				return ((this.m_DataInitialised == LongFileSystemInfo.InitializationState._Initialised) 
							&& !((((this.m_FindData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory))));
			}
		}
		/// <summary>
		/// Gets the size, in bytes, of the current file.
		/// </summary>
		/// <returns>The size of the current file in bytes.</returns>
		public long Length
		{
			get
			{
				return this.InternalLength();
			}
		}

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		public override string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Initializes a new instance of the LongFile class, which acts as a wrapper for a file path.
		/// </summary>
		/// <param name="fileName">The fully qualified name of the new file, or the relative file name. Do not end the path with the backslash character ('\'). Only backslash characters can be used to separate or match the directory levels. Alternate characters are not supported.</param>
		public LongFileInfo(string fileName)
		{
			// The path as given is kept for ToString, while all file operations use the resolved
			// full path.
			this.m_OriginalPath = fileName;
			this.m_FullPath = LongPath.GetFullPath(fileName);
			// The name comes from the path as given, not from the resolved full path.
			this._name = LongPath.GetFileName(fileName);
			this._displayName = InternalDisplayName(fileName);

			LongPath.NativeCalled = true;            
		}

		/// <summary>
		/// Returns the text shown for this file, which is the path as it was given.
		/// </summary>
		/// <param name="path">The path as given to the constructor.</param>
		/// <returns>The display name.</returns>
		private string InternalDisplayName(string path)
		{
			return path;
		}

		private long InternalLength()
		{
			LongPath.NativeCalled = true;

			// Same lazy load as Exists; data is fetched once and then cached.
			if (((this.m_DataInitialised == LongFileSystemInfo.InitializationState._Uninitialised)))
			{
				this.Refresh();
			}
			// Unlike Exists, which returns false on a failed lookup, Length raises the stored
			// Win32 error for the full path.
			if ((this.m_DataInitialised == LongFileSystemInfo.InitializationState._Error))
			{
				__Error.WinIOError(this.m_ErrorCode, this.m_FullPath);
			}
			// The size is split into two 32-bit halves. The mask keeps only the low 32 bits, so a
			// low half with its top bit set is not sign-extended over the high half. With high 1
			// and low 5, the length is 4294967301.
			return (long)(((long)this.m_FindData.nFileSizeHigh << 32 | (long)this.m_FindData.nFileSizeLow & 4294967295L));
		}

		/// <summary>
		/// Creates a StreamWriter that appends text to the file represented by the current LongFileInfo. 
		/// </summary>
		/// <returns>A new StreamWriter that appends text to the specified file.</returns>
		public StreamWriter AppendText ()
		{
			// Same call as CreateText except for the true flag.
			return LongFile.InternalAppendText(this.m_FullPath, true);
		}
		/// <summary>
		/// Creates a copy of an existing file in a new file. An exception is thrown if the destination file already exists.
		/// </summary>
		/// <param name="destFileName ">The name of the new file to copy to.</param>
		/// <returns>A new file with a fully qualified path.</returns>
		public LongFileInfo CopyTo (string destFileName)
		{
			return CopyTo (destFileName, false);
		}
		/// <summary>
		/// Creates a copy of an existing file in a new file. An exception is raised if the destination file already exists. Use the Copy(String, String, Boolean) method to allow an existing file to be overwritten.
		/// </summary>
		/// <param name="destFileName">The name of the new file to copy to.</param>
		/// <param name="overwrite">true if the destination file can be overwritten; otherwise, false.</param>
		/// <returns>A new file, or an overwrite of an existing file if overwrite is true. If the file exists and overwrite is false, an IOException is thrown.</returns>
		public LongFileInfo CopyTo (string destFileName, bool overwrite)
		{
			// If the copy throws, no info object is returned; the destination object is built only
			// after a successful copy.
			LongFile.Copy (this.m_FullPath, destFileName, overwrite);
			// Built from destFileName as given, so its ToString shows that path; its data loads on
			// first Exists or Length.
			return new LongFileInfo (destFileName);
		}
		/// <summary>
		/// Creates a file. 
		/// </summary>
		/// <returns>A new file.</returns>
		public FileStream Create ()
		{
			return LongFile.Create (this.m_FullPath);
		}
		/// <summary>
		/// Creates a StreamWriter that writes a new text file. 
		/// </summary>
		/// <returns>A new StreamWriter instance.</returns>
		public StreamWriter CreateText ()
		{
			// Same call as AppendText except for the false flag.
			return LongFile.InternalAppendText (this.m_FullPath, false);
		}
		/// <summary>
		/// Deletes the file without notification, regardless of the file's current read-only attribute.
		/// </summary>
		public override void Delete ()
		{
			LongFile.Delete (this.m_FullPath);
		}
		/// <summary>
		/// Moves a specified file to a new location, providing the option to specify a new file name. If the file already exists, an exception is thrown.
		/// 
		/// This method work with a file, and regards a directory or volume as another file. MoveTo work  across volume. It's means that 
		/// your old file and new file can be in a different volume.
		/// </summary>
		/// <param name="destFileName">The new path for the file.</param>
		public void MoveTo (string destFileName)
		{
			// m_FullPath is not updated, so this object still refers to the old location after the
			// move.
			LongFile.Move (this.m_FullPath, destFileName);
		}
		/// <summary>
		/// Opens a file in the specified mode with read, write, or read/write access and no sharing. 
		/// </summary>
		/// <param name="mode">A FileMode constant specifying the mode (for example, Open or Append) in which to open the file.</param>
		/// <returns>A file opened in the specified mode, with read/write access and unshared.</returns>
		public FileStream Open (FileMode mode)
		{
			// Defaults to read/write access with no sharing.
			return Open (mode, FileAccess.ReadWrite, FileShare.None);
		}
		/// <summary>
		/// Opens a file in the specified mode with the specified access and no sharing.
		/// </summary>
		/// <param name="mode">A FileMode constant specifying the mode (for example, Open or Append) in which to open the file.</param>
		/// <param name="access">A FileAccess constant specifying whether to open the file with Read, Write, or ReadWrite file access.</param>
		/// <returns>A file opened in the specified mode and access, and unshared.</returns>
		public FileStream Open (FileMode mode, FileAccess access)
		{
			return Open (mode, access, FileShare.None);
		}
		/// <summary>
		/// Opens a file in the specified mode with the specified access and sharing options. 
		/// </summary>
		/// <param name="mode">A FileMode constant specifying the mode (for example, Open or Append) in which to open the file.</param>
		/// <param name="access">A FileAccess constant specifying whether to open the file with Read, Write, or ReadWrite file access.</param>
		/// <param name="share">A FileShare constant specifying the type of access other FileStreams have to this file.</param>
		/// <returns>An unshared FileStream that provides access to the specified file, with the specified mode, access, and sharing options.</returns>
		public FileStream Open (FileMode mode, FileAccess access, FileShare share)
		{
			// Every mode and access combination goes through here with a 4096-byte buffer and
			// SequentialScan.
			return LongFile.InternalOpen (this.m_FullPath, mode, access, share, 4096, FileOptions.SequentialScan);
		}
		/// <summary>
		/// Creates a read-only FileStream. 
		/// </summary>
		/// <returns>A new read-only FileStream object. </returns>
		public FileStream OpenRead ()
		{
			// Unlike Open, this allows other readers to share the file and uses no SequentialScan
			// hint.
			return LongFile.InternalOpen (this.m_FullPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.None);
		}
		/// <summary>
		/// Opens an existing UTF-8 encoded text file for reading.
		/// </summary>
		/// <returns>A StreamReader on the new instance.</returns>
		public StreamReader OpenText ()
		{
			return LongFile.InternalOpenText (this.m_FullPath, System.Text.Encoding.UTF8, true, 1024);
		}
		/// <summary>
		/// Creates a write-only FileStream. 
		/// </summary>
		/// <returns>A new write-only unshared FileStream object.</returns>
		public FileStream OpenWrite ()
		{
			// OpenOrCreate creates a missing file and keeps existing content without truncating
			// it.
			return LongFile.Open (this.m_FullPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
		}
		/// <summary>
		/// Returns the file name as it was given.
		/// </summary>
		/// <returns>Original file name</returns>
		public override string ToString ()
		{
			// Returns the path as given, not the resolved full path.
			return _displayName;
		}
		/// <summary>
		/// Encrypts a file so that only the account used to encrypt the file can decrypt it.
		/// </summary>
		public void Encrypt ()
		{
			LongFile.Encrypt (this.m_FullPath);
		}
		/// <summary>
		/// Decrypts a file that was encrypted by the current account using the ComponentPro.IO.LongFile.Encrypt(System.String) method.
		/// </summary>
		public void Decrypt ()
		{
			LongFile.Decrypt(this.m_FullPath);
		}
		/// <summary>
		/// Gets or sets a value that determines if the current file is read only.
		/// </summary>
		/// <returns>true if the current file is read only; otherwise, false.</returns>
		public bool IsReadOnly
		{
			get
			{
				// Reads Attributes from the file's data.
				return ((this.Attributes & FileAttributes.ReadOnly) != 0);
			}
			set
			{
				// Read-modify-write, so every other attribute bit is kept; only ReadOnly changes.
				if (value)
				{
					this.Attributes = (this.Attributes | FileAttributes.ReadOnly);
				}
				else
				{
					this.Attributes = (this.Attributes & (~ FileAttributes.ReadOnly));
				}
			}
		}

		/// <summary>
		/// Replaces the contents of a specified file with the file of the current LongFileInfo object, deleting the original file, and creating a backup of the replaced file.
		/// </summary>
		/// <param name="destinationFilename">The name of a file to replace with the current file.</param>
		/// <param name="backupFilename">The name of a file with which to create a backup of the file. replaced</param>
		/// <returns>A ComponentPro.IO.LongFileInfo object that encapsulates information about the file described by the destinationFilename parameter.</returns>
		public LongFileInfo Replace (string destinationFilename, string backupFilename)
		{
			return Replace (destinationFilename, backupFilename, false);
		}
		/// <summary>
		/// Replaces the contents of a specified file with the file described by the current LongFileInfo object, deleting the original file, and creating a backup of the replaced file. Also specifies whether to ignore merge errors.
		/// </summary>
		/// <param name="destinationFilename">The name of a file to replace with the current file.</param>
		/// <param name="backupFilename">The name of a file with which to create a backup of the file replaced.</param>
		/// <param name="ignoreMetadataErrors">true to ignore merge errors (such as attributes and ACLs) from the replaced file to the replacement file; otherwise false.</param>
		/// <returns>A ComponentPro.IO.LongFileInfo object that encapsulates information about the file described by the destFileName parameter.</returns>
		public LongFileInfo Replace (string destinationFilename, string backupFilename, bool ignoreMetadataErrors)
		{
			// The returned object describes the destination; this object still points at the
			// source path.
			LongFile.Replace (this.m_FullPath, destinationFilename, backupFilename, ignoreMetadataErrors);
			return new LongFileInfo (destinationFilename);
		}

		/// <summary>
		/// Gets a FileSecurity object that encapsulates the access control list (ACL) entries for the file described by the current LongFileInfo object.
		/// </summary>
		/// <returns>A FileSecurity object that encapsulates the access control rules for the current file.</returns>
		public FileSecurity GetAccessControl()
		{
			return LongFile.GetAccessControl(this.m_FullPath);
		}
		/// <summary>
		/// Gets a FileSecurity object that encapsulates the specified type of access control list (ACL) entries for the file described by the current LongFileInfo object.
		/// </summary>
		/// <param name="includeSections">One of the enumeration values that specifies the type of access control list (ACL) information to receive.</param>
		/// <returns>A FileSecurity object that encapsulates the access control rules for the file described by the current LongFileInfo object.</returns>
		public FileSecurity GetAccessControl(AccessControlSections includeSections)
		{
			return LongFile.GetAccessControl(m_FullPath, includeSections);
		}
		/// <summary>
		/// Applies access control list (ACL) entries described by a FileSecurity object to the file described by the current LongFileInfo object.
		/// </summary>
		/// <param name="security">A FileSecurity object that describes an access control list (ACL) entry to apply to the current file.</param>
		public void SetAccessControl(FileSecurity security)
		{
			LongFile.SetAccessControl (m_FullPath, security);
		}
	}
}
