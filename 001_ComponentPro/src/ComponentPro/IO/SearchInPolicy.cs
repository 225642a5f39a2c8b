namespace ComponentPro.IO
{
    /// <summary>
    /// Says which directories a recursive search descends into. Bit flags.
    /// </summary>
    [System.Flags]
    public enum SearchInPolicy
    {
        /// <summary>
        /// Every directory is searched.
        /// </summary>
        None = 0,
        /// <summary>
        /// A directory that does not match a condition covering directories is not searched.
        /// </summary>
        DontDescend = 1
    }
}
