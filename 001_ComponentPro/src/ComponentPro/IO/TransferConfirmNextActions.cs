using System;

namespace ComponentPro.IO
{
	/// <summary>
	/// Confirm actions
	/// </summary>
	[Flags]	//Using bit mask here
	public enum TransferConfirmNextActions {
		/// <summary>
		/// Instruct the file system client to follow the link to retrieve directory structure or transfer file
		/// </summary>
		FollowLink = 0x01,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to overwrite the file
		/// </summary>
		Overwrite = 0x02,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to overwrite the file with different size
		/// </summary>
		OverwriteFilesWithDifferentSizes = 0x04,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to overwrite the file older than source file
		/// </summary>
		OverwriteOlderFiles = 0x08,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to rename the source file on server
		/// </summary>
		Rename = 0x10,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to retry on current file
		/// </summary>
		Retry = 0x20,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to skip the current file
		/// </summary>
		Skip = 0x40,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to cancel the whole multi-file operation.
		/// </summary>
		Cancel = 0x80,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to resume file transfer operation
		/// </summary>
		ResumeFileTransfer = 0x100,
		/// <summary>
		/// Instruct the RemoteFieSystemClient to overwrite the file with different checksum
		/// </summary>
		OverwriteFilesWithDifferentChecksums = 0x200
	}
}
