namespace ComponentPro.IO
{
	/// <summary>
	/// Remote server operating systems
	/// </summary>
	public enum RemoteServerOs {
		/// <summary>
		/// Unknown operating system
		/// </summary>
		Unknown,
		/// <summary>
		/// Windows operating system
		/// </summary>
		Windows,
		/// <summary>
		/// Operating systems between Unix operating systems
		/// </summary>
		Unix
	}
}
