/*
 * Runs the client side of the SFTP protocol over either an SSH channel or a raw socket: it frames
 * outgoing requests, parses length-prefixed replies, and matches each reply to the request id that
 * produced it. Every public operation takes a fresh id, registers it in pendingRequests, sends the
 * request, and waits in ReadReply, which may read and park replies meant for other ids. Reads
 * issued with a callback stream their data straight into the callback's output stream as the data
 * arrives. One of the two c_HND overloads must run first, because the version reply it stores
 * drives the encoding, the OS guess and how later requests and replies are built.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using ComponentPro.Diagnostics;
using ComponentPro.IO;
using ComponentPro.Net;

internal class SftpSubsystem
{
    /// <summary>
    /// Set by the c_HND overload that takes a channel; when non-null, all reads, writes and polls
    /// go through it instead of socket.
    /// </summary>
    private c_YUW  channel  = null;
    /// <summary>
    /// Passed to every symlink request. It starts from the client config, is forced on for OpenSsh
    /// and ModSftp, and is forced on again when the server advertises posix-rename.
    /// </summary>
    private bool revertSymlinkArguments = false;
    private Encoding encoding;

    /// <summary>
    /// Environment.TickCount of the last successful receive, exposed through c_TCL.
    /// </summary>
    private int lastReplyTimestamp;

    /// <summary>
    /// The version sent in the init message: 4 when EnableSftp4 is set, otherwise 3.
    /// </summary>
    private int  requestedVersion;
    private bool supportsPosixRename = false;
    /// <summary>
    /// Holds received bytes starting at offset 0, with receivedLength of them valid. It may hold
    /// the start of the next message, and EnsureReceived grows it by doubling.
    /// </summary>
    private byte[] receiveBuffer = new byte[32768];
    private int receivedLength = 0;

    /// <summary>
    /// Incremented atomically by NextRequestId; only its low 31 bits become the wire id.
    /// </summary>
    private int lastRequestId = 0;

    private readonly c_K8C writer;

    private SftpServerBrand serverBrand;
    private bool isWsFtp = false;

    private readonly Sftp sftp;

    /// <summary>
    /// Maps request id to one of three things: this subsystem as a placeholder for a request still
    /// awaiting a reply, a c_DZW callback for a streamed read, or a c_QQC reply already read on
    /// behalf of another waiter.
    /// </summary>
    private readonly Hashtable pendingRequests = new Hashtable();
    /// <summary>
    /// Held across the whole check-read-store step in ReadReply, so only one thread reads from the
    /// transport at a time.
    /// </summary>
    private readonly object readLock = new object();
    /// <summary>
    /// Serializes SendMessage, because the shared writer buffer is rebuilt for every message.
    /// </summary>
    private readonly object writeLock = new object();

    private ISocket socket = null;

    private c_GWW serverVersion = null;

    /// <summary>
    /// Milliseconds ReadReply keeps looping for a reply before it throws; c_RMD can change it.
    /// </summary>
    private int replyTimeout = 60000;

    public SftpSubsystem(Sftp client, Encoding textEncoding, SftpServerBrand serverBrand)
    {
      // The brand switch below may override the configured value and the text encoding. WsFtp also
      // sets isWsFtp, which later makes TextFileEncoding ignore assignments.
      this.revertSymlinkArguments = client.Config.RevertSymlinkArguments;
      switch (serverBrand)
      {
        case SftpServerBrand.OpenSsh:
        case SftpServerBrand.ModSftp:
          this.revertSymlinkArguments = true;
          break;
          
        case SftpServerBrand.WsFtp:
          this.isWsFtp = true;
          textEncoding = Encoding.UTF8;
          break;
          
        case SftpServerBrand.JScape:
          textEncoding = Encoding.UTF8;
          break;

        default:
          break;
      }

      this.sftp = client;
      this.encoding = textEncoding;
      this.writer = new c_K8C(textEncoding);
      this.requestedVersion = client.Config.EnableSftp4 ? 4 : 3;
      this.serverBrand = serverBrand;
      this.lastReplyTimestamp = Environment.TickCount;
    }

    #region Open and Close

    /// <summary>
    /// Sends the request built from the handle's c_OMA and checks the reply. With tryOnly, any
    /// exception from sending or waiting is swallowed, but an error status in the reply still
    /// throws from CheckReply.
    /// </summary>
    public void c_WHB(c_A2W handle, bool tryOnly, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_BWW request = new c_BWW(requestId, handle.c_OMA);

      c_QQC reply;
      try
      {
        reply = this.GetReply(request, requestId, null, asyncOperation);
      }
      catch
      {
        if (tryOnly)
        {
          return;
        }
        else
        {
          throw;
        }
      }

      CheckReply(reply, null);
    }

    /// <summary>
    /// Uses the raw socket as the transport and falls back to RemoteServerOs.Unknown when the
    /// server gives no newline hint.
    /// </summary>
    public RemoteServerOs c_HND(ISocket socket, AsyncOperation asyncOperation)
    {
      this.socket = socket;
      return this.Open(RemoteServerOs.Unknown, asyncOperation);
    }

    /// <summary>
    /// Runs the version handshake. It calls ReadMessage directly instead of ReadReply because the
    /// version reply carries no request id (ReadMessage gives it 0) and no pendingRequests entry
    /// exists for it.
    /// </summary>
    private RemoteServerOs Open(RemoteServerOs defaultOs, AsyncOperation asyncOperation)
    {
      c_NWW request = new c_NWW(this.requestedVersion);
      this.SendMessage(request, asyncOperation);

      c_QQC reply;
      this.ReadMessage(out reply, null);
      this.sftp.c_M6E(request.c_AVA, reply, asyncOperation);
      CheckReply(reply, typeof(c_GWW));
      c_GWW versionReply = (c_GWW)reply;

      this.serverVersion = versionReply;
      this.serverVersion.c_PYW = this.serverBrand;
      if (this.serverVersion.c_AB > 3)
      {
        this.encoding = Encoding.UTF8;
      }
      else
      {
        string encodingName = this.serverVersion.c_NYW("charset@sftp.ws");
        if (encodingName != null)
        {
          try
          {
            this.encoding = c_A7.c_J7(encodingName);
          }
          catch
          {
          }
        }
      }

      // Keeps outgoing strings in the same encoding that incoming replies are decoded with.
      this.writer.c_TDD = this.encoding;

      string osDescription = "";
      // The OS is guessed from the newline extension: "\r\n" means Windows, "\n" means Unix, no
      // extension means the caller's default, and any other value means Unknown.
      string newLine = this.serverVersion.c_NYW("newline") ?? this.serverVersion.c_NYW("newline@sftp.ws");
      RemoteServerOs os;
      switch (newLine)
      {
        case "\r\n":
          os = RemoteServerOs.Windows;
          break;
        case "\n":
          os = RemoteServerOs.Unix;
          break;
        case null:
          os = defaultOs;
          break;
        default:
          os = RemoteServerOs.Unknown;
          osDescription = " on an unknown platform";
          break;
      }

      if (this.serverVersion.c_NYW("posix-rename@openssh.com") == "1")
      {
        os = RemoteServerOs.Unix;
        this.supportsPosixRename = true;
        this.revertSymlinkArguments = true;
        osDescription = " - Unix-like Platform";
      }
      else
      {
        switch (os)
        {
          case RemoteServerOs.Unix:
            osDescription = " - Unix-like Platform";
            break;
          case RemoteServerOs.Windows:
            osDescription = " - Windows-like Platform";
            break;
          default:
            break;
        }
      }

      this.sftp.c_J7C(TraceEventType.Information, c_VZ.Info, "Server with SFTP v{0}{1}.",
        new object[] { this.serverVersion.c_AB, osDescription });

      return os;
    }

    /// <summary>
    /// Uses an SSH channel as the transport; defaultOs applies when the server sends no newline
    /// extension.
    /// </summary>
    public RemoteServerOs c_HND(c_YUW channel, RemoteServerOs defaultOs, AsyncOperation asyncOperation)
    {
      this.channel = channel;
      return this.Open(defaultOs, asyncOperation);
    }

    #endregion Open and Close

    #region Standard Subsystem Methods

    public void CreateSymlink(string linkPath, string targetPath, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_DVW request = new c_DVW(requestId, linkPath, targetPath, this.revertSymlinkArguments);
      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);
      CheckReply(reply, null);
    }

    /// <summary>
    /// Collects the reply to a read issued earlier by c_J2W, whose data the callback has already
    /// written out. It returns null when the reply is status 1 (EOF), otherwise the c_YM of the
    /// data reply.
    /// </summary>
    public Nullable<Int32> c_K2W(uint requestId, AsyncOperation asyncOperation)
    {
      c_QQC reply = this.ReadReply(requestId, false, null);
      this.sftp.c_M6E(5, reply, asyncOperation);

      if (reply is c_BYW && ((c_BYW)reply).c_DYW == 1) // EOF
      {
        return null;
      }

      CheckReply(reply, typeof(c_DWW));
      c_DWW dataReply = (c_DWW)reply;
      return dataReply.c_YM;
    }

    /// <summary>
    /// Waits for the reply to a request sent earlier without waiting, such as a c_S2W write, and
    /// throws if it is an error status.
    /// </summary>
    public void c_T2W(uint requestId, AsyncOperation asyncOperation)
    {
      c_QQC reply = this.ReadReply(requestId, false, null);
      this.sftp.c_M6E(6, reply, asyncOperation);
      CheckReply(reply, null);
    }

    /// <summary>
    /// Passes path only to ReadReply, where a name reply uses it. The request's c_AVA and the reply
    /// are then handed to the client's c_M6E.
    /// </summary>
    private c_QQC GetReply(c_QQC request, uint requestId, string path, AsyncOperation asyncOperation)
    {
      this.SendRequest(request, requestId, null, asyncOperation);
      c_QQC reply = this.ReadReply(requestId, false, path);
      this.sftp.c_M6E(request.c_AVA, reply, asyncOperation);
      return reply;
    }

    #endregion Standard Subsystem Methods

    /// <summary>
    /// messageOffset points at the type byte. The 9-byte minimum covers type (1), id (4) and the
    /// data length (4), which are skipped in that order before the payload.
    /// </summary>
    private c_QQC HandleReadData(c_DZW readCallback, byte[] messageData, int messageOffset, int messageLength)
    {
      if (messageLength < 9)
      {
        throw new InvalidOperationException("Not enough data.");
      }

      messageOffset += 5;
      messageLength -= 5;
      int dataLength = (int)ReadUInt32(messageData, messageOffset);
      messageOffset += 4;
      messageLength -= 4;

      // Payloads over 64 KiB, or lengths that turn negative when cast to int, are rejected. A
      // length larger than the bytes actually present is rejected as well.
      if (dataLength <= 1024 * 64 && dataLength >= 0)
      {
        if (dataLength > messageLength)
        {
          throw new InvalidOperationException("Not enough data.");
        }

        try
        {
          c_WYW writeState = readCallback.c_WZ;
          // Once c_BZW is set, the data of later replies for this callback is counted but no
          // longer written.
          if (!writeState.c_BZW)
          {
            Stream dataStream = writeState.c_YYW;
            if (writeState.c_ZYW)
            {
              // Convert bare LF line endings to CRLF.
              int beginOffset = messageOffset;
              for (int byteIndex = 0; byteIndex < dataLength; byteIndex++)
              {
                int bufferOffset = byteIndex + messageOffset;
                byte newByte = messageData[bufferOffset];

                // c_AZW holds the previous byte even across replies, so a CR at the end of one
                // reply and an LF at the start of the next stays a single CRLF. For the bytes
                // "a\nb", "a" is written, then CR LF, and "b" goes out in the final write below.
                if (newByte == 10 && writeState.c_AZW != 13)
                {
                  dataStream.Write(messageData, beginOffset, bufferOffset - beginOffset);
                  dataStream.WriteByte(13);
                  dataStream.WriteByte(10);
                  beginOffset = bufferOffset + 1;
                }

                writeState.c_AZW = messageData[bufferOffset];
              }

              dataStream.Write(messageData, beginOffset, dataLength + messageOffset - beginOffset);
            }
            else
            {
              dataStream.Write(messageData, messageOffset, dataLength);
            }

            // A reply shorter than the length the callback asked for sets c_BZW.
            if (readCallback.c_VE != dataLength)
            {
              writeState.c_BZW = true;
            }
          }
        }
        catch (Exception e)
        {
          // A stream failure is stored on the callback instead of thrown, so the reply is still
          // consumed and the buffer stays aligned with the next message.
          readCallback.c_LB = e;
        }

        return new c_DWW(readCallback.c_AWW, dataLength);
      }
      else
      {
        throw new InvalidOperationException("Data too long.");
      }
    }

    #region SetStat and FSetStat Methods

    public void c_Q5W(c_A2W handle, SftpFileAttributes attributes, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_FWW request = new c_FWW(requestId, handle.c_OMA, attributes, this.serverVersion);

      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);
      CheckReply(reply, null);
    }

    #endregion SetStat and FSetStat Methods

    #region Stat and FStat Methods

    /// <summary>
    /// Returns null for any status reply when throwIfDoesNotExists is false, whatever the status
    /// code. Otherwise it expects an attributes reply and builds an SftpFileInfo with an empty
    /// name.
    /// </summary>
    public SftpFileInfo c_R5W(c_A2W handle, c_JVW flags, bool throwIfDoesNotExists, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_JWW request = new c_JWW(requestId, handle.c_OMA, flags, this.serverVersion.c_AB);

      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);

      if (reply is c_BYW && !throwIfDoesNotExists)
      {
        return null;
      }

      CheckReply(reply, typeof(c_XVW));
      c_XVW statusReply = (c_XVW)reply;
      return new SftpFileInfo(this.sftp, "", statusReply.c_YU);
    }

    #endregion Stat and FStat Methods

    private uint NextRequestId()
    {
      // Masks the id to 31 bits. When the counter passes 0x7FFFFFFF it becomes negative, the mask
      // yields 0, and 0x80000000 is used instead, so no request ever gets 0, the id ReadMessage
      // gives version replies.
      uint requestId = (uint)(Interlocked.Increment(ref this.lastRequestId) & 0x7FFFFFFF);
      if (requestId == 0)
      {
        requestId = 0x80000000;
      }

      return requestId;
    }

    #region Remove Method

    public void c_UE(string path, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_PWW request = new c_PWW(requestId, path);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);
      CheckReply(reply, null);
    }

    #endregion Remove Method

    #region Open Method

    /// <summary>
    /// Returns null only for status 2 (no such file) when throwIfNotFound is false. Any other
    /// status throws in CheckReply, and a handle reply becomes a new c_A2W.
    /// </summary>
    public c_A2W c_EQ(string path, c_WWW mode, bool throwIfNotFound, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_VWW request = new c_VWW(requestId, path, mode, this.serverVersion);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);

      if (reply is c_BYW && (((c_BYW)reply).c_DYW == 2 && !throwIfNotFound)) // No such file
      {
        return null;
      }

      CheckReply(reply, typeof(c_MWW));
      c_MWW handleReply = (c_MWW)reply;
      return new c_A2W(handleReply.c_OKA);
    }

    /// <summary>
    /// Any status reply is returned through status; with throwOnError false, null is returned
    /// instead of throwing, even when the status code is 0.
    /// </summary>
    public c_A2W c_Z1W(string path, bool throwOnError, out c_BYW status, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_AXW request = new c_AXW(requestId, path);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);

      status = reply as c_BYW;

      if ((status != null) && !throwOnError)
      {
        return null;
      }

      CheckReply(reply, typeof(c_MWW));
      c_MWW handleReply = (c_MWW)reply;
      return new c_A2W(handleReply.c_OKA);
    }

    #endregion Open Method

    #region Read Method

    /// <summary>
    /// Reads synchronously and returns the c_P0 of the data reply, or null on EOF. Data for this id
    /// is parsed normally because no callback is registered for it.
    /// </summary>
    public byte[] c_HTC(c_A2W handle, long offset, int length, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_FXW request = new c_FXW(requestId, handle.c_OMA, offset, length);

      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);

      if (reply is c_BYW && ((c_BYW)reply).c_DYW == 1) // EOF
      {
        return null;
      }

      CheckReply(reply, typeof(c_DWW));
      c_DWW dataReply = (c_DWW)reply;
      return dataReply.c_P0;
    }

    #endregion Read Method

    #region ReadDir Methods

    /// <summary>
    /// Returns one batch of entries per call, and null once the server reports EOF. The path is
    /// forwarded so the name reply can be built relative to it.
    /// </summary>
    public SftpFileInfo[] c_L2W(c_A2W handle, string path, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_HXW request = new c_HXW(requestId, handle.c_OMA);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);

      if (reply is c_BYW && ((c_BYW)reply).c_DYW == 1) // EOF
      {
        return null;
      }

      CheckReply(reply, typeof(c_RWW));
      c_RWW namesReply = (c_RWW)reply;
      return namesReply.c_DJB;
    }

    #endregion ReadDir Methods

    #region Fully Qualified Path Methods

    public string c_W2W(string path, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_KXW request = new c_KXW(requestId, path);

      // The link target comes back as the server gives it, not joined to the link's path.
      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);

      CheckReply(reply, typeof(c_RWW));

      c_RWW namesReply = (c_RWW)reply;
      SftpFileInfo[] names = namesReply.c_DJB;
      // Anything other than exactly one entry is treated as an invalid response, even when the
      // reply is otherwise well formed.
      if (names.Length != 1)
      {
        throw new SftpException("A name reply with a single item was expected.", SftpExceptionStatus.InvalidResponse);
      }

      return names[0].FullName;
    }

    /// <summary>
    /// Returns the FullName of the single entry. It returns null on status 2, and also on status 4
    /// when failureIsError is false.
    /// </summary>
    public string c_C2W(string path, bool failureIsError, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_LXW request = new c_LXW(requestId, path);

      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);

      if (reply is c_BYW)
      {
        uint replyStatus = ((c_BYW)reply).c_DYW;
        if ((replyStatus == 2) || (!failureIsError && replyStatus == 4)) // No such file, failure
        {
          return null;
        }
      }

      CheckReply(reply, typeof(c_RWW));

      c_RWW namesReply = (c_RWW)reply;
      SftpFileInfo[] names = namesReply.c_DJB;
      if (names.Length != 1)
      {
        throw new SftpException("A name reply with a single item was expected.", SftpExceptionStatus.InvalidResponse);
      }

      return names[0].FullName;
    }

    #endregion Fully Qualified Path Methods

    /// <summary>
    /// Blocks until at least minimumLength bytes are buffered. The buffer doubles until it is large
    /// enough, for example 32768 to 65536 to 131072 for a need of 70000, and already received bytes
    /// are kept. A receive may bring in more than needed; the extra bytes stay buffered for the
    /// next message.
    /// </summary>
    private void EnsureReceived(int minimumLength)
    {
      if (minimumLength > receiveBuffer.Length)
      {
        int newBufferLength = receiveBuffer.Length;
        while (newBufferLength < minimumLength)
        {
          newBufferLength *= 2;
        }

        byte[] newBuffer = new byte[newBufferLength];
        Array.Copy(receiveBuffer, 0, newBuffer, 0, receivedLength);
        this.receiveBuffer = newBuffer;
      }

      while (this.receivedLength < minimumLength)
      {
        int receivedOctets;
        if (this.channel != null)
        {
          receivedOctets = this.channel.c_PJE(receiveBuffer, receivedLength, receiveBuffer.Length - receivedLength);
        }
        else
        {
          receivedOctets = this.socket.Receive(receiveBuffer, receivedLength, receiveBuffer.Length - receivedLength, SocketFlags.None);
        }

        // A receive of zero bytes means the peer closed the stream, so waiting is abandoned
        // instead of looping forever.
        if (receivedOctets == 0)
        {
          throw new SftpException("The server has closed the connection.", SftpExceptionStatus.ConnectionClosed);
        }

        this.lastReplyTimestamp = Environment.TickCount;
        this.receivedLength += receivedOctets;
      }
    }

    private uint ReadMessage(out c_QQC message, string path)
    {
      // http://www.openssh.com/txt/draft-ietf-secsh-filexfer-00.txt
      // uint32   length
      // byte     type
      // byte[]   data

      uint messageId;
      uint length;
      int messageLength;

      while (true)
      {
        this.EnsureReceived(4);

        length = ReadUInt32(this.receiveBuffer, 0);

        // A valid length counts at least the type byte and the 4-byte id, and the full frame
        // including the 4-byte length prefix may not exceed 2 MiB.
        if (length >= 5)
        {
          messageLength = (int)length + 4;
          if (messageLength <= 2 * 1024 * 1024)
          {
            break;
          }
        }

        // After the handshake a bad length is fatal. Before it, all buffered bytes are dropped and
        // scanning starts again, so data that is not SFTP ahead of the version reply is skipped.
        if (this.serverVersion != null)
        {
          throw new SftpException(String.Format("Message with invalid length {0} was received.", length),
            SftpExceptionStatus.InvalidResponse);
        }

        this.sftp.c_J7C(TraceEventType.Information, c_VZ.Info, "Received invalid SFTP data, ignoring {0} bytes.",
          new object[] { this.receivedLength });
        this.receivedLength = 0;
      }

      this.EnsureReceived(messageLength);

      // The version reply has no request id at offset 5, so it is reported as id 0.
      byte messageType = this.receiveBuffer[4];

      if (messageType != 2) // SSH_MSG_VERSION
      {
        messageId = ReadUInt32(this.receiveBuffer, 5);
      }
      else
      {
        messageId = 0;
      }

      try
      {
        // Data for a read that registered a callback is streamed out by HandleReadData instead of
        // being copied into a c_DWW parsed from the buffer.
        if (messageType == 103) // SSH_FXP_DATA
        {
          c_DZW readCallback;
          lock (this.pendingRequests.SyncRoot)
          {
            readCallback = this.pendingRequests[messageId] as c_DZW;
          }

          if (readCallback != null)
          {
            message = HandleReadData(readCallback, this.receiveBuffer, 4, messageLength - 4);
            return messageId;
          }
        }

        switch (messageType)
        {
          case 2: // SSH_MSG_VERSION
            message = new c_GWW(this.receiveBuffer, 4, messageLength - 4, this.encoding);
            break;
          case 101: // SSH_FXP_STATUS
            message = new c_BYW(this.receiveBuffer, 4, messageLength - 4, this.encoding);
            break;
          case 102: // SSH_FXP_HANDLE
            message = new c_MWW(this.receiveBuffer, 4, messageLength - 4, this.encoding);
            break;
          case 103: // SSH_FXP_DATA
            message = new c_DWW(this.receiveBuffer, 4, messageLength - 4, this.encoding);
            break;
          case 104: // SSH_FXP_NAME
            // Name and attribute replies depend on the negotiated version, so serverVersion must
            // already be set before they arrive.
            message = new c_RWW(this.sftp, path, this.receiveBuffer, 4, messageLength - 4, this.encoding, this.serverVersion.c_AB, this.isWsFtp);
            break;
          case 105: // SSH_FXP_ATTRS
            message = new c_XVW(this.receiveBuffer, 4, messageLength - 4, this.encoding, this.serverVersion.c_AB);
            break;
          default:
            throw new SftpException(String.Format(CultureInfo.InvariantCulture, "Unsupported reply {0} was received.", messageType),
              SftpExceptionStatus.InvalidResponse);
        }
      }
      finally
      {
        this.receivedLength -= messageLength;
        Array.Copy(this.receiveBuffer, messageLength, this.receiveBuffer, 0, receivedLength);
      }

      return messageId;
    }

    /// <summary>
    /// Returns a reply parked earlier by another caller if there is one. Otherwise it reads the
    /// next message, returns it if the id matches, or parks it under its own id for that id's
    /// waiter. In non-blocking mode it returns null when nothing is buffered and the transport has
    /// nothing to read.
    /// </summary>
    private c_QQC ReadReply(uint requestId, bool nonBlocking, string path)
    {
      int waitingStarted = Environment.TickCount;

      while (true)
      {
        c_QQC pendingReply;
        lock (this.readLock)
        {
          lock (this.pendingRequests.SyncRoot)
          {
            pendingReply = this.pendingRequests[requestId] as c_QQC;
            if (pendingReply != null)
            {
              this.pendingRequests.Remove(requestId);
              return pendingReply;
            }
          }

          // The poll happens only when the buffer is empty. With partial data already buffered,
          // ReadMessage runs and may wait for the rest.
          if (nonBlocking && this.receivedLength == 0)
          {
            Boolean pollResult;
            if (this.channel != null)
            {
              pollResult = this.channel.c_UOA.Poll(0, SocketSelectMode.SelectRead);
            }
            else
            {
              pollResult = this.socket.Poll(0, SocketSelectMode.SelectRead);
            }

            if (!pollResult)
            {
              return null;
            }
          }

          uint responseId = this.ReadMessage(out pendingReply, path);

          lock (this.pendingRequests.SyncRoot)
          {
            if (responseId == requestId)
            {
              this.pendingRequests.Remove(requestId);
              return pendingReply;
            }

            object listValue = this.pendingRequests[responseId];
            // Only ids still registered and not yet answered may receive a parked reply. An
            // unregistered id, or a second reply for the same id, is an invalid response.
            if (listValue == null || listValue is c_QQC)
            {
              throw new SftpException("Reply for an unknown request was received.", SftpExceptionStatus.InvalidResponse);
            }

            this.pendingRequests[responseId] = pendingReply;
          }
        }

        if (nonBlocking)
        {
          break;
        }

        // The elapsed time is checked only after each message has been handled, so a single
        // blocking read is not cut short by this limit.
        if (Environment.TickCount - waitingStarted > this.replyTimeout)
        {
          throw new SftpException("Timeout exceeded.", SftpExceptionStatus.InvalidResponse);
        }
      }

      return null;
    }

    public void c_B2W(string path, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_OXW request = new c_OXW(requestId, path, this.serverVersion);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);
      CheckReply(reply, null);
    }

    #region Rename Method

    /// <summary>
    /// The posix-rename request is used only when the caller asks for it and the server advertised
    /// the extension; otherwise a standard rename is sent.
    /// </summary>
    public void c_UMM(string oldName, string newName, bool tryPosix, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();

      c_QQC request;
      if (tryPosix && this.supportsPosixRename)
      {
        request = new c_CXW(requestId, oldName, newName);
      }
      else
      {
        request = new c_QXW(requestId, oldName, newName);
      }

      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);
      CheckReply(reply, null);
    }

    /// <summary>
    /// Always sends the standard rename request.
    /// </summary>
    public void c_V2W(string oldName, string newName, AsyncOperation asyncOperation)
    {
      this.c_UMM(oldName, newName, false, asyncOperation);
    }

    #endregion Rename Method

    #region RmDir Methods

    public void c_U2W(string path, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_SXW request = new c_SXW(requestId, path);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);
      CheckReply(reply, null);
    }

    #endregion RmDir Methods

    /// <summary>
    /// The id is registered before sending, so a reply that arrives on another thread's read is
    /// parked instead of being rejected as unknown. If the send fails, the entry is removed again.
    /// </summary>
    private void SendRequest(c_QQC request, uint requestId, c_DZW readCallback, AsyncOperation asyncOperation)
    {
      lock (this.pendingRequests.SyncRoot)
      {
        object pendingValue = readCallback != null ? (object)readCallback : this;
        this.pendingRequests.Add(requestId, pendingValue);
      }

      try
      {
        this.SendMessage(request, asyncOperation);
      }
      catch
      {
        lock (this.pendingRequests.SyncRoot)
        {
          this.pendingRequests.Remove(requestId);
        }

        throw;
      }
    }

    /// <summary>
    /// Four zero bytes reserve room for the length, which is patched in big-endian after
    /// serialization and does not count itself. A 9-byte body gets the prefix 00 00 00 09, and 13
    /// bytes are sent.
    /// </summary>
    private void SendMessage(c_QQC message, AsyncOperation asyncOperation)
    {
      lock (this.writeLock)
      {
        writer.SetLength(0L);

        writer.WriteByte(0);
        writer.WriteByte(0);
        writer.WriteByte(0);
        writer.WriteByte(0);

        message.c_CHA(writer);
        byte[] messageBytes = writer.GetBuffer();
        int messageLength = (int)(writer.Length - 4L);

        messageBytes[0] = (byte)((messageLength) >> 24 & 0xFF);
        messageBytes[1] = (byte)((messageLength) >> 16 & 0xFF);
        messageBytes[2] = (byte)((messageLength) >> 8 & 0xFF);
        messageBytes[3] = (byte)((messageLength) & 0xFF);

        if (this.channel != null)
        {
          this.channel.c_WPD(messageBytes, 0, messageLength + 4);
        }
        else
        {
          this.socket.Send(messageBytes, 0, messageLength + 4, SocketFlags.None);
        }

        writer.SetLength(0L);
      }

      // The client's c_L6E is called after the write lock is released.
      this.sftp.c_L6E(message, asyncOperation);
    }

    public void c_X2W(string path, SftpFileAttributes attributes, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_UXW request = new c_UXW(requestId, path, attributes, this.serverVersion);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);
      CheckReply(reply, null);
    }

    #region Keep-alive Method

    /// <summary>
    /// Sends a request for "." without waiting. The caller later polls c_E2W with the returned id
    /// so the reply is consumed.
    /// </summary>
    public uint c_F2W()
    {
      uint requestId = this.NextRequestId();
      c_LXW request = new c_LXW(requestId, ".");

      this.SendRequest(request, requestId, null, null);

      return requestId;
    }

    #endregion Keep-alive Method

    #region Read and Write Requests

    /// <summary>
    /// The callback learns its id before sending, and HandleReadData later uses that id to label
    /// the data reply it produces. The reply is collected with c_K2W.
    /// </summary>
    public void c_J2W(c_A2W handle, long offset, int length, c_DZW readCallback, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      readCallback.c_AWW = requestId;

      c_FXW request = new c_FXW(requestId, handle.c_OMA, offset, length);
      this.SendRequest(request, requestId, readCallback, asyncOperation);
    }

    /// <summary>
    /// Sends a write without waiting; the returned id is passed to c_T2W to check the result.
    /// </summary>
    public uint c_S2W(c_A2W handle, long offset, byte[] buffer, int bufferOffset, int count, AsyncOperation asyncOperation)
    {
      uint requestId = NextRequestId();
      c_QYW request = new c_QYW(requestId, handle.c_OMA, offset, buffer, bufferOffset, count);
      this.SendRequest(request, requestId, null, asyncOperation);

      return requestId;
    }

    #endregion Read and Write Requests

    /// <summary>
    /// Returns null instead of throwing when the status reply matches a condition the caller
    /// allows. Status 2, status 10, or status 4 whose c_M1D contains "not found" are governed by
    /// throwIfNotFound, and status 3 by throwIfAccessDenied. The file info is named fullName when
    /// that is given, otherwise path.
    /// </summary>
    public SftpFileInfo c_F9H(string path, bool resolveLinks, bool throwIfNotFound, bool throwIfAccessDenied, c_JVW flags, out c_BYW status, RemoteServerOs serverOs, string fullName, AsyncOperation asyncOperation)
    {
      uint requestId = NextRequestId();
      c_WXW request = new c_WXW(requestId, path, resolveLinks, flags, this.serverVersion.c_AB);

      c_QQC reply = this.GetReply(request, requestId, path, asyncOperation);

      status = reply as c_BYW;
      if (status != null)
      {
        if ((((status.c_DYW == 2)) && (!throwIfNotFound)) ||
          (status.c_DYW == 10 && !throwIfNotFound) ||
            (status.c_DYW == 3 && !throwIfAccessDenied) ||
          (status.c_DYW == 4 && !throwIfNotFound && status.c_M1D.IndexOf("not found", StringComparison.Ordinal) != -1))
        {
          return null;
        }
      }

      CheckReply(reply, typeof(c_XVW));
      c_XVW statusReply = (c_XVW)reply;
      return new SftpFileInfo(sftp, fullName ?? path, statusReply.c_YU);
    }

    #region Common Methods

    /// <summary>
    /// An exact type match passes. A non-zero status always throws with that status. A zero status
    /// passes only when no type is expected, so CheckReply(handleReply, null) throws, while
    /// CheckReply(okStatus, null) returns normally.
    /// </summary>
    private static void CheckReply(c_QQC message, Type expectedType)
    {
      if (message.GetType() == expectedType)
      {
        return;
      }

      c_BYW statusReply = message as c_BYW;
      if (statusReply == null)
      {
        string format = "Unexpected reply {0} was received.";
        throw new SftpException(String.Format(CultureInfo.InvariantCulture, format, message.GetType().Name),
          SftpExceptionStatus.InvalidResponse);
      }
      else
      {
        if (statusReply.c_DYW != 0)
        {
          throw new SftpException(statusReply);
        }

        if (expectedType != null)
        {
          string format = "Unexpected reply {0} was received.";
          throw new SftpException(String.Format(CultureInfo.InvariantCulture, format, message.GetType().Name),
            SftpExceptionStatus.InvalidResponse);
        }
      }
    }

    /// <summary>
    /// Big-endian decode; the bytes 00 00 01 02 give 258.
    /// </summary>
    public static uint ReadUInt32(byte[] buffer, int offset)
    {
      return ((uint)buffer[offset + 0] << 24) +
             ((uint)buffer[offset + 1] << 16) +
             ((uint)buffer[offset + 2] << 8) +
             ((uint)buffer[offset + 3] << 0);
    }

    /// <summary>
    /// Non-blocking: returns false when no reply is available yet. Otherwise it consumes the reply
    /// for requestId, reports it to c_M6E as type 16 without checking its status, and returns true.
    /// </summary>
    public bool c_E2W(uint requestId)
    {
      c_QQC reply = this.ReadReply(requestId, true, null);
      if (reply == null)
      {
        return false;
      }

      this.sftp.c_M6E(16, reply, null);
      return true;
    }

    /// <summary>
    /// Synchronous write: the same request as c_S2W, except that it waits for the status before
    /// returning.
    /// </summary>
    public void c_CHA(c_A2W handle, long offset, byte[] buffer, int bufferOffset, int count, AsyncOperation asyncOperation)
    {
      uint requestId = this.NextRequestId();
      c_QQC request = new c_QYW(requestId, handle.c_OMA, offset, buffer, bufferOffset, count);

      c_QQC reply = this.GetReply(request, requestId, null, asyncOperation);
      CheckReply(reply, null);
    }

    #endregion Common Methods

    /// <summary>
    /// Ignored for WsFtp, which stays on UTF-8. Otherwise it changes decoding of replies and
    /// encoding of requests together.
    /// </summary>
    public Encoding TextFileEncoding
    {
      set
      {
        if (this.isWsFtp)
        {
          return;
        }

        this.encoding = value;
        this.writer.c_TDD = value;
      }
    }

    /// <summary>
    /// Environment.TickCount of the last received bytes, so elapsed idle time is TickCount minus
    /// this value.
    /// </summary>
    public int c_TCL
    {
      get
      {
        return this.lastReplyTimestamp;
      }
    }

    public int c_RMD
    {
      set
      {
        this.replyTimeout = value;
      }
    }

    /// <summary>
    /// Reads the stored version reply, so it is usable only after one of the c_HND overloads has
    /// finished.
    /// </summary>
    public int ProtocolVersion
    {
      get
      {
        return this.serverVersion.c_AB;
      }
    }
}
