namespace ComponentPro.IO
{
	/// <summary>
	/// Time resolutions that the storage provider/server supports
	/// </summary>
	public enum TimeResolution {
		/// <summary>
		/// Not supported
		/// </summary>
		None = 0,
		/// <summary>
		/// Resolution at seconds
		/// </summary>
		Seconds = 1,
		/// <summary>
		/// Resolution at two seconds, such as DOS systems
		/// </summary>
		TwoSeconds = 2,
		/// <summary>
		/// Resolution at minutes
		/// </summary>
		Minutes = 3,
		/// <summary>
		/// Resolution at days
		/// </summary>
		Days = 5
	}
}
