namespace ComponentPro.IO
{
	/// <summary>
	/// File overwrite conditions in file and directory transfers
	/// </summary>
	public enum TransferFileOverwriteCondition {
		/// <summary>
		/// Always overwrite
		/// </summary>
		None,
		/// <summary>
		/// Overwrite the destination file if the file size differers.
		/// </summary>
		SizeDiffers,
		/// <summary>
		/// Overwrite the destination file if the file is older than source.
		/// </summary>
		Older,
		/// <summary>
		/// Overwrite the destination file if the checksum differers.
		/// </summary>
		ChecksumDiffers
	}
}
