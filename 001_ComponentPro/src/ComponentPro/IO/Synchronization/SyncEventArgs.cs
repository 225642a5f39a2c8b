// The event-args files name the shared sync context c_NLFA.
global using c_NLFA = SyncEventContext;
using System;

namespace ComponentPro.IO.Synchronization
{
	/// <summary>
	/// Base of the synchronizer's event data; every property reads and writes the shared context
	/// of the running synchronization.
	/// </summary>
	public class SyncEventArgs : EventArgs
	{
		internal SyncEventContext c_RLFA;

		internal SyncEventArgs(SyncEventContext context)
		{
			c_RLFA = context;
		}
	}

	/// <summary>
	/// Raised for each folder of a file synchronization: the handler may pick the folder's file
	/// that takes part; a null file drops the folder.
	/// </summary>
	public class GetSyncFileFromFolderEventArgs : SyncEventArgs
	{
		internal GetSyncFileFromFolderEventArgs(SyncEventContext context)
			: base(context)
		{
		}

		public FileInfoBase Folder
		{
			get { return c_RLFA.CurrentFolder; }
		}

		public FileInfoBase SynchronizationFile
		{
			get { return c_RLFA.CurrentFile; }
			set { c_RLFA.CurrentFile = value; }
		}
	}

	/// <summary>
	/// Raised for each file found while folders are synchronized; the handler may change what the
	/// file is synchronized with, skip it (Cancel) or stop the folder synchronization (Abort).
	/// </summary>
	public class FolderSyncProgressionEventArgs : SyncEventArgs
	{
		private bool abort;
		private int[] irrelevantItemIndexes;
		private SearchCondition searchCondition;

		internal FolderSyncProgressionEventArgs(SyncEventContext context)
			: base(context)
		{
		}

		public bool Abort
		{
			get { return abort; }
			set { abort = value; }
		}

		public bool Cancel
		{
			get { return c_RLFA.Cancel; }
			set { c_RLFA.Cancel = value; }
		}

		public int[] IrrelevantItemIndexes
		{
			get { return irrelevantItemIndexes; }
			set { irrelevantItemIndexes = value; }
		}

		public FileInfoBase[] Items
		{
			get { return c_RLFA.Items; }
			set { c_RLFA.Items = value; }
		}

		public int MasterItemIndex
		{
			get { return c_RLFA.MasterIndex; }
			set { c_RLFA.MasterIndex = value; }
		}

		public FileInfoBase MetaDataItem
		{
			get { return c_RLFA.MetaDataItem; }
			set { c_RLFA.MetaDataItem = value; }
		}

		public SyncOptions Options
		{
			get { return c_RLFA.Options; }
			set { c_RLFA.Options = value; }
		}

		public SearchCondition SearchCondition
		{
			get { return searchCondition; }
			set { searchCondition = value; }
		}
	}
}
