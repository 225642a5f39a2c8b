namespace ComponentPro.IO
{
    /// <summary>
    /// Bit flags; values can be combined, so new members need a new power of two.
    /// </summary>
    [System.Flags]
    public enum ListDirFlags
    {
        None = 0,
        AlwaysIncludeDirs = 1,
        ForMultiFileOperation = 2,
        FilesOnly = 4,
        FullPath = 8,
        /// <summary>
        /// A recursive walk needs every subdirectory, matching or not, to descend into, so these
        /// ask for the same as AlwaysIncludeDirs.
        /// </summary>
        Recursive = AlwaysIncludeDirs,
        WithSubdirectories = AlwaysIncludeDirs
    }
}
