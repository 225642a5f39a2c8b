namespace ComponentPro.IO
{
    /// <summary>
    /// Bit flags; values can be combined, so new members need a new power of two.
    /// </summary>
    [System.Flags]
    public enum ListDirFlags
    {
        AlwaysIncludeDirs = 1,
        ForMultiFileOperation = 2
    }
}
