using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Threading;
using ComponentPro.Diagnostics;
using ComponentPro.IO;

namespace ComponentPro.Net
{
	/// <summary>
	/// Provides secure file system access over an SSH channel.
	/// </summary>
	public partial class Sftp : FileSystem, IRemoteFileSystem
	{
		/// <summary>
		/// Initiates the asynchronous operation of uploading a source file system directory's files to the remote path via a user-created method that invokes BeginUpload.
		/// </summary>
		/// <param name="sourceFileSystem">Source file system to upload from.</param>
		/// <param name="sourcePath">Source directory path for upload.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="sourceFileSystem"/> directory itself in the upload. False to upload only its content.</param>
		/// <param name="sourceFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to upload. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to upload as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="remotePath">Remote target path in this file system.</param>
		/// <param name="options">Upload <see cref="TransferOptions">options</see>.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, IEnumerable sourceFilesToTransfer, string remotePath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// Arguments are validated here, before anything is queued, so bad input throws
			// synchronously on the caller's thread instead of surfacing later through the
			// callback.
			ValidateTransferParameters(sourceFileSystem, sourcePath, "sourcePath", sourceFilesToTransfer, remotePath, options, 0);
			// The worker reads this array by position: source file system, source path,
			// include-base flag, item list, destination file system, destination path, options.
			// For an upload this instance goes in the destination slot; the download overloads put
			// it in the source slot. Keep the order in step with the download calls.
			return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, FileSystem.c_AA, 0, new object[]
			{
				sourceFileSystem,
				sourcePath,
				includeBaseDirectory,
				sourceFilesToTransfer,
				this,
				remotePath,
				options
			});
		}

		/// <summary>
		/// Initiates the asynchronous operation of uploading a source file system directory's files to the remote path via a user-created method that invokes BeginUpload.
		/// </summary>
		/// <param name="sourceFileSystem">Source file system to upload from.</param>
		/// <param name="sourcePath">Source directory path for upload.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="sourceFileSystem"/> directory itself in the upload. False to upload only its content.</param>
		/// <param name="sourceFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to upload. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to upload as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="remotePath">Remote target path in this file system.</param>
		/// <param name="options">Upload <see cref="TransferOptions">options</see>.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnUploadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(FileSystem sourceFileSystem, string sourcePath, bool includeBaseDirectory, IEnumerable sourceFilesToTransfer, string remotePath, TransferOptions options, object userState)
		{
			// Falls back to OnUploadCompleted as the callback, so completion is reported through
			// the component's own handler.
			return this.UploadAsync(sourceFileSystem, sourcePath, includeBaseDirectory, sourceFilesToTransfer, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnUploadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of uploading a source file system directory's files to the remote path via user-created method that invokes BeginUpload.
		/// </summary>
		/// <param name="sourceFileSystem">Source file system to upload from.</param>
		/// <param name="sourceDirectoryPath">Source directory path for upload.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="sourceFileSystem"/> directory itself in the upload. False to upload only its content.</param>
		/// <param name="sourceFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to upload. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to upload as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="remotePath">Remote target path in this file system.</param>
		/// <param name="options">Upload <see cref="TransferOptions">options</see>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> UploadAsync(FileSystem sourceFileSystem, string sourceDirectoryPath, bool includeBaseDirectory, IEnumerable sourceFilesToTransfer, string remotePath, TransferOptions options)
		{
			return this.UploadAsync(sourceFileSystem, sourceDirectoryPath, includeBaseDirectory, sourceFilesToTransfer, remotePath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnUploadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory. 
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// IsBaseDirectoryNameMissing may rewrite remotePath through the ref parameter, and its result decides
			// whether the base directory itself is transferred. The call must come before the
			// delegation so the adjusted path is the one passed on.
			bool includeBaseDirectory = this.IsBaseDirectoryNameMissing(ref remotePath);
			return this.DownloadAsync(remotePath, includeBaseDirectory, null, localPath, options, callback, userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a the specified local target path via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, TransferOptions options, object userState)
		{
			return this.DownloadAsync(remotePath, localPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, TransferOptions options)
		{
			return this.DownloadAsync(remotePath, localPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a given local directory using classic parameters used in old FTP libraries.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="recursive">True to upload all the subdirectories in addition to the specified directory.</param>
		/// <param name="fileExistsAction">Action to perform when an existing file is found.</param>
		/// <param name="symlinksResolveAction">Action to perform when a symbolic link is found.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// Same path adjustment as the options-based overload: remotePath may change here and
			// the include-base flag comes from it.
			bool includeBaseDirectory = this.IsBaseDirectoryNameMissing(ref remotePath);
			return this.DownloadAsync(remotePath, includeBaseDirectory, localPath, recursive, fileExistsAction, symlinksResolveAction, callback, userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a given local directory using classic parameters used in old FTP libraries via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="recursive">True to upload all the subdirectories in addition to the specified directory.</param>
		/// <param name="fileExistsAction">Action to perform when an existing file is found.</param>
		/// <param name="symlinksResolveAction">Action to perform when a symbolic link is found.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction, object userState)
		{
			return this.DownloadAsync(remotePath, localPath, recursive, fileExistsAction, symlinksResolveAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a given local directory using classic parameters used in old FTP libraries via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="recursive">True to upload all the subdirectories in addition to the specified directory.</param>
		/// <param name="fileExistsAction">Action to perform when an existing file is found.</param>
		/// <param name="symlinksResolveAction">Action to perform when a symbolic link is found.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction)
		{
			return this.DownloadAsync(remotePath, localPath, recursive, fileExistsAction, symlinksResolveAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading a selected list of files from several remote paths to a given local directory.
		/// </summary>
		/// <param name="remoteFilesToTransfer">Enumerable list of <see cref="FileSystemItem"/> object items to download. Can be <b>null</b> if unused.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// A null remote path with includeBaseDirectory false means the item list alone decides
			// what is downloaded.
			return this.DownloadAsync(null, false, remoteFilesToTransfer, localPath, options, callback, userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading a selected list of files from several remote paths to a given local directory via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remoteFilesToTransfer">Enumerable list of <see cref="FileSystemItem"/> object items to download. Can be <b>null</b> if unused.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options, object userState)
		{
			return this.DownloadAsync(remoteFilesToTransfer, localPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading a selected list of files from several remote paths to a given local directory via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remoteFilesToTransfer">Enumerable list of <see cref="FileSystemItem"/> object items to download. Can be <b>null</b> if unused.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options)
		{
			return this.DownloadAsync(remoteFilesToTransfer, localPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous download transfer of a base path with specified condition, include base and selected list of items.
		/// </summary>
		/// <param name="remotePath">Source path in the file system. Can be <b>null</b> when remoteFilesToTransfer is used.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="remoteFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to download relative to <paramref name="remotePath"/>. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to download as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// A new disk file system is created for every call, so downloads started this way
			// never share a local target instance.
			FileSystem localFileSystem = new DiskFileSystem();
			// The parameter name "localPath" is passed so a validation error names the argument
			// the caller actually supplied.
			ValidateTransferParameters(remotePath, remoteFilesToTransfer, localFileSystem, localPath, "localPath", options, 0);
			// Same positional layout as the upload array, with this instance in the source slot
			// and the disk file system as destination.
			return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, FileSystem.c_AA, 0, new object[]
			{
				this,
				remotePath,
				includeBaseDirectory,
				remoteFilesToTransfer,
				localFileSystem,
				localPath,
				options
			});
		}

		/// <summary>
		/// Initiates the asynchronous download transfer of a base path with specified condition, include base and selected list of items.
		/// </summary>
		/// <param name="remotePath">Source path in the file system. Can be <b>null</b> when remoteFilesToTransfer is used.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="remoteFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to download relative to <paramref name="remotePath"/>. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to download as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options, object userState)
		{
			return this.DownloadAsync(remotePath, includeBaseDirectory, remoteFilesToTransfer, localPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous download transfer of a base path with specified condition, include base and selected list of items.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="remoteFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to download relative to <paramref name="remotePath"/>. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to download as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, IEnumerable remoteFilesToTransfer, string localPath, TransferOptions options)
		{
			return this.DownloadAsync(remotePath, includeBaseDirectory, remoteFilesToTransfer, localPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a matching directory in the disk file system.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="searchCondition">Transfer <see cref="SearchCondition">search condition</see>.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// This overload always overwrites existing local files. Only the search condition
			// comes from the caller.
			TransferOptions options = new TransferOptions(searchCondition, FileOverwriteMode.Overwrite);
			bool includeBaseDirectory = this.IsBaseDirectoryNameMissing(ref remotePath);
			return this.DownloadAsync(remotePath, includeBaseDirectory, null, localPath, options, callback, userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a matching directory in the disk file system via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="searchCondition">Transfer <see cref="SearchCondition">search condition</see>.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, SearchCondition searchCondition, object userState)
		{
			return this.DownloadAsync(remotePath, localPath, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a matching directory in the disk file system via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="searchCondition">Transfer <see cref="SearchCondition">search condition</see>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, SearchCondition searchCondition)
		{
			return this.DownloadAsync(remotePath, localPath, searchCondition, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// With no search condition and overwrite mode, every item under remotePath is
			// downloaded and existing files are replaced.
			TransferOptions options = new TransferOptions(null, FileOverwriteMode.Overwrite);
			bool includeBaseDirectory = this.IsBaseDirectoryNameMissing(ref remotePath);
			return this.DownloadAsync(remotePath, includeBaseDirectory, null, localPath, options, callback, userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath, object userState)
		{
			return this.DownloadAsync(remotePath, localPath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, string localPath)
		{
			return this.DownloadAsync(remotePath, localPath, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a given local directory using classic parameters used in old FTP libraries.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="recursive">True to upload all the subdirectories in addition to the specified directory.</param>
		/// <param name="fileExistsAction">Action to perform when an existing file is found.</param>
		/// <param name="symlinksResolveAction">Action to perform when a symbolic link is found.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// Maps the older-style parameters onto TransferOptions. The recursive flag, overwrite
			// mode and symlink action are carried over, and the remaining settings use the fixed
			// values given here.
			TransferOptions options = new TransferOptions(true, recursive, OptionValue.Auto, null, fileExistsAction, symlinksResolveAction);
			return this.DownloadAsync(remotePath, includeBaseDirectory, null, localPath, options, callback, userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a given local directory using classic parameters used in old FTP libraries via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="recursive">True to upload all the subdirectories in addition to the specified directory.</param>
		/// <param name="fileExistsAction">Action to perform when an existing file is found.</param>
		/// <param name="symlinksResolveAction">Action to perform when a symbolic link is found.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction, object userState)
		{
			return this.DownloadAsync(remotePath, includeBaseDirectory, localPath, recursive, fileExistsAction, symlinksResolveAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous operation of downloading all the files and sub directories from the specified remote directory to a given local directory using classic parameters used in old FTP libraries via a user-created method that invokes BeginDownload.
		/// </summary>
		/// <param name="remotePath">Source path in the file system.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="localPath">Local target path in the disk file system.</param>
		/// <param name="recursive">True to upload all the subdirectories in addition to the specified directory.</param>
		/// <param name="fileExistsAction">Action to perform when an existing file is found.</param>
		/// <param name="symlinksResolveAction">Action to perform when a symbolic link is found.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, string localPath, bool recursive, FileOverwriteMode fileExistsAction, SymlinksResolveAction symlinksResolveAction)
		{
			return this.DownloadAsync(remotePath, includeBaseDirectory, localPath, recursive, fileExistsAction, symlinksResolveAction, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Initiates the asynchronous download transfer of a base path with specified condition, include base and selected list of items to a destination file system directory.
		/// </summary>
		/// <param name="remotePath">Source path in the file system. Can be <b>null</b> when remoteFilesToTransfer is used.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="remoteFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to download relative to <paramref name="remotePath"/>. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to download as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="destinationFileSystem">Destination file system to download to.</param>
		/// <param name="destinationDirectoryPath">Destination directory path in the destination file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="callback">An <see cref="ExtendedAsyncCompletedEventHandler{ExtendedAsyncResult}"/> to call when the async operation is completed.</param>
		/// <param name="userState">An optional user defined object that will be passed to the <paramref name="callback"/>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, IEnumerable remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
		{
			// Unlike the disk overloads, the caller owns the destination file system, and its
			// argument name is reported as "destinationDirectoryPath" on validation failure.
			ValidateTransferParameters(remotePath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, "destinationDirectoryPath", options, 0);
			return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, FileSystem.c_AA, 0, new object[]
			{
				this,
				remotePath,
				includeBaseDirectory,
				remoteFilesToTransfer,
				destinationFileSystem,
				destinationDirectoryPath,
				options
			});
		}

		/// <summary>
		/// Initiates the asynchronous download transfer of a base path with specified condition, include base and selected list of items to a destination file system directory.
		/// </summary>
		/// <param name="remotePath">Source path in the file system. Can be <b>null</b> when remoteFilesToTransfer is used.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="remoteFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to download relative to <paramref name="remotePath"/>. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to download as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="destinationFileSystem">Destination file system to download to.</param>
		/// <param name="destinationDirectoryPath">Destination directory path in the destination file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <param name="userState">An optional user defined object that will be passed to the OnDownloadCompleted.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, IEnumerable remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, object userState)
		{
			return this.DownloadAsync(remotePath, includeBaseDirectory, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), userState);
		}

		/// <summary>
		/// Initiates the asynchronous download transfer of a base path with specified condition, include base and selected list of items to a destination file system directory.
		/// </summary>
		/// <param name="remotePath">Source path in the file system. Can be <b>null</b> when remoteFilesToTransfer is used.</param>
		/// <param name="includeBaseDirectory">True to include <paramref name="remotePath"/> directory itself in the download. False to download only its content.</param>
		/// <param name="remoteFilesToTransfer">
		/// <para>Enumerable list of <see cref="FileSystemItem"/> object items to download relative to <paramref name="remotePath"/>. Can be <b>null</b> if unused.</para>
		/// <para><c>Legacy support:</c> If this is a <see cref="System.Collections.Generic.List{T}"/>, you can also use a <see cref="String"/> list containing the relative paths of the items to download as <see cref="FileSystemItem.Path"/>. In this case, <see cref="FileSystemItem.Name"/> will be ignored. Also be careful that this is for legacy support and will be removed in future major version releases.</para>
		/// </param>
		/// <param name="destinationFileSystem">Destination file system to download to.</param>
		/// <param name="destinationDirectoryPath">Destination directory path in the destination file system.</param>
		/// <param name="options">Download <see cref="TransferOptions">options</see>.</param>
		/// <returns>An <see cref="ExtendedAsyncResult" /> object that represents the asynchronous operation.</returns>
		public ExtendedAsyncResult<FileSystemTransferStatistics> DownloadAsync(string remotePath, bool includeBaseDirectory, IEnumerable remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
		{
			return this.DownloadAsync(remotePath, includeBaseDirectory, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, new ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics>(this.OnDownloadCompleted), null);
		}

		/// <summary>
		/// Adopts an already negotiated SSH connection instead of opening a new one. The whole
		/// takeover runs under c_Q so no concurrent connect can interleave with it.
		/// </summary>
		private void AttachSession(SecureShellConnection connection, AsyncOperation asyncOperation)
		{
			object syncRoot = this.c_Q;
			lock (syncRoot)
			{
				try
				{
					// The disposed check comes before the connection-state check, so a disposed
					// instance reports ObjectDisposedException rather than "already connected".
					if (this.c_J == RemoteFileSystemState.Disposed)
					{
						throw new ObjectDisposedException("Sftp");
					}
					// Refuses to attach while connected, while a connect is in progress, or while
					// either a connection object or a socket is still held.
					if (this.c_Y7E || this.c_ZZW || this.c_PTD != null || this.c_EKD != null)
					{
						throw new InvalidOperationException("Already connected to the server.");
					}
					this.c_HRD = connection;
					// c_B0W is false here but true in ConnectCore, which marks that this instance
					// did not open the connection itself.
					this.c_B0W = false;
					this.c_Y7E = true;
					// Server name, port and user are copied from the adopted connection because no
					// connect call supplied them.
					this.c_RFD = this.c_HRD.ServerName;
					this.c_SFD = this.c_HRD.ServerPort;
					this.c_TFD = this.c_HRD.UserName;
					// The brand is detected from the adopted connection's identification string,
					// so brand-specific workarounds apply just as after a normal connect.
					this.c_D0W = Sftp.DetectServerBrand(this.c_HRD.ServerIdentification);
					this.c_W1W(asyncOperation);
				}
				catch (SocketException socketError)
				{
					// SSH and socket failures are translated by c_QQD. All other failures go
					// through c_XW and ProcessException, and the bare throw keeps the original
					// stack trace.
					throw this.c_QQD(socketError, asyncOperation);
				}
				catch (SecureShellException sshError)
				{
					throw this.c_QQD(sshError, asyncOperation);
				}
				catch (Exception error)
				{
					this.c_XW(asyncOperation, false);
					this.ProcessException(error);
					throw;
				}
			}
			// The Ready state is raised only after the lock is released and only if no exception
			// escaped.
			this.c_FDF(RemoteFileSystemState.Ready, asyncOperation);
		}

		/// <summary>
		/// Runs the SFTP subsystem directly over a socket that is already open, without negotiating
		/// an SSH connection here.
		/// </summary>
		private void AttachSession(ISocket socket, AsyncOperation asyncOperation)
		{
			object syncRoot = this.c_Q;
			lock (syncRoot)
			{
				if (this.c_J == RemoteFileSystemState.Disposed)
				{
					throw new ObjectDisposedException("Sftp");
				}
				// Unlike the connection overload, this checks only the connected and connecting
				// flags, not whether a connection or socket is already held.
				if (this.c_Y7E || this.c_ZZW)
				{
					throw new InvalidOperationException("Already connected to the server.");
				}
				try
				{
					this.c_EKD = socket;
					this.c_Y7E = true;
					// The session starts with an Unknown brand because no SSH identification
					// string is available on this path.
					this.c_JFL = new c_V1W(this, this.c_VEC, SftpServerBrand.Unknown);
					// The session gets the component's timeout before c_HND runs, so that exchange
					// is bounded by it.
					this.c_JFL.c_RMD = this.c_RKD;
					RemoteServerOs serverOs = this.c_JFL.c_HND(this.c_EKD, asyncOperation);
					// The server OS reported by the session is used only when none is already set,
					// so a previously chosen value is kept.
					if (this.c_X0M == RemoteServerOs.Unknown)
					{
						this.c_X0M = serverOs;
					}
					this.c_X1W(asyncOperation);
				}
				catch (SocketException socketError)
				{
					throw this.c_QQD(socketError, asyncOperation);
				}
				catch (Exception error)
				{
					this.c_XW(asyncOperation, false);
					this.ProcessException(error);
					throw;
				}
			}
			// As in the other overload, Ready is signalled outside the lock after a successful
			// attach.
			this.c_FDF(RemoteFileSystemState.Ready, asyncOperation);
		}

		/// <summary>
		/// Changes the remote working directory, but only after the server confirms the target
		/// exists and is a directory. c_VUW is assigned last, so a failed check leaves the previous
		/// directory in place.
		/// </summary>
		private void c_OXM(string path, AsyncOperation asyncOperation)
		{
			try
			{
				object syncRoot = this.c_Q;
				lock (syncRoot)
				{
					this.EnsureAuthenticated();
					// A path of exactly "." leaves the working directory unchanged and sends
					// nothing to the server.
					if (path.Length != 1 || path[0] != '.')
					{
						path = this.GetAbsolutePath(path);
						// WS_FTP servers get the path without a trailing slash. For example,
						// "/home/user/" becomes "/home/user", and "/" trims to empty, which is
						// then restored as "/".
						if (this.c_D0W == SftpServerBrand.WsFtp)
						{
							path = path.TrimEnd(new char[]
							{
								'/'
							});
							if (path.Length == 0)
							{
								path = "/";
							}
						}
						else if (path.Length == 0 || path[path.Length - 1] != '/')
						{
							path += "/";
						}
						path = this.c_Y1W(path, asyncOperation);
						c_BYW status;
						// A null result means the stat request failed, and status carries the
						// server's reason.
						SftpFileInfo info = this.c_JFL.c_F9H(path, true, false, true, c_JVW.c_B2, out status, this.c_X0M, null, asyncOperation);
						if (info == null)
						{
							// For these two brands, unless c_R7E.c_D3W is set, a failed stat is
							// not taken as final. Opening the path as a directory handle is used
							// as the existence check instead.
							if ((this.c_D0W == SftpServerBrand.GlobalScapeOld || this.c_D0W == SftpServerBrand.AxwaySecureTransport) && !this.c_R7E.c_D3W)
							{
								this.c_J7C(TraceEventType.Debug, c_VZ.Info, "Applying SSH_FXP_STAT problem workaround.", new object[0]);
								c_BYW openStatus;
								c_A2W handle = this.c_JFL.c_Z1W(path, false, out openStatus, asyncOperation);
								if (handle == null)
								{
									// If the open also fails, the error thrown is the original
									// stat status, not the open status.
									throw new SftpException(status);
								}
								// The handle is closed straight away because it only served as
								// proof that the directory exists.
								this.c_JFL.c_WHB(handle, false, asyncOperation);
							}
							else if (status.c_DYW == 2u)
							{
								throw new SftpException(status.c_DYW, "No such directory.");
							}
							else
							{
								throw new SftpException(status);
							}
						}
						else if (!info.IsDirectory)
						{
							throw new SftpException(2u, "No such directory.");
						}
						this.c_VUW = path;
					}
				}
			}
			catch (SocketException socketError)
			{
				throw this.c_QQD(socketError, asyncOperation);
			}
			catch (SecureShellException sshError)
			{
				throw this.c_QQD(sshError, asyncOperation);
			}
			catch (Exception error)
			{
				this.ProcessException(error);
				throw;
			}
		}

		/// <summary>
		/// Requires a live SFTP session (c_JFL). Being connected at the SSH level is not enough.
		/// The disposed check always comes first.
		/// </summary>
		private void EnsureAuthenticated()
		{
			if (this.c_J == RemoteFileSystemState.Disposed)
			{
				throw new ObjectDisposedException("Sftp");
			}
			if (this.c_JFL == null)
			{
				throw new InvalidOperationException("Not authenticated to the server.");
			}
		}

		/// <summary>
		/// Checks only the connected flag, so it passes after negotiation even before any SFTP
		/// session exists.
		/// </summary>
		private void EnsureConnected()
		{
			if (this.c_J == RemoteFileSystemState.Disposed)
			{
				throw new ObjectDisposedException("Sftp");
			}
			if (!this.c_Y7E)
			{
				throw new InvalidOperationException("Not connected to the server.");
			}
		}

		/// <summary>
		/// Opens a socket, optionally through the proxy in c_K0D, and negotiates SSH. The
		/// connecting flag c_ZZW is raised under the lock and always cleared in the finally block,
		/// so a failed attempt does not block later ones.
		/// </summary>
		private void ConnectCore(string serverName, int serverPort, SecureShellConfig config, AsyncOperation asyncOperation)
		{
			// The connection arguments are stored before any check can throw.
			this.c_BXM = new object[]
			{
				serverName,
				serverPort,
				config
			};
			try
			{
				object syncRoot = this.c_Q;
				lock (syncRoot)
				{
					if (this.c_J == RemoteFileSystemState.Disposed)
					{
						throw new ObjectDisposedException("Sftp");
					}
					// The connecting check and the setting of the flag happen under one lock, so
					// two concurrent connect calls cannot both pass.
					if (this.c_ZZW)
					{
						throw new InvalidOperationException("Already connecting to the server.");
					}
					this.c_ZZW = true;
				}
				if (this.c_Y7E)
				{
					throw new InvalidOperationException("Already connected to the server.");
				}
				this.c_FDF(RemoteFileSystemState.Connecting, asyncOperation);
				ISocketFactory socketFactory = c_X5.c_K6(this.c_K0D);
				// A null config falls back to the component's own c_R7E settings.
				if (config == null)
				{
					config = this.c_R7E;
				}
				this.c_J7C(TraceEventType.Information, c_VZ.Info, "Connecting to {0}:{1} - {2} v{3} (Production version).", new object[]
				{
					serverName,
					serverPort,
					"Sftp",
					c_HB.c_OB(this.GetType())
				});
				if (this.c_K0D != null)
				{
					this.c_J7C(TraceEventType.Information, c_VZ.Info, "Proxy: {0}.", new object[]
					{
						this.c_K0D
					});
				}
				ISocket socket = socketFactory.CreateSocket();
				this.c_C0W = socket;
				ProxySocket proxySocket;
				// Larger buffers are applied only when high-speed optimization is on and the
				// socket is a ProxySocket: 262144 bytes (256 KiB) to send and 4194304 bytes (4
				// MiB) to receive.
				if (this.c_R7E.HighSpeedNetworkOptimization && (proxySocket = (socket as ProxySocket)) != null)
				{
					proxySocket.SendBufferSize = 262144;
					proxySocket.ReceiveBufferSize = 4194304;
				}
				// The timeout is set before Connect so the TCP connect itself is bounded by it.
				socket.Timeout = this.c_RKD;
				socket.Connect(serverName, serverPort);
				SecureShellConnection connection = new SecureShellConnection(socket);
				this.c_HRD = connection;
				this.c_HRD.c_YSD = asyncOperation;
				this.c_HRD.c_U7C = this.TraceSource;
				this.c_HRD.c_GKD = this.TraceListenerManager;
				this.c_HRD.InvokeFromCurrentThreads = this.InvokeFromCurrentThreads;
				// The event handlers are attached before Negotiate because banner, host key and
				// authentication events can be raised during negotiation.
				connection.Banner += new EventHandler<BannerEventArgs>(this.OnBanner);
				connection.HostKeyVerifying += new EventHandler<HostKeyVerifyingEventArgs>(this.OnHostKeyVerifying);
				connection.KeyboardInteractiveAuthentication += new KeyboardInteractiveAuthenticationEventHandler(this.OnKeyboardInteractiveAuthentication);
				connection.PasswordChangeRequest += new EventHandler<PasswordChangeRequestEventArgs>(this.OnPasswordChangeRequest);
				connection.Timeout = this.c_RKD;
				connection.Parameters = config;
				connection.Encoding = this.c_VEC;
				// Connection options come from c_R7E even when a separate config was passed. The
				// config only supplies Parameters.
				connection.Options = this.c_R7E.GetSshOptions();
				connection.Negotiate();
				this.c_HRD = connection;
				// c_B0W is true here, unlike in AttachSession, because this instance created the
				// connection.
				this.c_B0W = true;
				this.c_Y7E = true;
				this.c_J7C(TraceEventType.Information, c_VZ.Info, "Server: {0}", new object[]
				{
					connection.ServerIdentification
				});
				this.c_J7C(TraceEventType.Information, c_VZ.Info, "Fingerprint: {0}", new object[]
				{
					connection.Fingerprint
				});
				this.c_J7C(TraceEventType.Information, c_VZ.Info, "Cipher info: {0}", new object[]
				{
					connection.Cipher
				});
				// The brand is detected only after Negotiate, because ServerIdentification is
				// known only once the exchange has run.
				this.c_D0W = Sftp.DetectServerBrand(this.c_HRD.ServerIdentification);
				this.c_RFD = serverName;
				this.c_SFD = serverPort;
				// Connected, not Ready, is raised here because authentication and the SFTP session
				// still follow.
				this.c_FDF(RemoteFileSystemState.Connected, asyncOperation);
			}
			catch (ProxySocketException proxyError)
			{
				// Proxy failures are translated without the async operation, unlike the other
				// network errors.
				throw this.c_QQD(proxyError);
			}
			catch (System.Net.Sockets.SocketException socketError)
			{
				throw this.c_QQD(socketError, asyncOperation);
			}
			catch (SecureShellException sshError)
			{
				throw this.c_QQD(sshError, asyncOperation);
			}
			catch (Exception error)
			{
				this.c_XW(asyncOperation, false);
				this.ProcessException(error);
				throw;
			}
			finally
			{
				object syncRoot = this.c_Q;
				lock (syncRoot)
				{
					this.c_ZZW = false;
				}
			}
		}

		/// <summary>
		/// Paths are resolved and the session captured under the lock, but the server round trip
		/// runs outside it so other calls are not blocked during network I/O.
		/// </summary>
		private void c_AYM(string oldPath, string newPath, ProgressFileItem progressItem, AsyncOperation asyncOperation)
		{
			try
			{
				object syncRoot = this.c_Q;
				c_V1W session;
				lock (syncRoot)
				{
					this.EnsureAuthenticated();
					session = this.c_JFL;
					oldPath = this.GetAbsolutePath(oldPath);
					newPath = this.GetAbsolutePath(newPath);
				}
				// Whether the POSIX rename extension is requested depends on the EnablePosixRename
				// setting.
				session.c_UMM(oldPath, newPath, this.c_R7E.EnablePosixRename, asyncOperation);
			}
			catch (SocketException socketError)
			{
				throw this.c_QQD(socketError, asyncOperation);
			}
			catch (SecureShellException sshError)
			{
				throw this.c_QQD(sshError, asyncOperation);
			}
			catch (Exception error)
			{
				this.ProcessException(error);
				throw;
			}
		}

		/// <summary>
		/// Relative paths are joined with the current directory c_VUW. For example, "/home/" + "a"
		/// and "/home" + "a" both give "/home/a". Paths starting with "/" are used as given.
		/// </summary>
		internal string c_PXM(string path, ProgressFileItem progressItem, AsyncOperation asyncOperation)
		{
			try
			{
				object syncRoot = this.c_Q;
				c_V1W session;
				lock (syncRoot)
				{
					this.EnsureAuthenticated();
					session = this.c_JFL;
					if (!path.StartsWith("/", StringComparison.Ordinal))
					{
						if (this.c_VUW.EndsWith("/", StringComparison.Ordinal))
						{
							path = this.c_VUW + path;
						}
						else
						{
							path = this.c_VUW + '/' + path;
						}
					}
				}
				// Runs outside the lock on the captured session, like the other operations.
				session.c_B2W(path, asyncOperation);
				// The returned path is the one produced by c_Y1W, which may differ from the path
				// that was sent.
				return this.c_Y1W(path, asyncOperation);
			}
			catch (SocketException socketError)
			{
				throw this.c_QQD(socketError, asyncOperation);
			}
			catch (SecureShellException sshError)
			{
				throw this.c_QQD(sshError, asyncOperation);
			}
			catch (Exception error)
			{
				this.ProcessException(error);
				throw;
			}
		}

		/// <summary>
		/// Same pattern as rename: the absolute path and session are taken under the lock, and the
		/// delete request runs outside it.
		/// </summary>
		internal void c_TXM(string path, ProgressFileItem progressItem, AsyncOperation asyncOperation)
		{
			try
			{
				object syncRoot = this.c_Q;
				c_V1W session;
				lock (syncRoot)
				{
					this.EnsureAuthenticated();
					session = this.c_JFL;
					path = this.GetAbsolutePath(path);
				}
				session.c_UE(path, asyncOperation);
			}
			catch (SocketException socketError)
			{
				throw this.c_QQD(socketError, asyncOperation);
			}
			catch (SecureShellException sshError)
			{
				throw this.c_QQD(sshError, asyncOperation);
			}
			catch (Exception error)
			{
				this.ProcessException(error);
				throw;
			}
		}

		/// <summary>
		/// Maps the SSH identification string to a server brand by substring tests. Order matters:
		/// the more specific patterns must be tested before their prefixes ("WinSSHD 4" and
		/// "WinSSHD 3" before "WinSSHD", "WeOnlyDo 1" before "WeOnlyDo"), or the general match
		/// would win. The argument must not be null, because IndexOf is called on it.
		/// </summary>
		internal static SftpServerBrand DetectServerBrand(string serverIdentification)
		{
			// Versions 3 and 4 both map to BitVise34. Any other WinSSHD falls through to BitVise5.
			if (serverIdentification.IndexOf("sshlib: WinSSHD 4", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.BitVise34;
			}
			if (serverIdentification.IndexOf("sshlib: WinSSHD 3", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.BitVise34;
			}
			if (serverIdentification.IndexOf("sshlib: WinSSHD", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.BitVise5;
			}
			// The two GlobalScape patterns differ in the colon and in case. The comparisons are
			// ordinal and case-sensitive, so each matches only its own spelling.
			if (serverIdentification.IndexOf("sshlib: GlobalScape", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.GlobalScapeOld;
			}
			if (serverIdentification.IndexOf("sshlib GlobalSCAPE", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.GlobalScapeNew;
			}
			if (serverIdentification.IndexOf("WeOnlyDo 1", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.WeOnlyDo1;
			}
			if (serverIdentification.IndexOf("WeOnlyDo", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.WeOnlyDo2;
			}
			if (serverIdentification.IndexOf("FTPshellSSH", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.ShellFtp;
			}
			if (serverIdentification.IndexOf("-OpenSSH", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.OpenSsh;
			}
			if (serverIdentification.IndexOf("WS_FTP", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.WsFtp;
			}
			if (serverIdentification.IndexOf("CoreFTP", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.CoreFTP;
			}
			if (serverIdentification.IndexOf("JSCAPE", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.JScape;
			}
			if (serverIdentification.IndexOf("mod_sftp", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.ModSftp;
			}
			if (serverIdentification.IndexOf("VShell", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.VShell;
			}
			if (serverIdentification.IndexOf("PSFTPd", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.PSFTPd;
			}
			// These two are exact whole-string matches, not substring tests, so an identification
			// with any extra text does not map to AxwaySecureTransport.
			if (string.CompareOrdinal(serverIdentification, "SSH-2.0-SSHD") == 0)
			{
				return SftpServerBrand.AxwaySecureTransport;
			}
			if (string.CompareOrdinal(serverIdentification, "SSH-2.0-0") == 0)
			{
				return SftpServerBrand.AxwaySecureTransport;
			}
			if (serverIdentification.IndexOf("SSH Tectia Server", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.Tectica;
			}
			if (serverIdentification.IndexOf("srtSSHServer", StringComparison.Ordinal) >= 0)
			{
				return SftpServerBrand.Titan;
			}
			// Unrecognised servers get Unknown, which enables none of the brand-specific handling.
			return SftpServerBrand.Unknown;
		}
	}
}
