using System;
using System.Runtime.Serialization;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace ComponentPro.Net
{
    /// <summary>
    /// The exception that is thrown when SCP error occurs.
    /// </summary>
    [Serializable]
    public class ScpException : NetworkException
    {
        /// <summary>
        /// Keys into Exception.Data, so the status and transferred count are serialized along with
        /// the exception.
        /// </summary>
        private const string StatusKey = "ScpStatus";
        private const string TransferredKey = "ScpTransferred";

        /// <summary>
        /// Initializes a new instance of the <see cref="ScpException"></see> class.
        /// </summary>
        public ScpException()
            : this("Unclassifiable SCP error.", (Exception)null, ScpExceptionStatus.UnknownError)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScpException"></see> class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public ScpException(string message)
            : this(message, (Exception)null, ScpExceptionStatus.UnknownError)
        {

        }

        /// <summary>
        /// Wraps another ScpException, keeping its status and transferred count.
        /// </summary>
        internal ScpException(ScpException exception)
            : base(exception.Message, exception)
        {
            this.Status = exception.Status;
            this.Transferred = exception.Transferred;

            // The Status setter has already set base.Status through UpdateBaseStatus; this keeps
            // it at the mapped value.
            UpdateBaseStatus();
        }

        /// <summary>
        /// Any shell failure other than connect failure or timeout is reported as a closed
        /// connection.
        /// </summary>
        internal ScpException(SecureShellException exception)
            : base(exception.Message, exception)
        {
            switch (exception.Status)
            {
                case SecureShellExceptionStatus.ConnectionFailed:
                    this.Status = ScpExceptionStatus.ConnectionFailed;
                    break;

                case SecureShellExceptionStatus.Timeout:
                    this.Status = ScpExceptionStatus.Timeout;
                    break;

                default:
                    this.Status = ScpExceptionStatus.ConnectionClosed;
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScpException"></see> class for deserialization.
        /// </summary>
        /// <param name="info">A <see cref="System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">A <see cref="System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected ScpException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScpException"></see> class with a specified error message and a <see cref="ComponentPro.Net.ScpExceptionStatus"></see> status.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="status">The <see cref="ComponentPro.Net.ScpExceptionStatus"></see> value that indicates the source of the exception.</param>
        public ScpException(string message, ScpExceptionStatus status)
            : this(message, (Exception)null, status)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScpException"></see> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public ScpException(string message, Exception innerException)
            : this(message, innerException, ScpExceptionStatus.UnknownError)
        {
        }

        /// <summary>
        /// The message text comes from the socket exception through c_X5.c_RGD.
        /// </summary>
        internal ScpException(SocketException socketException, ScpExceptionStatus status)
            : this(c_X5.c_RGD(socketException), socketException, status)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScpException"></see> class with a specified error message, a reference to the inner exception that is the cause of this exception and a <see cref="ComponentPro.Net.ScpExceptionStatus"></see> status.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        /// <param name="status">The <see cref="ComponentPro.Net.ScpExceptionStatus"></see> value that indicates the source of the exception.</param>
        public ScpException(string message, Exception innerException, ScpExceptionStatus status)
            : base(message, innerException)
        {
            this.Status = status;
        }

        /// <summary>
        /// transferred records how many bytes had moved before the failure.
        /// </summary>
        internal ScpException(string message, ScpException innerException, ScpExceptionStatus status, long transferred)
            : this(message, (Exception)innerException, status)
        {
            Transferred = transferred;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void UpdateBaseStatus()
        {
            switch (Status)
            {
                case ScpExceptionStatus.ConnectionFailed:
                    base.Status = NetworkExceptionStatus.ConnectionFailed;
                    break;

                case ScpExceptionStatus.ConnectionClosed:
                    base.Status = NetworkExceptionStatus.ConnectionClosed;
                    break;

                case ScpExceptionStatus.SocketError:
                    base.Status = NetworkExceptionStatus.SocketError;
                    break;

                case ScpExceptionStatus.UnknownHost:
                case ScpExceptionStatus.UnknownProxyHost:
                    base.Status = NetworkExceptionStatus.UnknownHost;
                    break;

                case ScpExceptionStatus.ProtocolError:
                    base.Status = NetworkExceptionStatus.ProtocolError;
                    break;

                case ScpExceptionStatus.UnknownError:
                    base.Status = NetworkExceptionStatus.UnknownError;
                    break;

                case ScpExceptionStatus.InvalidResponse:
                    base.Status = NetworkExceptionStatus.InvalidResponse;
                    break;

                case ScpExceptionStatus.Timeout:
                    base.Status = NetworkExceptionStatus.Timeout;
                    break;

                case ScpExceptionStatus.AsyncError:
                    base.Status = NetworkExceptionStatus.AsyncError;
                    break;

                case ScpExceptionStatus.OperationFailed:
                    base.Status = NetworkExceptionStatus.OperationFailed;
                    break;

                default:
                    base.Status = NetworkExceptionStatus.UnknownError;
                    break;
            }
        }

        /// <summary>
        /// Gets the <see cref="ComponentPro.Net.ScpExceptionStatus"></see> value that indicates the source of the exception.
        /// </summary>
        public new ScpExceptionStatus Status
        {
            // Each set also refreshes base.Status, so the two never differ after this setter runs.
            private set
            {
                Data[StatusKey] = value;
                UpdateBaseStatus();
            }

            get
            {
                // Returns UnknownError when the key is absent, e.g. after the deserialization
                // constructor when no status was stored.
                object result = Data[StatusKey];
                if (result is ScpExceptionStatus)
                    return (ScpExceptionStatus)result;
                else
                    return ScpExceptionStatus.UnknownError;
            }
        }

        /// <summary>
        /// Gets the portion of stream transferred before exception occured.
        /// </summary>
        public long Transferred
        {
            private set
            {
                Data[TransferredKey] = value;
            }

            get
            {
                object result = Data[TransferredKey];
                // Returns 0 when no count was recorded.
                if (result is Int64)
                    return (Int64)result;
                else
                    return 0;
            }
        }
    }
}
