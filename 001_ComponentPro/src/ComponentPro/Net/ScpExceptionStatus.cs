namespace ComponentPro.Net {
	// enum definitions

	/// <summary>
	/// Enumerates the exception statuses of the SCP client.
	/// </summary>
	public enum ScpExceptionStatus {
		
		/// <summary>
		/// Indicates that an error occurred while connecting to the server.
		/// </summary>
		ConnectionFailed,
		
		/// <summary>
		/// Indicates that connection has been closed by the server.
		/// </summary>
		ConnectionClosed,
		
		/// <summary>
		/// Indicates that a socket error occurred.
		/// </summary>
		SocketError,
		
		/// <summary>
		/// Indicates that the server could not be found.
		/// </summary>
		UnknownHost,
		
		/// <summary>
		/// Indicates that an error occurred while connecting through the proxy server.
		/// </summary>
		ProtocolError,
		
		/// <summary>
		/// Indicates that the proxy server could not be found.
		/// </summary>
		UnknownProxyHost,
		
		/// <summary>
		/// Indicates that an unknown error occurred.
		/// </summary>
		UnknownError,
		
		/// <summary>
		/// Indicates that a response from the SCP server was corrupted or invalid.
		/// </summary>
		InvalidResponse,
		
		/// <summary>
		/// Indicates that the requested operation timed out.
		/// </summary>
		Timeout,
		
		/// <summary>
		/// Indicates that an error occurred during an asynchronous operation.
		/// </summary>
		AsyncError,

		/// <summary>
		/// Indicates that an error has occurred during the requested operation.
		/// </summary>
		OperationFailed
	}


}
