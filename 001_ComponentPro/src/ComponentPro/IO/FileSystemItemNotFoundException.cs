/*
 * Signals that a file or directory could not be found. Every constructor sets the status
 * FileOrDirectoryNotFound, while the message wording depends on whether the item is known to be a
 * file, a directory, or neither.
 */
using ComponentPro;
using System;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace ComponentPro.IO
{
    [Serializable]
    public class FileSystemItemNotFoundException : FileSystemException
    {
        public FileSystemItemNotFoundException(ComponentPro.IO.FileInfoBase item)
          : base(string.Format(item.IsFile ? "File '{0}' not found." : "Directory '{0}' not found.", (object) item.FullName), (Exception) null, FileSystemExceptionStatus.FileOrDirectoryNotFound, item, (FileInfoBase) null)
        {
        }

        /// <summary>
        /// isFile only selects the message and the kind of item created from the path; the status
        /// is the same either way.
        /// </summary>
        public FileSystemItemNotFoundException(ComponentPro.IO.FileSystem fileSystem, string path, bool isFile)
          : base(string.Format(isFile ? "File '{0}' not found." : "Directory '{0}' not found.", (object) path), (Exception) null, FileSystemExceptionStatus.FileOrDirectoryNotFound, fileSystem.CreateFileInfo(path, isFile), (FileInfoBase) null)
        {
        }

        public FileSystemItemNotFoundException(string path)
          : base(string.Format("File or directory '{0}' not found.", (object) path), FileSystemExceptionStatus.FileOrDirectoryNotFound)
        {
        }

        protected FileSystemItemNotFoundException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
