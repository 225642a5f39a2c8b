namespace ComponentPro.IO
{
    /// <summary>
    /// Facts about a search condition that let a listing take short cuts. Bit flags; a combined
    /// condition holds the union of its parts' flags.
    /// </summary>
    [System.Flags]
    internal enum QuickOptimizations
    {
        None = 0,
        /// <summary>
        /// Every file matches, so files need not be tested.
        /// </summary>
        AllFilesMatch = 1,
        /// <summary>
        /// The condition needs to know whether an item is a file.
        /// </summary>
        Requires_File_FileStatus = 2,
        /// <summary>
        /// The condition needs to know whether an item is a directory.
        /// </summary>
        Requires_File_DirectoryStatus = 4,
        c_V2K = Requires_File_DirectoryStatus
    }
}
