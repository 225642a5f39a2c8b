namespace ComponentPro.IO.Synchronization
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Text;
	using System.Xml;

	using ComponentPro.Diagnostics;

	/// <summary>
	/// Provides methods to synchronize differing file system items.
	/// </summary>
	public class Synchronizer : ITraceSource, IAsyncInvoker
	{
		#region internal classes

		private class ArrayList : System.Collections.ArrayList
		{
			#region constructors

			public ArrayList() {}

			public ArrayList(ICollection items) : base(items) {}

			public ArrayList(int capacity) : base(capacity) {}

			#endregion constructors
		}

		#endregion internal classes

		#region constructors

		/// <summary>
		/// Creates a new instance of the <see cref="Synchronizer"/> class.
		/// </summary>
		public Synchronizer() {}

		#endregion constructors

		#region internal methods

		/// <summary>
		/// With canCopyTo set, copies into the target when the lengths match and clones otherwise.
		/// Without it, the source array itself is returned, shared rather than copied.
		/// </summary>
		internal static Array c_RNFA(Array copyTo, Array copyFrom, bool canCopyTo)
		{
			if (canCopyTo && copyFrom != null)
			{
				if (copyTo != null)
				{
					int len;
					if (copyTo.Length == (len = copyFrom.Length))
					{
						Array.Copy(copyFrom, copyTo, len);
						return copyTo;
					}
				}

				copyTo = (Array) copyFrom.Clone();
				return copyTo;
			}

			copyTo = copyFrom;
			return copyTo;
		}

		/// <summary>
		/// Returns null for a null source. The target is reused only when its length matches,
		/// otherwise a new array of the given element type is made.
		/// </summary>
		internal static Array c_RNFA(Array copyTo, Array copyFrom, Type elementType)
		{
			if (copyFrom == null)
				return null;

			int len = copyFrom.Length;

			if (copyTo != null && copyTo.Length == len)
			{
				Array.Copy(copyFrom, copyTo, len);
				return copyTo;
			}

			copyTo = Array.CreateInstance(elementType, len);
			Array.Copy(copyFrom, copyTo, len);
			return copyTo;
		}

		internal static Array c_RNFA(Array copyTo, System.Collections.ArrayList copyFrom, Type elementType)
		{
			if (copyFrom == null)
				return null;

			if (copyTo != null && copyTo.Length == copyFrom.Count)
			{
				copyFrom.CopyTo(copyTo);
				return copyTo;
			}

			copyTo = copyFrom.ToArray(elementType);
			return copyTo;
		}

		#endregion internal methods

		#region private methods

		private SyncResult DoSynchronize(SyncOperation operation, ProgressFileItem masterProgressItem,
			SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem,
			ArrayList items, ArrayList irrelevantItemIndexes, SearchCondition searchCondition)
		{
			bool asyncCancel = true;
			
			int i = items.Count;

			// An out-of-range master index is reported and then treated as "choose the master
			// automatically" rather than raising an error.
			if (masterItemIndex >= i)
			{
				masterItemIndex = -1;
				operation.syncResult |= SyncResult.MasterItemNotFound;
			}

			// The options are cloned so that handlers and recursive calls can change
			// operation.syncOptions without touching the caller's object. Note that the metadata
			// check below still reads the original options.
			operation.syncOptions = (SyncOptions) options.Clone();
			bool masterItemSpecified = masterItemIndex >= 0;
			bool folderSynchronization;

			masterItemIndex = LoadAndExamineMasterItem(operation, operation.syncOptions, metaDataItem, items, irrelevantItemIndexes,
				masterItemIndex, out folderSynchronization, out asyncCancel, searchCondition);

			if (asyncCancel == false)
			{
				operation.syncResult |= SyncResult.Canceled;
				return operation.syncResult;
			}

			if (folderSynchronization == false)
			{
				if ((operation.syncResult & SyncResult.FolderSynchronization) == 0)
					operation.syncResult |= SyncResult.FileSynchronization;

				if (options.UseMetaData
					&& operation.metaDataXmlRoot.Length > 0
					&& items.Count > 1)
				{
					asyncCancel = LoadMetaData(operation, operation.syncOptions, metaDataItem);
					if (asyncCancel == false)
					{
						operation.syncResult |= SyncResult.Canceled;
						return operation.syncResult;
					}
				}

				FileInfoBase[] theItems = (FileInfoBase[]) items.ToArray(typeof(FileInfoBase));
				i = theItems.Length;
				SyncConflictReason[] syncReasons = new SyncConflictReason[i];
				SyncAction[] syncActions = new SyncAction[i];
				FileComparisonResult[] comparisonResults = new FileComparisonResult[i];
				bool retry = false;

				DateTime lastSyncDateUtc;
				bool noItemsAsync;
				// The conflict detection and analysis steps repeat while an Analysis handler
				// changes the master index, so reasons and actions are always recomputed for the
				// master that was finally picked. The loop ends when the handler sets the no-items
				// flag or leaves the master unchanged.
				do
				{
					masterItemIndex = DetectConflicts(operation,  masterProgressItem,
						operation.syncOptions, theItems, masterItemIndex, masterItemSpecified, syncReasons, syncActions,
						ref comparisonResults, out asyncCancel);
					if (asyncCancel == false)
					{
						operation.syncResult |= SyncResult.Canceled;
						return operation.syncResult;
					}

					// This is the date loaded from metadata, or MaxValue when none was loaded,
					// captured before PerformSync overwrites operation.lastSyncDate with the new
					// sync time.
					lastSyncDateUtc = operation.lastSyncDate;

					noItemsAsync = AnalyzeSync(
						operation, operation.syncOptions, theItems, masterItemIndex, lastSyncDateUtc,
						syncActions, syncReasons, comparisonResults,
						out asyncCancel, out retry);
					if (retry) masterItemIndex = operation.syncAnalysisArgs.MasterFileIndex;
				}
				while (noItemsAsync == false && retry != false);

				if (noItemsAsync == false)
				{
					PerformSync(operation, masterProgressItem, operation.syncOptions, theItems, masterItemIndex, lastSyncDateUtc,
						syncActions, syncReasons);

					// Metadata is written only after real changes, never in preview, and only with
					// two or more items, matching the conditions used for loading.
					if (operation.syncOptions.PreviewOnly == false && operation.syncOptions.UseMetaData
						&& operation.metaDataXmlRoot.Length > 0 && theItems.Length > 1)
					{
						SaveMetaData(operation, operation.syncOptions, metaDataItem, folderSynchronization);
					}
				}

				// In this path, the no-items flag set by the analysis handler is reported as a
				// cancellation.
				if (noItemsAsync == true) operation.syncResult |= SyncResult.Canceled;

				return operation.syncResult;
			}
			else
			{
				// The top-level call walks the folder trees, while nested calls made from within
				// that walk handle a single folder entry.
				if (operation.inFolderSynchronization == false)
				{
					SyncFolders(operation, options, masterItemIndex, metaDataItem, items, irrelevantItemIndexes, searchCondition);

					// Flags raised by individual files during the tree walk are cleared here. When
					// some items were synchronized, NoActionTaken from other items no longer
					// applies to the whole run.
					operation.syncResult &= ~(SyncResult.ItemSyncCanceledForFolderSyncReasons | SyncResult.SuspendedAllActionsDueToForExamineOnlyOption);
					if ((operation.syncResult & (SyncResult.ItemsSynchronized | SyncResult.NoActionTaken))
						== (SyncResult.ItemsSynchronized | SyncResult.NoActionTaken))
					{
						operation.syncResult &= ~SyncResult.NoActionTaken;
					}
				}
				else
				{
					SyncFolderItems(operation, masterProgressItem, operation.syncOptions, masterItemIndex, metaDataItem, items, irrelevantItemIndexes, searchCondition);
				}

				return operation.syncResult;
			}
		}

		private static int IndexOfItem(IList items, FileInfoBase item)
		{
			FileInfoBase[] theItems = items as FileInfoBase[];
			int i;
			FileInfoBase item2;
			if (theItems != null)
			{
				i = theItems.Length - 1;
				while (i >= 0)
				{
					item2 = theItems[i];

					// Items match by reference or by IsSameAs. The search goes from the end, so
					// with duplicates the last match wins.
					if ((object) item == (object) item2 || item.IsSameAs(item2))
						return i;

					i--;
				}
				return -1;
			}

			i = items.Count - 1;
			while (i >= 0)
			{
				item2 = (FileInfoBase) items[i];

				if ((object) item == (object) item2 || item.IsSameAs(item2))
					return i;

				i--;
			}
			return -1;
		}

		private static bool LoadMetaData(SyncOperation operation, SyncOptions options, FileInfoBase metaDataItem)
		{
			// MaxValue means "no metadata". With it, no item can count as modified after the last
			// sync, and MetadataLoaded is not set.
			operation.lastSyncDate = DateTime.MaxValue;
			operation.metaDataInfo = null;

			LoadingSyncMetaDataEventArgs e = operation.loadingMetaDataArgs;

			e.MetaDataItem = metaDataItem;
			e.MetaDataFile = null;
			e.MetaDataXmlReader = null;
			e.MetaDataXmlWriter = null;
			e.AllowMetaDataFileDataAccess = true;
			e.Cancel = false;

			operation.RaiseLoadingMetaData();
			if (e.Cancel) return false;

			XmlReader xmlReader = e.MetaDataXmlReader;
			XmlReader xmlReader2 = null;

			if (xmlReader == null)
			{
				if (metaDataItem != null)
				{
					FileInfoBase theMetaDataItem = SyncFileName(operation, options, metaDataItem);
					e.MetaDataFile = theMetaDataItem;
					if (theMetaDataItem != null && theMetaDataItem.Exists)
					{
						// The file is opened with shared read and write access, and DTD processing
						// is prohibited. The reader is closed here only when this method created
						// it. A reader supplied by a handler is left to that handler.
						XmlTextReader xmlTextReader = new XmlTextReader(theMetaDataItem.OpenRead(FileShare.ReadWrite | FileShare.Inheritable));
						xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
						xmlReader2 = xmlReader = xmlTextReader;
						e.MetaDataXmlReader = xmlReader;
					}
				}
			}

			if (e.AllowMetaDataFileDataAccess && xmlReader != null)
			{
				try
				{
					xmlReader.ReadStartElement(operation.metaDataXmlRoot);
					do
					{
						// Only the SynchronizationDateUtc element is read. Its text is a Windows
						// file time in UTC, which is converted to local time to match
						// LastWriteTime comparisons. Other elements are skipped.
						if (xmlReader.IsStartElement() && xmlReader.Name.Equals("SynchronizationDateUtc"))
						{
							long fileTime = Convert.ToInt64(xmlReader.ReadString());
							operation.lastSyncDate = DateTime.FromFileTimeUtc(fileTime);
							operation.lastSyncDate = operation.lastSyncDate.ToLocalTime();
						}

						xmlReader.Skip();
					}
					while (!xmlReader.EOF && (xmlReader.NodeType != XmlNodeType.EndElement || xmlReader.Name.Equals(operation.metaDataXmlRoot) == false));
				}
				catch (XmlException)
				{
				}
			}

			operation.RaiseMetaDataLoaded();
			if (xmlReader2 != null) xmlReader2.Close();

			if (operation.lastSyncDate != DateTime.MaxValue)
				operation.syncResult |= SyncResult.MetadataLoaded;

			return !e.Cancel;
		}

		private static FileInfoBase SyncFileName(SyncOperation operation, SyncOptions options, FileInfoBase metaDataItem)
		{
			// For a folder, the metadata lives in a child file named after the root, for example
			// "_ComponentProSync_1A2B3C4D.xml". A file item is used directly, but not during
			// folder synchronization.
			if (metaDataItem.IsDirectory)
			{
				string theName = string.Format("_{0}.xml", operation.metaDataXmlRoot);
				return metaDataItem.GetChildFile(theName);
			}
			else if (metaDataItem.IsFile)
			{
				if (operation.inFolderSynchronization)
					throw new ArgumentException("When performing folder synchronizations, the only supported locations for meta data are folders.", "metaDataItem");

				return metaDataItem;
			}

			throw new ArgumentException("metaDataItem is neither a Folder nor a File", "metaDataItem");
		}

		private static bool ExamineItem(SyncOperation operation, FileInfoBase item, bool refresh, ref uint keyContribution, SearchCondition searchCondition)
		{
			bool isValidItem = false;

			if (item == null) return isValidItem;

			if (refresh)
				item.Refresh();
			if (searchCondition != null && searchCondition.Matches(item, (string) null, true) == false)
				return isValidItem;

			return true;
		}

		private static void RemoveItem(int itemIndex, IList items, IList irrelevantItemIndexes)
		{
			// irrelevantItemIndexes is kept sorted ascending, so walking from the end stops at the
			// first index below the removed one. Indexes above it shift down by one so they still
			// point at the same items. For example, removing item 2 from {1,3,5} gives {1,2,4}.
			for (int i = irrelevantItemIndexes.Count - 1; i >= 0; i--)
			{
				int index = (int) irrelevantItemIndexes[i];

				if (index > itemIndex)
					irrelevantItemIndexes[i] = index - 1;
				else if (index == itemIndex)
					irrelevantItemIndexes.RemoveAt(i);
				else
					break;
			}

			items.RemoveAt(itemIndex);
		}

		private static void SaveMetaData(SyncOperation operation, SyncOptions options, FileInfoBase metaDataItem, bool folderSynchronization)
		{
			SyncMetaDataEventArgs e = operation.syncMetaDataArgs;

			e.MetaDataItem = metaDataItem;
			e.MetaDataXmlReader = null;
			e.MetaDataXmlWriter = null;

			operation.RaiseSavingMetaData();
			XmlWriter xmlWriter = e.MetaDataXmlWriter;
			XmlTextWriter xmlWriter2 = null;

			if (xmlWriter == null)
			{
				if (metaDataItem != null)
				{
					FileInfoBase theMetaDataItem = SyncFileName(operation, options, metaDataItem);
					e.MetaDataFile = theMetaDataItem;
					// OpenWrite is passed true, which the surrounding code treats as overwriting,
					// so each save replaces the previous document instead of appending to it.
					Stream stream = theMetaDataItem.OpenWrite(true, FileShare.ReadWrite | FileShare.Inheritable);
					xmlWriter = xmlWriter2 = new XmlTextWriter(stream, Encoding.Unicode);

					e.MetaDataXmlWriter = xmlWriter;
					xmlWriter2.Formatting = Formatting.Indented;
					xmlWriter2.Indentation = 4;
					xmlWriter2.WriteStartDocument();
				}
			}

			// AllowMetaDataFileDataAccess is not reset here, so the value left by loading or by a
			// handler decides whether the date is written.
			if (e.AllowMetaDataFileDataAccess && xmlWriter != null)
			{
				xmlWriter.WriteStartElement(operation.metaDataXmlRoot);
				// The stored date is the time set by PerformSync, written as a UTC file time
				// number so it round-trips exactly through LoadMetaData.
				long fileTime = operation.lastSyncDate.ToFileTimeUtc();
				string sFileTime = fileTime.ToString();
				xmlWriter.WriteElementString("SynchronizationDateUtc", sFileTime);
				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
			}

			operation.RaiseMetaDataSaved();
			if (xmlWriter2 != null) xmlWriter2.Close();
		}

		private static int LoadAndExamineMasterItem(SyncOperation operation, SyncOptions options, FileInfoBase metaDataItem,
			System.Collections.ArrayList items, System.Collections.ArrayList irrelevantItemIndexes, int masterItemIndex,
			out bool folderSynchronization, out bool cancel, SearchCondition searchCondition)
		{
			cancel = true;
			int masterDirIndex = -1;
			bool foldersFound = false;
			folderSynchronization = true;
			DateTime folderLastSyncDate = DateTime.MinValue;
			uint metaDataItemUniqueKeyContribution = 0;
			FileInfoBase firstFileItem = null;

			bool masterItemIsFolder = false;
			bool recomputeMetaDataItemUniqueKey = true;
			bool refresh = options.PerformRefresh;
			bool manualMasterItemSelection = masterItemIndex < 0;

			FileInfoBase item;
			bool isValid;
			int i = items.Count - 1;

			// Items are walked from the end so that RemoveItem can drop the current index without
			// shifting entries not yet visited.
			while (i >= 0)
			{
				item = items[i] as FileInfoBase;
				isValid = ExamineItem(operation, item, refresh, ref metaDataItemUniqueKeyContribution, searchCondition);

				if (isValid)
				{
					if (item.IsFile == false)
					{
						if (item.IsDirectory)
						{
							if (masterItemIndex == i)
								masterItemIsFolder = true;

							foldersFound = true;
						}
						else
						{
							isValid = false;
						}
					}
				}
				else
				{
					operation.syncResult |= SyncResult.SomeItemsFiltered;
				}

				// Items that fail the search condition, and items that are neither file nor
				// folder, are dropped. If the dropped item was the requested master, the master is
				// chosen automatically instead.
				if (isValid == false)
				{
					RemoveItem(i, items, irrelevantItemIndexes);

					// If the master item is filtered,
					if (i == masterItemIndex)
					{
						masterItemIndex = -1;
						manualMasterItemSelection = true;
					}
					else if (i < masterItemIndex)
					{
						masterItemIndex--;
					}
				}

				i--;
			}

			// A single non-folder item switches the whole call to file synchronization. All files
			// then feed the metadata key and compete for master by last write time.
			i = items.Count - 1;
			while (i >= 0)
			{
				item = (FileInfoBase) items[i];

				if (item.IsDirectory == false)
				{
					firstFileItem = item;
					folderSynchronization = false;

					if (recomputeMetaDataItemUniqueKey)
						UpdateIdUniqueKey(operation, ref metaDataItemUniqueKeyContribution, item);

					StoreIdentIndex(item, i, irrelevantItemIndexes, ref masterDirIndex, ref folderLastSyncDate);
				}

				i--;
			}

			// Master item index update
			if (manualMasterItemSelection) masterItemIndex = masterDirIndex;

			// With nothing left after filtering, folder synchronization is turned off so the file
			// path handles the empty list.
			if (items.Count <= 0)
				folderSynchronization = false;
			
			// In a file synchronization that also contains folders, each folder is asked for its
			// matching child file. By default this is the child with the name of the chosen master
			// or the first file found. A folder with no matching file is removed from the list.
			if (folderSynchronization==false)
			{
				if (foldersFound)
				{
					GetSyncFileFromFolderEventArgs getSyncFileFromFolderEventArgs =
						operation.getSyncFileFromFolderArgs;

					FileInfoBase defaultMatch;
					if (masterItemIndex>=0 && masterItemIsFolder==false)
					{
						defaultMatch = (FileInfoBase) items[masterItemIndex];
					}
					else
					{
						defaultMatch = firstFileItem;
					}

					operation.InitGetSyncFileFromFolderArgs(
						(FileInfoBase[]) items.ToArray(typeof(FileInfoBase)),
						false, masterItemIndex,
						null, null);

					string defaultMatchName;
					if (defaultMatch!=null)
					{
						defaultMatchName = defaultMatch.Name;
					}
					else
					{
						defaultMatchName = null;
					}

					i = items.Count - 1;
					while (i >= 0)
					{
						FileInfoBase folder = items[i] as FileInfoBase;

						if (folder!=null && folder.IsDirectory)
						{
							FileInfoBase folderFile;
							if (defaultMatchName!=null)
							{
								folderFile = folder.GetChildFile(defaultMatchName);
							}
							else
							{
								folderFile = null;
							}

							operation.InitGetSyncFileFromFolderArgs(folder, folderFile);
							operation.RaiseGettingSynchronizationFileFromFolder();

							folderFile = getSyncFileFromFolderEventArgs.SynchronizationFile;
							if (folderFile != null)
							{
								// The folder entry is replaced in place by its file, so the index
								// keeps its meaning for the master and the irrelevant list.
								items[i] = folderFile;

								if (recomputeMetaDataItemUniqueKey)
									UpdateIdUniqueKey(operation, ref metaDataItemUniqueKeyContribution, folderFile);

								StoreIdentIndex(folderFile, i, irrelevantItemIndexes, ref masterDirIndex, ref folderLastSyncDate);
							}
							else
							{
								if (i == masterItemIndex)
								{
									masterItemIndex = -1;
									manualMasterItemSelection = true;
								}
								else if (i < masterItemIndex)
								{
									masterItemIndex--;
								}
								RemoveItem(i, items, irrelevantItemIndexes);
							}
						}

						i--;
					}
				}

				// Once folders have been resolved into files, the master index computed before may
				// be stale, so the newest item is chosen again when no explicit master remains.
				if (manualMasterItemSelection || masterItemIndex < 0)
					masterItemIndex = masterDirIndex;
			}

			if (recomputeMetaDataItemUniqueKey)
			{
				if (metaDataItemUniqueKeyContribution != 0)
					operation.metaDataXmlRoot = string.Format("ComponentProSync_{0:X8}", metaDataItemUniqueKeyContribution);
				else
					operation.metaDataXmlRoot = string.Empty;
			}

			return masterItemIndex;
		}

		private int DetectConflicts(SyncOperation operation, ProgressFileItem UP_Item,
			SyncOptions options, FileInfoBase[] items, int masterItemIndex,
			bool masterItemSpecified, SyncConflictReason[] reasons, SyncAction[] actions,
			ref FileComparisonResult[] comparisonResults, out bool cancel)
		{
			int conflictCount = 0;
			int modifiedCount = 0;
			DateTime lastUpdateDate = operation.lastSyncDate;
			bool allFilesEqual = true;

			cancel = true;

			FileInfoBase masterItem;
			DateTime masterItemLastWrite;
			bool masterItemExists;
			if (masterItemIndex >= 0)
			{
				masterItem = items[masterItemIndex];
				masterItemLastWrite = masterItem.LastWriteTime;
				masterItemExists = masterItem.Exists;
			}
			else
			{
				masterItem = null;
				masterItemLastWrite = DateTime.MinValue;
				masterItemExists = false;
			}

			PerformComparisons(operation, options, masterItemIndex, items, ref comparisonResults);

			bool allItemsModified = true;

			FileInfoBase item;
			DateTime itemLastWrite;
			FileComparisonResult result;
			int i;
			int time;
			for (i = items.Length - 1; i >= 0; i--)
			{
				item = items[i];
				reasons[i] = SyncConflictReason.NoConflict;
				int itemConflicts = 0;
				itemLastWrite = item.LastWriteTime;
				result = comparisonResults[i];
				actions[i] = SyncAction.Process;

				// Any item written after the last sync date counts as modified. With no metadata,
				// the date is MaxValue, so nothing matches this test.
				if (itemLastWrite > lastUpdateDate)
				{
					reasons[i] |= SyncConflictReason.ModifiedAfterLastSynchronization;

					itemConflicts++;
					conflictCount++;
				}

				if (i != masterItemIndex)
				{
					// Dates are compared within options.TimeResolution. An equal date together
					// with equal data means the item needs no action. An equal date with different
					// data is a conflict, and is marked resumable when the comparer allowed that.
					time = FileInfoComparer.CompareDates(itemLastWrite, masterItemLastWrite, options.TimeResolution);

					if (time == 0)
					{
						if (result == FileComparisonResult.Equal)
						{
							actions[i] = SyncAction.None;
						}
						else
						{
							reasons[i] |= SyncConflictReason.SameDateAsMasterDifferentData;
							itemConflicts++;

							// Investigate resumable
							if (result == FileComparisonResult.Resumable)
								reasons[i] |= SyncConflictReason.Resumable;
						}
					}
					else if (time > 0)
					{
						// A copy newer than the master is a conflict only when the master still
						// exists. Against a missing master, it will simply be deleted.
						if (masterItemExists)
						{
							reasons[i] |= SyncConflictReason.MoreRecentThanMaster;
							itemConflicts++;
						}
					}
				}
				else
				{
					time = 0;
				}

				allFilesEqual = allFilesEqual && result == FileComparisonResult.Equal && time == 0;

				if (itemConflicts > 0)
					modifiedCount++;

				// allItemsModified stays true only if every item's reason is exactly "modified
				// since last sync" and nothing else. In that case no conflict event is raised.
				if (reasons[i] != SyncConflictReason.ModifiedAfterLastSynchronization)
					allItemsModified = false;
			}

			// When only one item changed since the last sync and that item is the master, the
			// change is expected and is not counted as a conflict.
			if (masterItemIndex >= 0
				&& (reasons[masterItemIndex] & SyncConflictReason.ModifiedAfterLastSynchronization) != 0
				&& conflictCount <= 1)
			{
				reasons[masterItemIndex] &= ~SyncConflictReason.ModifiedAfterLastSynchronization;
				if (reasons[masterItemIndex] == 0) modifiedCount--;
			}

			// When every item equals the master in both data and date, the remaining copies are
			// counted as excluded and no master is returned for multiple items. AnalyzeSync then
			// sets every action to None.
			if (allFilesEqual)
			{
				if (UP_Item != null)
				{
					if (UP_Item.SourceFileInfo.IsDirectory)
						operation.transferrer.AddToExcludedCount();
					else
						operation.transferrer.AddToExcludedSize(UP_Item.Length*(items.Length-1));

					operation.ReportProgress(TransferState.ItemSkipped, 0, 0, UP_Item);
				}

				if (items.Length!=1)
					masterItemIndex = -1;
				else
					masterItemIndex = 0;

				operation.syncResult |= SyncResult.AllFilesEqual | SyncResult.ItemsSynchronized;
				return masterItemIndex;
			}

			SyncConflictEventArgs syncConflictEventArgs = operation.syncConflictArgs;
			bool canceled = false;

			if (modifiedCount > 0 && allItemsModified == false)
			{
				int resolvedMasterItemIndex;

				// Autoconflict resolution
				if (options.AutoConflictResolution)
					resolvedMasterItemIndex = masterItemIndex;
				else
					resolvedMasterItemIndex = -1;

				if (HasSyncConflictHandler)
				{
					operation.InitConflictArgs(items, true, reasons, false, actions, false, masterItemIndex, resolvedMasterItemIndex, canceled);
					resolvedMasterItemIndex = operation.RaiseConflict();
					canceled = syncConflictEventArgs.Cancel;
				}

				// The comparisons so far were made against the previous master.
				if (resolvedMasterItemIndex >= 0 && resolvedMasterItemIndex != masterItemIndex)
					PerformComparisons(operation, options, resolvedMasterItemIndex, items, ref comparisonResults);

				masterItemIndex = resolvedMasterItemIndex;
			}

			// cancel uses inverted logic. true means continue and false means the handler
			// canceled.
			if (canceled) cancel = false;

			return masterItemIndex;
		}

		private bool AnalyzeSync(SyncOperation operation, SyncOptions options, FileInfoBase[] items, int masterItemIndex, DateTime lastSyncDate,
			SyncAction[] actions, SyncConflictReason[] reasons, FileComparisonResult[] comparisonResults, out bool cancel, out bool retry)
		{
			retry = false;
			bool syncWithMaster = masterItemIndex >= 0 ? true : false;
			// cancel starts equal to whether a master exists, and ends true only with a master,
			// more than one item, and no preview. Callers of this method do not check that value.
			cancel = syncWithMaster;

			FileInfoBase item;
			FileComparisonResult result;

			if (syncWithMaster)
			{
				item = items[masterItemIndex];
				if (item.Exists)
				{
					int i = 0;
					int len = items.Length;
					for (; i < len; i++)
					{
						// Actions already set to None by conflict detection stay None.
						if (actions[i] == SyncAction.None) continue;

						if (i != masterItemIndex)
						{
							item = items[i];
							result = comparisonResults[i];

							switch (result)
							{
							// Equal data with a differing date only copies properties. Different
							// data overwrites the copy. A resumable copy is resumed when allowed,
							// and otherwise fully overwritten. Without creation rights, a missing
							// target is recorded as suspended.
							case FileComparisonResult.Equal:
								actions[i] = SyncAction.OverwriteAttributesOnly;
								break;
							case FileComparisonResult.NotEqual:
								if (options.AllowCreations || item.Exists)
								{
									actions[i] = SyncAction.CreateOrOverwriteWithMaster;
								}
								else
								{
									actions[i] = SyncAction.SuspendedCreateOrOverwrite;
								}

								break;
							case FileComparisonResult.Resumable:
								if (options.AllowResuming)
								{
									actions[i] = SyncAction.Resume;
								}
								else if (options.AllowCreations || item.Exists)
								{
									actions[i] = SyncAction.CreateOrOverwriteWithMaster;
								}
								else
								{
									actions[i] = SyncAction.SuspendedResume;
								}

								break;
							}
						}
						else
						{
							actions[i] = SyncAction.None;
						}
					}
				}
				else
				{	// master item not found
					// A master that no longer exists means it was deleted, so existing copies are
					// deleted too, or suspended when deletion is not allowed.
					int i = 0;
					int len = items.Length;

					for (; i < len; i++)
					{
						if (actions[i] == SyncAction.None) continue;

						if (i != masterItemIndex)
						{
							item = items[i];
							if (item.Exists)
							{
								if (options.AllowDeletions)
									actions[i] = SyncAction.Delete;
								else
									actions[i] = SyncAction.SuspendedDelete;
							}
							else
							{
								actions[i] = SyncAction.None;
							}
						}
						else
						{
							actions[i] = SyncAction.None;
						}
					}
				}
			}
			else
			{	// No master item specified
				item = null;

				for (int i = actions.Length - 1; i >= 0; i--)
				{
					actions[i] = SyncAction.None;
				}
			}

			cancel = cancel && items.Length > 1 && options.PreviewOnly == false;

			bool noItemsAsync = false;
			if (HasAnalysisHandler)
			{
				SyncAnalysisEventArgs e = operation.syncAnalysisArgs;

				operation.InitAnalysisArgs(items, true, masterItemIndex, actions, false, reasons, false, noItemsAsync);
				noItemsAsync = operation.RaiseAnalysis();

				// A handler that changes MasterFileIndex asks for a new analysis round with that
				// master.
				retry = !(masterItemIndex == e.MasterFileIndex);
			}

			return noItemsAsync;
		}

		private void PerformSync(SyncOperation operation, ProgressFileItem UP_Item, SyncOptions options, FileInfoBase[] items, int masterItemIndex, DateTime lastSyncDate,
			SyncAction[] actions, SyncConflictReason[] reasons)
		{
			foreach (SyncConflictReason reason in reasons)
			{
				if (reason != SyncConflictReason.NoConflict)
				{
					operation.syncResult |= SyncResult.ConflictsDetected;
					break;
				}
			}

			FileInfoBase item;
			if (masterItemIndex >= 0)
			{
				item = items[masterItemIndex];

				// A file synchronization whose master was chosen by the analysis gets its progress
				// item here.
				if (UP_Item != null) UP_Item.SourceFileInfo = item;
				else UP_Item = operation.transferrer.CreateProgressItem(operation.asyncState, -1, item.FileSystem, null, ref item, null, null, true, false);
			}
			else
			{
				item = null;
				operation.syncResult |= SyncResult.NoMasterItemChosen;
			}

			List<FileInfoBase> copyActionFileIndexes = null;
			List<bool> copyActionFileIndexes_resumable = null;
			// itemsLeft starts at the number of copies other than the master, and every handled
			// item takes one away. If it is unchanged at the end, nothing was done and all copies
			// are reported as skipped. Otherwise the rest is added to the transferred total.
			int itemsToFinishCount = items.Length;
			bool someItemDone = false;

			bool previewOnly;
			if (previewOnly = operation.syncOptions.PreviewOnly)
				operation.syncResult |= SyncResult.Preview;

			int itemsLeft = itemsToFinishCount - 1;
			FileInfoBase itemFile;
			SyncAction action;
			int len2;

			int i = 0;
			for(len2=items.Length;i<len2;i++) 
			{
				itemFile = items[i];

				if (operation.processedItems != null)
				{
					// Marking the path as processed stops the second folder pass from
					// synchronizing the same file again from another tree.
					operation.processedItems[i][itemFile.FullName] = nullObject;
				}

				action = actions[i];

				switch (action)
				{
				case SyncAction.SuspendedResume:
				case SyncAction.SuspendedDelete:
				case SyncAction.SuspendedCreateOrOverwrite:
					operation.syncResult |= SyncResult.SomeActionsSuspended;
					break;
				case SyncAction.OverwriteAttributesOnly:
					if (item != null)
					{
						if (previewOnly == false)
						{
							itemFile.ApplyPropertiesFrom(item);
						}

						operation.syncResult |= SyncResult.ItemsSynchronized;
						someItemDone = true;
						itemsLeft--;
						
						UP_Item.TransferStatistics.AddToTransferredSize(UP_Item.Length);
						operation.ReportProgress(TransferState.FileAttributeSet, 0, 0L, UP_Item);
					}

					break;
				case SyncAction.CreateOrOverwriteWithMaster:
				case SyncAction.Resume:
					// Keep only requested and available actions
					if (item != null)
					{
						if (copyActionFileIndexes == null)
						{
							copyActionFileIndexes = new List<FileInfoBase>();
							copyActionFileIndexes_resumable = new List<bool>();
						}

						copyActionFileIndexes.Add(itemFile);
						copyActionFileIndexes_resumable.Add(actions[i] == SyncAction.Resume);
						itemsLeft--;
					}

					break;
				case SyncAction.Delete:
					if (previewOnly == false)
					{
						FileSystem.ExecuteOperation(new DeleteFileOperation(itemFile.FullName, true, operation.asyncState, itemFile.FileSystem, UP_Item));

						if (UP_Item.Parent != null)
							UP_Item.Parent.deletedChildCount++;
						UP_Item.TransferStatistics.AddToDeletedSize(UP_Item.Length);

						UpdateParentDeleteDirectoryState(UP_Item, operation);
					}
					else
					{
						UP_Item.TransferStatistics.AddToTransferredSize(UP_Item.Length);
					}

					operation.syncResult |= SyncResult.SomeItemsDeleted;
					someItemDone = true;
					itemsLeft--;
					break;
				}
			}

			if (UP_Item != null && UP_Item.State != TransferState.ItemSkipped)
			{
				if (itemsLeft == (itemsToFinishCount - 1))
				{
					UP_Item.TransferStatistics.AddToExcludedSize(UP_Item.Length*itemsLeft);
					operation.ReportProgress(TransferState.ItemSkipped, 0, 0, UP_Item);
				}
				else if (itemsLeft > 0)
				{
					UP_Item.TransferStatistics.AddToTransferredSize(UP_Item.Length*itemsLeft);
					operation.ReportProgress(TransferState.ItemSkipped, 0, 0, UP_Item);
				}
			}

			if (copyActionFileIndexes != null && copyActionFileIndexes.Count > 0)
			{
				for (i = 0; i < copyActionFileIndexes.Count; i++)
				{
					if (previewOnly == false)
					{
						FileInfoBase thisCopyMasterItem = copyActionFileIndexes[i];
						thisCopyMasterItem.FileSystem.EnsuresDirectoryCreatedSync(
							thisCopyMasterItem.FileSystem.GetDirectoryName(thisCopyMasterItem.FullName), UP_Item, operation.asyncState);
						operation.transferrer.fileExistsAction = FileExistsAction.Overwrite;

						if (copyActionFileIndexes_resumable[i])
						{
							// On resume, both offsets are set to the length already in the target,
							// and that part is counted as transferred up front. For example, a 40
							// KB partial copy of a 100 KB master transfers only the last 60 KB.
							UP_Item.DestinationOffset = UP_Item.SourceOffset = (long) thisCopyMasterItem.Length;
							UP_Item.TransferStatistics.AddToTransferredSize(thisCopyMasterItem.Length);
						}

						UP_Item.DestinationFileInfo = thisCopyMasterItem;
						UP_Item.State = TransferState.None;
						UP_Item.BytesTransferred = 0;

						long missingBytes = FileSystem.CopyToSync(UP_Item, operation.asyncState);

						// A result of -1 counts the remaining bytes as excluded. Otherwise the
						// transferred amount is the master length minus the missing bytes minus
						// the resume offset.
						if (missingBytes == -1)
						{
							operation.transferrer.AddToExcludedSize(UP_Item.Length - UP_Item.DestinationOffset);
						}
						else
						{
							operation.transferrer.AddToTransferredSize((UP_Item.SourceFileInfo.Length - missingBytes) - UP_Item.DestinationOffset);
							if (i == 0) operation.transferrer.FinishProgress();
						}
					}
					else
					{
						UP_Item.TransferStatistics.AddToExcludedSize(UP_Item.Length);
						operation.ReportProgress(TransferState.ItemSkipped, 0, 0, UP_Item);
					}
				}

				operation.syncResult |= SyncResult.ItemsSynchronized;
				someItemDone = true;
			}

			if (someItemDone == false)
			{
				operation.syncResult |= SyncResult.NoActionTaken;
			}
			// The new sync date is the master's write time, so a master unchanged until the next
			// run is not counted as modified. Without an existing master, the current time is
			// used.
			if (item != null && item.Exists)
			{
				operation.lastSyncDate = item.LastWriteTime;
			}
			else
			{
				operation.lastSyncDate = DateTime.Now;
			}
		}

		private void SyncFolderTree(SyncOperation operation, SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem, SearchCondition searchCondition,
			IList folders, ArrayList currentItems, ArrayList irrelevantItemIndexes, FileInfoBase folder, ProgressFileItem folderItem,
			int folderIndex, Hashtable processedItems, out bool abort)
		{
			abort = false;

			// The file list is built here only for the root, or when the tree is not built
			// recursively ahead of time. The new bytes are then multiplied for every copy beyond
			// the first two, since each extra folder receives the same data.
			if (!operation.transferrer.Options.Recursive || folderItem.Parent == null || !operation.syncOptions.BuildDirectoryTree)
			{
				long totalBytes = operation.transferrer.TotalBytes;
				operation.transferrer.BuildFileList(-1, folder.FileSystem, null, folderItem, folder.FullName, true, null, operation.asyncState);

				if (folders.Count > 2)
					operation.transferrer.TotalBytes += (operation.transferrer.TotalBytes - totalBytes) * (folders.Count - 2);

				if (operation.transferrer.Options.BuildDirectoryTree)
					operation.ReportProgress(TransferState.DirectoryStructureBuilt, 0, 0, folderItem);
			}

			List<FileInfoBase> files = new List<FileInfoBase>();
			List<ProgressFileItem> fileItems = new List<ProgressFileItem>();
			List<FileInfoBase> subFolders = new List<FileInfoBase>();
			List<ProgressFileItem> subFolderItems = new List<ProgressFileItem>();

			for (ProgressFileItem child = folderItem.FirstChild; child != null; child = child.NextSibling)
			{
				if (child.SourceFileInfo.IsDirectory)
				{
					if (operation.transferrer.Options.Recursive)
					{
						subFolders.Add(child.SourceFileInfo);
						subFolderItems.Add(child);
					}
				}
				else
				{
					files.Add(child.SourceFileInfo);
					fileItems.Add(child);
				}
			}

			SyncFolderFiles(operation, options, masterItemIndex, metaDataItem, searchCondition, folders, currentItems, irrelevantItemIndexes,
				folderIndex, folder, files.ToArray(), folderItem, fileItems, processedItems, out abort);

			if (abort) return;

			// An abort from the files or from any subfolder stops the walk and reaches the caller.
			for (int i = 0; i < subFolders.Count; i++)
			{
				SyncFolderTree(operation, options, masterItemIndex, metaDataItem, searchCondition, folders, currentItems, irrelevantItemIndexes,
					subFolders[i], subFolderItems[i], folderIndex, processedItems, out abort);

				if (abort) return;
			}
		}

		private void UpdateParentDeleteDirectoryState(ProgressFileItem UP_Item, SyncOperation operation)
		{
			// The walk goes upward. Each parent is deleted once it is marked for deletion and all
			// its children are gone, and that deletion then counts toward its own parent.
			while ((UP_Item = UP_Item.Parent) != null)
			{
				if (UP_Item.State != TransferState.DeletingDirectory
					|| UP_Item.childCount != UP_Item.deletedChildCount)
					break;

				FileSystem.ExecuteOperation(new DeleteDirectoryOperation(UP_Item.SourceFileInfo.OriginalPath, true, operation.asyncState,
					UP_Item.SourceFileInfo.FileSystem, UP_Item, false));

				if (UP_Item.Parent != null)
					UP_Item.Parent.deletedChildCount++;

				// Continue with next parent
			}
		}

		private void SyncFolderItems(SyncOperation operation, ProgressFileItem UP_Item, SyncOptions options, int masterItemIndex,
			FileInfoBase metaDataItem, ArrayList items, ArrayList irrelevantItemIndexes, SearchCondition searchCondition)
		{
			SyncAction masterAction = SyncAction.CreateOrOverwriteWithMaster;
			bool actionNeeded = false;

			if (masterItemIndex >= 0)
			{
				FileInfoBase masterItem = (FileInfoBase) items[masterItemIndex];
				if (!masterItem.Exists)
					masterAction = SyncAction.Delete;
			}

			int count = items.Count;
			FileInfoBase[] folders = (FileInfoBase[]) c_RNFA(null, items, typeof(FileInfoBase));
			SyncAction[] actions = new SyncAction[count];
			FileInfoBase folder;
			int i;

			for (i = folders.Length - 1; i >= 0; i--)
			{
				if (i == masterItemIndex)
				{
					actions[i] = SyncAction.None;
				}
				else
				{
					folder = folders[i];
					if (masterAction == SyncAction.Delete)
					{
						if (folder.Exists)
						{
							actionNeeded = true;
							actions[i] = options.AllowDeletions ? SyncAction.Delete : SyncAction.SuspendedDelete;
						}
					}
					else if (!folder.Exists)
					{
						actionNeeded = true;
						actions[i] = options.AllowCreations ? SyncAction.CreateOrOverwriteWithMaster : SyncAction.SuspendedCreateOrOverwrite;
					}
				}
			}

			// An empty folder still raises the analysis event even when no action is needed, so
			// handlers see folders that hold no files.
			if (!actionNeeded && operation.folderHasNoFiles)
				actionNeeded = true;

			if (actionNeeded)
			{
				operation.InitFolderAnalysisArgs(folders, true, masterItemIndex, actions, false);
				operation.RaiseFolderOperationAnalysis();
			}

			actionNeeded = false;

			bool previewOnly;
			if (previewOnly = operation.syncOptions.PreviewOnly)
				operation.syncResult |= SyncResult.Preview;

			for (i = 0; i < actions.Length; i++)
			{
				SyncAction action = actions[i];

				switch (action)
				{
				case SyncAction.Delete:
					if (!previewOnly)
					{
						folder = folders[i];
						// A folder is deleted only once all its children have been deleted.
						// Otherwise it is marked so that UpdateParentDeleteDirectoryState removes
						// it after its last child.
						if (UP_Item.deletedChildCount == UP_Item.childCount)
						{
							FileSystem.ExecuteOperation(new DeleteDirectoryOperation(folder.FullName, true, operation.asyncState, folder.FileSystem, UP_Item, false));

							if (UP_Item.Parent != null)
								UP_Item.Parent.deletedChildCount++;

							UpdateParentDeleteDirectoryState(UP_Item, operation);
						}
						else
						{
							UP_Item.State = TransferState.DeletingDirectory;
						}
					}

					operation.syncResult |= SyncResult.ItemsSynchronized | SyncResult.SomeItemsDeleted;
					actionNeeded = true;
					continue;
				case SyncAction.CreateOrOverwriteWithMaster:
					if (!previewOnly)
					{
						folder = folders[i];
						UP_Item.DestinationFileInfo = folder.FileSystem.CreateFileInfo(folder.FullName, false);
						FileSystem.ExecuteOperation(new CreateDirectoryOperation(folder.FullName, true, operation.asyncState, folder.FileSystem, UP_Item,
							CreateDirectoryOperation.Mode.Default));
					}

					operation.syncResult |= SyncResult.ItemsSynchronized;
					actionNeeded = true;
					continue;
				}

				// Suspended actions have negative values, and any of them marks the result.
				if (action < 0)
					operation.syncResult |= SyncResult.SomeActionsSuspended;
			}

			if (!actionNeeded)
			{
				operation.syncResult |= SyncResult.NoActionTaken;
				UP_Item.TransferStatistics.AddToExcludedCount();
				operation.ReportProgress(TransferState.ItemSkipped, 0, 0, UP_Item);
				return;
			}

			UP_Item.TransferStatistics.AddToProcessedCount();
		}

		private void SyncFolderFiles(SyncOperation operation, SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem, SearchCondition searchCondition,
			IList folders, ArrayList currentItems, ArrayList irrelevantItemIndexes, int folderIndex, FileInfoBase folder,
			FileInfoBase[] files, ProgressFileItem folderItem, List<ProgressFileItem> fileItems, Hashtable processedItems, out bool abort)
		{
			abort = false;
			ArrayList relatedFolders = new ArrayList(folders);
			string relativePath = string.Empty;
			FileInfoBase parent = folder;
			FileInfoBase rootFolder = (FileInfoBase) folders[folderIndex];

			// Builds the path of this folder relative to the root being walked, one parent name at
			// a time, so the same relative location can be found in every other root.
			for (; parent != null && !parent.IsSameAs(rootFolder); parent = parent.ParentFolder)
			{
				relativePath = folder.FileSystem.CombinePath(parent.Name, relativePath);
			}

			int i;
			if (relativePath.Length > 0)
			{
				for (i = relatedFolders.Count - 1; i >= 0; i--)
				{
					FileInfoBase relatedFolder = (FileInfoBase) relatedFolders[i];
					relatedFolders[i] = relatedFolder.GetChildItem(relativePath);
				}
			}

			FolderSyncProgressionEventArgs progressionArgs = operation.folderSyncProgressionArgs;

			for (i = 0; i < files.Length; i++)
			{
				FileInfoBase file = files[i];
				ProgressFileItem fileItem = fileItems[i];

				if (!processedItems.ContainsKey(file.FullName))
				{
					// The list is rebuilt for each file. The walked root is replaced by the file,
					// and the other roots stay as folders that LoadAndExamineMasterItem resolves
					// to their matching files.
					currentItems.Clear();
					currentItems.AddRange(relatedFolders);
					currentItems[folderIndex] = file;

					if (HasApiSyncProgressHandler)
					{
						operation.InitFolderSyncProgressionArgs(file, currentItems, options, true, masterItemIndex, metaDataItem,
							irrelevantItemIndexes, searchCondition, false, false, false);
						operation.RaiseFolderSynchronizationProgression();
						abort = progressionArgs.Abort;
						if (abort) return;

						currentItems.Clear();
						currentItems.AddRange(progressionArgs.Items);
						irrelevantItemIndexes.Clear();
						irrelevantItemIndexes.AddRange(progressionArgs.IrrelevantItemIndexes);

						if (!progressionArgs.Cancel && !progressionArgs.Abort)
						{
							DoSynchronize(operation, fileItem, progressionArgs.Options, progressionArgs.MasterItemIndex,
								progressionArgs.MetaDataItem, currentItems, irrelevantItemIndexes, progressionArgs.SearchCondition);
						}
					}
					else
					{
						DoSynchronize(operation, fileItem, options, masterItemIndex, metaDataItem, currentItems, irrelevantItemIndexes, searchCondition);
					}
				}
			}

			// After its files are done, each subfolder other than the root is synchronized as a
			// folder entry itself, to create or delete that folder in the other trees.
			if (relativePath.Length > 0)
			{
				operation.folderHasNoFiles = files.Length <= 0;
				DoSynchronize(operation, folderItem, options, masterItemIndex, metaDataItem, relatedFolders, irrelevantItemIndexes, searchCondition);
			}
		}

		private void SyncFolders(SyncOperation operation, SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem,
			ArrayList items, ArrayList irrelevantItemIndexes, SearchCondition searchCondition)
		{
			operation.inFolderSynchronization = true;
			operation.syncResult |= SyncResult.FolderSynchronization;

			int _len = items.Count;
			ArrayList currentItems = new ArrayList(_len);

			int requestedMasterItemIndex = masterItemIndex;
			// With no requested master, the first tree is walked first. The recursive calls still
			// get the requested index, so each file picks its own master.
			if (masterItemIndex < 0)
				masterItemIndex = 0;

			// Create empty hashtables for each folder of each
			// level, to store processed items
			operation.processedItems = new Hashtable[_len];
			Hashtable[] processedItems = operation.processedItems;
			for (int i = processedItems.Length - 1; i >= 0; i--)
			{
				processedItems[i] = new Hashtable();
			}

			FileInfoBase masterItem = (FileInfoBase) items[masterItemIndex];
			ProgressFileItem newUP_Item = new ProgressFileItem();

			newUP_Item.SourceFileInfo = masterItem;
			newUP_Item.Owner = operation.transferrer.FileList;
			newUP_Item.State = TransferState.DirectoryCreated;

			bool abort;
			SyncFolderTree(operation, options, requestedMasterItemIndex, metaDataItem, searchCondition, items, currentItems, irrelevantItemIndexes,
				masterItem, newUP_Item, masterItemIndex, processedItems[masterItemIndex], out abort);
				
			if (abort)
			{
				operation.syncResult |= SyncResult.Canceled;
				return;
			}
				
			// The other trees are walked as well, to reach items that exist only there. Their
			// already processed paths are skipped through processedItems.
			if (options.PerformSecondSyncOnUnnecessaryFolders || requestedMasterItemIndex < 0 || options.AllowDeletions)
			{
				for (int i = 0; i < _len; i++)
				{
					if (i != masterItemIndex)
					{
						masterItem = (FileInfoBase) items[i];

						WriteDbgLine(operation, TraceEventType.Debug, "Performing 2nd synchronization");

						operation.transferrer.PrepareLocalBufferPath();

						newUP_Item = new ProgressFileItem();
						
						newUP_Item.SourceFileInfo = masterItem;
						newUP_Item.Owner = operation.transferrer.FileList;
						newUP_Item.State = TransferState.DirectoryCreated;

						SyncFolderTree(operation, options, requestedMasterItemIndex, metaDataItem, searchCondition, items, currentItems, irrelevantItemIndexes,
							masterItem, newUP_Item, i, processedItems[i], out abort);
					
						if (abort)
						{
							operation.syncResult |= SyncResult.Canceled;
							return;
						}

						operation.transferrer.TotalBytesSkipped = operation.transferrer.TotalBytes - operation.transferrer.TotalBytesTransferred;
						operation.transferrer.FilesSkipped = operation.transferrer.TotalFiles - operation.transferrer.FilesProcessed;
						operation.transferrer.DirectoriesSkipped = operation.transferrer.TotalDirectories - operation.transferrer.DirectoriesProcessed;
						
						operation.ReportProgress(newUP_Item.State, 0, 0, newUP_Item);
					}
				}
			}
		}

		private static void UpdateIdUniqueKey(SyncOperation operation, ref uint uniqueId, FileInfoBase file)
		{
			// The identity string joins the runtime type name and the full path, so the same path
			// seen through two different file system types adds two different keys.
			string id = string.Format("{0}~{1}", file.GetType().FullName, file.FullName);
			byte[] data = encoding.GetBytes(id);
			// The CRC is chained through uniqueId, so every file folded in changes the key and the
			// order of the calls matters. Two runs over the same items in the same order yield the
			// same key, and therefore the same XML root name and the same metadata file.
			uniqueId = DCS_LibInternal.ChecksumTable.Crc32(uniqueId, data, 0, data.Length);
		}

		private void PerformComparisons(SyncOperation operation, SyncOptions options, int masterItemIndex, FileInfoBase[] items,
			ref FileComparisonResult[] comparisonResults)
		{
			int cmpCount = items.Length;

			// With zero or one item there is nothing to compare, and a single item counts as equal
			// to itself.
			if (cmpCount <= 1)
			{
				if (cmpCount == 1) comparisonResults[0] = FileComparisonResult.Equal;
				return;
			}

			FileInfoBase[] cmpItems = new FileInfoBase[cmpCount];
			Array.Copy(items, cmpItems, cmpCount);

			FileInfoBase masterFile = masterItemIndex >= 0 ? items[masterItemIndex] : null;

			for (int i = cmpItems.Length - 1; i >= 0; i--)
			{
				comparisonResults[i] = FileComparisonResult.NotEqual;
				FileInfoBase cmpItem = cmpItems[i];

				// Pairs decided without reading content are removed from the comparison set:
				// missing items, the same item as the master, existence mismatches, and a copy
				// longer than the master. A copy that is longer can never equal the master or be
				// resumed from it.
				if (masterFile == null || cmpItem == null)
				{
					comparisonResults[i] = masterFile == null ^ cmpItem == null ?
						FileComparisonResult.NotEqual : FileComparisonResult.Equal;
					cmpItems[i] = null;
					cmpCount--;
				}
				else
				{
					if (cmpItem.IsSameAs(masterFile))
					{
						comparisonResults[i] = FileComparisonResult.Equal;
						cmpItems[i] = null;
						cmpCount--;
					}
					else
					{
						bool masterExists = masterFile.Exists;
						bool cmpItemExists = cmpItem.Exists;

						if (!masterExists || !cmpItemExists)
						{
							comparisonResults[i] = masterExists == false && cmpItemExists == false ?
								FileComparisonResult.Equal : FileComparisonResult.NotEqual;
							cmpItems[i] = null;
							cmpCount--;
						}
						else if (masterFile.Length < cmpItem.Length)
						{
							// Size-base optimization
							comparisonResults[i] = FileComparisonResult.NotEqual;
							cmpItems[i] = null;
							cmpCount--;
						}
					}
				}
			}

			SyncCompareFileDataEventArgs syncCompareFileArgs = operation.syncCompareFileDataArgs;
			// Content comparison runs only with a comparer and at least one pair left. A
			// CompareFileData handler may drop further pairs by setting their entry to null.
			syncCompareFileArgs.AllowComparison = options.Comparer != null && cmpCount > 0;

			if (UseCompareFileDataEvent)
			{
				operation.InitCompareFileDataArgs(syncCompareFileArgs.AllowComparison, comparisonResults, false, items, true, cmpItems, true, masterItemIndex);
				operation.RaiseCompareFileData();

				if (syncCompareFileArgs.AllowComparison)
				{
					cmpCount = cmpItems.Length;
					for (int i = cmpItems.Length - 1; i >= 0; i--)
					{
						if (syncCompareFileArgs.FilesToCompare[i] == null)
						{
							cmpItems[i] = null;
							cmpCount--;
						}
					}

					if (cmpCount <= 0)
						syncCompareFileArgs.AllowComparison = false;
				}
			}

			if (syncCompareFileArgs.AllowComparison)
			{
				FileContentComparer fileComparer = options.Comparer as FileContentComparer;

				if (fileComparer != null)
				{
					fileComparer.ownerItemIdentity = operation.transferrer;
				}

				FileComparisonResult[] results = options.Comparer.Compare(masterFile, cmpItems);
				// Results are kept only for pairs still in the set, so decisions made above are
				// not overwritten by the comparer.
				for (int i = 0; i < results.Length; i++)
					if (cmpItems[i] != null) comparisonResults[i] = results[i];
			}
		}

		private static void StoreIdentIndex(FileInfoBase item, int index, System.Collections.ArrayList irrelevantItemIndexes, ref int masterDirIndex, ref DateTime folderLastSyncDate)
		{
			// Indexes listed as irrelevant never compete for master. Among the others, the item
			// with the latest LastWriteTime wins, and ties keep the first index seen. Callers walk
			// from the end, so on a tie the highest index stays master.
			if (irrelevantItemIndexes.Contains(index) == false)
			{		
				DateTime currentLastWriteTime = item.LastWriteTime;
				// The first relevant item becomes master unconditionally. Later items replace it
				// only when they are strictly newer than the date recorded so far.
				if (masterDirIndex >= 0 && masterDirIndex != index)
				{
					if (currentLastWriteTime > folderLastSyncDate)
					{
						masterDirIndex = index;
						folderLastSyncDate = currentLastWriteTime;
					}
				}
				else if (masterDirIndex != index)
				{
					masterDirIndex = index;
					folderLastSyncDate = currentLastWriteTime;
				}
			}
		}

		#endregion private methods

		#region default file content synchronization checker

		private static FileInfoBase DefaultFnSynchronizationFile
		{
			get
			{
				if (defaultSynchronizationFile == null)
				{
					// A folder in a private memory file system is created once and shared by the
					// default overloads as their metadata location. Its metadata file is therefore
					// never written to the synchronized storage.
					string tempSyncFileBasePath = "SeldaNiaSync";

					MemoryFileSystem memoryFileSystem = new MemoryFileSystem();

					memoryFileSystem.CreateDirectory(tempSyncFileBasePath);
					defaultSynchronizationFile = memoryFileSystem.GetItemInfoSync(tempSyncFileBasePath,
						GetItemInfoParts.All, null);
				}

				return defaultSynchronizationFile;
			}
		}

		#endregion default file content synchronization checker

		#region events and handlers

		/// <summary>
		/// Occurs before and after synchronization analysis.
		/// </summary>
		public event EventHandler<SyncAnalysisEventArgs> Analysis;

		#region internal methods

		internal virtual SyncOperation CreateSyncOperation(object userState, object syncEventsUserData)
		{
			SyncOperation operation = new SyncOperation(this, syncEventsUserData, userState, null);
			operation.transferrer.Progress += new EventHandler<FileSystemProgressEventArgs>(OnProgress);
			return operation;
		}

		#endregion internal methods

		/// <summary>
		/// Provides notification and allows creation of custom synchronization analysis.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnAnalysis(object sender, SyncAnalysisEventArgs e)
		{
			if (Analysis != null) Analysis(sender, e);
		}

		/// <summary>
		/// Occurs when possibly modified items are compared to decide which actions
		/// should be taken.
		/// </summary>
		public event EventHandler<SyncCompareFileDataEventArgs> CompareFileData;

		/// <summary>
		/// Provides notification and allows file selection for comparison.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnCompareFileData(object sender, SyncCompareFileDataEventArgs e)
		{
			if (CompareFileData != null) CompareFileData(sender, e);
		}

		/// <summary>
		/// Occurs when possibly modified items are compared
		/// and conflicts or actions are detected.
		/// </summary>
		public event EventHandler<SyncConflictEventArgs> Conflict;

		/// <summary>
		/// Provides notification and allows conflict resolution
		/// or synchronization analysis customization during folder synchronization.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnConflict(object sender, SyncConflictEventArgs e)
		{
			if (Conflict != null) Conflict(sender, e);
		}

		/// <summary>
		/// Occurs before and after synchronization analysis during
		/// folder synchronization.
		/// </summary>
		public event EventHandler<SyncFolderAnalysisEventArgs> FolderOperationAnalysis;

		/// <summary>
		/// Provides notification and allows creation of custom synchronization analysis.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnFolderOperationAnalysis(object sender, SyncFolderAnalysisEventArgs e)
		{
			if (FolderOperationAnalysis != null) FolderOperationAnalysis(sender, e);
		}

		/// <summary>
		/// Occurs during default folder synchronization to report progress.
		/// </summary>
		public event EventHandler<FolderSyncProgressionEventArgs> FolderSynchronizationProgression;

		/// <summary>
		/// Provides notification of file synchronization of items inside
		/// folders that are being synchronized.
		/// </summary>
		/// <param name="e">An <see cref="FolderSyncProgressionEventArgs"/> object.</param>
		protected internal virtual void OnFolderSynchronizationProgression(object sender, FolderSyncProgressionEventArgs e)
		{
			if (FolderSynchronizationProgression != null) FolderSynchronizationProgression(sender, e);
		}

		/// <summary>
		/// Occurs when the master file should be found for each folder
		/// being synchronized.
		/// </summary>
		public event EventHandler<GetSyncFileFromFolderEventArgs> GettingSynchronizationFileFromFolder;

		/// <summary>
		/// Provides notification and allows file selection during
		/// master file selection operation when performing folder synchronization.
		/// </summary>
		/// <param name="e">An <see cref="GetSyncFileFromFolderEventArgs"/> object.</param>
		protected internal virtual void OnGettingSynchronizationFileFromFolder(object sender, GetSyncFileFromFolderEventArgs e)
		{
			if (GettingSynchronizationFileFromFolder != null) GettingSynchronizationFileFromFolder(sender, e);
		}

		/// <summary>
		/// Occurs before meta data is loaded.
		/// </summary>
		public event EventHandler<LoadingSyncMetaDataEventArgs> LoadingMetaData;

		/// <summary>
		/// Provides notification before meta data is loaded.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnLoadingMetaData(object sender, LoadingSyncMetaDataEventArgs e)
		{
			if (LoadingMetaData != null) LoadingMetaData(sender, e);
		}

		/// <summary>
		/// Occurs after meta data is loaded.
		/// </summary>
		public event EventHandler<LoadingSyncMetaDataEventArgs> MetaDataLoaded;

		/// <summary>
		/// Provides notification after loaded meta data.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnMetaDataLoaded(object sender, LoadingSyncMetaDataEventArgs e)
		{
			if (MetaDataLoaded != null) MetaDataLoaded(sender, e);
		}

		/// <summary>
		/// Occurs after meta data is saved.
		/// </summary>
		public event EventHandler<SyncMetaDataEventArgs> MetaDataSaved;

		/// <summary>
		/// Provides notification after meta data is saved.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnMetaDataSaved(object sender, SyncMetaDataEventArgs e)
		{
			if (MetaDataSaved != null) MetaDataSaved(sender, e);
		}

		/// <summary>
		/// Occurs before meta data is saved.
		/// </summary>
		public event EventHandler<SyncMetaDataEventArgs> SavingMetaData;

		/// <summary>
		/// Provides notification before saving meta data.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnSavingMetaData(object sender, SyncMetaDataEventArgs e)
		{
			if (SavingMetaData != null) SavingMetaData(sender, e);
		}

		/// <summary>
		/// Occurs during a folder synchronization operation to
		/// produce a report.
		/// </summary>
		public event EventHandler<FileSystemProgressEventArgs> Progress;

		/// <summary>
		/// Provides notification of progress when
		/// a folder synchronization operation is in progress.
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnProgress(object sender, FileSystemProgressEventArgs e)
		{
			if (Progress != null) Progress(sender, e);
		}

		#region implementation

		internal virtual bool HasAnalysisHandler { get { return Analysis != null;} }

		internal virtual bool UseCompareFileDataEvent { get { return CompareFileData!=null; } }

		internal virtual bool HasSyncConflictHandler { get { return Conflict != null;} }

		internal virtual bool HasSyncFolderAnalysisHandler { get { return this.FolderOperationAnalysis != null; } }

		internal virtual bool HasApiSyncProgressHandler { get { return FolderSynchronizationProgression != null; } }

		internal virtual bool HasGetSyncFileFromFolderHandler { get { return GettingSynchronizationFileFromFolder!=null; } }

		internal virtual bool HasLoadingSyncMetadataHandler { get { return LoadingMetaData != null; } }

		internal virtual bool HasMetadataLoadedHandler { get { return MetaDataLoaded != null; } }

		internal virtual bool HasMetadataSavedHandler { get { return MetaDataSaved != null; } }

		internal virtual bool HasSavingMetadataHandler { get { return SavingMetaData != null; } }

		internal virtual bool HasProgressHandler { get { return Progress != null; } }

		static Encoding encoding = new UnicodeEncoding();

		bool invokeFromCurrentThreads;

		/// <summary>
		/// Gets or sets whether the <see cref="Synchronizer"/> object should
		/// fire events on the thread that created the object or
		/// on the current thread. Default is <c>false</c>.
		/// </summary>
		public bool InvokeFromCurrentThreads
		{
			get { return invokeFromCurrentThreads; }
			set { invokeFromCurrentThreads = value; }
		}

		enum SyncMethod
		{
			Synchronize = 0,
			SynchronizeWithMaster
		}

		/// <summary>
		/// Maps the async method id back to the matching synchronous call. The argument order must
		/// match the arrays packed by the SynchronizeAsync overloads.
		/// </summary>
		static object AsyncDispatchSync(object userData, AsyncOperation op, int methodId, params object[] args)
		{
			Synchronizer _this = (Synchronizer) userData;

			switch ((SyncMethod) methodId)
			{
				case SyncMethod.Synchronize:

					return _this.Synchronize((SyncOptions)args[0], (int) args[1], (FileInfoBase) args[2],
						(IList) args[3], (IList) args[4], (SearchCondition) args[5], op.UserSuppliedState, op);

				case SyncMethod.SynchronizeWithMaster:
					
					return _this.SynchronizeWithMaster(op.UserSuppliedState, (FileInfoBase) args[0], (SyncOptions) args[1], (SearchCondition) args[2], (FileInfoBase[]) args[3], op);

			}

			throw new ArgumentException(string.Format(
				"Unexpected async method id: {0} of {1}.", methodId, "Synchronizer"));
		}

		/// <summary>
		/// Occurs when an asynchronous <see cref="SynchronizeAsync(SyncOptions,int,FileInfoBase,System.Collections.IList,System.Collections.IList,SearchCondition)"/> operation completes.
		/// </summary>
		[Description("Occurs when an asynchronous SynchronizeAsync operation completes.")]
		public event ExtendedAsyncCompletedEventHandler<SyncResult> SynchronizeCompleted;

		/// <summary>
		/// Raises the <see cref="SynchronizeCompleted"/> event.
		/// </summary>
		/// <param name="e">An <see cref="AsyncCompletedEventArgs"/> that contains event data.</param>
		protected virtual void OnSynchronizeCompleted(object sender, ExtendedAsyncCompletedEventArgs<SyncResult> e)
		{
			ExtendedAsyncCompletedEventHandler<SyncResult> handler = SynchronizeCompleted;
			if (handler != null) handler(sender, e);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with each other asynchronously.
		/// An item might stay unchanged if the comparer used to compare items
		/// determines no difference between the current item and the next item.
		/// An item is actually changed depending on the synchronization options specified
		/// by the options parameter.
		/// Either the master is specified by the masterItemIndex parameter,
		/// or metaDataItem is specified to load the items as synchronized, otherwise an analysis
		/// is performed to determine the master item and any conflicts are reported through
		/// the Conflict event.
		/// </summary>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="masterItemIndex">Specifies a file or directory in
		/// <paramref name="items"/> with which all other items will be synchronized.</param>
		/// <param name="metaDataItem">Specifies a file or file that stores
		/// meta-information about the <paramref name="items"/>.</param>
		/// <param name="items">Specifies an <see cref="IList"/> of
		/// <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <param name="irrelevantItemIndexes">Specifies an <see cref="IList"/> of
		/// indexes in the <paramref name="items"/> specifying irrelevant items, e.g., folders.</param>
		/// <param name="searchCondition">Specifies a selection condition determining whether to
		/// include or exclude each item during synchronization (by sub-folders, size or last write time,
		/// etc.).</param>
		/// <param name="callback">Specifies an optional method which to call at the end of asynchronous operation.</param>
		/// <param name="userState">Specifies a user-defined object that distinguish this particular asynchronous operation.</param>
		/// <returns>An object that can be used to retrieve the result of the asynchronous operation, until it completes execution.</returns>
		/// <seealso cref="SynchronizeAsync(SyncOptions,int,FileInfoBase,System.Collections.IList,System.Collections.IList,SearchCondition)"/>
		/// <seealso cref="SynchronizeAsync(SyncOptions,int,FileInfoBase,System.Collections.IList,System.Collections.IList,SearchCondition,object)"/>
		public ExtendedAsyncResult<SyncResult> SynchronizeAsync(SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem, IList items,
			IList irrelevantItemIndexes, SearchCondition searchCondition,
			ExtendedAsyncCompletedEventHandler<SyncResult> callback, object userState)
		{
			return AsyncHelper.Start<SyncResult>(
				this, callback, userState, AsyncDispatchSync,
				(int) SyncMethod.Synchronize,
				options, masterItemIndex, metaDataItem, items, irrelevantItemIndexes, searchCondition);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with each other asynchronously.
		/// An item might stay unchanged if the comparer used to compare items
		/// determines no difference between the current item and the next item.
		/// An item is actually changed depending on the synchronization options specified
		/// by the options parameter.
		/// Either the master is specified by the masterItemIndex parameter,
		/// or metaDataItem is specified to load the items as synchronized, otherwise an analysis
		/// is performed to determine the master item and any conflicts are reported through
		/// the Conflict event.
		/// </summary>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="masterItemIndex">Specifies a file or directory in
		/// <paramref name="items"/> with which all other items will be synchronized.</param>
		/// <param name="metaDataItem">Specifies a file or file that stores
		/// meta-information about the <paramref name="items"/>.</param>
		/// <param name="items">Specifies an <see cref="IList"/> of
		/// <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <param name="irrelevantItemIndexes">Specifies an <see cref="IList"/> of
		/// indexes in the <paramref name="items"/> specifying irrelevant items, e.g., folders.</param>
		/// <param name="searchCondition">Specifies a selection condition determining whether to
		/// include or exclude each item during synchronization (by sub-folders, size or last write time,
		/// etc.).</param>
		/// <param name="userState">Specifies a user-defined object that distinguish this particular asynchronous operation.</param>
		/// <returns>An object that can be used to retrieve the result of the asynchronous operation, until it completes execution.</returns>
		/// <seealso cref="SynchronizeAsync(SyncOptions,int,FileInfoBase,System.Collections.IList,System.Collections.IList,SearchCondition)"/>
		/// <seealso cref="SynchronizeAsync(SyncOptions,int,FileInfoBase,System.Collections.IList,System.Collections.IList,SearchCondition,ExtendedAsyncCompletedEventHandler{SyncResult},object)"/>
		public ExtendedAsyncResult<SyncResult> SynchronizeAsync(SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem, IList items,
			IList irrelevantItemIndexes, SearchCondition searchCondition, object userState)
		{
			return this.SynchronizeAsync(options, masterItemIndex, metaDataItem, items, irrelevantItemIndexes,
				searchCondition, OnSynchronizeCompleted, userState);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with each other asynchronously.
		/// An item might stay unchanged if the comparer used to compare items
		/// determines no difference between the current item and the next item.
		/// An item is actually changed depending on the synchronization options specified
		/// by the options parameter.
		/// Either the master is specified by the masterItemIndex parameter,
		/// or metaDataItem is specified to load the items as synchronized, otherwise an analysis
		/// is performed to determine the master item and any conflicts are reported through
		/// the Conflict event.
		/// </summary>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="masterItemIndex">Specifies a file or directory in
		/// <paramref name="items"/> with which all other items will be synchronized.</param>
		/// <param name="metaDataItem">Specifies a file or file that stores
		/// meta-information about the <paramref name="items"/>.</param>
		/// <param name="items">Specifies an <see cref="IList"/> of
		/// <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <param name="irrelevantItemIndexes">Specifies an <see cref="IList"/> of
		/// indexes in the <paramref name="items"/> specifying irrelevant items, e.g., folders.</param>
		/// <param name="searchCondition">Specifies a selection condition determining whether to
		/// include or exclude each item during synchronization (by sub-folders, size or last write time,
		/// etc.).</param>
		/// <returns>An object that can be used to retrieve the result of the asynchronous operation, until it completes execution.</returns>
		/// <seealso cref="SynchronizeAsync(SyncOptions,int,FileInfoBase,System.Collections.IList,System.Collections.IList,SearchCondition,object)"/>
		/// <seealso cref="SynchronizeAsync(SyncOptions,int,FileInfoBase,System.Collections.IList,System.Collections.IList,SearchCondition,ExtendedAsyncCompletedEventHandler{SyncResult},object)"/>
		public ExtendedAsyncResult<SyncResult> SynchronizeAsync(SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem, IList items,
			IList irrelevantItemIndexes, SearchCondition searchCondition)
		{
			return this.SynchronizeAsync(options, masterItemIndex, metaDataItem, items, irrelevantItemIndexes,
				searchCondition, OnSynchronizeCompleted, null);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with a specific master item asyncronously.
		/// An item might be replaced with the specified master item if the comparer
		/// used to compare items determines any differences between compared items.
		/// Only the master item is analyzed to detect the file being more recent and
		/// conflicts are not reported.
		/// </summary>
		/// <param name="masterItem">Specifies an item with which all other items
		/// will be synchronized.</param>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="items">Specifies an <see cref="FileInfoBase"/> array
		/// of <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <param name="callback">Specifies an optional method which to call at the end of asynchronous operation.</param>
		/// <param name="userState">Specifies a user-defined object that distinguish this particular asynchronous operation.</param>
		/// <returns>An object that can be used to retrieve the result of the asynchronous operation, until it completes execution.</returns>
		/// <seealso cref="SynchronizeAsync(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="SynchronizeAsync(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[],object)"/>
		public ExtendedAsyncResult<SyncResult> SynchronizeAsync(FileInfoBase masterItem, SyncOptions options, SearchCondition searchCondition,
			FileInfoBase[] items, ExtendedAsyncCompletedEventHandler<SyncResult> callback, object userState)
		{
			return AsyncHelper.Start<SyncResult>(
				this, callback, userState, AsyncDispatchSync,
				(int) SyncMethod.SynchronizeWithMaster,
				masterItem, options, searchCondition, items);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with a specific master item asyncronously.
		/// An item might be replaced with the specified master item if the comparer
		/// used to compare items determines any differences between compared items.
		/// Only the master item is analyzed to detect the file being more recent and
		/// conflicts are not reported.
		/// </summary>
		/// <param name="masterItem">Specifies an item with which all other items
		/// will be synchronized.</param>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="items">Specifies an <see cref="FileInfoBase"/> array
		/// of <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <param name="userState">Specifies a user-defined object that distinguish this particular asynchronous operation.</param>
		/// <returns>An object that can be used to retrieve the result of the asynchronous operation, until it completes execution.</returns>
		/// <seealso cref="SynchronizeAsync(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="SynchronizeAsync(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[],ExtendedAsyncCompletedEventHandler{SyncResult},object)"/>
		public ExtendedAsyncResult<SyncResult> SynchronizeAsync(FileInfoBase masterItem, SyncOptions options, SearchCondition searchCondition,
			FileInfoBase[] items, object userState)
		{
			return this.SynchronizeAsync(masterItem, options, searchCondition, items, OnSynchronizeCompleted, userState);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with a specific master item asyncronously.
		/// An item might be replaced with the specified master item if the comparer
		/// used to compare items determines any differences between compared items.
		/// Only the master item is analyzed to detect the file being more recent and
		/// conflicts are not reported.
		/// </summary>
		/// <param name="masterItem">Specifies an item with which all other items
		/// will be synchronized.</param>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="items">Specifies an <see cref="FileInfoBase"/> array
		/// of <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <returns>An object that can be used to retrieve the result of the asynchronous operation, until it completes execution.</returns>
		/// <seealso cref="SynchronizeAsync(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[],object)"/>
		/// <seealso cref="SynchronizeAsync(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[],ExtendedAsyncCompletedEventHandler{SyncResult},object)"/>
		public ExtendedAsyncResult<SyncResult> SynchronizeAsync(FileInfoBase masterItem, SyncOptions options, SearchCondition searchCondition,
			FileInfoBase[] items)
		{
			return this.SynchronizeAsync(
				masterItem, options, searchCondition, items, OnSynchronizeCompleted, null);
		}

		/// <summary>
		/// Gets or sets the source trace object.
		/// </summary>
		public object TraceSource { get { return traceSource; } set { traceSource = value; } }

		object traceSource;

		/// <summary>
		/// Gets or sets a trace listener manager object to
		/// enable <see cref="TraceListener"/> objects. The default
		/// value is null.
		/// </summary>
		public ComponentPro.Diagnostics.XTrace TraceListenerManager { get { return traceListenerManager; } set { traceListenerManager = value; } }

		ComponentPro.Diagnostics.XTrace traceListenerManager;

		#endregion implementation

		#endregion events and handlers

		#region public methods

		/// <summary>
		/// Synchronizes each item of a specific list of items with default synchronization options.
		/// </summary>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="items">Specifies an array of <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <returns>An <see cref="SyncResult"/> value.</returns>
		/// <seealso cref="Synchronize(SearchCondition,int,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(object,FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		public SyncResult Synchronize(SearchCondition searchCondition, params FileInfoBase[] items)
		{
			SyncOptions options = SyncOptions.Default;
			FileInfoBase metaDataItem = DefaultFnSynchronizationFile;
			return this.Synchronize(options, -1, metaDataItem, items, null, searchCondition, null);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with default synchronization options.
		/// </summary>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="masterItemIndex">Specifies index in items to use as master item.</param>
		/// <param name="items">Specifies an array of <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <returns>An <see cref="SyncResult"/> value.</returns>
		/// <seealso cref="Synchronize(SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(object,FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		public SyncResult Synchronize(SearchCondition searchCondition, int masterItemIndex, params FileInfoBase[] items)
		{
			SyncOptions options = SyncOptions.Default;
			FileInfoBase metaDataItem = DefaultFnSynchronizationFile;
			return this.Synchronize(options, masterItemIndex, metaDataItem, items, null, searchCondition, null);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with a specific master item.
		/// An item might be replaced with the specified master item if the comparer
		/// used to compare items determines any differences between compared items.
		/// Only the master item is analyzed to detect the file being more recent and
		/// conflicts are not reported.
		/// </summary>
		/// <param name="masterItem">Specifies an item with which all other items
		/// will be synchronized.</param>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="items">Specifies an array of <see cref="FileInfoBase"/>
		/// objects to synchronize.</param>
		/// <returns>An <see cref="SyncResult"/> value.</returns>
		/// <seealso cref="Synchronize(SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(object,FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		public SyncResult Synchronize(FileInfoBase masterItem, SyncOptions options, SearchCondition searchCondition,
			params FileInfoBase[] items)
		{
			return this.Synchronize(null, masterItem, options, searchCondition, items);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with default synchronization options.
		/// </summary>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="syncEventsUserData">Specifies a user-defined object this method
		/// passes to events.</param>
		/// <param name="items">Specifies an array of <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <returns>An <see cref="SyncResult"/> value.</returns>
		/// <seealso cref="Synchronize(SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(object,FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		public SyncResult Synchronize(SearchCondition searchCondition, object syncEventsUserData, params FileInfoBase[] items)
		{
			SyncOptions options = SyncOptions.Default;
			FileInfoBase metaDataItem = DefaultFnSynchronizationFile;
			return this.Synchronize(options, -1, metaDataItem, items, null, searchCondition, syncEventsUserData);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with default synchronization options.
		/// </summary>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="masterItemIndex">Specifies index in items to use as master item.</param>
		/// <param name="syncEventsUserData">Specifies a user-defined object this method
		/// passes to events.</param>
		/// <param name="items">Specifies an array of <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <returns>An <see cref="SyncResult"/> value.</returns>
		/// <seealso cref="Synchronize(SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(object,FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		public SyncResult Synchronize(SearchCondition searchCondition, int masterItemIndex,
			object syncEventsUserData, params FileInfoBase[] items)
		{
			SyncOptions options = SyncOptions.Default;
			FileInfoBase metaDataItem = DefaultFnSynchronizationFile;
			return this.Synchronize(options, masterItemIndex, metaDataItem, items, null, searchCondition, syncEventsUserData);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with a specific master item.
		/// An item might be replaced with the specified master item if the comparer
		/// used to compare items determines any differences between compared items.
		/// Only the master item is analyzed to detect the file being more recent and
		/// conflicts are not reported.
		/// </summary>
		/// <param name="syncEventsUserData">Specifies a user-defined object this method
		/// passes to events.</param>
		/// <param name="masterItem">Specifies an item with which all other items
		/// will be synchronized.</param>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="searchCondition">Specifies a selection condition determining
		/// whether to include or exclude each item during synchronization (by sub-folders, size or last write time, etc.).</param>
		/// <param name="items">Specifies an array of <see cref="FileInfoBase"/>
		/// objects to synchronize.</param>
		/// <returns>An <see cref="SyncResult"/> value.</returns>
		/// <seealso cref="Synchronize(SearchCondition,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(SearchCondition,int,object,FileInfoBase[])"/>
		/// <seealso cref="Synchronize(FileInfoBase,SyncOptions,SearchCondition,FileInfoBase[])"/>
		public SyncResult Synchronize(object syncEventsUserData, FileInfoBase masterItem, SyncOptions options,
			SearchCondition searchCondition, params FileInfoBase[] items)
		{
			return this.SynchronizeWithMaster(syncEventsUserData, masterItem, options, searchCondition, items, null);
		}

		private SyncResult SynchronizeWithMaster(object syncEventsUserData, FileInfoBase masterItem, SyncOptions options,
			SearchCondition searchCondition, FileInfoBase[] items, AsyncOperation op)
		{
			int masterItemIndex = -1;
			SyncResult syncResult = SyncResult.None;

			// A master that is not among the items is reported, and automatic selection is used
			// instead.
			if (items != null && masterItem != null)
			{
				masterItemIndex = IndexOfItem(items, masterItem);

				if (masterItemIndex < 0)
					syncResult |= SyncResult.MasterItemNotFound;
			}

			return syncResult | this.Synchronize(options, masterItemIndex,
				DefaultFnSynchronizationFile, items, null,
				searchCondition, syncEventsUserData, op);
		}

		/// <summary>
		/// Synchronizes each item of a specific list of items with each other.
		/// An item might stay unchanged if the comparer used to compare items
		/// determines no difference between the current item and the next item.
		/// An item is actually changed depending on the synchronization options specified
		/// by the options parameter.
		/// Either the master is specified by the masterItemIndex parameter,
		/// or metaDataItem is specified to load the items as synchronized, otherwise an analysis
		/// is performed to determine the master item and any conflicts are reported through
		/// the Conflict event.
		/// </summary>
		/// <param name="options">Specifies synchronization options.</param>
		/// <param name="masterItemIndex">Specifies a file or directory in
		/// <paramref name="items"/> with which all other items will be synchronized.</param>
		/// <param name="metaDataItem">Specifies a file or file that stores
		/// meta-information about the <paramref name="items"/>.</param>
		/// <param name="items">Specifies an <see cref="IList"/> of
		/// <see cref="FileInfoBase"/> objects to synchronize.</param>
		/// <param name="irrelevantItemIndexes">Specifies an <see cref="IList"/> of
		/// indexes in the <paramref name="items"/> specifying irrelevant items, e.g., folders.</param>
		/// <param name="searchCondition">Specifies a selection condition determining whether to
		/// include or exclude each item during synchronization (by sub-folders, size or last write time,
		/// etc.).</param>
		/// <param name="syncEventsUserData">Specifies a user-defined object this function
		/// passes to events.</param>
		/// <returns>An <see cref="SyncResult"/> value.</returns>
		public SyncResult Synchronize(SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem, IList items,
			IList irrelevantItemIndexes, SearchCondition searchCondition, object syncEventsUserData)
		{
			return this.Synchronize(options, masterItemIndex, metaDataItem, items, irrelevantItemIndexes, searchCondition, syncEventsUserData, null);
		}

		SyncResult Synchronize(SyncOptions options, int masterItemIndex, FileInfoBase metaDataItem, IList items,
			IList irrelevantItemIndexes, SearchCondition searchCondition, object syncEventsUserData, AsyncOperation op)
		{
			SyncResult syncResult = SyncResult.None;

			// Only the private ArrayList subclass is reused as is. Any other IList, including a
			// plain System.Collections.ArrayList, is copied, so the item removals during
			// examination never touch the caller's list unless it passed this subclass.
			ArrayList items2 = items as ArrayList;
			if (items2 == null)
			{
				if (items != null)
				{
					items2 = new ArrayList(items);
				}
				else
				{
					items2 = new ArrayList(1);
				}
			}

			ArrayList irrelevantItemIndexes2 = irrelevantItemIndexes as ArrayList;
			if (irrelevantItemIndexes2 == null)
			{
				if (irrelevantItemIndexes != null)
				{
					irrelevantItemIndexes2 = new ArrayList(irrelevantItemIndexes);
				}
				else
				{
					irrelevantItemIndexes2 = new ArrayList(1);
				}
			}

			if (options == null) options = SyncOptions.Default;

			// The sort is required because RemoveItem relies on ascending order to stop early. It
			// also means the caller's list is reordered when it was passed in as this ArrayList
			// type.
			irrelevantItemIndexes2.Sort(indexComparer);

			SyncOperation operation = CreateSyncOperation(null, syncEventsUserData);
			operation.transferrer.eventSink = new Transferrer.SynchronizerEventSink(this);
			operation.transferrer.Options = new MultiFileOperationOptions();
			operation.transferrer.Options.Recursive = options.Recursive;
			operation.transferrer.Options.BuildDirectoryTree = options.BuildDirectoryTree;
			operation.transferrer.fileExistsAction = FileExistsAction.Overwrite;

			ProgressFileItem UP_Item = null;

			try
			{
				if (items != null)
				{
					if (items.Count > 0)
					{
						for (int i = 0; i < items.Count; i++)
						{
							// A progress item is created only for a master that passes the filter
							// and is a file. Bytes are added for each copy beyond the first two,
							// because the progress item already accounts for one.
							if (i == masterItemIndex)
							{
								FileInfoBase value = items[i] as FileInfoBase;
								uint contribution = 0;
								if (ExamineItem(operation, value, options.PerformRefresh, ref contribution, searchCondition)
									&& value.IsFile)
								{
									UP_Item = operation.transferrer.CreateProgressItem(operation.asyncState, -1, value.FileSystem, null, ref value, null, null, true, false);

									if (items.Count > 2)
										operation.transferrer.TotalBytes += (items.Count - 2) * UP_Item.Length;
								}
							}
						}
					}
				}

				syncResult |= DoSynchronize(operation, UP_Item, options, masterItemIndex,
					metaDataItem, items2, irrelevantItemIndexes2, searchCondition);

				return syncResult;
			}
			finally
			{
				// Completion is reported even when synchronization throws.
				operation.transferrer.Ended = DateTime.UtcNow;
				operation.ReportProgress(TransferState.MultiFileOperationCompleted);
			}
		}

		/// <summary>
		/// Checks whether a specific list of items contains only folders.
		/// </summary>
		/// <param name="items">Specifies an <see cref="IList"/> of <see cref="FileInfoBase"/> objects.</param>
		/// <returns><c>true</c> if the <see cref="FileInfoBase"/> objects in <paramref name="items"/> are all folders.</returns>
		public static bool ContainsFolder(IList items)
		{
			// Returns true only when there is at least one item, every FileInfoBase among them is
			// a folder, and at least one is. Entries of other types are ignored.
			int i = items.Count;
			if (i <= 0) return false;

			bool onlyFolders = true;
			bool containsFolder = false;

			for (int j = 0; j < i; j++)
			{
				FileInfoBase file = items[j] as FileInfoBase;
				if (file != null)
				{
					containsFolder = true;
					if (file.IsDirectory == false)
					{
						onlyFolders = false;
						break;
					}
				}
			}

			if (onlyFolders) return containsFolder;

			return false;
		}

		private static ItemIndexComparer indexComparer = new ItemIndexComparer();

		#endregion public methods

		#region internal methods

		internal static void WriteDbgLine(object source, TraceEventType type, string message)
		{
			XTrace.Default.WriteLine(source, type, "FileSync", message);
		}

		internal static void WriteDbgLine(object source, TraceEventType type, string format, params object[] parms)
		{
			XTrace.Default.WriteLine(source, type, "FileSync", format, parms);
		}

		private static object nullObject = new Object();

		private static FileInfoBase defaultSynchronizationFile;

		#endregion internal methods
	}
}
