/*
 * Keeps a whole file tree in memory as one flat dictionary that maps normalised absolute paths to
 * MemoryFileInfo entries. There is no nesting: a directory's children are found by comparing each
 * entry's parent path with the directory's path. Methods that look up a path string first pass it
 * through GetStandardPath, which resolves it against the current directory (initially "/") and
 * normalises it, so stored keys and lookups agree. Most operations lock the dictionary, and Clone
 * hands the same dictionary to the new instance, so clones share and lock one tree. File content
 * lives in the entries and is reached through their OpenRead and OpenWrite streams, which the copy
 * helpers drive in 16 KB chunks while raising a progress event per chunk.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
namespace ComponentPro.IO
{
  public class MemoryFileSystem : FileSystem
  {
    /// <summary>
    /// Keyed by standardised full path. The root "/" has no entry of its own; DirectoryExistsSync
    /// and ListDirectorySync treat it specially.
    /// </summary>
    private Dictionary<string, MemoryFileInfo> m_Files;
    /// <summary>
    /// Relative paths are resolved against this value in GetStandardPath.
    /// </summary>
    private string m_CurrentDirectory = "/";
    public static MemoryFileSystem Default = new MemoryFileSystem();
    /// <summary>
    /// Created lazily on first access. Because Clone copies m_Files directly, a clone made before
    /// first use gets null and later creates its own separate dictionary.
    /// </summary>
    private Dictionary<string, MemoryFileInfo> Files
    {
      get
      {
        if (m_Files == null)
          m_Files = new Dictionary<string, MemoryFileInfo>();
        return m_Files;
      }
    }
    public override FileChecksumType[] GetSupportedChecksumTypes()
    {
      // Reports the enum's default value plus MD5 and SHA1.
      return new FileChecksumType[]{default(FileChecksumType), FileChecksumType.MD5, FileChecksumType.SHA1};
    }
    /// <summary>
    /// Callers pass a FullName that is already standardised, so the parent is found with
    /// GetDirectoryName alone. A bare root path returns at once because it has no parent to check.
    /// </summary>
    private void CheckParentDirectoryExists(string path)
    {
      if ((path.Length == 1) && (path[0] == DirectorySeparators[0]))
        return; // root path - always exists.
      // Check whether the parent directory exists.
      path = GetDirectoryName(path);
      if (!DirectoryExists(path))
        throw new FileSystemItemNotFoundException(this, path, false); // Directory not found.
    }
    protected internal override void DeleteFileSync(string path, ProgressFileItem item, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      MemoryFileInfo fileInfo;
      lock (Files)
      {
        // A directory at this path is reported as "not found", just like a missing file.
        if (!Files.TryGetValue(path, out fileInfo) || !((MemoryFileInfo)fileInfo).IsFile)
          throw new FileSystemException(String.Format("File '{0}' not found.", path));
        Files.Remove(path);
      }
      // Close runs after the lock is released, so other dictionary operations are not held up
      // while the entry shuts down.
      fileInfo.Close();
    }
    protected internal override bool FileExistsSync(string filePath, AsyncOperation asyncOp)
    {
      filePath = GetStandardPath(filePath);
      MemoryFileInfo fileInfo;
      // Reads the dictionary without taking its lock.
      return Files.TryGetValue(filePath, out fileInfo) && fileInfo.IsFile;
    }

    protected internal override void RenameSync(string path, string newPath, ProgressFileItem item, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      newPath = GetStandardPath(newPath);
      lock (Files)
      {
        MemoryFileInfo fileInfo;
        if (!Files.TryGetValue(path, out fileInfo))
          throw new FileSystemException(String.Format("File '{0}' not found.", path));
        // The entry is moved to its new key first, so a plain file rename ends here.
        fileInfo.UpdateFullName(newPath);
        Files.Remove(path);
        Files[newPath] = fileInfo;
        if (fileInfo.IsDirectory)
        { // Update all the child items.
          // The prefix includes the separator, so renaming "/a" to "/b" turns "/a/x.txt" into
          // "/b/x.txt" but leaves "/ab/y.txt" untouched.
          string pathWithSep = path + "/";
          // A dictionary's keys cannot be changed while it is enumerated, so the rekeyed entries
          // are collected here first.
          var newFiles = new Dictionary<string, MemoryFileInfo>();
          foreach (KeyValuePair<string, MemoryFileInfo> kvp in Files)
          {
            string newKey = kvp.Key;
            if (string.CompareOrdinal(newKey, path) == 0)
            {
              newKey = newPath;
              kvp.Value.UpdateFullName(newKey);
            }
            else if (newKey.StartsWith(pathWithSep, StringComparison.Ordinal))
            {
              newKey = newPath + "/" + newKey.Substring(pathWithSep.Length);
              kvp.Value.UpdateFullName(newKey);
            }
            newFiles[newKey] = kvp.Value;
          }
          // The rekeyed entries go back into the same dictionary, so clones that share it and
          // threads waiting on its lock see the change.
          Files.Clear();
          foreach (KeyValuePair<string, MemoryFileInfo> kvp in newFiles)
            Files.Add(kvp.Key, kvp.Value);
        }
      }
    }
    protected internal override void SetLastWriteTimeSync(string path, DateTime lastWriteTime, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      lock (Files)
      {
        MemoryFileInfo file;
        // Any entry at the path is accepted, whether file or directory; only a missing path
        // throws.
        if (!Files.TryGetValue(path, out file))
          throw new FileSystemException(String.Format("File '{0}' not found.", path));
        file.InternalLastWriteTime = lastWriteTime;
      }
    }

    protected internal override DateTime GetLastWriteTimeSync(string path, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      lock (Files)
      {
        MemoryFileInfo file;
        if (!Files.TryGetValue(path, out file))
          throw new FileSystemException(String.Format("File '{0}' not found.", path));
        return file.LastWriteTime;
      }
    }

    protected internal override long GetFileLengthSync(string filePath, AsyncOperation asyncOp)
    {
      filePath = GetStandardPath(filePath);
      lock (Files)
      {
        MemoryFileInfo file;
        if (!Files.TryGetValue(filePath, out file))
          throw new FileSystemException(String.Format("File '{0}' not found.", filePath));
        return file.Length;
      }
    }
    /// <summary>
    /// For example, with current directory "/home", "docs/a.txt" becomes "/home/docs/a.txt" before
    /// normalisation. Rooted paths skip the combine step.
    /// </summary>
    private string GetStandardPath(string path)
    {
      if (!IsPathRooted(path))
        path = CombinePath(m_CurrentDirectory, path);
      return FileSystemPath.NormalizePath(path, DirectorySeparators, true, OptionValue.Auto, OptionValue.Auto);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public override FileInfoBase CreateFileInfo(string path, string originalPath, bool isFile)
    {
      // Builds a detached entry that is not put into the dictionary. Its length is -1 and its
      // times are DateTime.MinValue. It becomes part of the tree only through AddFile or a write
      // that stores it.
      return new MemoryFileInfo(this, GetStandardPath(path), isFile ? FileAttributes.Normal : FileAttributes.Directory, -1, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
    }
    internal void AddFile(MemoryFileInfo file)
    {
      // The entry's own FullName is corrected to the standard form, so its key and its name match.
      // An existing entry at that path is replaced.
      string path = GetStandardPath(file.FullName);
      if (path != file.FullName)
        file.UpdateFullName(path);
      lock (Files)
      {
        Files[file.FullName] = file;
      }
    }
    protected internal override FileInfoBase CreateFileInfoSync(string path, GetItemInfoParts infoParts, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      lock (Files)
      {
        MemoryFileInfo fileInfo;
        // Returns the stored instance itself, unlike GetItemInfoSync, which returns a clone. When
        // the path is absent, the result is a detached file placeholder.
        if (Files.TryGetValue(path, out fileInfo))
          return fileInfo;
      }
      return CreateFileInfo(path, true);
    }
    protected internal override FileInfoCollection CreateItemCollection()
    {
      return new FileInfoCollection<MemoryFileInfo>();
    }
    /// <summary>
    /// A path that is missing and a path that holds a file throw the same "not found" message.
    /// </summary>
    protected internal override void DeleteDirectorySync(string path, ProgressFileItem item, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      lock (Files)
      {
        MemoryFileInfo dir;
        if (Files.TryGetValue(path, out dir))
        {
          if (dir.IsDirectory)
            Files.Remove(path);
          else
            throw new FileSystemException(String.Format("Directory '{0}' not found.", path));
        }
        else
          throw new FileSystemException(String.Format("Directory '{0}' not found.", path));
      }
    }
    /// <summary>
    /// Writes src to dest in 16 KB chunks. The loop ends on cancellation, on a zero-byte read, or
    /// on a short read. Returns the bytes copied in this call, not counting the offset.
    /// </summary>
    internal static long CopyStreamInternal(ProgressFileItem currentFileProgressItem, Stream src, Stream dest, AsyncOperation asyncOp)
    {
      // Seeks only for a positive offset, so resumed uploads continue where the destination left
      // off.
      if (currentFileProgressItem.DestinationOffset > 0)
        dest.Seek(currentFileProgressItem.DestinationOffset, SeekOrigin.Begin);

      const int transferBufferSize = 16 * 1024; 

      // Declare the buffer we will use the transfer.
      byte[] transferBuffer = new byte[transferBufferSize];
      long totalTransferred = 0;
      while (!currentFileProgressItem.CheckForCancellation())
      {
        // At most Length minus the bytes copied so far is requested. For example, with Length
        // 40000 the reads ask for 16384, 16384 and then 7232. An unknown length (-1) reads whole
        // buffers until the source ends.
        long len = currentFileProgressItem.Length < 0 ? transferBufferSize : Math.Min(currentFileProgressItem.Length - totalTransferred, transferBufferSize);
        int transferred = src.Read(transferBuffer, 0, (int)len);
        if (transferred == 0)
          break;

        dest.Write(transferBuffer, 0, transferred);
        totalTransferred += transferred;

        FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(asyncOp, TransferState.Copying, totalTransferred, transferred, currentFileProgressItem);

        FileSystemProgressEventArgs.RaiseEvent(args);

        // A read shorter than requested is taken as the end of the data. When Length is known and
        // fully copied, the next request is for 0 bytes, Read returns 0 and the loop ends above.
        if (transferred < len)
          break;

      }
      return totalTransferred;
    }
    /// <summary>
    /// Mirrors CopyStreamInternal but seeks the source instead of the destination, and tags
    /// progress as CopyingForComparison when forComparison is set.
    /// </summary>
    internal static long GetStreamInternal(bool forComparison,
      ProgressFileItem currentFileProgressItem, Stream src, Stream dest, AsyncOperation asyncOp)
    {
      if (currentFileProgressItem.SourceOffset > 0)
        src.Seek(currentFileProgressItem.SourceOffset, SeekOrigin.Begin);

      TransferState transferStateType = forComparison ? TransferState.CopyingForComparison : TransferState.Copying;
      long totalTransferred = 0;

      if (currentFileProgressItem.SourceOffset > 0)
        src.Seek(currentFileProgressItem.SourceOffset, SeekOrigin.Begin);
      const int transferBufferSize = 16 * 1024;

      // Declare the buffer we will use the transfer.
      byte[] transferBuffer = new byte[transferBufferSize];
      while (!currentFileProgressItem.CheckForCancellation())
      {
        // The test here is 0 < Length, so a Length of 0 behaves like an unknown length and
        // requests whole 16384-byte buffers.
        long len = 0 < currentFileProgressItem.Length ? Math.Min(currentFileProgressItem.Length - totalTransferred, transferBufferSize) : transferBufferSize;
        int transferred = src.Read(transferBuffer, 0, (int)len);
        if (transferred == 0)
          break;

        dest.Write(transferBuffer, 0, transferred);
        totalTransferred += transferred;

        FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(asyncOp, transferStateType, totalTransferred, transferred, currentFileProgressItem);

        FileSystemProgressEventArgs.RaiseEvent(args);

        if (transferred < len)
          break;
      }

      return totalTransferred;
    }
    protected internal override long TransferDataFromStreamToFileSync(ProgressFileItem currentProgressFileItem, Stream source, AsyncOperation asyncOp)
    {
      // Only MemoryFileInfo destinations are accepted; any other item type throws
      // ArgumentException.
      MemoryFileInfo destFile = currentProgressFileItem.DestinationFileInfo as MemoryFileInfo;
      if (destFile == null)
        throw new ArgumentException(string.Format("{0} is not a memory file.", "Destination file"));

      // If the parent does not exist then exit with an exception.
      CheckParentDirectoryExists(currentProgressFileItem.DestinationFileInfo.FullName);
      // Overwrite is requested only when the offset is 0. Otherwise CopyStreamInternal seeks to
      // DestinationOffset before writing. The stream is disposed once the copy returns.
      using (Stream destStream = destFile.OpenWrite(currentProgressFileItem.DestinationOffset == 0, System.IO.FileShare.Write))
        return CopyStreamInternal(currentProgressFileItem, source, destStream, asyncOp);
    }

    protected internal override long TransferDataFromFileToStreamSync(bool forComparison, ProgressFileItem currentProgressFileItem, Stream destinationStream, AsyncOperation asyncOp)
    {
      MemoryFileInfo destFile = currentProgressFileItem.SourceFileInfo as MemoryFileInfo;
      if (destFile == null)
        throw new ArgumentException(string.Format("{0} is not a memory file.", "Source file"));

      // If the parent does not exist then exit with an exception.
      CheckParentDirectoryExists(currentProgressFileItem.SourceFileInfo.FullName);
      using (Stream srcStream = destFile.OpenRead(System.IO.FileShare.Read))
        return GetStreamInternal(forComparison, currentProgressFileItem, srcStream, destinationStream, asyncOp);
    }
    protected internal override Stream GetStreamForWriting(FileInfoBase file, long offset, AsyncOperation asyncOp)
    {
      // Check whether the parent directory of the remote path exists.
      CheckParentDirectoryExists(file.FullName);
      // The caller owns and must dispose the returned stream.
      var stream = file.OpenWrite(offset == 0, System.IO.FileShare.ReadWrite);
      if (offset > 0)
        stream.Seek(offset, SeekOrigin.Begin);
      return stream;
    }
    protected internal override Stream GetStreamForReading(FileInfoBase file, long offset, AsyncOperation asyncOp)
    {
      // Check whether the parent directory of the remote path exists.
      CheckParentDirectoryExists(file.FullName);
      var stream = file.OpenRead(System.IO.FileShare.ReadWrite);
      if (offset > 0)
        stream.Seek(offset, SeekOrigin.Begin);
      return stream;
    }
    protected internal override FileInfoBase GetItemInfoSync(string path, GetItemInfoParts parts, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      lock (Files)
      {
        MemoryFileInfo file;
        Files.TryGetValue(path, out file);
        // Hands out the entry's Clone() rather than the stored instance, or null when nothing is
        // stored at the path.
        return file == null ? null : file.Clone();
      }
    }
    protected internal override string CreateDirectorySync(string path, ProgressFileItem item, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      lock (Files)
      {
        MemoryFileInfo dir;
        // Returns null when anything, file or directory, already occupies the path. A new
        // directory gets length 0 and the current time for all three timestamps.
        if (Files.TryGetValue(path, out dir))
          return null; // Directory already exists.
        Files[path] = new MemoryFileInfo(this, path, FileAttributes.Directory, 0, DateTime.Now, DateTime.Now, DateTime.Now);
      }
      return path;
    }
    protected internal override FileInfoCollection ListDirectorySync(string path, string basePath, SearchCondition searchCondition, ListDirFlags flags, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      FileInfoBase item = GetItemInfoSync(path, GetItemInfoParts.All, asyncOp);
      // Throws when the path is missing, unless it is the root, or when it names a file.
      if (item == null && (path.Length != 1 || path[0] != '/') || item != null && !item.IsDirectory) // ignore the root path
        throw new FileSystemItemNotFoundException(this, path, false);
      FileInfoCollection<MemoryFileInfo> files = new FileInfoCollection<MemoryFileInfo>();
      int count = 0;
      bool alwaysIncludeDirs = (flags & ListDirFlags.AlwaysIncludeDirs) != 0;
      lock (Files)
      {
        int i = 0;
        foreach (KeyValuePair<string, MemoryFileInfo> kvp in Files)
        {
          // Scans every entry and keeps only the direct children, those whose parent path equals
          // the listed path.
          if (string.CompareOrdinal(GetDirectoryName(kvp.Value.FullName), path) == 0)
          {
            // The count covers all direct children before filtering, and is stored as
            // UnfilteredCount.
            count++;
            FileInfoBase fi = kvp.Value;
            bool isDir = fi.IsDirectory;
            // With AlwaysIncludeDirs set, directories bypass the search condition.
            if (
              (alwaysIncludeDirs && isDir != false) ||
              searchCondition == null || searchCondition.Matches(fi, basePath, false))
            {
              // Files are inserted at i, which advances only after a file, so files come first in
              // dictionary order and directories follow in reverse. For example, file A, dir D1,
              // file B, dir D2 give A, B, D2, D1.
              files.Insert(i, kvp.Value.Clone());
              if (!isDir)
                ++i;
            }
          }
        }
        files.UnfilteredCount = count;
      }
      return files;
    }
    protected internal override bool DirectoryExistsSync(string path, AsyncOperation asyncOp)
    {
      path = GetStandardPath(path);
      // Check whether the file path points to the root folder.
      if ((path.Length == 1) && (path[0] == DirectorySeparators[0]))
        return true;
      lock (Files)
      {
        MemoryFileInfo dir;
        return Files.TryGetValue(path, out dir) && dir.IsDirectory;
      }
    }
    protected internal override string GetCurrentDirectorySync(AsyncOperation asyncOp)
    {
      return m_CurrentDirectory;
    }

    protected internal override void SetCurrentDirectorySync(string path, AsyncOperation asyncOp)
    {
      // The new value is stored without normalisation or an existence check; GetStandardPath
      // normalises later, when it combines paths with it.
      if (IsPathRooted(path))
        m_CurrentDirectory = path;
      else
        m_CurrentDirectory = CombinePath(m_CurrentDirectory, path);
    }

    public override bool IsPathRooted(string path)
    {
      return FileSystemPath.IsPathRooted(path, DirectorySeparators);
    }
    public override char[] DirectorySeparators
    {
      get { return FileSystemPath.DefaultDirectorySeparators; }
    }
    public override char[] InvalidPathChars
    {
      get { return FileSystemPath.InvalidRemotePathChars; }
    }

    protected internal override FileSystem Clone()
    {
      MemoryFileSystem newFfs = new MemoryFileSystem();
      CopyMembersToAnotherSystem(newFfs);
      // The clone shares the same dictionary reference, so both instances see, change and lock one
      // tree.
      newFfs.m_Files = m_Files;
      return newFfs;
    }
    protected internal override void ValidatePath(string path, string paramName)
    {
      FileSystemPath.ValidateRemotePath(path, paramName);
    }
    protected internal override void ValidatePathCanBeEmpty(string path, string paramName)
    {
      FileSystemPath.ValidateRemotePathCanBeEmpty(path, paramName);
    }
    protected internal override CanGetStreamResult CanGetStreamForWriting
    {
      get { return CanGetStreamResult.Yes; }
    }
    protected internal override CanGetStreamResult CanGetStreamForReading
    {
      get { return CanGetStreamResult.Yes; }
    }
    protected internal override Exception ProcessException(Exception x)
    {
      // Exceptions pass through unchanged.
      return x;
    }
    public override string ToString()
    {
      return string.Format("Memory File System: {0}, Thread Id: {1}, Total Items: {2}", UniqueId, ThreadId, Files.Count);
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override FileSystemFeatures FileSystemFeatures
    {
      get
      {
        const FileSystemFeatures features = FileSystemFeatures.ReconnectAfterCancel |
                                            FileSystemFeatures.ListDirectory | FileSystemFeatures.CopyFileFromAnotherFileSystem | FileSystemFeatures.CopyFileToAnotherFileSystem |
                                            FileSystemFeatures.ResumeCopyFrom | FileSystemFeatures.ResumeCopyTo |
                                            FileSystemFeatures.RequirePathNormalization | FileSystemFeatures.MultipleOperationOnSingleInstance | FileSystemFeatures.InMemory |
                                            FileSystemFeatures.SameSystemFileCopy;
        return features;
      }
    }

    protected internal override string GetFileChecksumSync(FileChecksumType type, string path, long offset, long length, System.ComponentModel.AsyncOperation asyncOp)
    {
      // Get the full destination file path.
      path = GetStandardPath(path);
      // Looks the item up through GetItemInfo, so a missing path throws
      // FileSystemItemNotFoundException.
      FileInfoBase sourceFileInfo = GetItemInfo(path);
      if (sourceFileInfo == null)
        throw new FileSystemItemNotFoundException(this, path, true);

      using (Stream stream = sourceFileInfo.OpenRead(System.IO.FileShare.Read))
      { 
        // The stream is positioned at the offset, and CalculateLocalChecksum receives the
        // requested length, so only part of the file can be hashed.
        if (offset > 0)
          stream.Seek(offset, SeekOrigin.Begin);
        return DiskFileSystem.CalculateLocalChecksum(type, stream, length);
      }
    }
  }
}
