/*
 * Describes one remote item of the SCP file system as a fixed snapshot: attributes and last write
 * time are set once in the constructor and never fetched again. The path can be replaced through
 * UpdateFullName, and the size through the internal members. Name is cut out of the full path at
 * an offset that UpdateFullName works out from the owning file system's separators, so the file
 * system must be known before any path is set. Refresh and property copying do nothing, opening
 * streams throws, and symlinks and creation or access times are not tracked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using ComponentPro.IO;

namespace ComponentPro.Net
{
    public class ScpFileInfo : FileInfoBase
    {
        private FileSystem m_FileSystem;
        private string fullName;
        /// <summary>
        /// Index of the separator that comes before the name, or -1 when the path has none. Name
        /// reads from the character after this index.
        /// </summary>
        private int m_NameOffset;
        private readonly FileAttributes attributes;
        internal long Size;
        // The name ScpChannel sets the size by once the server has announced it.
        internal long c_JSB { get { return Size; } set { Size = value; } }
        private readonly DateTime lastWriteTime;

        public ScpFileInfo(FileSystem fileSystem, string path, FileAttributes attrs, long size, DateTime lastWriteTime)
        {
            // This has to come before UpdateFullName, because that call reads DirectorySeparators
            // from m_FileSystem.
            m_FileSystem = fileSystem;
            UpdateFullName(path);
            this.attributes = attrs;
            this.Size = size;
            this.lastWriteTime = lastWriteTime;
        }

        public override string ToString()
        {
            return Name;
        }

        public override string Name
        {
            [DebuggerStepThrough()]
            get
            {
                if (m_NameOffset != -1)
                {
                    return fullName.Substring(m_NameOffset + 1);
                }
                return fullName;
            }
        }

        public override string SymlinkPath
        {
            get
            {
                return null;
            }
        }

        public override string FullName
        {
            [DebuggerStepThrough()]
            get
            {
                return fullName;
            }
        }

        public override void UpdateFullName(string newFullName)
        {
            fullName = newFullName;
            m_NameOffset = fullName.LastIndexOfAny(m_FileSystem.DirectorySeparators);
            // A trailing separator would leave an empty name, so the search moves back to the
            // separator before it. With '/', "/a/b" gives offset 2 and Name "b". For "/a/b/", the
            // first hit is 4, the last character, so the loop walks back to the '/' at 2 and Name
            // becomes "b/", keeping the trailing separator. "abc/" walks down to -1, and Name then
            // returns the whole path.
            if (m_NameOffset == fullName.Length - 1)
            {
                m_NameOffset--;
                while (m_NameOffset >= 0 && !FileSystemPath.IsSeparator(fullName[m_NameOffset], m_FileSystem.DirectorySeparators))
                {
                    m_NameOffset--;
                }
            }
        }

        /// <summary>
        /// Only the last write time is stored, so creation and access times always report
        /// DateTime.MinValue.
        /// </summary>
        public override DateTime CreationTime
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        public override DateTime LastAccessTime
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        public override DateTime LastWriteTime
        {
            [DebuggerStepThrough()]
            get
            {
                return this.lastWriteTime;
            }
        }

        public override FileAttributes Attributes
        {
            [DebuggerStepThrough()]
            get
            {
                return this.attributes;
            }
        }

        public override long Length
        {
            [DebuggerStepThrough()]
            get
            {
                return this.Size;
            }
        }

        /// <summary>
        /// Only the Directory attribute bit decides this, so anything that is not a directory
        /// counts as a file.
        /// </summary>
        public override bool IsFile
        {
            get
            {
                return (Attributes & FileAttributes.Directory) == 0;
            }
        }

        public override bool IsDirectory
        {
            get
            {
                return (Attributes & FileAttributes.Directory) != 0;
            }
        }

        public override bool IsSymlink
        {
            get
            {
                return false;
            }
        }

        public override FileSystem FileSystem
        {
            [DebuggerStepThrough()]
            get
            {
                return m_FileSystem;
            }
            [DebuggerStepThrough()]
            protected internal set
            {
                // A value that is not an Scp makes this cast throw InvalidCastException.
                m_FileSystem = (Scp)value;
            }
        }

        protected internal override void ApplyPropertiesFromSync(FileInfoBase source, AsyncOperation asyncOp)
        {
        }

        /// <summary>
        /// Returns false, since there is nothing to reload, and the stored values stay as they
        /// were.
        /// </summary>
        protected internal override bool RefreshSync(AsyncOperation asyncOp)
        {
            return false;
        }

        /// <summary>
        /// Compares the full paths with ordinal, case-sensitive equality and does not compare the
        /// owning file system. A null argument, or one that is not an ScpFileInfo, gives false.
        /// </summary>
        public override bool IsSameAs(FileInfoBase info)
        {
            ScpFileInfo i = info as ScpFileInfo;

            return i != null && i.fullName == fullName;
        }

        public override Stream OpenRead(FileShare share)
        {
            throw new FileSystemNotSupportedException("OpenRead");
        }

        public override Stream OpenWrite(bool overwrite, FileShare share)
        {
            throw new FileSystemNotSupportedException("OpenWrite");
        }
    }
}
