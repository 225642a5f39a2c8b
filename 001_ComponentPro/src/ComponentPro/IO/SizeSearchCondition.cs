using System;

namespace ComponentPro.IO
{
    /// <summary>
    /// Matches an item whose length lies in a range; both ends are inclusive.
    /// </summary>
    public class SizeSearchCondition : SearchCondition
    {
        private readonly long from;
        private readonly long to;

        public SizeSearchCondition(long from, long to) : base(SearchConditionFileTypes.FileOrSymlink)
        {
            this.from = from;
            this.to = to;
        }

        public override bool Matches(FileInfoBase file)
        {
            if (file == null) throw new ArgumentNullException("file");
            long length = file.Length;
            return length >= from && length <= to;
        }
    }
}
