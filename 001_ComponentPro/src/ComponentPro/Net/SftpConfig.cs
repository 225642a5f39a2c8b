/*
 * Holds SFTP session settings. Several boolean options are packed as bits in one integer, and the
 * rest are plain fields or auto-properties. Some bits mean "feature off", so their public
 * properties invert the value; since the integer starts at zero, those features default to on.
 * Transfer block counts and sizes are clamped in their setters and never leave their ranges.
 * GetSshOptions turns the SSH-related settings into an SshOptions value, and Clone makes a
 * field-by-field copy.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class SftpConfig : SecureShellConfig
    {
        /// <summary>
        /// 28 &lt;&lt; 10 is 28 × 1024 = 28672 bytes, which is the same as SB_SEND_BUFFER_DEFAULT
        /// and SB_RECV_BUFFER_DEFAULT.
        /// </summary>
        private int m_UploadBlocks = 8;
        private int m_UploadBlockSize = 28 << 10;
        private int m_DownloadBlocks = 16;
        private int m_DownloadBlockSize = 28 << 10;

        /// <summary>
        /// Bit masks inside sbOptions, each a distinct power of two, so they can be set and cleared
        /// one at a time.
        /// </summary>
        const int SB_NOSFTP4 = 1;
        const int SB_NOCON = 2;
        const int SB_NOSTRICT = 4;
        const int SB_CLOSE_POSTPONE = 16;
        const int SB_NOABORT = 64;
        const int SB_SIGNATURE_PAD = 32;
        const int SB_FIXRLPTH = 8;
        const int SB_NOPASSG1 = 256;
        const int SB_LOG_SUMS = 128;
        /// <summary>
        /// This is a count limit used only to clamp UploadBlocks and DownloadBlocks, not a bit in
        /// sbOptions, even though it has the same value as SB_NOABORT.
        /// </summary>
        const int SB_BLOCK_COUNT_MAX = 64;

        /// <summary>
        /// 4 &lt;&lt; 10 = 4096 and 12 &lt;&lt; 12 = 49152 are the inclusive bounds that the
        /// block-size setters clamp to.
        /// </summary>
        const int SB_BLOCK_SIZE_MIN = 4 << 10;
        const int SB_BLOCK_SIZE_MAX = 12 << 12;
        const int SB_SEND_BUFFER_DEFAULT = 28 * 1024;
        const int SB_RECV_BUFFER_DEFAULT = 28 * 1024;
        const int SB_SEND_COUNT_DEFAULT = 8;
        const int SB_RECV_COUNT_DEFAULT = 16;


        /// <summary>
        /// Bit set made of the SB_ masks. Zero means all "NO" bits are clear, so EnableSftp4,
        /// FixWsRealPath and EnableSimultaneousTransferBlocks start out true and the other
        /// bit-backed options start out false.
        /// </summary>
        int sbOptions;
        bool waitWelcome;
        bool passwordAuthFirst;
        bool enablePosixRename;
        bool allowHighSpeedNetworkOptimization;
        bool disablePipelinedTransfer;
        bool optimizeForSmallFiles;
        bool uploadFileInAsciiMode;

        bool downloadFileInReadWriteMode;

        /// <summary>
        /// Sets or clears the given mask and leaves the other bits alone. For example, with
        /// sbOptions = 6, ModifySbOptions(SB_NOCON, false) gives 6 &amp; ~2 = 4.
        /// </summary>
        void ModifySbOptions(int option, bool on)
        {
            if (on)
                sbOptions |= option;
            else
                sbOptions &= ~option;
        }

        /// <summary>
        /// Mixes two sources: waitWelcome and passwordAuthFirst are plain fields, while
        /// PostponeClose and ChangeSignatureAlgorithm are read from bits in sbOptions. Each true
        /// setting adds its SshOptions flag, and with none set the result is SshOptions.None.
        /// </summary>
        internal SshOptions GetSshOptions()
        {
            SshOptions options = SshOptions.None;
            if (waitWelcome)
                options |= SshOptions.WaitForServerWelcomeMessage;
            if (passwordAuthFirst)
                options |= SshOptions.TryPasswordFirst;
            if (PostponeClose)
                options |= SshOptions.PostponeChannelClose;
            if (ChangeSignatureAlgorithm)
                options |= SshOptions.EnableSignaturePadding;

            return options;
        }

        /// <summary>
        /// The bit records that SFTP 4 is off, so getter and setter both invert it.
        /// </summary>
        [DefaultValue(true)]
        [Description("Indicates whether to enable SFTP version 4 features.")]
        public bool EnableSftp4
        {
            get
            {
                return (sbOptions & SB_NOSFTP4) == 0;
            }
            set
            {
                ModifySbOptions(SB_NOSFTP4, !value);
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to postpone channel close.")]
        internal bool PostponeClose
        {
            get
            {
                return (sbOptions & SB_CLOSE_POSTPONE) != 0;
            }

            set
            {
                ModifySbOptions(SB_CLOSE_POSTPONE, value);
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to enable signature padding.")]
        internal bool ChangeSignatureAlgorithm
        {
            get
            {
                return (sbOptions & SB_SIGNATURE_PAD) != 0;
            }

            set
            {
                ModifySbOptions(SB_SIGNATURE_PAD, value);
            }
        }

        /// <summary>
        /// Stored in the SB_NOPASSG1 bit and not inverted.
        /// </summary>
        [Description("Indicates whether to revert arguments in FXP_SYMLINK command - create symlink command.")]
        [DefaultValue(false)]
        public bool RevertSymlinkArguments
        {
            get
            {
                return (sbOptions & SB_NOPASSG1) != 0;
            }
            set
            {
                ModifySbOptions(SB_NOPASSG1, value);
            }
        }

        /// <summary>
        /// Stored inverted in the SB_NOABORT bit, so true clears the bit.
        /// </summary>
        [DefaultValue(true)]
        [Description("Indicates whether to apply real path workaround for WSFTP.")]
        public bool FixWsRealPath
        {
            get
            {
                return (sbOptions & SB_NOABORT) == 0;
            }
            set
            {
                ModifySbOptions(SB_NOABORT, !value);
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to log checksum.")]
        public bool LogChecksums
        {
            get
            {
                return (sbOptions & SB_LOG_SUMS) != 0;
            }

            set
            {
                ModifySbOptions(SB_LOG_SUMS, value);
            }
        }

        /// <summary>
        /// Stored inverted in SB_NOCON, so turning the queue off sets the bit.
        /// </summary>
        [DefaultValue(true)]
        [Description("Indicates whether to enable transfer queue.")]
        public bool EnableSimultaneousTransferBlocks
        {
            get
            {
                return (sbOptions & SB_NOCON) == 0;
            }
            set
            {
                ModifySbOptions(SB_NOCON, !value);
            }
        }

        [DefaultValue(SB_SEND_COUNT_DEFAULT)]
        [Description("Specifies the number of concurrent buffers used while uploading data. Use this property and the UploadBlockSize property properly will speed up uploading files.")]
        public int UploadBlocks
        {
            get
            {
                return this.m_UploadBlocks;
            }
            set
            {
                // Clamped to 0..SB_BLOCK_COUNT_MAX: -5 becomes 0 and 100 becomes 64.
                this.m_UploadBlocks = Math.Min(Math.Max(0, value), SB_BLOCK_COUNT_MAX);
            }
        }

        [DefaultValue(SB_RECV_BUFFER_DEFAULT)]
        [Description("Specifies the upload buffer size, in bytes (from 4096 to 49152). Use this property and the UploadBlocks property properly will speed up uploading files.")]
        public int UploadBlockSize
        {
            get
            {
                return this.m_UploadBlockSize;
            }
            set
            {
                // Clamped to 4096..49152: 1000 becomes 4096, 100000 becomes 49152, and 28672 is
                // kept.
                this.m_UploadBlockSize = Math.Min(Math.Max(SB_BLOCK_SIZE_MIN, value), SB_BLOCK_SIZE_MAX);
            }
        }

        [DefaultValue(SB_RECV_COUNT_DEFAULT)]
        [Description("Specifies the number of concurrent buffers used while download data. Use this property and the DownloadBlockSize property properly will speed up downloading files.")]
        public int DownloadBlocks
        {
            get
            {
                return this.m_DownloadBlocks;
            }
            set
            {
                // Same 0..64 clamp as UploadBlocks.
                this.m_DownloadBlocks = Math.Min(Math.Max(0, value), SB_BLOCK_COUNT_MAX);
            }
        }

        [DefaultValue(SB_RECV_BUFFER_DEFAULT)]
        [Description("Specifies the download buffer size, in bytes (from 4096 to 49152).")]
        public int DownloadBlockSize
        {
            get
            {
                return this.m_DownloadBlockSize;
            }
            set
            {
                // Same 4096..49152 clamp as UploadBlockSize.
                this.m_DownloadBlockSize = Math.Min(Math.Max(SB_BLOCK_SIZE_MIN, value), SB_BLOCK_SIZE_MAX);
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to larger buffers for high-speed network connection. Setting this property to true may improve the transfer speed.")]
        public bool HighSpeedNetworkOptimization
        {
            // A plain field that is separate from sbOptions and from the block settings.
            get
            {
                return allowHighSpeedNetworkOptimization;
            }
            set
            {
                allowHighSpeedNetworkOptimization = value;
            }
        }

        internal bool DisablePipelinedTransfer
        {
            get
            {
                return disablePipelinedTransfer;
            }
            set
            {
                disablePipelinedTransfer = value;
            }
        }

        [Description("Indicates whether to treat filesystem items with unknown type as files.")]
        [DefaultValue(false)]
        public bool TreatUnknownItemsAsFiles
        {
            // Stored in the SB_NOSTRICT bit and not inverted.
            get
            {
                return (sbOptions & SB_NOSTRICT) != 0;
            }
            set
            {
                ModifySbOptions(SB_NOSTRICT, value);
            }
        }

        [Description("Indicates whether to enable broken path workaround.")]
        [DefaultValue(false)]
        public bool FixBrokenRealPath
        {
            get
            {
                // Stored in the SB_FIXRLPTH bit and not inverted.
                return (sbOptions & SB_FIXRLPTH) != 0;
            }
            set
            {
                ModifySbOptions(SB_FIXRLPTH, value);
            }
        }

        [Description("Indicates whether to wait for the server SSH protocol welcome message before sending the a reply.")]
        [DefaultValue(false)]
        public bool WaitForServerWelcomeMessage
        {
            get
            {
                return waitWelcome;
            }
            set
            {
                waitWelcome = value;
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to try password authentication first when using both password and private key authentication method.")]
        public bool PasswordAuthenticationFirst
        {
            get
            {
                return passwordAuthFirst;
            }
            set
            {
                passwordAuthFirst = value;
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to use POSIX rename, if available, instead of standard SFTP rename.")]
        public bool EnablePosixRename
        {
            get
            {
                return enablePosixRename;
            }
            set
            {
                enablePosixRename = value;
            }
        }

        internal bool OptimizeForSmallFiles
        {
            get
            {
                return optimizeForSmallFiles;
            }
            set
            {
                optimizeForSmallFiles = value;
            }
        }

        internal bool UploadFileInAsciiMode
        {
            get
            {
                return uploadFileInAsciiMode;
            }
            set
            {
                uploadFileInAsciiMode = value;
            }
        }

        [DefaultValue(false)]
        [Description("Indicates whether to open file for downloading in read-write mode instead of read-only mode. The default value is false.")]
        public bool DownloadInReadWriteMode
        {
            get
            {
                return downloadFileInReadWriteMode;
            }
            set
            {
                downloadFileInReadWriteMode = value;
            }
        }

        // Set to skip the open-as-directory check that stands in for a failed stat on some servers.
        internal bool c_D3W { get; set; }

        // Set when an upload from offset 0 must not truncate the remote file first.
        public bool UseSeekableInStream { get; set; }

        // Set to upload in fixed 4096-byte blocks.
        public bool DisableCompression { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field declared in this class is an int or a
        /// bool, so the copy's settings are independent, but any reference-typed fields inherited
        /// from SecureShellConfig would be shared by both objects.
        /// </summary>
        public SftpConfig Clone()
        {
            return (SftpConfig)this.MemberwiseClone();
        }
    }
}
