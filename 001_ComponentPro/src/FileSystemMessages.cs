/// <summary>
/// Holds the English text of file-system errors as compile-time constants. Members with {0} or {1}
/// placeholders are composite format strings for string.Format, which throws a FormatException
/// unless it gets an argument for every index used; the rest are used as they are. Being const,
/// each text is copied by the compiler into every place that uses it, so a changed message takes
/// effect only after those uses are rebuilt.
/// </summary>
internal static class FileSystemMessages {
    public const string FileAlreadyInCollection = "FileInfoCollection already contains file '{0}'.";
    public const string SameSystemCopyNotSupported = "The file system does not allow copying files on the same file system.";
    /// <summary>
    /// {0} is the offending item and {1} the base path it must lie under; the text advises passing
    /// null for the base path so the input list is not checked.
    /// </summary>
    public const string InvalidSourcePath = "File or directory '{0}' is invalid, it must be under '{1}'. You may consider setting the sourceBasePath, baseDirectoryPath, localDirectoryPath, or remoteDirectoryPath parameter or a parameter with a similar name to null. That will avoid checking the input file list.";
    public const string EmptyFileName = "Source file list contains an empty file name.";
    public const string InvalidSourceListItem = "Source file list must comprise paths in String and FileInfoBase instances.";
    public const string DirectoryHierarchyFailed = "Unable to retrieve directory hierarchy of '{0}'.";
    /// <summary>
    /// Takes two paths, {0} and {1}, one for each file whose checksum could not be calculated.
    /// </summary>
    public const string ChecksumFailed = "Cannot calculate checksums for '{0}' and '{1}' file.";
    public const string DeleteDirectoryFailed = "Unable to delete empty directory '{0}'.";
    public const string DeleteDirectoryTimeout = "Timeout exceeded while deleting empty directory '{0}'.";
    public const string DeleteFileFailed = "Unable to delete file '{0}'.";
    /// <summary>
    /// {0} is filled with a verb, so Format(text, "delete", "a.txt") gives "Unable to delete file
    /// or directory 'a.txt'.", and {1} with the item's path.
    /// </summary>
    public const string ItemOperationFailed = "Unable to {0} file or directory '{1}'.";
    /// <summary>
    /// {1} follows the word "for", so Format(text, "a.txt", "reading") gives "Unable to open file
    /// 'a.txt' for reading."
    /// </summary>
    public const string OpenFileFailed = "Unable to open file '{0}' for {1}.";
    public const string MoveItemFailed = "Unable to move item '{0}' to '{1}'.";
    public const string RestorePropertiesFailed = "Unable to restore properties for item '{0}'.";
    public const string TimeoutExceeded = "Timeout exceeded.";
    public const string OperationCanceled = "The operation was canceled.";
    public const string CreateDirectoryFailed = "Unable to create empty directory '{0}'.";
    /// <summary>
    /// Unlike its neighbours, this text puts no quotes around {0} and {1}, so the arguments appear
    /// exactly as passed.
    /// </summary>
    public const string CopyFileBetweenFailed = "Unable to copy file from {0} to {1}.";
    public const string FileExists = "File '{0}' already exists.";
    public const string DirectoryExists = "Directory '{0}' already exists.";
    public const string SymlinkFound = "Symlink '{0}' found.";
    public const string RecursiveSymlinkFound = "Recursive symlink '{0}' found. The directory is being added twice.";
    public const string RecursiveLinkDetected = "Recursive link or duplicate item '{0}' detected. This might either be caused by recursive links or incorrect settings in the TransferOptions object. Please make sure there is no duplicate item in the list of files to transfer and the BuildDirectoryTree property of the TransferOptions object does cause any confliction.";
    public const string CannotResolveSymlink = "Cannot resolve symlink '{0}'.";
    public const string NullCustomComparer = "CustomCompare mode selected but the custom Comparer is null.";
    public const string NullSyncComparer = "Comparer in SyncOptions is null.";
    public const string IllegalPathCharacters = "Illegal characters in path.";
    public const string IllegalMaskCharacters = "Illegal characters in mask.";
    public const string CannotCancelItem = "Cannot cancel this item when it's not in a transfer.";
    public const string CannotCopyToSameFile = "Cannot copy to the same file.";
    public const string AndConditionNeedsTwo = "An AndSearchCondition requires at least two conditions.";
    public const string EmptyFileMasks = "The fileMasks is an empty string, or contains only whitespace.";
    public const string FileMasksContainPath = "The fileMasks contains a path.";
    public const string OperationNotSupported = "The '{0}' operation is not supported.";
    /// <summary>
    /// {0} names the property and {1} the file whose property could not be read.
    /// </summary>
    public const string PropertyNotAvailable = "This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.";
    public const string ItemNotFound = "File or directory '{0}' not found.";
    public const string DirectoryNotFound = "Directory '{0}' not found.";
    public const string FileNotFound = "File '{0}' not found.";
    public const string FileReadOnly = "File '{0}' is read-only.";
    public const string UnreadableStream = "Unreadble stream.";
    public const string StreamReadOnly = "Stream is read-only.";
    public const string NotMemoryFile = "{0} is not a memory file.";
    /// <summary>
    /// Both this and CopyFailed take the source as {0} and the new name or target as {1}.
    /// </summary>
    public const string RenameFailed = "Failed to rename file '{0}' to '{1}'.";
    public const string CopyFailed = "Failed to copy file '{0}' to '{1}'.";
    public const string InvalidFileName = "File name '{0}' contains one or more invalid characters.";
    public const string InvalidDirectoryName = "Directory name '{0}' contains one or more invalid characters.";
    public const string NoCommonChecksum = "Source and destination file do not support checksum types in common.";
    /// <summary>
    /// {0} is the preferred checksum type, for instance a FileChecksumType name such as MD5.
    /// </summary>
    public const string UnsupportedChecksum = "Either source or destination file system doesn't support the preferred checksum '{0}'.";
    public const string ItemMustBeFile = "The item must be a file.";
    public const string ItemMustBeDirectory = "The item must be a directory.";
    public const string IncompatibleAttributeTypes = "Cannot apply attributes from an item to another one with a different type. e.g. from a File to a Directory or vice versa.";
    public const string NoNewName = "Neither new name for the file nor renaming pattern is set.";
}
