using System.Collections;
using System.Collections.Generic;

namespace ComponentPro.IO
{
    /// <summary>
    /// The items of one multi-file operation, in processing order, with the cursor of the item
    /// to process next.
    /// </summary>
    public class ProgressFileList : IEnumerable<ProgressFileItem>
    {
        private readonly List<ProgressFileItem> _items = new List<ProgressFileItem>();
        private int _next;
        internal FileSystemTransferStatistics _TransferStatistics;
        // New items go to the end of the list instead of after their parent.
        internal bool c_YZK;

        internal ProgressFileList(FileSystemTransferStatistics statistics)
        {
            _TransferStatistics = statistics;
        }

        public int Count
        {
            get { lock (_items) return _items.Count; }
        }

        public ProgressFileItem this[int index]
        {
            get { lock (_items) return _items[index]; }
        }

        internal void Add(ProgressFileItem item)
        {
            lock (_items)
            {
                item.Owner = this;
                _items.Add(item);
                CountItem(item);
            }
        }

        // Counts a new item in the totals of the statistics.
        private void CountItem(ProgressFileItem item)
        {
            if (_TransferStatistics == null || item.SourceFileInfo == null)
                return;
            if (item.SourceFileInfo.IsDirectory)
                _TransferStatistics.AddDirectory();
            else
                _TransferStatistics.AddFile(item.Length);
        }

        internal void Insert(int index, ProgressFileItem item)
        {
            lock (_items)
            {
                item.Owner = this;
                if (index > _items.Count)
                    index = _items.Count;
                _items.Insert(index, item);
                CountItem(item);
                if (index < _next)
                    _next++;
            }
        }

        internal int IndexOf(ProgressFileItem item)
        {
            lock (_items) return _items.IndexOf(item);
        }

        internal void Clear()
        {
            lock (_items)
            {
                _items.Clear();
                _next = 0;
            }
        }

        // The next item to process, or null when all were handed out.
        internal ProgressFileItem c_A7K()
        {
            lock (_items)
            {
                if (_next < _items.Count)
                    return _items[_next++];
                return null;
            }
        }

        // Appends the items of another list.
        internal void c_WVK(ProgressFileList list)
        {
            lock (_items)
            {
                foreach (ProgressFileItem item in list._items)
                    _items.Add(item);
            }
        }

        // Drops a processed item.
        internal void c_Y8K(ProgressFileItem item)
        {
            lock (_items)
            {
                int index = _items.IndexOf(item);
                if (index < 0)
                    return;
                _items.RemoveAt(index);
                if (index < _next)
                    _next--;
            }
        }

        // Starts handing out items from the first one that is not finished.
        internal void c_BGM()
        {
            lock (_items)
            {
                _next = 0;
                while (_next < _items.Count && IsFinished(_items[_next]))
                    _next++;
            }
        }

        // True when every item is finished.
        internal bool c_CGM()
        {
            lock (_items)
            {
                foreach (ProgressFileItem item in _items)
                    if (!IsFinished(item))
                        return false;
                return true;
            }
        }

        private static bool IsFinished(ProgressFileItem item)
        {
            TransferState state = item.State;
            return (int)state >= 60 && (int)state < 90 || state == TransferState.ItemSkipped;
        }

        public IEnumerator<ProgressFileItem> GetEnumerator()
        {
            lock (_items) return new List<ProgressFileItem>(_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
