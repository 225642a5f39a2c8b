/*
 * Performs the SFTP protocol work behind the Sftp class: it detects the working directory after
 * login, checks connection health and keeps it alive, downloads files with pipelined block reads,
 * lists directories, opens remote read and write streams, and authenticates the SSH session. Every
 * operation briefly takes the lock on c_Q to check state, read the shared client c_JFL and resolve
 * the path, then releases the lock before the network round trips. Listing operations pair c_HWK
 * with c_KWK, and c_KWK is also called under the lock. Socket and SSH exceptions are converted
 * through c_QQD, and any other exception passes through ProcessException and is rethrown.
 * FreeTransferResources clears all of this shared state at once.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using ComponentPro.IO;
using ComponentPro.Net.Platform;
using ComponentPro.Net.SftpDataProviders;
using ComponentPro.Diagnostics;

namespace ComponentPro.Net
{
	public partial class Sftp : FileSystem, IRemoteFileSystem, ISecureShellClient
	{
		#region Private Initialization Methods
		/// <summary>
		/// Sets c_VUW, the directory used by GetCurrentDirectorySync and by listings given a null
		/// path, so it must run after the client exists. It starts from "/" and, except for the two
		/// brands in the first case, replaces it with the server's resolution of ".". Trailing
		/// slashes are trimmed, so "/home/user/" becomes "/home/user", while a reply of "/" trims
		/// to empty and leaves the default "/" in place.
		/// </summary>
		private void c_X1W(AsyncOperation asyncOp)
		{
			c_VUW = "/";
			switch (c_D0W)
			{
				case SftpServerBrand.WeOnlyDo1:
				case SftpServerBrand.WeOnlyDo2:
					break;
				default: 
					{
						// A null reply is only traced, so a server that cannot resolve "." still
						// leaves a usable "/" as the working directory.
						String directory = c_JFL.c_C2W(".", true, asyncOp);
						if (directory == null)
						{
							c_J7C(TraceEventType.Information, c_VZ.Info, "No necessary information to determine current directory.");
						}
						else
						{
							c_J7C(TraceEventType.Information, c_VZ.Info, "Detected working directory: '{0}'.", directory);

							directory = directory.TrimEnd('/');
							if (directory.Length > 0)
								c_VUW = directory;
						}
					}
					break;
			}
		}
		/// <summary>
		/// Decides whether path is a directory. It tries a quiet stat first. Only if the stat
		/// yields null, the brand is the one tested below and config flag c_D3W is off, does it
		/// fall back to opening the path as a directory, where getting a handle counts as proof.
		/// </summary>
		private bool c_SXM(string path, AsyncOperation asyncOp)
		{
			SftpFileInfo info = GetFileInfoCore(path, false, true, false, asyncOp);
			if (info != null)
				return info.IsDirectory;

			if (c_D0W != SftpServerBrand.AxwaySecureTransport || c_R7E.c_D3W)
				return false;
			c_J7C(TraceEventType.Debug, c_VZ.Info, "Applying SSH_FXP_STAT problem workaround.");

			c_BYW result;
			c_A2W handle = c_JFL.c_Z1W(path, false, out result, asyncOp);
			if (handle == null)
				return false;

			// The handle exists only as a probe, so it is closed at once and never returned to
			// callers.
			c_JFL.c_WHB(handle, false, asyncOp);
			return true;
		}
		/// <summary>
		/// Holds the c_Q lock for the whole close so that no other operation can read connection
		/// fields while c_XW tears them down.
		/// </summary>
		private void CloseConnectionSync(AsyncOperation asyncOp)
		{
			object obj;
			Monitor.Enter(obj = c_Q);
			try
			{
				c_XW(asyncOp, true);
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}
		/// <summary>
		/// A stat that returns null yields false rather than an exception, so a missing path and a
		/// directory give the same answer.
		/// </summary>
		private bool c_RXM(string path, AsyncOperation asyncOp)
		{
			SftpFileInfo info = GetFileInfoCore(path, false, true, false, asyncOp);
			return (info != null) && info.IsFile;
		}


		#endregion

		#region Utility

		/// <summary>
		/// Destructor - allows insurance in case that user forgot to call disconnect.
		/// </summary>
		~Sftp()
		{
			// Passes false, following the dispose pattern in which a finalizer must not touch
			// other managed objects that may already have been finalized.
			Dispose(false);
		}

		#endregion

		#region Connection Handling



		/// <summary>
		/// Returns a ConnectionReset SocketException when the connection is found dead, and null
		/// when it is healthy. It throws ObjectDisposedException for a disposed object and rethrows
		/// other failures. The health checks run outside the lock, one after another: socket
		/// status, SSH channel state, an unanswered-request probe, and finally a keep-alive that is
		/// sent at most every 10 seconds.
		/// </summary>
		private SocketException CheckConnection(AsyncOperation asyncOp)
		{
			object obj;
			Monitor.Enter(obj = c_Q);
			try
			{
				if (c_J == RemoteFileSystemState.Disposed)
					throw new ObjectDisposedException(c_YTA);

				EnsureConnected();
			}
			finally
			{
				Monitor.Exit(obj);
			}

			try
			{
				//  Check if there is a socket.
				ISocket socket = c_EKD;
				if (socket != null)
				{
					//  Check if socket is closed.
					if (socket.GetSessionStatus() != SocketState.Connected)
					{
						c_J7C(TraceEventType.Debug, c_VZ.Info, "Connection has been closed.");
						// Closes with a null async operation and false before reporting reset, so
						// the caller receives an error object instead of an exception.
						c_XW(null, false);
						return new SocketException((int)SocketError.ConnectionReset);
					}
				}

				SecureShellChannel channel = c_PTD;
				// A zero-length send on a connected channel forces the channel to notice a dead
				// transport, so the state read just after the send reflects the current link
				// rather than a stale one.
				if (channel != null)
				{
					//  Check if SSH is still connected.
					if (channel.State == SecureShellChannelState.Connected)
						channel.Send(new byte[0], 0, 0);

					if (channel.State != SecureShellChannelState.Connected)
					{
						c_J7C(TraceEventType.Debug, c_VZ.Info, "SSH channel has been closed.");
						c_XW(null, false);
						return new SocketException((int)SocketError.ConnectionReset);
					}
				}

				c_V1W client = c_JFL;
				if (client != null)
				{
					// A null c_JBL means no probe is outstanding. Otherwise c_JBL holds the tick
					// at which probe c_A3W was sent.
					if (c_JBL == null)
					{
						// Tick subtraction in int arithmetic still gives the right interval when
						// Environment.TickCount wraps to negative, provided the gap is under about
						// 24.8 days.
						int elapsed = Environment.TickCount - client.c_TCL;
						// Only after 120000 ms, two minutes, past client.c_TCL is a probe sent.
						// Its id is stored in c_A3W and the send time in c_JBL, and c_GBL is reset
						// as well, so the keep-alive below waits another 10 seconds.
						if (elapsed > 120000)
						{
							c_A3W = client.c_F2W();
							c_JBL = c_GBL = Environment.TickCount;
						}
					}
					else
					{
						// Once c_E2W reports the probe with id c_A3W as answered, the probe state
						// is cleared and the two-minute check starts again.
						if (client.c_E2W(c_A3W))
						{
							c_A3W = 0;
							c_JBL = null;
						}
						else
						{
							int elapsed = Environment.TickCount - c_JBL.Value;
							// A timeout c_RKD of zero or less disables this close entirely, so an
							// unanswered probe then only waits.
							if (elapsed > c_RKD && c_RKD > 0)
							{
								c_J7C(TraceEventType.Debug, c_VZ.Info, "Closing connection because the server has been unresponsiveness for a while.");
								c_XW(null, false);
								return new SocketException((int)SocketError.ConnectionReset);
							}
						}
					}
				}

				SecureShellConnection connection = c_HRD;
				if (connection != null)
				{
					// Int32.MaxValue makes the first check send a keep-alive. Otherwise it is sent
					// when more than 10000 ms have passed, so a gap of 5000 ms skips it.
					int sinceKeepAlive = (c_GBL != null) ? (Environment.TickCount - c_GBL.Value) : Int32.MaxValue;
					if (sinceKeepAlive > 10000)
					{
						connection.KeepAlive();
						c_GBL = Environment.TickCount;
					}
				}
			}
			catch (SecureShellException sshException)
			{
				// A ConnectionClosed status is reported as a returned reset, like the checks
				// above. Any other SSH status is converted and thrown.
				if (sshException.Status != SecureShellExceptionStatus.ConnectionClosed)
					throw c_QQD(sshException, null);

				return new SocketException((int)SocketError.ConnectionReset);
			}
			catch (Exception exception)
			{
				ProcessException(exception);
				throw;
			}

			return null;
		}

		#endregion

		protected internal override string GetCurrentDirectorySync(AsyncOperation asyncOp)
		{
			return c_VUW;
		}

		private Stream OpenReadStream(string path, SeekOrigin origin, long offset, AsyncOperation asyncOp)
		{
			// Opens in c_HTC mode and then seeks, so offset is applied by the stream relative to
			// origin rather than through the open request.
			Stream stream = OpenStream(path, c_WWW.c_HTC, asyncOp);
			stream.Seek(offset, origin);
			return stream;
		}

		/// <summary>
		/// Downloads one item's range into output and returns the byte count. A negative item.c_V1K
		/// means read until end of file. Up to queueSize read requests are sent ahead before the
		/// oldest reply is awaited. A short reply turns on one-at-a-time reading, moves the next
		/// offset back to just after the data received, and drains all outstanding requests. Every
		/// remaining request is awaited and the handle is closed in the finally block.
		/// </summary>
		internal long c_BYM(bool isDownload, ProgressFileItem item, Stream output, AsyncOperation asyncOp)
		{
			long length = item.c_V1K;
			long offset = item.SourceOffset;
			string path = item.SourceFileInfo.FullName;

			long totalBytes = 0;
			try
			{
				object obj;
				Monitor.Enter(obj = c_Q);
				c_V1W client;
				try
				{
					// Only the authentication check, client capture and path resolution need the
					// lock, so the transfer loop below runs without holding it.
					EnsureAuthenticated();
					client = c_JFL;

					c_HWK(asyncOp);
					path = GetAbsolutePath(path);
				}
				finally
				{
					Monitor.Exit(obj);
				}

				int queueSize;
				if (c_R7E.EnableSimultaneousTransferBlocks)
				{
					queueSize = c_R7E.DownloadBlocks;
				}
				else
				{
					queueSize = 0;
					c_J7C(TraceEventType.Debug, c_VZ.Info, "Request queuing is disabled in config.");
				}

				// Text conversion in the writer is turned on only for ASCII transfer mode against
				// a server detected as Unix.
				bool convertText = c_B3W == FileTransferType.Ascii && c_X0M == RemoteServerOs.Unix;
				c_WYW writer = new c_WYW(output, convertText);

				Queue requests = new Queue();
				int maxQueued = queueSize;
				int shortReads = 0;
				int emptyReads = 0;
				int lastProgressTime = Environment.TickCount;

				c_WWW mode = c_WWW.c_HTC;
				if (c_R7E.DownloadInReadWriteMode)
					mode |= c_WWW.c_H2W;

				c_A2W handle = client.c_EQ(path, mode, true, asyncOp);

				FileSystemProgressEventArgs progress = new FileSystemProgressEventArgs(asyncOp, isDownload ? TransferState.Downloading : TransferState.Uploading, 0, 0, item);

				FileSystemProgressEventArgs.RaiseEvent(progress);

				long pendingBytes = 0;
				int now = 0;
				long reportedBytes = 0;

				try
				{
					long startOffset = offset;
					c_DZW request = null;

					while (true)
					{
						if (item.CheckForCancellation())
							break;

						int blockSize = c_R7E.DownloadBlockSize;
						// A c_L6M between 1 and 1023 caps the block at c_L6M * 256 bytes, so 100
						// gives at most 25600 bytes per request.
						if (c_L6M > 0 && c_L6M < 1024)
							blockSize = Math.Min(blockSize, c_L6M * 256);

						int count;
						if (length >= 0)
						{
							// Example: with startOffset 0, length 100000, offset 65536 and
							// blockSize 32768, remaining is 34464 and count is 32768. When
							// remaining reaches 0, no request is issued and the loop only collects
							// replies.
							long remaining = startOffset + length - offset;
							count = (int)Math.Min(remaining, blockSize);
						}
						else
						{
							count = blockSize;
						}

						int queued = requests.Count;
						if (count > 0)
						{
							c_DZW newRequest = new c_DZW(writer, offset, count);
							client.c_J2W(handle, offset, count, newRequest, asyncOp);
							requests.Enqueue(newRequest);
							queued++;
							offset += count;

							// After queued++, a maxQueued of 0 or 1 fails this test at once, so
							// exactly one request is in flight. With 16, up to 16 requests are
							// sent before the first reply is awaited.
							if (queued < maxQueued)
							{
								continue;
							}
						}

						bool endOfFile = false;
						if (queued > 0)
						{
							request = (c_DZW)requests.Dequeue();

							// Replies are consumed in FIFO order, so the oldest, lowest-offset
							// block is always accounted for first. A null reply means end of file.
							int? received = client.c_K2W(request.c_AWW, asyncOp);

							if (request.c_LB != null)
								throw request.c_LB;

							if (received != null)
							{
								count = received.Value;
								if (count > 0)
								{
									emptyReads = 0;
									// Any non-empty reply restores pipelining to queueSize. Once
									// more than 4 short reads have set queueSize to 0, this keeps
									// reading single-block.
									maxQueued = queueSize; // Restore request queue
								}
								else
								{
									// Zero bytes are returned when the server reports the edge of the file.
									// Use 8 since there are 8 edge of file flags.

									emptyReads++;
									// The counter resets on any non-empty reply, so only more than
									// 8 zero-byte replies in a row abort the transfer, reporting
									// totalBytes read so far.
									if (emptyReads > 8)
									{
										c_J7C(TraceEventType.Debug, c_VZ.Info, "Server cannot read a block of data at offset {1}.", request.c_VE, request.c_EZW);
										writer.c_BZW = true;
										throw new SftpException("Unable to read file data", null, SftpExceptionStatus.InvalidResponse, totalBytes);
									}
								}
							}
							else
							{
								count = 0;
								endOfFile = true;
							}
						}
						else
						{
							endOfFile = true;
							request = null;
							count = 0;
						}

						totalBytes += count;

						if (count > 0)
						{
							// With ProgressInterval 0 every block raises an event, and the tick is
							// not read. Otherwise bytes pile up in pendingBytes until the interval
							// has passed.
							if (ProgressInterval == 0
								|| (now = Environment.TickCount) - lastProgressTime >= ProgressInterval)
							{
								progress = new FileSystemProgressEventArgs(asyncOp, isDownload ? TransferState.Downloading : TransferState.Uploading,
									totalBytes, pendingBytes + count, item);
								FileSystemProgressEventArgs.RaiseEvent(progress);
								lastProgressTime = now;
								pendingBytes = 0;
								reportedBytes = totalBytes;
							}
							else
							{
								pendingBytes += count;
							}
						}

						if (request != null)
						{
							if (request.c_LB != null)
								throw request.c_LB;

							// A reply shorter than requested means later queued blocks may lie
							// past end of file, so the queued data can no longer be trusted to
							// follow on.
							if (request.c_VE != count)
							{
								// Later blocks may reach end of file, so we stop queuing blocks and use only one block for next read operation
								// until end of file is reached or another error occurs.
								if (!endOfFile && maxQueued > 0)
								{
									maxQueued = 0;

									// More than 4 short reads make single-block mode permanent for
									// the rest of this transfer by zeroing queueSize, which the
									// restore at the top of the loop uses.
									if (++shortReads > 4)
									{
										c_J7C(TraceEventType.Debug, c_VZ.Info, "Disabling transfer queue.");
										queueSize = 0;
									}
								}

								// Adjust offset.
								offset = request.c_EZW + count;


								// Cancel other requests.

								if (requests.Count > 0)
								{
									// Before the drain, offset is reset to the short block's start
									// plus the bytes received. For example, a request at 65536 for
									// 32768 bytes that got 1000 resumes at 66536. Only the first
									// drained reply, the block right after the short one, decides
									// end of file.
									bool first = true;
									c_J7C(TraceEventType.Debug, c_VZ.Info, "{0} SSH read requests are in queue.", requests.Count);
									while (requests.Count > 0)
									{
										request = (c_DZW)requests.Dequeue();

										int? pendingReceived = client.c_K2W(request.c_AWW, asyncOp);
										if (first && pendingReceived == null)
											endOfFile = true;
										first = false;

										if (request.c_LB != null)
											throw request.c_LB;
									}
									c_J7C(TraceEventType.Debug, c_VZ.Info, "Requests arrived.");
								}

								writer.c_BZW = false;
							}
						}

						if (endOfFile)
							break;
					}

					// Sends a final event for bytes held back by the progress interval, so the
					// last reported total equals the returned total.
					if (totalBytes > reportedBytes)
					{
						progress = new FileSystemProgressEventArgs(asyncOp, isDownload ? TransferState.Downloading : TransferState.Uploading,
							totalBytes, pendingBytes, item);
						FileSystemProgressEventArgs.RaiseEvent(progress);
					}

					return totalBytes;
				}
				finally
				{
					// Outstanding replies are awaited, even after cancellation or an error, before
					// the handle is closed.
					if (requests.Count > 0)
					{
						c_J7C(TraceEventType.Debug, c_VZ.Info, "{0} SSH read requests are in queue.", requests.Count);
						while (requests.Count > 0)
						{
							c_DZW pending = (c_DZW)requests.Dequeue();
							client.c_K2W(pending.c_AWW, asyncOp);
						}
						c_J7C(TraceEventType.Debug, c_VZ.Info, "Requests arrived.");
					}

					client.c_WHB(handle, true, asyncOp);
				}
			}
			catch (SocketException socketException)
			{
				// Protocol-layer exceptions are converted with the async operation so they reach
				// callers as this component's exception types.
				throw c_QQD(socketException, asyncOp);
			}
			catch (SecureShellException sshException)
			{
				throw c_QQD(sshException, asyncOp);
			}
			catch (Exception exception)
			{
				ProcessException(exception);
				throw;
			}
		}

		/// <summary>
		/// Stats a path resolved against the current directory through c_RAM. statLink selects the
		/// link-stat form, and quiet is passed through to c_F9H. When includePath is set, the
		/// absolute path is passed to c_F9H. The returned info is then adjusted for the detected
		/// server brand and the TreatUnknownItemsAsFiles setting.
		/// </summary>
		internal SftpFileInfo GetFileInfoCore(string path, bool statLink, bool quiet, bool includePath, AsyncOperation asyncOp)
		{
			try
			{
				object obj;
				Monitor.Enter(obj = c_Q);
				c_V1W client;
				string absolutePath;
				try
				{
					EnsureAuthenticated();
					client = c_JFL;
					absolutePath = c_RAM(null, path, true);
				}
				finally
				{
					Monitor.Exit(obj);
				}

				// Server does not like file attributes format while trying to stat version 0 servers.
				bool useAttributes = statLink || c_D0W != SftpServerBrand.WeOnlyDo1;

				c_BYW result;
				SftpFileInfo info = client.c_F9H(absolutePath, quiet, statLink, useAttributes, c_JVW.c_WVW, out result, c_X0M, includePath ? absolutePath : null, asyncOp);

				if (info != null)
					info.FixAttributesForServer(c_D0W, c_R7E.TreatUnknownItemsAsFiles);

				return info;
			}
			catch (SocketException socketException)
			{
				throw c_QQD(socketException, asyncOp);
			}
			catch (SecureShellException sshException)
			{
				throw c_QQD(sshException, asyncOp);
			}
			catch (Exception exception)
			{
				ProcessException(exception);
				throw;
			}
		}

		/// <summary>
		/// Lists a directory as SftpFileInfo objects. With a null path it lists c_VUW. Otherwise
		/// the path is resolved against baseDirectory. When the target is a single file, that entry
		/// alone is filtered and returned with UnfilteredCount 1.
		/// </summary>
		internal SftpFileInfoCollection c_ZXM(string path, string baseDirectory, SearchCondition condition, ListDirFlags flags, AsyncOperation asyncOp)
		{
			// AlwaysIncludeDirs is passed on to c_N2W. ForMultiFileOperation groups files before
			// directories.
			bool includeDirs = !((flags & ListDirFlags.AlwaysIncludeDirs) == 0);
			bool filesFirst = !((flags & ListDirFlags.ForMultiFileOperation) == 0);

			try
			{
				object obj;
				Monitor.Enter(obj = c_Q);
				c_V1W client;
				c_EWK state;
				try
				{
					EnsureAuthenticated();
					client = c_JFL;
					state = c_HWK(asyncOp);

					if (path == null)
						path = c_VUW;
					else
						path = c_RAM(baseDirectory, path, true);

				}
				finally
				{
					Monitor.Exit(obj);
				}

				SftpFileInfoCollection list = new SftpFileInfoCollection();
				c_A2W handle;
				// A null handle with non-null info means the path is a file, which OpenDirectory
				// accepts only when no condition is given.
				SftpFileInfo info = OpenDirectory(client, path, condition, out handle, asyncOp);

				if (handle == null)
				{
					if (info != null)
					{
						bool skip;
						c_N2W(out skip, info, info.RawName, state, null, includeDirs, baseDirectory);
						if (!skip)
						{
							list.Add(info);
							list.UnfilteredCount = 1;
						}
					}
				}
				else
				{
					try
					{
						bool more = true;
						int unfilteredCount = 0;
						int fileCount = 0;
						while (more)
						{
							// Each c_L2W call returns one batch of entries, and null marks the end
							// of the listing.
							SftpFileInfo[] items = client.c_L2W(handle, path, asyncOp);
							if (items == null)
								break;

							if (items.Length == 1)
							{
								if (c_D0W == SftpServerBrand.GlobalScapeNew || c_D0W == SftpServerBrand.GlobalScapeOld || c_D0W == SftpServerBrand.CoreFTP)
								{
									// A single returned entry whose name ends in the path's last
									// segment, on a path that is a file, gets its full name
									// replaced by its directory part. This applies only to the
									// three brands tested above.
									if (items[0].FullName.EndsWith("/" + GetFileName(path)) && c_RXM(path, asyncOp))
										items[0].UpdateFullName(GetDirectoryName(items[0].FullName));
								}
							}

							for (int i = 0; i < items.Length; i++)
							{
								info = items[i];

								string name = info.Name;
								if (name.Length > 0)
								{
									// Drops "." and ".." but keeps names such as ".a" or "...".
									// Empty names are skipped by the length test above.
									if (name.Length > 2 || name[0] != '.' || (name.Length == 2 && name[1] != '.'))
									{
										bool skip;
										// c_N2W sets skip to filter the entry out, and returns
										// false to stop the whole listing after this entry.
										more = c_N2W(out skip, info, info.RawName, state, condition, includeDirs, baseDirectory);
										if (!skip)
										{
											if (filesFirst)
											{
												// Both groups end up reversed. For entries f1, d1,
												// f2, d2 the list becomes f2, f1, d2, d1, with
												// fileCount marking where the directories begin.
												if (info.IsFile)
												{
													list.Insert(0, info);
													fileCount++;
												}
												else
												{
													list.Insert(fileCount, info);
												}
											}
											else
											{
												list.Add(info);
											}
										}

										// Counts every entry shown to c_N2W, including skipped
										// ones but not "." and "..".
										unfilteredCount++;

										if (!more)
											break;
									}
								}
							}
						}
						list.UnfilteredCount = unfilteredCount;
						return list;
					}
					finally
					{
						// The state taken from c_HWK is released with c_KWK under the lock, and
						// the directory handle is then closed, even when listing fails midway.
						Monitor.Enter(obj = c_Q);
						try
						{
							c_KWK(state);
						}
						finally
						{
							Monitor.Exit(obj);
						}
						client.c_WHB(handle, true, asyncOp);
					}
				}

				// 	On some servers we do not wish to throw exception but return an empty result set.

				return list;
			}
			catch (SocketException socketException)
			{
				throw c_QQD(socketException, asyncOp);
			}
			catch (SecureShellException sshException)
			{
				throw c_QQD(sshException, asyncOp);
			}
			catch (Exception exception)
			{
				ProcessException(exception);
				throw;
			}
		}

		/// <summary>
		/// Returns bare names instead of info objects. The path goes through GetAbsolutePath, and
		/// c_N2W is called with includeDirs false and no base directory. A single-file target
		/// yields an array of one name, or an empty array when it is filtered out.
		/// </summary>
		internal string[] c_TUW(string path, SearchCondition condition, AsyncOperation asyncOp)
		{
			object obj;
			c_V1W client;
			c_EWK state;
			try
			{
				Monitor.Enter(obj = c_Q);
				try
				{
					EnsureAuthenticated();
					client = c_JFL;
					state = c_HWK(asyncOp);

					if (path == null)
						path = c_VUW;
					else
						path = GetAbsolutePath(path);

				}
				finally
				{
					Monitor.Exit(obj);
				}

				c_A2W handle;
				SftpFileInfo info = OpenDirectory(client, path, condition, out handle, asyncOp);

				if (handle == null)
				{
					if (info != null)
					{
						bool skip;
						// The condition is passed here too, although OpenDirectory only returns
						// file info when condition is null.
						c_N2W(out skip, info, info.Name, state, condition, false, null);
						if (!skip)
						{
							return new string[] { info.Name };
						}
					}
				}
				else
				{
					try
					{
						ArrayList names = new ArrayList();
						bool more = true;
						while (more)
						{
							SftpFileInfo[] items = client.c_L2W(handle, path, asyncOp);
							if (items == null)
								break;

							for (int i = 0; i < items.Length; i++)
							{
								info = items[i];

								string name = info.Name;
								if (name.Length > 0)
								{
									if (name.Length > 2 || name[0] != '.' || (name.Length == 2 && name[1] != '.'))
									{
										bool skip;
										more = c_N2W(out skip, info, info.Name, state, condition, false, null);
										if (!skip)
										{
											names.Add(info.Name);
										}

										if (!more)
											break;
									}
								}
							}
						}

						// Filtering and early stop through c_N2W's return value work exactly as in
						// the info listing above.
						return (string[])(names.ToArray(typeof(string)));
					}
					finally
					{
						Monitor.Enter(obj = c_Q);
						try
						{
							c_KWK(state);
						}
						finally
						{
							Monitor.Exit(obj);
						}
						client.c_WHB(handle, true, asyncOp);
					}
				}

				// 	On some servers we do not wish to throw exception but return an empty result set.

				return new string[0];
			}
			catch (SocketException socketException)
			{
				throw c_QQD(socketException, asyncOp);
			}
			catch (SecureShellException sshException)
			{
				throw c_QQD(sshException, asyncOp);
			}
			catch (Exception exception)
			{
				ProcessException(exception);
				throw;
			}
		}

		/// <summary>
		/// Produces one text line per entry from ToListingLine. Unlike the other listings, a path
		/// that resolves to a single file throws instead of returning the file.
		/// </summary>
		internal string[] GetRawListCore(string path, SearchCondition condition, AsyncOperation asyncOp)
		{
			try
			{
				object obj;
				Monitor.Enter(obj = c_Q);
				c_V1W client;
				c_EWK state;
				try
				{
					EnsureAuthenticated();
					client = c_JFL;
					state = c_HWK(asyncOp);

					if (path == null)
						path = c_VUW;
					else
						path = GetAbsolutePath(path);

				}
				finally
				{
					Monitor.Exit(obj);
				}

				c_A2W handle;
				SftpFileInfo info = OpenDirectory(client, path, condition, out handle, asyncOp);

				if (handle == null)
				{
					throw new SftpException("Server doesn't support retrieving GetRawList for single file, use GetInfo method instead.",
						SftpExceptionStatus.UnknownError);
				}

				try
				{
					ArrayList lines = new ArrayList();
					bool more = true;
					// One timestamp is taken for the whole listing, so every line is formatted
					// against the same reference time.
					DateTime now = DateTime.Now;
					while (more)
					{
						SftpFileInfo[] items = client.c_L2W(handle, path, asyncOp);
						if (items == null)
							break;

						for (int i = 0; i < items.Length; i++)
						{
							info = items[i];

							string name = info.Name;
							if (name.Length > 0)
							{
								if (name.Length > 2 || name[0] != '.' || (name.Length == 2 && name[1] != '.'))
								{
									string line = info.ToListingLine(now);
									bool skip;
									// The formatted line, not the bare name, is handed to c_N2W,
									// so filtering sees the listing text.
									more = c_N2W(out skip, info, line, state, condition, false, null);
									if (!skip)
									{
										lines.Add(line);
									}

									if (!more)
										break;
								}
							}
						}
					}

					return (string[])(lines.ToArray(typeof(string)));
				}
				finally
				{
					Monitor.Enter(obj = c_Q);
					try
					{
						c_KWK(state);
					}
					finally
					{
						Monitor.Exit(obj);
					}
					client.c_WHB(handle, true, asyncOp);
				}
			}
			catch (SocketException socketException)
			{
				throw c_QQD(socketException, asyncOp);
			}
			catch (SecureShellException sshException)
			{
				throw c_QQD(sshException, asyncOp);
			}
			catch (Exception exception)
			{
				ProcessException(exception);
				throw;
			}
		}
		/// <summary>
		/// With truncate set, existing content is cleared either by reopening with the extra c_AG
		/// and c_P2W flags, for the three brands tested, or by SetLength(0) on the stream already
		/// open.
		/// </summary>
		private Stream OpenWriteStream(string path, c_WWW mode, bool truncate, AsyncOperation asyncOp)
		{
			Stream stream = OpenStream(path, mode, asyncOp);
			if (truncate)
			{
				/* 	We need to try to avoid truncating an existing file and creating a new one when the operation is performed
					since the operation causes permission change or deletion in certain situations, like with hard links. */

				if (c_D0W == SftpServerBrand.BitVise34
					|| c_D0W == SftpServerBrand.GlobalScapeOld || c_D0W == SftpServerBrand.GlobalScapeNew)
				{
					// 	Unfortunately, Bitvise server fails to create a file using SSH_FX_TRUNCATE.
					//  Workaround is just avoid the option.
					//	GlobalScape server also fails to create a file using SSH_FX_TRUNCATE.

					stream.Close();

					stream = OpenStream(path, mode | c_WWW.c_AG | c_WWW.c_P2W, asyncOp);
				}
				else
				{
					try
					{
						stream.SetLength(0);
						return stream;
					}
					catch (SftpException sftpException)
					{
						// On a ProtocolError status the stream is closed before the exception is
						// rethrown, so that failure does not leave the handle open.
						if (sftpException.Status == SftpExceptionStatus.ProtocolError)
							stream.Close();
						throw;
					}
				}
			}
			return stream;
		}

		private Stream OpenUploadStream(string path, SeekOrigin origin, long offset, AsyncOperation asyncOp)
		{
			// Upload always opens with c_CHA and c_AG. c_P2W is added only when writing starts at
			// offset 0 from Begin or Current, while a resume at Begin 500 or any End origin keeps
			// the existing content.
			c_WWW mode = c_WWW.c_CHA | c_WWW.c_AG;

			if (origin != SeekOrigin.End && offset == 0)
			{
				mode |= c_WWW.c_P2W;
			}

			Stream stream = OpenStream(path, mode, asyncOp);

			stream.Seek(offset, origin);

			return stream;
		}

		/// <summary>
		/// Everything up to and including the first occurrence of c_HB.c_BD in the full local path
		/// is dropped. Backslashes become slashes and a leading slash is ensured. If c_HB.c_BD is
		/// absent, the original input is returned, not the full path.
		/// </summary>
		private string ConvertLocalPathToRemote(string localPath)
		{
			string fullPath;

			try
			{
				fullPath = Path.GetFullPath(localPath);
			}
			catch (PathTooLongException)
			{
				// A path too long to expand is used exactly as given.
				fullPath = localPath;
			}

			int index = fullPath.IndexOf(c_HB.c_BD);

			if (index < 0)
				return localPath;

			index++;

			fullPath = fullPath.Substring(index, fullPath.Length - index);

			//	We do want to preserve colons that might've appeared in a file name already.

			fullPath = fullPath.Replace("\\", "/");

			if (!fullPath.StartsWith("/", StringComparison.Ordinal))
				fullPath = "/" + fullPath;

			return fullPath;
		}
		/// <summary>
		/// Resets every connection, session, directory and timing field under the lock. Afterwards
		/// the brand and OS are Unknown and the probe and keep-alive timers restart on the next
		/// connection.
		/// </summary>
		private void FreeTransferResources()
		{
			object obj;
			Monitor.Enter(obj = c_Q);
			try
			{
				c_HRD = null;
				c_B0W = false;
				c_C0W = null;
				c_EKD = null;

				c_Y7E = false;
				c_PTD = null;
				c_Z2W = null;
				c_JFL = null;
				c_ZZW = false;

				c_VUW = null;
				c_D0W = SftpServerBrand.Unknown;

				c_JBL = null;
				c_A3W = 0;
				c_GBL = null;

				c_RFD = null;
				c_SFD = 0;
				c_TFD = null;
				c_X0M = RemoteServerOs.Unknown;
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		private SftpException CreateOperationFailedException(string message, System.Exception innerException)
		{
			return new SftpException(message, innerException, SftpExceptionStatus.OperationFailed);
		}
		/// <summary>
		/// Sends a keep alive message to the server to keep the connection open.
		/// </summary>
		private void SendKeepAlive()
		{
			// The connection is read under the lock, but the keep-alive is sent after the lock is
			// released, so a slow send does not block other operations.
			object obj;
			Monitor.Enter(obj = c_Q);
			SecureShellConnection connection;
			try
			{
				EnsureConnected();
				connection = c_HRD;
			}
			finally
			{
				Monitor.Exit(obj);
			}

			if (connection != null)
				connection.KeepAlive();
		}

		/// <summary>
		/// Authenticates with GSSAPI credentials on a connected but unauthenticated session, then
		/// completes session setup through c_W1W and marks the object Ready. Arguments are saved in
		/// c_CXM before any check runs. A missing TargetName defaults to ServerName, and if that is
		/// also null the call throws.
		/// </summary>
		private void AuthenticateCore(SecureShellGssApiCredentials credentials, AsyncOperation asyncOp)
		{
			c_CXM = new object[] { credentials };

			object obj;
			Monitor.Enter(obj = c_Q);
			try
			{
				try
				{
					if (c_J == RemoteFileSystemState.Disposed)
						throw new ObjectDisposedException(c_YTA);

					if (c_ZZW || c_HRD == null)
						throw new InvalidOperationException("Not connected to the server.");

					// A non-null channel or socket means a session was already set up, so
					// authentication is allowed only once per connection.
					if (c_PTD != null || c_EKD != null)
					{
						throw new InvalidOperationException("Already authenticated to the server.");
					}

					credentials = credentials.Clone();
					if (credentials.TargetName == null)
					{
						if (ServerName == null)
						{
							throw new InvalidOperationException("Target host name needs to be specified for GSSAPI authentication.");
						}
						credentials.TargetName = ServerName;
					}

					// The SSH options are copied from the current configuration just before
					// authenticating, so config changes made after connecting still apply.
					c_HRD.Options = c_R7E.GetSshOptions();

					c_HRD.c_PVD("", null, null, credentials, false, null, asyncOp);

					c_TFD = c_HRD.UserName;

					c_W1W(asyncOp);
				}
				catch (SocketException ex)
				{
					throw c_QQD(ex, asyncOp);
				}
				catch (SecureShellException ex)
				{
					// Only a local SSH exception with protocol code "13" becomes an
					// OperationFailed SftpException. Every other SSH exception goes through c_QQD.
					if (!(bool)ex.Data["SshRemote"]) // Local exception?
					{
						if (ex.ProtocolCode == "13")
							throw new SftpException(ex.Message, ex, SftpExceptionStatus.OperationFailed);
					}

					throw c_QQD(ex, asyncOp);
				}
				catch (Exception exception)
				{
					// Unexpected failures close the connection before rethrowing, so a
					// half-authenticated session never stays open.
					c_XW(asyncOp, false);
					ProcessException(exception);
					throw;
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}

			// The state changes to Ready only after the lock is released and only on success,
			// since every failure path above throws.
			c_FDF(RemoteFileSystemState.Ready, asyncOp);
		}

		/// <summary>
		/// Works the same way as the GSSAPI overload but passes a user name, password, private key
		/// and keyboard-interactive handler to c_PVD. This overload does not check for a disposed
		/// object.
		/// </summary>
		private void AuthenticateCore(String userName, String password, SecureShellPrivateKey privateKey, KeyboardInteractiveAuthenticationEventHandler keyboardInteractiveHandler, AsyncOperation asyncOp)
		{
			c_CXM = new object[] { userName, password, privateKey, keyboardInteractiveHandler };

			object obj;
			Monitor.Enter(obj = c_Q);
			try
			{
				try
				{
					if (c_ZZW || c_HRD == null)
						throw new InvalidOperationException("Not connected to the server.");

					if (c_PTD != null || c_EKD != null)
					{
						throw new InvalidOperationException("Already authenticated to the server.");
					}

					c_HRD.Options = c_R7E.GetSshOptions();

					c_HRD.c_PVD(userName, password, privateKey, null, false, keyboardInteractiveHandler, asyncOp);

					c_TFD = c_HRD.UserName;

					c_W1W(asyncOp);
				}
				catch (SocketException ex)
				{
					throw c_QQD(ex, asyncOp);
				}
				catch (SecureShellException ex)
				{
					if (!(bool)ex.Data["SshRemote"]) // Local exception?
					{
						if (ex.ProtocolCode == "13")
							throw new SftpException(ex.Message, ex, SftpExceptionStatus.OperationFailed);
					}

					throw c_QQD(ex, asyncOp);
				}
				catch (Exception exception)
				{
					c_XW(asyncOp, false);
					ProcessException(exception);
					throw;
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}

			c_FDF(RemoteFileSystemState.Ready, asyncOp);
		}

		#region Miscellaneous Methods




		/// <summary>
		/// Tries to open path as a directory. On success it returns null and sets the handle. When
		/// opening fails and no condition is given, a file stat is tried, and a file's info is
		/// returned with a null handle. Any other case throws an SftpException built from the
		/// directory-open result.
		/// </summary>
		private SftpFileInfo OpenDirectory(c_V1W client, string path, SearchCondition condition, out c_A2W handle, AsyncOperation asyncOp)
		{
			if (c_D0W == SftpServerBrand.WsFtp && c_R7E.FixWsRealPath)
			{
				// With this brand and FixWsRealPath set, the path is first resolved by the server,
				// and an unresolvable path is used as given.
				string realPath = client.c_C2W(path, false, asyncOp);
				if (realPath != null)
					path = realPath;
			}

			c_BYW result;
			handle = client.c_Z1W(path, false, out result, asyncOp);

			if (handle != null)
				return null;

			if (condition == null)
			{
				// If unable to match, then try file stat.

				c_BYW statResult;

				SftpFileInfo info = client.c_F9H(path, true, false, false, c_JVW.c_B2, out statResult,
					c_X0M,
					null,
					asyncOp);

				if (info != null && info.IsFile)
					return info;
			}

			throw new SftpException(result);
		}


		/// <summary>
		/// Opens a remote file and wraps the handle in a stream that holds the client. For append
		/// mode c_LAH, some brands also need the stream moved to the end after opening: two keep
		/// the flag and seek, one clears the flag and seeks, and one only seeks.
		/// </summary>
		internal Stream OpenStream(string path, c_WWW mode, AsyncOperation asyncOp)
		{
			try
			{
				object obj;
				Monitor.Enter(obj = c_Q);
				c_V1W client;
				try
				{
					EnsureAuthenticated();
					client = c_JFL;
					path = GetAbsolutePath(path);
				}
				finally
				{
					Monitor.Exit(obj);
				}

				bool seekToEnd = false;

				if ((mode & c_WWW.c_LAH) != 0)
				{
					switch (c_D0W)
					{
						case SftpServerBrand.OpenSsh:
						case SftpServerBrand.GlobalScapeOld:
							seekToEnd = true;
							break;
						default:
							switch (c_D0W)
							{
								case SftpServerBrand.VShell:
									// Vshell server does not support SSH_FXF_APPEND in open file flags.
									// However, it supports operation API's append mode by setting the file pointer to the end of the file after
									//		open operation.

									mode &= ~c_WWW.c_LAH;
									seekToEnd = true;
									break;
								case SftpServerBrand.GlobalScapeNew:
									seekToEnd = true;
									break;

								default:
									break;
							}
							break;
					}
				}

				// All brand adjustments to mode are made before the open request, because the
				// flags are sent with it.
				c_A2W handle = client.c_EQ(path, mode, true, asyncOp);

				c_Q2W stream = new c_Q2W(client, handle, mode);

				if (seekToEnd)
					stream.c_R2W();

				return stream;
			}
			catch (SocketException ex)
			{
				throw c_QQD(ex, asyncOp);
			}
			catch (SecureShellException ex)
			{
				throw c_QQD(ex, asyncOp);
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
		}

        #endregion
    }
}
