/*
 * Copies file items between two file systems and reports each step through events that let a
 * handler skip, rename, retry or cancel the copy. CopyToSync is the core path. It raises a
 * start-of-copy progress event, applies any path changes and checks the destination name. It then
 * registers a FileSystemOperation on both file systems, picks a transfer route from their features
 * and stream support, loops on retry or rename after a failure, and finally restores file
 * properties and raises a copied event. The stream-based CopyFrom overloads follow a shorter form
 * of the same path into the destination file system only. Cancellation works through the c_BKM
 * list of registered operations, which is read and changed only under a lock on the list: Cancel
 * marks entries as aborting, and IsCanceling reads their stage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using ComponentPro.Diagnostics;
using TraceEventType = ComponentPro.Diagnostics.TraceEventType;

namespace ComponentPro.IO
{
	/// <summary>
	/// Base abstract managed API provider class that defines a unified interface for managing and accessing different types of file systems. The prebuilt file system providers such as <see cref="DiskFileSystem"/>,
	/// <see cref="SftpFileSystem"/>, <see cref="FtpFileSystem"/> and  <see cref="ZipFileSystem"/> classes are also derived from this class.
	/// </summary>
	public abstract partial class FileSystem : Component, IFileSystem, ITraceSource
	{
		//--------------------------------
		//  Static Free Basic Functions
		//--------------------------------
		//--------------------------------------------------------------------------------
		internal static void ChangeProgressFileItemPath(ProgressFileItem currentProgressFileItem, bool isSourcePath, string newName)
		{
			// Picks the source or destination side of the item to rename, so one method serves
			// both sides.
			FileInfoBase fcr = isSourcePath ? currentProgressFileItem.SourceFileInfo : currentProgressFileItem.DestinationFileInfo;
			FileSystem fs = fcr.FileSystem;

			// The old full name is captured before the update, because the child items are
			// rewritten relative to it.
			string oldName = fcr.FullName;

			// A relative new name is treated as a sibling in the current directory: for example,
			// "b.txt" on "/data/a.txt" becomes "/data/b.txt" after CombinePath.
			if (!fs.IsPathRooted(newName))
			{
				newName = fs.CombinePath(fcr.DirectoryName, newName);
			}

			fcr.UpdateFullName(newName);

			// Only a directory item with queued children needs its descendants' paths moved along
			// with it; for a file, FirstChild is null and nothing more happens.
			ProgressFileItem pfi = currentProgressFileItem.FirstChild;

			if (pfi != null)
				UpdateSubQueueFilePath(pfi, isSourcePath, fs, oldName, fcr);
		}

		//--------------------------------------------------------------------------------
		internal static bool CheckInvalidCharInFileName(ProgressFileItem currentProgressFileItem, bool isSourcePath, AsyncOperation asyncOp)
		{
			// The method returns true when the copy may go on (name valid or renamed) and false
			// when the handler chose to skip. It throws on cancel, or on any other choice. With no
			// file system or no invalid-character set, the name is always accepted.
			FileInfoBase fcr = isSourcePath ? currentProgressFileItem.SourceFileInfo : currentProgressFileItem.DestinationFileInfo;
			FileSystem fs = fcr.FileSystem;

			if (fs != null && fs.InvalidFileNameChars != null && fcr.Name.IndexOfAny(fs.InvalidFileNameChars) != -1)
			{
				string errMsg = string.Format(fcr.IsFile ? "File name '{0}' contains one or more invalid characters." : "Directory name '{0}' contains one or more invalid characters.",
					fcr.Name, fs.ToString());

				// The handler's default action is Rename, and only Rename, Skip and Cancel are
				// offered.
				TransferConfirmEventArgs e1 = new TransferConfirmEventArgs(asyncOp, errMsg, currentProgressFileItem, currentProgressFileItem.SourceFileInfo == null ? null : currentProgressFileItem.SourceFileInfo.FileSystem,
						currentProgressFileItem.SourceFileInfo, currentProgressFileItem.DestinationFileInfo == null ? null : currentProgressFileItem.DestinationFileInfo.FileSystem,
						currentProgressFileItem.DestinationFileInfo, TransferConfirmNextActions.Rename, TransferConfirmNextActions.Rename | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel,
						null, TransferConfirmReason.InvalidFileName);

				TransferConfirmEventArgs.RaiseEvent(e1);

				switch (e1.NextAction)
				{
					case TransferConfirmNextActions.Rename:
						string newName = e1.NewName;
						// When the handler gives no name of its own, each invalid character is
						// replaced by the file system's substitution character. Without one, the
						// rename cannot be done and the copy fails.
						if (newName == null)
						{
							if (fs.InvalidFileNameCharsSubstitution == null)
							{
								throw new FileSystemException(errMsg, FileSystemExceptionStatus.NotSupported);
							}
							newName = ReplaceInvalidChars(fcr.Name, fs.InvalidFileNameChars, fs.InvalidFileNameCharsSubstitution.Value);
						}
						ChangeProgressFileItemPath(currentProgressFileItem, isSourcePath, newName);
						return true;
					case TransferConfirmNextActions.Skip:
						return false;
					default:
						throw new FileSystemException(errMsg, FileSystemExceptionStatus.NotSupported);
				}
			}

			return true;
		}

		#region Protected Internal
		//------------------------------------------------
		//  Protected Internal Function 
		//------------------------------------------------

		/// <summary>
		/// Copies the contents of the source file or the stream specified by <c>ProgressFileItem.SourceStream</c> 
		/// to the destination file or stream. 
		/// </summary>
		/// <param name="currentProgressFileItem"></param>
		/// <param name="asyncOp"></param>
		/// <returns>The number of bytes transferred.</returns>
		protected internal static long CopyToSync(ProgressFileItem currentProgressFileItem, AsyncOperation asyncOp)
		{
			// The method returns the bytes written, or -1 when the item was skipped or canceled.
			// srcStream holds the lazily opened destination stream for one attempt and is cleared
			// at the start of each retry.
			CachedObject<Stream> srcStream = null;

			long bytesTransferred = 0;

			// Baselines are taken once, before the loop, so every retry and the skip path can roll
			// the counters back to where this item started.
			long initialBytesTransferred = currentProgressFileItem.BytesTransferred;
			long initTotalBytesTransferred = currentProgressFileItem.TransferStatistics.TotalBytesTransferred;

			currentProgressFileItem.Error = null;

			FileSystem src;
			FileSystem dest;

			while (true)
			{
				// Without this reset a retried attempt would add its bytes on top of the failed
				// attempt's partial count and overstate progress. A failed attempt's destination
				// stream is closed, so a retry opens its own.
				currentProgressFileItem.BytesTransferred = initialBytesTransferred;
				currentProgressFileItem.TransferStatistics.TotalBytesTransferred = initTotalBytesTransferred;
				srcStream = null;

				// i counts passes of the route-selection loop below. changePathResult collects
				// flags: 2 when the handler changed the source path, 4 when it changed the
				// destination path.
				int i = 0;
				int changePathResult = 0;
				src = currentProgressFileItem.SourceFileInfo.FileSystem;
				dest = currentProgressFileItem.DestinationFileInfo.FileSystem;
				// Copying within a single file system needs that system to declare
				// SameSystemFileCopy; otherwise the copy fails before any event is raised.
				if (src == dest)
				{
					if ((src.FileSystemFeatures & FileSystemFeatures.SameSystemFileCopy) == 0)
					{
						throw new FileSystemNotSupportedException(FileSystemFeatures.SameSystemFileCopy.ToString());
					}
				}

				// A handler of this event may skip the item or change its paths before any data
				// moves.
				FileSystemProgressEventArgs e1 = new FileSystemProgressEventArgs(asyncOp, TransferState.StartCopyingFile, currentProgressFileItem);
				FileSystemProgressEventArgs.RaiseEvent(e1);
				if (e1.Skip)
				{
					return -1;
				}

				if (e1.SourcePathChanged)
				{
					changePathResult |= 2;
				}
				if (e1.DestinationPathChanged)
				{
					changePathResult |= 4;
				}

				FileSystemOperation bcfso = null;
				try
				{
					if (changePathResult > 0)
						ChangeProgressFileItemPath(changePathResult, currentProgressFileItem);

					// Only the destination name is checked, after any path change from the handler
					// has been applied.
					if (CheckInvalidCharInFileName(currentProgressFileItem, false, asyncOp) == false)
					{
						return -1;
					}

					// An operation is created only when the item has none yet. Only an operation
					// created here is unregistered in the finally block, so a caller-supplied one
					// stays registered.
					if (currentProgressFileItem.FileSystemOperation == null)
					{
						bcfso = new FileSystemOperation(asyncOp);
						src.RegisterFileSystemTransferOperation(bcfso);
						if (dest != null)
							dest.RegisterFileSystemTransferOperation(bcfso);
						currentProgressFileItem.FileSystemOperation = bcfso;
					}

					// A caller-supplied destination stream bypasses route selection: the source
					// system writes straight into it.
					if (currentProgressFileItem.DestinationStream != null)
					{
						bytesTransferred = src.TransferDataFromFileToStreamSync(false, currentProgressFileItem, currentProgressFileItem.DestinationStream, asyncOp);
					}
					else
					{
						bool copied = false;
						// This loop makes at most two passes. On pass 0, only a side that does not
						// support streams at all is routed. On pass 1, a side reporting
						// TargetFirst is also routed. For example, if the destination reports
						// TargetFirst and the source reports NotSupported, pass 0 already takes
						// the read-from-source route.
						do
						{
							// The direct route applies only to whole-file copies: both offsets
							// must be zero or less, and the destination must accept a direct copy
							// from a disk-compatible source.
							if ((src.FileSystemFeatures & FileSystemFeatures.DiskFileSystemCompatible) != 0
								&& (dest.FileSystemFeatures & FileSystemFeatures.DirectFileCopyFromDiskFileSystem) != 0
								&& currentProgressFileItem.SourceOffset <= 0 && currentProgressFileItem.DestinationOffset <= 0)
							{
								bytesTransferred = dest.TransferDataFromStreamToFileSync(currentProgressFileItem, null, asyncOp);
								copied = true;
								break;
							}
							else if (dest.CanGetStreamForWriting == CanGetStreamResult.NotSupported ||
								(dest.CanGetStreamForWriting == CanGetStreamResult.TargetFirst && i == 1))
							{
								// The writable stream is wrapped in a lazy cache, so it is opened
								// only when first written.
								if (srcStream == null)
								{
									srcStream = new CachedObject<Stream>(delegate
									{
										return dest.GetStreamForWriting(currentProgressFileItem.DestinationFileInfo, currentProgressFileItem.DestinationOffset, asyncOp);
									});
								}

								using (PlaceHolderStream phStream = new PlaceHolderStream(srcStream))
								{
									bytesTransferred = src.TransferDataFromFileToStreamSync(false, currentProgressFileItem, phStream, asyncOp);

									// ReleaseStream closes the destination stream once the data is
									// written (opening it first when nothing was written, so an empty
									// file is created), and disposing the placeholder does not close it again.
									phStream.ReleaseStream();
									copied = true;
									break;
								}
							}
							else if (src.CanGetStreamForReading == CanGetStreamResult.NotSupported ||
								(src.CanGetStreamForReading == CanGetStreamResult.TargetFirst && i == 1))
							{
								if (currentProgressFileItem.SourceStream != null)
								{
									bytesTransferred = dest.TransferDataFromStreamToFileSync(currentProgressFileItem, currentProgressFileItem.SourceStream, asyncOp);
								}
								else
								{
									using (Stream sourceStream = src.GetStreamForReading(currentProgressFileItem.SourceFileInfo, currentProgressFileItem.SourceOffset, asyncOp))
									{
										bytesTransferred = dest.TransferDataFromStreamToFileSync(currentProgressFileItem, sourceStream, asyncOp);
									}
								}
								copied = true;
								break;
							}

							i++;
						} while (i == 1);

						// This point is reached only when neither pass found a route, so the data
						// is fully buffered in memory first.
						if (!copied)
						{
							// File system not support get stream or does not support getting stream themselves
							// but support direct copying from disk file. we use memory stream as the borker for file transferring.
							using (MemoryStream mstream = new MemoryStream())
							{
								src.TransferDataFromFileToStreamSync(false, currentProgressFileItem, mstream, asyncOp);
								// The bytes are counted once, by the pass to the destination below.
								currentProgressFileItem.BytesTransferred = initialBytesTransferred;
								currentProgressFileItem.TransferStatistics.TotalBytesTransferred = initTotalBytesTransferred;
								mstream.Seek(0L, SeekOrigin.Begin);
								bytesTransferred = dest.TransferDataFromStreamToFileSync(currentProgressFileItem, mstream, asyncOp);
							}
						}
					}
				}
				catch (Exception e)
				{
					// A cancel exception marks the item as canceled and propagates without asking
					// the handler.
					FileSystemException netProEx = e as FileSystemException;
					if (netProEx != null && netProEx.Cancel)
					{
						currentProgressFileItem.State = TransferState.Canceled;
						throw;
					}

					// When c_L4K is zero on both file systems, the failure is recorded on the item
					// and rethrown with no confirmation event.
					if ((src == null || src.c_L4K == 0) &&
						(dest == null || dest.c_L4K == 0))
					{
						currentProgressFileItem.Error = e;
						currentProgressFileItem.State = TransferState.FileCopyFailed;
						throw;
					}
					else
					{
						string errorMessage = GetFileTransferFailedMessage(currentProgressFileItem);
						TransferConfirmEventArgs e2 = new TransferConfirmEventArgs(asyncOp, errorMessage, currentProgressFileItem,
							src, currentProgressFileItem.SourceFileInfo, dest, currentProgressFileItem.DestinationFileInfo,
							TransferConfirmNextActions.Cancel, TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel,
							e, TransferConfirmReason.FileTransferFailed);

						TransferConfirmEventArgs.RaiseEvent(e2);

						// The handler's choice is overridden by a cancel in progress on either
						// side, which always ends the copy with a FileCopyFailed progress event.
						if (e2.NextAction == TransferConfirmNextActions.Cancel || src.IsCanceling() || ((dest != null && dest.IsCanceling())))
						{
							currentProgressFileItem.Error = e;
							FileSystemProgressEventArgs e3 = new FileSystemProgressEventArgs(asyncOp, TransferState.FileCopyFailed, currentProgressFileItem);
							FileSystemProgressEventArgs.RaiseEvent(e3);
							throw;
						}
						else if (e2.NextAction == TransferConfirmNextActions.Retry)
						{
							// Retry goes through the finally block and back to the loop top, where
							// the counters and the cached stream are reset.
							continue;
						}
						else if (e2.NextAction == TransferConfirmNextActions.Rename)
						{
							// A rooted new name replaces the destination path. A relative one is
							// put in the current destination directory: for example, "x.bin" on
							// "/out/a.bin" becomes "/out/x.bin".
							if (dest.IsPathRooted(e2.NewName))
							{
								currentProgressFileItem.DestinationFileInfo.UpdateFullName(e2.NewName);
							}
							else
							{
								string dp;
								string _;
								FileSystemPath.SplitPath(currentProgressFileItem.DestinationFileInfo.FullName, dest.DirectorySeparators, out dp, out _);
								currentProgressFileItem.DestinationFileInfo.UpdateFullName(dest.CombinePath(dp, e2.NewName));
							}
							continue;
						}
						else
						{
							// Any other choice, including Skip, raises ItemSkipped, rolls the
							// progress counters back and reports -1.
							FileSystemProgressEventArgs e22 = new FileSystemProgressEventArgs(asyncOp, TransferState.ItemSkipped, currentProgressFileItem);
							FileSystemProgressEventArgs.RaiseEvent(e22);

							currentProgressFileItem.BytesTransferred = initialBytesTransferred;
							currentProgressFileItem.TransferStatistics.TotalBytesTransferred = initTotalBytesTransferred;
							return -1;
						}
					}
				}
				finally
				{
					// This runs after every attempt, including retried ones, so each new attempt
					// registers a fresh operation.
					if (bcfso != null)
					{
						src.UnregisterFileSystemTransferOperation(bcfso);
						if (dest != null)
							dest.UnregisterFileSystemTransferOperation(bcfso);
					}

					// The item keeps its operation only when the destination supports
					// DirectFileCopyFromDiskFileSystem. Otherwise it is cleared, so the next
					// attempt or item creates a new one.
					if (dest == null || (dest.FileSystemFeatures & FileSystemFeatures.DirectFileCopyFromDiskFileSystem) == 0)
						currentProgressFileItem.FileSystemOperation = null;
				}
				break;
			}

			// State can be set to Canceled by a handler or by a transfer call without an
			// exception, so it is checked again after the loop.
			if (currentProgressFileItem.State == TransferState.Canceled)
			{
				return -1;
			}

			// Properties are restored only for a real destination file (not a caller-supplied
			// stream), and only when both systems have RestoreFileProperties set.
			bool isDestinationFile = dest != null && currentProgressFileItem.DestinationStream == null;
			if (isDestinationFile)
			{
				// Restoring file Attributes to destination file.
				if (dest.RestoreFileProperties == true
					&& src.RestoreFileProperties == true)
				{
					RestoreDestinationFileAttributes(currentProgressFileItem, asyncOp);
				}
			}

			FileSystemProgressEventArgs e4 = new FileSystemProgressEventArgs(asyncOp, TransferState.FileCopied, bytesTransferred, 0, currentProgressFileItem);
			FileSystemProgressEventArgs.RaiseEvent(e4);

			return bytesTransferred;
		}

		//--------------------------------------------------------------------------------
		private static void RestoreDestinationFileAttributes(ProgressFileItem currentProgressFileItem, AsyncOperation asyncOp)
		{
			// Applies the source item's properties to the destination, repeating while the handler
			// asks to retry. Skip, or any choice besides Cancel and Retry, leaves the loop
			// silently, so the copy still counts as done.
			while (true)
			{
				try
				{
					currentProgressFileItem.DestinationFileInfo.ApplyPropertiesFromSync(currentProgressFileItem.SourceFileInfo, asyncOp);
				}
				catch (Exception exception)
				{
					FileSystemException e = exception as FileSystemException;
					FileSystem src = currentProgressFileItem.SourceFileInfo.FileSystem;
					FileSystem dest = currentProgressFileItem.DestinationFileInfo.FileSystem;
					if (e != null && e.Cancel)
					{
						currentProgressFileItem.State = TransferState.Canceled;
						throw;
					}

					string errMessage = string.Format("Unable to restore properties for item '{0}'.", currentProgressFileItem.DestinationFileInfo.FullName);
					// The original failure is wrapped with the CannotSetFileAttributes status. The
					// wrapped exception is what the handler sees and what is thrown on cancel.
					exception = new FileSystemException(errMessage, exception, FileSystemExceptionStatus.CannotSetFileAttributes);
					TransferConfirmEventArgs e2 = new TransferConfirmEventArgs(asyncOp, errMessage, currentProgressFileItem, src,
						currentProgressFileItem.SourceFileInfo, dest, currentProgressFileItem.DestinationFileInfo, TransferConfirmNextActions.Cancel,
						TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, exception, TransferConfirmReason.SetFileAttributesFailed);

					TransferConfirmEventArgs.RaiseEvent(e2);

					if (e2.NextAction == TransferConfirmNextActions.Cancel || src.IsCanceling() || ((dest != null && dest.IsCanceling())))
					{
						currentProgressFileItem.Error = exception;
						FileSystemProgressEventArgs e4 = new FileSystemProgressEventArgs(asyncOp, TransferState.SetFileAttributeFailed, currentProgressFileItem);
						FileSystemProgressEventArgs.RaiseEvent(e4);
						throw exception;
					}
					else if (e2.NextAction == TransferConfirmNextActions.Retry)
					{
						continue;
					}
				}
				break;
			}
		}
		#endregion

		/// <summary>
		/// Returns the checksum types supported by both systems, in the order of the first system's
		/// list, or null when either list is empty or nothing matches. A type listed twice by both
		/// systems is added once for each matching pair.
		/// </summary>
		public static List<FileChecksumType> GetCommonChecksumAlgorithms(FileSystem xsystem, FileSystem ysystem)
		{
			FileChecksumType[] xTypes = xsystem.GetSupportedChecksumTypes();
			FileChecksumType[] yTypes = ysystem.GetSupportedChecksumTypes();

			if (xTypes == null || xTypes.Length == 0 || yTypes == null || yTypes.Length == 0)
			{
				return null;
			}

			List<FileChecksumType> common = new List<FileChecksumType>();
			for (int i = 0; i < xTypes.Length; i++)
			{
				for (int j = 0; j < yTypes.Length; j++)
				{
					if (xTypes[i] == yTypes[j])
					{
						common.Add(xTypes[i]);
					}
				}
			}
			if (common.Count == 0)
			{
				return null;
			}
			return common;
		}

		/// <summary>
		/// The difference is the source server's time-zone offset minus the destination's. For
		/// example, +2h for the source and -5h for the destination give 7h. A null side counts as
		/// zero.
		/// </summary>
		public static TimeSpan CalculateTimeDiff(FileSystem src, FileSystem dest)
		{
			// If source is not specified, then calculate from zero.
			TimeSpan diff = TimeSpan.Zero;
			if (src != null)
			{
				diff += src.ServerTimeZoneOffset;
			}
			if (dest != null)
			{
				diff -= dest.ServerTimeZoneOffset;
			}
			return diff;
		}

		/// <summary>
		/// Copies the contents of the specified stream to the destination file.
		/// </summary>
		public long CopyFrom(Stream source, FileInfoBase destinationFile)
		{
			// Copies the whole stream from offset 0 into the given file item's own file system,
			// passing -1 as the length.
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (destinationFile == null)
			{
				throw new ArgumentNullException("destinationFile");
			}
			return CopyFrom(source, 0, destinationFile.FileSystem, destinationFile, null, 0, -1, null);
		}

		/// <summary>
		/// Copies the given range of the specified stream to the destination file at the given offset.
		/// </summary>
		public long CopyFrom(Stream source, long sourceOffset, FileInfoBase destinationFile, long destinationOffset, long length)
		{
			// Unlike the whole-stream overload, a negative destination offset is rejected here.
			// The source offset and length are checked together by ArgumentValidator.
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (destinationFile == null)
			{
				throw new ArgumentNullException("destinationFile");
			}
			if (destinationOffset < 0)
			{
				throw new ArgumentOutOfRangeException("destinationOffset", "Argument is out of range of valid values.");
			}
			ArgumentValidator.CheckOffsetAndLength(sourceOffset, "sourceOffset", length, "length");
			return CopyFrom(source, sourceOffset, destinationFile.FileSystem, destinationFile, null, destinationOffset, length, null);
		}

		/// <summary>
		/// Copies the contents of the specified stream to the file at the given path.
		/// </summary>
		public long CopyFrom(Stream source, string destFilePath)
		{
			// The destination is a path on this file system, so no file item is passed, only the
			// path.
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			ValidatePath(destFilePath, "destFilePath");
			return CopyFrom(source, 0, this, null, destFilePath, 0, -1, null);
		}

		/// <summary>
		/// Copies the given range of the specified stream to the file at the given path and offset.
		/// </summary>
		public long CopyFrom(Stream source, long sourceOffset, string destFilePath, long destinationOffset, long length)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			ValidatePath(destFilePath, "destFilePath");
			if (destinationOffset < 0)
			{
				throw new ArgumentOutOfRangeException("destinationOffset", "Argument is out of range of valid values.");
			}
			ArgumentValidator.CheckOffsetAndLength(sourceOffset, "sourceOffset", length, "length");
			return CopyFrom(source, sourceOffset, this, null, destFilePath, destinationOffset, length, null);
		}

		#region Helper Function
		//--------------------------------
		//  Helper Function
		//--------------------------------

		// Copies data from the current stream to the destination stream
		internal static long CopyFrom(Stream source, long sourceOffset, FileSystem destFileSystem, FileInfoBase destFile, string destFilePath, long destOffset, long length, AsyncOperation asyncOp)
		{
			// The method builds a progress item around the stream and runs the same start-event,
			// path-change and registration steps as CopyToSync. It registers the operation only on
			// the destination system, and it has no retry or confirmation handling.
			ProgressFileItem pfi = FileSystemTransferStatistics.CreateProgressFileItemWithStreams(asyncOp, null, null, null, source, sourceOffset, destFileSystem,
				destFile, destFilePath, null, destOffset, length);

			FileSystemProgressEventArgs e1 = new FileSystemProgressEventArgs(asyncOp, TransferState.StartCopyingFile, pfi);
			FileSystemProgressEventArgs.RaiseEvent(e1);
			if (e1.Skip)
			{
				return -1;
			}

			int changePathResult = 0;

			// Only the destination can be redirected here, so only flag 4 is ever set.
			if (e1.DestinationPathChanged)
			{
				changePathResult |= 4;
			}

			if (changePathResult > 0)
				ChangeProgressFileItemPath(changePathResult, pfi);

			FileSystemOperation fsto = null;
			if (pfi.FileSystemOperation == null)
			{
				fsto = new FileSystemOperation(asyncOp);
				destFileSystem.RegisterFileSystemTransferOperation(fsto);
				pfi.FileSystemOperation = fsto;
			}
			long rt;
			try
			{
				// If source file is seekable and sourceOffset larger than 0,
				// then set it right before we perform copy.
				if (source.CanSeek && sourceOffset > 0)
				{
					source.Seek(sourceOffset, SeekOrigin.Begin);
				}
				rt = destFileSystem.TransferDataFromStreamToFileSync(pfi, source, asyncOp);
			}
			finally
			{
				if (fsto != null)
					destFileSystem.UnregisterFileSystemTransferOperation(fsto);
			}

			e1 = new FileSystemProgressEventArgs(asyncOp, TransferState.FileCopied, rt, 0, pfi);
			FileSystemProgressEventArgs.RaiseEvent(e1);
			return rt;
		}

		/// <summary>
		/// The method resumes a copy by appending what the destination lacks. For example, with a
		/// 100-byte destination and a 300-byte source, it copies from offset 100 at offset 100. A
		/// 300-byte destination returns 0, and a 400-byte one returns -1.
		/// </summary>
		internal static long CompareFrom(Stream source, FileSystem destFileSystem, string destFilePath, AsyncOperation asyncOp)
		{
			FileInfoBase fi = destFileSystem.GetItemInfoSync(destFilePath, GetItemInfoParts.Length, asyncOp);
			// A missing destination item gives size 0, so the whole stream is copied.
			long destSize = fi != null ? fi.Length : 0;
			// -1 marks an unknown source length, for example when Length throws on a non-seekable
			// stream. The size comparison is then skipped and the copy always resumes at the
			// destination size.
			long srcLength = -1;
			try
			{
				srcLength = source.Length;
			}
			catch
			{
				// ignored.
			}

			if (srcLength != -1 && fi != null)
			{
				if (fi.Length > srcLength)
				{
					return -1;
				}
				else if (fi.Length == srcLength)
				{
					return 0;
				}
			}

			return CopyFrom(source, destSize, destFileSystem, fi, destFilePath, destSize, -1, asyncOp);
		}
		#endregion

		/// <summary>
		/// co, cp and cq back the TransferConfirm, Progress and ThreadStateChanged events, so the
		/// destination raises to the same subscribers. The other fields are copied as they stand.
		/// </summary>
		protected internal virtual void CopyMembersToAnotherSystem(FileSystem dest)
		{
			dest.cp = this.cp;
			dest.co = this.co;
			dest.cq = this.cq;
			dest.c_MMM = this.c_MMM;
			dest.c_LMM = this.c_LMM;
			dest.c_L4K = this.c_L4K;
			dest.c_AKM = this.c_AKM;
		}

		/// <summary>
		/// Occurs when the file system has detected an issue while transferring files such as existing file found, symlink detected or an error encountered.
		/// </summary>
		[Description("Occurs when the file system has detected an issue while transferring files such as existing file found, symlink detected or an error encountered.")]
		public event EventHandler<TransferConfirmEventArgs> TransferConfirm
		{
			// The accessors are synchronized, so concurrent subscribe and unsubscribe calls on
			// this instance run one at a time.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				co += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				co -= value;
			}
		}

		protected internal virtual void OnTransferConfirm(TransferConfirmEventArgs e)
		{
			AsyncHelper.RaiseEvent(co, this, e);
		}

		//--------------------------------
		//  Cancel Functions
		//--------------------------------
		public virtual bool Cancel()
		{
			// A global Aborting state moves to Aborted. Cancel(null) is still always called, since
			// it is the first operand, so every registered operation is also marked Aborting.
			bool cancelGlobal = false;
			if (c_AKM == AbortingValue.Aborting)
			{
				c_AKM = AbortingValue.Aborted;
				cancelGlobal = true;
			}

			return Cancel(null) || cancelGlobal;
		}

		public virtual bool Cancel(object userState)
		{
			// A null userState matches every registered operation. Otherwise only operations with
			// the same user state are marked; the first match does not end the loop.
			bool cancelOne = false;
			lock (c_BKM)
			{
				for (int i = 0; i < c_BKM.Count; i++)
				{
					FileSystemOperation so = c_BKM[i];
					if (userState == null || so.UserState == userState)
					{
						XTrace.WriteLine(this, TraceEventType.Debug, "Operation", "Operation scheduled to cancel.");

						so.Stage = FileSystemOperationStage.Aborting;
						cancelOne = true;
					}
				}
			}

			if (!cancelOne)
			{
				XTrace.WriteLine(this, TraceEventType.Debug, "Operation", "Not aborting, state not found.");
				return false;
			}
			return true;
		}

		public bool IsCanceling()
		{
			return IsCanceling((AsyncOperation)null);
		}

		internal bool IsCanceling(AsyncOperation asyncOp)
		{
			return IsCanceling(asyncOp == null ? null : asyncOp.UserSuppliedState);
		}

		/// <summary>
		/// Once the global state is Aborted, this always returns true. Otherwise only the first
		/// registered operation that matches decides, by whether it has left the Running stage. For
		/// example, with a null userState, only the oldest operation is checked.
		/// </summary>
		public virtual bool IsCanceling(object userState)
		{
			if (c_AKM == AbortingValue.Aborted)
			{
				return true;
			}

			lock (c_BKM)
			{
				for (int i = 0; i < c_BKM.Count; i++)
				{
					FileSystemOperation asyncOperation = c_BKM[i];
					if (userState == null || asyncOperation.UserState == userState)
					{
						return asyncOperation.Stage != FileSystemOperationStage.Running;
					}
				}
			}

			return false;
		}
		#region Transfer Thread Operation Functions
		/// <summary>
		/// Creates and registers an operation for the given async call and returns it, so the
		/// caller can unregister it later.
		/// </summary>
		internal FileSystemOperation RegisterFileSystemTransferOperation(AsyncOperation asyncOp)
		{
			FileSystemOperation bcfso = new FileSystemOperation(asyncOp);
			RegisterFileSystemTransferOperation(bcfso);
			return bcfso;
		}

		/// <summary>
		/// Registration and removal lock the same list that Cancel and IsCanceling scan, so a scan
		/// never sees it mid-change.
		/// </summary>
		internal void RegisterFileSystemTransferOperation(FileSystemOperation bcfso)
		{
			lock (this.c_BKM)
			{
				this.c_BKM.Add(bcfso);
			}
		}

		/// <summary>
		/// Removing an operation that is not in the list leaves it unchanged.
		/// </summary>
		internal void UnregisterFileSystemTransferOperation(FileSystemOperation bcfso)
		{
			lock (this.c_BKM)
			{
				this.c_BKM.Remove(bcfso);
			}
		}
		#endregion

		#region Public Property
		/// <summary>
		/// Gets the unique ID of current file system object.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int UniqueId
		{
			// Backed by c_CLJ, which has no setter here.
			get
			{
				return c_CLJ;
			}
		}

		/// <summary>
		/// Backed by c_BLK and settable only from within the assembly.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int ThreadId
		{
			get
			{
				return c_BLK;
			}
			internal set
			{
				c_BLK = value;
			}
		}

		#endregion

		#region File Save events
		/// <summary>
		/// Occurs when a block of data is transferred or a file operation is being or has been executed.
		/// </summary>
		[Description("Occurs when a block of data is transferred or a file operation is being or has been executed.")]
		public event EventHandler<FileSystemProgressEventArgs> Progress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				cp += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				cp -= value;
			}
		}

		/// <summary>
		/// Timing marks are set only when the event is not skipped. States 1 to 39 reset the start
		/// tick count and the start time, and states 60 to 119 set the end time. Subscribers are
		/// called in every case.
		/// </summary>
		protected internal virtual void OnProgress(FileSystemProgressEventArgs e)
		{
			if (e.Skip == false)
			{
				if ((int)e.State >= 1 && (int)e.State < 40)
				{
					e.CurrentProgressFileItem.tickCountMark = Environment.TickCount;
					e.CurrentProgressFileItem.secondDiff = 0;
					e.CurrentProgressFileItem.Started = DateTime.Now;
				}
				else if ((int)e.State >= 60 && (int)e.State < 120)
				{
					e.CurrentProgressFileItem.Ended = DateTime.Now;
				}
			}

			AsyncHelper.RaiseEvent(cp, this, e);
		}
		#endregion

		#region Transfer Thread Events

		/// <summary>
		/// Occurs when the state of the thread is changed while in a multi-thread file transfer.
		/// </summary>
		[Description("Occurs when the state of the thread is changed while in a multi-thread file transfer.")]
		public event EventHandler<TransferThreadStateChangedEventArgs> ThreadStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				cq += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				cq -= value;
			}
		}

		protected internal virtual void OnThreadStateChanged(TransferThreadStateChangedEventArgs e)
		{
			// Unlike the other events, this one is invoked directly from the field rather than
			// through AsyncHelper.RaiseEvent.
			if (cq != null)
			{
				cq(this, e);
			}
		}

		#endregion

		/// <summary>
		/// Read and written directly through c_L2E, with no side effects.
		/// </summary>
		public bool InvokeFromCurrentThreads { get { return c_L2E; } set { c_L2E = value; } }
	}
}
