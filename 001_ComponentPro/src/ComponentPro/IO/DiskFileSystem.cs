using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading;
using System.Globalization;
using ComponentPro;
using ComponentPro.IO.LongPath;

namespace ComponentPro.IO
{
	/// <summary>
	/// Represents a file system that stores its files on the local disk.
	/// </summary>
	[ToolboxItem( false )]
	public class DiskFileSystem : FileSystem, IDiskCompatibleFileSystem
	{
		/// <summary>
		/// Upper bound, in milliseconds, on how long DeleteDirectorySync polls for the directory to
		/// disappear after the delete call returns.
		/// </summary>
		private const int DirectoryDeleteTimeout = 2000;

		/// <summary>
		/// Returns a <see cref="DiskFileSystem"/> instance for general use.
		/// </summary>
		public static readonly DiskFileSystem Default = new DiskFileSystem();
		#region Private/Internal Members
		/// <summary>
		/// Both the primary and alternate separators are accepted, so "C:/a" and "C:\a" split the
		/// same way in GetDirectoryName and GetFileName.
		/// </summary>
		private static readonly char[] DirectorySeparatorChars = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
		internal static readonly char[] InvalidLocalPathChars = Path.GetInvalidPathChars();
		
		/// <summary>
		/// Not supported in this API.
		/// </summary>
		/// <returns>Not supported in this API.</returns>
		[EditorBrowsable( EditorBrowsableState.Never ),
		Browsable( false )]
		public override FileInfoBase CreateFileInfo( string path, string originalPath, bool isFile )
		{
			// The originalPath argument is ignored; the info object is built from path alone.
			return new DiskFileInfo( path, isFile, this, OptionValue.No );
		}

		protected internal override FileInfoBase CreateFileInfoSync( string path, GetItemInfoParts infoParts, AsyncOperation asyncOp )
		{
			return new DiskFileInfo( path, this );
		}

		protected internal override FileInfoCollection CreateItemCollection()
		{
			return new FileInfoCollection<DiskFileInfo>();
		}

		/// <summary>
		/// The current directory is moved off the target first, because a process cannot remove a
		/// directory it is currently sitting in or below.
		/// </summary>
		protected internal override void DeleteDirectorySync( string path, ProgressFileItem item, AsyncOperation asyncOp )
		{
			path = NormalizePath( ResolvePath( path ) );
			string currentDirectory = Directory.GetCurrentDirectory();
			// Matches the target itself ignoring case, or any directory beneath it, before moving
			// to the parent.
			if( ( string.Compare( currentDirectory, path, StringComparison.OrdinalIgnoreCase ) == 0 ) ||
				FileSystemPath.IsSubPath( currentDirectory, path, FileSystemPath.WindowsDirectorySeparators, true ) )
			{
				Directory.SetCurrentDirectory( GetDirectoryName( path ) );
			}
			// After this call returns the directory may still be listed for a short while, so
			// existence is polled below.
			LongDirectory.Delete( path );

			//attempt to wait until the directory is deleted, because a delete request can be
			//initiated, but the deletion can take some time.
			int tickCount = Environment.TickCount;
			while( LongDirectory.Exists( path ) )
			{
				// Environment.TickCount differences stay correct across the 32-bit wrap, so the
				// elapsed check holds even if the counter rolls over during the wait.
				if( Environment.TickCount - tickCount >= DirectoryDeleteTimeout )
				{
					throw new FileSystemException( string.Format(
						"Timeout exceeded while deleting empty directory '{0}'.", path ),
						FileSystemExceptionStatus.CannotDeleteDirectory );
				}
				Thread.Sleep( 10 ); //try again in 10 ms
			}
		}

		protected internal override long TransferDataFromStreamToFileSync( ProgressFileItem currentProgressFileItem,
			Stream source, AsyncOperation asyncOp )
		{
			// A zero destination offset starts a fresh file, truncating any old one; a non-zero
			// offset appends to resume a partial transfer, so the existing length must equal the
			// offset.
			using( FileStream target = c_VF.c_XF( currentProgressFileItem.DestinationFileInfo.FullName,
				currentProgressFileItem.DestinationOffset == 0 ? FileMode.Create : FileMode.Append,
				FileAccess.Write, FileShare.Read ) )
			{
				return MemoryFileSystem.CopyStreamInternal( currentProgressFileItem, source, target, asyncOp );
			}
		}

		protected internal override long TransferDataFromFileToStreamSync(
			bool forComparison, ProgressFileItem currentProgressFileItem, Stream destinationStream, AsyncOperation asyncOp )
		{
			// ReadWrite sharing lets the source be read while another process still has it open
			// for writing.
			using( FileStream source = c_VF.c_XF( currentProgressFileItem.SourceFileInfo.FullName, FileMode.Open,
				FileAccess.Read, FileShare.ReadWrite ) )
			{
				return MemoryFileSystem.GetStreamInternal( forComparison, currentProgressFileItem, source, destinationStream, asyncOp );
			}
		}

		protected internal override Stream GetStreamForWriting( FileInfoBase file, long offset, AsyncOperation asyncOp )
		{
			// For a positive offset the file is kept and the stream positioned there, so writing
			// resumes in place; otherwise the file is created or truncated.
			if( offset > 0 )
			{
				// OpenOrCreate keeps existing bytes past the offset; they are overwritten only as
				// far as new data reaches.
				FileStream stream = c_VF.c_XF( file.FullName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite );
				stream.Seek( offset, SeekOrigin.Begin );
				return stream;
			}
			else
			{
				return c_VF.c_XF( file.FullName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite );
			}
		}

		protected internal override Stream GetStreamForReading( FileInfoBase file, long offset, AsyncOperation asyncOp )
		{
			FileStream stream = c_VF.c_XF( file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
			// A zero or negative offset reads from the start of the file.
			if( offset > 0 )
			{
				stream.Seek( offset, SeekOrigin.Begin );
			}
			return stream;
		}

		protected internal override FileInfoBase GetItemInfoSync( string path, GetItemInfoParts parts, AsyncOperation asyncOp )
		{
			DiskFileInfo info = new DiskFileInfo( path, this );
			// A path that does not exist yields null rather than an exception.
			if( !info.Exists )
			{
				return null;
			}
			return info;
		}

		/// <summary>
		/// Listing through the long-path API, used when the path is too long for the regular
		/// System.IO calls.
		/// </summary>
		private DiskFileInfoCollection ListLongDirectoryInternal( string path, string basePath, SearchCondition searchCondition,
			bool includeDirs )
		{
			DiskFileInfoCollection results = new DiskFileInfoCollection();
			string[] filesInDir = LongDirectory.GetFiles( path );
			string[] directoriesInDir = LongDirectory.GetDirectories( path );
			// UnfilteredCount records the total entries found before the search condition is
			// applied.
			results.UnfilteredCount = filesInDir.Length + directoriesInDir.Length;

			//first check for files
			for( int i = 0; i < filesInDir.Length; i++ )
			{
				DiskFileInfo diskFile = new DiskFileInfo( filesInDir[ i ], true, this, OptionValue.Auto );
				if( ( searchCondition == null ) || searchCondition.Matches( diskFile, basePath, false ) )
				{
					results.Add( diskFile );
				}
			}
			//next check for directories
			for( int i = 0; i < directoriesInDir.Length; i++ )
			{
				DiskFileInfo diskFile = new DiskFileInfo( directoriesInDir[ i ], false, this, OptionValue.Auto );
				// With includeDirs set, directories are always added regardless of the search
				// condition, so recursive walks can still descend into them.
				if( includeDirs || ( searchCondition == null ) || searchCondition.Matches( diskFile, basePath, false ) )
				{
					results.Add( diskFile );
				}
			}
			return results;
		}

		protected internal override FileInfoCollection ListDirectorySync( string path, string basePath,
			SearchCondition searchCondition, ListDirFlags flags, AsyncOperation asyncOp )
		{
			path = ( path == null ) ? GetCurrentDirectorySync( asyncOp ) : ResolvePath( path );
			DiskFileInfoCollection results = new DiskFileInfoCollection();
			bool includeDirs = ( flags & ListDirFlags.AlwaysIncludeDirs ) != 0;

			//fixing any directory issues
			if( ( path.Length == 2 ) && ( path[ 1 ] == ':' ) )
				path = path + "\\";

			//use the regular API when the path length allows it, otherwise the long-path API
			if( !c_FH.c_GH( path ) )
			{
				return ListLongDirectoryInternal( path, basePath, searchCondition, includeDirs );
			}

			try
			{
				// Any PathTooLongException thrown here falls back to the long-path listing.
				string[] filesInDir = Directory.GetFiles(path);
				string[] directoriesInDir = Directory.GetDirectories(path);
				results.UnfilteredCount = filesInDir.Length + directoriesInDir.Length;

				//first check for files
				for (int i = 0; i < filesInDir.Length; i++)
				{
					DiskFileInfo diskFile = new DiskFileInfo(filesInDir[i], true, this, OptionValue.Auto);
					if ((searchCondition == null) || searchCondition.Matches(diskFile, basePath, false))
					{
						results.Add(diskFile);
					}
				}
				//next check for directories
				for (int i = 0; i < directoriesInDir.Length; i++)
				{
					DiskFileInfo diskFile = new DiskFileInfo(directoriesInDir[i], false, this, OptionValue.Auto);
					if (includeDirs || (searchCondition == null) || searchCondition.Matches(diskFile, basePath, false))
					{
						results.Add(diskFile);
					}
				}
			}
			catch (PathTooLongException)
			{
				//Input path must be too long for non-long-API, try the long API
				return ListLongDirectoryInternal(path, basePath, searchCondition, includeDirs);
			}
			return results;
		}

		protected internal override bool DirectoryExistsSync( string path, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			return LongDirectory.Exists( path );
		}

		protected internal override string GetCurrentDirectorySync( AsyncOperation asyncOp )
		{
			// The process current directory is read only once and cached; later changes go only
			// through SetCurrentDirectorySync and never touch the process.
			if( cachedCurrentDirectory == null )
			{
				try
				{
					// On failure the cache stays null and null is returned, so the next call tries
					// again.
					cachedCurrentDirectory = Directory.GetCurrentDirectory();
				}
				catch
				{
				} //unlikely
			}
			return cachedCurrentDirectory;
		}

		protected internal override void SetCurrentDirectorySync( string path, AsyncOperation asyncOp )
		{
			// Only the cached value changes; the process working directory is left as is.
			path = GetFullPath( path );
			cachedCurrentDirectory = path;
		}

		protected internal override bool IsRootPath( string path )
		{
			if( path != null )
			{
				// "\", "C:" and "C:\" are treated as roots; longer paths are never roots here.
				if( ( path.Length == 1 ) && FileSystemPath.IsSeparator( path[ 0 ], DirectorySeparators ) )
				{
					return true;
				}
				else if( ( path.Length == 2 ) && ( path[ 1 ] == ':' ) )
				{
					return true;
				}
				else if( ( path.Length == 3 ) && ( path[ 1 ] == ':' ) && FileSystemPath.IsSeparator( path[ 2 ], DirectorySeparators ) )
				{
					return true;
				}
			}
			return false;
		}

		public override bool IsPathRooted( string path )
		{
			return Path.IsPathRooted( path );
		}

		/// <summary>
		/// An empty second part returns the first part unchanged; a rooted second part replaces the
		/// first entirely.
		/// </summary>
		public override string CombinePath( string path1, string path2 )
		{
			if( string.IsNullOrEmpty( path2 ) )
			{
				return path1;
			}
			else if( string.IsNullOrEmpty( path1 ) || IsPathRooted( path2 ) )
			{
				return path2;
			}
			else
			{
				char lastChar = path1[ path1.Length - 1 ];
				// A separator is inserted only when the first part does not already end in one or
				// in a volume separator, so "C:" + "a" gives "C:a" and "C:\" + "a" gives "C:\a".
				if( ( lastChar != Path.DirectorySeparatorChar ) && ( lastChar != Path.AltDirectorySeparatorChar ) &&
					( lastChar != Path.VolumeSeparatorChar ) )
				{
					return path1 + Path.DirectorySeparatorChar + path2;
				}
				else
				{
					return path1 + path2;
				}
			}
		}

		public override string GetDirectoryName( string path )
		{
			// A UNC path such as "\\server" has no parent, so it is returned unchanged.
			if( ( path.Length > 2 ) && ( path[ 0 ] == '\\' ) && ( path[ 1 ] == '\\' ) && ( path.LastIndexOfAny( DirectorySeparators ) == 1 ) )
				return path;
			string result = FileSystemPath.GetDirectoryName( path, DirectorySeparators );
			// "C:" alone would mean the drive's current directory, so the root separator is
			// appended, giving "C:\".
			if( ( result.Length == 2 ) && ( result[ 1 ] == ':' ) )
			{
				result = result + '\\';
			}
			return result;
		}

		public override string GetFileName( string path )
		{
			return FileSystemPath.GetFileName( path, DirectorySeparators );
		}

		public override char[] DirectorySeparators { get { return DirectorySeparatorChars; } }
		public override char[] InvalidPathChars { get { return InvalidLocalPathChars; } }

		protected internal override FileSystem Clone()
		{
			DiskFileSystem result = new DiskFileSystem();
			CopyMembersToAnotherSystem( result );
			return result;
		}

		protected internal override void ValidatePath( string path, string paramName )
		{
			FileSystemPath.ValidateLocalPath( path, paramName );
		}

		protected internal override void ValidatePathCanBeEmpty( string path, string paramName )
		{
			FileSystemPath.ValidateLocalPathCanBeEmpty( path, paramName );
		}

		protected internal override CanGetStreamResult CanGetStreamForWriting{ get { return CanGetStreamResult.Yes; } }
		protected internal override CanGetStreamResult CanGetStreamForReading{ get { return CanGetStreamResult.Yes; } }

		/// <summary>
		/// Exceptions pass through unchanged; the disk system adds no translation.
		/// </summary>
		protected internal override Exception ProcessException( Exception x )
		{
			return x;
		}

		//sync version of the API always, use only for sync operations
		private string cachedCurrentDirectory;
		/// <summary>
		/// A null basePath falls back to the cached current directory, not the process one.
		/// </summary>
		private string ResolvePath( string basePath, string path )
		{
			if( Path.IsPathRooted(path) )
			{
				return path;
			}
			return CombinePath( ( basePath ?? GetCurrentDirectorySync( null ) ), path );
		}
		internal string ResolvePath( string path )
		{
			return ResolvePath( null, path );
		}

		protected override string GetFullPathSync( string path, AsyncOperation asyncOp )
		{
			path = base.GetFullPathSync( path, asyncOp );
			// Same drive-root rule as GetDirectoryName: "C:" becomes "C:\".
			if( ( path.Length == 2 ) && ( path[ 1 ] == ':' ) )
				return path + "\\";

			return path;
		}

		public override string NormalizePath( string path, char[] separators, bool normalizeSpecialDirs, OptionValue persistLeadingSeparator, OptionValue persistEndSeparator )
		{
			// For UNC paths the two leading backslashes are re-added by hand, and leading
			// separators are not kept by the shared normalizer, so exactly two remain.
			if( ( path.Length > 2 ) && ( path[ 0 ] == '\\' ) && ( path[ 1 ] == '\\' ) )
				return @"\\" + FileSystemPath.NormalizePath( path, separators, normalizeSpecialDirs, OptionValue.No, persistEndSeparator );
			else
				return FileSystemPath.NormalizePath( path, separators, normalizeSpecialDirs, persistLeadingSeparator, persistEndSeparator );
		}

		protected internal override void DeleteFileSync( string path, ProgressFileItem item, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			LongFile.Delete( path );
		}

		protected internal override bool FileExistsSync( string filePath, AsyncOperation asyncOp )
		{
			filePath = ResolvePath( filePath );
			return LongFile.Exists( filePath );
		}

		protected internal override void RenameSync( string path, string newPath, ProgressFileItem item, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			newPath = ResolvePath( newPath );
			// Anything that is not an existing file is treated as a directory; a missing path
			// therefore fails inside the directory move.
			if( LongFile.Exists( path ) )
			{
				LongFile.Move( path, newPath );
			}
			else
			{
				LongDirectory.Move( path, newPath );
			}
		}

		protected internal override void SetLastWriteTimeSync( string path, DateTime lastWriteTime, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			// Same rule as RenameSync: anything that is not a file falls to the directory API.
			if( LongFile.Exists( path ) )
			{
				LongFile.SetLastWriteTime( path, lastWriteTime );
			}
			else
			{
				LongDirectory.SetLastWriteTime( path, lastWriteTime );
			}
		}

		protected internal override DateTime GetLastWriteTimeSync( string path, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			if( LongFile.Exists( path ) )
			{
				return LongFile.GetLastWriteTime( path );
			}
			else
			{
				return LongDirectory.GetLastWriteTime( path );
			}
		}

		protected internal override long GetFileLengthSync( string filePath, AsyncOperation asyncOp )
		{
			filePath = ResolvePath( filePath );
			DiskFileInfo fileInfo = new DiskFileInfo( filePath );
			fileInfo.RefreshSync( asyncOp );
			return fileInfo.Length;
		}

		protected internal override bool EnsuresDirectoryCreatedSync( string directoryPath, ProgressFileItem item, AsyncOperation asyncOp )
		{
			directoryPath = ResolvePath( directoryPath );
			// Returns true only when the directory already existed, and false when this call
			// created it.
			if( !LongDirectory.Exists( directoryPath ) )
			{
				LongDirectory.CreateDirectory( directoryPath );
				return false;
			}
			return true;
		}

		protected internal override string CreateDirectorySync( string path, ProgressFileItem item, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			LongDirectory.CreateDirectory( path );
			return path;
		}
		#endregion

		/// <summary>
		/// Sets attributes for the specified file.
		/// </summary>
		/// <param name="info">An instance of <see cref="FileInfoBase"/> class representing
		/// the file.</param>
		/// <param name="attributes">A combination of the <see cref="System.IO.FileAttributes"/>
		/// enumeration values to set for the file.</param>
		public void SetAttributes( FileInfoBase info, FileAttributes attributes )
		{
			( this as IDiskCompatibleFileSystem ).SetAttributesSync( info, attributes, null );
		}

		void IDiskCompatibleFileSystem.SetAttributesSync( FileInfoBase info, FileAttributes attributes, AsyncOperation asyncOp )
		{
			// The path is used as given, without ResolvePath, unlike the string overload below.
			LongFile.SetAttributes( info.FullName, attributes );
		}

		/// <summary>
		/// Sets attributes for the specified file.
		/// </summary>
		/// <param name="file">A string representing a file path.</param>
		/// <param name="attributes">A combination of the <see cref="System.IO.FileAttributes"/>
		/// enumeration values to set for the file.</param>
		public void SetAttributes( string file, FileAttributes attributes )
		{
			( this as IDiskCompatibleFileSystem ).SetAttributesSync( file, attributes, null );
		}

		void IDiskCompatibleFileSystem.SetAttributesSync( string path, FileAttributes attributes, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			LongFile.SetAttributes( path, attributes );
		} 

		/// <summary>
		/// Calculates the specified type of checksum for the specified file system item.
		/// </summary>
		/// <param name="type">A <see cref="FileChecksumType"/> value that specifies the type of
		/// the checksum to calculate.</param>
		/// <param name="localPath">A string containing the path to the file to calculate the 
		/// checksum for.</param>
		/// <returns>A string containing the checksum.</returns>
		public static string CalculateLocalChecksum( FileChecksumType type, string localPath )
		{
			FileSystemPath.ValidateLocalPath( localPath, "localPath" );
			// A count of -1 means read to the end of the stream.
			return ComputeChecksum( type, localPath, 0L, -1L );
		}

		/// <summary>
		/// Calculates the specified type of checksum of the specified substream from the specified file.
		/// </summary>
		/// <param name="type">A <see cref="FileChecksumType"/> value that specifies the type of
		/// the checksum to calculate.</param>
		/// <param name="localPath">A string containing the path to the file to calculate the 
		/// checksum for.</param>
		/// <param name="offset">The offset, in bytes, to the subset to begin calculating the
		/// checksum from.</param>
		/// <param name="count">The number of bytes to calculate the checksum from.</param>
		/// <remarks><paramref name="offset"/> and <paramref name="count"/> together constitute the
		/// subset of the file that this method calculates its checksum for.</remarks>
		/// <returns>A string containing the checksum.</returns>
		public static string CalculateLocalChecksum( FileChecksumType type, string localPath, long offset, long count )
		{
			c_DY.c_JY( offset, "offset", count, "count" );
			FileSystemPath.ValidateLocalPath( localPath, "localPath" );
			return ComputeChecksum( type, localPath, offset, count );
		}

		/// <summary>
		/// Calculates the specified type of checksum of the file whose contents are read from the
		/// specified stream.
		/// </summary>
		/// <param name="type">A <see cref="FileChecksumType"/> value that specifies the type of
		/// the checksum to calculate.</param>
		/// <param name="input">A <see cref="System.IO.Stream"/> to read the contents of the file
		/// whose checksum is to be calculated.</param>
		/// <returns>A string containing the checksum.</returns>
		public static string CalculateLocalChecksum( FileChecksumType type, Stream input )
		{
			if( input == null )
			{
				throw new ArgumentNullException( "input" );
			}
			return ComputeChecksum( type, input, -1L );
		}

		/// <summary>
		/// Calculates the specified type of checksum of the file whose contents are read from the
		/// specified stream.
		/// </summary>
		/// <param name="type">A <see cref="FileChecksumType"/> value that specifies the type of
		/// the checksum to calculate.</param>
		/// <param name="input">A <see cref="System.IO.Stream"/> to read the contents of the file
		/// whose checksum is to be calculated.</param>
		/// <param name="count">The number of bytes to calculate the checksum from.</param>
		/// <returns>A string containing the checksum.</returns>
		public static string CalculateLocalChecksum( FileChecksumType type, Stream input, long count )
		{
			if( input == null )
			{
				throw new ArgumentNullException( "input" );
			}
			// -1 means to the end; any smaller value is rejected, while 0 and up are byte limits.
			if( count < -1L )
			{
				throw new ArgumentOutOfRangeException( "count", count, "Argument is out of range of valid values." );
			}
			return ComputeChecksum( type, input, count );
		}

		protected internal override string GetFileChecksumSync( FileChecksumType type, string path, long offset, long length, AsyncOperation asyncOp )
		{
			path = ResolvePath( path );
			return ComputeChecksum( type, path, offset, length );
		}

		private static string ComputeChecksum( FileChecksumType type, string filePath, long offset, long count )
		{
			using( Stream input = c_VF.c_XF( filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) )
			{
				// A zero or negative offset starts from the beginning of the file.
				if( offset > 0 )
				{
					input.Seek( offset, SeekOrigin.Begin );
				}
				return ComputeChecksum( type, input, count );
			}
		}

		private static byte[] HashStream( HashAlgorithm algorithm, Stream input, long count )
		{
			if( count < 0L )
			{
				return algorithm.ComputeHash( input );
			}
			byte[] buffer = new byte[ 4096 ];
			while( count > 0L )
			{
				int bytesRead = input.Read( buffer, 0, (int)Math.Min( count, buffer.Length ) );
				if( bytesRead == 0 )
				{
					break;
				}
				algorithm.TransformBlock( buffer, 0, bytesRead, null, 0 );
				count -= bytesRead;
			}
			algorithm.TransformFinalBlock( buffer, 0, 0 );
			return algorithm.Hash;
		}

		private static string ComputeChecksum( FileChecksumType type, Stream input, long count )
		{
			switch( type )
			{
			case FileChecksumType.Crc:
				c_QG crc = new c_QG();
				byte[] buffer = new byte[ 4096 ];
				int bytesRead;
				for( ; ; )
				{
					// With a limit, each read asks for at most the bytes still owed, for example
					// 5000 left gives one read of 4096 then one of 904.
					if( count > -1L )
					{
						bytesRead = (int)Math.Min( count, buffer.Length );
					}
					else
					{
						bytesRead = buffer.Length;
					}
					bytesRead = input.Read( buffer, 0, bytesRead );
					if( count > -1L )
					{
						count -= bytesRead;
					}
					// The loop ends when the limit reaches zero, since a zero-byte request returns
					// 0, or at the end of the stream.
					if( bytesRead == 0 )
					{
						break;
					}
					crc.c_SG( buffer, 0, bytesRead );
				}

				// The 32-bit value is written most significant byte first, so 0x1234ABCD formats
				// as "1234abcd".
				buffer = new byte[ 4 ];
				buffer[ 3 ] = (byte)( crc.c_EH & 0xFF );
				buffer[ 2 ] = (byte)( ( crc.c_EH >> 8 ) & 0xFF );
				buffer[ 1 ] = (byte)( ( crc.c_EH >> 16 ) & 0xFF );
				buffer[ 0 ] = (byte)( ( crc.c_EH >> 24 ) & 0xFF );
				StringBuilder result = new StringBuilder();
				for( int index = 0; index < buffer.Length; index++ )
				{
					// CRC is lowercase hex while SHA-1 and MD5 below are uppercase; code comparing
					// checksums as strings depends on this case.
					result.AppendFormat( CultureInfo.InvariantCulture, "{0:x2}", buffer[ index ] );
				}
				return result.ToString();
			case FileChecksumType.SHA1:
				using( SHA1Managed sha = new SHA1Managed() )
				{
					// SHA-1 and MD5 hash up to the count limit, or to the end of the stream when
					// the count is -1.
					byte[] hashBytes = HashStream( sha, input, count );
					StringBuilder hashCode = new StringBuilder( 2 * hashBytes.Length );
					for( int index = 0; index < hashBytes.Length; index++ )
					{
						hashCode.AppendFormat( CultureInfo.InvariantCulture, "{0:X2}", hashBytes[ index ] );
					}
					return hashCode.ToString();
				}
			case FileChecksumType.MD5:
				using( MD5 md5 = MD5.Create() )
				{
					byte[] hash = HashStream( md5, input, count );
					StringBuilder sb = new StringBuilder( 2 * hash.Length );
					for( int i = 0; i < hash.Length; i++ )
					{
						sb.AppendFormat( CultureInfo.InvariantCulture, "{0:X2}", hash[ i ] );
					}
					return sb.ToString();
				}
			}
			// Any unsupported checksum type returns null.
			return null;
		}

		#region Feature Support
		/// <summary>
		/// Returns the supported features of the <b>DiskFileSystem</b> object.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public override FileSystemFeatures FileSystemFeatures
		{
			get
			{
				return FileSystemFeatures.ReconnectAfterCancel |
					FileSystemFeatures.CopyFileFromAnotherFileSystem |
					FileSystemFeatures.CopyFileToAnotherFileSystem |
					FileSystemFeatures.ResolveSymlink |
					FileSystemFeatures.ResumeCopyFrom |
					FileSystemFeatures.ResumeCopyTo |
					FileSystemFeatures.RequirePathNormalization |
					FileSystemFeatures.SameSystemFileCopy |
					FileSystemFeatures.ListDirectory |
					FileSystemFeatures.DiskFileSystemCompatible;
			}
		}

		/// <summary>
		/// Returns an array of all checksum types that can be calculated by this file system.
		/// </summary>
		/// <returns>An array of all <see cref="FileChecksumType"/> values that can be calculated
		/// by the file system.</returns>
		public override FileChecksumType[] GetSupportedChecksumTypes()
		{
			return new FileChecksumType[]{ FileChecksumType.Crc, FileChecksumType.MD5, FileChecksumType.SHA1 };
		}
		#endregion

		#region Misc
		/// <summary>
		/// Returns the string represenation of the object.
		/// </summary>
		public override string ToString()
		{
			return string.Format( "Disk File System: {0}, Thread Id: {1}", UniqueId, ThreadId );
		}
		#endregion
	}
}
