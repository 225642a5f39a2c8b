using System.Collections;

namespace ComponentPro.IO.Synchronization
{
	/// <summary>
	/// Sorts item indexes, which are boxed ints, in ascending order.
	/// </summary>
	internal class ItemIndexComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			return ((int)x).CompareTo((int)y);
		}
	}
}
