using System;

namespace Brirero.Parcel
{
    /// <summary>
    /// The CommonError class
    /// </summary>
    /// <remarks>
    /// Version 3.0.2 - Additional Commments
    /// </remarks>
    /// <source>
    /// @(Demand classes="Front_Object")
    /// </source>
    public class CommonError
    {
        /// <summary>
        /// The CommonErrorSeverityType enumeration
        /// </summary>
        public enum CommonErrorSeverityType
        {
            /// <summary>
            /// Represents an UNKNOWN Severity type.
            /// </summary>
            UNKNOWN = 0,

            /// <summary>
            /// Represents an DEBUG Severity type.
            /// </summary>
            DEBUG = 1,

            /// <summary>
            /// Represents an ERROR Severity type.
            /// </summary>
            ERROR = 2,

            /// <summary>
            /// Represents an CRITICAL Severity type.
            /// </summary>
            CRITICAL = 3
        }// CommonError.CommonErrorSeverityType

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the error detail.
        /// </summary>
        /// <value>
        /// The error detail.
        /// </value>
        public string Detail { get; set; }

        /// <summary>
        /// Gets or sets the severity of the error.
        /// </summary>
        /// <value>
        /// The severity.
        /// </value>
        public CommonErrorSeverityType Severity { get; set; }

        /// <summary>
        /// Gets or sets the error source.  The source is the method in code that created the error.
        /// </summary>
        /// <value>
        /// The error source.
        /// </value>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the element where the error occurred.  The element is the method or other structure called.
        /// </summary>
        /// <value>
        /// The error element.
        /// </value>
        public string Element { get; set; }

        /// <summary>
        /// Gets or sets the transaction ID.
        /// </summary>
        /// <value>
        /// The transaction ID.
        /// </value>
        public string TransactionID { get; set; }

        /// <summary>
        /// Initializes a new instance of the CommonError class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="message">The message.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="source">The source.</param>
        /// <param name="element">The element.</param>
        /// <param name="transactionid">The transactione ID.</param>
        public CommonError(
            string code,
            string message,
            CommonErrorSeverityType severity,
            string detail = null,
            string source = null,
            string element = null,
            string transactionid = null
            )
        {
            // Rejects an empty string as well as null, even though the exception type names null.
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException("code");
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message");

            // The detail is optional and stored as given, so it may be null.
            Detail = detail;
            Code = code;
            Message = message;
            Severity = severity;
            Source = source;
            Element = element;
            TransactionID = transactionid;
        }// CommonError

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string outStr = "";

            // UNKNOWN, and any out-of-range value, is printed as "Other".
            switch (Severity)
            {
                case CommonErrorSeverityType.DEBUG:
                    outStr += "Severity: \"Debug\", ";
                    break;
                case CommonErrorSeverityType.ERROR:
                    outStr += "Severity: \"Error\", ";
                    break;
                case CommonErrorSeverityType.CRITICAL:
                    outStr += "Severity: \"Critical\", ";
                    break;
                default:
                    outStr += "Severity: \"Other\", ";
                    break;
            }

            outStr += string.Format(
                "Code: {0}, " +
                "Message: \"{1}\"",
                Code, Message
                );

            // The detail is quoted in the output. Source, element and transaction ID are not.
            if (!string.IsNullOrEmpty(Detail?.Trim()))
            {
                outStr += ", Detail: \"" + Detail + "\"";
            }
            // Optional fields are added only when they have non-whitespace content, always in the
            // order detail, source, element, transaction ID.
            if (!string.IsNullOrEmpty(Source?.Trim()))
            {
                outStr += ", Source: " + Source;
            }
            if (!string.IsNullOrEmpty(Element?.Trim()))
            {
                outStr += ", Element: " + Element;
            }
            if (!string.IsNullOrEmpty(TransactionID?.Trim()))
            {
                outStr += ", Transaction ID: " + TransactionID;
            }

            return (outStr);
        }// ToString

        /// <summary>
        /// To the short string.
        /// </summary>
        /// <returns></returns>
        public string ToShortString()
        {
            // The short form keeps only the code and message, for example "[2147500037] Failed".
            return (string.Format("[{0}] {1}", Code, Message));
        }// ToShortString
    }// CommonError

}
