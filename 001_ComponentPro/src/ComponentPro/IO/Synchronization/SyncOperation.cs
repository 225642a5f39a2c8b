using System;
using System.ComponentModel;
using System.Collections;

namespace ComponentPro.IO.Synchronization
{
	/// <summary>
	/// One run of the synchronizer: the shared event context under the names the synchronizer's
	/// algorithm uses for its fields, events and setters.
	/// </summary>
	internal class SyncOperation : SyncEventContext
	{
		internal SyncOperation(Synchronizer synchronizer, object state, object sender, AsyncOperation operation)
			: base(synchronizer, state, sender, operation)
		{
		}

		/// <summary>
		/// Each name here reads and writes the base member directly and has no storage of its own,
		/// so a change through either name shows through the other.
		/// </summary>
		internal FileSystemTransferStatistics transferrer { get { return Statistics; } }
		internal SyncResult syncResult { get { return Result; } set { Result = value; } }
		internal SyncOptions syncOptions { get { return Options; } set { Options = value; } }
		internal DateTime lastSyncDate { get { return LastSynchronizationDate; } set { LastSynchronizationDate = value; } }
		internal AsyncOperation asyncState { get { return Operation; } }
		// The metadata's XML root is the session name the events show.
		internal string metaDataXmlRoot { get { return SessionName; } set { SessionName = value; } }
		internal FileInfoBase metaDataInfo { get { return MetaDataFile; } set { MetaDataFile = value; } }
		internal Hashtable[] processedItems { get { return ItemTables; } set { ItemTables = value; } }
		internal bool inFolderSynchronization { get { return StateFlag1; } set { StateFlag1 = value; } }
		internal bool folderHasNoFiles { get { return StateFlag2; } set { StateFlag2 = value; } }

		/// <summary>
		/// These have no setters, so the args cannot be replaced through these names.
		/// </summary>
		internal LoadingSyncMetaDataEventArgs loadingMetaDataArgs { get { return LoadingMetaDataArgs; } }
		internal SyncMetaDataEventArgs syncMetaDataArgs { get { return MetaDataArgs; } }
		internal GetSyncFileFromFolderEventArgs getSyncFileFromFolderArgs { get { return GetFileFromFolderArgs; } }
		internal SyncConflictEventArgs syncConflictArgs { get { return ConflictArgs; } }
		internal SyncAnalysisEventArgs syncAnalysisArgs { get { return AnalysisArgs; } }
		internal SyncCompareFileDataEventArgs syncCompareFileDataArgs { get { return CompareFileDataArgs; } }
		internal FolderSyncProgressionEventArgs folderSyncProgressionArgs { get { return FolderProgressionArgs; } }

		internal void ReportProgress(TransferState state, long transferred, long total, ProgressFileItem item)
		{
			RaiseProgress(state, transferred, total, item);
		}

		internal void ReportProgress(TransferState state)
		{
			RaiseProgress(state);
		}

		internal void RaiseGettingSynchronizationFileFromFolder()
		{
			RaiseGettingSyncFileFromFolder();
		}

		/// <summary>
		/// Each array travels with its own copy flag, and both go to the base setter in the same
		/// order as taken here.
		/// </summary>
		internal void InitAnalysisArgs(FileInfoBase[] files, bool copyFiles, int masterIndex, SyncAction[] actions, bool copyActions, SyncConflictReason[] reasons, bool copyReasons, bool cancel)
		{
			SetAnalysis(files, copyFiles, masterIndex, actions, copyActions, reasons, copyReasons, cancel);
		}

		internal void InitCompareFileDataArgs(bool allowComparison, FileComparisonResult[] results, bool copyResults, FileInfoBase[] files, bool copyFiles, FileInfoBase[] filesToCompare, bool copyFilesToCompare, int masterIndex)
		{
			SetCompareFileData(allowComparison, results, copyResults, files, copyFiles, filesToCompare, copyFilesToCompare, masterIndex);
		}

		internal void InitConflictArgs(FileInfoBase[] files, bool copyFiles, SyncConflictReason[] reasons, bool copyReasons, SyncAction[] actions, bool copyActions, int suggestedIndex, int masterIndex, bool cancel)
		{
			SetConflict(files, copyFiles, reasons, copyReasons, actions, copyActions, suggestedIndex, masterIndex, cancel);
		}

		internal void InitFolderAnalysisArgs(FileInfoBase[] folders, bool copyFolders, int masterFolderIndex, SyncAction[] actions, bool copyActions)
		{
			SetFolderAnalysis(folders, copyFolders, masterFolderIndex, actions, copyActions);
		}

		internal void InitFolderSyncProgressionArgs(FileInfoBase file, ArrayList items, SyncOptions options, bool cloneOptions, int index, FileInfoBase metaDataItem, ArrayList irrelevantIndexes, SearchCondition searchCondition, bool flag, bool cancel, bool abort)
		{
			SetFolderProgression(file, items, options, cloneOptions, index, metaDataItem, irrelevantIndexes, searchCondition, flag, cancel, abort);
		}

		internal void InitGetSyncFileFromFolderArgs(FileInfoBase[] items, bool copyItems, int index, FileInfoBase file, FileInfoBase folder)
		{
			SetFileFromFolder(items, copyItems, index, file, folder);
		}

		/// <summary>
		/// This overload takes the folder first but passes the file first to SetFileFromFolder.
		/// Callers must keep the folder-first order.
		/// </summary>
		internal void InitGetSyncFileFromFolderArgs(FileInfoBase folder, FileInfoBase file)
		{
			SetFileFromFolder(file, folder);
		}
	}
}
