using System;
using System.IO;

namespace ComponentPro.IO
{
	/// <summary>
	/// A file comparer that compares the files' data byte by byte.
	/// </summary>
	public class FileContentComparer : IoFileComparer
	{
		/// <summary>
		/// When set, a target that holds the start of the master's data is Resumable.
		/// </summary>
		private readonly bool checkResumability;

		/// <summary>
		/// The transferrer the comparison runs under; the synchronizer sets it.
		/// </summary>
		internal object ownerItemIdentity;

		public FileContentComparer()
			: this(false)
		{
		}

		public FileContentComparer(bool checkForResumability)
		{
			checkResumability = checkForResumability;
		}

		protected override void OnCompareFiles(FileInfoBase masterFile, FileInfoBase[] targetFiles, ref FileComparisonResult[] results, bool[] overrideResults)
		{
			for (int index = 0; index < results.Length; index++)
			{
				if (!overrideResults[index])
					results[index] = CompareData(masterFile, targetFiles[index]);
			}
		}

		private FileComparisonResult CompareData(FileInfoBase masterFile, FileInfoBase targetFile)
		{
			long masterLength = masterFile.Length;
			long targetLength = targetFile.Length;
			// A longer target never matches; a shorter one can only be Resumable.
			if (targetLength > masterLength || (targetLength < masterLength && !checkResumability))
				return FileComparisonResult.NotEqual;

			byte[] masterBuffer = new byte[16 * 1024];
			byte[] targetBuffer = new byte[masterBuffer.Length];
			using (Stream master = masterFile.OpenRead(FileShare.Read))
			using (Stream target = targetFile.OpenRead(FileShare.Read))
			{
				// Only the target's length is read from both, so a shorter target is compared
				// with the start of the master.
				for (long remaining = targetLength; remaining > 0; )
				{
					int count = (int)Math.Min(remaining, targetBuffer.Length);
					if (ReadFully(target, targetBuffer, count) != count || ReadFully(master, masterBuffer, count) != count)
						return FileComparisonResult.NotEqual;
					for (int i = 0; i < count; i++)
					{
						if (masterBuffer[i] != targetBuffer[i])
							return FileComparisonResult.NotEqual;
					}
					remaining -= count;
				}
			}
			return targetLength == masterLength ? FileComparisonResult.Equal : FileComparisonResult.Resumable;
		}

		private static int ReadFully(Stream stream, byte[] buffer, int count)
		{
			int total = 0;
			int read;
			while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
				total += read;
			return total;
		}
	}
}
