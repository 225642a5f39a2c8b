/*
 * Carries SFTP failures as exceptions, keeping its details (status, error code, protocol code and
 * message, paths, bytes transferred) as entries in the Data dictionary. The public properties read
 * those entries back and fall back to defaults when a key is missing or has the wrong type. Every
 * constructor that sets a status then calls ApplySftpStatus, which turns it into the general
 * network status stored under "Status". Raw SFTP status numbers are converted into a readable
 * message and into an SftpErrorCode by two static helpers.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace ComponentPro.Net
{
    [Serializable()]
    public class SftpException : NetworkException
    {
        /// <summary>
        /// Raw SFTP status numbers that GetProtocolMessage and GetSftpErrorCode compare against.
        /// </summary>
        private const uint SSH_FX_EOF = 1;
        private const uint SSH_FX_NO_SUCH_FILE = 2;
        private const uint SSH_FX_PERMISSION_DENIED = 3;
        private const uint SSH_FX_FAILURE = 4;
        private const uint SSH_FX_BAD_MESSAGE = 5;
        private const uint SSH_FX_NO_CONNECTION = 6;
        private const uint SSH_FX_CONNECTION_LOST = 7;
        private const uint SSH_FX_OP_UNSUPPORTED = 8;
        private const uint SSH_FX_INVALID_HANDLE = 9;
        private const uint SSH_FX_NO_SUCH_PATH = 10;
        private const uint SSH_FX_FILE_ALREADY_EXISTS = 11;
        private const uint SSH_FX_WRITE_PROTECT = 12;
        private const uint SSH_FX_NO_MEDIA = 13;

        /// <summary>
        /// Exposes only NO_SUCH_FILE, equal to 2.
        /// </summary>
        internal enum StatusCode : uint
        {
            NO_SUCH_FILE = SSH_FX_NO_SUCH_FILE,
        }

        public SftpExceptionStatus Status
        {
            get
            {
                // A missing key gives null, which fails the type test, so an exception built
                // without a status reports UnknownError.
                object exceptionStatus = this.Data["SftpStatus"];
                if (exceptionStatus is SftpExceptionStatus)
                {
                    return (SftpExceptionStatus)exceptionStatus;
                }
                return SftpExceptionStatus.UnknownError;
            }
        }

        public SftpErrorCode Code
        {
            get
            {
                object code = this.Data["SftpCode"];
                if (code is SftpErrorCode)
                {
                    return (SftpErrorCode)code;
                }
                return SftpErrorCode.UnknownError;
            }
        }

        /// <summary>
        /// Bytes already moved when the error happened. This is 0 unless one of the constructors
        /// that stores a long under "Transferred" was used.
        /// </summary>
        public long Transferred
        {
            get
            {
                object actuallyTransferred = this.Data["Transferred"];
                if (actuallyTransferred is long)
                {
                    return (long)actuallyTransferred;
                }
                return 0;
            }
        }

        protected SftpException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// All public constructors end up in the (string, Exception, SftpExceptionStatus) overload,
        /// so a status is always stored and mapped.
        /// </summary>
        public SftpException()
            : this("Unclassifiable error", null, SftpExceptionStatus.UnknownError)
        {
        }

        public SftpException(string message)
            : this(message, null, SftpExceptionStatus.UnknownError)
        {
        }

        public SftpException(string message, SftpExceptionStatus status)
            : this(message, null, status)
        {
        }

        /// <summary>
        /// Wraps an earlier SftpException and carries its protocol details, paths and problem type
        /// forward by copying those Data entries, so the new exception reports the same protocol
        /// data as the inner one.
        /// </summary>
        internal SftpException(string message, SftpException inner, SftpExceptionStatus status, long actuallyTransferred)
            : base(message, inner)
        {
            if (inner != null)
            {
                this.Data["ProtocolCode"] = inner.Data["ProtocolCode"];
                this.Data["ProtocolMessage"] = inner.Data["ProtocolMessage"];
                this.Data["SftpCode"] = inner.Data["SftpCode"];
                this.Data["RemotePath"] = inner.Data["RemotePath"];
                this.Data["LocalPath"] = inner.Data["LocalPath"];
                this.Data["ProblemType"] = inner.Data["ProblemType"];
            }
            this.Data["Transferred"] = actuallyTransferred;
            this.Data["SftpStatus"] = status;
            // Must run after "SftpStatus" is stored, because ApplySftpStatus reads Status to
            // choose the network status.
            ApplySftpStatus();
        }

        internal SftpException(SecureShellException inner)
            : base(inner.Message, inner)
        {
            SecureShellExceptionStatus ssStatus = inner.Status;
            SftpExceptionStatus sfStatus;
            // Only connection failure, timeout and closed connection carry over from the SSH
            // status; anything else becomes UnknownError.
            switch (ssStatus)
            {
                case SecureShellExceptionStatus.ConnectionFailed:
                    sfStatus = SftpExceptionStatus.ConnectionFailed;
                    break;
                case SecureShellExceptionStatus.Timeout:
                    sfStatus = SftpExceptionStatus.Timeout;
                    break;
                case SecureShellExceptionStatus.ConnectionClosed:
                    sfStatus = SftpExceptionStatus.ConnectionClosed;
                    break;
                default:
                    sfStatus = SftpExceptionStatus.UnknownError;
                    break;
            }
            this.Data["SftpStatus"] = sfStatus;
            ApplySftpStatus();
        }

        public SftpException(string message, Exception innerException)
            : this(message, innerException, SftpExceptionStatus.UnknownError)
        {
        }

        public SftpException(string message, Exception innerException, SftpExceptionStatus status)
            : base(message, innerException)
        {
            this.Data["SftpStatus"] = status;
            ApplySftpStatus();
        }

        /// <summary>
        /// Takes its message from SocketExceptionHelper and keeps the socket exception as the inner
        /// exception.
        /// </summary>
        internal SftpException(SocketException inner, SftpExceptionStatus status)
            : this(SocketExceptionHelper.GetSocketErrorMessage(inner), inner, status)
        {
        }

        internal SftpException(c_BYW status)
            : this(status.c_DYW, status.c_M1D)
        {
        }

        internal SftpException(SftpErrorInfo info)
            : this(info.Message, info.InnerException)
        {
        }

        /// <summary>
        /// Built from a server status reply. The message comes from GetProtocolMessage, the status
        /// is always ProtocolError, and the raw number is kept both as an SftpErrorCode and as an
        /// invariant-culture string.
        /// </summary>
        internal SftpException(uint sftpStatus, string protocolMessage)
            : base(GetProtocolMessage(sftpStatus, protocolMessage))
        {
            this.Data["SftpStatus"] = SftpExceptionStatus.ProtocolError;
            this.Data["SftpCode"] = GetSftpErrorCode(sftpStatus);
            this.Data["ProtocolCode"] = sftpStatus.ToString(CultureInfo.InvariantCulture);
            this.Data["ProtocolMessage"] = protocolMessage;
            ApplySftpStatus();
        }

        private void ApplySftpStatus()
        {
            NetworkExceptionStatus status;
            // Several SFTP statuses fold into one network status. UnknownHost and UnknownProxyHost
            // both become UnknownHost, and ProtocolError and InvalidResponse both become
            // InvalidResponse. Any status not listed becomes UnknownError.
            switch (Status)
            {
                case SftpExceptionStatus.ConnectionFailed:
                    status = NetworkExceptionStatus.ConnectionFailed;
                    break;
                case SftpExceptionStatus.ConnectionClosed:
                    status = NetworkExceptionStatus.ConnectionClosed;
                    break;
                case SftpExceptionStatus.SocketError:
                    status = NetworkExceptionStatus.SocketError;
                    break;
                case SftpExceptionStatus.UnknownHost:
                case SftpExceptionStatus.UnknownProxyHost:
                    status = NetworkExceptionStatus.UnknownHost;
                    break;
                case SftpExceptionStatus.ProtocolError:
                    status = NetworkExceptionStatus.InvalidResponse;
                    break;
                case SftpExceptionStatus.UnknownError:
                    status = NetworkExceptionStatus.UnknownError;
                    break;
                case SftpExceptionStatus.InvalidResponse:
                    status = NetworkExceptionStatus.InvalidResponse;
                    break;
                case SftpExceptionStatus.Timeout:
                    status = NetworkExceptionStatus.Timeout;
                    break;
                case SftpExceptionStatus.OperationFailed:
                    status = NetworkExceptionStatus.OperationFailed;
                    break;
                default:
                    status = NetworkExceptionStatus.UnknownError;
                    break;
            }
            this.Data["Status"] = status;
        }

        /// <summary>
        /// Builds the message as a fixed text for the code plus the server's own text. For example,
        /// code 2 with "File not found." gives "No such file; File not found.", and code 99 with no
        /// text gives "Error 99.".
        /// </summary>
        private static string GetProtocolMessage(uint sftpStatus, string protocolMessage)
        {
            string exceptionMessage;
            switch (sftpStatus)
            {
                case SSH_FX_EOF:
                    exceptionMessage = "End of file";
                    break;
                case SSH_FX_NO_SUCH_FILE:
                    exceptionMessage = "No such file";
                    break;
                case SSH_FX_PERMISSION_DENIED:
                    exceptionMessage = "Permission denied";
                    break;
                case SSH_FX_FAILURE:
                    exceptionMessage = "Failure";
                    break;
                case SSH_FX_BAD_MESSAGE:
                    exceptionMessage = "Bad message";
                    break;
                case SSH_FX_NO_CONNECTION:
                    exceptionMessage = "No connection";
                    break;
                case SSH_FX_CONNECTION_LOST:
                    exceptionMessage = "Connection lost";
                    break;
                case SSH_FX_OP_UNSUPPORTED:
                    exceptionMessage = "Unsupported operation";
                    break;
                case SSH_FX_INVALID_HANDLE:
                    exceptionMessage = "Invalid handle";
                    break;
                case SSH_FX_NO_SUCH_PATH:
                    exceptionMessage = "No such path";
                    break;
                case SSH_FX_FILE_ALREADY_EXISTS:
                    exceptionMessage = "File already exists";
                    break;
                case SSH_FX_WRITE_PROTECT:
                    exceptionMessage = "Write protected";
                    break;
                case SSH_FX_NO_MEDIA:
                    exceptionMessage = "No media";
                    break;
                default:
                    exceptionMessage = "Error " + sftpStatus;
                    break;
            }
            // A null or empty server text leaves only the fixed text with a closing period.
            if (string.IsNullOrEmpty(protocolMessage))
            {
                return exceptionMessage + ".";
            }
            else
            {
                // TrimEnd('.') removes trailing periods from the server text, so the added "."
                // does not double up.
                return string.Format(CultureInfo.InvariantCulture, "{0}; {1}.", exceptionMessage, protocolMessage.TrimEnd('.'));
            }
        }

        private static SftpErrorCode GetSftpErrorCode(uint sftpStatus)
        {
            // map some SFTP status codes to different error codes
            switch (sftpStatus)
            {
                // These four codes are reported as the general failure code 4 and not as their own
                // values.
                case SftpException.SSH_FX_INVALID_HANDLE:
                case SftpException.SSH_FX_FILE_ALREADY_EXISTS:
                case SftpException.SSH_FX_WRITE_PROTECT:
                case SftpException.SSH_FX_NO_MEDIA:
                    sftpStatus = SftpException.SSH_FX_FAILURE;
                    break;
            }

            // SSH_FX_NO_SUCH_PATH is not defined in the standard SFTP v3 protocol
            if (sftpStatus == SftpException.SSH_FX_NO_SUCH_PATH)
            {
                sftpStatus = SftpException.SSH_FX_NO_SUCH_FILE;
            }

            // The range check comes first, so that values above int.MaxValue, such as 0x80000000,
            // go to UnknownError instead of being cast to a negative int. Values within range that
            // SftpErrorCode does not define also give UnknownError.
            if (sftpStatus > int.MaxValue || !Enum.IsDefined(typeof(SftpErrorCode), (int)sftpStatus))
            {
                return SftpErrorCode.UnknownError;
            }
            else
            {
                return (SftpErrorCode)sftpStatus;
            }
        }
    }
}
