using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace ComponentPro.Net
{
    /// <summary>
    /// Represents the base exception class for all network exceptions.
    /// NetworkException class represents a multiprotocol implementation of exceptions 
    /// that are reported by network client components.
    /// </summary>
    [Serializable]
    public abstract class NetworkException : Exception
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>		
        /// <param name="message">Description of the error that occured.</param>		
        public NetworkException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>		
        /// <param name="message">Description of the error that occured.</param>
        /// <param name="innerException">The causing exception.</param>		
        public NetworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates new instance from serialized data.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected NetworkException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets or sets (protected) error code sent by server reply.
        /// </summary>
        public string ProtocolCode
        {
            get
            {
                // Kept in Exception.Data rather than in fields, so the value travels with the base
                // class serialization and needs no extra serialization code. Yields null when
                // never set or not a string.
                return Data["ProtocolCode"] as string;
            }
            protected set
            {
                Data["ProtocolCode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets (protected) error message sent by server reply.
        /// </summary>
        public string ProtocolMessage
        {
            get
            {
                return Data["ProtocolMessage"] as string;
            }
            protected set
            {
                Data["ProtocolMessage"] = value;
            }
        }

        /// <summary>
        /// Gets or sets (protected) exception status.
        /// </summary>
        public NetworkExceptionStatus Status
        {
            get
            {
                // Falls back to UnknownError when no status was stored or the stored value has
                // another type, so the getter never throws.
                object o = Data["Status"];
                if (o is NetworkExceptionStatus)
                {
                    return (NetworkExceptionStatus)o;
                }
                return NetworkExceptionStatus.UnknownError;
            }
            protected set
            {
                Data["Status"] = value;
            }
        }
    }
}
