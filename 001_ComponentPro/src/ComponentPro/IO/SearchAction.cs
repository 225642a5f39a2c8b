/*
 * Result codes and bit flags for matching file system items against search conditions.
 */
namespace ComponentPro.IO {
    public enum SearchAction {
        Add,
        DontAdd,
        Cancel
    }

    public enum SearchConditionResult {
        Yes,
        No,
        OutOfScope
    }

    [System.Flags]
    public enum SearchConditionFileTimeTypes {
        Creation = 0x01,
        LastAccess = 0x02,
        LastWrite = 0x04,
        All = 0x07
    }

    [System.Flags]
    public enum SearchConditionFileTypes {
        None = 0x00,
        /// <summary>
        /// Any is 0xFF, setting every low bit, so it includes File, Directory and Symlink plus bits
        /// no named value uses; FileOrSymlink is 1 | 4 = 5.
        /// </summary>
        Any = 0xFF,
        File = 0x01,
        Directory = 0x02,
        FileOrDirectory = (File | Directory),
        Symlink = 0x04,
        FileOrSymlink = (File | Symlink)
    }
}
