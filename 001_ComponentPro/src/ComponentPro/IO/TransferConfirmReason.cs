namespace ComponentPro.IO
{
	/// <summary>
	/// Represents the reason for confirming the action to take to continue a file transfer
	/// </summary>
	public enum TransferConfirmReason {
		/// <summary>
		/// Reason of directory creation failure
		/// </summary>
		DirectoryCreationFailed,
		/// <summary>
		/// Reason of failure to retrieve directory structure
		/// </summary>
		DirectoryStructureRetrievalFailed,
		/// <summary>
		/// Reason of file deletion failure
		/// </summary>
		FileDeletionFailed,
		/// <summary>
		/// Reason of directory deletion failure
		/// </summary>
		EmptyDirectoryDeletionFailed,
		/// <summary>
		/// Reason of item move failure
		/// </summary>
		ItemMoveFailed,
		/// <summary>
		/// Reason of file transfer failure
		/// </summary>
		FileTransferFailed,
		/// <summary>
		/// Reason of the file already exists
		/// </summary>
		FileAlreadyExists,
		/// <summary>
		/// Reason of a symbolic link is detected
		/// </summary>
		SymlinkDetected,
		/// <summary>
		/// Reason of recursive symbolic link is detected
		/// </summary>
		RecursiveSymlinkDetected,
		/// <summary>
		/// Reason of invalid file name
		/// </summary>
		InvalidFileName,
		/// <summary>
		/// Reason of failure to resolve a symbolic link
		/// </summary>
		CannotResolveSymlink,
		/// <summary>
		/// Reason of the file cannot be found
		/// </summary>
		FileNoLongerFound,
		/// <summary>
		/// Reason of directory cannot be found
		/// </summary>
		DirectoryNoLongerFound,
		/// <summary>
		/// Reason of symlink cannot be found
		/// </summary>
		SymlinkNoLongerFound,
		/// <summary>
		/// Reason of failure to set file permissions
		/// </summary>
		SetFilePermissionsFailed,
		/// <summary>
		/// Reason of failure to set file attributes
		/// </summary>
		SetFileAttributesFailed,
		/// <summary>
		/// Reason of failure to calculate checksums
		/// </summary>
		ChecksumCalculationFailed
		
	}
}
