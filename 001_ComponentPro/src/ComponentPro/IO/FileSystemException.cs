/*
 * Defines the exception raised for file system failures. It carries a status code, optional source
 * and destination items, and a cancel flag. Each constructor overload forwards to a fuller one and
 * then sets the fields it adds, so status, items and the cancel flag can each be supplied or left
 * at their defaults. Beyond the base exception data, serialization writes and reads only the
 * status.
 */
using System;
using ComponentPro;
using System.Security.Permissions;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace ComponentPro.IO
{
    [Serializable]
    public class FileSystemException : Exception
    {
        /// <summary>
        /// The item being processed when the failure occurred; it can also be set internally after
        /// construction.
        /// </summary>
        private FileInfoBase sourceItem;
        private FileInfoBase destinationItem;
        /// <summary>
        /// Set only by the internal constructors; the public constructors leave it false.
        /// </summary>
        private bool cancel;
        /// <summary>
        /// Fixed at construction; overloads without a status use UnknownError.
        /// </summary>
        private readonly FileSystemExceptionStatus status;

        public FileSystemException(string message) : base(message)
        {
            this.status = FileSystemExceptionStatus.UnknownError;
        }

        public FileSystemException(string message, FileSystemExceptionStatus status) : base(message)
        {
            this.status = status;
        }

        public FileSystemException(string message, Exception innerException, FileSystemExceptionStatus status, FileInfoBase sourceItem, FileInfoBase destinationItem)
          : this(message, innerException, status)
        {
            this.sourceItem = sourceItem;
            this.destinationItem = destinationItem;
        }

        /// <summary>
        /// A null progress item gives null source and destination items instead of throwing.
        /// </summary>
        internal FileSystemException(string message, Exception innerException, FileSystemExceptionStatus status, bool cancel, ProgressFileItem item)
          : this(message, innerException, status, cancel, item != null ? item.SourceFileInfo : (FileInfoBase) null, item != null ? item.DestinationFileInfo : (FileInfoBase) null)
        {
        }

        /// <summary>
        /// The five-argument public constructor runs first and sets the message, inner exception,
        /// status and items; this one then adds the cancel flag.
        /// </summary>
        internal FileSystemException(string message, Exception innerException, FileSystemExceptionStatus status, bool cancel, FileInfoBase sourceItem, FileInfoBase destinationItem)
          : this(message, innerException, status, sourceItem, destinationItem)
        {
            this.cancel = cancel;
        }

        /// <summary>
        /// Defaults the status to UnknownError and leaves both items null.
        /// </summary>
        public FileSystemException(string message, Exception innerException) : this(message, innerException, FileSystemExceptionStatus.UnknownError)
        {
        }

        internal FileSystemException(string message, Exception innerException, bool cancel)
          : this(message, innerException)
        {
            this.cancel = cancel;
        }

        public FileSystemException(string message, Exception innerException, FileSystemExceptionStatus status)
          : base(message, innerException)
        {
            this.status = status;
        }

        internal FileSystemException(string message, Exception innerException, FileSystemExceptionStatus status, bool cancel)
          : this(message, innerException, status)
        {
            this.cancel = cancel;
        }

        /// <summary>
        /// Restores the status written by GetObjectData. The items and the cancel flag are not in
        /// the serialized data, so they come back as null and false.
        /// </summary>
        protected FileSystemException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            this.status = (FileSystemExceptionStatus) info.GetValue("status", typeof (FileSystemExceptionStatus));
        }

        /// <summary>
        /// Adds the status under the key "status", the same name the deserializing constructor
        /// reads.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            info.AddValue("status", (object) this.status);
        }

        public bool Cancel
        {
            get
            {
                return this.cancel;
            }
        }

        public FileSystemExceptionStatus Status
        {
            get
            {
                return this.status;
            }
        }

        /// <summary>
        /// Null when the exception was built without an item, for example by the message-only
        /// constructors.
        /// </summary>
        public FileInfoBase SourceItem
        {
            get
            {
                return this.sourceItem;
            }
            internal set
            {
                this.sourceItem = value;
            }
        }

        public FileInfoBase DestinationItem
        {
            get
            {
                return this.destinationItem;
            }
            internal set
            {
                this.destinationItem = value;
            }
        }
    }
}
