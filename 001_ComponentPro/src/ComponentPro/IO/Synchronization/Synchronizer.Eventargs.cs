/*
 * Event-argument types for synchronization callbacks that keep no state of their own. Every
 * property reads or writes through c_RLFA, inherited from SyncEventArgs, and each instance is
 * bound at construction to the SyncEventContext handed to the base constructor.
 * SyncFolderAnalysisEventArgs gives handlers a read-only view of a folder analysis, and
 * SyncMetaDataEventArgs lets them read and replace metadata settings. LoadingSyncMetaDataEventArgs
 * adds a cancel flag on top of that. SyncEventContext builds one instance of each kind and reuses
 * it every time that event is raised.
 */
using System;
using System.Xml;
namespace ComponentPro.IO.Synchronization
{
    public class SyncFolderAnalysisEventArgs : SyncEventArgs
    {
        /// <summary>
        /// Internal, so only code in this assembly, such as SyncEventContext, creates these
        /// arguments.
        /// </summary>
        internal SyncFolderAnalysisEventArgs(SyncEventContext context)
            : base(context)
        {
        }

        public SyncAction[] Actions
        {
            get { return c_RLFA.Actions; }
        }

        public FileInfoBase[] Folders
        {
            get { return c_RLFA.Folders; }
        }

        /// <summary>
        /// Yields null when MasterFolderIndex is negative, for example -1 means no master folder
        /// was chosen; an index of 1 returns the second entry of Folders.
        /// </summary>
        public FileInfoBase MasterFolder
        {
            get
            {
                int index = this.MasterFolderIndex;
                return index < 0 ? null : this.Folders[index];
            }
        }

        public int MasterFolderIndex
        {
            get { return c_RLFA.MasterIndex; }
        }

        public string SynchronizationSessionName
        {
            get { return c_RLFA.SessionName; }
        }
    }

    /// <summary>
    /// Unlike the folder analysis arguments, these properties are writable, so a handler can change
    /// the metadata values the synchronizer reads back from c_RLFA.
    /// </summary>
    public class SyncMetaDataEventArgs : SyncEventArgs
    {
        internal SyncMetaDataEventArgs(SyncEventContext context)
            : base(context)
        {
        }

        private object Tag
        {
            get { return c_RLFA.Tag; }
            set { c_RLFA.Tag = value; }
        }

        public bool AllowMetaDataFileDataAccess
        {
            get { return c_RLFA.AllowMetaDataFileDataAccess; }
            set { c_RLFA.AllowMetaDataFileDataAccess = value; }
        }

        public DateTime LastSynchronizationDate
        {
            get { return c_RLFA.LastSynchronizationDate; }
            set { c_RLFA.LastSynchronizationDate = value; }
        }

        public FileInfoBase MetaDataFile
        {
            get { return c_RLFA.MetaDataFile; }
            set { c_RLFA.MetaDataFile = value; }
        }

        public FileInfoBase MetaDataItem
        {
            get { return c_RLFA.MetaDataItem; }
            set { c_RLFA.MetaDataItem = value; }
        }

        public System.Xml.XmlReader MetaDataXmlReader
        {
            get { return c_RLFA.MetaDataXmlReader; }
            set { c_RLFA.MetaDataXmlReader = value; }
        }

        public System.Xml.XmlWriter MetaDataXmlWriter
        {
            get { return c_RLFA.MetaDataXmlWriter; }
            set { c_RLFA.MetaDataXmlWriter = value; }
        }

        public string SynchronizationSessionName
        {
            get { return c_RLFA.SessionName; }
            set { c_RLFA.SessionName = value; }
        }
    }

    /// <summary>
    /// Shares every metadata property with its base and only adds Cancel.
    /// </summary>
    public class LoadingSyncMetaDataEventArgs : SyncMetaDataEventArgs
    {
        internal LoadingSyncMetaDataEventArgs(SyncEventContext context)
            : base(context)
        {
        }

        public bool Cancel
        {
            get { return c_RLFA.Cancel; }
            set { c_RLFA.Cancel = value; }
        }
    }
}
