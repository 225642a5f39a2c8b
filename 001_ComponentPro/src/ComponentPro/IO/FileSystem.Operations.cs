using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using ComponentPro.Diagnostics;
using System.IO;
using System.Threading;
using ComponentPro.ComponentModel;
using System.ComponentModel;
using System.Collections;

using SF = ComponentPro.IO.StreamItem;

namespace ComponentPro.IO {
	public abstract partial class FileSystem : Component, IAsyncInvoker, IFileSystem, ITraceSource {
		#region DeleteAsync
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory, object userState) {
			return this.DeleteAsync(baseDirectoryPath, recursive, deleteEmptyDirectory, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory) {
			return this.DeleteAsync(baseDirectoryPath, recursive, deleteEmptyDirectory, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), (object)null);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState) {
			// With a search condition the base directory itself is never included, and empty
			// directories are always deleted.
			return this.DeleteAsync(baseDirectoryPath, false, (IEnumerable)null, false, recursive, true, searchCondition, callback, userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, SearchCondition searchCondition, object userState) {
			return this.DeleteAsync(baseDirectoryPath, recursive, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, SearchCondition searchCondition) {
			return this.DeleteAsync(baseDirectoryPath, recursive, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), (object)null);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState) {
			// NormalizeBaseDirectoryPath may rewrite baseDirectoryPath, and its result decides
			// whether the base directory itself is deleted as well as its contents.
			bool includeBaseDirectory = NormalizeBaseDirectoryPath(ref baseDirectoryPath);
			return this.DeleteAsync(baseDirectoryPath, includeBaseDirectory, (IEnumerable)null, false, recursive, true, (SearchCondition)null, callback, userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, object userState) {
			return this.DeleteAsync(baseDirectoryPath, recursive, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive) {
			return this.DeleteAsync(baseDirectoryPath, recursive, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), (object)null);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState) {
			return this.DeleteAsync(baseDirectoryPath, true, callback, userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, object userState) {
			return this.DeleteAsync(baseDirectoryPath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath) {
			return this.DeleteAsync(baseDirectoryPath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), (object)null);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool buildTree, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState) {
			// Symbolic links are skipped during delete, so a deletion is not meant to follow links
			// out of the base tree.
			MultiFileOperationOptions options = new MultiFileOperationOptions(buildTree, recursive, searchCondition, SymlinksResolveAction.Skip);
			// Arguments are checked here, before the call below, which checks them again with the
			// options built above.
			ValidateMultiFileOperationArguments(baseDirectoryPath, filesToDelete, options);
			return this.DeleteAsync(baseDirectoryPath, includeBaseDirectory, filesToDelete, deleteEmptyDirectory, options, callback, userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool buildTree, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, object userState) {
			return this.DeleteAsync(baseDirectoryPath, includeBaseDirectory, filesToDelete, buildTree, recursive, deleteEmptyDirectory, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool buildTree, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition) {
			return this.DeleteAsync(baseDirectoryPath, includeBaseDirectory, filesToDelete, buildTree, recursive, deleteEmptyDirectory, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), (object)null);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool deleteEmptyDirectory, MultiFileOperationOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState) {
			ValidateMultiFileOperationArguments(baseDirectoryPath, filesToDelete, options);
			// The value 9 selects the delete operation inside ExecuteAsyncMethod, and the order of
			// the object array must match how that method unpacks it.
			return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, new AsyncMethodInvoker(ExecuteAsyncMethod), 9, new object[] { baseDirectoryPath, includeBaseDirectory, filesToDelete, deleteEmptyDirectory, options });
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool deleteEmptyDirectory, MultiFileOperationOptions options, object userState) {
			return this.DeleteAsync(baseDirectoryPath, includeBaseDirectory, filesToDelete, deleteEmptyDirectory, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), userState);
		}
		public ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool deleteEmptyDirectory, MultiFileOperationOptions options) {
			return this.DeleteAsync(baseDirectoryPath, includeBaseDirectory, filesToDelete, deleteEmptyDirectory, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(OnDeleteCompleted), (object)null);
		}
		#endregion // DeleteAsync

		#region Invalid Path Chars

		private char[] invalidPathChars = Path.GetInvalidFileNameChars();

		#endregion Invalid Path Chars

		private List<AsyncOperationEntry> asyncOperations = new List<AsyncOperationEntry>();
		private GetItemInfoParts itemInfoParts = GetItemInfoParts.All;
		private int progressInterval = 100;
		private bool reportProgress = true;

		protected FileSystem() {
			this.instanceId = Interlocked.Increment(ref instanceCounter);
		}

		#region Controlling - Raising Events

		/// <summary>
		/// Each nested loop raises loopsTotal; RunningLoopDone lowers it, so the two must always be
		/// called in pairs.
		/// </summary>
		internal virtual void RunningLoop(ControllingAsyncOpWrapper controlOp, FileSystemTransferStatistics e, AsyncOperation asyncOp) {
			this.loopState = FileSystem.LoopState.ExecutingFirstLoop;
			this.loopsTotal++;
		}
		internal virtual void RunningLoopDone(ControllingAsyncOpWrapper controlOp, FileSystemTransferStatistics e, AsyncOperation asyncOp) {
			// The guard keeps the counter from going below zero when a done call arrives without a
			// matching start.
			if(this.loopsTotal > 0) {
				this.loopsTotal--;
				if(this.loopsTotal == 0)
					this.loopState = FileSystem.LoopState.FirstLoopComplete;
			}
		}
		internal virtual void TransferProgressChanged(ControllingAsyncOpWrapper controlOp, FileSystemTransferStatistics e, AsyncOperation asyncOp) {
		}
		internal bool IsLoopCanceled() {
			return this.loopState == FileSystem.LoopState.Canceled;
		}
		internal void ResetLoopState() {
			// If any loop is still open, the state goes back to collecting data; otherwise it is
			// marked complete.
			this.loopState = this.loopsTotal > 0 ? LoopState.CollectingDataInFirstLoop : LoopState.FirstLoopComplete;
		}
		protected FileSystem.LoopState LoopCurrentState { get { return this.loopState; } }
		protected int LoopsTotal { get { return this.loopsTotal; } }
		#endregion Controlling - Raising Events

		#region Public Directory methods
		/// <summary>
		/// Determines whether the passed directory was created.
		/// </summary>
		/// <param name="directoryPath">A directory to check if existed.</param>
		/// <returns>true if the directory already existed; otherwise, false.</returns>
		public bool EnsuresDirectoryCreated(string directoryPath) {
			return this.EnsuresDirectoryCreatedSync(directoryPath, null, null);
		}
		/// <summary>
		/// Determines whether the passed directory was created.
		/// </summary>
		/// <param name="directoryPath">A directory to check if existed.</param>
		/// <returns>true if the directory already existed; otherwise, false.</returns>
		protected internal virtual bool EnsuresDirectoryCreatedSync(string directoryPath, ProgressFileItem progressItem, AsyncOperation asyncOp) {
			// An empty path or an existing directory counts as already present and returns true
			// with nothing created; every other path returns false.
			if(directoryPath.Length == 0 || this.DirectoryExistsSync(directoryPath, asyncOp))
				return true;
			List<string> createDirPaths = new List<string>();
			List<ProgressFileItem> createDirItems = new List<ProgressFileItem>();
			createDirPaths.Insert(0, directoryPath);
			createDirItems.Insert(0, progressItem);
			// Walk backwards from the last character to find each parent directory; i marks where
			// the next search for a separator ends. Example: for "/a/b/c" with '/' as separator,
			// the loop probes "/a/b", then "/a", and stops at index 0 without probing the root.
			int i = directoryPath.Length - 1;
			while(i >= 0) {
				int j;
				for(j = i - 1; j >= 0 && !FileSystemPath.IsSeparator(directoryPath[j], this.DirectorySeparators); j--);
				// A separator at index 0 (a rooted path) or no separator at all ends the walk, so
				// the root and a bare first segment are never probed or created here.
				if(j <= 0)
					break;
				string curDir = directoryPath.Substring(0, j);
				// The progress item is stepped to its parent in lock-step with the path, so
				// createDirItems[k] is meant to describe createDirPaths[k]; a null item stays null
				// all the way up.
				if(progressItem != null)
					progressItem = progressItem.Parent;
				// The first ancestor that already exists stops the walk, so only the missing tail
				// of the path is queued for creation.
				if(this.DirectoryExistsSync(curDir, asyncOp))
					break;
				// Inserting at index 0 keeps the list ordered from outermost to innermost, so
				// parents are created before their children.
				createDirPaths.Insert(0, curDir);
				createDirItems.Insert(0, progressItem);
				i = j - 1;
			}
			// Directories are created outermost first; a progress item already marked
			// DirectoryCreated stops the loop early and returns false without creating the rest.
			for(int j = 0; j < createDirPaths.Count; j++) {
				progressItem = createDirItems[j];
				if(progressItem == null)
					this.CreateDirectorySync(createDirPaths[j], null, asyncOp);
				else if(progressItem.State != TransferState.DirectoryCreated)
					this.CreateDirectorySync(createDirPaths[j], progressItem, asyncOp);
				else
					return false;
			}
			return false;
		}
		#endregion Public Directory methods

		#region Implementation
		internal void CheckCancellationPending(object userState, FileInfoBase item) {
			if(this.IsCanceling(userState))
				throw new FileSystemOperationCanceledException("The operation was canceled.", item);
		}
		internal void CheckCancellationPending(object userState, ProgressFileItem item) {
			if(this.IsCanceling(userState))
				throw new FileSystemOperationCanceledException("The operation was canceled.", item);
		}
		/// <summary>
		/// These overloads check only the shared loop state, while the userState overloads above
		/// ask IsCanceling for a single operation.
		/// </summary>
		internal void CheckCancellationPending(FileInfoBase item) {
			if(this.IsLoopCanceled())
				throw new FileSystemOperationCanceledException("The operation was canceled.", item);
		}
		internal void CheckCancellationPending(ProgressFileItem item) {
			if(this.IsLoopCanceled())
				throw new FileSystemOperationCanceledException("The operation was canceled.", item);
		}
		#endregion Implementation

		#region CreateDirectory
		public virtual string CreateDirectory(string path) {
			this.ValidatePath(path, "path");
			return CreateDirectorySync(path, null, null);
		}
		#endregion // CreateDirectory

		#region DeleteDirectory
		public virtual void DeleteDirectory(string path) {
			this.ValidatePath(path, "path");
			DeleteDirectorySync(path, null, null);
		}
		#endregion // DeleteDirectory

		#region ListDirectory
		public FileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool recursive) {
			return (FileInfoCollection)this.Search(path, recursive, SearchConditionFileTypes.Any, searchCondition, null);
		}
		/// <summary>
		/// Returns a an instance of <see cref="T:FileInfoCollection"/> containing information about the files in specific directory.
		/// </summary>
		/// <returns>A <c>FileInfoCollection</c> containing information about the files in specific directory.</returns>
		/// <remarks>
		/// The current directory will be used if it is supported by the current file system, otherwise the file system root directory will be used.
		/// </remarks>
		public virtual FileInfoCollection ListDirectory() {
			return ListDirectorySync(null, null, null, ListDirFlags.None, null);
		}
		/// <summary>
		/// Returns an instance of <see cref="T:FileInfoCollection"/> containing information about the files in specific directory that match a particular pattern.
		/// </summary>
		/// <param name="searchCondition">
		/// A search string, such as "*.txt", to match against the names of entries in path.
		/// </param>
		/// <returns>A <c>FileInfoCollection</c> containing information about the files in specific directory.</returns>
		/// <remarks>
		/// The current directory will be used if it is supported by the current file system, otherwise the file system root directory will be used.
		/// </remarks>
		public virtual FileInfoCollection ListDirectory(SearchCondition searchCondition) {
			return ListDirectorySync(null, null, searchCondition, ListDirFlags.None, null);
		}
		/// <summary>
		/// Returns an instance of <see cref="T:FileInfoCollection"/> containing information about the files in specific directory.
		/// </summary>
		/// <param name="path">The directory path whose files information are to be retrived.</param>
		/// <returns>A <c>FileInfoCollection</c> containing information about the files in specific directory.</returns>
		public virtual FileInfoCollection ListDirectory(string path) {
			return ListDirectorySync(path, path, null, ListDirFlags.None, null);
		}
		/// <summary>
		/// Returns an instance of <see cref="T:FileInfoCollection"/> containing information about the files in specific directory.
		/// </summary>
		/// <param name="path">The directory path whose files information are to be retrived.</param>
		/// <param name="searchCondition">
		/// A search string, such as "*.txt", to match against the names of the files in path.
		/// </param>
		/// <returns>A <c>FileInfoCollection</c> containing information about the files in specific directory.</returns>
		public virtual FileInfoCollection ListDirectory(string path, SearchCondition searchCondition) {
			return ListDirectorySync(path, path, searchCondition, ListDirFlags.None, null);
		}
		/// <summary>
		/// (Internal) Returns an instance of <see cref="T:FileInfoCollection"/> containing information about the files in specific directory.
		/// </summary>
		/// <param name="path">The directory path whose files information are to be retrived.</param>
		/// <param name="searchCondition">
		/// A search string, such as "*.txt", to match against the names of the files in path.
		/// </param>
		/// <param name="flags">The flags that determines the files are retrieved.</param>
		/// <returns>A <c>FileInfoCollection</c> containing information about the files in specific directory.</returns>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual FileInfoCollection ListDirectory(string path, SearchCondition searchCondition, int flags) {
			return ListDirectorySync(path, path, searchCondition, (ListDirFlags)flags, null);
		}
		#endregion // ListDirectory

		#region ListName
		/// <summary>
		/// Gets the names of files and subdirectories in a specified directory.
		/// </summary>
		/// <returns>An Array of the names of files and subdirectories in a specified directory.</returns>
		/// <remarks>
		/// The current directory will be used if it is supported by the current file system, otherwise the file system root directory will be used.
		/// </remarks>
		public virtual string[] ListName() {
			return ListNameSync(null, null, null);
		}
		/// <summary>
		/// Gets the names of files and subdirectories in a specified directory.
		/// </summary>
		/// <param name="path">
		/// The relative or absolute path to the directory whose names are to be returned. This argument may not be a null reference (Nothing in Visual Basic) or an empty string
		/// </param>
		/// <returns>An Array of the names of files and subdirectories in a specified directory.</returns>
		public virtual string[] ListName(string path) {
			return ListNameSync(path, null, null);
		}
		/// <summary>
		/// Gets the names of files and subdirectories in a specified directory.
		/// </summary>
		/// <param name="path">
		/// The relative or absolute path to the directory whose names are to be returned. This argument may not be a null reference (Nothing in Visual Basic) or an empty string
		/// </param>
		/// <param name="searchCondition">
		/// The search string to match against the names of files in path. This parameter can contain a combination of valid literal path and wildcard (* and ?) characters (see Remarks), but it doesn't support regular expressions.
		/// </param>
		/// <returns>
		/// An Array of the names (including paths) for the files in the specified directory that match the specified search criteria, or an empty array if no files are found.
		/// </returns>
		public virtual string[] ListName(string path, SearchCondition searchCondition) {
			return this.ListNameSync(path, searchCondition, null);
		}
		/// <summary>
		/// Gets the names of files and subdirectories in a specified directory.
		/// </summary>
		/// <returns>An Array of the names (including paths) for the files in the specified directory that match the specified search criteria, or an empty array if no files are found.</returns>
		protected internal virtual string[] ListNameSync(string path, SearchCondition searchCondition, AsyncOperation asyncOp) {
			FileInfoCollection fileInfos = this.ListDirectorySync(path, path, searchCondition, ListDirFlags.None, asyncOp);
			string[] result = new string[fileInfos.Count];
			for(int i = 0; i < fileInfos.Count; i++)
				result[i] = fileInfos[i].Name;
			return result;
		}
		#endregion // ListName

		#region DirectoryExists
		public virtual bool DirectoryExists(string directoryPath) {
			this.ValidatePath(directoryPath, "directoryPath");
			return DirectoryExistsSync(directoryPath, null);
		}
		#endregion // DirectoryExists

		#region Methods for processing pathes

		/// <exception cref="T:System.ArgumentNullException">
		/// 	<para>path is a null reference (Nothing in Visual Basic).</para>
		/// </exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// 	<para>path is empty.</para>
		/// </exception>
		/// <exception cref="T:System.ArgumentException">
		/// 	<para>path contains one or more of the invalid characters.</para>
		/// </exception>
		protected internal virtual void ValidatePath(string path, string paramName) {
			FileSystemPath.ValidatePath(path, paramName, this.InvalidPathChars);
		}

		/// <exception cref="T:System.ArgumentNullException">
		/// 	<para>path is a null reference (Nothing in Visual Basic).</para>
		/// </exception>
		/// <exception cref="T:System.ArgumentException">
		/// 	<para>path contains one or more of the invalid characters.</para>
		/// </exception>
		protected internal virtual void ValidatePathCanBeEmpty(string path, string paramName) {
			FileSystemPath.ValidatePathCanBeEmpty(path, paramName, this.InvalidPathChars);
		}
		#region CombinePath
		/// <summary>
		/// Combines two strings into a path.
		/// </summary>
		/// <param name="path1">The first path.</param>
		/// <param name="path2">The second path.</param>
		public virtual string CombinePath(string path1, string path2) {
			return FileSystemPath.Combine(path1, path2, this.DirectorySeparators);
		}
		/// <summary>
		/// Combines multiple strings into a path.
		/// </summary>
		/// <param name="paths">An Array of parts of the path.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// 	<para>paths has less than tow elements.</para>
		/// </exception>
		public virtual string CombinePath(params string[] paths) {
			// Fewer than two parts is rejected, even a single part that could be returned
			// unchanged. Parts are joined left to right, so "a","b","c" gives
			// Combine(Combine("a","b"),"c").
			if(paths.Length < 2)
				throw new ArgumentOutOfRangeException("paths");
			string result = paths[0];
			for(int i = 1; i < paths.Length; i++)
				result = this.CombinePath(result, paths[i]);
			return result;
		}
		#endregion // CombinePath
		#region GetDirectoryName
		public virtual string GetDirectoryName(string path) {
			return FileSystemPath.GetDirectoryName(path, this.DirectorySeparators);
		}
		#endregion // GetDirectoryName
		#region GetFileName
		public virtual string GetFileName(string path) {
			return FileSystemPath.GetFileName(path, this.DirectorySeparators);
		}
		#endregion // GetFileName
		#region IsPathRooted
		public virtual bool IsPathRooted(string path) {
			return FileSystemPath.IsPathRooted(path, this.DirectorySeparators);
		}
		#endregion // IsPathRooted
		#region GetFullPath
		public string GetFullPath(string path) {
			return this.GetFullPathSync(path, null);
		}
		protected virtual string GetFullPathSync(string path, AsyncOperation asyncOp) {
			// A null or empty path resolves to the current directory.
			if(string.IsNullOrEmpty(path))
				return this.GetCurrentDirectorySync(asyncOp);
			if(!this.IsPathRooted(path))
				path = this.CombinePath(this.GetCurrentDirectorySync(asyncOp), path);
			// Stores without the RequirePathNormalization feature get the combined path back
			// unchanged, so "." and ".." segments are kept.
			if((this.FileSystemFeatures & FileSystemFeatures.RequirePathNormalization) == 0)
				return path;
			return this.NormalizePath(path, true, OptionValue.Auto, OptionValue.No);
		}
		protected virtual string GetFullPathSync(string currentPath, string path, bool normalizeSpecialDirs) {
			if(string.IsNullOrEmpty(path))
				return currentPath;
			if(!this.IsPathRooted(path))
				path = this.CombinePath(currentPath, path);
			if((this.FileSystemFeatures & FileSystemFeatures.RequirePathNormalization) == 0)
				return path;
			return this.NormalizePath(path, normalizeSpecialDirs, OptionValue.Auto, OptionValue.No);
		}
		#endregion // GetFullPath
		#endregion Methods for processing pathes

		#region FileExists
		public virtual bool FileExists(string filePath) {
			this.ValidatePath(filePath, "filePath");
			return FileExistsSync(filePath, null);
		}
		public virtual bool FileExists(string directoryPath, SearchCondition searchCondition) {
			this.ValidatePathCanBeEmpty(directoryPath, "directoryPath");
			return this.FileExistsSync(directoryPath, searchCondition, null);
		}
		protected internal virtual bool FileExistsSync(string directoryPath, SearchCondition searchCondition, AsyncOperation asyncOp) {
			FileInfoCollection files = this.ListDirectorySync(directoryPath, directoryPath, searchCondition, ListDirFlags.None, asyncOp);
			return files.Count > 0;
		}
		#endregion // FileExists
		#region Rename
		public virtual void Rename(string path, string newPath) {
			this.ValidatePath(path, "path");
			this.ValidatePath(newPath, "newPath");
			RenameSync(path, newPath, null, null);
		}
		#endregion // Rename
		#region SetLastWriteTime
		public virtual void SetLastWriteTime(string path, DateTime lastWriteTime) {
			this.ValidatePath(path, "path");
			SetLastWriteTimeSync(path, lastWriteTime, null);
		}
		#endregion // SetLastWriteTime
		#region GetLastWriteTime
		public virtual DateTime GetLastWriteTime(string path) {
			this.ValidatePath(path, "path");
			return GetLastWriteTimeSync(path, null);
		}
		#endregion // GetLastWriteTime
		#region GetFileLength
		public virtual long GetFileLength(string filePath) {
			this.ValidatePath(filePath, "filePath");
			return GetFileLengthSync(filePath, null);
		}
		#endregion // GetFileLength
		#region GetItemInfo
		public virtual FileInfoBase GetItemInfo(string path) {
			this.ValidatePath(path, "path");
			return GetItemInfoSync(path, GetItemInfoParts.All, null);
		}
		#endregion // GetItemInfo
		#region DeleteFile
		public virtual void DeleteFile(string path) {
			this.ValidatePath(path, "path");
			DeleteFileSync(path, null, null);
		}
		public virtual void DeleteFile(FileInfoBase fileInfo) {
			if(fileInfo == null)
				throw new ArgumentNullException("fileInfo");
			DeleteFileSync(fileInfo.FullName, null, null);
		}
		#endregion // DeleteFile
		#region GetFileChecksum
		/// <summary>
		/// Retrieves a checksum using the specified algorithm for the given file.
		/// </summary>
		/// <param name="type">
		/// A value that specifies the type of <see cref="HashAlgorithm"/> to use to compute the checksum.
		/// </param>
		/// <param name="path">
		/// The relative or absolute path to the file. This argument may not be a null reference (Nothing in Visual Basic) or an empty string. 
		/// </param>
		/// <returns>The checksum for the given file.</returns>
		public virtual string GetFileChecksum(FileChecksumType type, string path) {
			this.ValidatePath(path, "path");
			// An offset of 0 and a count of -1 hash the whole file, up to the end of the file.
			return GetFileChecksumSync(type, path, 0L, -1L, null);
		}

		/// <summary>
		/// Retrieves a checksum using the specified algorithm for the given file.
		/// </summary>
		/// <param name="type">
		/// A value that specifies the type of <see cref="HashAlgorithm"/> to use to compute the checksum.
		/// </param>
		/// <param name="path">
		/// The relative or absolute path to the file. This argument may not be a null reference (Nothing in Visual Basic) or an empty string. 
		/// </param>
		/// <param name="offset">
		/// The position in this stream at which to begin to calculates checksum.
		/// </param>
		/// <param name="count">
		/// The number of bytes to read of the file. -1 means read until end of file (EOF).
		/// </param>
		/// <returns>The checksum for the given file.</returns>
		public string GetFileChecksum(FileChecksumType type, string path, long offset, long count) {
			this.ValidatePath(path, "path");
			PublicConvert.ValidateIOArguments(offset, "offset", count, "count");
			return this.GetFileChecksumSync(type, path, offset, count, null);
		}
		#endregion // GetFileChecksum
		#region NormalizePath
		public string NormalizePath(string path) {
			return NormalizePath(path, this.DirectorySeparators, true, OptionValue.Auto, OptionValue.No);
		}
		public string NormalizePath(string path, bool normalizeSpecialDirs, OptionValue persistLeadingSeparator, OptionValue persistEndSeparator) {
			return NormalizePath(path, this.DirectorySeparators, normalizeSpecialDirs, persistLeadingSeparator, persistEndSeparator);
		}

		public virtual string NormalizePath(string path, char[] separators, bool normalizeSpecialDirs, OptionValue persistLeadingSeparator, OptionValue persistEndSeparator) {
			return FileSystemPath.NormalizePath(path, separators, normalizeSpecialDirs, persistLeadingSeparator, persistEndSeparator);
		}
		#endregion // NormalizePath

		#region Copy

		internal static void ValidateFileSystemPairForSameSystemCopy(FileSystem sourceFileSystem, FileSystem destinationFileSystem) {
			// Copying within one store is rejected only when it is the same instance and it lacks
			// the SameSystemFileCopy feature; two different instances always pass this check.
			if((sourceFileSystem.FileSystemFeatures & FileSystemFeatures.SameSystemFileCopy) == 0 && sourceFileSystem == destinationFileSystem)
				throw new InvalidOperationException("The file system does not allow copying files on the same file system.");
		}

		/// <summary>
		/// Copies an existing file to a new file.
		/// </summary>
		/// <param name="sourceFile">The file to be copied.</param>
		/// <param name="destinationFile">The name of the destination file. The file must be not exist.</param>
		public static long CopyTo(FileInfoBase sourceFile, FileInfoBase destinationFile) {
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFile == null)
				throw new ArgumentNullException("destinationFile");
			ValidateFileSystemPairForSameSystemCopy(sourceFile.FileSystem, destinationFile.FileSystem);
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, sourceFile.FileSystem, sourceFile, null, null, 0L, destinationFile.FileSystem, destinationFile, null, null, 0L, -1L);
			return FileSystem.CopyToSync(item, null);
		}
		public long CopyTo(FileInfoBase sourceFile, FileSystem destinationFileSystem, string destinationFileName) {
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			FileSystem.ValidateFileSystemPairForSameSystemCopy(sourceFile.FileSystem, destinationFileSystem);
			destinationFileSystem.ValidatePath(destinationFileName, "destinationFileName");
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, this, sourceFile, null, null, 0L, destinationFileSystem, null, destinationFileName, null, 0L, -1L);
			return CopyToSync(item, null);
		}
		public long CopyTo(string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath) {
			this.ValidatePath(sourceFilePath, "sourceFilePath");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			FileSystem.ValidateFileSystemPairForSameSystemCopy(this, destinationFileSystem);
			destinationFileSystem.ValidatePath(destinationFilePath, "destinationFilePath");
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, this, null, sourceFilePath, null, 0L, destinationFileSystem, null, destinationFilePath, null, 0L, -1L);
			return CopyToSync(item, null);
		}

		public long CopyTo(FileInfoBase sourceFile, long length, FileInfoBase destinationFile, long sourceOffset, long destinationOffset) {
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFile == null)
				throw new ArgumentNullException("destinationFile");
			FileSystem.ValidateFileSystemPairForSameSystemCopy(sourceFile.FileSystem, destinationFile.FileSystem);
			// The source offset is checked on its own here, while the destination offset and
			// length go through ValidateIOArguments.
			if(sourceOffset < 0L)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			PublicConvert.ValidateIOArguments(destinationOffset, "destinationOffset", length, "length");
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, this, sourceFile, null, null, sourceOffset, destinationFile.FileSystem, destinationFile, null, null, destinationOffset, length);
			return CopyToSync(item, null);
		}
		public long CopyTo(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset) {
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			FileSystem.ValidateFileSystemPairForSameSystemCopy(sourceFile.FileSystem, destinationFileSystem);
			destinationFileSystem.ValidatePath(destinationFilePath, "destinationFilePath");
			if(sourceOffset < 0L)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			PublicConvert.ValidateIOArguments(destinationOffset, "destinationOffset", length, "length");
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, this, sourceFile, null, null, sourceOffset, destinationFileSystem, null, destinationFilePath, null, destinationOffset, length);
			return CopyToSync(item, null);
		}
		public long CopyTo(string sourceFilePath, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset) {
			this.ValidatePath(sourceFilePath, "sourceFilePath");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			FileSystem.ValidateFileSystemPairForSameSystemCopy(this, destinationFileSystem);
			destinationFileSystem.ValidatePath(destinationFilePath, "destinationFilePath");
			if(sourceOffset < 0L)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			PublicConvert.ValidateIOArguments(destinationOffset, "destinationOffset", length, "length");
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, this, null, sourceFilePath, null, sourceOffset, destinationFileSystem, null, destinationFilePath, null, destinationOffset, length);
			return CopyToSync(item, null);
		}
		public long CopyTo(FileInfoBase sourceFile, long length, Stream destStream, long sourceOffset, long destinationOffset) {
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destStream == null)
				throw new ArgumentNullException("destStream");
			if(sourceOffset < 0L)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			PublicConvert.ValidateIOArguments(destinationOffset, "destinationOffset", length, "length");
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, this, sourceFile, null, null, sourceOffset, null, null, null, destStream, destinationOffset, length);
			return CopyToSync(item, null);
		}
		public long CopyTo(string sourceFilePath, long length, Stream destStream, long sourceOffset, long destinationOffset) {
			this.ValidatePath(sourceFilePath, "sourceFilePath");
			if(destStream == null)
				throw new ArgumentNullException("destStream");
			if(sourceOffset < 0L)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			PublicConvert.ValidateIOArguments(destinationOffset, "destinationOffset", length, "length");
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(null, this, null, sourceFilePath, null, sourceOffset, null, null, null, destStream, destinationOffset, length);
			return CopyToSync(item, null);
		}

		protected internal long CopyToSync(FileInfoBase sourceFileInfo, string sourceFilePath, long sourceOffset, FileSystem destinationFileSystem, FileInfoBase destinationFileInfo, string destinationFilePath, long destinationOffset, long length, AsyncOperation asyncOp) {
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(asyncOp, this, sourceFileInfo, sourceFilePath, null, sourceOffset, destinationFileSystem, destinationFileInfo, destinationFilePath, null, destinationOffset, length);
			return CopyToSync(item, asyncOp);
		}
		protected internal long CopyToSync(FileInfoBase sourceFileInfo, string sourceFilePath, Stream output, long sourceOffset, long length, AsyncOperation asyncOp) {
			// When copying into a stream, the destination offset is always 0, so writing starts at
			// the stream's current position.
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(asyncOp, this, sourceFileInfo, sourceFilePath, null, sourceOffset, null, null, null, output, 0L, length);
			return CopyToSync(item, asyncOp);
		}

		#endregion
		#region MoveFileToDifferentFileSystem
		internal static long MoveFileToDifferentFileSystem(FileSystem sourceFileSystem, FileInfoBase sourceFileInfo, string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath, out long totalTransferred, AsyncOperation asyncOp) {
			// The destination is looked up first; its current length becomes both the source and
			// the destination offset, so a partial copy resumes where it stopped. A missing
			// destination gives 0.
			FileInfoBase destFileInfo = destinationFileSystem.GetItemInfoSync(destinationFilePath, destinationFileSystem.GetItemInfoPartsBeforeTransferring(sourceFileSystem, false) | GetItemInfoParts.Length, asyncOp);
			long destLength = destFileInfo != null ? destFileInfo.Length : 0L;
			if(sourceFileInfo == null)
				sourceFileInfo = sourceFileSystem.GetItemInfoSync(sourceFilePath, sourceFileSystem.GetItemInfoPartsBeforeTransferring(destinationFileSystem, false) | GetItemInfoParts.Length, asyncOp);
			ProgressFileItem item = FileSystemTransferStatistics.CreateProgressItem(asyncOp, sourceFileSystem, sourceFileInfo, sourceFilePath, null, destLength, destinationFileSystem, destFileInfo, destinationFilePath, null, destLength, -1L);
			// The size checks below run only when the source length is known; -1 means the length
			// is unknown, and the copy then always runs.
			if(destFileInfo != null && item.SourceFileInfo.Length != -1L) {
				// A destination longer than the source returns -1 and copies nothing, yet
				// totalTransferred still reports the source length.
				if(destFileInfo.Length > item.SourceFileInfo.Length) {
					totalTransferred = item.SourceFileInfo.Length;
					return -1L;
				}
				// Equal lengths are treated as a finished copy: 0 bytes are copied and the full
				// source length is reported.
				if(destFileInfo.Length == item.SourceFileInfo.Length) {
					totalTransferred = item.SourceFileInfo.Length;
					return 0L;
				}
			}
			long result = FileSystem.CopyToSync(item, asyncOp);
			// totalTransferred counts the bytes that were already there plus the new ones.
			// Example: with 400 bytes already present and 600 copied, it returns 600 and
			// totalTransferred is 1000.
			totalTransferred = result + destLength;
			return result;
		}
		private static string GetFilesNames(ProgressFileItem item) {
			string sourceName;
			// Stream endpoints have no path, so the message names them as "a stream" instead.
			if(item.SourceFileInfo is SF)
				sourceName = "a stream";
			else
				sourceName = '\'' + item.SourceFileInfo.FullName + "' on '" + item.SourceFileInfo.FileSystem + '\'';
			string destName;
			if(item.DestinationFileInfo is SF)
				destName = "a stream";
			else
				destName = '\'' + item.DestinationFileInfo.FullName + "' on '" + item.DestinationFileInfo.FileSystem + '\'';
			return string.Format("Unable to copy file from {0} to {1}.", sourceName, destName);
		}

		/// <summary>
		/// Bit 2 of calculateMask re-reads the source's size before the transfer; bit 4 lines the
		/// resume offsets up with the destination's current length.
		/// </summary>
		internal static void CalculateSameTransferSizes(int calculateMask, ProgressFileItem item) {
			if((calculateMask & 2) != 0 && item.SourceFileInfo.FileSystem.GetItemInfoPartsBeforeTransferring(item.DestinationFileInfo.FileSystem, true) != GetItemInfoParts.None) {
				long oldSourceLength = item.SourceFileInfo.Length;
				// The source is expected to exist, so a failed refresh throws, and the totals are
				// corrected for any change in size.
				if(!item.SourceFileInfo.Refresh())
					throw new FileSystemItemNotFoundException(item.SourceFileInfo);
				if(item.TransferStatistics.TotalFiles > 0)
					item.TransferStatistics.AdjustFileSizeDifference(oldSourceLength, item.SourceFileInfo.Length);
			}
			// Refresh runs last, after the offsets have been compared with the old length, and
			// only when they all match; the new length then replaces both offsets.
			if((calculateMask & 4) != 0 && (item.SourceOffset == item.DestinationOffset && item.DestinationOffset == item.DestinationFileInfo.Length && item.DestinationFileInfo.Refresh())) {
				// The skipped-bytes total has the old offset taken off and the new one added, so
				// it reflects the refreshed length and does not count the same bytes twice.
				item.TransferStatistics.TotalBytesSkipped -= item.DestinationOffset;
				item.SourceOffset = item.DestinationOffset = item.DestinationFileInfo.Length;
				item.TransferStatistics.TotalBytesSkipped += item.DestinationOffset;
			}
		}
		#endregion // MoveFileToDifferentFileSystem

		#region Paths replacement
		/// <summary>
		/// Replaces every character found in toCheck with newChar in one pass; the length never
		/// changes.
		/// </summary>
		private static string Replace(string s, char[] toCheck, char newChar) {
			char[] newCheckStr = new char[s.Length];
			for(int i = 0; i < s.Length; i++) {
				char c = s[i];
				char ch = c;
				for(int j = 0; j < toCheck.Length; j++) {
					if(c == toCheck[j]) {
						ch = newChar;
						break;
					}
				}
				newCheckStr[i] = ch;
			}
			return new string(newCheckStr);
		}
		/// <summary>
		/// Walks the sibling list and recurses into children, rewriting every source path, or every
		/// destination path, that lies under oldPath so that it sits under fileInfo's path.
		/// </summary>
		private static void ReplacePaths(ProgressFileItem item, bool source, FileSystem oldFileSystem, string oldPath, FileInfoBase fileInfo) {
			for(; item != null; item = item.NextSibling) {
				FileInfoBase curFileInfo = source ? item.SourceFileInfo : item.DestinationFileInfo;
				if(oldFileSystem.IsSubPathOf(curFileInfo.FullName, oldPath)) {
					int oldPathLength = oldPath.Length;
					// When oldPath has no trailing separator, one more character is skipped.
					// Example: old "/a" and item "/a/b/c" leave "b/c", which is combined onto the
					// new base.
					if(!FileSystemPath.IsSeparator(oldPath[oldPathLength - 1], oldFileSystem.DirectorySeparators))
						oldPathLength++;
					curFileInfo.UpdateFullName(oldFileSystem.CombinePath(fileInfo.FullName, curFileInfo.FullName.Substring(oldPathLength)));
				}
				if(item.FirstChild != null)
					ReplacePaths(item.FirstChild, source, oldFileSystem, oldPath, fileInfo);
			}
		}
		#endregion // Replacing paths
	}
}
