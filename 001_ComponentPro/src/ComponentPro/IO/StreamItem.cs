/*
 * Presents an arbitrary Stream as a file item, keeping only the stream, the FileSystem given to
 * the constructor, and the stream's length. It reports an existing file that is not a directory or
 * symlink, with a null name and path, zero attributes and DateTime.MinValue timestamps. Opening,
 * copying, creating, deleting and applying properties all throw NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
namespace ComponentPro.IO
{
  public class StreamItem : FileInfoBase
  {
    private FileSystem m_FileSystem;
    private Stream m_Stream;

    /// <summary>
    /// Captured once in the constructor. It is -1 when the stream is null or when reading Length
    /// throws, as it does for streams that cannot seek.
    /// </summary>
    long m_Length;
    public StreamItem(Stream stream, FileSystem fileSystem)
    {
      m_FileSystem = fileSystem;
      m_Stream = stream;
      if (stream != null)
      {
        try
        {
          m_Length = stream.Length;
        }
        catch
        {
          m_Length = -1;
        }
      }
      else
        m_Length = -1;
    }
    public override string ToString()
    {
      return m_Length == -1 ? "Stream File - Unknown length": String.Format("Stream File - {0} byte(s)", m_Length);
    }
    public Stream Stream
    {
      get { return m_Stream; }
    }

    protected internal override void ApplyPropertiesFromSync(FileInfoBase source, AsyncOperation asyncOp)
    {
      throw new NotSupportedException();
    }

    public override FileAttributes Attributes
    {
      get { return 0; }
    }

    public override long CopyTo(FileInfoBase destinationFileInfo, bool overwriteIfExists)
    {
      throw new NotSupportedException();
    }

    public override void Create()
    {
      throw new NotSupportedException();
    }

    public override DateTime CreationTime
    {
      get { return DateTime.MinValue; }
    }

    public override FileSystemTransferStatistics Delete()
    {
      throw new NotSupportedException();
    }

    public override bool Exists
    {
      get { return true; }
    }

    public override FileSystem FileSystem
    {
      get { return m_FileSystem; }
      // The setter ignores the value, so the FileSystem stays the one passed to the constructor.
      protected internal set { }
    }

    public override string FullName
    {
      // A null FullName makes the inherited DirectoryName return null; Exists is overridden to
      // return true without any lookup.
      get { return null; }
    }

    public override bool IsDirectory
    {
      get { return false; }
    }

    public override bool IsFile
    {
      get { return true; }
    }

    public override bool IsSameAs(FileInfoBase target)
    {
      // Returns false even when target is this same instance.
      return false;
    }

    public override bool IsSymlink
    {
      get { return false; }
    }

    public override DateTime LastAccessTime
    {
      get { return DateTime.MinValue; }
    }

    public override DateTime LastWriteTime
    {
      get { return DateTime.MinValue; }
    }

    public override long Length
    {
      get { return m_Length; }
    }

    public override string Name
    {
      get { return null; }
    }

    public override System.IO.Stream OpenRead(FileShare share)
    {
      throw new NotSupportedException();
    }

    public override System.IO.Stream OpenWrite(bool overwrite, FileShare share)
    {
      throw new NotSupportedException();
    }

    public override string SymlinkPath
    {
      get { return null; }
    }

    public override FileInfoBase ParentFolder
    {
      get { return null; }
    }

    /// <summary>
    /// Does nothing, since the item has no path to change.
    /// </summary>
    public override void UpdateFullName(string newFullName)
    {
    }
    protected internal override bool RefreshSync(AsyncOperation asyncOp)
    {
      // There is nothing to reload, so refresh always reports success.
      return true;
    }
  }
}
