/*
 * Per-run state that a Synchronizer's analysis, conflict, comparison, folder and metadata events
 * share. The constructor creates one event-arguments object of each kind bound to this context,
 * and each Raise method hands that same object to the owner's On method only when the owner's
 * matching flag is set. Progress is the exception: it always builds a new arguments object. The
 * Set methods load the fields a raise will expose, so callers set state first and raise
 * afterwards. Fields such as Files, Actions and MasterIndex are shared by several events and are
 * overwritten by each Set call.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Xml;
using ComponentPro.IO;
using ComponentPro.IO.Synchronization;


internal class SyncEventContext
{
    /// <summary>
    /// Created once per context and passed to progress arguments by the state-only RaiseProgress
    /// overload.
    /// </summary>
    public FileSystemTransferStatistics Statistics = new FileSystemTransferStatistics();
    public SyncAction[] Actions;
    public bool Cancel;
    public bool AllowMetaDataFileDataAccess = true;
    public SyncConflictReason[] ConflictReasons;
    public bool AuxiliaryFlag;
    public readonly Synchronizer Owner;
    public FileInfoBase CurrentFolder;
    public FileInfoBase[] Files;
    public FileComparisonResult[] ComparisonResults;
    public FileInfoBase[] FilesToCompare;
    public FileInfoBase CurrentFile;
    public FileInfoBase[] Folders;
    public bool StateFlag1;
    public bool StateFlag2;
    public FileInfoBase[] Items;
    public object Tag;
    public DateTime LastSynchronizationDate;
    public int MasterIndex;
    public FileInfoBase MetaDataFile;
    public FileInfoBase MetaDataItem;
    public XmlReader MetaDataXmlReader;
    public string SessionName = string.Empty;
    public SyncOptions Options;
    /// <summary>
    /// Starts at -1 and is written only by SetConflict.
    /// </summary>
    public int SuggestedIndex = -1;
    public Hashtable[] ItemTables;
    /// <summary>
    /// Passed as sender to every handler except progress, which receives this context instead.
    /// </summary>
    protected object Sender;
    public SyncResult Result = SyncResult.None;
    public object State;

    public SyncEventContext(Synchronizer synchronizer, object state, object sender, AsyncOperation operation)
    {
        Sender = sender;
        Owner = synchronizer;
        State = state;
        Operation = operation;

        // -1 is the starting master index, before any Set method picks an item.
        MasterIndex = -1;

        // Stays at DateTime.MaxValue until SetLoadingMetaData or SetMetaData assigns a date.
        LastSynchronizationDate = DateTime.MaxValue;

        // Each arguments object receives this context, so all of them are bound to the fields set
        // by the Set methods.
        LoadingMetaDataArgs = new LoadingSyncMetaDataEventArgs(this);
        MetaDataArgs = new SyncMetaDataEventArgs(this);
        CompareFileDataArgs = new SyncCompareFileDataEventArgs(this);
        ConflictArgs = new SyncConflictEventArgs(this);
        GetFileFromFolderArgs = new GetSyncFileFromFolderEventArgs(this);
        AnalysisArgs = new SyncAnalysisEventArgs(this);
        FolderProgressionArgs = new FolderSyncProgressionEventArgs(this);
        FolderAnalysisArgs = new SyncFolderAnalysisEventArgs(this);
    }

    public bool RaiseAnalysis()
    {
        if (Owner.HasAnalysisHandler)
            Owner.OnAnalysis(Sender, AnalysisArgs);

        // Returns AnalysisArgs.Cancel whether or not a handler ran, so a value left there earlier
        // still counts.
        return AnalysisArgs.Cancel;
    }

    public void RaiseCompareFileData()
    {
        // Gated by UseCompareFileDataEvent rather than a handler check like the other events.
        if (Owner.UseCompareFileDataEvent)
            Owner.OnCompareFileData(Sender, CompareFileDataArgs);
    }

    public int RaiseConflict()
    {
        if (Owner.HasSyncConflictHandler)
            Owner.OnConflict(Sender, ConflictArgs);

        // Clamps an out-of-range choice: with 2 files, a handler that picks 2 gets -1. Files must
        // be set first, or Length throws. Negative values other than -1 pass through unchanged.
        if (ConflictArgs.ChosenMasterFileIndex >= Files.Length)
            ConflictArgs.ChosenMasterFileIndex = -1;

        return ConflictArgs.ChosenMasterFileIndex;
    }

    public bool RaiseError(Exception exception)
    {
        return false;
    }

    public void RaiseFolderOperationAnalysis()
    {
        if (Owner.HasSyncFolderAnalysisHandler)
            Owner.OnFolderOperationAnalysis(Sender, FolderAnalysisArgs);
    }

    public void RaiseFolderSynchronizationProgression()
    {
        if (Owner.HasApiSyncProgressHandler)
            Owner.OnFolderSynchronizationProgression(Sender, FolderProgressionArgs);
    }

    public void RaiseGettingSyncFileFromFolder()
    {
        if (Owner.HasGetSyncFileFromFolderHandler)
            Owner.OnGettingSynchronizationFileFromFolder(Sender, GetFileFromFolderArgs);
    }

    public void RaiseLoadingMetaData()
    {
        if (Owner.HasLoadingSyncMetadataHandler)
            Owner.OnLoadingMetaData(Sender, LoadingMetaDataArgs);
    }

    public void RaiseMetaDataLoaded()
    {
        if (Owner.HasMetadataLoadedHandler)
            Owner.OnMetaDataLoaded(Sender, LoadingMetaDataArgs);
    }

    public void RaiseMetaDataSaved()
    {
        if (Owner.HasMetadataSavedHandler)
            Owner.OnMetaDataSaved(Sender, MetaDataArgs);
    }

    /// <summary>
    /// Not gated by any handler flag; every call builds fresh arguments from Operation and sends
    /// them with this context as sender.
    /// </summary>
    public void RaiseProgress(TransferState state, Int64 transferred, Int64 total, ProgressFileItem item)
    {
        FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(Operation, state, transferred, total, item);

        Owner.OnProgress(this, e);
    }

    public void RaiseProgress(TransferState state)
    {
        FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(Operation, state, Statistics);

        Owner.OnProgress(this, e);
    }

    public void RaiseSavingMetaData()
    {
        if (Owner.HasSavingMetadataHandler)
            Owner.OnSavingMetaData(Sender, MetaDataArgs);
    }

    #region Propery setters
    /// <summary>
    /// Shorthand that passes false for every copy flag.
    /// </summary>
    public void SetAnalysis(FileInfoBase[] files, int masterIndex, SyncAction[] actions, SyncConflictReason[] reasons, bool cancel)
    {
        SetAnalysis(files, false, masterIndex, actions, false, reasons, false, cancel);
    }

    /// <summary>
    /// Each array goes through Synchronizer.c_RNFA with the current field, the new data and its
    /// copy flag. Files, MasterIndex, Actions and Cancel are the same fields the conflict and
    /// folder setters write.
    /// </summary>
    public void SetAnalysis(FileInfoBase[] files, bool copyFiles, int masterIndex, SyncAction[] actions, bool copyActions, SyncConflictReason[] reasons, bool copyReasons, bool cancel)
    {
        Files = (FileInfoBase[])Synchronizer.c_RNFA(Files, files, copyFiles);
        MasterIndex = masterIndex;
        Actions = (SyncAction[])Synchronizer.c_RNFA(Actions, actions, copyActions);
        ConflictReasons = (SyncConflictReason[])Synchronizer.c_RNFA(ConflictReasons, reasons, copyReasons);
        Cancel = cancel;
    }

    public void SetCompareFileData(bool allowComparison, FileComparisonResult[] results, FileInfoBase[] files, FileInfoBase[] filesToCompare, int masterIndex)
    {
        SetCompareFileData(allowComparison, results, false, files, false, filesToCompare, true, masterIndex);
    }

    public void SetCompareFileData(bool allowComparison, FileComparisonResult[] results, bool copyResults, FileInfoBase[] files, bool copyFiles, FileInfoBase[] filesToCompare, bool copyFilesToCompare, int masterIndex)
    {
        // Only true is accepted; the short overload always passes true, so it cannot reach this
        // exception.
        if (copyFilesToCompare != true)
            throw new ArgumentException("copyFilesToCompare at false is not supported yet.", "copyFilesToCompare");

        // Written straight onto the arguments object rather than into a context field.
        CompareFileDataArgs.AllowComparison = allowComparison;
        ComparisonResults = (FileComparisonResult[])Synchronizer.c_RNFA(ComparisonResults, results, copyResults);
        Files = (FileInfoBase[])Synchronizer.c_RNFA(Files, files, copyFiles);
        // Uses the element-type form of c_RNFA, so the copy flag has no effect beyond the check
        // above.
        FilesToCompare = (FileInfoBase[])Synchronizer.c_RNFA(FilesToCompare, filesToCompare, typeof(FileInfoBase));
        MasterIndex = masterIndex;
    }

    public void SetConflict(FileInfoBase[] files, SyncConflictReason[] reasons, SyncAction[] actions, int suggestedIndex, int masterIndex, bool cancel)
    {
        SetConflict(files, false, reasons, false, actions, false, suggestedIndex, masterIndex, cancel);
    }

    /// <summary>
    /// Sets SuggestedIndex alongside the shared fields, and only this setter does so.
    /// </summary>
    public void SetConflict(FileInfoBase[] files, bool copyFiles, SyncConflictReason[] reasons, bool copyReasons, SyncAction[] actions, bool copyActions, int suggestedIndex, int masterIndex, bool cancel)
    {
        Files = (FileInfoBase[])Synchronizer.c_RNFA(Files, files, copyFiles);
        ConflictReasons = (SyncConflictReason[])Synchronizer.c_RNFA(ConflictReasons, reasons, copyReasons);
        Actions = (SyncAction[])Synchronizer.c_RNFA(Actions, actions, copyActions);
        SuggestedIndex = suggestedIndex;
        MasterIndex = masterIndex;
        Cancel = cancel;
    }

    public void SetFolderAnalysis(FileInfoBase[] folders, int masterFolderIndex, SyncAction[] actions)
    {
        SetFolderAnalysis(folders, false, masterFolderIndex, actions, false);
    }

    public void SetFolderAnalysis(FileInfoBase[] folders, bool copyFolders, int masterFolderIndex, SyncAction[] actions, bool copyActions)
    {
        // MasterIndex holds the folder master here, in the same field used for the file master by
        // the analysis and conflict setters.
        Folders = (FileInfoBase[])Synchronizer.c_RNFA(Folders, folders, copyFolders);
        MasterIndex = masterFolderIndex;
        Actions = (SyncAction[])Synchronizer.c_RNFA(Actions, actions, copyActions);
    }
    #endregion

    public void SetFolderProgression(FileInfoBase folder, ArrayList items, SyncOptions options, bool cloneOptions, int index, FileInfoBase metaDataItem, ArrayList irrelevantIndexes, SearchCondition searchCondition, bool flag, bool cancel, bool abort)
    {
        FolderSyncProgressionEventArgs args = FolderProgressionArgs;

        CurrentFolder = folder;
        // The ArrayList is turned into a FileInfoBase array through the element-type form of
        // c_RNFA; IrrelevantItemIndexes is converted the same way to int[].
        Items = (FileInfoBase[])Synchronizer.c_RNFA(Items, items, typeof(FileInfoBase));
        // When cloneOptions is true, later changes to the caller's options object do not reach
        // Options; a null options with cloning throws.
        Options = cloneOptions ? (SyncOptions)options.Clone() : options;
        MasterIndex = index;
        MetaDataItem = metaDataItem;
        args.IrrelevantItemIndexes = (int[])Synchronizer.c_RNFA(args.IrrelevantItemIndexes, irrelevantIndexes, typeof(int));
        args.SearchCondition = searchCondition;
        // Cancel is stored on the context, while Abort is set directly on the progression
        // arguments.
        Cancel = cancel;
        args.Abort = abort;
    }

    /// <summary>
    /// Leaves Items and MasterIndex as they were; use the array overloads to replace them.
    /// </summary>
    public void SetFileFromFolder(FileInfoBase file, FileInfoBase folder)
    {
        CurrentFile = file;
        CurrentFolder = folder;
    }

    public void SetFileFromFolder(FileInfoBase[] items, int index, FileInfoBase file, FileInfoBase folder)
    {
        SetFileFromFolder(items, false, index, file, folder);
    }

    public void SetFileFromFolder(FileInfoBase[] items, bool copyItems, int index, FileInfoBase file, FileInfoBase folder)
    {
        Items = (FileInfoBase[])Synchronizer.c_RNFA(Items, items, copyItems);
        MasterIndex = index;
        CurrentFile = file;
        CurrentFolder = folder;
    }

    /// <summary>
    /// Writes the same fields as SetMetaData, so loading and saving events read one shared set of
    /// metadata values.
    /// </summary>
    public void SetLoadingMetaData(FileInfoBase metaDataItem, FileInfoBase metaDataFile, XmlReader reader, XmlWriter writer, string sessionName, DateTime lastSynchronizationDate, bool allowDataAccess)
    {
        MetaDataItem = metaDataItem;
        MetaDataFile = metaDataFile;
        MetaDataXmlReader = reader;
        MetaDataXmlWriter = writer;
        SessionName = sessionName;
        LastSynchronizationDate = lastSynchronizationDate;
        AllowMetaDataFileDataAccess = allowDataAccess;
    }

    public void SetMetaData(FileInfoBase metaDataItem, FileInfoBase metaDataFile, XmlReader reader, XmlWriter writer, string sessionName, DateTime lastSynchronizationDate, bool allowDataAccess)
    {
        MetaDataItem = metaDataItem;
        MetaDataFile = metaDataFile;
        MetaDataXmlReader = reader;
        MetaDataXmlWriter = writer;
        SessionName = sessionName;
        LastSynchronizationDate = lastSynchronizationDate;
        AllowMetaDataFileDataAccess = allowDataAccess;
    }
    public XmlWriter MetaDataXmlWriter;
    public AsyncOperation Operation;
    /// <summary>
    /// The arguments fields below are filled once by the constructor and reused for every raise.
    /// </summary>
    public SyncAnalysisEventArgs AnalysisArgs;
    public SyncCompareFileDataEventArgs CompareFileDataArgs;
    public SyncConflictEventArgs ConflictArgs;
    public SyncFolderAnalysisEventArgs FolderAnalysisArgs;
    public FolderSyncProgressionEventArgs FolderProgressionArgs;
    public GetSyncFileFromFolderEventArgs GetFileFromFolderArgs;
    public LoadingSyncMetaDataEventArgs LoadingMetaDataArgs;
    public SyncMetaDataEventArgs MetaDataArgs;
}
