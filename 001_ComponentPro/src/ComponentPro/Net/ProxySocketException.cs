using System;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace ComponentPro.Net
{
    /// <summary>
    /// The exception that is thrown when a connection through a proxy server fails.
    /// </summary>
    [Serializable]
    public class ProxySocketException : NetworkException
    {
        /// <summary>
        /// Keys into Exception.Data, so the status and error code are serialized with the exception.
        /// </summary>
        private const string StatusKey = "ProxyStatus";
        private const string ErrorCodeKey = "ProxyErrorCode";

        /// <summary>
        /// An error code of 0 marks a failure that did not come from a socket.
        /// </summary>
        public ProxySocketException(string message, ProxySocketExceptionStatus status)
            : this(message, status, 0, null)
        {
        }

        public ProxySocketException(string message, ProxySocketExceptionStatus status, Exception innerException)
            : this(message, status, 0, innerException)
        {
        }

        public ProxySocketException(string message, ProxySocketExceptionStatus status, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            Status = status;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The message and error code come from the socket exception.
        /// </summary>
        public ProxySocketException(SocketException socketException)
            : this(socketException, ProxySocketExceptionStatus.SocketError)
        {
        }

        /// <summary>
        /// The error code and inner exception are the socket exception's own. Here the caller picks
        /// the status; the shorter constructor uses SocketError.
        /// </summary>
        public ProxySocketException(SocketException socketException, ProxySocketExceptionStatus status)
            : this(c_X5.c_RGD(socketException), status, socketException.ErrorCode, socketException)
        {
        }

        protected ProxySocketException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the value that indicates the source of the exception.
        /// </summary>
        public new ProxySocketExceptionStatus Status
        {
            get
            {
                // A missing entry, or one of another type, reads as UnknownError.
                object result = Data[StatusKey];
                if (result is ProxySocketExceptionStatus)
                    return (ProxySocketExceptionStatus)result;
                return ProxySocketExceptionStatus.UnknownError;
            }
            private set
            {
                // The proxy status is stored in Data, and the base Status is set to the nearest
                // NetworkExceptionStatus. Both UnknownHost and UnknownProxyHost map to
                // UnknownHost, and any status without a case maps to UnknownError.
                Data[StatusKey] = value;
                switch (value)
                {
                    case ProxySocketExceptionStatus.ConnectionFailed:
                        base.Status = NetworkExceptionStatus.ConnectionFailed;
                        break;
                    case ProxySocketExceptionStatus.ConnectionClosed:
                        base.Status = NetworkExceptionStatus.ConnectionClosed;
                        break;
                    case ProxySocketExceptionStatus.SocketError:
                        base.Status = NetworkExceptionStatus.SocketError;
                        break;
                    case ProxySocketExceptionStatus.UnknownHost:
                    case ProxySocketExceptionStatus.UnknownProxyHost:
                        base.Status = NetworkExceptionStatus.UnknownHost;
                        break;
                    case ProxySocketExceptionStatus.ProtocolError:
                        base.Status = NetworkExceptionStatus.ProtocolError;
                        break;
                    case ProxySocketExceptionStatus.InvalidResponse:
                        base.Status = NetworkExceptionStatus.InvalidResponse;
                        break;
                    case ProxySocketExceptionStatus.AsyncError:
                        base.Status = NetworkExceptionStatus.AsyncError;
                        break;
                    case ProxySocketExceptionStatus.Timeout:
                        base.Status = NetworkExceptionStatus.Timeout;
                        break;
                    default:
                        base.Status = NetworkExceptionStatus.UnknownError;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the socket error code, or 0 when the failure did not come from a socket.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                object result = Data[ErrorCodeKey];
                // A missing entry, or one of another type, reads as 0.
                return result is int ? (int)result : 0;
            }
            private set
            {
                Data[ErrorCodeKey] = value;
            }
        }
    }
}
