global using SymlinkResolveMode = ComponentPro.IO.SymlinksResolveAction;

namespace ComponentPro.IO
{
    /// <summary>
    /// Options of an operation on many files, such as a delete or a listing.
    /// </summary>
    public class MultiFileOperationOptions
    {
        /// <summary>
        /// Masks found at the end of a source path are combined into this condition, so it is
        /// passed by reference.
        /// </summary>
        internal SearchCondition searchCondition;
        /// <summary>
        /// When set, a directory is not expanded into its items even if BuildDirectoryTree is set.
        /// </summary>
        internal bool c_Y0K;

        // The optimization flags of the search condition.
        internal QuickOptimizations c_Z8
        {
            get { return searchCondition == null ? QuickOptimizations.None : searchCondition.QuickOptimization; }
        }

        public MultiFileOperationOptions()
            : this(true, true, null, SymlinksResolveAction.Skip)
        {
        }

        public MultiFileOperationOptions(bool buildTree, bool recursive, SearchCondition searchCondition, SymlinksResolveAction symlinksResolveAction)
        {
            BuildDirectoryTree = buildTree;
            Recursive = recursive;
            this.searchCondition = searchCondition;
            SymlinksResolveAction = symlinksResolveAction;
            SearchConditionCombinedWithMasksInSourcePath = true;
        }

        /// <summary>
        /// Gets or sets the condition the items must match; null matches every item.
        /// </summary>
        public SearchCondition SearchCondition
        {
            get { return searchCondition; }
            set { searchCondition = value; }
        }

        /// <summary>
        /// Gets or sets whether the whole tree of items is built before the operation starts.
        /// </summary>
        public bool BuildDirectoryTree { get; set; }

        /// <summary>
        /// Gets or sets whether subdirectories are processed too.
        /// </summary>
        public bool Recursive { get; set; }

        /// <summary>
        /// Gets or sets what is done with a symbolic link.
        /// </summary>
        public SymlinksResolveAction SymlinksResolveAction { get; set; }

        /// <summary>
        /// The same setting as SymlinksResolveAction.
        /// </summary>
        internal SymlinksResolveAction SymlinkResolveMode
        {
            get { return SymlinksResolveAction; }
            set { SymlinksResolveAction = value; }
        }

        /// <summary>
        /// Gets or sets whether the list of processed items is kept after the operation.
        /// </summary>
        public bool RetainFileList { get; set; }

        /// <summary>
        /// Gets or sets whether masks at the end of the source path are combined with the search
        /// condition.
        /// </summary>
        public bool SearchConditionCombinedWithMasksInSourcePath { get; set; }

        /// <summary>
        /// Gets or sets the parameters a clone of the source file system connects with.
        /// </summary>
        public object[] SrcConnectionParameters { get; set; }

        /// <summary>
        /// Gets or sets the parameters a clone of the source file system authenticates with.
        /// </summary>
        public object[] SrcAuthenticationParameters { get; set; }

        /// <summary>
        /// Gets or sets the parameters a clone of the destination file system connects with.
        /// </summary>
        public object[] DestConnectionParameters { get; set; }

        /// <summary>
        /// Gets or sets the parameters a clone of the destination file system authenticates with.
        /// </summary>
        public object[] DestAuthenticationParameters { get; set; }
    }
}
