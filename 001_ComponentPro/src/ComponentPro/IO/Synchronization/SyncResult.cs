using System;

namespace ComponentPro.IO.Synchronization
{
	/// <summary>
	/// Synchronization results
	/// </summary>
	[Flags]
	public enum SyncResult
	{
		/// <summary>
		/// All files are up-to-date
		/// </summary>
		AllFilesEqual = 0x0040,
		/// <summary>
		/// Synchronization is canceled
		/// </summary>
		Canceled = 0x0002,
		/// <summary>
		/// Conflicts detected during the synchronization
		/// </summary>
		ConflictsDetected = 0x0008,
		/// <summary>
		/// File synchronization
		/// </summary>
		FileSynchronization = (1 << 12),        // 1000000000000
		/// <summary>
		/// Folder synchronization
		/// </summary>
		FolderSynchronization = (1 << 13),      // 10000000000000
		/// <summary>
		/// Irrelevant item not found
		/// </summary>
		IrrelevantItemNotFound = (1 << 11),     // 100000000000
		/// <summary>
		/// Files or folders synchronized
		/// </summary>
		ItemsSynchronized = 0x0001,
		/// <summary>
		/// Master item not found
		/// </summary>
		MasterItemNotFound = (1 << 10),         // 10000000000
		/// <summary>
		/// Metadata loaded from the last synchronization
		/// </summary>
		MetadataLoaded = 0x0080,
		/// <summary>
		/// No action taken
		/// </summary>
		NoActionTaken = 0x0004,
		/// <summary>
		/// No master item chosen
		/// </summary>
		NoMasterItemChosen = (1 << 9),          // 1000000000
		/// <summary>
		/// No result
		/// </summary>
		None = 0x0000,
		/// <summary>
		/// Only preview the action to be taken
		/// </summary>
		Preview = (1 << 14),                    // 100000000000000
		/// <summary>
		/// Some actions are sustpended
		/// </summary>
		SomeActionsSuspended = 0x0010,
		/// <summary>
		/// Some items are deleted
		/// </summary>
		SomeItemsDeleted = 0x0020,
		/// <summary>
		/// Some items are filtered
		/// </summary>
		SomeItemsFiltered = (1 << 8),           // 100000000
		/// <summary>
		/// The item's synchronization is canceled for the reasons of its folder synchronization
		/// </summary>
		ItemSyncCanceledForFolderSyncReasons = (1 << 15),
		/// <summary>
		/// All actions are suspended because the options only examine the items
		/// </summary>
		SuspendedAllActionsDueToForExamineOnlyOption = (1 << 16)
	}
}
