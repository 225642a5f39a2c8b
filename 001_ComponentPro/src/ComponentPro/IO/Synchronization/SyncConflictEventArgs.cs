using System;

namespace ComponentPro.IO.Synchronization
{
	/// <summary>
	/// ChosenMasterFileIndex and OriginalMasterFileIndex are stored separately, so a handler can
	/// change the choice while the original index stays readable.
	/// </summary>
	public class SyncConflictEventArgs : SyncEventArgs
	{
		public SyncAction[] Actions
		{
			get
			{
				return this.c_RLFA.c_LJN;
			}
		}

		public bool Cancel
		{
			get
			{
				return this.c_RLFA.c_OEM;
			}
			set
			{
				this.c_RLFA.c_OEM = value;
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
				return this.Files[chosenMasterFileIndex];
			}
			set
			{
				// An unknown or null file yields -1 and clears the chosen master.
				int chosenMasterFileIndex = Array.LastIndexOf<FileInfoBase>(this.Files, value);
				this.ChosenMasterFileIndex = chosenMasterFileIndex;
			}
		}

		public int ChosenMasterFileIndex
		{
			get
			{
				return this.c_RLFA.c_TLFA;
			}
			set
			{
				this.c_RLFA.c_TLFA = value;
			}
		}

		public SyncConflictReason[] ConflictReasons
		{
			get
			{
				return this.c_RLFA.c_DNFA;
			}
		}

		public FileInfoBase[] Files
		{
			get
			{
				return this.c_RLFA.c_B7K;
			}
		}

		public bool HasConflicts
		{
			get
			{
				SyncConflictReason[] conflictReasons = this.ConflictReasons;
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
				return this.c_RLFA.c_WLFA;
			}
		}

		/// <summary>
		/// Returns null when the original index is negative, meaning no master was chosen before
		/// the conflict.
		/// </summary>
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
				return this.c_RLFA.c_LNFA;
			}
		}

		public string SynchronizationSessionName
		{
			get
			{
				return this.c_RLFA.c_YTA;
			}
			set
			{
				this.c_RLFA.c_YTA = value;
			}
		}

		internal SyncConflictEventArgs(c_NLFA data) : base(data)
		{
		}
	}
}
