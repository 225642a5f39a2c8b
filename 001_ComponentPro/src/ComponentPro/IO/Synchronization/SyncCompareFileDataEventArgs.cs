/*
 * Gives file-data comparison handlers the same c_RLFA state as the other synchronization events. A
 * handler may set ComparisonResults and the session name, while the master file is read-only here.
 * MasterFile looks up Files by MasterFileIndex.
 */
using System;

namespace ComponentPro.IO.Synchronization
{
	public class SyncCompareFileDataEventArgs : SyncEventArgs
	{
		public bool AllowComparison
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

		public FileInfoBase[] Files
		{
			get
			{
				return this.c_RLFA.Files;
			}
		}

		public FileComparisonResult[] ComparisonResults
		{
			get
			{
				return this.c_RLFA.ComparisonResults;
			}
			set
			{
				this.c_RLFA.ComparisonResults = value;
			}
		}

		public FileInfoBase[] FilesToCompare
		{
			get
			{
				return this.c_RLFA.FilesToCompare;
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
				// A negative master index gives null.
				if (masterFileIndex < 0)
				{
					return null;
				}
				return this.Files[masterFileIndex];
			}
		}

		public int MasterFileIndex
		{
			get
			{
				return this.c_RLFA.MasterIndex;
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

		internal SyncCompareFileDataEventArgs(c_NLFA data) : base(data)
		{
		}
	}
}
