namespace ComponentPro.Net
{
	/// <summary>
	/// Represents the method that will handle the ErrorRaised event of an MultiPartDownloader.
	/// </summary>
	/// <param name="e">A MultiPartDownloadErrorEventArgs that contains event data. </param>
	public delegate void MultiPartDownloadErrorEventHandler (MultiPartDownloadErrorEventArgs e);
}
