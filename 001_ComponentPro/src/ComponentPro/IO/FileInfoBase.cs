/*
 * Describes one item of a FileSystem, either a file or a directory. Concrete subclasses supply its
 * name, path, timestamps, attributes, streams and refresh logic. The non-abstract members send
 * each operation back through the item's own FileSystem property, using FullName as the path:
 * existence checks, deletion, creation, listing, checksums and copies all go to the FileSystem's
 * synchronous methods with a null AsyncOperation. File-only operations check IsFile first and
 * directory-only ones check IsDirectory, throwing InvalidOperationException when the check fails.
 * Many members use FileSystem without a null check, so it must be set before they are called.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace ComponentPro.IO
{
  public abstract class FileInfoBase
  {
    #region General Properties
    public abstract string Name { get; }
    public abstract string SymlinkPath { get; }
    public abstract string FullName { get; }

    /// <summary>
    /// Hidden from editors and property grids. MemoryFileSystem calls it when AddFile normalises a
    /// path and when RenameSync rekeys entries, so FullName must report the new value afterwards.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public abstract void UpdateFullName(string newFullName);
    public abstract DateTime CreationTime { get; }
    public abstract DateTime LastAccessTime { get; }
    public abstract DateTime LastWriteTime { get; }
    public abstract FileAttributes Attributes { get; }
    public abstract long Length { get; }

    public abstract bool IsFile { get; }
    public abstract bool IsDirectory { get; }
    public abstract bool IsSymlink { get; }

    public abstract FileSystem FileSystem { get; protected internal set; }

    /// <summary>
    /// Refresh calls this with a null AsyncOperation and passes its result straight back.
    /// </summary>
    protected internal abstract bool RefreshSync(AsyncOperation asyncOp);
    public abstract bool IsSameAs(FileInfoBase target);
    public abstract Stream OpenRead(FileShare share);
    public abstract Stream OpenWrite(bool overwrite, FileShare share);
    protected internal abstract void ApplyPropertiesFromSync(FileInfoBase source, AsyncOperation asyncOp);
    #endregion

    #region Virtual Methods
    public virtual string DirectoryName
    {
      // Yields null instead of throwing when either FullName or FileSystem is missing, as with a
      // StreamItem, whose FullName is null.
      get { return (FullName != null && FileSystem != null) ? FileSystem.GetDirectoryName(FullName) : null; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public virtual string OriginalPath
    {
      get { return FullName; }
    }
    public virtual bool Matches(SearchCondition conditions)
    {
      // A null condition accepts every item.
      return conditions == null || conditions.Matches(this);
    }
    public virtual bool MatchesOne(SearchCondition[] conditions)
    {
      return SearchCondition.MatchesOneCondition(this, conditions);
    }
    public virtual bool MatchesAll(SearchCondition[] conditions)
    {
      return SearchCondition.MatchesAllConditions(this, conditions);
    }
    public bool Matches(string pattern)
    {
      // This overload always ignores case.
      return NameMatcher.IsMatch(pattern, Name, true);
    }
    public bool Matches(string pattern, bool ignoreCase)
    {
      return NameMatcher.IsMatch(pattern, Name, ignoreCase);
    }
    public virtual bool Exists
    {
      get
      {
        // Anything not flagged as a directory is checked as a file.
        return !IsDirectory ? FileSystem.FileExistsSync(FullName, null) : FileSystem.DirectoryExistsSync(FullName, null);
      }
    }

    public virtual FileSystemTransferStatistics Delete()
    {
      // Only the directory path returns statistics; for a file the result is null, so callers must
      // allow for null.
      if (IsDirectory)
        return FileSystem.DeleteDirectory(FullName, true);
      FileSystem.DeleteFileSync(FullName, null, null);
      return null;
    }
    public virtual void Create()
    {
      // Creating an item that already exists is an error rather than a no-op.
      if (Exists)
        throw new FileSystemItemAlreadyExistsException(this);
      if (IsDirectory)
      {
        FileSystem.CreateDirectorySync(FullName, null, null);
      }
      else
      {
        // Copying an empty stream into the item creates it as a zero-length file. Refresh then
        // reloads its properties; the directory branch does no refresh.
        byte[] buf = new byte[0];
        using (MemoryStream stream = new MemoryStream(buf))
        {
          FileSystem.CopyFrom(stream, this);
        }
        Refresh();
      }
    }
    public bool Refresh()
    {
      return RefreshSync(null);
    }
    public virtual FileInfoBase ParentFolder
    {
      get
      {
        string fullParentPath;
        string parentName;
        FileSystemPath.SplitPath(FullName, FileSystem.DirectorySeparators, out fullParentPath, out parentName);
        // Stops at the top of the tree: an empty parent, or one equal to FullName, gives null
        // instead of an item for itself.
        if (fullParentPath.Length == 0 || fullParentPath == FullName)
          return null;
        return FileSystem.CreateFileInfo(fullParentPath);
      }
    }

    /// <summary>
    /// Returns the live item when one exists at the combined path; otherwise it returns a
    /// placeholder marked as a file. GetChildItem differs only in marking the placeholder as a
    /// directory.
    /// </summary>
    internal FileInfoBase GetChildFile(string relPath)
    {
      string path = FileSystem.CombinePath(FullName, relPath);
      FileInfoBase item = FileSystem.GetItemInfoSync(path, GetItemInfoParts.All, null);
      if (item == null)
        item = FileSystem.CreateFileInfo(path, true);
      return item;
    }
    internal FileInfoBase GetChildItem(string relPath)
    {
      string path = FileSystem.CombinePath(FullName, relPath);
      FileInfoBase item = FileSystem.GetItemInfoSync(path, GetItemInfoParts.All, null);
      if (item == null)
        item = FileSystem.CreateFileInfo(path, false);
      return item;
    }
    #endregion //Virtual Methods

    #region Get Directory Items
    /// <summary>
    /// GetFiles, GetFolders and GetItems differ only in the SearchConditionFileTypes filter they
    /// pass.
    /// </summary>
    public FileInfoCollection GetFiles(bool recursive, SearchCondition searchCondition)
    {
      return FileSystem.GetDirectoryItemsSync(FullName, recursive, SearchConditionFileTypes.File, searchCondition, null, null);
    }

    public FileInfoCollection GetFolders(bool recursive, SearchCondition searchCondition)
    {
      return FileSystem.GetDirectoryItemsSync(FullName, recursive, SearchConditionFileTypes.Directory, searchCondition, null, null);
    }
    public FileInfoCollection GetItems(bool recursive, SearchCondition searchCondition)
    {
      return FileSystem.GetDirectoryItemsSync(FullName, recursive, SearchConditionFileTypes.Any, searchCondition, null, null);
    }
    #endregion

    #region File Transfers
    public virtual long CopyTo(FileInfoBase destinationFileInfo, bool overwriteIfExists)
    {
      if (destinationFileInfo == null)
        throw new ArgumentNullException("destinationFileInfo");
      if (!IsFile)
        throw new InvalidOperationException("The item must be a file.");
      // With overwriting allowed, the destination is not checked here at all.
      if (!overwriteIfExists && destinationFileInfo.Exists)
        throw new FileSystemItemAlreadyExistsException(destinationFileInfo);
      // Builds one ProgressFileItem that pairs this item and its FileSystem with the destination
      // and its FileSystem, then hands it to the static CopyToSync.
      ProgressFileItem fileItem = FileSystemTransferStatistics.CreateTransferItem(null, FileSystem, this, null, null, 0, destinationFileInfo.FileSystem, destinationFileInfo, null, null, 0, -1);
      return ComponentPro.IO.FileSystem.CopyToSync(fileItem, null);
    }
    public virtual long CopyTo(string localDestinationFile, bool overwriteIfExists)
    {
      if (localDestinationFile == null)
        throw new ArgumentNullException("localDestinationFile");
      // The string overload always targets the local disk by wrapping the path in a DiskFileInfo.
      FileInfoBase destinationFileInfo = new DiskFileInfo(localDestinationFile);
      return CopyTo(destinationFileInfo, overwriteIfExists);
    }
    public virtual void ApplyPropertiesFrom(FileInfoBase sourceFile)
    {
      if (sourceFile == null)
        throw new ArgumentNullException("sourceFile");
      ApplyPropertiesFromSync(sourceFile, null);
    }
    public virtual long Read(Stream outputStream)
    {
      if (outputStream == null)
        throw new ArgumentNullException("outputStream");
      if (!IsFile)
        throw new InvalidOperationException("The item must be a file.");
      return FileSystem.CopyToSync(this, null, outputStream, 0, -1, null);
    }
    /// <summary>
    /// Buffers the whole file in memory before returning the bytes, so memory use grows with file
    /// size.
    /// </summary>
    public virtual byte[] Read()
    {
      if (!IsFile)
        throw new InvalidOperationException("The item must be a file.");
      using (MemoryStream stream = new MemoryStream())
      {
        FileSystem.CopyToSync(this, null, stream, 0, -1, null);
        return stream.ToArray();
      }
    }

    public virtual long Write(Stream inputStream)
    {
      if (inputStream == null)
        throw new ArgumentNullException("inputStream");
      if (!IsFile)
        throw new InvalidOperationException("The item must be a file.");

      return ComponentPro.IO.FileSystem.CopyFromStreamSync(inputStream, 0, FileSystem, this, null, 0, -1, null);
    }
    public virtual string GetChecksum(FileChecksumType type)
    {
      if (!IsFile)
        throw new InvalidOperationException("The item must be a file.");
      return FileSystem.GetFileChecksumSync(type, FullName, 0, -1, null);
    }

    /// <summary>
    /// Copies this directory into destinationDirectoryPath on another FileSystem through
    /// TransferFiles. The next overload is the same but always uses a fresh DiskFileSystem as the
    /// destination.
    /// </summary>
    public virtual FileSystemTransferStatistics CopyTo(FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
    {
      if (!IsDirectory)
        throw new InvalidOperationException("The item must be a directory.");

      return ComponentPro.IO.FileSystem.TransferFiles(
        FileSystem, FullName, false, null, destinationFileSystem, destinationDirectoryPath, options);
    }
    public virtual FileSystemTransferStatistics CopyTo(string destinationDirectoryPath, TransferOptions options)
    {
      if (!IsDirectory)
        throw new InvalidOperationException("The item must be a directory.");

      var fs = new DiskFileSystem();
      return ComponentPro.IO.FileSystem.TransferFiles(
        FileSystem, FullName, false, null, fs, destinationDirectoryPath, options);
    }
    #endregion

  }
}
