namespace ComponentPro.Net
{
    using System;
    using ComponentPro.IO;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    ///   Represents a file on an SFTP server.
    /// </summary>
    /// <seealso cref="Sftp"/>
    [Serializable]
    public class SftpFileInfo : FileInfoBase
    {
        #region class CharacterSetBugFix
        
        /// <summary>
        ///   Used internally to work around a WS_FTP SFTPv3-server bug.  In 
        ///   some cases, WS_FTP returns us UTF-8 filenames that contain 
        ///   invalid UTF-8 sequences.
        /// </summary>
        private static string ValidateAndFixUTF8(c_RQC buffer)
        {

            // Attempt to validate and fix the UTF-8.

            uint length = buffer.c_O8C();
            // The raw bytes are checked in place before anything is taken out, so the buffer only
            // advances if the whole name is well-formed.
            byte[] data = buffer.c_Y9();

            int offset = buffer.c_ASB;
            int bytesLeft = buffer.c_KTC;

            int utf8SequenceLength;

            // Lengths above 65535 are rejected before scanning.
            if (length > UInt16.MaxValue)
            {
                throw new InvalidOperationException("Data too long.");
            }

            if (bytesLeft < length)
            {
                throw new InvalidOperationException("Not enough data.");
            }

            for (int i = 0; i < length; i += utf8SequenceLength)
            {
                utf8SequenceLength = 0;

                // Only the lead byte of each sequence is checked: 0–126 take 1 byte, 194–223 take
                // 2, 224–239 take 3, and 240–244 take 4. Any other lead byte stops the workaround
                // with an exception.
                if (data[offset] < 127)
                {
                    utf8SequenceLength = 1;
                }
                else if (data[offset] >= 194 && data[offset] <= 223)
                {
                    utf8SequenceLength = 2;
                }
                else if (data[offset] >= 224 && data[offset] <= 239)
                {
                    utf8SequenceLength = 3;
                }
                else if (data[offset] >= 240 && data[offset] <= 244)
                {
                    utf8SequenceLength = 4;
                }

                // Invalid byte sequence.
                if (utf8SequenceLength == 0 || bytesLeft < utf8SequenceLength)
                {
                    throw new InvalidOperationException("Unable to apply workaround for WS_FTP SFTPv3 bug.");
                }

                // The loop index grows by the sequence length, so a final sequence may run past
                // the declared length. utf8Length below counts the bytes actually scanned.
                offset += utf8SequenceLength;
                bytesLeft -= utf8SequenceLength;
            }

            int utf8Length = offset - buffer.c_ASB;
            // Only the scanned bytes are taken from the buffer. Encoding.UTF8 replaces invalid
            // continuation bytes instead of throwing.
            byte[] validatedBytes = buffer.c_DHD(utf8Length);

            return Encoding.UTF8.GetString(validatedBytes, 0, validatedBytes.Length);
        }
        
        #endregion

        private Sftp _fileSystem;
        private FileAttributes _fileInfoAttributes;
        private string _fullName;
        private int _nameStart;
        private SftpFileAttributes _sftpAttrs;
        private string _rawName;
        internal void FixAttributesForServer(SftpServerBrand serverBrand, bool youveGotWhatItTakes)
        {
            // These server brands, or the caller's own flag, may send modes without type bits.
            // Such items are then treated as regular files.
            if (youveGotWhatItTakes || serverBrand == SftpServerBrand.WeOnlyDo1 || serverBrand == SftpServerBrand.WeOnlyDo2 || serverBrand == SftpServerBrand.CoreFTP || serverBrand == SftpServerBrand.PSFTPd)
            {
                _sftpAttrs.EnsureFileType();
            }
            
            if (serverBrand == SftpServerBrand.WeOnlyDo1 || serverBrand == SftpServerBrand.WeOnlyDo2)
            {
                // Times from these brands are shifted by the local time-zone offset difference.
                _sftpAttrs.AdjustTimeZoneOffset();
            }
        }

        /// <summary>
        ///   Returns the directory listing-formatted version of this item.
        /// </summary>
        /// <param name="now">The current (local) time.</param>
        internal string ToListingLine(DateTime now)
        {
            // A listing line sent by the server is returned as-is. Otherwise a line is built with
            // fixed-width fields.
            if (_rawName != null)
            {
                return _rawName;
            }
            
            StringBuilder builder = new StringBuilder();
            
            switch (FileType)
            {
                case SftpFileType.RegularFile:
                    builder.Append("-rw-------   1 ");
                    break;
                case SftpFileType.Directory:
                    builder.Append("drwx------   2 ");
                    break;
                case SftpFileType.Symlink:
                    builder.Append("lrwx------   1 ");
                    break;
                case SftpFileType.BlockDevice:
                    builder.Append("b---------   1 ");
                    break;
                default:
                    builder.Append("----------   1 ");
                    break;
            }
            
            if (this.Owner != null)
            {
                // Names shorter than 8 characters are padded to 8 so the columns line up. Longer
                // names are not cut.
                builder.Append(Owner.PadRight(8));
            }
            else
            {
                builder.Append("no-user ");
            }
            
            builder.Append(' ');
            
            if (Group != null)
            {
                builder.Append(Group.PadRight(8));
            }
            else
            {
                builder.Append("no-group");
            }
            
            
            builder.Append(' ');
            
            // The size is right-aligned in 9 characters using invariant digits.
            builder.Append(Length.ToString(CultureInfo.InvariantCulture).PadLeft(9));
            builder.Append(' ');
            
            DateTime lastWriteTime = this.LastWriteTime;

            // Include year in date when appropriate            
            if ((now.Year == lastWriteTime.Year) && !(lastWriteTime > now.AddDays(1)))
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, 
                                     "{0:MMM dd HH:mm} ", 
                                     lastWriteTime);
            }
            else
            {
                builder.AppendFormat(CultureInfo.InvariantCulture,
                                     "{0:MMM dd  yyyy} ",
                                     lastWriteTime);
            }
            
            builder.Append(Name);

            return builder.ToString();
        }

        private void Init(Sftp fileSystem, string fullName)
        {
            _fileSystem = fileSystem;

            // The full name must be set before IsDirectory is read, and the attributes must be set
            // before Init is called.
            UpdateFullName(fullName);

            _fileInfoAttributes = FileAttributes.Normal;
            if (IsDirectory)
            {
                _fileInfoAttributes |= FileAttributes.Directory;
            }
        }
        
        /// <summary>
        ///   Constructs an SFTP object from an SFTP response.
        /// </summary>
        /// <param name="fileSystem"> The <see cref="FileSystem"/> this item lives in.</param>
        /// <param name="dirPath"> The parent directory that contains this item, or <see langword="null"/> if there is none.</param>
        /// <param name="buffer"> The response to construct from.</param>
        /// <param name="sftpVersion"> The SFTP version in use.</param>
        /// <param name="fixInvalidUtf8"> Whether the long name may hold invalid UTF-8.</param>
        internal SftpFileInfo(Sftp fileSystem, string dirPath, c_RQC buffer, int sftpVersion, bool fixInvalidUtf8)
        {
            // The field order is filename, then the v3-only long name, then the attribute block.
            // Reading them out of order breaks parsing.
            string fileName = buffer.c_WQC();
            
            // v4 removed the longname.
            if (sftpVersion < 4)
            {
                if (!fixInvalidUtf8)
                {
                    _rawName = buffer.c_WQC();
                }
                else
                {
                    // Work around invalid UTF-8 in WS_FTP's SFTPv3 listings.
                    _rawName = ValidateAndFixUTF8(buffer);
                }
            }
            
            _sftpAttrs = new SftpFileAttributes(buffer, sftpVersion);
            // The name is combined with dirPath only when a parent directory is given.
            Init(fileSystem, (dirPath != null) ? fileSystem.CombinePath(dirPath, fileName) : fileName);
        }
        
        /// <summary>
        ///   Constructs a file using the specified values.
        /// </summary>
        /// <param name="fileSystem"> The <see cref="FileSystem"/> this item lives in.</param>
        /// <param name="fullPath">The full path of this item.</param>
        /// <param name="attrs">File attributes.</param>
        public SftpFileInfo(Sftp fileSystem, string fullPath, SftpFileAttributes attrs)
        {
            _sftpAttrs = attrs;
            Init(fileSystem, fullPath);
        }

        /// <summary>
        ///   Constructs an SFTP object with the specified values.
        /// </summary>
        /// <param name="fileSystem"> The <see cref="FileSystem"/> this item lives in.</param>
        /// <param name="fullName"> The full path of this item.</param>
        /// <param name="size"> The size of this file.</param>
        /// <param name="type"> The type of data contained in this SFTP object.</param>
        /// <param name="accessed"> The last accessed time in Local time.</param>
        /// <param name="modified"> The last modified time in Local time.</param>
        public SftpFileInfo(
            Sftp fileSystem, string fullName, long size,
            SftpFileType type, DateTime accessed, DateTime modified)
            : this(fileSystem, fullName, size, type, accessed, modified, DateTime.MinValue)
        {
        }
        
        /// <summary>
        /// Constructs an SFTP object with the specified values.
        /// </summary>
        /// <param name="fileSystem"> The <see cref="FileSystem"/> this item lives in.</param>
        /// <param name="fullName"> The full path of this item.</param>
        /// <param name="size"> The size of this file.</param>
        /// <param name="type"> The type of data contained in this SFTP object.</param>
        /// <param name="accessed"> The last accessed time in Local time.</param>
        /// <param name="modified"> The last modified time in Local time.</param>
        /// <param name="created"> The created time in Local time.</param>
        public SftpFileInfo(
            Sftp fileSystem, string fullName, long size,
            SftpFileType type, DateTime accessed, DateTime modified,
            DateTime created)

        {
            if (fullName == null)
            {
                throw new ArgumentNullException("fullName");
            }

            if (fullName.Length == 0)
            {
                throw new ArgumentException("Path cannot be empty.", fullName);
            }

            // A size of -1 is allowed. Anything below -1 is rejected.
            if (size < -1)
            {
                throw new ArgumentOutOfRangeException("size", size, "Argument is out of range of valid values.");
            }

            // The type value is ORed straight into the mode bits, so only defined enum values are
            // allowed.
            if (!Enum.IsDefined(typeof(SftpFileType), type))
            {
                throw new ArgumentOutOfRangeException("type", type, "Argument is out of range of valid values.");
            }

            if (accessed != DateTime.MinValue)
            {
                if (accessed.Year < 1970 || accessed.Year > 2099)
                {
                    throw new ArgumentOutOfRangeException("accessed", accessed, string.Format("Argument is out of range of valid values. It must be in a range from {0} to {1}.", "1/1/1970", "12/31/2099"));
                }
            }
            
            if (modified != DateTime.MinValue)
            {
                if (modified.Year < 1970 || modified.Year > 2099)
                {
                    throw new ArgumentOutOfRangeException("modified", modified, string.Format("Argument is out of range of valid values. It must be in a range from {0} to {1}.", "1/1/1970", "12/31/2099"));
                }
            }
            
            if (created != DateTime.MinValue)
            {
                if (created.Year < 1970 || created.Year > 2099)
                {
                    throw new ArgumentOutOfRangeException("created", created,  string.Format("Argument is out of range of valid values. It must be in a range from {0} to {1}.", "1/1/1970", "12/31/2099"));
                }
            }
            
            // rwxrwxrwx
            uint conservativeAttrs = 0x1FF;
            
            // New items get full rwxrwxrwx permission bits together with the file-type bits.
            uint permissions = conservativeAttrs | (uint) type;
            
            _sftpAttrs = new SftpFileAttributes(size, permissions, accessed, modified, created);
            Init(fileSystem, fullName);
        }
        
        /// <summary>
        ///   Updates the <see cref="SftpFileInfo.FullName"/> of the 
        ///   underlying object to the destination of a successful rename or 
        ///   move operation.
        /// </summary>
        /// <param name="newFullName"> The new remote name of this item.</param>
        public override void UpdateFullName(string newFullName)
        {
            _fullName = newFullName;
            // _nameStart is the index of the last separator, or -1 if there is none. Name returns
            // the text after it.
            _nameStart = _fullName.LastIndexOfAny(_fileSystem.DirectorySeparators);
            
            // A trailing separator is skipped, for example "dir/" --> "dir"
            if (_nameStart == _fullName.Length - 1)
            {
                _nameStart -= 1;
                while (_nameStart >= 0 && !FileSystemPath.IsSeparator(_fullName[_nameStart], _fileSystem.DirectorySeparators))
                {
                    _nameStart -= 1;
                }
            }
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "SftpFilInfo is sealed.")]
        public override FileSystem FileSystem
        {
            protected internal set {
                _fileSystem = (Sftp) value;
            }

            get { return _fileSystem; }
        }
        
        
        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="File type"]/*' />
        public SftpFileType FileType
        {
            get
            {
                uint masked = _sftpAttrs.Mode & 0xf000;

                switch (masked)
                {
                    case 0x2000:
                        return SftpFileType.CharacterDevice;
                    case 0x4000:
                        return SftpFileType.Directory;
                    case 0x6000:
                        return SftpFileType.BlockDevice;
                    case 0x8000:
                        return SftpFileType.RegularFile;
                    case 0xa000:
                        return SftpFileType.Symlink;
                    case 0xc000:
                        return SftpFileType.Socket;
                }

                return SftpFileType.Unknown;
            }
        }
        
        /// <inheritdoc />
        public override DateTime CreationTime
        {
            get {
                return _sftpAttrs.HasCreationTime ? _sftpAttrs.Created : DateTime.MinValue;
            }
        }
        
        /// <inheritdoc />
        public override DateTime LastAccessTime
        {
            get {
                return _sftpAttrs.HasLastAccessTime ? _sftpAttrs.LastAccessTime : DateTime.MinValue;
            }
        }
        
        /// <inheritdoc />
        public override DateTime LastWriteTime
        {
            get {
                return _sftpAttrs.HasLastWriteTime ? _sftpAttrs.LastWriteTime : DateTime.MinValue;
            }
        }

        /// <inheritdoc />
        public override FileAttributes Attributes
        {
            get { return _fileInfoAttributes; }
        }
        
        /// <inheritdoc />
        public override string FullName
        {
            get { return _fullName; }
        }

        /// <inheritdoc />
        public override string Name
        {
            get {
                if (_nameStart != -1)
                {
                    return TrimTrailingSeparator(_fullName.Substring(_nameStart + 1));
                }
                return TrimTrailingSeparator(_fullName);
            }
        }

        private string TrimTrailingSeparator(string name)
        {
            if (name.Length > 1 && FileSystemPath.IsSeparator(name[name.Length - 1], _fileSystem.DirectorySeparators))
            {
                return name.Substring(0, name.Length - 1);
            }
            return name;
        }
        
        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="Raw listing"]/*' />
        /// <remarks>
        ///   If the server did not send a directory listing line for this
        ///   item, this property synthesizes a Linux-style one.
        /// </remarks>
        public string RawName
        {
            get
            {
                if (_rawName != null)
                {
                    return _rawName;
                }
                // A line is built on each call, using the current local time.
                return ToListingLine(DateTime.Now);
            }
            internal set
            {   
                _rawName = value;
            }
        }
        
        /// <inheritdoc />
        public override string SymlinkPath
        {
            get { return _fileSystem.GetSymlinkPath(_fullName); }
        }
        
        /// <inheritdoc />
        public override long Length
        {
            get { return _sftpAttrs.Size; }
        }

        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="Owner"]/*' />
        public string Owner
        {
            get { return _sftpAttrs.User; }
        }
        
        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="OwnerId"]/*' />
        public int OwnerId
        {
            get { return _sftpAttrs.UserId; }
        }
        
        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="GroupId"]/*' />
        public int GroupId
        {
            get { return _sftpAttrs.GroupId; }
        }

        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="Group"]/*' />
        public string Group
        {
            get { return _sftpAttrs.Group; }
        }

        /// <summary>
        /// Gets the file's access permissions.
        /// <para>
        /// This property can be used to access SFTP-specific file properties that are unavailable in the standard <see cref="IO.FileAttributes"/> collection.
        /// </para>
        /// </summary>
        public SftpFilePermissions Permissions
        {
            get { return _sftpAttrs.Permissions; }
        }
        
        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="IsDirectory"]/*' />
        public override bool IsDirectory
        {
            get { 
                return (_sftpAttrs.Mode & 0xf000) == 0x4000;
            }
        }

        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="IsFile"]/*' />
        public override bool IsFile
        {
            get {
                uint masked = (_sftpAttrs.Mode & 0xf000);
                // A mode with no type bits counts as a file, in line with EnsureFileType.
                return masked == 0x8000 || masked == 0x0000;
            }
        }

        /// <include file='ComponentPro.Net.SftpFileInfo.XML' path='Docs/class[@name="SftpFileInfo"]/prop[@name="IsSymlink"]/*' />
        public override bool IsSymlink
        {
            get { 
                return (_sftpAttrs.Mode & 0xf000) == 0xA000;
            }
        }

        /// <inheritdoc />
        protected internal override void ApplyPropertiesFromSync(FileInfoBase source, System.ComponentModel.AsyncOperation asyncOp)
        {
            _fileSystem.c_M9W(_fullName, source, asyncOp);
        }

        // Update attributes.

        /// <inheritdoc />
        protected internal override bool RefreshSync(System.ComponentModel.AsyncOperation asyncOp)
        {
            SftpFileInfo updatedItem = (SftpFileInfo) _fileSystem.GetItemInfoSync(_fullName, GetItemInfoParts.All, asyncOp);
            if (updatedItem == null)
            {
                return false;
            }
            // Fields are copied from a new lookup instead of replacing this object, so existing
            // references see the update. _rawName is not refreshed.
            _sftpAttrs = updatedItem._sftpAttrs;
            _fileInfoAttributes = updatedItem._fileInfoAttributes;
            _fullName = updatedItem._fullName;
            _nameStart = updatedItem._nameStart;
            return true;
        }

        /// <inheritdoc />
        public override bool IsSameAs(FileInfoBase info)
        {
            SftpFileInfo sftpInfo = info as SftpFileInfo;
            // Two items match only if they belong to the same Sftp instance (by reference) and
            // have identical full paths.
            return (sftpInfo != null &&
                    ((object) _fileSystem == (object) sftpInfo.FileSystem) &&
                    (sftpInfo._fullName == _fullName));
        }

        // Open streams.

        /// <inheritdoc />
        public override Stream OpenRead(FileShare share)
        {
            return _fileSystem.GetStreamForReading(this, 0L, null);
        }

        /// <inheritdoc />
        public override Stream OpenWrite(bool overwrite, FileShare share)
        {
            if (overwrite)
            {
                return _fileSystem.GetStreamForWriting(this, 0L, null);
            }
            // Without overwrite, writing starts at the cached size, which is the size when this
            // item was read or last refreshed.
            return _fileSystem.GetStreamForWriting(this, _sftpAttrs.Size, null);
        }

        /// <summary>
        /// Pretty-prints the value of this object.
        /// </summary>
        /// <returns>A pretty-printed <see langword="string" /> version of this object.</returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
