namespace ComponentPro.Net
{
	/// <summary>
	/// Represents the method that will handle the completion of a multipart download
	///     started by IRemoteFileSystem.MultiPartDownload.
	/// </summary>
	/// <param name="result">The multipart download results</param>
	public delegate void MultiPartDownloadCompletedEventHandler (MultiPartDownloadResult result);
}
