// Scp names the SCP commands by the message types they stand for.
global using ScpMessageType = ScpCommand;

using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using ComponentPro.Diagnostics;
using ComponentPro.IO;
using ComponentPro.Net;

/// <summary>
/// The side the remote scp takes: To receives files (scp -t), From sends them (scp -f).
/// </summary>
internal enum ScpDirection
{
    /// <summary>
    /// To makes the remote side receive files and From makes it send them; the enum's summary gives
    /// the matching scp switches.
    /// </summary>
    To,
    From
}

/// <summary>
/// Each value is the raw first byte of an SCP line or status reply. ReadResponse casts that byte
/// straight to ScpCommand, so values must match the wire. 0, 1 and 2 are single-byte status codes,
/// and the others are the byte that starts a text line. The aliases share values with the names
/// above them.
/// </summary>
internal enum ScpCommand
{
    CreateFile = 67,
    CreateDirectory = 68,
    FinishDirectory = 69,
    SetTime = 84,
    SetWarning = 1,
    SetFatalError = 2,
    SetSuccess = 0,
    Ok = SetSuccess,
    Directory = CreateDirectory,
    EndDirectory = FinishDirectory,
    File = CreateFile,
};

/// <summary>
/// An immutable SCP message. Each constructor accepts only certain commands, so fields that do not
/// apply to a message keep their default values: null strings and zero numbers.
/// </summary>
internal class ScpMessage
{
    private readonly ScpCommand _command;
    private readonly string _fileName;
    private readonly string _mode;
    private readonly string _message;
    private readonly long _modificationTime;
    private readonly long _accessTime;
    private readonly long _length;

    /// <summary>
    /// Only the bare messages with no arguments are allowed here: the success status byte and the
    /// end-of-directory line. Any other command throws ArgumentException.
    /// </summary>
    public ScpMessage(ScpCommand command)
    {
        switch (command)
        {
            case ScpCommand.SetSuccess:
            case ScpCommand.FinishDirectory:
                break;

            default:
                throw new ArgumentException("Expected value is ScpCommand.SetSuccess or ScpCommand.FinishDirectory", "command");
        }

        this._command = command;
    }

    /// <summary>
    /// Warning and fatal-error statuses carry a text, which must not be null.
    /// </summary>
    public ScpMessage(ScpCommand command, string message)
    {
        if (command != ScpCommand.SetWarning && command != ScpCommand.SetFatalError)
            throw new ArgumentException("Expected value is ScpCommand.SetWarning or ScpCommand.SetFatalError", "command");

        if (message == null) throw new ArgumentNullException("message");

        this._command = command;
        this._message = message;
    }

    /// <summary>
    /// Both times are seconds since the Unix epoch. AccessTime and ModificationTime turn them back
    /// into UTC DateTime values.
    /// </summary>
    public ScpMessage(ScpCommand command, long modificationTime, long accessTime)
    {
        if (command != ScpCommand.SetTime)
            throw new ArgumentException("Expected value is ScpCommand.SetTime", "command");

        this._command = command;
        this._modificationTime = modificationTime;
        this._accessTime = accessTime;
    }

    /// <summary>
    /// Used both for messages built for sending and for C and D lines parsed by ReadResponse. The
    /// length is stored even for directories, although ToString writes "0" for them.
    /// </summary>
    public ScpMessage(ScpCommand command, string mode, long length, string fileName)
    {
        if (command != ScpCommand.CreateFile && command != ScpCommand.CreateDirectory)
            throw new ArgumentException("Expected value is ScpCommand.CreateFile or ScpCommand.CreateDirectory", "command");

        if (mode == null) throw new ArgumentNullException("mode");
        if (fileName == null) throw new ArgumentNullException("filename");

        this._command = command;
        this._mode = mode;
        this._length = length;
        this._fileName = fileName;
    }

    /// <summary>
    /// Appends the newline that ends every SCP text line, so a file message with mode "0644",
    /// length 5 and name "a.txt" becomes the bytes of "C0644 5 a.txt\n" in the given encoding.
    /// </summary>
    public byte[] GetBytes(System.Text.Encoding encoding)
    {
        string output = ToString() + "\n";
        return encoding.GetBytes(output);
    }

    public ScpCommand Command
    {
        get { return _command; }
    }

    public long Length
    {
        get { return _length; }
    }

    public string FileName
    {
        get { return _fileName; }
    }

    /// <summary>
    /// Counts seconds forward from the Unix epoch in UTC, so 60 gives one minute past the epoch.
    /// </summary>
    private static DateTime FromUnixTime(long seconds)
    {
        DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return result.AddSeconds(seconds);
    }

    public DateTime AccessTime
    {
        get { return FromUnixTime(_accessTime); }
    }

    public DateTime ModificationTime
    {
        get { return FromUnixTime(_modificationTime); }
    }

    public string Message
    {
        get { return _message; }
    }

    /// <summary>
    /// Status commands fall to the default "X"; SendResponse writes them as a single raw byte and never
    /// uses this text.
    /// </summary>
    public override string ToString()
    {
        switch (_command)
        {
            default:
                return "X";

            case ScpCommand.CreateFile:
                // Mode, length and name are separated by single spaces, in the same order
                // ReadResponse parses them back.
                return String.Format("C{0} {1} {2}", _mode, _length, _fileName);

            case ScpCommand.CreateDirectory:
                // A directory line always sends 0 as its length, whatever _length holds.
                return "D" + _mode + " 0 " + _fileName;

            case ScpCommand.FinishDirectory:
                return "E";

            case ScpCommand.SetTime:
                // E.g. "T1000 0 1000 0": each time is followed by a zero microseconds field.
                return "T" + _modificationTime + " 0 " + _accessTime + " 0";
        }
    }

    /// <summary>
    /// Builds a readable name for a command byte. For example, 0 gives "OK" and 67 gives "C"
    /// because it is printable (33 to 126). A value of 1 gives "(01)" in two-digit hex.
    /// </summary>
    public static string FormatCommand(ScpCommand command)
    {
        if ((byte)command == 0)
            return "OK";
        else if ((byte)command > 32 && (byte)command < 127)
            return ((char)(byte)command).ToString();
        else
            return string.Format(
                CultureInfo.InvariantCulture, "({0:X2})", (int)(byte)command);
    }

    public string Mode
    {
        get { return _mode; }
    }
};

/// <summary>
/// Runs the SCP exchange over one SecureShellChannel. _buffer holds bytes that ReadUntil read past
/// a line's delimiter, and Read returns those bytes before it asks the channel for more. Close
/// shuts the channel down.
/// </summary>
internal class ScpChannel
{
    private const int BufferSize = 2048;
    private readonly SecureShellChannel _channel;
    private AsyncOperation _asyncOperation;
    private readonly byte[] _buffer;
    /// <summary>
    /// The valid bytes always sit at the start of _buffer, from index 0 to _bufferLength - 1.
    /// Consumers shift the rest down after taking bytes.
    /// </summary>
    private int _bufferLength;
    private readonly Scp _scp;

    public ScpChannel(Scp scp, SecureShellChannel channel, AsyncOperation asyncOperation)
    {
        _scp = scp;
        _channel = channel;
        _asyncOperation = asyncOperation;
        _buffer = new byte[BufferSize];
    }

    public void Close()
    {
        _channel.Shutdown();
    }

    // Sends one command
    public void SendCommand(ScpMessage message)
    {
        SendResponse(message, false);
    }

    /// <summary>
    /// Call this after a C line has been read. It copies exactly message.Length bytes into stream,
    /// then expects a success status byte from the remote, and then answers with its own success
    /// byte.
    /// </summary>
    internal long ReceiveFile(AsyncOperation asyncOperation, ref string targetPath, ScpMessage message, Stream stream, ProgressFileItem item)
    {
        long total = 0;
        byte[] buffer = new byte[16384];

        int readCount = 0;
        ((ScpFileInfo)item.SourceFileInfo).c_JSB = message.Length;
        for (; ; )
        {
            // The progress event is raised before the check on remaining, so a last event reports
            // the full total after the final chunk.
            long remaining = message.Length - total;

            // Raise receiving event
            FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(
                asyncOperation, TransferState.Copying, total, readCount, item);
            FileSystemProgressEventArgs.RaiseEvent(e);

            // On cancellation it returns the partial count without reading the remote status or
            // sending OK.
            if (item.CheckForCancellation())
                return total;

            if (remaining == 0)
                break;

            // Not more than the size of buffer or the number of bytes left for downloading
            readCount = (int)Math.Min(remaining, (long)buffer.Length);

            // Read may return fewer bytes than asked, for example only what was buffered, so the
            // loop simply continues until remaining reaches 0.
            readCount = Read(buffer, 0, readCount);
            // A zero-byte read means the channel has no more data, which is treated here as the
            // server closing the connection.
            if (readCount == 0)
            {
                _scp.c_J7C(TraceEventType.Debug, c_VZ.Info, "Connection has been closed.", new object[0]);
                throw new ScpException("The server has closed the connection.", ScpExceptionStatus.ConnectionClosed);
            }

            _scp.c_J7C(
                TraceEventType.Verbose, c_VZ.Response, " {0} bytes", new object[] { readCount });

            total += readCount;
            stream.Write(buffer, 0, readCount);
        }

        // After the data, the remote sends one status byte. A warning or fatal status throws
        // inside ReadResponse.
        ScpMessage response = ReadResponse();
        if (response.Command != ScpCommand.SetSuccess)
        {
            throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
        }

        // Send OK
        SendCommand(new ScpMessage(ScpCommand.SetSuccess));

        return total;
    }

    // Returns buffered data first, then reads from the channel
    private int Read(byte[] buffer, int offset, int count)
    {
        // Calls into _scp before touching any data.
        _scp.c_FZW();

        // Buffered bytes are returned on their own and are never joined with a channel read. With
        // 10 bytes buffered and count 16384, this call returns 10 and the next call reads from the
        // channel.
        int readCount = Math.Min(_bufferLength, count);
        if (readCount > 0)
        {
            Array.Copy(_buffer, 0, buffer, offset, readCount);
            // Shrinks the count first, so the shift below moves only the bytes that are left.
            _bufferLength -= readCount;

            // Remove used so far bytes from the buffer
            Array.Copy(_buffer, readCount, _buffer, 0, _bufferLength);

            return readCount;
        }

        return _channel.Receive(buffer, offset, count);
    }

    internal ScpMessage ReadResponse()
    {
        return ReadResponse(false);
    }

    /// <summary>
    /// Reads one byte as the command and then parses the rest of the line according to it. When
    /// allowClosed is true, a closed stream yields null instead of an exception.
    /// </summary>
    internal ScpMessage ReadResponse(bool allowClosed)
    {
        // Receive command
        byte[] data = new byte[1];
        if (Read(data, 0, 1) == 0)
        {
            _scp.c_J7C(TraceEventType.Debug, c_VZ.Info, "Connection has been closed.", new object[0]);

            if (allowClosed)
                return null;
            else
                throw new ScpException("The server has closed the connection.", ScpExceptionStatus.ConnectionClosed);
        }

        // Any byte value is accepted by this cast, and unknown values reach the default branch.
        ScpCommand res = (ScpCommand)data[0];
        _scp.c_DWM();

        switch (res)
        {
            case ScpCommand.SetSuccess:
                _scp.c_J7C(
                    TraceEventType.Information, c_VZ.Response, "{0}",
                    new object[] { ScpMessage.FormatCommand(res) });

                return new ScpMessage(res);

            // Both warning and fatal statuses throw ScpException with the remote text and
            // ProtocolError, so callers never get these messages back.
            case ScpCommand.SetWarning:
            case ScpCommand.SetFatalError:
                {
                    string message = ReadUntil('\n');

                    _scp.c_J7C(
                        TraceEventType.Information, c_VZ.Response, "{0}{1}",
                        new object[] { ScpMessage.FormatCommand(res), message });

                    throw new ScpException(message, ScpExceptionStatus.ProtocolError);
                }

            case ScpCommand.CreateFile:
            case ScpCommand.CreateDirectory:
                {
                    // For the line "C0644 5 a.txt\n" the first byte has already been read, so this
                    // gives "0644", then "5", and then "a.txt" up to the newline.
                    string accessRights = ReadUntil(' ');
                    String lengthString = ReadUntil(' ');
                    long length;
                    // A length that is not a valid number throws InvalidResponse.
                    if (!Int64.TryParse(lengthString, out length))
                    {
                        throw new ScpException("Unparsable server response.", ScpExceptionStatus.InvalidResponse);
                    }
                    string filename = ReadUntil('\n');

                    ScpMessage output =
                        new ScpMessage(res, accessRights, length, filename);

                    _scp.c_J7C(
                        TraceEventType.Information, c_VZ.Response, "{0}", new object[] { output });
                    return output;
                }

            // The end-of-directory line carries nothing useful, so the rest of the line is read
            // and thrown away.
            case ScpCommand.FinishDirectory:
                // Read end of line
                ReadUntil('\n');

                _scp.c_J7C(
                    TraceEventType.Information, c_VZ.Response, "{0}",
                    new object[] { ScpMessage.FormatCommand(res) });

                return new ScpMessage(res);

            // For "T1000 0 1000 0\n" this gives seconds1 "1000", skips the microseconds "0", gives
            // seconds2 "1000", and then discards the last field up to the newline.
            case ScpCommand.SetTime:
                string seconds1 = ReadUntil(' ');
                ReadUntil(' ');
                string seconds2 = ReadUntil(' ');
                ReadUntil('\n');

                long e2;
                if (!Int64.TryParse(seconds1, out e2))
                {
                    throw new ScpException("Unparsable server response.", ScpExceptionStatus.InvalidResponse);
                }
                long d2;
                if (!Int64.TryParse(seconds2, out d2))
                {
                    throw new ScpException("Unparsable server response.", ScpExceptionStatus.InvalidResponse);
                }
                ScpMessage result = new ScpMessage(res, e2, d2);

                _scp.c_J7C(TraceEventType.Information, c_VZ.Response, "{0}", new object[] { result });
                return result;

            // An unknown byte throws InvalidOperationException rather than ScpException.
            default: // Invalid command
                _scp.c_J7C(
                    TraceEventType.Information, c_VZ.Response, "{0}",
                    new object[] { ScpMessage.FormatCommand(res) });

                throw new InvalidOperationException("Invalid command.");
        }
    }

    /// <summary>
    /// Returns the text before the delimiter, decoded with _scp.Encoding, and removes the delimiter
    /// itself. Bytes after the delimiter stay in _buffer for later calls to Read and ReadUntil.
    /// </summary>
    private string ReadUntil(char delimiter)
    {
        int start = 0;
        int i;
        // Read from the buffer if there are chars
        for (; ; )
        {
            // Find delimiter
            for (i = start; i < _bufferLength && _buffer[i] != delimiter; i++)
            {
            }

            // The delimiter was found within the valid bytes.
            if (i < _bufferLength)
                break;

            // After refilling, the search resumes at the new bytes, so earlier bytes are not
            // scanned again.
            start = _bufferLength;
            int bytesAvailable = _buffer.Length - _bufferLength;
            // A line with no delimiter that fills all 2048 bytes cannot be parsed, so it throws
            // InvalidResponse.
            if (bytesAvailable == 0) // Buffer exhausted
                throw new ScpException("Unparsable server response.", ScpExceptionStatus.InvalidResponse);

            int bytesRead = _channel.Receive(_buffer, _bufferLength, bytesAvailable);
            if (bytesRead == 0)
                throw new ScpException("The server has closed the connection.", ScpExceptionStatus.ConnectionClosed);

            _bufferLength += bytesRead;
        }

        // Example: the buffer holds "0644 5 a\n" (9 bytes) and the delimiter is a space. The
        // delimiter is found at i=4, so this returns "0644"; i becomes 5, _bufferLength becomes 4,
        // and "5 a\n" is shifted to the front.
        string output = _scp.Encoding.GetString(_buffer, 0, i);
        i++;

        // Remove used
        _bufferLength -= i;
        Array.Copy(_buffer, i, _buffer, 0, _bufferLength);

        return output;
    }

    // Sends data to SCP
    private void Write(byte[] buffer, int offset, int count)
    {
        _channel.Send(buffer, offset, count);
    }

    // Sends one command
    public void SendResponse(ScpMessage message, bool flush)
    {
        // Calls into _scp before writing, just as Read does before reading.
        _scp.c_FZW();
        try
        {
            switch (message.Command)
            {
                // Status messages go out as a single raw byte with no newline.
                case ScpCommand.SetSuccess:
                case ScpCommand.SetWarning:
                case ScpCommand.SetFatalError:
                    {
                        Write(new byte[] { (byte)message.Command }, 0, 1);

                        _scp.c_J7C(
                            TraceEventType.Information, c_VZ.Command,
                            ScpMessage.FormatCommand(message.Command), new object[0]);
                        break;
                    }
                // Text commands go out as a full line built by GetBytes in _scp.Encoding.
                case ScpCommand.CreateFile:
                case ScpCommand.CreateDirectory:
                case ScpCommand.FinishDirectory:
                case ScpCommand.SetTime:
                    byte[] output = message.GetBytes(_scp.Encoding);
                    Write(output, 0, output.Length);

                    _scp.c_J7C(TraceEventType.Information, c_VZ.Command, message.ToString(), new object[0]);
                    break;

                default:
                    throw new InvalidOperationException("Invalid command.");
            }
        }
        catch (SecureShellException)
        {
            // When channel is closed remotely, any data waiting
            // are lost and we will receive socket error.
            // Try to read the data first.
            if (_channel.State != SecureShellChannelState.Closed ||
                _channel.Available <= 0)
                throw;
        }
    }

    /// <summary>
    /// Announces the file with mode 0644 and item.Length and waits for OK. It then streams the
    /// bytes, sends a success byte to mark the end of the data, and waits for a final OK. A warning
    /// or fatal reply throws inside ReadResponse.
    /// </summary>
    internal long SendFile(AsyncOperation asyncOperation, string fileName, string targetPath, Stream stream, ProgressFileItem item)
    {
        long total = 0;
        byte[] buffer = new byte[8192];

        SendCommand(new ScpMessage(ScpCommand.CreateFile, "0644", item.Length, fileName));
        ScpMessage res = ReadResponse();
        if (res.Command != ScpCommand.SetSuccess)
        {
            throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
        }

        _scp.c_J7C(TraceEventType.Information, c_VZ.Info, "Uploading {0} bytes.", new object[] { item.Length });

        // The progress event is raised at the start of every pass, including the first with total
        // 0 and the last after all bytes are sent.
        int readCount = 0;
        for (; ; )
        {
            // Raise Copying event...
            FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(
                asyncOperation, TransferState.Copying, total, readCount, item);
            FileSystemProgressEventArgs.RaiseEvent(e);

            // Maximal read length is the size of buffer...
            readCount = buffer.Length;
            // ...but not more than number of bytes left for uploading
            if (item.Length >= 0)
                readCount = (int)Math.Min(
                    (long)(item.Length - total), readCount);

            // Example: with Length 20000 and an 8192-byte buffer, the reads are 8192, 8192 and
            // 3616, and then readCount becomes 0 and the loop ends. Cancellation is checked only
            // while bytes remain.
            if (readCount > 0)
            {
                if (item.CheckForCancellation())
                    return total;

                readCount = stream.Read(buffer, 0, readCount);

                // The stream ended before the announced length; the loop stops and whatever was
                // sent is counted.
                if (readCount == 0)
                    break;
            }
            else
            {
                break;
            }

            // Send the buffer
            Write(buffer, 0, readCount);
            _scp.c_J7C(
                TraceEventType.Verbose, c_VZ.Command, " {0} bytes", new object[] { readCount });

            total += readCount;
        }

        // The zero byte after the data tells the remote that the file content is complete.
        SendCommand(new ScpMessage(ScpCommand.SetSuccess));
        res = ReadResponse();
        if (res.Command != ScpCommand.SetSuccess)
        {
            throw new ScpException("Unclassifiable SCP error.", ScpExceptionStatus.ProtocolError);
        }
        return total;
    }
};
