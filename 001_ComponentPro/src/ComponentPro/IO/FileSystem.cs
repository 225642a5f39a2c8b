using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#region Using directives


using ComponentPro.Globalization;
using ComponentPro.Diagnostics;

#endregion

namespace ComponentPro.IO
{
	#region FileSystem
	
	#region class FileSystem
	
	/// <summary>
	/// Serves as a base class for concrete physical file system classes.
	/// </summary>
	[ToolboxItem(false)]
	public abstract partial class FileSystem : Component, IAsyncInvoker, IFileSystem, ITraceSource
	{
		#region Abstract members

		/// <summary>
		/// Converts an exception thrown by the underlying file system into the exception reported to the caller.
		/// </summary>
		protected internal abstract Exception ProcessException(Exception x);

		/// <summary>
		/// Gets the characters used as directory separators.
		/// </summary>
		public abstract char[] DirectorySeparators { get; }

		/// <summary>
		/// Gets the characters that are not allowed in paths.
		/// </summary>
		public abstract char[] InvalidPathChars { get; }

		/// <summary>
		/// Gets the features supported by the file system.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public abstract FileSystemFeatures FileSystemFeatures { get; }

		protected internal abstract string GetCurrentDirectorySync(AsyncOperation asyncOp);

		/// <summary>
		/// Returns the checksum types supported by the file system.
		/// </summary>
		public abstract FileChecksumType[] GetSupportedChecksumTypes();

		protected internal abstract void SetCurrentDirectorySync(string path, AsyncOperation asyncOp);

		protected internal abstract CanGetStreamResult CanGetStreamForWriting { get; }

		protected internal abstract CanGetStreamResult CanGetStreamForReading { get; }

		/// <summary>
		/// Creates a <see cref="FileInfoBase"/> object for the specified path.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public abstract FileInfoBase CreateFileInfo(string path, string originalPath, bool isFile);

		protected internal abstract FileInfoBase CreateFileInfoSync(string path, GetItemInfoParts infoParts, AsyncOperation asyncOp);

		protected internal abstract FileInfoCollection CreateItemCollection();

		protected internal abstract string CreateDirectorySync(string path, ProgressFileItem currentProgressFile, AsyncOperation asyncOp);

		protected internal abstract void DeleteDirectorySync(string path, ProgressFileItem currentProgressFile, AsyncOperation asyncOp);

		protected internal abstract FileInfoCollection ListDirectorySync(string path, string basePath, SearchCondition searchCondition, ListDirFlags flags, AsyncOperation asyncOp);

		protected internal abstract bool DirectoryExistsSync(string directoryPath, AsyncOperation asyncOp);

		protected internal abstract bool FileExistsSync(string filePath, AsyncOperation asyncOp);

		protected internal abstract void RenameSync(string path, string newPath, ProgressFileItem currentProgressItem, AsyncOperation asyncOp);

		protected internal abstract void SetLastWriteTimeSync(string path, DateTime lastWriteTime, AsyncOperation asyncOp);

		protected internal abstract DateTime GetLastWriteTimeSync(string path, AsyncOperation asyncOp);

		protected internal abstract long GetFileLengthSync(string filePath, AsyncOperation asyncOp);

		/// <summary>
		/// Returns the number of bytes written to the file.
		/// </summary>
		protected internal abstract long TransferDataFromStreamToFileSync(ProgressFileItem currentProgressFileItem, Stream source, AsyncOperation asyncOp);

		/// <summary>
		/// Returns the number of bytes written to the destination stream.
		/// </summary>
		protected internal abstract long TransferDataFromFileToStreamSync(bool forComparison, ProgressFileItem currentProgressFileItem, Stream destinationStream, AsyncOperation asyncOp);

		protected internal abstract Stream GetStreamForWriting(FileInfoBase file, long offset, AsyncOperation asyncOp);

		protected internal abstract Stream GetStreamForReading(FileInfoBase file, long offset, AsyncOperation asyncOp);

		protected internal abstract FileInfoBase GetItemInfoSync(string path, GetItemInfoParts parts, AsyncOperation asyncOp);

		protected internal abstract void DeleteFileSync(string path, ProgressFileItem currentProgressFile, AsyncOperation asyncOp);

		protected internal abstract string GetFileChecksumSync(FileChecksumType type, string path, long offset, long count, AsyncOperation asyncOp);

		/// <summary>
		/// Returns a new file system instance of the derived type.
		/// </summary>
		protected internal abstract FileSystem Clone();

		#endregion

		#region General members

		/// <summary>
		/// The base implementation does nothing. Derived classes that need connection or
		/// authentication from the source file system override it.
		/// </summary>
		protected internal virtual void EnsureFileSystem(FileSystem sourceFileSystem, object[] connectionParameters, object[] authnParameters)
		{
		}

		/// <summary>
		/// Gets or sets the characters that are not allowed in file or directory names.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual char[] InvalidFileNameChars
		{
			get { return c_D2K; }
			set { c_D2K = value; }
		}

		/// <summary>
		/// Specifies the substitution character that will replace the invalid characters found in file or directory name while transferring files from another file system.
		/// </summary>
		[DefaultValue((string)null)]
		[Category("Behavior")]
		[Description("Specifies the substitution character that will replace the invalid characters found in file or directory name while transferring files from another file system.")]
		public virtual char? InvalidFileNameCharsSubstitution
		{
			get { return _invalidFileNameCharsSubstitution; }
			set { _invalidFileNameCharsSubstitution = value; }
		}

		/// <summary>
		/// Returns the current directory.
		/// </summary>
		public virtual string GetCurrentDirectory()
		{
			// Passing a null async operation runs the synchronous implementation on the calling
			// thread.
			return GetCurrentDirectorySync(null);
		}

		/// <summary>
		/// Sets the current directory.
		/// </summary>
		/// <param name="path">A path to the new current directory.</param>
		public virtual void SetCurrentDirectory(string path)
		{
			// The path is validated before the derived implementation is reached, so
			// implementations can assume a valid path.
			ValidatePath(path, "path");
			SetCurrentDirectorySync(path, null);
		}

		protected internal virtual bool IsRootPath(string path)
		{
			// Only a path that is exactly one separator character counts as root. For example, "/"
			// is root, but "//" or a drive-style path is not, unless a derived class overrides
			// this.
			return path != null && path.Length == 1 && FileSystemPath.IsSeparator(path[0], DirectorySeparators);
		}

		/// <summary>
		/// Creates a <see cref="FileInfoBase"/> object for the specified path.
		/// </summary>
		public FileInfoBase CreateFileInfo(string path, bool isFile)
		{
			// The original path is set to the same value as path.
			return CreateFileInfo(path, path, isFile);
		}

		/// <summary>
		/// Creates a <see cref="FileInfoBase"/> object for the specified path with all item information.
		/// </summary>
		public FileInfoBase CreateFileInfo(string path)
		{
			// Requests every information part and queries the file system synchronously.
			return CreateFileInfoSync(path, GetItemInfoParts.All, null);
		}

		#endregion

		#region CopyTo

		#region variables
		const int BUFFER_SIZE = 400;
		char? _invalidFileNameCharsSubstitution;
		#endregion

		#region event handlers/registration methods

		ExtendedAsyncCompletedEventHandler<long> copyToCompleted;

		/// <devdoc>
		/// <para>Occurs when an asynchronous CopyToAsync operation completes.</para>
		/// </devdoc>
		[Description("Occurs when an asynchronous CopyToAsync operation completes.")]
		public event ExtendedAsyncCompletedEventHandler<long> CopyToCompleted
		{ 
			// The add and remove accessors lock on the instance, so concurrent subscriptions never
			// lose a delegate when combining.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { copyToCompleted += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { copyToCompleted -= value; }
		}

		/// <summary>
		/// Raises the <see cref="CopyToCompleted"/> event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnCopyToCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
		{
			// The handler is read into a local once, so a subscriber removed on another thread
			// between the null check and the call cannot make the call fail.
			ExtendedAsyncCompletedEventHandler<long> handler = copyToCompleted;
			if(handler != null)
				handler(sender, e);
		}
		#endregion

		#region CopyToAsync methods
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a file from a source location specified by a source <see cref="FileInfoBase"/> object to a destination location specified by a destination <see cref="FileInfoBase"/> object.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source file.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		public static ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, FileInfoBase destinationFile, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			// The public static overload passes no owner. Completion is reported only through the
			// supplied callback, and no instance event is raised.
			return CopyToAsync((IAsyncInvoker)null, sourceFile, destinationFile, callback, userState);
		}
		
		internal static ExtendedAsyncResult<long> CopyToAsync(IAsyncInvoker owner, FileInfoBase sourceFile, FileInfoBase destinationFile, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFile == null)
				throw new ArgumentNullException("destinationFile");

			// Each operation code selects the branch in InvokeAsyncMethod that unpacks the
			// argument array. Changing a code or the array order here requires the same change
			// there.
			return AsyncHelper.Start<long>(owner, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 23, new object[] { sourceFile, destinationFile });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a file from the current file system to another file system.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy from the current file system.</param>
		/// <param name="destinationFileSystem">A <see cref="FileSystem"/> object that specifies the file system to which to copy the source file.</param>
		/// <param name="destinationFileName">A name of the copied file in the destination file system.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destinationFileName"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, FileSystem destinationFileSystem, string destinationFileName, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			// The destination name is validated by the destination file system's own rules, not by
			// this instance's rules.
			destinationFileSystem.ValidatePath(destinationFileName, "destinationFileName");

			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 24, new object[] { sourceFile, destinationFileSystem, destinationFileName });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a file from the current file system to another file system.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy from the current file system.</param>
		/// <param name="destinationFileSystem">A <see cref="FileSystem"/> object that specifies the file system to which to copy the source file.</param>
		/// <param name="destinationFileName">A name of the copied file in the destination file system.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destinationFileName"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, FileSystem destinationFileSystem, string destinationFileName, object userState)
		{
			// Overloads without a callback route completion to OnCopyToCompleted, so subscribers
			// to CopyToCompleted are notified.
			return CopyToAsync(sourceFile, destinationFileSystem, destinationFileName, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a file from the current file system to another file system.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy from the current file system.</param>
		/// <param name="destinationFileSystem">A <see cref="FileSystem"/> object that specifies the file system to which to copy the source file.</param>
		/// <param name="destinationFileName">A name of the copied file in the destination file system.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destinationFileName"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, FileSystem destinationFileSystem, string destinationFileName)
		{
			return CopyToAsync(sourceFile, destinationFileSystem, destinationFileName, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), null);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a file from the current file system to another file system.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy from the current file system.</param>
		/// <param name="destinationFileSystem">A <see cref="FileSystem"/> object that specifies the file system to which to copy the source file.</param>
		/// <param name="destinationFilePath">A path to the copied file in the destination file system.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> or <paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			ValidatePath(sourceFilePath, "sourceFilePath");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			// The source path follows this instance's path rules and the destination path follows
			// the destination file system's rules.
			destinationFileSystem.ValidatePath(destinationFilePath, "destinationFilePath");

			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 25, new object[] { sourceFilePath, destinationFileSystem, destinationFilePath });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a file from the current file system to another file system.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy from the current file system.</param>
		/// <param name="destinationFileSystem">A <see cref="FileSystem"/> object that specifies the file system to which to copy the source file.</param>
		/// <param name="destinationFilePath">A path to the copied file in the destination file system.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> or <paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath, object userState)
		{
			return CopyToAsync(sourceFilePath, destinationFileSystem, destinationFilePath, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a file from the current file system to another file system.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy from the current file system.</param>
		/// <param name="destinationFileSystem">A <see cref="FileSystem"/> object that specifies the file system to which to copy the source file.</param>
		/// <param name="destinationFilePath">A path to the copied file in the destination file system.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> or <paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath)
		{
			return CopyToAsync(sourceFilePath, destinationFileSystem, destinationFilePath, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), null);
		}

		#region chunk-related overloads
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileInfoBase destinationFile, long sourceOffset, long destinationOffset, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFile == null)
				throw new ArgumentNullException("destinationFile");
			if(sourceOffset < 0)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			// The destination offset is checked together with length, because destination offset
			// plus length must not exceed the int64 maximum. For example, offset 100 and length 50
			// reach position 150. The source offset only needs to be zero or more.
			MathUtil.ValidateIntegerRange(destinationOffset, "destinationOffset", length, "length");
			
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 26, new object[] { sourceFile, length, destinationFile, sourceOffset, destinationOffset });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileInfoBase destinationFile, long sourceOffset, long destinationOffset, object userState)
		{
			return CopyToAsync(sourceFile, length, destinationFile, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileInfoBase destinationFile, long sourceOffset, long destinationOffset)
		{
			return CopyToAsync(sourceFile, length, destinationFile, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), null);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="destinationFilePath">A path to the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			// The destination path is validated before the offsets. An empty path is therefore
			// reported ahead of a bad offset.
			destinationFileSystem.ValidatePath(destinationFilePath, "destinationFilePath");
			if(sourceOffset < 0)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			MathUtil.ValidateIntegerRange(destinationOffset, "destinationOffset", length, "length");
			
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 27, new object[] { sourceFile, length, destinationFileSystem, destinationFilePath, sourceOffset, destinationOffset });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="destinationFilePath">A path to the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset, object userState)
		{
			return CopyToAsync(sourceFile, length, destinationFileSystem, destinationFilePath, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="destinationFilePath">A path to the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset)
		{
			return CopyToAsync(sourceFile, length, destinationFileSystem, destinationFilePath, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), null);
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy.</param>
		/// <param name="destinationFilePath">A path to the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> or <paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			ValidatePath(sourceFilePath, "sourceFilePath");
			if(destinationFileSystem == null)
				throw new ArgumentNullException("destinationFileSystem");
			destinationFileSystem.ValidatePath(destinationFilePath, "destinationFilePath");
			if(sourceOffset < 0)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			MathUtil.ValidateIntegerRange(destinationOffset, "destinationOffset", length, "length");
			
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 28, new object[] { sourceFilePath, length, destinationFileSystem, destinationFilePath, sourceOffset, destinationOffset });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy.</param>
		/// <param name="destinationFilePath">A path to the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> or <paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset, object userState)
		{
			return CopyToAsync(sourceFilePath, length, destinationFileSystem, destinationFilePath, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy.</param>
		/// <param name="destinationFilePath">A path to the destination file to which to copy the source file.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destinationFileSystem"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> or <paramref name="destinationFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, FileSystem destinationFileSystem, string destinationFilePath, long sourceOffset, long destinationOffset)
		{
			return CopyToAsync(sourceFilePath, length, destinationFileSystem, destinationFilePath, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), null);
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="destStream">A writable <see cref="Stream"/> object that represents the destination stream to which to copy the bytes read from the source file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination stream to which to copy the data.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destStream"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, Stream destStream, long sourceOffset, long destinationOffset, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(sourceFile == null)
				throw new ArgumentNullException("sourceFile");
			if(destStream == null)
				throw new ArgumentNullException("destStream");
			if(sourceOffset < 0)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			MathUtil.ValidateIntegerRange(destinationOffset, "destinationOffset", length, "length");
			
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 29, new object[] { sourceFile, length, destStream, sourceOffset, destinationOffset });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="destStream">A writable <see cref="Stream"/> object that represents the destination stream to which to copy the bytes read from the source file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination stream to which to copy the data.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destStream"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, Stream destStream, long sourceOffset, long destinationOffset, object userState)
		{
			return CopyToAsync(sourceFile, length, destStream, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFile">A <see cref="FileInfoBase"/> that represents the source file to copy.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="destStream">A writable <see cref="Stream"/> object that represents the destination stream to which to copy the bytes read from the source file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination stream to which to copy the data.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceFile"/> or <paramref name="destStream"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(FileInfoBase sourceFile, long length, Stream destStream, long sourceOffset, long destinationOffset)
		{
			return CopyToAsync(sourceFile, length, destStream, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), null);
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="destStream">A writable <see cref="Stream"/> object that represents the destination stream to which to copy the bytes read from the source file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination stream to which to copy the data.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destStream"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, Stream destStream, long sourceOffset, long destinationOffset, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			ValidatePath(sourceFilePath, "sourceFilePath");
			if(destStream == null)
				throw new ArgumentNullException("destStream");
			if(sourceOffset < 0)
				throw new ArgumentOutOfRangeException("sourceOffset", "Argument is out of range of valid values.");
			MathUtil.ValidateIntegerRange(destinationOffset, "destinationOffset", length, "length");
			
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 30, new object[] { sourceFilePath, length, destStream, sourceOffset, destinationOffset });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="destStream">A writable <see cref="Stream"/> object that represents the destination stream to which to copy the bytes read from the source file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination stream to which to copy the data.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destStream"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, Stream destStream, long sourceOffset, long destinationOffset, object userState)
		{
			return CopyToAsync(sourceFilePath, length, destStream, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source file to a destination file starting at the specified positions in the source and destination files.
		/// </summary>
		/// <param name="sourceFilePath">A path to the source file to copy.</param>
		/// <param name="length">The number of bytes to copy from the source file to the destination file.</param>
		/// <param name="destStream">A writable <see cref="Stream"/> object that represents the destination stream to which to copy the bytes read from the source file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationOffset">The position in the destination stream to which to copy the data.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="destStream"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="sourceFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="sourceOffset"/> is less than 0, or <paramref name="destinationOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyToAsync(string sourceFilePath, long length, Stream destStream, long sourceOffset, long destinationOffset)
		{
			return CopyToAsync(sourceFilePath, length, destStream, sourceOffset, destinationOffset, new ExtendedAsyncCompletedEventHandler<long>(OnCopyToCompleted), null);
		}
		#endregion

		#endregion

		#endregion

		#region CopyFrom

		ExtendedAsyncCompletedEventHandler<long> copyFromCompleted;

		/// <devdoc>
		/// <para>Occurs when an asynchronous CopyFromAsync operation completes.</para>
		/// </devdoc>
		[Description("Occurs when an asynchronous CopyFromAsync operation completes.")]
		public event ExtendedAsyncCompletedEventHandler<long> CopyFromCompleted
		{ 
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { copyFromCompleted += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { copyFromCompleted -= value; }
		}

		/// <summary>
		/// Raises the <see cref="CopyFromCompleted"/> event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnCopyFromCompleted(object sender, ExtendedAsyncCompletedEventArgs<long> e)
		{
			ExtendedAsyncCompletedEventHandler<long> handler = copyFromCompleted;
			if(handler != null)
				handler(sender, e);
		}

		#region CopyFromAsync methods

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies bytes from a specified source stream to a destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source stream providing the bytes to copy to the destination file.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source stream.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, FileInfoBase destinationFile, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(source == null)
				throw new ArgumentNullException("source");
			if(destinationFile == null)
				throw new ArgumentNullException("destinationFile");
										 
			// The destination file system comes from destinationFile, not from this instance. The
			// stream therefore lands in whatever file system owns the file object.
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 22, new object[] { source, 0L, destinationFile.FileSystem, destinationFile, null, 0L, -1L });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies bytes from a specified source stream to a destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source stream providing the bytes to copy to the destination file.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source stream.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, FileInfoBase destinationFile, object userState)
		{
			return CopyFromAsync(source, destinationFile, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies bytes from a specified source stream to a destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source stream providing the bytes to copy to the destination file.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source stream.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, FileInfoBase destinationFile)
		{
			return CopyFromAsync(source, destinationFile, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), null);
		}
		
		#region chunk-related overloads
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified positions in the source stream and destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source stream providing the bytes to copy to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source stream.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="length">The number of bytes to copy from the source stream to the destination file.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="destinationOffset"/> is less than 0, or <paramref name="sourceOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, long sourceOffset, FileInfoBase destinationFile, long destinationOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(source == null)
				throw new ArgumentNullException("source");
			if(destinationFile == null)
				throw new ArgumentNullException("destinationFile");
			// In CopyFrom the stream side is the range that is paired with length. The file offset
			// only has to be non-negative, which is the reverse of the CopyTo checks.
			if(destinationOffset < 0)
				throw new ArgumentOutOfRangeException("destinationOffset", "Argument is out of range of valid values.");
			// This rejects a negative source offset and a sum with length beyond the int64
			// maximum. For example, an offset of long.MaxValue - 10 with a length of 20 is
			// rejected.
			MathUtil.ValidateIntegerRange(sourceOffset, "sourceOffset", length, "length");
			
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 22, new object[] { source, sourceOffset, destinationFile.FileSystem, destinationFile, null, destinationOffset, length });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified positions in the source stream and destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source stream providing the bytes to copy to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source stream.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="length">The number of bytes to copy from the source stream to the destination file.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="destinationOffset"/> is less than 0, or <paramref name="sourceOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, long sourceOffset, FileInfoBase destinationFile, long destinationOffset, long length, object userState)
		{
			return CopyFromAsync(source, sourceOffset, destinationFile, destinationOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified positions in the source stream and destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source stream providing the bytes to copy to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destinationFile">A <see cref="FileInfoBase"/> that represents the destination file to which to copy the source stream.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="length">The number of bytes to copy from the source stream to the destination file.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="destinationFile"/> is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="destinationOffset"/> is less than 0, or <paramref name="sourceOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, long sourceOffset, FileInfoBase destinationFile, long destinationOffset, long length)
		{
			return CopyFromAsync(source, sourceOffset, destinationFile, destinationOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), null);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified position in the destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source file providing the bytes to copy to the destination file.</param>
		/// <param name="destFilePath">A path to the destination file to which to copy the source stream.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destFilePath"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, string destFilePath, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(source == null)
				throw new ArgumentNullException("source");
			ValidatePath(destFilePath, "destFilePath");
			
			// This is the same operation code as the file-object overload. Here the file slot is
			// null and the path slot is filled, and this instance is the destination file system.
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 22, new object[] { source, 0L, this, null, destFilePath, 0L, -1L });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified position in the destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source file providing the bytes to copy to the destination file.</param>
		/// <param name="destFilePath">A path to the destination file to which to copy the source stream.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destFilePath"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, string destFilePath, object userState)
		{
			return CopyFromAsync(source, destFilePath, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified position in the destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source file providing the bytes to copy to the destination file.</param>
		/// <param name="destFilePath">A path to the destination file to which to copy the source stream.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destFilePath"/> is an empty string ("") or a null reference.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, string destFilePath)
		{
			return CopyFromAsync(source, destFilePath, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), null);
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified positions in the source stream and destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source file providing the bytes to copy to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destFilePath">A path to the destination file to which to copy the source stream.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="length">The number of bytes to copy from the source stream to the destination file.</param>
		/// <param name="callback">A delegate to be invoked when the operation completes.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="destinationOffset"/> is less than 0, or <paramref name="sourceOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, long sourceOffset, string destFilePath, long destinationOffset, long length, ExtendedAsyncCompletedEventHandler<long> callback, object userState)
		{
			if(source == null)
				throw new ArgumentNullException("source");
			ValidatePath(destFilePath, "destFilePath");
			if(destinationOffset < 0)
				throw new ArgumentOutOfRangeException("destinationOffset", "Argument is out of range of valid values.");
			MathUtil.ValidateIntegerRange(sourceOffset, "sourceOffset", length, "length");
			
			// The path-based ranged copy keeps the same slot layout as the file-based one. Only
			// the file and path slots swap which one is null.
			return AsyncHelper.Start<long>(this, callback, userState, new AsyncMethodInvoker(InvokeAsyncMethod), 22, new object[] { source, sourceOffset, this, null, destFilePath, destinationOffset, length });
		}

		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified positions in the source stream and destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source file providing the bytes to copy to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destFilePath">A path to the destination file to which to copy the source stream.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="length">The number of bytes to copy from the source stream to the destination file.</param>
		/// <param name="userState">A user-defined object.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="destinationOffset"/> is less than 0, or <paramref name="sourceOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, long sourceOffset, string destFilePath, long destinationOffset, long length, object userState)
		{
			return CopyFromAsync(source, sourceOffset, destFilePath, destinationOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), userState);
		}
		
		/// <summary>
		/// Returns a <see cref="ExtendedAsyncResult{T}"/> that copies a specified number of bytes from a source stream to a destination file starting at the specified positions in the source stream and destination file.
		/// </summary>
		/// <param name="source">A readable <see cref="Stream"/> object that represents the source file providing the bytes to copy to the destination file.</param>
		/// <param name="sourceOffset">The position in the source file assumed as the beginning of the data to copy.</param>
		/// <param name="destFilePath">A path to the destination file to which to copy the source stream.</param>
		/// <param name="destinationOffset">The position in the destination file to which to copy the data.</param>
		/// <param name="length">The number of bytes to copy from the source stream to the destination file.</param>
		/// <returns>A <see cref="ExtendedAsyncResult{T}"/> that can be used to track the status of the asynchronous operation.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> is a null reference.</exception>
		/// <exception cref="ArgumentException"><paramref name="destFilePath"/> is an empty string ("") or a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="destinationOffset"/> is less than 0, or <paramref name="sourceOffset"/> is less than 0 or its sum with <paramref name="length"/> is greater than maximum int64 value.</exception>
		public ExtendedAsyncResult<long> CopyFromAsync(Stream source, long sourceOffset, string destFilePath, long destinationOffset, long length)
		{
			return CopyFromAsync(source, sourceOffset, destFilePath, destinationOffset, length, new ExtendedAsyncCompletedEventHandler<long>(OnCopyFromCompleted), null);
		}
		#endregion 

		#endregion

		#endregion

		#region Delete

		#region Delete methods

		/// <summary>
		/// Deletes the specified directory.
		/// </summary>
		/// <param name="directoryPath">A path to the directory.</param>
		/// <param name="recursive">Specifies whether to delete all subdirectories.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public FileSystemTransferStatistics DeleteDirectory(string directoryPath, bool recursive)
		{
			ValidatePath(directoryPath, "directoryPath");
			// DeleteDirectory always includes the directory itself, uses no search condition, and
			// deletes empty directories.
			return Delete(directoryPath, true, null, false, recursive, true, null);
		}

		/// <summary>
		/// Deletes a list of directories and/or files.
		/// </summary>
		/// <param name="filesToDelete">A list of <see cref="string"/> or <see cref="FileInfoBase"/> objects specifying files to delete.</param>
		/// <param name="recursive">Specifies whether to delete all subdirectories.</param>
		/// <param name="deleteEmptyDirectory">Specifies whether to delete directories that do not meet the specified search condition.</param>
		/// <param name="searchCondition">A <see cref="SearchCondition"/> object that specifies the file search condition to be used while deleting.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(IEnumerable filesToDelete, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
		{
			// With no base path, only the listed entries are processed, and the base directory
			// flag is false.
			return Delete(null, false, filesToDelete, false, recursive, deleteEmptyDirectory, searchCondition);
		}
		
		/// <summary>
		/// Deletes the specified directory itself and all directories and files that match the specified search condition within it.
		/// </summary>
		/// <param name="baseDirectoryPath">A path to the directory.</param>
		/// <param name="recursive">Specifies whether to delete all subdirectories within the base path.</param>
		/// <param name="deleteEmptyDirectory">Specifies whether to delete the base path and any empty subdirectories within it.</param>
		/// <param name="searchCondition">A <see cref="SearchCondition"/> object that specifies the file search condition to be used while deleting.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
		{
			// The base path is passed by reference and may be rewritten by
			// IncludeBaseDirectoryWhenDeleting. The returned flag decides whether the base
			// directory itself is deleted.
			bool addToBase = IncludeBaseDirectoryWhenDeleting(ref baseDirectoryPath);
			return Delete(baseDirectoryPath, addToBase, null, false, recursive, deleteEmptyDirectory, searchCondition);
		}
		
		/// <summary>
		/// Deletes the specified directory itself and all files and directories within it.
		/// </summary>
		/// <param name="baseDirectoryPath">A path to the directory.</param>
		/// <param name="recursive">Specifies whether to delete all subdirectories within the base path.</param>
		/// <param name="deleteEmptyDirectory">Specifies whether to delete the base path itself and any empty subdirectories within it.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive, bool deleteEmptyDirectory)
		{
			bool addToBase = IncludeBaseDirectoryWhenDeleting(ref baseDirectoryPath);
			return Delete(baseDirectoryPath, addToBase, null, false, recursive, deleteEmptyDirectory, null);
		}

		/// <summary>
		/// Deletes the specified directory itself and all directories and files that match the specified search condition within it.
		/// </summary>
		/// <param name="baseDirectoryPath">A path to the directory.</param>
		/// <param name="recursive">Specifies whether to delete all subdirectories within the base path.</param>
		/// <param name="searchCondition">A <see cref="SearchCondition"/> object that specifies the file search condition to be used while deleting.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive, SearchCondition searchCondition)
		{
			bool addToBase = IncludeBaseDirectoryWhenDeleting(ref baseDirectoryPath);
			return Delete(baseDirectoryPath, addToBase, null, false, recursive, true, searchCondition);
		}
		
		/// <summary>
		/// Deletes the specified directory itself and all files and directories within it.
		/// </summary>
		/// <param name="baseDirectoryPath">A path to the directory.</param>
		/// <param name="recursive">Specifies whether to delete all subdirectories within the base path.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(string baseDirectoryPath, bool recursive)
		{
			bool addToBase = IncludeBaseDirectoryWhenDeleting(ref baseDirectoryPath);
			return Delete(baseDirectoryPath, addToBase, null, false, recursive, true, null);
		}

		/// <summary>
		/// Deletes the specified directory itself.
		/// </summary>
		/// <param name="baseDirectoryPath">A path to the directory.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(string baseDirectoryPath)
		{
			// The single-argument overload always deletes recursively.
			return Delete(baseDirectoryPath, true);
		}

		/// <summary>
		/// Deletes a list of directories and/or files.
		/// </summary>
		/// <param name="baseDirectoryPath">A path to the directory.</param>
		/// <param name="includeBaseDirectory">Specifies whether to delete the base directory.</param>
		/// <param name="filesToDelete">A list of <see cref="string"/> or <see cref="FileInfoBase"/> objects specifying files to delete.</param>
		/// <param name="buildTree">Specifies whether to build a tree of <see cref="FileInfoBase"/> objects.</param>
		/// <param name="recursive">Specifies whether to recursively delete directories.</param>
		/// <param name="deleteEmptyDirectory">Specifies whether to delete directories that do not meet the specified search condition.</param>
		/// <param name="searchCondition">A <see cref="SearchCondition"/> object that specifies the file search condition to be used while deleting.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool buildTree, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
		{
			// The options are built with symbolic links skipped. They are then forced to Skip
			// again inside the internal Delete.
			MultiFileOperationOptions options = new MultiFileOperationOptions(buildTree, recursive, searchCondition, SymlinksResolveAction.Skip);
			Delete_VerifyArgs(baseDirectoryPath, filesToDelete, options);
			
			// Starts at iteration level 0 with exceptions enabled and no async operation, so this
			// public path runs synchronously and throws on failure.
			return Delete(baseDirectoryPath, includeBaseDirectory, filesToDelete, deleteEmptyDirectory, options, 0, false, null);
		}

		/// <summary>
		/// Deletes a list of directories and/or files.
		/// </summary>
		/// <param name="baseDirectoryPath">A path to the directory.</param>
		/// <param name="includeBaseDirectory">Specifies whether to delete the base directory.</param>
		/// <param name="filesToDelete">A list of <see cref="string"/> or <see cref="FileInfoBase"/> objects specifying files to delete.</param>
		/// <param name="deleteEmptyDirectory">Specifies whether to delete directories that do not meet the specified search condition.</param>
		/// <param name="options">A <see cref="MultiFileOperationOptions"/> object that specifies multi-file operation settings.</param>
		/// <returns>A <see cref="FileSystemTransferStatistics"/> object about the operation.</returns>
		/// <remarks>
		/// <para>
		/// Checking <see cref="FileSystemTransferStatistics.CallbackStatus"/> is important; if it is not <see cref="FileSystemEntryCallbackStatus.Continue"/> then all deletions were not done.
		/// You can customize the behavior of this method via the event handlers: <see cref="Deleting"/>, <see cref="Deleted"/>, <see cref="DeleteError"/>, and <see cref="Confirm"/>.
		/// If <see cref="FileSystemTransferStatistics.Failed"/> property is true then the exception details can be retrieved by checking <see cref="FileSystemTransferStatistics.Error"/>.
		/// </para>
		/// </remarks>
		public virtual FileSystemTransferStatistics Delete(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool deleteEmptyDirectory, MultiFileOperationOptions options)
		{
			Delete_VerifyArgs(baseDirectoryPath, filesToDelete, options);
			
			return Delete(baseDirectoryPath, includeBaseDirectory, filesToDelete, deleteEmptyDirectory, options, 0, false, null);
		}

		void Delete_VerifyArgs(string baseDirectoryPath, IEnumerable filesToDelete, MultiFileOperationOptions options)
		{
			// A null base path is allowed only when a list of files is supplied. A non-null base
			// path may be empty but must still pass path validation.
			if(baseDirectoryPath == null)
			{
				if(filesToDelete == null)
					throw new ArgumentException("No directory path or files specified to delete.");
			}
			else
				ValidatePathCanBeEmpty(baseDirectoryPath, "baseDirectoryPath");
			// Options are checked after the paths, so a missing path or list is reported before
			// missing options.
			if(options == null)
				throw new ArgumentNullException("options");
		}

		#endregion

		#region FileSystem specific

		internal virtual FileSystemTransferStatistics Delete(string baseDirectoryPath, bool includeBaseDirectory, IEnumerable filesToDelete, bool deleteEmptyDirectory, MultiFileOperationOptions options, int currentIterationFlowLevel, bool dontThrowException, AsyncOperation asyncOp)
		{
			// This overwrites the caller's options object in place. Symbolic links are always
			// skipped during deletion, whatever mode was passed in, and the caller sees the
			// changed value afterwards.
			options.SymlinkResolveMode = SymlinkResolveMode.Skip;
			
			// The empty-directory handler is attached only when deleteEmptyDirectory is true.
			// Otherwise null is passed, and directories left behind are not removed.
			return ProcessMultipleFiles(MultiFileOperationKind.Delete, this, baseDirectoryPath, includeBaseDirectory, filesToDelete, options, currentIterationFlowLevel, dontThrowException,
				new DeleteItemHandler(null, true, asyncOp, this, null),
				deleteEmptyDirectory ? new DeleteEmptyDirectoryHandler(null, true, asyncOp, this, null, false) : null,
				null,
				MultiFileProcessMode.None,
				asyncOp);
		}

		internal virtual string GetOperationPath(PathOperationKind kind, ProgressFileItem progressItem, string path, AsyncOperation asyncOp)
		{
			// By default the path is used unchanged for every operation kind. Derived classes may
			// map it to a different form.
			return path;
		}

		#endregion

		#endregion

	}
	
	#endregion
	
	#endregion
}
