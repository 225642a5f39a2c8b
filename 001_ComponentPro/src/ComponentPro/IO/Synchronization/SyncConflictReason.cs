using System;

namespace ComponentPro.IO.Synchronization
{
	/// <summary>
	/// Synchronization conflict reasons
	/// </summary>
	[Flags]
	public enum SyncConflictReason
	{
		/// <summary>
		/// Modified after last synchronization
		/// </summary>
		ModifiedAfterLastSynchronization = 0x0001,
		/// <summary>
		/// Computer's file is more recent than master
		/// </summary>
		MoreRecentThanMaster = 0x0002,
		/// <summary>
		/// No conflict
		/// </summary>
		NoConflict = 0x0000,
		/// <summary>
		/// No conflict
		/// </summary>
		None = NoConflict,
		/// <summary>
		/// Same date as master but different data
		/// </summary>
		SameDateAsMasterDifferentData = 0x0004,
		/// <summary>
		/// Resumable file transfer
		/// </summary>
		Resumable = 0x0008
	}
}
