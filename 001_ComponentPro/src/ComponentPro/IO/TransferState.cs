using System;

namespace ComponentPro.IO
{
	/// <summary>
	/// States of a file transfer
	/// </summary>
	public enum TransferState
	{
		/// <summary>
		/// N.A.
		/// </summary>
		None = 0,

		/// <summary>
		/// Transfer: Building directory structure
		/// </summary>
		BuildingDirectoryStructure = 1,
		/// <summary>
		/// Transfer: Start copying a file
		/// </summary>
		StartCopyingFile = 2,
		/// <summary>
		/// Transfer: Start uploading a file
		/// </summary>
		StartUploadingFile = 3,
		/// <summary>
		/// Transfer: Start storing a file
		/// </summary>
		StartStoringFile = 3,
		/// <summary>
		/// Transfer: Start downloading a file
		/// </summary>
		StartDownloadingFile = 4,
		/// <summary>
		/// Transfer: Start extracting a file
		/// </summary>
		StartExtractingFile = 4,
		/// <summary>
		/// Transfer: Start comparing a file
		/// </summary>
		StartComparingFile = 5,
		/// <summary>
		/// Transfer: Moving an item
		/// </summary>
		MovingItem = 6,
		/// <summary>
		/// Transfer: Copying a directory
		/// </summary>
		CopyingDirectory = 7,
		/// <summary>
		/// Transfer: Creating a directory
		/// </summary>
		CreatingDirectory = 8,
		/// <summary>
		/// Transfer: Setting file permission
		/// </summary>
		SettingFilePermission = 9,
		/// <summary>
		/// Transfer: Setting file attribute
		/// </summary>
		SettingFileAttribute = 10,

		/// <summary>
		/// Progress: Transfering the file, e.g., copying, uploading, downloading, comparing and etc.
		/// </summary>
		Copying = 40,
		/// <summary>
		/// Progress: Uploading the file
		/// </summary>
		Uploading = 41,
		/// <summary>
		/// Progress: Storing the file
		/// </summary>
		Storing = 41,
		/// <summary>
		/// Progress: Downloading the file
		/// </summary>
		Downloading = 42,
		/// <summary>
		/// Progress: Extracting the file
		/// </summary>
		Extracting = 42,
		/// <summary>
		/// Progress: Comparing the file
		/// </summary>
		Comparing = 43,
		/// <summary>
		/// Progress: Reading the file's data for a comparison
		/// </summary>
		CopyingForComparison = 43,
		/// <summary>
		/// Progress: Deleting a file
		/// </summary>
		DeletingFile = 44,
		/// <summary>
		/// Progress: Deleting a directory
		/// </summary>
		DeletingDirectory = 45,
		
		/// <summary>
		/// Complete: Directory structure is built
		/// </summary>
		DirectoryStructureBuilt = 60,
		/// <summary>
		/// Complete: File copied
		/// </summary>
		FileCopied = 61,
		/// <summary>
		/// Complete: File uploaded
		/// </summary>
		FileUploaded = 62,
		/// <summary>
		/// Complete: File stored
		/// </summary>
		FileStored = 62,
		/// <summary>
		/// Complete: File downloaded
		/// </summary>
		FileDownloaded = 63,
		/// <summary>
		/// Complete: File extracted
		/// </summary>
		FileExtracted = 63,
		/// <summary>
		/// Complete: File compared
		/// </summary>
		FileCompared = 64,
		/// <summary>
		/// Complete: Directory created
		/// </summary>
		DirectoryCreated = 65,
		/// <summary>
		/// Complete: File deleted
		/// </summary>
		FileDeleted = 66,
		/// <summary>
		/// Complete: Directory deleted
		/// </summary>
		DirectoryDeleted = 67,
		/// <summary>
		/// Complete: Item moved
		/// </summary>
		ItemMoved = 68,
		/// <summary>
		/// Complete: File permission set
		/// </summary>
		FilePermissionSet = 69,
		/// <summary>
		/// Complete: File attribute set
		/// </summary>
		FileAttributeSet = 70,

		/// <summary>
		/// Error: Directory Structure retrieval is failed
		/// </summary>
		DirectoryStructureRetrievalFailed = 90,
		/// <summary>
		/// Error: File copy is failed
		/// </summary>
		FileCopyFailed = 91,
		/// <summary>
		/// Error: File upload is failed
		/// </summary>
		FileUploadFailed = 92,
		/// <summary>
		/// Error: File storing is failed
		/// </summary>
		FileStoreFailed = 92,
		/// <summary>
		/// Error: File download is failed
		/// </summary>
		FileDownloadFailed = 93,
		/// <summary>
		/// Error: File extraction is failed
		/// </summary>
		FileExtractFailed = 93,
		/// <summary>
		/// Error: File deletion is failed
		/// </summary>
		FileDeletionFailed = 94,
		/// <summary>
		/// Error: Directory deletion is failed
		/// </summary>
		DirectoryDeletionFailed = 95,
		/// <summary>
		/// Error: Directory creation is failed
		/// </summary>
		DirectoryCreationFailed = 96,
		/// <summary>
		/// Error: Item move is failed
		/// </summary>
		ItemMoveFailed = 97,
		/// <summary>
		/// Error: Set file permission is failed
		/// </summary>
		SetFilePermissionFailed = 98,
		/// <summary>
		/// Error: Set file attribute is failed
		/// </summary>
		SetFileAttributeFailed = 99,


		/// <summary>
		/// Skip items (file/directory)
		/// </summary>
		ItemSkipped = 120,

		/// <summary>
		/// Complete: Multi-file operation is completed
		/// </summary>
		MultiFileOperationCompleted = 121,
		/// <summary>
		/// Cancel: Multi-file operation is canceled
		/// </summary>
		Canceled = 122

		
	}
}
