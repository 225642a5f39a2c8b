using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using ComponentPro.Diagnostics;
using ComponentPro.Compatibility;

namespace ComponentPro.IO {
    /// <summary>
    /// Represents the base class for implementing file transfer functionalities of <see cref="DiskFileSystem"/>, <see cref="FtpFileSystem"/>, and <strong>other FileSystem classes</strong>.
    /// </summary>
    /// <remarks>
    /// <para>This class is the cornerstone of file transfer in <strong>ValsaNor for .NET</strong>. The nonvirtual members of this class provide high-level synchronous and asynchronous file transfer functionalities
    /// such as <strong>ListName</strong>, <strong>Read</strong>, <strong>Write</strong>, <strong>GetFileInfo</strong>, etc. The virtual methods of this class provide a subset of output functionalities aimed at
    /// <strong>storage servers</strong> such as <strong>ListDir</strong>, <strong>Download</strong>, and <strong>Upload</strong>. The abstract methods of this class provide underlying low-level storage services.
    /// Note that you can use the high-level members of this class regardless the input/output functionalities of the actual subclasses.
    /// </para>
    /// <para>The subclasses of this class inherits publicly available methods to control the behavior of file transfers such as <see cref="IFileSystem.TransferType"/>, 
    /// which differs slightly in each subclass.
    /// </para>
    /// <para>For a complete understanding of this topic, read the following topics:
    /// <list type="bullet">
    /// <item><term><a href="UG_Tutorial_BasicTasks.htm">Basic Tasks</a></term></item>
    /// <item><term><a href="UG_Concept_FileSystems.htm">File Systems</a></term></item>
    /// <item><term><a href="UG_Developer_Reference_UsingSynchronousAndAsynchronousMethods.htm">Synchronous and Asynchronous Methods</a></term></item>
    /// <item><term><a href="UG_Developer_Reference_UsingEvents.htm">Events</a></term></item>
    /// </list>
    /// </para>
    /// </remarks>
    public abstract partial class FileSystem : Component, IAsyncInvoker, IFileSystem, ITraceSource {

        #region Retrieving Information

        /// <summary>
        /// The numeric values are identifiers passed to the async dispatcher, so existing values
        /// must not be renumbered.
        /// </summary>
        internal enum AsyncMethod {
            Transfer = 0,
            CreateDirectory = 1,
            DeleteFile = 2,
            Rename = 3,
            SetLastWriteTime = 4,
            GetLastWriteTime = 5,
            SetCurrentDirectory = 6,
            GetCurrentDirectory = 7,
            DirectoryExists = 8,
            Delete = 9,
            DeleteDirectory = 10,
            FileExists = 11,
            FileExistsWithCondition = 12,
            GetFileLength = 13,
            GetItemInfo = 14,
            ListDirectory = 15,
            ListName = 16,
            None = 17,
            QuickSync = 18,
            Search = 19,
            GetDirectorySize = 20,
            GetFileChecksum = 21,
            TransferStream = 22,
            CopyInfoToInfo = 23,
            CopyInfoToPath = 24,
            CopyPathToPath = 25,
            CopyInfoToInfoRange = 26,
            CopyInfoToPathRange = 27,
            CopyPathToPathRange = 28,
            CopyInfoToStream = 29,
            CopyPathToStream = 30
        }

        protected internal enum OperationKind {
            None = 0,
            Primary = 1,
            Secondary = 2,
            Search = 3,
            GetDirectorySize = 4,
            Delete = 5
        }

        #endregion

        #region ListName

        /// <summary>
        /// Starts an asynchronous operation to invoke the <see cref="FileSystem.OnListNameCompleted"/> method upon completion.
        /// </summary>
        /// <returns>An
        /// <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult&lt;string[]&gt;</a> object that identifies the asynchronous operation.
        /// </returns>
        /// <remarks><p>When the ListNameAsync method returns, it indicates that the asynchronous listing operation is running or has finished.</p>
        /// <p>To find out whether the asynchronous list operation has actually completed, check the
        /// <a href="P_ComponentPro_ExtendedAsyncResult_1_CompletedSynchronously.htm">ExtendedAsyncResult.CompletedSynchronously</a> property. This value is <strong>false</strong> if
        /// ListNameAsync is running asynchronously or <strong>true</strong> if ListNameAsync has finished synchronously without blocking the calling thread.
        /// If you need to wait, use the <a href="P_ComponentPro_ExtendedAsyncResult_1_AsyncWaitHandle.htm">ExtendedAsyncResult.AsyncWaitHandle</a> property to get the <strong>ManualResetEvent</strong>
        /// that gets signaled when the asynchronous operation is complete.</p>
        /// <p>There is one caveat about the <strong>AsyncWaitHandle</strong> property on the returned <strong>ExtendedAsyncResult</strong> object. The property
        /// will always return the correct signal that indicates the operation has completed. However, if you call the
        /// <a href="M_ComponentPro_IO_FileSystem_ListNameAsync_2.htm">ListNameAsync(AsyncCallback, Object)</a> or its several overloads more than once
        /// before the first one call finishes, <strong>AsyncWaitHandle</strong> cannot guarantee it is associated with the correct operation.</p>
        /// <p>Call
        /// <a href="M_ComponentPro_IO_FileSystem_ListNameSync_1.htm">ListNameSync(String)</a>
        /// to synchronously get a list of paths. </p>
        /// <p>In an application that uses <a href="http://www.microsoft.com/net/">Microsoft .NET Framework 4.0</a> or later, you can more easily
        /// invoke an asynchronous operation just by calling the <a href="M_ComponentPro_IO_FileSystem_ListNameTaskAsync.htm">ListNameTaskAsync</a> method.</p></remarks>
        public ExtendedAsyncResult<string[]> ListNameAsync(string path) {
            return ListNameAsync(path, OnListNameCompleted, null);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_ListNameAsync.htm">FileSystem.ListNameAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation to invoke the specified callback method upon completion.</summary>
        /// <param name="callback">A reference to a method to invoke by the system upon completion of this asynchronous operation.</param>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_1_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync(
            ExtendedAsyncCompletedEventHandler<string[]> callback, object userState) {

            // A null path lists the current directory.
            return ListNameAsync(null, callback, userState);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_ListNameAsync.htm">FileSystem.ListNameAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation and specifies an object that provides application specific info.</summary>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_1_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync(object userState) {
            return ListNameAsync(null, OnListNameCompleted, userState);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_ListNameAsync.htm">FileSystem.ListNameAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation that lists the names in the current directory.</summary>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult<string[]> ListNameAsync() {
            return ListNameAsync(null, OnListNameCompleted, null);
        }

        #endregion

        #region Rename

        /// <summary>
        /// Occurs when an asynchronous <a href="M_ComponentPro_IO_FileSystem_RenameAsync.htm">RenameAsync</a> operation completes.
        /// </summary>
        [Description("Occurs when an asynchronous RenameAsync operation completes.")]
        public event AsyncCompletedEventHandler RenameCompleted {
            // The accessors are synchronized on the instance so that adding and removing handlers
            // from different threads does not lose updates.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                dc += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                dc -= value;
            }
        }

        /// <summary>
        /// Raises the <a href="E_ComponentPro_IO_FileSystem_RenameCompleted.htm">RenameCompleted</a> event.
        /// </summary>
        /// <param name="sender">Specifies the source of the event.</param>
        /// <param name="e">A <a href="T_System_ComponentModel_AsyncCompletedEventArgs.htm">AsyncCompletedEventArgs</a> containing event data.</param>
        protected virtual void OnRenameCompleted(object sender, AsyncCompletedEventArgs e) {
            // The delegate is copied to a local first, so that a handler removed on another thread
            // cannot cause a null call between the check and the invoke.
            AsyncCompletedEventHandler ev = dc;
            if (ev != null)
                ev(sender, e);
        }

        /// <summary>
        /// Starts an asynchronous rename operation to invoke the specified callback method upon completion.
        /// </summary>
        /// <param name="path">The path to be renamed.</param>
        /// <param name="newPath">The new path.</param>
        /// <param name="callback">A reference to a method to invoke by the system upon completion of this asynchronous operation.</param>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult RenameAsync(string path, string newPath, AsyncCompletedEventHandler callback, object userState) {
            ValidatePath(path, "path");
            ValidatePath(newPath, "newPath");

            // Arguments are passed as an object array whose order has to match what the handler
            // for this method id reads.
            return AsyncHelper.Start(this, callback, userState, c_AA, (int)AsyncMethod.Rename, new object[] { path, newPath });
        }

        /// <summary>Starts an asynchronous rename operation and specifies an object that provides application specific info.</summary>
        /// <param name="path">The path to be renamed.</param>
        /// <param name="newPath">The new path.</param>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult RenameAsync(string path, string newPath, object userState) {
            return RenameAsync(path, newPath, OnRenameCompleted, userState);
        }

        /// <summary>Starts an asynchronous rename operation.</summary>
        /// <param name="path">The path to be renamed.</param>
        /// <param name="newPath">The new path.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult RenameAsync(string path, string newPath) {
            return RenameAsync(path, newPath, OnRenameCompleted, null);
        }

        #endregion

        #region SetLastWriteTime

        /// <summary>
        /// Occurs when an asynchronous <a href="M_ComponentPro_IO_FileSystem_SetLastWriteTimeAsync.htm">SetLastWriteTimeAsync</a> operation completes.
        /// </summary>
        /// <remarks><p>After an asynchronous <strong>SetLastWriteTime</strong> operation starts with a <a href="M_ComponentPro_IO_FileSystem_SetLastWriteTimeAsync.htm">SetLastWriteTimeAsync</a> call, all outstanding
        /// event handler delegates associated with this event are called after the spawned thread exits. An <a href="T_System_ComponentModel_AsyncCompletedEventHandler.htm">AsyncCompletedEventHandler</a> method
        /// is invoked when the operation completes normally, is canceled, or when an exception occurs.</p>
        /// <p>For a description of event properties and conditions where event handlers execute in the client context or a worker thread context, see Multithreaded Programming with
        /// the Event-based Asynchronous Pattern.</p>
        /// <p>Note that the event handler must subscribe to the <strong>SetLastWriteTimeCompleted</strong> event of the FileSystem object before calling <strong>SetLastWriteTimeAsync</strong>.</p>
        /// <p>Unhandled exceptions that occur during <strong>asynchronous method</strong> execution are stored and re-thrown in the context of the calling thread when the <strong>End</strong><em>XxxxYyyy</em>
        /// method of an asynchronous operation is called, typically in the callback method.</p>
        /// <p>If an asynchronous operation encounters an exception and the operation terminates, the operation terminates and the <strong>Error</strong> property of
        /// <strong>asynchronous result</strong> provides the exception that occurred. In addition, no event is fired upon error and, after re-throwing the exception, the
        /// <strong>PendingOperations</strong> property will already exclude the completed operation.</p>
        /// <p>To ensure proper exception handling in a callback method of an <strong>asynchronous method</strong>, include the <strong>End</strong><em>XxxxYyyy</em> typically in
        /// a try/catch or try/finally block.</p>
        /// </remarks>
        [Description("Occurs when an asynchronous SetLastWriteTimeAsync operation completes.")]
        public event AsyncCompletedEventHandler SetLastWriteTimeCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                dd += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                dd -= value;
            }
        }

        /// <summary>
        /// Raises the <a href="E_ComponentPro_IO_FileSystem_SetLastWriteTimeCompleted.htm">SetLastWriteTimeCompleted</a> event.
        /// </summary>
        /// <param name="sender">Specifies the source of the event.</param>
        /// <param name="e">A <a href="T_System_ComponentModel_AsyncCompletedEventArgs.htm">AsyncCompletedEventArgs</a> containing event data.</param>
        /// <remarks>This method is called after the event handler delegate has exited.</remarks>
        protected virtual void OnSetLastWriteTimeCompleted(object sender, AsyncCompletedEventArgs e) {
            AsyncCompletedEventHandler ev = dd;
            if (ev != null)
                ev(sender, e);
        }

        /// <summary>
        /// Starts an asynchronous operation to invoke the specified callback method upon completion.
        /// </summary>
        /// <param name="path">The path to be processed. This path must not be empty. If this path is a relative path, it is appended to the value of the <a href="P_ComponentPro_IO_IFileSystem_CurrentDirectory.htm">IFileSystem.CurrentDirectory</a> property.</param>
        /// <param name="newDateTime">The time to set as <strong>LastWriteTime</strong>.</param>
        /// <param name="callback">A reference to a method to invoke by the system upon completion of this asynchronous operation.</param>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        /// <remarks><p>When the SetLastWriteTimeAsync method returns, it indicates that the asynchronous operation is running or has finished.</p>
        /// <p>To find out whether the asynchronous operation has actually completed, check the
        /// <a href="P_ComponentPro_ExtendedAsyncResult_CompletedSynchronously.htm">ExtendedAsyncResult.CompletedSynchronously</a> property. This value is <strong>false</strong> if
        /// SetLastWriteTimeAsync is running asynchronously or <strong>true</strong> if SetLastWriteTimeAsync has finished synchronously without blocking the calling thread.
        /// If you need to wait, use the <a href="P_ComponentPro_ExtendedAsyncResult_AsyncWaitHandle.htm">ExtendedAsyncResult.AsyncWaitHandle</a> property to get the <strong>ManualResetEvent</strong>
        /// that gets signaled when the asynchronous operation is complete.</p>
        /// <p>There is one caveat about the <strong>AsyncWaitHandle</strong> property on the returned <strong>ExtendedAsyncResult</strong> object. The property
        /// will always return the correct signal that indicates the operation has completed. However, if you call the
        /// <a href="M_ComponentPro_IO_FileSystem_SetLastWriteTimeAsync.htm">SetLastWriteTimeAsync</a>
        /// more than once before the first one call finishes, <strong>AsyncWaitHandle</strong> cannot guarantee it is associated with the correct operation.</p>
        /// <p>Call
        /// <a href="M_ComponentPro_IO_FileSystem_SetLastWriteTimeSync.htm">SetLastWriteTimeSync</a>
        /// to synchronously set the last write time. </p>
        /// <p>In an application that uses <a href="http://www.microsoft.com/net/">Microsoft .NET Framework 4.0</a> or later, you can more easily
        /// invoke an asynchronous operation just by calling the <a href="M_ComponentPro_IO_FileSystem_SetLastWriteTimeTaskAsync.htm">SetLastWriteTimeTaskAsync</a> method.</p></remarks>
        public ExtendedAsyncResult SetLastWriteTimeAsync(string path, DateTime newDateTime, AsyncCompletedEventHandler callback, object userState) {
            ValidatePath(path, "path");

            // The order path, then time, has to match what the handler for this method id reads.
            return AsyncHelper.Start(this, callback, userState, c_AA, (int)AsyncMethod.SetLastWriteTime, new object[] { path, newDateTime });
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_SetLastWriteTimeAsync.htm">FileSystem.SetLastWriteTimeAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation and specifies an object that provides application specific info.</summary>
        /// <param name="path">The path to be processed. This path must not be empty. If this path is a relative path, it is appended to the value of the <a href="P_ComponentPro_IO_IFileSystem_CurrentDirectory.htm">IFileSystem.CurrentDirectory</a> property.</param>
        /// <param name="newDateTime">The time to set as <strong>LastWriteTime</strong>.</param>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult SetLastWriteTimeAsync(string path, DateTime newDateTime, object userState) {
            return SetLastWriteTimeAsync(path, newDateTime, OnSetLastWriteTimeCompleted, userState);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_SetLastWriteTimeAsync.htm">FileSystem.SetLastWriteTimeAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation.</summary>
        /// <param name="path">The path to be processed. This path must not be empty. If this path is a relative path, it is appended to the value of the <a href="P_ComponentPro_IO_IFileSystem_CurrentDirectory.htm">IFileSystem.CurrentDirectory</a> property.</param>
        /// <param name="newDateTime">The time to set as <strong>LastWriteTime</strong>.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult SetLastWriteTimeAsync(string path, DateTime newDateTime) {
            return SetLastWriteTimeAsync(path, newDateTime, OnSetLastWriteTimeCompleted, null);
        }

        #endregion
        #region GetFileChecksum
        /// <summary>
        /// Occurs when an asynchronous <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync.htm">GetFileChecksumAsync</a> operation completes.
        /// </summary>
        /// <remarks><p>After an asynchronous <strong>GetFileChecksum</strong> operation starts with a <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync.htm">GetFileChecksumAsync</a> call, all outstanding
        /// event handler delegates associated with this event are called after the spawned thread exits. An <a href="T_System_ComponentModel_AsyncCompletedEventHandler.htm">AsyncCompletedEventHandler</a> method
        /// is invoked when the operation completes normally, is canceled, or when an exception occurs.</p>
        /// <p>For a description of event properties and conditions where event handlers execute in the client context or a worker thread context, see Multithreaded Programming with
        /// the Event-based Asynchronous Pattern.</p>
        /// <p>Note that the event handler must subscribe to the <strong>GetFileChecksumCompleted</strong> event of the FileSystem object before calling <strong>GetFileChecksumAsync</strong>.</p>
        /// <p>Unhandled exceptions that occur during <strong>asynchronous method</strong> execution are stored and re-thrown in the context of the calling thread when the <strong>End</strong><em>XxxxYyyy</em>
        /// method of an asynchronous operation is called, typically in the callback method.</p>
        /// <p>If an asynchronous operation encounters an exception and the operation terminates, the operation terminates and the <strong>Error</strong> property of
        /// <strong>asynchronous result</strong> provides the exception that occurred. In addition, no event is fired upon error and, after re-throwing the exception, the
        /// <strong>PendingOperations</strong> property will already exclude the completed operation.</p>
        /// <p>To ensure proper exception handling in a callback method of an <strong>asynchronous method</strong>, include the <strong>End</strong><em>XxxxYyyy</em> typically in
        /// a try/catch or try/finally block.</p>
        /// </remarks>
        [Description("Occurs when an asynchronous GetFileChecksumAsync operation completes.")]
        public event ExtendedAsyncCompletedEventHandler<string> GetFileChecksumCompleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                de += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                de -= value;
            }
        }

        /// <summary>
        /// Raises the <a href="E_ComponentPro_IO_FileSystem_GetFileChecksumCompleted.htm">GetFileChecksumCompleted</a> event.
        /// </summary>
        /// <param name="sender">Specifies the source of the event.</param>
        /// <param name="e">A <a href="T_ComponentPro_ExtendedAsyncCompletedEventArgs_1.htm">ExtendedAsyncCompletedEventArgs&lt;String&gt;</a> containing event data.</param>
        /// <remarks>This method is called after the event handler delegate has exited.</remarks>
        protected virtual void OnGetFileChecksumCompleted(object sender, ExtendedAsyncCompletedEventArgs<string> e) {
            ExtendedAsyncCompletedEventHandler<string> ev = de;
            if (ev != null)
                ev(sender, e);
        }

        /// <summary>
        /// Starts an asynchronous operation to invoke the specified callback method upon completion.
        /// </summary>
        /// <param name="type">A <a href="T_ComponentPro_IO_FileChecksumType.htm">FileChecksumType</a> enumeration that specifies the type of hash code to be calculated.</param>
        /// <param name="path">The path to be processed. This path must not be empty. If this path is a relative path, it is appended to the value of the <a href="P_ComponentPro_IO_IFileSystem_CurrentDirectory.htm">IFileSystem.CurrentDirectory</a> property.</param>
        /// <param name="offset">The zero-based index of the starting byte position within the file.</param>
        /// <param name="length">The number of the consecutive bytes to calculate the hash code.</param>
        /// <param name="callback">A reference to a method to invoke by the system upon completion of this asynchronous operation.</param>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_1_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        /// <remarks><p>When the GetFileChecksumAsync method returns, it indicates that the asynchronous operation is running or has finished.</p>
        /// <p>To find out whether the asynchronous operation has actually completed, check the
        /// <a href="P_ComponentPro_ExtendedAsyncResult_1_CompletedSynchronously.htm">ExtendedAsyncResult.CompletedSynchronously</a> property. This value is <strong>false</strong> if
        /// GetFileChecksumAsync is running asynchronously or <strong>true</strong> if GetFileChecksumAsync has finished synchronously without blocking the calling thread.
        /// If you need to wait, use the <a href="P_ComponentPro_ExtendedAsyncResult_1_AsyncWaitHandle.htm">ExtendedAsyncResult.AsyncWaitHandle</a> property to get the <strong>ManualResetEvent</strong>
        /// that gets signaled when the asynchronous operation is complete.</p>
        /// <p>There is one caveat about the <strong>AsyncWaitHandle</strong> property on the returned <strong>ExtendedAsyncResult</strong> object. The property
        /// will always return the correct signal that indicates the operation has completed. However, if you call the
        /// <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync_6.htm">GetFileChecksumAsync(FileChecksumType,String,Int64,Int64,AsyncCallback,Object)</a>
        /// more than once before the first one call finishes, <strong>AsyncWaitHandle</strong> cannot guarantee it is associated with the correct operation.</p>
        /// <p>Call
        /// <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumSync_4.htm">GetFileChecksumSync(FileChecksumType,String,Int64,Int64)</a>
        /// to synchronously calculate the checksum. </p>
        /// <p>In an application that uses <a href="http://www.microsoft.com/net/">Microsoft .NET Framework 4.0</a> or later, you can more easily
        /// invoke an asynchronous operation just by calling the <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumTaskAsync.htm">GetFileChecksumTaskAsync</a> method.</p></remarks>
        public ExtendedAsyncResult<string> GetFileChecksumAsync(
            FileChecksumType type, string path, long offset, long length, ExtendedAsyncCompletedEventHandler<string> callback, object userState) {

            ValidatePath(path, "path");

            // Offset and length are checked together before the operation is queued, so bad ranges
            // fail on the calling thread instead of inside the async work.
            c_DY.c_JY(offset, "offset", length, "count");
            return AsyncHelper.Start<string>(this, callback, userState, c_AA, (int)AsyncMethod.GetFileChecksum, new object[] { type, path, offset, length });
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync.htm">FileSystem.GetFileChecksumAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation and specifies an object that provides application specific info.</summary>
        /// <param name="type">A <a href="T_ComponentPro_IO_FileChecksumType.htm">FileChecksumType</a> enumeration that specifies the type of hash code to be calculated.</param>
        /// <param name="path">The path to be processed. This path must not be empty. If this path is a relative path, it is appended to the value of the <a href="P_ComponentPro_IO_IFileSystem_CurrentDirectory.htm">IFileSystem.CurrentDirectory</a> property.</param>
        /// <param name="offset">The zero-based offset in bytes from the beginning of the file.</param>
        /// <param name="length">The number of the consecutive bytes to calculate the hash code.</param>
        /// <param name="userState">An object that will be available via <a href="P_ComponentPro_ExtendedAsyncResult_1_UserState.htm">ExtendedAsyncResult.UserState</a> member of the associated <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path, long offset, long length, object userState) {
            return GetFileChecksumAsync(type, path, offset, length, OnGetFileChecksumCompleted, userState);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync.htm">FileSystem.GetFileChecksumAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation.</summary>
        /// <param name="type">A <a href="T_ComponentPro_IO_FileChecksumType.htm">FileChecksumType</a> enumeration that specifies the type of hash code to be calculated.</param>
        /// <param name="path">The path to be processed. This path must not be empty. If this path is a relative path, it is appended to the value of the <a href="P_ComponentPro_IO_IFileSystem_CurrentDirectory.htm">IFileSystem.CurrentDirectory</a> property.</param>
        /// <param name="offset">The zero-based offset in bytes from the beginning of the file.</param>
        /// <param name="length">The number of the consecutive bytes to calculate the hash code.</param>
        /// <returns>An <a href="T_ComponentPro_ExtendedAsyncResult_1.htm">ExtendedAsyncResult</a> object that identifies the asynchronous operation.</returns>
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path, long offset, long length) {
            return GetFileChecksumAsync(type, path, offset, length, OnGetFileChecksumCompleted, null);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync.htm">FileSystem.GetFileChecksumAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation.</summary>
        public ExtendedAsyncResult<string> GetFileChecksumAsync(
            FileChecksumType type, string path, ExtendedAsyncCompletedEventHandler<string> callback, object userState) {

            // An offset of 0 with a length of -1 checksums the whole file.
            return GetFileChecksumAsync(type, path, 0, -1, callback, userState);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync.htm">FileSystem.GetFileChecksumAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation and specifies an object that provides application specific info.</summary>
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path, object userState) {
            return GetFileChecksumAsync(type, path, OnGetFileChecksumCompleted, userState);
        }

        /// <remarks><p>This is an overloaded version of the <a href="M_ComponentPro_IO_FileSystem_GetFileChecksumAsync.htm">FileSystem.GetFileChecksumAsync</a> method.</p>
        /// </remarks>
        /// <summary>Starts an asynchronous operation.</summary>
        public ExtendedAsyncResult<string> GetFileChecksumAsync(FileChecksumType type, string path) {
            return GetFileChecksumAsync(type, path, OnGetFileChecksumCompleted, null);
        }

        #endregion
        /// <summary>
        /// Gets a value indicating the preprocessing of items in a directory tree.
        /// </summary>
        /// <value>
        /// A bitwise combination of the enumeration values that specifies the information to retrieve.
        /// </value>
        /// <remarks><p>When no handler is attached to the <strong>TransferConfirm</strong> and <strong>Progress</strong> events of this or the other file system, <strong>None</strong> is returned;
        /// otherwise the value of <a href="P_ComponentPro_IO_FileSystem_FileInfoPartsToGetBeforeTransferring.htm">FileInfoPartsToGetBeforeTransferring</a> is returned.</p>
        /// </remarks>
        protected internal virtual GetItemInfoParts GetItemInfoPartsBeforeTransferring(FileSystem anotherFileSystem, bool copyToAnotherFileSystem) {
            // Pre-transfer info is fetched only when a Progress or TransferConfirm handler is
            // attached on either side; otherwise nothing is retrieved. Time stamps are still
            // requested when copying outward with file properties restored, because they are
            // needed afterwards.
            GetItemInfoParts ret = (cp == null && co == null &&
                (anotherFileSystem == null || (anotherFileSystem.cp == null && anotherFileSystem.co == null))) ?
                GetItemInfoParts.None : c_MMM;
            if (copyToAnotherFileSystem && this.RestoreFileProperties)
                ret |= GetItemInfoParts.Time;
            return ret;
        }

        /// <summary>
        /// This value is in milliseconds and is shared by every file system instance.
        /// </summary>
        private static int _BytesPerSecondUpdateInterval = 400;

        /// <summary>
        /// Represents update interval for the <see cref="ComponentPro.IO.FileSystemProgressEventArgs.BytesPerSecond"/> property.
        /// </summary>
        /// <remarks><p> The value of this static property is used for transfer operations on <a href="T_ComponentPro_IO_FileSystem.htm">FileSystem</a> classes.
        /// The time unit of this property is <strong>millisecond</strong>.</p>
        /// </remarks>
        public static int BytesPerSecondUpdateInterval { get { return _BytesPerSecondUpdateInterval; } set { _BytesPerSecondUpdateInterval = value; } }

        /// <summary>
        /// Gets or sets the information to retrieve for the items before they are transferred.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual GetItemInfoParts FileInfoPartsToGetBeforeTransferring { get { return c_MMM; } set { c_MMM = value; } }

        /// <summary>
        /// Gets or sets the length of the interval in milliseconds between the Progress events fired during transfer.
        /// </summary>
        [DefaultValue(100)]
        [Category("Behavior")]
        [Description("Specifies the length of the interval in milliseconds between the Progress events fired during transfer. The default value is 100 ms.")]
        public virtual int ProgressInterval { get { return c_LMM; } set { c_LMM = value; } }

        /// <summary>
        /// Gets or sets the time zone offset of the server used to synchronize the CreationTime and LastWriteTime of files after a transfer.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "00:00:00")]
        [Description("This value is used to synchronize the CreationTime and LastWriteTime of files after a transfer. The default value is TimeSpan.Zero.")]
        [Category("Behavior")]
        public virtual TimeSpan ServerTimeZoneOffset { get { return c_MLM; } set { c_MLM = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether to restore file properties after downloading or uploading if possible.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Indicates whether to restore file properties including LastWriteTime, LastAccessTime, and CreationTime after downloading or uploading if possible.")]
        public virtual bool RestoreFileProperties { get { return c_LLM; } set { c_LLM = value; } }

        #region Trace

        /// <summary>
        /// Gets or sets the trace source object.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public virtual object TraceSource { get { return c_O7E; } set { c_O7E = value; } }

        /// <summary>
        /// Gets the XTrace instance that was set for the <a href="P_ComponentPro_IO_FileSystem_TraceSource.htm">TraceSource</a> property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public virtual XTrace TraceListenerManager { get { return c_P7E; } set { c_P7E = value; } }
        #endregion

        #region Synchronize

        /// <summary>
        /// This is a one-way sync from source to destination. The destination is listed first, each
        /// source item is then created, resumed, recursed into or left alone, and destination items
        /// that have no source counterpart may be deleted afterwards.
        /// </summary>
        private static void QuickSync(FileSystem source, FileSystem destination, string sourcePath, FileInfoBase sourceInfo,
            string destPath, FileInfoBase destInfo, QuickSyncOptions options, AsyncOperation asyncOp) {

            var destItems = new c_GD<string, FileInfoBase>();
            var sourceNames = new c_GD<string, FileInfoBase>();
            var flags = (ListDirFlags)((int)ListDirFlags.FullPath | (options.Recursive ? (int)ListDirFlags.Recursive : 0));
            var list = destination.ListDirectorySync(destInfo.OriginalPath, destInfo.OriginalPath, options.SearchCondition, flags, asyncOp);
            for (int i = 0; i < list.Count; i++) {
                var destItem = list[i];
                // Symbolic links on the destination are never recorded, so they are neither
                // compared nor deleted.
                if (!destItem.IsSymlink) {
                    // The search condition filters directories only; files are always recorded
                    // here because the listing has already applied the condition.
                    if (destItem.IsDirectory == false || options.SearchCondition == null || options.SearchCondition.Matches(destItem, destPath, true))
                        destItems.c_DE(destItem.Name, destItem);
                }
            }

            list = source.ListDirectorySync(sourceInfo.OriginalPath, sourceInfo.OriginalPath, options.SearchCondition, flags, asyncOp);
            for (int i = 0; i < list.Count; i++) {
                FileInfoBase sourceItem = list[i];
                if (sourceItem.IsDirectory == false || options.SearchCondition == null || options.SearchCondition.Matches(sourceItem, sourcePath, true)) {

                    // Cancellation on either file system is checked for every source item, so a
                    // long sync stops between items rather than part way through a file.
                    if (destination.c_EZK() || source.c_EZK())
                        throw new FileSystemOperationCanceledException("The operation was canceled.", sourceItem);

                    sourceNames.c_DE(sourceItem.Name, sourceItem);

                    string destFilePath = destination.CombinePath(destInfo.OriginalPath, sourceItem.Name);

                    FileInfoBase existing;
                    destItems.c_OE(sourceItem.Name, out existing);

                    // A source item with no destination counterpart is copied only when creation
                    // is allowed. A new directory is copied as a whole tree, with overwrite and
                    // with links skipped, instead of being synced item by item.
                    if (existing == null) {
                        if (options.AllowCreation) {
                            if (sourceItem.IsFile)
                                source.CopyToSync(sourceItem, null, 0, destination, null, destFilePath, 0, -1, asyncOp);
                            else if (sourceItem.IsDirectory && options.Recursive) {
                                TransferOptions transferOptions = new TransferOptions(false, options.Recursive, OptionValue.Auto, options.SearchCondition,
                                    FileOverwriteMode.Overwrite, SymlinksResolveAction.Skip);
                                c_ZBM(
                                    source, sourcePath, sourceItem.OriginalPath, true, null,
                                    destination, destInfo.OriginalPath, transferOptions, 0, false, asyncOp);
                            }
                        }
                    }
                    else {
                        if (sourceItem.IsFile) {
                            // An existing file is compared only when resuming is allowed, and that
                            // comparison requires a comparer. Without resuming, files that already
                            // exist are never overwritten.
                            if (options.AllowResuming) {
                                var comparer = options.Comparer;
                                if (comparer == null)
                                    throw new FileSystemException("Comparer in SyncOptions is null.", FileSystemExceptionStatus.InvalidOperation);

                                ProgressFileItem progressItem = FileSystemTransferStatistics.c_JWK(asyncOp, source, sourceItem, null, null, 0, destination, existing, null, null, 0, -1);
                                // NotEqual copies the whole file to the destination path.
                                // Resumable continues from the existing length, so a 1000-byte
                                // destination resumes both the read and the write at offset 1000.
                                // Any other result leaves the file alone.
                                FileComparisonResult result = comparer.Compare(sourceItem, new FileInfoBase[] { existing })[0];
                                switch (result) {
                                    case FileComparisonResult.NotEqual:
                                        progressItem = FileSystemTransferStatistics.c_JWK(asyncOp, source, sourceItem, null, null, 0, destination, null, destFilePath, null, 0, -1);
                                        CopyToSync(progressItem, asyncOp);
                                        break;
                                    case FileComparisonResult.Resumable:
                                        progressItem = FileSystemTransferStatistics.c_JWK(asyncOp, source, sourceItem, null, null, existing.Length, destination, null, destFilePath, null, existing.Length, -1);
                                        CopyToSync(progressItem, asyncOp);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else if (sourceItem.IsDirectory && options.Recursive) {
                            // Directories that exist on both sides are synced recursively, with
                            // the existing destination item as the new base.
                            QuickSync(source, destination, sourcePath, sourceItem, destPath, existing, options, asyncOp);
                        }
                    }
                }
            }

            // Deletion runs only after all source items are processed, so the name set used for
            // the check is complete.
            foreach (var pair in destItems) {
                FileInfoBase destItem = pair.Value;

                if (destination.c_EZK() || source.c_EZK())
                    throw new FileSystemOperationCanceledException("The operation was canceled.", destItem);

                if (!sourceNames.c_GE(destItem.Name)) {
                    // The condition is matched against the source base path, so an item is deleted
                    // only if it would have been selected on the source side.
                    if (options.SearchCondition == null || options.SearchCondition.Matches(destItem, sourcePath, true)) {
                        if (options.AllowDeletion) {
                            string destItemPath = destItem.OriginalPath;
                            if (destItem.IsFile) {
                                var progressItem = FileSystemTransferStatistics.c_JWK(asyncOp, destination, destItem, null, null, 0, null, null, null, null, 0, -1);
                                c_D4K(new c_W2K(destItemPath, true, asyncOp, destination, progressItem));
                            }
                            else {
                                // Directories are deleted recursively with everything inside them.
                                destination.DeleteDirectory(destItemPath, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Synchronizes a directory on the current file system with a local directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory to synchronize.</param>
        /// <param name="localDirectory">The path of the local directory to synchronize.</param>
        /// <param name="sourceIsMaster">True, if the source directory
        /// on the current file system is master. False, if the local directory is master.</param>
        /// <param name="options">A number of options that specifies the behaviors of the synchronization operation.</param>
        /// <remarks>
        /// <p>
        /// If a directory is moved, only a directory creation and a directory deletion will be seen in the synchronizing process.
        /// </p>
        /// </remarks>
        public void QuickSynchronize(string sourceDirectory, string localDirectory, bool sourceIsMaster, QuickSyncOptions options) {
            FileSystemPath.ValidateLocalPath(localDirectory, nameof(localDirectory));

            QuickSynchronize(this, new DiskFileSystem(), sourceDirectory, localDirectory, sourceIsMaster, options);
        }

        /// <summary>
        /// Synchronizes a directory on one file system with that on another one.
        /// </summary>
        /// <param name="destination">The <a href="T_ComponentPro_IO_FileSystem.htm">FileSystem</a> instance that provides the file system of the destination directory to synchronize.</param>
        /// <param name="sourceDirectory">The source directory to synchronize.</param>
        /// <param name="destDirectory">The path of the destination directory to synchronize.</param>
        /// <param name="sourceIsMaster">True, if the source directory
        /// on the current file system is master. False, if the destination directory on another file system is master.</param>
        /// <param name="options">A number of options that specifies the behaviors of the synchronization operation.</param>
        /// <remarks>
        /// <p>
        /// If a directory is moved, only a directory creation and a directory deletion will be seen in the synchronizing process.
        /// </p>
        /// </remarks>
        public void QuickSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions options) {
            QuickSynchronize(this, destination, sourceDirectory, destDirectory, sourceIsMaster, options);
        }

        /// <summary>
        /// Synchronizes a directory on one file system with that on another one.
        /// </summary>
        /// <param name="source">The <a href="T_ComponentPro_IO_FileSystem.htm">FileSystem</a> instance that provides the file system of the source directory.</param>
        /// <param name="destination">The <a href="T_ComponentPro_IO_FileSystem.htm">FileSystem</a> instance that provides the file system of the destination directory.</param>
        /// <param name="sourceDirectory">The source directory to synchronize.</param>
        /// <param name="destDirectory">The path of the destination directory to synchronize.</param>
        /// <param name="sourceIsMaster">True, if the source directory is master. False, if the destination directory is master.</param>
        /// <param name="options">A number of options that specifies the behaviors of the synchronization operation.</param>
        public static void QuickSynchronize(FileSystem source, FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions options) {
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");

            // Empty directory paths are accepted and stand for the current directory of each file
            // system.
            source.ValidatePathCanBeEmpty(sourceDirectory, "sourceDirectory");
            destination.ValidatePathCanBeEmpty(destDirectory, "destDirectory");

            if (options == null)
                throw new ArgumentNullException("options");

            QuickSynchronizeCore(source, destination, sourceDirectory, destDirectory, sourceIsMaster, options, null);
        }

        private static void QuickSynchronizeCore(FileSystem source, FileSystem destination, string sourceDirectory, string destDirectory,
            bool sourceIsMaster, QuickSyncOptions options, AsyncOperation asyncOp) {

            // The comparer gets the async operation so that it can report through it. This line
            // also requires options to have a comparer, so a null comparer fails here even when
            // resuming is off.
            options.Comparer.c_G = asyncOp;
            FileSystemPath.c_M6K(ref sourceDirectory, source.DirectorySeparators, ref options.c_WLM, true);

            FileSystemTransferStatistics statistics = new FileSystemTransferStatistics();
            statistics.c_A0K = new Transferrer.c_L6K(source);
            statistics.c_A0K.c_F1K = sourceDirectory;
            statistics.c_A0K.c_RCM = destDirectory;

            // Both file systems are notified that the operation has started before any listing,
            // and the finally block always notifies the end, even on failure or cancellation.
            source.c_N6K(c_EYK.c_GYK, statistics, asyncOp);
            destination.c_N6K(c_EYK.c_GYK, statistics, asyncOp);

            FileInfoBase sourceInfo = source.CreateFileInfo(sourceDirectory, false);
            FileInfoBase destInfo = destination.CreateFileInfo(destDirectory, false);
            try {
                // When the destination is the master, the roles and paths are swapped, so that the
                // destination side's contents are pushed onto the source.
                if (sourceIsMaster)
                    QuickSync(source, destination, sourceDirectory, sourceInfo, destDirectory, destInfo, options, asyncOp);
                else
                    QuickSync(destination, source, destDirectory, destInfo, sourceDirectory, sourceInfo, options, asyncOp);
            }
            finally {
                source.c_P6K(c_EYK.c_GYK, statistics, asyncOp);
                destination.c_P6K(c_EYK.c_GYK, statistics, asyncOp);
            }
        }

        #endregion

        private sealed class ItemProcessor {
            public int ErrorMode;
            public Transferrer.c_L6K Context;
            public FileSystem SourceFileSystem;
            public FileSystem ThreadFileSystem;
            public AsyncOperation AsyncOp;
            public c_T3K FileAction;
            public c_T3K EmptyDirectoryAction;
            public c_T3K DirectoryAction;

            /// <summary>
            /// Returns true only when a directory action ran and reported success. A directory that
            /// is skipped because of its listing, or because of user choice, returns false.
            /// </summary>
            private bool ProcessDirectory(ProgressFileItem item) {
                FileInfoCollection list = null;
                int listResult = -1;
                bool processed = false;

                // When the tree was not built beforehand, the directory is listed here. Progress
                // handlers get a chance to skip it before any listing work is done.
                if (!Context.c_AGE.BuildDirectoryTree) {
                    FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(AsyncOp, TransferState.BuildingDirectoryStructure, item);
                    FileSystemProgressEventArgs.RaiseEvent(e);
                    bool skip = e.Skip;
                    if (!skip) {
                        bool retry;
                        do {
                            retry = false;
                            try {
                                list = ThreadFileSystem.ListDirectorySync(item.SourceFileInfo.OriginalPath, Context.c_B0K, Context.c_AGE.SearchCondition,
                                    (ListDirFlags)((int)ListDirFlags.FullPath | (Context.c_AGE.Recursive ? (int)ListDirFlags.Recursive : 0)), AsyncOp);
                                item.c_H1K = list.UnfilteredCount;
                            }
                            catch (FileSystemOperationCanceledException) {
                                throw;
                            }
                            catch (Exception ex) {
                                // The error handler's answer decides the outcome: 0 rethrows, 1
                                // skips the directory, and 2 lists it again. Any other value ends
                                // the loop without a list.
                                switch (FileSystemTransferStatistics.c_GZK(item.SourceFileInfo.FileSystem, null, item, item.SourceFileInfo.FullName, ex, AsyncOp)) {
                                    case 0:
                                        throw;
                                    case 1:
                                        skip = true;
                                        break;
                                    case 2:
                                        retry = true;
                                        break;
                                }
                            }
                        } while (retry);

                        if (!skip)
                            listResult = Context.c_U9K.c_UZK(AsyncOp, ThreadFileSystem, null, item, list, false) ? 1 : 0;
                    }

                    if (skip) {
                        item.TransferStatistics.c_KZK(item, 0);
                        e = new FileSystemProgressEventArgs(AsyncOp, TransferState.ItemSkipped, item);
                        FileSystemProgressEventArgs.RaiseEvent(e);
                        return false;
                    }
                }

                // An empty directory, judged by the unfiltered count either from this listing or
                // from the prebuilt tree, gets the empty-directory action. A filter that hides
                // every child does not count as empty.
                c_T3K action = (list != null && list.UnfilteredCount == 0) || (Context.c_AGE.BuildDirectoryTree && item.c_H1K == 0)
                    ? EmptyDirectoryAction : DirectoryAction;

                if (action != null) {
                    action.c_F4K = item;
                    processed = FileSystem.c_D4K(action);
                    if (processed)
                        Context.c_U9K.c_K8K();
                    else
                        Context.c_U9K.c_Z6K();
                }
                else if (listResult == 0 || (listResult != 1 && EmptyDirectoryAction == null && DirectoryAction == null)) {
                    for (ProgressFileItem p = item; p != null && p.c_V1K != -2L; p = p.Parent) {
                        if (p.State != TransferState.ItemSkipped) {
                            Context.c_U9K.c_Z6K();
                            p.State = TransferState.ItemSkipped;
                        }
                    }
                }

                return processed;
            }

            public bool ProcessItem(ProgressFileItem item) {
                // An item that is already skipped may, under one option flag, also mark its parent
                // as skipped. The parent is counted only the first time.
                if (item.State == TransferState.ItemSkipped) {
                    if ((Context.c_AGE.c_Z8 & c_U2K.c_V2K) != 0 && item.Parent != null && item.Parent.State != TransferState.ItemSkipped) {
                        item.Parent.State = TransferState.ItemSkipped;
                        Context.c_U9K.c_Z6K();
                    }
                    return false;
                }

                // The per-thread file system is connected before any work is done, using the
                // source connection settings.
                ThreadFileSystem.EnsureFileSystem(null, Context.c_AGE.SrcConnectionParameters, Context.c_AGE.SrcAuthenticationParameters);
                try {
                    try {
                        bool processed = false;
                        if (item.SourceFileInfo.IsDirectory) {
                            processed = ProcessDirectory(item);
                        }
                        else if (FileAction != null) {
                            FileAction.c_F4K = item;
                            processed = FileSystem.c_D4K(FileAction);
                            if (processed)
                                Context.c_U9K.c_J8K(item.Length);
                            else
                                Context.c_U9K.c_Y6K(item.Length);
                        }

                        if (processed && item.Parent != null) {
                            // Parents are shared across worker threads, so the child counter and
                            // the parent's completion decision are updated under a lock on the
                            // parent.
                            lock (item.Parent) {
                                item.Parent.c_V9K++;
                                if (EmptyDirectoryAction != null && EmptyDirectoryAction != DirectoryAction) {
                                    Transferrer.c_X8K(item.Parent, EmptyDirectoryAction, true, false, false);
                                }
                                else if (item.Parent.c_V9K == item.Parent.ChildrenCount) {
                                    for (ProgressFileItem p = item.Parent; p != null && p.c_V1K != -2L; p = p.Parent) {
                                        if (p.State != TransferState.ItemSkipped) {
                                            Context.c_U9K.c_Z6K();
                                            p.State = TransferState.ItemSkipped;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e) {
                        item.Error = e;
                        Context.c_U9K.LastException = e;
                        // An error mode of -1 makes any error abort the whole transfer. In other
                        // modes the item records the error and returns false, except on
                        // cancellation, which returns true.
                        if (ErrorMode == -1)
                            throw;

                        FileSystemException fse = e as FileSystemException;
                        if (fse == null || fse.Status != FileSystemExceptionStatus.OperationCanceled)
                            return false;
                    }
                }
                finally {
                    // Unless the file list is to be kept, each item is removed from it once
                    // handled, whether it succeeded or failed, which keeps memory bounded on large
                    // transfers.
                    if (!Context.c_AGE.RetainFileList && Context.c_U9K.FileList != null)
                        Context.c_U9K.FileList.c_Y8K(item);
                }

                return true;
            }
        }

        private sealed class MultiFileTransferrer : Transferrer {
            internal ManualResetEvent CompletedEvent;
            private bool _completed;
            private readonly object _syncRoot = new object();

            /// <summary>
            /// The completion event exists only when a caller waits for the transfer;
            /// fire-and-forget transfers skip it.
            /// </summary>
            public MultiFileTransferrer(ITraceSource traceSource, bool waitForCompletion) : base(traceSource, 0, waitForCompletion) {
                if (waitForCompletion)
                    CompletedEvent = new ManualResetEvent(false);
            }

            /// <summary>
            /// An item that already has a destination is left untouched, so an explicitly chosen
            /// target path is never overwritten by the computed one.
            /// </summary>
            internal override void c_MCM(ProgressFileItem item, TransferThreadInfo threadInfo) {
                if (item.DestinationFileInfo != null)
                    return;

                string directoryName = item.SourceFileInfo.DirectoryName;
                string basePath = c_LCM.c_B2K ?? c_LCM.c_F1K;
                ProgressFileItem p = item.Parent;
                bool parentHasDestination = false;
                // The walk up the parents stops at the marker value -2, which bounds the part of
                // the tree that belongs to this transfer.
                for (; p != null && p.c_V1K != -2L; p = p.Parent) {
                    if (p.DestinationFileInfo != null) {
                        parentHasDestination = true;
                        break;
                    }
                }

                string path;
                // When the source directory lies under the base path, the destination keeps the
                // relative layout. For example, base "/a" and directory "/a/b/c" give "b/c/name"
                // under the destination root.
                if (!parentHasDestination && basePath != null && c_LCM.c_O9K.c_LZK(directoryName, basePath)) {
                    int index = basePath.Length;
                    // Leading separators are skipped so that the remainder is relative; otherwise
                    // CombinePath could treat it as a rooted path and drop the destination root.
                    while (index < directoryName.Length && FileSystemPath.IsSeparator(directoryName[index], c_LCM.c_O9K.DirectorySeparators))
                        index++;

                    string relativeDirectory = directoryName.Substring(index);
                    path = c_LCM.c_QCM.CombinePath(relativeDirectory, item.SourceFileInfo.Name);
                    if ((c_LCM.c_QCM.FileSystemFeatures & ComponentPro.IO.FileSystemFeatures.RequirePathNormalization) != 0)
                        path = c_LCM.c_QCM.NormalizePath(path, c_LCM.c_OCM, false, OptionValue.Auto, OptionValue.Auto);
                    path = c_LCM.c_QCM.CombinePath(c_LCM.c_RCM, path);
                }
                else {
                    // Otherwise the path is built from the item up to the nearest parent that has
                    // a destination. Each parent's name is prepended with the destination's first
                    // separator, and the walk stops at the first resolved parent's full name.
                    StringBuilder sb = new StringBuilder(item.SourceFileInfo.Name);
                    bool foundDestination = false;
                    for (p = item.Parent; p != null && p.c_V1K != -2L; p = p.Parent) {
                        if (p.DestinationFileInfo != null) {
                            sb.Insert(0, p.DestinationFileInfo.FullName + c_LCM.c_OCM[0]);
                            foundDestination = true;
                            break;
                        }
                        sb.Insert(0, p.SourceFileInfo.Name + c_LCM.c_OCM[0]);
                    }
                    path = sb.ToString();
                    if (!foundDestination)
                        path = c_LCM.c_QCM.CombinePath(c_LCM.c_RCM, path);
                }

                // A relative result is made absolute against the destination working directory
                // only when that option is set; a rooted path is used as it is.
                string fullPath = c_LCM.c_QCM.IsPathRooted(path) || !c_LCM.c_S0K ? path : c_LCM.c_QCM.CombinePath(c_LCM.c_T0K, path);
                item.DestinationFileInfo = c_LCM.c_QCM.CreateFileInfo(fullPath, path, item.SourceFileInfo.IsFile);
            }

            internal override void c_UBM(TransferThreadInfo threadInfo) {
                base.c_UBM(threadInfo);
                // Every thread that stops checks whether it was the last one, so that completion
                // is triggered by whichever thread finishes last.
                CompleteIfAllStopped();
            }

            /// <summary>
            /// The flag is checked once outside the lock for speed and again inside it, so that
            /// CompleteTransfer runs exactly once even when several threads stop at the same
            /// moment.
            /// </summary>
            private void CompleteIfAllStopped() {
                if (c_WBM(TransferThreadState.Stopped | TransferThreadState.Idle, null) && !_completed) {
                    lock (_syncRoot) {
                        if (!_completed) {
                            c_J7C(TraceEventType.Verbose, "OnTransferMultiFilesCompleted in SetThreadStopped");
                            _completed = true;
                            CompleteTransfer();
                        }
                    }
                }
            }

            internal override FileSystem c_TCM(FileSystem fileSystem, TransferThreadInfo threadInfo, bool isSource) {
                FileSystem clone;
                if (isSource) {
                    if (threadInfo.c_OY == null) {
                        // With no thread list, or for thread number zero, the caller's own
                        // instance is used; every other thread gets its own clone, so that
                        // connections are never shared across threads.
                        if (c_LCM.c_VPK.Count == 0 || threadInfo.c_BLK == 0) {
                            threadInfo.c_OY = fileSystem;
                        }
                        else {
                            clone = fileSystem.Clone();
                            clone.ThreadId = threadInfo.ThreadId;
                            clone.EnsureFileSystem(fileSystem, c_LCM.c_AGE.SrcConnectionParameters, c_LCM.c_AGE.SrcAuthenticationParameters);
                            if (c_LCM.c_WCM != null) {
                                // A failure to restore the working directory on a clone is
                                // swallowed, and the clone is kept with its default directory;
                                // relative paths then resolve against that default.
                                try {
                                    clone.SetCurrentDirectorySync(c_LCM.c_WCM, null);
                                }
                                catch {
                                }
                            }
                            threadInfo.c_OY = clone;
                        }
                    }
                    return threadInfo.c_OY;
                }

                // The destination side follows the same rule as the source, but it uses the
                // destination connection and authentication parameters and the destination working
                // directory.
                if (threadInfo.c_TUG == null) {
                    if (c_LCM.c_VPK.Count == 0 || threadInfo.c_BLK == 0) {
                        threadInfo.c_TUG = fileSystem;
                    }
                    else {
                        clone = fileSystem.Clone();
                        clone.ThreadId = threadInfo.ThreadId;
                        clone.EnsureFileSystem(fileSystem, c_LCM.c_AGE.DestConnectionParameters, c_LCM.c_AGE.DestAuthenticationParameters);
                        if (c_LCM.c_T0K != null) {
                            try {
                                clone.SetCurrentDirectorySync(c_LCM.c_T0K, null);
                            }
                            catch {
                            }
                        }
                        threadInfo.c_TUG = clone;
                    }
                }
                return threadInfo.c_TUG;
            }

            internal void CompleteTransfer() {
                // Every thread is told to stop before the per-thread clones are disposed, so no
                // worker is still using a file system that is about to be disposed.
                c_LCM.c_VPK.PauseAll(TransferThreadState.Stopping);
                // The loop starts at 1 because the thread at index 0 is never given a clone here;
                // a thread whose source is the shared file system is skipped for the same reason.
                for (int i = 1; i < c_LCM.c_VPK.Count; i++) {
                    TransferThreadInfo threadInfo = c_LCM.c_VPK[i];
                    // A thread that reuses the caller's own file system must not dispose it,
                    // because that instance is still owned and used by the caller after the
                    // transfer.
                    if (threadInfo.Source != c_LCM.c_O9K) {
                        if (threadInfo.c_OY != null)
                            threadInfo.c_OY.Dispose();
                        if (threadInfo.c_TUG != null)
                            threadInfo.c_TUG.Dispose();
                    }
                }

                FileSystem source = c_LCM.c_O9K;
                FileSystem destination = c_LCM.c_QCM;
                source.c_P6K(c_EYK.c_E2B, c_LCM.c_U9K, c_LCM.c_GA);
                // When source and destination are the same instance, ending notification and
                // progress are raised once only, so handlers are not called twice.
                if (source != destination)
                    destination.c_P6K(c_EYK.c_WOA, c_LCM.c_U9K, c_LCM.c_GA);

                c_LCM.c_U9K.Ended = DateTime.Now;
                c_LCM.c_U9K.c_NE(c_LCM.c_AGE.RetainFileList);

                FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(c_LCM.c_GA, TransferState.MultiFileOperationCompleted, c_LCM.c_U9K);
                source.OnProgress(e);
                if (source != destination)
                    destination.OnProgress(e);

                if (CompletedEvent != null) {
                    bool allStopped;
                    do {
                        allStopped = true;
                        for (int i = 0; i < c_LCM.c_VPK.Count; i++) {
                            if (c_LCM.c_VPK[i].State != TransferThreadState.Stopped) {
                                allStopped = false;
                                Thread.Sleep(40);
                                break;
                            }
                        }
                    } while (!allStopped);
                    // Threads are polled every 40 ms until each reports Stopped; only then is the
                    // completion event set, so a waiter never resumes while a worker is still
                    // running.
                    CompletedEvent.Set();
                }
            }
        }
    }
}
