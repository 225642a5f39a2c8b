using System;
using System.Security.Cryptography;

namespace ComponentPro.IO
{
	/// <summary>
	/// Provides predefined file comparers.
	/// </summary>
	public static class FileComparers
	{
		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileSizeComparer"/> class.
		/// </summary>
		public static FileComparer FileSizeComparer { get { return new FileSizeComparer(); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileSizeComparer"/> class
		/// that checks for the resumability.
		/// </summary>
		/// <remarks>This instance returns <see cref="FileComparisonResult.Resumable"/> when the
		/// file should be resumable. Thus <see cref="ComponentPro.IO.FileCopyFilter.BiDiComparison"/>
		/// must be True to support resuming.</remarks>
		public static FileComparer FileSizeComparerWithResumabilityCheck { get { return new FileSizeComparer( true ); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileContentComparer"/> class.
		/// </summary>
		public static FileComparer FileContentComparer { get { return new FileContentComparer(); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileContentComparer"/> class
		/// that checks for the resumability.
		/// </summary>
		/// <remarks>This instance returns <see cref="FileComparisonResult.Resumable"/> when the
		/// file should be resumable. Thus <see cref="ComponentPro.IO.FileCopyFilter.BiDiComparison"/>
		/// must be True to support resuming.</remarks>
		public static FileComparer FileContentComparerWithResumabilityCheck { get { return new FileContentComparer( true ); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileAttributesComparer"/> class.
		/// </summary>
		public static FileComparer FileAttributesComparer { get { return new FileAttributesComparer(); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileChecksumComparer"/> class
		/// with the crc checksum type.
		/// </summary>
		public static FileComparer FileCrcChecksumComparer { get { return new FileChecksumComparer( FileChecksumType.Crc ); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileChecksumComparer"/> class
		/// with the SHA-1 checksum type.
		/// </summary>
		public static FileComparer FileSha1ChecksumComparer { get { return new FileChecksumComparer( FileChecksumType.SHA1 ); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileChecksumComparer"/> class
		/// with the MD5 checksum type.
		/// </summary>
		public static FileComparer FileMd5ChecksumComparer { get { return new FileChecksumComparer( FileChecksumType.MD5 ); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileNameComparer"/> class
		/// that compares file names ignoring the case.
		/// </summary>
		public static FileComparer FileNameComparer { get { return new FileNameComparer(); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileNameComparer"/> class
		/// that compares file names case-sensitively.
		/// </summary>
		public static FileComparer FileNameComparerCaseSensitive { get { return new FileNameComparer( false ); } }

		/// <summary>
		/// Gets a new instance of the <see cref="ComponentPro.IO.FileLastWriteTimeComparer"/> class.
		/// </summary>
		public static FileComparer FileLastWriteTimeComparer { get { return new FileLastWriteTimeComparer(); } }
	}

	/// <summary>
	/// A file comparer that compares files by size.
	/// </summary>
	public class FileSizeComparer : FileComparer
	{
		/// <summary>
		/// When set, a master file larger than the target is reported as Resumable instead of
		/// NotEqual.
		/// </summary>
		private readonly bool checkResumability;

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPro.IO.FileSizeComparer"/> class.
		/// </summary>
		public FileSizeComparer()
			: this( false )
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPro.IO.FileSizeComparer"/> class
		/// provided whether to check for resumability.
		/// </summary>
		/// <param name="checkForResumability">If true then <see cref="FileComparisonResult.Resumable"/>
		/// value can be returned based on whether file should be resumable.</param>
		public FileSizeComparer( bool checkForResumability )
		{
			checkResumability = checkForResumability;
		}

		/// <summary>
		/// Compares files.
		/// </summary>
		/// <param name="masterFile">A <see cref="FileInfoBase"/> value that specifies the master file.</param>
		/// <param name="targetFiles">An array of <see cref="FileInfoBase"/>s that specifies the files
		/// to be compared with the master file.</param>
		/// <returns>An array of <see cref="FileComparisonResult"/>s that specifies the result of
		/// the comparison operation.</returns>
		public override FileComparisonResult[] Compare( FileInfoBase masterFile, FileInfoBase[] targetFiles )
		{
			// Each result lines up with the target at the same index; a null target always counts
			// as NotEqual.
			FileComparisonResult[] results = new FileComparisonResult[ targetFiles.Length ];
			if( checkResumability )
			{
				for( int index = 0; index < targetFiles.Length; index++ )
				{
					FileInfoBase targetFile = targetFiles[ index ];
					if( targetFile != null )
					{
						// Resumable means the target is shorter, so copying can continue from the
						// target's length; a longer target cannot be resumed and is NotEqual.
						if( masterFile.Length == targetFile.Length )
						{
							//equal
							results[ index ] = FileComparisonResult.Equal;
						}
						else if( masterFile.Length > targetFile.Length )
						{
							//resumable
							results[ index ] = FileComparisonResult.Resumable;
						}
						else
						{
							//not equal
							results[ index ] = FileComparisonResult.NotEqual;
						}
					}
					else
					{
						// targetFile is null
						results[ index ] = FileComparisonResult.NotEqual;
					}
				}
			}
			else
			{
				for( int index = 0; index < targetFiles.Length; index++ )
				{
					FileInfoBase targetFile = targetFiles[ index ];
					results[ index ] =
						( ( targetFile != null ) && ( masterFile.Length == targetFile.Length ) ) ?
						FileComparisonResult.Equal :
						FileComparisonResult.NotEqual;
				}
			}
			return results;
		}
	}

	/// <summary>
	/// A file comparer that compares file attributes.
	/// </summary>
	public class FileAttributesComparer : FileComparer
	{
		/// <summary>
		/// Only the attribute bits in this mask take part in the comparison; all other bits are
		/// ignored.
		/// </summary>
		private const int ComparedAttributesMask = 18615;

		/// <summary>
		/// Compares files.
		/// </summary>
		/// <param name="masterFile">A <see cref="FileInfoBase"/> value that specifies the master file.</param>
		/// <param name="targetFiles">An array of <see cref="FileInfoBase"/>s that specifies the files
		/// to be compared with the master file.</param>
		/// <returns>An array of <see cref="FileComparisonResult"/>s that specifies the result of
		/// the comparison operation.</returns>
		public override FileComparisonResult[] Compare( FileInfoBase masterFile, FileInfoBase[] targetFiles )
		{
			FileComparisonResult[] results = new FileComparisonResult[ targetFiles.Length ];
			for( int index = 0; index < results.Length; index++ )
			{
				FileInfoBase targetFile = targetFiles[ index ];
				results[ index ] =
					( ( targetFile != null ) && ( (int)masterFile.Attributes & ComparedAttributesMask ) ==
					( (int)targetFile.Attributes & ComparedAttributesMask ) ) ?
					FileComparisonResult.Equal :
					FileComparisonResult.NotEqual;
			}
			return results;
		}
	}

	/// <summary>
	/// A file comparer that compares files by names only.
	/// </summary>
	public class FileNameComparer : FileComparer
	{
		private readonly bool ignoreCase;

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPro.IO.FileNameComparer"/> class
		/// that compares file names ignoring the case.
		/// </summary>
		public FileNameComparer()
			: this( true )
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPro.IO.FileNameComparer"/> class
		/// provided a value that specifies whether the comparison should ignore the case.
		/// </summary>
		/// <param name="ignoreCase">True to perform case-insensitive comparison (case will be ignored),
		/// False to do case-sensitive comparison.</param>
		public FileNameComparer( bool ignoreCase )
		{
			this.ignoreCase = ignoreCase;
		}

		/// <summary>
		/// Compares files.
		/// </summary>
		/// <param name="masterFile">A <see cref="FileInfoBase"/> value that specifies the master file.</param>
		/// <param name="targetFiles">An array of <see cref="FileInfoBase"/>s that specifies the files
		/// to be compared with the master file.</param>
		/// <returns>An array of <see cref="FileComparisonResult"/>s that specifies the result of
		/// the comparison operation.</returns>
		public override FileComparisonResult[] Compare( FileInfoBase masterFile, FileInfoBase[] targetFiles )
		{
			FileComparisonResult[] results = new FileComparisonResult[ targetFiles.Length ];
			for( int index = 0; index < results.Length; index++ )
			{
				FileInfoBase targetFile = targetFiles[ index ];
				results[ index ] =
					( ( targetFile != null ) && ( string.Compare( masterFile.Name, targetFile.Name, ignoreCase ) == 0 ) ) ?
					FileComparisonResult.Equal :
					FileComparisonResult.NotEqual;
			}
			return results;
		}
	}

	/// <summary>
	/// A file comparer that compares files by checksum value.
	/// </summary>
	public class FileChecksumComparer : IoFileComparer
	{
		private readonly FileChecksumType checksumType;

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPro.IO.FileChecksumComparer"/> class
		/// with a checksum type to calculate file checksums.
		/// </summary>
		public FileChecksumComparer( FileChecksumType type )
		{
			checksumType = type;
		}

		/// <summary>Compares the files by their checksums.</summary>
		protected override void OnCompareFiles( FileInfoBase masterFile, FileInfoBase[] targetFiles, ref FileComparisonResult[] results, bool[] overrideResults )
		{
			for( int index = 0; index < results.Length; index++ )
			{
				// Entries already decided by the base class are left alone, so checksums are
				// computed only where needed.
				if( !overrideResults[ index ] )
				{
					FileInfoBase targetFile = targetFiles[ index ];
					// Both checksums are computed for each target, so the master file is hashed
					// again for every entry, and both systems must return the same case for a
					// match.
					results[ index ] =
						( ( targetFile != null ) &&
						( masterFile.FileSystem.GetFileChecksum( checksumType, masterFile.FullName ) ==
						targetFile.FileSystem.GetFileChecksum( checksumType, targetFile.FullName ) ) ) ?
						FileComparisonResult.Equal :
						FileComparisonResult.NotEqual;
				}
			}
		}
	}

	/// <summary>
	/// A file comparer that compares files by last write time.
	/// </summary>
	public class FileLastWriteTimeComparer : FileComparer
	{
		/// <summary>
		/// Left at its default value when the parameterless constructor is used.
		/// </summary>
		private TimeResolution granularity;

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPro.IO.FileLastWriteTimeComparer"/>
		/// class.
		/// </summary>
		public FileLastWriteTimeComparer()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPro.IO.FileLastWriteTimeComparer"/>
		/// class with a granularity value that specifies how times of files should be estimated.
		/// </summary>
		/// <param name="granularity">A <see cref="TimeResolution"/> value.</param>
		public FileLastWriteTimeComparer( TimeResolution granularity )
		{
			this.granularity = granularity;
		}

		/// <summary>
		/// Compares files.
		/// </summary>
		/// <param name="masterFile">A <see cref="FileInfoBase"/> value that specifies the master file.</param>
		/// <param name="targetFiles">An array of <see cref="FileInfoBase"/>s that specifies the files
		/// to be compared with the master file.</param>
		/// <returns>An array of <see cref="FileComparisonResult"/>s that specifies the result of
		/// the comparison operation.</returns>
		public override FileComparisonResult[] Compare( FileInfoBase masterFile, FileInfoBase[] targetFiles )
		{
			FileComparisonResult[] results = new FileComparisonResult[ targetFiles.Length ];

			// Both times are moved by their own system's offset so files from systems in different
			// time zones are compared on one scale.
			DateTime masterTime = masterFile.LastWriteTime;
			//apply the time zone offset only when the file belongs to a file system
			if( masterFile.FileSystem != null )
				masterTime += masterFile.FileSystem.ServerTimeZoneOffset;

			for( int index = 0; index < results.Length; index++ )
			{
				FileInfoBase targetFile = targetFiles[ index ];
				if( targetFile == null )
				{
					// the target file is null
					results[ index ] = FileComparisonResult.NotEqual;
				}
				else
				{
					DateTime targetTime = targetFile.LastWriteTime;
					//apply the time zone offset only when the file belongs to a file system
					if( targetFile.FileSystem != null )
						targetTime += targetFile.FileSystem.ServerTimeZoneOffset;

					results[ index ] =
						( FileInfoComparer.CompareDates( masterTime, targetTime, granularity ) == 0 ) ?
						FileComparisonResult.Equal :
						FileComparisonResult.NotEqual;
				}
			}
			return results;
		}
	}
}
