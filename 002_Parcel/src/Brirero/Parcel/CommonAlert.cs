using System;

namespace Brirero.Parcel
{
    /// <summary>
    /// The CommonAlert class
    /// </summary>
    /// <remarks>
    /// Version 3.0.2 - Additional Commments
    /// </remarks>
    /// <source>
    /// @(Demand classes="Front_Object")
    /// </source>
    public class CommonAlert
    {
        /// <summary>
        /// The CommonAlertSeverityType enumeration
        /// </summary>
        public enum CommonAlertSeverityType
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
            /// Represents an INFO Severity type.
            /// </summary>
            INFO = 2,

            /// <summary>
            /// Represents an WARNING Severity type.
            /// </summary>
            WARNING = 3
        }// CommonError.CommonAlertSeverityType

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
        /// Gets or sets the severity of the error.
        /// </summary>
        /// <value>
        /// The severity.
        /// </value>
        public CommonAlertSeverityType Severity { get; set; }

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
        /// Initializes a new instance of the CommonAlert class
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="message">The message.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="source">The source.</param>
        /// <param name="element">The element.</param>
        /// <param name="transactionid">The transaction ID.</param>
        public CommonAlert(
            string code,
            string message,
            CommonAlertSeverityType severity,
            string source = null,
            string element = null,
            string transactionid = null
            )
        {
            // An empty code is rejected the same way as null, so every alert has a non-empty code
            // and message.
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException("code");
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message");

            Code = code;
            Message = message;
            Severity = severity;
            Source = source;
            Element = element;
            TransactionID = transactionid;
        }// CommonAlert

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The output is always severity first, then code and message, then any optional fields
            // in a fixed order.
            string outStr = "";

            switch (Severity)
            {
                case CommonAlertSeverityType.DEBUG:
                    outStr += "Severity: \"Debug\", ";
                    break;
                case CommonAlertSeverityType.INFO:
                    outStr += "Severity: \"Info\", ";
                    break;
                case CommonAlertSeverityType.WARNING:
                    outStr += "Severity: \"Warning\", ";
                    break;
                // UNKNOWN, and any value cast from an integer outside the enum, is printed as
                // "Other".
                default:
                    outStr += "Severity: \"Other\", ";
                    break;
            }

            outStr += string.Format(
                "Code: {0}, " +
                "Message: \"{1}\"",
                Code, Message
                );

            // A field that is only whitespace is treated as absent and left out. A field that is
            // present is written untrimmed.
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
            // Only the code and message appear here, for example "[0] Timeout". Severity and the
            // optional fields are dropped.
            return (string.Format("[{0}] {1}", Code, Message));
        }// ToShortString
    }// CommonAlert

}
