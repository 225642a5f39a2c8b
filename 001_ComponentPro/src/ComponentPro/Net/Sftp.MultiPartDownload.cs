namespace ComponentPro.Net
{
  using System;
  using System.IO;
  using System.Threading;
  using ComponentPro;
  using ComponentPro.IO;
  using ComponentPro.Diagnostics;
  using System.Collections;
  using System.ComponentModel;

  /// <summary>
  /// Sftp provides secure file system access over an SSH channel.
  /// </summary>
  public partial class Sftp : FileSystem, IRemoteFileSystem
  {
      #region Private Data Types
      private enum TransferControl
      {
          UploadFile,
          UploadMultipleFiles,
          UploadDirectory,
          DownloadFile,
          DownloadMultipleFiles,
          DownloadDirectory,
          ServerToServerCopy,
          DeleteFile,
          DeleteMultipleFiles,
          DeleteDirectory,
          Rename,
          CreateDirectory,
          GetFileInfo,
          DownloadToStream,
          UploadFromStream,
          EncryptDecryptFile,
          EncryptDecryptMultipleFiles,
          GetMultipleFilesInfo,
          GetCurrentWorkingDirectory,
          SetFilePermissions,
          SetMultipleFileAttributes,
          CreateSymlink,
          ResolveSymlink,
      }
      #endregion



      /// <summary>
      /// Maps a .NET FileMode/FileAccess pair onto SFTP open flags. FileMode.Truncate sets no flag
      /// and reports truncation through the out parameter instead, so the caller must truncate
      /// after opening.
      /// </summary>
      private void EnsureFileOpenMode(string remotePath, FileMode mode, FileAccess access,
          out SftpOpenModes flags, out bool truncate)
      {
          ValidatePath(remotePath, "remotePath");
          CheckFileModeAndAccess(mode, access);
          flags = SftpOpenModes.None;
          truncate = false;
          // Every mode except Open and Truncate adds SSH_FXF_CREAT. Create also truncates,
          // CreateNew adds SSH_FXF_EXCL so an existing file fails, and Append writes at the end.
          switch (mode)
          {
              case FileMode.Append:
                  flags |= SftpOpenModes.SSH_FXF_APPEND | SftpOpenModes.SSH_FXF_CREAT;
                  break;

              case FileMode.Create:
                  flags |= SftpOpenModes.SSH_FXF_CREAT | SftpOpenModes.SSH_FXF_TRUNC;
                  break;

              case FileMode.CreateNew:
                  flags |= SftpOpenModes.SSH_FXF_CREAT | SftpOpenModes.SSH_FXF_EXCL;
                  break;

              case FileMode.OpenOrCreate:
                  flags |= SftpOpenModes.SSH_FXF_CREAT;
                  break;

              // No SSH_FXF_TRUNC is set here. The file must already exist, because CREAT is
              // absent, and truncation is left to the stream via the truncate flag.
              case FileMode.Truncate:
                  truncate = true;
                  break;

              case FileMode.Open:
                  break;

              default:
                  throw new ArgumentOutOfRangeException("mode", mode, "Argument is out of range of valid values.");
          }

          // The access bits are combined with the mode bits above. Each case returns, so reaching
          // the default means access was not Read, Write or ReadWrite.
          switch (access)
          {
              case FileAccess.Read:
                  flags |= SftpOpenModes.SSH_FXF_READ;
                  return;

              case FileAccess.ReadWrite:
                  flags |= SftpOpenModes.SSH_FXF_READ | SftpOpenModes.SSH_FXF_WRITE;
                  return;

              case FileAccess.Write:
                  flags |= SftpOpenModes.SSH_FXF_WRITE;
                  return;

              default:
                  throw new ArgumentOutOfRangeException("access", access, "Argument is out of range of valid values.");
          }
      }

      /// <summary>
      /// Opens a <see cref="Stream"/> on the specified path, with read/write access.
      /// </summary>
      /// <param name="remotePath">A remote path string string to the file to be opened.</param>
      /// <param name="mode">A <see cref="FileMode"/> value that specifies whether a file is created if one does not exist.</param>
      /// <param name="access">A <see cref="FileAccess"/> value that specifies the operations that can be performed on the file.</param>
      /// <returns>The <see cref="Stream"/> representing the file under the file system.</returns>
      public Stream GetStream(string remotePath, FileMode mode, FileAccess access)
      {
          SftpOpenModes flags;
          bool truncate;
          EnsureFileOpenMode(remotePath, mode, access, out flags, out truncate);
          // The validated flags and the separate truncate request are handed on together. Dropping
          // truncate would open a FileMode.Truncate file without clearing it.
          return OpenWriteStream(remotePath, flags, truncate, null);
      }

      /// <summary>
      /// Gets the current working directory.
      /// </summary>
      /// <returns>Current working directory.</returns>
      public override string GetCurrentDirectory()
      {
          return c_VUW;
      }

      /// <summary>
      /// Returns the file system information for files and directories in the current working directory.
      /// </summary>
      /// <returns>Detail information of files and directories in the current working directory.</returns>
      public override FileInfoCollection ListDirectory()
      {
          // Null paths mean the current working directory is listed.
          return ListDirectorySync(null, null, null, ListDirFlags.None, null);
      }

      /// <summary>
      /// Returns the file system information for the files and directories that match the specified search condition
      /// in the current working directory.
      /// </summary>
      /// <param name="searchCondition">The search condition to filter files and directories. Null to include all.</param>
      /// <returns>File system information for matching files and directories in the current working directory.</returns>
      public override FileInfoCollection ListDirectory(SearchCondition searchCondition)
      {
          return ListDirectorySync(null, null, searchCondition, ListDirFlags.None, null);
      }

      /// <summary>
      /// Returns the file system information for files and directories in the specified path.
      /// </summary>
      /// <param name="path">The path for which file system information is required.</param>
      /// <returns>File system information for files in the specified directory.</returns>
      public override FileInfoCollection ListDirectory(string path)
      {
          // The path is passed twice, once as the directory to list and once as the base used for
          // the returned entries.
          return ListDirectorySync(path, path, null, ListDirFlags.None, null);
      }

      /// <summary>
      /// Returns the file system information for the files and directories that match the specified search condition
      /// in the specified path.
      /// </summary>
      /// <param name="path">The path for which file system information is required.</param>
      /// <param name="searchCondition">The search condition to filter files and directories. Null to include all.</param>
      /// <returns>File system information for matching files and directories in the specified path.</returns>
      public override FileInfoCollection ListDirectory(string path, SearchCondition searchCondition)
      {
          return ListDirectorySync(path, path, searchCondition, ListDirFlags.None, null);
      }

      /// <summary>
      /// Returns the raw file system names for files and directories in the current working directory.
      /// </summary>
      /// <returns>Raw names of files and directories in the current working directory.</returns>
      public string[] ListRawName()
      {
          return GetRawListCore(null, null, null);
      }

      /// <summary>
      /// Returns the raw file system names for files and directories in the specified path.
      /// </summary>
      /// <param name="path">The path for which file system information is required.</param>
      /// <returns>Raw names of files and directories in the specified path.</returns>
      public string[] ListRawName(string path)
      {
          return GetRawListCore(path, null, null);
      }

      /// <summary>
      /// Returns the raw file system names for the files and directories that match the specified search condition
      /// in the specified path.
      /// </summary>
      /// <param name="path">The path for which file system information is required.</param>
      /// <param name="searchCondition">The search condition to filter files and directories. Null to include all.</param>
      /// <returns>Raw names of files and directories in the specified path.</returns>
      public string[] ListRawName(string path, SearchCondition searchCondition)
      {
          return GetRawListCore(path, searchCondition, null);
      }

      /// <summary>
      /// Returns the file names for files and directories in the current working directory.
      /// </summary>
      /// <returns>Names of files and directories in the current working directory.</returns>
      public override string[] ListName()
      {
          return ListNameSync(null, null, null);
      }

      /// <summary>
      /// Returns the file names for files and directories in the specified path.
      /// </summary>
      /// <param name="path">The path for which file system information is required.</param>
      /// <returns>Names of files and directories in the specified path.</returns>
      public override string[] ListName(string path)
      {
          return ListNameSync(path, null, null);
      }

      /// <summary>
      /// Returns the file names for the files and directories that match the specified search condition
      /// in the specified path.
      /// </summary>
      /// <param name="path">The path for which file system information is required.</param>
      /// <param name="searchCondition">The search condition to filter files and directories. Null to include all.</param>
      /// <returns>Names of files and directories in the specified path.</returns>
      public override string[] ListName(string path, SearchCondition searchCondition)
      {
          return ListNameSync(path, searchCondition, null);
      }

      /// <summary>
      /// Checks whether the specified file exists.
      /// </summary>
      /// <param name="filePath">The file to be checked.</param>
      /// <returns>True if the file exists, false otherwise.</returns>
      public override bool FileExists(string filePath)
      {
          // The path is validated before any server round trip, so bad input fails with an
          // argument error rather than a protocol error.
          FileSystemPath.ValidateRemotePath(filePath, "filePath");
          return FileExistsSync(filePath, null);
      }

      /// <summary>
      /// Checks whether the specified directory exists.
      /// </summary>
      /// <param name="directoryPath">The directory to be checked.</param>
      /// <returns>True if the directory exists, false otherwise.</returns>
      public override bool DirectoryExists(string directoryPath)
      {
          FileSystemPath.ValidateRemotePath(directoryPath, "directoryPath");
          return DirectoryExistsSync(directoryPath, null);
      }

      /// <summary>
      /// Gets the difference between this system's clock and server's clock.
      /// </summary>
      /// <returns>The difference between this system's clock and server's clock in <see cref="TimeSpan"/>.</returns>
      public TimeSpan GetServerTimeDifference()
      {
          return GetServerTimeDifference(null);
      }

      /// <summary>
      /// Uploads a temp file to this server, and use the temp file to compute the time difference between the two systems.
      /// </summary>
      /// <param name="operation">Caller's AsyncOperation</param>
      private TimeSpan GetServerTimeDifference(AsyncOperation operation)
      {
          // Fails early if not connected, before any local temp file is created.
          this.EnsureAuthenticated();
          string tempFilePath = Path.GetTempFileName();
          // The writer is only used to create and close the file, so the uploaded file is empty.
          // The Trace call records the explanatory text in the log, not in the file.
          StreamWriter writer = new StreamWriter(tempFilePath, true);
          c_J7C(TraceEventType.Debug, TraceEvent.Info, "This is a temp file was uploaded by the UltimateSftp component\r\nThe file is used to compute the time difference between this server and a client PC and should be deleted within seconds.\r\nThe user who uploaded it was {0} at {1} (client time).", c_TFD, DateTime.Now.ToLongTimeString());
          writer.Close();
          bool oldRestoreFileProperties = this.RestoreFileProperties;
          try
          {
              // Property restoring is switched off so the server stamps its own write time.
              // Copying the local timestamp would make the difference meaningless. The old value
              // is put back in the outer finally.
              this.RestoreFileProperties = false;
              string remoteFileName = Path.GetFileName(tempFilePath);
              new DiskFileSystem().CopyToSync(null, tempFilePath, 0L, this, null, remoteFileName, 0L, -1L, operation);
              DateTime localTime, serverTime;
              try
              {
                  // Local time is taken right before the server time is read, so the gap between
                  // the two readings stays small.
                  localTime = DateTime.Now;
                  serverTime = this.GetLastWriteTime(remoteFileName);
              }
              finally
              {
                  // The remote temp file is deleted even when reading its time fails.
                  this.DeleteFileSync(remoteFileName, null, operation);
              }
              return localTime - serverTime;
          }
          catch
          {
              // Any failure, whether upload, stat or delete, is reported as Unsupported, and the
              // original exception is dropped.
              throw new SftpException("Operation is not supported", SftpExceptionStatus.Unsupported);
          }
          finally
          {
              // The local temp file is always removed and the caller's RestoreFileProperties value
              // is always restored, on success or failure.
              File.Delete(tempFilePath);
              this.RestoreFileProperties = oldRestoreFileProperties;
          }
      }

      /// <summary>
      /// Sets attributes for a bunch of files as specified in "attributes" and "remotePath", if they match "searchCondition".
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <returns>A <see cref="FileSystemTransferStatistics"/> instance contains statistics of the operation.</returns>
      public FileSystemTransferStatistics SetMultipleFilesAttributes(string remotePath, SftpFileAttributes attributes, bool recursive, SearchCondition searchCondition)
      {
          return SetMultipleFilesAttributes(remotePath, attributes,
              false, recursive, searchCondition);
      }

      /// <summary>
      /// Sets attributes for a bunch of files as specified in "attributes" and "remotePath", if they match "searchCondition".
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <returns>A <see cref="FileSystemTransferStatistics"/> instance contains statistics of the operation.</returns>
      public FileSystemTransferStatistics SetMultipleFilesAttributes(string remotePath, SftpFileAttributes attributes,
          bool buildTree, bool recursive, SearchCondition searchCondition)
      {
          return SetMultipleFilesAttributes(remotePath, null, attributes,
              buildTree, recursive, searchCondition);
      }

      /// <summary>
      /// At least one target is required. Either a remote path, which may be empty, or a non-empty
      /// filesToSet list must be given. The attributes are always required.
      /// </summary>
      private void CheckSetMultipleFilesAttributesParameters(string remotePath,
          object[] filesToSet, SftpFileAttributes attributes)
      {
          if (remotePath == null)
          {
              // With no path, an explicit file list is the only source of targets, so null or
              // empty is rejected.
              if (filesToSet == null || filesToSet.Length == 0)
              {
                  throw new ArgumentException("No directory path or files specified to set attributes.");
              }
          }
          else
          {
              // An empty string is allowed here and is taken relative to the current directory.
              FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");
          }
          if (attributes == null)
          {
              throw new ArgumentNullException("attributes");
          }
      }

      /// <summary>
      /// Sets attributes for a bunch of files as specified in "attributes" and "remotePath", if they match "searchCondition".
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="filesToSet">Remote files to set attributes. Must be FileInfo or FileInfoCollection instances,
      /// or file names and file names array (can be mixed).</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <returns>A <see cref="FileSystemTransferStatistics"/> instance contains statistics of the operation.</returns>
      public FileSystemTransferStatistics SetMultipleFilesAttributes(string remotePath, object[] filesToSet, SftpFileAttributes attributes,
          bool buildTree, bool recursive, SearchCondition searchCondition)
      {
          CheckSetMultipleFilesAttributesParameters(remotePath, filesToSet, attributes);
          // The synchronous call runs on thread 0 with symlinks skipped and no async operation.
          return SetMultipleFilesAttributesInternal(remotePath, filesToSet, attributes,
              buildTree, recursive, searchCondition, SymlinksResolveAction.Skip,
              0, false, null);
      }

      private FileSystemTransferStatistics SetMultipleFilesAttributesInternal(string remotePath,
          IEnumerable filesToSet, SftpFileAttributes attributes,
          bool buildTree, bool recursive, SearchCondition searchCondition, SymlinksResolveAction resolveAction,
          int threadId, bool ignoreCurrentDir, AsyncOperation operation)
      {
          // Setting attributes reuses the multi-file copy walker. Only the control object decides
          // what is done per file, and the same instance serves as all three handlers.
          MultiFileOperationOptions options = new MultiFileOperationOptions(buildTree, recursive, searchCondition, resolveAction);
          SetMultipleFilesAttributesControl controls = new SetMultipleFilesAttributesControl(attributes,
              true, operation, this, null);
          return ProcessMultipleFiles(OperationKind.Primary, this, remotePath, false, filesToSet, options,
              threadId, ignoreCurrentDir,
              controls, controls, controls, MultiFileProcessMode.None, operation);
      }

      /// <summary>
      /// Occurs after a SetMultipleFilesAttributesAsync call has been completed.
      /// </summary>
      [Description("Occurs after a SetMultipleFilesAttributesAsync call has been completed.")]
      public event ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> SetMultipleFilesAttributesCompleted
      {
          add
          {
              this.lf += value;
          }
          remove
          {
              this.lf -= value;
          }
      }

      /// <summary>
      /// Raises the SetMultipleFilesAttributesCompleted event.
      /// </summary>
      /// <param name="sender">Sender of the event.</param>
      /// <param name="e">Event arguments.</param>
      protected virtual void OnSetMultipleFilesAttributesCompleted(object sender,
          ExtendedAsyncCompletedEventArgs<FileSystemTransferStatistics> e)
      {
          // The handler is copied to a local first so an unsubscribe on another thread between the
          // null check and the call cannot cause a null invocation.
          ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> handler = this.lf;
          if (handler != null)
          {
              handler(sender, e);
          }
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="filesToSet">Remote files to set attributes. Must be FileInfo or FileInfoCollection instances,
      /// or file names and file names array (can be mixed).</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <param name="callback">Asynchronous callback method invoked after the operation has completed.</param>
      /// <param name="userState">User-defined object to be passed to asynchronous callback method.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath,
          object[] filesToSet, SftpFileAttributes attributes, bool buildTree, bool recursive,
          SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback,
          object userState)
      {
          CheckSetMultipleFilesAttributesParameters(remotePath, filesToSet, attributes);
          // The argument array order must match what the async worker callback unpacks: path,
          // files, attributes, buildTree, recursive, condition, resolve action.
          return AsyncHelper.Start<FileSystemTransferStatistics>(this, callback, userState, m_DISPATCHER,
              (int)TransferControl.SetMultipleFileAttributes,
              new object[] { remotePath, filesToSet, attributes, buildTree, recursive, 
                  searchCondition, SymlinksResolveAction.Skip });
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="filesToSet">Remote files to set attributes. Must be FileInfo or FileInfoCollection instances,
      /// or file names and file names array (can be mixed).</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <param name="userState">User-defined object to be passed to asynchronous callback method.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath,
          object[] filesToSet, SftpFileAttributes attributes, bool buildTree, bool recursive,
          SearchCondition searchCondition, object userState)
      {
          // When no callback is given, the completed event is raised through
          // OnSetMultipleFilesAttributesCompleted.
          return SetMultipleFilesAttributesAsync(remotePath, filesToSet, attributes,
              buildTree, recursive, searchCondition, OnSetMultipleFilesAttributesCompleted, userState);
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="filesToSet">Remote files to set attributes. Must be FileInfo or FileInfoCollection instances,
      /// or file names and file names array (can be mixed).</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath,
          object[] filesToSet, SftpFileAttributes attributes, bool buildTree, bool recursive,
          SearchCondition searchCondition)
      {
          return SetMultipleFilesAttributesAsync(remotePath, filesToSet, attributes,
              buildTree, recursive, searchCondition, OnSetMultipleFilesAttributesCompleted, null);
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchConditions">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <param name="callback">Asynchronous callback method invoked after the operation has completed.</param>
      /// <param name="userState">User-defined object to be passed to asynchronous callback method.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath, SftpFileAttributes attributes,
          bool recursive, SearchCondition searchConditions, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback, object userState)
      {
          return SetMultipleFilesAttributesAsync(remotePath, null, attributes,
              false, recursive, searchConditions, callback, userState);
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchConditions">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <param name="userState">User-defined object to be passed to asynchronous callback method.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath, SftpFileAttributes attributes, 
          bool recursive, SearchCondition searchConditions, object userState)
      {
          return SetMultipleFilesAttributesAsync(remotePath, attributes, recursive, searchConditions,
              OnSetMultipleFilesAttributesCompleted, userState);
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchConditions">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath, SftpFileAttributes attributes,
          bool recursive, SearchCondition searchConditions)
      {
          return SetMultipleFilesAttributesAsync(remotePath, attributes, recursive, searchConditions, OnSetMultipleFilesAttributesCompleted, null);
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <param name="callback">Asynchronous callback method invoked after the operation has completed.</param>
      /// <param name="userState">User-defined object to be passed to asynchronous callback method.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath, SftpFileAttributes attributes,
          bool buildTree, bool recursive, SearchCondition searchCondition, ExtendedAsyncCompletedEventHandler<FileSystemTransferStatistics> callback,
          object userState)
      {
          return SetMultipleFilesAttributesAsync(remotePath, null, attributes,
              buildTree, recursive, searchCondition, callback, userState);
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <param name="userState">User-defined object to be passed to asynchronous callback method.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath, SftpFileAttributes attributes,
          bool buildTree, bool recursive, SearchCondition searchCondition,
          object userState)
      {
          return SetMultipleFilesAttributesAsync(remotePath, attributes,
              buildTree, recursive, searchCondition, OnSetMultipleFilesAttributesCompleted, userState);
      }

      /// <summary>
      /// Starts an asynchronous operation to set attributes for a bunch of files. This method returns immediately.
      /// </summary>
      /// <param name="remotePath">Remote path containing files to be set attributes.</param>
      /// <param name="attributes">An <see cref="SftpFileAttributes"/> instance contains file attributes to be set.</param>
      /// <param name="buildTree">If this parameter is specified <see langword="true"/>, all folders under the specified <paramref name="remotePath"/> are enumerated.</param>
      /// <param name="recursive">If this parameter is <b>true</b>, attributes are set on sub-folder's files as well.</param>
      /// <param name="searchCondition">A <see cref="SearchCondition"/> instance contains search criteria. Specify null for no condition.</param>
      /// <returns>A ExtendedAsyncResult instance used to identify the asynchronous operation or its results.</returns>
      public ExtendedAsyncResult<FileSystemTransferStatistics> SetMultipleFilesAttributesAsync(string remotePath, SftpFileAttributes attributes,
          bool buildTree, bool recursive, SearchCondition searchCondition)
      {
          return SetMultipleFilesAttributesAsync(remotePath, attributes,
              buildTree, recursive, searchCondition, OnSetMultipleFilesAttributesCompleted, null);
      }

      /// <summary>
      /// State shared by all workers of a multi-part download.
      /// </summary>
      private sealed class MultiPartDownloadState
      {
          /// <summary>
          /// The fields are written by several worker threads. finishedCount and bytesTransferred
          /// are changed with Interlocked, and the completion block runs under lock(state). The
          /// failed flag is a shared stop signal that every worker polls.
          /// </summary>
          public bool failed;
          public int finishedCount;
          public ManualResetEvent completedEvent;
          public long totalBytes;
          public bool completed;
          public MultiPartDownloadResult result;
          public string currentDirectory;
          public Sftp client;
          public bool useMultipleConnections;
          public ProgressFileItem fileItem;
          public long lastReportedBytes;
          public int lastProgressTick;
          public long bytesTransferred;
          public MultiPartDownloadErrorEventHandler errorHandler;
          public MultiPartDownloadCompletedEventHandler completedHandler;
          public MultiPartDownloadWorker[] workers;
          /// <summary>
          /// -1 means the length is not known yet.
          /// </summary>
          public long fileLength = -1L;
      }

      /// <summary>
      /// Downloads one segment of a remote file into its own output stream.
      /// </summary>
      private sealed class MultiPartDownloadWorker
      {
          internal long offset;
          internal long length;
          private readonly MultiPartDownloadState state;
          private Sftp client;
          private int threadId;
          private string remotePath;
          internal Exception error;
          private long downloaded;
          internal Stream output;

          public MultiPartDownloadWorker(MultiPartDownloadState state, int threadId, string remotePath)
          {
              this.state = state;
              this.threadId = threadId;
              this.remotePath = remotePath;
          }

          public void Run()
          {
              downloaded = 0L;
              Stream input = null;
              bool ownsClient = false;
              // Finish runs even when connecting or downloading fails. This lets the completion
              // count reach the worker total and the completed event fire.
              try
              {
                  if (Connect(out ownsClient))
                  {
                      Download(ref input);
                  }
              }
              catch (Exception ex)
              {
                  if (error == null)
                  {
                      error = ex;
                  }
                  state.failed = true;
              }
              Finish(input, ownsClient);
          }

          private bool Connect(out bool ownsClient)
          {
              ownsClient = false;
              // Worker 0, or every worker when multiple connections are off, shares the caller's
              // client. Only cloned clients are owned and later disconnected.
              if (threadId == 0 || !state.useMultipleConnections)
              {
                  client = state.client;
                  return true;
              }

              // The loop retries for as long as the error handler sets Retry, and there is no
              // retry limit.
              while (true)
              {
                  try
                  {
                      client = (Sftp)state.client.Clone();
                      client.EnsureFileSystem(state.client, state.client.c_BXM, state.client.c_CXM);
                      try
                      {
                          // A failure to change to the caller's directory is ignored. Relative
                          // paths may then resolve against the clone's default directory.
                          client.SetCurrentDirectorySync(state.currentDirectory, null);
                      }
                      catch
                      {
                      }
                      client.ThreadId = threadId;
                      ownsClient = true;
                      return true;
                  }
                  catch (Exception ex)
                  {
                      if (state.errorHandler != null)
                      {
                          MultiPartDownloadErrorEventArgs args = new MultiPartDownloadErrorEventArgs(MultiPartDownloadErrorType.Connection, ex, client, threadId);
                          state.errorHandler(args);
                          if (args.Retry)
                          {
                              continue;
                          }
                      }
                      // Setting failed stops the other workers at their next read-loop check.
                      state.failed = true;
                      error = ex;
                      return false;
                  }
              }
          }

          private void Download(ref Stream input)
          {
              int blockSize = client.c_R7E.DownloadBlockSize;
              byte[] buffer = new byte[blockSize];
              // The stream is reopened after a retryable read error. The old stream is closed
              // first, and reading resumes at offset + downloaded.
              bool reopen = true;
              while (reopen)
              {
                  reopen = false;
                  if (input != null)
                  {
                      try
                      {
                          input.Close();
                      }
                      catch
                      {
                      }
                      input = null;
                  }

                  try
                  {
                      // Opening at offset + downloaded makes retries continue where the segment
                      // stopped. For example, offset 1,000,000 with 65,536 bytes already done
                      // reopens at 1,065,536.
                      input = client.OpenReadStream(remotePath, SeekOrigin.Begin, offset + downloaded, null);
                  }
                  catch (Exception ex)
                  {
                      if (state.errorHandler != null)
                      {
                          MultiPartDownloadErrorEventArgs args = new MultiPartDownloadErrorEventArgs(MultiPartDownloadErrorType.Download, ex, client, threadId);
                          state.errorHandler(args);
                          if (args.Retry)
                          {
                              reopen = true;
                              continue;
                          }
                      }
                      error = ex;
                      state.failed = true;
                      return;
                  }

                  // The loop checks the shared failed flag so a failure in any worker stops this
                  // one too.
                  while (!state.failed)
                  {
                      // The last read is trimmed so it never goes past the segment end. With
                      // length 100,000, downloaded 98,304 and block 4,096, only 1,696 bytes are
                      // read.
                      int toRead = downloaded + blockSize > length ? (int)(length - downloaded) : blockSize;
                      int read;
                      try
                      {
                          read = input.Read(buffer, 0, toRead);
                      }
                      catch (Exception ex)
                      {
                          if (state.errorHandler != null)
                          {
                              MultiPartDownloadErrorEventArgs args = new MultiPartDownloadErrorEventArgs(MultiPartDownloadErrorType.Download, ex, client, threadId);
                              state.errorHandler(args);
                              if (args.Retry)
                              {
                                  reopen = true;
                                  break;
                              }
                          }
                          error = ex;
                          state.failed = true;
                          break;
                      }

                      // Zero bytes means end of the remote file. The segment ends early and the
                      // shortfall shows only in the total.
                      if (read == 0)
                      {
                          break;
                      }

                      if (!WriteBlock(buffer, read))
                      {
                          return;
                      }

                      downloaded += read;
                      Interlocked.Add(ref state.bytesTransferred, (long)read);
                      // Progress is raised at most once per ProgressInterval milliseconds across
                      // all workers. The tick and last-reported fields are shared and updated
                      // without a lock.
                      if (Environment.TickCount - state.lastProgressTick >= client.ProgressInterval)
                      {
                          state.lastProgressTick = Environment.TickCount;
                          FileSystemProgressEventArgs progress = new FileSystemProgressEventArgs(null, TransferState.Copying,
                              state.bytesTransferred, state.bytesTransferred - state.lastReportedBytes, state.fileItem);
                          state.fileItem.TransferStatistics.TotalBytesTransferred = state.bytesTransferred;
                          FileSystemProgressEventArgs.RaiseEvent(progress);
                          state.lastReportedBytes = state.bytesTransferred;
                      }

                      if (downloaded >= length)
                      {
                          break;
                      }
                  }
              }
          }

          /// <summary>
          /// The stream position is remembered before the write. On a retry it is rewound there so
          /// a partial write is overwritten rather than appended. If the rewind fails, the worker
          /// gives up.
          /// </summary>
          private bool WriteBlock(byte[] buffer, int count)
          {
              long position = output.Position;
              while (true)
              {
                  try
                  {
                      output.Write(buffer, 0, count);
                      return true;
                  }
                  catch (Exception ex)
                  {
                      if (state.errorHandler != null)
                      {
                          MultiPartDownloadErrorEventArgs args = new MultiPartDownloadErrorEventArgs(MultiPartDownloadErrorType.Write, ex, client, threadId);
                          state.errorHandler(args);
                          if (args.Retry)
                          {
                              bool restored = true;
                              try
                              {
                                  output.Position = position;
                              }
                              catch (Exception)
                              {
                                  restored = false;
                              }
                              if (restored)
                              {
                                  continue;
                              }
                          }
                      }
                      error = ex;
                      state.failed = true;
                      return false;
                  }
              }
          }

          private void Finish(Stream input, bool ownsClient)
          {
              if (input != null)
              {
                  try
                  {
                      input.Close();
                  }
                  catch
                  {
                  }
              }

              // Only a clone created by this worker is disconnected. The shared caller client is
              // left connected.
              if (ownsClient)
              {
                  try
                  {
                      client.Disconnect();
                  }
                  catch (Exception ex)
                  {
                      // The first error is kept. Cleanup errors never replace an earlier download
                      // error.
                      if (error == null)
                      {
                          error = ex;
                      }
                  }
              }

              try
              {
                  output.Close();
              }
              catch (Exception ex)
              {
                  if (error == null)
                  {
                      error = ex;
                  }
              }

              // The last worker to finish builds the result. The lock together with the completed
              // flag makes sure the result, the handler call and the event happen once.
              lock (state)
              {
                  Interlocked.Increment(ref state.finishedCount);
                  if (state.finishedCount == state.workers.Length && !state.completed)
                  {
                      FileSystemProgressEventArgs progress = new FileSystemProgressEventArgs(null, TransferState.FileCopied, state.bytesTransferred, 0L, state.fileItem);
                      FileSystemProgressEventArgs.RaiseEvent(progress);

                      Exception[] errors = new Exception[state.workers.Length];
                      long total = 0L;
                      // The result is marked as having errors if any worker failed, even when no
                      // worker recorded an exception. The errors array is indexed by worker
                      // position.
                      bool hasErrors = state.failed;
                      for (int i = 0; i < state.workers.Length; i++)
                      {
                          MultiPartDownloadWorker worker = state.workers[i];
                          if (worker.error != null)
                          {
                              errors[i] = worker.error;
                              hasErrors = true;
                          }
                          total += worker.downloaded;
                      }

                      MultiPartDownloadResult result = new MultiPartDownloadResult(total, hasErrors ? errors : null);
                      state.result = result;
                      if (state.completedHandler != null)
                      {
                          state.completedHandler(result);
                      }
                      state.completed = true;
                      state.completedEvent.Set();
                  }
              }
          }
      }

      /// <summary>
      /// This is the per-file action for the multi-file walker: it applies one SftpFileAttributes
      /// to each visited path. Progress is reported with the file-permission transfer states.
      /// </summary>
      private sealed class SetMultipleFilesAttributesControl : FileOperationControl
      {
          SftpFileAttributes attributes;

          public SetMultipleFilesAttributesControl(SftpFileAttributes attributes, bool restoreFileProperties, AsyncOperation operation,
              FileSystem fileSystem, ProgressFileItem fileItem)
              : base(null, null, true, restoreFileProperties,
              operation, fileSystem, fileItem, (TransferConfirmNextActions)0,
              TransferState.SettingFilePermission, TransferState.FilePermissionSet, TransferState.SetFilePermissionFailed,
              TransferConfirmReason.SetFilePermissionsFailed, FileSystemExceptionStatus.CannotSetFilePermissions)
          {
              this.attributes = attributes;
          }

          public override TransferConfirmAction DoTransfer()
          {
              // The base call runs first, then the attributes are sent for the current filePath.
              base.DoTransfer();
              ((Sftp)fileSystem).c_UUW(filePath, attributes, operation);
              return TransferConfirmAction.TransferCompleted;
          }

          internal override string GetErrorMessage()
          {
              return string.Format("Unable to {0} file or directory '{1}'.", "set file attributes", filePath);
          }
      }
  }
}
