using System;

namespace ComponentPro.IO.Synchronization
{
	/// <summary>
	/// AllowComparison shares its storage with Cancel in the other event args, so the same flag is
	/// read with a different meaning.
	/// </summary>
	public class SyncCompareFileDataEventArgs : SyncEventArgs
	{
		public bool AllowComparison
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

		public FileInfoBase[] Files
		{
			get
			{
				return this.c_RLFA.c_B7K;
			}
		}

		/// <summary>
		/// A handler can replace the whole result array; the setter stores it as given.
		/// </summary>
		public FileComparisonResult[] ComparisonResults
		{
			get
			{
				return this.c_RLFA.c_HNFA;
			}
			set
			{
				this.c_RLFA.c_HNFA = value;
			}
		}

		public FileInfoBase[] FilesToCompare
		{
			get
			{
				return this.c_RLFA.c_JNFA;
			}
		}

		public DateTime LastSynchronizationDate
		{
			get
			{
				return this.c_RLFA.c_WLFA;
			}
		}

		public FileInfoBase MasterFile
		{
			get
			{
				int masterFileIndex = this.MasterFileIndex;
				if (masterFileIndex < 0)
				{
					return null;
				}
				return this.Files[masterFileIndex];
			}
		}

		/// <summary>
		/// Read-only here, so the master choice cannot be changed during comparison.
		/// </summary>
		public int MasterFileIndex
		{
			get
			{
				return this.c_RLFA.c_TLFA;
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

		internal SyncCompareFileDataEventArgs(c_NLFA data) : base(data)
		{
		}
	}
}
