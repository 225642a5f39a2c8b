global using c_TQC = SecureShellErrorKind;
global using SshDisconnectReason = SecureShellErrorKind;

using System;
using System.Globalization;
using System.Runtime.Serialization;

/// <summary>
/// The SSH_MSG_DISCONNECT reason codes (RFC 4253 section 11.1); None marks an error that has no
/// reason code.
/// </summary>
internal enum SecureShellErrorKind
{
    None = 0,
    HostNotAllowedToConnect = 1,
    ProtocolError = 2,
    /// <summary>
    /// Several names share one value, so they compare equal and ToString may give either name.
    /// </summary>
    c_UQC = 2,
    KeyExchangeFailed = 3,
    MacError = 5,
    c_UCD = 5,
    CompressionError = 6,
    c_VCD = 6,
    c_JDD = 6,
    ServiceNotAvailable = 7,
    ProtocolVersionNotSupported = 8,
    HostKeyNotVerifiable = 9,
    /// <summary>
    /// The only reason that the exception maps to ConnectionClosed rather than ProtocolError.
    /// </summary>
    ConnectionLost = 10,
    c_OTD = 10,
    ByApplication = 11,
    TooManyConnections = 12,
    AuthCancelledByUser = 13,
    NoMoreAuthMethodsAvailable = 14,
    IllegalUserName = 15
}

namespace ComponentPro.Net
{
    /// <summary>
    /// An error of the SSH connection. ProtocolCode holds the disconnect reason code, and
    /// Data["SshRemote"] tells whether the server reported it.
    /// </summary>
    [Serializable]
    public class SecureShellException : NetworkException
    {
        private const string StatusKey = "SshStatus";
        private const string ReasonKey = "SshReason";
        private const string RemoteKey = "SshRemote";

        internal SecureShellException(c_TQC reason, string message)
            : this(reason, false, message, null)
        {
        }

        internal SecureShellException(c_TQC reason, string message, Exception innerException)
            : this(reason, false, message, innerException)
        {
        }

        internal SecureShellException(c_TQC reason, bool remote, string message, Exception innerException)
            : base(message, innerException)
        {
            // Kept in Data, where Exception serialization carries it; the serialization
            // constructor restores nothing else.
            Data[ReasonKey] = reason;
            Data[RemoteKey] = remote;
            if (reason != c_TQC.None)
            {
                // KeyExchangeFailed gives "3". None leaves ProtocolCode unset.
                ProtocolCode = ((int)reason).ToString(CultureInfo.InvariantCulture);
            }
            // Every reason but ConnectionLost becomes ProtocolError, ByApplication too.
            SetStatus(reason == c_TQC.ConnectionLost ? SecureShellExceptionStatus.ConnectionClosed : SecureShellExceptionStatus.ProtocolError);
        }

        public SecureShellException(SecureShellExceptionStatus status, string message)
            : this(status, message, null)
        {
        }

        public SecureShellException(SecureShellExceptionStatus status, string message, Exception innerException)
            : base(message, innerException)
        {
            // A status error has no reason code and leaves ProtocolCode unset.
            Data[ReasonKey] = c_TQC.None;
            Data[RemoteKey] = false;
            SetStatus(status);
        }

        protected SecureShellException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The status of the error.
        /// </summary>
        public new SecureShellExceptionStatus Status
        {
            get
            {
                object o = Data[StatusKey];
                // UnknownError when no status was stored.
                return o is SecureShellExceptionStatus ? (SecureShellExceptionStatus)o : SecureShellExceptionStatus.UnknownError;
            }
        }

        /// <summary>
        /// The disconnect reason.
        /// </summary>
        internal c_TQC c_RTD
        {
            get
            {
                object o = Data[ReasonKey];
                return o is c_TQC ? (c_TQC)o : c_TQC.None;
            }
        }

        /// <summary>
        /// Whether the server reported the error.
        /// </summary>
        internal bool c_STD
        {
            get
            {
                object o = Data[RemoteKey];
                return o is bool && (bool)o;
            }
        }

        /// <summary>
        /// Whether the connection itself was lost or closed, so that a new one may be tried.
        /// </summary>
        internal bool c_E6C
        {
            get
            {
                SecureShellExceptionStatus status = Status;
                // Timeouts and protocol errors do not count as a lost connection.
                return status == SecureShellExceptionStatus.ConnectionClosed || status == SecureShellExceptionStatus.ConnectionFailed || status == SecureShellExceptionStatus.SocketError;
            }
        }

        internal bool IsProxyError
        {
            get { return c_E6C; }
        }

        private void SetStatus(SecureShellExceptionStatus status)
        {
            Data[StatusKey] = status;
            // The status is kept in Data and also mapped onto the base status; statuses not listed
            // become OperationFailed.
            switch (status)
            {
                case SecureShellExceptionStatus.ConnectionFailed:
                    base.Status = NetworkExceptionStatus.ConnectionFailed;
                    break;
                case SecureShellExceptionStatus.ConnectionClosed:
                    base.Status = NetworkExceptionStatus.ConnectionClosed;
                    break;
                case SecureShellExceptionStatus.ProtocolError:
                case SecureShellExceptionStatus.UnexpectedMessage:
                    base.Status = NetworkExceptionStatus.ProtocolError;
                    break;
                case SecureShellExceptionStatus.Timeout:
                    base.Status = NetworkExceptionStatus.Timeout;
                    break;
                case SecureShellExceptionStatus.SocketError:
                    base.Status = NetworkExceptionStatus.SocketError;
                    break;
                case SecureShellExceptionStatus.UnknownError:
                    base.Status = NetworkExceptionStatus.UnknownError;
                    break;
                default:
                    base.Status = NetworkExceptionStatus.OperationFailed;
                    break;
            }
        }
    }
}
