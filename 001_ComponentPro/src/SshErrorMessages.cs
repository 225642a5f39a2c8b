/// <summary>
/// Collects SSH error and status message texts as string constants in a class that cannot be
/// instantiated from outside. Some are plain sentences and some are composite format strings with
/// numbered placeholders. Callers must fill those placeholders with at least as many arguments as
/// the highest index plus one, or string.Format throws FormatException. Because these are const,
/// their values are compiled into each use site, so edited text takes effect only where the using
/// code is rebuilt.
/// </summary>
internal class SshErrorMessages
{
    public const string AlreadyAuthenticated = "Already authenticated.";
    public const string AuthenticationInProgress = "Authentication is already in progress.";
    public const string AuthenticationCanceled = "Authentication canceled.";
    public const string MissingRequestHandler = "Interactive authentication cannot continue due to missing request handler.";
    /// <summary>
    /// {0} is wrapped in single quotes; passing publickey yields "...additional authentication
    /// with: 'publickey'."
    /// </summary>
    public const string PartialAuthentication = "Authentication was partially successful, but server requires additional authentication with: '{0}'.";
    public const string AlreadyConnected = "The session has already been connected.";
    /// <summary>
    /// Both placeholders are required, and the template adds its own periods: ("refused", "Try
    /// later") gives "Cannot open channel; refused. Try later."
    /// </summary>
    public const string CannotOpenChannel = "Cannot open channel; {0}. {1}.";
    public const string CannotStartForwarding = "Unable to start port forwarding.";
    public const string OnlySessionChannels = "This method can only open session channels.";
    public const string ChannelClosed = "The channel has been closed.";
    public const string ChannelNotConnected = "The channel is not connected.";
    public const string RequestFailed = "The request has failed.";
    public const string ConnectionAborted = "The connection was aborted.";
    public const string ConnectionClosedByServer = "The connection was closed by the server.";
    /// <summary>
    /// Same opening sentence as ConnectionClosedByServer, followed by a hint about the kind of
    /// server expected.
    /// </summary>
    public const string ConnectionClosedNotSsh = "The connection was closed by the server. Make sure you are connecting to an SSH or SFTP server.";
    public const string ConnectionFailed = "The SSH connection failed.";
    public const string ConnectionLost = "The connection was lost.";
    public const string DuplicateNewKeys = "Duplicate SSH_MSG_NEWKEYS received.";
    public const string CompressionError = "Error while compressing data.";
    public const string DecompressionError = "Error while decompressing data.";
    public const string DecryptionError = "Error while decrypting data.";
    public const string ReceiveError = "Error while receiving data.";
    public const string SendError = "Error while sending packet.";
    public const string FtpNotSupported = "ComponentPro SFTP does not support FTP or FTP/SSL protocol. Use ComponentPro FTP or FTP/SSL component instead.";
    /// <summary>
    /// Same text as the literal VerifyHostKey throws when the parsed key reports a different
    /// algorithm id.
    /// </summary>
    public const string HostKeyAlgorithmMismatch = "Host key algorithm mismatch.";
    public const string InteractiveAuthenticationRejected = "Interactive authentication announced but rejected.";
    public const string InvalidBase64 = "Invalid Base-64 encoding.";
    public const string InvalidChannel = "Packet for non-existent channel received.";
    public const string InvalidDecoderState = "Invalid decoder state.";
    public const string InvalidPublicKey = "A public key corresponding to the supplied private key was not accepted by the server or the user name is incorrect.";
    public const string InvalidMac = "Message authentication code is invalid.";
    public const string InvalidPassword = "A supplied password or user name is incorrect.";
    /// <summary>
    /// Same text as the literal VerifyHostKey throws when the signature check fails.
    /// </summary>
    public const string InvalidServerSignature = "Server signature is not valid.";
    public const string InvalidSessionState = "Cannot perform requested operation in current session state.";
    public const string MissingAlgorithm = "Missing algorithm.";
    public const string MissingCredentials = "Either private key or password must be specified.";
    public const string MustChangePassword = "The user must change the password first.";
    public const string MissingKeyAlgorithm = "Either RSA or DSS has to be specified.";
    /// <summary>
    /// {0} sits inside single quotes, so callers pass the bare method text, for example
    /// password,publickey.
    /// </summary>
    public const string NoSuitableAuthenticationMethod = "No suitable authentication method is supported. Supported methods: '{0}'.";
    public const string NotImplemented = "Requested service is not implemented.";
    public const string ParametersInUse = "Cannot change parameters that are being used for a session.";
    public const string PasswordChangedButFailed = "Password was changed but authentication was failed for another reason.";
    public const string PasswordNotChanged = "The password has not been changed. Either password changing was not supported, or the old password was bad.";
    public const string NewPasswordNotAcceptable = "The password was not changed because the new password was not acceptable.";
    public const string PortAlreadyForwarded = "The specified port is already forwarder.";
    public const string InvalidForwardingHandle = "The specified forwarding handle is no longer valid.";
    public const string InvalidPacket = "Received invalid packet.";
    /// <summary>
    /// {0} is the byte count as the caller formats it; 40000 gives "Received a packet that is too
    /// long - 40000 bytes."
    /// </summary>
    public const string PacketTooLongReceived = "Received a packet that is too long - {0} bytes.";
    /// <summary>
    /// Send-side counterpart of PacketTooLongReceived, with the same single byte-count placeholder.
    /// </summary>
    public const string PacketTooLongSent = "Attempt to send a packet that is too long - {0} bytes.";
    public const string ServerKeyRejected = "The server key was rejected by the client.";
    public const string GssapiFailed = "GSSAPI authentication failed.";
    public const string GssapiRefused = "GSSAPI authentication refused by the server.";
    public const string GssapiNoAlgorithm = "None of the specified GSSAPI algorithms is supported.";
    public const string MissingTargetHostname = "The target hostname needs to be specified.";
    public const string GssapiUnsupportedMechanism = "Unsupported GSSAPI mechanism.";
    public const string CannotStopForwarding = "Unable to stop port forwarding.";
    public const string MissingReadState = "Missing read state.";
    /// <summary>
    /// {0} fills the category slot; cipher gives "The client and the server have no common cipher
    /// algorithm."
    /// </summary>
    public const string NoCommonAlgorithm = "The client and the server have no common {0} algorithm.";
    public const string NegotiationFailed = "Negotiation failed.";
    public const string AuthenticationRejected = "Authentication attempt rejected by the server.";
    public const string UserNameRejected = "A supplied user name not accepted by the server.";
    public const string CredentialsRejected = "Supplied credentials not accepted by the server.";
    public const string NotConnected = "Not connected to the server.";
    public const string WeakPrime = "Diffie-Hellman prime received from the server is considered weak.";
    public const string OperationTimeout = "The operation was not completed within the specified time limit.";
    public const string WelcomeTimeout = "Timeout exceeded while waiting for welcome message. Make sure you are connecting to an SSH or SFTP server.";
    /// <summary>
    /// {0} comes right before the word message; SSH_MSG_IGNORE gives "Unexpected SSH_MSG_IGNORE
    /// message received."
    /// </summary>
    public const string UnexpectedMessage = "Unexpected {0} message received.";
    /// <summary>
    /// A single unquoted placeholder holds whatever packet identifier the caller passes.
    /// </summary>
    public const string UnexpectedPacket = "Unexpected packet {0}.";
    /// <summary>
    /// {0} is quoted and {1} follows "pass" in parentheses; ("Password:", 2) gives "Authentication
    /// prompt 'Password:' (pass 2) cannot be answered...".
    /// </summary>
    public const string PromptNotAnswerable = "Authentication prompt '{0}' (pass {1}) cannot be answered programmatically. Use AuthenticationRequest event instead.";
    public const string UnsupportedCompression = "Unsupported compression stream.";
    public const string UnsupportedHashAlgorithm = "Unsupported hash algorithm.";
    /// <summary>
    /// Like UnexpectedPacket, this has one unquoted placeholder for the packet identifier.
    /// </summary>
    public const string UnsupportedPacket = "Unsupported packet {0}.";
    public const string UnsupportedProtocolVersion = "Unsupported protocol version.";
    public const string WelcomeTooLong = "Welcome message is too long.";
    public const string WindowOverflow = "Window overflow.";

    /// <summary>
    /// The private constructor stops code outside the class from creating instances, so the
    /// constants are reached through the type name.
    /// </summary>
    private SshErrorMessages()
    {
    }
}
