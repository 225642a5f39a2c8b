using System;

namespace ComponentPro.IO
{
    /// <summary>
    /// Matches an item whose last write time lies in a range; both ends are inclusive.
    /// </summary>
    public class TimeSearchCondition : SearchCondition
    {
        private readonly DateTime from;
        private readonly DateTime to;

        public TimeSearchCondition(DateTime from, DateTime to) : base(SearchConditionFileTypes.FileOrSymlink)
        {
            this.from = from;
            this.to = to;
        }

        public override bool Matches(FileInfoBase file)
        {
            if (file == null) throw new ArgumentNullException("file");
            DateTime time = file.LastWriteTime;
            return time >= from && time <= to;
        }
    }
}
