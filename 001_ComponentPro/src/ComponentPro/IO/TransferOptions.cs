namespace ComponentPro.IO
{
    /// <summary>
    /// Options of a transfer of files between two file systems.
    /// </summary>
    public class TransferOptions : MultiFileOperationOptions
    {
        /// <summary>
        /// Set when source and destination are the same file system instance and MoveFiles is
        /// set.
        /// </summary>
        internal bool moveOperation;
        /// <summary>
        /// Set when a move could be done by renaming the whole source directory.
        /// </summary>
        internal bool wasPartialRenameAttempted;
        /// <summary>
        /// Set when the items go straight into the destination directory, without a folder of
        /// their own.
        /// </summary>
        internal bool stripDestinationDirectoryPath;

        public TransferOptions()
            : this(null, FileOverwriteMode.Overwrite)
        {
        }

        public TransferOptions(SearchCondition searchCondition, FileOverwriteMode fileOverwriteMode)
            : this(true, true, OptionValue.Auto, searchCondition, fileOverwriteMode, SymlinksResolveAction.Skip)
        {
        }

        public TransferOptions(bool buildTree, bool recursive, OptionValue createEmptyDirectories, SearchCondition searchCondition,
            FileOverwriteMode fileOverwriteMode, SymlinksResolveAction symlinksResolveAction)
            : base(buildTree, recursive, searchCondition, symlinksResolveAction)
        {
            CreateEmptyDirectories = createEmptyDirectories;
            FileOverwriteMode = fileOverwriteMode;
        }

        /// <summary>
        /// The masks taken from the end of the source path go into the search condition; this is
        /// that same field.
        /// </summary>
        internal ref SearchCondition searchPatterns
        {
            get { return ref searchCondition; }
        }

        /// <summary>
        /// Gets or sets what is done when a file exists at the destination.
        /// </summary>
        public FileOverwriteMode FileOverwriteMode { get; set; }

        /// <summary>
        /// Gets or sets whether empty directories are created at the destination.
        /// </summary>
        public OptionValue CreateEmptyDirectories { get; set; }

        /// <summary>
        /// Gets or sets whether the source items are deleted after they are transferred.
        /// </summary>
        public bool MoveFiles { get; set; }

        /// <summary>
        /// Gets or sets whether all files go into the destination directory itself, without
        /// their source subdirectories.
        /// </summary>
        public bool Flatten { get; set; }
    }
}
