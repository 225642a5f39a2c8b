using System.ComponentModel;

namespace ComponentPro.IO
{
	/// <summary>
	/// Base of the file comparers: compares a master file with several target files.
	/// </summary>
	public abstract class FileComparer
	{
		/// <summary>
		/// The operation the comparison runs under; QuickSynchronize sets it.
		/// </summary>
		internal AsyncOperation c_G;

		/// <summary>
		/// Compares files.
		/// </summary>
		/// <param name="masterFile">A <see cref="FileInfoBase"/> value that specifies the master file.</param>
		/// <param name="targetFiles">An array of <see cref="FileInfoBase"/>s that specifies the files
		/// to be compared with the master file.</param>
		/// <returns>One result for each target file, at the same index.</returns>
		public abstract FileComparisonResult[] Compare(FileInfoBase masterFile, FileInfoBase[] targetFiles);
	}

	/// <summary>
	/// Base of the comparers that read the files. A missing (null) target is decided here as
	/// NotEqual; the subclass decides the others.
	/// </summary>
	public abstract class IoFileComparer : FileComparer
	{
		public override FileComparisonResult[] Compare(FileInfoBase masterFile, FileInfoBase[] targetFiles)
		{
			FileComparisonResult[] results = new FileComparisonResult[targetFiles.Length];
			bool[] overrideResults = new bool[targetFiles.Length];
			for (int index = 0; index < targetFiles.Length; index++)
			{
				if (targetFiles[index] == null)
				{
					results[index] = FileComparisonResult.NotEqual;
					overrideResults[index] = true;
				}
			}
			OnCompareFiles(masterFile, targetFiles, ref results, overrideResults);
			return results;
		}

		/// <summary>
		/// Decides the results whose overrideResults entry is false.
		/// </summary>
		protected virtual void OnCompareFiles(FileInfoBase masterFile, FileInfoBase[] targetFiles, ref FileComparisonResult[] results, bool[] overrideResults)
		{
		}
	}
}
