/*
 * Event data raised once for each directory listing entry. It carries the raw listing line and the
 * parsed item, which are fixed at construction, and two flags the handler may set. Skip leaves
 * this item out and Cancel stops the enumeration; the internal read-only SkipItem and
 * CancelEnumeration return the same fields for the listing code to check after the handler
 * returns.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    [Serializable]
    public class SftpListItemReceivedEventArgs : AsyncEventArgs
    {
        private readonly string rawLine;
        private readonly SftpFileInfo file;
        private bool cancel;
        private bool skip;

        public string RawLine
        {
            get
            {
                return rawLine;
            }
        }

        public SftpFileInfo File
        {
            get
            {
                return file;
            }
        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }

        public bool Skip
        {
            get
            {
                return skip;
            }
            set
            {
                skip = value;
            }
        }

        /// <summary>
        /// Read-only view of the same field that Skip sets.
        /// </summary>
        internal bool SkipItem
        {
            get
            {
                return skip;
            }
        }

        /// <summary>
        /// Read-only view of the same field that Cancel sets.
        /// </summary>
        internal bool CancelEnumeration
        {
            get
            {
                return cancel;
            }
        }

        internal SftpListItemReceivedEventArgs(string rawLine, SftpFileInfo file, AsyncOperation asyncOp)
            : base(asyncOp)
        {
            this.rawLine = rawLine;
            this.file = file;
        }
    }
}
