using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace ComponentPro.Security.Certificates {
	/// <summary>
	/// The exception that is thrown when a certificate error occurs.
	/// </summary>
	[Serializable]
	public class CertificateException : CryptographicException {
		/// <summary>
		/// Initializes a new instance of the CertificateException class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <exception cref="System.ArgumentNullException">message is a null reference (Nothing
		/// in Visual Basic)</exception>
		public CertificateException(string message) : base(message) {}
		
		
		/// <summary>
		/// Constructs a new instance of the CertificateException based on the serialization
		/// information.
		/// </summary>
		/// <param name="info">SerializationInfo containing serialized data</param>
		/// <param name="context">StreamingContext containing context information</param>
		public CertificateException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}
		
		/// <summary>
		/// Initializes a new instance of the CertificateException class with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current
		/// exception. If the innerException parameter is not a null reference (Nothing in Visual Basic),
		/// the current exception is raised in a catch block that handles the inner exception.</param>
		/// <exception cref="System.ArgumentNullException">message is a null reference (Nothing
		/// in Visual Basic)</exception>
		public CertificateException (string message, Exception innerException)
			: base(message, innerException) {
		}
	}
}
