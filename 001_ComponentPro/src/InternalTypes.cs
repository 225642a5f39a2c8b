/*
 * Internal enums, interfaces, delegates and a struct shared by the SSH, SFTP and TLS code. Several
 * enums give two names to one value, so a value alone does not tell which name was meant, and a
 * switch can list only one of them. Flag enums combine their members with bitwise OR.
 */
using System;
using System.ComponentModel;

internal enum ChannelState : int
{
    Open = 0,
    CloseNotify = 1,
    Renegotiating = 2,
    Closed = 3,
}

internal enum EndpointRole : int
{
    Unspecified = 0,
    Client = 1,
    Server = 2,
}

internal enum TransferStage : int
{
    Idle = 0,
    Starting = 1,
    /// <summary>
    /// Values are not consecutive: 2 is unused and Failed is 15.
    /// </summary>
    Transferring = 3,
    Finishing = 4,
    Completed = 5,
    Aborted = 6,
    Failed = 15,
}

internal interface IDataSource
{
    int Read(byte[] buffer, int offset, int count);
}

internal interface IAsyncInvoker
{
    bool InvokeFromCurrentThreads
    {
        get;
    }
}

[Flags]
internal enum AccessFlags : int
{
    Read = 1,
    Write = 2,
    Execute = 4,
}

internal enum Priority : int
{
    Low = 1,
    Normal = 2,
    High = 3,
}

internal enum Endianness : int
{
    BigEndian = 0,
    LittleEndian = 1,
}

internal delegate object AsyncMethodInvoker(object target, AsyncOperation asyncOp, int methodId, params object[] args);

internal enum ClientState : int
{
    None = 0,
    Connecting = 1,
    Connected = 2,
    Authenticating = 3,
    Authenticated = 4,
    Busy = 5,
    Disconnecting = 6,
    Disconnected = 7,
    Closed = 8,
}

internal enum SshMessageType : byte
{
    Disconnect = 1,
    Ignore = 2,
    Unimplemented = 3,
    Debug = 4,
    ServiceRequest = 5,
    ServiceAccept = 6,
    KexInit = 20,
    NewKeys = 21,
    KexDhInit = 30,
    KexDhReply = 31,
    /// <summary>
    /// The key exchange codes 30 and 31 are reused by the group-exchange method, and 60 and 61 by
    /// different authentication methods; which name applies depends on the method negotiated for
    /// the session.
    /// </summary>
    KexDhGexRequestOld = 30,
    KexDhGexGroup = 31,
    KexDhGexInit = 32,
    KexDhGexReply = 33,
    KexDhGexRequest = 34,
    UserAuthRequest = 50,
    UserAuthFailure = 51,
    UserAuthSuccess = 52,
    UserAuthBanner = 53,
    UserAuthPkOk = 60,
    UserAuthPasswdChangeReq = 60,
    UserAuthInfoRequest = 60,
    UserAuthInfoResponse = 61,
    UserAuthGssapiResponse = 60,
    UserAuthGssapiToken = 61,
    UserAuthGssapiExchangeComplete = 63,
    UserAuthGssapiError = 64,
    UserAuthGssapiErrTok = 65,
    UserAuthGssapiMic = 66,
    GlobalRequest = 80,
    RequestSuccess = 81,
    RequestFailure = 82,
    ChannelOpen = 90,
    ChannelOpenConfirmation = 91,
    ChannelOpenFailure = 92,
    ChannelWindowAdjust = 93,
    ChannelData = 94,
    ChannelExtendedData = 95,
    ChannelEof = 96,
    ChannelClose = 97,
    ChannelRequest = 98,
    ChannelSuccess = 99,
    ChannelFailure = 100,
    // The names SecureShellChannel uses (SshMessages).
    CHANNEL_OPEN_CONFIRMATION = 91,
    CHANNEL_OPEN_FAILURE = 92,
    CHANNEL_WINDOW_ADJUST = 93,
    CHANNEL_DATA = 94,
    CHANNEL_EXTENDED_DATA = 95,
    CHANNEL_EOF = 96,
    CHANNEL_CLOSE = 97,
    CHANNEL_REQUEST = 98,
    CHANNEL_SUCCESS = 99,
    CHANNEL_FAILURE = 100,
}

[Flags]
internal enum KeyUsageFlags : int
{
    /// <summary>
    /// DecipherOnly, 32768 (0x8000), lies outside the first byte, which holds the other eight flags
    /// from 128 down to 1.
    /// </summary>
    DigitalSignature = 128,
    NonRepudiation = 64,
    KeyEncipherment = 32,
    DataEncipherment = 16,
    KeyAgreement = 8,
    KeyCertSign = 4,
    CrlSign = 2,
    EncipherOnly = 1,
    DecipherOnly = 32768,
}

internal enum TlsMessageKind : int
{
    ChangeCipherSpec = 1,
    Alert = 2,
    ApplicationData = 4,
    /// <summary>
    /// Each handshake kind equals 69632 plus the matching HandshakeType value. ClientHello is 69632
    /// + 1 = 69633, Certificate is 69632 + 11 = 69643, and Finished is 69632 + 20 = 69652.
    /// </summary>
    HelloRequest = 69632,
    ClientHello = 69633,
    ServerHello = 69634,
    Certificate = 69643,
    ServerKeyExchange = 69644,
    CertificateRequest = 69645,
    ServerHelloDone = 69646,
    CertificateVerify = 69647,
    ClientKeyExchange = 69648,
    Finished = 69652,
    AnyHandshake = 73727,
    SslV2ClientHello = 131073,
    CloseNotify = 200705,
    Renegotiation = 200706,
    Closed = 200707,
    ApplicationMessage = 262145,
    /// <summary>
    /// These c_ names are extra names for existing members and add no new values.
    /// </summary>
    c_VAD = ClientHello,
    c_Y4B = Certificate,
    c_J6C = CertificateRequest,
    c_YED = ServerHelloDone,
    c_QBD = ClientKeyExchange,
    c_ZDD = Finished,
    c_H8C = ChangeCipherSpec,
}

internal interface IBlockCipher
{
    void EncryptBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
    void DecryptBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
    int BlockSize
    {
        get;
    }
}

internal enum MessageCategory : int
{
    Other = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
    Debug = 4,
    Trace = 5,
    Verbose = 6,
    Security = 7,
}

internal enum SftpFileType : uint
{
    Regular = 1u,
    Directory = 2u,
    Symlink = 3u,
    Special = 4u,
    Unknown = 5u,
}

internal enum CertificateVerificationResult : int
{
    Accepted = 0,
    Rejected = -1,
    Ignored = -2,
    Failed = -3,
    /// <summary>
    /// The positive failure values are the TLS alert description numbers, from bad_certificate 42
    /// to unknown_ca 48. The negative values are outcomes that have no alert.
    /// </summary>
    BadCertificate = 42,
    UnsupportedCertificate = 43,
    CertificateRevoked = 44,
    CertificateExpired = 45,
    UnknownCa = 48,
    CertificateUnknown = 46,
    c_G7C = Accepted,
    /// <summary>
    /// c_P7C and c_Q7C both stand for BadCertificate, 42.
    /// </summary>
    c_P7C = BadCertificate,
    c_Q7C = BadCertificate,
    c_N7C = UnsupportedCertificate,
    c_L7C = CertificateRevoked,
    c_M7C = CertificateExpired,
    c_R7C = CertificateUnknown,
    c_O7C = UnknownCa,
}

internal enum KeyExchangeStage : int
{
    Initial = 0,
    InProgress = 1,
    Completed = 2,
}

internal enum TextEncodingKind : int
{
    None = 0,
    Ansi = 1,
    Oem = 2,
}

internal interface ISocketOwner
{
    bool IsConnected();
    ComponentPro.Net.ISocket Socket
    {
        get;
    }
}

internal enum HandshakeType : byte
{
    HelloRequest = 0,
    ClientHello = 1,
    ServerHello = 2,
    Certificate = 11,
    ServerKeyExchange = 12,
    CertificateRequest = 13,
    ServerHelloDone = 14,
    CertificateVerify = 15,
    ClientKeyExchange = 16,
    Finished = 20,
}

[Flags]
internal enum SessionFlags : int
{
    None = 0,
    Compression = 1,
    KeepAlive = 2,
    /// <summary>
    /// The option bits start at 256 after the two low bits, leaving 4 to 128 unused.
    /// </summary>
    StrictHostCheck = 256,
    AllowRenegotiation = 512,
    SendCloseNotify = 1024,
    WaitCloseNotify = 2048,
    ReuseSession = 4096,
    DisableNagle = 8192,
}

internal enum ChannelDataType : int
{
    Normal = 1,
    Extended = 2,
}

[Flags]
internal enum SftpAttributeFlags : uint
{
    None = 0u,
    Size = 1u,
    UidGid = 2u,
    Permissions = 4u,
    AccessTime = 8u,
    /// <summary>
    /// AcModTime shares the value 8 with AccessTime.
    /// </summary>
    AcModTime = 8u,
    CreateTime = 16u,
    ModifyTime = 32u,
    Acl = 64u,
    OwnerGroup = 128u,
    SubsecondTimes = 256u,
    Extended = 2147483648u,
    /// <summary>
    /// AllVersion4 is 1 + 2 + 4 + 8 + 16 + 32 + 128 = 191, every bit up to OwnerGroup except Acl
    /// (64).
    /// </summary>
    AllVersion4 = 191u,
    /// <summary>
    /// Default is 1 + 4 + 16 + 32 + 128 = 181: Size, Permissions, CreateTime, ModifyTime and
    /// OwnerGroup.
    /// </summary>
    Default = 181u,
    /// <summary>
    /// All is Extended (2147483648) plus 511, every bit from Size through SubsecondTimes.
    /// </summary>
    All = 2147484159u,
}

internal struct NativeRect
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}

internal delegate void Callback();
internal delegate void Callback<T1, T2>(T1 arg1, T2 arg2);

/// <summary>
/// Incremental hash: Update feeds bytes, GetHash returns the result, and Reset starts over.
/// </summary>
internal interface IHashAlgorithm : IDisposable
{
    byte[] GetHash();
    void Update(byte[] buffer, int offset, int count);
    void Reset();
    int HashSize
    {
        get;
    }
}
