using System;
using System.Collections;

namespace ComponentPro.IO
{
	/// <summary>
	/// Sorts FileInfoBase items by one of their properties, in ascending order; a null item comes
	/// first.
	/// </summary>
	public class FileInfoComparer : IComparer
	{
		private readonly FileInfoComparisonMethod method;

		public FileInfoComparer(FileInfoComparisonMethod method)
		{
			this.method = method;
		}

		public int Compare(object x, object y)
		{
			FileInfoBase a = (FileInfoBase)x;
			FileInfoBase b = (FileInfoBase)y;
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			switch (method)
			{
				case FileInfoComparisonMethod.Size:
					return a.Length.CompareTo(b.Length);
				case FileInfoComparisonMethod.CreationDate:
					return a.CreationTime.CompareTo(b.CreationTime);
				case FileInfoComparisonMethod.LastWriteTime:
					return a.LastWriteTime.CompareTo(b.LastWriteTime);
				case FileInfoComparisonMethod.LastAccessTime:
					return a.LastAccessTime.CompareTo(b.LastAccessTime);
				case FileInfoComparisonMethod.Attributes:
					return ((int)a.Attributes).CompareTo((int)b.Attributes);
				case FileInfoComparisonMethod.Type:
					// Directories first, then files, then symlinks.
					return TypeRank(a).CompareTo(TypeRank(b));
				default:
					return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
			}
		}

		private static int TypeRank(FileInfoBase file)
		{
			return file.IsDirectory ? 0 : file.IsFile ? 1 : 2;
		}

		/// <summary>
		/// Compares two times at the given resolution: both are cut down to whole seconds, two
		/// seconds, minutes or days first. With None the times are compared exactly.
		/// </summary>
		public static int CompareDates(DateTime a, DateTime b, TimeResolution resolution)
		{
			long unit;
			switch (resolution)
			{
				case TimeResolution.Seconds:
					unit = TimeSpan.TicksPerSecond;
					break;
				case TimeResolution.TwoSeconds:
					unit = 2 * TimeSpan.TicksPerSecond;
					break;
				case TimeResolution.Minutes:
					unit = TimeSpan.TicksPerMinute;
					break;
				case TimeResolution.Days:
					unit = TimeSpan.TicksPerDay;
					break;
				default:
					unit = 1;
					break;
			}
			return (a.Ticks / unit).CompareTo(b.Ticks / unit);
		}
	}
}
