namespace ComponentPro.Net
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;


    /// <summary>
    ///   Describes the properties of an SFTP file.
    /// </summary>
    /// <seealso cref="SftpFileInfo"/>
    /// <seealso cref="Sftp"/>
    [Serializable]
    public class SftpFileAttributes
    {
        private uint _lastAccessTime;
        private bool _hasLastAccessTime;
        private uint _createTime;
        private bool _hasCreateTime;
        private c_JVW _flags;
        private uint _groupId;
        private string _groupName;
        private uint _lastModified;
        private bool _hasLastModified;
        private uint _permissions;
        private long _size;
        private uint _userId;
        private string _ownerName;

        /// <summary>
        ///   Initializes a new instance of the <see cref="SftpFileAttributes"/> class.
        /// </summary>
        public SftpFileAttributes()
        {
            // Default values are OK.
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SftpFileAttributes"/> class.
        /// </summary>
        /// <param name="permissions">The Unix-style file permissions.</param>
        internal SftpFileAttributes(uint permissions)
        {
            _permissions = permissions;
        }

        internal SftpFileAttributes(c_RQC buffer, int version)
        {
            uint flags = buffer.c_O8C();
            // Only the flag bits kept by this mask are stored, so the checks below ignore any
            // other bits the server sets.
            _flags = (c_JVW)(flags & 0x800001FF);
            
            // In SFTPv4, the file type is sent separately and
            // has to be turned into a file mode.
            if (version >= 4)
            {
                // The type byte always comes before the size, so it must be read first even when
                // the flags hold nothing else.
                switch (buffer.c_SQC())
                {
                    case 1:
                        _permissions = 0x8000; //S_IFREG;
                        break;
                    case 2:
                        _permissions = 0x4040; //S_IFDIR | S_IXUSR;
                        break;
                    case 3:
                        _permissions = 0xA000; //S_IFLNK;
                        break;
                }
                // Owner read and write bits are added so a v4 item has usable permissions even if
                // the server sends no permissions field.
                _permissions |= (0x180);
            }
            
            if ((_flags & c_JVW.c_KVW) != 0)
            {
                // The fields must be read in this exact order (size, owner, permissions, times,
                // extensions), because each one is present only when its flag is set and nothing
                // marks where it starts.
                _size = buffer.c_PSC();
            }
            
            // V4 uses owner/group names instead of the UID/GID fields.
            if (version >= 4)
            {
                if ((_flags & c_JVW.c_SVW) != 0)
                {
                    // Owner and group names are read as a pair; one flag covers both strings.
                    _ownerName = buffer.c_WQC();
                    _groupName = buffer.c_WQC();
                }
            }
            else
            {
                if ((_flags & c_JVW.c_MVW) != 0)
                {
                    // User and group IDs are read as a pair under one flag.
                    _userId = buffer.c_O8C();
                    _groupId = buffer.c_O8C();
                }
            }
            
            if ((_flags & c_JVW.c_LVW) != 0)
            {
                uint t = buffer.c_O8C();
                // A value with no file-type bits keeps the type already set from the v4 type byte.
                // A value that has type bits replaces it completely.
                if ((t & 0xF000) == 0)
                {
                    // Some servers do not return the file type.
                    _permissions |= t;
                }
                else
                {
                    _permissions = t;
                }
            }
            
            
            // V4 uses 64-bit time values.
            if (version >= 4)
            {
                // Access time
                if ((_flags & c_JVW.c_NVW) != 0)
                {
                    long accessTime = buffer.c_PSC();
                    // The 64-bit seconds value is clamped to 0..uint.MaxValue. For example, -5
                    // becomes 0 and 2^33 becomes 4294967295.
                    _lastAccessTime = (uint)Math.Max(0, Math.Min((long)uint.MaxValue, accessTime));
                    _hasLastAccessTime = true;
                    
                    // attrib-data extension.
                    if ((_flags & c_JVW.c_TVW) != 0)
                    {
                        // The extra field is read and dropped so the following fields stay
                        // aligned.
                        buffer.c_O8C();
                    }
                }
                
                // Create time
                if ((_flags & c_JVW.c_PVW) != 0)
                {
                    long createTime = buffer.c_PSC();
                    // Clamped to the uint range in the same way as the access time.
                    _createTime = (uint)Math.Max(0, Math.Min((long)uint.MaxValue, createTime));
                    _hasCreateTime = true;
                    
                    // attrib-data extension.
                    if ((_flags & c_JVW.c_TVW) != 0)
                    {
                        buffer.c_O8C();
                    }
                }
                
                // Modify time
                if ((_flags & c_JVW.c_QVW) != 0)
                {
                    long modTime = buffer.c_PSC();
                    // Clamped to the uint range in the same way as the access time.
                    _lastModified = (uint)Math.Max(0, Math.Min((long)uint.MaxValue, modTime));
                    _hasLastModified = true;
                    
                    // attrib-data extension.
                    if ((_flags & c_JVW.c_TVW) != 0)
                    {
                        buffer.c_O8C();
                    }
                }
            }
            else
            {
                // ACCESSTIME and MODIFYTIME per SFTPv3.
                if ((_flags & c_JVW.c_NVW) != 0) 
                {
                    // In v3 one flag covers both the access time and the modify time, always in
                    // that order.
                    _lastAccessTime = buffer.c_O8C();
                    _hasLastAccessTime = true;
                    _lastModified = buffer.c_O8C();
                    _hasLastModified = true;
                }
            }
            
            if ((_flags & c_JVW.c_RVW) != 0)
            {
                // This block is read and dropped only to move past it.
                buffer.c_DHD();
            }
            
            if ((_flags & c_JVW.c_UVW) != 0)
            {
                // extensions
                uint extendedCount = buffer.c_O8C();
                // Each extension is a name/data pair. Both are read and dropped so the buffer ends
                // up after this attribute block.
                for (int i = 0; i < extendedCount; i++)
                {
                    buffer.c_DHD();
                    buffer.c_DHD();
                }
            }
        }
        
        /// <summary>
        /// A DateTime.MinValue argument means the time is unknown. Its has-flag stays false and its
        /// timestamp stays 0.
        /// </summary>
        internal SftpFileAttributes(long size, uint permissions, DateTime lastAccessTime, DateTime lastModified, DateTime createdTime)
        {
            _size = size;
            _permissions = permissions;
            
            if (lastAccessTime != DateTime.MinValue)
            {
                _lastAccessTime = ToUnixTimeStamp(lastAccessTime);
                _hasLastAccessTime = true;
            }
            
            if (lastModified != DateTime.MinValue)
            {
                _lastModified = ToUnixTimeStamp(lastModified);
                _hasLastModified = true;
            }
            
            if (createdTime != DateTime.MinValue)
            {
                _createTime = ToUnixTimeStamp(createdTime);
                _hasCreateTime = true;
            }
        }

        /// <summary>
        ///   Converts the specified <see cref="DateTime"/> value to a Unix time-stamp format.
        /// </summary>
        /// <param name="dt">DateTime value you wish to convert.</param>
        /// <returns>A Unix time-stamp representation of the specified <see cref="DateTime"/> value.</returns>
        private static uint ToUnixTimeStamp(DateTime dt)
        {
            // Dates before 1970 map to 0 rather than a negative count, which would wrap in uint.
            if (dt.Year < 1970)
            {
                return 0;
            }
            TimeSpan ts = (dt.ToUniversalTime() - new DateTime(1970, 1, 1));
            // Clamped to the uint range before the cast, so dates after 2106 saturate at
            // uint.MaxValue instead of wrapping.
            uint timeStamp = (uint)(Math.Max(0, Math.Min(ts.TotalSeconds, uint.MaxValue)));
            return timeStamp;
        }
        
        /// <summary>
        ///   Shifts the timestamps by the difference between the current
        ///   local time offset and the offset at the stored time.
        /// </summary>
        internal void AdjustTimeZoneOffset()
        {
            {
                // The stored seconds are moved by the difference between the current UTC offset
                // and the offset at that moment. For example, if the current offset is +2h and it
                // was +1h then, 3600 seconds are added.
                DateTime time = this.LastWriteTime;
                DateTime now = DateTime.Now;
                TimeSpan span = now - now.ToUniversalTime() - (time - time.ToUniversalTime());
                // The sum is cast back to uint unchecked, so a result outside the uint range
                // wraps.
                _lastModified = (uint)(_lastModified + (long)span.TotalSeconds);
            }
            {
                DateTime time = this.LastAccessTime;
                DateTime now = DateTime.Now;
                TimeSpan span = now - now.ToUniversalTime() - (time - time.ToUniversalTime());
                _lastAccessTime = (uint)(_lastAccessTime + (long)span.TotalSeconds);
            }
        }

        /// <summary>
        ///   Marks an item without a file type as a regular file.
        /// </summary>
        internal void EnsureFileType()
        {
            // The mode is marked as a regular file only when the server sent no file-type bits. A
            // known type is never overwritten.
            if ((_permissions & 0xF000) == 0)
            {
                _permissions |= 0x8000;
            }
        }

        /// <summary>
        ///   Specifies user and group IDs for the file.
        /// </summary>
        /// <param name="userId">An ID of the file owner.</param>
        /// <param name="groupId">An ID of the file group.</param>
        public void SetUserAndGroup(int userId, int groupId)
        {
            // Negative IDs are rejected so the unchecked casts below always keep the value
            // unchanged.
            if (userId < 0)
            {
                throw new ArgumentOutOfRangeException("userId", userId, "Argument is out of range of valid values.");
            }

            if (groupId < 0)
            {
                throw new ArgumentOutOfRangeException("groupId", groupId, "Argument is out of range of valid values.");
            }

            _userId = unchecked((uint)userId);
            _groupId = unchecked((uint)groupId);
            // Setting this flag makes c_CHA send the IDs. In v4 they are sent as decimal name
            // strings.
            _flags |= c_JVW.c_MVW;
        }

        /// <summary>
        ///   Specifies user and group names.
        /// </summary>
        /// <param name="user">The file owner.</param>
        /// <param name="group">The file group.</param>
        public void SetUserAndGroup(string user, string group)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            _ownerName = user;
            _groupName = group;
            // Setting this flag makes c_CHA send the names in v4. The v3 branch of WriteTo does
            // not send them.
            _flags |= c_JVW.c_SVW;
        }
        
        private static DateTime UnixTimeStampToDateTime(uint unixTimeStamp)
        {
            // Leap seconds are not taken into account.
            const uint secondsInDay = 24 * 60 * 60;
            // The value is split into whole days and leftover seconds, so each part fits in an
            // int. For example, 90061 gives 1 day and 3661 seconds.
            int days = (int)(unixTimeStamp / secondsInDay);
            int seconds = (int)(unixTimeStamp % secondsInDay);
            DateTime d = new DateTime(1970, 1, 1);
            d = d.AddDays(days);
            d = d.AddSeconds(seconds);
            // The stored value is UTC seconds; the getters return local time.
            return d.ToLocalTime();
        }

        /// <summary>
        ///   Writes the file attributes to a buffer suitable for sending
        ///   to an SFTP server.
        /// </summary>
        internal void c_CHA(c_K8C buffer, c_GWW versionInfo)
        {
            int version = versionInfo.c_AB;
            
            // A local copy is changed so the stored flags stay in their v3 form for later writes.
            c_JVW flags = _flags;

            if (version >= 4)
            {
                // The v3 access/modify time is sent as access and modify time.
                if ((flags & c_JVW.c_NVW) != 0)
                {
                    // In v4 the v3 access+modify flag becomes a separate modify flag. The access
                    // flag is set again below unless the server brand is WsFtp.
                    flags &= ~c_JVW.c_NVW;
                    flags |= c_JVW.c_QVW;

                    // WS_FTP does not get the access time.
                    if (versionInfo.c_PYW != SftpServerBrand.WsFtp)
                    {
                        flags |= c_JVW.c_NVW;
                    }
                }
                
                // Owner/GroupName flags enabled if UserID/GroupID flags
                // were originally turned on.
                if ((flags & c_JVW.c_MVW) != 0)
                { 
                    // In v4 the ID flag is replaced by the name flag. Without stored names, the
                    // IDs are sent as decimal strings.
                    flags &= ~c_JVW.c_MVW;
                    flags |= c_JVW.c_SVW;
                }
            }
            else
            {
                // v3 attribute blocks have no create time.
                flags &= ~c_JVW.c_PVW;
            }
            
            
            // Only the bits kept by this mask go on the wire. The field order below must match the
            // order used when reading.
            c_QQC.c_CHA(buffer, (uint) flags & 0xBF);
            
            if (version >= 4)
            {
                // The mode's file-type bits are mapped to the v4 type byte. Any other type is sent
                // as the default value.
                SftpFileType displayedType = (SftpFileType)(_permissions & 0xf000);
                c_EYW remoteType;
                switch (displayedType)
                {
                    case SftpFileType.Symlink:
                        remoteType = c_EYW.c_HYW;
                        break;
                    case SftpFileType.RegularFile:
                        remoteType = c_EYW.c_FYW;
                        break;
                    case SftpFileType.Directory:
                        remoteType = c_EYW.c_GYW;
                        break;
                    default:
                        remoteType = c_EYW.c_KYW;
                        break;
                }
                
                c_QQC.c_CHA(buffer, (byte)remoteType);               
            }
            
            if ((flags & c_JVW.c_KVW) != 0)
            {
                c_QQC.c_CHA(buffer, _size);
            }

            if (version >= 4)
            {
                if ((flags & c_JVW.c_SVW) != 0)
                {
                    if (_ownerName != null)
                    {
                        c_QQC.c_CHA(buffer, _ownerName);
                    }
                    else
                    {
                        // The numeric ID is written as text for servers that expect v4 names.
                        c_QQC.c_CHA(buffer, _userId.ToString());
                    }
                    
                    if (_groupName != null)
                    {
                        c_QQC.c_CHA(buffer, _groupName);
                    }
                    else
                    {
                        c_QQC.c_CHA(buffer, _groupId.ToString());
                    }
                }
            }
            else
            {
                if ((flags & c_JVW.c_MVW) != 0)
                {
                    c_QQC.c_CHA(buffer, _userId);
                    c_QQC.c_CHA(buffer, _groupId);
                }
            }

            if ((flags & c_JVW.c_LVW) != 0)
            {
                c_QQC.c_CHA(buffer, _permissions);
            }

            if (version >= 4)
            {
                if ((flags & c_JVW.c_NVW) != 0)
                {
                    // v4 times go on the wire as 64-bit values, widened from the stored uint.
                    c_QQC.c_CHA(buffer, (long)_lastAccessTime);
                }
                
                if ((flags & c_JVW.c_PVW) != 0)
                {
                    c_QQC.c_CHA(buffer, (long)_createTime);
                }
                
                if ((flags & c_JVW.c_QVW) != 0)
                {
                    c_QQC.c_CHA(buffer, (long)_lastModified);
                }
            }
            else
            {
                if ((flags & c_JVW.c_NVW) != 0)
                {
                    // In v3 the access time and modify time are written together under one flag,
                    // in that order.
                    c_QQC.c_CHA(buffer, _lastAccessTime);
                    c_QQC.c_CHA(buffer, _lastModified);
                }
            }
        }
        
        internal DateTime LastAccessTime
        {
            get { return UnixTimeStampToDateTime(_lastAccessTime); }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="DateTime"/> when the current file was created.
        /// </summary>
        public DateTime Created
        {
            get { return UnixTimeStampToDateTime(_createTime); }
            set {
                // The value is converted to UTC before the range check. Values outside 1970–2099
                // throw.
                value = value.ToUniversalTime();
                if (value.Year < 1970 || value.Year > 2099)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Index is out of the bounds of an array.");
                }
                
                _createTime = ToUnixTimeStamp(value);
                _hasCreateTime = true;
                
                // Setting this flag makes WriteTo include the create time, but only for v4
                // servers.
                _flags |= c_JVW.c_PVW;
            }
        }
        
        internal c_JVW Flags
        {
            get { return _flags; }
        }
        
        /// <summary>
        /// Returns the file group.
        /// </summary>
        public string Group
        {
            get { return _groupName; }
        }
        
        /// <summary>
        /// Returns the file group's ID.
        /// </summary>
        public int GroupId
        {
            get { return unchecked((int)_groupId); }
        }

        internal bool HasLastAccessTime
        {
            get { return _hasLastAccessTime; }
        }

        internal bool HasCreationTime
        {
            get { return _hasCreateTime; }
        }
        
        internal bool HasLastWriteTime
        {
            get { return _hasLastModified; }         
        }

        /// <summary>
        /// Gets or sets the <see cref="DateTime"/> when the current file was last written.
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return UnixTimeStampToDateTime(_lastModified); }

            set {
                // Converted to UTC before the year range check.
                value = value.ToUniversalTime();
                if (value.Year < 1970 || value.Year > 2099)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Index is out of the bounds of an array.");
                }

                _lastModified = ToUnixTimeStamp(value);
                _hasLastModified = true;
                
                // The access time is set to the same value because in v3 one flag covers both
                // times.
                _lastAccessTime = ToUnixTimeStamp(value);
                _hasLastAccessTime = true;
                
                _flags |= c_JVW.c_NVW;
            }
        }

        /// <summary>
        /// Gets or sets the file permissions.
        /// <para>
        /// This property can be used to access SFTP-specific file properties that are unavailable in the standard <see cref="IO.FileAttributes"/> collection.
        /// </para>
        /// </summary>
        public SftpFilePermissions Permissions
        {
            // Only the low 12 permission bits are returned. The setter replaces the whole mode,
            // including the type bits.
            get { return (SftpFilePermissions) (_permissions & 0xFFF); }
            set {
                _permissions = (uint) value;
                // Setting this flag makes c_CHA send the full mode value.
                _flags |= c_JVW.c_LVW;
            }
        }
        
        internal uint Mode
        {
            get { return _permissions; }
            set { _permissions = value; }
        }
        
        internal long Size
        {
            get { return _size; }
            
            set {
                _size = value;
                // Setting this flag makes c_CHA send the size, for example when truncating
                // through SetLength.
                _flags |= c_JVW.c_KVW;
            }
        }

        /// <summary>
        /// Returns the file owner.
        /// </summary>
        public string User
        {
            get { return _ownerName; }
        }
        
        /// <summary>
        /// Returns the file owner's ID.
        /// </summary>
        public int UserId
        {
            get { return unchecked((int)_userId); }
        }
    }   
}
