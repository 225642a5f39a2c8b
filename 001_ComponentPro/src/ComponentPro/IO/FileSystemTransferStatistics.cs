/*
 * Keeps the counters, timing, event handlers and item list for one file-system copy, move or
 * similar transfer, and builds the list of items that the transfer works through. BuildFileList
 * turns the caller's source entries into top-level items, and BuildDirectoryStructure lists each
 * directory and inserts its children right after it, going into subdirectories through
 * AddChildDirectory. AddItem resolves symlinks and works out each item's destination path before
 * inserting it. While the transfer runs, the Add*, Skip* and Remove* methods update the counters,
 * and TotalPercentage and the rate are derived from them. A child statistics object with
 * ParentStatistics set reports its parent's numbers and forwards its events to the parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentPro.IO
{
	/// <summary>
	/// Represents statistics of a file system transfer task, which can either be a single-file or multi-file transfer task.
	/// </summary>
	/// <remarks>
	/// If the task is a multi-file transfer, the <see cref="LastException" /> and <see cref="Exception" /> file fields (when returned by
	/// the <see cref="FileList" /> property) are <Strong>null</Strong>. To get the errors that occurred on a per-file basis, you should access
	/// the <see cref="ProgressFileItem.Error" /> property of individual members of the <see cref="FileList" /> collection.
	/// </remarks>
	public sealed partial class FileSystemTransferStatistics
	{
		private MultiFileOperationOptions _options;
		/// <summary>
		/// Gets the options to control how a multi-file task is transferred. If the transfer task is a single file copy or move, this property returns null.
		/// </summary>
		[Browsable(false)]
		public MultiFileOperationOptions Options
		{
			get { return _options;}
			internal set { _options = value;}
		}

		#region Events

		/// <summary>
		/// Backing delegates for the two events. OnProgress and OnTransferConfirm raise them
		/// through AsyncHelper.RaiseEvent.
		/// </summary>
		private EventHandler<FileSystemProgressEventArgs> _progressHandler;
		private EventHandler<TransferConfirmEventArgs> _transferConfirmHandler;

		/// <summary>
		/// Occurs frequently as the number of transferred bytes of a file increases, signals status of a file transfer task.
		/// </summary>
		/// <remarks>
		/// Only non-empty files get reported in this event.
		/// </remarks>
		public event EventHandler<FileSystemProgressEventArgs> Progress
		{
			// MethodImplOptions.Synchronized locks on this instance, so concurrent subscribe and
			// unsubscribe calls cannot lose a handler while the delegate is being recombined.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				_progressHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				_progressHandler -= value;
			}
		}
		
		/// <summary>
		/// Occurs when user input is required before a transfer can continue, for example when a file already exists.
		/// </summary>
		public event EventHandler<TransferConfirmEventArgs> TransferConfirm
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				_transferConfirmHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				_transferConfirmHandler -= value;
			}
		}
				
		/// <summary>
		/// Raises this object's Progress handlers first and then repeats the call on
		/// ParentStatistics. The call climbs the whole parent chain, so a subscriber on the top
		/// object sees every child's events with the original sender.
		/// </summary>
		internal void OnProgress(object sender, FileSystemProgressEventArgs e)
		{
			AsyncHelper.RaiseEvent(_progressHandler, sender, e);

			if (ParentStatistics != null)
				ParentStatistics.OnProgress(sender, e);
		}

		/// <summary>
		/// Same forwarding as OnProgress. Handlers at every level receive the same
		/// TransferConfirmEventArgs instance, so an action set by a child's handler is visible to
		/// the parent's handlers and to the caller.
		/// </summary>
		internal void OnTransferConfirm(object sender, TransferConfirmEventArgs e)
		{
			AsyncHelper.RaiseEvent(_transferConfirmHandler, sender, e);

			if (ParentStatistics != null)
				ParentStatistics.OnTransferConfirm(sender, e);
		}
		#endregion
		#region Constructors
	
		/// <summary>
		/// Initializes a new instance of the <see cref="FileSystemTransferStatistics" /> class.
		/// </summary>
		public FileSystemTransferStatistics()
			: this(true)
		{
		}

		/// <summary>
		/// Guarded with lock by AddItem and EnsureDirectoryCreated. The first holds resolved
		/// symlink target paths so that a target reached twice is caught. The second holds
		/// destination directories already ensured, so each one is created only once.
		/// </summary>
		private c_GD<string, bool> _resolvedSymlinks = new c_GD<string, bool>();
		private c_GD<string, bool> _createdDirectories = new c_GD<string, bool>();
		
		/// <summary>
		/// When set, the public counters, times and FileList read the parent's fields instead of
		/// this object's. The internal setters still write this object's own fields.
		/// </summary>
		internal FileSystemTransferStatistics ParentStatistics;
		internal bool IsSingleFileTransfer;
		/// <summary>
		/// Selects the basis of TotalPercentage: bytes for c_XVK, files for c_B7K, and files plus
		/// directories otherwise. Ended also uses it to decide whether to compute BytesPerSecond.
		/// </summary>
		internal c_UVK ProgressMode;

		/// <summary>
		/// Running totals updated by the Add*, Skip* and Remove* methods. _totalBytes can be -1,
		/// which AddFile leaves unchanged and TotalPercentage reports as 0 in mode c_XVK.
		/// </summary>
		private long _totalBytes;
		private int _totalFiles;
		private int _totalDirectories;
		private int _filesProcessed;
		private int _filesSkipped;
		private int _directoriesProcessed;
		private int _directoriesSkipped;
		private long _bytesSkipped;
		private long _bytesTransferred;

		/// <summary>
		/// Passing false leaves _started at DateTime.MinValue so the caller can set Started itself.
		/// The public constructor passes true and stamps DateTime.Now.
		/// </summary>
		internal FileSystemTransferStatistics(bool setStartTime)
		{
			_fileList = new ProgressFileList(this);

			if (setStartTime)
			{
				_started = DateTime.Now;
			}
		}

		/// <summary>
		/// Returns the FileInfoBase for one end of a single-file transfer, either from a path or,
		/// when path is null, from a stream.
		/// </summary>
		internal static FileInfoBase CreateItemInfo(bool isSource, AsyncOperation asyncOp,FileSystem fileSystem, string path, System.IO.Stream stream,FileSystem otherFileSystem)
		{
			GetItemInfoParts parts;
			if (path != null)
			{				
				parts = fileSystem.GetItemInfoPartsBeforeTransferring(otherFileSystem, isSource);
				FileInfoBase itemInfo;
				// A destination, or a source whose file system needs no parts fetched beforehand,
				// only gets a FileInfo object built from the path. A source that needs parts is
				// fetched synchronously with those parts.
				if (!isSource || parts == GetItemInfoParts.None)
				{
					itemInfo = fileSystem.CreateFileInfo(path, true);
				}
				else
				{
					itemInfo = fileSystem.CreateFileInfoSync(path, parts, asyncOp);
				}
				
				return itemInfo;
			}

			// With no path, a FileStream whose file exists is described as a disk file. Any
			// exception in this block, including the cast when fileSystem is not a DiskFileSystem,
			// is swallowed and the code falls through to StreamItem.
			System.IO.FileStream fileStream = stream as System.IO.FileStream;
			if (fileStream != null)
			{
				try
				{
					string fileName = fileStream.Name;
					
					if (fileSystem == null)
						fileSystem = new DiskFileSystem();

					if (fileSystem.FileExists(fileName))
					{
						return new DiskFileInfo(fileName, true, (DiskFileSystem)fileSystem, OptionValue.Auto);
					}
				}
				catch
				{ }
			}

			// Non-file streams, and file streams whose file was not found, are wrapped as a
			// StreamItem.
			return new StreamItem(stream, fileSystem);				
		}

		/// <summary>
		/// Builds a new statistics object holding exactly one item, with TotalFiles set to 1 and
		/// TotalBytes taken from the item's Length. Missing source or destination info is created
		/// from the paths or streams first.
		/// </summary>
		internal static ProgressFileItem CreateSingleFileItem(AsyncOperation asyncOp, FileSystem sourceFileSystem, FileInfoBase sourceInfo, string sourcePath, System.IO.Stream sourceStream, long sourceOffset, FileSystem destinationFileSystem, FileInfoBase destinationInfo, string destinationPath, System.IO.Stream destinationStream, long destinationOffset, long length)
		{
			FileSystemTransferStatistics statistics = new FileSystemTransferStatistics();
			statistics.IsSingleFileTransfer = true;
			
			if (sourceInfo == null)
			{
				sourceInfo = CreateItemInfo(true, asyncOp, sourceFileSystem, sourcePath, sourceStream, destinationFileSystem);
				if (sourceInfo == null)
				{
					throw new FileSystemItemNotFoundException(sourcePath);
				}
			}

			if (destinationInfo == null)
			{
				destinationInfo = CreateItemInfo(false, asyncOp, destinationFileSystem, destinationPath, destinationStream, destinationFileSystem);
				if (destinationInfo == null)
				{
					throw new FileSystemItemNotFoundException(destinationPath);
				}
			}			

			// Refuses a transfer where both ends describe the same item, before any item is
			// created.
			if (sourceInfo.IsSameAs(destinationInfo))
			{
				throw new InvalidOperationException("Cannot copy to the same file.");
			}

			ProgressFileItem item = new ProgressFileItem(sourceInfo, null, false);
			item.SourceStream = sourceStream;
			item.SourceOffset = sourceOffset;
			item.DestinationStream = destinationStream;
			item.DestinationFileInfo = destinationInfo;
			item.DestinationOffset = destinationOffset;
			item.c_V1K = length;
			
			// The item reaches its new statistics through FileList, since the statistics object
			// itself is not returned.
			statistics.FileList.Add(item);
			statistics._totalBytes = item.Length;
			statistics._totalFiles = 1;

			return item;
		}
		#endregion

		/// <summary>
		/// Swaps an item's old size for its new one. For example, a total of 1000 with an item
		/// going from 300 to 450 bytes becomes 1150.
		/// </summary>
		internal void AdjustTotalBytes(long oldLength, long newLength)
		{
			_totalBytes -= oldLength;
			_totalBytes += newLength;
		}

		/// <summary>
		/// A negative total is never increased, and zero or negative lengths add no bytes, yet the
		/// file still counts toward TotalFiles.
		/// </summary>
		internal void AddFile(long length)
		{
			if (_totalBytes >= 0 && length > 0)
				_totalBytes += length;

			_totalFiles++;
		}

		internal void AddDirectory()
		{			
			_totalDirectories++;
		}

		/// <summary>
		/// Undoes AddFile for an item taken off the list and also takes back whichever done-counter
		/// its State had incremented.
		/// </summary>
		internal void RemoveFile(ProgressFileItem item)
		{
			_totalBytes -= item.SourceFileInfo.Length;
			_totalFiles--;

			// Completed states reduce _filesProcessed and ItemSkipped reduces _filesSkipped.
			// FileCompared, directory states and any state not listed leave the done-counters
			// alone.
			switch (item.State)
			{
				case TransferState.FileCopied:
				case TransferState.FileUploaded:
				case TransferState.FileDownloaded:
				case TransferState.FileDeleted:
				case TransferState.ItemMoved:
				case TransferState.FilePermissionSet:
				case TransferState.FileAttributeSet:
					_filesProcessed--;
					break;
				case TransferState.FileCompared:
					break;
				case TransferState.ItemSkipped:
					_filesSkipped--;
					break;
				case TransferState.DirectoryCreated:
				case TransferState.DirectoryDeleted:
					break;
			}
		}

		/// <summary>
		/// Counterpart of RemoveFile for directories. Created, deleted or moved directories reduce
		/// _directoriesProcessed, and skipped ones reduce _directoriesSkipped.
		/// </summary>
		internal void RemoveDirectory(ProgressFileItem item)
		{
			_totalDirectories--;

			switch (item.State)
			{
				case TransferState.DirectoryCreated:
				case TransferState.DirectoryDeleted:
				case TransferState.ItemMoved:
					_directoriesProcessed--;
					break;
				case TransferState.FileDeleted:
					break;
				case TransferState.ItemSkipped:
					_directoriesSkipped--;
					break;
			}
		}

		/// <summary>
		/// The file is always counted, but only a positive length adds to _bytesSkipped, so a
		/// negative remainder cannot shrink the total.
		/// </summary>
		internal void AddSkippedFile(long length)
		{
			_filesSkipped++;			

			if (length > 0)
				_bytesSkipped += length;
		}

		internal void AddSkippedBytes(long length)
		{
			if (length > 0)
				_bytesSkipped += length;
		}

		/// <summary>
		/// Marks an item as skipped in the counters, raises an ItemSkipped progress event for it,
		/// then checks whether its parent should be skipped as well.
		/// </summary>
		internal void SkipItem(ProgressFileItem item, long length)
		{
			bool isDirectory = item.SourceFileInfo.IsDirectory;
			if (isDirectory)
			{
				this.AddSkippedDirectory();
			}
			else if (item.State == TransferState.Canceled)
			{
				// For a canceled file only the bytes not yet sent count as skipped. For example, a
				// 1000-byte file canceled after 400 bytes adds 600.
				this.AddSkippedFile(length - item.BytesTransferred);
			}
			else
			{
				this.AddSkippedFile(length);
			}

			// The event carries TransferSession.c_GA when a session exists and null otherwise.
			FileSystemProgressEventArgs skippedArgs = new FileSystemProgressEventArgs(TransferSession != null ? TransferSession.c_GA : null, TransferState.ItemSkipped, item);
			FileSystemProgressEventArgs.RaiseEvent(skippedArgs);

			// Each skipped child increments the parent's c_H8K. When that reaches the parent's
			// ChildrenCount and the parent is neither skipped nor created, the parent is skipped
			// with length 0, and this can cascade up the tree.
			if (item.Parent != null)
			{
				item.Parent.c_H8K++;

				if ((item.Parent.c_H8K == item.Parent.ChildrenCount) 
                    && (item.Parent.State != TransferState.ItemSkipped) 
                    && (item.Parent.State != TransferState.DirectoryCreated))
				{
					this.SkipItem(item.Parent, 0L);
				}
			}
		}		

		internal void AddProcessedFile()
		{			
			_filesProcessed++;
		}

		/// <summary>
		/// Used when a file finishes with data sent. AddProcessedFile counts a file without adding
		/// any bytes.
		/// </summary>
		internal void AddTransferredFile(long length)
		{		
			_filesProcessed++;
			_bytesTransferred += length;
		}

		internal void AddSkippedDirectory()
		{
			_directoriesSkipped++;
		}

		internal void AddProcessedDirectory()
		{
			_directoriesProcessed++;
		}

		#region Statistics		

		/// <summary>
		/// Gets the total number of bytes to transfer.
		/// </summary>
		/// <remarks>Specifies bytes data to transfer, does not count in the file system information, such as directory entry information and other metadata. The number may increase as more files are detected for transferring.
		/// </remarks>
		public long TotalBytes
		{
			// The getter reports the root statistics when ParentStatistics is set, and the setter
			// always writes this instance. Merge relies on this by reading children through the
			// properties and writing merged through them. The properties below follow the same
			// pattern.
			get { return ParentStatistics == null ? _totalBytes : ParentStatistics._totalBytes;}
			internal set { _totalBytes = value;}
		}

		/// <summary>
		/// Gets the total number of files to transfer.
		/// </summary>
		/// <remarks>
		/// The number may increase as more files are detected for transferring.
		/// </remarks>
		public int TotalFiles
		{
			get { return ParentStatistics == null ? _totalFiles : ParentStatistics._totalFiles;}
			internal set { _totalFiles = value;}
		}

		/// <summary>
		/// Gets the total number of directories that have been processed.
		/// </summary>
		/// <remarks>
		/// The number may increase as more directories are detected.
		/// </remarks>
		public int TotalDirectories
		{
			get { return ParentStatistics == null ? _totalDirectories : ParentStatistics._totalDirectories;}
			internal set { _totalDirectories = value;}
		}

		
		/// <summary>
		/// Gets the total number of files that have been processed, no matter the file was transferred or skipped.
		/// </summary>
		public int FilesProcessed
		{
			get { return ParentStatistics == null ? _filesProcessed : ParentStatistics._filesProcessed;}
			internal set { _filesProcessed = value;}
		}

		/// <summary>
		/// Gets the total number of files that have been skipped.
		/// </summary>
		public int FilesSkipped
		{
			get { return ParentStatistics == null ? _filesSkipped : ParentStatistics._filesSkipped;}
			internal set { _filesSkipped = value;}
		}

		/// <summary>
		/// Gets the total number of directories that have been processed.
		/// </summary>
		public int DirectoriesProcessed
		{
			get { return ParentStatistics == null ? _directoriesProcessed : ParentStatistics._directoriesProcessed; }
			internal set { _directoriesProcessed = value; }
		}

		/// <summary>
		/// Gets the total number of directories that have been skipped.
		/// </summary>
		/// <remarks>
		/// A directory may be skipped, for example, when the directory to be transferred cannot be read or has no permission to access.
		/// </remarks>
		public int DirectoriesSkipped
		{
			get { return ParentStatistics == null ? _directoriesSkipped : ParentStatistics._directoriesSkipped; }
			internal set { _directoriesSkipped = value; }
		}
				

		/// <summary>
		/// Gets the total number of bytes transferred.
		/// </summary>
		/// <remarks>Specifies bytes data transferred, does not count in the file system information, such as directory entry information and other metadata.
		/// </remarks>
		public long TotalBytesTransferred
		{
			get { return ParentStatistics == null ? _bytesTransferred : ParentStatistics._bytesTransferred;}
			internal set { _bytesTransferred = value;}
		}

		/// <summary>
		/// Gets the total number of bytes that have been skipped.
		/// </summary>
		public long TotalBytesSkipped
		{
			get { return ParentStatistics == null ? _bytesSkipped : ParentStatistics._bytesSkipped;}
			internal set { _bytesSkipped = value;}
		}		
		#endregion

		/// <summary>
		/// Gets the percentage of the completion of the task (0% - 100%).
		/// </summary>
		public float TotalPercentage
		{
			// Reads only the root's numbers. A child delegates to its parent, so every level
			// reports one shared percentage.
			get
			{
				if (ParentStatistics != null)
					return ParentStatistics.TotalPercentage;

				c_UVK mode = ProgressMode;

				// In mode c_XVK, a zero byte total falls back to the c_VVK counting so an
				// all-empty transfer can still reach 100. A total of -1 returns 0.
				if (mode == c_UVK.c_XVK)
				{
					if (_totalBytes == 0)
					{
						mode = c_UVK.c_VVK;
					}
					else if (_totalBytes == -1)
					{						
						return 0;
					}
				}

				float percentage = 0;
            switch (mode)
            {
                // Skipped bytes count as done. For example, 50 transferred plus 30 skipped out of
                // 200 gives 40. An exact match is set to 100 directly so float rounding cannot
                // leave it at 99.99.
                case c_UVK.c_XVK:
                    long bytesDone = _bytesTransferred + _bytesSkipped;
                    if (bytesDone == _totalBytes)
                    {
                        percentage = 100;
                    }
                    else
                    {
                        percentage = (bytesDone * 100f) / _totalBytes;
                    }

                    break;
                // Counts files only, and stays at 0 when no files are known. Reaching the total
                // through processed plus skipped files gives 100.
                case c_UVK.c_B7K:
                    if (_totalFiles > 0)
                    {
                        int filesDone = _filesProcessed + _filesSkipped;
                        if (filesDone == _totalFiles)
                        {
                            percentage = 100;
                        }
                        else
                        {
                            percentage = (FilesProcessed * 100f) / _totalFiles;
                        }
                    }

                    break;
                // Counts files and directories together. For example, 3 files and 1 directory with
                // 2 files processed and 1 skipped gives 3 of 4, which is 75.
                default:
                    int totalItems = _totalFiles + _totalDirectories;
                    if (totalItems > 0)
                    {
                        int itemsDone = _filesProcessed + _directoriesProcessed + _filesSkipped + _directoriesSkipped;
                        if (itemsDone == totalItems)
                        {
                            percentage = 100;
                        }
                        else
                        {
                            percentage = (itemsDone * 100f) / totalItems;
                        }
                    }

                    break;
            }

            // Caps the result at 100, since the done-counters can exceed the totals once
            // RemoveFile or AdjustTotalBytes has lowered them.
            if (percentage > 100)
				percentage = 100;

			return percentage;
			}
		}

		#region Time
		private System.DateTime _started;
		private System.DateTime _ended;
		private long _bytesPerSecond;
		private Exception _lastException;

		/// <summary>
		/// Gets the system exception that occurred during the task.
		/// </summary>
		/// <remarks>
		/// If the task is a single file transfer, this property return the exception that occurred during the transfer.
		/// If the task is a multi-file transfer, this property returns <Strong>null</Strong>; to get the errors that occurred on a per-file basis,
		/// access the <see cref="ProgressFileItem.Error" /> property of individual members of the <see cref="FileList" /> collection.
		/// </remarks>
		public Exception LastException
		{
			get { return _lastException;}
			internal set { _lastException = value;}
		}
		
		/// <summary>
		/// Clears only the processed counts and transferred bytes. Totals, skipped counts and the
		/// item list are kept.
		/// </summary>
		internal void ResetProcessed()
		{
			_filesProcessed = 0;
			_directoriesProcessed = 0;
			_bytesTransferred = 0L;
		}
		#endregion

		/// <summary>
		/// Returns the object to its empty state: both path records, the item list, times, rate and
		/// all counters are cleared.
		/// </summary>
		internal void Reset()
		{
			_resolvedSymlinks.c_NE();
			_started = DateTime.MinValue;
			_ended = DateTime.MinValue;
			_bytesPerSecond = 0;
			_fileList.Clear();
			_createdDirectories.c_NE();
			_directoriesSkipped = 0;
			_directoriesProcessed = 0;
			_filesSkipped = 0;
			_filesProcessed = 0;
			_bytesSkipped = 0L;
			_bytesTransferred = 0L;
			_totalDirectories = 0;
			_totalFiles = 0;
			_totalBytes = 0L;			
		}

		/// <summary>
		/// Drops the path records, and the item list unless keepFileList is true. lock on a null
		/// object throws ArgumentNullException, so EnsureDirectoryCreated and symlink resolution in
		/// AddItem fail after this call.
		/// </summary>
		internal void Release(bool keepFileList)
		{
			_resolvedSymlinks = null;
			_createdDirectories = null;

			if (!keepFileList)
				_fileList = null;
		}

		/// <summary>
		/// Gets the starting time of the task.
		/// </summary>
		public DateTime Started
		{
			get { return ParentStatistics == null ? _started : ParentStatistics._started;}
			internal set { _started = value;}
		}
		/// <summary>
		/// Gets the ending time of the task.
		/// </summary>
		public DateTime Ended
		{
			get { return ParentStatistics == null ? _ended : ParentStatistics._ended;}
			// Setting Ended also derives BytesPerSecond in mode c_XVK. For example, 10,000,000
			// bytes over 4 seconds gives 2,500,000. A zero or negative duration leaves the
			// previous rate unchanged.
			internal set
			{
				_ended = value;				

				if (ProgressMode == c_UVK.c_XVK)
				{
					TimeSpan duration = _ended - _started;
					double seconds = duration.TotalSeconds;
					if (seconds > 0)
					{
						_bytesPerSecond = (long)(_bytesTransferred / seconds);
					}
				}
			}
		}

		/// <summary>
		/// Returns to the time elapsed during the task.
		/// </summary>
		public TimeSpan ElapsedTime
		{
			// Measured from the root's start time.
			get
			{
				if (ParentStatistics != null)
					return ParentStatistics.ElapsedTime;

				DateTime now = DateTime.Now;
				// Uses the current time while Ended is unset (MinValue) or still in the future,
				// and the recorded end time otherwise.
				return (now < _ended || _ended == DateTime.MinValue ? now : _ended) - _started; 
			}
		}

		/// <summary>
		/// Gets the total transfer rate in bytes per second.
		/// </summary>
		public long BytesPerSecond
		{
			get { return ParentStatistics == null ? _bytesPerSecond : ParentStatistics._bytesPerSecond;}
		}

		private ProgressFileList _fileList;
		/// <summary>
		/// Gets the transferring file/directory list.
		/// </summary>
		/// <remarks>
		/// The file/directory list object is a snapshot of the transferring list. It does not change affects the list being transferred by the FileSystem object.
		/// </remarks>
		public ProgressFileList FileList
		{
			// Child statistics share the root's list, so items added through a child land in the
			// parent's list.
			get { return ParentStatistics == null ? _fileList : ParentStatistics._fileList;}
			internal set { _fileList = value;}
		}

		private Transferrer.c_L6K _transferSession;
		
		/// <summary>
		/// Gets the transferring threads.
		/// </summary>
		public ITransferThreadInfoCollection Threads
		{
			// Null until a transfer session has been attached through TransferSession.
			get { return _transferSession == null ? null : _transferSession.c_VPK; }
		}
		
		internal Transferrer.c_L6K TransferSession
		{
			get { return _transferSession;}
			set { _transferSession = value;}
		}

		private c_GD<int, object> _tags;
		/// <summary>
		/// Associates a user object with a key.
		/// </summary>
		/// <param name="keyId">Unique id of the user object.</param>
		/// <param name="userTag">User object to save.</param>
		public void SetTag(int keyId, object userTag)
		{
			// The key table is created lazily on the first call. Passing null removes an existing
			// key, and any non-null tag is stored under the key, replacing an earlier one.
			if (_tags == null)
				_tags = new c_GD<int, object>();
			else if (userTag == null && _tags.c_GE(keyId))
				_tags.c_UE(keyId);
			
			if (userTag != null)
				_tags[keyId] = userTag;
		}

		/// <summary>
		/// Returns the user object associated with a key.
		/// </summary>
		/// <param name="keyId">Unique id the saved user object.</param>
		/// <returns>The user object associated with the key.</returns>
		public object GetTag(int keyId)
		{
			// Returns null while no tag has ever been set.
			if (_tags == null)
				return null;

			object tag;
			_tags.c_OE(keyId, out tag);
			return tag;
		}

		/// <summary>
		/// Returns null once Release(false) has dropped the list, and otherwise takes the next item
		/// from the list through c_A7K.
		/// </summary>
		internal ProgressFileItem GetNextItem()
		{
			if (_fileList != null)
			{
				return _fileList.c_A7K();
			}
			return null;
		}
				
		/// <summary>
		/// Combines several statistics into one result. A single entry is returned as it is, after
		/// a list has been given to it if it had none.
		/// </summary>
		internal static FileSystemTransferStatistics Merge(IList<FileSystemTransferStatistics> statisticsList)
		{
			if (statisticsList.Count == 1)
			{
				if (statisticsList[0].FileList == null)
					statisticsList[0].FileList = new ProgressFileList(statisticsList[0]);

				return statisticsList[0];
			}

			FileSystemTransferStatistics merged = new FileSystemTransferStatistics();

			DateTime started = DateTime.MaxValue;
			DateTime ended = DateTime.MinValue;
			c_UVK mode = c_UVK.c_VVK;

			// The merged span runs from the earliest Started to the latest Ended among the inputs.
			for (int i = 0; i < statisticsList.Count; i++)
			{
				FileSystemTransferStatistics statistics = statisticsList[i];
								
				if (statistics.Started < started)
				{
					started = statistics.Started;
				}
				if (statistics.Ended > ended)
				{
					ended = statistics.Ended;
				}

				// Counters are read through the properties, so an input with a parent adds its
				// parent's numbers.
				merged.TotalBytes += statistics.TotalBytes;
				merged.TotalFiles += statistics.TotalFiles;
				merged.TotalDirectories += statistics.TotalDirectories;
				merged.FilesSkipped += statistics.FilesSkipped;
				merged.DirectoriesSkipped += statistics.DirectoriesSkipped;
				merged.TotalBytesSkipped += statistics.TotalBytesSkipped;
				merged.TotalBytesTransferred += statistics.TotalBytesTransferred;
				merged.DirectoriesProcessed += statistics.DirectoriesProcessed;
				merged.FilesProcessed += statistics.FilesProcessed;

				if (statistics._fileList != null)
				{
					merged._fileList.c_WVK(statistics._fileList);
				}

				// The merged mode is c_XVK if any input uses it, and c_VVK otherwise.
				if (statistics.ProgressMode == c_UVK.c_XVK)
				{
					mode = c_UVK.c_XVK;
				}
			}

			merged.Started = started;
			merged.Ended = ended;
			merged.ProgressMode = mode;
			return merged;
		}
		internal delegate void ItemCallback(ProgressFileItem item);

		/// <summary>
		/// An empty directoryPath is ignored. The lock makes the check and the create one step, so
		/// parallel workers ensure each path only once per transfer.
		/// </summary>
		internal void EnsureDirectoryCreated(FileSystem destinationFileSystem, ProgressFileItem item, string directoryPath, AsyncOperation asyncOp)
		{
			if (directoryPath.Length > 0)
			{
				// The path is recorded only after EnsuresDirectoryCreatedSync returns. If that
				// call throws, nothing is recorded and the next call tries again.
				lock (_createdDirectories)
				{
					if (!_createdDirectories.c_GE(directoryPath))
					{
						destinationFileSystem.EnsuresDirectoryCreatedSync(directoryPath, item, asyncOp);
						_createdDirectories.c_DE(directoryPath, true);
					}
				}
			}
		}

		/// <summary>
		/// Adds the entries of an already-listed collection under parentItem. Files are always
		/// added, and directories only when Options.Recursive is set and SearchCondition, if any,
		/// matches.
		/// </summary>
		internal bool AddItems(AsyncOperation asyncOp,FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem parentItem, FileInfoCollection items, bool hasDestination)
		{
			lock (FileList)
			{
				int added = 0;
				// New items go to the end of the list when FileList.c_YZK is true, and otherwise
				// start at parentItem.c_ZZK + 1. Each added entry moves the next insert one place
				// further.
				int startIndex = FileList.c_YZK ? FileList.Count : parentItem.c_ZZK + 1;
				ProgressFileItem previous = null;
				ProgressFileItem current;
				FileInfoBase itemInfo;
				for (int i = 0; i < items.Count; i++)
				{
					itemInfo = items[i];
					{
						if (!itemInfo.IsDirectory)
						{
							current = AddItem(asyncOp, startIndex + added, sourceFileSystem, destinationFileSystem, ref itemInfo, parentItem, null, hasDestination, false);
							if (previous != null)
							{
								previous.NextSibling = current;
							}
							previous = current;
							added++;
						}
						else if (this.Options.Recursive)
						{
							if (Options.SearchCondition == null || Options.SearchCondition.Matches(itemInfo, TransferSession.c_B0K, true))
							{
								current = AddItem(asyncOp, startIndex + added, sourceFileSystem, destinationFileSystem, ref itemInfo, parentItem, null, hasDestination, false);
								if (previous != null)
								{
									previous.NextSibling = current;
								}
								previous = current;
								added++;
							}
						}
					}
				}
				// Reports whether the last AddItem call produced an item. previous also takes null
				// results, so a symlink skipped at the end returns false.
				return (previous != null);
			}
		}

		/// <summary>
		/// Creates the list item for itemInfo and inserts it at index, or appends it when index is
		/// -1. Symlinks are first replaced by their targets. Returns null when the item is skipped.
		/// </summary>
		internal ProgressFileItem AddItem(AsyncOperation asyncOp, int index, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ref FileInfoBase itemInfo, ProgressFileItem parentItem, string destinationDirectory,bool hasDestination, bool isTopLevel)
		{			
			// Loops because a resolved target may itself be a symlink. Each pass resolves one link
			// and records its path.
			while (itemInfo.IsSymlink)
			{
				// Skip drops every symlink at once, with no event raised.
				if (this.Options.SymlinksResolveAction == SymlinksResolveAction.Skip)
					return null;

				// For any action other than ThrowError the user is asked first. The default answer
				// is FollowLink, and the question goes to both file systems, or once when they are
				// the same, and then through this object's event chain.
				if (this.Options.SymlinksResolveAction != SymlinksResolveAction.ThrowError)
				{
					string symlinkMessage = String.Format("Symlink '{0}' found.", itemInfo.FullName);
					TransferConfirmEventArgs symlinkArgs = new TransferConfirmEventArgs(asyncOp, symlinkMessage, null, sourceFileSystem, itemInfo, destinationFileSystem,
						null, TransferConfirmNextActions.FollowLink,
						TransferConfirmNextActions.FollowLink | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel,
						null, TransferConfirmReason.SymlinkDetected);
					
					sourceFileSystem.OnTransferConfirm(symlinkArgs);

					if ((object)sourceFileSystem != (object)destinationFileSystem && destinationFileSystem != null)
						destinationFileSystem.OnTransferConfirm(symlinkArgs);
					
					OnTransferConfirm(sourceFileSystem, symlinkArgs);
										
					if (symlinkArgs.NextAction == TransferConfirmNextActions.Skip)
					{
						return null;
					}
					else if (symlinkArgs.NextAction == TransferConfirmNextActions.Cancel)
					{
						throw new FileSystemOperationCanceledException(symlinkMessage, FileSystemExceptionStatus.LinkDetected, itemInfo);
					}					
				}

				// Links are only followed when the source file system reports the ResolveSymlink
				// feature. Otherwise the item is dropped.
				if ((sourceFileSystem.FileSystemFeatures & FileSystemFeatures.ResolveSymlink) == 0)
				{
					return null;
				}

					
				FileInfoBase symlinkInfo = itemInfo;
				string resolvedPath;
				string message;
				TransferConfirmEventArgs confirmArgs;

				// Retries the target lookup for as long as the handlers answer Retry. A Cancel
				// answer throws, and any other answer drops the item.
				while (true)
				{
					try
					{
						string targetPath = symlinkInfo.SymlinkPath;

						itemInfo = sourceFileSystem.GetItemInfoSync(targetPath, sourceFileSystem.FileInfoPartsToGetBeforeTransferring, asyncOp);
						if (itemInfo == null)
						{
							throw new FileSystemException(String.Format("Cannot resolve symlink '{0}'.", targetPath), FileSystemExceptionStatus.CannotResolveSymlink);
						}
						// The resolved path is the link's own directory plus the target's name.
						// For example, link /a/l pointing to /x/d gives /a/d, and the item then
						// carries the target's info and name.
						resolvedPath = sourceFileSystem.CombinePath(sourceFileSystem.GetDirectoryName(symlinkInfo.FullName), itemInfo.Name);
						break;
					}
					catch (Exception ex)
					{
						message = String.Format("Cannot resolve symlink '{0}'.", symlinkInfo.FullName);
						confirmArgs = new TransferConfirmEventArgs(asyncOp, message, null, sourceFileSystem, itemInfo, destinationFileSystem, null,
							TransferConfirmNextActions.Cancel, TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, ex, TransferConfirmReason.CannotResolveSymlink);

						sourceFileSystem.OnTransferConfirm(confirmArgs);

						if ((object)sourceFileSystem != (object)destinationFileSystem && destinationFileSystem != null)
							destinationFileSystem.OnTransferConfirm(confirmArgs);

						// The default action here is Cancel, so with no handler changing it a
						// lookup failure ends the build with CannotResolveSymlink.
						if (confirmArgs.NextAction == TransferConfirmNextActions.Retry)
						{
							continue;
						}
						else if (confirmArgs.NextAction == TransferConfirmNextActions.Cancel)
						{
							throw new FileSystemException(message, ex, FileSystemExceptionStatus.CannotResolveSymlink, true);
						}
						else
						{
							return null;
						}
					}
				}
								
				// A resolved path seen before means a loop or a duplicate. ThrowError throws,
				// FollowAndIgnoreRecursiveSymlinks drops the item quietly, and other settings ask
				// the user, dropping it on Skip and throwing otherwise.
				lock (_resolvedSymlinks)
				{
					if (_resolvedSymlinks.c_GE(resolvedPath))
					{
						if (this.Options.SymlinksResolveAction == SymlinksResolveAction.ThrowError)
						{						
							message = String.Format("Recursive link or duplicate item '{0}' detected. " +
								"This might either be caused by recursive links or incorrect settings in the TransferOptions object. " +
								"Please make sure there is no duplicate item in the list of files to transfer and the " +
								"BuildDirectoryTree property of the TransferOptions object does cause any confliction."
								, symlinkInfo.FullName);
							throw new FileSystemException(message, FileSystemExceptionStatus.RecursiveLinkDetected);
						}
						else if (this.Options.SymlinksResolveAction == SymlinksResolveAction.FollowAndIgnoreRecursiveSymlinks)
						{
							return null;
						}
						else
						{
							message = String.Format("Recursive symlink '{0}' found. The directory is being added twice.", symlinkInfo.FullName);
							confirmArgs = new TransferConfirmEventArgs(
							asyncOp,
							message,
							null,
							sourceFileSystem,
							itemInfo,
							destinationFileSystem,
							null,
							TransferConfirmNextActions.Skip,
							TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel,
							null,
							TransferConfirmReason.RecursiveSymlinkDetected);

							sourceFileSystem.OnTransferConfirm(confirmArgs);

							if ((object)sourceFileSystem != (object)destinationFileSystem && destinationFileSystem != null)
								destinationFileSystem.OnTransferConfirm(confirmArgs);

							if (confirmArgs.NextAction == TransferConfirmNextActions.Skip)
							{
								return null;
							}

							message = String.Format("Recursive link or duplicate item '{0}' detected. " +
								"This might either be caused by recursive links or incorrect settings in the TransferOptions object. " +
								"Please make sure there is no duplicate item in the list of files to transfer and the " +
								"BuildDirectoryTree property of the TransferOptions object does cause any confliction."
								
								, symlinkInfo.FullName);
							throw new FileSystemException(message, FileSystemExceptionStatus.RecursiveLinkDetected);
						}
					}
					

					// Recorded while still inside the lock so that a parallel resolution of the
					// same path is seen as a repeat.
					_resolvedSymlinks.c_DE(resolvedPath, true);
				}				
			}

			// The destination path is built only when the transfer has a destination, from
			// destinationDirectory or, if that is null, from the parent's destination
			// OriginalPath.
			ProgressFileItem newItem = new ProgressFileItem(itemInfo, parentItem, isTopLevel);
			if (hasDestination && destinationFileSystem != null)
			{
				string relativePath = destinationFileSystem.CombinePath(destinationDirectory ?? parentItem.DestinationFileInfo.OriginalPath, itemInfo.Name);
				// A relative destination is made absolute with TransferSession.c_T0K only when
				// c_S0K is true. parentItem must not be null when destinationDirectory is null.
				string fullPath = (destinationFileSystem.IsPathRooted(relativePath) || !this.TransferSession.c_S0K)
					? relativePath
					: destinationFileSystem.CombinePath(this.TransferSession.c_T0K, relativePath);

				newItem.DestinationFileInfo = destinationFileSystem.CreateFileInfo(fullPath, relativePath, itemInfo.IsFile);
			}
			// Index -1 means append. Any other value shifts later items down by one.
			if (index != -1)
			{
				this.FileList.Insert(index, newItem);
			}
			else
			{
				this.FileList.Add(newItem);
			}

			// Parent child counts feed SkipItem's check that all of a directory's children were
			// skipped.
			if (parentItem != null)
				parentItem.ChildrenCount++;

			return newItem;
		}

		/// <summary>
		/// Adds one listed entry under a directory through AddItem, and when it is a directory,
		/// BuildDirectoryTree is set and c_Y0K is false, lists it at once.
		/// </summary>
		private ProgressFileItem AddChildItem(int index, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem parentItem, FileInfoBase itemInfo, bool hasDestination, ItemCallback callback, AsyncOperation asyncOp)
		{			
			// If c_EZK() is true on either file system, the build stops with a canceled exception
			// before anything is added.
			if ((destinationFileSystem != null && destinationFileSystem.c_EZK()) || sourceFileSystem.c_EZK())
			{
				throw new FileSystemOperationCanceledException("The operation was canceled.", itemInfo);
			}

			ProgressFileItem item = AddItem(asyncOp, index, sourceFileSystem, destinationFileSystem, ref itemInfo, parentItem, null, hasDestination, false);

			// The child directory is listed at the same index it was inserted at, and passes its
			// own FullName.
			if (item != null && itemInfo.IsDirectory && this.Options.BuildDirectoryTree && !this.Options.c_Y0K)
			{
				BuildDirectoryStructure(index, sourceFileSystem, destinationFileSystem, item, itemInfo.FullName, hasDestination, callback, asyncOp);
			}

			return item;

		}

		/// <summary>
		/// Adds a subdirectory entry directly, without AddItem's symlink handling, and then lists
		/// it.
		/// </summary>
		private ProgressFileItem AddChildDirectory(int index, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem parentItem, FileInfoBase itemInfo, bool hasDestination, ItemCallback callback, AsyncOperation asyncOp)
		{
			if ((destinationFileSystem != null && destinationFileSystem.c_EZK()) || sourceFileSystem.c_EZK())
			{
				throw new FileSystemOperationCanceledException("The operation was canceled.", itemInfo);
			}

			ProgressFileItem item = new ProgressFileItem(itemInfo, parentItem, false);
			if (hasDestination && destinationFileSystem != null)
			{
				string relativePath = destinationFileSystem.CombinePath(parentItem.DestinationFileInfo.OriginalPath, itemInfo.Name);
				// Unlike AddItem, the destination path is always made absolute with the session's
				// c_T0K, and the session is reached through the parent's statistics.
				string fullPath = destinationFileSystem.CombinePath(parentItem.TransferStatistics.TransferSession.c_T0K, relativePath);
				item.DestinationFileInfo = destinationFileSystem.CreateFileInfo(fullPath, relativePath, itemInfo.IsFile);
			}
			if (index != -1)
			{
				this.FileList.Insert(index, item);
			}
			else
			{
				this.FileList.Add(item);
			}

			if (parentItem != null)
				parentItem.ChildrenCount++;

			if (this.Options.BuildDirectoryTree && !this.Options.c_Y0K)
			{
				// Children go at index + 1, right after their directory, so the directory's
				// subtree stays together below it. With -1 they are appended instead.
				BuildDirectoryStructure ((index != -1 ? (index + 1) : -1), sourceFileSystem, destinationFileSystem, item, itemInfo.OriginalPath, hasDestination, callback, asyncOp);
			}

			return item;

		}

		/// <summary>
		/// Asks the user what to do after a failed directory listing and encodes the answer: 2 for
		/// Retry, 1 for Skip and 0 for anything else. The default answer is Cancel.
		/// </summary>
		internal static int ConfirmDirectoryStructureFailure(FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem directoryItem, string directoryPath, Exception error, AsyncOperation asyncOp)
		{
			String message = String.Format("Unable to retrieve directory hierarchy of '{0}'.", directoryPath);
			TransferConfirmEventArgs confirmArgs = new TransferConfirmEventArgs(asyncOp, message, directoryItem, sourceFileSystem, directoryItem.SourceFileInfo, destinationFileSystem, directoryItem.DestinationFileInfo,
				TransferConfirmNextActions.Cancel, TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, error,
				TransferConfirmReason.DirectoryStructureRetrievalFailed);

			TransferConfirmEventArgs.RaiseEvent(confirmArgs);

			if (confirmArgs.NextAction == TransferConfirmNextActions.Retry)
			{
				return 2;
			}
			else if (confirmArgs.NextAction == TransferConfirmNextActions.Skip)
			{
				return 1;
			}

			// Only the 0 answer records the error on the item and reports
			// DirectoryStructureRetrievalFailed. The caller then throws.
			directoryItem.Error = error;
			FileSystemProgressEventArgs.RaiseEvent(new FileSystemProgressEventArgs(asyncOp, TransferState.DirectoryStructureRetrievalFailed, directoryItem));

			return 0;
		}

		/// <summary>
		/// Lists directoryPath and inserts its entries at index, going into subdirectories.
		/// c_K1K.Set() on directoryItem runs on every exit, whether the listing finished, was
		/// skipped or threw.
		/// </summary>
		internal void BuildDirectoryStructure(int index, FileSystem sourceFileSystem, FileSystem destinationFileSystem, ProgressFileItem directoryItem, string directoryPath, bool hasDestination, ItemCallback callback, AsyncOperation asyncOp)
		{
			try
			{
				FileSystemProgressEventArgs buildingArgs = new FileSystemProgressEventArgs(asyncOp, TransferState.BuildingDirectoryStructure, directoryItem, destinationFileSystem);
				// A handler that sets Skip on the BuildingDirectoryStructure event skips the
				// directory without listing it, through SkipItem at the end.
				FileSystemProgressEventArgs.RaiseEvent(buildingArgs);
				if (!buildingArgs.Skip)
				{
					FileInfoCollection items = null;
					FileInfoBase itemInfo;
					bool skipped = false;
					
					while (true)
					{
						// The callback runs before every listing attempt, retries included.
						if (callback != null)
						{
							callback.Invoke(directoryItem);
						}

						try
						{
							items = sourceFileSystem.ListDirectorySync(directoryPath, TransferSession.c_B0K, this.Options.SearchCondition,
								ListDirFlags.FilesOnly | (this.Options.Recursive ? ListDirFlags.WithSubdirectories : 0), asyncOp);

							bool isSingleFile = false;
							// At index 0, a listing that returns one file named like the path's
							// last segment is checked as a file. If directoryPath itself is a
							// file, that file becomes the only item and c_F1K moves up to its
							// parent directory.
							if (index == 0 && items.Count == 1)
							{
								itemInfo = items[0];
								if (itemInfo.IsFile && String.CompareOrdinal(itemInfo.Name, sourceFileSystem.GetFileName(directoryPath)) == 0)
								{
									itemInfo = sourceFileSystem.GetItemInfo(directoryPath);
									if (itemInfo != null && itemInfo.IsFile)
									{
										items.Clear();
										items.Add(itemInfo);
										TransferSession.c_F1K = sourceFileSystem.GetDirectoryName(TransferSession.c_F1K);
										isSingleFile = true;
									}
								}
							}

							// c_H1K gets the count before filtering, but only when the path really
							// was a directory.
							if (!isSingleFile)
								directoryItem.c_H1K = items.UnfilteredCount;
							break;
						}
						catch(FileSystemOperationCanceledException)
						{
							throw;
						
						}
						catch(Exception ex)
						{
							// A failed listing of a path that turns out to be a file is treated
							// like the single-file case above instead of as an error.
							if (!String.IsNullOrEmpty(directoryPath))
							{
								itemInfo = sourceFileSystem.GetItemInfo(directoryPath);
								if (itemInfo != null && itemInfo.IsFile)
								{
									items = sourceFileSystem.CreateItemCollection();
									items.Add(itemInfo);
									TransferSession.c_F1K = sourceFileSystem.GetDirectoryName(TransferSession.c_F1K);
									break;
								}
							}

							itemInfo = sourceFileSystem.CreateFileInfo(directoryPath, false);

							// Retry runs the loop again, Skip leaves the directory unlisted, and
							// any other answer throws. That exception is also handled by the outer
							// catch.
							switch (ConfirmDirectoryStructureFailure(sourceFileSystem, destinationFileSystem, directoryItem, directoryPath, ex, asyncOp))
							{
								case 2:
									continue;
								case 1:
									skipped = true;
									break;
								default:
									throw new FileSystemException(String.Format("Unable to retrieve directory hierarchy of '{0}'.", directoryPath), ex,
										FileSystemExceptionStatus.DirectoryStructureRetrievalFailed, itemInfo, (FileInfoBase)null);
							}
						}
						break;
					}

					if (!skipped)
					{
						// With -1 the insert point is fixed at the list's current end, so the
						// reverse insertion below still keeps listing order.
						if (index == -1)
							index = this.FileList.Count;

						ProgressFileItem previous = null;
						// Entries are walked backwards and each is inserted at the same index,
						// which restores listing order. For example, a, b and c at index 5 are
						// inserted as c, then b, then a, ending as a, b, c at positions 5 to 7.
						int i = items.Count - 1;
						while (i >= 0)
						{
							itemInfo = items[i];
							ProgressFileItem current;
							if (!itemInfo.IsDirectory)
							{							
								current = AddChildItem(index, sourceFileSystem, destinationFileSystem, directoryItem, itemInfo, hasDestination, callback, asyncOp);
								if (previous != null)
								{
									previous.NextSibling = current;
								}
								previous = current;
							}
							else if (this.Options.Recursive && (this.Options.SearchCondition == null || this.Options.SearchCondition.Matches(itemInfo, TransferSession.c_B0K, true)))
							{
								current = AddChildDirectory(index, sourceFileSystem, destinationFileSystem, directoryItem, itemInfo, hasDestination, callback, asyncOp);
								if (previous != null)
								{
									previous.NextSibling = current;
								}
								previous = current;
							}
							i--;
						}
						// A directory skipped during the build, for example by SkipItem after all
						// its children were skipped, keeps ItemSkipped instead of
						// DirectoryStructureBuilt.
						if (directoryItem.State != TransferState.ItemSkipped)
						{
							directoryItem.State = TransferState.DirectoryStructureBuilt;
						}
						return;
					}
				}
				// Reached only when the event asked for a skip or the user chose Skip after a
				// listing error.
				directoryItem.TransferStatistics.SkipItem(directoryItem, 0L);
			}
			catch (Exception ex)
			{
				// Cancellation marks the directory Canceled. Any other error is stored on the item
				// and reported with a failure event, and both kinds are rethrown.
				FileSystemOperationCanceledException canceledException = ex as FileSystemOperationCanceledException;
				if (canceledException != null)
				{
					directoryItem.State = TransferState.Canceled;
					throw;
				}
				else
				{
					directoryItem.Error = ex;
					FileSystemProgressEventArgs.RaiseEvent(new FileSystemProgressEventArgs(asyncOp, TransferState.DirectoryStructureRetrievalFailed, directoryItem, destinationFileSystem));
					throw;
				}
			}
			finally
			{
				directoryItem.c_K1K.Set();
			}
		}

		/// <summary>
		/// Builds the whole item list in two passes. First every source entry is resolved to a
		/// FileInfoBase, then the items are inserted and their directories listed. Returns the Skip
		/// flag that handlers set on the final DirectoryStructureBuilt event.
		/// </summary>
		internal bool BuildFileList(FileSystem sourceFileSystem, FileSystem destinationFileSystem, string sourceBasePath, System.Collections.IEnumerable sourceItems, string destinationPath, bool hasDestination,AsyncOperation asyncOp)
		{
			System.Collections.Generic.List<FileInfoBase> itemInfos = null;			

			string basePath = sourceBasePath;

			if (sourceItems != null)
			{
				itemInfos = new List<FileInfoBase>();
				// Entries must be strings or FileInfoBase objects, and any other type throws
				// ArgumentException. Relative entries are resolved against sourceBasePath.
				foreach (object sourceItem in sourceItems)
				{
					string path = sourceItem as string;
					if (sourceFileSystem.c_EZK())
					{
						throw new FileSystemOperationCanceledException("The operation was canceled.", (FileInfoBase)null);
					}
					FileInfoBase itemInfo;
					if (path == null)
					{
						itemInfo = sourceItem as FileInfoBase;
						if (itemInfo == null)
						{
							throw new ArgumentException("Source file list must comprise paths in String and FileInfoBase instances.");
						}
						// A FileInfoBase with a relative FullName gets its name rebuilt from
						// sourceBasePath and its OriginalPath.
						if (!sourceFileSystem.IsPathRooted(itemInfo.FullName))
						{
							itemInfo.UpdateFullName(FileSystemPath.Combine(sourceBasePath, itemInfo.OriginalPath, sourceFileSystem.DirectorySeparators));
						}
					}
					else
					{
						if (path.Length == 0)
						{
							throw new ArgumentException("Source file list contains an empty file name.");
						}
						if (!sourceFileSystem.IsPathRooted(path))
						{
							path = FileSystemPath.Combine(sourceBasePath, path, sourceFileSystem.DirectorySeparators);
						}
						// A path that cannot be found throws FileSystemItemNotFoundException, so
						// the whole source list is checked before any item is added.
						itemInfo = sourceFileSystem.GetItemInfoSync(path, sourceFileSystem.FileInfoPartsToGetBeforeTransferring, asyncOp);
						if (itemInfo == null)
						{
							throw new FileSystemItemNotFoundException(path);
						}
					}
					itemInfos.Add(itemInfo);
				}
			}

			{
				ProgressFileItem rootItem;
				// With a base path, a root item describes that base directory. It starts in the
				// DirectoryCreated state and is used when the whole base directory is listed.
				if (sourceBasePath != null)
				{
					rootItem = new ProgressFileItem();
					rootItem.SourceFileInfo = sourceFileSystem.CreateFileInfo(sourceBasePath, false);
					if (hasDestination && destinationFileSystem != null)
					{
						rootItem.DestinationFileInfo = destinationFileSystem.CreateFileInfo(destinationPath, false);
					}
					rootItem.Owner = this.FileList;
					rootItem.State = TransferState.DirectoryCreated;
					rootItem.c_V1K = -2L;
				}
				else
				{
					rootItem = null;
				}
				// With explicit entries each one becomes a top-level item. Without them the whole
				// base directory is listed from index 0.
				if (itemInfos != null && itemInfos.Count > 0)
				{
					int baseLength;
					string trimmedBasePath;
					if (basePath != null)
					{
						baseLength = sourceBasePath.Length;

						// A single trailing separator is cut so the check below can append each
						// separator itself. For example, /data/ becomes /data.
						if (baseLength > 0 && FileSystemPath.IsSeparator(sourceBasePath[baseLength - 1], sourceFileSystem.DirectorySeparators))
						{
							trimmedBasePath = sourceBasePath.Substring(0, baseLength - 1);
						} 
						else
						{
							trimmedBasePath = sourceBasePath;
						}
					}
					else
					{
						trimmedBasePath = null;
					}

					// Entries are walked backwards and inserted at index 0, so the final list
					// keeps the caller's order.
					for (int i = itemInfos.Count - 1; i >= 0; i--)
					{
						FileInfoBase itemInfo = itemInfos[i];
						if (itemInfo != null)						
						{
							if (sourceFileSystem.c_EZK())
							{
								throw new FileSystemOperationCanceledException("The operation was canceled.", itemInfo);
							}
							// Each rooted entry must contain the trimmed base followed by any of
							// the separators, compared ordinally and ignoring case. With base
							// /data, the path /data/x.txt passes and /other/x.txt throws.
							if (trimmedBasePath != null && sourceFileSystem.IsPathRooted(itemInfo.FullName))
							{
								int separatorIndex = 0;
								while (sourceFileSystem.IsPathRooted(itemInfo.FullName) && separatorIndex < sourceFileSystem.DirectorySeparators.Length)
								{									
									if (itemInfo.FullName.IndexOf(trimmedBasePath + sourceFileSystem.DirectorySeparators[separatorIndex], 0, StringComparison.OrdinalIgnoreCase) != -1)
										break;

									separatorIndex++;
								}
								if (separatorIndex == sourceFileSystem.DirectorySeparators.Length)
								{
									throw new ArgumentException(String.Format(
										"File or directory '{0}' is invalid, it must be under '{1}'. You may consider setting the sourceBasePath, baseDirectoryPath, localDirectoryPath, or remoteDirectoryPath parameter or a parameter with a similar name to null. That will avoid checking the input file list."
										, itemInfo.FullName, sourceBasePath), "sourceFilesToTransfer");
								}
							}
							string directoryName;
							string itemBasePath;
							// The destination directory keeps the entry's path relative to c_B2K,
							// or to sourceBasePath when c_B2K is null. For example, base /src,
							// item directory /src/a/b and destination /dst give /dst/a/b.
							if (hasDestination)
							{
								directoryName = itemInfo.DirectoryName;
								if (destinationPath != null)
								{
									itemBasePath = TransferSession.c_B2K ?? sourceBasePath;
									if (itemBasePath != null && sourceFileSystem.c_LZK(directoryName, itemBasePath))
									{
										int position = itemBasePath.Length;
										
										// Skips the separators after the base so the relative part
										// does not start with one.
										while (position < directoryName.Length && FileSystemPath.IsSeparator(directoryName[position], sourceFileSystem.DirectorySeparators))
										{
											position++;
										}
										string relativeDirectory = directoryName.Substring(position);
										directoryName = destinationFileSystem.NormalizePath(destinationFileSystem.CombinePath(destinationPath, relativeDirectory));
									}
									else
									{
										// When c_LZK returns false, the entry goes straight into
										// destinationPath.
										directoryName = destinationPath;
									}
								}
								else
								{
									directoryName = null;
								}
							}
							else
							{
								directoryName = null;
							}
							// Top-level items are added with isTopLevel true and get their
							// destination from directoryName, not from a parent.
							ProgressFileItem item = AddItem(asyncOp, 0, sourceFileSystem, destinationFileSystem, ref itemInfo, null, directoryName, hasDestination, true);
							if (item != null && itemInfo.IsDirectory && this.Options.BuildDirectoryTree && !this.Options.c_Y0K)
							{
								// A top-level directory is listed at index 1, right after the item
								// just inserted at 0. Relative paths are joined with
								// sourceBasePath first.
								BuildDirectoryStructure(1, sourceFileSystem, destinationFileSystem, item, (sourceFileSystem.IsPathRooted(itemInfo.OriginalPath) ? itemInfo.OriginalPath : sourceFileSystem.CombinePath(sourceBasePath, itemInfo.OriginalPath)), hasDestination, null, asyncOp);
							}
						}
					}
				}
				else
				{
					// Index 0 turns on BuildDirectoryStructure's check for a base path that is
					// actually a single file.
					BuildDirectoryStructure(0, sourceFileSystem, destinationFileSystem, rootItem, sourceBasePath, hasDestination, null, asyncOp);
				}

				{
					// The final event carries the root item when there is one, and this statistics
					// object otherwise. It is sent to both file systems.
					FileSystemProgressEventArgs builtArgs = (rootItem != null) 
						? new FileSystemProgressEventArgs(asyncOp, TransferState.DirectoryStructureBuilt, rootItem)
						: new FileSystemProgressEventArgs(asyncOp, TransferState.DirectoryStructureBuilt, this);


					FileSystemProgressEventArgs.RaiseEvent(builtArgs, sourceFileSystem, destinationFileSystem);
					return builtArgs.Skip;
				}
			}
		}
	}
}
