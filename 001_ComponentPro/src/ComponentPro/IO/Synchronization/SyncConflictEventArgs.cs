/*
 * Lets conflict handlers inspect a conflict and pick which file wins, through the shared c_RLFA
 * object. The chosen master is stored in MasterIndex and can be written. The original master comes
 * from SuggestedIndex and is read-only, so both choices can be compared after a change.
 */
using System;

namespace ComponentPro.IO.Synchronization
{
	public class SyncConflictEventArgs : SyncEventArgs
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

		public FileInfoBase ChosenMasterFile
		{
			get
			{
				int chosenMasterFileIndex = this.ChosenMasterFileIndex;
				if (chosenMasterFileIndex < 0)
				{
					return null;
				}
				// Uses the chosen index without a range check, so a value set past the end of
				// Files throws here.
				return this.Files[chosenMasterFileIndex];
			}
			set
			{
				// Uses the last match if a file appears twice. A file missing from Files gives -1,
				// so ChosenMasterFile then reads back as null.
				int chosenMasterFileIndex = Array.LastIndexOf<FileInfoBase>(this.Files, value);
				this.ChosenMasterFileIndex = chosenMasterFileIndex;
			}
		}

		public int ChosenMasterFileIndex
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
				// Stops at the first reason other than None. An empty array gives false.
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

		public FileInfoBase OriginalMasterFile
		{
			get
			{
				int originalMasterFileIndex = this.OriginalMasterFileIndex;
				if (originalMasterFileIndex < 0)
				{
					return null;
				}
				return this.Files[originalMasterFileIndex];
			}
		}

		public int OriginalMasterFileIndex
		{
			get
			{
				return this.c_RLFA.SuggestedIndex;
			}
		}

		public string SynchronizationSessionName
		{
			get
			{
				return this.c_RLFA.SessionName;
			}
			set
			{
				this.c_RLFA.SessionName = value;
			}
		}

		internal SyncConflictEventArgs(c_NLFA data) : base(data)
		{
		}
	}
}
