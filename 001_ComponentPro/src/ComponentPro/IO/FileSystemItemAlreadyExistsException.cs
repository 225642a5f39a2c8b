/*
 * Signals that a file or directory already exists. Whether the item is a file decides both the
 * message text and the status, FileAlreadyExists or DirectoryAlreadyExists.
 */
using ComponentPro;
using System;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace ComponentPro.IO
{
    [Serializable]
    public sealed class FileSystemItemAlreadyExistsException : FileSystemException
    {
        /// <summary>
        /// Records the existing item as the source item; the destination item stays null.
        /// </summary>
        public FileSystemItemAlreadyExistsException(ComponentPro.IO.FileInfoBase item)
          : base(string.Format(item.IsFile ? "File '{0}' already exists." : "Directory '{0}' already exists.", (object) item.FullName), (Exception) null, item.IsFile ? FileSystemExceptionStatus.FileAlreadyExists : FileSystemExceptionStatus.DirectoryAlreadyExists, item, (FileInfoBase) null)
        {
        }

        /// <summary>
        /// Builds the item from the path through the given file system, so fileSystem must not be
        /// null.
        /// </summary>
        public FileSystemItemAlreadyExistsException(ComponentPro.IO.FileSystem fileSystem, string path, bool isFile)
          : base(string.Format(isFile ? "File '{0}' already exists." : "Directory '{0}' already exists.", (object) path), (Exception) null, isFile ? FileSystemExceptionStatus.FileAlreadyExists : FileSystemExceptionStatus.DirectoryAlreadyExists, fileSystem.CreateFileInfo(path, isFile), (FileInfoBase) null)
        {
        }

        private FileSystemItemAlreadyExistsException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
