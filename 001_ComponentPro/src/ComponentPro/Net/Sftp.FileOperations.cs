using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using ComponentPro.IO;
using ComponentPro.Diagnostics;

namespace ComponentPro.Net
{
	/// <summary>
	/// Provides secure file system access over an SSH channel.
	/// </summary>
	public partial class Sftp : FileSystem, IRemoteFileSystem, ISecureShellClient
	{
		#region Events

		/// <summary>
		/// Occurs when the state of the Sftp object is changed.
		/// </summary>
		[Description("Occurs when the state of the Sftp object is changed.")]
		public event EventHandler<RemoteFileSystemStateChangedEventArgs> StateChanged
		{
			// The Synchronized attribute locks add and remove, so subscribing from several threads
			// at once cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { kz += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { kz -= value; }
		}

		/// <summary>
		/// Provides the underlying mechanism that enables the StateChanged event to be raised in a derived class.
		/// </summary>
		/// <param name="e">An instance of the object containing the notification event data.</param>
		/// <exclude />
		protected virtual void OnStateChanged( RemoteFileSystemStateChangedEventArgs e )
		{
			// The event is raised through a helper, not by calling the delegate directly as the
			// Completed handlers do.
			AsyncHelper.RaiseEvent( kz, this, e );
		}

		#endregion

		#region Properties

		/// <summary>
		/// Provides access to the mechanism by which the Sftp client can be made to connect to a server that requires the use of a proxy.
		/// </summary>
		/// <value>The name and port of the proxy server.</value>
		/// <remarks>
		/// If not set, use the default proxy specified by the calling application.
		/// </remarks>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public WebProxyEx Proxy
		{
			get
			{
				// The lock makes sure two threads reading Proxy at the same time share one lazily
				// created instance.
				lock(c_Q)
				{
					if( c_K0D == null )
						c_K0D = new WebProxyEx();

					// The field may hold a proxy of a base type; the cast then returns null rather
					// than throwing.
					return c_K0D as WebProxyEx;
				}
			}
			set
			{
				// Null is rejected, so the getter's lazy creation only runs before any value has
				// been set.
				if( value == null )
					throw new ArgumentNullException( "value" );

				lock(c_Q)
				{
					c_K0D = value;
				}
			}
		}

		#endregion

		#region Interface methods

		protected internal override void EnsureFileSystem( FileSystem fileSystem, object[] conn, object[] authn )
		{
			// Records whether EnsureFileSystemConnection had to open the connection itself;
			// ProcessTransferException reads this flag to decide whether to disconnect.
			c_C6M = FileSystem.EnsureFileSystemConnection( this, conn, authn );
		}

		internal override void RunningLoopDone(
			EnumerationStatus innerStatus,
			FileSystemTransferStatistics statistics,
			AsyncOperation asyncOp )
		{
			base.RunningLoopDone( innerStatus, statistics, asyncOp );

			// Cleanup after a failed transfer runs only when LoopsTotal is zero; while loops
			// remain, the connection is kept open for them.
			if( LoopsTotal == 0 )
			{
				// Only a connection this instance opened for the transfer (c_C6M) is closed here;
				// a connection the caller opened is left alone even when the transfer fails.
				if( c_C6M && IsConnected )
				{
					// Any error from Disconnect is swallowed so it cannot replace the transfer
					// failure already handled by the base call.
					try
					{
						Disconnect();
					}
					catch
					{
					}
				}

				// The flag is cleared whether or not the disconnect ran, so a later failure will
				// not try to close a connection this instance no longer owns.
				c_C6M = false;
			}
		}

		#endregion

		#region Asynchronous methods

		/// <summary>
		/// Runs on the background thread for every Async method: the method id selects the
		/// operation and args holds the values in the exact order the matching AsyncHelper.Start
		/// call passed them, so the two sides must change together.
		/// </summary>
		private static object DispatchAsyncMethod( object connection, AsyncOperation asyncOp, int method, params object[] args )
		{
			Sftp sftp = ( Sftp )connection;

			switch( ( AsyncMethodID )method )
			{
				case AsyncMethodID.ListItems :
					return sftp.ListItemsSync( ( string )args[ 0 ], ( SearchCondition )args[ 1 ], asyncOp );

				case AsyncMethodID.GetServerInfo :
					return sftp.GetServerInfoSync( asyncOp );

				case AsyncMethodID.ChangePassword :
					return sftp.ChangePassword( ( string )args[ 0 ], ( string )args[ 1 ], ( string )args[ 2 ] );

				case AsyncMethodID.LogonPassword :
					sftp.AuthenticateCore( ( string )args[ 0 ], ( string )args[ 1 ], ( SecureShellPrivateKey )args[ 2 ], ( KeyboardInteractiveAuthenticationEventHandler )args[ 3 ], asyncOp );
					return null;

				case AsyncMethodID.LogonGssApi :
					sftp.AuthenticateCore( ( SecureShellGssApiCredentials )args[ 0 ], asyncOp );
					return null;

				case AsyncMethodID.DoConnect :
					// The connect options are read from the instance when the operation runs, not
					// passed in args, so a Config change made after the call starts but before
					// this line still takes effect.
					sftp.ConnectCore( ( string )args[ 0 ], ( int )args[ 1 ], sftp.c_R7E, asyncOp );
					return null;

				case AsyncMethodID.DoDisconnect :
					sftp.CloseConnectionSync( asyncOp );
					return null;

				case AsyncMethodID.AttachConnection :
					sftp.AttachSession( ( SecureShellConnection )args[ 0 ], asyncOp );
					return null;

				case AsyncMethodID.GetStream :
					return sftp.OpenWriteStream( ( string )args[ 0 ], ( SftpOpenModes )args[ 1 ], ( bool )args[ 2 ], asyncOp );

				case AsyncMethodID.GetUploadStream :
					return sftp.OpenUploadStream( ( string )args[ 0 ], ( SeekOrigin )args[ 1 ], ( long )args[ 2 ], asyncOp );

				case AsyncMethodID.GetDownloadStream :
					return sftp.OpenReadStream( ( string )args[ 0 ], ( SeekOrigin )args[ 1 ], ( long )args[ 2 ], asyncOp );

				case AsyncMethodID.GetRemoteWorkingDirectory :
					sftp.c_X1W( asyncOp );
					return null;

				// Local file to remote: DiskFileSystem is the source and this instance the target,
				// with args[0] the local path and args[1] the remote path.
				case AsyncMethodID.CopyFromFile :
					// The committed length is required by the signature but not returned to the
					// caller.
					long committedLength;
					return MoveFileToDifferentFileSystem(
						new DiskFileSystem(),
						null,
						( string )args[ 0 ],
						sftp,
						( string )args[ 1 ],
						out committedLength,
						asyncOp );

				case AsyncMethodID.CopyFromStream :
					return CompareFrom(
						( Stream )args[ 0 ],
						sftp,
						( string )args[ 1 ],
						asyncOp );

				// Remote file to local: the roles of CopyFromFile are swapped, so args[0] is the
				// remote path and args[1] the local path.
				case AsyncMethodID.CopyToFile :
					long dummy;
					return MoveFileToDifferentFileSystem(
						sftp,
						null,
						( string )args[ 0 ],
						new DiskFileSystem(),
						( string )args[ 1 ],
						out dummy,
						asyncOp );

				// Copy reads its arguments out of order: args[1] and args[3] go to the local side,
				// args[0], args[2] and args[4] to the remote side.
				case AsyncMethodID.Copy :
					return new DiskFileSystem().CopyToSync(
						null,
						( string )args[ 1 ],
						( long )args[ 3 ],
						sftp,
						null,
						( string )args[ 0 ],
						( long )args[ 2 ],
						( long )args[ 4 ],
						asyncOp );

				// For CopyToStream the stream is args[1] and the remote path args[0], the reverse
				// of CopyFromStream.
				case AsyncMethodID.CopyToStream :
					return CopyFrom(
						( Stream )args[ 1 ],
						0,
						sftp,
						null,
						( string )args[ 0 ],
						( long )args[ 2 ],
						( long )args[ 3 ],
						asyncOp );

				case AsyncMethodID.CopyPartialToFile :
					return sftp.CopyToSync(
						null,
						( string )args[ 0 ],
						( long )args[ 2 ],
						new DiskFileSystem(),
						null,
						( string )args[ 1 ],
						( long )args[ 3 ],
						( long )args[ 4 ],
						asyncOp );

				case AsyncMethodID.CopyPartialToStream :
					return sftp.CopyToSync(
						null,
						( string )args[ 0 ],
						( Stream )args[ 1 ],
						( long )args[ 2 ],
						( long )args[ 3 ],
						asyncOp );

				case AsyncMethodID.SetFileAttributes :
					sftp.c_UUW( ( string )args[ 0 ], ( SftpFileAttributes )args[ 1 ], asyncOp );
					return null;

				case AsyncMethodID.ListNames:
					// Async listing always skips symbolic links and does not resolve them; only
					// the first six values come from args.
					return sftp.SetMultipleFilesAttributesInternal( ( string )args[ 0 ], ( IEnumerable )args[ 1 ], ( SftpFileAttributes )args[ 2 ], ( bool )args[ 3 ], (bool)args[ 4 ], (SearchCondition)args[ 5 ], SymlinksResolveAction.Skip, 0, false, asyncOp );

				case AsyncMethodID.GetSymlinkPath:
					return sftp.GetSymlinkPathSync( ( string)args[ 0 ], asyncOp );

				case AsyncMethodID.CreateSymlink :
					sftp.CreateSymlinkSync( ( string )args[ 0 ], ( string )args[ 1 ], asyncOp );
					return null;

				default :
					// Reaching here means an id was sent with no case above to handle it.
					throw new ArgumentException( string.Format( "Unexpected async method id: {0} of {1}.", method, c_YTA ) );
			}
		}

		#region CreateSymlink

		/// <summary>
		/// Occurs when an asynchronous CreateSymlinkAsync operation completes.
		/// </summary>
		[Description("Occurs when an asynchronous CreateSymlinkAsync operation completes.")]
		public event AsyncCompletedEventHandler CreateSymlinkCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { la += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { la -= value; }
		}

		/// <summary>
		/// Provides the underlying mechanism that enables the CreateSymlinkCompleted event to be raised in a derived class.
		/// </summary>
		/// <param name="sender">The object that has raised the event.</param>
		/// <param name="e">An instance of the object containing the notification event data.</param>
		/// <exclude />
		protected virtual void OnCreateSymlinkCompleted( object sender, AsyncCompletedEventArgs e )
		{
			// The delegate is copied to a local first, so a handler removed on another thread
			// between the null check and the call cannot cause a null reference.
			AsyncCompletedEventHandler handler = la;
			if( handler != null )
				handler( sender, e );
		}

		/// <summary>
		/// Creates a symbolic link that points to the specified file, running the task in a background thread.
		/// </summary>
		/// <param name="newLinkPath">The remote path to the symbolic link to be created.</param>
		/// <param name="existingPath">The remote path to the existing file the symbolic link points to.</param>
		/// <param name="callback">The <see cref="AsyncCompletedEventHandler"/> delegate method to be called when the operation is completed.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult CreateSymlinkAsync( string newLinkPath, string existingPath, AsyncCompletedEventHandler callback, object userState )
		{
			// Both paths are checked on the calling thread, so invalid input throws at once
			// instead of surfacing later in the completion callback.
			ValidatePath( newLinkPath, "newLinkPath" );
			ValidatePath( existingPath, "existingPath" );

			return AsyncHelper.Start( this, callback, userState, new AsyncMethodInvoker( DispatchAsyncMethod ), ( int )AsyncMethodID.CreateSymlink, newLinkPath, existingPath );
		}

		/// <summary>
		/// Creates a symbolic link that points to the specified file, running the task in a background thread.
		/// </summary>
		/// <param name="newLinkPath">The remote path to the symbolic link to be created.</param>
		/// <param name="existingPath">The remote path to the existing file the symbolic link points to.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult CreateSymlinkAsync( string newLinkPath, string existingPath, object userState )
		{
			// Overloads without a callback send completion to the CreateSymlinkCompleted event
			// through its protected raiser.
			return CreateSymlinkAsync( newLinkPath, existingPath, OnCreateSymlinkCompleted, userState );
		}

		/// <summary>
		/// Creates a symbolic link that points to the specified file, running the task in a background thread.
		/// </summary>
		/// <param name="newLinkPath">The remote path to the symbolic link to be created.</param>
		/// <param name="existingPath">The remote path to the existing file the symbolic link points to.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult CreateSymlinkAsync( string newLinkPath, string existingPath )
		{
			return CreateSymlinkAsync( newLinkPath, existingPath, OnCreateSymlinkCompleted, null );
		}

		#endregion

		#region GetStream

		/// <summary>
		/// Occurs when an asynchronous GetStreamAsync operation completes.
		/// </summary>
		[Description("Occurs when an asynchronous GetStreamAsync operation completes.")]
		public event ExtendedAsyncCompletedEventHandler<Stream> GetStreamCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { lb += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { lb -= value; }
		}

		/// <summary>
		/// Provides the underlying mechanism that enables the GetStreamCompleted event to be raised in a derived class.
		/// </summary>
		/// <param name="sender">The object that has raised the event.</param>
		/// <param name="e">An instance of the object containing the notification event data.</param>
		/// <exclude />
		protected virtual void OnGetStreamCompleted( object sender, ExtendedAsyncCompletedEventArgs<Stream> e )
		{
			ExtendedAsyncCompletedEventHandler<Stream> handler = lb;
			if( handler != null )
				handler( sender, e );
		}

		/// <summary>
		/// Opens a stream on the specified remote path, with the specified mode and access, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="mode">One of the <see cref="FileMode"/> values that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
		/// <param name="access">One of the <see cref="FileAccess"/> values that specifies whether the file can be accessed for reading, writing, or both reading and writing.</param>
		/// <param name="callback">The <see cref="ExtendedAsyncCompletedEventHandler{Stream}"/> delegate method to be called when the operation is completed.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<Stream> GetStreamAsync( string remotePath, FileMode mode, FileAccess access, ExtendedAsyncCompletedEventHandler<Stream> callback, object userState )
		{
			// The mode and access are checked and turned into SFTP open flags on the calling
			// thread, so bad combinations throw before any background work starts.
			SftpOpenModes openModes;
			bool appendMode;
			EnsureFileOpenMode( remotePath, mode, access, out openModes, out appendMode );

			return AsyncHelper.Start<Stream>(
				this,
				callback,
				userState,
				new AsyncMethodInvoker( DispatchAsyncMethod ),
				( int )AsyncMethodID.GetStream,
				remotePath,
				openModes,
				appendMode );
		}

		/// <summary>
		/// Opens a stream on the specified remote path, with the specified mode and access, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="mode">One of the <see cref="FileMode"/> values that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
		/// <param name="access">One of the <see cref="FileAccess"/> values that specifies whether the file can be accessed for reading, writing, or both reading and writing.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<Stream> GetStreamAsync( string remotePath, FileMode mode, FileAccess access, object userState )
		{
			return GetStreamAsync( remotePath, mode, access, OnGetStreamCompleted, userState );
		}

		/// <summary>
		/// Opens a stream on the specified remote path, with the specified mode and access, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="mode">One of the <see cref="FileMode"/> values that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
		/// <param name="access">One of the <see cref="FileAccess"/> values that specifies whether the file can be accessed for reading, writing, or both reading and writing.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<Stream> GetStreamAsync( string remotePath, FileMode mode, FileAccess access )
		{
			return GetStreamAsync( remotePath, mode, access, OnGetStreamCompleted, null );
		}

		/// <summary>
		/// Opens a stream on the specified remote path, with the specified mode, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="mode">One of the <see cref="FileMode"/> values that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
		/// <param name="callback">The <see cref="ExtendedAsyncCompletedEventHandler{Stream}"/> delegate method to be called when the operation is completed.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<Stream> GetStreamAsync( string remotePath, FileMode mode, ExtendedAsyncCompletedEventHandler<Stream> callback, object userState )
		{
			// Append defaults to Write access because CheckFileModeAndAccess allows Append with
			// nothing else; every other mode defaults to ReadWrite.
			return GetStreamAsync(
				remotePath,
				mode,
				mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite,
				callback,
				userState );
		}

		/// <summary>
		/// Opens a stream on the specified remote path, with the specified mode, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="mode">One of the <see cref="FileMode"/> values that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<Stream> GetStreamAsync( string remotePath, FileMode mode, object userState )
		{
			return GetStreamAsync( remotePath, mode, OnGetStreamCompleted, userState );
		}

		/// <summary>
		/// Opens a stream on the specified remote path, with the specified mode, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="mode">One of the <see cref="FileMode"/> values that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<Stream> GetStreamAsync( string remotePath, FileMode mode )
		{
			return GetStreamAsync( remotePath, mode, OnGetStreamCompleted, null );
		}

		#endregion

		#region SetFileAttributes

		/// <summary>
		/// Occurs when an asynchronous SetFileAttributesAsync operation completes.
		/// </summary>
		[Description("Occurs when an asynchronous SetFileAttributesAsync operation completes.")]
		public event AsyncCompletedEventHandler SetFileAttributesCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { lc += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { lc -= value; }
		}

		/// <summary>
		/// Provides the underlying mechanism that enables the SetFileAttributesCompleted event to be raised in a derived class.
		/// </summary>
		/// <param name="sender">The object that has raised the event.</param>
		/// <param name="e">An instance of the object containing the notification event data.</param>
		/// <exclude />
		protected virtual void OnSetFileAttributesCompleted( object sender, AsyncCompletedEventArgs e )
		{
			AsyncCompletedEventHandler handler = lc;
			if( handler != null )
				handler( sender, e );
		}

		/// <summary>
		/// Sets the file attributes of the file or directory specified by path, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="attributes">The file attributes.</param>
		/// <param name="callback">The <see cref="AsyncCompletedEventHandler"/> delegate method to be called when the operation is completed.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult SetFileAttributesAsync( string remotePath, SftpFileAttributes attributes, AsyncCompletedEventHandler callback, object userState )
		{
			ValidatePath( remotePath, "remotePath" );
			// A null attributes object is rejected before the operation is queued.
			if( attributes == null )
				throw new ArgumentNullException( "attributes" );

			return AsyncHelper.Start( this, callback, userState, new AsyncMethodInvoker( DispatchAsyncMethod ), ( int )AsyncMethodID.SetFileAttributes, remotePath, attributes );
		}

		/// <summary>
		/// Sets the file attributes of the file or directory specified by path, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="attributes">The file attributes.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult SetFileAttributesAsync( string remotePath, SftpFileAttributes attributes, object userState )
		{
			return SetFileAttributesAsync( remotePath, attributes, OnSetFileAttributesCompleted, userState );
		}

		/// <summary>
		/// Sets the file attributes of the file or directory specified by path, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">The remote path to the file.</param>
		/// <param name="attributes">The file attributes.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult SetFileAttributesAsync( string remotePath, SftpFileAttributes attributes )
		{
			return SetFileAttributesAsync( remotePath, attributes, OnSetFileAttributesCompleted, null );
		}

		#endregion

		#region GetSymlinkPath

		/// <summary>
		/// Occurs when an asynchronous GetSymlinkPathAsync operation completes.
		/// </summary>
		[Description("Occurs when an asynchronous GetSymlinkPathAsync operation completes.")]
		public event ExtendedAsyncCompletedEventHandler<string> GetSymlinkPathCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { ld += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { ld -= value; }
		}

		/// <summary>
		/// Provides the underlying mechanism that enables the GetSymlinkPathCompleted event to be raised in a derived class.
		/// </summary>
		/// <param name="sender">The object that has raised the event.</param>
		/// <param name="e">An instance of the object containing the notification event data.</param>
		/// <exclude />
		protected virtual void OnGetSymlinkPathCompleted( object sender, ExtendedAsyncCompletedEventArgs<string> e )
		{
			ExtendedAsyncCompletedEventHandler<string> handler = ld;
			if( handler != null )
				handler( sender, e );
		}

		/// <summary>
		/// Gets the target path for the specified symbolic link, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">A symbolic link path.</param>
		/// <param name="callback">The <see cref="ExtendedAsyncCompletedEventHandler{TResult}"/> delegate method to be called when the operation is completed.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<string> GetSymlinkPathAsync( string remotePath, ExtendedAsyncCompletedEventHandler<string> callback, object userState )
		{
			ValidatePath( remotePath, "remotePath" );

			return AsyncHelper.Start<string>( this, callback, userState, new AsyncMethodInvoker( DispatchAsyncMethod ), ( int )AsyncMethodID.GetSymlinkPath, remotePath );
		}

		/// <summary>
		/// Gets the target path for the specified symbolic link, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">A symbolic link path.</param>
		/// <param name="userState">Contains user defined information.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<string> GetSymlinkPathAsync( string remotePath, object userState )
		{
			return GetSymlinkPathAsync( remotePath, OnGetSymlinkPathCompleted, userState );
		}

		/// <summary>
		/// Gets the target path for the specified symbolic link, running the task in a background thread.
		/// </summary>
		/// <param name="remotePath">A symbolic link path.</param>
		/// <returns>An asynchronous result that can be used to cancel the asynchronous operation.</returns>
		public ExtendedAsyncResult<string> GetSymlinkPathAsync( string remotePath )
		{
			return GetSymlinkPathAsync( remotePath, OnGetSymlinkPathCompleted, null );
		}

		#endregion

		#region ListingItemReceived

		/// <summary>
		/// Occurs when a file and directory listing item is received by ListDirectory, ListRawName or ListName methods.
		/// </summary>
		[Description("Occurs when a file and directory listing item is received by ListDirectory, ListRawName or ListName methods.")]
		public event EventHandler<SftpListItemReceivedEventArgs> ListItemReceived
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { le += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { le -= value; }
		}

		/// <summary>
		/// Provides the underlying mechanism that enables the ListingItemReceived event to be raised in a derived class.
		/// </summary>
		/// <param name="e">An instance of the object containing the notification event data.</param>
		/// <exclude />
		protected virtual void OnListItemReceived( SftpListItemReceivedEventArgs e )
		{
			AsyncHelper.RaiseEvent( le, this, e );
		}

		#endregion

		#endregion

		#region IRemoteFileSystem interface implementation

		object[] IRemoteFileSystem.GetConnectionParameters()
		{
			// The stored arrays are returned directly, not copied, so callers share them with this
			// instance and with its clones.
			return c_BXM;
		}

		object[] IRemoteFileSystem.GetAuthenticationParameters()
		{
			return c_CXM;
		}

		#endregion

		#region FileSystem overrides

		/// <summary>
		/// Gets the directory separator characters supported by the remote server.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override char[] DirectorySeparators
		{
			get
			{
                // Only a server explicitly set as Windows gets the local separator set; Unknown
                // and Unix both use the remote separators.
                return c_X0M == RemoteServerOs.Windows ? FileSystemPath.DefaultDirectorySeparators : FileSystemPath.DefaultRemoteDirectorySeparators;
			}
		}

		/// <summary>
		/// Gets the characters that are invalid for constructing a file system path.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override char[] InvalidPathChars
		{
			get
			{
				return FileSystemPath.InvalidRemotePathChars;
			}
		}

		/// <summary>
		/// Gets the GetStream method type that can be used to write files.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal override CanGetStreamResult CanGetStreamForWriting
		{
			get
			{
				// Both directions report TargetFirst, so the same stream ordering applies to
				// uploads and downloads.
				return CanGetStreamResult.TargetFirst;
			}
		}

		/// <summary>
		/// Gets the GetStream method type that can be used to read files.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal override CanGetStreamResult CanGetStreamForReading
		{
			get
			{
				return CanGetStreamResult.TargetFirst;
			}
		}

		/// <summary>
		/// Gets a file system item info of the specified file system path.
		/// </summary>
		/// <param name="path">The file system path.</param>
		/// <param name="originalPath">The original path before any redirect.</param>
		/// <param name="isFile">Whether the path is a file path.</param>
		/// <returns>A <see cref="FileInfoBase"/> object.</returns>
		/// <exclude />
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public override FileInfoBase CreateFileInfo( string path, string originalPath, bool isFile )
		{
            // The path is made absolute against the current remote directory before the info
            // object is built.
            path = c_RAM( null, path, false );

            uint attributes = 0;
			// Only the directory flag is set; every other attribute starts at zero because nothing
			// was read from the server.
			if( !isFile )
				attributes |= ( uint )SftpFileType.Directory;

			SftpFileAttributes attrs = new SftpFileAttributes( attributes );
			// A size of -1 marks the size as unknown, since no server request is made here.
			attrs.Size = -1;

			SftpFileInfo fileInfo = new SftpFileInfo( this, path, attrs );
			return fileInfo;
		}

		/// <summary>
		/// Returns a file system item info of the specified file or directory path.
		/// </summary>
		/// <param name="path">The file system path.</param>
		/// <param name="infoParts">Specifies which part of the information to get.</param>
		/// <param name="asyncOp">An <see cref="AsyncOperation"/> object.</param>
		/// <returns>A <see cref="FileInfoBase"/> object.</returns>
		protected internal override FileInfoBase CreateFileInfoSync( string path, GetItemInfoParts infoParts, AsyncOperation asyncOp )
		{
			SftpFileInfo fileInfo = ( SftpFileInfo )GetItemInfoSync( path, infoParts, asyncOp );
			// When the server returns no info, a placeholder for a regular file with unknown size
			// (-1) and DateTime.MinValue times is returned instead of null, so callers never
			// receive null.
			if( fileInfo == null )
			{
				path = GetAbsolutePath( path );
				fileInfo = new SftpFileInfo( this, path, -1, SftpFileType.RegularFile, DateTime.MinValue, DateTime.MinValue );
			}
			return fileInfo;
		}

		/// <summary>
		/// Creates a new object of <see cref="FileInfoCollection"/>.
		/// </summary>
		/// <returns>The newly created object.</returns>
		protected internal override FileInfoCollection CreateItemCollection()
		{
			return new SftpFileInfoCollection();
		}

		/// <summary>
		/// Validates whether the specified file path is valid for the file system.
		/// </summary>
		/// <param name="path">The specified path.</param>
		/// <param name="paramName">The parameter name for the path.</param>
		protected internal override void ValidatePath( string path, string paramName )
		{
			FileSystemPath.ValidateRemotePath( path, paramName );
		}

		/// <summary>
		/// Validates whether the specified file path could be empty string for the file system.
		/// </summary>
		/// <param name="path">The specified path.</param>
		/// <param name="paramName">The parameter name for the path.</param>
		protected internal override void ValidatePathCanBeEmpty( string path, string paramName )
		{
			FileSystemPath.ValidateRemotePathCanBeEmpty( path, paramName );
		}

		/// <summary>
		/// Gets a writeable stream for the specified file system item.
		/// </summary>
		/// <param name="file">The file to access.</param>
		/// <param name="offset">The offset in the target file to start transfer at.</param>
		/// <param name="asyncOp">An <see cref="AsyncOperation"/> object.</param>
		/// <returns>A writeable <see cref="Stream"/> to write file content.</returns>
		protected internal override Stream GetStreamForWriting( FileInfoBase file, long offset, AsyncOperation asyncOp )
		{
			// Streams for the base class's copy logic always start at an offset from the beginning
			// of the file.
			return OpenUploadStream( file.FullName, SeekOrigin.Begin, offset, asyncOp );
		}

		/// <summary>
		/// Gets a readable stream for the specified file system item.
		/// </summary>
		/// <param name="file">The file to access.</param>
		/// <param name="offset">The offset in the target file to start transfer at.</param>
		/// <param name="asyncOp">An <see cref="AsyncOperation"/> object.</param>
		/// <returns>A readable <see cref="Stream"/> to read file content.</returns>
		protected internal override Stream GetStreamForReading( FileInfoBase file, long offset, AsyncOperation asyncOp )
		{
			return OpenReadStream( file.FullName, SeekOrigin.Begin, offset, asyncOp );
		}

		/// <summary>
		/// Gets the required features for a file system instance.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
		public override FileSystemFeatures FileSystemFeatures
		{
			get
			{
				return _permittedFeaturesMask;
			}
		}

		/// <summary>
		/// Creates and returns a shallow copy of this object.
		/// </summary>
		/// <returns>A new object of the same type as this object.</returns>
		protected internal override FileSystem Clone()
		{
			// Besides the base members, the clone shares connection and authentication parameters,
			// settings and event handler delegates with this instance; subscribers on the original
			// are also notified by the clone.
			Sftp clone = new Sftp();
			CopyMembersToAnotherSystem( clone );

			// additional members
			clone.c_CXM = c_CXM;
			clone.c_BXM = c_BXM;
			clone.c_TFD = c_TFD;
			clone.c_RFD = c_RFD;
			clone.c_SFD = c_SFD;
			// The config is cloned here, but the later assignments of c_R7E overwrite it with the
			// shared instance, so the clone ends up sharing this object's config.
			clone.c_R7E = c_R7E.Clone();
			clone.c_ZVM = c_ZVM;
			clone.c_AWM = c_AWM;
			clone.c_BWM = c_BWM;
			clone.c_VEC = c_VEC;
			clone.c_X0M = c_X0M;
			clone.c_RKD = c_RKD;
			clone.c_L6M = c_L6M;
			clone.c_N6M = c_N6M;
			clone.c_R7E = c_R7E;
			clone.c_K0D = c_K0D;
			clone.c_B3W = c_B3W;
			clone.c_VEC = c_VEC;
			clone.c_X0M = c_X0M;
			clone.c_RKD = c_RKD;
			clone.c_L6M = c_L6M;
			clone.c_N6M = c_N6M;
			clone.c_R7E = c_R7E;

			// event handler delegates
			clone.kw = kw;
			clone.kx = kx;
			clone.ku = ku;
			clone.kv = kv;
			clone.ky = ky;
			clone.le = le;
			clone.kz = kz;

            return clone;
        }

		/// <summary>
		/// Returns the specified type of checksum value for the whole file content.
		/// </summary>
		/// <param name="type">The checksum type.</param>
		/// <param name="path">The remote file path.</param>
		/// <param name="offset">The offset under file system's default unit to skip bytes.</param>
		/// <param name="length">The maximum length under file system's default unit to be processed. -1 for all remaining data.</param>
		/// <param name="asyncOp">An <see cref="AsyncOperation"/> object.</param>
		/// <returns>Checksum value of all the file content in hexadecimal lower case letters.</returns>
		protected internal override string GetFileChecksumSync( FileChecksumType type, string path, long offset, long length, AsyncOperation asyncOp )
		{
			// This file system always throws for checksum requests.
			throw new FileSystemNotSupportedException( "GetFileChecksum", "You can use the SecureShellChannel class to execute a custom command to get the checksum. i.e 'md5-sum myfile'." );
		}

		#endregion

        #region Public properties

        /// <summary>
        /// Gets the length of time before the operation times out.
        /// </summary>
        /// <value>The length of time, in milliseconds, to wait before the request times out. A value of -1 indicates an infinite period.</value>
        [Category("Behavior"), DefaultValue(60000), Description("Specifies the length of time before the operation times out.")]
        public int Timeout
        {
            get
            {
                // Timeout stores "infinite" as int.MaxValue, so the getter maps that back to -1 to
                // match the public contract where -1 means no limit.
                return ( c_RKD == int.MaxValue ) ? -1 : c_RKD;
            }
            set
            {
                if( value < -1 )
                    throw new ArgumentOutOfRangeException( "value", value, "Argument is out of range of valid values." );

                // Zero and -1 both become int.MaxValue (no limit), and any positive value below
                // 1000 is raised to 1000, so 1 through 999 all behave as one second; for example
                // 250 is stored as 1000.
                if( value < 1 )
                    value = int.MaxValue;
                else if( value < 1000 )
                    value = 1000;

                // The new timeout is pushed to every helper object that already exists under the
                // same lock, so a value set while connected reaches them without a reconnect;
                // objects created later must read the stored value themselves.
                lock( c_Q )
                {
                    c_RKD = value;

                    if( c_HRD != null )
                        c_HRD.Timeout = value;

                    if( c_JFL != null )
                        c_JFL.c_RMD = value;

                    if( c_EKD != null )
                        c_EKD.Timeout = value;
                }
            }
        }

        /// <summary>
        /// Specifies the SFTP security configuration.
        /// </summary>
        [Category("Behavior"), Description("Specifies the SFTP security configuration.")]
        public SftpConfig Config
        {
            get
            {
                return c_R7E;
            }
            set
            {
                if( value == null )
                    throw new ArgumentNullException( "value" );

                c_R7E = value;
            }
        }

        /// <summary>
        /// Specifies the data transfer mode.
        /// </summary>
        [Category("Data Transfer"), DefaultValue(FileTransferType.Binary), Description("Specifies the data transfer mode.")]
        public FileTransferType TransferType
        {
            get
            {
                return c_B3W;
            }
            set
            {
                // Only Binary and Ascii are accepted; any other enum value, including an unnamed
                // cast integer, is rejected.
                if( value != FileTransferType.Binary && value != FileTransferType.Ascii )
                    throw new ArgumentOutOfRangeException( "value", value, "Argument is out of range of valid values." );
                c_B3W = value;
            }
        }

        /// <summary>
        /// Specifies the maximum allowed download speed, in kilobytes. For unlimited speed, set this to zero.
        /// </summary>
        [Category("Data Transfer"), DefaultValue(0), Description("Specifies the maximum allowed download speed, in kilobytes. For unlimited speed, set this to zero.")]
        public int MaxDownloadSpeed
        {
            get
            {
                return c_L6M;
            }
            set
            {
                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "value", value, "Argument is out of range of valid values." );

                lock(c_Q)
                {
                    c_L6M = value;
                    // A new limit is applied at once to an existing throttle object; zero means
                    // unlimited, and negative values are rejected above.
                    if( c_Z2W != null )
                        c_Z2W.MaxReadSpeed = c_L6M;
                }
            }
        }

        /// <summary>
        /// Specifies the maximum allowed upload speed, in kilobytes. For unlimited speed, set this to zero.
        /// </summary>
        [Category("Data Transfer"), DefaultValue(0), Description("Specifies the maximum allowed upload speed, in kilobytes. For unlimited speed, set this to zero.")]
        public int MaxUploadSpeed
        {
            get
            {
                return c_N6M;
            }
            set
            {
                if( value < 0 )
                    throw new ArgumentOutOfRangeException( "value", value, "Argument is out of range of valid values." );

                lock(c_Q)
                {
                    c_N6M = value;
                    // As with MaxDownloadSpeed, changes reach an active throttle object under the
                    // same lock.
                    if( c_Z2W != null )
                        c_Z2W.MaxWriteSpeed = c_N6M;
                }
            }
        }

        /// <summary>
        /// Gets or sets the encoding to use when encoding or decoding FTP commands or their parameters between strings and byte arrays, the default encoding is UTF-8 (if the remote server supports UTF-8 encoding, otherwise ASCII encoding is used).
        /// </summary>
        /// <value>An <see cref="Encoding"/> instance.</value>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Encoding Encoding
        {
            get
            {
                return c_VEC;
            }
            set
            {
                if( value == null )
                    throw new ArgumentNullException( "value" );

                // The comparison is by reference, so an equal but different Encoding instance is
                // still passed on to the helper objects.
                if( (object)c_VEC != (object)value )
                {
                    c_VEC = value;

                    if( c_JFL != null )
                        c_JFL.TextFileEncoding = value;

                    if( c_HRD != null )
                        c_HRD.Encoding = value;
                }
            }
        }

        /// <summary>
        /// Gets the state of the Sftp client.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RemoteFileSystemState State
        {
            get
            {
                return c_J;
            }
        }

        /// <summary>
        /// Specifies the server type.
        /// </summary>
        [Category("Behavior"), DefaultValue(RemoteServerOs.Unknown), Description("Specifies the server type.")]
        public RemoteServerOs ServerOs
        {
            get
            {
                return c_X0M;
            }
            set
            {
                // Only the three named values are allowed; Unknown is kept as a valid choice.
                if( value != RemoteServerOs.Unknown && value != RemoteServerOs.Windows && value != RemoteServerOs.Unix )
                    throw new ArgumentOutOfRangeException( "value", value, "Argument is out of range of valid values." );
                c_X0M = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets an absolute remote path for the specified path.
        /// </summary>
        /// <param name="path">The remote path, can be a relative path or an absolute path.</param>
        /// <returns>An absolute remote path.</returns>
        public string GetAbsolutePath( string path )
        {
            // Relative paths are resolved against the current remote directory; absolute paths are
            // normalized as given.
            return c_RAM( null, path, false );
        }

        /// <summary>
        /// Creates a symbolic link that points to the specified file.
        /// </summary>
        /// <param name="newLinkPath">The remote path to the symbolic link to be created.</param>
        /// <param name="existingPath">The remote path to the existing file the symbolic link points to.</param>
        public void CreateSymlink( string newLinkPath, string existingPath )
        {
            ValidatePath( newLinkPath, "newLinkPath" );
            ValidatePath( existingPath, "existingPath" );

            CreateSymlinkSync( newLinkPath, existingPath, null );
        }

        /// <summary>
        /// Renames a file or directory on the remote server.
        /// </summary>
        /// <param name="path">The path of the item to rename.</param>
        /// <param name="newPath">The new path of the item.</param>
        public override void Rename( string path, string newPath )
        {
            ValidatePath( path, "path" );
            ValidatePath( newPath, "newPath" );

            RenameSync( path, newPath, null, null );
        }

        /// <summary>
        /// Deletes the specified remote file.
        /// </summary>
        /// <param name="path">The path of the file to delete.</param>
        public override void DeleteFile( string path )
        {
            ValidatePath( path, "path" );
            DeleteFileSync( path, null, null );
        }

        /// <summary>
        /// Changes the current remote directory.
        /// </summary>
        /// <param name="path">The path of the new current directory.</param>
        public override void SetCurrentDirectory( string path )
        {
            // Unlike the other path methods, an empty path is allowed here.
            ValidatePathCanBeEmpty( path, "path" );
            SetCurrentDirectorySync( path, null );
        }

        /// <summary>
        /// Creates a directory on the remote server.
        /// </summary>
        /// <param name="path">The path of the directory to create.</param>
        /// <returns>The path of the created directory.</returns>
        public override string CreateDirectory( string path )
        {
            ValidatePath( path, "path" );
            return CreateDirectorySync( path, null, null );
        }

        /// <summary>
        /// Deletes the specified remote directory.
        /// </summary>
        /// <param name="path">The path of the directory to delete.</param>
        public override void DeleteDirectory( string path )
        {
            ValidatePath( path, "path" );
            DeleteDirectorySync( path, null, null );
        }

        /// <summary>
        /// Gets the target path for the specified symbolic link.
        /// </summary>
        /// <param name="remotePath">A symbolic link path.</param>
        /// <returns>The target path for remotePath.</returns>
        public string GetSymlinkPath( string remotePath )
        {
            ValidatePath( remotePath, "remotePath" );

            return GetSymlinkPathSync( remotePath, null );
        }

        /// <summary>
        /// Sets the file attributes of the file or directory specified by path.
        /// </summary>
        /// <param name="remotePath">The remote path to the file.</param>
        /// <param name="attributes">The file attributes.</param>
        public void SetFileAttributes( string remotePath, SftpFileAttributes attributes )
        {
            ValidatePath( remotePath, "remotePath" );
            if( attributes == null )
                throw new ArgumentNullException( "attributes" );

            c_UUW( remotePath, attributes, null );
        }

        /// <summary>
        /// Changes the modification date and time on an existing file.
        /// </summary>
        /// <param name="path">The file or directory to have its modification date changed.</param>
        /// <param name="newDateTime">A <see cref="DateTime"/> object that specifies the new modification time of the file.</param>
        public override void SetLastWriteTime( string path, DateTime newDateTime )
        {
            ValidatePath( path, "path" );
            SetLastWriteTimeSync( path, newDateTime, null );
        }

        /// <summary>
        /// Opens a writeable stream to write the specified remote file.
        /// </summary>
        /// <param name="remotePath">The path of the remote file.</param>
        /// <returns>A <see cref="Stream"/> that can be used to write file content on the remote server.</returns>
        public Stream GetUploadStream( string remotePath )
        {
            // The offset is 0 from the beginning of the file.
            return GetUploadStream( remotePath, SeekOrigin.Begin, 0 );
        }

        /// <summary>
        /// Opens a writeable stream to write the specified remote file.
        /// </summary>
        /// <param name="remotePath">The path of the remote file.</param>
        /// <param name="origin">The reference point used to obtain the offset of this stream.</param>
        /// <param name="offset">The byte offset of the file relative to the origin parameter.</param>
        /// <returns>A <see cref="Stream"/> that can be used to write file content on the remote server.</returns>
        public Stream GetUploadStream( string remotePath, SeekOrigin origin, long offset )
        {
            ValidatePath( remotePath, "remotePath" );
            // The origin and offset are checked together before any server call, so bad
            // combinations throw on the calling thread.
            StreamUtil.CheckArguments( origin, offset, "offset" );

            return OpenUploadStream( remotePath, origin, offset, null );
        }

        /// <summary>
        /// Opens a readable stream to read the specified remote file.
        /// </summary>
        /// <param name="remotePath">The path of the remote file.</param>
        /// <returns>A <see cref="Stream"/> that can be used to read file content on the remote server.</returns>
        public Stream GetDownloadStream( string remotePath )
        {
            return GetDownloadStream( remotePath, SeekOrigin.Begin, 0 );
        }

        /// <summary>
        /// Opens a readable stream to read the specified remote file.
        /// </summary>
        /// <param name="remotePath">The path of the remote file.</param>
        /// <param name="origin">The reference point used to obtain the offset of this stream.</param>
        /// <param name="offset">The byte offset of the file relative to the origin parameter.</param>
        /// <returns>A <see cref="Stream"/> that can be used to read file content on the remote server.</returns>
        public Stream GetDownloadStream( string remotePath, SeekOrigin origin, long offset )
        {
            ValidatePath( remotePath, "remotePath" );
            StreamUtil.CheckArguments( origin, offset, "offset" );

            return OpenReadStream( remotePath, origin, offset, null );
        }

        /// <summary>
        /// Opens a stream on the specified remote path, with the specified mode.
        /// </summary>
        /// <param name="remotePath">The remote path to the file.</param>
        /// <param name="mode">One of the <see cref="FileMode"/> values that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
        /// <returns>A <see cref="Stream"/> for the specified remote path.</returns>
        public Stream GetStream( string remotePath, FileMode mode )
        {
            // Same default access rule as the async overloads: Append gets Write, everything else
            // ReadWrite.
            return GetStream( remotePath, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite );
        }

        #endregion

        #region SFTP specific methods

        private static void CheckFileModeAndAccess( FileMode fileMode, FileAccess fileAccess )
        {
            // Truncate changes the file, so it cannot be combined with read-only access.
            if( fileMode == FileMode.Truncate && fileAccess == FileAccess.Read )
                throw new ArgumentException( "Cannot use Truncate mode with Read access." );

            // Append is rejected with Read or ReadWrite; only Write is accepted.
            if( fileMode == FileMode.Append && fileAccess != FileAccess.Write )
                throw new ArgumentException( "Append mode has to be used only with Write access." );
        }

        #endregion
    }
}
