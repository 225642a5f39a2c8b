using System;
using System.Collections;
using System.ComponentModel;
using System.IO;


namespace ComponentPro.IO
{
	
			
	#region FileSystem interfaces
	////////////////////////////////////////////////////////////////////////////////
	/////	IFileSystem interface. Provides functionality for local file system as
	/////	well as remote file system (FTP, SFTP)
	////////////////////////////////////////////////////////////////////////////////
	
	
	public interface IFileSystem 
	{	
		//////////////////////////////////////////////////////////////////////////////	
		// Directories
		//////////////////////////////////////////////////////////////////////////////	

		/// <summary>
		/// Creates a directory in a specific path.
		/// </summary>
		/// <param name="path">Path of the directory to create.</param>
		string CreateDirectory(string path);
		/// <summary>
		/// Deletes a directory.
		/// </summary>
		/// <param name="path">Path for the directory to delete</param>
		void DeleteDirectory(string path);

		/// <summary>
		/// Gets the list of files from the directory.
		/// </summary>
		/// <param name="path">Absolute or relative path of directroy to list.</param>
		/// <returns>Collection of files</returns>
		FileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool recursive);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
		FileInfoCollection ListDirectory();
        /// <see cref="IFileSystem.ListDirectory(string)"/>
		FileInfoCollection ListDirectory(SearchCondition searchCondition);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
		FileInfoCollection ListDirectory(string path);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
		FileInfoCollection ListDirectory(string path,SearchCondition searchCondition);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
		FileInfoCollection ListDirectory(string path,SearchCondition searchCondition,int flags);

		/// <summary>
		/// Gets the list of file names for the directory
		/// </summary>
		/// <returns>File names for the directory</returns>
		string[] ListName();
        /// <see cref="IFileSystem.ListName()"/>
		string[] ListName(string path);
        /// <see cref="IFileSystem.ListName()"/>
		string[] ListName(string path,SearchCondition searchCondition);
		
		/// <summary>
		/// Checks if the directory exists
		/// </summary>
		/// <param name="directoryPath">Absolute or reltive path</param>
		/// <returns>True if exists, false otherwise.</returns>
		bool DirectoryExists(string directoryPath);
	
		
		//////////////////////////////////////////////////////////////////////////////	
		// General
		//////////////////////////////////////////////////////////////////////////////	
		
		/// <summary>
		///	Creates a path to a file or directroy by joining given paths
		/// </summary>
		/// <param name="path1">First path</param>
		/// <param name="path2">Second path</param>
		/// <returns>A path combined fron the paths.</returns>
		string CombinePath(string path1,string path2);

        /// <see cref="CombinePath(string,string)"/>
		string CombinePath(params string[] paths);

        
        /// <summary>
        /// Splits the path using this file system's DirectorySeparators. Remote and local systems
        /// may answer differently for the same string, so callers should not substitute
        /// System.IO.Path.
        /// </summary>
        string GetDirectoryName(string path);

        /// <summary>
        /// Returns the last segment of the path, as judged by this file system's separators. It is
        /// the counterpart of GetDirectoryName.
        /// </summary>
        string GetFileName(string path);


		/// <summary>
		/// Decides rootedness by the rules of this file system. A relative path is resolved against
		/// GetCurrentDirectory, so the answer affects how every relative argument to the other
		/// members is read.
		/// </summary>
		bool IsPathRooted(string path);
		

		/// <summary>
		///	Gets the absolute path for the given path.
		/// </summary>
		/// <param name="path">	
		/// A path relative to a current working directory, or an absolute path
		/// </param>
		/// <returns>Absolute path</returns>
		string GetFullPath(string path);

        /// <summary>
        /// Gets whether a file exists in a specific directory or the current directory
        /// </summary>
        /// <param name="filePath">File Path</param>
        /// <returns>True if exists, false otherwise.</returns>
        bool FileExists(string filePath);
        /// <see cref="FileExists(string)"/>
        bool FileExists(string directoryPath,SearchCondition searchCondition);

        /// <summary>
        /// Renames a file or a directory
        /// </summary>
        /// <param name="path">Path of the file or a directory to rename</param>
        /// <param name="newPath">New path of the file or directory</param>
        void Rename(string path,string newPath);

		/// <summary>
        /// Sets a file system item's last write time
        /// </summary>
        /// <param name="path">Path of the file or directory the new date belongs to.</param>
        /// <param name="lastWriteTime">New date</param>
        void SetLastWriteTime(string path, DateTime lastWriteTime);

        /// <summary>
        /// Gets a file or a directory's last write time
        /// </summary>
        /// <param name="path">Path for the file or directory</param>
        /// <returns><see cref="System.DateTime"/> value for a file or a directory's last write time</returns>
        DateTime GetLastWriteTime(string path);


        /// <summary>
        /// Gets the size of a file in bytes.
        /// </summary>
        /// <param name="filePath">Path for the file</param>
        /// <returns>File size in bytes</returns>
        long GetFileLength(string filePath);


		/// <summary>
		/// Returns the <see cref="ComponentPro.IO.FileInfoBase"/> of a path
		/// </summary>
		/// <param name="path">Absolute or relative path of a file or a directory</param>
		/// <returns><see cref="ComponentPro.IO.FileInfoBase"/> of the specified path</returns>
		FileInfoBase GetItemInfo(string path);

		/// <summary>
		/// Deletes the file specified by the path parameter.
		/// </summary>
		/// <param name="path">Path of file to delete</param>
		void DeleteFile(string path);
        /// <see cref="DeleteFile(string)"/>
        /// <param name="fileInfo">File info for the file to delete</param>
		void DeleteFile(FileInfoBase fileInfo);


		/// <summary>
		/// Calculates the checksum of a file located in the specified path.
		/// </summary>
		/// <param name="type">File checksum type</param>
		/// <param name="path">Path of the file to calculate checksum of</param>
		/// <returns>Checksum in a string</returns>
		string GetFileChecksum(FileChecksumType type, string path);

		/// <summary>
		/// Calculates the checksum of a part of a file located in the specified path.
		/// </summary>
		/// <param name="type">File checksum type</param>
		/// <param name="path">Path of the file to calculate checksum of</param>
		/// <param name="offset">Start of the file part</param>
		/// <param name="count">Length of the file part</param>
		/// <returns>Checksum in a string</returns>
		string GetFileChecksum(FileChecksumType type, string path, long offset, long count);


		//////////////////////////////////////////////////////////////////////////////
		// Normalizing
		//////////////////////////////////////////////////////////////////////////////
		
		string NormalizePath(string path);
        /// <summary>
        /// Gets normalized path based on file system properties.
        /// </summary>
        /// <param name="path">Path to normalize</param>
        /// <param name="normalizeSpecialDirs">Specify whether the semantics of paths that contain special directories will be considered for normalization.</param>	
        /// <param name="persistLeadingSeparator">Specify whether to preserve the leading separator in the path after normalization</param>
        /// <param name="persistEndSeparator">Specify whether to preserve the end separator in the path after normalization</param>	
        /// <returns>Normalized path</returns>
        string NormalizePath(string path, bool normalizeSpecialDirs, OptionValue persistLeadingSeparator, OptionValue persistEndSeparator);
        /// <see cref="NormalizePath(string, bool, OptionValue, OptionValue)"/>
		///<param name="separators">List of invalid seperators</param>
		string NormalizePath(string path, char[] separators, bool normalizeSpecialDirs, OptionValue persistLeadingSeparator, OptionValue persistEndSeparator);


		//////////////////////////////////////////////////////////////////////////////
		// Transfver operations
		//////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Copies a file in this file system to a destination
		/// file system
		/// </summary>
		/// <param name="sourceFile">The file to copy</param>
		/// <param name="destinationFileSystem">Destination file system</param>
		/// <param name="destinationFileName">Destination file path</param>
		/// <returns>Bytes copied</returns>
		long CopyTo(FileInfoBase sourceFile, FileSystem destinationFileSystem, string destinationFileName);
        /// <see cref="CopyTo(FileInfoBase, FileSystem, string)"/>
        long CopyTo(string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath);
        
        /// <summary>
		/// Copies a file, or a block of file, in this file system to another file in
		/// this file system
		/// </summary>
		/// <param name="sourceFile">The file to copy</param>
		/// <param name="length">Length to copy</param>
		/// <param name="destinationFile">Destination file</param>
		/// <param name="sourceOffset">Offset in the source file to start copying</param>
		/// <param name="destinationOffset">Offset in the destination file to start writing</param>
		/// <returns>Bytes copied</returns>
		long CopyTo(FileInfoBase sourceFile, long length, FileInfoBase destinationFile, long sourceOffset, long destinationOffset);
		
		/// <summary>
		/// Copies a file, or a block of file, in this file system to a destination
		/// file system
		/// </summary>
		/// <param name="sourceFile">The file to copy</param>
		/// <param name="length">Length to copy</param>
		/// <param name="destinationFileSystem">Destination file system</param>
		/// <param name="destinationFilePath">Destination file path</param>
		/// <param name="sourceOffset">Offset in the source file to start copying</param>
		/// <param name="destinationOffset">Offset in the destination file to start writing</param>
		/// <returns>Bytes copied</returns>
		long CopyTo(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem, 
			string destinationFilePath, long sourceOffset, long destinationOffset);
        /// <see cref="CopyTo(FileInfoBase, long, FileSystem, string, long, long)"/>
        long CopyTo(string sourceFilePath, long length, FileSystem destinationFileSystem, 

		
			string destinationFilePath, long sourceOffset, long destinationOffset);

		/// <summary>
		/// Copies a file, or a block of file to a destination stream
		/// </summary>
		/// <param name="sourceFile">The file to copy</param>
		/// <param name="length">Length to copy</param>
		/// <param name="destStream">Destination stream</param>
		/// <param name="sourceOffset">Offset in the source file to start copying</param>
		/// <param name="destinationOffset">Offset in the destination file to start writing</param>
		/// <returns>Bytes copied</returns>
		long CopyTo(FileInfoBase sourceFile, long length, System.IO.Stream destStream, long sourceOffset,
			long destinationOffset);

		/// <summary>
		/// Copies a file, or a block of file to a destination stream
		/// </summary>
		/// <param name="sourceFilePath">The file to copy</param>
		/// <param name="length">Length to copy</param>
		/// <param name="destStream">Destination stream</param>
		/// <param name="sourceOffset">Offset in the source file to start copying</param>
		/// <param name="destinationOffset">Offset in the destination file to start writing</param>
		/// <returns>Bytes copied</returns>
		long CopyTo(string sourceFilePath, long length, System.IO.Stream destStream, long sourceOffset, 
			
			long destinationOffset);




		/// <summary>
		/// Copies a all the bytes from a stream to a file.
		/// If the file exists it's overwritten.
		/// Client and server files with the same content are supported.
		/// </summary>
		/// <param name="source">The stream to read from</param>
		/// <param name="destinationFile">The file to write to</param>
		/// <returns>Number of bytes read.</returns>
		long CopyFrom(System.IO.Stream source, FileInfoBase destinationFile);

		/// <summary>
		/// Copies a block of bytes from a stream to a block in a file.
		/// </summary>
		/// <param name="source">The stream to read from</param>
		/// <param name="destinationFile">The file to write to</param>
		/// <returns>Number of bytes read.</returns>
		long CopyFrom(System.IO.Stream source, long sourceOffset, FileInfoBase destinationFile, 

			long destinationOffset, long length);
		
		/// <summary>
		/// Copies a all the bytes from a stream to a file.
		/// If the file exists it's overwritten.
		/// Client and server files with the same content are supported.
		/// </summary>
		/// <param name="source">The stream to read from</param>
		/// <param name="destFilePath">Destination file's path</param>
		/// <returns>Number of bytes read.</returns>
		long CopyFrom(System.IO.Stream source,string destFilePath);
		/// <summary>
		/// Copies a block of bytes from a stream to a block in a file.
		/// </summary>
		/// <param name="source">The stream to read from</param>
		/// <param name="destFilePath">Destination file's path</param>
		/// <returns>Number of bytes read.</returns>
		long CopyFrom(System.IO.Stream source, long sourceOffset, string destFilePath, long destinationOffset, long length);
		
		//////////////////////////////////////////////////////////////////////////////
		// Transfer Control
		//////////////////////////////////////////////////////////////////////////////

		event EventHandler<TransferConfirmEventArgs> TransferConfirm;
		
		/// <summary>
		/// Cancels the current operation
		/// </summary>
		/// <returns>True if Cancel event was raised, False if there was no
		/// previous operation to cancel</returns>
		bool Cancel();
		/// <summary>
		/// Cancels the current operation if only the given user state exists.
		/// </summary>
		/// <param name="userState">User state associated with the operation to
		/// cancel</param>
		/// <returns>True if Cancel event was raised, False if there was no
		/// operation to cancel</returns>
		bool Cancel(object userState);

		/// <summary>
		/// Reports whether a cancel request is pending for the current operation. It does not say
		/// whether any operation is running at all. Cancel returns false when there is nothing to
		/// cancel, so a false result here does not prove that an operation is active.
		/// </summary>
		bool IsCanceling();
		/// <summary>
		/// The same check, limited to the operation started with the given userState. It pairs with
		/// Cancel(object), so the same state object passed to an *Async call must be supplied here.
		/// </summary>
		bool IsCanceling(object userState);
		


		//////////////////////////////////////////////////////////////////////////////
		// Instance data
		//////////////////////////////////////////////////////////////////////////////
		
		/// <summary>
		/// Gets an ID that would be unique between all FileSystem instances,
		/// from any type, that has been created in the current application
		/// domain
		/// </summary>
		int UniqueId
		{
			// Read-only. Per its summary it is unique across all FileSystem instances in the
			// application domain, which makes it usable as a key for an instance.
			get;
		}
		/// <summary>
		/// Gets a thread id of the thread that instantiated the object
		/// </summary>
		int ThreadId
		{
			// Read-only, and fixed when the object is created. Code that must know whether it runs
			// on the creating thread can compare against this value.
			get;
		}

		/// <summary>
		/// Returns a list of valid directory separators
		/// </summary>
		char[] DirectorySeparators
		{
			// Read-only. Callers should read this array rather than assume '/' or '\\', since path
			// parsing, combining and normalizing all follow these separators.
			get;
		}

		/// <summary>
		/// Returns a list of invalid path chars for this file system
		/// </summary>
		char[] InvalidPathChars
		{
			// Read-only. Unlike InvalidFileNameChars it cannot be replaced by callers.
			get;
		}

		/// <summary>
		/// Returns a list of invalid file name chars for this file system
		/// </summary>
		char[] InvalidFileNameChars
		{
			// Characters not allowed in a single file name. Used together with
			// InvalidFileNameCharsSubstitution.
			get;
			// Settable, so the set of characters treated as invalid can differ from the platform
			// default. Replacing it changes which names get substituted.
			set;
		}


		/// <summary>
		/// Gets or sets the character that substitutes invalid file name characters.
		/// </summary>
		System.Nullable<char> InvalidFileNameCharsSubstitution
		{
			// Null means no substitution character is set.
			get;
			// A non-null value sets the character that replaces every entry of
			// InvalidFileNameChars found in a file name.
			set;
		}

        /// <summary>
        /// Gets supported file system features
        /// </summary>
        FileSystemFeatures FileSystemFeatures
        {
            // Read-only. Tells callers which optional operations this file system supports, so
            // they can check before calling.
            get;
        }


		//////////////////////////////////////////////////////////////////////////////
		// Working directory
		//////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Gets the directory that the file system is currently operating over.
		/// </summary>
		string GetCurrentDirectory();	
		/// <summary>
		/// Sets the directory that the file system is currently operating over.
		/// </summary>
		void SetCurrentDirectory(string path);

	
		//////////////////////////////////////////////////////////////////////////////
		// Extra
		//////////////////////////////////////////////////////////////////////////////
		FileChecksumType[] GetSupportedChecksumTypes();


        /// <summary>
		/// Creates an instance of the <see cref="FileInfoBase"/> class.
		/// </summary>
		/// <param name="path">Absolute or relative path to the file</param>
		/// <param name="isFile">
		/// True if the item identified by path is a file, otherwise false</param>
		FileInfoBase CreateFileInfo(string path,bool isFile);

		/// <summary>
		/// Internal use. Creates an instance of the <see cref="FileInfoBase"/> class.
		/// </summary>
		/// <param name="path">Normalized Absolute or relative path to the file</param>
        /// <param name="originalPath">Original path before normalization</param>
		/// <param name="isFile">
		/// True if the item identified by path is a file, otherwise false</param>
		FileInfoBase CreateFileInfo(string path, string originalPath,bool isFile);

        /// <summary>
        /// Creates an instance of the FileInfo class.
        /// </summary>
        /// <param name="path">The fully qualified name and path of the file to create</param>
        FileInfoBase CreateFileInfo(string path);

        //////////////////////////////////////////////////////////////////////////////	
        // Async calls
        //////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// If set to true, async semantics will be used when async methods and events get called,
        /// but will be called on the same thread. Sync semantics will be used if set to false.
        /// </summary>
        bool InvokeFromCurrentThreads
        {
            // When true, async methods and events keep async semantics but run on the calling
            // thread. When false, sync semantics are used.
            get;
            // Changing this while an operation is running can mix the two calling styles within
            // that operation.
            set;
        }
        /// <summary>
        /// This is an asynchronous version of the <see cref="CreateDirectory"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<string> CreateDirectoryCompleted;
        /// <see cref="IFileSystem.CreateDirectory(string)"/>
        /// <param name="path">
        /// The directory name to create. If any of the directories in the given path don't exist, they will be created.
        /// </param>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string> CreateDirectoryAsync(string path, ExtendedAsyncCompletedEventHandler<string> callback, object userState);
        /// <see cref="IFileSystem.CreateDirectory(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string> CreateDirectoryAsync(string path, object userState);
        /// <see cref="IFileSystem.CreateDirectory(string)"/>
        ExtendedAsyncResult CreateDirectoryAsync(string path);
        
        /// <summary>
        /// This is an asynchronous version of the <see cref="SetCurrentDirectory"/> method.
        /// </summary>
        event AsyncCompletedEventHandler SetCurrentDirectoryCompleted;
        /// <see cref="IFileSystem.SetCurrentDirectory(string)"/>
        /// <param name="path">A relative or absolute path to the new working directory</param>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult SetCurrentDirectoryAsync(string path, AsyncCompletedEventHandler callback, object userState);
        /// <see cref="IFileSystem.SetCurrentDirectory(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult SetCurrentDirectoryAsync(string path, object userState);
        /// <see cref="IFileSystem.SetCurrentDirectory(string)"/>
        ExtendedAsyncResult SetCurrentDirectoryAsync(string path);

        /// <summary>
        /// This is an asynchronous version of the <see cref="GetCurrentDirectory"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<string> GetCurrentDirectoryCompleted;
        /// <see cref="IFileSystem.GetCurrentDirectory()"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string> GetCurrentDirectoryAsync(ExtendedAsyncCompletedEventHandler<string> callback, object userState);
        /// <see cref="IFileSystem.GetCurrentDirectory()"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string> GetCurrentDirectoryAsync(object userState);
        /// <see cref="IFileSystem.GetCurrentDirectory()"/>
        ExtendedAsyncResult<string> GetCurrentDirectoryAsync();

        /// <summary>
        /// This is an asynchronous version of the <see cref="DeleteFile(string)"/> method.
        /// </summary>
        event AsyncCompletedEventHandler DeleteFileCompleted;
        /// <see cref="IFileSystem.DeleteFile(string)"/>
        /// <param name="path">The name of the file to be deleted. Wildcards are not supported.</param>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult DeleteFileAsync(string path, AsyncCompletedEventHandler callback, object userState);
        /// <see cref="IFileSystem.DeleteFile(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult DeleteFileAsync(string path, object userState);
        /// <see cref="IFileSystem.DeleteFile(string)"/>
        ExtendedAsyncResult DeleteFileAsync(string path);
        
        /// <summary>
        /// This is an asynchronous version of the <see cref="DeleteFile(FileInfoBase)"/> method.
        /// </summary>
        /// <param name="fileInfo">
        /// The file info of the file to be deleted.
        /// </param>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult DeleteFileAsync(FileInfoBase fileInfo, AsyncCompletedEventHandler callback, object userState);
        /// <see cref="IFileSystem.DeleteFile(FileInfoBase)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult DeleteFileAsync(FileInfoBase fileInfo, object userState);
        /// <see cref="IFileSystem.DeleteFile(FileInfoBase)"/>
        ExtendedAsyncResult DeleteFileAsync(FileInfoBase fileInfo);

        /// <summary>
        /// This is an asynchronous version of the <see cref="DirectoryExists"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<bool> DirectoryExistsCompleted;
        /// <see cref="IFileSystem.DirectoryExists(string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<bool> DirectoryExistsAsync(string directoryPath, ExtendedAsyncCompletedEventHandler<bool> callback, object userState);
        /// <see cref="IFileSystem.DirectoryExists(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<bool> DirectoryExistsAsync(string directoryPath, object userState);
        /// <see cref="IFileSystem.DirectoryExists(string)"/>
        ExtendedAsyncResult<bool> DirectoryExistsAsync(string directoryPath);

        /// <summary>
        /// This is an asynchronous version of the <see cref="FileExists(string)"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<bool> FileExistsCompleted;
        /// <see cref="IFileSystem.FileExists(string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<bool> FileExistsAsync(string filePath, ExtendedAsyncCompletedEventHandler<bool> callback, object userState);
        /// <see cref="IFileSystem.FileExists(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<bool> FileExistsAsync(string filePath, object userState);
        /// <see cref="IFileSystem.FileExists(string)"/>
        ExtendedAsyncResult<bool> FileExistsAsync(string filePath);
        /// <see cref="FileExistsAsync(string,ExtendedAsyncCompletedEventHandler<bool>,object)"/>
        ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<bool> callback, object userState);
        /// <summary>
        /// Same search as the overload with a callback, but the result is delivered only through
        /// FileExistsCompleted. userState is the value to hand to Cancel(object) or
        /// IsCanceling(object) for this call.
        /// </summary>
        ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath, SearchCondition searchCondition, object userState);
        /// <summary>
        /// The overload with no callback and no state. Without a userState it can only be cancelled
        /// through the parameterless Cancel, which targets the current operation.
        /// </summary>
        ExtendedAsyncResult<bool> FileExistsAsync(string directoryPath, SearchCondition searchCondition);
        
        /// <summary>
        /// This is an asynchronous version of the <see cref="GetLastWriteTime"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<DateTime> GetLastWriteTimeCompleted;
        /// <see cref="IFileSystem.GetLastWriteTime(string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<DateTime> GetLastWriteTimeAsync(string path, ExtendedAsyncCompletedEventHandler<DateTime> callback, object userState);
        /// <see cref="IFileSystem.GetLastWriteTime(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<DateTime> GetLastWriteTimeAsync(string path, object userState);
        /// <see cref="IFileSystem.GetLastWriteTime(string)"/>
        ExtendedAsyncResult<DateTime> GetLastWriteTimeAsync(string path);
        
        /// <summary>
        /// This is an asynchronous version of the <see cref="GetFileLength"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<long> GetFileLengthCompleted;
        /// <see cref="IFileSystem.GetFileLength(string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<long> GetFileLengthAsync(string filePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.GetFileLength(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<long> GetFileLengthAsync(string filePath, object userState);
        /// <see cref="IFileSystem.GetFileLength(string)"/>
        ExtendedAsyncResult<long> GetFileLengthAsync(string filePath);
        
        /// <summary>
        /// This is an asynchronous version of the <see cref="GetItemInfo"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<FileInfoBase> GetItemInfoCompleted;
        /// <see cref="IFileSystem.GetItemInfo(string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileInfoBase> GetItemInfoAsync(string path, ExtendedAsyncCompletedEventHandler<FileInfoBase> callback, object userState);
        /// <see cref="IFileSystem.GetItemInfo(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileInfoBase> GetItemInfoAsync(string path, object userState);
        /// <see cref="IFileSystem.GetItemInfo(string)"/>
        ExtendedAsyncResult<FileInfoBase> GetItemInfoAsync(string path);


        /// <summary>
        /// This is an asynchronous version of the <see cref="ListDirectory"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<FileInfoCollection> ListDirectoryCompleted;
        /// <see cref="IFileSystem.ListDirectory(string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, 
            int flags, ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, 
            int flags, object userState);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition, 
            int flags);

        /// <see cref="IFileSystem.ListDirectory(string,SearchCondition)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition,
			ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState);
        /// <see cref="IFileSystem.ListDirectory(string,SearchCondition)"/>
        /// <see cref="ListDirectoryAsync(string,SearchCondition,int,object)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition,
			object userState);
        /// <see cref="IFileSystem.ListDirectory(string,SearchCondition)"/>
        /// <see cref="ListDirectoryAsync(string,SearchCondition,int)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, SearchCondition searchCondition);

        /// <see cref="IFileSystem.ListDirectory(string)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, 
			ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path, object userState);
        /// <see cref="IFileSystem.ListDirectory(string)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(string path);

        /// <see cref="IFileSystem.ListDirectory()"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState);
        /// <see cref="IFileSystem.ListDirectory()"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(object userState);
        /// <see cref="IFileSystem.ListDirectory()"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync();

        /// <see cref="IFileSystem.ListDirectory(SearchCondition)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(SearchCondition searchCondition, 
			ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState);
        /// <see cref="IFileSystem.ListDirectory(SearchCondition)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(SearchCondition searchCondition,
			object userState);
        /// <see cref="IFileSystem.ListDirectory(SearchCondition)"/>
        ExtendedAsyncResult<FileInfoCollection> ListDirectoryAsync(SearchCondition searchCondition);
        
        /// <summary>
		/// This is an asynchronous version of the <see cref="ListName"/> method.
		/// </summary>
		event ExtendedAsyncCompletedEventHandler<string[]> ListNameCompleted;
		/// <see cref="IFileSystem.ListName()"/>
		/// <param name="callback">
		/// An optional asynchronous callback, to be called when the operation is complete
		/// </param>
		/// <param name="userState">
		/// A user-supplied state object.
		/// </param>
		/// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string[]> ListNameAsync(string path, SearchCondition searchCondition, 
			ExtendedAsyncCompletedEventHandler<string[]> callback, object userState);
		/// <see cref="IFileSystem.ListName()"/>
		/// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string[]> ListNameAsync(string path, SearchCondition searchCondition, 
			object userState);
		/// <see cref="IFileSystem.ListName()"/>
		ExtendedAsyncResult<string[]> ListNameAsync(string path,SearchCondition searchCondition);

		/// <see cref="IFileSystem.ListName(string)"/>
        ExtendedAsyncResult<string[]> ListNameAsync(string path, ExtendedAsyncCompletedEventHandler<string[]> callback, object userState);
        /// <see cref="IFileSystem.ListName(string)"/>
        ExtendedAsyncResult<string[]> ListNameAsync(string path, object userState);
        /// <see cref="IFileSystem.ListName(string)"/>
		ExtendedAsyncResult<string[]> ListNameAsync(string path);

		/// <see cref="IFileSystem.ListName()"/>
		ExtendedAsyncResult<string[]> ListNameAsync(ExtendedAsyncCompletedEventHandler<string[]> callback, object userState);
		/// <see cref="IFileSystem.ListName()"/>
		ExtendedAsyncResult<string[]> ListNameAsync(object userState);
		/// <see cref="IFileSystem.ListName()"/>
		ExtendedAsyncResult<string[]> ListNameAsync();

        /// <summary>
        /// This is an asynchronous version of the <see cref="Rename"/> method.
        /// </summary>
        /// <param name="path">Path of the file or a directory to rename</param>
        /// <param name="newPath">New path of the file or directory</param>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        event AsyncCompletedEventHandler RenameCompleted;
        /// <see cref="IFileSystem.Rename(string,string)"/>
        ExtendedAsyncResult RenameAsync(string path, string newPath, AsyncCompletedEventHandler callback, object userState);
        /// <see cref="IFileSystem.Rename(string,string)"/>
        ExtendedAsyncResult RenameAsync(string path, string newPath, object userState);
        /// <see cref="IFileSystem.Rename(string,string)"/>
        ExtendedAsyncResult RenameAsync(string path, string newPath);

		/// <summary>
        /// This is an asynchronous version of the <see cref="SetLastWriteTime"/> method.
        /// </summary>
        /// <param name="path">/// Path of the file or directory the new date belongs to.</param>
        /// <param name="newDateTime">New date</param>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        event AsyncCompletedEventHandler SetLastWriteTimeCompleted;
        /// <see cref="IFileSystem.SetLastWriteTime(string,DateTime)"/>
        ExtendedAsyncResult SetLastWriteTimeAsync(string path, DateTime newDateTime, AsyncCompletedEventHandler callback, object userState);
        /// <see cref="IFileSystem.SetLastWriteTime(string,DateTime)"/>
        ExtendedAsyncResult SetLastWriteTimeAsync(string path, DateTime newDateTime, object userState);
        /// <see cref="IFileSystem.SetLastWriteTime(string,DateTime)"/>
        ExtendedAsyncResult SetLastWriteTimeAsync(string path, DateTime newDateTime);
        
        /// <summary>
        /// This is an asynchronous version of the <see cref="GetFileChecksum"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<string> GetFileChecksumCompleted;
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path, long offset, long length,
            ExtendedAsyncCompletedEventHandler<string> callback, object userState);
        /// <see cref="IFileSystem.GetFileChecksum(FileChecksumType,string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path, long offset, long length, object userState);
        /// <see cref="IFileSystem.GetFileChecksum(FileChecksumType,string)"/>
        ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path, long offset, long length);
		/// <see cref="IFileSystem.GetFileChecksum(FileChecksumType,string)"/>
        ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path,
            ExtendedAsyncCompletedEventHandler<string> callback, object userState);
        /// <see cref="IFileSystem.GetFileChecksum(FileChecksumType,string)"/>
        ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path, object userState);
        /// <see cref="IFileSystem.GetFileChecksum(FileChecksumType,string)"/>
        ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path);

        /// <summary>
        /// This is an asynchronous version of the <see cref="CopyTo(FileInfoBase,FileSystem,string)"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<long> CopyToCompleted;
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,FileSystem,string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, FileSystem destinationFileSystem, 
            string destinationFileName,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,FileSystem,string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, FileSystem destinationFileSystem,
            string destinationFileName, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,FileSystem,string)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, FileSystem destinationFileSystem,
            string destinationFileName);

        /// <see cref="IFileSystem.CopyTo(string,FileSystem,string)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, FileSystem destinationFileSystem,
            string destinationFilePath,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyTo(string,FileSystem,string)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, FileSystem destinationFileSystem,
            string destinationFilePath, object userState);				
		/// <see cref="IFileSystem.CopyTo(string,FileSystem,string)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, FileSystem destinationFileSystem,
            string destinationFilePath);

        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,FileInfoBase,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length,
            FileInfoBase destinationFile, long sourceOffset, long destinationOffset,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,FileInfoBase,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length,
            FileInfoBase destinationFile, long sourceOffset, long destinationOffset, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,FileInfoBase,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length,
            FileInfoBase destinationFile, long sourceOffset, long destinationOffset);

        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,FileSystem,string,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem,
            string destinationFilePath, long sourceOffset, long destinationOffset,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,FileSystem,string,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem,
            string destinationFilePath, long sourceOffset, long destinationOffset, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,FileSystem,string,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem,
            string destinationFilePath, long sourceOffset, long destinationOffset);

        /// <see cref="IFileSystem.CopyTo(string,long,FileSystem,string,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, FileSystem destinationFileSystem,
            string destinationFilePath, long sourceOffset, long destinationOffset,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyTo(string,long,FileSystem,string,long,long)"/>
		/// <see cref="CopyToAsync(FileInfoBase,long,FileInfoBase,long,long,object)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, FileSystem destinationFileSystem,
            string destinationFilePath, long sourceOffset, long destinationOffset, object userState);
        /// <see cref="IFileSystem.CopyTo(string,long,FileSystem,string,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, FileSystem destinationFileSystem,
            string destinationFilePath, long sourceOffset, long destinationOffset);

        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,Stream,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, System.IO.Stream destStream, long sourceOffset,
			long destinationOffset, 
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,Stream,long,long)"/>
        /// <see cref="CopyToAsync(FileInfoBase,long,FileInfoBase,long,long,object)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, System.IO.Stream destStream, long sourceOffset,
			long destinationOffset, object userState);
        /// <see cref="IFileSystem.CopyTo(FileInfoBase,long,Stream,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, System.IO.Stream destStream, long sourceOffset,
			long destinationOffset);

        /// <see cref="IFileSystem.CopyTo(string,long,Stream,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, System.IO.Stream destStream, long sourceOffset,
			long destinationOffset, 
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyTo(string,long,Stream,long,long)"/>
		/// <see cref="CopyToAsync(string,long,FileSystem,string,long,long,object)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, System.IO.Stream destStream, long sourceOffset,
			long destinationOffset, object userState);
        /// <see cref="IFileSystem.CopyTo(string,long,Stream,long,long)"/>
        ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, System.IO.Stream destStream, long sourceOffset,
			long destinationOffset);


        /// <summary>
        /// This is an asynchronous version of the <see cref="CopyFrom(Stream,FileInfoBase)"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<long> CopyFromCompleted;
        /// <see cref="IFileSystem.CopyFrom(Stream,FileInfoBase)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, FileInfoBase destinationFile,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,FileInfoBase)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, FileInfoBase destinationFile, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,FileInfoBase)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, FileInfoBase destinationFile);

        /// <see cref="IFileSystem.CopyFrom(Stream,long,FileInfoBase,long,long)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, long sourceOffset,
            FileInfoBase destinationFile, long destinationOffset, long length,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,long,FileInfoBase,long,long)"/>
        /// <see cref="CopyFromAsync(Stream,FileInfoBase,object)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, long sourceOffset,
            FileInfoBase destinationFile, long destinationOffset, long length, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,long,FileInfoBase,long,long)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, long sourceOffset,
            FileInfoBase destinationFile, long destinationOffset, long length);

        /// <see cref="IFileSystem.CopyFrom(Stream,string)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, string destFilePath,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,string)"/>
        /// <see cref="CopyFromAsync(Stream,FileInfoBase,object)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, string destFilePath, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,string)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, string destFilePath);

        /// <see cref="IFileSystem.CopyFrom(Stream,long,string,long,long)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, long sourceOffset,
            string destFilePath, long destinationOffset, long length,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,long,string,long,long)"/>
        /// <see cref="CopyFromAsync(Stream,FileInfoBase,object)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, long sourceOffset,
            string destFilePath, long destinationOffset, long length, object userState);
        /// <see cref="IFileSystem.CopyFrom(Stream,long,string,long,long)"/>
        ExtendedAsyncResult<long> CopyFromAsync(System.IO.Stream source, long sourceOffset,
            string destFilePath, long destinationOffset, long length);



		//////////////////////////////////////////////////////////////////////////////	
		// FileSystem
		//////////////////////////////////////////////////////////////////////////////
		
		/// <summary>
		/// Removes a directory and all its contents.
		/// </summary>
		/// <param name="directoryPath">Path of directory to delete</param>
		/// <param name="recursive">True to delete subdirecories recursively</param>
		/// <returns>Transfer statistics for the operation.</returns>
		FileSystemTransferStatistics DeleteDirectory(string directoryPath, bool recursive);


        /// <summary>
        /// Deletes multiple files.
        /// </summary>
        FileSystemTransferStatistics Delete(IEnumerable filesToDelete, bool recursive,
            bool deleteEmptyDirectory, SearchCondition searchCondition);
        /// <summary>
        /// Deletes all files in a directory.
        /// </summary>
        FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive,
            bool deleteEmptyDirectory, SearchCondition searchCondition);
        /// <see cref="Delete(string,bool,bool,SearchCondition)"/>
        FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory);
        /// <see cref="Delete(string,bool,bool,SearchCondition)"/>
        FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive,
            SearchCondition searchCondition);
        /// <see cref="Delete(string,bool,bool,SearchCondition)"/>
        FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive);
        /// <see cref="Delete(string,bool,bool,SearchCondition)"/>
        FileSystemTransferStatistics Delete(string baseDirectoryPath);
        /// <summary>
        /// This overload takes both a base directory and an explicit item list.
        /// includeBaseDirectory decides whether the base directory itself is part of the operation,
        /// not only its contents. buildTree and recursive are separate flags, so callers must set
        /// both to get the behavior they expect. The result is FileSystemTransferStatistics, so a
        /// multi-item delete is reported like a transfer rather than as a single success flag.
        /// </summary>
        FileSystemTransferStatistics Delete(string baseDirectoryPath, bool includeBaseDirectory,
            IEnumerable filesToDelete, bool buildTree, bool recursive,
            bool deleteEmptyDirectory,
            SearchCondition searchCondition);
        /// <summary>
        /// Same as the seven-argument Delete, except that recursion and filtering come from one
        /// MultiFileOperationOptions object instead of separate flags. deleteEmptyDirectory stays a
        /// separate parameter. A change to one overload's meaning should be mirrored in the other
        /// and in their DeleteAsync counterparts.
        /// </summary>
        FileSystemTransferStatistics Delete(string baseDirectoryPath, bool includeBaseDirectory,
            IEnumerable filesToDelete, bool deleteEmptyDirectory,
            MultiFileOperationOptions options);

		//////////////////////////////////////////////////////////////////////////////	
		// Deleting asynchronously
		//////////////////////////////////////////////////////////////////////////////


        /// <summary>
        /// This is an asynchronous version of the <see cref="DeleteDirectory"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> DeleteDirectoryCompleted;
        /// <see cref="IFileSystem.DeleteDirectory(string,bool)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string directoryPath, bool recursive,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.DeleteDirectory(string,bool)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string directoryPath, bool recursive, object userState);
        /// <see cref="IFileSystem.DeleteDirectory(string,bool)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string directoryPath, bool recursive);

         /// <summary>
        /// This is an asynchronous version of the <see cref="DeleteDirectory"/> method.
        /// </summary>
        /// <see cref="IFileSystem.DeleteDirectory(string)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string path,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.DeleteDirectory(string)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string path, object userState);
        /// <see cref="IFileSystem.DeleteDirectory(string)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteDirectoryAsync(string path);
        
        /// <summary>
        /// This is an asynchronous version of the <see cref="Delete"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> DeleteCompleted;
        /// <see cref="IFileSystem.Delete(IEnumerable,bool,bool,SearchCondition)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(IEnumerable filesToDelete, bool recursive,
            bool deleteEmptyDirectory, SearchCondition searchCondition,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(IEnumerable,bool,bool,SearchCondition)"/>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(IEnumerable filesToDelete, bool recursive,
            bool deleteEmptyDirectory, SearchCondition searchCondition, object userState);
        /// <see cref="IFileSystem.Delete(IEnumerable,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(IEnumerable filesToDelete, bool recursive,
            bool deleteEmptyDirectory, SearchCondition searchCondition);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
			bool deleteEmptyDirectory, SearchCondition searchCondition,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        /// <see cref="DeleteAsync(IEnumerable,bool,bool,SearchCondition,object)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
            bool deleteEmptyDirectory, SearchCondition searchCondition, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
            bool deleteEmptyDirectory, SearchCondition searchCondition);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
			bool deleteEmptyDirectory,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
		/// <see cref="DeleteAsync(string,bool,bool,SearchCondition,object)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
            bool deleteEmptyDirectory, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
            bool deleteEmptyDirectory);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
			SearchCondition searchCondition,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
		/// <see cref="DeleteAsync(string,bool,bool,SearchCondition,object)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
			SearchCondition searchCondition, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        /// <see cref="DeleteAsync(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
            SearchCondition searchCondition);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
		/// <see cref="DeleteAsync(string,bool,bool,SearchCondition,object)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
		/// <see cref="DeleteAsync(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool recursive);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
		/// <see cref="DeleteAsync(string,bool,bool,SearchCondition,object)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,bool,SearchCondition)"/>
		/// <see cref="DeleteAsync(string,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath);
        /// <see cref="IFileSystem.Delete(string,bool,IEnumerable,bool,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory,
            IEnumerable filesToDelete, bool buildTree, bool recursive, bool deleteEmptyDirectory,
            SearchCondition searchCondition, 
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,IEnumerable,bool,bool,bool,SearchCondition)"/>
        /// <see cref="DeleteAsync(string,bool,IEnumerable,bool,bool,bool,SearchCondition,object)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory,
            IEnumerable filesToDelete, bool buildTree, bool recursive, bool deleteEmptyDirectory,
            SearchCondition searchCondition, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,IEnumerable,bool,bool,bool,SearchCondition)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory,
            IEnumerable filesToDelete, bool buildTree, bool recursive, bool deleteEmptyDirectory,
            SearchCondition searchCondition);

        /// <see cref="IFileSystem.Delete(string,bool,IEnumerable,bool,MultiFileOperationOptions)"/>
         ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory,
 			IEnumerable filesToDelete, bool deleteEmptyDirectory,
 			MultiFileOperationOptions options,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,IEnumerable,bool,MultiFileOperationOptions)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory,
			IEnumerable filesToDelete, bool deleteEmptyDirectory,
			MultiFileOperationOptions options, object userState);
        /// <see cref="IFileSystem.Delete(string,bool,IEnumerable,bool,MultiFileOperationOptions)"/>
        ExtendedAsyncResult<FileSystemTransferStatistics> DeleteAsync(string baseDirectoryPath, bool includeBaseDirectory,
            IEnumerable filesToDelete, bool deleteEmptyDirectory,
            MultiFileOperationOptions options);
		
		
		//////////////////////////////////////////////////////////////////////////////
		// Extra
		//////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Calculates the total size of the specified directory and its contents
		/// </summary>
		/// <param name="directoryPath">Directory path</param>
		/// <returns>Size of the directory in bytes</returns>
		long GetDirectorySize(string directoryPath);
		/// <see cref="GetDirectorySize(string)"/>
		/// <param name="recursive">True to calculate the size of subdirectories</param>
		/// <param name="searchConditions">Search conditions to use</param>
		long GetDirectorySize(string directoryPath, bool recursive, SearchCondition searchConditions);
        /// <see cref="GetDirectorySize(string)"/>
        long GetDirectorySize(string directoryPath, bool recursive);


        /// <summary>
        /// This is an asynchronous version of the <see cref="GetDirectorySize(string,bool,SearchCondition)"/> method.
        /// </summary>
        event ExtendedAsyncCompletedEventHandler<long> GetDirectorySizeCompleted;
        /// <see cref="GetDirectorySize(string,bool,SearchCondition)"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userState">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, SearchCondition searchConditions,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="GetDirectorySize(string,bool,SearchCondition)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, SearchCondition searchConditions,
			object userState);
        /// <see cref="GetDirectorySize(string,bool,SearchCondition)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, SearchCondition searchConditions);

        /// <see cref="GetDirectorySize(string,bool)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="GetDirectorySize(string,bool)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive, object userState);
        /// <see cref="GetDirectorySize(string,bool)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, bool recursive);

        /// <see cref="GetDirectorySize(string)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath,
			ExtendedAsyncCompletedEventHandler<long> callback, object userState);
        /// <see cref="GetDirectorySize(string)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath, object userState);
        /// <see cref="GetDirectorySize(string)"/>
        ExtendedAsyncResult<long> GetDirectorySizeAsync(string directoryPath);

		
		//////////////////////////////////////////////////////////////////////////////	
		// Synchronizing
		//////////////////////////////////////////////////////////////////////////////
		void QuickSynchronize(string sourceDirectory, string localDirectory, bool sourceIsMaster,
			QuickSyncOptions options);
		/// <summary>
		/// Synchronizes a directory in this file system with a directory in another FileSystem
		/// instance. sourceIsMaster picks which side wins when the two differ. Swapping the two
		/// directory arguments without also flipping sourceIsMaster reverses the direction of the
		/// overwrite. There is no return value, so callers learn of failure only through exceptions
		/// or QuickSynchronizeCompleted.
		/// </summary>
		void QuickSynchronize(FileSystem destination,string sourceDirectory, string destDirectory,
			bool sourceIsMaster, QuickSyncOptions options);

		//////////////////////////////////////////////////////////////////////////////	
		// Synchronizing asynchronously
		//////////////////////////////////////////////////////////////////////////////
        event AsyncCompletedEventHandler QuickSynchronizeCompleted;
        
        /// <see cref="QuickSynchronize"/>
        /// <param name="callback">
        /// An optional asynchronous callback, to be called when the operation is complete
        /// </param>
        /// <param name="userToken">
        /// A user-supplied state object.
        /// </param>
        /// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult QuickSynchronizeAsync(string sourceDirectory, string localDirectory, bool sourceIsMaster, QuickSyncOptions options,
			AsyncCompletedEventHandler callback, object userToken);
        /// <see cref="QuickSynchronize"/>
        ExtendedAsyncResult QuickSynchronizeAsync(string sourceDirectory, string localDirectory, bool sourceIsMaster, QuickSyncOptions options,
			object userToken);
        /// <see cref="QuickSynchronize"/>
        ExtendedAsyncResult QuickSynchronizeAsync(string sourceDirectory, string localDirectory, bool sourceIsMaster,
			QuickSyncOptions options);
		
        /// <see cref="QuickSynchronize"/>
        ExtendedAsyncResult QuickSynchronizeAsync(FileSystem destination, string sourceDirectory, string destDirectory,
			bool sourceIsMaster, QuickSyncOptions options,
			AsyncCompletedEventHandler callback, object userToken);
        /// <see cref="QuickSynchronize"/>
        /// <see cref="QuickSynchronizeAsync(string,string,bool,QuickSyncOptions,object)"/>
        ExtendedAsyncResult QuickSynchronizeAsync(FileSystem destination, string sourceDirectory, string destDirectory,
			bool sourceIsMaster, QuickSyncOptions options,
			object userToken);
        /// <see cref="QuickSynchronize"/>
        ExtendedAsyncResult QuickSynchronizeAsync(FileSystem destination, string sourceDirectory, string destDirectory,
			bool sourceIsMaster, QuickSyncOptions options);

        

        //////////////////////////////////////////////////////////////////////////////
        // Progress/Thread state changes
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Occurs to report the progress of an operation
        /// </summary>
        event EventHandler<FileSystemProgressEventArgs> Progress;
        /// <summary>
        /// Occurs when a thread's state changed
        /// </summary>
        event EventHandler<TransferThreadStateChangedEventArgs> ThreadStateChanged;

        //////////////////////////////////////////////////////////////////////////////
        // Transfer properties
        //////////////////////////////////////////////////////////////////////////////
        
        /// <summary>
        /// Gets or sets what pieces of file info should be retrieved before
        /// starting a file operation.
        /// </summary>
        GetItemInfoParts FileInfoPartsToGetBeforeTransferring
        {
            // Selects which parts of the file info are fetched before a transfer starts. Each
            // extra part can cost a round trip on remote systems.
            get;
            // Also names the properties that RestoreFileProperties can reapply, so fetching fewer
            // parts limits what can be restored.
            set;
        }
        /// <summary>
        /// Gets or sets time interval (in milleseconds) between
        /// each Progress evnet raising
        /// </summary>
        int ProgressInterval
        {
            // Measured in milliseconds. It is the minimum gap between Progress events, not a
            // guarantee that an event is raised that often.
            get;
            // A smaller value gives finer progress updates at the cost of more event-handler
            // calls.
            set;
        }
        
        /// <summary>
        /// Gets/Sets server timezone offset
        /// Client's timezone offset is - server timezone offset
        /// </summary>
        TimeSpan ServerTimeZoneOffset
        {
            // Offset applied to server times. Per the summary, the client's offset is the negative
            // of this value.
            get;
            // Affects how times from GetLastWriteTime and SetLastWriteTime are interpreted, and so
            // affects the time comparisons that synchronization makes.
            set;
        }
        /// <summary>
        /// Gets or sets whether file properties (<see cref="GetItemInfoParts"/>)
        /// should be restored if a file was transferred to this file system.
        /// </summary>
        bool RestoreFileProperties
        {
            // When true, file properties of files transferred into this file system are reapplied
            // after the transfer.
            get;
            // Only the parts selected by FileInfoPartsToGetBeforeTransferring are available to
            // restore.
            set;
        }



		//////////////////////////////////////////////////////////////////////////////
		// Search
		//////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Searches a directory for files based on search condition
		/// </summary>
		/// <param name="directoryPath">Directory to search in</param>
		/// <param name="recursive">True to search subdirectories recursively</param>
		/// <param name="searchFor">Type of items that should be searched</param>
        /// <param name="fileFound">Delegate that be called after each item is found</param>
		/// <returns>Collection of found files</returns>
        FileInfoCollection Search(string directoryPath, bool recursive, SearchConditionFileTypes searchFor,
            FileFoundDelegate fileFound);
		/// <summary>
		/// Searches a directory for files based on search condition
		/// </summary>
		/// <param name="directoryPath">Directory to search in</param>
		/// <param name="recursive">True to search subdirectories recursively</param>
		/// <param name="searchFor">Type of items that should be searched</param>
		/// <returns>Collection of found files</returns>
		FileInfoCollection Search(string directoryPath, bool recursive, 
            SearchConditionFileTypes searchFor);
		/// <summary>
		/// Searches a directory for files based on search condition
		/// </summary>
		/// <param name="directoryPath">Directory to search in</param>
		/// <param name="recursive">True to search subdirectories recursively</param>
		/// <param name="searchFor">Type of items that should be searched</param>
		/// <param name="searchCondition">Search conditions to use</param>
		/// <param name="fileFound">Delegate that be called after each item is found</param>
		/// <returns>Collection of found files</returns>
		FileInfoCollection Search(string directoryPath, bool recursive, SearchConditionFileTypes searchFor,
			SearchCondition searchCondition, 
			FileFoundDelegate fileFound);
		/// <see cref="Search(string,bool,SearchConditionFileTypes,SearchCondition,FileFoundDelegate)"/>
		FileInfoCollection Search(string directoryPath, bool recursive, SearchConditionFileTypes searchFor,
			SearchCondition searchCondition);

		/// <summary>
		/// This is an asynchronous version of the <see cref="Search"/> method.
		/// </summary>
		event ExtendedAsyncCompletedEventHandler<FileInfoCollection> SearchCompleted;
		/// <see cref="Search(string,bool,SearchConditionFileTypes,FileFoundDelegate)"/>
		/// <param name="callback">
		/// An optional asynchronous callback, to be called when the operation is complete
		/// </param>
		/// <param name="userState">
		/// A user-supplied state object.
		/// </param>
		/// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive,
            SearchConditionFileTypes itemTypes, FileFoundDelegate fileFound,
			ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState);
        /// <see cref="Search(string,bool,SearchConditionFileTypes,FileFoundDelegate)"/>
		/// <returns>An IAsyncResult that references the asynchronous operation</returns>
        ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive, SearchConditionFileTypes itemTypes,
            FileFoundDelegate fileFound, object userState);
        /// <see cref="Search(string,bool,SearchConditionFileTypes,FileFoundDelegate)"/>
        ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive,
            SearchConditionFileTypes itemTypes,FileFoundDelegate fileFound);

        /// <see cref="Search(string,bool,SearchConditionFileTypes,SearchCondition,FileFoundDelegate)"/>
        ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive,
            SearchConditionFileTypes itemTypes, SearchCondition searchCondition,
            FileFoundDelegate fileFound,
			ExtendedAsyncCompletedEventHandler<FileInfoCollection> callback, object userState);
        /// <see cref="Search(string,bool,SearchConditionFileTypes,SearchCondition,FileFoundDelegate)"/>
        /// <see cref="SearchAsync(string,bool,SearchConditionFileTypes,FileFoundDelegate,object)"/>
        ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive,
            SearchConditionFileTypes itemTypes, SearchCondition searchCondition,
            FileFoundDelegate fileFound, object userState);
        /// <see cref="Search(string,bool,SearchConditionFileTypes,SearchCondition,FileFoundDelegate)"/>
        /// <see cref="SearchAsync(string,bool,SearchConditionFileTypes,FileFoundDelegate)"/>
        ExtendedAsyncResult<FileInfoCollection> SearchAsync(string directoryPath, bool recursive,
            SearchConditionFileTypes itemTypes, SearchCondition searchCondition, 
			FileFoundDelegate fileFound);
        //////////////////////////////////////////////////////////////////////////////	
		// Move commands
		//////////////////////////////////////////////////////////////////////////////
		
        /// <summary>
		/// Moves a file from a source directory to a destinaion directory
		/// (On supported file systems, a file can be moved without copying the data.)
		/// </summary>
		/// <param name="sourcePath">Source directory path</param>
        /// <param name="itemsToMove">
        /// Items in <paramref name="sourcePath"/> that should be moved.
        /// This must be null if <paramref name="sourcePath"/> is a file path.
        /// </param>
		/// <param name="destinationPath">Destination directory path</param>
		/// <param name="options">Transfer options</param>
		/// <param name="threads">
		/// Number of concurrent transfer theads to use, to speed up transfer time.</param>
        /// <param name="waitForThreads">
		/// If true, system will wait for all threads to finish/cancel
		/// before returning results.</param>
		/// <returns>Transfer states and statistics for the operation</returns>
        FileSystemTransferStatistics Move(string sourcePath, IEnumerable itemsToMove,
            string destinationPath, TransferOptions options, int threads,
            bool waitForThreads);
        /// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>
        FileSystemTransferStatistics Move(IEnumerable itemsToMove, string destinationPath,
            TransferOptions options, int threads, bool waitForThreads);
        /// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>
        /// <param name="sourcePath">Source directory path</param>
		/// <param name="destinationPath">Destination directory path</param>
		/// <param name="options">Transfer options</param>
		/// <param name="threads">
		/// Number of concurrent transfer theads to use, to speed up transfer time.</param>
		/// <param name="waitForThreads">
		/// If true, system will wait for all threads to finish/cancel
		/// before returning results.</param>
		/// <returns>Transfer states and statistics for the operation</returns>
		FileSystemTransferStatistics Move(string sourcePath, string destinationPath,
			TransferOptions options, int threads, bool waitForThreads);
		/// <see cref="Move(string,string,TransferOptions,int,bool)"/>
		FileSystemTransferStatistics Move(string sourcePath, string destinationPath,
			int threads, bool waitForThreads);
			
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>				
		FileSystemTransferStatistics Move(string sourcePath, string destinationPath,
			bool recursive, FileOverwriteMode fileExistsAction,
			SymlinksResolveAction symlinksResolveAction);
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>				
		FileSystemTransferStatistics Move(string sourcePath, string destinationPath,
			SearchCondition searchCondition);
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>				
		FileSystemTransferStatistics Move(string sourcePath, IEnumerable itemsToMove,
			string destinationPath, TransferOptions options);
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>				
		FileSystemTransferStatistics Move(IEnumerable itemsToMove, string destinationPath,
			TransferOptions options);
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>				
		FileSystemTransferStatistics Move(string sourcePath, string destinationPath,
			TransferOptions options);
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>				
		FileSystemTransferStatistics Move(string sourcePath, string destinationPath);
		
		//////////////////////////////////////////////////////////////////////////////	
		// Move commands asynchronously
		//////////////////////////////////////////////////////////////////////////////

        /// <summary>
		/// This is an asynchronous version of the <see cref="Move"/> method.
		/// </summary>
		event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> MoveCompleted;
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>
		/// <param name="callback">
		/// An optional asynchronous callback, to be called when the operation is complete
		/// </param>
		/// <param name="userState">
		/// A user-supplied state object.
		/// </param>
		/// <returns>An IAsyncResult that references the asynchronous operation</returns>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, IEnumerable itemsToMove, string destinationPath,
			TransferOptions options,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>
		/// <returns>An IAsyncResult that references the asynchronous operation</returns>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, IEnumerable itemsToMove, string destinationPath,
			TransferOptions options, object userState);
		/// <see cref="Move(string,IEnumerable,string,TransferOptions,int,bool)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, IEnumerable itemsToMove, string destinationPath,
			TransferOptions options);

		/// <see cref="Move(IEnumerable,string,TransferOptions,int,bool)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(IEnumerable itemsToMove, string destinationPath,
			TransferOptions options,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
		/// <see cref="Move(IEnumerable,string,TransferOptions,int,bool)"/>
		/// <see cref="MoveAsync(string,IEnumerable,string,TransferOptions,object)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(IEnumerable itemsToMove, string destinationPath,
			TransferOptions options, object userState);
		/// <see cref="Move(IEnumerable,string,TransferOptions,int,bool)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(IEnumerable itemsToMove, string destinationPath,
			TransferOptions options);

		/// <see cref="Move(string,string,TransferOptions,int,bool)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			TransferOptions options,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
		/// <see cref="Move(string,string,TransferOptions,int,bool)"/>
		/// <see cref="MoveAsync(string,IEnumerable,string,TransferOptions,object)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			TransferOptions options, object userState);
		/// <see cref="Move(string,string,TransferOptions,int,bool)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationDirectoryPath,
			TransferOptions options);

		/// <see cref="Move(string,string,int,bool)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
		/// <see cref="Move(string,string,int,bool)"/>
		/// <see cref="MoveAsync(string,IEnumerable,string,TransferOptions,object)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			object userState);
		/// <see cref="Move(string,string,int,bool)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationDirectoryPath);

		/// <see cref="Move(string,string,bool,FileOverwriteMode,SymlinksResolveAction)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			bool recursive, FileOverwriteMode fileExistsAction,
			SymlinksResolveAction symlinksResolveAction,
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
		/// <see cref="Move(string,string,bool,FileOverwriteMode,SymlinksResolveAction)"/>
		/// <see cref="MoveAsync(string,IEnumerable,string,TransferOptions,object)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			bool recursive, FileOverwriteMode fileExistsAction,
			SymlinksResolveAction symlinksResolveAction, object userState);
		/// <see cref="Move(string,string,bool,FileOverwriteMode,SymlinksResolveAction)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			bool recursive, FileOverwriteMode fileExistsAction,
			SymlinksResolveAction symlinksResolveAction);
		/// <see cref="Move(string,string,SearchCondition)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			SearchCondition searchCondition, 
			ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState);
		/// <see cref="Move(string,string,SearchCondition)"/>
		/// <see cref="MoveAsync(string,IEnumerable,string,TransferOptions,object)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			SearchCondition searchCondition, object userState);
		/// <see cref="Move(string,string,SearchCondition)"/>
		ExtendedAsyncResult<FileSystemTransferStatistics> MoveAsync(string sourcePath, string destinationPath,
			SearchCondition searchCondition);
    }
	
	#endregion
}
