/*
 * Public enums that tell the file-system copy engine whether a stream can be obtained, what to
 * compare, what to do when a target exists, why an operation failed and what a file system offers.
 * FileSystemFeatures and GetItemInfoParts are bit flags meant to be combined, and the others are
 * single choices.
 */
namespace ComponentPro.IO {
    /// <summary>
    /// Yes and its alias NotSupported both have value 0, so a switch can label only one of them,
    /// and Enum.ToString on 0 may print either name.
    /// </summary>
    public enum CanGetStreamResult : int {
        Yes = 0,
        No = 1,
        TargetFirst = 2,
        // The copy engine's name for Yes: the file system hands out the stream itself.
        NotSupported = Yes,
    }

    public enum FileChecksumType : int {
        Crc = 0,
        MD5 = 1,
        SHA1 = 2,
    }

    public enum FileComparisonResult : int {
        Equal = 0,
        NotEqual = 1,
        Resumable = 2,
    }

    public enum FileInfoComparisonMethod : int {
        Name = 0,
        Size = 1,
        CreationDate = 2,
        LastWriteTime = 3,
        LastAccessTime = 4,
        Attributes = 5,
        Type = 6,
    }

    public enum FileOverwriteMode : int {
        Confirm = 0,
        Skip = 1,
        Overwrite = 2,
        OverwriteOlderFiles = 3,
        OverwriteNewerFiles = 4,
        OverwriteFilesWithDifferentLastModifiedTime = 5,
        OverwriteFilesWithDifferentSizes = 6,
        OverwriteFilesWithDifferentChecksums = 7,
        /// <summary>
        /// CustomCompare relies on a caller-supplied comparer;
        /// FileSystemMessages.NullCustomComparer is the text for a missing one.
        /// </summary>
        CustomCompare = 8,
        ResumeFileTransfer = 9,
        Rename = 10,
    }

    public enum FileSystemExceptionStatus : int {
        UnknownError = 0,
        OperationCanceled = 1,
        BothSourceAndDestinationDoNotSupportDataTransfer = 2,
        InvalidOperation = 3,
        NotSupported = 4,
        FileAlreadyExists = 5,
        DirectoryAlreadyExists = 6,
        CannotResolveSymlink = 7,
        CannotCreateDirectory = 8,
        CannotDeleteFile = 9,
        CannotDeleteDirectory = 10,
        CannotSetFilePermissions = 11,
        CannotSetFileAttributes = 12,
        CannotMoveItem = 13,
        LinkDetected = 14,
        RecursiveLinkDetected = 15,
        TransferFailed = 16,
        FileOrDirectoryNotFound = 17,
        OpenFailed = 18,
        FileIsReadOnly = 19,
        DirectoryStructureRetrievalFailed = 20,
    }

    /// <summary>
    /// Members are separate bits, so a file system can report several at once, e.g. ListDirectory |
    /// ResumeCopyTo = 8 + 256 = 264; test one with (value &amp; flag) != 0.
    /// </summary>
    [System.Flags]
    public enum FileSystemFeatures : int {
        DiskFileSystemCompatible = 1,
        DirectFileCopyFromDiskFileSystem = 2,
        ReconnectAfterCancel = 4,
        ListDirectory = 8,
        CopyFileFromAnotherFileSystem = 16,
        CopyFileToAnotherFileSystem = 32,
        ResolveSymlink = 64,
        ResumeCopyFrom = 128,
        ResumeCopyTo = 256,
        RequirePathNormalization = 512,
        MultipleOperationOnSingleInstance = 1024,
        InMemory = 2048,
        SameSystemFileCopy = 16384,
    }

    public enum FileTransferType : int {
        Binary = 0,
        Ascii = 1,
    }

    [System.Flags]
    public enum GetItemInfoParts : int {
        None = 0,
        Length = 2,
        Time = 4,
        /// <summary>
        /// All is 255, every bit of the low byte, so it contains Length (2) and Time (4), while
        /// None (0) asks for neither.
        /// </summary>
        All = 255,
    }
}
