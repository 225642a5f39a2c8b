namespace ComponentPro.Licensing.Common
{
	/// <summary>
	/// Ultimate license exception status
	/// </summary>
	public enum UltimateLicenseExceptionStatus
	{
		/// <summary>
		/// Invalid license key
		/// </summary>
		InvalidKey,
		/// <summary>
		/// Invalid date
		/// </summary>
		InvalidDate,
		/// <summary>
		/// License is expired
		/// </summary>
		LicenseExpired
	}
}
