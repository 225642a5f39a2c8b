/*
 * Exposes the result of a synchronization analysis to event handlers. Each property reads or
 * writes c_RLFA, which is inherited from SyncEventArgs, so a handler's changes go into that shared
 * object. Only Cancel and the master selection can be written. MasterFile and MasterFileIndex are
 * two views of one index.
 */
using System;

namespace ComponentPro.IO.Synchronization
{
	public class SyncAnalysisEventArgs : SyncEventArgs
	{
		public SyncAction[] Actions
		{
			get
			{
				return this.c_RLFA.Actions;
			}
		}

		public bool Cancel
		{
			get
			{
				return this.c_RLFA.Cancel;
			}
			set
			{
				this.c_RLFA.Cancel = value;
			}
		}

		public SyncConflictReason[] ConflictReasons
		{
			get
			{
				return this.c_RLFA.ConflictReasons;
			}
		}

		public FileInfoBase[] Files
		{
			get
			{
				return this.c_RLFA.Files;
			}
		}

		public bool HasConflicts
		{
			get
			{
				SyncConflictReason[] conflictReasons = this.ConflictReasons;
				// Returns true at the first reason other than None. An empty array gives false.
				for (int i = 0; i < conflictReasons.Length; i++)
				{
					if (conflictReasons[i] != SyncConflictReason.None)
					{
						return true;
					}
				}
				return false;
			}
		}

		public DateTime LastSynchronizationDate
		{
			get
			{
				return this.c_RLFA.LastSynchronizationDate;
			}
		}

		public FileInfoBase MasterFile
		{
			get
			{
				int masterFileIndex = this.MasterFileIndex;
				// A negative index gives null instead of an array access.
				if (masterFileIndex < 0)
				{
					return null;
				}
				return this.Files[masterFileIndex];
			}
			set
			{
				// Uses the last match if a file appears twice. A file that is not found gives -1,
				// so MasterFile then reads back as null.
				int masterFileIndex = Array.LastIndexOf<FileInfoBase>(this.Files, value);
				this.MasterFileIndex = masterFileIndex;
			}
		}

		public int MasterFileIndex
		{
			get
			{
				return this.c_RLFA.MasterIndex;
			}
			set
			{
				this.c_RLFA.MasterIndex = value;
			}
		}

		public bool PerformsActions
		{
			get
			{
				SyncAction[] actions = this.Actions;
				for (int i = 0; i < actions.Length; i++)
				{
					// Only actions greater than None count here. Values below None are counted
					// only by PerformsActionsOrSuspendedActions.
					if (actions[i] > SyncAction.None)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool PerformsActionsOrSuspendedActions
		{
			get
			{
				SyncAction[] actions = this.Actions;
				for (int i = 0; i < actions.Length; i++)
				{
					if (actions[i] != SyncAction.None)
					{
						return true;
					}
				}
				return false;
			}
		}

		public string SynchronizationSessionName
		{
			get
			{
				return this.c_RLFA.SessionName;
			}
		}

		internal SyncAnalysisEventArgs(c_NLFA data) : base(data)
		{
		}
	}
}
