/*
 * Carries TLS failure details on top of NetworkException, keeping all of its own state in the
 * inherited Data dictionary under the four key constants instead of in fields. The internal
 * constructors funnel into one that wraps the level and alert into a c_R5C and marks the error
 * local. Setting that value through c_V5C also publishes the alert's numeric code and name as
 * ProtocolCode and ProtocolMessage. c_OJE records whether the remote end reported the error and
 * drives Status, so whichever of c_OJE or c_ZND runs last decides Status.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace ComponentPro.Net
{
    /// <summary>Represents a Transport Layer Security (TLS) specific <see cref="NetworkException"/>.</summary>
    /// <seealso cref="TlsAlert"/>
    [Serializable]
    public class TlsException : NetworkException
    {
        #region Constants

        /// <summary>
        /// Keys into Data; because all state lives there, the serialization constructor restores
        /// nothing itself and the wrapping constructor can copy entries across.
        /// </summary>
        private const string AlertKey = "TlsAlert";
        private const string DataKey = "TlsData";
        private const string IsFatalKey = "TlsIsFatal";
        private const string IsRemoteKey = "TlsIsRemote";

        #endregion Constants

        #region Class methods

        /// <summary>
        /// Always uses the local-end wording; the remote wording is reachable only through c_ZLE
        /// with isRemote true.
        /// </summary>
        private static string GetErrorMessage( AlertDescription description )
        {
            return c_ZLE( description, false );
        }

        internal static string c_ZLE( AlertDescription description, bool isRemote )
        {
            // The flag only picks the wording; both variants embed the name from GetAlertName, so
            // an unlisted alert value yields 'UnknownError' in the message.
            if ( isRemote )
            {
                return String.Format( "Fatal error '{0}' has been reported by the remote connection end.",
                                      GetAlertName( description ) );
            }
            return String.Format( "Fatal error '{0}' has been encountered on the local connection end.",
                                  GetAlertName( description ) );
        }

        #endregion Class methods

        #region Object methods

        internal TlsException( AlertDescription alert )
            : this( c_T5C.Fatal, alert, GetErrorMessage( alert ), null )
        {
        }

        /// <summary>Initializes a new instance of the <see cref="TlsException"/> class.</summary>
        /// <param name="message">The error message.</param>
        public TlsException( string message )
            : this( message, null )
        {
        }

        /// <summary>Initializes a new instance of the <see cref="TlsException"/> class
        /// for a given serialization info and streaming context.</summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        public TlsException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        internal TlsException( c_T5C level, AlertDescription alert )
            : this( level, alert, GetErrorMessage( alert ), null )
        {
        }

        internal TlsException( AlertDescription alert, Exception innerException )
            : this( c_T5C.Fatal, alert, GetErrorMessage( alert ), innerException )
        {
        }

        internal TlsException( AlertDescription alert, string message )
            : this( c_T5C.Fatal, alert, message, null )
        {
        }

        /// <summary>
        /// Chains through the message constructor, which sets c_OJE to false, then overwrites it,
        /// so Status ends as ProtocolError when isRemote is true; no alert is attached, so
        /// ProtocolCode and ProtocolMessage stay null.
        /// </summary>
        internal TlsException( bool isRemote, string message )
            : this( message, null )
        {
            c_OJE = isRemote;
        }

        /// <summary>Initializes a new instance of the <see cref="TlsException"/> with
        /// a given error message and a reference to the inner exception that is the cause of
        /// this exception.</summary>
        /// <param name="message">The error message.</param>
        /// <param name="inner">A reference to the inner exception that is the cause of
        /// this exception.</param>
        public TlsException( string message, Exception inner )
            : base( message, inner )
        {
            // Only a TlsException inner contributes: its alert, remote flag and DataKey entry
            // carry over, so wrapping keeps the same ProtocolCode, ProtocolMessage and Status; any
            // other inner gives no alert and OperationFailed.
            TlsException inEx = inner as TlsException;
            if ( inEx == null )
            {
                c_V5C = null;
                c_OJE = false;
            }
            else
            {
                c_V5C = inEx.c_V5C;
                c_OJE = inEx.c_OJE;

                // The DataKey entry is copied only when present, so a missing entry on the inner
                // leaves this exception's Data without one.
                object data = inEx.Data[ DataKey ];
                if ( data != null )
                {
                    Data[ DataKey ] = data;
                }
            }
        }

        internal TlsException( c_T5C level, AlertDescription alert, string message, Exception innerException )
            : base( message, innerException )
        {
            // Every alert-carrying constructor ends here, so those exceptions start as local
            // errors with Status OperationFailed.
            c_V5C = new c_R5C( level, alert );
            c_OJE = false;
        }

        #endregion Object methods

        #region Properties

        internal c_R5C c_V5C
        {
            get
            {
                // Returns null when no c_R5C is stored, as after the string-only constructors.
                return Data[ AlertKey ] as c_R5C;
            }
            set
            {
                // A null value clears ProtocolCode and ProtocolMessage but leaves the Data entries
                // as they were.
                if ( value != null )
                {
                    Data[ AlertKey ] = value;
                    Data[ IsFatalKey ] = value.c_B6C;
                    // The invariant culture keeps the code a plain decimal number whatever the
                    // thread's culture; the name comes from casting the same value back to
                    // AlertDescription.
                    ProtocolCode = value.c_Z5C.ToString(
                        CultureInfo.InvariantCulture );
                    ProtocolMessage = GetAlertName( (AlertDescription) value.c_Z5C );
                }
                else
                {
                    ProtocolCode = null;
                    ProtocolMessage = null;
                }
            }
        }

        internal bool c_OJE
        {
            get
            {
                object data = Data[ IsRemoteKey ];
                // A missing or non-bool entry reads as false.
                return data is bool && (bool) data;
            }
            set
            {
                Data[ IsRemoteKey ] = value;
                // Each write overwrites Status, so a value set earlier through c_ZND is replaced.
                if ( value )
                {
                    Status = NetworkExceptionStatus.ProtocolError;
                }
                else
                {
                    Status = NetworkExceptionStatus.OperationFailed;
                }
            }
        }

        #endregion Properties

        private static string GetAlertName( AlertDescription description )
        {
            // Each listed alert maps to its own name; any other value falls to 'UnknownError'.
            switch ( description )
            {
                case AlertDescription.CloseNotify:
                    return "CloseNotify";
                case AlertDescription.UnexpectedMessage:
                    return "UnexpectedMessage";
                case AlertDescription.BadRecordMac:
                    return "BadRecordMac";
                case AlertDescription.DecryptionFailed:
                    return "DecryptionFailed";
                case AlertDescription.RecordOverflow:
                    return "RecordOverflow";
                case AlertDescription.DecompressionFailure:
                    return "DecompressionFailure";
                case AlertDescription.HandshakeFailure:
                    return "HandshakeFailure";
                case AlertDescription.NoCertificate:
                    return "NoCertificate";
                case AlertDescription.BadCertificate:
                    return "BadCertificate";
                case AlertDescription.UnsupportedCertificate:
                    return "UnsupportedCertificate";
                case AlertDescription.CertificateRevoked:
                    return "CertificateRevoked";
                case AlertDescription.CertificateExpired:
                    return "CertificateExpired";
                case AlertDescription.CertificateUnknown:
                    return "CertificateUnknown";
                case AlertDescription.IllegalParameter:
                    return "IllegalParameter";
                case AlertDescription.UnknownCa:
                    return "UnknownCa";
                case AlertDescription.AccessDenied:
                    return "AccessDenied";
                case AlertDescription.DecodeError:
                    return "DecodeError";
                case AlertDescription.DecryptError:
                    return "DecryptError";
                case AlertDescription.ExportRestriction:
                    return "ExportRestriction";
                case AlertDescription.ProtocolVersion:
                    return "ProtocolVersion";
                case AlertDescription.InsufficientSecurity:
                    return "InsufficientSecurity";
                case AlertDescription.InternalError:
                    return "InternalError";
                case AlertDescription.UserCanceled:
                    return "UserCanceled";
                case AlertDescription.NoRenegotiation:
                    return "NoRenegotiation";
                default:
                    return "UnknownError";
            }
        }

        /// <summary>
        /// Sets Status directly without touching the remote flag; a later assignment to c_OJE
        /// replaces it.
        /// </summary>
        internal void c_ZND( NetworkExceptionStatus status )
        {
            Status = status;
        }
    }
}
