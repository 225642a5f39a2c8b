namespace ComponentPro.Net
{
	/// <summary>
	/// Estatuses of network exceptions
	/// </summary>
	public enum NetworkExceptionStatus {
		/// <summary>
		/// An unknown error has occurred.
		/// </summary>
		UnknownError,
		/// <summary>
		/// An attempted operation failed.
		/// </summary>
		OperationFailed,
		/// <summary>
		/// The remote host rejected an attempted connection, or a connection attempt timed out.
		/// </summary>
		ConnectionFailed,
		/// <summary>
		/// The remote host closed the connection unexpectedly.
		/// </summary>
		ConnectionClosed,
		/// <summary>
		/// A socket error occurred as indicated by SocketErrorCode property.
		/// </summary>
		SocketError,
		/// <summary>
		/// The specified hostname was not found on the remote server.
		/// </summary>
		UnknownHost,
		/// <summary>
		/// A protocol error occurred.
		/// </summary>
		ProtocolError,
		/// <summary>
		/// The operation was aborted.
		/// </summary>
		OperationAborted,
		/// <summary>
		/// A server returned an unrecognized response for a given request.
		/// </summary>
		InvalidResponse,
		/// <summary>
		/// No response was received from the remote server within the specified time interval.
		/// </summary>
		Timeout,
		/// <summary>
		/// Non-recoverable error occurred in asynchronous operations.
		/// </summary>
		AsyncError
	}
}
