using System;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ComponentPro.Diagnostics;

namespace ComponentPro.Net
{
    /// <summary>
    /// This class tracks one channel's state, its flow-control window in each direction, and its
    /// exit result. Incoming packets are fed to ReceivePacket by the connection.
    /// </summary>
    public class SecureShellChannel : IDisposable
    {
        /// <summary>
        /// 0x20000 is 131072 bytes.
        /// </summary>
        internal const int DefaultWindow = 0x20000;
        /// <summary>
        /// 0x1f800 is 129024 bytes. This is the upper bound on outgoing data per packet.
        /// </summary>
        internal const int MaximumPacketDataSize = 0x1f800;
        private EventHandler<SshExtendedDataReceivedEventArgs> extendedDataReceivedEvent;

        private int terminalHeight;
        private int terminalWidth;
        private bool eofReceived;
        private bool eofSent;
        private Encoding encoding;
        private Queue<SshExtendedDataReceivedEventArgs> extendedDataReceivedEvents;
        private bool closed;
        private SecureShellException errorStatus;
        private SecureShellChannelExitStatus exitStatus;
        private SecureShellChannelExtendedDataMode extendedDataMode;
        /// <summary>
        /// sendSyncRoot guards remoteDataAvailable, closeSyncRoot guards closed and channel sends,
        /// and localWindowSyncRoot guards localDataAvailable together with buffer appends.
        /// </summary>
        private object sendSyncRoot = new object();
        private object receiveSyncRoot = new object();
        private object sendCallSyncRoot = new object();
        private object closeSyncRoot = new object();
        private object localWindowSyncRoot = new object();
        private uint localChannel;
        /// <summary>
        /// This is the number of bytes the peer may still send before it needs a window adjust.
        /// </summary>
        internal int localDataAvailable;
        private SshBuffer localDataBuffer;
        private SecureShellChannelType localDataType;
        private uint remoteChannel;
        private uint remoteDataAvailable;
        private SshRequestResult remoteDataResult;
        private int remotePacketSize;
        private SecureShellConnection session;
        private bool splitPayloadPackets;
        private SecureShellChannelState state;

        internal SecureShellChannel(SecureShellConnection session, uint localChannel, SecureShellChannelType type, int localDataAvailable, Encoding encoding)
        {
            this.session = session;
            this.localChannel = localChannel;
            localDataType = type;
            this.localDataAvailable = localDataAvailable;
            // The initial local window also sets the read buffer's capacity, so the peer can never
            // be granted more than fits.
            localDataBuffer = new SshBuffer(localDataAvailable);
            this.encoding = encoding;
            splitPayloadPackets = (session.Options & SshOptions.DoNotSplitChannelPackets) == 0;
            extendedDataReceivedEvents = new Queue<SshExtendedDataReceivedEventArgs>();
        }

        private void ConsumeLocalWindow()
        {
            int localWindowAdjust = 0;
            lock (localWindowSyncRoot)
            {
                // The window is refilled only when both the remaining credit and the unread bytes
                // fall below a quarter of the initial capacity. This avoids a window-adjust packet
                // for every small read, and it keeps the peer from being granted room while the
                // reader is far behind. With a capacity of 131072 the threshold is 32768.
                if (localDataAvailable < localDataBuffer.InitialCapacity / 4 && localDataBuffer.Length < localDataBuffer.InitialCapacity / 4)
                {
                    // This brings the credit back up to the buffer's capacity. For example, a
                    // capacity of 131072 and 20000 bytes of credit left gives an adjustment of
                    // 111072.
                    localWindowAdjust = localDataBuffer.Capacity - localDataAvailable;
                    localDataAvailable += localWindowAdjust;
                }
            }

            if (localWindowAdjust > 0)
            {
                // The adjust is sent outside localWindowSyncRoot but under closeSyncRoot. A
                // channel that has already been closed therefore never grants more window.
                lock (closeSyncRoot)
                    if (!closed)
                        SendPacket(new SshPacketWindowAdjust(remoteChannel, (uint)localWindowAdjust));
            }
        }

        /// <summary>
        /// Closes the Secure Shell channel.
        /// </summary>
        public void Close()
        {
            Shutdown();
            // Close waits at least 10000 ms for the peer's CLOSE, even when the session timeout is
            // shorter. A timeout or error while waiting is suppressed.
            session.WaitFor<object, object>(ChannelCloseReceived, Math.Max(session.Timeout, 10000), SecureShellConnection.WaitOptions.SuppressErrors, null, null, null);
        }

        internal int DataAvailable(int milliseconds)
        {
            try
            {
                return session.WaitFor<int, object>(DataAvailableOrReceived, milliseconds, SecureShellConnection.WaitOptions.SuppressErrors | SecureShellConnection.WaitOptions.SuppressTimeout, null, 0, -1);
            }
            finally
            {
                // A closed session means the channel is closed too, even if no CLOSE was received.
                if (session.State == SecureShellState.Closed)
                    state = SecureShellChannelState.Closed;
            }
        }

        private bool DataAvailableOrReceived(out int available, object state)
        {
            if (!closed && this.state != SecureShellChannelState.Closed)
            {
                available = localDataBuffer.Length;
            }
            else
            {
                // -1 stands for closed. It is nonzero, so the wait ends instead of timing out.
                available = -1;
            }
            return (available != 0);
        }

        private bool DataWritable(out object result, int bufferLength)
        {
            result = null;
            // A closed channel reports writable so a waiting Send wakes up. The send then fails.
            if (!closed && state != SecureShellChannelState.Closed)
            {
                lock (sendSyncRoot)
                    if (remoteDataAvailable < bufferLength)
                        return false;
            }
            return true;
        }

        private bool ChannelCloseReceived(out object result, object state)
        {
            result = null;
            return (this.state == SecureShellChannelState.Closed);
        }

        private bool DataReadable(out object result, object state)
        {
            result = null;
            if (!closed && this.state != SecureShellChannelState.Closed)
            {
                // The window is refilled while waiting, so a drained buffer does not leave the
                // peer stalled with no credit.
                ConsumeLocalWindow();
                return (localDataBuffer.Length != 0);
            }
            return true;
        }

        private bool DataType(out SshRequestResult result, object state)
        {
            result = remoteDataResult;
            return ((result != SshRequestResult.None) || this.state == SecureShellChannelState.Closed || closed);
        }

        private void EnqueueExtendedDataReceivedEvent(SshExtendedDataReceivedEventArgs e)
        {
            ChannelExtendedDataReceivedEventArgsRaiser c = new ChannelExtendedDataReceivedEventArgsRaiser();
            c.args = e;
            c.Channel = this;
            lock (extendedDataReceivedEvents)
            {
                extendedDataReceivedEvents.Enqueue(c.args);
                // Only the call that finds the queue empty schedules a worker. That worker drains
                // everything queued after it, so handlers run one at a time and in arrival order.
                if (extendedDataReceivedEvents.Count > 1)
                    return;
            }
            // If no pool thread can be queued, the event stays queued and the caller sees the
            // exception.
            if (!ThreadPool.QueueUserWorkItem(new WaitCallback(c.DataReceived)))
            {
                throw new InvalidOperationException("Unable to queue user work item.");
            }
        }

        private T InvokeAndCloseOnError<T, U>(SecureShellConnection.WaitForDelegate<T, U> predicate, U arg)
        {
            try
            {
                return session.InvokeAndWait(predicate, arg);
            }
            finally
            {
                if (session.State == SecureShellState.Closed)
                    state = SecureShellChannelState.Closed;
            }
        }

        /// <summary>
        /// Releases the resources used by the <see cref="SecureShellChannel"/> instance.
        /// </summary>
        public void Dispose()
        {
            Shutdown();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the amount of data that is available for reading from the current <see cref="SecureShellChannel"/>.
        /// </summary>
        /// <returns>The amount of data available for reading.</returns>
        public int GetAvailable()
        {
            int available = PollAvailable(0, SocketSelectMode.SelectRead);
            // DataAvailable reports -1 for a closed channel, and that is shown as 0 here.
            return available < 0 ? 0 : available;
        }

        private int PollAvailable(int microSeconds, SocketSelectMode mode)
        {
            try
            {
                int available = localDataBuffer.Length;
                if (available > 0)
                    return available;
                // Microseconds are converted to milliseconds with truncation. For example, 1500
                // becomes 1, and anything below 1000 becomes 0, which does not wait.
                return DataAvailable(microSeconds / 1000);
            }
            catch (Exception e)
            {
                session.ReportError(e);
                throw;
            }
        }

        internal SshConfirmOpenChannel Open(SshOpenChannel request)
        {
            remoteChannel = request.SenderChannel;
            remoteDataAvailable = request.InitialWindowSize;
            // The peer's maximum packet size is capped at 129024. For example, an offer of 262144
            // becomes 129024.
            remotePacketSize = (int)Math.Min((uint)MaximumPacketDataSize, request.MaxPacketSize);
            state = SecureShellChannelState.Connected;
            return new SshConfirmOpenChannel(remoteChannel, localChannel, (uint)localDataAvailable, (int)remotePacketSize);
        }

        private void OpenError(byte[] buffer, int offset, int count)
        {
            switch (((SshMessages)buffer[offset]))
            {
                case SshMessages.CHANNEL_OPEN_CONFIRMATION:
                    SshConfirmOpenChannel confirmation = new SshConfirmOpenChannel(buffer, offset, count, encoding);
                    remoteChannel = confirmation.SenderChannel;
                    remoteDataAvailable = confirmation.InitialWindowSize;
                    remotePacketSize = Math.Min(MaximumPacketDataSize, confirmation.MaximumPacketSize);
                    state = SecureShellChannelState.Connected;
                    return;

                case SshMessages.CHANNEL_OPEN_FAILURE:
                    SshOpenChannelFailure failed = new SshOpenChannelFailure(buffer, offset, count, encoding);
                    session.CloseChannel(this);
                    state = SecureShellChannelState.Closed;
                    string reasonCode = FormatOpenFailureReasonCode(failed.ReasonCode);
                    string description = failed.Description;
                    if (description.Length > 0)
                    {
                        // The description is capitalised and loses its trailing period so it fits
                        // the message template. For example, "connection refused." becomes
                        // "Connection refused" in "Cannot open channel; connect failed. Connection
                        // refused."
                        description = (description[0].ToString().ToUpper(CultureInfo.InvariantCulture) + description.Substring(1)).TrimEnd('.');
                    }
                    // An open failure is stored rather than thrown, and callers read it through
                    // LastException.
                    errorStatus = new SecureShellException(SecureShellExceptionStatus.OperationFailed, string.Format(CultureInfo.InvariantCulture, "Cannot open channel; {0}. {1}.", reasonCode, description));
                    return;
            }
            // Any message other than a confirmation or failure during opening closes the channel
            // and ends with a protocol error.
            session.CloseChannel(this);
            state = SecureShellChannelState.Closed;
            throw new SecureShellException(SshDisconnectReason.ProtocolError, string.Format(CultureInfo.InvariantCulture, "Unsupported packet {0}.", buffer[offset]));
        }

        internal void ReceivePacket(byte[] buffer, int offset, int count)
        {
            // Before the open completes, only a confirmation or failure is valid. In states other
            // than Connected, only extended data and requests are accepted.
            switch (state)
            {
                case SecureShellChannelState.None:
                    OpenError(buffer, offset, count);
                    return;

                case SecureShellChannelState.Connected:
                    break;

                default:
                    SshMessages message = (SshMessages)buffer[offset];
                    if (message != SshMessages.CHANNEL_EXTENDED_DATA && message != SshMessages.CHANNEL_REQUEST)
                        throw new SecureShellException(SshDisconnectReason.ProtocolError, string.Format(CultureInfo.InvariantCulture, "Unexpected packet {0}.", buffer[offset]));
                    break;
            }

            switch ((SshMessages)buffer[offset])
            {
                case SshMessages.CHANNEL_WINDOW_ADJUST:
                    SshPacketWindowAdjust windowAdjust = new SshPacketWindowAdjust(buffer, offset, count, encoding);
                    lock (sendSyncRoot)
                    {
                        // The credit is a uint, so a sum that wraps comes out smaller than before.
                        // For example, 0xFFFFFF00 plus 0x200 gives 0x100, which is reported as
                        // overflow.
                        uint s = remoteDataAvailable;
                        remoteDataAvailable += windowAdjust.BytesToAdd;
                        if (remoteDataAvailable < s)
                            throw new SecureShellException(SshDisconnectReason.ProtocolError, "Window overflow.");
                    }
                    break;

                case SshMessages.CHANNEL_EOF:
                    lock (closeSyncRoot)
                    {
                        // A peer EOF ends the channel from this side. Our EOF (if not yet sent)
                        // and CLOSE follow at once, and closed blocks any later sends.
                        if (!closed)
                        {
                            closed = true;
                            SendEofIfNotAlready();
                            session.SendPacket(new SshPacketClose(remoteChannel));
                        }
                    }
                    // An empty event with type 0 and length 0 tells IgnoreData listeners that the
                    // stream has ended.
                    if (extendedDataReceivedEvent != null && extendedDataMode == SecureShellChannelExtendedDataMode.IgnoreData)
                    {
                        EnqueueExtendedDataReceivedEvent(new SshExtendedDataReceivedEventArgs(session.SessionID, 0, new byte[0], 0, 0));
                    }
                    break;

                case SshMessages.CHANNEL_CLOSE:
                    lock (closeSyncRoot)
                    {
                        // CLOSE is answered only if this side has not already sent one. Either way
                        // the channel is marked Closed and removed from the session.
                        if (!closed)
                        {
                            closed = true;
                            session.SendPacket(new SshPacketClose(remoteChannel));
                        }
                        state = SecureShellChannelState.Closed;
                        session.CloseChannel(this);
                    }
                    if (extendedDataReceivedEvent != null && extendedDataMode == SecureShellChannelExtendedDataMode.IgnoreData)
                    {
                        EnqueueExtendedDataReceivedEvent(new SshExtendedDataReceivedEventArgs(session.SessionID, 0, new byte[0], 0, 0));
                    }
                    return;

                case SshMessages.CHANNEL_REQUEST:
                    ConfirmChannelRequest(buffer, offset, count);
                    return;

                case SshMessages.CHANNEL_SUCCESS:
                    remoteDataResult = SshRequestResult.Success;
                    return;

                case SshMessages.CHANNEL_FAILURE:
                    remoteDataResult = SshRequestResult.Failure;
                    return;

                case SshMessages.CHANNEL_DATA:
                case SshMessages.CHANNEL_EXTENDED_DATA:
                    bool extendedData = (SshMessages)buffer[offset] == SshMessages.CHANNEL_EXTENDED_DATA;
                    // Data starts after 1 message byte and the 4-byte recipient channel, so offset
                    // 5. Extended data has a 4-byte type code before the 4-byte length.
                    int position = 5;
                    int dataType;
                    if (count < position + (extendedData ? 8 : 4))
                        throw new SecureShellException(SshDisconnectReason.ProtocolError, "Invalid packet length.");
                    if (extendedData)
                    {
                        // Wire integers are big-endian. They are reversed in place, which changes
                        // the caller's buffer at these positions.
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(buffer, offset + position, 4);
                        dataType = BitConverter.ToInt32(buffer, offset + position);
                        position += 4;
                    }
                    else
                    {
                        dataType = 0;
                    }
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(buffer, offset + position, 4);
                    int dataLength = BitConverter.ToInt32(buffer, offset + position);
                    // The declared length must fit in what is left after the length field. A
                    // negative or oversized value ends the connection with a protocol error.
                    if (dataLength < 0 || dataLength > count - position - 4)
                        throw new SecureShellException(SshDisconnectReason.ProtocolError, "Invalid data length.");
                    lock (localWindowSyncRoot)
                    {
                        // Bytes beyond the local window are cut off rather than rejected. This
                        // keeps localDataAvailable from going negative, and the excess is dropped.
                        if (dataLength > localDataAvailable)
                            dataLength = localDataAvailable;
                        localDataAvailable -= dataLength;
                        // After close, the window is still charged but the data is discarded and
                        // no event is raised.
                        if (closed)
                            break;
                        if (!extendedData || extendedDataMode == SecureShellChannelExtendedDataMode.TreatAsNormalData)
                            localDataBuffer.Add(buffer, offset + position + 4, dataLength);
                    }
                    // In IgnoreData mode, ordinary data is also raised through the event with type
                    // 0. It is still placed in the read buffer as well.
                    if ((extendedData || extendedDataMode == SecureShellChannelExtendedDataMode.IgnoreData))
                    {
                        if (extendedDataReceivedEvent != null)
                            EnqueueExtendedDataReceivedEvent(new SshExtendedDataReceivedEventArgs(session.SessionID, dataType, buffer, offset + position + 4, dataLength));
                    }
                    return;

                default:
                    throw new SecureShellException(SshDisconnectReason.ProtocolError, string.Format(CultureInfo.InvariantCulture, "Unsupported packet {0}.", buffer[offset]));
            }
        }

        private void ConfirmChannelRequest(byte[] buffer, int offset, int length)
        {
            SshChannelRequest packet = new SshChannelRequest(buffer, offset, length, encoding);
            switch (packet.Name)
            {
                case "exit-status":
                case "exit-signal":
                    // exit-status and exit-signal are merged into one object, which is created on
                    // the first of them.
                    if (exitStatus == null)
                        exitStatus = new SecureShellChannelExitStatus();
                    packet.AddExitStatus(exitStatus);
                    break;

                // Every other request from the peer is refused with a failure reply, unless the
                // channel is closed.
                default:
                    if (!closed)
                        SendPacket(new SshPacketChannelFailure(remoteChannel));
                    break;
            }
        }

        /// <summary>
        /// Asks the Secure Shell server to set an environment variable to the Secure Shell server environment to be passed to the executable.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method issues an environment passing request to the remote Secure Shell server. The server may require an environment variable be in the allowed list of variables in
        /// order for this method to succeed.
        /// </para>
        /// </remarks>
        /// <exception cref="SecureShellException">An error occurred when passing the requested environment variable.</exception>
        public void PassEnvironmentVariable(string name, string value)
        {
            session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Setting environment variable '{0}'.", name);
            ChannelRequest(new SshChannelRequest(remoteChannel, "env", true, SshTransportStream.StringAsUTF8, name, value));
        }

        /// <summary>
        /// Polls the channel to see whether data can arrive.
        /// </summary>
        /// <param name="microSeconds">The time to wait for data.</param>
        /// <param name="mode">The type of data to wait for.</param>
        /// <returns>
        /// <see langword="true"/> if data can now be read; otherwise <see langword="false"/>.
        /// </returns>
        public bool Poll(int microSeconds, SocketSelectMode mode)
        {
            return PollAvailable(microSeconds, mode) != 0;
        }

        private void ChannelRequest(SshPacket packet)
        {
            try
            {
                // The result is reset before sending, so a reply left over from an earlier request
                // cannot satisfy this wait.
                remoteDataResult = SshRequestResult.None;
                SendPacket(packet);
                switch (InvokeAndCloseOnError<SshRequestResult, object>(DataType, null))
                {
                    // None after the wait means no success or failure arrived in time.
                    case SshRequestResult.None:
                        throw new SecureShellException(SecureShellExceptionStatus.Timeout, "The operation was not completed within the specified time limit.");

                    default:
                        throw new SecureShellException(SecureShellExceptionStatus.OperationFailed, "The request has failed.");

                    case SshRequestResult.Success:
                        return;
                }
            }
            catch (Exception e)
            {
                session.ReportError(e);
                throw;
            }
        }

        private static string FormatOpenFailureReasonCode(uint reasonCode)
        {
            // Codes outside 1 to 4 map to "unknown reason".
            switch (reasonCode)
            {
                case 1:
                    return "administratively prohibited";

                case 2:
                    return "connect failed";

                case 3:
                    return "unknown channel type";

                case 4:
                    return "resource shortage";
            }
            return "unknown reason";
        }

        /// <summary>
        /// Reads the specified amount of data from this channel.
        /// </summary>
        /// <param name="buffer">The buffer to read data to.</param>
        /// <param name="offset">The offset within the buffer to store the data.</param>
        /// <param name="count">The maximum count of the characters to store in the buffer.</param>
        /// <returns>The actual amount of characters read.</returns>
        public int Receive(byte[] buffer, int offset, int count)
        {
            try
            {
                switch (state)
                {
                    case SecureShellChannelState.Connected:
                    case SecureShellChannelState.Closed:
                        // A zero count returns 0 without blocking. Once eofReceived is set, every
                        // read returns 0.
                        if (count == 0)
                            return 0;
                        if (!eofReceived)
                        {
                            lock (receiveSyncRoot)
                            {
                                // Read available bytes.
                                int totalBytesRead = localDataBuffer.Read(buffer, offset, count);
                                offset += totalBytesRead;
                                count -= totalBytesRead;
                                // The call blocks only when nothing was buffered. At most one wait
                                // happens, so a read can return fewer bytes than requested.
                                if (totalBytesRead == 0)
                                {
                                    // Block until at least one more byte is received.
                                    InvokeAndCloseOnError<object, object>(DataReadable, null);
                                    // Read available bytes.
                                    int nextBytesRead = localDataBuffer.Read(buffer, offset, count);
                                    // A read returns 0 and marks end of stream only when the
                                    // channel closed with the buffer empty.
                                    if (nextBytesRead == 0 && state == SecureShellChannelState.Closed)
                                        eofReceived = true;
                                    totalBytesRead += nextBytesRead;
                                    offset += nextBytesRead;
                                    count -= nextBytesRead;
                                }
                                // Reading frees buffer space, so the window may now be reopened
                                // for the peer.
                                ConsumeLocalWindow();
                                return totalBytesRead;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    default:
                        throw new SecureShellException(SecureShellExceptionStatus.OperationFailed, "The channel is not connected.");
                }
            }
            catch (Exception e)
            {
                session.ReportError(e);
                throw;
            }
        }

        /// <summary>
        /// Asks the Secure Shell server to execute a server-side executable.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method issues an executable request to the remote server. The server may require authentication credentials (username and password) to execute the remote executable.
        /// </para>
        /// </remarks>
        /// <exception cref="SecureShellException">An error occurred when executing the requested executable.</exception>
        public void RequestExec(string command)
        {
            session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Executing command '{0}'.", command);
            ChannelRequest(new SshChannelRequest(remoteChannel, "exec", true, session.Encoding, command));
        }

        /// <summary>
        /// Asks the Secure Shell server to give a pseudoterminal.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method issues a pseudoterminal request to the remote Secure Shell server. The server may require authentication credentials (username and password) to complete this request.
        /// </para>
        /// </remarks>
        /// <exception cref="SecureShellException">An error occurred when requesting the pseudoterminal.</exception>
        public void RequestPseudoTerminal()
        {
            RequestPseudoTerminal("vt100", 80, 25);
        }

        /// <summary>
        /// Asks the Secure Shell server to give a pseudoterminal.
        /// </summary>
        /// <param name="terminal">The kind of terminal requested. Example: vt100.</param>
        /// <param name="width">Terminal width in characters (e.g. 80).</param>
        /// <param name="height">Terminal height in rows (e.g. 24).</param>
        /// <remarks>
        /// <para>
        /// This method issues a pseudoterminal request to the remote Secure Shell server. The server may require authentication credentials (username and password) to complete this request.
        /// </para>
        /// </remarks>
        /// <exception cref="SecureShellException">An error occurred when requesting the pseudoterminal.</exception>
        public void RequestPseudoTerminal(string terminal, int width, int height)
        {
            session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Requesting pseudoterminal '{0}' ({1}x{2}).", terminal, width, height);
            // Pixel sizes are derived as 8 per column and 16 per row. For example, 80x25 gives
            // 640x400. The final empty string is the terminal mode list. The stored size changes
            // only after the request succeeds.
            ChannelRequest(new SshChannelRequest(remoteChannel, "pty-req", true, SshTransportStream.StringAsUTF8, terminal, (uint)width, (uint)height, (uint)(width * 8), (uint)(height * 16), ""));
            terminalWidth = width;
            terminalHeight = height;
        }

        /// <summary>
        /// Asks the Secure Shell server to start a shell or a program.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method issues a shell request to the remote Secure Shell server. The server may require authentication credentials (username and password) to start the shell.
        /// </para>
        /// </remarks>
        /// <exception cref="SecureShellException">An error occurred when requesting the shell.</exception>
        public void RequestShell()
        {
            session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Requesting shell.");
            ChannelRequest(new SshChannelRequest(remoteChannel, "shell", true, SshTransportStream.StringAsUTF8));
        }

        /// <summary>
        /// Asks the Secure Shell server to start a predefined subsystem or program path.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method issues a subsystem request to the remote Secure Shell server. The server may require authentication credentials (username and password) to start the subsystem.
        /// </para>
        /// </remarks>
        /// <exception cref="SecureShellException">An error occurred when requesting the subsystem.</exception>
        public void RequestSubsystem(string subsystem)
        {
            session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Requesting subsystem '{0}'.", subsystem);
            ChannelRequest(new SshChannelRequest(remoteChannel, "subsystem", true, SshTransportStream.StringAsUTF8, subsystem));
        }

        /// <summary>
        /// Sends the specified data to the remote host.
        /// </summary>
        /// <param name="buffer">An array of type <see cref="byte"/> that contains the data to be sent.</param>
        /// <param name="offset">The zero-based position in the byte buffer at which to begin sending data.</param>
        /// <param name="count">The number of bytes to be sent.</param>
        /// <returns>The number of bytes sent.</returns>
        public int Send(byte[] buffer, int offset, int count)
        {
            try
            {
                switch (state)
                {
                    case SecureShellChannelState.Connected:
                        lock (sendCallSyncRoot)
                        {
                            // A zero count sends nothing but still reports a lost connection.
                            if (count == 0)
                            {
                                if (!session.IsConnected)
                                    throw new SecureShellException(SecureShellExceptionStatus.OperationFailed, "The channel has been closed.");
                                return 0;
                            }
                            // Send returns only after all bytes have gone out. Each piece is
                            // limited by both the peer's packet size and its remaining window. For
                            // example, 300000 bytes with a packet size of 129024 and enough window
                            // goes out as 129024, 129024 and 41952.
                            int totalBytesSent = count;
                            while(count > 0)
                            {
                                int bytesToSend = Math.Min(count, remotePacketSize);
                                uint dataWindowSize;
                                lock (sendSyncRoot)
                                    dataWindowSize = remoteDataAvailable;
                                // With no window left, the call waits until the peer grants at
                                // least 1 byte or the channel closes.
                                if (dataWindowSize == 0)
                                    InvokeAndCloseOnError<object, int>(DataWritable, 1);
                                lock (sendSyncRoot)
                                    bytesToSend = (int)Math.Min((uint)bytesToSend, remoteDataAvailable);
                                try
                                {
                                    SendPacket(new SshPacketChannelData(remoteChannel, buffer, offset, bytesToSend));
                                }
                                catch (SecureShellException)
                                {
                                    // A session that closed during the send is mirrored into the
                                    // channel state before rethrowing.
                                    if (session.State == SecureShellState.Closed)
                                        state = SecureShellChannelState.Closed;
                                    throw;
                                }
                                // The credit is charged only after the packet was handed to the
                                // session successfully.
                                lock (sendSyncRoot)
                                    remoteDataAvailable -= (uint)bytesToSend;
                                offset += bytesToSend;
                                count -= bytesToSend;
                            }
                            return totalBytesSent;
                        }
                    default:
                        throw new SecureShellException(SecureShellExceptionStatus.OperationFailed, "The channel is not connected.");
                    case SecureShellChannelState.Closed:
                        throw new SecureShellException(SecureShellExceptionStatus.OperationFailed, "The channel has been closed.");
                }
            }
            catch (Exception e)
            {
                session.ReportError(e);
                throw;
            }
        }

        /// <summary>
        /// Requests that the Secure Shell server sends a break of the specified length.
        /// </summary>
        /// <param name="breakLength">The length of the break in milliseconds.</param>
        /// <remarks>
        /// <para>
        /// This method issues a break request to the remote Secure Shell server.
        /// </para>
        /// </remarks>
        /// <exception cref="SecureShellException">An error occurred when tranferring the request.</exception>
        public void SendBreak(int breakLength)
        {
            try
            {
                session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Requesting break ({0}ms).", breakLength);
                // want-reply is false, so the call returns without waiting for the peer.
                SendPacket(new SshChannelRequest(remoteChannel, "break", false, SshTransportStream.StringAsUTF8, (uint)breakLength));
            }
            catch (Exception e)
            {
                session.ReportError(e);
                throw;
            }
        }

        /// <summary>
        /// Sets a flag indicating that no more data will be sent on this channel.
        /// </summary>
        public void SendEof()
        {
            try
            {
                if (!eofSent)
                {
                    session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Sending EOF.");
                    SendEofIfNotAlready();
                }
            }
            catch (Exception e)
            {
                session.ReportError(e);
                throw;
            }
        }

        private void SendEofIfNotAlready()
        {
            // EOF is sent at most once per channel.
            if (eofSent)
                return;

            session.SendPacket(new SshPacketEof(remoteChannel));
            eofSent = true;
        }

        private void SendPacket(SshPacket packet)
        {
            lock (closeSyncRoot)
            {
                // closed is checked under the same lock that sets it, so no packet goes through
                // here after the channel is marked closed.
                if (closed)
                    throw new SecureShellException(SecureShellExceptionStatus.OperationFailed, "The channel has been closed.");
                session.SendPacket(packet);
            }
        }

        /// <summary>
        /// Sends a request to the Secure Shell server to change the width and height of the terminal.
        /// </summary>
        /// <param name="width">The new terminal width in columns, e.g. 80.</param>
        /// <param name="height">The new terminal height in rows, e.g. 24.</param>
        /// <remarks>
        /// <para>
        /// The remote Secure Shell server may disregard this request.
        /// </para>
        /// </remarks>
        public void SetTerminalSize(int width, int height)
        {
            try
            {
                session.Trace(TraceEventType.Debug, TraceCategory.Ssh, "Setting terminal size {0}x{1}.", width, height);
                // want-reply is false, so nothing is awaited. The size is stored as soon as the
                // request has been sent.
                SendPacket(new SshChannelRequest(remoteChannel, "window-change", false, SshTransportStream.StringAsUTF8, (uint)width, (uint)height, (uint)(width * 8), (uint)(height * 16)));
                terminalWidth = width;
                terminalHeight = height;
            }
            catch (Exception e)
            {
                session.ReportError(e);
                throw;
            }
        }

        /// <summary>
        /// Disables sends and receives on this channel.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                bool sendClose;
                bool sendEof;
                // Shutdown is a no-op once the channel state is Closed.
                lock (closeSyncRoot)
                {
                    if (state == SecureShellChannelState.Closed)
                        return;
                    // The flags are captured before being forced to true. The code after the lock
                    // then knows whether EOF and CLOSE still have to go out.
                    sendEof = this.eofSent;
                    sendClose = this.closed;
                    eofReceived = true;
                    eofSent = true;

                    if (session.DoesAllowRequestAfterClose())
                    {
                        lock (closeSyncRoot)
                        {
                            // The peer is granted an extra 16 MiB (16777216 bytes) so it can keep
                            // sending while the close completes. The local credit is raised by the
                            // same amount to stay in step.
                            int adjustment = 16 * 1024 * 1024;
                            lock (localWindowSyncRoot)
                                localDataAvailable += adjustment;
                            SendPacket(new SshPacketWindowAdjust(remoteChannel, (uint)adjustment));
                        }
                    }
                    closed = true;
                }
                // EOF and CLOSE are sent directly through the session because closed is already
                // true here, and the channel's own SendPacket would refuse them.
                if (!sendClose)
                {
                    if (!sendEof)
                        session.SendPacket(new SshPacketEof(remoteChannel));
                    session.SendPacket(new SshPacketClose(remoteChannel));
                }
            }
            catch (Exception e)
            {
                // Errors are only traced, so Dispose and Close never throw from here.
                session.Trace(TraceEventType.Error, TraceCategory.Ssh, e.ToString());
            }
        }

        /// <summary>
        /// Returns the string representation of the channel.
        /// </summary>
        /// <returns>A <see cref="string"/> object containing the string representation of this channel.</returns>
        public override string ToString()
        {
            return localChannel.ToString();
        }

        /// <summary>
        /// Creates a socket object wrapping the current <see cref="SecureShellChannel"/>.
        /// </summary>
        /// <returns>An <see cref="ISocket"/> object.</returns>
        public ISocket ToSocket()
        {
            return new SecureShellSocket(this);
        }

        /// <summary>
        /// Gets the amount of data that is available for reading from the current channel.
        /// </summary>
        public int Available
        {
            get { return localDataBuffer.Length; }
        }

        internal Encoding Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        internal SecureShellException LastException
        {
            get { return errorStatus; }
        }

        /// <summary>
        /// Gets the exit status returned by the remote Secure Shell server, or <see langword="null"/> if none has been received.
        /// </summary>
        public SecureShellChannelExitStatus ExitStatus
        {
            get { return exitStatus; }
        }

        /// <summary>
        /// Gets or sets a value determining how extended data is handled.
        /// </summary>
        public SecureShellChannelExtendedDataMode ExtendedDataMode
        {
            get { return extendedDataMode; }
            set { extendedDataMode = value; }
        }

        internal uint LocalChannel
        {
            get { return localChannel; }
        }

        internal int LocalDataAvailable
        {
            get { return localDataAvailable; }
        }

        internal uint RemoteChannel
        {
            get { return remoteChannel; }
        }

        internal SecureShellConnection Session
        {
            get { return session; }
        }

        internal SecureShellConnection c_R8C
        {
            get { return session; }
        }

        internal int c_OHD(int milliseconds)
        {
            return DataAvailable(milliseconds);
        }

        /// <summary>
        /// Gets state of the channel.
        /// </summary>
        public SecureShellChannelState State
        {
            // A locally closed channel reads as Closed before the peer has confirmed.
            get { return closed ? SecureShellChannelState.Closed : state; }
        }

        /// <summary>
        /// Gets the current terminal height in rows.
        /// </summary>
        public int TerminalHeight
        {
            get { return terminalHeight; }
        }

        /// <summary>
        /// Gets the current terminal width in characters.
        /// </summary>
        public int TerminalWidth
        {
            get { return terminalWidth; }
        }

        /// <summary>
        /// Gets the type of the channel.
        /// </summary>
        public SecureShellChannelType Type
        {
            get { return localDataType; }
        }

        /// <summary>
        /// Occurs when a extended data is received.
        /// </summary>
        public event EventHandler<SshExtendedDataReceivedEventArgs> ExtendedDataReceived
        {
            // The accessors lock the instance, so concurrent subscriptions do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { extendedDataReceivedEvent += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { extendedDataReceivedEvent -= value; }
        }

        private sealed class ChannelExtendedDataReceivedEventArgsRaiser
        {
            public SecureShellChannel Channel;
            public SshExtendedDataReceivedEventArgs args;

            public void DataReceived(object cb)
            {
                EventHandler<SshExtendedDataReceivedEventArgs> evt = Channel.extendedDataReceivedEvent;
                if (evt == null)
                    return;
                // The loop ends only after the queue is found empty under the lock. An event
                // queued after that point sees a count of 1 and schedules a new worker.
                lock (Channel.extendedDataReceivedEvents)
                {
                    if (Channel.extendedDataReceivedEvents.Count == 0)
                        return;
                    args = Channel.extendedDataReceivedEvents.Peek();
                }
                while (true)
                {
                    // A throwing handler is traced and skipped, so the events still queued behind
                    // it are delivered.
                    try
                    {
                        evt(Channel, args);
                    }
                    catch (Exception e)
                    {
                        Channel.session.Trace(TraceEventType.Error, TraceCategory.Ssh, "Error in ExtendedDataReceived error handler: {0}", e);
                    }
                    lock (Channel.extendedDataReceivedEvents)
                    {
                        Channel.extendedDataReceivedEvents.Dequeue();
                        if (Channel.extendedDataReceivedEvents.Count == 0)
                            break;
                        args = Channel.extendedDataReceivedEvents.Peek();
                    }
                }
            }
        }

        private enum SshReadDataResult
        {
            DataExpected = 0,
            RequestReceived = 2,
        }
    }
}
