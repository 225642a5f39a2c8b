/// <summary>
/// Holds the English texts for SFTP client errors as compile-time constants, beside
/// FileSystemMessages for the file-system layer. Three of them, UnexpectedReply, UnsupportedReply
/// and InvalidMessageLength, are composite format strings with one {0} slot, and the rest take no
/// arguments.
/// </summary>
internal static class SftpMessages {
    public const string WrongConnectionParameters = "Wrong connection parameters. Please see parameters of other Connect methods.";
    public const string WrongAuthenticationParameters = "Wrong authentication parameters. Please see parameters of other Authenticate methods.";
    public const string DisposedDuringOperation = "Sftp object was disposed while an operation was in progress.";
    public const string KeyOrPasswordRequired = "Either private key or password must be specified.";
    public const string NotConnected = "Not connected to the server.";
    public const string NotAuthenticated = "Not authenticated to the server.";
    public const string AlreadyConnecting = "Already connecting to the server.";
    public const string AlreadyAuthenticated = "Already authenticated to the server.";
    public const string GssapiHostRequired = "Target host name needs to be specified for GSSAPI authentication.";
    public const string UnclassifiableError = "Unclassifiable SFTP error.";
    public const string ConnectionClosed = "The server has closed the connection.";
    public const string SingleNameExpected = "A name reply with a single item was expected.";
    /// <summary>
    /// {0} is filled with the reply that arrived; string.Format writes it through its ToString.
    /// </summary>
    public const string UnexpectedReply = "Unexpected reply {0} was received.";
    public const string UnsupportedReply = "Unsupported reply {0} was received.";
    public const string UnknownRequestReply = "Reply for an unknown request was received.";
    /// <summary>
    /// {0} is the length read from the message, so Format(text, -5) gives "Message with invalid
    /// length -5 was received."
    /// </summary>
    public const string InvalidMessageLength = "Message with invalid length {0} was received.";
    public const string NoSuchDirectory = "No such directory.";
    public const string NoSuchFile = "No such file.";
    /// <summary>
    /// Unlike the others, this text names another method, GetItemInfo, for the caller to use
    /// instead.
    /// </summary>
    public const string ListRawNameNotSupported = "Server doesn't support retrieving ListRawName for single file, use GetItemInfo method instead.";
    public const string SeekBeforeBegin = "An attempt was made to move the position before the beginning of the stream.";
    public const string OperationNotSupported = "The requested operation is not supported.";
    public const string DirectoryListingWorkaroundFailed = "Cannot apply a workaround for the WS_FTP SFTPv3 bug that transmits wrong number of bytes for directory listing.";
}
